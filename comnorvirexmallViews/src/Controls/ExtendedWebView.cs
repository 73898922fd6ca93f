using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 页面加载完后，高度随内容撑开的 WebView（高度由渲染器设置）
    /// </summary>
    public class ExtendedWebView : WebView
    {
    }
}
