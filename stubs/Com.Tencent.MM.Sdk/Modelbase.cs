// Stand-in for the WeChat SDK binding (not served by any registry here): only the members the app calls.
namespace Com.Tencent.MM.Sdk.Constants
{
    public static class ConstantsAPI
    {
        public const int CommandUnknown = 0;
        public const int CommandSendauth = 1;
        public const int CommandSendmessageToWx = 2;
        public const int CommandPayByWx = 5;
    }
}

namespace Com.Tencent.MM.Sdk.Modelbase
{
    /// <summary>The answer codes WeChat gives (BaseResp.ErrCode in the SDK).</summary>
    public static class ErrCode
    {
        public const int ErrOk = 0;
        public const int ErrComm = -1;
        public const int ErrUserCancel = -2;
        public const int ErrSentFailed = -3;
        public const int ErrAuthDenied = -4;
        public const int ErrUnsupport = -5;
    }

    /// <summary>A request the app sends to WeChat.</summary>
    public abstract class BaseReq : Java.Lang.Object
    {
        public string Transaction { get; set; }
        public string OpenId { get; set; }

        public abstract int Type { get; }

        public virtual bool CheckArgs()
        {
            return true;
        }
    }

    /// <summary>WeChat's answer to a request.</summary>
    public abstract class BaseResp : Java.Lang.Object
    {
        public const int ErrOk = ErrCode.ErrOk;
        public const int ErrComm = ErrCode.ErrComm;
        public const int ErrUserCancel = ErrCode.ErrUserCancel;
        public const int ErrSentFailed = ErrCode.ErrSentFailed;
        public const int ErrAuthDenied = ErrCode.ErrAuthDenied;
        public const int ErrUnsupport = ErrCode.ErrUnsupport;

        public int MyErrCode { get; set; }
        public string ErrStr { get; set; }
        public string Transaction { get; set; }
        public string OpenId { get; set; }

        public abstract int Type { get; }
    }
}
