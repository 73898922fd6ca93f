/*
 * Shows the account security screen for the signed-in member. The constructor hides the navigation
 * bar and wires the close image, and each button opens either the cash account page or a
 * mobile-binding page. Which binding page opens depends on whether LoginClass.Login_Mobile holds a
 * number. The same value fills the phone label, but only on the page's first appearance.
 */
using System;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;

namespace com.norvirex.mall.Views.PersonalCenter
{
    /// <summary>
    /// 账户安全 页面
    /// </summary>
    public partial class AccountManagePage : ContentPage
    {
        /// <summary>
        /// 会员登录ID
        /// </summary>
        public string memLoginID { get; set; }
        /// <summary>
        /// One recognizer, attached only to img_Close in the constructor; Tgr_Tapped still checks
        /// the sender before closing.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Stays true until the first OnAppearing finishes, so the setup there runs once per page
        /// instance; later appearances skip it and keep the phone text first shown.
        /// </summary>
        bool loadLocker = true;
        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// 账户安全 页面构造
        /// </summary>
        public AccountManagePage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                // On devices that Common.IsIphoneX reports, insets the content 35 units at the top
                // and 15 at the bottom.
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            lbl_Title.Text = "账户安全";
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close)) ViewHelper.ClosePage();
        }

        /// <summary>
        /// 打开现金账户 界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_CashAccount_Clicked(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new CashAccountPage(), false);
        }
        /// <summary>
        /// 支付密码 按钮 点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_RePayPass_Clicked(object sender, EventArgs e)
        {
            // The page is chosen by whether a mobile number is bound: with none, the binding page
            // opens; with one, the page for changing the bound number opens. Type tells that page
            // which password the flow is for.
            if(string.IsNullOrEmpty(LoginClass.Login_Mobile))   //未绑定手机
            {
                ViewHelper.OpenPage(new BindingMobilePage() { Type = "修改支付密码" });

            }
            else
            {
                ViewHelper.OpenPage(new UpdataBindingMobilePage() { Type = "修改支付密码" });

            }

        }
        /// <summary>
        /// 登录密码 按钮 点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_ReLoginPass_Clicked(object sender, EventArgs e)
        {
            // Keeps a reference to this page so it can be handed to ViewHelper.RemovePage after
            // the next page is opened; of the button handlers, only this one calls RemovePage.
            var page = this;
            if (string.IsNullOrEmpty(LoginClass.Login_Mobile))   //未绑定手机
            {
                ViewHelper.OpenPage(new BindingMobilePage() { Type = "修改登录密码" });
            }
            else
            {
                ViewHelper.OpenPage(new UpdataBindingMobilePage() { Type = "修改登录密码" });

            }
            ViewHelper.RemovePage(page);
        }
        /// <summary>
        /// 绑定手机号 按钮 点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_BindingMobile_Clicked(object sender, EventArgs e)
        {
            string uptime = LoginClass.Login_Mobile;

            // Same test as string.IsNullOrEmpty: a null or empty number opens BindingMobilePage,
            // and any other value opens UpdataBindingMobilePage, here without a Type.
            if (uptime != null && uptime.Length > 0)
            {
                ViewHelper.OpenPage(new UpdataBindingMobilePage());

            }
            else
            {
                ViewHelper.OpenPage(new BindingMobilePage());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (loadLocker)
            {
                // A plain Label serves as BindingContext, carrying heights derived from screen
                // width: at 375 wide it requests 90, with a minimum of 45.
                Label holder = new Label();
                holder.HeightRequest = App.ScreenWidth * 0.24;
                holder.MinimumHeightRequest = App.ScreenWidth * 0.12;
                BindingContext = holder;
                // 判断手机号显示否
                string uptime = LoginClass.Login_Mobile;
                if (!string.IsNullOrEmpty(uptime))
                {
                    lbl_Phone.Text = uptime;
                }
                else
                {
                    lbl_Phone.Text = "";
                }
                loadLocker = false;
            }

        }
    }
}
