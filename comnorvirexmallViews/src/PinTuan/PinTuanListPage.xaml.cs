/*
 * The page switches between three group-buy tabs (the general list, the user's own teams and the
 * teams the user joined) and runs a share sheet that sends a fixed page link to WeChat or QQ. A
 * single TapGestureRecognizer is attached to every tappable view, and Tap_Tapped tells them apart
 * by comparing the sender. The two personal tabs first check LoginClass.IsLogin and otherwise open
 * LoginPage with this page as JumpPage. On each appearance the page sizes its header, turns QQ
 * sharing off on iOS, calls 拼团列表() and, for a logged-in user, fetches the two team counts for the
 * tab badges.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinTuanListPage : ContentPage
    {
        /// <summary>
        /// Backing fields for the lazy properties below; assigning null through a property makes
        /// the next read create a new empty list.
        /// </summary>
        private List<com.norvirex.mall.Models.PinTuan> _likeData;
        private List<PinTuanTeam> _MypintuanData;
        private List<PinTuanTeam> _Canjiapintuan;

        /// <summary>
        /// The getter never returns null: it creates and stores an empty list the first time it is
        /// read or after null was assigned.
        /// </summary>
        List<com.norvirex.mall.Models.PinTuan> likeData
        {
            set { _likeData = value; }
            get
            {
                if (_likeData == null)
                {
                    _likeData = new List<com.norvirex.mall.Models.PinTuan>();
                }
                return _likeData;
            }
        }

        /// <summary>
        /// 查看我的拼团 assigns null here so that its next load starts from an empty list rather than
        /// adding to earlier results.
        /// </summary>
        List<PinTuanTeam> MypintuanData
        {
            set { _MypintuanData = value; }
            get
            {
                if (_MypintuanData == null)
                {
                    _MypintuanData = new List<PinTuanTeam>();
                }
                return _MypintuanData;
            }
        }
        /// <summary>
        /// 查看我参加的团 resets this list the same way, by assigning null.
        /// </summary>
        List<PinTuanTeam> Canjiapintuan
        {
            set { _Canjiapintuan = value; }
            get
            {
                if (_Canjiapintuan == null)
                {
                    _Canjiapintuan = new List<PinTuanTeam>();
                }
                return _Canjiapintuan;
            }
        }
        iWX iwx = Xamarin.Forms.DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Field initializers run once when the page is constructed, so this link keeps the
        /// Login_MemLoginID value from that moment even if the user logs in later.
        /// </summary>
        string url = Common.wfxDomain + "Active/fightGroup/groupsindex.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
        /// <summary>
        /// Starts true; OnAppearing sets it false on iOS, and then both QQ share taps show a toast
        /// instead of calling iqq.QQShare.
        /// </summary>
        bool QQState = true;
        string title = "星选会员制电商创导者";
        string Contentx = "拼团首页";
        string ShareUrl = Common.wfxDomain + "Active/fightGroup/images/groupShare.png";

        /// <summary>
        /// kaituanindex and canyudetuan are set back to 1 each time their tab is opened.
        /// </summary>
        int pageindex = 1;
        int kaituanindex = 1;
        int canyudetuan = 1;

        bool 防止多次加载 = true;
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// One shared recognizer serves all the views below, so each new tappable view also needs
        /// its own branch in Tap_Tapped.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        public PinTuanListPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            Stack_Canjiapintuan.GestureRecognizers.Add(tap);
            Stack_MyPintuan.GestureRecognizers.Add(tap);
            Stack_Pintuanlist.GestureRecognizers.Add(tap);
            lbl_fengxian.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);

            Stack_HY.GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// It is async void so that it can await the share panel animations, and it picks a branch
        /// by testing sender.Equals against each known view in turn.
        /// </summary>
        private async void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(Stack_Canjiapintuan))
            {
                Stack_Noshop.IsVisible = false;
                查看我参加的团();
            }
            else if (sender.Equals(Stack_MyPintuan))
            {
                Stack_Noshop.IsVisible = false;
                查看我的拼团();
            }
            else if (sender.Equals(Stack_Pintuanlist))
            {
                // This tab sets its own visibility and highlight here, while the other two tabs do
                // it inside their methods only after the login check, so a logged-out tap on those
                // tabs leaves the current tab on screen.
                Stack_Noshop.IsVisible = false;
                Stack_CanjiaData.IsVisible = false;
                Stack_PintaunlistData.IsVisible = true;
                Stack_MypintaunData.IsVisible = false;

                lbl_Canjiapintuan.BackgroundColor = Color.White;
                lbl_Mypintuan.BackgroundColor = Color.White;
                lbl_Pintuanlist.BackgroundColor = Color.FromHex("#ea3323");

                拼团列表();
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // The panel is moved 200 units down, the dark backdrop is shown, the panel slides
                // back to offset 0, and only then is it marked visible.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                // Tapping the backdrop and tapping the close icon run the same steps: hide the
                // backdrop, slide the panel 200 down, then hide it.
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
                // The two WeChat options differ only in the scene string, "Chat" or "Friends"; the
                // link, title, text and image are the same.
                iwx.shareWebPage(url, title, Contentx, "Chat", ShareUrl);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(url, title, Contentx, "Friends", ShareUrl);
            }
            else if (sender.Equals(Stack_HY))
            {
                // The QQ friend ("hy") and QQ space ("kj") options check QQState first; when it is
                // false only a toast is shown on the main thread.
                if (QQState == false)
                {
                    Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("正在开通敬请期待"));
                }
                else
                {
                    iqq.QQShare(url, title, Contentx, ShareUrl, "hy");
                }
            }
            else if (sender.Equals(Stack_KJ))
            {
                if (QQState == false)
                {
                    Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("正在开通敬请期待"));
                }
                else
                {
                    iqq.QQShare(url, title, Contentx, ShareUrl, "kj");
                }
            }
        }

        /// <summary>
        /// A logged-out user is sent to LoginPage with JumpType "PintuanMYList"; otherwise this tab
        /// is shown and highlighted and its old rows and data are cleared before 我开的团() is called.
        /// </summary>
        public void 查看我的拼团()
        {
            if (LoginClass.IsLogin == false)
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this, JumpType = "PintuanMYList" }, false, false);
            }
            else
            {
                Stack_CanjiaData.IsVisible = false;
                Stack_PintaunlistData.IsVisible = false;
                Stack_MypintaunData.IsVisible = true;

                lbl_Canjiapintuan.BackgroundColor = Color.White;
                lbl_Mypintuan.BackgroundColor = Color.FromHex("#ea3323");
                lbl_Pintuanlist.BackgroundColor = Color.White;

                kaituanindex = 1;
                Stack_MypintaunData.Children.Clear();
                MypintuanData = null;
                我开的团();
            }

        }

        /// <summary>
        /// Same flow as 查看我的拼团 but with JumpType "PintuanList", the joined-teams stack, the
        /// canyudetuan counter and a call to 我参加的团().
        /// </summary>
        public void 查看我参加的团()
        {
            if (LoginClass.IsLogin == false)
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this, JumpType = "PintuanList" }, false, false);
            }
            else
            {
                Stack_CanjiaData.IsVisible = true;
                Stack_PintaunlistData.IsVisible = false;
                Stack_MypintaunData.IsVisible = false;


                lbl_Canjiapintuan.BackgroundColor = Color.FromHex("#ea3323");
                lbl_Mypintuan.BackgroundColor = Color.White;
                lbl_Pintuanlist.BackgroundColor = Color.White;

                canyudetuan = 1;
                Stack_CanjiaData.Children.Clear();
                Canjiapintuan = null;
                我参加的团();
            }



        }
        /// <summary>
        /// This runs on every appearance, so the list is requested again and the counts are fetched
        /// again each time the page comes back into view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Sizes scale with screen width; at width 375 the header is 176.25 high, and the Label
            // gets height 52.5, width 187.5 and minimum height (375-10)/4 = 91.25.
            img_top.HeightRequest = App.ScreenWidth * 0.47;
            var Obj = new Label();
            Obj.HeightRequest = App.ScreenWidth * 0.14;
            Obj.WidthRequest = App.ScreenWidth / 2;
            Obj.MinimumHeightRequest = (App.ScreenWidth - 10) / 4;
            // The Label is never added to the layout; it only becomes the page's BindingContext,
            // so bindings on this page resolve against its size properties.
            this.BindingContext = Obj;
            // On iOS QQ sharing is turned off and both QQ labels are greyed out, through a
            // main-thread callback.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.QQState = false;
                    lbl_HY.TextColor = Color.FromHex("#9a999a");
                    lbl_KJ.TextColor = Color.FromHex("#9a999a");
                });
            }
            lbl_Title.Text = "拼团首页";
            拼团列表();
            // Only a logged-in user's counts are requested, because the URL is built from
            // Login_MemLoginID.
            if (LoginClass.IsLogin == true)
            {
                加载拼团和参团数量();
            }
        }

        /// <summary>
        /// Both handlers are attached to AsyncMsg before GetStringByUrl starts the request, so a
        /// reply cannot arrive before they exist.
        /// </summary>
        private void 加载拼团和参团数量()
        {
            var URL = Common.appDomain + "pintuan/Getpintuanteamcount/?memloginid=" + LoginClass.Login_MemLoginID;
            var Asyn = new AsyncMsg();
            Asyn.Completion += (JsonData, Json) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                        // The parse runs inside the main-thread callback, so the surrounding
                        // try/catch only covers scheduling; a parse failure or a missing
                        // "myteamcount"/"otherteamcount" key is caught by the inner try/catch on
                        // the UI thread.
                        var Result = NetHelper.LoadTryTwo(JsonData.ToString());
                        // A null parse result leaves both badges as they are.
                        if (Result != null)
                        {
                            // A count is shown only when it is non-empty and not "0"; for example
                            // "3" sets the label to 3 and turns the badge orange. A zero own-team
                            // count leaves its badge unchanged.
                            if (!string.IsNullOrEmpty(Result["myteamcount"].ToString()) && !Result["myteamcount"].ToString().Equals("0"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lbl_Mypintuannumber.Text = Result["myteamcount"].ToString();
                                    Stack_MypintuanNumber.BackgroundColor = Color.FromHex("#ff6600");
                                });
                            }
                            // This branch differs from the one above: a zero or empty joined-team
                            // count hides Stack_CanjiaNumber entirely.
                            if (!string.IsNullOrEmpty(Result["otherteamcount"].ToString()) && !Result["otherteamcount"].ToString().Equals("0"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lbl_Canjianumber.Text = Result["otherteamcount"].ToString();
                                    Stack_CanjiaNumber.BackgroundColor = Color.FromHex("#ff6600");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Stack_CanjiaNumber.IsVisible = false;
                                });
                            }

                        }
                        }
                        catch
                        {
                        }
                    });
                }
                catch
                {
                }
            };
            // A failed request only shows a toast, and the badges keep their current state.
            Asyn.Cancel += (ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("获取数量接口失败"));
            };
            NetHelper.GetStringByUrl(URL, Asyn);
        }
    }
}
