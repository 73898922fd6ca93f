namespace com.norvirex.mall.Services
{
    /// <summary>
    /// QQ：登录、分享
    /// </summary>
    public interface iQQ
    {
        /// <summary>
        /// 登录
        /// </summary>
        void QQLogin();

        /// <summary>
        /// QQ的分享，tag 为 "hy"（好友）或 "kj"（空间）
        /// </summary>
        void QQShare(string url, string title, string desc, string imgurl, string tag);
    }
}
