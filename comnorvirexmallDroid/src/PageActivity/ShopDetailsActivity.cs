/*
 * Launches the Forms App from an Android activity on a ShopDetailsPage stacked over MainPage,
 * taking the store ID from App.Release.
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
using com.norvirex.mall.Views.Shop;

namespace com.norvirex.mall.Droid.PageActivity
{
    [Activity(Label = "ShopDetailsActivity")]
    class ShopDetailsActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var NavPage = new NavigationPage(new MainPage());

            var communityActivityPage = new ShopDetailsPage();//传入要打开的页面
            // Because the ID comes from the shared App.Release field, a value left there by a
            // different launch path would open the wrong store.
            communityActivityPage.StoreID = App.Release;
            NavPage.PushAsync(communityActivityPage);

            LoadApplication(new App(NavPage, "jpush"));
        }
    }
}
