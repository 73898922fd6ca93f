/*
 * Launches the Forms App from an Android activity with FreeNaPage pushed over MainPage; unlike
 * most sibling activities it reads no static App value, so nothing has to be prepared before it
 * starts.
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
using com.norvirex.mall.Views.Category;

namespace com.norvirex.mall.Droid.PageActivity
{
    [Activity(Label = "FreePageActivity")]
    public class FreePageActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var NavPage = new NavigationPage(new MainPage());

            var communityActivityPage = new FreeNaPage();//传入要打开的页面
            NavPage.PushAsync(communityActivityPage);

            LoadApplication(new App(NavPage, "jpush"));
        }
    }
}
