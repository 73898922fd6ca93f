/*
 * Shows a paged two-column list of VIP products from the member ProductList endpoint, with a
 * search box, a back-to-top control and a slide-up share panel for WeChat and QQ. OnAppearing
 * starts the first fetch through VipData, and List_vip_ItemAppearing asks for further pages as the
 * user scrolls near the end. The loading flag and the page index are shared by these calls, so
 * only one request runs at a time and pages advance in order. Each response is folded into rows of
 * two products and appended to ShopData, which becomes the list's ItemsSource, while Tap_Tapped
 * handles taps on the fixed controls by checking the sender.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.Category
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VipListPage : ContentPage
    {
        /// <summary>
        /// Set while a page request is in flight, and VipData returns early while it is true. The
        /// completion, empty, error, exception and cancel paths all clear it so a later scroll can
        /// request again.
        /// </summary>
        private bool loading = false;
        /// <summary>
        /// Created lazily by the getter so ShopData is never null, because ItemAppearing reads
        /// Count and indexes into it before any data arrives.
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
        iHUD ihud = DependencyService.Get<iHUD>();
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// The share link carries the logged-in member's id as the CommendPeople query value and is
        /// built once, when the page is created.
        /// </summary>
        private string Shareurl = Common.wfxDomain + "VipProductList.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
        private string title = "乐购坊会员专区";
        private string content = "乐购坊vip会员专区 每件商品都比宝猫便宜25%以上 有的便宜了60% 吓死我了！";
        private string 分享图片 = "http://shop.example/images/footVipIcon.png";
        /// <summary>
        /// Cleared on iOS in OnAppearing, and while it is false the QQ friend and QQ space taps
        /// show a toast instead of sharing.
        /// </summary>
        private bool QQState = true;
        /// <summary>
        /// Next page number to request, starting at 1. It advances only after a non-empty page has
        /// been processed, so a failed, empty or cancelled page is requested again next time.
        /// </summary>
        private int index = 1;

        /// <summary>
        /// One recognizer is shared by all the fixed tappable controls, so Tap_Tapped must compare
        /// the sender with each control to tell which one was hit.
        /// </summary>
        private TapGestureRecognizer tap = new TapGestureRecognizer();

        public VipListPage()
        {

            InitializeComponent();
            // Adds 35 of top padding and 15 of bottom padding only when Common.IsIphoneX reports
            // true.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, (double)35, 0, (double)15);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            img_vipsearch.GestureRecognizers.Add(tap);
            lbl_fengxian.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
            Stack_HY.GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);
        }

        private async void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(img_vipsearch))
            {
                // Empty or whitespace-only search text shows a toast and opens nothing; other text
                // opens CategoryListPage with the "vip" source.
                if (string.IsNullOrWhiteSpace(ety_Searname.Text))
                {
                    ihud.Show_Toast("亲，请输入搜索内容哦");
                    return;
                }
                ViewHelper.OpenPage(new CategoryListPage() { PageSource = "vip", SearchName = ety_Searname.Text });
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // Drops the panel 200 units down, shows the dark overlay, then awaits the slide
                // back to its resting place before marking the panel visible.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                // The overlay and the close image both hide the overlay at once, then await the
                // panel sliding 200 units down before hiding it.
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(Stack_WXF))
            {
                // Both WeChat taps share the same page, and only the target argument differs:
                // "Chat" here and "Friends" for Stack_WXQ.
                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            else if (sender.Equals(Stack_HY))
            {
                // When QQState is false the toast is queued on the main thread and iqq is not
                // called.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                        return;
                    });
                }
                else
                {
                    iqq.QQShare(Shareurl, title, content, 分享图片, "hy");
                }
            }
            else if (sender.Equals(Stack_KJ))
            {
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                        return;
                    });
                }
                else
                {
                    iqq.QQShare(Shareurl, title, content, 分享图片, "kj");
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On iOS the QQ options are disabled and their labels greyed. The change is queued on
            // the main thread, so QQState may still be true when this method returns.
            if (Device.RuntimePlatform.ToString() == Device.iOS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QQState = false;
                    lbl_HY.TextColor = Color.FromHex("#9a999a");
                    lbl_KJ.TextColor = Color.FromHex("#9a999a");
                    return;
                });
            }

            // Runs on every appearance, and because loading and index persist, coming back to the
            // page appends the next page instead of reloading the first.
            VipData();
            // Header sizes scale with screen width: on a 375-wide screen the top grid and image
            // get 225 and the VIP grid gets 75.
            Grid_top.HeightRequest = App.ScreenWidth * 0.6;
            img_top.HeightRequest = App.ScreenWidth * 0.6;
            grid_vip.HeightRequest = App.ScreenWidth * 0.2;
            List_vip.ItemAppearing += List_vip_ItemAppearing;

        }

        /// <summary>
        /// Paging works by rows. Each 18-product page adds 9 rows, so after the first page Count is
        /// 9, and showing row 6 (Count − 3) requests page 2. With 8 rows or fewer, no further page
        /// is requested from here.
        /// </summary>
        void List_vip_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (ShopData.Count > 8 && e.Item as Product == ShopData[ShopData.Count - 3])
            {
                VipData();
            };
            // Shows the back-to-top label once row index 4 appears while more than 6 rows are
            // loaded; this handler never hides it.
            if (ShopData.Count > 6 && (Product)e.Item == ShopData[4])
            {
                lbl_top.IsVisible = true;
            }
        }

        /// <summary>
        /// Requests page index with 18 items sorted by ModifyTime, newest first. The reply arrives
        /// through the Completion or Cancel handler attached to the AsyncMsg.
        /// </summary>
        public void VipData()
        {
            if (loading)
            {
                return;
            }
            loading = true;
            AsyncMsg TempModelsMsg = new AsyncMsg();
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
                return;
            });
            string AppURl = Common.appDomain + "member/ProductList/?name=&pageIndex=" + index + "&pageCount=18&sorts=ModifyTime&isASC=false";
            TempModelsMsg.Completion += delegate (object senders, string ee) {
                try
                {
                    List<Product> Temp_ProductListModels = new List<Product>();
                    // A response whose text contains "error" counts as a server failure: the
                    // spinner is hidden, a toast is shown and index stays unchanged.
                    if (senders.ToString().Contains("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            ihud.Show_Toast("服务端数据错误~");
                            return;
                        });
                        loading = false;
                        return;
                    }

                    // Parses the product array found under the "Data" key of the response.
                    Temp_ProductListModels = NetHelper.LoadTry<Product>(senders, "Data");

                    // On an empty page, loading is cleared but index is not advanced. The UI is
                    // touched only when ViewHelper.mainview is visible.
                    if (Temp_ProductListModels.Count == 0)
                    {
                        if (ViewHelper.mainview.IsVisible)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Loading.IsVisible = false;
                                img_Noshop.IsVisible = false;
                                return;
                            });

                        }
                        loading = false;
                        return;
                    }
                    // Folds the flat list into rows of two: an even position starts a row, and an
                    // odd position fills that row's "1" fields. With six products, items 0, 2 and
                    // 4 become rows 0, 1 and 2, and item 3 fills Jsons[3 / 2] = Jsons[1]. For an
                    // odd i, Jsons[i / 2] always exists because the even item before it was
                    // already added.
                    List<Product> Jsons = new List<Product>();
                    for (int i = 0; i < Temp_ProductListModels.Count; i++)
                    {
                        // A missing cashback percentage is treated as 0, so the VIP price equals
                        // the shop price.
                        if (Temp_ProductListModels[i].WdgradeCashbackP1 == null)
                        {
                            Temp_ProductListModels[i].WdgradeCashbackP1 = 0;
                        }
                        // The VIP price is ShopPrice reduced by WdgradeCashbackP1 percent, shown
                        // with two decimals: a price of 100 with cashback 30 gives 100 × (1 − 0.3)
                        // = "¥70.00".
                        Temp_ProductListModels[i].vipMoneny = "¥" + (Convert.ToDouble(Temp_ProductListModels[i].ShopPrice) * (1 - (Convert.ToDouble(Temp_ProductListModels[i].WdgradeCashbackP1) / 100))).ToString("0.00");
                        Temp_ProductListModels[i].ShopPricemoneny = "¥" + Temp_ProductListModels[i].ShopPrice;
                        // Each image height is half of the screen width minus 30: on a 375-wide
                        // screen, (375 − 30) / 2 = 172.5.
                        Temp_ProductListModels[i].imageH = (App.ScreenWidth - 30) / 2;
                        Temp_ProductListModels[i].State = true;
                        if (i % 2 == 0)
                        {
                            Jsons.Add(Temp_ProductListModels[i]);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Temp_ProductListModels[i].Name.ToString()))
                            {
                                Jsons[i / 2].vipMoneny1 = Temp_ProductListModels[i].vipMoneny;
                                Jsons[i / 2].Name1 = Temp_ProductListModels[i].Name;
                                Jsons[i / 2].Guid1 = Temp_ProductListModels[i].Guid;
                                Jsons[i / 2].OriginalImage1 = Temp_ProductListModels[i].OriginalImage;
                                Jsons[i / 2].State1 = true;
                                Jsons[i / 2].ShopPricemoneny1 = Temp_ProductListModels[i].ShopPricemoneny;
                            }
                            else
                            {
                                // When the second product has an empty name, only State1 is set
                                // false, and that row's "1" fields stay unset.
                                Jsons[i / 2].State1 = false;
                            }
                        }
                    }
                    // Each row is appended in its own queued main-thread callback, and ItemsSource
                    // is set to the same ShopData each time. The callbacks are queued in row
                    // order.
                    foreach (var item in new ObservableCollection<Product>(Jsons))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShopData.Add(item);
                            List_vip.ItemsSource = ShopData;
                            return;
                        });

                    }
                    // index and loading are updated on the current thread, possibly before the
                    // queued appends have run.
                    index++;
                    loading = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        return;
                    });
                }
                catch (Exception)
                {
                    // Any exception while parsing or folding clears loading and shows a toast, and
                    // index stays unchanged.
                    loading = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("数据获取失败");
                        return;
                    });
                }

            };
            // On network failure the spinner is hidden, a toast is shown, the HUD is dismissed and
            // loading is cleared, so a later scroll retries the same page.
            TempModelsMsg.Cancel += delegate (object obj, string ee) {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    ihud.Show_Toast("网络访问失败。请稍候重试");
                    ihud.Dismiss();
                    return;
                });
                loading = false;
                return;
            };
            // Starts the request, and its result reaches the page only through the two handlers
            // above.
            NetHelper.GetStringByUrl(AppURl, TempModelsMsg);
        }

        void TapGestureRecognizer_r(object senders, EventArgs e)
        {
            // The sender's BindingContext is a row Product, and this handler opens the details of
            // the row's own product, using Guid.
            Product product = (Product)((StackLayout)senders).BindingContext;
            ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = product.Guid.ToString() });
        }

        void TapGestureRecognizer_l(object senders, EventArgs e)
        {
            // Opens the details of the product folded into the row's second slot, using Guid1.
            Product product = (Product)((StackLayout)senders).BindingContext;
            ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = product.Guid1.ToString() });
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Scrolls back to the first row with animation, but only when more than 6 rows are
            // loaded, the same threshold that shows lbl_top.
            if (ShopData.Count > 6)
            {
                List_vip.ScrollTo(ShopData[0], ScrollToPosition.Start, true);
            }
        }
    }
}
