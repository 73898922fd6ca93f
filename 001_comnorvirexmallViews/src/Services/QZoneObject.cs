namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 分享到QQ空间的内容
    /// </summary>
    public class QZoneObject
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string ImageUrl { get; set; }
    }
}
