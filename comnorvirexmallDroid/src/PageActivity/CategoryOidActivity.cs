/*
 * Starts the Forms App from an Android activity on a CategoryListPage in mode "O" stacked over
 * MainPage, passing two static App values: Odetail unchanged and Release as Ooid.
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
    [Activity(Label = "CategoryOidActivity")]
    class CategoryOidActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var NavPage = new NavigationPage(new MainPage());

            var communityActivityPage = new CategoryListPage();//传入要打开的页面
            communityActivityPage.Odetail=App.Odetail;//odetail
            communityActivityPage.Ooid = App.Release;
            // The letter set here goes with Ooid and Odetail, as "L" goes with LevelCode and "S"
            // with SearchName in the sibling activities.
            communityActivityPage.PageSource = "O";
            NavPage.PushAsync(communityActivityPage);

            LoadApplication(new App(NavPage, "jpush"));
        }
    }
}
