/*
 * Shows the signed-in member's orders as a paged, scroll-loaded list of cards and handles the
 * follow-up actions on each card. LoadData requests five orders per page and works out a status
 * label for each order from its refund, order, payment and review fields. It then builds the
 * order's card, and that label decides which buttons the card shows. Scrolling near the bottom
 * requests the next page; scrollLocker and PageIndex are shared between the scroll handler,
 * OnAppearing and the load callback. The pay button stores the order number and amount in fields
 * that the payment-choice handlers read later, so Btn_fk_Clicked must run before Tap_TappedAsync
 * or the advance-payment confirm.
 */
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Pay;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    
    
    public partial class AllOrderPage : ContentPage
    {
        
        /// <summary>
        /// Set once any page returns orders. It lets an empty reply tell "no orders at all"
        /// (stackNoResult) apart from "no further pages" (img_Noshop).
        /// </summary>
        private bool HasData;
        
        /// <summary>
        /// Holds the amount of the order chosen with the pay button, alongside OrderNumber.
        /// Tap_TappedAsync and the advance-payment confirm read both after Btn_fk_Clicked has
        /// stored them.
        /// </summary>
        private decimal ShouldPayPrice;
        
        public string orderType
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the code that opens this page, as in the advance-payment success path. LoadData
        /// builds its query from LoginClass.Login_MemLoginID, not from this property.
        /// </summary>
        public string memLoginID
        {
            get;
            set;
        }

        /// <summary>
        /// While true, OnAppearing rebuilds the list from page 1. It starts true and the
        /// product-row tap sets it true again, so coming back from the order detail reloads the
        /// list.
        /// </summary>
        private bool loadLocker = true;
        /// <summary>
        /// Gates the scroll-triggered load. It is false while a request is in flight and is only
        /// set back to true when a page with orders arrives.
        /// </summary>
        private bool scrollLocker = true;
        /// <summary>
        /// One-based page number sent as pageIndex; it is incremented after each non-empty page.
        /// </summary>
        private int PageIndex = 1;
        /// <summary>
        /// Status label of the order whose card is being built. It is reset for each order in
        /// LoadData and compared against to choose which buttons are visible.
        /// </summary>
        private string Type = string.Empty;
        /// <summary>
        /// Guards against duplicate advance-payment submissions; it is false while a payment
        /// request is outstanding.
        /// </summary>
        private bool YucunkuangState = true;
        private string OrderNumber = string.Empty;
        public string EmsPrice = string.Empty;
        public string Shopprice = string.Empty;
        /// <summary>
        /// HUD service resolved once through DependencyService and used for the status overlay,
        /// toasts and errors.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public AllOrderPage()
        {
            this.InitializeComponent();
            if (Common.IsIphoneX())
            {
                // Adds extra top and bottom padding when Common.IsIphoneX reports that kind of
                // screen.
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            lbl_Title.Text = "全部订单";
            // Example: with a content height of 2000 and a view height of 800, the load fires once
            // ScrollY reaches 1100, which is 100 units before the end. scrollLocker is cleared
            // right after, so later scroll events during the request do nothing until LoadData's
            // callback reopens it.
            ScrollList.Scrolled += delegate (object sender, ScrolledEventArgs e)
            {
                if (ScrollList.ScrollY >= ScrollList.ContentSize.Height - ScrollList.Height - 100 && scrollLocker == true)
                {
                    LoadData();
                    scrollLocker = false;
                }
            };
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if(sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Hides the loading indicator on the UI thread whenever the page goes away.
            Device.BeginInvokeOnMainThread(() => 
            {
                Stack_Loading.IsVisible = false;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (loadLocker == true)
            {
                // The binding context becomes a Label whose RotationX and RotationY carry sizes
                // derived from the screen. For example, a screen width of 375 gives RotationX =
                // 260.25.
                Label x = new Label();
                x.RotationX = App.ScreenWidth * 0.694;
                x.RotationY = App.ScreenHeight * 0.344;
                this.BindingContext = x;
                // Clearing the cards and resetting PageIndex restarts paging at the first page.
                // scrollLocker is cleared so a scroll event cannot start a second request before
                // page 1 returns.
                searchList.Children.Clear();
                PageIndex = 1;
                scrollLocker = false;
                LoadData();
            }
        }

        private void LoadData()
        {
            AsyncMsg Ayn = new AsyncMsg();
            // The member ID comes from LoginClass, and pageCount=5 fixes the page size, so
            // PageIndex 3 asks for the third page of five.
            var strUrl = Common.appDomain + "order/member/OrderList?pageIndex=" + PageIndex + "&pageCount=5&memLoginID="+ LoginClass.Login_MemLoginID + "&t=0";

            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            // The whole rendering runs on the main thread because it creates and adds views.
            // senders holds the response that NetHelper.LoadTry reads for its "Data" list.
            Ayn.Completion += delegate (object senders, string ee)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<Models.Order> OrderList = NetHelper.LoadTry<Models.Order>(senders, "Data");
                    if (OrderList.Count > 0)
                    {
                        HasData = true;
                        foreach (Models.Order item in OrderList)
                        {
                            // Type is a field shared by every card, so it is cleared before each
                            // order. If RefundStatus is null or has an unhandled value, the label
                            // stays empty and no action buttons are shown.
                            Type = string.Empty;
                            if (item.RefundStatus != null)
                            {
                                switch (item.RefundStatus)
                                {
                                    // RefundStatus 0 means no refund, and the label follows
                                    // OderStatus 0 to 3, with any other value shown as closed.
                                    // With OderStatus 3, IsBuyComment 0 or 1 picks awaiting review
                                    // or reviewed; any other value leaves the label empty.
                                    case 0:
                                        switch (item.OderStatus)
                                        {
                                            case 0:
                                                Type = "待付款";

                                                break;
                                            case 1:
                                                Type = "待发货";
                                                break;
                                            case 2:
                                                Type = "待收货";
                                                break;
                                            case 3:
                                                if (item.IsBuyComment == 0)
                                                {
                                                    Type = "待评价";
                                                }
                                                else if (item.IsBuyComment == 1)
                                                {
                                                    Type = "已评价";
                                                }
                                                break;
                                            default:
                                                Type = "订单关闭";
                                                break;
                                        }
                                        break;
                                    case 1:
                                        Type = "退款中";

                                        break;
                                    // RefundStatus 2 maps PaymentStatus 4 to refund refused, 3 to
                                    // refund agreed and 1 to return refused. Any other value, such
                                    // as 0 or 2, is shown as return agreed.
                                    case 2:
                                        if (item.PaymentStatus == 4)
                                        {
                                            Type = "拒绝退款";
                                        }
                                        else if (item.PaymentStatus == 3)
                                        {
                                            Type = "同意退款";
                                        }
                                        else if (item.PaymentStatus == 1)
                                        {
                                            Type = "拒绝退货";
                                        }
                                        else
                                        {
                                            Type = "同意退货";
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Each order becomes a white Frame around S1. S1 holds a header row
                            // with the number and status, a divider, one row per product, another
                            // divider, and a footer with price, quantity and the main action
                            // button.
                            StackLayout S1 = new StackLayout { Padding = new Thickness(10, 0, 10, 0), Spacing = 10, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                            Frame fme = new Frame { CornerRadius = 3, Padding = 10, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, BackgroundColor = Color.White, HasShadow = false };
                            //订单编号
                            S1.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 3, Padding = new Thickness(0, 6, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill,
                                Children = {
                                            new Label { Text = "订单编号：" + item.OrderNumber ?? "", TextColor = Color.FromHex("#363636"), HorizontalOptions = LayoutOptions.Start,VerticalOptions = LayoutOptions.Fill, HorizontalTextAlignment = TextAlignment.Start, FontSize = Controls.Style.FontSize },
                                            new Label { Text = Type, TextColor = Color.FromHex("#c83015"), HorizontalOptions= LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Fill, HorizontalTextAlignment = TextAlignment.Start, FontSize = Controls.Style.FontSize },
                                }
                            });
                            S1.Children.Add(new Label { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") });
                            // Each product row carries return/refund and logistics buttons bound
                            // to that product; both start hidden.
                            foreach (OrderProduct item1 in item.ProductList)
                            {
                                StackLayout stla = new StackLayout { Orientation = StackOrientation.Horizontal };
                                // ClassId packs the order-level amounts as
                                // "ShouldPayPrice@VoucherMoney@FavourableHongBao", because
                                // Btn_Tuihuo_Clicked only receives the product through
                                // BindingContext. For example, 100, 10 and no red-packet value
                                // give "100@10@".
                                Button btn = new Button { Text = "退货/退款", FontSize = 12, BorderRadius = 18, HorizontalOptions = LayoutOptions.End, IsVisible = false, HeightRequest = 40, WidthRequest = App.ScreenWidth / 4, TextColor = Color.FromHex("#363636"), BackgroundColor = Color.FromHex("#e4e4e4"), BindingContext = item1, ClassId = item.ShouldPayPrice + "@" + item.VoucherMoney + "@" + item.FavourableHongBao };//你开始退货
                                Button btn1 = new Button { Text = "查看物流", BorderRadius = 18, FontSize = 12, HorizontalOptions = LayoutOptions.End, IsVisible = false, HeightRequest = 40, WidthRequest = App.ScreenWidth / 4, TextColor = Color.FromHex("#363636"), BackgroundColor = Color.FromHex("#e4e4e4"), BindingContext = item1 };
                                StackLayout stl = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { btn, btn1 }, IsVisible = false, HorizontalOptions = LayoutOptions.EndAndExpand };
                                btn1.Clicked += Btn_Ems_Clicked;
                                btn.Clicked += Btn_Tuihuo_Clicked;
                                
                                // Awaiting shipment shows return/refund only, awaiting receipt
                                // shows both buttons, and awaiting review or reviewed shows
                                // logistics only. Any other label keeps the button strip hidden.
                                if(Type.Equals("待发货"))
                                {
                                    stl.IsVisible = true;
                                    btn.IsVisible = true;
                                }
                                else if(Type.Equals("待收货"))
                                {
                                    stl.IsVisible = true;
                                    btn.IsVisible = true;
                                    btn1.IsVisible = true;
                                }
                                else if(Type.Equals("待评价") || Type.Equals("已评价"))
                                {
                                    stl.IsVisible = true;
                                    btn1.IsVisible = true;
                                }

                                var Name = string.IsNullOrEmpty(item1.SpecificationName) ? "" : item1.SpecificationName;
                                var s2 = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Fill,
                                    Children =
                                    {
                                        new Label { Text = item1.ProductGuid.ToString(),IsVisible = false },
                                        new Image { Source = item1.ProductImg, WidthRequest= App.ScreenWidth / 4,HeightRequest = App.ScreenWidth / 4, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFill },
                                        new StackLayout{ HorizontalOptions = LayoutOptions.FillAndExpand, Children = {
                                                new Label { Text = item1.ProductName, LineBreakMode = LineBreakMode.WordWrap, TextColor= Color.FromHex("#363636") },
                                                new StackLayout{ Orientation = StackOrientation.Horizontal, Spacing = 10, HorizontalOptions = LayoutOptions.FillAndExpand, Children = {
                                                        new Label { Text = Name   , TextColor = Color.FromHex("#bebebe"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, HorizontalTextAlignment = TextAlignment.Start, FontSize = Controls.Style.TwoFontSize }
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    GestureRecognizers = {
                                        new TapGestureRecognizer{
                                            // Opens the order detail with this order filtered out
                                            // of the page's list by OrderNumber. It sets
                                            // loadLocker so the list reloads when this page
                                            // appears again.
                                            Command = new Command(()=>{
                                                ViewHelper.OpenPage(new PendingStatusPage {  OrderList = OrderList.Where(p => p.OrderNumber == item.OrderNumber).ToList() });
                                                loadLocker = true;
                                            })
                                        }
                                    }
                                };
                                stla.Children.Add(s2);
                                stla.Children.Add(stl);
                                S1.Children.Add(stla);
                            }
                            S1.Children.Add(new Label { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") });

                            // Btn_fk_Clicked compares this button's Text, so the texts set below
                            // ("立即支付" for pay now, "确认收货" for confirm receipt) must match those
                            // checks exactly.
                            Button btnsfk = new Button
                            {
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                BackgroundColor = Color.FromHex("#c83015"),
                                TextColor = Color.White,
                                BorderRadius = 18,
                                HeightRequest = App.ScreenWidth / 10,
                                WidthRequest = App.ScreenWidth / 4,
                                FontSize = Controls.Style.ThreeFontSize,
                                IsVisible = false,
                                BindingContext = item
                            };
                            btnsfk.Clicked += Btn_fk_Clicked;
                            if (Type == "待付款")
                            {
                                btnsfk.IsVisible = true;
                                btnsfk.Text = "立即支付";
                            }
                            else if (Type == "待收货")
                            {
                                btnsfk.IsVisible = true;
                                btnsfk.Text = "确认收货";
                            }
                            S1.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, Children = {
                                new Label { Text = "RMB:" + item.ShouldPayPrice, TextColor= Color.FromHex("#c83015"), FontSize = Controls.Style.TwoFontSize, FontAttributes = FontAttributes.Bold , HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Fill, HorizontalTextAlignment = TextAlignment.Start,  VerticalTextAlignment = TextAlignment.Center},
                                new Label { Text = "x"+ item.SumNum, TextColor= Color.FromHex("#9e9e9e"), FontSize = Controls.Style.TwoFontSize, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Fill, HorizontalTextAlignment = TextAlignment.Start,  VerticalTextAlignment = TextAlignment.Center},
                                btnsfk
                                }
                            });
                            fme.Content = S1;
                            searchList.Children.Add(fme);
                        }
                        // The page is advanced and the scroll gate reopened only after a page with
                        // orders. On an empty reply both stay as they were, so further scrolling
                        // requests nothing more.
                        PageIndex += 1;
                        scrollLocker = true;
                        Stack_Loading.IsVisible = false;
                    }
                    else if (HasData != true)
                    {
                        // An empty reply before any orders were loaded shows the no-result view.
                        // Once some page has had orders, an empty reply shows img_Noshop instead.
                        stackNoResult.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                    }
                    else
                    {
                        img_Noshop.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The HUD is dismissed whichever branch ran.
                        ihud.Dismiss();
                    });
                });
            };

            NetHelper.GetStringByUrl(strUrl, Ayn);
        }

        private void Btn_Tuihuo_Clicked(object sender, EventArgs e)
        {
            // The product comes from the button's BindingContext, and the amounts come from its
            // ClassId split on '@' into three parts.
            var StackOrderList = (sender as Button).BindingContext as OrderProduct;
            var strmu = (sender as Button).ClassId;
            var sucStr = strmu.Split('@');
            if (string.IsNullOrEmpty(sucStr[2]))
            {
                // A null FavourableHongBao concatenates to an empty third part, which is replaced
                // by "0" before conversion.
                sucStr[2] = "0";
            }
            // The amounts are published through LoginClass static properties for the return flow.
            LoginClass.ShouldPayPrice = Convert.ToDecimal(sucStr[0]);
            LoginClass.VoucherMoney = Convert.ToDecimal(sucStr[1]);
            LoginClass.FavourHongBao = Convert.ToDecimal(sucStr[2]);
            ReountGooodStatePage rgsp = new ReountGooodStatePage();
            rgsp.OrderList = StackOrderList;
            // s is the paid amount minus the voucher. When s is not zero, the product's voucher
            // share is its line total over s times the voucher. Example: ShouldPayPrice 100,
            // VoucherMoney 10, BuyPrice 15 and BuyNumber 2 give s = 90 and 30 / 90 × 10 ≈ 3.33,
            // which is stored as EMSMemony. When s is zero, the division is skipped.
            decimal s = Convert.ToDecimal(sucStr[0]) - Convert.ToDecimal(sucStr[1]);
            if (s != 0)
            {
                rgsp.OrderList.EMSMemony = ((StackOrderList.BuyPrice * StackOrderList.BuyNumber / s) * Convert.ToDecimal(sucStr[1])).ToString();
            }
            ViewHelper.OpenPage(rgsp);
        }

        private void Btn_Ems_Clicked(object sender, EventArgs e)
        {
            var StackOrderList = (sender as Button).BindingContext as OrderProduct;
            // Opens logistics tracking with the shipment number, carrier code and carrier name
            // stored on the product.
            ViewHelper.OpenPage(new EmsDatePage { ShipmentNumber = StackOrderList.PShipmentNumber, LogisticsCompanyCode = StackOrderList.PShipmentType, PShipmentTypeName = StackOrderList.PShipmentTypeName });
        }

        private void Btn_fk_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var StackOrderList = btn.BindingContext as Models.Order;
            // For pay now, the order number and amount are kept in fields and the dark backdrop
            // and payment-choice panel are shown. Tap_TappedAsync then acts on the stored values.
            if (btn.Text == "立即支付")
            {
                OrderNumber = StackOrderList.OrderNumber;
                ShouldPayPrice = StackOrderList.ShouldPayPrice;
                st_black.IsVisible = true;
                st_fenxiang.IsVisible = true;
            }
            else if (btn.Text == "确认收货")
            {
                // Confirm receipt sends the order's Guid and number.
                PConfirmOrder(StackOrderList.Guid.ToString(), StackOrderList.OrderNumber);
            }
        }

        void PConfirmOrder(string guid, string ordernumber)
        {
            AsyncMsg Ayn = new AsyncMsg();
            // Uses the same endpoint as ConfirmOrder, but also reloads the list on success.
            var strUrl = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            Ayn.Completion += delegate (object senders, string ee)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                // Success is judged by the raw response text containing "true"; the response is
                // not parsed.
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("收货成功！");
                        // Calling OnAppearing directly rebuilds the list from page 1 while
                        // loadLocker is true, so the confirmed order shows its new status.
                        OnAppearing();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("收货失败！");
                    });
                }
            };
            NetHelper.GetStringByUrl(strUrl, Ayn);
        }

        void CancelOrder(string guid)
        {
            AsyncMsg Ayn = new AsyncMsg();
            // Success is detected by "200" appearing anywhere in the response text.
            var strUrl = Common.appDomain + "order/OrderUpdate/" + guid;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            Ayn.Completion += delegate (object senders, string ee)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                if (senders.ToString().Contains("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("成功取消订单！");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("取消订单失败！");
                    });
                }
            };
            NetHelper.GetStringByUrl(strUrl, Ayn);
        }
        void ConfirmOrder(string guid, string ordernumber)
        {
            AsyncMsg Ayn = new AsyncMsg();
            // Same request and success check as PConfirmOrder, but it only shows the toast and
            // does not reload the list.
            var strUrl = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            Ayn.Completion += delegate (object senders, string ee)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("收货成功！");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("收货失败！");
                    });
                }
            };
            NetHelper.GetStringByUrl(strUrl, Ayn);
        }
        void BackOrder(string guid, string loginid)
        {
            AsyncMsg Ayn = new AsyncMsg();
            // Requests a return for the order guid under loginid; success is "true" appearing in
            // the response text.
            var strUrl = Common.appDomain + "order/Returnofgoods/" + guid + "/" + loginid;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            Ayn.Completion += delegate (object senders, string ee)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("申请退款成功！");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("申请退款失败！");
                    });
                }
            };
            NetHelper.GetStringByUrl(strUrl, Ayn);
        }

        private void Tap_TappedAsync(object sender, EventArgs e)
        {
            // Both overlays are hidden first. The advance-balance branch then shows the backdrop
            // again together with the password panel.
            st_black.IsVisible = false;
            st_fenxiang.IsVisible = false;
            if(sender.Equals(Stack_Alipay))
            {
                string strorder = "TD" + OrderNumber;
                // Alipay receives the subject "TD" plus the order number, out_trade_no as the
                // plain number and total_fee as the stored amount. For example, order 123 and 58.5
                // give subject TD123 and total_fee=58.5.
                PayPage Pay = new PayPage() { Type = "Agent", url = Common.appPay + "alipay/Appdefault.aspx?subject=" + strorder + "&out_trade_no="+ OrderNumber + "&total_fee=" + ShouldPayPrice };
                ViewHelper.OpenPage(Pay);
            }
            else if(sender.Equals(Stack_WX))
            {                
                // The WeChat payment page gets the same stored number and amount.
                ViewHelper.OpenPage(new Views.OrderDetail.WXPayPage { OrderNo = OrderNumber, Amount = ShouldPayPrice });
            }
            else if(sender.Equals(Stack_YCk))
            {
                st_black.IsVisible = true;
                Stack_YcAlipay.IsVisible = true;
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(lbl_colse))
            {
                st_black.IsVisible = false;
                Stack_YcAlipay.IsVisible = false;
            }
            else if (sender.Equals(lbl_gotPassword))
            {
                // Changing the payment password goes through mobile binding: BindingMobilePage
                // when no mobile is on record, UpdataBindingMobilePage otherwise.
                if(string.IsNullOrEmpty(LoginClass.Login_Mobile))
                {
                    ViewHelper.OpenPage(new BindingMobilePage { Type = "修改支付密码" });
                }
                else
                {
                    ViewHelper.OpenPage(new UpdataBindingMobilePage { Type = "修改支付密码" });
                }
            }
            else if (sender.Equals(Btn_ture))
            {
                // A second tap while a payment request runs only shows a wait toast.
                if (YucunkuangState == false)
                {
                    ihud.Show_Toast("，正在支付，请稍后");
                    return;
                }
                YucunkuangState = false;
                string OrOderStr = OrderNumber;
                // A null entry counts as empty. A blank password resets the guard without sending
                // a request.
                string password = ety_Pwd.Text ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(password))
                {
                    AsyncMsg Ayn = new AsyncMsg();
                    // The password is escaped with Uri.EscapeDataString, so characters such as &
                    // or = stay inside the PayPwd value.
                    var strMm = Common.appDomain + "order/BuyAdvancePayment/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + OrOderStr + "&PayPwd=" + Uri.EscapeDataString(password);

                    Ayn.Completion += delegate (object tage, string ee)
                    {
                        try
                        {
                            // The result codes are "1" for success, "-2" for wrong password, "-1"
                            // for insufficient balance, and "error" or "0" for failure. Each of
                            // these resets YucunkuangState. Any other result, or an exception
                            // caught by the empty catch, leaves it false.
                            JObject json = NetHelper.LoadTryTwo(tage.ToString());
                            if (json["result"].ToString().Equals("1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付成功");
                                    // On success, a new AllOrderPage replaces this one so the list
                                    // loads again from page 1. The guard is reset on the main
                                    // thread after the navigation.
                                    ViewHelper.OpenPage(new AllOrderPage { memLoginID = LoginClass.Login_MemLoginID });
                                    ViewHelper.RemovePage(this);
                                    YucunkuangState = true;
                                });
                            }
                            else if (json["result"].ToString().Equals("-2"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("密码错误");
                                });
                                YucunkuangState = true;
                            }
                            else if (json["result"].ToString().Equals("-1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("账户余额不足");
                                });
                                YucunkuangState = true;
                            }
                            else if (json["result"].ToString().Equals("error"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付异常");

                                });
                                YucunkuangState = true;
                            }
                            else if (json["result"].ToString().Equals("0"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付失败");
                                });
                                YucunkuangState = true;
                            }
                        }
                        catch { }
                    };
                    // AsyncMsg's Cancel callback shows an interface-error toast and clears the
                    // guard so payment can be tried again.
                    Ayn.Cancel += delegate (object ErrorData, string Error)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("支付接口异常");
                        });
                        YucunkuangState = true;
                    };
                    NetHelper.GetStringByUrl(strMm, Ayn);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("支付密码不能为空。");
                    });
                    YucunkuangState = true;
                }
            }
        }
    }
}
