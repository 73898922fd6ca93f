using Android.App;
using Android.OS;
using Com.Tencent.MM.Sdk.Modelpay;
using Com.Tencent.MM.Sdk.Openapi;
using com.norvirex.mall.Droid.Services;

namespace com.norvirex.mall.Droid
{
    /// <summary>
    /// Started by WX.WXPay with the order's prepay id, nonce, sign and timestamp from the server. It hands the
    /// payment to WeChat and closes; WeChat answers the app through wxapi.WXPayEntryActivity.
    /// </summary>
    [Activity(Label = "WXPayActivity", Theme = "@android:style/Theme.Translucent")]
    public class WXPayActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            IWXAPI api = WXAPIFactory.CreateWXAPI(this, WX.APP_ID);
            api.RegisterApp(WX.APP_ID);

            // The extra keys are the ones WX.WXPay puts.
            PayReq req = new PayReq();
            req.AppId = WX.APP_ID;
            req.PrepayId = Intent.GetStringExtra("payid");
            req.NonceStr = Intent.GetStringExtra("noncestr");
            req.TimeStamp = Intent.GetStringExtra("timestamp");
            req.PackageValue = "Sign=WXPay";
            req.Sign = Intent.GetStringExtra("sign");
            api.SendReq(req);

            Finish();
        }
    }
}
