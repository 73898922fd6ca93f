/*
 * Shows a page without a navigation bar that loads the address in source into web_source when it
 * appears, and closes through ViewHelper when lbl_Close is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;

namespace com.norvirex.mall.Views.Hongbao
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HongbaoRulePage : ContentPage
    {
        /// <summary>
        /// Must be set before the page appears; if it stays empty, the web view and title keep
        /// their XAML values.
        /// </summary>
        public string source = string.Empty;
        public HongbaoRulePage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Checked on every appearance, so a source assigned later takes effect the next time
            // the page appears.
            if (!string.IsNullOrEmpty(this.source))
            {
                this.web_source.Source = this.source;
                lbl_Title.Text = "领取流程";
            }
           
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            // Only a tap on lbl_Close closes the page; taps from any other sender are ignored.
            if (sender.Equals(this.lbl_Close))
            {
                ViewHelper.ClosePage();
            }

        }
    }
}
