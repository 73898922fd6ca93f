/*
 * Shows a payment URL in an embedded web view and, when the close icon is tapped, asks the server
 * for the order's state before choosing where to go next. Set url before the page appears, because
 * OnAppearing copies it into Browser. With a non-empty OrderID, the close tap sends a
 * GetOrderState request through NetHelper. The AsyncMsg callbacks move to the main thread, show a
 * toast, and either close the page or replace it with a group-buy page. A flag stops a second
 * request from starting while one is pending.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayPage : ContentPage
    {
        public string url { get; set; }
        TapGestureRecognizer tap = new TapGestureRecognizer();
        public string OrderID = string.Empty;
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// True when a status request may start; it is cleared as a request is sent and set back in
        /// the completion branches that handle a response.
        /// </summary>
        bool 防止多次点击 = true;
        public PayPage()
        {
            InitializeComponent();

            // On devices that Common.IsIphoneX reports, this reserves 35 units at the top and 15
            // at the bottom.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
        }

        private void Tap_Tapped(object sender, EventArgs e)
        {
            // The single recognizer is attached only to img_Close, so any other sender just closes
            // the page.
            if (sender.Equals(img_Close))
            {
                // With no order id, tapping close simply closes the page.
                if (!string.IsNullOrEmpty(OrderID))
                {
                    // Ignores repeat taps while an earlier status request is still waiting for its
                    // reply.
                    if (防止多次点击==false)
                    {
                        return;
                    }
                    防止多次点击 = false;
                    // The order id is appended to the query string as it is, without escaping.
                    string get = Common.appDomain + "GetOrderState/?ordernumber=" + OrderID;
                    AsyncMsg ayncs = new AsyncMsg();
                    ayncs.Completion +=
                        (JsonData, Json) =>
                        {
                            Device.BeginInvokeOnMainThread((() =>
                            {
                                // A null parse result falls through to the else branch below,
                                // which toasts and closes.
                                var data = NetHelper.LoadTryTwo(JsonData.ToString());
                                if (data != null)
                                {
                                    // The codes "error", "300" and "400" each show a toast,
                                    // re-enable taps and close the page. Only "200" continues. Any
                                    // other value matches no branch, so nothing happens.
                                    if (data["result"].ToString().Equals("error"))
                                    {
                                        ihud.Show_Toast("订单查询失败");
                                        防止多次点击 = true;
                                        ViewHelper.ClosePage();
                                        return;
                                    }
                                    if (data["result"].ToString().Equals("300"))
                                    {
                                        ihud.Show_Toast("订单未支付");
                                        防止多次点击 = true;
                                        ViewHelper.ClosePage();
                                        return;
                                    }
                                    if (data["result"].ToString().Equals("400"))
                                    {
                                        ihud.Show_Toast("订单号不存在");
                                        防止多次点击 = true;
                                        ViewHelper.ClosePage();
                                        return;
                                    }
                                    if (data["result"].ToString().Equals("200"))
                                    {
                                        // When LoginClass.Number is 1, this page is replaced with
                                        // a PinTuanLiji built from LoginClass's product guid and
                                        // tid, with JoinNumber 0 and State 1.
                                        if (LoginClass.Number-1 == 0)
                                        {
                                            PinTuanLiji pinTuanLiji = new PinTuanLiji();
                                            pinTuanLiji.ProductGuid = LoginClass.Product_Guid;
                                            pinTuanLiji.JoinNumber = 0;
                                            pinTuanLiji.tid = LoginClass.tid;
                                            pinTuanLiji.State = 1;
                                            ViewHelper.RemovePage(this);
                                            ViewHelper.OpenPage(pinTuanLiji, false, false);
                                            防止多次点击 = true;
                                        }
                                        else
                                        {
                                            // Otherwise the pintuanfengxian page opens first, and
                                            // this page is removed after it.
                                            ViewHelper.OpenPage(new pintuanfengxian(), false, false);
                                            ViewHelper.RemovePage(this);
                                            防止多次点击 = true;
                                        }
                                    }
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread((() =>
                                    {
                                        ihud.Show_Toast("订单号为空");
                                        防止多次点击 = true;
                                        ViewHelper.ClosePage();
                                    }));
                                }

                            }));
                        };
                    // Runs when the request fails; it shows a failure toast and closes the page.
                    ayncs.Cancel +=
                        (ErrorData, Error) =>
                        {
                            Device.BeginInvokeOnMainThread((() =>
                            {
                                ihud.Show_Toast("订单查询失败！");
                                ViewHelper.ClosePage();
                            }));
                        };
                    // Returns straight away; the Completion or Cancel handler runs later, when the
                    // request finishes.
                    NetHelper.GetStringByUrl(get, ayncs);
                }
                else
                {
                    ViewHelper.ClosePage();
                }
            }
            else
            {
                ViewHelper.ClosePage();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The url is assigned again each time the page appears, not only the first time.
            Browser.Source = url;
        }
    }
}
