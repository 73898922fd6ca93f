/*
 * Ends the app by killing its own process at once, for shared code calling iDroidMethod.
 */
using Android.OS;
using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.DroidMethod))]

namespace com.norvirex.mall.Droid.Services
{
	public class DroidMethod:iDroidMethod
	{
		/// <summary>
		/// 关闭应用
		/// </summary>
		public void CloseApp()
		{
			Android.OS.Process.KillProcess(Process.MyPid());
		}

		}
}
