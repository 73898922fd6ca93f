/*
 * Implements the shared iWX service on Android, registered with Forms' DependencyService, using
 * the WeChat SDK for login, text sharing and web page sharing. Login, web sharing and Visible
 * prefer the IWXAPI instance held by MainActivity and create one only if it is missing, while
 * shareText always builds its own; login and both share methods overwrite the static WXapi.
 * Payment does not use the SDK here and hands its four parameters to WXPayActivity, so the static
 * PA activity must be assigned first. Web page sharing downloads its thumbnail synchronously and
 * turns any failure into a toast.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Android.Widget;
using Android.Content;
using Com.Tencent.MM.Sdk.Openapi;
using Android.App;
using Com.Tencent.MM.Sdk.Modelmsg;
using System.Net;
using Android.Graphics;
using com.norvirex.mall.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.WX))]

namespace com.norvirex.mall.Droid.Services
{
    public class WX : com.norvirex.mall.Services.iWX
    {
        /// <summary>
        /// WXPay builds its intent from this activity and starts WXPayActivity through it, so it
        /// must be set before any payment call.
        /// </summary>
        public static MainActivity PA = null;//声明一个activity

        public static string APP_ID = "YOUR_WECHAT_APP_ID";

        /// <summary>
        /// Shared by every call in this class and replaced by each of them. Visible creates it
        /// only when no earlier call has.
        /// </summary>
        public static IWXAPI WXapi;

        /// <summary>
        /// 微信登录。
        /// </summary>
        public void WXLogin()
        {
            // Reuses MainActivity's instance when present; otherwise one is created with signature
            // checking on (third argument true).
            WXapi = MainActivity.wxApi;
            if (WXapi == null)
            {
                WXapi = WXAPIFactory.CreateWXAPI(Forms.Context, APP_ID, true);
            }

            // Both checks run before RegisterApp, so when WeChat is missing or too old nothing is
            // registered or sent and the user only sees a toast.
            if (!WXapi.IsWXAppInstalled)
            {
                Toast.MakeText(Forms.Context, "请先安装微信应用", ToastLength.Long).Show();
                return;
            }

            if (!WXapi.IsWXAppSupportAPI)
            {
                Toast.MakeText(Forms.Context, "请先更新微信应用", ToastLength.Long).Show();
                return;
            }

            WXapi.RegisterApp(APP_ID);
            SendAuth.Req req = new SendAuth.Req();
            req.Scope = "snsapi_userinfo";
            req.State = "com_norvirex_mall_wx_login";
            WXapi.SendReq(req);
        }

        /// <summary>
        /// 微信支付
        /// </summary>
        /// <param name="resultPayid"></param>
        /// <param name="resultNoncestr"></param>
        /// <param name="resultSign"></param>
        /// <param name="timestamp"></param>
        public void WXPay(string resultPayid,string resultNoncestr,string resultSign, string timestamp)
        {
            // The values travel as intent extras keyed payid, noncestr, sign and timestamp, so
            // WXPayActivity has to read exactly these keys.
            Intent intent = new Intent(PA, typeof(WXPayActivity));

            intent.PutExtra("payid", resultPayid);
            intent.PutExtra("noncestr", resultNoncestr);
            intent.PutExtra("sign", resultSign);
            intent.PutExtra("timestamp", timestamp);

            try
            {
                // Only a failure to start the activity is caught here and shown with the exception
                // message; this method reports nothing about how the payment itself ends.
                PA.StartActivity(intent);
            }
            catch (Exception e)
            {
                //这里出现异常，要让界面显示出这个异常信息来
                Toast.MakeText(PA, "支付异常：" + e.Message, ToastLength.Short).Show();
            }
        }


        public void shareText(string text, string tag)
        {
            // Unlike login and web sharing, this always creates a new instance with signature
            // checking off, skips the installed and API-support checks, and replaces the shared
            // WXapi with it.
            WXapi = WXAPIFactory.CreateWXAPI(Forms.Context, APP_ID, false);
            WXapi.RegisterApp(APP_ID);

            //初始化一个WXTextObject对象
            WXTextObject textObj = new WXTextObject();
            textObj.Text = text;
            //用WXTextObject对象初始化一个WXMediaMessage对象
            WXMediaMessage msg = new WXMediaMessage();
            msg.MyMediaObject = textObj;
            msg.Description = text;
            //构造一个Req
            SendMessageToWX.Req req = new SendMessageToWX.Req();
            // Tag "Friends" targets the timeline scene and "Chat" the chat session; any other tag
            // leaves Scene at the request's default value.
            req.Transaction = buildTransaction("text");
            req.Message = msg;
            //判断发送文字至朋友圈还是微信好友
            if (tag == "Friends")
            {
                req.Scene = SendMessageToWX.Req.WXSceneTimeline;
            }
            if (tag == "Chat")
            {
                req.Scene = SendMessageToWX.Req.WXSceneSession;
            }
            //调用api接口发送数据到微信
            WXapi.SendReq(req);
        }

        public void shareWebPage(string url,string webpageTitle, string webpageDesc,string tag,string imgurl)
        {
            // Same instance choice and checks as WXLogin; a failed check returns before anything
            // is registered or sent.
            WXapi = MainActivity.wxApi;
            if (WXapi == null)
            {
                WXapi = WXAPIFactory.CreateWXAPI(Forms.Context, APP_ID, true);
            }

            if (!WXapi.IsWXAppInstalled)
            {
                Toast.MakeText(Forms.Context, "请先安装微信应用", ToastLength.Long).Show();
                return;
            }

            if (!WXapi.IsWXAppSupportAPI)
            {
                Toast.MakeText(Forms.Context, "请先更新微信应用", ToastLength.Long).Show();
                return;
            }

            WXapi.RegisterApp(APP_ID);

            WXWebpageObject webObj = new WXWebpageObject();
            //设置分享地址
            webObj.WebpageUrl = url;
            WXMediaMessage msg = new WXMediaMessage(webObj);
            //设置分享标题
            msg.Title = webpageTitle;
            //设置分享简介
            msg.Description = webpageDesc;
            try
            {
                // The thumbnail is fetched inside the try, so a download or decode failure skips
                // SendReq and shows the retry toast; no request goes out without a thumbnail.
                msg.ThumbData = GetImage(imgurl); //缩略图
                SendMessageToWX.Req req = new SendMessageToWX.Req();
                req.Transaction = buildTransaction("webpage");
                req.Message = msg;
                //判断发送文字至朋友圈还是微信好友
                if (tag == "Friends")
                {
                    req.Scene = SendMessageToWX.Req.WXSceneTimeline;
                }
                if (tag == "Chat")
                {
                    req.Scene = SendMessageToWX.Req.WXSceneSession;
                }
                //调用api接口发送数据到微信
                WXapi.SendReq(req);
            }
            catch
            {
                Toast.MakeText(Forms.Context, "微信分享异常，请稍候重试", ToastLength.Long).Show();
            }
        }

        public byte[] GetImage(string url)
        {
            // A null or empty URL uses the app's launcher icon as the thumbnail instead of
            // downloading one.
            if (string.IsNullOrEmpty(url))
            {
                Bitmap bitmap = BitmapFactory.DecodeResource(Forms.Context.Resources, Resource.Drawable.ic_launcher);
                MemoryStream stream = new MemoryStream();
                // PNG is lossless, so the quality argument of 0 does not lower image quality.
                bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                return stream.ToArray();
            }
            else
            {
                // If the downloaded bytes are not a decodable image, getBitmap returns null and
                // the Compress call below throws, which shareWebPage's catch turns into a toast.
                Bitmap bitmap = getBitmap(url);
                MemoryStream stream = new MemoryStream();
                bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                return stream.ToArray();
            }
        }

        private string buildTransaction(string type)
        {
            // A null type yields only the millisecond count; otherwise the type prefixes it, so
            // "webpage" and 12345 give "webpage12345".
            return (type == null) ? Convert.ToString(Helpers.Common.currentTimeMillis()) : type + Helpers.Common.currentTimeMillis();
        }

        /// <summary>
        /// 获取网络图片
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        public static Bitmap getBitmap(string imagePath)
        {
            byte[] bitmapData = { };
            using (WebClient webClient = new WebClient())
            {
                // DownloadData blocks the calling thread until the whole image has arrived, and
                // its exceptions propagate to the caller.
                bitmapData = webClient.DownloadData(imagePath);
            }
            return BitmapFactory.DecodeByteArray(bitmapData, 0, bitmapData.Length);
        }

        /// <summary>
        /// Reads whichever instance the last login or share call assigned, creating one if none was.
        /// </summary>
        public bool Visible()
        {
            // Only IsWXAppInstalled is reported here; unlike login and web sharing,
            // IsWXAppSupportAPI is not checked.
            if (WXapi == null)
            {
                WXapi = MainActivity.wxApi ?? WXAPIFactory.CreateWXAPI(Forms.Context, APP_ID, true);
            }
            return WXapi.IsWXAppInstalled;
        }
    }
}
