/*
 * Shows a two-column, paged product list with sort buttons and a share panel; PageSource picks the
 * source: keyword search, country, shop, member area or category. OnAppearing makes the first
 * LoadData call once. LoadData builds the request URL and share URL from the source, and its
 * Completion handler pairs the returned products into rows that replace or extend ShopData, the
 * collection bound to list_Data. List_Data_ItemAppearing asks for the next page as the list nears
 * its end. The three sort handlers reset paging and force a fresh first page, and loadVersion
 * makes late responses from superseded requests do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Category
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryListPage : ContentPage
    {
        #region 成员
        public string Homeimageid { get; set; }
        /// <summary>
        /// 新页面需要的名称
        /// </summary>
        public string OverName { get; set; }
        /// <summary>
        /// 国家地域ID
        /// </summary>
        public string Ooid { get; set; }
        /// <summary>
        /// 国家地域内容
        /// </summary>
        public string Odetail { get; set; }
        /// <summary>
        /// 类型字符串
        /// </summary>
        public string type = string.Empty;
        /// <summary>
        /// 页码
        /// </summary>
        private int pageIndex = 1;
        /// <summary>
        /// 锁定
        /// </summary>
        private bool locker = true;
        /// <summary>
        /// 加载中
        /// </summary>
        private bool loading;
        /// <summary>
        /// 当前请求序号
        /// </summary>
        private int loadVersion;
        /// <summary>
        /// 条件
        /// </summary>
        private string conditions = "modifytime";
        /// <summary>
        /// 修改排序
        /// </summary>
        private bool isModify = true;
        /// <summary>
        /// 价格排序
        /// </summary>
        private bool isPrice = true;
        /// <summary>
        /// 销量排序
        /// </summary>
        private bool isSale = true;
        /// <summary>
        /// 排序方向
        /// </summary>
        private bool sort;
        /// <summary>
        /// Cleared on iOS in OnAppearing; while false, the two QQ share targets show a toast
        /// instead of sharing.
        /// </summary>
        private bool QQState = true;
        public string oid { get; set; }
        public string detail { get; set; }
        /// <summary>
        /// Selects the URL branch in LoadData; it must be set before the page first appears,
        /// because LoadData calls Equals on it.
        /// </summary>
        public string PageSource { get; set; }
        public string ShopID { get; set; }
        /// <summary>
        /// Used as the page title when not empty, and passed as a query parameter for the "WH"
        /// source.
        /// </summary>
        public string bewrite { get; set; }
        /// <summary>
        /// Search keyword sent as the name parameter for the search, "P" and "vip" sources, and as
        /// the country in the "O" share link.
        /// </summary>
        public string SearchName { get; set; }
        /// <summary>
        /// Used as the shop id for the "WH" source and as the path segment of the default category
        /// request.
        /// </summary>
        public string LevelCode { get; set; }
        public string LevelName { get; set; }
        /// <summary>
        /// 分享图片
        /// </summary>
        string 分享图片 = "http://app.shop-demo.example/ImgUpload/applogo.png";
        /// <summary>
        /// 分享地址
        /// </summary>
        string Shareurl = string.Empty;
        /// <summary>
        /// 标题
        /// </summary>
        string title = string.Empty;
        /// <summary>
        /// 描述
        /// </summary>
        string content = string.Empty;
        /// <summary>
        /// iHUD服务
        /// </summary>
        private iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// iWX服务
        /// </summary>
        private iWX iwx = DependencyService.Get<iWX>();
        /// <summary>
        /// iQQ服务
        /// </summary>
        private iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// iStatistical服务
        /// </summary>
        private iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// 点击事件
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Holds rows, not single products: each Product carries one item in its plain fields and
        /// an optional second item in its "1" fields.
        /// </summary>
        private ObservableCollection<Product> _ShopData;
        /// <summary>
        /// True until the first load starts, so returning to this page does not reload or reset the
        /// list.
        /// </summary>
        private bool loadLocker = true;
        /// <summary>
        /// Set from SearchName for the "sea" and "S" sources only.
        /// </summary>
        string CateName = string.Empty;
        /// <summary>
        /// 商品数据
        /// </summary>
        private ObservableCollection<Product> ShopData
        {
            get
            {
                // Lazy creation means the sort handlers can set ShopData to null and Count checks
                // in the scroll and back-to-top handlers still see an empty collection instead of
                // failing.
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<Product>();
                }
                return _ShopData;
            }
            set { this._ShopData = value; }
        }
        #endregion
        #region 构造方法
        /// <summary>
        /// 初始化<see cref="CategoryListPage"/>类的新实例
        /// </summary>
        public CategoryListPage()
        {
            // The iPhone X padding adds 35 at the top and 15 at the bottom, and the navigation bar
            // is hidden.
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            // One recognizer is shared by all eight tappable views; Tgr_Tapped tells them apart by
            // comparing the sender.
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            lbl_fengxian.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);
            img_Share_Close.GestureRecognizers.Add(tgr);
            list_Data.ItemAppearing += List_Data_ItemAppearing;
            Stack_HY.GestureRecognizers.Add(tgr);
            Stack_KJ.GestureRecognizers.Add(tgr);
            Stack_WXF.GestureRecognizers.Add(tgr);
            Stack_WXQ.GestureRecognizers.Add(tgr);
            list_Data.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem at once means rows never stay selected; opening a product
                // goes through TapGestureRecognizer_r and TapGestureRecognizer_l instead.
                list_Data.SelectedItem = null;
            };
        }

        private void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Scroll paging and the top-image toggle run only while locker is true.
            if (locker)
            {
                // Needs more than three rows, so a list of three or fewer rows never asks for
                // another page by scrolling.
                if (ShopData.Count > 3)
                {
                    // Asks for the next page when the third row from the end appears; with 10 rows
                    // (20 products) that is the row at index 7. LoadData itself drops the call if
                    // a request is still pending.
                    if (e.Item == ShopData[ShopData.Count - 3])
                    {
                        LoadData(pageIndex, conditions, sort, false);
                    }
                    // The top image shows while one of the first three rows is appearing and hides
                    // when any later row appears, so the last appearing row decides.
                    if (e.Item == ShopData[0] || e.Item == ShopData[1] || e.Item == ShopData[2])
                        Device.BeginInvokeOnMainThread(() => { img_TopImg.IsVisible = true; });
                    else
                        Device.BeginInvokeOnMainThread(() => { img_TopImg.IsVisible = false; });
                }
                // With more than six rows, reaching the fifth row (index 4) shows lbl_top; nothing
                // here hides it again.
                if (ShopData.Count > 6)
                {
                    if (e.Item == ShopData[4])
                    {
                        lbl_top.IsVisible = true;
                    }
                }
            }
        }
        void TapGestureRecognizer_r(System.Object senders, EventArgs e)
        {
            // The sender must be a StackLayout whose BindingContext is a row Product, or the casts
            // throw. This handler opens the row's first product (Guid).
            var AA = (Product)((StackLayout)senders).BindingContext;
            ViewHelper.OpenPage(new ProductDetailsPage()
            {
                ProductGuid = AA.Guid.ToString()
            }, false, false);
        }
        void TapGestureRecognizer_l(System.Object senders, EventArgs e)
        {
            // Opens the row's second product, taken from Guid1, which the pairing in LoadData
            // fills only for odd-index items.
            var AA = (Product)((StackLayout)senders).BindingContext;
            ViewHelper.OpenPage(new ProductDetailsPage()
            {
                ProductGuid = AA.Guid1.ToString()
            }, false, false);
        }
        /// <summary>
        /// 单击事件
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">参数</param>
        private async void Tgr_Tapped(object sender, EventArgs e)
        {
            // Closing the page also dismisses any HUD still showing from the platform service.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
                Device.BeginInvokeOnMainThread(() => { ihud.Dismiss(); });
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // Moves the panel 200 units down before showing the dark overlay, then slides it
                // back to 0, so it always enters from below even if it was left in place.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;

            }
            else if (sender.Equals(st_black))
            {
                // The overlay and the close icon both hide the overlay first, slide the panel
                // down, and only then hide it, so the slide is visible.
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
                // Both share targets send the same Shareurl, title, content and image that the
                // last LoadData set; only the target string "Chat" or "Friends" differs.
                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            else if (sender.Equals(Stack_HY))
            {
                // On iOS QQState is false, so both QQ targets show a toast and return without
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
        #endregion

        /// <summary>
        /// 界面将要显示的时候执行
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs only on the first appearance; loadLocker is cleared right after the load
            // starts.
            if (loadLocker)
            {
                // The iOS change is queued on the main thread, so QQState goes false slightly
                // after this call returns.
                if (Device.RuntimePlatform.ToString() == "iOS")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        QQState = false;
                        lbl_HY.TextColor = Color.FromHex("#9a999a");
                        lbl_KJ.TextColor = Color.FromHex("#9a999a");
                    });
                }
                // The initial request uses page 1 with "modifytime" and descending order, because
                // sort starts false, and passes true so the call is never dropped by the loading
                // guard.
                LoadData(pageIndex, conditions, sort, true);
                loadLocker = false;
            }
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="pIndex">页码</param>
        /// <param name="conditions">排序条件</param>
        /// <param name="sort">是ASC还是DESC</param>
        /// <param name="isASC">是否ASC</param>
        private void LoadData(int pIndex, string conditions, bool sort, bool isASC)
        {
            // Only one paging request runs at a time; a new first-page load supersedes a pending
            // one. Every completion path and the Cancel handler reset loading, so a failure does
            // not block later loads.
            if (loading && !isASC)
                return;
            loading = true;
            // Each call takes a new number; the Completion and Cancel handlers compare it with
            // loadVersion and do nothing if a newer call has started since.
            var version = ++loadVersion;
            var msg = new AsyncMsg();
            string url = string.Empty;
            // Share title and text are reset on every call; only the "vip" branch changes the
            // title.
            title = "优选汇会员制电商创导者";
            content = "宝宝在优选汇会员制商城发现了这么多好东西，比宝猫便宜25%以上，太划算了，你猜多少钱？吓死宝宝了！";
            if (PageSource.Equals("sea"))
            {
                CateName = SearchName;
                // bool.ToString gives "True" or "False", so the isASC query value is sent in that
                // form, taken from the sort argument, not from isASC.
                url = Common.appDomain + "Productsearch/?sorts=" + conditions + "&isASC=" + sort.ToString()
                       + "&pageIndex=" + pIndex + "&pageCount=20&name=" + SearchName;
                Shareurl = Common.wfxDomain + "ProductListBig.aspx?name=" + SearchName + "&CommendPeople=" + LoginClass.Login_MemLoginID;
            }
            else if (PageSource.Equals("S"))
            {
                // "S" and "P" call the same endpoint; only "S" (and "sea") also set CateName.
                CateName = SearchName;
                url = Common.appDomain + "productsearchbiaozhun/?sorts=" + conditions + "&isASC=" + sort.ToString()
                      + "&pageIndex=" + pIndex + "&pageCount=20&name=" + SearchName;
                Shareurl = Common.wfxDomain + "ProductListBig.aspx?name=" + SearchName + "&CommendPeople=" + LoginClass.Login_MemLoginID;
            }
            else if (PageSource.Equals("P"))
            {
                url = Common.appDomain + "productsearchbiaozhun/?sorts=" + conditions + "&isASC=" + sort.ToString()
                      + "&pageIndex=" + pIndex + "&pageCount=20&name=" + SearchName;
                Shareurl = Common.wfxDomain + "ProductListBig.aspx?name=" + SearchName + "&CommendPeople=" + LoginClass.Login_MemLoginID;
            }
            else if (PageSource.Equals("O"))
            {
                // For the country source the sort bar is hidden.
                stack_isASC.IsVisible = false;
                // The country request sends no sort parameters, which is why the sort bar is
                // hidden for this source.
                url = Common.appDomain + "product/getProductByAddress/?oid=" + Ooid
                               + "&pageIndex=" + pIndex + "&pageCount=20";
                Shareurl = Common.wfxDomain + "GuoJiaGuanProduct.aspx?Country=" + SearchName + "&CommendPeople=" + LoginClass.Login_MemLoginID;
            }
            else if (PageSource.Equals("WH"))
            {
                // For the "WH" source LevelCode is sent as the shop id, and bewrite goes both into
                // the query and into the title.
                url = Common.appDomain + "shop/productlist1201/?shopid=" + LevelCode + "&pageIndex=" + pIndex + "&pageCount=20&sorts="
                                + conditions + "&isASC=" + sort.ToString() + "&bewrite=" + bewrite;
                if (string.IsNullOrEmpty(bewrite))
                {
                    lbl_Title.Text = "优选汇商城";
                }
                else
                {
                    lbl_Title.Text = bewrite;
                }
                Shareurl = Common.wfxDomain + "ProductListBig.aspx?shopid=" + LevelCode + "&bewrite=" + bewrite + "&CommendPeople=" + LoginClass.Login_MemLoginID;
            }
            else if (PageSource.Equals("vip"))
            {
                // The member area asks for 10 products per page; every other source asks for 20.
                url = Common.appDomain + "member/ProductList/?name=" + SearchName + "&pageIndex=" + pIndex + "&pageCount=10&sorts="
                               + conditions + "&isASC=" + sort.ToString();
                lbl_Title.Text = "会员专区";
                Shareurl = Common.wfxDomain + "VipListBig.aspx?name=" + SearchName + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                title = "会员商品";
                content = "宝宝在优选汇会员制商城发现了这么多好东西，比宝猫便宜25%以上，太划算了，你猜多少钱？吓死宝宝了！";
            }
            else
            {
                // Any other PageSource value falls through to the category list, with LevelCode as
                // a path segment.
                url = Common.appDomain + "product/newlist1201/" + LevelCode + "?sorts="
                             + conditions + "&isASC=" + sort.ToString() + "&pageIndex=" + pIndex + "&pageCount=20";
                if (string.IsNullOrEmpty(bewrite))
                {
                    lbl_Title.Text = "优选汇商城";
                }
                else
                {
                    lbl_Title.Text = bewrite;
                }
                Shareurl = Common.wfxDomain + "ProductListBig.aspx?ProductCategoryCode=" + LevelCode + "&CommendPeople=" + LoginClass.Login_MemLoginID;
            }
            // The spinner shows before the request is sent; every Completion path and the Cancel
            // handler hide it again.
            Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = true; });
            msg.Completion += (obj, ee) =>
            {
                // Drops late responses from calls that a sort change or a later page request has
                // superseded.
                if (version != loadVersion)
                    return;
                try
                {
                    List<Product> prodata = new List<Product>();
                    // A response that contains "error" anywhere shows an alert; prodata stays
                    // empty, so the empty-result branch below also runs.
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
                        // The raw response is parsed twice: once as an object for the page-level
                        // ImgPath, and once into the Data list of products.
                        var prodataTemp = NetHelper.LoadTryTwo(obj.ToString());
                        prodata = NetHelper.LoadTry<Product>(obj, "Data");
                        // Checks the pageIndex field, not pIndex; every call site passes the
                        // field, so both are the same at request time.
                        if (pageIndex == 1)
                        {
                            if (string.IsNullOrWhiteSpace(prodataTemp["ImgPath"].ToString()))
                            {
                                Device.BeginInvokeOnMainThread(() => { img_TopImg.IsVisible = false; });
                            }
                            else
                            {
                                // A page-1 header image is sized at 0.47 of the screen width (375
                                // gives 176.25) and also hides the sort bar.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    img_TopImg.IsVisible = true;
                                    img_TopImg.HeightRequest = (App.ScreenWidth) * 0.47;
                                    img_TopImg.Source = prodataTemp["ImgPath"].ToString();
                                    stack_isASC.IsVisible = false;
                                });
                            }
                        }

                    }
                    // Products are folded two per row. With 5 products, indices 0, 2 and 4 start
                    // rows 0, 1 and 2, index 1 fills row 0's second slot, index 3 fills row 1's,
                    // and row 2 keeps one item.
                    var sRelease = new List<Product>();
                    if (prodata.Count > 0)
                    {
                        for (var i = 0; i < prodata.Count; i++)
                        {
                            // A missing discount counts as 0, so the member price below equals the
                            // shop price.
                            if (!prodata[i].WdgradeCashbackP1.HasValue)
                                prodata[i].WdgradeCashbackP1 = 0;
                            // Member price is ShopPrice times (1 - WdgradeCashbackP1 / 100), shown
                            // with two decimals; a price of 100 with 20 gives "¥80.00".
                            prodata[i].vipMoneny =
                                "¥" + ((Convert.ToDouble(prodata[i].ShopPrice)) * (1 - Convert.ToDouble(prodata[i].WdgradeCashbackP1) / 100)).ToString("0.00");
                            prodata[i].ShopPricemoneny = "¥" + prodata[i].ShopPrice.ToString();
                            // Each image is half the screen width minus 30; at 375 wide that is
                            // 172.5.
                            prodata[i].imageH = (App.ScreenWidth - 30) / 2;
                            prodata[i].State = true;
                            // Relative image paths get a fixed host prefixed; paths already
                            // containing "http" in any case are kept.
                            if (!prodata[i].OriginalImage.ToLower().Contains("http"))
                            {
                                prodata[i].OriginalImage = "http://www.shop-demo.example" + prodata[i].OriginalImage;
                            }
                            // An even index always adds a new row, so the row at i / 2 already
                            // exists when the odd item that follows looks for it.
                            if (i % 2 == 0)
                            {
                                sRelease.Add(prodata[i]);
                            }
                            else if (!String.IsNullOrEmpty(prodata[i].Name.ToString()))
                            {
                                sRelease[i / 2].vipMoneny1 = prodata[i].vipMoneny;
                                sRelease[i / 2].Name1 = prodata[i].Name;
                                sRelease[i / 2].Guid1 = prodata[i].Guid;
                                sRelease[i / 2].OriginalImage1 = prodata[i].OriginalImage;
                                sRelease[i / 2].State1 = true;
                                sRelease[i / 2].ShopPricemoneny1 = prodata[i].ShopPricemoneny;
                            }
                            else
                            {
                                // An odd item with an empty Name marks the second slot as off
                                // instead of copying its fields.
                                sRelease[i / 2].State1 = false;
                            }
                        }
                        // The first page replaces the bound collection and shows the list; later
                        // pages append to the same ObservableCollection, so the list extends
                        // without rebinding.
                        if (pageIndex == 1)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Loading.IsVisible = false;
                                list_Data.IsVisible = true;
                                lbl_NoShopData.IsVisible = false;
                                // A new collection is built and bound here, so any rows left from
                                // an earlier sort are dropped.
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
                                    foreach (var n in sRelease)
                                    {
                                        ShopData.Add(n);
                                    }
                                }
                                catch (Exception ex) { Stack_Loading.IsVisible = false; NetHelper.SetLog("* 获取数据失败 GetStringByUrl", "," + ex.Message); }
                            });
                        }
                        // The page number advances only after a nonempty page, so an empty or
                        // failed later page leaves it unchanged and the next scroll asks for the
                        // same page again.
                        pageIndex++;
                        locker = true;
                    }
                    else
                    {
                        // No products on the first page shows the no-data label; on a later page
                        // it shows the end marker img_Noshop instead.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pageIndex == 1)
                            {
                                Stack_Loading.IsVisible = false;
                                list_Data.IsVisible = false;
                                lbl_NoShopData.IsVisible = true;
                            }
                            else
                            {
                                img_Noshop.IsVisible = true;
                            }
                        });
                        loading = false;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                    // Cleared on the success path too, so the next scroll can request the
                    // following page.
                    loading = false;
                }
                catch
                {
                    // Any exception while parsing or pairing still releases the loading flag and
                    // hides the spinner, so paging is not stuck.
                    loading = false;
                    Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = false; });
                }
            };
            // On a failed request the list is hidden and the no-data label shows an error text,
            // whatever page was requested.
            msg.Cancel += (obj, ee) =>
            {
                if (version != loadVersion)
                    return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    list_Data.IsVisible = false;

                    Stack_Loading.IsVisible = false;
                    lbl_NoShopData.IsVisible = true;
                    lbl_error.Text = "数据出错";
                });
                loading = false;
            };

            // Sends the request; the handlers above run when it completes or is cancelled.
            NetHelper.GetStringByUrl(url, msg);
        }

        /// <summary>
        /// 点击修改排序
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">参数</param>
        private void Btn_modifytime_Clicked(object sender, EventArgs e)
        {
            // The other two sort arrows go back to their default state before this one is toggled.
            lbl_shoppricetop.IsVisible = true; lbl_shoppriceend.IsVisible = false;
            lbl_SaleNumbertop.IsVisible = true; lbl_SaleNumberend.IsVisible = false;
            // Each tap flips the direction: the first tap sends descending (sort false), the next
            // ascending, and so on. isModify is kept per button, so the price and sales buttons
            // keep their own directions.
            if (isModify)
            {
                conditions = "modifytime";
                sort = false;
                isModify = false;
                lbl_modifytimetop.IsVisible = false; lbl_modifytimeend.IsVisible = true;
            }
            else
            {
                conditions = "modifytime";
                sort = true;
                isModify = true;
                lbl_modifytimetop.IsVisible = true; lbl_modifytimeend.IsVisible = false;
            }
            img_Noshop.IsVisible = false;
            btn_SaleNumber.TextColor = Color.FromHex("#9e9e9e");
            btn_shopprice.TextColor = Color.FromHex("#9e9e9e");
            btn_modifytime.TextColor = Color.FromHex("#fa694c");
            // Paging restarts at 1, and the cleared collection keeps scroll paging from mixing old
            // rows with the newly sorted ones.
            pageIndex = 1;
            ShopData = null;
            list_Data.ItemsSource = null;
            // Passing true lets this call start even while a page load is pending; the new version
            // number makes the older response be ignored.
            LoadData(pageIndex, conditions, sort, true);
        }
        /// <summary>
        /// 回到顶部
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">参数</param>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Back-to-top only scrolls when there are more than six rows, the same threshold that
            // shows lbl_top.
            if (ShopData.Count > 6)
                list_Data.ScrollTo(ShopData[0], ScrollToPosition.Start, true);
        }
        /// <summary>
        /// 点击价格排序
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">参数</param>
        private void Btn_shopprice_Clicked(object sender, EventArgs e)
        {
            lbl_modifytimetop.IsVisible = true; lbl_modifytimeend.IsVisible = false;
            lbl_SaleNumbertop.IsVisible = true; lbl_SaleNumberend.IsVisible = false;
            // Same toggle as the time sort, with isPrice holding the price button's own direction;
            // the first tap sends shopprice with False.
            if (isPrice)
            {
                conditions = "shopprice";
                sort = false;
                isPrice = false;
                lbl_shoppricetop.IsVisible = false; lbl_shoppriceend.IsVisible = true;
            }
            else
            {
                conditions = "shopprice";
                sort = true;
                isPrice = true;
                lbl_shoppricetop.IsVisible = true; lbl_shoppriceend.IsVisible = false;
            }
            img_Noshop.IsVisible = false;
            btn_SaleNumber.TextColor = Color.FromHex("#9e9e9e");
            btn_shopprice.TextColor = Color.FromHex("#fa694c");
            btn_modifytime.TextColor = Color.FromHex("#9e9e9e");

            ShopData = null;
            list_Data.ItemsSource = null;
            pageIndex = 1;
            LoadData(pageIndex, conditions, sort, true);
        }
        /// <summary>
        /// 点击销量排序
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">参数</param>
        private void Btn_SaleNumber_Clicked(object sender, EventArgs e)
        {
            lbl_shoppricetop.IsVisible = true; lbl_shoppriceend.IsVisible = false;
            lbl_modifytimetop.IsVisible = true; lbl_modifytimeend.IsVisible = false;
            // Same toggle again, with isSale for the sales button; the first tap sends SaleNumber
            // with False, the second with True.
            if (isSale)
            {
                conditions = "SaleNumber";
                sort = false;
                isSale = false;
                lbl_SaleNumbertop.IsVisible = false; lbl_SaleNumberend.IsVisible = true;
            }
            else
            {
                conditions = "SaleNumber";
                sort = true;
                isSale = true;
                lbl_SaleNumbertop.IsVisible = true; lbl_SaleNumberend.IsVisible = false;
            }

            img_Noshop.IsVisible = false;
            btn_SaleNumber.TextColor = Color.FromHex("#fa694c");
            btn_shopprice.TextColor = Color.FromHex("#9e9e9e");
            btn_modifytime.TextColor = Color.FromHex("#9e9e9e");
            ShopData = null;
            list_Data.ItemsSource = null;
            pageIndex = 1;
            LoadData(pageIndex, conditions, sort, true);
        }
    }
}
