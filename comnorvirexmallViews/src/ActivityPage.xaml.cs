/*
 * Shows the web page held in WebSource in a WebView and turns links that carry "?norvirex=" into
 * native pages opened through ViewHelper. Each time it appears it checks the network first. With
 * Type "Bill" it also shows the share and save-image controls, builds the share title and fetches
 * an image address for saving. The State flag makes the WebView source get assigned only once. A
 * single tap recognizer serves the close image, the share controls and the four share targets, and
 * Tap_Tapped tells them apart by sender; QQState, cleared on iOS, greys out and blocks the two iqq
 * targets.
 */
using System;
using AsNum.XFControls.AvLoading;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.ImagePage;
using com.norvirex.mall.Views.PersonalCenter;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    public partial class ActivityPage : ContentPage
    {
        
        /// <summary>
        /// Address loaded into Web_view. It is read only in OnAppearing, so it must be set, as the
        /// link handlers do with an object initializer, before the page first appears.
        /// </summary>
        public string WebSource { get; set; }

        /// <summary>
        /// The same recognizer is attached to many views, and Tap_Tapped branches on the sender, so
        /// any view added here also needs a branch there.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        iWX iwx = DependencyService.Get<iWX>();
		iQQ iqq = DependencyService.Get<iQQ>();
		ISaveImage isaveimage = DependencyService.Get<ISaveImage>();

        /// <summary>
        /// Link sent with every share. Being a field initializer, it captures the member login ID
        /// when the page object is built, not when the share happens.
        /// </summary>
        string url = Common.wfxDomain + "/jiemi.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
        /// <summary>
        /// Set to false on iOS in OnAppearing and never set back; while false, the two iqq targets
        /// show a toast instead of sharing.
        /// </summary>
        bool QQState = true;
        /// <summary>
        /// Share title; it stays empty unless Type is "Bill", which is also the only case where the
        /// share controls are made visible.
        /// </summary>
        string title = string.Empty;
        string Contentx = "我在好物坊购物赚钱真的很开心，赶快来加入我们吧";
		/// <summary>
		/// Image address passed as an argument of every share call.
		/// </summary>
		string ShareUrl = Common.wfxDomain + "images/jiemi.png";

        /// <summary>
        /// Filled by the LoadImage callback; Button_Clicked treats an empty value as not yet
        /// loaded.
        /// </summary>
        string Saveimage = string.Empty;
        /// <summary>
        /// Only the value "Bill" changes behaviour; it is compared with Equals in OnAppearing, so
        /// it must stay non-null and should be set before the page appears.
        /// </summary>
        public string Type = string.Empty;
        /// <summary>
        /// Stays true until an appearance with network assigns WebSource, so later appearances keep
        /// whatever the WebView currently shows instead of reloading it.
        /// </summary>
        bool State = true;
        public ActivityPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                // Extra top and bottom padding on iPhone X style screens.
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            // The page closes itself through img_Close instead of a navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);
            img_Close.GestureRecognizers.Add(tap);
            tap.Tapped += Tap_Tapped;

            // Both events route norvirex links: Navigating cancels them and Navigated skips
            // cancelled results, so a link is not opened twice.
            Web_view.Navigated += Web_view_Navigated;
            Web_view.Navigating += Web_view_Navigating;

            lbl_fengxian.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);
            Stack_HY.GestureRecognizers.Add(tap);
			Stack_KJ.GestureRecognizers.Add(tap);
			Stack_WXF.GestureRecognizers.Add(tap);
			Stack_WXQ.GestureRecognizers.Add(tap);
			img_Share_Close.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Special links look like "page?norvirex=S=shoes". Splitting on '=' gives ["page?norvirex",
        /// "S", "shoes"]: index 1 is the key and index 2 the value. A value holding '=' is cut at
        /// it.
        /// </summary>
        void Web_view_Navigating(object sender, WebNavigatingEventArgs e)
        {
            string idd = e.Url.ToString();
            // Links without the marker fall through and load normally in the WebView.
            if (idd.Contains("?norvirex="))
            {
                // Cancelled before dispatch so the WebView does not try to load the special link
                // itself.
                e.Cancel = true;
                // A bare key such as "page?norvirex=FreeTake" gives only two parts; this is enough
                // for keys like FreeTake that never read index 2.
                string[] strr = idd.Split('=');
                // This test stands alone, so after it the else-if chain below still runs, but no
                // other key equals "url".
                if (strr[1].Equals("url"))
                {
                    // The nested page keeps an empty Type, so it shows no share or save-image
                    // controls.
                    ViewHelper.OpenPage(new ActivityPage { WebSource = strr[2] }, false);
                }
                if (strr[1].Equals("SingleProductId"))
                {
                    ViewHelper.OpenPage(new ProductDetailsPage { ProductGuid = strr[2] }, false);
                }
                else if (strr[1].Equals("ProductCategoryCode"))
                {
                    ViewHelper.OpenPage(new CategoryListPage { PageSource = "d", LevelCode = strr[2] }, false);
                }
                else if (strr[1].Equals("FreeTake"))
                {
                    ViewHelper.OpenPage(new FreeNaPage(), false);
                }
                else if (strr[1].Equals("WH"))
                {
                    // Value split on '&': "A01&text" gives LevelCode "A01" and bewrite "text"; a
                    // value without '&' has no index 1.
                    var cxint = strr[2].Split('&');
                    ViewHelper.OpenPage(new AgentListPage()
                    {
                        LevelCode = cxint[0],
                        PageSource = "WH",
                        bewrite = cxint[1]
                    }, false);
                }
                else if (strr[1].Equals("GPS"))
                {
                    // Same value shape as WH, only PageSource differs.
                    var cxint = strr[2].Split('&');
                    ViewHelper.OpenPage(new AgentListPage()
                    {
                        LevelCode = cxint[0],
                        PageSource = "GPS",
                        bewrite = cxint[1]
                    }, false);
                }
                else if (strr[1].Equals("O"))
                {
                    // First part becomes Ooid, second Odetail: "12&abc" gives Ooid "12", Odetail
                    // "abc".
                    var cxint = strr[2].Split('&');
                    ViewHelper.OpenPage(new CategoryListPage { Odetail = cxint[1], Ooid = cxint[0], PageSource = "O" }, false);
                }
                else if (strr[1].Equals("WHH"))
                {
                    ViewHelper.OpenPage(new Views.ImagePage.ImagePage { type = strr[2] }, false);
                }
                else if (strr[1].Equals("KEY"))
                {
                    ViewHelper.OpenPage(new Views.ImagePage.ImagePageList { type = strr[2] }, false);
                }
                else if (strr[1].Equals("S"))
                {
                    ViewHelper.OpenPage(new CategoryListPage
                    {
                        PageSource = "S",
                        SearchName = strr[2]
                    }, false);
                }
                else if (strr[1].Equals("H"))
                {
                    CategoryListPage ssy = new CategoryListPage();
                    // Without '&' the page opens with its default properties and PageSource is not
                    // set to "H".
                    if (strr[2].Contains("&"))
                    {
                        string[] z = strr[2].Split('&');
                        ssy.Odetail = z[1];
                        ssy.PageSource = "H";
                        ssy.Ooid = z[0];
                    }
                    ViewHelper.OpenPage(ssy, false);
                }
                else if (strr[1].Equals("vipproduct"))
                {
                    ViewHelper.OpenPage(new VipListPage(), false);
                }
                else if (strr[1].Equals("vipexplain"))
                {
                    // Only vipexplain checks login; a guest is sent to the shared
                    // ViewHelper.LoginPage instead.
                    if (LoginClass.IsLogin)
                    {
                        ViewHelper.OpenPage(new VipContenPage(), false);
                    }
                    else
                    {
                        ViewHelper.OpenPage(ViewHelper.LoginPage, false);
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Without network only Stack_NoNetwork is shown and nothing else on this path runs,
            // State included, so a later appearance with network still loads WebSource.
            if (Common.isNetwork())
            {
                Grid_Content.IsVisible = true;
                Stack_NoNetwork.IsVisible = false;
                if (Type.Equals("Bill"))
                {

                    lbl_fengxian.IsVisible = true;
                    Stack_Saveimage.IsVisible = true;
                    // Title prefers the real name and falls back to the login ID.
                    if (string.IsNullOrEmpty(LoginClass.Login_RealName))
                    {
                        title = "我是" + LoginClass.Login_MemLoginID;
                    }
                    else
                    {
                        title = "我是" + LoginClass.Login_RealName;
                    }
                    // Runs on every appearance with network in Bill mode, so Saveimage is
                    // refreshed each time.
                    LoadImage();
                }
                if (State)
                {
                    // On failure the error label replaces the WebView, but the source is still
                    // assigned below and State is still cleared.
                    if (!Common.GetNetwork(WebSource))
                    {
                        Web_view.IsVisible = false;
                        lbl_Error.IsVisible = true;
                    }
                    Web_view.Source = WebSource;
                    State = false;
                }

                // Repeated on every appearance; it only greys the iqq labels and sets QQState,
                // which the iqq branches of Tap_Tapped check.
                if (Device.RuntimePlatform.ToString() == "iOS")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        QQState = false;
                        lbl_HY.TextColor = Color.FromHex("#9a999a");
                        lbl_KJ.TextColor = Color.FromHex("#9a999a");
                    });
                }
            }
            else
            {
                Grid_Content.IsVisible = false;
                Stack_NoNetwork.IsVisible = true;
            }

        }
        /// <summary>
        /// Requests the image address for the current member; the AsyncMsg callback stores the
        /// response's Data field in Saveimage. Until the callback runs, Saveimage keeps its
        /// previous value, which is empty on the first load.
        /// </summary>
        private void LoadImage()
        {

            // This local url hides the share-link field of the same name and is used only for this
            // request.
            string url = Common.appDomain + "GetJieMiImg/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg amsg = new AsyncMsg();
            amsg.Completion += (object Jsondata, string Jsone) =>
            {
                JObject jobj = NetHelper.LoadTryTwo(Jsondata.ToString());
                // When LoadTryTwo gives null, a toast is shown on the main thread and Saveimage is
                // left unchanged.
                if (jobj == null)
                {
					Device.BeginInvokeOnMainThread(() =>
					{
						ihud.Show_Toast("获取图片失败");
					});
                    return;
				}
                Saveimage = jobj["Data"].ToString();
            };
            NetHelper.GetStringByUrl(url, amsg);
        }

        /// <summary>
        /// Same key table as Web_view_Navigating, except the url and vip keys are not handled. The
        /// catch swallows errors such as a missing '&amp;'.
        /// </summary>
        private void Web_view_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Links cancelled in Navigating arrive here with Cancel and are skipped, so they do
            // not open a second page.
            if (e.Result == WebNavigationResult.Cancel)
                return;
            try
            {
                string idd = e.Url.ToString();
                if (idd.Contains("?norvirex="))
                {
                    string[] strr = idd.Split('=');
                    if (strr[1].Equals("SingleProductId"))
                    {
                        ViewHelper.OpenPage(new ProductDetailsPage { ProductGuid = strr[2] }, false);
                    }
                    else if (strr[1].Equals("ProductCategoryCode"))
                    {
                        ViewHelper.OpenPage(new CategoryListPage { PageSource = "d", LevelCode = strr[2] }, false);
                    }
                    else if (strr[1].Equals("FreeTake"))
                    {
                        ViewHelper.OpenPage(new FreeNaPage(), false);
                    }
                    else if (strr[1].Equals("WH"))
                    {
                        var cxint = strr[2].Split('&');
                        ViewHelper.OpenPage(new AgentListPage()
                        {
                            LevelCode = cxint[0],
                            PageSource = "WH",
                            bewrite = cxint[1]
                        }, false);
                    }
                    else if (strr[1].Equals("GPS"))
                    {
                        var cxint = strr[2].Split('&');
                        ViewHelper.OpenPage(new AgentListPage()
                        {
                            LevelCode = cxint[0],
                            PageSource = "GPS",
                            bewrite = cxint[1]
                        }, false);
                    }
                    else if (strr[1].Equals("O"))
                    {
                        var cxint = strr[2].Split('&');
                        ViewHelper.OpenPage(new CategoryListPage { Odetail = cxint[1], Ooid = cxint[0], PageSource = "O" }, false);
                    }
                    else if (strr[1].Equals("WHH"))
                    {
                        ViewHelper.OpenPage(new Views.ImagePage.ImagePage { type = strr[2] }, false);
                    }
                    else if (strr[1].Equals("KEY"))
                    {
                        ViewHelper.OpenPage(new Views.ImagePage.ImagePageList { type = strr[2] }, false);
                    }
                    else if (strr[1].Equals("S"))
                    {
                        ViewHelper.OpenPage(new CategoryListPage
                        {
                            PageSource = "S",
                            SearchName = strr[2]
                        }, false);
                    }
                    else if (strr[1].Equals("H"))
                    {
                        CategoryListPage ssy = new CategoryListPage();
                        if (strr[2].Contains("&"))
                        {
                            string[] z = strr[2].Split('&');
                            ssy.Odetail = z[1];
                            ssy.PageSource = "H";
                            ssy.Ooid = z[0];
                        }
                        ViewHelper.OpenPage(ssy, false);
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Closes the page, animates the share panel or starts a share, depending on which view
        /// raised the tap.
        /// </summary>
        private async void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            //打开分享
            else if (sender.Equals(lbl_fengxian))
            {
                // Slides the panel 200 units down over 250 ms, shows the dark backdrop, then
                // slides the panel back into place; it is made visible only after the animations
                // finish.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            //分享黑色的
            else if (sender.Equals(st_black))
            {
                // Hides the backdrop first, then slides the panel down and hides it; the close
                // image below does the same.
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            //关闭分享按钮
            else if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            //微信朋友
            else if (sender.Equals(Stack_WXF))
            {
                // Each share target checks the network first and shows a toast on the main thread
                // instead of sharing.
                if (!Common.isNetwork())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                    });
                    return;
                }
                // The fourth argument picks the target: "Chat" here, "Friends" for the next
                // branch.
                iwx.shareWebPage(url, title, Contentx, "Chat", ShareUrl);
            }
            //朋友圈
            else if (sender.Equals(Stack_WXQ))
            {
                if (!Common.isNetwork())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                    });
                    return;
                }
                iwx.shareWebPage(url, title, Contentx, "Friends", ShareUrl);
            }
            //QQ好友
            else if (sender.Equals(Stack_HY))
            {
                // The QQState check comes before the network check, so on iOS this toast shows
                // even when offline.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                if (!Common.isNetwork())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                    });
                    return;
                }
                // The last argument picks the target: "hy" here, "kj" for the next branch.
                iqq.QQShare(url, title, Contentx, ShareUrl, "hy");
            }//QQ空间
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
                if (!Common.isNetwork())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                    });
                    return;
                }
                iqq.QQShare(url, title, Contentx, ShareUrl, "kj");
            }
        }
        /// <summary>
        /// Saves the fetched image through the ISaveImage service, or shows a toast if LoadImage
        /// has not yet filled Saveimage.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {//保存图片
			if (!string.IsNullOrEmpty(Saveimage))
			{
                isaveimage.SaveNetImage(Saveimage);
			}
			else
			{
                ihud.Show_Toast("图片还未获取");
			}
        }
        /// <summary>
        /// Reruns OnAppearing. Once State is false this refreshes the network view and Bill setup
        /// without reloading Web_view; if the first appearance had no network, State is still true
        /// and this call does load WebSource.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {//刷新当前链接
			this.OnAppearing();
        }
    }
}
