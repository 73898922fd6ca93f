/*
 * Acts as the launcher activity: it shows the splash theme, starts MainActivity and finishes
 * itself.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace com.norvirex.mall.Droid
{
	[Activity(Label = "好物购", MainLauncher = true, Icon = "@drawable/icon", NoHistory = false, Theme = "@style/Theme.Splash", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]

	public class SplashScreen : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			DelayedNaviagition();
		}

		void DelayedNaviagition()
		{
			Task.Delay(100);

			var mainActivity = new Intent(this, typeof(MainActivity));
			StartActivity(mainActivity);
			// Finishing removes the splash from the back stack, so Back from MainActivity does not
			// return to it.
			Finish();
		}
	}
}
