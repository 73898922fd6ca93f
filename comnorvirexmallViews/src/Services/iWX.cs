namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 微信：登录、支付、分享
    /// </summary>
    public interface iWX
    {
        /// <summary>
        /// 微信登录
        /// </summary>
        void WXLogin();

        /// <summary>
        /// 微信支付
        /// </summary>
        void WXPay(string resultPayid, string resultNoncestr, string resultSign, string timestamp);

        /// <summary>
        /// 分享文字，tag 为 "Friends"（朋友圈）或 "Chat"（好友）
        /// </summary>
        void shareText(string text, string tag);

        /// <summary>
        /// 分享网页，tag 为 "Friends"（朋友圈）或 "Chat"（好友）
        /// </summary>
        void shareWebPage(string url, string webpageTitle, string webpageDesc, string tag, string imgurl);

        /// <summary>
        /// 是否安装了微信
        /// </summary>
        bool Visible();
    }
}
