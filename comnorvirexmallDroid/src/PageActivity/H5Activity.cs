/*
 * Launches the Forms App from an Android activity on an ActivityPage over MainPage, using the
 * static App.Release as that page's WebSource.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid.PageActivity
{
    [Activity(Label = "H5Activity")]
    class H5Activity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var NavPage = new NavigationPage(new MainPage());

            var communityActivityPage = new ActivityPage();//传入要打开的页面
            // The same App.Release field carries a GUID, store ID or level code for the other
            // activities, so it must hold the web source right before this one starts.
            communityActivityPage.WebSource = App.Release;
            NavPage.PushAsync(communityActivityPage);

            LoadApplication(new App(NavPage, "jpush"));
        }
    }
}
