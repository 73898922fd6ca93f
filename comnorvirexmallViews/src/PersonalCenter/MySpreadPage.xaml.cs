/*
 * Shows a member's promotion page: on each appearance it points a web view and a QR-code image at
 * server pages keyed by the logged-in member ID, and it offers a share panel that slides up. One
 * tap recognizer is attached to every tappable view, and Tgr_Tapped routes each tap by comparing
 * the sender: it closes the page, animates the panel, hides a banner, or hands the same promotion
 * URL to the iWX or iQQ service. QQState is cleared on iOS in OnAppearing, and while it is false
 * the two iQQ targets show a toast instead of sharing.
 */
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MySpreadPage : ContentPage
	{
		/// <summary>
		/// Shared by all nine tappable views registered in the constructor, so a tap on any of them
		/// lands in Tgr_Tapped, which tells them apart by sender.
		/// </summary>
		private TapGestureRecognizer tgr = new TapGestureRecognizer();
		iHUD ihud = DependencyService.Get<iHUD>();
		iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Stays true except on iOS, where OnAppearing clears it; while false, Stack_HY and
        /// Stack_KJ only show a toast.
        /// </summary>
        bool QQState = true;

        public MySpreadPage()
		{
			InitializeComponent();
            if (Helpers.Common.IsIphoneX())
            {
                Padding = new Thickness(0,35,0,15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);
            img_closeimg.GestureRecognizers.Add(tgr);
            img_fengxian.GestureRecognizers.Add(tgr);
            Stack_HY.GestureRecognizers.Add(tgr);
            Stack_KJ.GestureRecognizers.Add(tgr);
            Stack_WXF.GestureRecognizers.Add(tgr);
            Stack_WXQ.GestureRecognizers.Add(tgr);
            img_Share_Close.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On iOS the two iQQ targets are greyed out and stay disabled for every later tap,
            // since nothing sets QQState back to true.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QQState = false;
                    lbl_HY.TextColor = Color.FromHex("#9a999a");
                    lbl_KJ.TextColor = Color.FromHex("#9a999a");
                });
            }
            // Height is 1.5 times the screen width, e.g. a width of 375 gives 562.5.
            Img_Sperad.HeightRequest = App.ScreenWidth * 1.5;
            // Both sources are rebuilt on every appearance from the current Login_MemLoginID, so a
            // changed login is picked up when the page returns.
            web_Server.Source = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid=" + LoginClass.Login_MemLoginID;
            Img_Sperad.Source =Helpers.Common.wfxDomain + "QrCodeNew.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
        }

        /// <summary>
        /// 图标事件点击方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void Tgr_Tapped(object sender, EventArgs e)
        {
            // The checks are separate ifs, but a sender equals at most one of these views, so only
            // one branch runs per tap.
            if (sender.Equals(img_Close))
            {
                Helpers.ViewHelper.ClosePage();
            }
            if (sender.Equals(img_fengxian))
            {
                // Moves the panel 200 units down, shows the dark backdrop, then slides the panel
                // back to its resting place, taking 250 ms for each move.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            // Tapping the backdrop and tapping the panel's own close image do the same thing: hide
            // the backdrop at once, then slide the panel down before hiding it.
            if (sender.Equals(st_black))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            if (sender.Equals(img_closeimg))
            {
                st_Daili.IsVisible = false;
                img_closeimg.IsVisible = false;
            }
            if (sender.Equals(Stack_WXF))
            {
                string url = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid="+ LoginClass.Login_MemLoginID;
                // The second-to-last argument picks the share target: "Chat" here and "Friends"
                // for Stack_WXQ; the URL is the same page loaded into web_Server.
                iwx.shareWebPage(url, "乐享购-F2C会员制电商领跑者", "加入乐享购会员购物可节省25%，乐享购汇聚全球数百万品牌正品，从厂家直接发货，价格降至最低，300万人已经在使用哦", "Chat", "http://app.shop.example/ImgUpload/applogo.png");
            }
            if (sender.Equals(Stack_WXQ))
            {
                string url = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid=" + LoginClass.Login_MemLoginID;
                iwx.shareWebPage(url, "乐享购-F2C会员制电商领跑者", "加入乐享购会员购物可节省25%，乐享购汇聚全球数百万品牌正品，从厂家直接发货，价格降至最低，300万人已经在使用哦", "Friends", "http://app.shop.example/ImgUpload/applogo.png");
            }
            if (sender.Equals(Stack_HY))
            {
                // iQQ targets only share when QQState is true; the final argument, "hy" here and
                // "kj" below, selects the target, and the "kj" call passes a shorter title.
                if (QQState==false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }
                else {
                    string url = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid=" + LoginClass.Login_MemLoginID;
                    iqq.QQShare(url, "乐享购-F2C会员制电商领跑者", "加入乐享购会员购物可节省25%，乐享购汇聚全球数百万品牌正品，从厂家直接发货，价格降至最低，300万人已经在使用哦", "http://app.shop.example/ImgUpload/applogo.png", "hy");
                }
            }
            if (sender.Equals(Stack_KJ))
            {
                if (QQState == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }
                else {
                    string url = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid=" + LoginClass.Login_MemLoginID;
                    iqq.QQShare(url, "乐享购", "加入乐享购会员购物可节省25%，乐享购汇聚全球数百万品牌正品，从厂家直接发货，价格降至最低，300万人已经在使用哦", "http://app.shop.example/ImgUpload/applogo.png", "kj");
                }
            }
        }
    }
}
