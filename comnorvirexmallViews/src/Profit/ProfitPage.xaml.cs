/*
 * Drives an earnings page. Each time it appears it fetches the member's bill summary, fills the
 * totals, and caches today's and yesterday's figures as formatted strings, so the today/yesterday
 * toggle swaps them without another request. One TapGestureRecognizer is shared by many views, and
 * Tap_Tapped picks an action by comparing the sender: closing, opening the bill-image page, the
 * day toggle, a slide-up share panel with WeChat and QQ targets, and closing the VIP overlay. The
 * VIP overlay lists referred members page by page through LoadFreeNumber, which is called both
 * when the overlay opens and from the list's ItemAppearing event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Profit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfitPage : ContentPage
    {
        ObservableCollection<AccoutInfo> _NaProductMember;
        /// <summary>
        /// Lazily created, so reads never see null. The same instance becomes the list's
        /// ItemsSource, and later pages are appended to it.
        /// </summary>
        ObservableCollection<AccoutInfo> NaProductMember
        {
            get
            {
                if (_NaProductMember == null)
                    _NaProductMember = new ObservableCollection<AccoutInfo>();
                return _NaProductMember;
            }
            set { _NaProductMember = value; }
        }
        /// <summary>
        /// A single recognizer serves every tappable view wired in the constructor, so Tap_Tapped
        /// must tell them apart by sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Stays true except on iOS, where OnAppearing clears it. While false, the two QQ targets
        /// show a toast instead of sharing.
        /// </summary>
        bool QQState = true;
        public ProfitPage()
        {
            InitializeComponent();
            // Adds 35 units of top padding and 15 of bottom padding on that device only.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            img_today.GestureRecognizers.Add(tap);
            img_yesterday.GestureRecognizers.Add(tap);
            xf_ZQ.GestureRecognizers.Add(tap);
            lbl_fengxian.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);
            Stack_HY.GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
            img_Delete.GestureRecognizers.Add(tap);
            Stack_back.GestureRecognizers.Add(tap);
            listView_Vip.ItemAppearing += ListView_Vip_ItemAppearing; 
        }

        private void ListView_Vip_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Paging only starts once at least a full first page of 20 is loaded. With 20 items,
            // the item at position 18 (the second-to-last) appearing requests the next page. The
            // comparison is by reference against the collection's own entry.
            if (NaProductMember.Count > 19 && e.Item as AccoutInfo == NaProductMember[NaProductMember.Count - 2])
            {
                LoadFreeNumber();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On iOS the QQ targets are greyed out and QQState is cleared, which disables QQ
            // sharing in Tap_Tapped.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QQState = false;
                    xf_Bro.CornerRadius = 17;
                    lbl_HY.TextColor = Color.FromHex("#9a999a");
                    lbl_KJ.TextColor = Color.FromHex("#9a999a");
                });
            }
            else
            {
                // For a 370-wide screen: (370 - 130) / 2 / 2 = 60, minus 15 gives a corner radius
                // of 45. The avatar radius below is then 60 - 45 = 15.
                xf_Bro.CornerRadius = (App.ScreenWidth - 130) / 2 / 2 - 15;
            }
            // A bare Label serves as the page's binding context, carrying 69.4% of the screen
            // width and height as its minimum size values.
            var a = new Label()
            {
                MinimumWidthRequest = App.ScreenWidth * 0.694,
                MinimumHeightRequest = App.ScreenHeight * 0.694
            };
            BindingContext = a;
            xf_touxiang.Radius = (App.ScreenWidth - 130) / 2 / 2 - 45;
            // Runs on every appearance, so the figures are refetched whenever the page comes back
            // into view.
            LoadData();
        }

        private void LoadData()
        {
            string url = Common.appDomain + "GetBillData/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg asyn = new AsyncMsg();
            asyn.Completion += (object JsonData,string Jsonee) => {
                // The response is parsed in the callback, but all control updates are marshalled
                // onto the main thread below.
                JObject jobj = NetHelper.LoadTryTwo(JsonData.ToString());
                // Any exception inside this block, such as a key absent from the response or an
                // amount Convert.ToDecimal cannot read, is swallowed. Labels already set keep
                // their new values, and the remaining ones keep their old values.
                Device.BeginInvokeOnMainThread(() =>
                {try{
                    // A response that could not be parsed only shows a toast; every label keeps
                    // its previous text.
                    if (jobj == null)
                    {
                        ihud.Show_Toast("数据获取失败");
                        return;
                    }
                    img_touxiang.Source = jobj["Photo"].ToString();
                    lbl_Name.Text = jobj["Name"].ToString();
                    // A JSON null or empty string turns into an empty string here, so that field
                    // is skipped and its label is left as it was.
                    if (!string.IsNullOrEmpty(jobj["KetiXianmoney"].ToString()))
                    {
                        //要显示的金钱如果大于1000显示千分位
                        if (Convert.ToDecimal(jobj["KetiXianmoney"].ToString()) > 1000)
                        {
                            // Grouping is applied only above 1000. For example, 1234.5 becomes
                            // "1,234.50", while 1000 stays "1000.00" because it falls to the plain
                            // format.
                            lbl_KetiXianmoney.Text = Convert.ToDecimal(jobj["KetiXianmoney"].ToString()).ToString("0,000.00");
                        }
                        else
                        {
                            lbl_KetiXianmoney.Text = Convert.ToDecimal(jobj["KetiXianmoney"].ToString()).ToString("0.00");
                        }
                    }
                    if (!string.IsNullOrEmpty(jobj["TuiGuangNum"].ToString()))
                    {
                        lbl_TuiGuangNum.Text = jobj["TuiGuangNum"].ToString();
                    }
                    if (!string.IsNullOrEmpty(jobj["KaiTongNum"].ToString()))
                    {
                        lbl_KaiTongNum.Text = jobj["KaiTongNum"].ToString();
                    }
                    if (!string.IsNullOrEmpty(jobj["LastMonthMoney"].ToString()))
                    {
                        lbl_LastMonthMoney.Text = "¥" + Convert.ToDecimal(jobj["LastMonthMoney"].ToString()).ToString("0.00");
                    }
                    if (!string.IsNullOrEmpty(jobj["ThisMonthMoney"].ToString()))
                    {
                        lbl_ThisMonthMoney.Text = "¥" + Convert.ToDecimal(jobj["ThisMonthMoney"].ToString()).ToString("0.00");
                    }
                    if (!string.IsNullOrEmpty(jobj["TodayMoney"].ToString()))
                    {
                        Span_Money.Text = "¥"+ Convert.ToDecimal(jobj["TodayMoney"].ToString()).ToString("0.00");
                        // Today's figures are stored as well as shown, so tapping the today icon
                        // can restore them later without a request.
                        TodayMoney = Span_Money.Text;
                    }
                    if (!string.IsNullOrEmpty(jobj["TodayTuiGuangNum"].ToString()))
                    {
                        Span_TuiGuangNum.Text = jobj["TodayTuiGuangNum"].ToString() + "人";
                        TodayTuiGuangNum = Span_TuiGuangNum.Text;
                    }
                    if (!string.IsNullOrEmpty(jobj["TodayShouYi"].ToString()))
                    {
                        Span_ShouYi.Text = "¥" + Convert.ToDecimal(jobj["TodayShouYi"].ToString()).ToString("0.00");
                        TodayShouYi = Span_ShouYi.Text;
                    }
                    if (!string.IsNullOrEmpty(jobj["TodayKaiTongNum"].ToString()))
                    {
                        Span_KaiTongNum.Text = jobj["TodayKaiTongNum"].ToString()+"人";
                        TodayKaiTongNum = Span_KaiTongNum.Text;
                    }
                    // 昨日
                    if (!string.IsNullOrEmpty(jobj["YesTodayMoney"].ToString()))
                    {
                        // Yesterday's figures are only stored here. They reach the spans through
                        // the toggle or the block below.
                        YesTodayMoney = "¥" + Convert.ToDecimal(jobj["YesTodayMoney"].ToString()).ToString("0.00");
                    }
                    if (!string.IsNullOrEmpty(jobj["YesTodayTuiGuangNum"].ToString()))
                    {
                        YesTodayTuiGuangNum = jobj["YesTodayTuiGuangNum"].ToString() + "人";
                    }
                    if (!string.IsNullOrEmpty(jobj["YesTodayShouYi"].ToString()))
                    {
                        YesTodayShouYi = "¥" + Convert.ToDecimal(jobj["YesTodayShouYi"].ToString()).ToString("0.00");
                    }
                    if (!string.IsNullOrEmpty(jobj["YesTodayKaiTongNum"].ToString()))
                    {
                        YesTodayKaiTongNum = jobj["YesTodayKaiTongNum"].ToString() + "人";
                    }
                    // isyesterday false means the yesterday view is selected, so the freshly
                    // loaded today values just written to the spans are replaced with yesterday's.
                    if (!isyesterday)
                    {
                        Span_Money.Text = YesTodayMoney;
                        Span_KaiTongNum.Text = YesTodayKaiTongNum;
                        Span_ShouYi.Text = YesTodayShouYi;
                        Span_TuiGuangNum.Text = YesTodayTuiGuangNum;
                    }
                }
                catch{}
                });
                  };
                    // A failed request changes nothing on screen.
                    asyn.Cancel += (object ErrorData,string Error) => {
                    };
             NetHelper.GetStringByUrl(url, asyn);
        }
        /// <summary>
        /// These flags record which day can be switched to, not which is shown. At start
        /// isyesterday is true and istoday false, meaning today is displayed and only the yesterday
        /// icon reacts.
        /// </summary>
        bool istoday;
        bool isyesterday = true;

        /// <summary>
        /// Formatted display strings filled by LoadData. They stay empty if the matching field
        /// never arrived.
        /// </summary>
        string TodayMoney = string.Empty;
        string TodayTuiGuangNum = string.Empty;
        string TodayShouYi = string.Empty;
        string TodayKaiTongNum = string.Empty;
        string YesTodayMoney = string.Empty;
        string YesTodayTuiGuangNum = string.Empty;
        string YesTodayShouYi = string.Empty;
        string YesTodayKaiTongNum = string.Empty;

        private async void Tap_Tapped(object sender, EventArgs e)
        {
            // The shared VIP link carries the logged-in member id as the referrer. It is rebuilt
            // on every tap but used only by the share branches.
            string url = Common.wfxDomain + "vipCenter.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(xf_ZQ))
            {
                ViewHelper.OpenPage(new BillImagePage(), false, false);
            }
            else if (sender.Equals(img_today))
            {
                // Acts only while yesterday is displayed. It enlarges the today icon, shrinks the
                // other, restores the cached today strings, and flips both flags.
                if (istoday)
                {
                    img_today.Source = "icon_today.png";
                    img_today.HeightRequest = 50;
                    img_today.WidthRequest = 100;
                    img_yesterday.Source = "icon_noyesterday.png";
                    img_yesterday.HeightRequest = 40;
                    img_yesterday.WidthRequest = 80;
                    Span_Money.Text = TodayMoney;
                    Span_KaiTongNum.Text = TodayKaiTongNum;
                    Span_ShouYi.Text = TodayShouYi;
                    Span_TuiGuangNum.Text = TodayTuiGuangNum;
                    istoday = false;
                    isyesterday = true;
                }
            }
            else if (sender.Equals(img_yesterday))
            {
                // Mirror of the today branch: it shows the cached yesterday strings and makes only
                // the today icon react afterwards.
                if (isyesterday)
                {
                  img_yesterday.Source = "icon_yesterday.png";
                    img_yesterday.HeightRequest = 50;
                    img_yesterday.WidthRequest = 100;
                    img_today.Source = "icon_notaday.png";
                    img_today.HeightRequest = 40;
                    img_today.WidthRequest =  80;
                    Span_Money.Text = YesTodayMoney;
                    Span_KaiTongNum.Text = YesTodayKaiTongNum;
                    Span_ShouYi.Text = YesTodayShouYi;
                    Span_TuiGuangNum.Text = YesTodayTuiGuangNum;
                    istoday = true;
                    isyesterday = false;
                }
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // The panel is first moved down 200 units over 250 ms, then the dark backdrop
                // appears, and the panel slides back to its resting position before being marked
                // visible.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                // Tapping the backdrop and tapping the close icon run the same steps: hide the
                // backdrop, slide the panel down, then hide it.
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
                // The two WeChat branches differ only in the target argument passed to iwx: "Chat"
                // here and "Friends" below.
                iwx.shareWebPage(url, "优选商城vip会员", "加入优选商城VIP，送任选500元商品，港澳游VIP抽奖送、合伙人免费送……", "Chat", "https://wfx.mall.example/images/vip/VipCenter.png");
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(url, "优选商城vip会员", "加入优选商城VIP，送任选500元商品，港澳游VIP抽奖送、合伙人免费送……", "Friends", "https://wfx.mall.example/images/vip/VipCenter.png");
            }
            else if (sender.Equals(Stack_HY))
            {
                // On iOS (QQState false) a toast is shown instead of sharing. Otherwise the link
                // goes to QQ with the "hy" target; the next branch uses "kj".
                if (!QQState)//如果是ios
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }
                else
                {
                    iqq.QQShare(url, "优选商城vip会员", "加入优选商城VIP，送任选500元商品，港澳游VIP抽奖送、合伙人免费送……", "https://wfx.mall.example/images/vip/VipCenter.png", "hy");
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
                else
                {
                    iqq.QQShare(url, "优选商城vip会员", "加入优选商城VIP，送任选500元商品，港澳游VIP抽奖送、合伙人免费送……", "https://wfx.mall.example/images/vip/VipCenter.png", "kj");
                }
            }
            else if (sender.Equals(img_Delete))
            {
                // Both views are hidden before the fade, so the fade is not seen. It leaves
                // Opacity at 0, and the opening handler also sets Opacity to 0 before fading back
                // in.
                Stack_back.IsVisible = false;
                Frame_vip.IsVisible = false;
                Frame_vip.Opacity = 1;
                await Frame_vip.FadeTo(0, 400);
            }
            else if (sender.Equals(Stack_back))
            {
                Stack_back.IsVisible = false;
                Frame_vip.IsVisible = false;
                Frame_vip.Opacity = 1;
                await Frame_vip.FadeTo(0, 400);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new BillDetailedPage(), false, false);
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new PersonalCenter.AgentView.AgentPostlPage(), false, false);
        }
        /// <summary>
        /// Requests the page at the current index, then fades the overlay in over 400 ms. Because
        /// index has already advanced after a successful load, reopening appends the next page
        /// rather than reloading the first.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            LoadFreeNumber();
            Stack_back.IsVisible = true;
            Frame_vip.IsVisible = true;
            Frame_vip.Opacity = 0;
            await Frame_vip.FadeTo(1, 400);
        }
        int index = 1;//默认为1和后台协同
        bool State = true;

        /// <summary>
        /// Fetches one page of 20 referred members and appends it to NaProductMember, advancing
        /// index on success. State is cleared for the duration of a request, so calls arriving
        /// meanwhile from scrolling or reopening return at once.
        /// </summary>
        void LoadFreeNumber()
        {
            if (!State)
            {
                return;
            }
            State = false;
            AsyncMsg asyn = new AsyncMsg();
            // For example, with index 3 this asks for items 41–60.
            string url = Common.appDomain + "member/GetByCommendPeople/" + LoginClass.Login_MemLoginID + "?pageSize=20&pageIndex=" + index;
            asyn.Completion += (object senders,string ee) => {
                List<AccoutInfo> list = NetHelper.LoadTry<AccoutInfo>(senders.ToString(), "Data");
                // An empty result on the first page replaces the list with a no-data message. On
                // later pages it shows the end marker. index is left unchanged, so a later trigger
                // asks for the same page again.
                if (list.Count < 1)
                {
                    if (index.Equals(1))
                    {
                        //没有数据
                         Device.BeginInvokeOnMainThread(() =>
                        {
                            listView_Vip.IsVisible = false;
                            lbl_NoData.Text = "抱歉，您没有推荐人数";
                            lbl_NoData.IsVisible = true;

                        });
                        State = true;
                        return;
                    }
                    else
                    {
                         Device.BeginInvokeOnMainThread(() =>
                        {
                            img_Noshop.IsVisible = true;
                        });
                        State = true;
                        return;
                    }

                }
                else
                {
                    foreach (AccoutInfo i in new ObservableCollection<AccoutInfo>(list))
                    {
                        // Only members with a nonzero isWDStore get a grade icon: the partner icon
                        // when Ispartner is nonzero, otherwise the VIP icon. Other members keep
                        // whatever Grade they arrived with.
                        if (!i.isWDStore.Equals(0))
                        {
                            if (!i.Ispartner.Equals(0))
                            {
                                i.Grade = "icon_Partner.png";
                            }
                            else
                            {
                                i.Grade = "icon_tvip.png";
                            }
                        }
                        // Registration date as year/month/day with slashes, for display in the
                        // list.
                        i.TimeString = i.RegeDate.ToString("yyyy/MM/dd");
                        NaProductMember.Add(i);
                    }
                    // Advanced only after a non-empty page, so the next request continues where
                    // this one ended.
                    index++;
                     Device.BeginInvokeOnMainThread(() =>
                    {
                        // State is released only after the collection is assigned on the main
                        // thread, which keeps ItemAppearing from starting another request while
                        // this page is still being applied.
                        listView_Vip.ItemsSource = NaProductMember;
                        State = true;
                    });
                }
              };
                // A failed request hides the list, shows an error message, and releases State so a
                // later call can retry the same page.
                asyn.Cancel += (object errorData,string error) => {
                 Device.BeginInvokeOnMainThread(() => {                           
                     listView_Vip.IsVisible = false;
                     lbl_NoData.IsVisible = true;
                     lbl_NoData.Text = "抱歉，数据出错！";
                     State = true;
                   });
            };
            NetHelper.GetStringByUrl(url, asyn);
        }

    }
}
