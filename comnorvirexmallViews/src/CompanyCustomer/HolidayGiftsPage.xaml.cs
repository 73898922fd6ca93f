/*
 * Loads the logged-in member's holiday gift groups from a web endpoint and builds the page in
 * code. OnAppearing starts the load only on the first appearance. For each group in the parsed
 * "Data" list, the Completion callback builds a header image and a grid of product images. Each
 * product image has a gray overlay that is shown unless the group's IsShow equals 1. Taps open a
 * detail page only when the member is online and the group's IsShow is 1; otherwise a message
 * panel appears, and Tgr_Tapped hides it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;

namespace com.norvirex.mall.Views.CompanyCustomer
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HolidayGiftsPage : ContentPage
	{
		public HolidayGiftsPage()
		{
			InitializeComponent();
			// On devices that Common.IsIphoneX reports as an iPhone X, the page gets 35 units of
			// top padding and 15 units of bottom padding.
			if(Common.IsIphoneX())
			{
				this.Padding = new Thickness(0,35,0,15);
			}
			NavigationPage.SetHasNavigationBar(this, false);
		}

		void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Only the close image is handled; taps from any other sender do nothing.
			if(sender.Equals(this.img_Close))
			{
				ViewHelper.ClosePage();
			}
		}

		/// <summary>
		/// Without this flag, every return to the page would append another full copy of the groups
		/// to Sctack_Context.
		/// </summary>
		bool isfrist = true;

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if(isfrist)
			{
				loadData();
				isfrist = false;
			}
			// The Label serves only as a binding source, carrying screen-derived sizes in
			// RotationX and RotationY; with a screen width of 360, RotationX is 249.84.
			var layout = new Label();
			layout.RotationX = App.ScreenWidth * 0.694;
			layout.RotationY = App.ScreenHeight * 0.18;
			this.BindingContext = layout;
		}



		private void loadData()
		{
			string weburl = Common.appDomain + "GetHolidayProduct?memloginid=" + LoginClass.Login_MemLoginID;
			AsyncMsg Msg = new AsyncMsg();
			Msg.Completion += (jsonData, jsonEve) =>
			{
				List<Models.CompanyCustomer> list = NetHelper.LoadTry<Models.CompanyCustomer>(jsonData, "Data");
				// For an empty list this adds the placeholder, and the loop below then has nothing
				// to add.
				if (list.Count < 1)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						StackLayout layout = new StackLayout
						{
							Orientation = StackOrientation.Vertical,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							Children = { new Image { HeightRequest = 80, WidthRequest = 50, Source= "icon_NoShopData.png" }, new Label { Text = "抱歉,还没有节日礼包哦", TextColor = Color.FromHex("#9e9e9e"), FontSize=14 } }
						};
						this.Sctack_Context.Children.Add(layout);
					});
				}
				foreach (Models.CompanyCustomer item in list)
				{
					double height = 0;
					double width = 0;
					bool istr = true;
					if(item.IsShow.Equals(1))
					{
						istr = false;
					}
					// Product images are sized by product count; for example, a width of 360 with
					// 2 products gives (360-30)/2 = 165 wide and 119.79 high. Any other count
					// leaves both sizes at 0.
					switch (item.PTable.Count)
					{
						case 1:
							height = App.ScreenWidth * 0.55;
							width = App.ScreenWidth;
							break;
						case 2:
							width = (App.ScreenWidth - 30) / 2;
							height = width * 0.726;
							break;
						case 3:
							width = (App.ScreenWidth - 40) / 3;
							height = width * 1.10;
							break;
					}
					int i = 0;
					int j = 0;
					Grid grid = new Grid
					{
						RowSpacing = 10,
						Margin = new Thickness(10, 0, 10, 0)
					};
					// A group with no products shows the placeholder in the grid's first cell.
					if (item.PTable.Count < 1)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							StackLayout layout = new StackLayout
							{
								Orientation = StackOrientation.Vertical,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								VerticalOptions = LayoutOptions.CenterAndExpand,
								Children = { new Image { HeightRequest = 80, WidthRequest = 50, Source = "icon_NoShopData.png" }, new Label { Text = "抱歉,还没有节日礼包哦", TextColor = Color.FromHex("#9e9e9e"), FontSize = 14 } }
							};
							grid.Children.Add(layout, 0, 0);
						});
					}
					else
					{
						for (int n = 0; n < item.PTable.Count; n++)
						{
							TapGestureRecognizer tgr = new TapGestureRecognizer();
							TapGestureRecognizer tgr2 = new TapGestureRecognizer();
							Image mgs = new Image
							{
								Source = item.PTable[n].ImagePath,
								HeightRequest = height,
								WidthRequest = width,
								Aspect = Aspect.Fill,
								BindingContext = item.PTable[n],
								ClassId = item.IsShow.ToString(),
								StyleId = item.ShowMsg,
								AutomationId = item.HoliDay
							
							};
							mgs.GestureRecognizers.Add(tgr);
							tgr.Tapped += (sender, e) =>
							{
								try
								{
									// The handler reads the product, the group flag, the message
									// and the holiday back from the tapped image's own properties,
									// not from loop variables.
									Image img = sender as Image;
									HolidayGiftscs data = img.BindingContext as HolidayGiftscs;
									// A member who is not online (IsLine is not "1") sees the
									// group's message instead of the detail page.
									if (!LoginClass.IsLine.Equals("1"))
									{
										this.Stack_UpDataBlank.IsVisible = true;
										this.Stack_UpData.IsVisible = true;
										lbl_text.Text = img.StyleId;
										return;
									}
									if (!img.ClassId.Equals("1"))
									{
										this.Stack_UpDataBlank.IsVisible = true;
										this.Stack_UpData.IsVisible = true;
										lbl_text.Text = img.StyleId;
										return;
									}
									if (!string.IsNullOrEmpty(data.ProductGuid))
									{
										if (!data.ProductGuid.Equals(Guid.Empty.ToString()))
										{
											ViewHelper.OpenPage(new HolidayGiftsDetilPage()
											{
												guid = data.ProductGuid,
												Holiday = img.AutomationId
											});
										}
									}
								}
								catch { }
								;
							};
							// The overlay shares the image's grid cell, so while it is visible it
							// covers the image and catches taps.
							StackLayout lays = new StackLayout
							{
								IsVisible = istr,
								HeightRequest = height,
								WidthRequest = width,
								BackgroundColor = Color.Gray,
								Opacity = 0.5,
								BindingContext = item,
								ClassId = item.IsShow.ToString(),
								StyleId = item.ShowMsg
							};
							lays.GestureRecognizers.Add(tgr2);
							tgr2.Tapped += (sender,e) =>
							{
								try
								{
									StackLayout lay = sender as StackLayout;
									if (!LoginClass.IsLine.Equals("1"))
									{
										this.Stack_UpDataBlank.IsVisible = true;
										this.Stack_UpData.IsVisible = true;
										lbl_text.Text = lay.StyleId;
										return;
									}
									// When the member is online and the group is enabled, tapping
									// the overlay does nothing.
									if (!lay.ClassId.Equals("1"))
									{
										this.Stack_UpDataBlank.IsVisible = true;
										this.Stack_UpData.IsVisible = true;
										lbl_text.Text = lay.StyleId;
									}
								}
								catch { }
							};
							// Products are placed at column j, row i; with at most three products,
							// every product lands in row 0.
							grid.Children.Add(mgs, j, i);
							grid.Children.Add(lays, j, i);
							if (j > 2)
							{
								i++;
								j = 0;
							}
							j++;
						}
					}
					StackLayout stack = new StackLayout
					{
						Spacing = 10,
						Children = { new Image { Source = item.ImagePath, Aspect = Aspect.Fill, HeightRequest = App.ScreenWidth * 0.11, HorizontalOptions = LayoutOptions.FillAndExpand }, grid }
					};
					// The callback may run off the UI thread, so the stack is added through the
					// main thread.
					Device.BeginInvokeOnMainThread(() =>
					{
						Sctack_Context.Children.Add(stack);
					});
				}

			};
			Msg.Cancel += (jsonError, jsonMessage) =>
			{
			};
			// The request starts here, and Completion builds the page later when the response
			// arrives.
			NetHelper.GetStringByUrl(weburl, Msg);

		}

		void Tgr_Tapped(object sender, EventArgs e)
		{
			// Hides the message panel and its backdrop, which the tap handlers showed.
			this.Stack_UpData.IsVisible = false;
			this.Stack_UpDataBlank.IsVisible = false;
		}
	}
}
