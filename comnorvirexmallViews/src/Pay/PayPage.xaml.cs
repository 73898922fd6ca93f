/*
 * Shows a payment or information web page in Browser and decides where to go when the close icon
 * is tapped. Both choices depend on the string Type that the opener sets. Callers set Type, url
 * and, for some types, OrderNumber before the page appears, because OnAppearing reads them; the
 * order page, for instance, sets "shoporder" and an Alipay url. For "Agent" and "ye", closing
 * first asks the server for the order state and routes on the result, and 防止多次点击 blocks repeat
 * taps while that query is open. Any type not listed loads a pay address built from the member ID,
 * Login_Pwd, OrderNumber and Guid.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Models;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using CarouselView.FormsPlugin.Abstractions;
using com.norvirex.mall.Views.PersonalCenter.Order;
using com.norvirex.mall.Views.PersonalCenter;

namespace com.norvirex.mall.Views.Pay
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayPage : ContentPage
    {
        /// <summary>
        /// A single recognizer attached to img_Close. Its Tapped handler still checks the sender
        /// before acting.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public string Memloginid { get; set; }

        public string MemPwd { get; set; }

        public string url { get; set; }
        /// <summary>
        /// Guid is used only by the default branch of OnAppearing, where it is sent as productguid.
        /// </summary>
        public string Guid = string.Empty;

        /// <summary>
        /// Type chooses both what OnAppearing loads and what closing does. It starts empty, and an
        /// empty Type matches no named value, so both methods fall to their default branches.
        /// </summary>
        public string Type = string.Empty;

        /// <summary>
        /// For "Agent" and "ye", an empty OrderNumber skips the state query altogether.
        /// </summary>
        public string OrderNumber { get; set; }

        /// <summary>
        /// True while no order-state query is pending. It is set false before a query and back to
        /// true on the "error", "300", "400" and null-reply paths. A "200" result leaves it false
        /// because this page is being replaced.
        /// </summary>
        bool 防止多次点击=true;

        Services.iStatistical iStatistical = DependencyService.Get<Services.iStatistical>();

        Services.iHUD ihud = DependencyService.Get<Services.iHUD>();

        public PayPage()
        {
            InitializeComponent();




            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(
                 left: 0,
                    top: 35,
                    right: 0,
                    bottom: 15);
            }




            // With the navigation bar hidden, this page is closed through img_Close and its
            // handler.
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// Routes on Type. "order", "Explain" and "HKT" just close the page. "shoporder" and any
        /// type not listed open the member's AllOrderPage and remove this page. "Agent" and "ye"
        /// check the order state first.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                if (Type.Equals("order"))
                {
                  

                    ViewHelper.ClosePage();
                }
                else if (Type.Equals("Agent"))
                {

                    if (!string.IsNullOrEmpty(this.OrderNumber))
                    {

                        if (防止多次点击)
                        {

                            防止多次点击 = false;
                            // The state query sends OrderNumber unescaped in the ordernumber
                            // parameter.
                            var state_url = Common.appDomain + "GetOrderState/?ordernumber=" + OrderNumber;
                            AsyncMsg msg = new AsyncMsg();
                            msg.Completion += (JsonData, Json) =>
                            {

                                try
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // "error", "300" and "400" each show a toast, reset the
                                        // guard and close. For "Agent", "200" sets Login_isWDStore
                                        // to 1 and IsPayVip to "1" and replaces this page with
                                        // VipContenPage. Any other result does nothing and leaves
                                        // the guard false.
                                        JObject j1 = NetHelper.LoadTryTwo(JsonData.ToString());

                                        if (j1 != null)
                                        {
                                            if (j1["result"].ToString().Equals("error"))
                                            {
                                                ihud.Show_Toast("订单查询失败");
                                                防止多次点击 = true;
                                                ViewHelper.ClosePage();
                                            }

                                            else if (j1["result"].ToString().Equals("300"))
                                            {

                                                ihud.Show_Toast("订单未支付");
                                                防止多次点击 = true;
                                                ViewHelper.ClosePage();
                                            }

                                            else if (j1["result"].ToString().Equals("400"))
                                            {
                                                ihud.Show_Toast("订单号不存在");
                                                防止多次点击 = true;
                                                ViewHelper.ClosePage();
                                            }


                                            else if (j1["result"].ToString().Equals("200"))
                                            {
                                                LoginClass.Login_isWDStore = 1;
                                                LoginClass.IsPayVip = "1";
                                                ViewHelper.OpenPage(new VipContenPage(), false, false);
                                                ViewHelper.RemovePage(this);

                                            }
                                        }
                                        else
                                        {

                                            // A reply that parses to null shows a toast and closes
                                            // the page.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("订单号为空");
                                                防止多次点击 = true;
                                                ViewHelper.ClosePage();
                                            });
                                        }
                                    });
                                }
                                catch { }
                            };
                            NetHelper.GetStringByUrl(state_url, msg);

                        }


                    }
                    else
                    {
                        // Without an order number, this branch opens AllOrderPage without setting
                        // memLoginID, unlike the "shoporder" branch.
                        ViewHelper.OpenPage(new AllOrderPage(), false, false);
                        ViewHelper.RemovePage(this);
                    
                    }
                }
                else if (Type.Equals("Explain"))
                {
                    ViewHelper.ClosePage();
                }
                else if (Type.Equals("shoporder"))
                {
                    ViewHelper.OpenPage(new AllOrderPage() { memLoginID = LoginClass.Login_MemLoginID }, false, false);
                    ViewHelper.RemovePage(this);
                }
                else if (Type.Equals("HKT"))
                {
                    ViewHelper.ClosePage();
                }
                else if (Type.Equals("ye"))
                {
                    if (!string.IsNullOrEmpty(this.OrderNumber))
                    {

                        if (防止多次点击)
                        {

                            防止多次点击 = false;
                            var state_url = Common.appDomain + "GetOrderState/?ordernumber=" + OrderNumber;
                            AsyncMsg msg = new AsyncMsg();
                            msg.Completion += async (JsonData, Json) =>
                            {

                                try
                                {
                                    // Common.SaveUserInfo is awaited for the member before the
                                    // reply is handled, so it finishes before any page change
                                    // below.
                                    await Common.SaveUserInfo(LoginClass.Login_MemLoginID);

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            JObject j1 = NetHelper.LoadTryTwo(JsonData.ToString());

                                            if (j1 != null)
                                            {
                                                if (j1["result"].ToString().Equals("error"))
                                                {
                                                    ihud.Show_Toast("订单查询失败");
                                                    防止多次点击 = true;
                                                    ViewHelper.ClosePage();
                                                }

                                                else if (j1["result"].ToString().Equals("300"))
                                                {

                                                    ihud.Show_Toast("订单未支付");
                                                    防止多次点击 = true;
                                                    ViewHelper.ClosePage();
                                                }

                                                else if (j1["result"].ToString().Equals("400"))
                                                {
                                                    ihud.Show_Toast("订单号不存在");
                                                    防止多次点击 = true;
                                                    ViewHelper.ClosePage();
                                                }

                                                else if (j1["result"].ToString().Equals("200"))
                                                {
                                                    // For "ye", "200" opens VIPShopList instead of
                                                    // VipContenPage and does not change the login
                                                    // fields.
                                                    ViewHelper.OpenPage(new VIPShopList(), false, false);
                                                    ViewHelper.RemovePage(this);

                                                }
                                            }
                                            else
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ihud.Show_Toast("订单号为空");
                                                    防止多次点击 = true;
                                                    ViewHelper.ClosePage();
                                                });
                                            }
                                        });
                                    
                                }
                                catch { }
                            };
                            NetHelper.GetStringByUrl(state_url, msg);

                        }


                    }
                    else
                    {
                        // Unlike "Agent", "ye" with no order number just closes the page.
                        ViewHelper.ClosePage();
                    }
                }
                else
                {
                    ViewHelper.OpenPage(new AllOrderPage() { memLoginID = LoginClass.Login_MemLoginID }, false, false);
                    ViewHelper.RemovePage(this);

                }
            }
        }

        /// <summary>
        /// Every named Type loads url as the caller gave it, and only the default branch builds its
        /// own address. For "Agent", url.ToString() is called, so a null url throws there.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Type.Equals("Agent"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Browser.Source = url.ToString();
                });
            }
            else if (Type.Equals("Explain"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Browser.Source = (url);
                });
            }
            else if (Type.Equals("shoporder"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Browser.Source = (url);
                });
            }
            else if (Type.Equals("HKT"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Browser.Source = (url);
                });
            }
            else if (Type.Equals("ye"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Browser.Source = (url);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The member ID, Login_Pwd, OrderNumber and Guid go into the query string as
                    // they are, without escaping.
                    Browser.Source = Common.wfxDomain + "AppPay.aspx?memloginid=" + LoginClass.Login_MemLoginID + "&pwd=" + LoginClass.Login_Pwd + "&ordernumber=" + OrderNumber + "&productguid=" + Guid;
                });
            }





        }
    }
}
