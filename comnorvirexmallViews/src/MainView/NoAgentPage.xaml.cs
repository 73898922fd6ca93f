/*
 * Shows a promotional image with a button that opens the agent order page for logged-in users, or
 * the login page otherwise, plus a close image that dismisses the page when tapped.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.MainView
{
    public partial class NoAgentPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        public NoAgentPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0d, 35d, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped; ;
            img_Close.GestureRecognizers.Add(tgr); 
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Makes the height about 5.88 times the screen width, so a width of 375 requests a
            // height of roughly 2206.
            Img_Sperad.HeightRequest = App.ScreenWidth / 0.17;
            // The image URL is rebuilt from the Common.appPay prefix every time the page appears.
            Img_Sperad.Source = Common.appPay + "ImgUpload/daili.jpg";
        
        }

        private void Btn_Sperad_clicked(object senders, System.EventArgs e)
        {
            if (LoginClass.IsLogin == true)
            {
                ViewHelper.OpenPage(new AgentOrderPage());
            }
            else
            {
                ViewHelper.OpenPage(new LoginPage()
                {
                    JumpPage = this
                });
            }
          
        }

        private void Tgr_Tapped(object sender, System.EventArgs e)
        {
            // The recognizer is attached only to img_Close, so taps from that image pass this
            // check.
            if (sender.Equals(img_Close))
                ViewHelper.ClosePage();

        }
    }
}
