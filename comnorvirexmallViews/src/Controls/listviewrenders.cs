using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 可回到顶部的 ListView：ScrollToTop 触发 EventScrollToTop，由渲染器把原生列表移到第一行
    /// </summary>
    public class listviewrenders : ListView
    {
        public event EventHandler EventScrollToTop;

        /// <summary>
        /// 回到顶部
        /// </summary>
        public void ScrollToTop()
        {
            EventScrollToTop?.Invoke(this, EventArgs.Empty);
        }
    }
}
