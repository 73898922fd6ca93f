/*
 * Settings screen of the personal center. It shows the signed-in member's name, ID and photo from
 * the static LoginClass fields, opens the account, about and address pages on taps, and signs the
 * member out. The fields are reread in OnAppearing, so returning from a child page shows their
 * current values. Sign-out clears the session guid and saved credentials before unwinding the
 * navigation stack.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using com.norvirex.mall.Views.PersonalCenter.Order;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class setupPage : ContentPage
    {
        public setupPage()
        {
            InitializeComponent();
            if (com.norvirex.mall.Helpers.Common.IsIphoneX())
            {
                // Extra top and bottom padding is applied only when the helper reports an iPhone
                // X.
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // When no real name is set, the login ID is shown as the user name instead.
            if (string.IsNullOrEmpty(LoginClass.Login_RealName))
            {
                lbl_username.Text = LoginClass.Login_MemLoginID;
            }
            else
            {
                lbl_username.Text = LoginClass.Login_RealName;
            }
            lbl_userId.Text = LoginClass.Login_MemLoginID;
            img_Headimg.Source = LoginClass.Login_Photo;
            // The Label is not added to the page; it becomes the binding context carrying two
            // heights, so with a screen width of 375 HeightRequest is 90 and MinimumHeightRequest
            // is 45.
            Label segment = new Label();
            segment.HeightRequest = App.ScreenWidth * 0.24;
            segment.MinimumHeightRequest = App.ScreenWidth * 0.12;
            BindingContext = segment; 
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // The tapped sender is compared against three stack layouts; any other sender does
            // nothing.
            if (sender.Equals(Stack_anquan))
            {
                //账户与安全
                AccountManagePage page = new AccountManagePage();
                // The account page receives the current login ID before it opens.
                page.memLoginID = LoginClass.Login_MemLoginID;
                ViewHelper.OpenPage(page, false, false);
            }
            else if (sender.Equals(Stack_guanyu))
            {
                //关于我们
                ViewHelper.OpenPage(new VersionPage(), false, false);
            }
            else if(sender.Equals(Stack_shouhuo))
            {
                //我的收货地址
                ViewHelper.OpenPage(new AddressPage(), false, false);
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The session guid and the saved account and password are wiped before any page is
            // closed.
            LoginClass.Login_Guid = string.Empty;
            com.norvirex.mall.Helpers.Settings.loginAccount = "";
            com.norvirex.mall.Helpers.Settings.loginPassword = "";
            // The personal center page is removed, this page is closed, then the app navigation
            // pops back to its root page.
            ViewHelper.RemovePage(ViewHelper.CenterPage);
            ViewHelper.ClosePage();
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();

        }

    }
}
