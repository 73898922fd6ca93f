/*
 * Sets up the Android host for the shared Forms app. It initializes Xamarin.Forms and the native
 * libraries (Umeng analytics, ZXing scanner, carousel renderer, WeChat API, JPush), stores this
 * activity in the static PA fields of the platform service classes, locks the screen to portrait
 * and loads App with an empty NavigationPage and "homepage". OnResume reports each resume to
 * Umeng.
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
using CarouselView.FormsPlugin.Android;
using Com.Umeng.Analytics;
using AsNum.XFControls.Droid;
using CN.Jpush.Android.Api;
using com.norvirex.mall.Models;
using com.norvirex.mall.Droid.Services;

namespace com.norvirex.mall.Droid
{
    [Activity(Label = "com.norvirex.mall", Icon = "@drawable/icon", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsApplicationActivity
    {
        public static readonly string APP_ID = "WECHAT_APP_ID_PLACEHOLDER";
        public static Com.Tencent.MM.Sdk.Openapi.IWXAPI wxApi;

        protected override void OnCreate(Bundle bundle)
        {
            
            base.OnCreate(bundle);
            AsNumAssemblyHelper.HoldAssembly();
            global::Xamarin.Forms.Forms.Init(this, bundle);
            MobclickAgent.SetDebugMode(true);
            // Forms.Context is read here, so this must stay after Forms.Init, which is what makes
            // the context available.
            App.appHeight = Forms.Context.Resources.DisplayMetrics.WidthPixels;
            App.appWidth = Forms.Context.Resources.DisplayMetrics.HeightPixels;
            MobclickAgent.StartWithConfigure(new MobclickAgent.UMAnalyticsConfig(Forms.Context, "UMENG_APP_KEY_PLACEHOLDER", "ServerManager"));
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
            CarouselViewRenderer.Init();

            wxApi = Com.Tencent.MM.Sdk.Openapi.WXAPIFactory.CreateWXAPI(this, APP_ID, true);
            wxApi.RegisterApp(APP_ID);

            //注册Activity
            OpenUrl.PA = this;
            SaveImage.PA = this;
            WX.PA = this;
            QQ.PA = this;
            Scanner.PA = this;
            GetVersion.PA = this;
            JPushInterface.SetDebugMode(true);
            JPushInterface.Init(this);     		// 初始化 JPush
            string s = JPushInterface.GetRegistrationID(this);
            this.RequestedOrientation = ScreenOrientation.Portrait;
            var page = new NavigationPage();
            // The only differences from MainPageActivity's load are the empty NavigationPage,
            // where that activity roots it at MainPage, and the "homepage" argument in place of
            // "jpush".
            LoadApplication(new App(page,"homepage"));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Called after base.OnResume, so the activity has finished resuming before Umeng is
            // told.
            MobclickAgent.OnResume(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
    }
}
