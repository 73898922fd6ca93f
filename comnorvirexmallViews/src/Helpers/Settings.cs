/*
 * Persistent string values kept in CrossSettings.Current. Each property reads and writes under a
 * key equal to its own name, and a value never saved reads as an empty string.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace com.norvirex.mall.Helpers
{
    /// <summary>
    /// Values kept on the phone between runs (saved log-in, share state, log), through Plugin.Settings.
    /// </summary>
    public static class Settings
    {
        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        /// <summary>
        /// Keys come from nameof, so renaming any of these properties changes its key, and values
        /// saved under the old name are no longer read.
        /// </summary>
        public static string loginAccount
        {
            get { return AppSettings.GetValueOrDefault(nameof(loginAccount), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(loginAccount), value); }
        }

        public static string loginPassword
        {
            get { return AppSettings.GetValueOrDefault(nameof(loginPassword), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(loginPassword), value); }
        }

        /// <summary>
        /// 邀请人（推荐人）的会员号
        /// </summary>
        public static string InterestCode
        {
            get { return AppSettings.GetValueOrDefault(nameof(InterestCode), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(InterestCode), value); }
        }

        /// <summary>
        /// 本机标识，首次使用时生成
        /// </summary>
        public static string guid
        {
            get { return AppSettings.GetValueOrDefault(nameof(guid), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(guid), value); }
        }

        /// <summary>
        /// Like the others, it stays empty until something assigns it.
        /// </summary>
        public static string HongbaoTime
        {
            get { return AppSettings.GetValueOrDefault(nameof(HongbaoTime), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(HongbaoTime), value); }
        }

        public static string shareID
        {
            get { return AppSettings.GetValueOrDefault(nameof(shareID), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(shareID), value); }
        }

        public static string isshare
        {
            get { return AppSettings.GetValueOrDefault(nameof(isshare), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(isshare), value); }
        }

        /// <summary>
        /// SetLog prepends to this value on every call, so the whole log is one growing string with
        /// the newest entry first.
        /// </summary>
        public static string Log
        {
            get { return AppSettings.GetValueOrDefault(nameof(Log), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(Log), value); }
        }
    }
}
