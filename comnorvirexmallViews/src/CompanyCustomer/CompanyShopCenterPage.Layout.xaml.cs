/*
 * Builds a VIP gift page entirely in code, then handles its bag, claim and share actions. A
 * relative layout stacks the main column (title bar, gift list, bottom bar, hidden bag strip), a
 * back-to-top image, a dimming overlay and a bottom share panel. The overlay's visibility is the
 * page's "bag open" state: the bag button sets it and the claim button reads and clears it. A
 * share message starts QR generation and upload, then hands a filled share record to other
 * subscribers through the messaging center.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Messager;
using com.norvirex.mall.Service;
using com.norvirex.mall.Utils;
using com.norvirex.mall.ViewModels;
using com.norvirex.mall.Views.MyCenter;
using com.norvirex.mall.Views.ProductViews;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.CompanyCustomer
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompanyShopCenterPage : ContentPage
	{
		private FontIcon img_Close;
		private Label lbl_Title;
		private FontIcon lbl_fengxian;
		private ListView List_vip;
		private Image img_top;
		private Grid grid_vip;
		private StackLayout img_Noshop;
		private StackLayout Stack_Loading;
		private StackLayout Stack_Shopcar;
		private Label lbl_Number;
		private Label lbl_ShopPrice;
		private Button Btn_Car;
		private Button Btn_LQ;
		private StackLayout Stack_list;
		private Image lbl_top;
		/// <summary>
		/// Visible only while the gift bag is open, so Btn_LQ_Clicked uses it as an open/closed
		/// flag.
		/// </summary>
		private StackLayout st_black;
		private StackLayout st_fenxiang;
		private StackLayout Stack_WXF;
		private StackLayout Stack_WXQ;
		private StackLayout Stack_HY;
		private FontIcon lbl_HY;
		private StackLayout Stack_KJ;
		private FontIcon lbl_KJ;
		private Label img_Share_Close;

		public CompanyShopCenterPage()
		{
			InitializeComponent();

			#region 显示Toast
			// Removing any earlier subscription by this instance first keeps one handler per key;
			// the handler moves the toast to the main thread because senders may be on other
			// threads.
			MessagingCenter.Unsubscribe<object, string>(this, MsgKeys.ResultToast);
			MessagingCenter.Subscribe<object, string>(this, MsgKeys.ResultToast, (s, info) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					T.ShowToast(info);
				});
			});

			#endregion


			#region 分享到朋友圈
			MessagingCenter.Unsubscribe<object>(this, MsgKeys.ShowSharePYQPage2);
			// Each share message runs savePic2 on the main thread, which builds and uploads a new
			// QR image.
			MessagingCenter.Subscribe<object>(this, MsgKeys.ShowSharePYQPage2, (sender) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					//加载图片,给二维码
					//生成图片
					savePic2();
				});
			});

			#endregion
		}

		/// <summary>
		/// Children added later draw above earlier ones, so the overlay covers the list and the
		/// share panel (bottom 200 units) sits above the overlay. The 40x40 top button is placed at
		/// 85% width and 80% height. The share grid's visibility is bound to st_fenxiang.IsVisible.
		/// </summary>
		private void InitializeComponent()
		{
			Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0);

			var rootLayout = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var mainStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};

			#region 标题栏
			var titleBar = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.White,
				Spacing = 0,
				Padding = new Thickness(10, 10, 10, 10)
			};
			img_Close = new FontIcon
			{
				Text = "\uE62F",
				TextColor = Color.FromHex("#363636"),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20,
				HorizontalOptions = LayoutOptions.Start
			};
			titleBar.Children.Add(img_Close);
			lbl_Title = new Label
			{
				Text = "VIP赠品中心",
				TextColor = Color.FromHex("#363636"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = com.norvirex.mall.Controls.Style.TitleFontSize,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			titleBar.Children.Add(lbl_Title);
			lbl_fengxian = new FontIcon
			{
				Text = "\uE654",
				TextColor = Color.FromHex("#363636"),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20,
				HorizontalOptions = LayoutOptions.End
			};
			titleBar.Children.Add(lbl_fengxian);
			mainStack.Children.Add(titleBar);
			#endregion

			mainStack.Children.Add(new Label
			{
				Text = "",
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#E4E4E4")
			});

			#region 赠品列表
			List_vip = new ListView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsVisible = true,
				SeparatorColor = Color.White,
				BackgroundColor = Color.White,
				HasUnevenRows = true
			};

			var listHeader = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			img_top = new Image
			{
				Source = ImageSource.FromUri(new Uri("http://shop.example/images/vip/bigcustomer.jpg")),
				Aspect = Aspect.Fill
			};
			listHeader.Children.Add(img_top);
			grid_vip = new Grid();
			grid_vip.Children.Add(new Image
			{
				Source = ImageSource.FromUri(new Uri("http://shop.example/images/vip/BigcustomersTitle.png"))
			}, 0, 0);
			listHeader.Children.Add(grid_vip);
			List_vip.Header = listHeader;

			List_vip.ItemTemplate = new DataTemplate(() => new ViewCell());

			var listFooter = new StackLayout
			{
				Orientation = StackOrientation.Vertical
			};
			img_Noshop = new StackLayout
			{
				IsVisible = false,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(0, 0, 0, 10)
			};
			img_Noshop.Children.Add(new Image
			{
				Source = "icon_Noshop.png",
				HeightRequest = 30,
				WidthRequest = 60
			});
			listFooter.Children.Add(img_Noshop);
			Stack_Loading = new StackLayout
			{
				IsVisible = false,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(0, 0, 0, 10)
			};
			Stack_Loading.Children.Add(new LoadingViews
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50,
				WidthRequest = 50
			});
			listFooter.Children.Add(Stack_Loading);
			List_vip.Footer = listFooter;
			mainStack.Children.Add(List_vip);
			#endregion

			mainStack.Children.Add(new Label
			{
				Text = "",
				BackgroundColor = Color.FromHex("#E4E4E4"),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			});

			#region 底部栏
			Stack_Shopcar = new StackLayout
			{
				IsVisible = true,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Padding = new Thickness(5, 5, 5, 5),
				Spacing = 5,
				BackgroundColor = Color.White
			};
			lbl_Number = new Label
			{
				Text = "",
				TextColor = Color.FromHex("#363636"),
				FontSize = 12,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Stack_Shopcar.Children.Add(lbl_Number);

			var totalStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0
			};
			totalStack.Children.Add(new Label
			{
				Text = "合计",
				TextColor = Color.FromHex("#A90000"),
				FontSize = 12,
				VerticalTextAlignment = TextAlignment.Center
			});
			lbl_ShopPrice = new Label
			{
				Text = "",
				TextColor = Color.FromHex("#A90000"),
				FontSize = 12,
				VerticalTextAlignment = TextAlignment.Center
			};
			totalStack.Children.Add(lbl_ShopPrice);
			Stack_Shopcar.Children.Add(totalStack);

			var buttonStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.End,
				Spacing = 1
			};
			Btn_Car = new Button
			{
				Text = "查看赠品袋",
				FontSize = 12,
				TextColor = Color.White,
				BorderRadius = 3,
				BackgroundColor = Color.FromHex("#A90000"),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 40,
				WidthRequest = 90
			};
			Btn_Car.Clicked += Btn_Car_ClickedAsync;
			buttonStack.Children.Add(Btn_Car);
			Btn_LQ = new Button
			{
				Text = "已领取",
				FontSize = 12,
				TextColor = Color.White,
				BorderRadius = 3,
				BackgroundColor = Color.FromHex("#A90000"),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 40,
				WidthRequest = 80
			};
			Btn_LQ.Clicked += Btn_LQ_Clicked;
			buttonStack.Children.Add(Btn_LQ);
			Stack_Shopcar.Children.Add(buttonStack);
			mainStack.Children.Add(Stack_Shopcar);
			#endregion

			#region 赠品袋
			Stack_list = new StackLayout
			{
				IsVisible = false,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Padding = new Thickness(10, 10, 10, 10),
				BackgroundColor = Color.White
			};
			Stack_list.Children.Add(new Label
			{
				Text = "查看已领取列表",
				TextColor = Color.FromHex("#A90000"),
				FontSize = 14,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50,
				VerticalTextAlignment = TextAlignment.Center
			});
			mainStack.Children.Add(Stack_list);
			#endregion

			rootLayout.Children.Add(mainStack,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			#region 回到顶部
			lbl_top = new Image
			{
				Source = "icon_top.png",
				IsVisible = false
			};
			var topTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			topTap.Tapped += TapGestureRecognizer_Tapped_2;
			lbl_top.GestureRecognizers.Add(topTap);
			rootLayout.Children.Add(lbl_top,
				Constraint.RelativeToParent(parent => parent.Width * 0.85),
				Constraint.RelativeToParent(parent => parent.Height * 0.8),
				Constraint.Constant(40),
				Constraint.Constant(40));
			#endregion

			st_black = new StackLayout
			{
				BackgroundColor = Color.Black,
				IsVisible = false,
				Opacity = 0.3
			};
			rootLayout.Children.Add(st_black,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			#region 分享面板
			st_fenxiang = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				IsVisible = false,
				Spacing = 0
			};
			var sharePanel = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			sharePanel.Children.Add(new Label
			{
				BackgroundColor = Color.White,
				Text = "推荐给好友",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.FromHex("#363636"),
				HeightRequest = 50
			});

			var shareGrid = new Grid
			{
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				ColumnSpacing = 0
			};
			shareGrid.BindingContext = st_fenxiang;
			shareGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
			shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			Stack_WXF = CreateShareItem();
			Stack_WXF.Children.Add(new FontIcon
			{
				Text = "\uE61A",
				TextColor = Color.FromHex("#76D672"),
				FontSize = 40,
				HorizontalTextAlignment = TextAlignment.Center
			});
			Stack_WXF.Children.Add(CreateShareLabel("微信好友"));
			shareGrid.Children.Add(Stack_WXF, 0, 0);

			Stack_WXQ = CreateShareItem();
			Stack_WXQ.Children.Add(new FontIcon
			{
				Text = "\uE633",
				TextColor = Color.FromHex("#76D672"),
				FontSize = 40,
				HorizontalTextAlignment = TextAlignment.Center
			});
			Stack_WXQ.Children.Add(CreateShareLabel("朋友圈"));
			shareGrid.Children.Add(Stack_WXQ, 1, 0);

			Stack_HY = CreateShareItem();
			lbl_HY = new FontIcon
			{
				Text = "\uE73E",
				TextColor = Color.FromHex("#6BCAFA"),
				FontSize = 40,
				HorizontalTextAlignment = TextAlignment.Center
			};
			Stack_HY.Children.Add(lbl_HY);
			Stack_HY.Children.Add(CreateShareLabel("QQ好友"));
			shareGrid.Children.Add(Stack_HY, 2, 0);

			Stack_KJ = CreateShareItem();
			lbl_KJ = new FontIcon
			{
				Text = "\uE632",
				TextColor = Color.FromHex("#F7CF5D"),
				FontSize = 40,
				HorizontalOptions = LayoutOptions.Center
			};
			Stack_KJ.Children.Add(lbl_KJ);
			Stack_KJ.Children.Add(CreateShareLabel("QQ空间"));
			shareGrid.Children.Add(Stack_KJ, 3, 0);

			sharePanel.Children.Add(shareGrid);

			img_Share_Close = new Label
			{
				BackgroundColor = Color.FromHex("#F9F9F9"),
				Text = "取消",
				TextColor = Color.FromHex("#666666"),
				FontSize = 15,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			sharePanel.Children.Add(img_Share_Close);
			st_fenxiang.Children.Add(sharePanel);

			rootLayout.Children.Add(st_fenxiang,
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Height - 200),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.Constant(200));
			#endregion

			Content = rootLayout;
		}

		/// <summary>
		/// Shared column container for the four share targets in the four star-width grid columns.
		/// </summary>
		private static StackLayout CreateShareItem()
		{
			return new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0
			};
		}

		private static Label CreateShareLabel(string text)
		{
			return new Label
			{
				Text = text,
				FontSize = 13,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.FromHex("#9A999A"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Start
			};
		}

		#region 生成图片上传

		/// <summary>
		/// Holds the latest uploaded QR image, set by savePic2.
		/// </summary>
		public ImageSource qrCodeMessageImagesSource;

		/// <summary>
		/// Work is done in nested callbacks. The QR is created from the company's VIP URL, then
		/// uploaded on the main thread, then the upload result fills the shared share record. The
		/// catches only see exceptions thrown while starting CreateQRCode, not ones thrown inside
		/// the callbacks.
		/// </summary>
		private async void savePic2()
		{
			try
			{
				DependencyService.Get<IShare>().CreateQRCode(PubilcMember.GetVIPQrlUrl(StaticHelpers.CompanyInfos.CerpCode), Device.RuntimePlatform + "vip.png", (onResult) =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						#region 上传二维码

						RestService.Instanse.UploadQRImages(onResult, (UpqrImage) =>
						{
							// An absolute URI string becomes a URI image source; other strings
							// become a file source.
							ImageSource source = new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(UpqrImage) as ImageSource;
							qrCodeMessageImagesSource = source;
							StaticHelpers.CurrentShareMomentsimagemessageInfo.ImageSource = source;

							#region //分享朋友圈
							// Both panels close before the share record is sent.
							st_black.IsVisible = false;
							st_fenxiang.IsVisible = false;
							StaticHelpers.CurrentShareMomentsimagemessageInfo.state = "1";
							StaticHelpers.CurrentShareMomentsimagemessageInfo.title = "优品网――中国美化网络第一人！";
							StaticHelpers.CurrentShareMomentsimagemessageInfo.Describe = "";
							StaticHelpers.CurrentShareMomentsimagemessageInfo.Type = "image";
							StaticHelpers.CurrentShareMomentsimagemessageInfo.DataDescrip = UpqrImage;
							StaticHelpers.CurrentShareMomentsimagemessageInfo.LocalIdentifier = Define.Identifier;
							MessagingCenter.Send<object, ShareCurrentMessageInfo>(this, MsgKeys.SetImageShareCurrentMomentsMessage, StaticHelpers.CurrentShareMomentsimagemessageInfo);

							#endregion
						}
						);

						#endregion
					});
				}
				);
			}
			catch (TaskCanceledException tex)
			{
				T.ShowToast("请求异常！");
			}
			catch (Exception ex)
			{
				// Prefers the inner exception's message when there is one.
				T.ShowToast((ex.InnerException ?? ex).Message);
			}
		}
		#endregion

		/// <summary>
		/// The gift list is fetched and parsed once, then reused on later clicks. Timings for
		/// fetch, parse and cell build go to debug output as stages 1 to 3.
		/// </summary>
		private async  void Btn_Car_ClickedAsync(object sender, EventArgs e)
		{
			Stack_Loading.IsVisible = true;
			DateTime Start = new DateTime();
			DateTime End = new DateTime();
			if (Stack_shopcarlist.IsNull() || Stack_shopcarlist.Count==0)
			{
				Start=DateTime.Now;
				string content =await api.UserCarGet();
				End = DateTime.Now;
                System.Diagnostics.Debug.WriteLine("1:" + DateUtils.CalculateDifference(End, Start));
				Start = DateTime.Now;
	            JsonSerializerSettings jsonsetting = new JsonSerializerSettings();
	            // JSON nulls are skipped, so model fields keep their defaults.
	            jsonsetting.NullValueHandling = NullValueHandling.Ignore;
				Stack_shopcarlist = JsonConvert.DeserializeObject<List<Giftbagmodel>>(content, jsonsetting);
                End = DateTime.Now;
                System.Diagnostics.Debug.WriteLine("2:" + DateUtils.CalculateDifference(End, Start));
				Start = DateTime.Now;

			}


            if (Stack_shopcarlist.IsNotNull() && Stack_shopcarlist.Count>0)
		    {

				// Clearing first stops repeated clicks from duplicating cells.
				Stack_list.Children.Clear();

				foreach (var item in Stack_shopcarlist)
			    {
				    GiftsShoppingCarCell cell=new GiftsShoppingCarCell(item.Goodsattrid,item.Goodscount);
		
				    Stack_list.Children.Add(cell);

			    }
                End = DateTime.Now;
                System.Diagnostics.Debug.WriteLine("3:" + DateUtils.CalculateDifference(End, Start));

            }
           
			Stack_Loading.IsVisible = false;
			//打开购物车
			Stack_list.IsVisible = true;
			// The list is disabled and the overlay shown until Btn_LQ_Clicked closes the bag.
			List_vip.IsEnabled = false;
			st_black.IsVisible = true;
		}

	

		private async void Btn_LQ_Clicked(object sender, EventArgs e)
		{

            // A member whose iscompany is "0" gets the toast and nothing else, unless the bag is open.
            if (StaticHelpers.memberInfo.iscompany == "0" && st_black.IsVisible == false)
            {
                T.ShowToast("您暂时无领取领取资格");
                return;
            }
            // While the bag is open this button only closes it, restoring the list.
            if (st_black.IsVisible == true)
			{
				st_black.IsVisible = false;
				List_vip.IsEnabled = true;
				Stack_list.IsVisible = false;
				return;
			}

			MyWTTService1.Instanse.VipReceivedGet(StaticHelpers.CompanyInfos.CerpCode, async (datalist) =>
			{

				// Only the first entry of datalist is shown as the recipient; an empty list shows
				// nothing.
				if (datalist == null || !datalist.Any())
				{
					return;
				}
				// Shows the first recipient's name and phone; declining leaves the page unchanged.
				if (await AlertView.ShowAlertViewAsync("当前签收人为:" +
					datalist[0].name+ "\r\n签收人手机号为:" +datalist[0].phone+"\r\n签收确认是否是以上签收人，提交之后一周内，厂家将会把礼品快递到签收人手上！", "下一步", true))
				{
					//打开采集敏感信息
					LayerManager.ClearView();

					My_UserInfoEditorAuthenticationPage cowpsaPage = new My_UserInfoEditorAuthenticationPage(1);
					// Runs with the edited details, which are submitted with the company code.
					cowpsaPage.BackBlock = new My_UserInfoEditorAuthenticationPage.SubmitProjectBackBlock((eee) =>
					{

						//提交领取确认
						MyWTTService1.Instanse.UserApplySubmitPost(async (data) =>
						{
							T.ShowToast("领取成功!");

							try
							{
								// Slides the received view right by half the screen width over 350
								// ms; any failure is ignored.
								await wat_received.ContainerThis.TranslateTo(APP.ScreenWidth / 2.0f, wat_received.ContainerThis.Y, 350);
							}
							catch
							{

							}
						}, StaticHelpers.CompanyInfos.CerpCode, eee.name, eee.phone);

					}
					);
					// The callback is attached before the page is shown, so it is in place when
					// the user submits.
					LayerManager.AddView(cowpsaPage);
				}
			});


		}

	}
}
