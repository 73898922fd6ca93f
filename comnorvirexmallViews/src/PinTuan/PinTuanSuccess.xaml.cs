/*
 * Shows the result page for a group-buy order and lets the user share a promotion link through
 * WeChat or QQ. The constructor attaches one shared tap recognizer to the fixed views, and
 * Tap_Tapped routes every tap by its sender. OnAppearing lays out the page for the status string
 * in IsSuccess and starts a countdown for the pending state. On the first appearance only, it
 * requests a shortcut-icon list and a product list, whose AsyncMsg callbacks build views in code
 * for Grid_Navigation and productGrid. IsSuccess and Statr_Date must be set before the page is
 * shown, because OnAppearing and CountDown read them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinTuanSuccess : ContentPage
    {
        /// <summary>
        /// One recognizer is shared by every tappable view on the page, including the shortcut
        /// icons built at runtime. Tap_Tapped tells the views apart by comparing the sender, and
        /// the icons by the ADimg they carry.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Compared against three exact strings in OnAppearing and Tap_Tapped; any other value,
        /// including this empty default, leaves the XAML layout as it is and starts no countdown.
        /// </summary>
        public string IsSuccess = string.Empty;
        /// <summary>
        /// Taken when the page object is built unless the caller overwrites it; CountDown subtracts
        /// it from LoginClass.EndTime to get the remaining seconds.
        /// </summary>
        public DateTime Statr_Date = DateTime.Now;

        /// <summary>
        /// The three platform services are resolved once per page instance and used by the share
        /// and toast branches.
        /// </summary>
        Services.iHUD ihud = Xamarin.Forms.DependencyService.Get<Services.iHUD>();
        Services.iWX iwx = DependencyService.Get<Services.iWX>();
        Services.iQQ iqq = DependencyService.Get<Services.iQQ>();
        /// <summary>
        /// Gates both QQ share targets; OnAppearing clears it on iOS, so those taps show a toast
        /// instead of sharing.
        /// </summary>
        bool QQState = true;
        /// <summary>
        /// Keeps the two network requests to the first appearance, since OnAppearing runs again
        /// each time the page returns to view.
        /// </summary>
        bool dataLoaded = false;
        public PinTuanSuccess()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            if (Helpers.Common.IsIphoneX())
            {
                // Adds extra top and bottom space when Common.IsIphoneX reports that device.
                Padding = new Thickness(0, 35, 0, 15);
            }
            // The handler is subscribed once, and every view below reuses the same recognizer
            // instance.
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            img_fengxian.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);
            Stack_HY.GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
            img_zt.GestureRecognizers.Add(tap);

        }

        /// <summary>
        /// The branches are tested in order and the first match wins. The img_zt branch also needs
        /// IsSuccess to be the pending value. In any other state, a tap on img_zt falls through to
        /// the last test, which needs a StackLayout, so nothing happens.
        /// </summary>
        private async void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                //返回上一页
                Helpers.ViewHelper.ClosePage();
            }
            else if (sender.Equals(img_fengxian))
            {
                //点击分享按钮
                await st_fenxiang.TranslateTo(0, 200, 250);
                // The panel is first slid down 200 units and then back to 0 after the backdrop
                // appears, so it animates up into place.
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                // This is set only after both animations finish.
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                //点击灰色阴影
                st_black.IsVisible = false;
                // The backdrop hides at once, while the panel slides off 200 units before it is
                // hidden.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(img_Share_Close))
            {
                //点击右上角的提示
                st_black.IsVisible = false;
                // This behaves the same as a tap on the backdrop.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(Stack_WXF))
            {
                //点击微信好友分享
                string url = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid=" + Models.LoginClass.Login_MemLoginID;
                // The link is built from wfxDomain plus the logged-in member id. The two WeChat
                // branches differ only in the scene argument, "Chat" here and "Friends" in the
                // next branch.
                iwx.shareWebPage(url, "优购坊-F2C会员制电商领跑者",
                    "加入优购坊会员购物可节省25%，优购坊汇聚全球数百万品牌正品，从厂家直接发货，价格降至最低，300万人已经在使用哦", "Chat", "http://app.shop.example/ImgUpload/applogo.png");
            }
            else if (sender.Equals(Stack_WXQ))
            {
                //朋友圈
                string url = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid=" + Models.LoginClass.Login_MemLoginID;
                iwx.shareWebPage(url, "优购坊-F2C会员制电商领跑者",
                    "加入优购坊会员购物可节省25%，优购坊汇聚全球数百万品牌正品，从厂家直接发货，价格降至最低，300万人已经在使用哦", "Friends", "http://app.shop.example/ImgUpload/applogo.png");
            }
            else if (sender.Equals(Stack_HY))
            {
                // This is false only on iOS, after OnAppearing has posted its update.
                if (QQState)
                {
                    //QQ分享
                    string url = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid=" + Models.LoginClass.Login_MemLoginID;
                    // The last argument, "hy" here and "kj" below, picks the QQ target; the "kj"
                    // call also passes a shorter title.
                    iqq.QQShare(url, "优购坊-F2C会员制电商领跑者", "加入优购坊会员购物可节省25%，优购坊汇聚全球数百万品牌正品，从厂家直接发货，价格降至最低，300万人已经在使用哦",
                        "http://app.shop.example/ImgUpload/applogo.png", "hy");
                }
                else
                {
                    // The toast is posted to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }

            }
            else if (sender.Equals(Stack_KJ))
            {
                if (QQState)
                {
                    //QQ分享
                    string url = Helpers.Common.wfxDomain + "TuiGuang.aspx?memloginid=" + Models.LoginClass.Login_MemLoginID;
                    iqq.QQShare(url, "优购坊", "加入优购坊会员购物可节省25%，优购坊汇聚全球数百万品牌正品，从厂家直接发货，价格降至最低，300万人已经在使用哦",
                        "http://app.shop.example/ImgUpload/applogo.png", "kj");
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }

            }
            else if (sender.Equals(img_zt) && IsSuccess.Equals("未拼成"))
            {
                //邀请好友
                await st_fenxiang.TranslateTo(0, 200, 250);
                // This runs the same slide-in sequence as the share button, so the pending-state
                // button opens the share panel.
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender is StackLayout && ((StackLayout)sender).BindingContext is Models.ADimg)
            {
                // A shortcut icon opens its link as the home's shortcut icons do.
                Helpers.ViewHelper.mainview.OnTapGestureRecognizerTapped(sender, e);
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The platform string is compared exactly with "iOS".
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The change is posted to the main thread, so QQState is cleared on a later
                    // main-loop pass, not before the status layout below runs. Both QQ labels are
                    // greyed to match.
                    QQState = false;
                    lbl_HY.TextColor = Color.FromHex("#9a999a");
                    lbl_KJ.TextColor = Color.FromHex("#9a999a");
                });
            }

            // OnAppearing runs every time the page is shown. The status layout is reapplied on
            // each appearance, while the two requests below are sent only on the first one.
            if (IsSuccess.Equals("成功"))
            {
                //拼团成功
                lbl_pintaunzt.Text = "\uE610";
                // Each status block sets the same labels and spans; one of the three spans gets
                // #ff6f02 and the other two get #363636.
                lbl_pintaunzt.TextColor = Color.FromHex("#0ab10c");
                lbl_pingtuanyu.Text = "拼团成功";
                lbl_pingtuanyu.TextColor = Color.FromHex("#0ab10c");
                lbl_pintuanh.Text = "我们会尽快为您发货，请耐心等待";
                img_zt.Source = "icon_zaikaiyigetuan.png";
                span_chenggong.ForegroundColor = Color.FromHex("#ff6f02");
                span_kaituan.ForegroundColor = Color.FromHex("#363636");
                span_shibai.ForegroundColor = Color.FromHex("#363636");
                lbl_text.Text = "对于诸位大侠的帮助，团长感激涕零";
            }
            else if (IsSuccess.Equals("失败"))
            {
                //拼团失败
                lbl_pintaunzt.Text = "\uE630";
                // The failure layout uses a grey status colour and highlights span_shibai.
                lbl_pintaunzt.TextColor = Color.FromHex("#9f9e9d");
                lbl_pingtuanyu.Text = "拼团失败";
                lbl_pingtuanyu.TextColor = Color.FromHex("#9f9e9d");
                lbl_pintuanh.Text = "就差一点点，宝贝就到手了，再接再厉";
                img_zt.Source = "icon_zaikaiyigetuan.png";
                span_chenggong.ForegroundColor = Color.FromHex("#363636");
                span_kaituan.ForegroundColor = Color.FromHex("#363636");
                span_shibai.ForegroundColor = Color.FromHex("#ff6f02");
                lbl_text.Text = "很遗憾，宝贝飞走了~";
            }
            else if (IsSuccess.Equals("未拼成"))
            {
                //未拼成
                lbl_pintaunzt.IsVisible = false;
                // The pending state hides the status icon and lbl_text, shows lbl_weipincheng, and
                // starts the countdown shown in lbl_time.
                lbl_pingtuanyu.Text = "拼团还未成功";
                lbl_pingtuanyu.TextColor = Color.FromHex("#9f9e9d");
                lbl_pintuanh.Text = "点击右上角按钮分享给朋友";
                img_zt.Source = "icon_yaoqinghaoyou.png";
                span_chenggong.ForegroundColor = Color.FromHex("#ff6f02");
                span_kaituan.ForegroundColor = Color.FromHex("#363636");
                span_shibai.ForegroundColor = Color.FromHex("#363636");
                lbl_text.IsVisible = false;
                lbl_weipincheng.IsVisible = true;
                CountDown();
            }
            // Sets the height to 20% of the screen width on every appearance.
            grid_vipData.HeightRequest = App.ScreenWidth * 0.2;
            if (!dataLoaded)
            {
                // The flag is set before the requests go out, so a later appearance never sends
                // them again, even if they fail.
                dataLoaded = true;
                LoDataNavigation();
                GuessLikeData();
            }
        }
        /// <summary>
        /// 倒计时
        /// </summary>
        void CountDown()
        {
            try
            {
                // Remaining time is EndTime minus Statr_Date, not minus the current time.
                // Convert.ToInt32 rounds to the nearest whole second and throws for spans beyond
                // int range, which the catch absorbs, leaving no timer.
                DateTime StopTime = Models.LoginClass.EndTime;
                TimeSpan ts = StopTime.Subtract(Statr_Date);
                int totalseconds = Convert.ToInt32(ts.TotalSeconds);
                // The callback fires every second and decrements first, then splits the count. For
                // example, 3725 becomes 3724, giving Hours 1, Minutes (3724−3600)/60 = 2 and
                // Secound 124−120 = 4, which displays as "01:02:04".
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    string timedata = string.Empty;
                    int Hours = 0, Minutes = 0, Secound = 0;//小时、分钟、秒数
                    totalseconds -= 1;
                    Hours = totalseconds / 60 / 60;//获得小时数
                    Minutes = (totalseconds - (Hours * 3600)) / 60;//获得分钟数
                    Secound = (totalseconds - (Hours * 3600)) - (Minutes * 60);//获得秒数
                    // The label update is posted to the main thread; each part below 10 gets a
                    // leading zero.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        timedata = (Hours < 10 ? "0" + Hours.ToString() : Hours.ToString()) + ":";
                        timedata += (Minutes < 10 ? "0" + Minutes.ToString() : Minutes.ToString()) + ":";
                        timedata += Secound < 10 ? "0" + Secound.ToString() : (Secound).ToString();
                        lbl_time.Text = timedata;
                    });
                    // Returning false stops the timer, so the last tick displays 00:00:00 when the
                    // count reaches zero.
                    return totalseconds > 0;
                });
            }
            catch (Exception es)
            {

            }
        }
        /// <summary>
        /// 适配器导航
        /// </summary>
        void LoDataNavigation()
        {
            Helpers.AsyncMsg Msg = new Helpers.AsyncMsg();
            string url = Helpers.Common.appDomain + "ShopGGlist/65";
            // Prepends a timestamped marker to Settings.Log, so the newest entry comes first; the
            // response handler adds a second marker.
            Helpers.Settings.Log = "log(G)" + DateTime.Now.ToString(">>>[yyyy-MM-dd HH:mm:ss]") + "。\r\n\r\n" + Helpers.Settings.Log;
            Msg.Completion += (object senders, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // LoadTry reads the "ImageList" field of the response as ADimg items.
                    var ADlist = Helpers.NetHelper.LoadTry<Models.ADimg>(senders, "ImageList");
                    // i is the row and j the column, five icons per row; for example, the seventh
                    // item (index 6) lands in row 1, column 1.
                    int i = 0, j = 0;
                    foreach (Models.ADimg item in ADlist)
                    {
                        StackLayout stack = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand };
                        // This BindingContext is what lets Tap_Tapped recognize the icon when it
                        // is tapped.
                        stack.BindingContext = item;
                        // Each icon is sized at 16% of the screen width and then scaled to 0.7.
                        Image image = new Image { Source = item.Value, HeightRequest = App.ScreenWidth * 0.16, WidthRequest = App.ScreenWidth * 0.16, BindingContext = item, Aspect = Aspect.Fill, Scale = 0.7 };
                        Label lbl = new Label { Text = item.bewrite, FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#9d9d9d") };
                        // The nested posts run one after another after the loop ends. Because i
                        // and j are shared captured variables that each post reads and then
                        // advances, the icons still get consecutive cells.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            stack.Children.Add(image);
                            stack.Children.Add(lbl);
                            // Reuses the page's shared recognizer, so icon taps also go through
                            // Tap_Tapped.
                            stack.GestureRecognizers.Add(tap);
                            Grid_Navigation.Children.Add(stack, j, i);
                            j++;
                            if (j > 4)
                            {
                                j = 0;
                                i++;
                            }
                        });
                    }
                    Helpers.Settings.Log = "log(H)" + DateTime.Now.ToString(">>>[yyyy-MM-dd HH:mm:ss]") + "。\r\n\r\n" + Helpers.Settings.Log;
                });
            };
            // Only Completion is handled here; a failed request adds no icons and shows no
            // message.
            Helpers.NetHelper.GetStringByUrl(url, Msg);
        }
        /// <summary>
        /// 猜你喜欢
        /// </summary>
        void GuessLikeData()
        {
            // Requests the first page of six products.
            string url = Helpers.Common.appDomain + "pintuan/Getpintuanproduct/?pageIndex=1&pageCount=6";
            // A separate recognizer is used for the product cards; it casts the tapped card's
            // BindingContext to PinTuan and opens the detail page for its Productguid.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (object sender, EventArgs e) =>
            {
                var pt = (Models.PinTuan)((StackLayout)sender).BindingContext;
                Helpers.ViewHelper.OpenPage(new PinTuanDetailPage { ProductGuid = pt.Productguid }, false, false);
            };
            Helpers.AsyncMsg Msg = new Helpers.AsyncMsg();
            Msg.Completion += (object obj, string ee) =>
            {
                var n_List = Helpers.NetHelper.LoadTry<Models.PinTuan>(obj, "Data");
                // An empty list hides the loader and shows a toast, and no grid is added.
                if (n_List.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        ihud.Show_Toast("暂时还没有数据哦");
                    });
                    return;
                }
                var Content = new Grid { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, RowSpacing = 5 };
                int i = 0, j = 0;
                foreach (var item in n_List)
                {

                    if (!string.IsNullOrEmpty(item.MultiImages))
                    {
                        // MultiImages is comma-separated, and up to its first three non-empty
                        // entries get the "_300x300.jpg" suffix. For example, "a,,c" sets img1 and
                        // img3 and leaves img2 unchanged.
                        string[] Images = item.MultiImages.Split(',');
                        if (Images[0].Length > 0)
                        {
                            item.img1 = Images[0] + "_300x300.jpg";
                        }
                        if (Images.Length > 1 && Images[1].Length > 0)
                        {
                            item.img2 = Images[1] + "_300x300.jpg";
                        }
                        if (Images.Length > 2 && Images[2].Length > 0)
                        {
                            item.img3 = Images[2] + "_300x300.jpg";
                        }
                    }
                    // This row holds the price on the left and the count already bought on the
                    // right.
                    StackLayout hStackLayout = new StackLayout { Spacing = 00 };
                    hStackLayout.Padding = new Thickness(0, 5, 0, 5);
                    hStackLayout.Orientation = StackOrientation.Horizontal;
                    hStackLayout.Children.Add(new Label { Text = "¥" + item.ShopPrice, FontSize = Controls.Style.TwoFontSize, TextColor = Color.FromHex("#c83015"), VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand });
                    hStackLayout.Children.Add(new Label { Text = "已拼" + item.tadayNum + "件", FontSize = Controls.Style.TwoFontSize, TextColor = Color.FromHex("#e4e4e4"), VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.StartAndExpand });
                    StackLayout Jl1 = hStackLayout;
                    // The card carries the item as its BindingContext so that tgr can read it on
                    // tap.
                    StackLayout Jl = new StackLayout { BindingContext = item };
                    Jl.Padding = new Thickness(0, 0, 0, 10);
                    Jl.Spacing = 5;
                    // The image height is half of the screen width minus 25.
                    Jl.Children.Add(new Image { Source = item.img1, HeightRequest = (App.ScreenWidth - 25) / 2 });
                    Jl.Children.Add(new Label { Text = item.name, LineBreakMode = LineBreakMode.TailTruncation, FontSize = Controls.Style.TwoFontSize, TextColor = Color.FromHex("#666666"), VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand });
                    Jl.Children.Add(Jl1);
                    StackLayout stackLayout = Jl;
                    stackLayout.GestureRecognizers.Add(tgr);
                    Content.Children.Add(stackLayout, j, i);
                    j++;
                    // Two cards per row, so six products fill rows 0 to 2.
                    if (j > 1)
                    {
                        j = 0;
                        i++;
                    }
                }
                // The finished grid is attached and the loader hidden on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    productGrid.Children.Add(Content);
                });
            };
            // On failure, the loader is hidden and an error is shown with the callback's text
            // appended.
            Msg.Cancel += (object obj, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee);
                });
            };
            Helpers.NetHelper.GetStringByUrl(url, Msg);
            // The dismiss is posted right after the request is sent, not when the response
            // arrives.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
    }
}
