/*
 * Builds a Xamarin.Forms page in code that lists VIP-priced products. It has a title bar, a search
 * header that opens VipPage, a paged ListView, a scroll-to-top image, a dimming mask and a bottom
 * share panel. The constructor taking sender and e wires the gestures, the share command and the
 * MessagingCenter subscriptions. Pull-to-refresh and OnAppearing run RefreshCommand, which loads
 * page 1 through LoadHttpData, and reaching the last row loads the next page. LoadHttpData merges
 * each page into the list and rolls requestPara.PageIndex back when a later page fails or returns
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using com.norvirex.mall.Common;
using com.norvirex.mall.Services;
using Xamarin.Forms;
using com.norvirex.mall.Models.RequestModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using com.norvirex.mall.Models.ResponseModel;
using com.norvirex.mall.Controls;
using com.norvirex.mall.ViewModels;

using com.norvirex.mall.UserCenter;
using Xamarin.Forms.Xaml;
namespace com.norvirex.mall.Views.Category
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VipListPage : ContentPage
    {
        /// <summary>
        /// These controls are assigned by InitializeComponent, so each constructor must call it
        /// before any of them is touched.
        /// </summary>
        FontIcon img_Close;
        Label lbl_Title;
        FontIcon lbl_fengxian;
        ListView List_vip;
        Grid Grid_top;
        Image img_top;
        MyEntry ety_Searname;
        Image img_vipsearch;
        Grid grid_vip;
        StackLayout img_Noshop;
        StackLayout Stack_Loading;
        Image lbl_top;
        StackLayout st_black;
        StackLayout st_fenxiang;
        StackLayout Stack_WXF;
        StackLayout Stack_WXQ;
        StackLayout Stack_HY;
        FontIcon lbl_HY;
        StackLayout Stack_KJ;
        FontIcon lbl_KJ;
        Label img_Share_Close;

        /// <summary>
        /// Builds only the layout: no RefreshCommand, item template or gestures are set here.
        /// </summary>
        public VipListPage()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Last page requested. LoadHttpData decrements it on failure, so the next scroll retries
        /// that page: if page 3 fails it drops to 2, and the next request is again 3.
        /// </summary>
        VipListModel requestPara;
        int QICount = 0;
        /// <summary>
        /// Mirrors the rows shown; ItemAppearing compares against its last element to detect the
        /// end of the list.
        /// </summary>
        public ObservableCollection<ProductListModel> data;

        /// <summary>
        /// Executed by the four share tiles with 1, "2", "3" and 4; the handler compares
        /// para.ToString(), so int and string arguments match alike.
        /// </summary>
        public ICommand btndata { get; set; }
		public ICommand btnwxf { get; set; }
		public ICommand btnwxq { get; set; }
		public ICommand btnqqf { get; set; }
		public ICommand btnqqq { get; set; }

        /// <summary>
        /// 页面布局
        /// </summary>
        private void InitializeComponent()
        {
            Padding = new OnPlatform<Thickness> { iOS = new Thickness(0, 20, 0, 0) };

            //顶部标题栏
            img_Close = new FontIcon
            {
                Text = "\ue62f",
                TextColor = Color.FromHex("#363636"),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start
            };
            lbl_Title = new Label
            {
                Text = "会员专区",
                TextColor = Color.FromHex("#363636"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Controls.Style.TitleFontSize,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            lbl_fengxian = new FontIcon
            {
                Text = "\ue654",
                TextColor = Color.FromHex("#363636"),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End
            };
            var stack_Top = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(10, 10, 10, 10),
                Children = { img_Close, lbl_Title, lbl_fengxian }
            };

            //列表头部
            img_top = new Image
            {
                Source = "http://shop.example/images/vip/vipListBg.png",
                Aspect = Aspect.Fill
            };
            ety_Searname = new MyEntry
            {
                Text = "",
                FontSize = 14,
                TextColor = Color.FromHex("#363636"),
                Placeholder = "会员专属搜索引擎",
                PlaceholderColor = Color.Gray,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            img_vipsearch = new Image
            {
                Source = "icon_vipsearch.png",
                HeightRequest = 40
            };
            var grid_Search = new Grid
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(20, 0, 20, 20),
                Children =
                {
                    new Frame
                    {
                        HasShadow = false,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.White,
                        CornerRadius = 12
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        Children = { new Label { WidthRequest = 15 }, ety_Searname, img_vipsearch }
                    }
                }
            };
            Grid_top = new Grid
            {
                Children =
                {
                    img_top,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        Children = { grid_Search }
                    }
                }
            };
            grid_vip = new Grid
            {
                Children =
                {
                    new Image { Source = "icon_vip.png" },
                    new Label
                    {
                        Text = "会员专享优价商品",
                        TextColor = Color.FromHex("#ECA701"),
                        FontSize = 18,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                }
            };

            //列表底部
            img_Noshop = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 10),
                Children = { new Image { Source = "icon_Noshop.png", HeightRequest = 30, WidthRequest = 60 } }
            };
            Stack_Loading = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 10),
                Children =
                {
                    new LoadingViews
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HeightRequest = 50,
                        WidthRequest = 50
                    }
                }
            };

            List_vip = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                SeparatorColor = Color.White,
                BackgroundColor = Color.White,
                HasUnevenRows = true,
                Header = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { Grid_top, grid_vip }
                },
                ItemTemplate = new DataTemplate(() => new ViewCell()),
                Footer = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { img_Noshop, Stack_Loading }
                }
            };

            var stack_Main = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    stack_Top,
                    new Label
                    {
                        Text = "",
                        BackgroundColor = Color.FromHex("#E4E4E4"),
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    },
                    List_vip
                }
            };

            //置顶按钮
            lbl_top = new Image
            {
                Source = "icon_top.png",
                IsVisible = false
            };
            var tap_Top = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap_Top.Tapped += TapGestureRecognizer_Tapped;
            lbl_top.GestureRecognizers.Add(tap_Top);

            //遮罩
            st_black = new StackLayout
            {
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0.3
            };

            //分享面板
            Stack_WXF = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children =
                {
                    new FontIcon { Text = "\ue61a", TextColor = Color.FromHex("#76D672"), FontSize = 40, HorizontalTextAlignment = TextAlignment.Center },
                    new Label { Text = "微信好友", FontSize = 13, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.FromHex("#9A999A"), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Start }
                }
            };
            Stack_WXQ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children =
                {
                    new FontIcon { Text = "\ue633", TextColor = Color.FromHex("#76D672"), FontSize = 40, HorizontalTextAlignment = TextAlignment.Center },
                    new Label { Text = "朋友圈", FontSize = 13, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.FromHex("#9A999A"), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Start }
                }
            };
            lbl_HY = new FontIcon { Text = "\ue73e", TextColor = Color.FromHex("#6BCAFA"), FontSize = 40, HorizontalTextAlignment = TextAlignment.Center };
            Stack_HY = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children =
                {
                    lbl_HY,
                    new Label { Text = "QQ好友", FontSize = 13, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.FromHex("#9A999A"), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Start }
                }
            };
            lbl_KJ = new FontIcon { Text = "\ue632", TextColor = Color.FromHex("#F7CF5D"), FontSize = 40, HorizontalOptions = LayoutOptions.Center };
            Stack_KJ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children =
                {
                    lbl_KJ,
                    new Label { Text = "QQ空间", FontSize = 13, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.FromHex("#9A999A"), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Start }
                }
            };
            var grid_Share = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid_Share.Children.Add(Stack_WXF, 0, 0);
            grid_Share.Children.Add(Stack_WXQ, 1, 0);
            grid_Share.Children.Add(Stack_HY, 2, 0);
            grid_Share.Children.Add(Stack_KJ, 3, 0);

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

            st_fenxiang = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new Label
                            {
                                BackgroundColor = Color.White,
                                Text = "推荐给好友",
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                TextColor = Color.FromHex("#363636"),
                                HeightRequest = 50
                            },
                            grid_Share,
                            img_Share_Close
                        }
                    }
                }
            };
            grid_Share.BindingContext = st_fenxiang;
            grid_Share.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

            var layout_Root = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layout_Root.Children.Add(stack_Main,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height));
            layout_Root.Children.Add(lbl_top,
                Constraint.RelativeToParent(p => p.Width * 0.85),
                Constraint.RelativeToParent(p => p.Height * 0.8),
                Constraint.RelativeToParent(p => 40),
                Constraint.RelativeToParent(p => 40));
            layout_Root.Children.Add(st_black,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height));
            layout_Root.Children.Add(st_fenxiang,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Height - 200),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => 200));

            Content = layout_Root;
        }

        /// <summary>
        /// async void, so callers continue without waiting; every exception is caught here and the
        /// finally block always clears the spinner and the refresh state.
        /// </summary>
        async void LoadHttpData(VipListModel request)
		{
			try
			{
                
				// The footer spinner is only for later pages; page 1 relies on the pull-to-refresh
				// indicator.
				if (request.PageIndex >= 2)
				{
                     Stack_Loading.IsVisible = true;
				}

				// A null result is treated as a network failure.
				string result = await new Request<VipListModel>().RequestUrl(request, UrlManager.VipListUrl);

                Stack_Loading.IsVisible = false;
                img_Noshop.IsVisible = false;
                List_vip.IsVisible = true;

				//调用失败后弹出网络错误提示
				if (result == null)
				{

					if (request.PageIndex >= 2)
					{
						// Decrements requestPara rather than request; both callers assign
						// requestPara to the same object before calling, so this undoes the page
						// step.
						requestPara.PageIndex--;
					}
					Stack_Loading.IsVisible = false;
					await DisplayAlert("提示", "请检查您的网络连接或稍后再试", "确定");
					return;

				}

				// A malformed response throws here and lands in the catch block.
				ResultDataModel<List<ProductListModel>> resultObj = JsonConvert.DeserializeObject<ResultDataModel<List<ProductListModel>>>(result);
                if (resultObj.isSuccess)
				{
					// An empty page 1 swaps the list for the no-products image; an empty later
					// page only rolls the page index back, leaving the list as it is.
					if (resultObj.data.Count <= 0)
					{
						
						if (request.PageIndex >= 2)
						{
							requestPara.PageIndex--;
						}
						else{
							img_Noshop.IsVisible = true;
							List_vip.IsVisible = false;
						}
						
					}
					else
					{
						
						foreach (var item in resultObj.data)
						{
							item.isVip = true;
						}
						List<ProductListModel> CurrentData;
						// Page 1 replaces everything; later pages append to what data already
						// holds.
						if (request.PageIndex <= 1)
						{
							CurrentData = new List<ProductListModel>();
						}
						else
						{
							CurrentData = data.ToList<ProductListModel>();
						}
						//销量进度
						foreach (var item in resultObj.data)
						{
							// Sale progress bar width comes from sale and stock counts.
							item.SaleProgressWidth =  UIHelper.GetProgressWidth(item.SaleCount, item.StockCount);
						}
						// Distinct keeps the first of any items that Compare treats as equal, so a
						// product repeated across pages shows once in its earlier position.
						var AddNewData = CurrentData.Union(resultObj.data).Distinct(new Compare()).ToList();
						// Clearing ItemsSource first makes the list rebind to the new list; data
						// holds the same item objects, so ItemAppearing's reference comparison
						// still matches.
						List_vip.ItemsSource = null;
                        data = null;
                        data = new ObservableCollection<ProductListModel>(AddNewData);
						List_vip.ItemsSource = AddNewData;

					}
				}
				else
				{
					if (request.PageIndex >= 2)
					{
						requestPara.PageIndex--;
					}
					await UIHelper.Toast(resultObj.info);
					return;
				}
			}
			catch (Exception ex)
			{
				if (request.PageIndex >= 2)
				{
					requestPara.PageIndex--;
				}
				// Errors are only written to the log file; no alert is shown.
				ex.ToString().WriteToFile();
			}
			finally
			{
				Stack_Loading.IsVisible = false;
				List_vip.EndRefresh();
			}
		}

        /// <summary>
        /// Kept from the constructor and passed on to the popout handlers.
        /// </summary>
        object sender;
        EventArgs e;
        protected override void OnAppearing()
        {
            // Refreshes on every appearance, so returning to the page reloads from page 1.
            List_vip.BeginRefresh();
        }
		/// <summary>
		/// Builds a QR image sized to the 200-high share panel minus margins, scaled by screen
		/// ratio: with ratio 2 that is 340 wide and 320 high.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			ImageSource imageSource = null;
			Dictionary<string, object> parameters = new Dictionary<string, object>()
			{
				{ "QRContent", ConfigManager.QrContentUrl("ShowShareVipList",""+0)},
				{ "Height", (int)((200 - 40) *XFUtil.ScreenRatio) },
				{ "Width", (int)((200 - 30) * XFUtil.ScreenRatio) }
			};
			imageSource = XFUtil.CreateQrCode(parameters);
		    
			//自定义事件在iOS和安卓会调用两遍OnSizeAllocated，造成QrCode闪动
			if (width != 6464)
			{
				// Reflection looks for an Image property named MallQR on the share panel's binding
				// context; nothing is assigned when there is none.
				Image QrCode = st_fenxiang.BindingContext?.GetType().GetRuntimeProperty("MallQR")?.GetValue(st_fenxiang.BindingContext) as Image;
				if (QrCode != null)
				{
					QrCode.Source = imageSource;
				}
			}
		}
		public VipListPage(object sender,EventArgs e)
        {
            InitializeComponent();

            this.sender = sender;
            this.e = e;

            // Anonymous binding context that child views inherit.
            BindingContext = new
            {
                Title = "会员专区"
             };
           
            img_Close.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {

                    HandlePopout_Common(sender, e);

                })
            });
            // Closes the share panel and broadcasts ClickCustomerComponents, which the
            // subscription in GestureRecognizer_Share also handles.
            img_Share_Close.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    HandlePopout_Share(sender, e);
                    MessagingCenter.Send<App>((App)Application.Current, "ClickCustomerComponents");
                })
            });
            //搜索
            img_vipsearch.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async() =>
                {

                   // After VipPage is pushed, the entry is hidden and the title shown.
                   await Navigation.PushAsync(new VipPage(), true);
                    ety_Searname.IsVisible = false;
                    lbl_Title.IsVisible = true;
                    MessagingCenter.Send<App>((App)Application.Current, "ClickCustomerCloseComponents");

                })
            });
            Grid_top.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
					await Navigation.PushAsync(new VipPage(), true);
					ety_Searname.IsVisible = false;
					lbl_Title.IsVisible = true;
					MessagingCenter.Send<App>((App)Application.Current, "ClickCustomerCloseComponents");
                })
            });

			//微信好友
            Stack_WXF.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
                    if (btndata != null && btndata.CanExecute(1))
                        btndata.Execute(1);
				})
			});
			//微信朋友圈
            Stack_WXQ.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{

                    if (btndata != null && btndata.CanExecute("2"))
                        btndata.Execute("2");
				})
			});
			//QQ好友
            Stack_HY.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{

                    if (btndata != null && btndata.CanExecute("3"))
                        btndata.Execute("3");
				})
			});
			//QQ空间
            Stack_KJ.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{

                    if (btndata != null && btndata.CanExecute(4))
                        btndata.Execute(4);
				})
			});
            List_vip.IsPullToRefreshEnabled = true;
            btndata = new Command(async (para) =>
            {
               
                if (para.ToString() == "1")
                {
                   // Only 1 and 2 set the WeChat mode; every choice then closes the share panel.
                   UIHelper.SetWechatNews(true);
                }
                else if (para.ToString() == "2")
                {
                    UIHelper.SetWechatNews(false);
                }
                HandlePopout_Share(sender, e);
             });
            List_vip.ItemTemplate = new DataTemplate(() =>
            {

                return UIHelper.Get_Product_Seckill(new VipProtuctModel(), this, "");
            });
            // Resets paging and requests page 1; IsRefreshing is cleared at once because
            // LoadHttpData is not awaited.
            List_vip.RefreshCommand = new Command(async (obj) =>
            {
                //刷新
                QICount = 0;
                data = null;
                var requestmodel = new VipListModel { PageIndex = QICount + 1, PageSize = ConfigManager.PageSize};
                requestPara = requestmodel;
                LoadHttpData(requestmodel);
                List_vip.IsRefreshing = false;

            });
			// When the last item in data appears, the next page is requestPara.PageIndex + 1:
			// after page 2 loads, page 3 is requested.
			List_vip.ItemAppearing += (s, args) =>
			{
				//滚动到最后一项时加载下一页
				if (data == null || data.Count == 0 || args.Item != data[data.Count - 1])
				{
					return;
				}

                QICount = requestPara.PageIndex;
				var requestmodel = new VipListModel { PageIndex = QICount + 1, PageSize = ConfigManager.PageSize};
				requestPara = requestmodel;
				LoadHttpData(requestmodel);
                // After the first page-ahead load, pull-to-refresh stays disabled.
                List_vip.IsPullToRefreshEnabled = false;

			};

            // Both subscriptions use this page as subscriber.
            GestureRecognizer_Share(sender, e);
            GestureRecognizer_Common(sender, e);
        }
        /// <summary>
        /// The scroll-to-top image toggles the share popout.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            HandlePopout_Share(this, e);
        }
        #region 分享所执行的方法配置

        /// <summary>
        /// 分享所执行弹窗的方法
        /// </summary>
        void HandlePopout_Share(object sender, EventArgs e)
        {


            img_top.TranslateTo(0, 0, Control_Exten.AniTime);

            // Keeps the mask matched to the panel: with img_Close visible and the panel hidden,
            // both become visible, and the next call hides both.
            if (!img_Close.IsVisible)
            {
                img_Close.IsVisible = true;
                st_black.IsVisible = st_fenxiang.IsVisible;
            }
            else
            {
                st_black.IsVisible = !st_fenxiang.IsVisible;
            }

            img_top.IsVisible = true;
            st_fenxiang.IsVisible = !st_fenxiang.IsVisible;
            // Slides img_top up by 80% of page height.
            img_top.TranslateTo(0, -(Height * 0.8), Control_Exten.AniTime);

        }
        /// <summary>
        /// 分享所执行的手势方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GestureRecognizer_Share(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<App>(this, "ClickCustomerComponents", (s) => HandlePopout_Share(sender, e));
            img_Share_Close.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => HandlePopout_Share(sender, e)) });


        }


        //********************增加公共的的回调方法*****

        void GestureRecognizer_Common(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<App>(this, "ClickCustomerComponents_Common", (s) => HandlePopout_Common(sender, e));
        }

        /// <summary>
        /// 公共弹窗的方法
        /// </summary>
        void HandlePopout_Common(object sender, EventArgs e)
        {
            // Toggles the mask and hides the panel and img_top; when the mask turns on, img_top
            // jumps up by 80% of page height and slides back to 0.
            st_black.IsVisible = !st_black.IsVisible;
            st_fenxiang.IsVisible = img_top.IsVisible = false;


            if (st_black.IsVisible)
            {
                img_top.IsVisible = true;
                img_top.TranslateTo(0, -(Height * 0.8), 0);
                img_top.TranslateTo(0, 0, Control_Exten.AniTime);
            }
        }
        #endregion
	}
}
