namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 原生分享
    /// </summary>
    public interface INativeHelper
    {
        /// <summary>
        /// 分享到微信，toFriend 为 true 时发给好友，false 时发到朋友圈
        /// </summary>
        void ShareMsgToWeChat(bool toFriend, WeChatObject msgObject);

        /// <summary>
        /// 分享到QQ空间
        /// </summary>
        void ShareMsgToQZone(QZoneObject msgObject);
    }
}
