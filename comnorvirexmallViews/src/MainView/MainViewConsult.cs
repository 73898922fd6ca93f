/*
 * Builds a home screen from several remote lists and routes taps and web links to other pages.
 * LoadData sizes the controls, loads a top web page, then runs eight loaders on separate tasks.
 * Each loader sends a request through NetHelper with an AsyncMsg; its Completion callback parses
 * ADimg or Product items and builds or binds controls on the main thread. Taps on the built tiles
 * go through shared recognizers to OnTapGestureRecognizerTapped or Tgr_Tapped, which open a page
 * chosen from the first non-blank field of the tapped ADimg. The product list below pages 18
 * products per request through GuessLikeData, sharing the loading, index and IsDown fields with
 * List_Data_ItemAppearing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Plugin.Settings;
using com.norvirex.mall.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarouselView;
using CarouselView.FormsPlugin.Abstractions;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.ImagePage;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PinTuan;

namespace com.norvirex.mall.Views.MainView
{
    public partial class MainView : ContentView
    {
        /// <summary>
        /// True from the moment GuessLikeData sends a request until its Completion or Cancel
        /// callback clears it. Those callbacks run after GuessLikeData returns.
        /// </summary>
        bool loading = false;
        /// <summary>
        /// When true, GuessLikeData returns at once. GuessLikeData sets it after every fifth page,
        /// and List_Data_ItemAppearing sets it back to false before asking for more.
        /// </summary>
        public bool IsDown= false;
        private ObservableCollection<Product> _ShopData;
        /// <summary>
        /// Created lazily on first read. GuessLikeData binds this one instance as
        /// list_Data.ItemsSource on page 1 and only appends to it afterwards. A collection assigned
        /// through the setter after that binding is not shown by the list.
        /// </summary>
        public ObservableCollection<Product> ShopData
        {
            get
            {
                if (_ShopData == null)
                    _ShopData = new ObservableCollection<Product>();
                return _ShopData;
            }
            set
            {
                _ShopData = value;
            }
        }
        public bool isShowLoad = true;
        /// <summary>
        /// Selects which of the two alternating animation phases the constructor's timer runs on
        /// its next tick.
        /// </summary>
        bool Isanimation = true;
        /// <summary>
        /// Resolved once per view through DependencyService. The loaders use it for toasts, and
        /// GuessLikeData's Cancel path uses it for Dismiss.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();

        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// Next page number for GuessLikeData. It starts at 1 and advances only after a non-empty
        /// page is processed, so an error, empty or cancelled response leaves the same page to be
        /// requested again.
        /// </summary>
        int index = 1;

        /// <summary>
        /// One shared recognizer routed to OnTapGestureRecognizerTapped. It is added to the
        /// navigation stacks, the PPTM images, the special-offer images and the ZXRZ images, whose
        /// BindingContext must be an ADimg.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Routed to Tag_Tapped, which tells its three controls apart by comparing the sender with
        /// each of them.
        /// </summary>
        TapGestureRecognizer tag = new TapGestureRecognizer();
        /// <summary>
        /// 活动图片
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Wires the recognizers and list and web view events, and starts the label animation
        /// timer. Loading no data here means LoadData must be called separately to fill the view.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
            tap.Tapped += OnTapGestureRecognizerTapped;
            tag.Tapped += Tag_Tapped;
            tgr.Tapped += Tgr_Tapped;
            // All three controls share tag, so Tag_Tapped's sender comparison is the only thing
            // that decides which page opens.
            lbl_genduo.GestureRecognizers.Add(tag);
            lbl_Cald.GestureRecognizers.Add(tag);
            img_Agent.GestureRecognizers.Add(tag);
            list_Data.ItemAppearing += List_Data_ItemAppearing;
            // Resetting SelectedItem keeps a row from staying highlighted and lets the same row be
            // tapped again. The null assignment raises ItemSelected once more with nothing
            // selected, which this handler only clears again.
            list_Data.ItemSelected += (sender, e) =>
            {
                list_Data.SelectedItem = null;
            };
            // Web_top_Navigating cancels links that carry the marker, and Web_top_Navigated
            // dispatches the same scheme for links that reach it without a Cancel result.
            web_top.Navigated += Web_top_Navigated;
            web_top.Navigating += Web_top_Navigating;

            // Ticks every 500 ms and keeps repeating because the callback returns true. The
            // animations are started without awaiting, so the calls within one phase overlap. The
            // hot images move to an offset of -10 in one phase and -5 in the other, so after the
            // first tick they bob between those two offsets and do not go back to 0.
            Device.StartTimer(new TimeSpan(0,0,0,0,500), () =>
            {
                // Phase one scales lbl_Cald to 1.1 over 200 ms, rotates it by +3, -6 and +3
                // degrees, and lifts both hot images. Every assignment in this branch sets the
                // flag to false, so the next tick takes the other branch.
                if (Isanimation)
                {
                    lbl_Cald.ScaleTo(1.1, 200);
                    Isanimation = false;
                    lbl_Cald.RelRotateTo(3, 300);
                    Isanimation = false;
                    lbl_Cald.RelRotateTo(-6, 300);
                    Isanimation = false;
                    lbl_Cald.RelRotateTo(3, 300);
                    Isanimation = false;
                    img_hot1.TranslateTo(0,-10, 100);
                    img_hot2.TranslateTo(0, -10, 100);
                }
                else
                {
                    // Phase two lowers the images to -5, rotates the label by -3 degrees and
                    // scales it back to 1, then sets the flag so the next tick returns to phase
                    // one.
                    img_hot1.TranslateTo(0, -5, 100);
                    img_hot2.TranslateTo(0, -5, 100);
                    lbl_Cald.RelRotateTo(-3, 300);
                    Isanimation = true;
                    lbl_Cald.ScaleTo(1, 200);
                }
                return true;
            });
        }
        /// <summary>
        /// Links in the top web page encode their target as "?norvirex=&lt;kind&gt;=&lt;value&gt;".
        /// Splitting on '=' gives the kind in [1] and the value in [2]; any further '=' in the
        /// value cuts it off at [2]. Several kinds expect two parts in the value separated by
        /// '&amp;' and index [1] without checking that it exists.
        /// </summary>
        private void Web_top_Navigating(object sender, WebNavigatingEventArgs e)
        {
                        string url = e.Url.ToString();
            // Only URLs that contain the marker are handled. Every other URL is left to load
            // normally inside web_top.
            if (url.Contains("?norvirex="))
            {
                // Cancelling keeps web_top on its current page while the target opens as a native
                // page.
                e.Cancel = true;
                // Splitting on '=' gives the marker prefix in [0], the kind in [1] and the value
                // in [2]. For example, a URL ending "?norvirex=S=shoes" yields kind "S" and value
                // "shoes".
                string[] norvirex = url.Split('=');
                if (norvirex[1].Equals("url"))
                {
                    ViewHelper.OpenPage(new ActivityPage
                    {
                        WebSource = norvirex[2]
                    });
                }
                if (norvirex[1].Equals("SingleProductId"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.ProductDetailsPage
                    {
                        ProductGuid = norvirex[2]
                    });
                }

                // A category code opens the category list with PageSource "d" and the code as
                // LevelCode.
                if (norvirex[1].Equals("ProductCategoryCode"))
                {
                   
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.CategoryListPage
                    {
                        PageSource = "d",
                        LevelCode = norvirex[2]
                    });

                }
                if (norvirex[1].Equals("FreeTake"))
                {
                    ViewHelper.OpenPage(new FreeNaPage());

                }
                // WH and GPS open the same AgentListPage and differ only in PageSource. A value of
                // "A1&Title" gives LevelCode "A1" and bewrite "Title".
                if (norvirex[1].Equals("WH"))
                {
                    string[] SStrLine = norvirex[2].Split('&');

                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage
                    {
                        LevelCode = SStrLine[0],
                        PageSource = "WH",
                        bewrite = SStrLine[1]
                    });

                }
                if (norvirex[1].Equals("GPS"))
                {
                    string[] SStrLine = norvirex[2].Split('&');

                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage
                    {
                        LevelCode = SStrLine[0],
                        PageSource = "GPS",
                        bewrite = SStrLine[1]
                    });

                }
                // The value is split as "oid&detail": the first part becomes Ooid and the second
                // becomes Odetail.
                if (norvirex[1].Equals("O"))
                {
                    string[] STR = norvirex[2].Split('&');

                    ViewHelper.OpenPage(new CategoryListPage
                    {
                        Odetail = STR[1],
                        Ooid = STR[0],
                        PageSource = "O"
                    });

                }
                // WHH, KEY and S form one else-if chain while the other kinds are separate ifs.
                // Because the kind strings differ, a URL still matches at most one branch.
                if (norvirex[1].Equals("WHH"))
                {

                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePage
                    { type = norvirex[2] });

                }
                else if (norvirex[1].Equals("KEY"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePageList
                    { type = norvirex[2] });

                }
                else if (norvirex[1].Equals("S"))
                {

                    ViewHelper.OpenPage(new CategoryListPage
                    {
                        PageSource = "S",
                        SearchName = norvirex[2]
                    });
                }
                // With an '&', the value is split like the O kind but PageSource is set to "H".
                // Without one, the page opens with none of its properties set.
                if (norvirex[1].Equals("H"))
                {
                    com.norvirex.mall.Views.Category.CategoryListPage page = new CategoryListPage();
                    if (norvirex[2].Contains("&"))
                    {
                        string[] STR = norvirex[2].Split('&');

                        page.Odetail = STR[1];
                        page.PageSource = "H";
                        page.Ooid = STR[0];

                    }
                    ViewHelper.OpenPage(page);
                }
                if (norvirex[1].Equals("vipproduct"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.VipListPage());
                }
                // The VIP explanation page opens only for a logged-in user. Otherwise the shared
                // ViewHelper.LoginPage opens instead.
                if (norvirex[1].Equals("vipexplain"))
                {
                    if (LoginClass.IsLogin)
                    {
                        ViewHelper.OpenPage(new VipContenPage());
                    }
                    else
                    {

                        ViewHelper.OpenPage(ViewHelper.LoginPage);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the same link scheme as Web_top_Navigating. Links that Web_top_Navigating has
        /// cancelled are skipped here.
        /// </summary>
        private void Web_top_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Result == WebNavigationResult.Cancel)
                return;
          
            string url = e.Url.ToString();
            if (url.Contains("?norvirex="))
            {
                // The branches below copy Web_top_Navigating one for one. Adding or changing a
                // link kind needs the same edit in both handlers, or the two paths will open
                // different pages for the same link.
                string[] norvirex = url.Split('=');
                if (norvirex[1].Equals("url"))
                {
                    ViewHelper.OpenPage(new ActivityPage
                    {
                      WebSource = norvirex[2]
                    });
                }
                if (norvirex[1].Equals("SingleProductId"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.ProductDetailsPage
                    {
                        ProductGuid = norvirex[2]
                    });
                }

                if (norvirex[1].Equals("ProductCategoryCode"))
                {
                   
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.CategoryListPage
                    {
                        PageSource = "d",
                        LevelCode = norvirex[2]
                    });

                }
                if (norvirex[1].Equals("FreeTake"))
                {
                    ViewHelper.OpenPage(new FreeNaPage());

                }
                // Same "code&title" split as the WH kind in Web_top_Navigating.
                if (norvirex[1].Equals("WH"))
                {
                    string[] SStrLine = norvirex[2].Split('&');

                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage
                    {
                        LevelCode = SStrLine[0],
                        PageSource = "WH",
                        bewrite = SStrLine[1]
                    });

                }
                if (norvirex[1].Equals("GPS"))
                {
                    string[] SStrLine = norvirex[2].Split('&');

                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage
                    {
                        LevelCode = SStrLine[0],
                        PageSource = "GPS",
                        bewrite = SStrLine[1]
                    });

                }
                if (norvirex[1].Equals("O"))
                {
                    string[] STR = norvirex[2].Split('&');

                    ViewHelper.OpenPage(new CategoryListPage
                    {
                        Odetail = STR[1],
                        Ooid = STR[0],
                        PageSource = "O"
                    });

                }
                if (norvirex[1].Equals("WHH"))
                {

                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePage
                    { type = norvirex[2] });

                }
                else if (norvirex[1].Equals("KEY"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePageList
                    { type = norvirex[2] });

                }
                else if (norvirex[1].Equals("S"))
                {

                    ViewHelper.OpenPage(new CategoryListPage
                    {
                        PageSource = "S",
                        SearchName = norvirex[2]
                    });
                }
                // As in Web_top_Navigating, a value without '&' opens a CategoryListPage with no
                // properties set.
                if (norvirex[1].Equals("H"))
                {
                    com.norvirex.mall.Views.Category.CategoryListPage page = new CategoryListPage();
                    if (norvirex[2].Contains("&"))
                    {
                        string[] STR = norvirex[2].Split('&');

                        page.Odetail = STR[1];
                        page.PageSource = "H";
                        page.Ooid = STR[0];

                    }
                    ViewHelper.OpenPage(page);
                }
                if (norvirex[1].Equals("vipproduct"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.VipListPage());
                }
                if (norvirex[1].Equals("vipexplain"))
                {
                    if (LoginClass.IsLogin)
                    {
                        ViewHelper.OpenPage(new VipContenPage());
                    }
                    else
                    {

                        ViewHelper.OpenPage(ViewHelper.LoginPage);
                    }
                }
            }
        }

        /// <summary>
        /// The sender must be an Image or a StackLayout whose BindingContext is an ADimg. Any other
        /// sender leaves Product null, and the first field read below throws.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            ADimg Product;
            if (! (sender is Image))
            {
                Product = (sender as StackLayout).BindingContext as ADimg;
            }
            else
            {
                Product = (sender as Image).BindingContext as ADimg;
            }
      
            string oid = Product.oid;
            string detail = Product.detail;

            //单品旗舰店
           string code = Product.code;

            string shopid = Product.shopid;
            //单个商品

            string productguid = Product.productguid;

            //线下门店旗舰店
            string type = Product.type;

            string url = Product.url;
            string key = Product.key;
            string bewrite = Product.bewrite;
            // Active is checked last, after every other target field is blank.
            string IsAcgive = Product.Active;
            // bewrite may hold "title;subtitle"; only the part before the first ';' is passed on
            // as the store title.
            if (bewrite != null && bewrite.Contains(";"))
            {
                 bewrite = Product.bewrite.Split(';')[0];
            }
            // Targets are tried in a fixed order: key, url, productguid, shopid, code, oid, type,
            // then Active. The first non-blank one wins, so an item that has both url and
            // productguid opens the web page.
            if (!string.IsNullOrWhiteSpace(key))
            {
                ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.CategoryListPage
                {
                    PageSource = "S",
                    SearchName = key

                });
            }
            else if (!string.IsNullOrWhiteSpace(url))
            {
                ViewHelper.OpenPage(new ActivityPage
                {
                    WebSource = url
                });
            }
            else if (!string.IsNullOrWhiteSpace(productguid))
            {

                ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.ProductDetailsPage
                {
                    ProductGuid = productguid
                });
            }
            else if (!string.IsNullOrWhiteSpace(shopid))
            {
                // A shop id opens the agent list as the WH kind, with the trimmed bewrite as its
                // title.
                ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage
                {
                    LevelCode = shopid,
                    PageSource = "WH",
                    bewrite = bewrite
                });
                return;

            }
            else if (!string.IsNullOrWhiteSpace(code))
            {
                // A code opens the same agent list as the GPS kind. This is the only difference
                // from the shop id branch above.
                ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage
                {
                    LevelCode = code,
                    PageSource = "GPS",
                    bewrite = bewrite
                });

                return;
            }
            else if (!string.IsNullOrWhiteSpace(oid))
            {
                CategoryListPage page = new CategoryListPage();
                // A blank detail is passed on as an empty string rather than null.
                if (!string.IsNullOrWhiteSpace(detail))
                {
                    page.Odetail = detail;
                }
                else
                {
                    page.Odetail = "";
                }
                page.Ooid = oid;
                page.PageSource = "O";

                ViewHelper.OpenPage(page);
            }
            else if (!string.IsNullOrWhiteSpace(type))
            {
                // Type "2" opens a single ImagePage, and any other non-blank type opens the
                // ImagePageList for that type.
                if (type.Equals("2"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePage
                    { type = type });


                }
                else
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePageList
                    { type = type });

                }

            }
            else if (!string.IsNullOrEmpty(IsAcgive))
            {
                if (IsAcgive.Equals("拼团"))
                {
                    ViewHelper.OpenPage(new PinTuanListPage());
                }
                else if (IsAcgive.Equals("会员中心"))
                {
                    ViewHelper.OpenPage(new VipContenPage());
                }
                else if (IsAcgive.Equals("免费拿"))
                {
                    ViewHelper.OpenPage(new FreeNaPage());
                }
                else if (IsAcgive.Equals("vip赠品"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.VipTaskPage());
                }
            }
        }

        /// <summary>
        /// Opens the first product of a paired list row, whose id stays in Guid. GuessLikeData
        /// describes how two products are packed into one row object.
        /// </summary>
        private void TapGestureRecognizer_r(object senders,EventArgs e)
        {
            // The sender must be a StackLayout bound to a Product. The direct cast throws if the
            // BindingContext is anything else.
            Product Product = (Product)(senders as StackLayout).BindingContext;

            ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.ProductDetailsPage
            {
                ProductGuid = Product.Guid.ToString()
            });
        }

        /// <summary>
        /// Opens the second product of a paired row. GuessLikeData copied that product's Guid into
        /// Guid1 on the first product's object.
        /// </summary>
        void TapGestureRecognizer_l(object senders, EventArgs e)
        {
            Product Product = (Product)(senders as StackLayout).BindingContext;

            ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.ProductDetailsPage
            {
                ProductGuid = Product.Guid1.ToString()
            });
        }
        /// <summary>
        /// Requests the next page when the row third from the end scrolls into view. For example,
        /// with 9 rows (18 products in pairs), row index 6 triggers it. With 3 or fewer rows no
        /// request is made.
        /// </summary>
        void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (ShopData.Count > 3 && ((e.Item as Product) == ShopData[ShopData.Count - 3]))
            {
                // Clearing IsDown here lifts the stop that GuessLikeData sets after every fifth
                // page, so scrolling can go on loading past it.
                IsDown = false;
                GuessLikeData();
            }
        }
        void Tag_Tapped(object sender, EventArgs e)
        {
            // Senders are compared with the three controls that share tag. Navigation is queued on
            // the main thread.
            if (sender.Equals(img_Agent))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.VipListPage());
                });

            }
            if (sender.Equals(lbl_genduo))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePageList { type = "60" });

                });
            }

            // The calendar label needs a logged-in user, and otherwise opens the shared login
            // page.
            if (sender.Equals(lbl_Cald))
            {
                if (LoginClass.IsLogin)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new CalPage());

                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        ViewHelper.OpenPage(ViewHelper.LoginPage);

                    });
                }

            }
        }

        /// <summary>
        /// Entry point for filling the view. It sizes controls, loads the top web page, runs the
        /// eight loaders in parallel, and blocks the caller until each loader method has returned.
        /// </summary>
        public void LoadData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Heights are fractions of the screen width. With a 360 width, web_top gets 169.2
                // and the other two controls get 54.
                img_YDSTD.HeightRequest = App.ScreenWidth * 0.15;
                web_top.HeightRequest = App.ScreenWidth * 0.47;
                Grid_Vipimg.HeightRequest = App.ScreenWidth * 0.15;
                // Clearing Source first makes the next assignment a change even when the address
                // is unchanged, so the page loads again on each call.
                web_top.Source = null;
                web_top.Source = "https://shop.example/shop/index.html";
            });
            // The tasks are created cold and started one by one. Each runs one loader, and every
            // loader builds its controls in its own Completion callback.
            Task task_Data = new Task(LoDataNavigation);
            Task task_PhyAdV = new Task(LoPhysicalStore);
            Task task_TM = new Task(LoSpecialOffer);
            task_Data.Start();
            task_PhyAdV.Start();
            task_TM.Start();
            Task hwzy = new Task(LoadHWZY);
            hwzy.Start();
            Task task_PPTM = new Task(LoadPPTMData);
            task_PPTM.Start();
            Task task_lunbo = new Task(Lunbo);
            task_lunbo.Start();
            Task task_Like = new Task(GuessLikeData);
            task_Like.Start();

            Task task_ZXRZ = new Task(LoadZXRZ);
            task_ZXRZ.Start();
            // WaitAll blocks the calling thread until all eight task bodies have returned.
            // Exceptions inside Completion callbacks are caught there and do not reach this call.
            Task.WaitAll(task_Data, task_PhyAdV, task_TM, hwzy, task_PPTM, task_lunbo, task_ZXRZ, task_Like);
            Device.BeginInvokeOnMainThread(() =>
            {

                // The Animation has no children, so nothing is interpolated. The lambda passed in
                // the finished position sets lbl_Cald.Scale to 2 after the 2000 ms length, and
                // returning false from repeat stops it after one run. The constructor's timer
                // keeps calling ScaleTo on the same label afterwards.
                Animation animation = new Animation();
                animation.Commit(lbl_Cald, "SimpleAnimation", 2000, 2000, Easing.Linear, (v, c) =>
                {
                    lbl_Cald.Scale = 2;
                }, () => false);
            });
        }
        /// <summary>
        /// Loads one image list, binds it to HWZYZoos and uses the first item's bewrite as the
        /// heading. An empty list only shows a toast and leaves the controls unchanged.
        /// </summary>
        public void LoadHWZY()
        {
            string aduri = Common.appDomain + "ShopGGlist/60";

            AsyncMsg adt = new AsyncMsg();
            // The empty catch swallows parse and indexing errors, so a bad response leaves the
            // section as it was with no message.
            adt.Completion += (senders, ee) =>
            {
                try
                {
                    List<ADimg> ImageList = new List<ADimg>();
                    ImageList = NetHelper.LoadTry<ADimg>(senders, "ImageList");
                    if (ImageList.Count <= 0)
                    {

                        ihud.Show_Toast("获取数据失败");
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        HWZYZoos.ItemsSource = ImageList;
                        lbl_HWZY.Text = ImageList[0].bewrite;
                    });
                }
                catch { }
            };

            NetHelper.GetStringByUrl(aduri, adt);
        }
        /// <summary>
        /// Appends one full-width promotion image per item to Stack_PPTM, each height 0.55 of the
        /// screen width (198 for a 360 width). Children are added without clearing, so every call
        /// adds another set.
        /// </summary>
        public void LoadPPTMData()
        {
            AsyncMsg PpMsg = new AsyncMsg();
            string meirongUri = Common.appDomain + "ShopGGlist/69";

            PpMsg.Completion += (senders, ee) =>
            {
                try
                {
                    // Parsing happens inside the queued action, which runs after the try block has
                    // exited. An exception thrown while parsing is therefore not caught by the
                    // catch below.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        List<ADimg> ActivityList = NetHelper.LoadTry<ADimg>(senders, "ImageList");
                        if (ActivityList.Count > 0)
                        {
                            foreach (var item in ActivityList)
                            {


                                Image Image = new Image
                                {
                                    HeightRequest = App.ScreenWidth * 0.55,

                                    Source = item.Value,

                                    Aspect = Aspect.AspectFill,
                                    BindingContext = item
                                };
                                Stack_PPTM.Children.Add(Image);

                                // Each image is bound to its ADimg and shares the tap recognizer,
                                // so taps go through OnTapGestureRecognizerTapped.
                                Image.GestureRecognizers.Add(tap);

                            }
                        }
                    });


                }
                catch { };

            };

            NetHelper.GetStringByUrl(meirongUri, PpMsg);
        }
        /// <summary>
        /// Builds the icon navigation grid from one image list. Each item becomes a StackLayout
        /// with an icon and a caption, placed five per row.
        /// </summary>
        void LoDataNavigation()
        {
            AsyncMsg Nav = new AsyncMsg();

            string uri = Common.appDomain + "ShopGGlist/65";
            // Prepends a timestamped entry to Settings.Log, so the newest entry comes first.
            Settings.Log = "log(G)" + DateTime.Now.ToString(">>>[yyyy-MM-dd HH:mm:ss]") + "。" + "\r\n\r\n" + Settings.Log;
            Nav.Completion += (senders, ee) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        List<ADimg> ImageList = NetHelper.LoadTry<ADimg>(senders, "ImageList");
                        int i = 0;
                        int j = 0;
                        foreach (ADimg item in ImageList)
                        {

                            StackLayout stack = new StackLayout
                            {
                                Spacing = 0,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                BindingContext = item
                            };
                            // The icon requests 0.16 of the screen width (57.6 for a 360 width)
                            // and is drawn at 0.7 scale.
                            Image imgNav = new Image
                            {
                                Source = item.Value,
                                HeightRequest = App.ScreenWidth * 0.16,
                                WidthRequest = App.ScreenWidth * 0.16,
                                BindingContext = item
                                ,
                                Aspect = Aspect.AspectFill,
                                Scale = 0.7

                            };

                            Label lbl = new Label
                            {
                                Text = item.bewrite,
                                FontSize = 12,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#9d9d9d"),
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            };
                            // Each item is placed by a second queued action, so i and j are read
                            // and advanced when that action runs, not when it is queued. The
                            // actions run in queue order, so items still fill row by row.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                stack.Children.Add(imgNav);
                                stack.Children.Add(lbl);
                                stack.GestureRecognizers.Add(tap);

                                Grid_Navigation.Children.Add(stack, j, i);

                                j++;
                                // Columns 0 to 4 are filled before wrapping. Seven items land in
                                // row 0, columns 0–4, and row 1, columns 0–1.
                                if (j > 4)
                                {
                                    j = 0;
                                    i++;

                                }
                            });
                        }


                    });
                }
                catch { };

            };
            NetHelper.GetStringByUrl(uri, Nav);
        }


        /// <summary>
        /// Fills five fixed image slots img_T to img_T4 from the first five items of one list.
        /// Fewer than five items shows a toast and changes nothing.
        /// </summary>
        void LoPhysicalStore()
        {
            AsyncMsg PhyAdV = new AsyncMsg();
            string PAdV = Common.appDomain + "ShopGGlist/48";

            PhyAdV.Completion += (senders, ee) =>
            {
                try
                {
                    List<ADimg> ActivityList = NetHelper.LoadTry<ADimg>(senders, "ImageList");
                    if (ActivityList.Count < 5)
                    {

                        ihud.Show_Toast("数据错误");
                        return;
                    }
                    // Captions come from bewrite as "title;subtitle". Only items 0, 1 and 3 have
                    // caption labels. Split returns at least one part, so index 0 exists, and a
                    // missing subtitle becomes an empty label. A null bewrite throws, and the
                    // empty catch ends the callback.
                    string[] TJ, TJ1, TJ3;
                    TJ = ActivityList[0].bewrite.Split(';');
                    TJ1 = ActivityList[1].bewrite.Split(';');
                    TJ3 = ActivityList[3].bewrite.Split(';');
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The four small slots share this size: (360 − 10) / 2 / 2 = 87.5 for a
                        // 360 width. The large img_T is half the width, 180.
                        double with = (App.ScreenWidth - 10) / 2 / 2;

                        img_T.Source = ActivityList[0].Value;
                        img_T.HeightRequest = App.ScreenWidth / 2;
                        img_T.WidthRequest = App.ScreenWidth / 2;

                        img_T1.Source = ActivityList[1].Value;

                        if (TJ.Length < 2)
                        {
                            lbl_TT.Text = "";

                        }
                        else
                        {
                            lbl_TT.Text = TJ[1];

                        }
                        lbl_T.Text = TJ[0];
                        if (TJ1.Length < 2)
                        {
                            lbl_T11.Text = "";

                        }
                        else
                        {
                            lbl_T11.Text = TJ1[1];

                        }
                        lbl_T1.Text = TJ1[0];
                        if (TJ3.Length < 2)
                        {
                            lbl_T33.Text = "";
                        }
                        else
                        {
                            lbl_T33.Text = TJ3[1];

                        }
                        lbl_T3.Text = TJ3[0];
                        img_T1.HeightRequest = with;
                        img_T2.HeightRequest = with;

                        img_T1.WidthRequest = with;
                        img_T2.WidthRequest = with;

                        img_T2.Source = ActivityList[2].Value;
                        img_T3.Source = ActivityList[3].Value;
                        img_T4.Source = ActivityList[4].Value;

                        img_T3.HeightRequest = with;
                        img_T4.HeightRequest = with;

                        img_T3.WidthRequest = with;
                        img_T4.WidthRequest = with;

                        img_T.BindingContext = ActivityList[0];
                        img_T1.BindingContext = ActivityList[1];

                        img_T2.BindingContext = ActivityList[2];
                        img_T3.BindingContext = ActivityList[3];
                        img_T4.BindingContext = ActivityList[4];

                        // These slots use tgr, so their taps go through Tgr_Tapped rather than
                        // OnTapGestureRecognizerTapped. Each call adds the recognizer to the same
                        // images again.
                        img_T.GestureRecognizers.Add(tgr);
                        img_T1.GestureRecognizers.Add(tgr);
                        img_T2.GestureRecognizers.Add(tgr);
                        img_T3.GestureRecognizers.Add(tgr);
                        img_T4.GestureRecognizers.Add(tgr);
                    });

                }
                catch { }

            };

            NetHelper.GetStringByUrl(PAdV, PhyAdV);
        }



        /// <summary>
        /// Same five-slot layout as LoPhysicalStore but on the img_TJ controls. With fewer than
        /// five items it returns without a toast, and its images use the shared tap recognizer.
        /// </summary>
        void LoSpecialOffer()
        {
            AsyncMsg TM = new AsyncMsg();
            string TMUri = Common.appDomain + "ShopGGlist/67";

            TM.Completion += (senders, ee) =>
            {
                try
                {
                    List<ADimg> ActivityList = NetHelper.LoadTry<ADimg>(senders, "ImageList");
                    if (ActivityList.Count >= 5)
                    {
                        string[] TJ, TJ1, TJ3;
                        TJ = ActivityList[0].bewrite.Split(';');
                        TJ1 = ActivityList[1].bewrite.Split(';');
                        TJ3 = ActivityList[3].bewrite.Split(';');
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Small-slot size, worked the same way as in LoPhysicalStore: 87.5 for
                            // a 360 width.
                            double with = (App.ScreenWidth - 10) / 2 / 2;
                            img_TJ.Source = ActivityList[0].Value;
                            img_TJ.HeightRequest = App.ScreenWidth / 2;
                            img_TJ.WidthRequest = App.ScreenWidth / 2;

                            if (TJ.Length < 2)
                            {
                                lbl_TJTJ.Text = "";
                            }
                            else
                            {
                                lbl_TJTJ.Text = TJ[1];

                            }
                            lbl_TJ.Text = TJ[0];

                            if (TJ1.Length < 2)
                            {
                                lbl_TJ11.Text = "";
                            }
                            else

                            {
                                lbl_TJ11.Text = TJ1[1];

                            }
                            lbl_TJ1.Text = TJ1[0];

                            img_TJ1.Source = ActivityList[1].Value;
                            img_TJ1.HeightRequest = with;
                            img_TJ2.HeightRequest = with;

                            img_TJ1.WidthRequest = with;
                            img_TJ2.WidthRequest = with;

                            img_TJ2.Source = ActivityList[2].Value;
                            if (TJ3.Length < 2)
                            {
                                lbl_TJ33.Text = "";
                            }
                            else
                            {
                                lbl_TJ33.Text = TJ3[1];

                            }
                            lbl_TJ3.Text = TJ3[0];
                            img_TJ3.Source = ActivityList[3].Value;
                            img_TJ4.Source = ActivityList[4].Value;

                            img_TJ3.HeightRequest = with;
                            img_TJ4.HeightRequest = with;

                            img_TJ3.WidthRequest = with;
                            img_TJ4.WidthRequest = with;

                            img_TJ.BindingContext = ActivityList[0];
                            img_TJ1.BindingContext = ActivityList[1];

                            img_TJ2.BindingContext = ActivityList[2];
                            img_TJ3.BindingContext = ActivityList[3];
                            img_TJ4.BindingContext = ActivityList[4];

                            img_TJ.GestureRecognizers.Add(tap);
                            img_TJ1.GestureRecognizers.Add(tap);
                            img_TJ2.GestureRecognizers.Add(tap);
                            img_TJ3.GestureRecognizers.Add(tap);
                            img_TJ4.GestureRecognizers.Add(tap);
                        });

                    }
                }
                catch { };

            };
            NetHelper.GetStringByUrl(TMUri, TM);


        }

        /// <summary>
        /// Builds a horizontal strip of product tiles showing image, shop price and struck-through
        /// market price. Each tile opens the product's detail page when tapped.
        /// </summary>
        void Lunbo()
        {


            AsyncMsg LunboData = new AsyncMsg();
            string url2 = Common.appDomain + "product/IndexProduct";

            LunboData.Completion += (senders, ee) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        List<Product> ShopDataSources = NetHelper.LoadTry<Product>(senders, "Data");
                        // No products hides the whole Stack_Flip section instead of leaving an
                        // empty strip.
                        if (ShopDataSources.Count <= 0 || ShopDataSources == null)
                        {
                            Stack_Flip.IsVisible = false;
                            return;
                        }

                        if (ShopDataSources.Count > 0)
                        {

                            for (int i = 0; i < ShopDataSources.Count; i++)
                            {
                                // Tile size scales with the screen. For a 360 width, each tile is
                                // 75.6 wide and 81.0 tall, and its image requests about 79.1
                                // square.
                                StackLayout stack = new StackLayout
                                {

                                    BackgroundColor = Color.White,
                                    Orientation = StackOrientation.Vertical,
                                    WidthRequest = (App.ScreenWidth - 20) / 4.5,

                                    HeightRequest = (App.ScreenWidth - 20) / 4.2,
                                    Spacing = 1,

                                    BindingContext = ShopDataSources[i],
                                };

                                stack.Children.Add(new Image
                                {
                                    Source = ShopDataSources[i].SmallImage,
                                    WidthRequest = (App.ScreenWidth - 20) / 4.3,
                                    HeightRequest = (App.ScreenWidth - 20) / 4.3,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center
                                });
                                stack.Children.Add(new Label
                                {
                                    Text = "¥" + ShopDataSources[i].ShopPrice.ToString(),
                                    FontSize = com.norvirex.mall.Controls.Style.DistributionFontSize,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    TextColor = Color.FromHex("#c83015"),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    HorizontalTextAlignment = TextAlignment.Center
                                });
                                // CustomLabel with IsStrikeThrough shows the market price as a
                                // crossed-out reference next to the shop price.
                                stack.Children.Add(new CustomLabel
                                {
                                    Text = "¥" + ShopDataSources[i].MarketPrice,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    FontSize = 10,
                                    IsStrikeThrough = true,
                                    TextColor = Color.Silver,
                                    VerticalOptions = LayoutOptions.Start,
                                    HorizontalTextAlignment = TextAlignment.Center
                                });
                                stack_lunbo.Children.Add(stack);
                                // Each tile gets its own local recognizer, which hides the shared
                                // tap field inside this loop. The handler opens the tile's Product
                                // by Guid, like TapGestureRecognizer_r.
                                TapGestureRecognizer tap = new TapGestureRecognizer();
                                stack.GestureRecognizers.Add(tap);

                                tap.Tapped += (sender, e) =>
                                {

                                    Product Product = (Product)(sender as StackLayout).BindingContext;

                                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.ProductDetailsPage
                                    {
                                        ProductGuid = Product.Guid.ToString()
                                    });
                                };
                            }
                        }
                    });


                }
                catch { };

            };

            NetHelper.GetStringByUrl(url2, LunboData);
        }
        /// <summary>
        /// Lays one image list out in a new three-column Grid and adds that grid to Grid_ZXRZ.
        /// Every call adds another grid.
        /// </summary>
        void LoadZXRZ()
        {
            AsyncMsg MM = new AsyncMsg();
            string uri = Common.appDomain + "ShopGGlist/70";

            MM.Completion += (senders, ee) =>
            {
                try
                {
                    List<ADimg> ActivityList = NetHelper.LoadTry<ADimg>(senders, "ImageList");
                    if (ActivityList.Count <= 0)
                    {
                        ihud.Show_Toast("数据错误");
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        int i = 0;
                        int j = 0;
                        Grid grid = new Grid
                        {
                            RowSpacing = 5,
                            ColumnSpacing = 5
                        };
                        foreach (ADimg item in ActivityList)
                        {

                            // Each image requests (W − 40) / 3 per side, about 106.7 for a 360
                            // width, which leaves room for the 5-unit spacing.
                            Image Image = new Image
                            {
                                Source = item.Value,

                                HeightRequest = (App.ScreenWidth - 40) / 3,


                                WidthRequest = (App.ScreenWidth - 40) / 3,

                                BindingContext = item
                            };

                            Image.GestureRecognizers.Add(tap);
                            grid.Children.Add(Image, j, i);

                            j++;
                            // Columns 0 to 2 are filled before wrapping, so four items take row 0
                            // and the first cell of row 1.
                            if (j > 2)
                            {
                                j = 0;
                                i++;

                            }
                        }

                        Grid_ZXRZ.Children.Add(grid);
                    });


                }
                catch { }

            };

            NetHelper.GetStringByUrl(uri, MM);
        }

        /// <summary>
        /// Loads one page of 18 products for the list, packs them two to a row and appends the rows
        /// to ShopData. List_Data_ItemAppearing calls it again as the user nears the end of the
        /// list.
        /// </summary>
        public void GuessLikeData()
        {

            // After a fifth page IsDown stops further loads until List_Data_ItemAppearing clears
            // it.
            if (IsDown)
            {
                return;
            }
            // The loading flag keeps only one request in flight; it is cleared on the error,
            // empty, success, exception and Cancel paths.
            if (loading)
                return;
            loading = true;

            AsyncMsg Like = new AsyncMsg();

            Device.BeginInvokeOnMainThread(() => {

                Stack_Loading.IsVisible = true;

            });

            // The page number comes from index and the page size is fixed at 18, so a full page
            // gives 9 rows.
            string Carurl = Common.appDomain + "product/LikeProduct20171101?pageIndex=" + index + "&pageCount=18";
            Like.Completion += (senders, ee) =>
            {
                try
                {
                    List<Product> ShopDataSource = new List<Product>();
                    // The raw response is checked for the text "error" before parsing. A match
                    // hides the spinner, shows a toast and leaves index unchanged.
                    if (senders.ToString().Contains("error"))
                    {
                        Device.BeginInvokeOnMainThread(() => {

                            Stack_Loading.IsVisible = false;

                            ihud.Show_Toast("服务端数据错误~");
                        });

                        loading = false;
                        return;
                    }
                    ShopDataSource = NetHelper.LoadTry<Product>(senders, "Data");
                    if (ShopDataSource.Count == 0)
                    {
                        // The empty-list image is shown only while ViewHelper.mainview is visible.
                        // Either way, loading is cleared and index is not advanced.
                        if (ViewHelper.mainview.IsVisible)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Loading.IsVisible = false;
                                img_Noshop.IsVisible = true;
                            });

                        }
                        loading = false;
                        return;
                    }
                    List<Product> ShopDataSources = new List<Product>();

                    for (int i = 0; i < ShopDataSource.Count; i++)
                    {
                        // A missing cashback percentage counts as 0, so the VIP price equals the
                        // shop price.
                        if (!ShopDataSource[i].WdgradeCashbackP1.HasValue) ShopDataSource[i].WdgradeCashbackP1 = 0;
                        // The VIP price is ShopPrice × (1 − P1 / 100), formatted to two decimals.
                        // A price of 100 with 15 gives "¥85.00".
                        ShopDataSource[i].vipMoneny = "¥" + (Convert.ToDouble(ShopDataSource[i].ShopPrice) * (1 - Convert.ToDouble(ShopDataSource[i].WdgradeCashbackP1) / 100)).ToString("0.00");
                        ShopDataSource[i].ShopPricemoneny = "¥" + ShopDataSource[i].ShopPrice.ToString();
                        // Each product image takes half the width minus margins: (360 − 30) / 2 =
                        // 165 for a 360 width.
                        ShopDataSource[i].imageH = (App.ScreenWidth - 30) / 2;

                        ShopDataSource[i].State = true;

                        // An even i starts a new row at position i / 2, and the odd i + 1 copies
                        // its fields into that row's second slot. Products 0–4 become rows {0,1},
                        // {2,3}, {4}. The row is added at the even index before the odd index
                        // reaches it, so ShopDataSources[i / 2] exists when it is read.
                        if (i % 2 == 0)
                        {
                            ShopDataSources.Add(ShopDataSource[i]);

                        }
                        else
                        {

                            if (!string.IsNullOrEmpty(ShopDataSource[i].Name.ToString()))
                            {
                                ShopDataSources[i / 2].vipMoneny1 = ShopDataSource[i].vipMoneny;
                                ShopDataSources[i / 2].Name1 = ShopDataSource[i].Name;
                                ShopDataSources[i / 2].Guid1 = ShopDataSource[i].Guid;
                                ShopDataSources[i / 2].OriginalImage1 = ShopDataSource[i].OriginalImage;
                                ShopDataSources[i / 2].State1 = true;
                                ShopDataSources[i / 2].ShopPricemoneny1 = ShopDataSource[i].ShopPricemoneny;
                            }
                            else
                            {
                                // An odd product with an empty name is not copied, and the row's
                                // second slot is marked with State1 = false.
                                ShopDataSources[i / 2].State1 = false;
                            }


                        }

                    }

                    // Each row is appended in its own queued action. The actions run in order, so
                    // rows keep the page order.
                    foreach (var item in new ObservableCollection<Product>(ShopDataSources))
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShopData.Add(item);
                        });
                    }
                    // Only the first page binds the collection. Later pages appear through
                    // ObservableCollection change notifications on the same ShopData instance.
                    if (index.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            list_Data.ItemsSource = ShopData;
                        });
                    }
                    // Pages 5, 10, 15 and so on set IsDown, checked before index moves to the next
                    // page number.
                    if (index % 5 == 0)
                    {
                        IsDown = true;

                    }
                    index++;
                    loading = false;
                    Device.BeginInvokeOnMainThread(() => {

                        Stack_Loading.IsVisible = false;

                    });
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() => {

                        Stack_Loading.IsVisible = false;

                    });
                    loading = false;
                }
            };
            // A cancelled request hides the spinner, dismisses the HUD and clears loading. index
            // is unchanged, so the same page is asked for next time.
            Like.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() => {

                    Stack_Loading.IsVisible = false;

                    ihud.Dismiss();
                });
                loading = false;
            };
            NetHelper.GetStringByUrl(Carurl, Like);

        }

        /// <summary>
        /// Shared tap handler for navigation, promotion and image tiles. It works like Tgr_Tapped,
        /// but adds a Country target checked before oid and a luxury Active value. The group-buy
        /// result page's shortcut icons open their links through it too.
        /// </summary>
        internal void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            // Same sender rule as Tgr_Tapped: it must be an Image or a StackLayout whose
            // BindingContext is an ADimg.
            ADimg Product;
            if (!(sender is Image))
            {
                Product = (sender as StackLayout).BindingContext as ADimg;
            }
            else
            {
                Product = (sender as Image).BindingContext as ADimg;
            }
        
            string oid = Product.oid;
            string detail = Product.detail;

            //单品旗舰店
            string code = Product.code;

            string shopid = Product.shopid;
            //单个商品

            string productguid = Product.productguid;
            string bewrite = Product.bewrite;
            // Only the title before the first ';' is passed on as the store title, as in
            // Tgr_Tapped.
            if (bewrite != null && bewrite.Contains(";"))
            {
                bewrite = Product.bewrite.Split(';')[0];
            }
            //线下门店旗舰店
            string type = Product.type;

            string url = Product.url;
            string key = Product.key;
            string Country = Product.Country;

            string IsAcgive = Product.Active;
            // Priority order: key, url, productguid, shopid, code, Country, oid, type, then
            // Active. The first non-blank field decides, and the rest are ignored.
            if (!string.IsNullOrWhiteSpace(key))
            {
                ViewHelper.OpenPage(new CategoryListPage
                {
                    PageSource = "S",
                    SearchName = key

                });
            }
            else if (!string.IsNullOrWhiteSpace(url))
            {
                ViewHelper.OpenPage(new ActivityPage
                {
                    WebSource = url
                });
            }
            else if (!string.IsNullOrWhiteSpace(productguid))
            {

                ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.ProductDetailsPage
                {
                    ProductGuid = productguid
                });
            }
            else if (!string.IsNullOrWhiteSpace(shopid))
            {
                ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage
                {
                    LevelCode = shopid,
                    PageSource = "WH",
                    bewrite = bewrite
                });
                return;

            }
            else if (!string.IsNullOrWhiteSpace(code))
            {
                ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage
                {
                    LevelCode = code,
                    PageSource = "GPS",
                    bewrite = bewrite
                });

                return;
            }
            else if (!string.IsNullOrEmpty(Country))
            {
                // A country opens the category list with the country as Ooid, PageSource "O" and
                // type "Country", which sets it apart from a plain oid target.
                ViewHelper.OpenPage(new CategoryListPage
                {
                    Ooid = Country,
                    PageSource = "O",
                    type = "Country"
                });
            }
            else if (!string.IsNullOrWhiteSpace(oid))
            {
                CategoryListPage page = new CategoryListPage();
                // A blank detail is passed on as an empty string rather than null.
                if (!string.IsNullOrWhiteSpace(detail))
                {
                    page.Odetail = detail;
                }
                else
                {
                    page.Odetail = "";
                }
                page.Ooid = oid;
                page.PageSource = "O";

                ViewHelper.OpenPage(page);
            }
            else if (!string.IsNullOrWhiteSpace(type))
            {
                // Type "2" opens a single ImagePage, and other types open ImagePageList.
                if (type.Equals("2"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePage
                    { type = type });


                }
                else
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.ImagePage.ImagePageList
                    { type = type });

                }

            }
            else if (!string.IsNullOrEmpty(IsAcgive))
            {
                // Active must match one of five fixed labels exactly, and any other value opens
                // nothing.
                if (IsAcgive.Equals("拼团"))
                {
                    ViewHelper.OpenPage(new PinTuanListPage());
                }
                else if (IsAcgive.Equals("会员中心"))
                {
                    ViewHelper.OpenPage(new VipContenPage());
                }
                else if (IsAcgive.Equals("免费拿"))
                {
                    ViewHelper.OpenPage(new FreeNaPage());
                }
                else if (IsAcgive.Equals("vip赠品"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.VipTaskPage());
                }
                else if (IsAcgive.Equals("奢侈品"))
                {
                    ViewHelper.OpenPage(new com.norvirex.mall.Views.RareFlashlights.LuxuryView());
                }
            }
        }
        public void List()
        {


        }
        void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // The sender must be an Image bound to a PinTuan model. The cast throws on any other
            // BindingContext.
            com.norvirex.mall.Models.PinTuan Product = (com.norvirex.mall.Models.PinTuan)(sender as Image).BindingContext;

            ViewHelper.OpenPage(new com.norvirex.mall.Views.PinTuan.PinTuanDetailPage
            {
                ProductGuid = Product.Productguid
            });
        }

        public void scrollTop()
        {
            // Scrolls list_Data back to its top.
            list_Data.ScrollToTop();
        }
        public void scrollLike()
        {

            // Scrolls the first product row to the top without animation. The Count guard keeps
            // ShopData[0] from being read while the list is empty.
            if (ShopData.Count > 0)
                list_Data.ScrollTo(ShopData[0], ScrollToPosition.Start, false);
        }




    }

}
