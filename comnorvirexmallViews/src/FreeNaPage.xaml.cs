/*
 * Shows a paged list of free-take products, each with a progress bar width, a button label and a
 * per-second countdown. When the network check passes, OnAppearing calls FreeNumber, which stores
 * the member's team count in `number` and then calls LoadFreeData for the current page; further
 * pages of 20 load as the list scrolls. Each load labels its products using `number`, appends them
 * to ShopData, rebinds the list, advances pageIndex and restarts every countdown through
 * CountDown. The running timers share the `State` flag and `countDownGeneration`. Navigating away
 * clears State, and OnAppearing sets it again.
 */
using System;
using System.Collections.Generic;
using AsNum.XFControls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.ImagePage;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace com.norvirex.mall.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FreeNaPage : ContentPage
	{
		/// <summary>
		/// Team count from FreeNumber. Because it is a double, the division in LoadFreeData keeps
		/// the fraction: 3 of 5 gives 60.
		/// </summary>
		private double number;
		TapGestureRecognizer tgr = new TapGestureRecognizer();
		/// <summary>
		/// Next page to request. It is only incremented after a page with at least one product, so
		/// after two full pages it is 3 and ShopData holds 40 items.
		/// </summary>
		private int pageIndex = 1;
		/// <summary>
		/// Checked by every countdown timer on each tick. False makes all running timers stop at
		/// their next tick.
		/// </summary>
		private bool State = true;
		private DateTime start_time = DateTime.Now;
		/// <summary>
		/// Incremented by each CountDown call, so only timers created by the latest call keep
		/// running.
		/// </summary>
		private int countDownGeneration = 0;
		private iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);

		public FreeNaPage()
		{
			InitializeComponent();
			if (Common.IsIphoneX())
			{
				this.Padding = new Thickness(0, 35, 0, 15);
			}
			// One recognizer serves three images, and Tgr_Tapped tells them apart by sender.
			tgr.Tapped += Tgr_Tapped;

			NavigationPage.SetHasNavigationBar(this, false);
			img_Close.GestureRecognizers.Add(tgr);
			img_closeimg.GestureRecognizers.Add(tgr);
			img_TopImg.GestureRecognizers.Add(tgr);

			list_Data.ItemAppearing += List_Data_ItemAppearing;
			list_Data.ItemSelected += (sender, e) =>
			{
				// Clearing the selection keeps a tapped row from staying highlighted.
				this.list_Data.SelectedItem = null;
			};
		}

        private void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			// Paging continues while every loaded page was full (20 items each); the request fires
			// when the second-to-last item scrolls into view.
			if (ShopData.Count > 0 && ShopData.Count == (pageIndex - 1) * 20 && e.Item as FreeNaProduct == ShopData[ShopData.Count - 2])
			{
                // The count must be a multiple of 20 and at least 20, so index Count-2 always
                // exists. After the first full page, pageIndex is 2 and 20 == 20, so the load
                // fires at index 18. A short page of 15 ends paging because 15 ≠ 20.
                LoadFreeData();
			}
		}

		private List<FreeNaProduct> _dataList;
		/// <summary>
		/// Creates the list on first read, so callers never get null unless null is assigned.
		/// </summary>
		public List<FreeNaProduct> ShopData
		{
			get
			{
				if (_dataList == null)
				{
					_dataList = new List<FreeNaProduct>();
				}
				return _dataList;
			}
			set
			{
				_dataList = value;
			}
		}



		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Without a network, only the placeholder is shown. Button_Clicked_1 retries by
			// calling this method again.
			if (Common.isNetwork())
			{
				Stack_list.IsVisible = true;
				Stack_NoNetwork.IsVisible = false;
				// Starts the load chain: the team count is fetched first, and the products load
				// only after it arrives.
				FreeNumber();
                img_TopImg.Source = Common.wfxDomain + "Active/freeTake/images/freeTakeBanner.png";
				// Sizes the banner's height in proportion to the screen width (0.47 of it).
				img_TopImg.HeightRequest = App.ScreenWidth * 0.47;
                // Re-enables ticking, but new timers only appear once a later CountDown call
                // creates them.
                State = true;
			}
			else
			{
				Stack_list.IsVisible = false;
				Stack_NoNetwork.IsVisible = true;
			}

		}

		void Tgr_Tapped(object sender, EventArgs e)
		{
			// State is cleared before the page closes so pending timers stop.
			if (sender.Equals(img_Close))
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					State = false;
				    ViewHelper.ClosePage();
			    });
			}
			else if (sender.Equals(img_TopImg))
			{
                // The banner opens an overlay, and img_closeimg hides it again.
                Device.BeginInvokeOnMainThread(() =>
				{
					st_black.IsVisible = true;
					st_Daili.IsVisible = true;
					img_closeimg.IsVisible = true;
			    });
			}
			else if (sender.Equals(img_closeimg))
			{
				st_black.IsVisible = false;
				st_Daili.IsVisible = false;
				img_closeimg.IsVisible = false;
			}
		}

		private void FreeNaPage_Disappearing(object seender, EventArgs e)
		{
		}

		private void FreeNumber()
		{
			AsyncMsg m = new AsyncMsg();
			var url = Common.appDomain + "FreenaProduct/MyTeamCount20171018?memloginid=" + LoginClass.Login_MemLoginID;
			m.Completion += (senders, e) =>
			{
				JObject obj = NetHelper.LoadTryTwo(senders.ToString());
				if (!string.IsNullOrEmpty(obj.ToString()) && !string.IsNullOrEmpty(obj["Data"].ToString()))
				{
					// Products depend on `number`, so they are requested only after it is set. If
					// Data is empty, `number` becomes 0 and no product load starts.
					number = Convert.ToInt32(obj["Data"].ToString());
                    LoadFreeData();
				}
				else
				{
					number = 0;
				}

			};
			NetHelper.GetStringByUrl(url, m);
		}
		private void LoadFreeData()
		{
            AsyncMsg m = new AsyncMsg();
            var url = Common.appDomain + "FreenaProduct/FreenaProduct20171018?pageIndex=" + pageIndex + "&pageCount=20";
            m.Completion += (senders, e) =>
            {
                var da = NetHelper.LoadTry<FreeNaProduct>(senders.ToString(), "Data");
                //加载不出来数据的时候
                if (da.Equals(""))
                {
                    Label lb = new Label()
                    {
                        Text = "抱歉，没有相关商品",
                        TextColor = Color.Red,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    this.Stack_list.Children.Add(lb);
                    return;
                }
                //说明集齐商品了
                if (da.Count.Equals(0))
                {
                    // An empty page shows a toast and leaves pageIndex as it is, so paging stops
                    // there.
                    ihud.Show_Toast("抱歉，没有更过商品了");
                    return;
                }
                var temp = new List<FreeNaProduct>(da);
                foreach (var item in temp)
                {
                    item.FreeNumber = item.Number.ToString() + "人助力可拿";
                    // The progress width is capped at 100. With a count of 8 and a threshold of 5
                    // it would be 160, so 100 is used; with 2 of 5 it is 40.
                    if (number / item.Number * 100 > 100)
                    {
                        item.width = 100;
                    }
                    else
                    {
                        item.width = number / item.Number * 100;
                    }
                    item.ShopPriceData = "¥" + item.ShopPrice.ToString();
                    // Button_Clicked chooses the next page by comparing against these exact
                    // labels.
                    if (number < item.Number)
                    {
                        item.BtnName = "免费拿";
                    }
                    else
                    {
                        item.BtnName = "立即领取";
                    }
                    ShopData.Add(item);
                }
                // The list is bound on the first page; a List does not raise change notifications,
                // so later pages rebind a copy of it.
                if (pageIndex.Equals(1))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        list_Data.ItemsSource = ShopData;
                    });
                }
                else
                {
                    var snapshot = new List<FreeNaProduct>(ShopData);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        list_Data.ItemsSource = snapshot;
                    });
                }
                // The page number advances before every product's countdown restarts, including
                // products from earlier pages.
                pageIndex++;
                CountDown();
            };
            NetHelper.GetStringByUrl(url, m);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
        /// <summary>
        /// 倒计时
        /// </summary>
		private void CountDown()
		{
            int generation = ++countDownGeneration;
            start_time = DateTime.Now;
            try
            {
                foreach (var product in ShopData)
                {
                    // Remaining time is measured from this call, so a later page load does not
                    // start its countdown from a stale value.
                    var t = product.EndTime.Subtract(start_time);
                    // Converting to int rounds to the nearest second. A product that has already
                    // ended gives a negative value.
                    var totalseconds = Convert.ToInt32(t.TotalSeconds);
                    // One timer is started per product on every page load; timers from an earlier
                    // call stop on their next tick because the generation has moved on.
                    Device.StartTimer(TimeSpan.FromSeconds(1),() =>
                    {
                        if (State && generation == countDownGeneration)
                        {
                            int D, H, M, S;
                            // Example: 90061 becomes 90060, so D=1, dh=3660, H=1, mh=60, M=1, S=0,
                            // and the display reads 01, 01, 01, 00.
                            totalseconds = totalseconds - 1;
                            D = totalseconds / 86400;
                            int dh = totalseconds % 86400;
                            H = dh / 3600;
                            int mh = dh % 3600;
                            M = mh / 60;
                            S = mh % 60;
                            // Values below 10 get a leading zero. 100 or more days shows three
                            // digits.
                            product.Timed = D < 10 ? "0" + D : D.ToString();
                            product.Timeh = H < 10 ? "0" + H : H.ToString();
                            product.Timem = M < 10 ? "0" + M : M.ToString();
                            product.Times = S < 10 ? "0" + S : S.ToString();
                        // The timer repeats while time remains. It stops at zero after showing 00.
                        return totalseconds > 0;
                        }
                        // Stops a timer whose page was left or whose generation was replaced.
                        return false;
                    });
                }
            }
            catch (Exception ex)
            {
                ihud.Show_Toast("错误"+ex.Message);
            }
		}

        /// <summary>
        /// 免费拿
        /// </summary>
		private void Button_Clicked(object sender, EventArgs e)
		{
			if (LoginClass.IsLogin)
			{
				// The button's BindingContext is the product of its row.
				var temp = (FreeNaProduct)((Button)sender).BindingContext;
				//免费拿跳转的页面
				if (temp.BtnName.Equals("免费拿"))
				{
					// State is cleared before navigating so the countdown timers stop.
					State = false;
					Device.BeginInvokeOnMainThread(() =>
					{
						ViewHelper.OpenPage(new FreeimagePage()
						{
						    GuidData = temp.ProductGuid,
							imgData = temp.ProductName,
							imgurl = temp.ProductImg,
							type = "Free"
                        }, false, false);
                    });
				}
				else
				{
					//加载地址信息
					State = false;
					Device.BeginInvokeOnMainThread(() =>
					{
					    ViewHelper.OpenPage(new OperationPage()
						{
							OperationType = "Free",
							GuidData = temp.ProductGuid,
							imgData = temp.ProductName,
							imgurl = temp.ProductImg
						}, false, false);
				    });
				}
			}
			else
			{
				State = false;
				Device.BeginInvokeOnMainThread(() =>
				{
				    // A user who is not logged in goes to login, with this page passed as
				    // JumpPage.
				    ViewHelper.OpenPage(new LoginPage() { JumpPage = this }, false, false);
			    });
			}

		}

		void StackTapGestureRecognizerTapped(object sender, EventArgs e)
		{
			// The tapped label's ClassId is passed on as the web source to open.
			var data = (Label)sender;
			Device.BeginInvokeOnMainThread(() =>
			{
				ViewHelper.OpenPage(new ActivityPage() { WebSource = data.ClassId }, false, false);
			});
		}

        /// <summary>
        /// 无网络请求
        /// </summary>
		private void Button_Clicked_1(object sender, EventArgs e)
		{
			// Retries by repeating the whole appearance logic, network check included.
			OnAppearing();
		}
	}
}
