/*
 * Lists the signed-in member's orders as cards built in code. Orders are fetched five per page
 * from the order-list endpoint: OnAppearing clears the list and loads page 1, and the ScrollView's
 * Scrolled handler loads the next page once the bottom is reached. scrollLocker and PageIndex make
 * sure only one page request starts at a time and that paging advances only past pages that
 * returned orders. Each card gets a status text worked out from RefundStatus, OderStatus,
 * IsBuyComment and PaymentStatus, and that text alone decides which buttons show and, through the
 * pay button's caption, what Btn_fk_Clicked does. Buttons carry what their handlers need in
 * BindingContext and in '@'-joined ClassId strings, which the handlers split back by position
 * before opening return, logistics, payment or detail pages.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Pay;
using com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
	public partial class PendingReceiptPage : ContentPage
	{
		/// <summary>
		/// Gates the reload in OnAppearing. It starts true and is set true again when a product row
		/// opens the detail page.
		/// </summary>
		bool loadLocker = true;
		/// <summary>
		/// True only while a next-page load may start. It is cleared as soon as a load starts and
		/// set again only when a reply contains at least one order, so a reply with no orders stops
		/// further scroll loads.
		/// </summary>
		bool scrollLocker = true;
		/// <summary>
		/// Next page to request, starting at 1. It is incremented after each non-empty reply and
		/// reset to 1 whenever the card list is rebuilt.
		/// </summary>
		int PageIndex = 1;
        public string orderType { get; set; }
        /// <summary>
        /// Sent unchanged as memLoginID in the list URL, so it must be set before the page first
        /// appears.
        /// </summary>
        public string memLoginID { get; set; }
		/// <summary>
		/// Status text of the order being rendered in LoadData. The status label, the per-product
		/// button visibility and the pay button all read it, so it is cleared at the start of every
		/// order.
		/// </summary>
		string Type = string.Empty;
		/// <summary>
		/// Set once any reply has returned orders. When a later reply is empty, it chooses between
		/// the no-result panel and the end-of-list state; only PConfirmOrder sets it back to false.
		/// </summary>
		bool HasData;
		iHUD ihud = DependencyService.Get<iHUD>();

		/// <summary>
		/// Used only for the close image; each product row in LoadData creates its own recognizer.
		/// </summary>
		TapGestureRecognizer tgr = new TapGestureRecognizer();
		public PendingReceiptPage()
		{
			InitializeComponent();
			if (Common.IsIphoneX())
			{
				Padding = new Thickness(0, 35, 0, 15);
			}
			NavigationPage.SetHasNavigationBar(this, false);
			// Tgr_Tapped closes the page only when the sender is img_Close.
			tgr.Tapped += Tgr_Tapped;
			img_Close.GestureRecognizers.Add(tgr);
			//滚动到底部时加载下一页
			ScrollList.Scrolled += (sender, e) =>
			{
				// Bottom-reached test. For example, with a content height of 2000 and a view
				// height of 800, it passes once ScrollY is 1200 or more. Scrolled keeps firing
				// while the user stays at the bottom, so the lock check below keeps this to one
				// request per page.
				if (ScrollList.ScrollY >= ScrollList.ContentSize.Height - ScrollList.Height)
				{
					if (scrollLocker)
					{
						LoadData();
						// Cleared after the call because LoadData only queues the request. The
						// lock is therefore already false before any reply can set it back to
						// true.
						scrollLocker = false;
					}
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
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// LoadData appends cards, so the old cards are removed and paging restarts at 1 every
			// time the page appears, for example on return from a detail or payment page.
			searchList.Children.Clear();
			PageIndex = 1;
			if (loadLocker)
			{
				// Blocks scroll-triggered loads until this first page has come back.
				scrollLocker = false;
				LoadData();
				loadLocker = true;
			}
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// When the page is left, any HUD still shown by PConfirmOrder is dismissed and the
			// loading panel is hidden, both on the UI thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				ihud.Dismiss();
				Stack_Loading.IsVisible = false;
			});
		}
		private void LoadData()
		{
			AsyncMsg info = new AsyncMsg();
			lbl_Title.Text = "待收货";
			// Requests page PageIndex with five orders per page, plus memLoginID and t=3. For
			// example, PageIndex 2 gives pageIndex=2&pageCount=5.
			string url = Common.appDomain + "order/member/OrderList?pageIndex=" + PageIndex + "&pageCount=5&memLoginID=" + memLoginID + "&t=" + 3 + "";
			//创建完调通用的info继续执行
			Device.BeginInvokeOnMainThread(() =>
			{
				Stack_Loading.IsVisible = false;
			});
			info.Completion += (senders, ee) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// A new list is built for each reply. The product tap handlers below capture
					// it, so a detail page can only find orders from the reply that drew its card.
					List<Models.Order> OrderList = NetHelper.LoadTry<Models.Order>(senders, "Data");//解析信息返回值
	                if (OrderList.Count > 0)
					{
						// Once this is true, an empty reply later on means the end of the list
						// rather than no orders at all.
						HasData = true;
						foreach (Models.Order item in OrderList)
						{
							//列表
							//添加列表
							#region 界面
                            Type = string.Empty;
                            // With RefundStatus null, or any value other than 0, 1 or 2, Type
                            // stays empty. The card then shows no status text, no product buttons
                            // and no pay button.
                            if(item.RefundStatus!=null)
                            {
                                // RefundStatus 0 takes the text from OderStatus, and from
                                // IsBuyComment when OderStatus is 3. RefundStatus 1 gives a single
                                // fixed text. RefundStatus 2 picks one of four texts by
                                // PaymentStatus.
                                switch(item.RefundStatus)
                                {
                                    case 0:
                                        switch(item.OderStatus)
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
                                                // IsBuyComment values other than 0 or 1 leave Type
                                                // empty.
                                                if(item.IsBuyComment == 0)
                                                {
                                                    Type = "待评价";
                                                }
                                                if(item.IsBuyComment == 1)
                                                {
                                                    Type = "已评价";
                                                }
                                                break;
                                            // Any OderStatus outside 0 to 3 falls here.
                                            default:
                                                Type="订单关闭";
                                                break;
                                        }
                                        break;
                                    case 1:
                                        Type = "退款中";
                                        break ;
                                    case 2:
                                        //PaymentStatus
                                        if(item.PaymentStatus == 4)
                                        {
                                            Type = "拒绝退款";
                                        }
                                        else if(item.PaymentStatus == 3)
                                        {
                                            Type = "同意退款";
                                        }
                                        else if(item.PaymentStatus == 1)
                                        {
                                            Type = "拒绝退货";
                                        }
                                        else//2
                                        {
                                            // Reached for every PaymentStatus except 4, 3 and 1,
                                            // not only for 2.
                                            Type = "同意退货";
                                        }
                                        break;
                                }
                            }

                            StackLayout stack = new StackLayout()
                            {
                                Padding = new Thickness(10, 0, 10, 0),
                                Spacing = 10,
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand
                            };
                            Frame frm_BackList = new Frame { CornerRadius = 3 };
                            frm_BackList.Padding = 10;
                            frm_BackList.HorizontalOptions = LayoutOptions.FillAndExpand;
                            frm_BackList.VerticalOptions = LayoutOptions.Fill;
                            frm_BackList.BackgroundColor = Color.White;
                            frm_BackList.HasShadow = false;
                            // Header row with the order number on the left and the status text
                            // pushed to the right edge by EndAndExpand.
                            stack.Children.Add(new StackLayout()
							{
                                Orientation = StackOrientation.Horizontal,
								Spacing = 3,
                                Padding=new Thickness(0,6,0,0),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                Children = {
                                    new Label {
                                        Text = "订单编号：" + item.OrderNumber??"",
                                        TextColor=Color.FromHex("#363636"),
                                        HorizontalOptions = LayoutOptions.Start,
                                        VerticalOptions = LayoutOptions.Fill,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        FontSize=Controls.Style.FontSize
                                    },
                                    new Label {
                                        Text = Type,
                                        TextColor=Color.FromHex("#c83015"),
                                        HorizontalOptions = LayoutOptions.EndAndExpand,
                                        VerticalOptions = LayoutOptions.Fill,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        FontSize=Controls.Style.FontSize
                                    }
                                }
							});
                            // A one-unit-high grey Label serves as a divider line.
                            stack.Children.Add(new Label { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") });

                            // Builds one block per product, and each block gets its own button
                            // row. An order with three products therefore shows its return and
                            // logistics buttons three times.
                            foreach (OrderProduct pp in item.ProductList)
							{
								//商品
                                StackLayout stackProduct = new StackLayout { Orientation = StackOrientation.Vertical };

                                // The row stays hidden unless one of the status checks below makes
                                // it visible.
                                StackLayout stackbtn = new StackLayout {
                                    IsVisible = false,
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                };
                                Button btnTuiHuo = new Button
                                {
                                    Text = "退货/退款",
                                    FontSize = 12,
                                    BorderRadius = 18,
                                    HorizontalOptions = LayoutOptions.End,
                                    IsVisible = false,
                                    HeightRequest=40,
                                    WidthRequest = App.ScreenWidth / 4,
                                    TextColor=Color.FromHex("#363636"),
                                    BackgroundColor=Color.FromHex("#e4e4e4"),
                                    BindingContext = pp,
                                    ClassId = item.ShouldPayPrice.ToString()+"@"+item.VoucherMoney.ToString()+"@"+item.FavourableHongBao,
                                };
                                Button btnEms = new Button
                                {
                                    Text = "查看物流",
                                    BorderRadius = 18,
                                    FontSize = 12,
                                    HorizontalOptions = LayoutOptions.End,
                                    IsVisible = false,
                                    HeightRequest=40,
                                    WidthRequest= App.ScreenWidth / 4,
                                    TextColor = Color.FromHex("#363636"),
                                    BackgroundColor = Color.FromHex("#e4e4e4"),
                                    BindingContext = pp,
                                    ClassId = item.ShipmentNumber + "@" + item.LogisticsCompanyCode,
                                };
                                btnEms.Clicked += Btn_Ems_Clicked;
                                btnTuiHuo.Clicked += Btn_Tuihuo_Clicked;
                                stackbtn.Children.Add(btnTuiHuo);
                                stackbtn.Children.Add(btnEms);

                                // The return button shows for the OderStatus 1 and 2 texts, the
                                // logistics button for OderStatus 2 and both evaluation texts. Any
                                // other status leaves the whole row hidden.
                                if (Type.Equals("待发货"))
                                {
                                    stackbtn.IsVisible = true;
                                    btnTuiHuo.IsVisible = true;

                                }
                                else if (Type.Equals("待收货"))
                                {
                                    stackbtn.IsVisible = true;
                                    btnTuiHuo.IsVisible = true;
                                    btnEms.IsVisible = true;

                                }
                                else if (Type.Equals("待评价")||Type.Equals("已评价"))
                                {
                                    stackbtn.IsVisible = true;
                                    btnEms.IsVisible = true;
                                }
                                // Turns a null specification into empty text for the label.
                                var specification = string.IsNullOrEmpty(pp.SpecificationName) ? "" :pp.SpecificationName;
								var productinfo = new StackLayout
								{
                                    Orientation = StackOrientation.Horizontal,
									HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions=LayoutOptions.Fill,
                                    Children={
                                        new Label{Text=pp.ProductGuid.ToString(),IsVisible=false},
                                        new Image{
                                            Source=pp.ProductImg,
                                            WidthRequest=App.ScreenWidth/4,
                                            HeightRequest=App.ScreenWidth/4,
                                            VerticalOptions=LayoutOptions.Center,
                                            Aspect=Aspect.Fill,
                                        },
                                        new StackLayout{
                                            HorizontalOptions=LayoutOptions.FillAndExpand,
                                            Children={
                                                new Label{Text=pp.ProductName,LineBreakMode=LineBreakMode.WordWrap,TextColor=Color.FromHex("#363636")},
                                                new StackLayout{
                                                    Orientation = StackOrientation.Horizontal,
                                                    Spacing = 10,
                                                    HorizontalOptions=LayoutOptions.FillAndExpand,
                                                    Children=
									                {
                                                        new Label {
                                                            Text = specification,
                                                            TextColor=Color.FromHex("#bebebe"),
                                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                                            VerticalOptions=LayoutOptions.Fill,
                                                            HorizontalTextAlignment=TextAlignment.Start,
                                                            FontSize=Controls.Style.TwoFontSize
                                                        }
									                }
                                                },
									        }
								        }
							       }
							    };

                                //订单详情页面
                                StackLayout stacklinShape = productinfo;
                                // A separate recognizer for each product row. This local hides the
                                // page's tgr field inside the loop.
                                TapGestureRecognizer tgr = new TapGestureRecognizer();
                                tgr.Tapped += (object sender, EventArgs e) => {

                                    // Passes the detail page only the order or orders in this
                                    // reply whose OrderNumber matches the tapped card.
                                    ViewHelper.OpenPage(new PendingStatusPage { OrderList=OrderList.Where(p=>p.OrderNumber==item.OrderNumber).ToList() });
                                    // Set so the list is cleared and reloaded from page 1 when
                                    // this page reappears.
                                    loadLocker=true;
                                };
                                stacklinShape.GestureRecognizers.Add(tgr);

                                stackProduct.Children.Add(stacklinShape);
                                stackProduct.Children.Add(stackbtn);

                                stack.Children.Add(stackProduct);
							}
                            stack.Children.Add(new Label { HeightRequest = 1, BackgroundColor = Color.FromHex("#e4e4e4") });

                            //合计，按钮

                            Button buyBtn = new Button
                            {
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                BackgroundColor=Color.FromHex("#c83015"),
                                HeightRequest=App.ScreenWidth/10,
                                WidthRequest= App.ScreenWidth / 4,
                                TextColor = Color.White,
                                FontSize=Controls.Style.ThreeFontSize,
                                BorderRadius=18,
                                IsVisible=false,
                                BindingContext=item
                            };
                            // BindingContext holds the whole order, which Btn_fk_Clicked needs for
                            // its number, Guid, amount and payment name.
                            buyBtn.Clicked += Btn_fk_Clicked;
                            // The caption set here is the only thing Btn_fk_Clicked checks, so
                            // these two texts must match the ones compared there.
                            if(Type== "待付款")
                            {
                                buyBtn.IsVisible = true;
                                buyBtn.Text = "立即支付";
                            }
                            else if (Type == "待收货")
                            {
                                buyBtn.IsVisible = true;
                                buyBtn.Text = "确认收货";
                            }

                            stack.Children.Add(new StackLayout {
                                Orientation = StackOrientation.Horizontal,
								Spacing = 10,
                                Children = {

                                    new Label {
                                        // Shows the order's ShouldPayPrice after an "RMB:" prefix,
                                        // with the SumNum quantity next to it.
                                        Text = "RMB:"+item.ShouldPayPrice,
                                        TextColor=Color.FromHex("#c83015"),
                                        FontSize=Controls.Style.TwoFontSize,
                                        FontAttributes=FontAttributes.Bold,
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        VerticalOptions = LayoutOptions.Fill,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        VerticalTextAlignment=TextAlignment.Center
                                    },
                                    new Label { Text = "x"+item.SumNum,
                                        TextColor=Color.FromHex("#9e9e9e"),
                                        FontSize=Controls.Style.TwoFontSize,
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        VerticalOptions = LayoutOptions.Fill,
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        VerticalTextAlignment = TextAlignment.Center
                                    },
                                    buyBtn
							    }
						    });

							// The finished card is wrapped in a white frame and appended below the
							// cards already in searchList.
							frm_BackList.Content = stack;
							searchList.Children.Add(frm_BackList);
							#endregion
						}
						// Paging advances and scroll loads reopen only after a reply with at least
						// one order.
						PageIndex++;
						scrollLocker = true;
						Stack_Loading.IsVisible = false; //不显示加载框
					}
					else if (!HasData)
					{
						// An empty reply when no orders have ever loaded shows the no-result
						// panel.
						Device.BeginInvokeOnMainThread(() =>
						{
							stackNoResult.IsVisible = true;
							Stack_Loading.IsVisible = false; //不显示加载框
						});
					}
					else
					{
						// An empty reply after earlier pages means the end of the list. PageIndex
						// is not advanced, and scrollLocker stays false.
						Device.BeginInvokeOnMainThread(() =>
						{
							img_Noshop.IsVisible = false;  //没有更多了
							Stack_Loading.IsVisible = false; //不显示加载框
						});
					}

					// Runs for every reply, whether or not it held orders.
					Device.BeginInvokeOnMainThread(() =>
					{
						ihud.Dismiss();
						Stack_Loading.IsVisible = false; //不显示加载框
					});
				});
			};
			// A failed request only hides the loading panel. PageIndex, HasData and the existing
			// cards stay as they were.
			info.Cancel += (errordata, error) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Stack_Loading.IsVisible = false; //不显示加载框
				});
			};
			// Both handlers are attached before the request starts, so an early reply is not lost.
			NetHelper.GetStringByUrl(url, info);
		}

        /// <summary>
        /// 退货
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_Tuihuo_Clicked(object sender, EventArgs e)
        {
            // This handler is attached only to btnTuiHuo buttons, whose BindingContext is an
            // OrderProduct and whose ClassId has three '@' parts.
            Button btn = sender as Button;

            OrderProduct or = btn.BindingContext as OrderProduct;

            var classId = btn.ClassId.Split('@');
            // The third part is empty when FavourableHongBao was null or empty, and
            // Convert.ToDecimal needs a number, so it becomes "0".
            if(string.IsNullOrEmpty(classId[2]))
            {
                classId[2] = "0";
            }
            // The three order amounts are stored in LoginClass's static fields before the return
            // page opens.
            LoginClass.ShouldPayPrice = Convert.ToDecimal(classId[0]);
            LoginClass.VoucherMoney = Convert.ToDecimal(classId[1]);
            LoginClass.FavourHongBao = Convert.ToDecimal(classId[2]);
            ReountGooodStatePage GooodStatePage = new ReountGooodStatePage
            {
                OrderList = or
            };
            //商品金额 / (应付总价 - 优惠券) * 优惠券
            var resultMemory= Convert.ToDecimal(classId[0]) - Convert.ToDecimal(classId[1]);
            // Spreads the voucher over the order in proportion to this product's share of
            // ShouldPayPrice minus VoucherMoney. For example, with a price of 50 and a quantity of
            // 2 (100), ShouldPayPrice 300 and VoucherMoney 30, the value is 100 / 270 * 30 ≈
            // 11.11. When ShouldPayPrice equals VoucherMoney the share is not computed and
            // EMSMemony keeps its current value.
            if (resultMemory != 0)
            {
                GooodStatePage.OrderList.EMSMemony = (((or.BuyPrice) * or.BuyNumber) / (resultMemory) * Convert.ToDecimal(classId[1])).ToString();
            }
            // The return page opens with the product and, when the price difference was not zero,
            // the voucher share already set.
            ViewHelper.OpenPage(GooodStatePage);
        }

        /// <summary>
        /// 查询物流
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_Ems_Clicked(object sender, EventArgs e)
        {
            // Attached only to btnEms buttons, whose BindingContext is the product and whose
            // ClassId holds the order's shipment data.
            Button btn = sender as Button;
            OrderProduct or = btn.BindingContext as OrderProduct;
            EmsDatePage EmsPage = new EmsDatePage();
            // When the product has no return shipment number, the order's own shipment number and
            // carrier code are read from the button's ClassId, joined by '@' when btnEms is built.
            if (string.IsNullOrEmpty(or.PShipmentNumber))//原来的物流信息
            {
                EmsPage.ShipmentNumber = btn.ClassId.Split('@')[0];
                EmsPage.LogisticsCompanyCode = btn.ClassId.Split('@')[1];
            }
            else//退货后的物流信息
            {
                EmsPage.ShipmentNumber = or.PShipmentNumber;
                //物流公司代码
                EmsPage.LogisticsCompanyCode = or.PShipmentType;
            }
            // Taken from the product in both branches, even when the number and code come from the
            // order's ClassId.
            EmsPage.PShipmentTypeName = or.PShipmentTypeName;
            ViewHelper.OpenPage(EmsPage);
        }

		void Btn_fk_Clicked(object sender,EventArgs e)
		{
            Button btn = sender as Button;
            Models.Order order = btn.BindingContext as Models.Order;
            // The action is picked by the button caption set in LoadData, not by the order's
            // fields.
            if (btn.Text== "立即支付")
            {
                // An exact match on PaymentName sends the order number and ShouldPayPrice to
                // WXPayPage. Any other name goes to PayPage.
                if (order.PaymentName == "微信支付")
                {
                    ViewHelper.OpenPage(new OrderDetail.WXPayPage { OrderNo = order.OrderNumber, Amount = order.ShouldPayPrice });
                }
                else {
                    // PayPage gets the stored login id and password from LoginClass, the order's
                    // Guid and number, and Type "order".
                    ViewHelper.OpenPage(new PayPage { Memloginid = LoginClass.Login_MemLoginID, MemPwd = LoginClass.Login_Pwd,Type="order",Guid= order.Guid.ToString() ,OrderNumber=order.OrderNumber});
                }           
            }
            else if(btn.Text =="确认收货")
            {
				// Confirming receipt refreshes the list through PConfirmOrder.
				PConfirmOrder(order.Guid.ToString(), order.OrderNumber);
			}

		}
		private void PConfirmOrder(string guid, string ordernumber)
		{
			AsyncMsg info = new AsyncMsg();
            // The order Guid and the stored member id form the path, and the order number goes in
            // the query string.
            string url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID+"?OrderNumber="+ ordernumber;
			Device.BeginInvokeOnMainThread(() =>
			{
				// The HUD is shown before the request and dismissed first in Completion, whatever
				// the reply.
				ihud.Show_StatusMessage("加载中 请稍候...");
			});
			info.Completion += (senders, ee) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ihud.Dismiss();
				});
				// Success means the reply text contains "true" anywhere. Any other reply shows the
				// error message.
				if (senders.ToString().Contains("true"))
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						ihud.Show_Toast("收货成功！");
                        // Clears the cards, restarts at page 1 and resets HasData so the reloaded
                        // list reflects the server's state. If the reload is empty, the no-result
                        // panel shows.
                        searchList.Children.Clear();
                        PageIndex = 1;
                        HasData = false;
                        LoadData();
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
			NetHelper.GetStringByUrl(url, info);
		}

		//取消订单
		private void CancelOrder(string guid)
		{
			//创建info
			AsyncMsg info = new AsyncMsg();
            // The order Guid alone forms the request path.
            string url = Common.appDomain + "order/OrderUpdate/" + guid;
			//创建完调通用的info继续执行
			Device.BeginInvokeOnMainThread(() =>
			{
				ihud.Show_StatusMessage("加载中 请稍候...");
			});
			info.Completion += (senders, ee) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ihud.Dismiss();
				});
				// Success here means the reply text contains "200", not "true" as in the receipt
				// and return requests.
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
			NetHelper.GetStringByUrl(url, info);
		}
		//确认收货
		private void ConfirmOrder(string guid, string ordernumber)
		{
			//创建info
			AsyncMsg info = new AsyncMsg();
            // Sends the same request as PConfirmOrder, but on success it only shows a toast and
            // leaves the cards as they are.
            string url = Common.appDomain + "order/UpdateShipmentStatus/" + guid + "/" + LoginClass.Login_MemLoginID+"?OrderNumber="+ ordernumber;
			//创建完调通用的info继续执行
			Device.BeginInvokeOnMainThread(() =>
			{
				ihud.Show_StatusMessage("加载中 请稍候...");
			});
			info.Completion += (senders, ee) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ihud.Dismiss();
				});
				// A reply containing "true" counts as success.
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
			NetHelper.GetStringByUrl(url, info);

		}
		//退货
		private void BackOrder(string guid, string loginid)
		{
			//创建info
			AsyncMsg info = new AsyncMsg();
            // The order Guid and the loginid passed in form the path.
            string url = Common.appDomain + "order/Returnofgoods/" + guid + "/" + loginid;
			Device.BeginInvokeOnMainThread(() =>
			{
				ihud.Show_StatusMessage("加载中...");
			});
			//创建完调通用的info继续执行
			info.Completion += (senders, ee) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ihud.Dismiss();
				});
				// A reply containing "true" counts as success. Nothing on the page is reloaded
				// either way.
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
			NetHelper.GetStringByUrl(url, info);
		}
	}
}
