/*
 * Shows a member's orders in the pending-refund view, fetched five at a time from the order list
 * endpoint and built as cards in code rather than XAML. LoadData requests the page in PageIndex
 * and turns each order's refund and order status into a status label held in the shared Type
 * field. It adds one framed card per order to searchList, then advances PageIndex and re-arms
 * scrollLocker so that scrolling to the bottom loads the next page. Buttons on each card open the
 * return/refund, logistics or payment pages, or call PConfirmOrder, which on success reloads the
 * list from page one through OnAppearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods;
using com.norvirex.mall.Views.Pay;


namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    public partial class PendingRefundPage : ContentPage
    {
        /// <summary>
        /// Gates the reload in OnAppearing; it starts true and is set true again after each load
        /// there and whenever a product row is tapped.
        /// </summary>
        bool loadLocker = true;//加载锁
        /// <summary>
        /// True only after a page has loaded with at least one order; the Scrolled handler clears
        /// it right after starting a request, so repeated scroll events at the bottom do not send
        /// the same page again.
        /// </summary>
        bool scrollLocker = true;//滑动加载锁
        public string orderType { get; set; }
        /// <summary>
        /// Inserted unencoded into the list URL, so it must be set before the page first appears.
        /// </summary>
        public string memLoginID { get; set; }

        /// <summary>
        /// One-based page number sent to the server; OnAppearing resets it to 1 and it grows by one
        /// after each page that returned orders.
        /// </summary>
        int PageIndex = 1;
        /// <summary>
        /// Chooses between the no-result panel (nothing loaded yet) and merely hiding img_Noshop (a
        /// later page came back empty).
        /// </summary>
        bool HasData;//是否有数据
        /// <summary>
        /// Status text of the order card being built; it is reset per order and then read by the
        /// product and action button checks, so it must be set before those buttons are made.
        /// </summary>
        string Type = string.Empty;//订单状态
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Only img_Close gets this recognizer; the product rows create their own local ones.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public PendingRefundPage() 
        {
            InitializeComponent();
            //iphonex适配
            if (Common.IsIphoneX())
            {
                // Adds 35 units at the top and 15 at the bottom when Common.IsIphoneX reports that
                // device.
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            // Bottom of the list is reached when ScrollY is at least content height minus viewport
            // height, e.g. content 2000 and viewport 600 fires at ScrollY 1400 or more.
            ScrollList.Scrolled += (sender, e) =>
            {
                if (ScrollList.ScrollY >= ScrollList.ContentSize.Height - ScrollList.Height && scrollLocker)
                {
                    LoadData();
                    scrollLocker = false;
                }
            };

        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // The shared handler checks the sender so it only closes the page for the close image.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        /// <summary>
        /// Every time the page shows, including after a return from detail or payment pages or
        /// after confirming receipt, the cards are cleared and page one is fetched again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            searchList.Children.Clear();
            PageIndex = 1;
            if (loadLocker)
            {
                // Blocks scroll-triggered loads while page one is in flight, so page two is not
                // requested at the same time.
                scrollLocker = false;
                LoadData();
                loadLocker = true;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Hides the HUD and loading panel on the main thread so they do not stay up after the
            // page is left.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
                Stack_Loading.IsVisible = false;
            });
        }

        private void LoadData()
        {
            AsyncMsg async = new AsyncMsg();
            lbl_Title.Text = "待退款"; 
            // Page size is fixed at 5 and the t parameter at 7 for this page; the member ID comes
            // from memLoginID.
            string url = Common.appDomain + "order/member/OrderList?pageIndex=" + PageIndex + "&pageCount=5&memLoginID=" + memLoginID + "&t=7"; ;
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            // The whole response is handled on the main thread because it builds and adds views.
            async.Completion += new AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reads the orders from the response's "Data" field; an empty list means this
                    // page had no orders.
                    List<Models.Order> OrderList = NetHelper.LoadTry<Models.Order>(senders, "Data");
                    if (OrderList.Count > 0)
                    {
                        HasData = true;

                        foreach (var item in OrderList)
                        {
                            // Reset per order, so an order with a null RefundStatus gets an empty
                            // status label and none of the status buttons.
                            Type = string.Empty;
                            if (item.RefundStatus != null)
                            {
                                //订单状态 0待付款 1待发货 2待收货 3完成  4关闭
                                //退款订单 退款状态 (0:未申请 1：申请退款 2:申请退货) -1原路退款退回处理中 1拒绝退货  2同意退货  3退款成功 4拒绝退款  5退取消 6退货取消
                                switch (item.RefundStatus)
                                {
                                    // RefundStatus 0 means no refund was requested, so the label
                                    // follows OderStatus; e.g. OderStatus 3 with IsBuyComment 0
                                    // gives 待评价, with 1 gives 已评价, any other IsBuyComment leaves
                                    // Type empty, and OderStatus outside 0 to 3 gives 订单关闭.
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
                                                if (item.IsBuyComment == 1)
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
                                    // For RefundStatus 2 the label depends on PaymentStatus: 4
                                    // refund refused, 3 refund agreed, 1 return refused, anything
                                    // else return agreed. RefundStatus values other than 0, 1 and
                                    // 2 leave Type empty.
                                    case 2:
                                        if (item.PaymentStatus == 4)
                                        {
                                            Type = "拒绝退款";
                                        }
                                        else if (item.PaymentStatus == 3)
                                        {
                                            Type = "同意退款";
                                        }
                                        else if(item.PaymentStatus == 1)
                                        {
                                            Type = "拒绝退货";
                                        }
                                        else
                                        {
                                            Type = "同意退货";
                                        }
                                        break;
                                }
                              
                            }
                            // Card body; it becomes the content of the frame below once all rows
                            // are added.
                            StackLayout sl = new StackLayout { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand,Orientation=StackOrientation.Vertical,Padding=new Thickness(10,0,10,0),Spacing=10 };
                            Frame frame = new Frame { CornerRadius = 3, Padding = 10, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, BackgroundColor = Color.White, HasShadow = false };

                            // Header row with the order number on the left and the red status
                            // label pushed to the right.
                            sl.Children.Add(new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Padding=new Thickness(0,6,0,0),
                                Spacing = 3,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                Children = {
                                    new Label {Text="订单编号："+ item.OrderNumber ?? "",TextColor=Color.FromHex("#363636"), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,FontSize=Controls.Style.FontSize },
                                        new Label { Text=Type,TextColor=Color.FromHex("#c83015"), HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,FontSize=Controls.Style.FontSize}
                                                }
                            });
                            // A one-unit-high grey label serves as a divider line.
                            sl.Children.Add(new Label { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") });

                            // One row per product, each with its own optional action column.
                            foreach (var ar in item.ProductList)
                            {
                                StackLayout sl2 = new StackLayout { Orientation = StackOrientation.Horizontal };
                                StackLayout xq = new StackLayout { IsVisible = false, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.EndAndExpand };
                                // The button labelled 退货/退款 carries ShouldPayPrice, VoucherMoney
                                // and FavourableHongBao joined by '@' in ClassId;
                                // Btn_Tuihuo_Clicked splits that string and needs all three parts.
                                // The next button, labelled 查看物流, opens logistics through
                                // Btn_Ems_Clicked.
                                Button ckwl = new Button { Text = "退货/退款",FontSize=12,BorderRadius=18, HorizontalOptions = LayoutOptions.End, IsVisible = false,HeightRequest=40,WidthRequest = App.ScreenWidth / 4,TextColor= Color.FromHex("#363636"),BackgroundColor= Color.FromHex("#e4e4e4"), BindingContext = ar, ClassId= item.ShouldPayPrice+"@"+ item.VoucherMoney + "@" + item.FavourableHongBao };
                                Button tuihuo = new Button { Text = "查看物流",BorderRadius=18,FontSize=12, HorizontalOptions = LayoutOptions.End, IsVisible = false, HeightRequest = 40, WidthRequest = App.ScreenWidth / 4, TextColor = Color.FromHex("#363636"), BackgroundColor = Color.FromHex("#e4e4e4"), BindingContext = ar };
                                tuihuo.Clicked += Btn_Ems_Clicked;
                                ckwl.Clicked += Btn_Tuihuo_Clicked;
                                xq.Children.Add(ckwl);
                                xq.Children.Add(tuihuo);
                                #region 
                                
                                // Visibility by status: 待发货 shows only the return/refund button,
                                // 待收货 shows both buttons, 待评价 or 已评价 shows only logistics, and
                                // every other status keeps the column hidden.
                                if (Type.Equals("待发货"))
                                {
                                    xq.IsVisible = true;
                                    ckwl.IsVisible = true;

                                }
                                if (Type.Equals("待收货"))
                                {
                                    xq.IsVisible = true;
                                    ckwl.IsVisible = true;
                                    tuihuo.IsVisible = true;
                                }
                                if (Type.Equals("待评价") || Type.Equals("已评价"))
                                {
                                    xq.IsVisible = true;
                                    tuihuo.IsVisible = true;
                                }
                                #endregion

                                string specificationName = string.IsNullOrEmpty(ar.SpecificationName) ? "" : ar.SpecificationName;
                                // Product row: a hidden label holding the product GUID, a square
                                // image a quarter of the screen wide, then the name and
                                // specification.
                                var sl1 = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill,
                                    Children = {
                                         new Label { Text=ar.ProductGuid.ToString(),IsVisible=false },
                                        new Image { WidthRequest = App.ScreenWidth / 4, HeightRequest = App.ScreenWidth / 4, VerticalOptions = LayoutOptions.Center, Source = ar.ProductImg,Aspect=Aspect.Fill},
                                         new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand,
                                             Children = {
                                            new Label { Text = ar.ProductName,LineBreakMode=LineBreakMode.WordWrap,TextColor=Color.FromHex("#363636") },
                                            new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, HorizontalOptions = LayoutOptions.FillAndExpand,
                                                Children = {
                                                    new Label { Text=specificationName,TextColor=Color.FromHex("#bebebe"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,FontSize=Controls.Style.TwoFontSize }
                                                }
                                            }
                                        }
                                    }
                                }
                            };
                                StackLayout s1 = sl1;
                                var tgr = new TapGestureRecognizer();
                                // Tapping a product row opens the status page with the orders from
                                // this page whose number matches this card's order, and sets
                                // loadLocker so the list reloads on return.
                                tgr.Tapped += (object sender, EventArgs e) =>
                                {
                                    ViewHelper.OpenPage(new PendingStatusPage {
                                        OrderList = OrderList.Where(p => p.OrderNumber == item.OrderNumber).ToList()
                                    });
                                    loadLocker = true;
                                };
                                s1.GestureRecognizers.Add(tgr);
                                sl2.Children.Add(s1);
                                sl2.Children.Add(xq);
                                sl.Children.Add(sl2);
                            }
                            sl.Children.Add(new Label { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") });
                            decimal? pshipment = item.DispatchPrice;
                            pshipment = pshipment != null ? pshipment : new decimal(0.00);
                            //操作
                            Button btn = new Button { HorizontalOptions = LayoutOptions.EndAndExpand, TextColor = Color.White, BackgroundColor = Color.FromHex("#c83015"), HeightRequest = App.ScreenWidth / 10, WidthRequest = App.ScreenWidth / 4, FontSize = Controls.Style.ThreeFontSize, BorderRadius = 18, IsVisible = false, BindingContext = item };
                            btn.Clicked += Btn_fk_Clicked;
                            if (Type == "待付款")
                            {
                                btn.IsVisible = true;
                                btn.Text = "立即支付";
                            }
                            if (Type == "待收货")
                            {
                                btn.IsVisible = true;
                                btn.Text = "确认收货";
                            }

                            // Footer with the amount payable, the item count and the action
                            // button.
                            sl.Children.Add(new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = {
                                        new Label { Text="RMB:"+item.ShouldPayPrice, TextColor=Color.FromHex("#c83015"),  FontSize=Controls.Style.TwoFontSize,FontAttributes=FontAttributes.Bold,HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,VerticalTextAlignment=TextAlignment.Center},
                                        new Label { Text="x"+item.SumNum,TextColor=Color.FromHex("#9e9e9e"),FontSize=Controls.Style.TwoFontSize, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,VerticalTextAlignment=TextAlignment.Center },
                                        btn
                                    }
                            });
                            frame.Content = sl;
                            searchList.Children.Add(frame);
                        }
                        // Only a non-empty page advances the index and re-arms scrolling.
                        PageIndex++;
                        scrollLocker = true;//滑动加载锁
                        Stack_Loading.IsVisible = false;
                    }
                    else if (!HasData)
                    {
                        // The first page came back empty, so the no-result panel is shown.
                        stackNoResult.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                    }
                    else
                    {
                        // A later page came back empty; scrollLocker stays false, so scrolling
                        // requests no more pages until the next OnAppearing load succeeds.
                        img_Noshop.IsVisible = false;
                        Stack_Loading.IsVisible = false;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                        Stack_Loading.IsVisible = false;
                    });
                });
            });
            // On failure only the loading panel is hidden; scrollLocker stays false, so scrolling
            // does not retry.
            async.Cancel += new AsyncMsg.AsyncMsgEventHandler((errordata, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
            });
            // Starts the request; the two handlers above run when it finishes or fails.
            NetHelper.GetStringByUrl(url, async);
        }
        //退换货
        private void Btn_Tuihuo_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            OrderProduct orderList = btn.BindingContext as OrderProduct;

            // Parts are ShouldPayPrice, VoucherMoney and FavourableHongBao in that order; only the
            // third is defaulted to "0" when empty, while the first two go straight to
            // Convert.ToDecimal, which throws FormatException on an empty string.
            string[] t = btn.ClassId.Split('@');
            if (string.IsNullOrEmpty(t[2]))
            {
                t[2] = "0";
            }
            // The three amounts are kept in static LoginClass fields for the refund pages that
            // follow.
            LoginClass.ShouldPayPrice = Convert.ToDecimal(t[0]);
            LoginClass.VoucherMoney = Convert.ToDecimal(t[1]);
            LoginClass.FavourHongBao = Convert.ToDecimal(t[2]);
            //计算用现金应退
            decimal alPrice = Convert.ToDecimal(t[0]) - Convert.ToDecimal(t[1]);
            ReountGooodStatePage ReountGooodStatePage = new ReountGooodStatePage
            {
                OrderList = orderList
            };
            // The product's share of the voucher is its total over the cash paid times the
            // voucher: payable 100, voucher 20 and product 30 x 2 give 60 / 80 * 20 = 15; when
            // payable equals the voucher the product total, 60, is used.
            ReountGooodStatePage.OrderList.EMSMemony = (alPrice == 0 ? orderList.BuyPrice * (decimal)orderList.BuyNumber : orderList.BuyPrice * (decimal)orderList.BuyNumber / alPrice * Convert.ToDecimal(t[1])).ToString();
            ViewHelper.OpenPage(ReountGooodStatePage);
        }
        /// <summary>
        /// EMS物流
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Ems_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            OrderProduct orderList = btn.BindingContext as OrderProduct;
            // Opens the logistics page with the product's shipment number, carrier code and
            // carrier name.
            ViewHelper.OpenPage(new EmsDatePage
            {
                ShipmentNumber = orderList.PShipmentNumber,
                LogisticsCompanyCode = orderList.PShipmentType,
                PShipmentTypeName=orderList.PShipmentTypeName
            });
        }
        /// <summary>
        /// 付款或确认收货
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_fk_Clicked(object sender, EventArgs e)
        {
            Button fk = sender as Button;
            Models.Order order = fk.BindingContext as Models.Order;
            // The action depends on the button text set in LoadData; 微信支付 orders go to the WeChat
            // page with number and amount, all others to PayPage with the stored login ID and
            // password.
            if (fk.Text == "立即支付")
            {
                if (order.PaymentName == "微信支付")
                {
                    ViewHelper.OpenPage(new WXPayPage {
                        OrderNo = order.OrderNumber,
                        Amount = order.ShouldPayPrice
                    });
                }
                else
                {
                    ViewHelper.OpenPage(new PayPage
                    {
                        Memloginid = LoginClass.Login_MemLoginID,
                        MemPwd = LoginClass.Login_Pwd,
                        Type = "order",
                        OrderNumber = order.OrderNumber,
                        Guid = order.Guid.ToString()
                    });
                }

            }
            // Confirming receipt sends the order's GUID and number to the server.
            if (fk.Text == "确认收货")
            {
                PConfirmOrder(order.Guid.ToString(), order.OrderNumber);
            }
        }

        /// <summary>
        /// Requests the shipment status update for this order and member; success is judged by the
        /// response text containing "true", and on success OnAppearing is called to rebuild the
        /// list from page one.
        /// </summary>
        void PConfirmOrder(string guid, string ordernumber)
        {
            AsyncMsg vlue = new AsyncMsg();
            string Url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() => //异步UI
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            vlue.Completion += new AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() => //异步UI
                 {
                     ihud.Dismiss();
                 });
                // A plain substring test on the raw response, so any reply containing "true"
                // counts as success.
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() => //异步UI
                    {
                        ihud.Show_Toast("收货成功！");
                        OnAppearing();
                    });

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => //异步UI
                    {
                        ihud.Show_Error("收货失败！");
                    });

                }
            });
            NetHelper.GetStringByUrl(Url, vlue);
        }
        /// <summary>
        /// Sends the order update request for the GUID; success here is judged by the response text
        /// containing "200", not "true".
        /// </summary>
        void CancelOrder(string guid)
        {
            AsyncMsg vlue = new AsyncMsg();
            string Url = Common.appDomain + "order/OrderUpdate/" + guid;
            Device.BeginInvokeOnMainThread(() => //异步UI
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            vlue.Completion += new AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() => //异步UI
                 {
                     ihud.Dismiss();
                 });
                if (senders.ToString().Contains("200"))
                {
                    Device.BeginInvokeOnMainThread(() => //异步UI
                    {
                        ihud.Show_Toast("成功取消订单！");
                    });

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => //异步UI
                    {
                        ihud.Show_Error("取消订单失败！");
                    });

                }
            });
            NetHelper.GetStringByUrl(Url, vlue);
        }
        /// <summary>
        /// Same request and success test as PConfirmOrder, but it only shows the toast and does not
        /// reload the list.
        /// </summary>
        void ConfirmOrder(string guid, string ordernumber)
        {
            AsyncMsg vlue = new AsyncMsg();
            string Url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() => //异步UI
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            vlue.Completion += new AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() => //异步UI
                 {
                     ihud.Dismiss();
                 });
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() => //异步UI
                    {
                        ihud.Show_Toast("收货成功！");
                    });

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => //异步UI
                    {
                        ihud.Show_Error("收货失败！");
                    });

                }
            });
            NetHelper.GetStringByUrl(Url, vlue);
        }
        /// <summary>
        /// Requests a return for the order GUID under the given login ID; success is judged by the
        /// response containing "true".
        /// </summary>
        void BackOrder(string guid, string loginid)
        {
            AsyncMsg vlue = new AsyncMsg();
            string Url = Common.appDomain + "order/Returnofgoods/" + guid + "/" + loginid;
            Url = Url ?? "";
            Device.BeginInvokeOnMainThread(() => //异步UI
            {
                ihud.Show_StatusMessage("加载中...");
            });
            vlue.Completion += new AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() => //异步UI
                {
                    ihud.Dismiss();
                });
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() => //异步UI
                    {
                        ihud.Show_Toast("申请退款成功！");
                    });

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => //异步UI
                    {
                        ihud.Show_Error("申请退款失败！");
                    });

                }
            });
            NetHelper.GetStringByUrl(Url, vlue);
        }
    }
}
