/*
 * A full-screen page that loads a list of advertisement images for the category held in `type`,
 * stacks them in a single-column grid, and opens a different page depending on which field of the
 * tapped item is filled in. It also offers a slide-up share panel that sends a fixed promotional
 * link to WeChat or QQ. `OnAppearing` triggers `ImageDate` only while `Stype` is true; a
 * successful run clears the flag, and a failure sets it again. The network callback builds the
 * views. A shared tap recognizer routes most taps into one handler, which compares the sender
 * against each control in turn.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.ImagePage
{
	public partial class ImagePageList : ContentPage
    {
        /// <summary>
        /// Category segment appended to the list request in `ImageDate`; it must be set before the
        /// page first appears, because `OnAppearing` reads it.
        /// </summary>
        public string type { get; set; }
        private iHUD ihud = DependencyService.Get<iHUD>();
        private iWX iwx = DependencyService.Get<iWX>();
        private iQQ iqq = DependencyService.Get<iQQ>();
        private iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// When false, the two QQ targets show a toast instead of sharing.
        /// </summary>
        bool QQState = true; //QQ分享
        /// <summary>
        /// Share thumbnail; `Tgr_Tapped` overwrites it on every tap before any share call reads it.
        /// </summary>
        private string 分享图片 = "http://app.shop.example/ImgUpload/applogo.png";
        string Shareurl = string.Empty;
        string title = string.Empty;
        string content = string.Empty;
        /// <summary>
        /// Recognizer used only for the close image, kept separate from `tgr` so closing the page
        /// has its own handler.
        /// </summary>
        TapGestureRecognizer tgr_lmge = new TapGestureRecognizer();
        /// <summary>
        /// One recognizer shared by the share label, the backdrop, the panel close icon and the
        /// four share targets, so `Tgr_Tapped` must tell them apart by sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public ImagePageList ()
		{
			InitializeComponent();
			// Extra top and bottom padding keeps content clear of the notch and home indicator on
			// that device family.
			if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
			// The page draws its own title and close control, so the system bar is hidden.
			NavigationPage.SetHasNavigationBar(this, false);
            img_Close.GestureRecognizers.Add(tgr_lmge);
            lbl_fengxian.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);
            img_Share_Close.GestureRecognizers.Add(tgr);
            Stack_HY.GestureRecognizers.Add(tgr);
            Stack_KJ.GestureRecognizers.Add(tgr);
            Stack_WXF.GestureRecognizers.Add(tgr);
            Stack_WXQ.GestureRecognizers.Add(tgr);
            tgr_lmge.Tapped += Tgr_lmge_Tapped;
            tgr.Tapped += Tgr_Tapped;
        }
        /// <summary>
        /// Load-once flag read by `OnAppearing`: true means the image list still has to be fetched.
        /// It is cleared after a fetch starts and set again if parsing fails, so the next
        /// appearance retries.
        /// </summary>
        bool Stype = true;
        /// <summary>
        /// Routes every tap from `tgr` by comparing the sender with each known control in order;
        /// only the first match acts. The share fields are refilled first, on every tap, so each
        /// share branch sends the same link, which carries the current member's login ID as the
        /// referrer.
        /// </summary>
        private async void Tgr_Tapped(object sender, EventArgs e)
        {
            Shareurl = Common.wfxDomain + "ADImgactive.aspx?type=47&CommendPeople=" + LoginClass.Login_MemLoginID;
            title = "全球购—好物商城";
            content = "全球好货，尽在好物商城全球购";
            分享图片 = "http://wfx.shop.example/images/gjg.jpg";
            // The footer branches below open other pages, and the cart and personal-centre
            // branches redirect to login when no user is signed in.
            if (sender.Equals(btn_Footer_home)) //首页
            {
                await ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }
            else if (sender.Equals(btn_Footer_tip)) //服务商
            {
                ViewHelper.OpenPage(ViewHelper.AgentListPage, false, false);
            }
            else if (sender.Equals(btn_Footer_cate)) //分类
            {
                ViewHelper.OpenPage(ViewHelper.CatePage, false, false);
            }
            else if (sender.Equals(btn_Footer_cart)) // 购物车
            {
                OpenCartPage();
            }
            else if (sender.Equals(btn_Footer_center)) // 个人中心
            {
                if (!LoginClass.IsLogin)
                {
                    ViewHelper.OpenPage(ViewHelper.LoginPage, false, false);
                    return;
                }
                ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // The panel is first moved 200 units down, then the backdrop is shown and the
                // panel slides back to its resting offset of 0 over 250 ms before being marked
                // visible.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                // The backdrop and the close icon both dismiss the panel the same way: hide the
                // backdrop, slide the panel 200 units down, then hide it.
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
                // The fourth argument picks the WeChat target: "Chat" for a single conversation,
                // "Friends" for the moments feed.
                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            else if (sender.Equals(Stack_HY))
            {
                if (QQState == false)
                {
                    // The toast is posted to the main thread because it touches UI from an async
                    // handler.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                else
                {
                    // The last argument picks the QQ target: "hy" here, "kj" in the next branch.
                    iqq.QQShare(Shareurl, title, content, 分享图片, "hy");

                }

            }
            else if (sender.Equals(Stack_KJ))
            {
                if (QQState == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                else
                {
                    iqq.QQShare(Shareurl, title, content, 分享图片, "kj");
                }
            }
        }
        /// <summary>
        /// Cart access requires a signed-in user; otherwise the login page opens instead and the
        /// method returns.
        /// </summary>
        public void OpenCartPage()
        {
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(ViewHelper.LoginPage, false, false);
                return;
            }
            ViewHelper.OpenPage(ViewHelper.CartPage, false, false);
        
        }
        /// <summary>
        /// Only `img_Close` uses this recognizer, and matching it closes the current page through
        /// `ViewHelper`.
        /// </summary>
        private void Tgr_lmge_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
                
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Because of the `Stype` guard, returning to this page from a page it opened does not
            // fetch again or append a second copy of the grid.
            if (Stype)
            {
                Device.BeginInvokeOnMainThread(() => {
                    lbl_Title.Text = "海外直邮";
                });
                ImageDate(type);
                Stype = false;
            }
        }
        /// <summary>
        /// Shows the loading indicator, then requests `appDomain + "ShopGGlist/" + type`. The
        /// completion handler parses the `ImageList` array into `ADimg` items, builds the grid,
        /// appends it (or a no-data label) to `stack_image`, and hides the indicator.
        /// </summary>
        public void ImageDate(string type)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });

            AsyncMsg asy = new AsyncMsg();
            string con = Common.appDomain + "ShopGGlist/" + type;
            // The completion callback's work is marshalled onto the main thread, because it
            // creates and attaches views.
            asy.Completion += (ActivityResult, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // If parsing throws, the catch below hides the loader and re-arms `Stype`.
                        List<ADimg> imglist = NetHelper.LoadTry<ADimg>(ActivityResult, "ImageList");
                        Grid ActivityGrid = new Grid()
                        {

                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            RowSpacing = 5,
                        };
                        // `col` stays 0 and `row` advances once per item, so the items form a
                        // single column. For example, three items land in rows 0, 1 and 2.
                        int row = 0;
                        int col = 0;
                        if (imglist.Count > 0)
                        {
                            for (int i = 0; i < imglist.Count; i++)
                            {
                                TapGestureRecognizer tap = new TapGestureRecognizer();
                                Image image = new Image
                                {
                                    VerticalOptions = LayoutOptions.Fill,
                                    Source = imglist[i].Value,
                                    HeightRequest = App.ScreenWidth * 0.55,
                                    Aspect = Aspect.Fill,
                                };
                                // The caption overlay, aligned to the bottom of the cell, shows
                                // the item's `bewrite` text in white.
                                StackLayout stack = new StackLayout
                                {
                                    Spacing = 0,
                                    Padding = new Thickness(5, 0, 0, 5),
                                    VerticalOptions = LayoutOptions.EndAndExpand,
                                    Children ={
                           new Label
                            {
                                TextColor= Color.White,
                                Text = imglist[i].bewrite,
                                FontSize = Controls.Style.FontSize,
                            }
                        }
                                };
                                // A transparent layer added last to the cell, so it sits on top
                                // and receives the tap. Its `BindingContext` carries the item to
                                // the tap handler.
                                StackLayout layout = new StackLayout
                                {
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    BackgroundColor = Color.Transparent,
                                    Spacing = 0,
                                    BindingContext = imglist[i],
                                };
                                layout.GestureRecognizers.Add(tap);
                                // Checks the item's fields in a fixed priority order and opens the
                                // page for the first non-empty one: key (search), url (web
                                // activity), productguid (product detail), shopid, Country, code,
                                // then oid. If all are empty, the tap does nothing.
                                tap.Tapped += (object sender, EventArgs e) =>
                                {
                                    ADimg img = (sender as StackLayout).BindingContext as ADimg;
                                    var oid = img.oid;
                                    var detail = img.detail;
                                    var code = img.code;
                                    var shopcode = img.shopid;
                                    var productguid = img.productguid;
                                    var url = img.url;
                                    var key = img.key;
                                    var bewrite = img.bewrite;
                                    var Country = img.Country;

                                    if (!String.IsNullOrWhiteSpace(key))
                                    {
                                        ViewHelper.OpenPage(new CategoryListPage
                                        {
                                            PageSource = "S",
                                            SearchName = key,
                                        }, false, false);
                                        return;
                                    }
                                    if (!String.IsNullOrWhiteSpace(url))
                                    {
                                        ViewHelper.OpenPage(new ActivityPage { WebSource = url }, false, false);
                                        return;
                                    }
                                    if (!String.IsNullOrWhiteSpace(productguid))
                                    {
                                        ViewHelper.OpenPage(new ProductDetailsPage { ProductGuid = productguid }, false, false);
                                        return;
                                    }
                                    if (!String.IsNullOrWhiteSpace(shopcode))
                                    {
                                        ViewHelper.OpenPage(new CategoryListPage()
                                        {
                                            LevelCode = shopcode,
                                            LevelName = "",
                                            PageSource = "WH",
                                            bewrite = bewrite
                                        }, false, false);
                                        return;
                                    }
                                    // Unlike the other checks, this one uses `IsNullOrEmpty`, so a
                                    // whitespace-only `Country` still opens the country listing.
                                    if (!String.IsNullOrEmpty(Country))
                                    {
                                       
                                        ViewHelper.OpenPage(new CategoryListPage
                                        {
                                            Ooid = Country,
                                            PageSource = "O",
                                            type = "Country",
                                        }, false, false);

                                        return;
                                    }
                                    if (!String.IsNullOrWhiteSpace(code))
                                    {
                                        ViewHelper.OpenPage(new CategoryListPage()
                                        {
                                            LevelCode = code,
                                            LevelName = "",
                                            PageSource = "GPS",
                                            bewrite = bewrite
                                        }, false,false);
                                        return;
                                    }
                                    if (!String.IsNullOrWhiteSpace(oid))
                                    {
                                        CategoryListPage cls = new CategoryListPage();
                                        // A blank `detail` is passed on as an empty string rather
                                        // than null.
                                        if (!String.IsNullOrWhiteSpace(detail))
                                        {
                                            cls.Odetail = detail;
                                        }
                                        else
                                        {
                                            cls.Odetail = "";
                                        }
                                        cls.Ooid = oid;
                                        cls.PageSource = "O";
                                        ViewHelper.OpenPage(cls, false, false);

                                        return;
                                    }
                                };
                                // All three views share the same cell; adding them in this order
                                // layers image, then caption, then the tap layer on top.
                                ActivityGrid.Children.Add(image, col, row);
                                ActivityGrid.Children.Add(stack, col, row);
                                ActivityGrid.Children.Add(layout, col, row);
                                row++;
                            }
                            Device.BeginInvokeOnMainThread(() =>
                           {
                               stack_image.Children.Add(ActivityGrid);
                               Stack_Loading.IsVisible = false;
                           });

                        }
                        else
                        {
                            // An empty list replaces the grid with a centred red notice, and the
                            // loader is still hidden.
                            Device.BeginInvokeOnMainThread(() =>
                           {
                               //提示无内容
                               Label lbl = new Label();
                               lbl.Text = "抱歉没有数据！！！！";
                               lbl.HorizontalOptions = LayoutOptions.CenterAndExpand;
                               lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
                               lbl.FontSize = Controls.Style.PromptFontSize;
                               lbl.TextColor = Color.Red;
                               lbl.FontAttributes = FontAttributes.Bold;
                               stack_image.Children.Add(lbl);
                               Stack_Loading.IsVisible = false;
                           });
                        }
                    }
                    catch
                    {
                        Stack_Loading.IsVisible = false;
                        // Resetting `Stype` lets the next `OnAppearing` retry the fetch.
                        Stype = true;
                    }
                });
            };
            // The request runs asynchronously; the method returns before the callback fires,
            // leaving the loader visible until then.
            NetHelper.GetStringByUrl(con, asy);
        }
	}
}
