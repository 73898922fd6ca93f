/*
 * Starts the Forms App from an Android activity on a bare MainPage inside a NavigationPage with
 * nothing pushed above it, passing the same "jpush" argument to App as the other page activities.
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
    [Activity(Label = "MainPageActivity")]
    class MainPageActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var NavPage = new NavigationPage(new MainPage());
   
            LoadApplication(new App(NavPage, "jpush"));
        }
    }
}
