/*
 * A second activity that loads the shared App inside a NavigationPage already rooted at MainPage,
 * passing "jpush" rather than MainActivity's "homepage".
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using com.norvirex.mall.Views;

namespace com.norvirex.mall.Droid
{
    [Activity(Label = "MainPageActivity")]
    class MainPageActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            var page = new NavigationPage(new MainPage());
            LoadApplication(new App(page, "jpush"));
        }
    }
}
