/*
 * Shows a two-column, paged product list whose rows are loaded from the server. LoadData requests
 * one page of 12 products and merges each pair of products into one row object. Rows are appended
 * to ShopData on the main thread. After each page, LoadData starts the next one by calling itself,
 * and it stops after every even page. When the second-to-last row scrolls into view, ItemAppearing
 * starts the next batch. The loading flag allows only one request at a time, and isShow binds
 * ShopData to the list once ShowLoad is set.
 */
using System;
using System.Collections.ObjectModel;
using AsNum.XFControls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.MainView
{
    public partial class MainListView : ContentView
    {
        /// <summary>
        /// Created on first read, so the getter never returns null; assigning through the setter
        /// does not rebind an already bound list.
        /// </summary>
        private ObservableCollection<Product> _ShopData;
        public ObservableCollection<Product> ShopData
        {
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<Product>();
                }
                return _ShopData;
            }

            set
            {
                _ShopData = value;
            }
        }

        /// <summary>
        /// True while a request is running or while isShow is binding; LoadData returns at once
        /// while it is set.
        /// </summary>
        private bool loading;
        public bool ShowLoad;
        iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);
        iStatistical iStatistical = DependencyService.Get<iStatistical>(DependencyFetchTarget.GlobalInstance);

        /// <summary>
        /// Next page to request; it starts at 1 and goes up by one after each page that parses.
        /// </summary>
        public int pageIndex = 1;
        public string LevelCode = string.Empty;
        /// <summary>
        /// Set after an even page to end a batch, and cleared by ItemAppearing so the next batch
        /// can start.
        /// </summary>
        private bool loadNumber;

        public MainListView()
        {
            InitializeComponent();


            list_Data.ItemAppearing += List_Data_ItemAppearing;
            // Clearing the selection keeps rows from staying highlighted and lets the same row be
            // tapped again.
            list_Data.ItemSelected += (sender, e) =>
            {
                list_Data.SelectedItem = null;
            };
        }

        void TapGestureRecognizer_r(Object senders, EventArgs e)
        {
            StackLayout bt = (StackLayout)senders;
            Product product = (Product)bt.BindingContext;
            // The left half is wired here and opens the primary Guid, as the other list pages'
            // rows do. The right half, wired to TapGestureRecognizer_l, opens Guid1.
            ViewHelper.OpenPage((new ProductDetailsPage { ProductGuid = product.Guid.ToString() }), false, false);
        }

        /// <summary>
        /// Opens details for the second product merged into the row, whose id is kept in Guid1.
        /// </summary>
        void TapGestureRecognizer_l(Object senders, EventArgs e)
        {
            StackLayout bt = (StackLayout)senders;
            Product product = (Product)bt.BindingContext;
            ViewHelper.OpenPage((new ProductDetailsPage { ProductGuid = product.Guid1.ToString() }), false, false);
        }

        void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            // Fires only with more than 6 rows, when the second-to-last row appears; with 8 rows,
            // that is the row at index 6.
            if (ShopData.Count > 6 && (e.Item as Product) == ShopData[ShopData.Count - 2])
            {
                loadNumber = false;
                LoadData();
                if (ShowLoad)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = true;
                    });
                }
            }
        }

        void tizaozhuang()
        {

        }
        /// <summary>
        /// 显示数据
        /// </summary>
        public void isShow()
        {


            // Binds only once, because ItemsSource stays non-null afterwards.
            if (ShowLoad)
            {
                if (list_Data.ItemsSource == null)
                {
                    // Stays true until the binding runs on the main thread, so LoadData cannot
                    // start in between.
                    loading = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        list_Data.ItemsSource = ShopData;
                        loading = false;
                    });
                }
            }
        }
        public void LoadData()
        {
            if (loadNumber)
            {
                return;
            }
            if (loading)
            {
                return;
            }
            loading = true;
            AsyncMsg asyncMsg = new AsyncMsg();
            // Sorts by SaleNumber descending and sends the bool as "False"; 12 products make up to
            // 6 rows.
            String url = Common.appDomain + "product/newlist1201/" + LevelCode + "?sorts=SaleNumber&isASC=" + false + "&pageIndex=" + pageIndex + "&pageCount=12";
            asyncMsg.Completion += (senders, ee) =>
            {
                try
                {
                    var data = new System.Collections.Generic.List<Product>();
                    // An error reply ends the chain without advancing pageIndex, so the next batch
                    // asks for the same page again.
                    if (senders.ToString().Contains("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            ihud.Show_Toast("服务端数据错误~");
                        });
                        loading = false;
                        return;
                    }
                    data = NetHelper.LoadTry<Product>(senders, "Data");
                    // An empty page shows the no-products image, but processing and chaining still
                    // continue.
                    if (data.Count == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            img_Noshop.IsVisible = true;
                        });
                    }
                    System.Collections.Generic.List<Product> productList = new System.Collections.Generic.List<Product>();
                    for (int i = 0; i < data.Count; i++)
                    {
                        if (!data[i].WdgradeCashbackP1.HasValue)
                        {
                            data[i].WdgradeCashbackP1 = 0;
                        }
                        // Applies the cashback percent to the price: ShopPrice 100 with
                        // WdgradeCashbackP1 15 gives 100 × 0.85, shown as "¥85.00".
                        data[i].vipMoneny = "¥" + (System.Convert.ToDouble(data[i].ShopPrice) * (1 - System.Convert.ToDouble(data[i].WdgradeCashbackP1) / 100)).ToString("0.00");
                        data[i].ShopPricemoneny = "¥" + data[i].ShopPrice;
                        // Half the screen width less 30, so a 390-wide screen gives 180.
                        data[i].imageH = (App.ScreenWidth - 30) / 2;
                        data[i].State = true;
                        // Even indexes start a row and odd ones fill the previous row's second
                        // slot. Five products give rows 0, 0, 1, 1, 2, and the last row has only
                        // one product.
                        if (i % 2 == 0)
                        {
                            productList.Add(data[i]);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(data[i].Name.ToString()))
                            {
                                // i / 2 is the row created by the even item just before this one.
                                productList[i / 2].vipMoneny1 = data[i].vipMoneny;
                                productList[i / 2].Name1 = data[i].Name;
                                productList[i / 2].Guid1 = data[i].Guid;
                                productList[i / 2].OriginalImage1 = data[i].OriginalImage;
                                productList[i / 2].State1 = true;
                                productList[i / 2].ShopPricemoneny1 = data[i].ShopPricemoneny;
                            }
                            else
                            {
                                productList[i / 2].State1 = false;
                            }

                        }
                    }


                    var Data = new ObservableCollection<Product>(productList);
                    try
                    {
                        // Appended on the main thread because the collection is bound to the list.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            foreach (var item in Data)
                            {
                                ShopData.Add(item);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        NetHelper.SetLog("* 获取数据失败 GetStringByUrl", "," + ex.Message);
                    }
                    // Page 1 carries on to page 2, and page 2 ends the batch, so each batch loads
                    // two pages.
                    if (pageIndex % 2 == 0)
                    {
                        loadNumber = true;
                    }
                    pageIndex += 1;
                    loading = false;
                    // Starts the next page at once unless loadNumber has just been set.
                    LoadData();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                }

                catch
                {
                    // On a parse or processing failure, only the flag is cleared, so pageIndex
                    // stays on the same page.
                    loading = false;
                }

            };

            asyncMsg.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
                loading = false;
            };
            // Sends the request; the handlers above run when it completes or is cancelled.
            NetHelper.GetStringByUrl(url, asyncMsg);
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Scrolls back to the first row, and does nothing when the list is empty.
            if (ShopData.Count > 0)
                list_Data.ScrollTo(ShopData[0], ScrollToPosition.Start, true);
        }


    }
}
