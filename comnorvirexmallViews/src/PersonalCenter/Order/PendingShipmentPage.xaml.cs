/*
 * Shows a member's orders in a paged list built from the order list endpoint with t=2, one card
 * per order. Taps on cards and buttons lead to the detail, refund, logistics, payment or
 * receipt-confirmation flows. OnAppearing clears the list, resets PageIndex to 1 and calls
 * LoadData, which requests five orders per page. Each non-empty page appends cards, advances
 * PageIndex and reopens scrollLocker, so scrolling to the bottom fetches the next page. Every
 * network callback arrives through AsyncMsg, and its UI edits are marshalled onto the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Helpers;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    public partial class PendingShipmentPage : ContentPage
    {

        /// <summary>
        /// Set to true as soon as any page returns orders, and nothing resets it afterwards. When
        /// an empty page arrives, this flag decides between the no-result view (nothing was ever
        /// loaded) and the end-of-list branch.
        /// </summary>
        bool HasData;
        public string orderType
        {
            get;
            set;
        }

        /// <summary>
        /// Sent unescaped as the memLoginID query parameter of the list request. It must be set
        /// before the page first appears, because OnAppearing starts the first request.
        /// </summary>
        public string memLoginID
        {
            get;
            set;
        }

        /// <summary>
        /// Gates the load in OnAppearing. It starts true and every assignment in this class sets it
        /// to true, so each appearance loads.
        /// </summary>
        bool loadLocker = true;
        /// <summary>
        /// While true, reaching the bottom of the scroll view may start a load. Starting a load
        /// clears it, and only a non-empty page sets it again. An empty or failed page therefore
        /// stops further scroll loading.
        /// </summary>
        bool scrollLocker = true;
        /// <summary>
        /// One-based page number sent with pageCount=5. It advances only after a page that
        /// contained orders.
        /// </summary>
        int PageIndex = 1;
        /// <summary>
        /// Status label of the order whose card is being built. The product buttons and the bottom
        /// button read it to decide their visibility.
        /// </summary>
        string Type = string.Empty;
        /// <summary>
        /// HUD service resolved through DependencyService. It is used for the loading message,
        /// toasts and error notices.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();


        /// <summary>
        /// Only img_Close gets this recognizer; Tgr_Tapped still checks the sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public PendingShipmentPage()
        {
            InitializeComponent();

            // On devices detected as iPhone X, the page gets 35 units of top padding and 15 of
            // bottom padding so content clears the screen edges.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            // The navigation bar is hidden, so img_Close is the page's own way back.
            NavigationPage.SetHasNavigationBar(this, false);

            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);

            //scrollview滑动监听
            ScrollList.Scrolled += (object sender, ScrolledEventArgs e) => {
                // True once the offset reaches the content height minus the viewport height.
                // Example: with content 2000 high and a viewport 700 high, this fires once ScrollY
                // is 1300 or more.
                if (ScrollList.ScrollY >= ScrollList.ContentSize.Height - ScrollList.Height)
                {
                    // Scrolled fires many times while the view rests at the bottom. The lock lets
                    // only the first event start a request until a page arrives and reopens it.
                    if (scrollLocker)
                    {
                        LoadData();
                        scrollLocker = false;
                    }
                }
            };
        }

        void Tgr_Tapped(object sender, EventArgs e)
        {
            // Closes the page only when the tap came from img_Close.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the cards and resetting PageIndex makes every appearance reload from page
            // one. This includes returning from a detail page and the reload after a receipt is
            // confirmed. Without it, the same orders would be appended again.
            searchList.Children.Clear();
            PageIndex = 1;
            if (loadLocker)
            {
                // Closed before the initial load so that a scroll event during the request cannot
                // ask for the same page a second time.
                scrollLocker = false;
                LoadData();
                loadLocker = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismisses any HUD message still showing, such as the confirm-receipt status, so it
            // does not stay over the next page.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });

        }

        void LoadData()
        {
            AsyncMsg async = new AsyncMsg();
            lbl_Title.Text = "待发货";
            // Example: the first load asks for pageIndex=1&pageCount=5 with t=2, and the next
            // bottom scroll after a full page asks for pageIndex=2.
            string url = Common.appDomain + "order/member/OrderList?pageIndex=" + PageIndex
                + "&pageCount=5"
                + "&memLoginID=" + memLoginID
                + "&t=2";
            // The loading indicator is hidden again in every completion branch and on Cancel.
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            //--------------异步调用---------------//
            async.Completion += (object senders, string ee) =>
            {
                // Deserialisation and all card construction run on the main thread, because they
                // create and attach views.
                Device.BeginInvokeOnMainThread(() =>
                {
                    //--------------反序列化---------------//
                    List<Models.Order> OrderList = NetHelper.LoadTry<Models.Order>(senders, "Data");//待发货
                                                                                                    //--------------反序列化--------------//


                    if (OrderList.Count > 0)
                    {
                        // Marks that data exists, so a later empty page is treated as the end of
                        // the list rather than as "no orders".
                        HasData = true;

                        // Each order becomes a Frame holding a white stack. The stack contains a
                        // header row, a divider, one row per product, another divider and a price
                        // row with the action button.
                        foreach (var item in OrderList)
                        {//待付款 待发货 待收货
                            // Type is a shared field, so it is reset for each order; when
                            // RefundStatus is null no label or action buttons are shown.
                            Type = string.Empty;
                            if (item.RefundStatus != null)
                            {
                                // RefundStatus 0 takes the label from OderStatus. Status 1 gives a
                                // fixed label. Status 2 chooses among four labels by
                                // PaymentStatus. Any other value leaves Type empty, so the card
                                // shows no buttons.
                                switch (item.RefundStatus)
                                {
                                    case 0:
                                        // OderStatus values 0, 1 and 2 map to three labels. Status
                                        // 3 depends on IsBuyComment, and any other value maps to
                                        // the closed label.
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
                                                // With OderStatus 3, only IsBuyComment 0 or 1 sets a
                                                // label. A null or other value leaves Type empty.
                                                if (item.IsBuyComment != null && item.IsBuyComment == 0)
                                                {
                                                    Type = "待评价";
                                                }

                                                if (item.IsBuyComment != null && item.IsBuyComment == 1)
                                                {
                                                    Type = "已评价";
                                                }
                                                break;
                                            default:
                                                Type = "订单关闭";
                                                break;
                                        }
                                        break;
                                    case 1://退款中
                                        Type = "退款中";
                                        break;
                                    case 2:
                                        // PaymentStatus 4, 3 and 1 pick specific labels. Every
                                        // other value, including 0 and 2, falls through to the
                                        // last label.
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

                                }
                            }
                            StackLayout child = new StackLayout()
                            {
                                Padding = new Thickness(10, 0, 10, 0),
                                Spacing = 10,
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand
                            };
                            Frame frame = new Frame
                            {
                                CornerRadius = 3,
                                Padding = 10,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.White,
                                HasShadow = false
                            };
                            // The header row puts the order number on the left. EndAndExpand
                            // pushes the status label to the right edge.
                            child.Children.Add(new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 3,
                                Padding = new Thickness(0, 6, 0, 0),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                Children = {
                            new Label{Text="订单编号："+item.OrderNumber??"",TextColor=Color.FromHex("#363636"),HorizontalOptions=LayoutOptions.Start,VerticalOptions=LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,FontSize=Controls.Style.FontSize},
                            new Label{Text=Type,TextColor=Color.FromHex("#c83015"),HorizontalOptions=LayoutOptions.EndAndExpand,VerticalOptions=LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,FontSize=Controls.Style.FontSize}
                            }
                            });
                            child.Children.Add(new Label() { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") });

                            // Each product of the order gets its own row. The refund and logistics
                            // buttons on that row are bound to that product, not to the order.
                            foreach (var i in item.ProductList)
                            {//获取订单商品信息
                                StackLayout stack_Child = new StackLayout() { Orientation = StackOrientation.Horizontal };
                                // Stays hidden unless the order's status enables at least one of
                                // its buttons.
                                StackLayout OrderDoStack = new StackLayout()
                                {
                                    IsVisible = false,
                                    Orientation = StackOrientation.Vertical,
                                    HorizontalOptions = LayoutOptions.EndAndExpand
                                };
                                Button wuliubut;
                                // ClassId packs three order-level amounts joined by '@'.
                                // Btn_Tuihuo_Clicked reads them back by position, for example
                                // "100@10@5" gives ShouldPayPrice, VoucherMoney and
                                // FavourableHongBao.
                                Button reounGoodbut = new Button
                                {
                                    Text = "退货/退款",
                                    FontSize = 12,
                                    BorderRadius = 18,
                                    HorizontalOptions = LayoutOptions.End,
                                    IsVisible = false,
                                    HeightRequest = 40,
                                    WidthRequest = App.ScreenWidth / 4,
                                    TextColor = Color.FromHex("#363636"),
                                    BackgroundColor = Color.FromHex("#e4e4e4"),
                                    BindingContext = i,
                                    ClassId = item.ShouldPayPrice.ToString() + "@" + item.VoucherMoney.ToString() + "@" + item.FavourableHongBao.ToString()
                                };
                                wuliubut = new Button { Text="查看物流",
                                    BorderRadius = 18,
                                    FontSize = 12,
                                    HorizontalOptions = LayoutOptions.End,
                                    IsVisible = false,
                                    HeightRequest = 40,
                                    WidthRequest = App.ScreenWidth / 4,
                                    TextColor = Color.FromHex("#363636"),
                                    BackgroundColor = Color.FromHex("#e4e4e4"),
                                    BindingContext = i
                                };
                                // Both handlers read their product from the button's
                                // BindingContext.
                                wuliubut.Clicked += Btn_Ems_Clicked;
                                reounGoodbut.Clicked += Btn_Tuihuo_Clicked;
                                OrderDoStack.Children.Add(reounGoodbut);
                                OrderDoStack.Children.Add(wuliubut);
                                // Button rules: "待发货" shows only refund, "待收货" shows refund and
                                // logistics, the two review labels show only logistics, and every
                                // other label shows neither.
                                if (Type.Equals("待发货"))
                                {
                                    OrderDoStack.IsVisible = true;
                                    reounGoodbut.IsVisible = true;
                                }
                                else if (Type.Equals("待收货"))
                                {
                                    OrderDoStack.IsVisible = true;
                                    reounGoodbut.IsVisible = true;
                                    wuliubut.IsVisible = true;
                                }
                                else if (Type.Equals("待评价") || Type.Equals("已评价"))
                                {
                                    OrderDoStack.IsVisible = true;
                                    wuliubut.IsVisible = true;
                                }


                                string specificationName;
                                // Keeps the specification label from ever receiving null.
                                if (string.IsNullOrEmpty(i.SpecificationName))
                                {
                                    specificationName = "";
                                }
                                else
                                {
                                    specificationName = i.SpecificationName;
                                }
                                // The product row holds a hidden label with the product GUID, a
                                // square image a quarter of the screen wide, and the product name
                                // above its specification.
                                StackLayout feixing = new StackLayout()//订单详情
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Fill,
                                    Children = {
                            new Label{Text=i.ProductGuid.ToString(),IsVisible=false},//获取当前订单商品GUID
                            new Image{Source= i.ProductImg,WidthRequest=App.ScreenWidth/4,HeightRequest=App.ScreenWidth/4,VerticalOptions=LayoutOptions.Center,Aspect=Aspect.AspectFill},
                            new StackLayout{
                                HorizontalOptions=LayoutOptions.FillAndExpand,
                                Children = {
                                    new Label{Text=i.ProductName, TextColor=Color.FromHex("#363636"),LineBreakMode=LineBreakMode.WordWrap},
                                    new StackLayout{Orientation=StackOrientation.Horizontal,Spacing=10,HorizontalOptions=LayoutOptions.FillAndExpand,Children={
                                         new Label{Text=specificationName,TextColor=Color.FromHex("#bebebe"),HorizontalOptions=LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,FontSize=Controls.Style.TwoFontSize},
                                    }
                                    }
                                }
                            }
                        }
                                };
                                TapGestureRecognizer InTgs = new TapGestureRecognizer();
                                InTgs.Tapped += (object sender, EventArgs e) =>
                                {
                                    // Filters the OrderList captured from this page's response by
                                    // order number. Orders loaded by other pages are not searched,
                                    // and the match is normally this single order.
                                    List<Models.Order> OrderDetailsList = new List<Models.Order>(OrderList.Where(p => p.OrderNumber == item.OrderNumber));
                                    Helpers.ViewHelper.OpenPage(new PendingStatusPage()
                                    {
                                        OrderList = OrderDetailsList
                                    });
                                    // Keeps the next OnAppearing load enabled when the detail page
                                    // closes.
                                    loadLocker = true;
                                };
                                feixing.GestureRecognizers.Add(InTgs);


                                stack_Child.Children.Add(feixing);
                                stack_Child.Children.Add(OrderDoStack);
                                child.Children.Add(stack_Child);
                            }

                            child.Children.Add(new Label() { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") });

                            // Bound to the whole order. The text given below is what
                            // Btn_fk_Clicked later dispatches on, so the two places must use the
                            // same strings.
                            Button BtnWul = new Button
                            {
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                TextColor = Color.White,
                                BackgroundColor = Color.FromHex("#c83015"),
                                HeightRequest = App.ScreenWidth / 10,
                                WidthRequest = App.ScreenWidth / 4,
                                BorderRadius = 18,
                                FontSize = Controls.Style.ThreeFontSize,
                                IsVisible = false,
                                BindingContext = item
                            };
                            BtnWul.Clicked += Btn_fk_Clicked;
                            // Only "待付款" (pay now) and "待收货" (confirm receipt) make the button
                            // visible.
                            if (Type == "待付款")
                            {
                                BtnWul.IsVisible = true;
                                BtnWul.Text = "立即支付";
                            }
                            else if (Type == "待收货")
                            {
                                BtnWul.IsVisible = true;
                                BtnWul.Text = "确认收货";
                            }

                            // The price row shows "RMB:" followed by ShouldPayPrice, then "x"
                            // followed by SumNum, then the action button.
                            child.Children.Add(new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = {
                        new Label{Text="RMB:"+item.ShouldPayPrice,TextColor=Color.FromHex("#c83015"),FontSize=Controls.Style.TwoFontSize,FontAttributes=FontAttributes.Bold,HorizontalOptions=LayoutOptions.StartAndExpand,VerticalOptions=LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,VerticalTextAlignment=TextAlignment.Center},
                        new Label{Text="x"+item.SumNum,TextColor=Color.FromHex("#9e9e9e"),FontSize=Controls.Style.TwoFontSize,HorizontalOptions=LayoutOptions.StartAndExpand,VerticalOptions=LayoutOptions.Fill,HorizontalTextAlignment=TextAlignment.Start,VerticalTextAlignment=TextAlignment.Center},
                        BtnWul
                    }
                            });
                            frame.Content = child;
                            searchList.Children.Add(frame);
                        }
                        // Advancing the page and reopening the scroll lock happen only here, after
                        // a page that contained orders.
                        PageIndex++;
                        scrollLocker = true;
                        Stack_Loading.IsVisible = false;
                    }
                    else if (HasData == false)
                    {
                        // Reached only when nothing has ever loaded for this page instance.
                        stackNoResult.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                    }
                    else//加载完成
                    {
                        // An empty page after earlier data marks the end of the list. scrollLocker
                        // stays false, so no further page is requested.
                        img_Noshop.IsVisible = false;
                        Stack_Loading.IsVisible = false;
                    }
                    // Queued as a second main-thread pass. It dismisses the HUD and hides the
                    // loader whichever branch ran above.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                        Stack_Loading.IsVisible = false;
                    });

                });
            };

            // On failure only the loader is hidden. scrollLocker remains false, so scrolling will
            // not retry until the page appears again.
            async.Cancel += (errordata, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
            };

            // The request is sent only after both handlers are attached, so a fast reply still
            // reaches them.
            NetHelper.GetStringByUrl(url, async);

        }

        /// <summary>
        /// 退货
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_Tuihuo_Clicked(object sender, EventArgs e)
        {
            // The sender is a refund button built in LoadData. Its BindingContext is the product
            // and its ClassId holds the packed order amounts.
            Button btnSender = sender as Button;
            OrderProduct dataList = btnSender.BindingContext as OrderProduct;
            // Splits into three parts. An empty third part, as in "100@10@", becomes "0" because
            // Convert.ToDecimal throws on an empty string.
            string[] FavourHongBa = btnSender.ClassId.Split(new char[] { '@' });
            if (String.IsNullOrEmpty(FavourHongBa[2]))
            {
                FavourHongBa[2] = "0";
            }
            // The three amounts are written to static LoginClass members before the refund page is
            // created.
            LoginClass.ShouldPayPrice = Convert.ToDecimal(FavourHongBa[0]);
            LoginClass.VoucherMoney = Convert.ToDecimal(FavourHongBa[1]);
            LoginClass.FavourHongBao = Convert.ToDecimal(FavourHongBa[2]);
            ReountGoods.ReountGooodStatePage formPage = new ReountGoods.ReountGooodStatePage()
            {
                OrderList = dataList
            };
            decimal ZKQHB;
            // The divisor is the first packed amount minus the second.
            ZKQHB = Convert.ToDecimal(FavourHongBa[0]) - Convert.ToDecimal(FavourHongBa[1]);
            // The refund share is this product's line total divided by (ShouldPayPrice minus
            // VoucherMoney), times VoucherMoney. Example: price 20 x 2 = 40, ShouldPayPrice 100,
            // VoucherMoney 10, so 40 / 90 * 10 ≈ 4.44. When ShouldPayPrice equals VoucherMoney the
            // share is not computed.
            if (ZKQHB != 0)
            {
                formPage.OrderList.EMSMemony = (dataList.BuyPrice * dataList.BuyNumber / (ZKQHB) * Convert.ToDecimal(FavourHongBa[1])).ToString();
            }
         
            // Opened only after EMSMemony is written, so the page sees it from the start.
            ViewHelper.OpenPage(formPage);
        }
        /// <summary>
        /// 查看物流
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_Ems_Clicked(object sender, EventArgs e)
        {
            Button btnSender = sender as Button;
            OrderProduct dataList = btnSender.BindingContext as OrderProduct;
            // Passes the product's shipment number, carrier code and carrier name to the logistics
            // page.
            ViewHelper.OpenPage(new EmsDatePage() { ShipmentNumber = dataList.PShipmentNumber, LogisticsCompanyCode = dataList.PShipmentType, PShipmentTypeName = dataList.PShipmentTypeName });
        }

        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_fk_Clicked(object sender, EventArgs e)
        {
            // The BindingContext is the whole order, set when the card was built.
            Button btnSender = sender as Button;
            Models.Order orderList = btnSender.BindingContext as Models.Order;
            // Dispatches on the button text, because the same handler serves both pay and
            // confirm-receipt buttons.
            if (btnSender.Text == "立即支付")
            {
                // A PaymentName of "微信支付" opens WXPayPage with the order number and amount. Any
                // other payment name opens PayPage, using the stored login ID and password and
                // Type "order".
                if (orderList.PaymentName == "微信支付")
                {
                    ViewHelper.OpenPage(new OrderDetail.WXPayPage()
                    {
                        OrderNo = orderList.OrderNumber,
                        Amount = orderList.ShouldPayPrice
                    });
                }
                else
                {
                    ViewHelper.OpenPage(new Pay.PayPage()
                    {
                        Memloginid = LoginClass.Login_MemLoginID,
                        MemPwd = LoginClass.Login_Pwd,
                        Type = "order",//传入订单
                        OrderNumber = orderList.OrderNumber,
                        Guid = orderList.Guid.ToString()
                    });
                }
            }
            else if (btnSender.Text == "确认收货")
            {
                // Confirms receipt by the order's GUID and number.
                PConfirmOrder(orderList.Guid.ToString(), orderList.OrderNumber);
            }

        }

        /// <summary>
        /// 确认收货
        /// </summary>
        /// <param name="guid"></param>
        void PConfirmOrder(string guid, string ordernumber)
        {
            AsyncMsg async = new AsyncMsg();
            // The path carries the order GUID and LoginClass.Login_MemLoginID, not the memLoginID
            // property. The order number goes in the query string.
            string url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            //--------------异步调用---------------//
            async.Completion += (object senders, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                // Success means the string form of the response contains "true". Any other reply
                // shows the failure notice.
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("收货成功！");
                        // Re-running OnAppearing clears the cards and reloads from page one, so
                        // the confirmed order's new status is fetched.
                        this.OnAppearing();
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
            NetHelper.GetStringByUrl(url, async);
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="guid"></param>
        void CancelOrder(string guid)
        {
            AsyncMsg async = new AsyncMsg();
            // The GUID is appended directly to the update path.
            string url = Common.appDomain + "order/OrderUpdate/" + guid;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            //--------------异步调用---------------//
            async.Completion += (object senders, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });

                // Success here means the string form of the response contains "200", unlike the
                // other calls, which look for "true".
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

            NetHelper.GetStringByUrl(url, async);

        }

        /// <summary>
        /// Sends the same confirm-receipt request as PConfirmOrder and shows the same toasts, but
        /// does not reload the list on success.
        /// </summary>
        void ConfirmOrder(string guid, string ordernumber)
        {
            AsyncMsg async = new AsyncMsg();
            string url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });

            //--------------异步调用---------------//
            async.Completion += (object senders, string ee) =>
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
            NetHelper.GetStringByUrl(url, async);
        }
        void BackOrder(string guid, string loginid)
        {
            AsyncMsg async = new AsyncMsg();
            // Both the order GUID and the login ID given by the caller go into the path.
            string url = Common.appDomain + "order/Returnofgoods/" + guid + "/" + loginid;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            //--------------异步调用---------------//
            async.Completion += (object senders, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });

                // The "true" check decides between the refund success toast and the failure
                // notice.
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

            NetHelper.GetStringByUrl(url, async);
        }
    }
}
