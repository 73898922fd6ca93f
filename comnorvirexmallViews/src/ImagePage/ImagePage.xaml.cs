/*
 * Builds a page listing advertisement images that are fetched from the server for the category in
 * `type`, and routes taps on them and on the footer and share controls to other pages or to share
 * services. The constructor wires three gesture recognizers. `OnAppearing` starts a one-time load
 * through `ImageDate`, which parses the response and adds one tappable stack per item.
 * `Tap_Tapped` reads the tapped stack's `ADimg` binding context to pick a destination page.
 * `Tgr_Tapped` handles the footer navigation, slides the share panel in and out, and calls the
 * WeChat or QQ share services with fields it fills on every tap.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.ViewModels;
using com.norvirex.mall.Views.Category;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.ImagePage
{
    public partial class ImagePage : ContentPage
    {
        /// <summary>
        /// Must be set before the page first appears, because `OnAppearing` calls `type.Equals` and
        /// passes the value into the request URL.
        /// </summary>
        public string type
        {
            get; set;
        }
        /// <summary>
        /// Attached only to the close icon.
        /// </summary>
        TapGestureRecognizer tgr_lmge = new TapGestureRecognizer();
        /// <summary>
        /// Shared by every stack that `ImageDate` generates, so its handler tells the items apart
        /// through the sender's binding context.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Shared by the footer buttons, the share trigger, the overlay and the share targets, and
        /// `Tgr_Tapped` dispatches on the sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Platform services are resolved once, when the page is constructed.
        /// </summary>
        private iHUD ihud = DependencyService.Get<com.norvirex.mall.Services.iHUD>();
        iWX iwx = DependencyService.Get<com.norvirex.mall.Services.iWX>();
        iQQ iqq = DependencyService.Get<com.norvirex.mall.Services.iQQ>();
        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// Set to false on iOS in `OnAppearing`, which makes the two QQ targets show a toast
        /// instead of sharing.
        /// </summary>
        bool QQState = true;
        /// <summary>
        /// Holds an initial share image that `Tgr_Tapped` overwrites before any share call can run.
        /// </summary>
        string 分享图片 = "http://app.shopapp.example/ImgUpload/applogo.png";
        string Shareurl = string.Empty;
        string title = string.Empty;
        string content = string.Empty;
        /// <summary>
        /// Stays true until the first load is started, so returning to the page does not fetch and
        /// append the list again; the failure path sets it back to true so that the next appearance
        /// retries.
        /// </summary>
        bool Stype = true;
        public ImagePage()
        {
            InitializeComponent();
            // The extra top and bottom padding keeps content clear of the notch and home indicator
            // areas.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            this.img_Close.GestureRecognizers.Add(this.tgr_lmge);
            this.tgr_lmge.Tapped += Tgr_lmge_Tapped;
            this.tap.Tapped += Tap_Tapped;
            this.tgr.Tapped += Tgr_Tapped;
            this.btn_Footer_home.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_tip.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_cate.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_cart.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_center.GestureRecognizers.Add(this.tgr);
            this.lbl_fengxian.GestureRecognizers.Add(this.tgr);
            this.st_black.GestureRecognizers.Add(this.tgr);
            this.img_Share_Close.GestureRecognizers.Add(this.tgr);
            this.Stack_HY.GestureRecognizers.Add(this.tgr);
            this.Stack_KJ.GestureRecognizers.Add(this.tgr);
            this.Stack_WXF.GestureRecognizers.Add(this.tgr);
            this.Stack_WXQ.GestureRecognizers.Add(this.tgr);

        }

        private void Tap_Tapped(object sender, EventArgs e)
        {
            ADimg model;
            if (!(sender is Image))
            {
                // Generated items attach `tap` to their `StackLayout`, and the item's `ADimg`
                // comes from that stack's `BindingContext`.
                model = (sender as StackLayout).BindingContext as ADimg;
            }
            else
            {
                model = (sender as Image).BindingContext as ADimg;
            }

            string oid = model.oid;
            string odetail = model.detail;
            string code = model.code;
            string shopid = model.shopid;
            string productguid = model.productguid;
            string type = model.type;
            string url = model.url;
            string key = model.key;
            string bewrite = model.bewrite;
            string Country = model.Country;
            // The first non-blank field wins, in this order: key, url, Country, productguid,
            // shopid, code, oid. For example, an item with both a url and a productguid opens
            // `ActivityPage`. If every field is blank, nothing opens.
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
            else if (!string.IsNullOrEmpty(Country))
            {
                ViewHelper.OpenPage(new CategoryListPage
                {
                    Ooid = Country,
                    PageSource = "O",
                    type = "Country"
                });
            }
            else if (!string.IsNullOrWhiteSpace(productguid))
            {
                ViewHelper.OpenPage(new ProductDetailsPage
                {
                    ProductGuid = productguid
                });
            }
            else if (!string.IsNullOrWhiteSpace(shopid))
            {
                ViewHelper.OpenPage(new AgentListPage
                {
                    LevelCode = shopid,
                    PageSource = "WH",
                    bewrite = bewrite
                });
            }
            else if (!string.IsNullOrWhiteSpace(code))
            {
                // This uses the same page as the shopid branch, but with `PageSource` "GPS" and
                // `code` as the level code.
                ViewHelper.OpenPage(new AgentListPage
                {
                    LevelCode = code,
                    PageSource = "GPS",
                    bewrite = bewrite
                });
            }
            else if (!string.IsNullOrWhiteSpace(oid))
            {
                CategoryListPage CP = new CategoryListPage();
                // A missing detail is normalised to an empty string, so `CategoryListPage` never
                // receives null here.
                if (!string.IsNullOrWhiteSpace(odetail))
                {
                    CP.Odetail = odetail;
                }
                else
                {
                    CP.Odetail = "";
                }
                CP.Ooid = oid;
                CP.PageSource = "O";
                ViewHelper.OpenPage(CP);
            }
        }

        private void Tgr_lmge_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(this.img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // `Stype` makes the loading indicator, title, platform tweaks and fetch run only on
            // the first appearance, or again after a failed load.
            if (Stype)
            {
                Stack_Loading.IsVisible = true;
                if (type.Equals("2"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Title.Text = "网红汇";
                    });
                }
                // On iOS the QQ friend and space labels are greyed out to match the disabled
                // `QQState`.
                if (Device.RuntimePlatform.ToString() == "iOS")
                {
                   
                       Device.BeginInvokeOnMainThread(() => 
                       {
                           QQState = false;
                           this.lbl_HY.TextColor = Color.FromHex("#9a999a");
                           this.lbl_KJ.TextColor = Color.FromHex("#9a999a");
                       });
                    
                }
                ImageDate(type);
                Stype = false;
            }

        }

        /// <summary>
        /// Sends an asynchronous GET to appDomain + "ShopGGlist/" + type; for example, a type of
        /// "2" requests the "ShopGGlist/2" path. It then builds the list in the completion
        /// callback. Every UI change inside the callback is posted to the main thread.
        /// </summary>
        public void ImageDate(string type)
        {
            AsyncMsg am = new AsyncMsg();
            string url = Common.appDomain + "ShopGGlist/" + type;
            am.Completion += (Result, ee) =>
            {
                try
                {
                    // An exception anywhere in parsing or building jumps to the catch block rather
                    // than showing the empty-data label.
                    List<ADimg> DetailList = NetHelper.LoadTry<ADimg>(Result, "ImageList");
                    if (DetailList.Count > 0)
                    {
                        // All item stacks go into this one container, and the container is added
                        // to `stack_image` only after the loop, in a single final post.
                        StackLayout Stack_Centent = new StackLayout();
                        Stack_Centent.Spacing = 10;
                        for (var k = 0; k < DetailList.Count; k++)
                        {
                            StackLayout ss = new StackLayout();
                            ss.Spacing = 3;
                            // The binding context is what `Tap_Tapped` later reads to decide where
                            // to navigate.
                            ss.BindingContext = DetailList[k];
                            StackLayout Stack = ss;
                            Image image = new Image();
                            
                            image.Source = DetailList[k].Value;
                            image.Aspect = Aspect.AspectFill;
                            Label lbl = new Label();
                            lbl.Text = DetailList[k].bewrite;
                            lbl.TextColor = Color.FromHex("#363636");
                            lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
                            lbl.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            // Only the first item keeps its caption and gets a taller image. On a
                            // 375-unit-wide screen it is 375 × 0.47 = 176.25 high, while later
                            // items are 375 × 0.39 = 146.25 high with their label hidden.
                            if (k.Equals(0))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                   
                                    image.HeightRequest= App.ScreenWidth* 0.47;
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lbl.IsVisible = false;
                                    image.HeightRequest = App.ScreenWidth * 0.39;
                                });
                            }
                            Stack.GestureRecognizers.Add(this.tap);
                            // The item's children are queued after its height action, so each item
                            // is sized and filled in queue order before the container is attached.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack.Children.Add(image);
                                Stack.Children.Add(lbl);
                                Stack_Centent.Children.Add(Stack);
                            });
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.stack_image.Children.Add(Stack_Centent);
                            Stack_Loading.IsVisible = false;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Label label = new Label();
                            label.Text = "暂时没有数据哦。。。";
                            label.TextColor = Color.Red;
                            label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            label.VerticalOptions = LayoutOptions.CenterAndExpand;
                            this.stack_image.Children.Add(label);
                            Stack_Loading.IsVisible = false;
                        });
                    }

                }
                catch
                {
                    // This hides the loader and re-arms `Stype`, so the next `OnAppearing` fetches
                    // again. Nothing is shown to the user.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        Stype = true;
                    });
                }
            };
            NetHelper.GetStringByUrl(url, am);
        }

        private async void Tgr_Tapped(object sender, EventArgs e)
        {

            // The share URL, title, text and image are reset on every tap of any `tgr` control,
            // before dispatching. This ensures the share targets below always send these values
            // and the member's login ID as the referrer.
            Shareurl = Common.wfxDomain + "ADImgactive.aspx?type=2&CommendPeople=" + LoginClass.Login_MemLoginID;
            title = "网红的衣橱—好物汇";
            content = "宝宝也想和网红穿一样的衣服，感觉自己美美哒";
            分享图片 = "http://wfx.shopapp.example/images/whh.jpg";
            if (sender.Equals(btn_Footer_home))
            {
                await ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }
            else if (sender.Equals(btn_Footer_tip))
            {
                ViewHelper.OpenPage(ViewHelper.AgentListPage);
            }
            else if (sender.Equals(btn_Footer_cate))
            {
                ViewHelper.OpenPage(ViewHelper.CatePage);
            }
            else if (sender.Equals(btn_Footer_cart))
            {
                OpenCartPage();
            }
            else if (sender.Equals(btn_Footer_center))
            {
                if (!LoginClass.IsLogin)
                {
                    ViewHelper.OpenPage(ViewHelper.LoginPage);
                }
                else
                {
                    ViewHelper.OpenPage(ViewHelper.CenterPage);
                }
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // The panel is first moved 200 units down, then the dimming overlay is shown, and
                // then the panel slides back up to its resting place over 250 ms.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                // The overlay and the close icon dismiss the panel in the same way: they hide the
                // overlay, slide the panel 200 units down and then hide it.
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
                // The fourth argument selects the WeChat destination, "Chat" here and "Friends"
                // below. The URL, title, text and image are the same for both.
                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            else if (sender.Equals(Stack_HY))
            {
                // When QQ is disabled (iOS), a toast is shown instead. Otherwise the QQ service
                // shares to the target chosen by "hy" here or "kj" below.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }
                else {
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
                    });
                }
                else {
                    iqq.QQShare(Shareurl, title, content, 分享图片, "kj");
                }
            }
        }
        /// <summary>
        /// If the user is not logged in, it opens a new `LoginPage` with this page as `JumpPage`.
        /// Otherwise it opens the shared cart page instance from `ViewHelper`.
        /// </summary>
        public void OpenCartPage()
        {
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage
                {
                    JumpPage = this
                });
            }
            else
            {
                ViewHelper.OpenPage(ViewHelper.CartPage);
            }
        }
    }
}
