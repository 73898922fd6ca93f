// Stand-in for the QQ Connect SDK binding (not served by any registry here): only the members the app calls.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Headless;
using Android.OS;
using Com.Tencent.Connect.Auth;

namespace Com.Tencent.Tauth
{
    /// <summary>The answers of QQ sign-in, QQ sharing and the user-info call.</summary>
    public interface IUiListener
    {
        void OnCancel();
        void OnComplete(Java.Lang.Object p0);
        void OnError(UiError p0);
    }

    public class UiError : Java.Lang.Object
    {
        public UiError(int errorCode, string errorMessage, string errorDetail)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ErrorDetail = errorDetail;
        }

        public int ErrorCode { get; }
        public string ErrorMessage { get; }
        public string ErrorDetail { get; }
    }

    /// <summary>
    /// The QQ Connect entry point. Sign-in and sharing hand over to the QQ app, which answers the calling
    /// activity's OnActivityResult; the app passes that to <see cref="OnActivityResultData"/>, which calls the
    /// listener. The stand-in's QQ answers both with "user cancelled".
    /// </summary>
    public class Tencent : Java.Lang.Object
    {
        public const int RequestLogin = 11101;
        public const int RequestQqShare = 10103;

        static readonly List<Bundle> shares = new List<Bundle>();

        Tencent(string appId)
        {
            QQToken = new QQToken(appId);
        }

        /// <summary>What the app asked QQ to share, for tests to read.</summary>
        public static IReadOnlyList<Bundle> Shares
        {
            get { lock (shares) { return shares.ToArray(); } }
        }

        public static Tencent CreateInstance(string appId, Context context)
        {
            return new Tencent(appId);
        }

        public QQToken QQToken { get; }

        public string OpenId
        {
            get { return QQToken.OpenId; }
            set { QQToken.OpenId = value; }
        }

        public bool IsSessionValid
        {
            get { return QQToken.IsSessionValid; }
        }

        public void SetAccessToken(string accessToken, string expiresIn)
        {
            QQToken.SetAccessToken(accessToken, expiresIn);
        }

        public int Login(Activity activity, string scope, IUiListener listener)
        {
            HeadlessHost.DeliverActivityResult(activity, RequestLogin, Result.Canceled, null);
            return 0;
        }

        public void Logout(Context context)
        {
            QQToken.SetAccessToken(null, "0");
            QQToken.OpenId = null;
        }

        public void ShareToQQ(Activity activity, Bundle parameters, IUiListener listener)
        {
            lock (shares)
            {
                shares.Add(new Bundle(parameters));
            }
            HeadlessHost.DeliverActivityResult(activity, RequestQqShare, Result.Canceled, null);
        }

        /// <summary>Passes the QQ app's answer to the listener: cancelled, an error, or the answer's JSON.</summary>
        public static bool OnActivityResultData(int requestCode, int resultCode, Intent data, IUiListener listener)
        {
            if (requestCode != RequestLogin && requestCode != RequestQqShare)
            {
                return false;
            }
            if (listener == null)
            {
                return true;
            }
            if (resultCode == (int)Result.Canceled || data == null)
            {
                listener.OnCancel();
                return true;
            }
            var code = data.GetIntExtra("key_error_code", 0);
            if (code != 0)
            {
                listener.OnError(new UiError(code, data.GetStringExtra("key_error_msg"), data.GetStringExtra("key_error_detail")));
                return true;
            }
            listener.OnComplete(new Org.Json.JSONObject(data.GetStringExtra("key_response") ?? "{}"));
            return true;
        }
    }
}

namespace Com.Tencent.Connect.Auth
{
    public class QQToken : Java.Lang.Object
    {
        long expiresAtMs;

        public QQToken(string appId)
        {
            AppId = appId;
        }

        public string AppId { get; }
        public string OpenId { get; set; }
        public string AccessToken { get; private set; }

        public bool IsSessionValid
        {
            get { return !string.IsNullOrEmpty(AccessToken) && System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() < expiresAtMs; }
        }

        public void SetAccessToken(string accessToken, string expiresIn)
        {
            AccessToken = accessToken;
            long.TryParse(expiresIn, out var seconds);
            expiresAtMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + seconds * 1000;
        }
    }
}

namespace Com.Tencent.Connect
{
    using Com.Tencent.Connect.Auth;
    using Com.Tencent.Tauth;

    /// <summary>The signed-in QQ user's profile, fetched from QQ's servers (not reachable from a headless device).</summary>
    public class UserInfo : Java.Lang.Object
    {
        readonly QQToken token;

        public UserInfo(Context context, QQToken token)
        {
            this.token = token;
        }

        /// <summary>QQ's server is out of reach: the listener gets a network error, as the SDK gives offline.</summary>
        public void GetUserInfo(IUiListener listener)
        {
            HeadlessHost.Queue.Post(() => listener.OnError(new UiError(-6, "network unreachable", "QQ's server is not reachable")));
        }
    }
}
