namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 页面里使用的字体图标，渲染同 FonticonView
    /// </summary>
    public class FontIcon : FonticonView
    {
    }
}
