/*
 * Shows a paged, two-column product list and a share panel. OnAppearing calls LoadData, which
 * builds a request URL from PageSource, LevelCode and bewrite and fetches 20 items per page
 * through NetHelper. Its callback pairs the products into rows and, on the UI thread, either
 * replaces or appends to ShopData. List_Data_ItemAppearing calls LoadData again as the user nears
 * the end of the list. The pageIndex, loading and locker fields carry the paging state between
 * these calls. One shared TapGestureRecognizer drives closing the page, a blank overlay and the
 * share panel.
 */
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Controls;
using System.Collections.ObjectModel;

namespace com.norvirex.mall.Views.Category
{
    public partial class AgentListPage : ContentPage
    {
        /// <summary>
        /// Backing field for ShopData; the getter creates it on first use, so reads of ShopData
        /// never return null.
        /// </summary>
        ObservableCollection<Product> _ShopData;
        private ObservableCollection<Product> ShopData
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
        /// Platform services resolved once per page through DependencyService; the iWX and iQQ
        /// instances receive the share calls below.
        /// </summary>
        iStatistical iStatistical = DependencyService.Get<iStatistical>();//统计
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Cleared in OnAppearing on iOS; while false, the two share targets handled by iqq show a
        /// toast instead of sharing.
        /// </summary>
        bool QQState = true;
        iHUD ihud = DependencyService.Get<iHUD>(); //提示弹出框
        /// <summary>
        /// PageSource, bewrite and LevelCode feed the request and share URLs, so they must be set
        /// before the page first appears. PageSource selects the URL format: "GPS" or "WH".
        /// </summary>
        public string PageSource = string.Empty;
        public string bewrite = string.Empty;
        public string LevelCode = string.Empty;
        /// <summary>
        /// Next page to request, starting at 1. It advances only after a page returns at least one
        /// product. Page 1 also decides between replacing and appending the list, and whether the
        /// header image is set.
        /// </summary>
        private int pageIndex = 1;
        private bool locker = true;
        /// <summary>
        /// True while a request is in flight, so that overlapping scroll events don't fetch the
        /// same page twice.
        /// </summary>
        bool loading;
        string 分享图片 = "http://app.shop.example/ImgUpload/applogo.png";
        /// <summary>
        /// Shareurl, title and content are filled in by LoadData and read by the share branches of
        /// Tgr_Tapped.
        /// </summary>
        string Shareurl = string.Empty;
        string title = string.Empty;
        string content = string.Empty;
        /// <summary>
        /// One recognizer is shared by nine views; Tgr_Tapped tells them apart by comparing the
        /// sender.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
        public AgentListPage()
        {
            InitializeComponent();
            // Adds top and bottom padding on devices where Common.IsIphoneX reports true, keeping
            // content clear of the screen edges since the navigation bar is hidden.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            // Clears the selection right away so a row never stays highlighted. Taps on products
            // are handled by the per-column gesture handlers instead.
            list_Data.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            list_Data.ItemAppearing += List_Data_ItemAppearing;
            img_Close.GestureRecognizers.Add(tgr);
            Stack_Blank.GestureRecognizers.Add(tgr);
            lbl_fengxian.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);
            img_Share_Close.GestureRecognizers.Add(tgr);
            Stack_HY.GestureRecognizers.Add(tgr);
            Stack_KJ.GestureRecognizers.Add(tgr);
            Stack_WXF.GestureRecognizers.Add(tgr);
            Stack_WXQ.GestureRecognizers.Add(tgr);
            tgr.Tapped += Tgr_Tapped;

        }

