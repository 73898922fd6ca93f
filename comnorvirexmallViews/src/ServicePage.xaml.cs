/*
 * Shows a full-screen support web page when the network check passes, or a no-network panel when
 * it fails, and the retry button runs the same check again. When the web view finishes loading a
 * URL that carries a marker query key, the value after it is handed to the phone dialer.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicePage : ContentPage
    {
        public ServicePage()
        {
            InitializeComponent();
            // The extra top and bottom padding on this device shape keeps content clear of the
            // screen edges.
            if (Helpers.Common.IsIphoneX())
            {

                Padding = new Thickness(0, 35, 0, 15);
            }
            
            NavigationPage.SetHasNavigationBar(this, false);

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the source reloads whenever the page returns.
            if (Helpers.Common.isNetwork())
            {
                web_list.IsVisible = true;
                Stack_NoNetwork.IsVisible = false;
                web_list.Source = "https://support.example/kefu.html";
            }
            else
            {
                web_list.IsVisible = false;
                Stack_NoNetwork.IsVisible = true;
            }
        }


        private void Tap_TappedAsync(object sender, EventArgs e)
        {
            Helpers.ViewHelper.ClosePage();
        }


        private void web_list_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Any failure while reading the URL or opening the dialer is swallowed.
            try
            {
                string page = e.Url.ToString();
                if (page.Contains("?norvirex="))
                {
                    // Takes the text after the first '='; for example, "...?norvirex=123" yields
                    // "123".
                    string[] page1 = page.Split('=');
                    Device.OpenUri(new Uri(string.Format("tel:{0}", page1[1])));
                }
            }
            catch (Exception)
            {
            }

        }

        private void web_list_Navigating(object sender, WebNavigatingEventArgs e)
        {
           

        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            // Retry reuses the appearing logic to toggle the panels again.
            OnAppearing();
        }
    }
}
