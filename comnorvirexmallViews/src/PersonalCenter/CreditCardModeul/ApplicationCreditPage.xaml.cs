/*
 * Offers two credit card application links on a full-screen page. On each appearance it binds a
 * Label whose HeightRequest is derived from screen width, and sets the two card images. One tap
 * handler matches the sender to the close label or an image. It then either closes the page or
 * opens the matching address, showing a toast if opening throws.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using AsNum.XFControls;
using CarouselView.FormsPlugin.Abstractions;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PersonalCenter.CreditCardModeul
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationCreditPage : ContentPage
    {
        /// <summary>
        /// Resolved once per page instance and used only for failure toasts.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        public ApplicationCreditPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                // Adds 35 top and 15 bottom inset when Common.IsIphoneX() returns true.
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This Label is never shown; bindings only read its HeightRequest. With ScreenWidth
            // 375: (375 − 20) × 0.7 = 248.5.
            var m = new Label()
            {
                HeightRequest = (App.ScreenWidth - 20.0) * 0.7
            };
            this.BindingContext = m;

            img_icbc.Source = "icon_icbcbg.png";
            img_bic.Source = "icon_bicbg.png";
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A sender matching none of the three controls is ignored.
            if (sender.Equals(lbl_Close))
            {
                ViewHelper.ClosePage();
                return;
            }
            else if (sender.Equals(img_icbc))
            {
                try
                {
                    Device.OpenUri(new Uri("https://mims.icbc.com.cn/IMServiceServer/servlet/ICBCBaseReqNSServlet?dse_operationName=ApplyCreditCardOp&paraPromoCode=YOUR_PROMO_CODE"));
                }
                catch
                {
                    // Runs the toast on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("打开信用卡失败");
                    });
                }
            }
            else if (sender.Equals(img_bic))
            {
                try
                {
                    Device.OpenUri(new Uri("https://wm.cib.com.cn/application/cardapp/newfast/ApplyCard/toSelectCard?id=YOUR_REFERRAL_ID&from=singlemessage&isappinstalled=0"));
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("打开信用卡失败");
                    });
                }
            }
        }

    }
}
