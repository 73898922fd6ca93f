/*
 * Launches the Forms App from an Android activity on the VIP content page when LoginClass reports
 * a logged-in user, and otherwise on ViewHelper's login page, either one pushed over MainPage.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using com.norvirex.mall.Views;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Models;

namespace com.norvirex.mall.Droid.PageActivity
{
    [Activity(Label = "VipExplainActivity")]
    class VipExplainActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var NavPage = new NavigationPage(new MainPage());
            // Login state is checked once, at creation; nothing in this activity reacts to a login
            // that happens afterwards.
            if (LoginClass.IsLogin)
            {

                var communityActivityPage = new VipContenPage();//传入要打开的页面
                NavPage.PushAsync(communityActivityPage);                
            }
            else
            {             
                NavPage.PushAsync(ViewHelper.LoginPage);
            }

            LoadApplication(new App(NavPage, "jpush"));
        }
    }
}
