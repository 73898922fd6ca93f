/*
 * Xamarin.Forms page whose code-behind only loads its XAML-declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradeVipPage : ContentPage
    {
        public UpgradeVipPage()
        {
            // Named XAML elements stay null until this call completes.
            InitializeComponent();
        }
    }
}
