using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 字体图标：Text 是 iconfont.ttf 里的字符，字体由各平台的渲染器设置
    /// </summary>
    public class FonticonView : Label
    {
    }
}
