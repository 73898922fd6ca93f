/*
 * Shows a member's orders that are waiting for evaluation or already evaluated, in two tabs, and
 * offers per-order and per-product actions. LoadData fetches one page of five orders for the
 * current tab and maps each order's refund, order, payment and comment codes to a status label.
 * That label decides which buttons the order's card shows. The cards are built in code and
 * appended to searchList; scrolling to the bottom asks for the next page. The lock fields
 * scrollLocker and loadLocker gate paging and reloading when the page reappears. The button
 * handlers open payment, comment, return and logistics pages, or call the server to confirm
 * receipt.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    public partial class PendingEvaluatePage : ContentPage
    {
        /// <summary>
        /// Set once any page of the current tab has returned orders. When a later page comes back
        /// empty, it decides whether to show the no-result panel or only hide the loading
        /// indicator; a tab switch clears it.
        /// </summary>
        private bool HasData = false;
        public string memLoginID { get; set; }
        /// <summary>
        /// Count shown on the evaluated tab. The caller sets it before the page appears; it is only
        /// read for label text.
        /// </summary>
        public string YPJ;
        List<Models.Order> Order { get; set; }
        /// <summary>
        /// Scroll-paging gate. The scroll handler clears it when it requests a page, and only a
        /// page that returns orders sets it back to true. An empty or cancelled page therefore
        /// leaves paging off.
        /// </summary>
        bool scrollLocker = true;
        /// <summary>
        /// Reload gate for OnAppearing. It starts true so the first appearance loads data. It is
        /// cleared after that load and by the return and logistics handlers, so coming back from
        /// those pages keeps the current list.
        /// </summary>
        bool loadLocker = true;
        /// <summary>
        /// One-based page number sent to the server. It is reset to 1 on every tab switch and first
        /// load, and incremented by the scroll handler before each further request.
        /// </summary>
        int PageIndex = 1;
        /// <summary>
        /// Tab code sent as the t query value: "4" for the to-evaluate tab, "5" for the evaluated
        /// tab. The scroll handler reuses it so that later pages come from the same tab.
        /// </summary>
        string currentPosition = "4";
        /// <summary>
        /// Count shown on the to-evaluate tab label when the server returns a non-empty Count. Like
        /// YPJ, it is only read.
        /// </summary>
        public string WPJ = "0";
        /// <summary>
        /// Status label of the order being rendered. It is shared across the loop in LoadData and
        /// read by the visibility checks that follow the status mapping.
        /// </summary>
        string Type = string.Empty;
        public string OrderUrl = string.Empty;
        /// <summary>
        /// Single recognizer attached to the close image. Tgr_Tapped compares the sender so the
        /// same handler could serve other views.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Global HUD service, used for the loading spinner, toasts and error messages. Every call
        /// goes through Device.BeginInvokeOnMainThread because network callbacks may arrive off the
        /// UI thread.
        /// </summary>
        private Services.iHUD ihud = DependencyService.Get<Services.iHUD>(DependencyFetchTarget.GlobalInstance);

        public PendingEvaluatePage()
        {
            InitializeComponent();
            // On iPhone X-style screens the page adds top and bottom padding, 35 and 15, because
            // the navigation bar is hidden and the content would otherwise run under the screen
            // edges.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            //关闭事件
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);

            lbl_Title.Text = "待评价";

            // Infinite scroll. When the user reaches the bottom and scrollLocker allows it, the
            // handler loads the next page of the current tab and then locks. This stops further
            // Scrolled events from sending duplicate requests until the page arrives.
            ScrollList.Scrolled += (sender, e) =>
            {
                // Bottom is reached when the offset covers the content height minus the viewport.
                // For example, with 2000 of content and an 800 viewport, this fires once ScrollY
                // reaches 1200 or more.
                if (ScrollList.ScrollY >= ScrollList.ContentSize.Height - ScrollList.Height)
                {
                    if (scrollLocker)
                    {
                        PageIndex++;
                        LoadData(currentPosition);
                        scrollLocker = false;
                    }
                }
            };
        }

        /// <summary>
        /// Only the close image triggers page closing; a tap from any other sender is ignored.
        /// </summary>
        void Tgr_Tapped(object sender, System.EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        /// <summary>
        /// Dismisses any HUD still shown by a pending confirm-receipt call, so it does not stay
        /// over the next page.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        /// <summary>
        /// Switches to the to-evaluate tab. It clears the rendered cards and HasData, highlights
        /// the tab, resets paging to page 1 and loads with code "4". scrollLocker is not touched
        /// here; it becomes true again once this load returns orders.
        /// </summary>
        private void btn_ToEvaluate_clicked(object sender, System.EventArgs args)
        {
            searchList.Children.Clear();
            HasData = false;
            lab_ToEvaluate.BackgroundColor = Color.Red;
            lab_HaveEvaluation.BackgroundColor = Color.Gray;
            currentPosition = "4";
            PageIndex = 1;
            LoadData(currentPosition);
        }

        /// <summary>
        /// Same reset as the to-evaluate tab, but for the evaluated tab, using code "5" and the
        /// opposite highlight colors.
        /// </summary>
        private void btn_HaveEvaluation_clicked(object sender, System.EventArgs args)
        {
            searchList.Children.Clear();
            HasData = false;
            lab_ToEvaluate.BackgroundColor = Color.Gray;
            lab_HaveEvaluation.BackgroundColor = Color.Red;
            currentPosition = "5";
            PageIndex = 1;
            LoadData(currentPosition);
        }

        /// <summary>
        /// Runs the initial load only while loadLocker is true. The evaluated-tab label is set from
        /// YPJ, the list is cleared, and page 1 of tab "4" is loaded. PConfirmOrder also calls this
        /// method after a successful receipt; that refresh only happens if loadLocker is true at
        /// that moment.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (loadLocker)
            {
                btn_HaveEvaluation.Text = "已评价（" + YPJ + "）";
                PageIndex = 1;
                searchList.Children.Clear();
                // Paging stays locked until the first page returns orders, so an early Scrolled
                // event cannot request page 2 before page 1 exists.
                scrollLocker = false;
                LoadData("4");
                loadLocker = false;
            }
        }

        #region 加载数据
        /// <summary>
        /// Fetches one page of orders for the given tab and appends a card for each order to
        /// searchList. It does not clear the list, so callers that want a fresh list clear
        /// searchList and reset PageIndex first. The request is asynchronous; all rendering happens
        /// in the Completion callback on the main thread.
        /// </summary>
        private void LoadData(string position)
        {
            var motd = new AsyncMsg();

            // Page size is fixed at 5. For example, PageIndex 2 on tab "5" sends
            // pageIndex=2&pageCount=5&t=5 along with the member ID.
            string urlstring = Common.appDomain + "order/member/OrderList?pageIndex=" + PageIndex + "&pageCount=5&memLoginID=" + memLoginID + "&t=" + position;
            // The handlers are attached after the loading panel is shown, and the request is sent
            // last. This way a fast response still finds its Completion handler registered.
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            // The raw response arrives as the sender object and is parsed twice. It is read once
            // as a JObject for Count and once as a list of orders from its Data field.
            motd.Completion += delegate (object senders, string ee)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // NetHelper.LoadTryTwo turns the response text into a JObject. The Count field
                    // is only used to choose between a zero label and the stored WPJ or YPJ value.
                    JObject jb = NetHelper.LoadTryTwo(senders.ToString());
                    if (position == "4")
                    {
                        // When the server's Count is empty the tab shows 0; otherwise it shows
                        // WPJ, not the Count value itself.
                        btn_ToEvaluate.Text = string.IsNullOrEmpty(jb["Count"].ToString()) ? "未评价（0）" : "未评价（" + WPJ + "）";
                    }
                    if (position == "5")
                    {
                        btn_HaveEvaluation.Text = string.IsNullOrEmpty(jb["Count"].ToString()) ? "已评价（0）" : "已评价（" + YPJ + "）";
                    }
                    // The cast assumes LoadTry returns a List of orders. The OrderList.Count check
                    // that follows needs this list to be non-null.
                    List<Models.Order> OrderList = (List<Models.Order>)NetHelper.LoadTry<Models.Order>(senders, "Data");
                    // A page with orders renders them, hides the no-result panel and re-enables
                    // scroll paging. An empty page leaves scrollLocker false, so no further pages
                    // are requested on scroll.
                    if (OrderList.Count > 0)
                    {
                        Order = OrderList;
                        HasData = true;
                        stackNoResult.IsVisible = false;
                        foreach (var item in OrderList)
                        {
                            // Type is a field, so it is reset for each order; an order with a
                            // null RefundStatus shows no label or action buttons.
                            Type = string.Empty;
                            if (item.RefundStatus != null)
                            {
                                // RefundStatus 0 means the label comes from the order status; 1
                                // gives one fixed label; 2 depends on PaymentStatus. Any other
                                // value leaves Type empty.
                                switch (item.RefundStatus.Value)
                                {
                                    // Order status 0 to 3 each map to a label, and any other value
                                    // maps to the closed-order label. For example, RefundStatus 0,
                                    // OderStatus 3 and IsBuyComment 0 give "待评价", which later
                                    // shows the evaluate and logistics buttons.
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
                                                // For order status 3, the comment flag picks the
                                                // to-evaluate or evaluated label. A null flag, or
                                                // any value other than 0 or 1, leaves Type empty.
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
                                    case 1:
                                        Type = "退款中";
                                        break;
                                    // For RefundStatus 2, PaymentStatus 4, 3 and 1 each select a
                                    // label. Every other value, including null, falls to the final
                                    // label.
                                    case 2:
                                        #region
                                        if(item.PaymentStatus == 4)
                                        {
                                            Type = "拒绝退款";
                                            break;
                                        }
                                        else if(item.PaymentStatus == 3)
                                        {
                                            Type = "同意退款";
                                            break;
                                        }else if(item.PaymentStatus == 1)
                                        {
                                            Type = "拒绝退货";
                                            break;
                                        }
                                        else
                                        {
                                            Type = "同意退货";
                                            break;
                                        }
                                        #endregion
                                }
                            }

                            // Each order becomes a white Frame wrapping a vertical stack: a header
                            // row with order number and status, a divider, one block per product,
                            // another divider, and a footer with price, quantity and a main action
                            // button.
                            StackLayout ss = new StackLayout
                            {
                                Padding = new Thickness(10, 0, 10, 0),
                                Spacing = 10,
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand
                            };
                            Frame framess = new Frame()//线条
                            {
                                Padding = 10,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.White,
                                HasShadow = false,
                                CornerRadius = 3
                            };
                            // Header row. The status label expands to the end, so it sits at the
                            // right edge opposite the order number.
                            ss.Children.Add(new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Padding = new Thickness(0, 6, 0, 0),
                                Spacing = 3,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                Children = {
                                    new Label
                                    {
                                        Text = "订单编号："+item.OrderNumber??"",
                                        TextColor = Color.FromHex("#363636"),
                                        HorizontalOptions = LayoutOptions.Start,
                                        VerticalOptions = LayoutOptions.Fill,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        FontSize = Controls.Style.FontSize
                                    },new Label
                                    {
                                        Text = Type,
                                        TextColor = Color.FromHex("#c83015"),
                                        HorizontalOptions = LayoutOptions.EndAndExpand,
                                        VerticalOptions = LayoutOptions.Fill,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        FontSize = Controls.Style.FontSize
                                    }
                                }
                            });
                            ss.Children.Add(new Label()
                            {
                                HeightRequest = 1,
                                BackgroundColor = Color.FromHex("#e4e4e4")
                            });
                            // One block per product. Each block has a tappable content row and a
                            // hidden button row. Which buttons show depends on the order's Type,
                            // so every product in an order gets the same set of buttons.
                            foreach (var pro in item.ProductList)
                            {
                                StackLayout proData = new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical
                                };
                                // The button row starts hidden and is only shown when Type matches
                                // one of the statuses checked below.
                                StackLayout proContent = new StackLayout() {
                                    IsVisible = false,
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.EndAndExpand
                                };
                                // The evaluate button is bound to the whole order, because
                                // ShopCommentPage takes a list of orders.
                                Button btn_PinJia = new Button
                                {
                                    Text = "评价",
                                    FontSize = 12,
                                    BorderRadius = 18,
                                    HorizontalOptions = LayoutOptions.End,
                                    IsVisible = false,
                                    HeightRequest = 40,
                                    WidthRequest = App.ScreenWidth / 4,
                                    TextColor = Color.FromHex("#363636"),
                                    BackgroundColor = Color.FromHex("#e4e4e4"),
                                    BindingContext = item
                                };
                                // The return button is bound to the product. Its ClassId carries
                                // the order's ShouldPayPrice, VoucherMoney and FavourableHongBao
                                // joined by '@'. Btn_Tuihuo_Clicked splits that string to set the
                                // login-class amounts and compute EMSMemony.
                                Button btn_ttuihuo = new Button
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
                                    BindingContext = pro,
                                    ClassId = item.ShouldPayPrice.ToString()+"@"+item.VoucherMoney.ToString()+"@"+item.FavourableHongBao.ToString()
                                };
                                Button btn_chakanwuliu = new Button
                                {
                                    Text = "查看物流",
                                    BorderRadius= 18,
                                    FontSize = 12,
                                    HorizontalOptions = LayoutOptions.End,
                                    IsVisible = false,
                                    HeightRequest = 40,
                                    WidthRequest = App.ScreenWidth / 4,
                                    TextColor = Color.FromHex("#363636"),
                                    BackgroundColor = Color.FromHex("#e4e4e4"),
                                    BindingContext = pro
                                };
                                // All three handlers are attached to every product, but hidden
                                // buttons cannot be tapped, so the visibility rules below decide
                                // which actions are reachable.
                                btn_PinJia.Clicked += Btn_PinJia_Clicked;
                                btn_chakanwuliu.Clicked += Btn_Ems_Clicked;//查看物流
                                btn_ttuihuo.Clicked += Btn_Tuihuo_Clicked;
                                proContent.Children.Add(btn_PinJia);
                                proContent.Children.Add(btn_ttuihuo);
                                proContent.Children.Add(btn_chakanwuliu);
                                // "待发货" shows only the return button, and "待收货" shows return plus
                                // logistics. "待评价" shows evaluate plus logistics, and "已评价" shows
                                // logistics only. Any other Type keeps the button row hidden.
                                if (Type.Equals("待发货"))
                                {
                                    proContent.IsVisible = true;
                                    btn_ttuihuo.IsVisible = true;
                                }
                                else if (Type.Equals("待收货"))
                                {
                                    proContent.IsVisible = true;
                                    btn_ttuihuo.IsVisible = true;
                                    btn_chakanwuliu.IsVisible = true;
                                }
                                else if (Type.Equals("待评价") || Type.Equals("已评价"))
                                {
                                    if (Type.Equals("待评价"))
                                    {
                                        btn_PinJia.IsVisible = true;
                                    }
                                    proContent.IsVisible = true;
                                    btn_chakanwuliu.IsVisible = true;
                                }
                                // A null or empty specification name is shown as an empty label
                                // rather than null.
                                string PDescription = string.IsNullOrEmpty(pro.SpecificationName) ? "" : pro.SpecificationName;
                                // The product row has a hidden label holding the product Guid,
                                // then a square image a quarter of the screen wide. Next to it are
                                // the wrapped product name and the specification name.
                                StackLayout stackContent = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Fill,
                                    Children = {
                                        new Label { Text = pro.ProductGuid.ToString(), IsVisible = false},
                                        new Image { Source = pro.ProductImg, WidthRequest = App.ScreenWidth / 4, HeightRequest = App.ScreenWidth / 4, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit },
                                        new StackLayout
                                        {
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Children = {
                                                new Label { Text = pro.ProductName, LineBreakMode = LineBreakMode.WordWrap,TextColor = Color.FromHex("#363636")},
                                                new StackLayout
                                                {
                                                    Orientation = StackOrientation.Horizontal,
                                                    Spacing = 10,
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    Children = {
                                                        new Label {
                                                            Text = PDescription,
                                                            TextColor = Color.FromHex("#bebebe"),
                                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                                            VerticalOptions = LayoutOptions.Fill,
                                                            HorizontalTextAlignment = TextAlignment.Start,
                                                            FontSize = Controls.Style.TwoFontSize
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                };
                                // Tapping a product row opens PendingStatusPage. It receives the
                                // orders from this page's response whose order number matches the
                                // tapped order.
                                TapGestureRecognizer tap_d = new TapGestureRecognizer();
                                tap_d.Tapped += (sender, e) =>
                                {
                                    // OrderList here is the list from this particular response,
                                    // captured by the closure. Only orders on the same page can
                                    // match, and the filter normally yields the single tapped
                                    // order.
                                    ViewHelper.OpenPage(new PendingStatusPage
                                    {
                                        OrderList = OrderList.Where(p => p.OrderNumber == item.OrderNumber).ToList()
                                    }, false, false);
                                    if (Type.Equals("待评价"))
                                    {
                                        loadLocker = true;
                                    }
                                };
                                stackContent.GestureRecognizers.Add(tap_d);
                                proData.Children.Add(stackContent);
                                proData.Children.Add(proContent);
                                ss.Children.Add(proData);
                            }
                            ss.Children.Add(new Label()
                            {
                                HeightRequest = 1,
                                BackgroundColor = Color.FromHex("#e4e4e4")
                            });
                            // A null delivery price is replaced by 0.00, and the value is only
                            // kept in this local variable.
                            decimal? DispatchPrice = item.DispatchPrice;
                            if (DispatchPrice == null) DispatchPrice = 0.00m;
                            // Main action button in the footer. It is bound to the order and
                            // hidden unless Type calls for payment or receipt. Btn_fk_Clicked
                            // chooses its action by comparing the button text, so these texts must
                            // match the strings tested there.
                            Button btn_fk = new Button//付款或确认收货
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
                            btn_fk.Clicked += Btn_fk_Clicked;
                            if (Type == "待付款")
                            {
                                btn_fk.IsVisible = true;
                                btn_fk.Text = "立即支付";
                            }
                            else if (Type == "待收货")
                            {
                                btn_fk.IsVisible = true;
                                btn_fk.Text = "确认收货";
                            }
                            // Footer row: the amount to pay with a "RMB:" prefix, the total item
                            // count prefixed by "x", and the action button pushed to the end.
                            ss.Children.Add(new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = {
                                    new Label {
                                        Text = "RMB:"+item.ShouldPayPrice,
                                        TextColor = Color.FromHex("#c83015"),
                                        FontSize = Controls.Style.TwoFontSize,
                                        FontAttributes = FontAttributes.Bold,
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        VerticalOptions = LayoutOptions.Fill,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        VerticalTextAlignment = TextAlignment.Center},
                                    new Label {
                                        Text = "x"+item.SumNum,
                                        TextColor = Color.FromHex("#9e9e9e"),
                                        FontSize = Controls.Style.TwoFontSize,
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        VerticalOptions = LayoutOptions.Fill,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        VerticalTextAlignment = TextAlignment.Center},
                                    btn_fk
                                }
                            });
                            framess.Content = ss;
                            searchList.Children.Add(framess);
                        }
                        // Rendering is done, so paging is unlocked again for the next scroll to
                        // the bottom.
                        scrollLocker = true;
                        Stack_Loading.IsVisible = false;
                    }
                    else
                    {
                        // An empty first page shows the no-result panel. An empty later page only
                        // hides the loading indicators, so the orders already shown stay in place.
                        if (!HasData)
                        {
                            stackNoResult.IsVisible = true;
                            Stack_Loading.IsVisible = false;
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                img_Noshop.IsVisible = false;
                                Stack_Loading.IsVisible = false;
                            });
                        }
                    }
                    // Runs after either branch and always hides the HUD and loading panel, whether
                    // or not any orders were rendered.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                        Stack_Loading.IsVisible = false;
                    });
                });
            };
            // On a failed or cancelled request only the loading panel is hidden. scrollLocker
            // stays false, so scrolling will not retry until a tab switch or reload leads to a
            // successful page.
            motd.Cancel += delegate (object errordata, string error)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
            };
            NetHelper.GetStringByUrl(urlstring, motd);
        }
        #endregion

        #region 判断订单状态之评价
        /// <summary>
        /// Opens the comment page for the order bound to the tapped button. It then removes this
        /// page from navigation, so going back skips the list.
        /// </summary>
        private void Btn_PinJia_Clicked(object sender, System.EventArgs e)
        {
            ShopCommentPage psc = new ShopCommentPage();
            var linkbtn = sender as Button;
            var t = linkbtn.BindingContext as Models.Order;
            psc.OrderList = new List<Models.Order> { t };
            ViewHelper.OpenPage(psc, false, false);
            ViewHelper.RemovePage(this);
        }
        #endregion
        #region 判断订单状态之退货
        /// <summary>
        /// Starts a return or refund for one product. It parses the three amounts packed into
        /// ClassId, stores them on LoginClass, computes EMSMemony and opens the return-state page.
        /// loadLocker is cleared so the list is not reloaded on return.
        /// </summary>
        private void Btn_Tuihuo_Clicked(object sender, System.EventArgs e)
        {
            Button btn = (Button)sender;
            OrderProduct item = btn.BindingContext as OrderProduct;
            loadLocker = false;
            // ClassId is split on '@' into ShouldPayPrice, VoucherMoney and FavourableHongBao. A
            // null third amount becomes an empty part, so only that part is defaulted to "0"
            // before parsing.
            string[] price = ((Button)sender).ClassId.Split('@');
            if (string.IsNullOrEmpty(price[2])) {
                price[2] = "0";
            }
            LoginClass.ShouldPayPrice = Convert.ToDecimal(price[0]);
            LoginClass.VoucherMoney = Convert.ToDecimal(price[1]);
            LoginClass.FavourHongBao = Convert.ToDecimal(price[2]);
            ReountGooodStatePage groodPage = new ReountGooodStatePage
            {
                OrderList = item
            };
            // The divisor is the amount paid minus the voucher. When it is 0, EMSMemony is set to
            // 0 to avoid division by zero.
            var evaluat = (Convert.ToDecimal(price[0]) - Convert.ToDecimal(price[1]));
            // EMSMemony is the product's share of the voucher. For example, ShouldPayPrice 100 and
            // VoucherMoney 20 give a divisor of 80. A product with BuyPrice 20 and BuyNumber 2
            // totals 40, so 40 / 80 * 20 = 10.
            groodPage.OrderList.EMSMemony =(evaluat == 0 ? 0m : (decimal)( item.BuyPrice*item.BuyNumber) / evaluat * Convert.ToDecimal(price[1])).ToString();
            ViewHelper.OpenPage(groodPage, false, false);
        }
        #endregion
        #region 判断订单状态之查看物流
        /// <summary>
        /// Opens the logistics page for the tapped product, using its shipment number, carrier code
        /// and carrier name. loadLocker is cleared so returning does not rebuild the list.
        /// </summary>
        private void Btn_Ems_Clicked(object sender, System.EventArgs e)
        {
            var btn = sender as Button;
            var model = btn.BindingContext as OrderProduct;
            loadLocker = false;
            ViewHelper.OpenPage(new EmsDatePage()
            {
                ShipmentNumber = model.PShipmentNumber,
                LogisticsCompanyCode = model.PShipmentType,
                PShipmentTypeName = model.PShipmentTypeName
            }, false, false);
        }
        #endregion

        #region 判断订单状态之付款
        /// <summary>
        /// Dispatches on the button text set in LoadData: payment text opens a payment page, and
        /// receipt text confirms receipt on the server. Any other text does nothing.
        /// </summary>
        private void Btn_fk_Clicked(object sender, System.EventArgs e)
        {
            var sss = sender as Button;
            var item = sss.BindingContext as Models.Order;
            if (sss.Text == "立即支付")
            {
                // An order whose payment name equals "微信支付" goes to WXPayPage with its number and
                // amount. Every other payment name goes to PayPage, which receives the stored
                // login ID and password, order type "order", and the order's Guid and number.
                if(item.PaymentName == "微信支付")
                {
                    ViewHelper.OpenPage(new OrderDetail.WXPayPage() { OrderNo = item.OrderNumber, Amount = item.ShouldPayPrice}, false, false);
                }
                else
                {
                    ViewHelper.OpenPage(new Pay.PayPage() { Memloginid = LoginClass.Login_MemLoginID, MemPwd = LoginClass.Login_Pwd, Type = "order", Guid = item.Guid.ToString(), OrderNumber = item.OrderNumber }, false, false);
                }
            }
            else if (sss.Text == "确认收货")
            {
                PConfirmOrder(item.Guid.ToString(), item.OrderNumber);
            }
        }

        /// <summary>
        /// Sends the confirm-receipt request for one order and shows a HUD while waiting. It treats
        /// any response containing "true" as success; on success it shows a toast and calls
        /// OnAppearing to refresh.
        /// </summary>
        private void PConfirmOrder(string guid, string ordernumber)
        {
            var motd = new AsyncMsg();
            // The order Guid and member login ID go into the path, and the order number goes into
            // the query string.
            string urlstring = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID+"?OrderNumber="+ordernumber;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            motd.Completion += delegate (object senders, string ee)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                // Success is detected by a plain substring test on the raw response, not by
                // parsing it. Any body containing "true" anywhere counts as success.
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("收货成功！");
                        // OnAppearing only reloads when loadLocker is true. Otherwise the list
                        // keeps showing the old status after a successful receipt.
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
            NetHelper.GetStringByUrl(urlstring, motd);
        }
        /// <summary>
        /// Calls the order-update endpoint for one order Guid and shows a HUD while waiting. Any
        /// response containing "200" is reported as a successful cancellation.
        /// </summary>
        private void CancelOrder(string guid)
        {
            var motd = new AsyncMsg();
            string urlstring = Common.appDomain + "order/OrderUpdate/" + guid;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            motd.Completion += delegate (object senders, string ee)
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
            NetHelper.GetStringByUrl(urlstring, motd);
        }
        /// <summary>
        /// Sends the same request as PConfirmOrder and reports success or failure the same way. It
        /// does not call OnAppearing afterwards, so the list is not refreshed.
        /// </summary>
        private void ConfirmOrder(string guid, string ordernumber)
        {
            var motd = new AsyncMsg();
            string urlstring = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中 请稍候...");
            });
            motd.Completion += delegate (object senders, string ee)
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
            NetHelper.GetStringByUrl(urlstring, motd);
        }
        /// <summary>
        /// Sends a return request for the given order Guid and login ID. It reports success when
        /// the response contains "true", using the same HUD pattern as the other calls.
        /// </summary>
        private void BackOrder(string guid, string loginid)
        {
            var motd = new AsyncMsg();
            string urlstring = Common.appDomain + "order/Returnofgoods/" + guid+ "/" + loginid;
            if(urlstring == null)
            {
                urlstring = "";
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            motd.Completion += delegate (object senders, string ee)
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
            NetHelper.GetStringByUrl(urlstring, motd);
        }
        #endregion
    }
}
