using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 无原生背景的输入框
    /// </summary>
    public class MyEntry : Entry
    {
    }
}
