using Xamarin.Forms;

namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 统计（页面、登录、事件）
    /// </summary>
    public interface iStatistical
    {
        /// <summary>
        /// 页面开始
        /// </summary>
        void StartOpenPage(string name);

        /// <summary>
        /// 页面结束
        /// </summary>
        void PauseOpenPage(string name);

        /// <summary>
        /// 统计登录
        /// </summary>
        void Statisticalin(string user);

        /// <summary>
        /// 统计登出
        /// </summary>
        void Statisticaloff();

        void EventData(Page page, string p1);
    }
}
