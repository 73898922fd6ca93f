// Stand-in for the WeChat SDK binding (not served by any registry here): only the members the app calls.
using Com.Tencent.MM.Sdk.Constants;
using Com.Tencent.MM.Sdk.Modelbase;

namespace Com.Tencent.MM.Sdk.Modelmsg
{
    /// <summary>WeChat sign-in.</summary>
    public static class SendAuth
    {
        public class Req : BaseReq
        {
            public string Scope { get; set; }
            public string State { get; set; }

            public override int Type
            {
                get { return ConstantsAPI.CommandSendauth; }
            }

            public override bool CheckArgs()
            {
                return !string.IsNullOrEmpty(Scope);
            }
        }

        public class Resp : BaseResp
        {
            /// <summary>The authorization code (only with ErrOk).</summary>
            public string Code { get; set; }
            public string State { get; set; }

            public override int Type
            {
                get { return ConstantsAPI.CommandSendauth; }
            }
        }
    }

    /// <summary>Sharing a message to a chat (Session) or to Moments (Timeline).</summary>
    public static class SendMessageToWX
    {
        public class Req : BaseReq
        {
            public const int WXSceneSession = 0;
            public const int WXSceneTimeline = 1;
            public const int WXSceneFavorite = 2;

            public WXMediaMessage Message { get; set; }
            public int Scene { get; set; } = WXSceneSession;

            public override int Type
            {
                get { return ConstantsAPI.CommandSendmessageToWx; }
            }

            /// <summary>
            /// Null checks only; the SDK's request also checks the message itself, such as its
            /// thumbnail size.
            /// </summary>
            public override bool CheckArgs()
            {
                return Message != null && Message.MyMediaObject != null;
            }
        }

        public class Resp : BaseResp
        {
            public override int Type
            {
                get { return ConstantsAPI.CommandSendmessageToWx; }
            }
        }
    }

    public class WXMediaMessage : Java.Lang.Object
    {
        /// <summary>The content of a message (WXMediaMessage.IMediaObject in the SDK).</summary>
        public interface IMediaObject
        {
        }

        public WXMediaMessage()
        {
        }

        public WXMediaMessage(IMediaObject mediaObject)
        {
            MyMediaObject = mediaObject;
        }

        public IMediaObject MyMediaObject { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public byte[] ThumbData { get; set; }
    }

    public class WXTextObject : Java.Lang.Object, WXMediaMessage.IMediaObject
    {
        public string Text { get; set; }
    }

    public class WXWebpageObject : Java.Lang.Object, WXMediaMessage.IMediaObject
    {
        public string WebpageUrl { get; set; }
    }
}

namespace Com.Tencent.MM.Sdk.Modelpay
{
    /// <summary>A payment request for an order WeChat's pay service already knows (its prepay id).</summary>
    public class PayReq : BaseReq
    {
        public string AppId { get; set; }
        public string PartnerId { get; set; }
        public string PrepayId { get; set; }
        public string NonceStr { get; set; }
        public string TimeStamp { get; set; }
        public string PackageValue { get; set; }
        public string Sign { get; set; }

        public override int Type
        {
            get { return ConstantsAPI.CommandPayByWx; }
        }

        /// <summary>
        /// The SDK also rejects an empty PartnerId, NonceStr, TimeStamp or PackageValue; this stub
        /// does not.
        /// </summary>
        public override bool CheckArgs()
        {
            return !string.IsNullOrEmpty(AppId) && !string.IsNullOrEmpty(PrepayId) && !string.IsNullOrEmpty(Sign);
        }
    }

    public class PayResp : BaseResp
    {
        public string PrepayId { get; set; }

        public override int Type
        {
            get { return ConstantsAPI.CommandPayByWx; }
        }
    }
}
