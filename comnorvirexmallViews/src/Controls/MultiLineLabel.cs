/*
 * A Label with a bindable Lines count that defaults to -1. The class only stores the value;
 * nothing here reads it.
 */
using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 固定行数的 Label，Lines 为 -1 时按普通 Label 处理
    /// </summary>
    public class MultiLineLabel : Label
    {
        public static readonly BindableProperty LinesProperty =
            BindableProperty.Create(nameof(Lines), typeof(int), typeof(MultiLineLabel), -1);

        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }
    }
}
