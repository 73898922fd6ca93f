/*
 * Starts the QQ login and share activities for shared code and passes the share details as intent
 * extras. Both calls need PA set to the running MainActivity. Any exception from starting the
 * activity is shown as a short toast instead of being thrown.
 */
using System;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Xamarin.Forms;
using Android.Content;
using Com.Tencent.Connect;
using Com.Tencent.Tauth;
using Org.Json;
using Android.OS;
using com.norvirex.mall.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.QQ))]

namespace com.norvirex.mall.Droid.Services
{
	public class QQ : iQQ
	{
		/// <summary>
		/// Assigned from outside before any call. It is the context for both intents and both
		/// toasts.
		/// </summary>
		public static MainActivity PA;

        /// <summary>
        /// 登录
        /// </summary>
		public void QQLogin()
		{
			Intent intent = new Intent(PA, typeof(QQActivity));
			try
			{
				PA.StartActivity(intent);
			}
			catch (System.Exception ex)
			{
				Android.Widget.Toast.MakeText(PA, "调用" + "QQ" + "登录异常：" + ex.Message, Android.Widget.ToastLength.Short).Show();
			}
		}

        /// <summary>
        /// QQ的分享
        /// </summary>
        /// <param name="url"></param>
		/// <param name="title"></param>
		/// <param name="desc"></param>
		/// <param name="imgurl"></param>
        public void QQShare(string url, string title, string desc, string imgurl, string tag)
        {
            try
            {
                Intent intent = new Intent(PA, typeof(QQShareActivity));
                // The receiving activity gets these five values only under these exact keys. tag
                // is passed along unchanged.
                intent.PutExtra("url", url);
                intent.PutExtra("title", title);
                intent.PutExtra("desc", desc);
                intent.PutExtra("imgurl", imgurl);
                intent.PutExtra("tag", tag);
                PA.StartActivity(intent);
            }
            catch (System.Exception ex)
            {
                Android.Widget.Toast.MakeText(PA, "调用" + "QQ" + "分享异常：" + ex.Message, Android.Widget.ToastLength.Short).Show();
            }
        }
	}
}
