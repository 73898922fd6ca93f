/*
 * Shows a paged list of products, two per row, together with a top banner image, a share panel and
 * a changeable promo text. The first OnAppearing loads the first product page and the banner.
 * After that, the list's ItemAppearing event asks LoadData for each further page. LoadData, the
 * scroll handlers and the row tap handlers share ShopData, pageIndex and loading. Each network
 * reply arrives in an AsyncMsg Completion callback, and every UI change from these callbacks is
 * posted through Device.BeginInvokeOnMainThread. Banner taps open another page, chosen from
 * whichever field of the tapped ADimg is filled first.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.ImagePage;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PinTuan;
using com.norvirex.mall.Views.RareFlashlights;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Hongbao
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HongbaoAreaPage : ContentPage
    {
        /// <summary>
        /// Backing field for ShopData. It stays null until the property is first read.
        /// </summary>
        private ObservableCollection<Product> _ShopData;
        /// <summary>
        /// The getter creates an empty collection on first read, so ItemAppearing and the
        /// scroll-to-top handler can read Count before any page has loaded. The first result page
        /// swaps in a new collection through the setter.
        /// </summary>
        private ObservableCollection<Product> ShopData
        {
            get
            {
                if (this._ShopData == null)
                {
                    this._ShopData = new ObservableCollection<Product>();
                }
                return this._ShopData;
            }
            set
            {
                this._ShopData = value;
            }
        }
        /// <summary>
        /// True while a product page request is in flight.
        /// </summary>
        bool loading;
        /// <summary>
        /// Both services are resolved once, when the page is constructed.
        /// </summary>
        iWX iwx = DependencyService.Get<iWX>();
        iHUD ihud = DependencyService.Get<iHUD>();
        bool isShow = true;
        /// <summary>
        /// Holds the direction of the next lbl_zhi nudge and flips on every timer tick.
        /// </summary>
        bool Isanimation = true;
        string Shareurl = "http://share.example/hongbao.html";
        string title = "一家只卖正品的电商平台";
        string content = "你买正品我买单！现金红包请收好！";
        string 分享图片 = "http://app.example/images/HongBaoLog.png";
        /// <summary>
        /// Makes the loading in OnAppearing run only the first time the page appears, not again
        /// when the user comes back from a page it opened.
        /// </summary>
        bool isIndex = true;
        /// <summary>
        /// The next product page to request. It starts at 1 and advances only after a page that
        /// returned items.
        /// </summary>
        int pageIndex = 1;
        public HongbaoAreaPage()
        {
            InitializeComponent();
            // The rows (two products each) are built by the ProductRowTemplate part of this page.
            list_Data.ItemTemplate = new DataTemplate(new ProductRowTemplate { root = this }.LoadDataTemplate);
            NavigationPage.SetHasNavigationBar(this, false);

            // Moves content clear of the top and bottom screen areas on iPhone X.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            if (isShow)
            {
                // Every half second lbl_zhi slides 10 units right over 200 ms, and on the next
                // tick it slides back. The callback returns true, so the timer keeps repeating.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                {
                    if (Isanimation)
                    {
                        lbl_zhi.TranslateTo(10, 0, 200);
                        Isanimation = false;
                    }
                    else
                    {
                        lbl_zhi.TranslateTo(0, 0, 200);
                        Isanimation = true;
                    }

                    return true;
                });
                isShow = false;
            }

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (isIndex)
            {
                // The first server-provided promo line is used when there is one.
                if (LoginClass.text != null)
                {
                    lbl_official.Text = LoginClass.text[0];
                }

                LoadData();
                LoDataNavigation();

                isIndex = false;

                // The page's BindingContext becomes this label, so bindings in the page read its
                // screen-proportional size and transform values. On a 390-wide screen, for
                // example, HeightRequest is 179.4.
                var lbl = new Label();
                lbl.HeightRequest = App.ScreenWidth * 0.46;
                lbl.WidthRequest = App.ScreenWidth * 0.09;
                lbl.MinimumWidthRequest = App.ScreenWidth * 0.694;
                lbl.MinimumHeightRequest = App.ScreenHeight * 0.694;
                lbl.TranslationX = App.ScreenWidth * 0.8;
                lbl.TranslationY = App.ScreenHeight * 0.494;
                lbl.AnchorY = App.ScreenHeight * 0.139;
                lbl.AnchorX = App.ScreenHeight * 0.06;
                lbl.RotationX = App.ScreenWidth * 0.694;
                lbl.RotationY = App.ScreenHeight * 0.144;
                lbl.FontSize = App.ScreenWidth * 0.66;
                BindingContext = lbl;

            }
        }

        /// <summary>
        /// One handler serves several tap targets. It picks the action by comparing sender with
        /// each named element in turn, and the first match wins.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))//关闭页面
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // Drops the share panel 200 units, shows the dark overlay, then slides the panel
                // back to 0. The awaits make the three steps happen in order.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;

            }
            else if (sender.Equals(st_black))
            {
                // Tapping the overlay and tapping the close icon run the same sequence: hide the
                // overlay, slide the panel down, then hide it.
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

                // Records on LoginClass that a share is under way and which page started it,
                // before the panels close and the share call is made.
                LoginClass.isShare = true;
                LoginClass.JumpPage = this;
                st_fenxiang.IsVisible = false;
                st_black.IsVisible = false;

                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {

                LoginClass.isShare = true;
                LoginClass.JumpPage = this;
                st_fenxiang.IsVisible = false;
                st_black.IsVisible = false;
                // This call passes content and title in the opposite order from the "Chat" call
                // above.
                iwx.shareWebPage(Shareurl, content, title, "Friends", 分享图片);
            }
            else if (sender.Equals(lbl_replace))
            {
                // Any exception from Getstring is swallowed, so the label keeps its current text.
                try
                {
                    lbl_official.Text = Common.Getstring();
                }
                catch
                {
                }
            }   
            else if (sender.Equals(Fra_copy))
            {
                // Hands the promo text currently on screen to ISaveImage.SaveTest.
                DependencyService.Get<ISaveImage>().SaveTest(lbl_official.Text);
            }

        }



        //设置专区数据
        void LoadData()
        {
            // The loading flag keeps the scroll trigger from starting a second request for the
            // same page while one is still running. It is reset inside the callback, including
            // when handling the response throws.
            if (loading) { return; }
            loading = true;
            // The request asks for 18 products of page pageIndex, sorted by SaleNumber in
            // descending order (isASC=false). The callback is attached before GetStringByUrl
            // starts the request.
            AsyncMsg msg = new AsyncMsg();
            var url = Common.appDomain + "member/ProductList/?name=&pageIndex=" + pageIndex + "&pageCount=18&sorts=SaleNumber&isASC=false";

            Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = true; });
            msg.Completion += (obj, ee) =>
            {
                try
                {
                    List<Product> list = new List<Product>();
                    // A reply containing "error" anywhere shows an alert and leaves list empty.
                    // Processing then falls into the empty-result branch, so on page 1 the list is
                    // hidden.
                    if (obj.ToString().Contains("error"))
                    {
                        Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = false; DisplayAlert("提示", "服务端数据错误~", "知道了"); });
                    }
                    else
                    {
                        NetHelper.LoadTryTwo(obj.ToString());
                        list = NetHelper.LoadTry<Product>(obj, "Data");
                    }

                    // Products are packed into rows. Each even index starts a row, and the odd
                    // index after it fills the row's "1" fields. With 5 products, indices 0, 2 and
                    // 4 become rows 0, 1 and 2. Index 1 fills row 0 (1/2 = 0) and index 3 fills
                    // row 1. Row 2 gets no right-hand values here.
                    List<Product> sRelease = new List<Product>();
                    if (list.Count > 0)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            // A missing cashback value becomes 0, so later code sees a number.
                            if (!list[i].WdgradeCashbackP1.HasValue)
                            {
                                list[i].WdgradeCashbackP1 = 0;
                            }
                            // Both prices are formatted with two decimals, so 12.5 becomes
                            // "¥12.50" and 3 becomes "¥3.00"; the string always shows two
                            // decimals.
                            list[i].Honbao = "¥" + list[i].FavourableHongBao.ToString("0.00");
                            list[i].ShopPricemoneny = "¥" + list[i].ShopPrice.ToString("0.00");
                            // Each image is half of the screen width minus 30. For example, (390 -
                            // 30) / 2 = 180.
                            list[i].imageH = (App.ScreenWidth - 30) / 2;
                            list[i].State = true;
                            if (i % 2 == 0)
                            {
                                sRelease.Add(list[i]);

                            }
                            else
                            {

                                // If the odd product has an empty name, the row's State1 is set to
                                // false and its "1" fields are not copied.
                                if (!string.IsNullOrEmpty(list[i].Name.ToString()))
                                {
                                    sRelease[i / 2].vipMoneny1 = list[i].vipMoneny;
                                    sRelease[i / 2].Name1 = list[i].Name;
                                    sRelease[i / 2].Guid1 = list[i].Guid;
                                    sRelease[i / 2].OriginalImage1 = list[i].OriginalImage;
                                    sRelease[i / 2].State1 = true;

                                    sRelease[i / 2].ShopPricemoneny1 = list[i].ShopPricemoneny;
                                    sRelease[i / 2].Honbao1 = list[i].Honbao;
                                }
                                else
                                {
                                    sRelease[i / 2].State1 = false;
                                }
                            }
                        }

                        // Page 1 replaces ItemsSource with a new collection. Later pages append
                        // their rows to the existing one, which the list shows as it changes.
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
                                    foreach (var ss in sRelease)
                                        ShopData.Add(ss);
                                }
                                catch
                                {
                                    Stack_Loading.IsVisible = false;
                                }

                            });
                        }

                        // An empty result does not advance pageIndex, so a later trigger requests
                        // the same page again.
                        pageIndex++;
                    }
                    else
                    {
                        // With no products, page 1 hides the whole list. A later page instead
                        // shows img_Noshop as the end-of-list marker.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pageIndex == 1)
                            {
                                Stack_Loading.IsVisible = false;

                                list_Data.IsVisible = false;
                            }
                            else
                            {
                                Stack_Loading.IsVisible = false;
                                img_Noshop.IsVisible = true;
                            }
                        });
                        loading = false;
                    }

                    // Runs after both branches: it hides the spinner and releases the guard.
                    Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = false; });
                    loading = false;
                }
                catch
                {
                    loading = false;
                    Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = false; });
                }
            };
            NetHelper.GetStringByUrl(url, msg);
        }
        /// <summary>
        /// Opens the detail page for the row's first product (Guid). The tapped StackLayout's
        /// BindingContext is the row's Product.
        /// </summary>
        void TapGestureRecognizer_r(object senders, EventArgs e)
        {

            Product senderss = ((StackLayout)senders).BindingContext as Product;

            ViewHelper.OpenPage(new HongBaoDetilPage() { ProductGuid = senderss.Guid.ToString() });
        }
        /// <summary>
        /// Opens the detail page for the row's second product (Guid1).
        /// </summary>
        void TapGestureRecognizer_l(object senders, EventArgs e)
        {
            Product senderss = ((StackLayout)senders).BindingContext as Product;

            ViewHelper.OpenPage(new HongBaoDetilPage() { ProductGuid = senderss.Guid1.ToString() });
        }

        /// <summary>
        /// e.Item is a row. When more than 8 rows are loaded and the third-from-last row appears,
        /// the next page is requested. With 18 products there are 9 rows, and row 6 appearing
        /// triggers page 2. If the first page returns 16 or fewer products, there are at most 8
        /// rows and no further page is ever requested.
        /// </summary>
        void list_Data_ItemAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            if (ShopData.Count > 8 && (Product)e.Item == ShopData[ShopData.Count - 3])
            {
                LoadData();
            }

            // Shows lbl_top once row index 4 appears and more than 6 rows are loaded. Nothing here
            // hides it again.
            if (ShopData.Count > 6 && (Product)e.Item == ShopData[4])
            {
                lbl_top.IsVisible = true;
            }
        }

        /// <summary>
        /// Scrolls the first row to the center, but only when more than 6 rows are loaded.
        /// </summary>
        void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            if (ShopData.Count > 6)
            {
                list_Data.ScrollTo(ShopData[0], ScrollToPosition.Center, true);
            }
        }


        /// <summary>
        /// Loads banner list 49. Only the first ImageList entry is used.
        /// </summary>
        void LoDataNavigation()
        {
            AsyncMsg msg = new AsyncMsg();
            var url = Common.appDomain + "ShopGGlist/49";
            msg.Completion += (senders, ee) =>
            {

                try
                {
                    List<ADimg> ActivityList = NetHelper.LoadTry<ADimg>(senders, "ImageList");
                    // The banner is hidden when the list is empty or its first entry has an empty
                    // Value.
                    if (ActivityList.Count < 1)
                    {
                        Device.BeginInvokeOnMainThread(() => { img_top.IsVisible = false; });
                    }
                    else if (!string.IsNullOrEmpty(ActivityList[0].Value))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The banner height is 0.66 of the screen width, for example 257.4 on
                            // a 390-wide screen. The entry becomes the image's BindingContext,
                            // which the banner tap handler reads.
                            img_top.HeightRequest = App.ScreenWidth * 0.66;
                            img_top.Source = ActivityList[0].Value;
                            img_top.BindingContext = ActivityList[0];
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => { img_top.IsVisible = false; });
                    }
                }
                catch
                {
                }
            };
            NetHelper.GetStringByUrl(url, msg);
        }

        /// <summary>
        /// Picks the target page from the banner's ADimg. The first filled field wins, in this
        /// order: key, url, productguid, shopid, code, Country, oid, type, Active. Country and
        /// Active are tested with IsNullOrEmpty, so a whitespace-only value still counts for them.
        /// </summary>
        void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            try
            {
                ADimg session = (sender as Image).BindingContext as ADimg;
                string oid = session.oid;
                string detail = session.detail;
                string code = session.code;
                string shopid = session.shopid;
                string productguid = session.productguid;
                string txt1 = session.bewrite;
                // Keeps only the text before the first ';', so "a;b" becomes "a". The result is
                // passed as bewrite to AgentListPage.
                if (session.bewrite.Contains(';'))
                {
                    txt1 = session.bewrite.Split(';')[0];
                }
                string type = session.type;
                string url = session.url;
                string key = session.key;
                string Country = session.Country;
                string Active = session.Active;

                if (!string.IsNullOrWhiteSpace(key))
                {
                    ViewHelper.OpenPage(new CategoryListPage() { PageSource = "S", SearchName = key });
                }
                else if (!string.IsNullOrWhiteSpace(url))
                {
                    ViewHelper.OpenPage(new ActivityPage() { WebSource = url });
                }
                else if (!string.IsNullOrWhiteSpace(productguid))
                {
                    ViewHelper.OpenPage(new HongBaoDetilPage() { ProductGuid = productguid });
                }
                else if (!string.IsNullOrWhiteSpace(shopid))
                {
                    // shopid and code both open AgentListPage with the value as LevelCode. Only
                    // PageSource differs: "WH" for shopid, "GPS" for code.
                    ViewHelper.OpenPage(new AgentListPage() { LevelCode = shopid, PageSource = "WH", bewrite = txt1 });
                }
                else if (!string.IsNullOrWhiteSpace(code))
                {
                    ViewHelper.OpenPage(new AgentListPage() { LevelCode = code, PageSource = "GPS", bewrite = txt1 });
                }
                else if (!string.IsNullOrEmpty(Country))
                {
                    ViewHelper.OpenPage(new CategoryListPage() { Ooid = Country, PageSource = "O", type = "Country" });
                }
                else if (!string.IsNullOrWhiteSpace(oid))
                {
                    CategoryListPage cat = new CategoryListPage();
                    // A blank detail becomes "" instead of being left unset on the new page.
                    if (!string.IsNullOrWhiteSpace(detail))
                    {
                        cat.Odetail = detail;
                    }
                    else
                    {
                        cat.Odetail = "";
                    }

                    cat.Ooid = oid;
                    cat.PageSource = "O";

                    ViewHelper.OpenPage(cat);

                }
                else if (!string.IsNullOrWhiteSpace(type))
                {
                    // A type of "2" opens ImagePage. Any other non-blank type opens ImagePageList.
                    if (type.Equals("2"))
                    {
                        ViewHelper.OpenPage(new ImagePage.ImagePage() { type = type });
                    }
                    else
                    {
                        ViewHelper.OpenPage(new ImagePageList() { type = type });
                    }
                }
                else if (!string.IsNullOrEmpty(Active))
                {
                    // An Active value that matches none of these labels opens nothing.
                    if (Active.Equals("拼团"))
                    {
                        ViewHelper.OpenPage(new PinTuanListPage());
                    }
                    else if (Active.Equals("会员中心"))
                    {
                        ViewHelper.OpenPage(new VipContenPage());
                    }
                    else if (Active.Equals("免费拿"))
                    {
                        ViewHelper.OpenPage(new FreeNaPage());
                    }
                    else if (Active.Equals("vip赠品"))
                    {
                        ViewHelper.OpenPage(new VipTaskPage());
                    }
                    else if (Active.Equals("奢侈品")) //奢侈品
                    {
                        ViewHelper.OpenPage(new LuxuryView());
                    }
                }
            }
            catch
            {
            }
        }
    }
}
