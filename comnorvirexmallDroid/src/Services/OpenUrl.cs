using System;
using System.Net;
using Android.Content;
using Android.Net;
using Java.Lang;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.OpenUrl))]

namespace com.norvirex.mall.Droid.Services
{
	public class OpenUrl : iOpenUrl
	{
		/// <summary>
		/// PA must be assigned before either Open method runs, because both start activities
		/// through it.
		/// </summary>
		public static MainActivity PA;

        /// <summary>
        /// 打开本地链接URL
        /// </summary>
		public void OpenLocalUrl() {
			Intent Current_Intent = new Intent();
			Current_Intent.SetAction("android.intent.action.VIEW");
			// determine the Uri to be opened
			Android.Net.Uri _uri = Android.Net.Uri.Parse("http://p2.qiao.baidu.com/im/index?siteid=YOUR_SITE_ID&ucid=YOUR_UCID&siteidstr=YOUR_SITE_ID_STR&mainid=YOUR_MAIN_ID&csNameType=2&csName=&qq-pf-to=pcqq.c2c");
			// set the uri and display it
			Current_Intent.SetData(_uri);
			PA.StartActivity(Current_Intent);
		}

		/// <summary>
		/// Blocks the calling thread until the whole response is read. Failures surface as
		/// WebException.
		/// </summary>
		public string GetSyncData(string url)
		{
			WebClient client = new WebClient();
			return client.DownloadString(url);
		}
        /// <summary>
        /// 打开本地URL
        /// </summary>
        /// <param name="url"></param>
		public void OpenLocal(string url)
		{
			// Hands url to whichever app handles ACTION_VIEW for it. If no app can handle it,
			// StartActivity throws.
			Intent Current_Intent = new Intent();
			Current_Intent.SetAction("android.intent.action.VIEW");
			// determine the Uri to be opened
			Android.Net.Uri _uri = Android.Net.Uri.Parse(url);
			// set the uri and display it
			Current_Intent.SetData(_uri);
			PA.StartActivity(Current_Intent);
		}
	}
}
