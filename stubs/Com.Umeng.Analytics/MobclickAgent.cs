// Stand-in for the Umeng analytics SDK binding (not served by any registry here): only the members the app calls.
using System.Collections.Generic;
using Android.Content;

namespace Com.Umeng.Analytics
{
    /// <summary>
    /// Umeng's usage statistics. A headless device sends nothing: each call is kept in <see cref="Events"/>
    /// (in order, as "kind:detail"), where a test can read what the app reported.
    /// </summary>
    public static class MobclickAgent
    {
        static readonly List<string> events = new List<string>();

        public class UMAnalyticsConfig : Java.Lang.Object
        {
            public UMAnalyticsConfig(Context context, string appKey, string channelId)
            {
                AppKey = appKey;
                ChannelId = channelId;
            }

            public string AppKey { get; }
            public string ChannelId { get; }
        }

        public static IReadOnlyList<string> Events
        {
            get { lock (events) { return events.ToArray(); } }
        }

        static void Record(string entry)
        {
            lock (events)
            {
                events.Add(entry);
            }
        }

        public static bool DebugMode { get; private set; }

        public static void SetDebugMode(bool debug)
        {
            DebugMode = debug;
        }

        public static void StartWithConfigure(UMAnalyticsConfig config)
        {
            Record("start:" + config.AppKey + "/" + config.ChannelId);
        }

        public static void OnResume(Context context)
        {
            Record("resume:" + context?.GetType().Name);
        }

        public static void OnPause(Context context)
        {
            Record("pause:" + context?.GetType().Name);
        }

        public static void OnPageStart(string pageName)
        {
            Record("pageStart:" + pageName);
        }

        public static void OnPageEnd(string pageName)
        {
            Record("pageEnd:" + pageName);
        }

        public static void OnEvent(Context context, string eventId)
        {
            Record("event:" + eventId);
        }

        public static void OnProfileSignIn(string userId)
        {
            Record("signIn:" + userId);
        }

        public static void OnProfileSignIn(string provider, string userId)
        {
            Record("signIn:" + provider + "/" + userId);
        }

        public static void OnProfileSignOff()
        {
            Record("signOff");
        }
    }
}
