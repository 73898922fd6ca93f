/*
 * Starts the Forms App from an Android activity with a navigation stack of MainPage plus a
 * CategoryListPage on top in source mode "L", its LevelCode read from App.Release, so going back
 * lands on MainPage.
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
    [Activity(Label = "CategoryActivity")]
    class CategoryActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var NavPage = new NavigationPage(new MainPage());
            
            var communityActivityPage = new CategoryListPage();//传入要打开的页面
            // App.Release is read once, when the activity is created, so it must already hold the
            // level code at that moment.
            communityActivityPage.LevelCode = App.Release;
            communityActivityPage.LevelName = "";
            communityActivityPage.PageSource = "L";
            NavPage.PushAsync(communityActivityPage);

            LoadApplication(new App(NavPage, "jpush"));
        }
    }
}
