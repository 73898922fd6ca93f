// Stand-in for JPush's push server and the phone's notification bar (not on these machines): a push given here reaches
// the app as the JPush SDK hands it over, through JPush's own broadcasts.
using System.Collections.Generic;
using System.Text.Json;
using Android.Content;
using Android.Headless;

namespace CN.Jpush.Android.Api
{
    public static class JPushServer
    {
        static int lastNotificationId;

        /// <summary>
        /// A notification pushed to the device and opened by the person: the SDK broadcasts ActionNotificationReceived
        /// when it shows the notification, then ActionNotificationOpened when it is tapped, each with the notification's
        /// id, its title and alert, and the push's extras as a JSON object. The app's receivers get them on the main queue.
        /// </summary>
        public static void OpenNotification(string title, string alert, IDictionary<string, string> extras)
        {
            int id = System.Threading.Interlocked.Increment(ref lastNotificationId);
            string json = JsonSerializer.Serialize(extras ?? new Dictionary<string, string>());
            foreach (string action in new[] { JPushInterface.ActionNotificationReceived, JPushInterface.ActionNotificationOpened })
            {
                Intent intent = new Intent(action);
                intent.PutExtra(JPushInterface.ExtraNotificationId, id);
                intent.PutExtra(JPushInterface.ExtraNotificationTitle, title);
                intent.PutExtra(JPushInterface.ExtraAlert, alert);
                intent.PutExtra(JPushInterface.ExtraExtra, json);
                HeadlessHost.Application.SendBroadcast(intent);
            }
        }
    }
}
