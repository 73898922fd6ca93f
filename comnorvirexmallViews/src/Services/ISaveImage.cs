namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 保存图片、复制文字
    /// </summary>
    public interface ISaveImage
    {
        /// <summary>
        /// 下载网络图片并保存到本地
        /// </summary>
        void SaveNetImage(string url);

        /// <summary>
        /// 保存到本地
        /// </summary>
        void SavePictureToDisk(string filename, byte[] imageData);

        /// <summary>
        /// 复制文字到剪贴板
        /// </summary>
        void SaveTest(string text);
    }
}
