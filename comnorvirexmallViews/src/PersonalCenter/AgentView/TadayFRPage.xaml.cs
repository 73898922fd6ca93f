/*
 * Lists the agent's orders for today page by page, 20 per request, and shows today's total
 * earnings. LoadMyOrder fetches the page given by PageIndex, formats each DaiLiOrder for display
 * and appends it to ShopData, which backs the list view. When the last loaded row appears, the
 * next page is requested. The isLoading flag, cleared in the completion's finally block or on
 * cancel, keeps only one request in flight. PageIndex advances only after a non-empty page, so an
 * empty reply just shows a toast and leaves the index where it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PersonalCenter.AgentView
{
    public partial class TadayFRPage : ContentPage
    {
        /// <summary>
        /// Created lazily so the first page's appends have a collection to go into.
        /// </summary>
        ObservableCollection<DaiLiOrder> _ShopData;
        private ObservableCollection<DaiLiOrder> ShopData
        {
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<DaiLiOrder>();
                }
                return _ShopData;
            }
            set
            {
                _ShopData = value;
            }
        }
        public TadayFRPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                Thickness tk = new Thickness();
                tk.Left = 0;
                tk.Right = 0;
                tk.Top = 35;
                tk.Bottom = 15;
                this.Padding = tk;
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            listView.ItemSelected += (sender, e) =>
            {
                listView.SelectedItem = null;
            };
            listView.ItemAppearing += ListView_ItemAppearing;
        }

        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // The item is compared by reference with the final row, so reaching the bottom of the
            // list requests the next page.
            if (e.Item as DaiLiOrder == ShopData.Last())
            {
                LoadMyOrder();
            }
        }

        private void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        iHUD ihud = DependencyService.Get<iHUD>();
        TapGestureRecognizer tap = new TapGestureRecognizer();
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadMyOrder();
            // Resets the earnings label each time the page appears; a loaded page then overwrites
            // it with the server's money value.
            Device.BeginInvokeOnMainThread(() =>
            {
                lbl_TadayFR.Text = "¥0";
            });
        }
        /// <summary>
        /// One-based page number sent to the server.
        /// </summary>
        int PageIndex = 1;
        bool isLoading = false;
        void LoadMyOrder()
        {
            // A second call while a request is running returns at once, so scrolling cannot stack
            // duplicate page requests.
            if (isLoading)
            {
                return;
            }
            isLoading = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("加载中，请稍候...");
            });
            AsyncMsg am = new AsyncMsg();
            string url = Common.appDomain + "daili/tadayorder/?memloginid=" + LoginClass.Login_MemLoginID + "&pageIndex=" + PageIndex + "&pageCount=20";
            am.Completion += (Result, ee) =>
            {
                try
                {
                // The same response text is parsed twice, once as an object for the money field
                // and once for the Data order array.
                JObject jObj = NetHelper.LoadTryTwo(Result.ToString());
                List<DaiLiOrder> lst = NetHelper.LoadTry<DaiLiOrder>(Result, "Data");
                if (lst.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (string.IsNullOrEmpty(jObj["money"].ToString()))
                        {
                            lbl_TadayFR.Text = "¥0";
                        }
                        else
                        {
                            lbl_TadayFR.Text = jObj["money"].ToString();
                        }
                    });
                    // Orders are sorted newest payment first within this page only, and earlier
                    // pages keep their place above.
                    lst = lst.OrderByDescending(i => i.Paytime).ToList();
                    foreach (DaiLiOrder list in lst)
                    {
                        list.TimeData = list.Paytime.ToString("yyyy/MM/dd");
                        list.OrderPrice = "¥" + list.OrderPrice;
                        list.FlPrice = "收益：¥" + list.FlPrice;
                        // Paths without a .com/ or .cn/ segment count as relative and get the shop
                        // host prefixed. In both branches ~ and any size suffix are stripped and
                        // the 100x100 name appended, so ~/p/a300x300.jpg becomes /p/a100x100.jpg
                        // before any prefix.
                        if (!list.ProductPic.Contains(".com/") && !list.ProductPic.Contains(".cn/"))
                        {
                            list.ProductPic = "http://www.shop.example/" + list.ProductPic.Replace("~", "").Replace("300x300.jpg", "").Replace("100x100.jpg", "") + "100x100.jpg";
                        }
                        else
                        {
                            list.ProductPic = list.ProductPic.Replace("~", "").Replace("300x300.jpg", "").Replace("100x100.jpg", "") + "100x100.jpg";
                        }
                        // Row height is the screen width divided by 3.5, so a width of 350 gives
                        // 100.
                        list.height = App.ScreenWidth / 3.5;
                        // Status 4 to 6 shows as refunded in red, 3 or 7 as completed, and any
                        // other status as paid, both in green.
                        if (list.OrderStatus > 3 && list.OrderStatus < 7)
                        {
                            list.OrderStatu = "已退款";
                            list.bcolor = Color.Red;
                        }
                        else if(list.OrderStatus.Equals(3) || list.OrderStatus.Equals(7))
                        {
                            list.OrderStatu = "已完成";
                            list.bcolor = Color.Green;
                        }
                        else
                        {
                            list.OrderStatu = "已付款";
                            list.bcolor = Color.Green;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Each add is queued to the main thread, and the ItemsSource
                            // assignment below is queued after them, so the rows arrive in sorted
                            // order.
                            ShopData.Add(list);
                        });
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listView.ItemsSource = ShopData;
                    });
                    PageIndex++;
                }
                else {
                    // An empty first page means there are no orders at all, while an empty later
                    // page means the end of the list.
                    if (PageIndex.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉,您暂时还没有相关订单哦。");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉,没有更多订单咯！");
                        });
                    }
                }
                }
                finally
                {
                    isLoading = false;
                }
            };
            // On failure the flag is released so a later appearance or scroll can retry.
            am.Cancel += (ErrorData, Error) =>
            {
                isLoading = false;
            };
            NetHelper.GetStringByUrl(url, am);
        }
    }
}
