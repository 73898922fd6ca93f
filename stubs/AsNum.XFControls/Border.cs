// Stand-in for the AsNum.XFControls package (not served by any registry here): only the members the app uses.
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// A content view with rounded corners. Headless: the radius is kept for whoever reads it; nothing is drawn.
    /// </summary>
    public class Border : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(Border), default(CornerRadius));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
