/*
 * Forwards page start and end, and user sign-in and sign-off, to MobclickAgent analytics.
 * EventData does nothing.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Xamarin.Forms;
using Com.Umeng.Analytics;
using com.norvirex.mall.Views;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.Statistical))]

namespace com.norvirex.mall.Droid.Services
{
    class Statistical : iStatistical
    {
		public void StartOpenPage(string name)
		{
			MobclickAgent.OnPageStart(name);
		}

		public void PauseOpenPage(string name)
		{
			MobclickAgent.OnPageEnd(name);
		}

		/// <summary>
		/// These two are explicit interface implementations, so they can be called only through an
		/// iStatistical reference.
		/// </summary>
		void iStatistical.Statisticalin(string user)
		{
			MobclickAgent.OnProfileSignIn(user);
		}

		void iStatistical.Statisticaloff()
		{
			MobclickAgent.OnProfileSignOff();
		}

		public void EventData(Page page, string p1)
		{

		}
	}
}
