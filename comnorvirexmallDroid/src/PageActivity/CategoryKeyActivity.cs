/*
 * Starts the Forms App from an Android activity on a CategoryListPage in keyword-search mode,
 * pushed over a MainPage root so that back navigation returns to MainPage, with the same "jpush"
 * argument to App as the sibling page activities.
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
    [Activity(Label = "CategoryKeyActivity")]
    class CategoryKeyActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var NavPage = new NavigationPage(new MainPage());

            // PageSource "S" with SearchName taken from App.Release, so App.Release must be set
            // before this activity starts.
            var communityActivityPage = new CategoryListPage();//传入要打开的页面
            communityActivityPage.SearchName = App.Release;
            communityActivityPage.PageSource = "S";
            NavPage.PushAsync(communityActivityPage);

            LoadApplication(new App(NavPage, "jpush"));
        }
    }
}
