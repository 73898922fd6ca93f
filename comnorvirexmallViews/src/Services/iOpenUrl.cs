namespace com.norvirex.mall.Services
{
    public interface iOpenUrl
    {
        /// <summary>
        /// 打开本地链接URL
        /// </summary>
        void OpenLocalUrl();

        string GetSyncData(string url);

        /// <summary>
        /// 打开本地URL
        /// </summary>
        void OpenLocal(string url);
    }
}
