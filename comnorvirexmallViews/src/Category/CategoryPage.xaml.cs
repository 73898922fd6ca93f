/*
 * Shows a shop category screen: a list of first-level categories on the left and, for the selected
 * one, a panel of second-level groups built in code from a server response, or a brand panel when
 * the "品牌" entry is picked. OnAppearing checks the network and requests the first-level list,
 * whose success highlights the first entry and then loads its second-level groups. Each request
 * goes through NetHelper.GetStringByUrl with an AsyncMsg whose Completion and Cancel handlers
 * update the views. Footer taps navigate to other pages, and the isShow field is shared between
 * the footer handlers and OnAppearing so that one tap opens at most one page per appearance.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
namespace com.norvirex.mall.Views.Category
{
	public partial class CategoryPage : ContentPage
	{
		/// <summary>
		/// Backing list for Level1Data; the getter creates an empty list on first read but does not
		/// bind it, so only assignments through the setter reach the list view.
		/// </summary>
		List<ProductCatagory> _Level1Data;
		public List<ProductCatagory> Level1Data
		{
			get
			{
				if (_Level1Data == null)
				{
					_Level1Data = new List<ProductCatagory>();
				}
				return _Level1Data;
			}
			set
			{
				_Level1Data = value;
				// Assigning a new list rebinds the list view, which is how a fresh server response
				// replaces what is shown.
				listview_btn.ItemsSource = _Level1Data;
			}
		}
		/// <summary>
		/// One recognizer is shared by all five footer buttons; Tgr_Tapped tells them apart by
		/// comparing the sender.
		/// </summary>
		TapGestureRecognizer tgr = new TapGestureRecognizer();
		private bool 防止多次加载 = true;
		/// <summary>
		/// 保证只获取一次数据
		/// </summary>
		bool loadLocker = true;
		/// <summary>
		/// Counter stamped on each second-level request so that responses from superseded requests
		/// can be recognised and dropped.
		/// </summary>
		int level2Request;

		/// <summary>
		/// Starts true so the constructor starts the pulse timer; afterwards it gates footer
		/// navigation, cleared on a tap and set again by OnAppearing or OpenCartPage.
		/// </summary>
		bool isShow = true;
		/// <summary>
		/// Pulse phase of the footer tip button: true means the next tick grows it, false means it
		/// shrinks back.
		/// </summary>
		bool Isanimation = true;
		iHUD ihud = DependencyService.Get<iHUD>();
		iStatistical iStatistical = DependencyService.Get<iStatistical>();
		bool Stateloadin = true;
		public CategoryPage()
		{
			InitializeComponent();
			if (Common.IsIphoneX())
            {
				this.Padding = new Thickness(0, 35, 0, 15);
			}
			//去除navigationbar
			NavigationPage.SetHasNavigationBar(this, false);
			tgr.Tapped += Tgr_Tapped;
			btn_Footer_home.GestureRecognizers.Add(tgr);
			btn_Footer_tip.GestureRecognizers.Add(tgr);
			btn_Footer_cate.GestureRecognizers.Add(tgr);
			btn_Footer_cart.GestureRecognizers.Add(tgr);
			btn_Footer_center.GestureRecognizers.Add(tgr);

			// isShow is still at its initial true here, so the timer is always started; it is then
			// cleared, which keeps footer taps inactive until OnAppearing runs.
			if (isShow)
			{
				// Every 0.5 s the tip button scales to 1.1 or back to 1 over 200 ms; the callback
				// always returns true, so the pulse lasts as long as the application runs.
				Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
				{
					if (Isanimation)
					{
						btn_Footer_tip.ScaleTo(1.1, 200);
						Isanimation = false;

					}
					else
					{
						btn_Footer_tip.ScaleTo(1, 200);
						Isanimation = true;

					}
					return true; // True = Repeat again, False = Stop the timer
				});
				isShow = false;
			}
		}



		protected override void OnAppearing()
		{
			// Re-enables footer navigation each time the page is shown again after a footer tap
			// cleared it.
			isShow = true;

			base.OnAppearing();
			if (Common.isNetwork())
			{
				Stack_Content.IsVisible = true;
				Stack_NoNetwork.IsVisible = false;
				// The first-level categories are requested on each appearance with a network until
				// a load succeeds; later appearances reuse what is already shown.
				if (loadLocker)
				{
					Load_LevelData();
				}
			}
			else
			{
				// Without a network the loading indicator is hidden as well, so only the
				// no-network panel is visible.
				Stack_Content.IsVisible = false;
				Stack_Loading.IsVisible = false;
				Stack_NoNetwork.IsVisible = true;

			}
		}

		private void Load_LevelData()
		{
			AsyncMsg msg = new AsyncMsg();
			string url = Common.appDomain + "productcatagory/0";
			// The handler runs its work through BeginInvokeOnMainThread because it changes bound
			// data and views.
			msg.Completion += delegate (object senders, string e)
			{

				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						List<ProductCatagory> list = NetHelper.LoadTry<ProductCatagory>(senders, "productcatagory");
						// An empty list leaves loadLocker true, so the next appearance requests
						// the categories again; any exception is swallowed with the same effect.
						if (list.Count > 0)
						{
							NetHelper.s = "h";
							// The first entry gets the selected background colour, matching the
							// second-level data loaded for it just below.
							list[0].bColor = Color.FromHex("#f2f2f2");
							Level1Data = list;
							loadLocker = false;

							Load_Level2Data(list[0].ID);
						}
					}
					catch
					{
					}

				});
			};
			NetHelper.GetStringByUrl(url, msg);


		}


		private void Load_Level2Data(int cateID)
		{
			// Each call takes a new id; if the user picks another category before this response
			// arrives, level2Request moves on and the stale result is discarded.
			int requestId = ++level2Request;
			// The panel is cleared and the loading indicator shown immediately, before the request
			// is sent.
			Stack_contents.Children.Clear();
			GroupedView.IsVisible = false;
			vStack.IsVisible = true;
			AsyncMsg msg = new AsyncMsg();
			Device.BeginInvokeOnMainThread(() =>
			{
				Stack_Loading.IsVisible = true;
			});
			string url = Common.appDomain + "ActionProductListType?ParentID=" + cateID;
			msg.Completion += delegate (object jsonData, string ee)
			{


				try
				{
					List<PurchaseClass> list = NetHelper.LoadTry<PurchaseClass>(jsonData, "Data");
					if (list.Count > 0)
					{
						StackLayout stackLayout = new StackLayout
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.Start,
						};
						// Each group becomes a white title row, 12% of the screen width tall,
						// followed by a grid of its children.
						foreach (var item in list)
						{
							StackLayout stack = new StackLayout
							{
								Spacing = 0
							};
							stack.HeightRequest = App.ScreenWidth * 0.12;
							stack.BackgroundColor = Color.White;
							#region 一级分类
							stack.Children.Add(new Label
							{
								Text = item.Name,
								TextColor = Color.FromHex("#363636"),
								BackgroundColor = Color.White,
								HeightRequest = App.ScreenWidth * 0.12,
								VerticalTextAlignment = TextAlignment.Center,
								HorizontalTextAlignment = TextAlignment.Start,
								FontAttributes = FontAttributes.Bold,
								Margin = new Thickness(10, 0, 0, 0)
							});

							#endregion
							Grid grid = new Grid
							{
								HorizontalOptions = LayoutOptions.FillAndExpand
							};
							#region 二级分类
							int r = 0;
							int c = 0;

							// Children fill a three-column grid row by row: with seven children
							// they land at (0,0),(1,0),(2,0),(0,1),(1,1),(2,1),(0,2).
							foreach (var data in item.children)
							{
								TapGestureRecognizer tgr = new TapGestureRecognizer();
								// A child without an image URL is shown as a grey text cell; one
								// with a URL gets a picture above its name.
								if (string.IsNullOrWhiteSpace(data.ImageUrlFirst))
								{
									Label lbl1 = new Label { Text = data.Name, BackgroundColor = Color.FromHex("#f2f2f2"), VerticalOptions = LayoutOptions.Fill, HeightRequest = 30,
										ClassId = data.Code, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center,
										TextColor = Color.FromHex("#555555"), FontSize = com.norvirex.mall.Controls.Style.ThreeFontSize,
										HorizontalOptions = LayoutOptions.FillAndExpand
									};
									lbl1.GestureRecognizers.Add(tgr);
									grid.Children.Add(lbl1, c, r);

								}
								else if (data.ImageUrlFirst != null)
								{
									Image image = new Image
									{
										Source = data.ImageUrlFirst,
										HeightRequest = App.ScreenWidth * 0.15,
										WidthRequest = App.ScreenWidth * 0.15,
										HorizontalOptions = LayoutOptions.CenterAndExpand,
										ClassId = data.Code.ToString(),
									};
									StackLayout lbl = new StackLayout
									{
										Spacing = 0,
										ClassId = data.Code
									};
									lbl.Children.Add(image);
									lbl.Children.Add(new Label { Text = data.Name, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#363636"), HeightRequest = 30,FontSize= com.norvirex.mall.Controls.Style.ThreeFontSize});
									lbl.GestureRecognizers.Add(tgr);
									grid.Children.Add(lbl, c, r);
								}




								// The tapped view's ClassId holds the child's Code, which the list
								// page receives as LevelCode together with PageSource "L".
								tgr.Tapped += delegate (object sender, EventArgs e)
								{
									try
									{
										string level2code = string.Empty;
										if (sender is Label)
										{
											level2code = ((Label)sender).ClassId;
										}
										else
										{
											level2code = ((StackLayout)sender).ClassId;
										}
										CategoryListPage categoryList = new CategoryListPage();
										categoryList.LevelCode = level2code;
										categoryList.PageSource = "L";
										ViewHelper.OpenPage(categoryList, false, false);
									}
									catch { };
								};

								c++;
								if (c > 2)
								{
									c = 0;
									r++;
								}

							}
							#endregion
							stackLayout.Children.Add(stack);
							stackLayout.Children.Add(grid);
						}
						// The finished panel is attached only if this is still the latest request,
						// which also keeps the indicator of a newer request visible.
						Device.BeginInvokeOnMainThread(() =>
						{
							if (requestId != level2Request)
							{
								return;
							}
							Stack_contents.Children.Add(stackLayout);
							Stack_Loading.IsVisible = false;
						});
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							if (requestId == level2Request)
							{
								Stack_Loading.IsVisible = false;
							}
						});
					}

				}
				catch
				{

				}
			};
			// A cancelled request hides the loading indicator without checking the request id.
			msg.Cancel += delegate (object jsonError, string Message)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Stack_Loading.IsVisible = false;
				});
			};
			NetHelper.GetStringByUrl(url, msg);
		}

		//ListView选择Item
		private void list_item(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem != null)
			{

				// Names the selected row; the "品牌" entry switches to the brand panel, any other
				// entry loads second-level groups by its ID.
				var curLevelCat = (ProductCatagory)((ListView)sender).SelectedItem;
				if(curLevelCat.Name== "品牌")
				{
					vStack.IsVisible = false;
					GroupedView.IsVisible = true;
					LoadBrand();

				}
				else 
				{
					vStack.IsVisible = true;
					GroupedView.IsVisible = false;
					int cateID = curLevelCat.ID;
					Load_Level2Data(cateID);
				}


				// Every row is recoloured on each selection so that only the selected row keeps
				// the grey background.
				foreach (var item in Level1Data)
				{
					if (e.SelectedItem == item)
					{
						item.bColor = Color.FromHex("#f2f2f2");
					}
					else
					{
						item.bColor = Color.White;
					}
				}
			}

		}
		protected override bool OnBackButtonPressed()
		{

			// Returning true consumes the back press, so the page itself is not popped; the app
			// returns to its root page instead.
			ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
			return true;
		}

		private void Tgr_Tapped(object sender, EventArgs e)
		{
			// Each navigating branch first checks isShow and clears it, so repeated taps before
			// the page reappears are ignored; the category button does nothing because this is the
			// current page.
			if (sender.Equals(btn_Footer_home))
			{
				if(!isShow)
                {
					return;
				}
				isShow = false;
				ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
			}
			else if (sender.Equals(btn_Footer_tip) )
			{
				if(!isShow)
				{
					return;
				}
				isShow = false;
				ViewHelper.OpenPage(ViewHelper.AgentListPage, false, false);
			}
			else if (sender.Equals(btn_Footer_cate))
			{
			}
			else if (sender.Equals(btn_Footer_cart))
			{
				if(!isShow)
                {
					return;
				}
				isShow = false;
				OpenCartPage();
			}
			else if (sender.Equals(btn_Footer_center))
			{
				if(!isShow)
                {
					return;
				}
				isShow = false;
				// Without a login the center button opens the login page instead of the center
				// page.
				if (!LoginClass.IsLogin)
                {
					ViewHelper.OpenPage(ViewHelper.LoginPage, false, false);
                }
                else
                {
					ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
				}
						
				
			}
		}

		public void OpenCartPage()
		{

			// When not logged in, a new login page is opened with this page as JumpPage; isShow is
			// set back to true in both branches.
			if (!LoginClass.IsLogin)
			{
				ViewHelper.OpenPage(new LoginPage
				{ JumpPage = this }, false, false);
				isShow = true;
			}
			else
			{
				ViewHelper.OpenPage(ViewHelper.CartPage, false, false);
				isShow = true;
			}
		}
		public void LoadBrand()
		{
			//品牌尖货
			if (!防止多次加载)
			{
				return;
			}
			防止多次加载 = false;
			GroupedView.IsVisible = true;
			vStack.IsVisible = false;
			Stack_Header.Children.Clear();
			AsyncMsg msg = new AsyncMsg();
			string url = Common.appDomain + "product/GetPinPai";
			msg.Completion += delegate (object senders, string ee)
			{



				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						List<DataList> list = NetHelper.LoadTry<DataList>(senders, "DataList");
						if (!string.IsNullOrEmpty(list.ToString()))
						{
							List<DataList> DataList = new List<DataList>();
							List<Brand> Data1 = new List<Brand>();
							// Items named "pinpai" supply the logo grid; every other item becomes
							// a titled group of text entries below it.
							foreach (var item in list)
							{
								if (item.name == "pinpai")
								{
									foreach (var pp in item.data)
									{
										Data1.Add(pp);
									}
								}
								else
								{
									DataList.Add(item);
								}
							}
							Grid logoGrid = new Grid()
							{
								RowSpacing = 0,
								ColumnSpacing = 2,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand
							};
							// Logos use the same three-column row-by-row placement; each is
							// (ScreenWidth - 130) / 3 wide and tall, so a 400-unit screen gives
							// 90.
							int r = 0, c = 0;
							for (int i = 0; i < Data1.Count; i++)
							{
								TapGestureRecognizer tgr = new TapGestureRecognizer();
								Image image = new Image()
								{
									Source = Data1[i].Logo,
									Aspect = Aspect.AspectFit,
									BindingContext = Data1[i],
									HeightRequest = (App.ScreenWidth - 130) / 3,
									WidthRequest = (App.ScreenWidth - 130) / 3,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									VerticalOptions = LayoutOptions.FillAndExpand,

								};
								image.GestureRecognizers.Add(tgr);

								tgr.Tapped += (object sender, EventArgs e) =>
								{

									// The Brand is read back from the image's BindingContext; a
									// WebSite value opens the shop page with it as StoreID,
									// otherwise Keywords opens a list search with PageSource "P",
									// and a brand with neither does nothing.
									Brand brand = (Brand)((Image)sender).BindingContext;
									if (!string.IsNullOrWhiteSpace(brand.WebSite))
									{
										ViewHelper.OpenPage(new Views.Shop.ShopDetailsPage
										{
											StoreID = brand.WebSite.ToString()
										}, false, false);
									}
									else if (!string.IsNullOrWhiteSpace(brand.Keywords))
									{
										ViewHelper.OpenPage(new CategoryListPage
										{
											SearchName = brand.Keywords.ToString(),
											PageSource = "P"

										}, false, false);
									}

								};
								logoGrid.Children.Add(image, c, r);
								c++;
								if (c > 2)
								{
									c = 0;
									r++;
								}
							}
							Stack_Header.Children.Add(logoGrid);
							StackLayout stack = new StackLayout
							{
								Spacing = 0,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand,
							};
							stack.Padding = new Thickness(15, 20, 0, 0);
							for (int y = 0; y < DataList.Count; y++)
							{
								// Two leading spaces indent each group title within a stack that
								// already has 15 units of left padding.
								Label labeltitle = new Label
								{
									Text = "  " + DataList[y].name,
									TextColor = Color.Black,
									FontAttributes = FontAttributes.Bold,
									FontSize = com.norvirex.mall.Controls.Style.FontSize,
									HeightRequest = 40,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									VerticalOptions = LayoutOptions.Fill,
									VerticalTextAlignment = TextAlignment.Center,

								};
								stack.Children.Add(labeltitle);
								for (int x = 0; x < DataList[y].data.Count; x++)
								{
									Label label = new Label
									{
										Text = DataList[y].data[x].Name,
										FontSize= com.norvirex.mall.Controls.Style.ThreeFontSize,
										TextColor = Color.Black,
										BackgroundColor = Color.Transparent,
										HeightRequest = 30,
										VerticalOptions = LayoutOptions.Fill,
										VerticalTextAlignment = TextAlignment.Center,
										BindingContext = DataList[y].data[x],
									};

									TapGestureRecognizer tgr = new TapGestureRecognizer();
									label.GestureRecognizers.Add(tgr);
									tgr.Tapped += (object sender, EventArgs e) =>
									{
										// Same choice as for logo taps: WebSite first, then
										// Keywords, otherwise no navigation.
										Brand brand = (Brand)((Label)sender).BindingContext;
										if (!string.IsNullOrWhiteSpace(brand.WebSite))
										{
											ViewHelper.OpenPage(new Views.Shop.ShopDetailsPage
											{
												StoreID = brand.WebSite.ToString()
											}, false, false);
										}
										else if (!string.IsNullOrWhiteSpace(brand.Keywords))
										{
											ViewHelper.OpenPage(new Category.CategoryListPage
											{

												PageSource = "P",
												SearchName = brand.Keywords.ToString()

											}, false, false);
										}

									};
									stack.Children.Add(label);


								}
							}
							Stack_Concent.Children.Add(stack);
							Stack_Loading.IsVisible = false;
						}
						else
						{
							// Shows a toast and hides the loading indicator when this branch is
							// taken.
							ihud.Show_Toast("获取数据失败");
							Stack_Loading.IsVisible = false;
						}
					}
					catch
					{

					}
				});
			};
			// On cancellation only the indicator is hidden; the flag stays cleared, so the brand
			// panel is not requested again.
			msg.Cancel += delegate (object errordata, string error)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Stack_Loading.IsVisible = false;
				});
			};

			NetHelper.GetStringByUrl(url, msg);

		}
		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Opens the search result page; the flags passed differ from the other OpenPage calls
			// here in the last argument.
			ViewHelper.OpenPage(new SeaRelustPage
			{

			}, false, true);
		}

        private void Button_Clicked_1(object sender, EventArgs e)
        {
			// Reruns the appearance logic by hand: the network check, the panel switch and, if
			// still needed, the first-level request.
			OnAppearing();
        }
    }
}
