/*
 * Hosts the home view with a footer of five tabs. The constructor wires one shared tap recognizer
 * to all five tabs and publishes the home view through ViewHelper. OnAppearing loads the home data
 * and tries an auto-login the first time the page shows with a network; without a network it opens
 * an ErrorPage and tries again on the next appearance. isShow blocks further tab taps once a tab
 * has opened a page, and is set back on the next appearance (or at once for the cart tab).
 */
using System;
using System.Threading.Tasks;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    /// <summary>
    /// 首页：上方是 MainView，下方是底部导航（首页、代理、分类、购物车、我的）。
    /// </summary>
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// A single recognizer instance serves all five footer buttons, so Tgr_Tapped tells the
        /// tabs apart by comparing sender with each button.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// False from the moment a tab opens a page until OnAppearing runs again, so repeated taps
        /// during navigation are ignored.
        /// </summary>
        bool isShow = true;
        /// <summary>
        /// Set only after the network check passes, so an appearance without a network leaves it
        /// false and the next appearance retries.
        /// </summary>
        bool isLoaded = false;

        public MainPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            // Other pages reach this page's home view through ViewHelper.mainview, so it must be
            // set before any of them use it.
            ViewHelper.mainview = mainview;

            tgr.Tapped += Tgr_Tapped;
            btn_Footer_home.GestureRecognizers.Add(tgr);
            btn_Footer_tip.GestureRecognizers.Add(tgr);
            btn_Footer_cate.GestureRecognizers.Add(tgr);
            btn_Footer_cart.GestureRecognizers.Add(tgr);
            btn_Footer_center.GestureRecognizers.Add(tgr);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Every size allocation overwrites the app-wide screen size, so App.ScreenWidth and
            // App.ScreenHeight hold the latest width and height given to this page.
            App.ScreenWidth = width;
            App.ScreenHeight = height;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reset on every appearance, including a return from a tab's page, which re-enables
            // the tabs.
            isShow = true;
            if (isLoaded)
            {
                // Once loaded, later appearances skip both the data load and the auto-login.
                return;
            }
            // Without a network the error page is shown instead of the home.
            if (!Common.isNetwork())
            {
                ViewHelper.OpenPage(new ErrorPage(), false, false);
                return;
            }
            isLoaded = true;
            // LoadData waits for every section's request to start, so it runs off the main thread.
            Task.Run(() => mainview.LoadData());
            // Runs right after the load is started, without waiting for it to finish.
            AutoLogin();
        }

        /// <summary>
        /// 以保存的账号密码自动登录（退出登录时清空）
        /// </summary>
        void AutoLogin()
        {
            string account = Settings.loginAccount;
            string password = Settings.loginPassword;
            if (LoginClass.IsLogin || string.IsNullOrEmpty(account) || string.IsNullOrEmpty(password))
            {
                return;
            }
            // The account and password are URL-escaped before they go into the form body, so
            // characters such as '&' or '=' cannot split the fields.
            NetHelper.Post_FormData(Common.appDomain + "account/login/", "MemLoginID=" + Uri.EscapeDataString(account) + "&Pwd=" + Uri.EscapeDataString(password)).ContinueWith(async t =>
            {
                // A faulted or cancelled request is dropped without notice, and the member stays
                // logged out.
                if (t.Status != TaskStatus.RanToCompletion)
                {
                    return;
                }
                var jsondata = NetHelper.LoadTryTwo(t.Result);
                if (jsondata["return"]?.ToString() == "200")
                {
                    // The member ID sent to SaveUserInfo is the one the server returns, not the
                    // saved account text.
                    await Common.SaveUserInfo(jsondata["MemLoginID"].ToString());
                }
            });
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // Each tab checks isShow, so a double tap opens one page only; the home tab scrolls
            // the home back to its top.
            if (sender.Equals(btn_Footer_home))
            {
                // Only the home tab ignores isShow: it never opens a page, so it cannot stack one.
                mainview.scrollTop();
            }
            else if (sender.Equals(btn_Footer_tip))
            {
                if (!isShow)
                {
                    return;
                }
                isShow = false;
                ViewHelper.OpenPage(ViewHelper.AgentListPage, false, false);
            }
            else if (sender.Equals(btn_Footer_cate))
            {
                if (!isShow)
                {
                    return;
                }
                isShow = false;
                ViewHelper.OpenPage(ViewHelper.CatePage, false, false);
            }
            else if (sender.Equals(btn_Footer_cart))
            {
                if (!isShow)
                {
                    return;
                }
                isShow = false;
                OpenCartPage();
            }
            else if (sender.Equals(btn_Footer_center))
            {
                if (!isShow)
                {
                    return;
                }
                isShow = false;
                if (!LoginClass.IsLogin)
                {
                    ViewHelper.OpenPage(ViewHelper.LoginPage, false, false);
                }
                else
                {
                    ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
                }
            }
        }

        public void OpenCartPage()
        {
            if (!LoginClass.IsLogin)
            {
                // Unlike the centre tab's shared ViewHelper.LoginPage, the cart path builds a
                // fresh LoginPage whose JumpPage points back to this page.
                ViewHelper.OpenPage(new LoginPage { JumpPage = this }, false, false);
            }
            else
            {
                ViewHelper.OpenPage(ViewHelper.CartPage, false, false);
            }
            // Set back at once, unlike the other tabs, which wait for OnAppearing; this also
            // covers calls from outside the footer.
            isShow = true;
        }
    }
}
