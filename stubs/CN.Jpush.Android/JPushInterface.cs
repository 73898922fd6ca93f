// Stand-in for the JPush SDK binding (not served by any registry here): only the members the app calls.
using Android.Content;

namespace CN.Jpush.Android.Api
{
    /// <summary>
    /// The JPush push service. A headless device has no push connection: Init registers nothing, so the
    /// registration id stays empty (as before the first registration on a device). The broadcast names are JPush's own
    /// (constants, as the binding makes of the SDK's static final fields); JPushServer hands the app its pushes.
    /// </summary>
    public static class JPushInterface
    {
        public const string ActionRegistrationId = "cn.jpush.android.intent.REGISTRATION";
        public const string ExtraRegistrationId = "cn.jpush.android.REGISTRATION_ID";
        public const string ActionMessageReceived = "cn.jpush.android.intent.MESSAGE_RECEIVED";
        public const string ActionNotificationReceived = "cn.jpush.android.intent.NOTIFICATION_RECEIVED";
        public const string ActionNotificationOpened = "cn.jpush.android.intent.NOTIFICATION_OPENED";
        public const string ActionRichpushCallback = "cn.jpush.android.intent.ACTION_RICHPUSH_CALLBACK";
        public const string ActionConnectionChange = "cn.jpush.android.intent.CONNECTION";
        public const string ExtraNotificationId = "cn.jpush.android.NOTIFICATION_ID";
        public const string ExtraAlert = "cn.jpush.android.ALERT";
        public const string ExtraExtra = "cn.jpush.android.EXTRA";
        public const string ExtraNotificationTitle = "cn.jpush.android.NOTIFICATION_CONTENT_TITLE";
        public const string ExtraConnectionChange = "cn.jpush.android.CONNECTION_CHANGE";

        public static bool DebugMode { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void SetDebugMode(bool debug)
        {
            DebugMode = debug;
        }

        public static void Init(Context context)
        {
            IsInitialized = true;
        }

        public static string GetRegistrationID(Context context)
        {
            return "";
        }
    }
}
