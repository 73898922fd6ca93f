/*
 * Builds an order-checkout page in code: a header, a scrolling address, goods and payment section,
 * and a bottom bar whose confirm button calls Button_Clicked, with a hidden dimming overlay and
 * address picker layered over it in one RelativeLayout.
 */
using Xamarin.Forms;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.PinTuan
{
	public partial class PinTuanOrderPaage : ContentPage
	{
		private FontIcon img_Close;
		private Label lbl_Title;
		private FontIcon img_fengxian;
		private StackLayout Stack_Address;
		private Label lbl_UserName;
		private Label lbl_UserPhone;
		private Label lbl_UserAddress;
		private StackLayout Stack_NoAddress;
		private Image img_Shopimg;
		private Label lbl_ShopName;
		private Label lbl_ShopSpec;
		private Label lbl_ShopMoneny;
		private Label lbl_Number;
		private MyEntry Ety_beizhu;
		private StackLayout Stack_ye;
		private StackLayout Stack_wx;
		private FontIcon img_wx;
		private StackLayout Stack_zfb;
		private FontIcon img_zfb;
		private Label lbl_Sum;
		private StackLayout st_black;
		/// <summary>
		/// Starts hidden and is placed 250 units tall at the parent's bottom; the inner panel's
		/// visibility is bound to this stack's IsVisible.
		/// </summary>
		private StackLayout st_Address;
		private ListView listView;
		private Button btnAdd;
		private Image img_Buy_Close;

		private void InitializeComponent()
		{
			Padding = new OnPlatform<Thickness> { iOS = new Thickness(0, 20, 0, 0) };

			var rootLayout = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var mainStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};

			// Header bar
			var header = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = Color.White,
				Spacing = 0,
				Padding = new Thickness(10, 0, 10, 0),
				HeightRequest = 50
			};
			img_Close = new FontIcon
			{
				Text = "\uE62F",
				TextColor = Color.FromHex("#363636"),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20,
				HorizontalOptions = LayoutOptions.Start
			};
			header.Children.Add(img_Close);
			lbl_Title = new Label
			{
				Text = "订单结算",
				TextColor = Color.FromHex("#363636"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 18,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			header.Children.Add(lbl_Title);
			img_fengxian = new FontIcon
			{
				Text = "",
				TextColor = Color.FromHex("#363636"),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20,
				HorizontalOptions = LayoutOptions.End,
				HeightRequest = 50
			};
			header.Children.Add(img_fengxian);
			mainStack.Children.Add(header);

			mainStack.Children.Add(new Label
			{
				Text = "",
				BackgroundColor = Color.FromHex("#E4E4E4"),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			});

			var scrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};
			var scrollContent = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};

			// Delivery address
			var addressFrame = new Frame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness(5, 5, 5, 5),
				BackgroundColor = Color.White,
				HasShadow = false
			};
			var addressStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 10
			};
			addressStack.Children.Add(new Label
			{
				Text = "配送地址",
				TextColor = Color.FromHex("#363636"),
				HorizontalOptions = LayoutOptions.Start,
				FontSize = 14
			});
			Stack_Address = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				IsVisible = false
			};
			var addressInfo = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill
			};
			var userRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				HeightRequest = 20
			};
			lbl_UserName = new Label
			{
				FontSize = 13,
				Text = "",
				TextColor = Color.Black,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 60
			};
			userRow.Children.Add(lbl_UserName);
			lbl_UserPhone = new Label
			{
				FontSize = 13,
				Text = "",
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
				WidthRequest = 120
			};
			userRow.Children.Add(lbl_UserPhone);
			addressInfo.Children.Add(userRow);
			lbl_UserAddress = new Label
			{
				FontSize = 13,
				Text = "",
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};
			addressInfo.Children.Add(lbl_UserAddress);
			Stack_Address.Children.Add(addressInfo);
			addressStack.Children.Add(Stack_Address);

			Stack_NoAddress = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 10
			};
			Stack_NoAddress.Children.Add(new FontIcon
			{
				Text = "\uE6AD",
				TextColor = Color.FromHex("#666666"),
				FontSize = 45,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			});
			Stack_NoAddress.Children.Add(new Label
			{
				Text = "您还没有收货地址，点击添加",
				TextColor = Color.FromHex("#666666"),
				FontSize = 13,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			});
			addressStack.Children.Add(Stack_NoAddress);
			addressFrame.Content = addressStack;
			scrollContent.Children.Add(addressFrame);

			// Goods list
			var goodsFrame = new Frame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness(10, 10, 10, 10),
				BackgroundColor = Color.White,
				HasShadow = false
			};
			var goodsOuter = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Vertical,
				Spacing = 3,
				Padding = new Thickness(0, 5, 0, 5)
			};
			var goodsStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White
			};
			goodsStack.Children.Add(new Label
			{
				Text = "货品清单",
				FontSize = 14,
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start
			});
			var goodsBody = new StackLayout
			{
				Orientation = StackOrientation.Vertical
			};
			var productRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill
			};
			img_Shopimg = new Image
			{
				Source = "",
				HeightRequest = 80,
				WidthRequest = 80,
				Aspect = Aspect.Fill
			};
			productRow.Children.Add(img_Shopimg);
			var productInfo = new StackLayout
			{
				Orientation = StackOrientation.Vertical
			};
			lbl_ShopName = new Label
			{
				Text = "",
				TextColor = Color.FromHex("#363636"),
				FontSize = 14
			};
			productInfo.Children.Add(lbl_ShopName);
			lbl_ShopSpec = new Label
			{
				Text = "",
				TextColor = Color.FromHex("#9E9E9E"),
				FontSize = 13
			};
			productInfo.Children.Add(lbl_ShopSpec);
			lbl_ShopMoneny = new Label
			{
				Text = "",
				TextColor = Color.FromHex("#363636"),
				FontSize = 14,
				VerticalOptions = LayoutOptions.EndAndExpand
			};
			productInfo.Children.Add(lbl_ShopMoneny);
			productRow.Children.Add(productInfo);
			lbl_Number = new Label
			{
				Text = "1",
				TextColor = Color.FromHex("#363636"),
				FontSize = 14
			};
			productRow.Children.Add(lbl_Number);
			goodsBody.Children.Add(productRow);

			var noteRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			noteRow.Children.Add(new Label
			{
				Text = "备注",
				TextColor = Color.FromHex("#363636"),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 14,
				HorizontalTextAlignment = TextAlignment.Start
			});
			Ety_beizhu = new MyEntry
			{
				Placeholder = "有什么话想对卖家说的呢？",
				FontSize = 13,
				PlaceholderColor = Color.FromHex("#E4E4E4"),
				TextColor = Color.FromHex("#363636"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			noteRow.Children.Add(Ety_beizhu);
			goodsBody.Children.Add(noteRow);
			goodsBody.Children.Add(new Label
			{
				Text = "",
				HeightRequest = 1,
				BackgroundColor = Color.FromHex("#E4E4E4"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			});
			goodsStack.Children.Add(goodsBody);
			goodsOuter.Children.Add(goodsStack);
			goodsFrame.Content = goodsOuter;
			scrollContent.Children.Add(goodsFrame);

			// Payment method
			var payFrame = new Frame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness(10),
				BackgroundColor = Color.White,
				HasShadow = false
			};
			var payStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical
			};
			payStack.Children.Add(new Label
			{
				Text = "支付方式",
				FontSize = 14,
				TextColor = Color.FromHex("#363636"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			});
			Stack_ye = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			Stack_wx = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			img_wx = new FontIcon
			{
				Text = "\uE610",
				FontSize = 20,
				TextColor = Color.FromHex("#E94E46"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Stack_wx.Children.Add(img_wx);
			Stack_wx.Children.Add(new Label
			{
				Text = "微信支付",
				FontSize = 13,
				TextColor = Color.FromHex("#363636"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			});
			Stack_ye.Children.Add(Stack_wx);
			Stack_zfb = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			img_zfb = new FontIcon
			{
				Text = "\uE610",
				FontSize = 20,
				TextColor = Color.FromHex("#E4E4E4"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Stack_zfb.Children.Add(img_zfb);
			Stack_zfb.Children.Add(new Label
			{
				Text = "支付宝支付",
				FontSize = 13,
				TextColor = Color.FromHex("#363636"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			});
			Stack_ye.Children.Add(Stack_zfb);
			payStack.Children.Add(Stack_ye);
			payStack.Children.Add(new Label
			{
				Text = "",
				TextColor = Color.FromHex("#F0F0F0"),
				HeightRequest = 1,
				BackgroundColor = Color.FromHex("#F0F0F0"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			});
			payFrame.Content = payStack;
			scrollContent.Children.Add(payFrame);

			scrollView.Content = scrollContent;
			mainStack.Children.Add(scrollView);

			mainStack.Children.Add(new Label
			{
				Text = "",
				HeightRequest = 1,
				BackgroundColor = Color.FromHex("#E4E4E4"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			});

			// Bottom bar
			var bottomBar = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50,
				BackgroundColor = Color.White,
				Padding = new Thickness(10, 5, 10, 5)
			};
			bottomBar.Children.Add(new Label
			{
				Text = "实付款：",
				TextColor = Color.FromHex("#363636"),
				FontSize = 13,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			});
			lbl_Sum = new Label
			{
				Text = "￥366",
				TextColor = Color.FromHex("#AF2828"),
				FontSize = 14,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			bottomBar.Children.Add(lbl_Sum);
			var confirmButton = new Button
			{
				Text = "确认",
				BackgroundColor = Color.FromHex("#AF2828"),
				TextColor = Color.White,
				FontSize = 13,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				WidthRequest = 90
			};
			confirmButton.Clicked += Button_Clicked;
			bottomBar.Children.Add(confirmButton);
			mainStack.Children.Add(bottomBar);

			rootLayout.Children.Add(mainStack,
				Constraint.RelativeToParent(parent => 0),
				Constraint.RelativeToParent(parent => 0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			// Dimmed overlay
			st_black = new StackLayout
			{
				BackgroundColor = Color.Black,
				IsVisible = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Opacity = 0.3
			};
			rootLayout.Children.Add(st_black,
				Constraint.RelativeToParent(parent => 0),
				Constraint.RelativeToParent(parent => 0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			// Address picker panel
			st_Address = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.FromHex("#C3C3C2"),
				HeightRequest = 0,
				IsVisible = false,
				Spacing = 0
			};
			var panelLayout = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			var addressPanel = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White,
				Spacing = 4,
				Padding = new Thickness(0, 0, 0, 0)
			};
			addressPanel.BindingContext = st_Address;
			addressPanel.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
			addressPanel.Children.Add(new Label
			{
				Text = "地址选择",
				FontSize = Controls.Style.FontSize,
				TextColor = Color.FromHex("#007AFF"),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				HeightRequest = 50
			});
			listView = new ListView
			{
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemTemplate = new DataTemplate(typeof(ViewCell))
			};
			addressPanel.Children.Add(listView);
			var addButtonStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(10, 5, 10, 5)
			};
			btnAdd = new Button
			{
				Text = "添加地址",
				FontSize = Controls.Style.FontSize,
				BackgroundColor = Color.Black
			};
			addButtonStack.Children.Add(btnAdd);
			addressPanel.Children.Add(addButtonStack);
			panelLayout.Children.Add(addressPanel,
				Constraint.RelativeToParent(parent => 0),
				Constraint.RelativeToParent(parent => 0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			img_Buy_Close = new Image
			{
				Source = "ico_img_close.png",
				Aspect = Aspect.Fill,
				Scale = 0.7,
				HeightRequest = 40,
				WidthRequest = 40
			};
			panelLayout.Children.Add(img_Buy_Close,
				Constraint.RelativeToParent(parent => parent.Width * 0.9),
				Constraint.RelativeToParent(parent => 0));
			st_Address.Children.Add(panelLayout);

			rootLayout.Children.Add(st_Address,
				Constraint.RelativeToParent(parent => 0),
				Constraint.RelativeToParent(parent => parent.Height - 250),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => 250));

			Content = rootLayout;
		}
	}
}
