/*
 * Builds a VIP benefits page whose content depends on network state and on the member's login and
 * store flags. OnAppearing does one-time sizing, toggles panels for logged-in or logged-out users,
 * and starts the data requests. LoadCalData, 赚钱人数 and 剩余优惠券个数 each build a URL, attach Completion
 * and Cancel handlers to an AsyncMsg, and call NetHelper.GetStringByUrl; their label updates are
 * posted with Device.BeginInvokeOnMainThread. One async tap handler routes every tap by comparing
 * the sender to each element in turn. OnAppearing and OnDisappearing share marqueeTimerId to
 * retire old polling timers, and Button_Clicked_1 calls OnAppearing again, so that method must
 * cope with repeated calls.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.Profit;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VipContenPage : ContentPage
	{

        /// <summary>
        /// Generation number for the marquee polling timer. Each OnAppearing increments it and
        /// gives the new value to its timer, and each OnDisappearing increments it again. Example:
        /// the page appears (1), disappears (2), and timer 1 sees 1 != 2 on its next tick and
        /// stops.
        /// </summary>
        private int marqueeTimerId;

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Incrementing stops whichever timer is running without keeping a reference to it,
            // because that timer's captured id no longer matches.
            marqueeTimerId++;
        }

        /// <summary>
        /// The sender is tested against named elements in order, and only the first match runs. A
        /// tap on anything not listed falls to the final else, which opens AgentOrderPage when
        /// logged in and LoginPage otherwise.
        /// </summary>
        private async void Tap_TappedAsync(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(img_cal))
            {
                // Both panels are made visible at opacity 0 before FadeTo(1), so the calculator
                // fades in from fully transparent.
                Stack_close.IsVisible = true;
                Stack_caldata.IsVisible = true;
                Stack_caldata.Opacity = 0;
                await Stack_caldata.FadeTo(1);
            }
            else if (sender.Equals(Stack_yunfeiicon))
            {
                // Task.Yield runs the rest of the handler in a later dispatch, so the scroll
                // starts after the tap event returns. Each section icon below repeats this and
                // centres its matching Frame inside Scro_vip.
                await Task.Yield();
                await Scro_vip.ScrollToAsync(Frame_yunfei, ScrollToPosition.Center, true);
            }
            else if (sender.Equals(Stack_youhuitong))
            {
                await Task.Yield();
                await Scro_vip.ScrollToAsync(Frame_youhuitong, ScrollToPosition.Center, true);
            }
            else if (sender.Equals(Stack_youhuiicon))
            {
                await Task.Yield();
                await Scro_vip.ScrollToAsync(Frame_youhuijuan, ScrollToPosition.Center, true);
            }
            else if (sender.Equals(Stack_tuijianicon))
            {
                await Task.Yield();
                await Scro_vip.ScrollToAsync(Frame_tuijian, ScrollToPosition.Center, true);
            }
            else if (sender.Equals(Stack_guoneiyouicon))
            {
                await Task.Yield();
                await Scro_vip.ScrollToAsync(Frame_guoneiyou, ScrollToPosition.Center, true);
            }
            else if (sender.Equals(Stack_guojiyouicon))
            {
                await Task.Yield();
                await Scro_vip.ScrollToAsync(Frame_guojiyou, ScrollToPosition.Center, true);
            }
            else if (sender.Equals(Stack_gouwuicon))
            {
                await Task.Yield();
                await Scro_vip.ScrollToAsync(Frame_gouwu, ScrollToPosition.Center, true);
            }
            else if (sender.Equals(Stack_dingzhiicon))
            {
                await Task.Yield();
                await Scro_vip.ScrollToAsync(Frame_dingzhi, ScrollToPosition.Center, true);
            }
            else if (sender.Equals(img_calclose))
            {
                // The panels are hidden before the fade runs, so they vanish at once. The fade
                // leaves Opacity at 0, which the img_cal branch sets again before the next show
                // anyway.
                Stack_close.IsVisible = false;
                Stack_caldata.IsVisible = false;
                Stack_caldata.Opacity = 1;
                await Stack_caldata.FadeTo(0);
            }
            else if (sender.Equals(lbl_genduo))
            {
                ViewHelper.OpenPage(new VipListPage());   //跳转到微店赚钱权益页面
            }
            else if (sender.Equals(lbl_login))
            {
                // This login route passes JumpType "vipcontent" along with this page. The fallback
                // login at the end of the handler passes only JumpPage.
                ViewHelper.OpenPage(new LoginPage { JumpPage = this, JumpType = "vipcontent" });
            }
            else if (sender.Equals(Stack_VIPShop))
            {
                ViewHelper.OpenPage(new VipTaskPage());
            }
            else if (sender.Equals(img_500))
            {
                // An IsHideVipSend of exactly 0 opens VipTaskPage. Any other value puts
                // HideVipSendMsg into the Stack_UpData popup over the st_black overlay, and
                // Tgr_Tapped or a tap on st_black closes it. Stack_500 and Stack_NoSpShop use the
                // same test, but Fr_500 opens the task page with no check.
                if (LoginClass.IsHideVipSend.Equals(0))
                {
                    ViewHelper.OpenPage(new VipTaskPage());
                }
                else
                {
                    lbl_text.Text = LoginClass.HideVipSendMsg;
                    st_black.IsVisible = true;
                    Stack_UpData.IsVisible = true;
                }
            }
            else if (sender.Equals(Stack_500))
            {
                if (LoginClass.IsHideVipSend.Equals(0))
                {
                    ViewHelper.OpenPage(new VipTaskPage());
                }
                else
                {
                    lbl_text.Text = LoginClass.HideVipSendMsg;
                    st_black.IsVisible = true;
                    Stack_UpData.IsVisible = true;
                }
            }
            else if (sender.Equals(Fr_500))
            {
                ViewHelper.OpenPage(new VipTaskPage());
            }
            else if (sender.Equals(Stack_NoSpShop))
            {
                if (LoginClass.IsHideVipSend.Equals(0))
                {
                    ViewHelper.OpenPage(new VIPShopList());
                }
                else
                {
                    lbl_text.Text = LoginClass.HideVipSendMsg;
                    st_black.IsVisible = true;
                    Stack_UpData.IsVisible = true;
                }
                
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // The sheet is pushed down 200 units, the overlay is shown, and the sheet is moved
                // back to 0 before IsVisible is set, so it appears in its resting position.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                // A tap on the overlay closes both the Stack_UpData popup and the share sheet. The
                // sheet slides down 200 units over 250 ms before it is hidden.
                st_black.IsVisible = false;
                Stack_UpData.IsVisible = false;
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
                // "Chat" and "Friends" choose the share target. Both calls send the same Shareurl,
                // title, content and image field.
                iwx.shareWebPage(Shareurl, title, content, "Chat",分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            else if (sender.Equals(Stack_HY))
            {
                // OnAppearing sets QQState to false on iOS. On that platform the two QQ targets
                // show a toast, and elsewhere iqq.QQShare is called with "hy" or "kj".
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("正在开通敬请期待"); });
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
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("正在开通敬请期待"); });
                }
                else
                {
                    iqq.QQShare(Shareurl, title, content, 分享图片, "kj");
                }
            }
            else
            {
                if (LoginClass.IsLogin)
                {
                    ViewHelper.OpenPage(new AgentOrderPage());
                }
                else
                {
                    ViewHelper.OpenPage(new LoginPage { JumpPage = this });
                }
            }
        }

        /// <summary>
        /// Runs on every appearance and also from the retry button. With no network, only
        /// Stack_NoNetwork is shown and no request or timer is started.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Common.isNetwork())
            {
                Scro_vip.IsVisible = true;
                Stack_shop.IsVisible = false;
                Stack_VIPShop.IsVisible = false;
                Stack_NoNetwork.IsVisible = false;
                // isfrist limits the sizing, platform tweaks and marquee binding to the first
                // online appearance of this page instance.
                if (isfrist)
                {
                    // The Label holds numbers derived from App.ScreenWidth and becomes the page
                    // BindingContext, so markup bindings can read them. With ScreenWidth 360:
                    // HeightRequest 252, WidthRequest 360*0.8*0.133 = 38.304, FontSize
                    // (360-42)*0.88 = 279.84.
                    var label = new Label()
                    {
                        HeightRequest = App.ScreenWidth * 0.7,
                        MinimumWidthRequest = App.ScreenWidth * 0.8,
                        MinimumHeightRequest = App.ScreenWidth * 0.8 * 0.28,
                        WidthRequest = (App.ScreenWidth * 0.8) * 0.133,
                        RotationY = (App.ScreenWidth * 0.16),
                        RotationX = (App.ScreenWidth * 0.89),
                        TranslationX = (App.ScreenWidth * 0.8) * 0.4,
                        TranslationY = (App.ScreenWidth * 0.4),
                        AnchorX = (App.ScreenWidth * 0.8) * 0.5,
                        AnchorY = (App.ScreenWidth * 0.4),
                        FontSize = (App.ScreenWidth - 42) * 0.88,
                    };
                    this.BindingContext = label;
                    // The popup and grid sizes are fractions of the screen. For example, a
                    // ScreenHeight of 800 gives Stack_UpData a height of 115.2.
                    grid_vipData.HeightRequest = App.ScreenWidth * 0.2;
                     Stack_UpData.WidthRequest = App.ScreenWidth * 0.694;
                    Stack_UpData.HeightRequest = App.ScreenHeight * 0.144;
                    // RuntimePlatform is compared with the string "iOS". On iOS the QQ targets are
                    // turned off and their labels are greyed, and on other platforms xf_Bro gets a
                    // computed corner radius instead.
                    if (Device.RuntimePlatform.ToString() == "iOS")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            QQState = false;
                            lbl_HY.TextColor = Color.FromHex("#9a999a");
                            lbl_KJ.TextColor = Color.FromHex("#9a999a");
                        });
                    }
                    else
                    {
                        // With ScreenWidth 360 the radius is ((360-130)/2)/2 - 15 = 57.5 - 15 =
                        // 42.5.
                        xf_Bro.CornerRadius = (AsNum.XFControls.CornerRadius)(((App.ScreenWidth - 130) / 2) / 2 - 15);
                    }
                    // The marquee source is assigned only once. Later appearances only restart the
                    // polling timer.
                    marquee.ItemsSource = MarqueeSource;
                    if (Device.RuntimePlatform.ToString() == "iOS")
                    {
                        Fr_500.CornerRadius = (AsNum.XFControls.CornerRadius)15d;
                    }
                    
                     isfrist = false;
                   
                }
                // The logged-in branch shows the member header. The values are read from
                // LoginClass each time, so switching accounts changes them on the next appearance.
                if (LoginClass.IsLogin)
                {
                    Stack_islogin.IsVisible = true;
                    Stack_IsNologin.IsVisible = false;
                    lbl_username.Text = LoginClass.Login_MemLoginID;
                    lbl_calusername.Text = LoginClass.Login_MemLoginID;
                    img_Headimg.Source = LoginClass.Login_Photo;
                    // "0.0" formats to one decimal, so 500 becomes "500.0元商品". The logged-in
                    // branch uses VipSendMoney for the first label, while the logged-out branch
                    // uses Money1 for both.
                    lbl_banmoneny.Text = LoginClass.VipSendMoney.ToString("0.0") + "元商品";
                    lbl_banmoneny1.Text = LoginClass.Money1.ToString("0.0") + "元商品";
                    // Only a Login_isWDStore of exactly 1 switches to the member layout. For any
                    // other value, the eight lbl_n/lbl_shopn pairs keep whatever visibility they
                    // last had, so an earlier logged-out pass leaves them visible.
                    if (LoginClass.Login_isWDStore.Equals(1))
                    {
                        lbl_1.IsVisible = false;
                        lbl_shop1.IsVisible = false;
                        lbl_2.IsVisible = false;
                        lbl_shop2.IsVisible = false;
                        lbl_3.IsVisible = false;
                        lbl_shop3.IsVisible = false;
                        lbl_4.IsVisible = false;
                        lbl_shop4.IsVisible = false;
                        lbl_5.IsVisible = false;
                        lbl_shop5.IsVisible = false;
                        lbl_6.IsVisible = false;
                        lbl_shop6.IsVisible = false;
                        lbl_7.IsVisible = false;
                        lbl_shop7.IsVisible = false;
                        lbl_8.IsVisible = false;
                        lbl_shop8.IsVisible = false;
                        grid_goumai.IsVisible = false;
                        Stack_shop.IsVisible = false;
                        Stack_VIPShop.IsVisible = true;
                        lbl_usertext.Text = "根据您近一年消费,预计可赚";
                        Stack_Novipcal.IsVisible = false;
                        Stack_vipcal.IsVisible = true;
                        lbl_novip.IsVisible = false;
                        lbl_Noviptext.IsVisible = false;
                        lbl_viptext.IsVisible = true;
                        // IsSendProduct is compared as the string "0". That hides the 500 entry
                        // points and undoes the Stack_VIPShop = true set a few lines above.
                        if (LoginClass.IsSendProduct == "0")
                        {
                            Stack_500.IsVisible = false;
                            img_500.IsVisible = false;
                            Stack_VIPShop.IsVisible = false;
                        }
                        if (LoginClass.IsComfirmVip.Equals("0"))
                        {
                            Grid_SpShop.IsVisible = true;
                            Stack_NoSpShop.IsVisible = false;
                        }
                        else
                        {
                            Grid_SpShop.IsVisible = true;
                            Stack_NoSpShop.IsVisible = false;
                        }
                        lbl_novipyouhui.IsVisible = false;
                        grid_kaitong.IsVisible = false;
                        // The coupon counts are fetched only for store members. That request sets
                        // the three count labels visible, and the logged-out branch hides them
                        // again.
                        剩余优惠券个数();

                    }
                    // The calculator figures are requested on every logged-in appearance, whatever
                    // the store flag.
                    LoadCalData();

                }
                else
                {
                    lbl_1.IsVisible = true;
                    lbl_shop1.IsVisible = true;
                    lbl_2.IsVisible = true;
                    lbl_shop2.IsVisible = true;
                    lbl_3.IsVisible = true;
                    lbl_shop3.IsVisible = true;
                    lbl_4.IsVisible = true;
                    lbl_shop4.IsVisible = true;
                    lbl_5.IsVisible = true;
                    lbl_shop5.IsVisible = true;
                    lbl_6.IsVisible = true;
                    lbl_shop6.IsVisible = true;
                    lbl_7.IsVisible = true;
                    lbl_shop7.IsVisible = true;
                    lbl_8.IsVisible = true;
                    lbl_shop8.IsVisible = true;
                    Stack_shop.IsVisible = true;
                    Stack_VIPShop.IsVisible = false;
                    Stack_IsNologin.IsVisible = true;
                    Stack_islogin.IsVisible = false;
                    lbl_yunfeishu.IsVisible = false;
                    lbl_youhuishu.IsVisible = false;
                    lbl_tuijianshu.IsVisible = false;
                    // Without a login, the eight pairs and the shop panel are shown and the member
                    // counts are hidden.
                    lbl_banmoneny.Text = LoginClass.Money1.ToString("0.0") + "元商品";
                    lbl_banmoneny1.Text = LoginClass.Money1.ToString("0.0") + "元商品";
                }
                // isload makes the product list load only once per page instance. The marquee
                // timer polls every 4 seconds while the page is shown and stops once the page
                // disappears or a newer timer is started.
                if (isload)
                {
                    会员中心商品();//会员专享的商品列表
                    isload = false;
                }
                int timerId = ++marqueeTimerId;
                Device.StartTimer(TimeSpan.FromSeconds(4), () =>
                {
                    // Returning false makes Device.StartTimer stop scheduling this callback. The
                    // first 赚钱人数 call happens after the first 4-second wait, not at once.
                    if (timerId != marqueeTimerId) return false;
                    赚钱人数();
                    return true;
                });
            }
            else
            {
                // Offline, every content panel is hidden. The retry button calls OnAppearing,
                // which checks the network again.
                Scro_vip.IsVisible = false;
                Stack_shop.IsVisible = false;
                Stack_VIPShop.IsVisible = false;
                Stack_NoNetwork.IsVisible = true;
            }

        }

        /// <summary>
        /// Asks the server for calculator figures for the logged-in member's ID. The response must
        /// contain a Data object whose six keys are each non-empty. The first empty one shows
        /// "数据错误" and returns without changing any label.
        /// </summary>
        private void LoadCalData()
        {
            string url = Common.appDomain+ "member/MemberCalculator/?memloginid="+LoginClass.Login_MemLoginID;
            AsyncMsg asy = new AsyncMsg();
            asy.Completion += (JsonData, Jsonee) =>
            {
                JObject obj = NetHelper.LoadTryTwo(JsonData.ToString());
                if (string.IsNullOrEmpty(obj.ToString()) && obj.ToString().Length < 0)
                {
                    ihud.Show_Toast("数据错误");
                }
                if (obj.ToString().Length > 0)
                {
                    // If Data is not a JObject, the gouwu lookup is skipped by short-circuit
                    // evaluation, and the toast and return happen.
                    if (!(obj["Data"] is JObject) || string.IsNullOrEmpty(obj["Data"]["gouwu"].ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("数据错误"); });
                        return;
                    }
                    if (string.IsNullOrEmpty(obj["Data"]["tuijianCount"].ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("数据错误"); });
                        return;
                    }
                    if (string.IsNullOrEmpty(obj["Data"]["tuijian"].ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("数据错误"); });
                        return;
                    }
                    if (string.IsNullOrEmpty(obj["Data"]["youhui"].ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("数据错误"); });
                        return;
                    }
                    if (string.IsNullOrEmpty(obj["Data"]["yunfei"].ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("数据错误"); });
                        return;
                    }
                    if (string.IsNullOrEmpty(obj["Data"]["dingzhi"].ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("数据错误"); });
                        return;
                    }
                    // The try sits inside the main-thread lambda, so a Convert.ToDecimal failure
                    // there shows the "价格错误" toast.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            lbl_gouwu.Text = "¥"+obj["Data"]["gouwu"].ToString();
                            // Each label is written before its value is parsed. A bad value
                            // therefore leaves the earlier labels updated and the three total
                            // labels as they were. Example: gouwu "12.5", tuijian "3", youhui "0",
                            // yunfei "4.5", dingzhi "10" give a decimal sum of 30.0, shown as
                            // "¥30.0".
                            var sum = Convert.ToDecimal(obj["Data"]["gouwu"].ToString());
                            lbl_tuijian.Text = "¥" + obj["Data"]["tuijian"].ToString();
                            sum = sum + Convert.ToDecimal(obj["Data"]["tuijian"].ToString());
                            lbl_youhui.Text = "¥" + obj["Data"]["youhui"].ToString();
                            sum = sum + Convert.ToDecimal(obj["Data"]["youhui"].ToString());
                            lbl_yunfei.Text = "¥" + obj["Data"]["yunfei"].ToString();
                            sum = sum + Convert.ToDecimal(obj["Data"]["yunfei"].ToString());
                            lbl_dingzhi.Text = "¥" + obj["Data"]["dingzhi"].ToString();
                            sum = sum + Convert.ToDecimal(obj["Data"]["dingzhi"].ToString());
                            lbl_Sum.Text = "¥" + sum.ToString();
                            lbl_sumd.Text = "¥" + sum.ToString();
                            lbl_momeny.Text = "¥" + sum.ToString();
                        }
                        catch
                        {
                            ihud.Show_Toast("价格错误");
                        }
                    });
                }
                return;
            };
            // Request failures are ignored here, so the calculator labels keep their previous
            // values.
            asy.Cancel += (errorData, error) =>
            {
                return;
            };
            NetHelper.GetStringByUrl(url, asy);
        }

        /// <summary>
        /// 滚动赚钱人数
        /// </summary>
        private void 赚钱人数()
        {
            // Called on every timer tick while the page is shown, and each call sends a new
            // request to this endpoint.
            string url = Common.appDomain + "pintuan/GetfictitiousUser/";
            AsyncMsg asy = new AsyncMsg();
            asy.Completion += (JsonData, Json) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var obj = NetHelper.LoadTryTwo(JsonData.ToString());
                        // Photo and name are checked separately, so one can update without the
                        // other. Any exception, such as a missing key, is caught and dropped, and
                        // the marquee keeps its last entry.
                        if (!string.IsNullOrEmpty(obj["photo"].ToString()))
                        {
                            img_touxiang.Source = obj["photo"].ToString();
                        }
                        if (!string.IsNullOrEmpty(obj["name"].ToString()))
                        {
                            // With name "A" and money "8", the label reads "A刚刚赚了¥8". Money is not
                            // checked for emptiness.
                            lbl_Name.Text = obj["name"].ToString() + "刚刚赚了¥" + obj["money"].ToString();
                        }
                    }
                    catch
                    {
                        return;

                    }
                });
            };
            asy.Cancel += (ErrorData, Error) =>
            {
                return;
            };
            NetHelper.GetStringByUrl(url, asy);
        }
        /// <summary>
        /// Fetches the member's referral and coupon counts. Each of the three keys updates and
        /// reveals its own label, independently of the others.
        /// </summary>
        private void 剩余优惠券个数()
        {
            string url = Common.appDomain + "GetMemberVoucherInfo/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg asy = new AsyncMsg();
            asy.Completion += (JsonData, jsonee) =>
            {
                var obj = NetHelper.LoadTryTwo(JsonData.ToString());
                // An empty parse result shows "获取数据失败" and leaves the count labels hidden.
                if (string.IsNullOrEmpty(obj.ToString()))
                {
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("获取数据失败"); });
                    return;
                }
                else if (!string.IsNullOrEmpty(obj.ToString()))
                {
                    // As in LoadCalData, the catch sits inside the main-thread lambda, so errors
                    // such as a missing key show a toast.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(obj["CommendPeopleCount"].ToString()))
                            {
                                // With CommendPeopleCount 3, the label reads "注:您已推荐3人".
                                lbl_tuijianshu.Text = "注:您已推荐" + obj["CommendPeopleCount"].ToString() + "人";
                                lbl_tuijianshu.IsVisible = true;
                            }
                            if (!string.IsNullOrEmpty(obj["VoucherCount"].ToString()))
                            {
                                lbl_youhuishu.Text = "注:您本月还有" + obj["VoucherCount"].ToString() + "张全品类优惠券";
                                lbl_youhuishu.IsVisible = true;
                            }
                            if (!string.IsNullOrEmpty(obj["FreefreightVouchercount"].ToString()))
                            {
                                lbl_yunfeishu.Text = "注:您本月还有" + obj["FreefreightVouchercount"].ToString() + "张免运费券";
                                lbl_yunfeishu.IsVisible = true;
                            }
                        }
                        catch
                        {
                            ihud.Show_Toast("数据放回错误");
                        }
                    });
                }
                return;
            };
            // Unlike the other two requests, a failure here shows a toast with the error's text
            // appended.
            asy.Cancel += (ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("抱歉，数据出错" + Error.ToString());
                });
                return;
            };
            NetHelper.GetStringByUrl(url, asy);
        }

        /// <summary>
        /// A logged-in user with any non-zero Login_isWDStore reaches BillImagePage. This is a
        /// wider test than the == 1 that OnAppearing uses for the member layout. Users with 0 get
        /// an alert instead.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (LoginClass.IsLogin) {
                if (!LoginClass.Login_isWDStore.Equals(0))
                {
                    ViewHelper.OpenPage(new BillImagePage());

                }
                else
                {
                    DisplayAlert("提示", "您还不是VIP,请先开通VIP才能赚钱呢", "OK");
                }
            }
            else
            {
                ViewHelper.OpenPage(new LoginPage { JumpPage = this });
            }
        }

        /// <summary>
        /// Closes only the Stack_UpData popup and its overlay. The share sheet is left as it is.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            st_black.IsVisible = false;
            Stack_UpData.IsVisible = false;
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            // Calling OnAppearing again checks the network once more. Because isfrist and isload
            // are cleared after the first online run, only the panel switching and data requests
            // repeat, and a new timer retires the old one through marqueeTimerId.
            OnAppearing();
        }
    }
}
