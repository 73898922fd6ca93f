/*
 * Full-screen page with no navigation bar whose only behaviour is to close itself when img_Close
 * is tapped; all other content comes from its XAML.
 */
using System;
using com.norvirex.mall.Helpers;
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    public partial class AgreementPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public AgreementPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                // Same iPhone X padding as the other full-screen pages.
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
    }
}
