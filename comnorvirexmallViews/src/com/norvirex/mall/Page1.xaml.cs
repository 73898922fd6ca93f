/*
 * Page loaded from its XAML and shown with its navigation bar hidden.
 */
using Xamarin.Forms;

namespace com.norvirex.mall
{
    public partial class Page1 : ContentPage
    {
        public Page1()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

    }
}
