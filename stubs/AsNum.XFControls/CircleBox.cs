// Stand-in for the AsNum.XFControls package (not served by any registry here): only the members the app uses.
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// A round box around its content: Radius sets its size to a square of twice the radius.
    /// </summary>
    public class CircleBox : ContentView
    {
        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create(nameof(Radius), typeof(double), typeof(CircleBox), 0d,
                propertyChanged: OnRadiusChanged);

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        static void OnRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var box = (CircleBox)bindable;
            var size = (double)newValue * 2;
            box.WidthRequest = size;
            box.HeightRequest = size;
        }
    }
}
