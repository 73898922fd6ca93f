/*
 * A Picker whose DisplayPath is turned into its ItemDisplayBinding, so items are shown by the
 * named property. DividerColor is only stored here; nothing in this class reads it.
 */
using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 选择器：DisplayPath 是列表项中用来显示的属性名
    /// </summary>
    public class DataPicker : Picker
    {
        public static readonly BindableProperty DisplayPathProperty =
            BindableProperty.Create(nameof(DisplayPath), typeof(string), typeof(DataPicker), null,
                propertyChanged: OnDisplayPathChanged);

        public string DisplayPath
        {
            get { return (string)GetValue(DisplayPathProperty); }
            set { SetValue(DisplayPathProperty, value); }
        }

        public static readonly BindableProperty DividerColorProperty =
            BindableProperty.Create(nameof(DividerColor), typeof(Color), typeof(DataPicker), Color.Default);

        /// <summary>
        /// 分隔线颜色
        /// </summary>
        public Color DividerColor
        {
            get { return (Color)GetValue(DividerColorProperty); }
            set { SetValue(DividerColorProperty, value); }
        }

        static void OnDisplayPathChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (DataPicker)bindable;
            var path = newValue as string;
            // For example, DisplayPath "Name" shows each item's Name property. A null or empty
            // path clears the binding, so the Picker falls back to its default text for each item.
            picker.ItemDisplayBinding = string.IsNullOrEmpty(path) ? null : new Binding(path);
        }
    }
}
