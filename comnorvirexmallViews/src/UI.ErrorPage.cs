/*
 * Tells the user there is no network connection, with wording and an exit button that depend on
 * the platform. On Android the button closes the app through a platform service.
 */
using Xamarin.Forms;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views
{
    public partial class ErrorPage : ContentPage
    {
        public ErrorPage()
        {
            InitializeComponent();

            if (Helpers.Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);

            btnExit.Clicked += BtnExit_Clicked;
        }

        protected override void OnAppearing()
        {
            // iOS gets text asking the user to quit the app themselves and no exit button; other
            // platforms get a shorter message and a visible button.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                lbl_text.Text = "无网络连接，请退出程序检查网络后重试...";
                lbl_text.FontSize = Controls.Style.FontSize;
                btnExit.IsVisible = false;
            }
            else
            {
                lbl_text.Text = "无网络连接，请检查网络...";
                lbl_text.FontSize = Controls.Style.FontSize;
                btnExit.IsVisible = true;
            }
        }

        private void BtnExit_Clicked(object sender, System.EventArgs e)
        {
            // The handler acts only on Android, where DependencyService resolves iDroidMethod to
            // close the app; elsewhere a click does nothing.
            if (Device.OS == TargetPlatform.Android)
            {
                DependencyService.Get<iDroidMethod>().CloseApp();
            }
        }
    }
}
