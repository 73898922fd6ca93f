/*
 * Search screen with no navigation bar, padded on iPhone X. Searching opens CategoryListPage with
 * PageSource "S" and the typed text as SearchName, and tapping the close image closes the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.Category;
namespace com.norvirex.mall.Views
{
	public partial class SearchPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public string Result = string.Empty;
        public SearchPage()
        {
            InitializeComponent();

            if (Helpers.Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
           
        }
        void Sear_clicked(object sender, EventArgs e)
        {
            // A null Text becomes an empty string, so an empty search still opens the list page
            // instead of passing null on.
            string text = (sear.Text ?? string.Empty).ToString();

            ViewHelper.OpenPage(new CategoryListPage() { PageSource = "S", SearchName = text },false,false);
        }
       
        void Tgr_Tapped(object sender, EventArgs e)
        {
            // The constructor attaches tgr only to img_Close, so taps from any other sender are
            // ignored.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }

            
		}
	}
}
