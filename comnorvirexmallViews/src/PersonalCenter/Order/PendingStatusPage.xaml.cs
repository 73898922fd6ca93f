/*
 * Shows one order's details and lets the user act on it according to its status. OnAppearing reads
 * the caller-supplied OrderList, maps the refund, order and payment status codes to label texts,
 * and sets the string field type. OnAppearing also builds one row per product the first time the
 * page appears. Btn_Submit_Clicked branches on type to open payment, confirm receipt or open the
 * comment page. The lbl_case button cancels the order or requests a refund. The shipment and
 * return buttons on each product row carry that product as BindingContext. Every network call
 * takes a completion callback that posts its label and HUD updates to the main thread.
 */
using System;
using System.Collections.Generic;
using com.norvirex.mall.Models;
using Xamarin.Forms;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Pay;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    
    // 订单详情
    public partial class PendingStatusPage : ContentPage
    {
        /// <summary>
        /// Backing list that is created on first read, so the getter never returns null, even after
        /// null is assigned through the setter.
        /// </summary>
        private List<MemberAddress> _QueryData;
        public List<MemberAddress> QueryData
        {
            get
            {
                if (_QueryData == null)
                {
                    _QueryData = new List<MemberAddress>();
                }
                return _QueryData;
            }
            set { _QueryData = value; }
        }
        //传入的参数
        public string type { get; set; }                       //订单的状态
        /// <summary>
        /// Overwritten in OnAppearing from each order. It is then used in the payment URLs and the
        /// confirm-receipt request.
        /// </summary>
        public string orderNumber { get; set; }                //订单编号
        public string LogisticsCompanyCode { get; set; }       //物流公司编码
        public string ShipmentNumber { get; set; }             //物流编码
        /// <summary>
        /// String form of the order Guid, copied from the order in OnAppearing. It forms the path
        /// segment of the cancel, refund and confirm-receipt URLs.
        /// </summary>
        public string orderGuid { get; set; }
        private string currentPosition = string.Empty;
        /// <summary>
        /// Must be filled before the page appears. Status mapping runs per entry, the price labels
        /// read only entry 0, and ShopCommentPage receives the whole list.
        /// </summary>
        public List<Models.Order> OrderList = new List<Models.Order>();     //获取订单对象
        /// <summary>
        /// Resolved once when the page is built. Every loading message, toast and error below goes
        /// through it, and OnDisappearing dismisses it.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Set only for order status 1 and 2 under refund status 0. It must be set before the
        /// product rows are built, because each return button reads it once at creation.
        /// </summary>
        bool isLoadBtn;                                         //控制显示切换按按钮
        bool isLoadEms;                                         //控制显示物流按钮
        /// <summary>
        /// Guards product row creation so repeated OnAppearing calls do not add the rows a second
        /// time. It turns false after the first order, so later orders in the list add no rows.
        /// </summary>
        bool LoadState = true;
        /// <summary>
        /// Running sum of price times quantity over the added products. For example, 50 x 2 plus 30
        /// x 1 gives 130.
        /// </summary>
        decimal totalAmount;
        /// <summary>
        /// One recognizer is shared by four views, and Tgr_Tapped tells them apart by comparing the
        /// sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Static, so it is shared by every instance. It becomes true after a successful cancel and
        /// stays true until other code resets it.
        /// </summary>
        public static bool state;
        public PendingStatusPage()
        {
            InitializeComponent();
            // Adds 35 top padding and 15 bottom padding only when Common.IsIphoneX returns true.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            lbl_Title.Text = "订单详情";
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            img_Buy_Close.GestureRecognizers.Add(tgr);
            Stack_PayDate.GestureRecognizers.Add(tgr);
            btn_Submit.Clicked += Btn_Submit_Clicked;
            Stack_black.GestureRecognizers.Add(tgr);
            lbl_case.Clicked += OnclaseOrder;
            // Writes the chosen payment name into lbl_PayType and hides the picker.
            // Btn_Submit_Clicked later compares this text exactly to choose the payment route.
            List_PayType.ItemTapped += (senders, e) =>
            {
                var item = (PayClass)e.Item;
                lbl_PayType.Text = item.PayType;                           
                Stack_black.IsVisible = false;
                Stack_PayType.IsVisible = false;
            };
        }
        /// <summary>
        /// Runs at most one branch, because type holds a single value set by OnAppearing or
        /// ConfirmOrder. Any other value does nothing.
        /// </summary>
        private async void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            // The payment route depends on lbl_PayType. WeChat and Alipay each have their own
            // page, and any other text, including the account balance default, opens the
            // account-balance PayPage with the stored login. Each route then removes this page
            // from navigation.
            if (type == "立即支付")
            {
                if (lbl_PayType.Text == "微信支付")
                {
                    // lbl_ShopPrice holds ShouldPayPrice formatted with "0.##", so 199.50 reads
                    // back as 199.5. Convert.ToDecimal throws if that label is not a number.
                    var Aliapy = new WXPayPage {
                                                 OrderNo = orderNumber,
                                                 Amount = Convert.ToDecimal(lbl_ShopPrice.Text)
                                               };
                    ViewHelper.OpenPage(Aliapy);
                    ViewHelper.RemovePage(this);
                }
                else if (lbl_PayType.Text == "支付宝")
                {
                    // The subject is the order number prefixed with "DT". For example, order 123
                    // gives subject DT123 and out_trade_no 123, with total_fee taken from the paid
                    // amount label.
                    var body = "DT" + orderNumber;
                    var Aliapy = new PayPage();
                    Aliapy.Type = "Agent";
                    Aliapy.url = Common.appPay + "alipay/Appdefault.aspx?subject=" + body + "&out_trade_no=" + orderNumber + "&total_fee=" + Convert.ToDecimal(lbl_ShopPrice.Text);
                    ViewHelper.OpenPage(Aliapy);
                    ViewHelper.RemovePage(this);
                }
                else
                {
                    ViewHelper.OpenPage(new PayPage {
                                                     Memloginid = LoginClass.Login_MemLoginID,
                                                     MemPwd = LoginClass.Login_Pwd,
                                                     OrderNumber = this.orderNumber
                                                   });
                    ViewHelper.RemovePage(this);
                }
            }
            if (type == "确认收货")
            {
                // The request runs only after the user accepts the dialog. ConfirmOrder returns at
                // once, and its callback later switches type to the comment flow.
                var isOK = await DisplayAlert("确认收货？", "请收到货后再确认收货，否则您可能钱货两空！！！", "确定", "取消");
                if (isOK)
                {
                    ConfirmOrder(orderGuid, orderNumber);
                }
            }

            if (type=="卖家发货")
            {
                return;
            }
            if (type == "发布评价")
            {
                // Passes the whole OrderList, not just the first order.
                ViewHelper.OpenPage(new ShopCommentPage {
                                                          OrderList = OrderList
                                                        });
                ViewHelper.RemovePage(this);
            }
        }
        //订单关闭
        private async void OnclaseOrder(object sender, EventArgs e)
        {
            // OnAppearing sets lbl_case to the cancel text only while the order awaits payment.
            // The refund text is set only for the paid-and-awaiting-shipment status, and there the
            // button is hidden.
            if (lbl_case.Text == "取消订单")
            {
                var isOK = await DisplayAlert("温馨提示", "亲，您真的要取消订单吗？", "确定", "取消");
                if (isOK)
                {
                    AsyncMsg ame = new AsyncMsg();
                    // A GET to order/OrderUpdate/{guid} performs the cancel.
                    string url = Common.appDomain + "order/OrderUpdate/" + orderGuid;
                    ame.Completion += (senders, ee) =>
                    {
                        // The response is parsed with NetHelper.LoadTryTwo, and the cancel counts
                        // as successful only when the "return" field reads "200".
                        JObject json = NetHelper.LoadTryTwo(senders.ToString());
                        if (!string.IsNullOrEmpty(json.ToString()) && json["return"].ToString() == "200")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // On success the cancel button is disabled, the order shows as
                                // closed and the static state flag is set.
                                ihud.Show_Success("取消成功");
                                this.lbl_case.IsEnabled = false;
                                lbl_OrderStutas.Text = "订单关闭";
                                this.btn_Submit.Text = "订单关闭";
                                this.btn_Submit.IsEnabled = false;
                                btn_Submit.TextColor = Color.White;
                                state = true;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("取消失败");
                            });
                        }
                    };
                    NetHelper.GetStringByUrl(url, ame);
                }
                else
                {
                    return;
                }
            }
            
            if (lbl_case.Text == "申请退款")
            {
                var isOK = await DisplayAlert("温馨提示", "亲，您真的要申请退款吗？", "确定", "取消");
                if (isOK)
                {
                    // BackOrder needs the order Guid and the member login id. It updates the
                    // labels only in its own completion callback.
                    BackOrder(orderGuid, LoginClass.Login_MemLoginID);
                }
            }
        }

        /// <summary>
        /// Branches by the tapped view. The close icon leaves the page, and the payment-date row
        /// opens the picker only while payment is due. The picker's close icon and the dark
        /// backdrop both hide the picker.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(Stack_PayDate))
            {
                if (type == "立即支付")
                {
                    // Rebuilds the three-entry list on every tap. The texts must match the strings
                    // compared in Btn_Submit_Clicked.
                    Stack_black.IsVisible = true;
                    Stack_PayType.IsVisible = true;
                    List<PayClass> Payclass = new List<PayClass>();
                    Payclass.Add(new PayClass { PayType = "账户余额" });
                    Payclass.Add(new PayClass { PayType = "支付宝" });
                    Payclass.Add(new PayClass { PayType = "微信支付" });
                    List_PayType.ItemsSource = Payclass;
                }
            }
            if (sender.Equals(img_Buy_Close))
            {
                this.Stack_black.IsVisible = false;
                this.Stack_PayType.IsVisible = false;
            }
            if (sender.Equals(Stack_black))
            {
                this.Stack_black.IsVisible = false;
                this.Stack_PayType.IsVisible = false;
            }
        }

        /// <summary>
        /// Runs on every appearance. Status labels and type are reset from the order data each
        /// time, but product rows are added only once because of LoadState.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The submit button is made visible here, and the status cases decide whether it is
            // enabled.
            btn_Submit.IsVisible = true;
            foreach (var item in OrderList)
            {
                lbl_OrderNumber.Text = item.OrderNumber;    // 订单编号
                lbl_OrderTime.Text = item.CreateTime.ToString();  // 下单时间
                ShipmentNumber = item.ShipmentNumber;   // 物流编码
                LogisticsCompanyCode = item.LogisticsCompanyCode;// 物流公司编码
                orderNumber = item.OrderNumber;
                orderGuid = item.Guid.ToString();
                // 订单状态
                if (item.RefundStatus.HasValue) // 退款状态
                {
                    // When RefundStatus has no value, or holds a value other than 0, 1 or 2, no
                    // case below matches. The status labels then keep their previous text and type
                    // keeps its previous value.
                    switch (item.RefundStatus.Value)
                    {
                        // No refund is involved, so the text comes from the order status alone.
                        case 0:
                            switch (item.OderStatus) // 订单状态
                            {
                                case 0: // 等待买家付款
                                    lbl_OrderStutas.Text = "等待买家付款";
                                    btn_Submit.Text = "立即支付";
                                    // Only this lbl_case update is posted to the main thread, so
                                    // it can land after the rest of this method has run.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        lbl_case.Text = "取消订单";
                                        lbl_case.IsVisible = true;
                                    });
                                    type = "立即支付";
                                    break;
                                // Paid and awaiting shipment. Submit is disabled, and isLoadBtn
                                // later shows a return button on each product instead of lbl_case.
                                case 1: // 等待卖家发货
                                    lbl_OrderStutas.Text = "已付款，等待卖家发货";
                                    btn_Submit.Text = "请耐心等待卖家发货";
                                    lbl_case.Text = "申请退款";
                                    lbl_case.IsVisible = false;
                                    this.btn_Submit.IsEnabled = false;
                                    Stack_PayDate.IsVisible = false;
                                    btn_Submit.TextColor = Color.White;
                                    isLoadBtn = true;
                                    break;
                                // Shipped, so both product buttons are shown and submit becomes
                                // confirm receipt.
                                case 2: // 卖家发货
                                    lbl_OrderStutas.Text = "已发货，等待买家确认收货";
                                    lbl_case.IsVisible = false;
                                    Stack_PayDate.IsVisible = false;
                                    btn_Submit.Text = "确认收货";
                                    isLoadBtn = true;
                                    isLoadEms = true;
                                    type = "确认收货";
                                    break;
                                // Completed. IsBuyComment 0 offers a review and 1 shows the order
                                // as reviewed. Any other value leaves the button and type
                                // unchanged.
                                case 3:// 订单完成
                                    if (item.IsBuyComment == 0)
                                    {
                                        lbl_OrderStutas.Text = "发布评价";
                                        btn_Submit.Text = "发布评价";
                                        lbl_case.IsVisible = false;
                                        Stack_PayDate.IsVisible = false;
                                        type = "发布评价";
                                        isLoadEms = true;
                                    }
                                    if (item.IsBuyComment == 1)
                                    {
                                        this.btn_Submit.IsEnabled = false;
                                        btn_Submit.TextColor = Color.White;
                                        lbl_case.IsVisible = false;
                                        Stack_PayDate.IsVisible = false;
                                        lbl_OrderStutas.Text = "已评价";
                                        btn_Submit.Text = "已评价";
                                        type = "已评价";
                                        isLoadEms = true;
                                    }
                                    break;
                                // Cases 4 to 6 and unknown codes all disable submit and hide the
                                // cancel and payment controls. Only their status text differs.
                                case 4://系统取消
                                    lbl_OrderStutas.Text = "系统关闭订单";
                                    lbl_case.IsVisible = false;
                                    Stack_PayDate.IsVisible = false;
                                    btn_Submit.Text = "订单已取消";
                                    this.btn_Submit.IsEnabled = false;
                                    btn_Submit.TextColor = Color.White;
                                    break;
                                case 5://卖家取消
                                    lbl_OrderStutas.Text = "卖家关闭订单";
                                    lbl_case.IsVisible = false;
                                    this.btn_Submit.IsEnabled = false;
                                    Stack_PayDate.IsVisible = false;
                                    btn_Submit.Text = "订单已取消";
                                    btn_Submit.TextColor = Color.White;
                                    break;
                                case 6://买家取消
                                    lbl_OrderStutas.Text = "买家关闭订单";
                                    lbl_case.IsVisible = false;
                                    Stack_PayDate.IsVisible = false;
                                    this.btn_Submit.IsEnabled = false;
                                    btn_Submit.Text = "订单已取消";
                                    btn_Submit.TextColor = Color.White;
                                    break;
                                default:
                                    lbl_OrderStutas.Text = "非法状态";
                                    lbl_case.IsVisible = false;
                                    Stack_PayDate.IsVisible = false;
                                    this.btn_Submit.IsEnabled = false;
                                    btn_Submit.Text = "非法状态";
                                    btn_Submit.TextColor = Color.White;
                                    break;
                            }
                            break;
                        // A refund was requested. PaymentStatus 2 means refunding, and
                        // PaymentStatus 1 with order status 4 means the platform is handling it.
                        // Anything else shows a return in progress.
                        case 1://申请退款
                            if (item.PaymentStatus == 2) // 已申请退款
                            {
                                lbl_OrderStutas.Text = "退款中";
                                lbl_case.IsVisible = false;
                                Stack_PayDate.IsVisible = false;
                                this.btn_Submit.IsEnabled = false;
                                btn_Submit.Text = "正在退款，请耐心等待";
                                btn_Submit.TextColor = Color.White;
                            }
                            else
                            {
                                if (item.PaymentStatus == 1 && item.OderStatus == 4)
                                {
                                    lbl_OrderStutas.Text = "平台接入退款";
                                    lbl_case.IsVisible = false;
                                    Stack_PayDate.IsVisible = false;
                                    this.btn_Submit.IsEnabled = false;
                                    btn_Submit.Text = "平台接入退款中，请耐心等待";
                                    btn_Submit.TextColor = Color.White;
                                }
                                else
                                {
                                    lbl_OrderStutas.Text = "退货中";
                                    lbl_case.IsVisible = false;
                                    Stack_PayDate.IsVisible = false;
                                    this.btn_Submit.IsEnabled = false;
                                    btn_Submit.Text = "买家退货中，请耐心等待";
                                    btn_Submit.TextColor = Color.White;
                                }
                            }
                            break;//申请退款
                        // The seller has replied. PaymentStatus 4 means the refund was refused, 3
                        // means it was agreed and 1 means the return was refused. Any other value
                        // shows the return as agreed.
                        case 2:
                            if (item.PaymentStatus == 4)  // 卖家拒绝退款
                            {
                                lbl_OrderStutas.Text = "卖家拒绝退款";
                                lbl_case.IsVisible = false;
                                Stack_PayDate.IsVisible = false;
                                this.btn_Submit.IsEnabled = false;
                                btn_Submit.Text = "卖家拒绝退款，请咨询客服";
                                btn_Submit.TextColor = Color.White;
                            }
                            else if (item.PaymentStatus == 3) // 卖家同意退款
                            {
                                lbl_OrderStutas.Text = "卖家已同意退款";
                                lbl_case.IsVisible = false;
                                this.btn_Submit.IsEnabled = false;
                                Stack_PayDate.IsVisible = false;
                                btn_Submit.Text = "卖家已同意退款，请等待";
                                btn_Submit.TextColor = Color.White;
                            }
                            else if (item.PaymentStatus == 1) // 卖家拒绝退货
                            {
                                lbl_OrderStutas.Text = "卖家拒绝退货";
                                lbl_case.IsVisible = false;
                                this.btn_Submit.IsEnabled = false;
                                Stack_PayDate.IsVisible = false;
                                btn_Submit.Text = "卖家拒绝退货，请查询";
                                btn_Submit.TextColor = Color.White;
                            }
                            else
                            {                              // 卖家已经同意退货
                                lbl_OrderStutas.Text = "卖家已同意退货";
                                lbl_case.IsVisible = false;
                                this.btn_Submit.IsEnabled = false;
                                Stack_PayDate.IsVisible = false;
                                btn_Submit.Text = "卖家已同意退货，正在退款";
                                btn_Submit.TextColor = Color.White;
                            }
                            break;
                    }
                }

                // An empty payment name defaults to the account balance text, which
                // Btn_Submit_Clicked treats as the balance route.
                lbl_PayType.Text = string.IsNullOrEmpty(item.PaymentName) ? "账户余额" : item.PaymentName; // 支付方式
                // A null dispatch price shows as 0.00. Btn_Tuihuo_Clicked later reads this label
                // back as a decimal.
                var disPath = (decimal?)item.DispatchPrice ?? 0.00m;
                lbl_EmsPrice.Text = disPath.ToString();  // 运费
                //在此添加商品
                if (LoadState)
                {
                    // Each product gets an image, a name, a price and quantity line, and a button
                    // row. The button row is shown only when at least one of its buttons is
                    // visible.
                    foreach (var itemm in item.ProductList)//itemm商品详情  添加商品
                    {
                        var Stack_Btn = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            IsVisible = false,
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        };
                        // Carries the product as BindingContext so Btn_Ems_Clicked can read that
                        // product's own shipment fields.
                        var btn_Ems = new Button
                        {
                            Text = "查看物流",
                            FontSize = 12,
                            IsVisible = false,
                            HeightRequest = 40,
                            WidthRequest = App.ScreenWidth / 4,
                            BorderRadius = 18,
                            TextColor = Color.FromHex("#363636"),
                            BackgroundColor = Color.FromHex("#e4e4e4"),
                            BindingContext = itemm
                        };
                        // ClassId packs voucher, paid amount and red packet as
                        // "voucher@paid@packet". For example, 10, 190 and an empty packet give
                        // "10@190@".
                        var btn_Tuihuo = new Button
                        {
                            Text = "退货/退款",
                            FontSize = 12,
                            IsVisible = false,
                            HeightRequest = 40,
                            WidthRequest = App.ScreenWidth / 4,
                            BorderRadius = 18,
                            TextColor = Color.FromHex("#363636"),
                            BackgroundColor = Color.FromHex("#e4e4e4"),
                            BindingContext = itemm,
                            ClassId = item.VoucherMoney + "@" + item.ShouldPayPrice + "@" + item.FavourableHongBao
                        };
                        
                        btn_Tuihuo.Clicked += Btn_Tuihuo_Clicked;
                        btn_Ems.Clicked += Btn_Ems_Clicked;
                        // Button visibility is fixed when the row is built. Later status changes
                        // on this page do not update it.
                        if (isLoadBtn)
                        {
                            Stack_Btn.IsVisible = true;
                            btn_Tuihuo.IsVisible = true;
                        }
                        if (isLoadEms)
                        {
                            Stack_Btn.IsVisible = true;
                            btn_Ems.IsVisible = true;
                        }

                        Stack_Btn.Children.Add(btn_Ems);
                        Stack_Btn.Children.Add(btn_Tuihuo);
                        var stk = new StackLayout();
                        var stk_ShopDetails = new StackLayout() { Orientation = StackOrientation.Horizontal, HeightRequest = 80 };//商品信息
                        stk_ShopDetails.Children.Add(new Image() { Source = itemm.ProductImg, WidthRequest = 80 });//商品图片
                        var stk_Right = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };//商品右侧
                        stk_Right.Children.Add(new Label { Text = itemm.ProductName, TextColor = Color.FromHex("#979797"), HeightRequest = 60 });
                        var ddd = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };//价格数量
                        ddd.Children.Add(new Label { Text = "RMB:", TextColor = Color.FromHex("#979797"), HorizontalOptions = LayoutOptions.Start, FontSize = Controls.Style.FontSize });
                        ddd.Children.Add(new Label { Text = itemm.ShopPrice.ToString(), TextColor = Color.FromHex("#979797"), HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = Controls.Style.FontSize });
                        ddd.Children.Add(new Label { Text = "x" + itemm.BuyNumber, TextColor = Color.FromHex("#979797"), HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = Controls.Style.FontSize });
                        stk_Right.Children.Add(ddd);
                        stk_ShopDetails.Children.Add(stk_Right);

                        var stk_Shop = stk_ShopDetails;
                        stk.Children.Add(stk_Shop);
                        stk.Children.Add(Stack_Btn);
                        Stack_Product.Children.Add(stk);
                        // Keeps adding to the running sum for every product.
                        totalAmount += itemm.ShopPrice * itemm.BuyNumber;
                        // Rewritten with the same first-order values for each product. If the
                        // first order has no products, these labels are never set.
                        lbl_ShopPrice.Text = OrderList[0].ShouldPayPrice.ToString("0.##");  // 实付款
                        lbl_VoucherMoney.Text = OrderList[0].VoucherMoney.ToString();  // 代金券抵扣
                    }
                    LoadState = false;
                }
            }
        }

        /// <summary>
        /// Unpacks the ClassId into the static LoginClass amounts. Index 0 is the voucher, 1 the
        /// paid amount and 2 the red packet. Only the red packet is defaulted to 0, so an empty
        /// voucher or paid value makes Convert.ToDecimal throw.
        /// </summary>
        void Btn_Tuihuo_Clicked(object sender, EventArgs e)
        {
            string[] current = (sender as Button).ClassId.Split('@');
            if (string.IsNullOrEmpty(current[2]))
            {
                current[2] = "0";
            }
            LoginClass.ShouldPayPrice = Convert.ToDecimal(current[1]);
            LoginClass.VoucherMoney = Convert.ToDecimal(current[0]);
            LoginClass.FavourHongBao = Convert.ToDecimal(current[2]);
            var BtnRountPage = new ReountGooodStatePage();
            // OrderProduct is a reference type, so setting EMSMemony below changes the same object
            // this row's button holds.
            BtnRountPage.OrderList = ((sender as Button).BindingContext as OrderProduct);
            // Shipping share for this product is its price times quantity, divided by the amount
            // paid, times the shipping fee. For example, 50 x 2 = 100 out of 200 paid with 10
            // shipping gives 100 / 200 x 10 = 5. Both labels must hold decimals, and a paid amount
            // of 0 gives a shipping share of 0.
            decimal paidAmount = Convert.ToDecimal(lbl_ShopPrice.Text);
            BtnRountPage.OrderList.EMSMemony = (paidAmount == 0m ? 0m : BtnRountPage.OrderList.ShopPrice * BtnRountPage.OrderList.BuyNumber / paidAmount * Convert.ToDecimal(lbl_EmsPrice.Text)).ToString();
            ViewHelper.OpenPage(BtnRountPage);
        }

        #region 物流
        /// <summary>
        /// Uses the shipment number and carrier stored on the product, not the page-level
        /// ShipmentNumber and LogisticsCompanyCode.
        /// </summary>
        void Btn_Ems_Clicked(object sender, EventArgs e)
        {
            var itemms = (sender as Button).BindingContext as OrderProduct;
            ViewHelper.OpenPage(new EmsDatePage
            {
                ShipmentNumber = itemms.PShipmentNumber,
                LogisticsCompanyCode = itemms.PShipmentType,
                PShipmentTypeName = itemms.PShipmentTypeName
            });
        }
        #endregion
        /// <summary>
        /// Dismisses any loading HUD left open by a pending request when the page is left.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
        //订单退换货
        private void BackOrder(string guid, string loginid)
        {
            // Sends the refund request to order/Returnofgoods/{guid}/{loginid}.
            AsyncMsg ame = new AsyncMsg();
            string url = Common.appDomain + "order/Returnofgoods/" + guid + "/" + loginid;
            if (url == null)
            {
                url = "";
            }
            // The loading HUD is shown before the request starts, and the callback dismisses it
            // first whatever the result.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            ame.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });

                // Success means the raw response text contains "true" anywhere. The cancel flow
                // parses JSON instead.
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("申请退款成功！");
                        // Disables both buttons so the same request cannot be sent twice from this
                        // page.
                        lbl_case.IsEnabled = false;
                        btn_Submit.IsEnabled = false;
                        lbl_OrderStutas.Text = "已经申请退款，等待卖家同意";
                        btn_Submit.Text = "已经申请退款，等待卖家同意";
                        btn_Submit.TextColor = Color.White;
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
            NetHelper.GetStringByUrl(url, ame);
        }
        //确认收货
        private void ConfirmOrder(string guid, string ordernumber)
        {
            // The confirm-receipt URL carries the order Guid and the member login in the path, and
            // the order number as a query value.
            AsyncMsg ame = new AsyncMsg();
            string url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;

            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            ame.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });

                // Uses the same "true" substring test as BackOrder.
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("收货成功！");
                        lbl_OrderStutas.Text = "已收货";
                        this.btn_Submit.Text = "发布评价";
                        // Switching type means the next tap on submit opens the comment page. That
                        // needs no new status load, because submit stayed enabled for shipped
                        // orders.
                        type = "发布评价";
                        lbl_case.IsVisible = false;
                        btn_Submit.TextColor = Color.White;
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
            NetHelper.GetStringByUrl(url, ame);
        }
    }
}
