/*
 * Shows a member's orders as a list of cards that the code builds itself, fetching five orders per
 * request and adding the next page when the scroll view reaches its bottom. Each order gets a
 * status text worked out from its refund, order, payment and review fields, and that text decides
 * which buttons its card shows. The pay button stores the order number and amount in fields and
 * opens an overlay. Tap_TappedAsync and TapGestureRecognizer_Tapped then read those fields to open
 * a payment page or send a balance payment with a password. scrollLocker and YucunkuangState stop
 * a second page load or a second payment request from starting while one is still running.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods;
using com.norvirex.mall.Views.Pay;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    public partial class PendingPayPage : ContentPage
    {

        /// <summary>
        /// Checked by OnAppearing before it reloads. Every assignment shown sets it to true, so
        /// each time the page appears it clears the list and loads it again.
        /// </summary>
        private bool loadLocker = true;

        /// <summary>
        /// True while another page may be requested. The scroll handler and OnAppearing clear it
        /// when a request starts, and it is set back to true only after a page with orders arrives.
        /// After an empty page or a failed request, scrolling requests nothing more until the page
        /// appears again.
        /// </summary>
        private bool scrollLocker = true;

        /// <summary>
        /// Page number sent as pageIndex, starting at 1. OnAppearing resets it, and it goes up by
        /// one after each page that has orders.
        /// </summary>
        private int PageIndex = 1;

        public string orderType { get; set; }

        /// <summary>
        /// Status text for the order currently being built in LoadData. It is reset to empty for
        /// each order. It stays empty when RefundStatus is null or has a value the switch does not
        /// handle, and then the card shows no action buttons.
        /// </summary>
        private string Type = string.Empty;

        /// <summary>
        /// Becomes true once any page has returned orders. LoadData uses it to tell "this member
        /// has no orders" apart from "no more pages".
        /// </summary>
        private bool HasData;

        public string memLoginID { get; set; }

        /// <summary>
        /// True when no balance payment request is running. Btn_ture sets it false before sending,
        /// and each handled reply sets it back.
        /// </summary>
        private bool YucunkuangState = true;

        /// <summary>
        /// Amount of the order whose pay button was tapped last. The payment methods in
        /// Tap_TappedAsync read it.
        /// </summary>
        private decimal ShouldPayPrice;

        /// <summary>
        /// Number of the order whose pay button was tapped last. It is the out_trade_no for one
        /// payment page, the OrderNo for the other, and the OrderNumber in the balance payment URL.
        /// </summary>
        private string OrderNumber = string.Empty;

        /// <summary>
        /// Progress and message overlay. This page uses its Show_StatusMessage, Show_Toast,
        /// Show_Error and Dismiss calls.
        /// </summary>
        private iHUD ihud = DependencyService.Get<iHUD>();

        /// <summary>
        /// Tap recognizer attached only to img_Close. Tgr_Tapped checks the sender again before
        /// closing the page.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();

        public PendingPayPage()
        {
            InitializeComponent();

            // Moves the content down 35 and up 15 on devices where Common.IsIphoneX returns true,
            // so it clears the top and bottom screen edges.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            // Bottom-of-list check: the handler fires once ScrollY reaches content height minus
            // viewport height. For example, content 2000 tall in a 600 viewport fires at ScrollY
            // 1400 or more.
            ScrollList.Scrolled += (s, e) =>
            {
                if (ScrollList.ScrollY >= ScrollList.ContentSize.Height - ScrollList.Height && scrollLocker)
                {
                    this.LoadData();
                    // Cleared right after LoadData returns. LoadData only starts an asynchronous
                    // request, so the lock is in place before the reply can set it back to true,
                    // and further scroll events do not start extra requests.
                    scrollLocker = false;
                }
            };
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs Dismiss on the main thread so a progress overlay from a request still running
            // does not stay on screen after the page is left.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removes every card and goes back to page 1, so each appearance rebuilds the list
            // from the start instead of adding to cards already shown.
            this.searchList.Children.Clear();
            this.PageIndex = 1;
            if (this.loadLocker)
            {
                // The binding context becomes a Label whose RotationX and RotationY hold fractions
                // of the screen size. For example, a 375-wide, 812-tall screen gives 260.25 and
                // 279.328.
                var label = new Label();
                label.RotationX = App.ScreenWidth * 0.694;
                label.RotationY = App.ScreenHeight * 0.344;
                this.BindingContext = label;
                // Blocks scroll-triggered loads until the first page of this reload has arrived.
                scrollLocker = false;
                this.LoadData();
                this.loadLocker = true;
            }

        }

        private void LoadData()
        {
            // AsyncMsg carries the reply. Completion runs with the response as sender, and Cancel
            // runs when the request fails.
            AsyncMsg asyncMsg = new AsyncMsg();
            this.lbl_Title.Text = "待付款";
            // Asks for page PageIndex with five orders per page for memLoginID. The t=1 parameter
            // is sent as is.
            var url = Common.appDomain + "order/member/OrderList?pageIndex=" + this.PageIndex + "&pageCount=5&memLoginID=" + this.memLoginID + "&t=1";
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            asyncMsg.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NetHelper.LoadTryTwo(senders.ToString());
                    // Reads the order array from the "Data" member of the response into
                    // Models.Order objects.
                    var OrderList = NetHelper.LoadTry<Models.Order>(senders, "Data");
                    if (OrderList.Count > 0)
                    {
                        HasData = true;
                        foreach (var item in OrderList)
                        {
                            Type = string.Empty;
                            // Maps the status fields to a status text. RefundStatus 0 uses
                            // OderStatus: 0 awaiting payment, 1 awaiting shipment, 2 awaiting
                            // receipt, 3 awaiting or done review depending on IsBuyComment 0 or 1,
                            // and any other value means closed. RefundStatus 1 means refund in
                            // progress. RefundStatus 2 checks PaymentStatus: 4 refund refused, 3
                            // refund agreed, 1 return refused, anything else return agreed. For
                            // example, RefundStatus 2 with PaymentStatus 3 gives "同意退款".
                            if (item.RefundStatus != null)
                            {
                                switch (item.RefundStatus)
                                {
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
                                                // When OderStatus is 3 and IsBuyComment is neither 0
                                                // nor 1, Type stays empty.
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

                            // Card body: a header row, a divider, one block per product, another
                            // divider, then the price row. The Frame below wraps it all.
                            var Grid_Main = new StackLayout
                            {
                                Padding = new Thickness(10, 0, 10, 0),
                                Spacing = 10,
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                            };
                            var fr = new Frame
                            {
                                CornerRadius = 3,
                                Padding = 10,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.White,
                                HasShadow = false
                            };
                            // Header row with the order number on the left and the status text
                            // pushed to the right in red.
                            Grid_Main.Children.Add(new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Padding = new Thickness(0, 6, 0, 0),
                                Spacing = 3,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                Children =
                                {
                        new Label
                        {
                            Text =  "订单编号：" + item.OrderNumber ?? "",
                            TextColor = Color.FromHex("#363636"),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalTextAlignment = TextAlignment.Start,//水平左
                            FontSize = Controls.Style.FontSize
                        },
                        new Label
                        {
                            Text = Type,
                            TextColor = Color.FromHex("#c83015"),
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalTextAlignment = TextAlignment.Start,//水平左
                            FontSize = Controls.Style.FontSize
                        },
                    }
                            });
                            var line = new Label() { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") };
                            Grid_Main.Children.Add(line);

                            // Builds one block per product. Each block has a tappable row with the
                            // image, name and specification, plus a hidden strip holding the
                            // return/refund and logistics buttons.
                            foreach (var Product in item.ProductList)
                            {
                                var stclan = new StackLayout() { Orientation = StackOrientation.Vertical };
                                var stack_fh = new StackLayout() { IsVisible = false, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };
                                // The return/refund button keeps its product as BindingContext.
                                // ClassId packs the order's ShouldPayPrice, VoucherMoney and
                                // FavourableHongBao joined by '@' (for example "100@20@5"), and
                                // Btn_Tuihuo_Clicked splits this string apart again.
                                var btn_tuihuo = new Button()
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
                                    BindingContext = Product,
                                    ClassId = item.ShouldPayPrice + "@" + item.VoucherMoney + "@" + item.FavourableHongBao,
                                };
                                // The logistics button keeps its product as BindingContext so
                                // Btn_Ems_Clicked can read that product's shipment fields.
                                var btn_ems = new Button()
                                {
                                    Text = "查看物流",
                                    FontSize = 12,
                                    BorderRadius = 18,
                                    HorizontalOptions = LayoutOptions.End,
                                    IsVisible = false,
                                    HeightRequest = 40,
                                    WidthRequest = App.ScreenWidth / 4,
                                    TextColor = Color.FromHex("#363636"),
                                    BackgroundColor = Color.FromHex("#e4e4e4"),
                                    BindingContext = Product
                                };
                                btn_ems.Clicked += Btn_Ems_Clicked;
                                btn_tuihuo.Clicked += Btn_Tuihuo_Clicked;
                                stack_fh.Children.Add(btn_tuihuo);
                                stack_fh.Children.Add(btn_ems);


                                // Button rules by status text. Awaiting shipment shows
                                // return/refund. Awaiting receipt shows return/refund and
                                // logistics. Either review state shows logistics only. Any other
                                // status keeps the strip hidden.
                                if (Type.Equals("待发货"))
                                {
                                    stack_fh.IsVisible = true;
                                    btn_tuihuo.IsVisible = true;
                                }
                                else if (Type.Equals("待收货"))
                                {
                                    stack_fh.IsVisible = true;
                                    btn_tuihuo.IsVisible = true;
                                    btn_ems.IsVisible = true;
                                }
                                else if (Type.Equals("待评价") || Type.Equals("已评价"))
                                {
                                    stack_fh.IsVisible = true;
                                    btn_ems.IsVisible = true;

                                }

                                // Specification text shown under the product name. It is empty
                                // when the product has no SpecificationName.
                                var ProductName = string.IsNullOrEmpty(Product.SpecificationName) ? "" :
                                     Product.SpecificationName;
                                var StackProduct = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Fill,
                                    Children =
                            {
                                new Label { Text= Product.ProductGuid.ToString() , IsVisible = false },
                                new Image
                                {
                                    Source = Product.ProductImg,
                                    WidthRequest = App.ScreenWidth / 4,
                                    HeightRequest = App.ScreenWidth / 4,
                                    VerticalOptions = LayoutOptions.Center,
                                    Aspect=Aspect.Fill
                                },
                                new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Children =
                                    {
                                        new Label
                                        {
                                            Text = Product.ProductName,
                                            LineBreakMode =LineBreakMode.WordWrap,
                                            TextColor = Color.FromHex("#363636")
                                        },
                                        new StackLayout
                                        {
                                            Orientation=StackOrientation.Horizontal,
                                            Spacing=10,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Children=
                                            {
                                                new Label
                                                {
                                                    Text = ProductName,
                                                    TextColor = Color.FromHex("#bebebe"),
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    VerticalOptions = LayoutOptions.Fill,
                                                    HorizontalTextAlignment = TextAlignment.Start,//水平左
                                                    FontSize = Controls.Style.TwoFontSize
                                                },
                                            }
                                        }
                                    }
                                },

                            }
                                };
                                var Stack_Tap = new StackLayout
                                {
                                    Children =
                            {
                              StackProduct,
                        },
                                };
                                var TapClick = new TapGestureRecognizer();
                                // Tapping a product row opens the detail page. It passes only the
                                // orders from the current page's list whose OrderNumber matches
                                // this card's order, which is normally a list of one.
                                TapClick.Tapped += (sender, e) =>
                                {
                                    ViewHelper.OpenPage(new PendingStatusPage()
                                    {
                                        OrderList = OrderList.Where(p => p.OrderNumber == item.OrderNumber).ToList()
                                    }, false, false);
                                    this.loadLocker = true;
                                };
                                Stack_Tap.GestureRecognizers.Add(TapClick);
                                stclan.Children.Add(Stack_Tap);
                                stclan.Children.Add(stack_fh);
                                Grid_Main.Children.Add(stclan);
                            }

                            var line1 = new Label() { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") };
                            Grid_Main.Children.Add(line1);
                            // Main action button for the whole order, bound to the Models.Order.
                            // Btn_fk_Clicked branches on the button text, so the text set here and
                            // the strings checked there must stay the same.
                            var Gridp2 = new Button
                            {
                                WidthRequest = App.ScreenWidth / 4,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                TextColor = Color.White,
                                BorderRadius = 18,
                                BackgroundColor = Color.FromHex("#c83015"),
                                HeightRequest = App.ScreenWidth / 10,
                                FontSize = Controls.Style.ThreeFontSize,
                                IsVisible = false,
                                BindingContext = item
                            };
                            Gridp2.Clicked += Btn_fk_Clicked;
                            // "立即支付" appears only for orders awaiting payment and "确认收货" only for
                            // orders awaiting receipt. For any other status the button stays
                            // hidden.
                            if (Type == "待付款")
                            {
                                Gridp2.IsVisible = true;
                                Gridp2.Text = "立即支付";
                            }
                            else if (Type == "待收货")
                            {
                                Gridp2.IsVisible = true;
                                Gridp2.Text = "确认收货";
                            }

                            Grid_Main.Children.Add(
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children =
                        {
                            new Label
                            {
                                // Price row showing ShouldPayPrice after "RMB:", the total
                                // quantity SumNum after "x", and the action button.
                                Text = "RMB:"+item.ShouldPayPrice,
                                TextColor = Color.FromHex("#c83015"),
                                FontSize = Controls.Style.TwoFontSize,
                                FontAttributes=FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                HorizontalTextAlignment = TextAlignment.Start,//水平左
                                VerticalTextAlignment=TextAlignment.Center,
                            },
                            new Label
                            {
                                Text = "x" + item.SumNum,
                                TextColor = Color.FromHex("#9e9e9e"),
                                FontSize = Controls.Style.TwoFontSize,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                HorizontalTextAlignment = TextAlignment.Start,//水平左
                                VerticalTextAlignment=TextAlignment.Center,
                            },
                            Gridp2,
                        }
                            });

                            fr.Content = Grid_Main;
                            this.searchList.Children.Add(fr);
                        }

                        // A page with orders moves to the next page number and allows the next
                        // scroll-triggered load.
                        this.PageIndex++;
                        scrollLocker = true;
                        Stack_Loading.IsVisible = false;
                    }
                    else
                    {
                        // An empty page before any orders have arrived shows the no-result panel.
                        // An empty page after earlier pages means the end of the list. In both
                        // cases scrollLocker stays false, so no more pages are requested.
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

                    // Runs on every completed reply, whether it had orders or not, to dismiss the
                    // overlay and hide the loading indicator.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                        Stack_Loading.IsVisible = false;
                    });
                });
            };
            // A failed request only hides the loading indicator. scrollLocker stays false, so no
            // retry happens until OnAppearing runs again.
            asyncMsg.Cancel += (errordata, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }

        /// <summary>
        /// Opens the return/refund page for one product. It first copies the order's three amounts
        /// from ClassId into LoginClass statics. An empty third part becomes "0", while the first
        /// two parts are converted as they are.
        /// </summary>
        private void Btn_Tuihuo_Clicked(object sender, EventArgs e)
        {
            var btn_ems = sender as Button;
            var Model = btn_ems.BindingContext as OrderProduct;
            var ShouldPayPriceAry = btn_ems.ClassId.Split('@');

            if (string.IsNullOrEmpty(ShouldPayPriceAry[2]))
            {
                ShouldPayPriceAry[2] = "0";
            }
            LoginClass.ShouldPayPrice = Convert.ToDecimal(ShouldPayPriceAry[0]);
            LoginClass.VoucherMoney = Convert.ToDecimal(ShouldPayPriceAry[1]);
            LoginClass.FavourHongBao = Convert.ToDecimal(ShouldPayPriceAry[2]);
            var RGSP = new ReountGooodStatePage
            {
                OrderList = Model
            };
            // The product's share of the voucher is (BuyPrice × BuyNumber ÷ (ShouldPayPrice −
            // VoucherMoney)) × VoucherMoney. For example, ShouldPayPrice 100, VoucherMoney 20,
            // BuyPrice 30 and BuyNumber 2 give 60 ÷ 80 × 20 = 15. This is skipped when the
            // difference is zero, which would otherwise be a division by zero.
            var integral = Convert.ToDecimal(ShouldPayPriceAry[0]) - Convert.ToDecimal(ShouldPayPriceAry[1]);
            if (integral != 0)
            {
                RGSP.OrderList.EMSMemony = (((Model.BuyPrice) * Model.BuyNumber / integral) * Convert.ToDecimal(ShouldPayPriceAry[1])).ToString();
            }

            ViewHelper.OpenPage(RGSP, false, false);
        }

        /// <summary>
        /// Opens the logistics page with the shipment number, carrier code and carrier name of the
        /// product bound to the tapped button.
        /// </summary>
        private void Btn_Ems_Clicked(object sender, EventArgs e)
        {
            var btn_ems = sender as Button;
            var Model = btn_ems.BindingContext as OrderProduct;
            ViewHelper.OpenPage(new EmsDatePage()
            {
                ShipmentNumber = Model.PShipmentNumber,
                LogisticsCompanyCode = Model.PShipmentType,
                PShipmentTypeName = Model.PShipmentTypeName
            }, false, false);
        }

        /// <summary>
        /// For "立即支付" it remembers the order's number and amount and shows the dim layer and
        /// payment-method panel. For "确认收货" it sends the receipt confirmation.
        /// </summary>
        private void Btn_fk_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var Model = btn.BindingContext as Models.Order;
            if (btn.Text == "立即支付")
            {
                this.OrderNumber = Model.OrderNumber;
                this.ShouldPayPrice = Model.ShouldPayPrice;
                this.st_black.IsVisible = true;
                this.st_fenxiang.IsVisible = true;
            }
            else if (btn.Text == "确认收货")
            {
                PConfirmOrder(Model.Guid.ToString(), Model.OrderNumber);
            }
        }

        /// <summary>
        /// Sends UpdateShipmentStatus for the order with the logged-in member's ID. Any reply whose
        /// text contains "true" counts as success. On success it calls OnAppearing, which clears
        /// the cards and reloads from page 1 so the confirmed order shows its new status.
        /// </summary>
        private void PConfirmOrder(string guid, string ordernumber)
        {
            AsyncMsg asyncMsg = new AsyncMsg();
            var url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() =>
            {
                this.ihud.Show_StatusMessage("加载中 请稍候...");
            });
            asyncMsg.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ihud.Dismiss();
                });
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Toast("收货成功！");
                        this.OnAppearing();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Error("收货失败！");
                    });
                }
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }

        /// <summary>
        /// Sends OrderUpdate for the given order GUID. A reply containing "200" counts as success,
        /// and the list is not reloaded.
        /// </summary>
        private void CancelOrder(string guid)
        {
            AsyncMsg asyncMsg = new AsyncMsg();
            var url = Common.appDomain + "order/OrderUpdate/" + guid;
            Device.BeginInvokeOnMainThread(() =>
            {
                this.ihud.Show_StatusMessage("加载中 请稍候...");
            });
            asyncMsg.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ihud.Dismiss();
                });
                if (senders.ToString().Contains("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Toast("成功取消订单！");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Error("取消订单失败！");
                    });
                }
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }

        /// <summary>
        /// Same request and success test as PConfirmOrder, but it only shows a message and does not
        /// reload the list.
        /// </summary>
        private void ConfirmOrder(string guid, string ordernumber)
        {
            AsyncMsg asyncMsg = new AsyncMsg();
            var url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + ordernumber;
            Device.BeginInvokeOnMainThread(() =>
            {
                this.ihud.Show_StatusMessage("加载中 请稍候...");
            });
            asyncMsg.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ihud.Dismiss();
                });
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Toast("收货成功！");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Error("收货失败！");
                    });
                }
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }

        /// <summary>
        /// Sends Returnofgoods for the order GUID and the given login ID. A reply containing "true"
        /// counts as success.
        /// </summary>
        private void BackOrder(string guid, string loginid)
        {
            AsyncMsg asyncMsg = new AsyncMsg();
            var url = Common.appDomain + "order/Returnofgoods/" + guid + "/" + loginid;
            Device.BeginInvokeOnMainThread(() =>
            {
                this.ihud.Show_StatusMessage("加载中...");
            });
            asyncMsg.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ihud.Dismiss();
                });
                if (senders.ToString().Contains("true"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Toast("申请退款成功！");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Error("申请退款失败！");
                    });
                }
            };

            NetHelper.GetStringByUrl(url, asyncMsg);
        }

        /// <summary>
        /// Handles the payment-method panel. The dim layer and panel are hidden first, so each
        /// branch starts from a closed overlay, and the balance branch shows the dim layer again
        /// together with its password panel.
        /// </summary>
        private void Tap_TappedAsync(object sender, EventArgs e)
        {
            this.st_black.IsVisible = false;
            this.st_fenxiang.IsVisible = false;
            if (sender.Equals(this.Stack_Alipay))
            {
                // Order number 123 with amount 58.5 gives subject "TD123", out_trade_no=123 and
                // total_fee=58.5 in the URL opened by PayPage.
                var subject = "TD" + this.OrderNumber;
                PayPage pay = new PayPage
                {
                    Type = "Agent",
                    url = Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no="
                    + this.OrderNumber + "&total_fee=" + this.ShouldPayPrice
                };
                ViewHelper.OpenPage(pay, false, false);
            }
            else if (sender.Equals(this.Stack_WX))
            {
                // Opens the second payment page with the stored order number and amount as they
                // are.
                ViewHelper.OpenPage(new WXPayPage()
                {
                    OrderNo = this.OrderNumber,
                    Amount = this.ShouldPayPrice
                }, false, false);
            }
            else if (sender.Equals(this.Stack_YCk))
            {
                this.st_black.IsVisible = true;
                this.Stack_YcAlipay.IsVisible = true;
            }
        }

        /// <summary>
        /// Handles the balance-payment panel: closing it, getting a payment password, and
        /// confirming the payment.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(this.lbl_colse))
            {
                this.st_black.IsVisible = false;
                this.Stack_YcAlipay.IsVisible = false;
            }
            else if (sender.Equals(this.lbl_gotPassword))
            {//获取密码
                // With no mobile number stored, the user is sent to bind one first. Otherwise the
                // user is sent to the page that changes the bound number. Both pages get the same
                // Type text.
                if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
                {
                    ViewHelper.OpenPage(new BindingMobilePage()
                    {
                        Type = "修改支付密码"
                    }, false, false);
                }
                else
                {
                    ViewHelper.OpenPage(new UpdataBindingMobilePage()
                    {
                        Type = "修改支付密码"
                    }, false, false);
                }
            }
            else if (sender.Equals(this.Btn_ture))
            {
                // Rejects a second confirm while a balance payment is still running and shows an
                // in-progress toast instead.
                if (!YucunkuangState)
                {
                    this.ihud.Show_Toast("，正在支付，请稍后");
                    return;
                }
                this.YucunkuangState = false;

                var OrderNumber = this.OrderNumber;
                var Pwd = this.ety_Pwd.Text ?? string.Empty;

                if (!string.IsNullOrWhiteSpace(Pwd))
                {

                    var asyncMsg = new AsyncMsg();
                    // The password is percent-encoded with Uri.EscapeDataString so characters such
                    // as '&' or '=' stay inside the PayPwd value.
                    var url = Common.appDomain + "order/BuyAdvancePayment/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + OrderNumber + "&PayPwd=" + Uri.EscapeDataString(Pwd);
                    asyncMsg.Completion += (tage, ee) =>
                    {
                        try
                        {
                            var jo = NetHelper.LoadTryTwo(tage.ToString());
                            // Result codes: "1" paid, "-2" wrong password, "-1" balance too low,
                            // "error" payment error, "0" payment failed. On success the all-orders
                            // page opens and this page is removed.
                            if (jo["result"].ToString().Equals("1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.ihud.Show_Toast("支付成功");
                                    ViewHelper.OpenPage(new AllOrderPage() { memLoginID = LoginClass.Login_MemLoginID }, false, false);//跳转至全部订单
                                    ViewHelper.RemovePage(this);
                                    this.YucunkuangState = true;
                                });
                            }
                            else if (jo["result"].ToString().Equals("-2"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.ihud.Show_Toast("密码错误");
                                });
                                this.YucunkuangState = true;
                            }
                            else if (jo["result"].ToString().Equals("-1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.ihud.Show_Toast("账户余额不足");
                                });
                                this.YucunkuangState = true;
                            }
                            else if (jo["result"].ToString().Equals("error"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.ihud.Show_Toast("支付异常");
                                });
                                this.YucunkuangState = true;
                            }
                            else if (jo["result"].ToString().Equals("0"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.ihud.Show_Toast("支付失败");
                                });
                                this.YucunkuangState = true;
                            }
                        }
                        catch { }
                    };
                    // A failed request shows an interface-error toast and allows the payment to be
                    // tried again.
                    asyncMsg.Cancel += (ErrorData, Error) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.ihud.Show_Toast("支付接口异常");
                        });
                        this.YucunkuangState = true;
                    };

                    NetHelper.GetStringByUrl(url, asyncMsg);
                }
                else
                {
                    // An empty or blank password sends nothing and resets the flag right away, so
                    // the user can enter one and confirm again.
                    this.YucunkuangState = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Toast("支付密码不能为空。");
                    });
                }
            }
        }
    }
}