        /// <summary>
        /// Dispatches on which view raised the shared tap. The sender is compared by reference to
        /// each named view, and at most one branch runs per tap.
        /// </summary>
        private async void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                // Closes the page first, then dismisses any HUD on the main thread.
                ViewHelper.ClosePage();
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
            }
            else if (sender.Equals(Stack_Blank))
            {
                Stack_Blank.IsVisible = false;
                Stack_YcAlipay.IsVisible = false;
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // Pushes the share panel 200 units down, shows the dark backdrop, then animates
                // the panel back to its resting offset. The awaits keep the three steps in order.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            //取消分享窗口
            else if (sender.Equals(st_black))
            {
                // Tapping the backdrop and tapping the close icon do the same thing: hide the
                // backdrop, slide the panel down and hide it.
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
            //分享微信
            else if (sender.Equals(Stack_WXF))
            {
                // The share calls pass the values LoadData last prepared. Before the first
                // LoadData they are empty strings.
                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            //分享微信朋友圈
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            //分享好友
            else if (sender.Equals(Stack_HY))
            {
                // On iOS QQState is false, so this branch only shows a toast and returns without
                // sharing.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                iqq.QQShare(Shareurl, title, content, 分享图片, "hy");
            }
            //分享QQ空间
            else if (sender.Equals(Stack_KJ))
            {
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                iqq.QQShare(Shareurl, title, content, 分享图片, "kj");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not only the first, so LoadData is called each time the
            // page is shown. The loading flag keeps a call from overlapping one that is still
            // running.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                QQState = false;
                // Greys out the two share labels that are disabled on iOS.
                lbl_HY.TextColor = Color.FromHex("#e4e4e4");
                lbl_KJ.TextColor = Color.FromHex("#e4e4e4");
            }
            LoadData();

        }

        private void LoadData()
        {
            // Returns at once if a request is already running. Each path of the completion
            // callback resets the flag.
            if (loading)
            {
                return;
            }
            loading = true;
            title = "优品汇会员制电商创导者";
            content = "宝宝在优品汇会员制商城发现了这么多好东西，比宝猫便宜25%以上，太划算了，你猜多少钱？吓死宝宝了！";
            AsyncMsg t = new AsyncMsg();
            string url = string.Empty;
            // Both branches request page pageIndex with 20 items sorted by SaleNumber in
            // descending order. They differ in the endpoint and in whether LevelCode is sent as a
            // category code or as a shop id. For any other PageSource, url stays empty.
            if (PageSource.Equals("GPS"))
            {
                url = Common.appDomain + "product/newlist1201/" + LevelCode + "?sorts=SaleNumber&isASC=false&pageIndex=" + pageIndex + "&pageCount=20&bewrite=" + bewrite;
                if (string.IsNullOrEmpty(bewrite))
                {
                    // When bewrite is empty, the title falls back to a fixed string; otherwise it
                    // shows bewrite.
                    lbl_Title.Text = "优品汇商城";
                }
                else
                {
                    lbl_Title.Text = bewrite;
                }
                // CommendPeople carries the logged-in member id, so the shared link is tied to the
                // current user.
                Shareurl = Common.wfxDomain + "ProductListBig.aspx?ProductCategoryCode=" + LevelCode + "&bewrite=" + bewrite + "&CommendPeople=" + LoginClass.Login_MemLoginID;
            }
            else if (PageSource.Equals("WH"))
            {
                url = Common.appDomain + "shop/productlist/?shopid=" + LevelCode + "&pageIndex=" + pageIndex + "&pageCount=20&sorts=SaleNumber&isASC=false&bewrite=" + bewrite;
                if (string.IsNullOrEmpty(bewrite))
                {
                    lbl_Title.Text = "优品汇商城";
                }
                else
                {
                    lbl_Title.Text = bewrite;
                }
                Shareurl = Common.wfxDomain + "ProductListBig.aspx?shopid=" + LevelCode + "&bewrite=" + bewrite + "&CommendPeople=" + LoginClass.Login_MemLoginID;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });

            // The completion callback can run off the UI thread. Every UI change inside it is
            // therefore marshalled with Device.BeginInvokeOnMainThread. A bare catch at the end
            // makes sure loading is reset even if parsing fails.
            t.Completion += new AsyncMsg.AsyncMsgEventHandler((object obj, string ee) =>
            {
                try
                {
                    List<Product> sdata = new List<Product>();
                    List<Product> sRelease = new List<Product>();
                    // A response containing "error" anywhere is treated as a server failure. sdata
                    // stays empty, so the empty-result branch below also runs.
                    if (obj.ToString().Contains("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            DisplayAlert("提示", "服务端数据错误~", "知道了");

                        });
                    }
                    else
                    {
                        JObject jobj = NetHelper.LoadTryTwo(obj.ToString());
                        sdata = NetHelper.LoadTry<Product>(obj, "Data");
                        // The header image is only touched on the first page. An empty ImgPath
                        // hides it; otherwise its height is 0.47 of the screen width, for example
                        // 176.25 on a 375-wide screen.
                        if (!String.IsNullOrEmpty(jobj.ToString()) && pageIndex == 1)
                        {
                            if (string.IsNullOrWhiteSpace(jobj["ImgPath"].ToString()))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    img_TopImg.IsVisible = false;
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    img_TopImg.IsVisible = true;
                                    img_TopImg.HeightRequest = App.ScreenWidth * 0.47;
                                    img_TopImg.Source = jobj["ImgPath"].ToString();
                                });
                            }
                        }
                    }
                    if (sdata.Count > 0)
                    {
                        for (int i = 0; i < sdata.Count; i++)
                        {
                            // A missing cashback percentage counts as 0, so the member price
                            // equals ShopPrice.
                            if (!sdata[i].WdgradeCashbackP1.HasValue)
                            {
                                sdata[i].WdgradeCashbackP1 = 0;
                            }
                            // Member price is ShopPrice × (1 − WdgradeCashbackP1/100), formatted
                            // to two decimals. For example, a price of 100 with a value of 25
                            // gives "¥75.00".
                            sdata[i].vipMoneny = "¥" + (Convert.ToDouble(sdata[i].ShopPrice) * (1 - Convert.ToDouble(sdata[i].WdgradeCashbackP1) / 100)).ToString("0.00");
                            sdata[i].ShopPricemoneny = "¥" + sdata[i].ShopPrice.ToString();
                            // Each of the two columns gets half the screen width minus 30 for
                            // margins. For example, (375 − 30) / 2 = 172.5.
                            sdata[i].imageH = (App.ScreenWidth - 30) / 2;
                            sdata[i].State = true;

                            // Packs two products per row. Even indices start a new row in
                            // sRelease. An odd index i fills the second slot of row i/2, which
                            // holds item i−1. For example, i = 3 goes into row 1 next to item 2.
                            if (i % 2 == 0)
                            {
                                sRelease.Add(sdata[i]);
                            }
                            else if (!string.IsNullOrEmpty(sdata[i].Name.ToString()))
                            {
                                sRelease[i / 2].vipMoneny1 = sdata[i].vipMoneny;
                                sRelease[i / 2].Name1 = sdata[i].Name;
                                sRelease[i / 2].Guid1 = sdata[i].Guid;
                                sRelease[i / 2].OriginalImage1 = sdata[i].OriginalImage;
                                sRelease[i / 2].State1 = true;
                                sRelease[i / 2].ShopPricemoneny1 = sdata[i].ShopPricemoneny;
                            }
                            else
                            {
                                // A second item with an empty Name leaves the second slot hidden
                                // through State1 = false.
                                sRelease[i / 2].State1 = false;
                            }
                        }
                        // The first page replaces ShopData and rebinds the ListView. Later pages
                        // are appended to the existing collection, so the rows already shown are
                        // kept.
                        if (pageIndex == 1)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ShopData = new ObservableCollection<Product>(sRelease);
                                list_Data.ItemsSource = ShopData;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    foreach (var item in sRelease)
                                    {
                                        ShopData.Add(item);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Stack_Loading.IsVisible = false;
                                    NetHelper.SetLog("* 获取数据失败 GetStringByUrl", "," + ex.Message);
                                }
                            });
                        }
                        // Advances the page only on a non-empty result. An empty page keeps
                        // pageIndex, so the next scroll trigger asks for the same page again.
                        pageIndex++;
                        locker = true;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // An empty first page swaps the list for a no-data message. An empty
                            // later page shows the end-of-list image instead.
                            if (pageIndex == 1)
                            {
                                Stack_Loading.IsVisible = false;
                                list_Data.IsVisible = false;
                                lbl_NoShopData.IsVisible = true;
                                lbl_NoShopData.Text = "抱歉，此分类暂无商品信息哦~";
                            }
                            else
                            {
                                Stack_Loading.IsVisible = false;
                                img_Noshop.IsVisible = true;
                            }
                        });

                        loading = false;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                    loading = false;
                }
                catch
                {
                    loading = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                }
            });
            NetHelper.GetStringByUrl(url, t);
        }

        /// <summary>
        /// The sender is the tapped StackLayout, and its BindingContext is the row's paired
        /// Product. This handler opens the product in the first slot (Guid).
        /// </summary>
        void TapGestureRecognizer_r(object senders, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = false;
                Product UI = (Product)((StackLayout)senders).BindingContext;
                ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = UI.Guid.ToString() }, false, false);
            });

        }
        /// <summary>
        /// Same as above, but opens the product in the second slot of the row (Guid1).
        /// </summary>
        void TapGestureRecognizer_l(object senders, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = false;
                Product UI = (Product)((StackLayout)senders).BindingContext;
                ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = UI.Guid1.ToString() }, false, false);
            });

        }
        void btn_Open_clicked(object senders, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewHelper.OpenPage(new MainView.NoAgentPage(), false, false);
            });
        }
        /// <summary>
        /// Items are paired rows, so the counts here are rows, not products.
        /// </summary>
        private void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            Product ui = e.Item as Product;
            if (locker)
            {
                ////预加载
                if (ShopData.Count > 3 && ui == ShopData[ShopData.Count - 3])
                {
                    LoadData();
                }
                // Once there are more than 6 rows and the fifth row (index 4) appears, lbl_top is
                // made visible.
                if (ShopData.Count > 6 && ui == ShopData[4])
                {
                    lbl_top.IsVisible = true;
                }
            }
        }
        /// <summary>
        /// Scrolls back to the first row with animation, but only when the list has more than 6
        /// rows.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (ShopData.Count > 6)
            {
                list_Data.ScrollTo(ShopData[0], ScrollToPosition.Start, true);
            }
        }
    }
}
