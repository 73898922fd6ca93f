/*
 * Receives payment results from the WXAPI SDK and turns a successful payment into a server order
 * update followed by navigation in the Forms app. OnCreate builds the API object and passes the
 * launching intent to HandleIntent, which calls OnResp on this activity. OnNewIntent does the same
 * for intents delivered to the reused single-top instance. OnResp reads the order number, price
 * and related fields from Models.LoginClass, so these must be filled before the payment starts.
 * Every path finishes the activity.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Tencent.MM.Sdk.Constants;
using Com.Tencent.MM.Sdk.Modelbase;
using Com.Tencent.MM.Sdk.Openapi;
using com.norvirex.mall.Helpers;
using Xamarin.Forms;
using Activity = Android.App.Activity;

namespace com.norvirex.mall.Droid.wxapi
{
    /// <summary>
    /// The SDK delivers payment results to an exported activity with this exact Java class name.
    /// The translucent theme keeps it from showing a visible screen.
    /// </summary>
    [Activity(Label = "WXPayEntryActivity", Exported = true, LaunchMode =Android.Content.PM.LaunchMode.SingleTop, Theme = "@android:style/Theme.Translucent", Name = "com.norvirex.mall.wxapi.WXPayEntryActivity")]
    public class WXPayEntryActivity : Activity, IWXAPIEventHandler
    {
        private String WX_APP_ID = "YOUR_WX_APP_ID";

        IWXAPI api;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            api = WXAPIFactory.CreateWXAPI(this, WX_APP_ID);
            // HandleIntent reads the SDK data in the intent and calls OnReq or OnResp on this
            // handler.
            api.HandleIntent(Intent, this);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replacing Intent makes later reads of this.Intent see the newest delivery rather
            // than the one that created the activity.
            this.Intent = intent;
            api.HandleIntent(intent, this);
        }

        /// <summary>
        /// Requests from the SDK are ignored; only responses are acted on.
        /// </summary>
        public void OnReq(BaseReq req)
        {
        }

        public void OnResp(BaseResp resp)
        {
            switch (resp.MyErrCode)
            {
                case ErrCode.ErrOk:
                    // On a successful payment, the order number and price are posted as form data,
                    // e.g. "OrderNumber=P123&totalPay=9.90". The server's reply decides what
                    // happens next.
                    NetHelper.Post_FormData(Common.appDomain + "order/weixinpay0204", "OrderNumber=" + Models.LoginClass.payOrderNo + "&totalPay=" + Models.LoginClass.payOrderPrice).ContinueWith(t =>
                    {
                        // A failed request shows its message. A cancelled task matches neither
                        // branch and does nothing.
                        if (t.Exception != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Toast.MakeText(Forms.Context, "修改订单状态异常:" + t.Exception.Message, ToastLength.Short).Show();
                            });
                        }
                        else if (t.Status == TaskStatus.RanToCompletion)
                        {
                            var result = t.Result;
                            // The reply is tested without regard to case. Text containing "ok"
                            // means success, then text containing "nopay" means failure, and any
                            // other text means paid but not updated.
                            if (result.ToUpper().Contains("OK"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The order number is tested for letters in this order: T, P,
                                    // j in either case, B, then the default. A number containing
                                    // two of them takes the first match.
                                    if (Models.LoginClass.payOrderNo.Contains("T"))
                                    {
                                        Common.SaveUserInfo(Models.LoginClass.Login_MemLoginID);
                                        Toast.MakeText(Forms.Context, "支付成功", ToastLength.Short).Show();
                                        ViewHelper.ClosePage();
                                        ViewHelper.OpenPage(new Views.PersonalCenter.VipContenPage(), false, false);
                                    }
                                    else if (Models.LoginClass.payOrderNo.Contains("P"))
                                    {
                                        Toast.MakeText(Forms.Context, "支付成功", ToastLength.Short).Show();
                                        // When Number is 1, 1 - 1 == 0 opens PinTuanLiji with
                                        // JoinNumber 0 and State 1. Any other value, such as 3,
                                        // opens pintuanfengxian.
                                        if (Models.LoginClass.Number - 1 == 0)
                                        {
                                            ViewHelper.ClosePage();
                                            ViewHelper.OpenPage(new Views.PinTuan.PinTuanLiji { ProductGuid = Models.LoginClass.Product_Guid, JoinNumber = 0, tid = Models.LoginClass.tid, State = 1 }, false, false);
                                        }
                                        else
                                        {
                                            ViewHelper.ClosePage();
                                            ViewHelper.OpenPage(new Views.PinTuan.pintuanfengxian(), false, false);
                                        }
                                    }
                                    else if (Models.LoginClass.payOrderNo.ToLower().Contains("j"))
                                    {
                                        // This branch only closes the activity and leaves the
                                        // current Forms page as it is.
                                        Toast.MakeText(Forms.Context, "支付成功", ToastLength.Short).Show();
                                        Finish();
                                    }
                                    else if (Models.LoginClass.payOrderNo.Contains("B"))
                                    {
                                        Common.SaveUserInfo(Models.LoginClass.Login_MemLoginID);
                                        // This branch shows no toast, and its navigation is queued
                                        // once more onto the main thread.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ViewHelper.ClosePage();
                                            ViewHelper.OpenPage(new Views.PersonalCenter.VIPShopList(), false, false);
                                        });
                                    }
                                    else
                                    {
                                        // Orders with none of the tested letters go to the
                                        // pending-shipment list for the logged-in member.
                                        Toast.MakeText(Forms.Context, "支付成功", ToastLength.Short).Show();
                                        ViewHelper.ClosePage();
                                        ViewHelper.OpenPage(new Views.PersonalCenter.Order.PendingShipmentPage { memLoginID = Models.LoginClass.Login_MemLoginID }, false, false);
                                    }
                                });
                            }
                            else if (result.ToLower().Contains("nopay"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Toast.MakeText(Forms.Context, "支付失败", ToastLength.Short).Show();
                                    Finish();
                                });

                            }
                            else
                            {
                                // The reply matched neither case, yet the user still lands on the
                                // pending-shipment list.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Toast.MakeText(Forms.Context, "支付成功，但修改订单状态失败", ToastLength.Short).Show();
                                    ViewHelper.ClosePage();
                                    ViewHelper.OpenPage(new Views.PersonalCenter.Order.PendingShipmentPage { memLoginID = Models.LoginClass.Login_MemLoginID }, false, false);
                                });
                            }
                        }
                    });
                    // Runs as soon as the request starts, without waiting for it. The continuation
                    // still runs later and navigates through ViewHelper and Forms.Context rather
                    // than through this activity.
                    Finish();
                    break;
                case ErrCode.ErrAuthDenied:
                    Toast.MakeText(Forms.Context, "支付失败", ToastLength.Short).Show();
                    Finish();
                    break;
                case ErrCode.ErrUserCancel:
                    Toast.MakeText(Forms.Context, "您已取消支付", ToastLength.Short).Show();
                    Finish();
                    break;
                // Any other error code finishes silently, with no toast.
                default:
                    Finish();
                    break;
            }
        }
    }
}
