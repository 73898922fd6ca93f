using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 可指定字体、下划线和删除线的 Label
    /// </summary>
    public class CustomLabel : Label
    {
        /// <summary>
        /// 字体文件名（不带扩展名时按 .ttf）
        /// </summary>
        public string FontName { get; set; }

        /// <summary>
        /// Android 上使用的字体文件名
        /// </summary>
        public string FontNameAndroid { get; set; }

        /// <summary>
        /// 下划线
        /// </summary>
        public bool IsUnderline { get; set; }

        public static readonly BindableProperty IsStrikeThroughProperty =
            BindableProperty.Create(nameof(IsStrikeThrough), typeof(bool), typeof(CustomLabel), false);

        /// <summary>
        /// 删除线
        /// </summary>
        public bool IsStrikeThrough
        {
            get { return (bool)GetValue(IsStrikeThroughProperty); }
            set { SetValue(IsStrikeThroughProperty, value); }
        }
    }
}
