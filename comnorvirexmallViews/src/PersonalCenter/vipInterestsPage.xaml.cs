/*
 * Shows a VIP benefits image with a slide-up share panel, and shares a referral web page built
 * from the logged-in member ID. All taps go to one handler, which picks its branch by comparing
 * the sender with named XAML elements. Sharing goes through the WeChat and QQ services resolved
 * from DependencyService. On iOS, the QQ options are greyed out and tapping them shows a toast
 * instead.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class vipInterestsPage : ContentPage
    {
        iHUD ihud = DependencyService.Get<iHUD>();
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Built once when the page instance is created, from the member login ID at that moment.
        /// </summary>
        string Shareurl = Common.wfxDomain + "vipEquities.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
        string title = "优选汇—VIP权益中心";
        string content = "加入优选汇vip会员，享8大特权，轻轻松松月入万元 免费商品领不完！";
        string 分享图片 = "http://media.store.example/images/footVipIcon.png";
        /// <summary>
        /// Stays true unless OnAppearing runs on iOS; it gates both QQ share branches.
        /// </summary>
        bool QQState = true;
        public vipInterestsPage()
        {
            InitializeComponent();
            // Adds top and bottom padding on iPhone X, since the page hides the navigation bar.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QQState = false;
                    lbl_HY.TextColor = Color.FromHex("#9a999a");
                    lbl_KJ.TextColor = Color.FromHex("#9a999a");
                });
            }
            // Keeps the image's aspect ratio tied to the screen width: for example, 375 wide gives
            // a height of 922.5.
            img_vip1.HeightRequest = App.ScreenWidth * 2.46;
        }

        private async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // Moves the panel 200 units down, shows the overlay, then slides the panel up into
                // place over 250 ms.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;

            }
            else if (sender.Equals(st_black))
            {
                // The overlay tap and the close icon below hide the panel the same way.
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(Stack_WXF))
            {
                // The fourth argument picks the WeChat target: "Chat" here, "Friends" below.
                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            else if (sender.Equals(Stack_HY))
            {
                // While QQState is false, this shows a toast and returns without calling the QQ
                // service.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                iqq.QQShare(Shareurl, title, content, 分享图片, "hy");
            }
            else if (sender.Equals(Stack_KJ))
            {
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                // The final "hy" or "kj" argument is what separates the two QQ share targets.
                iqq.QQShare(Shareurl, title, content, 分享图片, "kj");
            }
        }
    }
}
