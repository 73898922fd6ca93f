// Stand-in for the WeChat SDK binding (not served by any registry here): only the members the app calls.
using System.Collections.Generic;
using Android.Content;
using Com.Tencent.MM.Sdk.Constants;
using Com.Tencent.MM.Sdk.Modelbase;
using Com.Tencent.MM.Sdk.Modelmsg;
using Com.Tencent.MM.Sdk.Modelpay;

namespace Com.Tencent.MM.Sdk.Openapi
{
    public interface IWXAPIEventHandler
    {
        void OnReq(BaseReq req);
        void OnResp(BaseResp resp);
    }

    public interface IWXAPI
    {
        bool IsWXAppInstalled { get; }
        bool IsWXAppSupportAPI { get; }
        bool RegisterApp(string appId);
        bool SendReq(BaseReq req);
        bool HandleIntent(Intent intent, IWXAPIEventHandler handler);
    }

    public static class WXAPIFactory
    {
        public static IWXAPI CreateWXAPI(Context context, string appId)
        {
            return CreateWXAPI(context, appId, false);
        }

        public static IWXAPI CreateWXAPI(Context context, string appId, bool checkSignature)
        {
            // WeChat Pay's server stand-in joins the phone's HTTP stack with the SDK.
            Xamarin.Forms.DependencyService.Register<System.Net.Http.HttpMessageHandler, WeChatPayServer>();
            return new WXApi(context, appId);
        }
    }

    /// <summary>
    /// What the stand-in's WeChat does with each request, and what it was asked. WeChat answers by starting the
    /// app's own &lt;package&gt;.wxapi.WXEntryActivity (sign-in, sharing) or .wxapi.WXPayEntryActivity (payment).
    /// Sharing is answered as sent; sign-in is answered "user cancelled". Payment is a billing service: it answers "user cancelled"
    /// (unpaid) unless a test's own call to <see cref="AnswerNextPay"/> says otherwise.
    /// </summary>
    public static class WXStandIn
    {
        static readonly object gate = new object();
        static readonly List<BaseReq> requests = new List<BaseReq>();
        static readonly Queue<int> payAnswers = new Queue<int>();

        public static IReadOnlyList<BaseReq> Requests
        {
            get { lock (gate) { return requests.ToArray(); } }
        }

        /// <summary>The next payment request is answered with this code (BaseResp.ErrOk for paid).</summary>
        public static void AnswerNextPay(int errCode)
        {
            lock (gate)
            {
                payAnswers.Enqueue(errCode);
            }
        }

        public static void Reset()
        {
            lock (gate)
            {
                requests.Clear();
                payAnswers.Clear();
            }
        }

        internal static int Answer(BaseReq req)
        {
            lock (gate)
            {
                requests.Add(req);
                if (req.Type == ConstantsAPI.CommandPayByWx && payAnswers.Count > 0)
                {
                    return payAnswers.Dequeue();
                }
                return req.Type == ConstantsAPI.CommandSendmessageToWx ? ErrCode.ErrOk : ErrCode.ErrUserCancel;
            }
        }
    }

    sealed class WXApi : IWXAPI
    {
        const string ExtraCommand = "_wxapi_command_type";
        const string ExtraErrCode = "_wxapi_baseresp_errcode";
        const string ExtraErrStr = "_wxapi_baseresp_errstr";
        const string ExtraTransaction = "_wxapi_baseresp_transaction";
        const string ExtraState = "_wxapi_sendauth_resp_state";
        const string ExtraPrepayId = "_wxapi_payresp_prepayid";

        readonly Context context;
        string registeredAppId;

        public WXApi(Context context, string appId)
        {
            this.context = context;
            registeredAppId = appId;
        }

        public bool IsWXAppInstalled
        {
            get { return true; }
        }

        public bool IsWXAppSupportAPI
        {
            get { return true; }
        }

        public bool RegisterApp(string appId)
        {
            registeredAppId = appId;
            return true;
        }

        public bool SendReq(BaseReq req)
        {
            if (req == null || !req.CheckArgs())
            {
                return false;
            }
            var errCode = WXStandIn.Answer(req);
            var entry = req.Type == ConstantsAPI.CommandPayByWx ? ".wxapi.WXPayEntryActivity" : ".wxapi.WXEntryActivity";
            var intent = new Intent();
            intent.SetClassName(context.PackageName, context.PackageName + entry);
            intent.PutExtra(ExtraCommand, req.Type);
            intent.PutExtra(ExtraErrCode, errCode);
            intent.PutExtra(ExtraErrStr, errCode == ErrCode.ErrOk ? "" : "user cancelled");
            intent.PutExtra(ExtraTransaction, req.Transaction ?? "");
            if (req is SendAuth.Req auth)
            {
                intent.PutExtra(ExtraState, auth.State ?? "");
            }
            if (req is PayReq pay)
            {
                intent.PutExtra(ExtraPrepayId, pay.PrepayId);
            }
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
            try
            {
                context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                // WeChat starts the entry activity from its own process: an app without one gets no answer.
            }
            return true;
        }

        public bool HandleIntent(Intent intent, IWXAPIEventHandler handler)
        {
            if (intent == null || !intent.HasExtra(ExtraCommand))
            {
                return false;
            }
            BaseResp resp;
            switch (intent.GetIntExtra(ExtraCommand, 0))
            {
                case ConstantsAPI.CommandSendauth:
                    resp = new SendAuth.Resp { State = intent.GetStringExtra(ExtraState) };
                    break;
                case ConstantsAPI.CommandSendmessageToWx:
                    resp = new SendMessageToWX.Resp();
                    break;
                case ConstantsAPI.CommandPayByWx:
                    resp = new PayResp { PrepayId = intent.GetStringExtra(ExtraPrepayId) };
                    break;
                default:
                    return false;
            }
            resp.MyErrCode = intent.GetIntExtra(ExtraErrCode, ErrCode.ErrComm);
            resp.ErrStr = intent.GetStringExtra(ExtraErrStr);
            resp.Transaction = intent.GetStringExtra(ExtraTransaction);
            handler.OnResp(resp);
            return true;
        }
    }
}
