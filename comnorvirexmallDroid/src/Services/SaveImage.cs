/*
 * Saves images to the public DCIM folder and copies text to the clipboard, reporting each outcome
 * as a toast through the shared iHUD service. SaveNetImage first checks write-storage permission.
 * If permission is granted, it downloads the image asynchronously and writes it from a completion
 * handler queued to the main thread. If not, it only requests permission with code 2 and returns,
 * so the caller must call it again after the grant. SavePictureToDisk writes bytes it is given,
 * and each saved file is announced to the media scanner. PA must hold the running MainActivity
 * before SaveNetImage or SaveTest runs.
 */
using System;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using com.norvirex.mall.Services;
using Java.IO;
using Xamarin.Forms;
using Environment = System.Environment;
using File = Java.IO.File;
using Java.Lang;
using Net = System.Net;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.SaveImage))]

namespace com.norvirex.mall.Droid.Services
{
    public class SaveImage : ISaveImage
    {
        /// <summary>
        /// Resolved once, when the service instance is created. Every toast in this class goes
        /// through it.
        /// </summary>
        private iHUD iHUD = DependencyService.Get<iHUD>();
        private void cb_success()
        {
            iHUD.Show_Toast("复制成功");
        }

        private void cb_fail()
        {
            iHUD.Show_Toast("复制失败");
        }
        public static MainActivity PA;

        //延迟保存到本地
        public void SaveNetImage(string url)
        {
            // ContextCompat.CheckSelfPermission() 方法是用来判断当前手机系统是否需要申请权限，得到的是一个int类型的值，
            if (ContextCompat.CheckSelfPermission(PA, Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                // ...这里是需要获取权限后才能做的事情
                Net.WebClient wc = new Net.WebClient();
                // The handler is attached before DownloadDataAsync starts, so the completion
                // cannot be missed.
                wc.DownloadDataCompleted += (s, e) =>
                {
                    // The work is queued to the main thread so that the toasts are shown from it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // After an error or cancellation e.Result is not usable, so the handler
                        // stops here with a failure toast.
                        if (e.Error != null || e.Cancelled)
                        {
                            iHUD.Show_Toast("图片加载失败，请稍后重试");
                            return;
                        }
                        byte[] bytes2 = e.Result;
                        string filePath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath;

                        string filePath2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        string filename2 = "downloaded.png";
                        // A copy also goes to the app's personal folder under a fixed name, and
                        // each download overwrites it.
                        System.IO.File.WriteAllBytes(System.IO.Path.Combine(filePath2, filename2), bytes2);

                        // The timestamp runs from year to milliseconds, so saves made a
                        // millisecond or more apart get distinct names.
                        string filename = "Vip" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg";
                        string file = System.IO.Path.Combine(filePath, filename);
                        try
                        {
                            System.IO.File.WriteAllBytes(file, bytes2);
                            // Broadcasting a media scan for the new file makes gallery apps list
                            // it.
                            Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                            mediaScanIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(file)));
                            Forms.Context.SendBroadcast(mediaScanIntent);
                            iHUD.Show_Toast("保存成功");
                        }
                        catch (System.Exception)
                        {
                            iHUD.Show_Toast("保存失败,请检查系统授权");
                        }
                    });
                };
                // An empty url ends the call with the failure toast. The handler attached above
                // never fires, because no download starts.
                if (string.IsNullOrEmpty(url))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        iHUD.Show_Toast("图片加载失败，请稍后重试");
                    });
                    return;
                }
                // A url that is not absolute makes System.Uri throw here, outside any try.
                var uri = new System.Uri(url);
                wc.DownloadDataAsync(uri);
            }
            else
            {
                //申请权限
                PA.RequestPermissions(new string[] { Manifest.Permission.WriteExternalStorage }, 2);
            }
           
        }

        //保存到本地
        public void SavePictureToDisk(string filename, byte[] imageData)
        {
            var downloadPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath;
            // The caller's filename becomes a prefix, followed by the timestamp and the .jpg
            // extension.
            var picName = filename + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg";
            var filePath = System.IO.Path.Combine(downloadPath, picName);

            try
            {
                System.IO.File.WriteAllBytes(filePath, imageData);
                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                mediaScanIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(filePath)));
				Forms.Context.SendBroadcast(mediaScanIntent);
                iHUD.Show_Toast("保存成功");
            }
            catch (System.Exception)
            {
                iHUD.Show_Toast("保存失败");
            }
        }

        //复制到剪贴板
        public void SaveTest(string text)
        {
            try
            {
                ClipboardManager clipboard = (ClipboardManager)PA.GetSystemService(Context.ClipboardService);
                // The clip label is "text". Any exception in this try, for instance from a null
                // PA, produces the failure toast instead.
                clipboard.PrimaryClip = ClipData.NewPlainText("text", text);
                cb_success();
            }
            catch (System.Exception)
            {
                cb_fail();
            }
        }
    }
}
