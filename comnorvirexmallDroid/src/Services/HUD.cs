using System;
using Android.App;
using Android.Widget;
using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(com.norvirex.mall.Droid.Services.HUD))]
namespace com.norvirex.mall.Droid.Services
{
    /// <summary>
    /// Android implementation of iHUD. Short messages (plain, error, success) are toasts; a status message is a
    /// progress dialog that stays up until Dismiss. Callers may be on any thread, so each call goes to the main thread.
    /// </summary>
    public class HUD : iHUD
    {
        private static ProgressDialog progress;

        public void Show_Toast(string message)
        {
            OnMainThread(() => Toast.MakeText(Forms.Context, message, ToastLength.Short).Show());
        }

        public void Show_Error(string message)
        {
            OnMainThread(() => Toast.MakeText(Forms.Context, message, ToastLength.Long).Show());
        }

        public void Show_Success(string message)
        {
            OnMainThread(() => Toast.MakeText(Forms.Context, message, ToastLength.Short).Show());
        }

        public void Show_StatusMessage(string message)
        {
            OnMainThread(() =>
            {
                // One status message at a time: a new one replaces the one showing.
                if (progress != null)
                {
                    progress.Dismiss();
                }
                progress = ProgressDialog.Show(Forms.Context, null, message);
            });
        }

        public void Dismiss()
        {
            OnMainThread(() =>
            {
                if (progress != null)
                {
                    progress.Dismiss();
                    progress = null;
                }
            });
        }

        private static void OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }
    }
}
