using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;


namespace com.norvirex.mall.Droid
{
    //开机广播接收者
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class BootReceiver : BroadcastReceiver         
    {
        /// <summary>
        /// Shows a toast, then starts the app with its launch intent; nothing else runs on boot.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            Toast.MakeText(context, "接收到开机广播", ToastLength.Long).Show();
            Intent nextRun = context.PackageManager.GetLaunchIntentForPackage("com.norvirex.mall");
            
            context.StartActivity(nextRun);
        }
    }
}
