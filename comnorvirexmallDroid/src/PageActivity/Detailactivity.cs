/*
 * Opens the Forms App from an Android activity directly on a ProductDetailsPage above a MainPage
 * root, taking the product GUID from the static App.Release at creation time.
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
    [Activity(Label = "Detailactivity")]
    class Detailactivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var NavPage = new NavigationPage(new MainPage());

            var communityActivityPage = new ProductDetailsPage();//传入要打开的页面
            // The value App.Release holds when OnCreate runs is what the page gets; reassigning
            // App.Release later does not change this page's ProductGuid.
            communityActivityPage.ProductGuid = App.Release;
            NavPage.PushAsync(communityActivityPage);

            LoadApplication(new App(NavPage, "jpush"));
        }
    }

}
