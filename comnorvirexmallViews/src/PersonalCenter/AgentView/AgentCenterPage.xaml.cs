/*
 * Shows an agent's dashboard: a header filled from a user-info request, and three switchable lists
 * for the agent's own orders, the team's orders and the team's members, each loaded twenty rows at
 * a time. OnAppearing starts all four requests once, guarded by State; after that, each list asks
 * for its next page when its last item scrolls into view. Each loader builds a URL from its own
 * page counter and lets NetHelper fetch it into an AsyncMsg completion handler. The handler turns
 * the records into display strings and colours, appends them to an ObservableCollection on the
 * main thread, and advances the counter only when a page returned rows. One TapGestureRecognizer
 * serves every tappable view, and Tap_Tapped tells them apart by sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PersonalCenter.AgentView
{
    public partial class AgentCenterPage : ContentPage
    {
        /// <summary>
        /// Created lazily, so the getter never returns null. The agent's own orders; the team
        /// orders are kept in TeamData.
        /// </summary>
        ObservableCollection<DaiLiOrder> _ShopData;
        ObservableCollection<DaiLiOrder> ShopData
        {
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<DaiLiOrder>();
                }
                return _ShopData;
            }
            set
            {
                _ShopData = value;
            }
        }

        /// <summary>
        /// Team orders shown in listView_Team, filled by LoadTemaOrder. Unlike ShopData it is
        /// created together with the page, so it is never null.
        /// </summary>
        ObservableCollection<DaiLiOrder> TeamData = new ObservableCollection<DaiLiOrder>();

        /// <summary>
        /// HUD and toast service resolved through DependencyService when the page is built; every
        /// loader and the close tap share it.
        /// </summary>
        iHUD ihud = Xamarin.Forms.DependencyService.Get<iHUD>();
        /// <summary>
        /// Next page to request for each list, all starting at 1: PageIndex for the agent's own
        /// orders, Orderindex for team orders, Temindex for team members. A counter moves on only
        /// after a non-empty page, so an empty reply leaves it on the same page and a later scroll
        /// asks for that page again.
        /// </summary>
        private int PageIndex = 1;
        private int Orderindex = 1;
        private int Temindex = 1;

        ObservableCollection<DaiLiTeam> _DaiLiTeam;
        /// <summary>
        /// Team members shown in listView_Vip. The getter creates an empty collection on first use,
        /// so LoadTeam can always Add to it; assigning a new collection through the setter also
        /// rebinds listView_Vip.
        /// </summary>
        ObservableCollection<DaiLiTeam> DaiLiTeam
        {
            get
            {
                if (_DaiLiTeam == null)
                {
                    _DaiLiTeam = new ObservableCollection<DaiLiTeam>();
                }
                return _DaiLiTeam;
            }
            set
            {
                _DaiLiTeam = value;
                listView_Vip.ItemsSource = _DaiLiTeam;
            }
        }

        /// <summary>
        /// Shared by seven views; Tap_Tapped compares the sender against each of them to decide
        /// what to do.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        public AgentCenterPage()
        {
            InitializeComponent();
            // Devices that Common.IsIphoneX reports get 35 units of top padding and 15 of bottom
            // padding.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            // With the navigation bar hidden, img_close is the way out of the page, through
            // ViewHelper.ClosePage.
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            lbl_TiXiang.GestureRecognizers.Add(tap);
            img_close.GestureRecognizers.Add(tap);
            Stack_Blank.GestureRecognizers.Add(tap);
            img_QRBtn.GestureRecognizers.Add(tap);
            btn_TTDD.GestureRecognizers.Add(tap);
            btn_WDDD.GestureRecognizers.Add(tap);
            btn_WDTD.GestureRecognizers.Add(tap);

            // Selections are cleared as soon as they are made, so no row stays selected after a
            // tap.
            listView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                listView.SelectedItem = null;
            };

            listView_Team.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                listView_Vip.SelectedItem = null;
            };

            listView_Vip.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                listView.SelectedItem = null;
            };

            // These handlers drive paging: each one compares the appearing item with the last item
            // of its own collection and loads the next page on a match.
            listView.ItemAppearing += ListView_ItemAppearing;

            listView_Team.ItemAppearing += ListView_Team_ItemAppearing;

            listView_Vip.ItemAppearing += ListView_Vip_ItemAppearing;

            listView_Vip.ItemTapped += ListView_Vip_ItemTapped;

        }


        /// <summary>
        /// Works as an accordion. The tapped member's ShowUser flips and every other member's
        /// ShowUser is set to false, so at most one row is expanded. Matching is by memloginid, not
        /// by reference. For example, with A expanded, tapping B leaves A false and B true; tapping
        /// B again leaves both false.
        /// </summary>
        private void ListView_Vip_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DaiLiTeam item = (DaiLiTeam)e.Item;
                foreach (var vip in DaiLiTeam)
                {
                    if (vip.memloginid.Equals(item.memloginid))
                    {
                        if (vip.ShowUser)
                        {
                            vip.ShowUser = false;
                        }
                        else
                        {
                            vip.ShowUser = true;
                        }

                    }
                    else
                    {
                        vip.ShowUser = false;
                    }
                }
                listView_Vip.ItemsSource = DaiLiTeam;
            });
        }

        private void ListView_Vip_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Reference comparison: only the last member in DaiLiTeam triggers a request for page
            // Temindex.
            if (e.Item as DaiLiTeam == DaiLiTeam.Last())
            {
                LoadTeam();
            }
        }

        /// <summary>
        /// When the last item of TeamData appears, the next team-order page is requested with
        /// Orderindex.
        /// </summary>
        private void ListView_Team_ItemAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            if (e.Item as DaiLiOrder == TeamData.Last())
            {
                LoadTemaOrder();
            }
        }

        private void ListView_ItemAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // Only the last of the agent's own orders triggers LoadMyOrder, which asks for page
            // PageIndex.
            if (e.Item as DaiLiOrder == ShopData.Last())
            {
                LoadMyOrder();
            }
        }

        /// <summary>
        /// The checks are separate ifs rather than else-ifs, but the sender is a single view, so
        /// only one branch matches per tap.
        /// </summary>
        void Tap_Tapped(object sender, System.EventArgs e)
        {
            if (sender.Equals(lbl_TiXiang))
            {
                ViewHelper.OpenPage(new AgentPostlPage());
            }
            if (sender.Equals(img_close))
            {
                // Any HUD is dismissed on the main thread before ViewHelper closes the page.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                ViewHelper.ClosePage();
            }
            if (sender.Equals(img_QRBtn))
            {
                // Stack_Blank is the backdrop behind the QR panel; tapping it hides both again.
                // The QR image URL is Common.wfxDomain plus QrCode.aspx, with the logged-in member
                // ID as CommendPeople. A member ID of 123 gives wfxDomain +
                // "QrCode.aspx?CommendPeople=123".
                Stack_Blank.IsVisible = true;
                Stack_QR.IsVisible = true;
                img_QR.Source = Common.wfxDomain + "QrCode.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
            }

            if (sender.Equals(Stack_Blank))
            {
                Stack_Blank.IsVisible = false;
                Stack_QR.IsVisible = false;
            }

            // All three tab buttons follow one pattern: the chosen tab's underline label turns
            // #ec064e, the other two turn #e4e4e4, and only that tab's list is made visible.
            if (sender.Equals(btn_WDDD))
            {
                lbl_WDDDLinke.BackgroundColor = Color.FromHex("#ec064e");
                lbl_TTDDLinke.BackgroundColor = Color.FromHex("#e4e4e4");
                lbl_WDTDLinke.BackgroundColor = Color.FromHex("#e4e4e4");
                listView.IsVisible = true;
                listView_Team.IsVisible = false;
                listView_Vip.IsVisible = false;

                if (ShopData == null)
                {
                    LoadMyOrder();
                }

            }
            if (sender.Equals(btn_TTDD))
            {
                lbl_WDDDLinke.BackgroundColor = Color.FromHex("#e4e4e4");
                lbl_TTDDLinke.BackgroundColor = Color.FromHex("#ec064e");
                lbl_WDTDLinke.BackgroundColor = Color.FromHex("#e4e4e4");
                listView.IsVisible = false;
                listView_Team.IsVisible = true;
                listView_Vip.IsVisible = false;
                // Team orders load here only while listView_Team has no ItemsSource. LoadTemaOrder
                // sets one only after its first non-empty page.
                if (listView_Team.ItemsSource == null)
                {
                    LoadTemaOrder();
                }
            }
            if (sender.Equals(btn_WDTD))
            {
                lbl_WDDDLinke.BackgroundColor = Color.FromHex("#e4e4e4");
                lbl_TTDDLinke.BackgroundColor = Color.FromHex("#e4e4e4");
                lbl_WDTDLinke.BackgroundColor = Color.FromHex("#ec064e");
                listView.IsVisible = false;
                listView_Team.IsVisible = false;
                listView_Vip.IsVisible = true;
                if (DaiLiTeam == null)
                {
                    LoadTeam();
                }
            }
        }

        /// <summary>
        /// Set after the first OnAppearing so that later appearances skip the loads. Every loader
        /// appends to its collection, so running them again would add the same first pages a second
        /// time.
        /// </summary>
        bool State;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (State)
            {
                return;
            }

            // This Label is added to no layout; it only serves as the page's BindingContext,
            // carrying sizes taken from the screen width. On a 400-wide screen that gives a height
            // of 92, a width of 256 and a minimum height of 112.
            Label lbl_line = new Label();
            lbl_line.HeightRequest = App.ScreenWidth * 0.23;
            lbl_line.WidthRequest = App.ScreenWidth * 0.64;
            lbl_line.MinimumHeightRequest = App.ScreenWidth * 0.28;
            this.BindingContext = lbl_line;

            // The four requests start together and run independently, so their handlers may finish
            // in any order.
            LoadData();
            LoadMyOrder();
            LoadTemaOrder();
            LoadTeam();

            State = true;
        }

        //发起接口请求
        private void LoadData()
        {
            //加载数据
            AsyncMsg _AsyncMsg = new AsyncMsg();
            string Url = Common.appDomain + "daili/userinfo?memloginid=" + LoginClass.Login_MemLoginID;

            // Runs when NetHelper completes the request. If LoadTryTwo cannot produce a JObject,
            // the header keeps whatever it already shows.
            _AsyncMsg.Completion += new AsyncMsg.AsyncMsgEventHandler((Object Result, String ee) =>
            {
                JObject jObj = NetHelper.LoadTryTwo(Result.ToString());

                if (jObj == null)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Money fields from Data are shown with a ¥ prefix, for example SumFR "80.5"
                    // becomes "¥80.5".
                    lbl_MelogName.Text = jObj["Data"]["Name"].ToString();
                    lbl_SumMeony.Text = "¥" + jObj["Data"]["SumFR"].ToString();
                    lbl_TadayFR.Text = "¥" + jObj["Data"]["TadayFR"].ToString();
                    lbl_YesTadayFR.Text = "¥" + jObj["Data"]["YesTadayFR"].ToString();
                    lbl_ThisMonth.Text = "¥" + jObj["Data"]["ThisMonth"].ToString();
                    // An empty Photo leaves img_Headimg's current source in place.
                    if (!string.IsNullOrEmpty(jObj["Data"]["Photo"].ToString()))
                    {
                        img_Headimg.Source = jObj["Data"]["Photo"].ToString();
                    }
                    // LV defaults to 1 when empty. Values 1, 2 and 3 each pick an icon and a
                    // title; any other value leaves img_vip and lbl_Vip unchanged.
                    int Vip = 1;
                    if (!string.IsNullOrEmpty(jObj["Data"]["LV"].ToString()))
                    {
                        Vip = Convert.ToInt32(jObj["Data"]["LV"].ToString());
                    }
                    if (Vip.Equals(1))
                    {
                        img_vip.Source = "icon_Vip1.png";
                        lbl_Vip.Text = "普通代理";
                    }
                    else if (Vip.Equals(2))
                    {
                        img_vip.Source = "icon_Vip2.png";
                        lbl_Vip.Text = "金牌代理";
                    }
                    else if (Vip.Equals(3))
                    {
                        img_vip.Source = "icon_Vip3.png";
                        lbl_Vip.Text = "合伙人";
                    }

                    // Each of the three counts goes to its tab badge: an empty or zero value shows
                    // "0", otherwise the raw string is shown. For example, MyOrderCount "12" puts
                    // "12" in lbl_WDDD, and "" puts "0". This code already runs on the main
                    // thread, so each nested BeginInvokeOnMainThread queues its label update for a
                    // later pass.
                    int Count;
                    if (!string.IsNullOrEmpty(jObj["Data"]["MyOrderCount"].ToString()))
                    {
                        Count = Convert.ToInt32(jObj["Data"]["MyOrderCount"].ToString());
                        if (!Count.Equals(0))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_WDDD.Text = jObj["Data"]["MyOrderCount"].ToString();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_WDDD.Text = "0";
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_WDDD.Text = "0";
                        });
                    }
                    if (!string.IsNullOrEmpty(jObj["Data"]["MyTeamOrderCount"].ToString()))
                    {
                        Count = Convert.ToInt32(jObj["Data"]["MyTeamOrderCount"].ToString());
                        if (!Count.Equals(0))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_TTDD.Text = jObj["Data"]["MyTeamOrderCount"].ToString();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_TTDD.Text = "0";
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_TTDD.Text = "0";
                        });
                    }
                    if (!string.IsNullOrEmpty(jObj["Data"]["MyTeamCount"].ToString()))
                    {
                        Count = Convert.ToInt32(jObj["Data"]["MyTeamCount"].ToString());
                        if (!Count.Equals(0))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_WDTD.Text = jObj["Data"]["MyTeamCount"].ToString();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_WDTD.Text = "0";
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_WDTD.Text = "0";
                        });
                    }
                });

            });
            // The request starts only after Completion has a handler attached, so the reply has
            // somewhere to go.
            NetHelper.GetStringByUrl(Url, _AsyncMsg);
        }


        //我的订单请求
        private void LoadMyOrder()
        {
            // Shows a loading toast before the request goes out. This loader never dismisses the
            // HUD itself.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("加载中，请稍候...");
            });

            //加载数据
            AsyncMsg _AsyncMsg = new AsyncMsg();
            // Pages of 20 rows: the first call asks for pageIndex=1, and each non-empty reply
            // moves PageIndex on to 2, 3 and so on.
            string Url = Common.appDomain + "dailiorder/myorder/?memloginid=" + LoginClass.Login_MemLoginID + "&pageIndex=" + PageIndex + "&pageCount=20";
            _AsyncMsg.Completion += new AsyncMsg.AsyncMsgEventHandler((Object Result, String ee) =>
            {
                // The Data array becomes a list of DaiLiOrder. An empty list means the server has
                // no rows for this page.
                var datalist = NetHelper.LoadTry<DaiLiOrder>(Result, "Data");
                if (datalist.Count > 0)
                {
                    // Sorting by Paytime, newest first, applies within one page only. New rows are
                    // added after the ones already in ShopData.
                    datalist = datalist.OrderByDescending(i => i.Paytime).ToList();
                    foreach (DaiLiOrder dd in datalist)
                    {
                        // Fields are rewritten in place for display: OrderPrice "59" becomes
                        // "¥59", and FlPrice gets an earnings prefix plus ¥.
                        dd.TimeData = dd.Paytime.ToString("yyyy/MM/dd");
                        dd.OrderPrice = "¥" + dd.OrderPrice;
                        dd.FlPrice = "收益：¥" + dd.FlPrice;

                        // Row height is screen width divided by 3.5; a 400-wide screen gives about
                        // 114.3.
                        dd.height = App.ScreenWidth / 3.5;

                        // Status mapping: 4, 5 and 6 show as refunded in red; 3 and 7 show as
                        // completed in green; every other value shows as paid in green.
                        if (dd.OrderStatus > 3 && dd.OrderStatus < 7)
                        {
                            dd.OrderStatu = "已退款";
                            dd.bcolor = Color.Red;
                        }
                        else if (dd.OrderStatus.Equals(3) || dd.OrderStatus.Equals(7))
                        {
                            dd.OrderStatu = "已完成";
                            dd.bcolor = Color.Green;
                        }
                        else
                        {
                            dd.OrderStatu = "已付款";
                            dd.bcolor = Color.Green;
                        }

                        // ShopData is bound to listView, so each Add is queued on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShopData.Add(dd);
                        });
                    }
                    // This is queued after every Add of the page, so the binding runs once that
                    // page's rows are in ShopData.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listView.ItemsSource = ShopData;
                    });

                    // The counter moves on right away on the handler's thread, without waiting for
                    // the queued Adds to run.
                    PageIndex++;
                }
                else
                {
                    // For an empty reply, page 1 gets a no-orders toast and later pages get a
                    // no-more-orders toast; PageIndex stays as it is.
                    if (PageIndex.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉,您暂时还没有相关订单哦。");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉,没有更多订单咯！");
                        });
                    }
                }
            });
            NetHelper.GetStringByUrl(Url, _AsyncMsg);
        }

        /// <summary>
        /// Follows the same pipeline as LoadMyOrder, but with Orderindex, TeamData and
        /// listView_Team, and it also fills in a display name and a level.
        /// </summary>
        private void LoadTemaOrder()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("加载中，请稍候...");
            });

            //加载数据
            AsyncMsg _AsyncMsg = new AsyncMsg();
            string Url = Common.appDomain + "dailiorder/teamorder/?memloginid=" + LoginClass.Login_MemLoginID + "&pageIndex=" + Orderindex + "&pageCount=20";
            _AsyncMsg.Completion += new AsyncMsg.AsyncMsgEventHandler((Object Result, String ee) =>
            {
                var datalist = NetHelper.LoadTry<DaiLiOrder>(Result, "Data");
                if (datalist.Count > 0)
                {
                    datalist = datalist.OrderByDescending(i => i.Paytime).ToList();
                    foreach (DaiLiOrder dd in datalist)
                    {
                        dd.TimeData = dd.Paytime.ToString("yyyy/MM/dd");
                        dd.OrderPrice = "¥" + dd.OrderPrice;
                        dd.FlPrice = "收益：¥" + dd.FlPrice;
                        // Name fallback: an empty MemloginidName takes Mobile. If the name is
                        // present but Mobile is empty, the name is replaced by the logged-in
                        // member's ID. If both are present, the name is kept.
                        if (string.IsNullOrEmpty(dd.MemloginidName))
                        {
                            dd.MemloginidName = dd.Mobile;
                        }
                        else if (string.IsNullOrEmpty(dd.Mobile))
                        {
                            dd.MemloginidName = LoginClass.Login_MemLoginID;
                        }
                        // An empty LV on a team order becomes "3".
                        if (string.IsNullOrEmpty(dd.LV))
                        {
                            dd.LV = "3";
                        }

                        // Team rows use 0.0078 of the screen width, about 3.12 on a 400-wide
                        // screen, far smaller than the own-order rows.
                        dd.height = App.ScreenWidth * 0.0078;

                        // Uses the same status mapping as the agent's own orders: 4 to 6 refunded,
                        // 3 or 7 completed, anything else paid.
                        if (dd.OrderStatus > 3 && dd.OrderStatus < 7)
                        {
                            dd.OrderStatu = "已退款";
                            dd.bcolor = Color.Red;
                        }
                        else if (dd.OrderStatus.Equals(3) || dd.OrderStatus.Equals(7))
                        {
                            dd.OrderStatu = "已完成";
                            dd.bcolor = Color.Green;
                        }
                        else
                        {
                            dd.OrderStatu = "已付款";
                            dd.bcolor = Color.Green;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TeamData.Add(dd);
                        });
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listView_Team.ItemsSource = TeamData;
                    });

                    // Moves on only after rows arrive; an empty reply shows one of two toasts
                    // depending on whether this was page 1.
                    Orderindex++;
                }
                else
                {
                    if (Orderindex.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉,您还没有团队订单哦。");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉,没有更多订单哦！");
                        });
                    }
                }
            });
            NetHelper.GetStringByUrl(Url, _AsyncMsg);
        }

        /// <summary>
        /// Pages team members into DaiLiTeam using Temindex, 20 per page.
        /// </summary>
        private void LoadTeam()
        {
            //加载数据
            AsyncMsg _AsyncMsg = new AsyncMsg();
            string Url = Common.appDomain + "daili/team/?memloginid=" + LoginClass.Login_MemLoginID + "&pageIndex=" + Temindex + "&pageCount=20";

            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("加载中，请稍候。。");
            });
            _AsyncMsg.Completion += new AsyncMsg.AsyncMsgEventHandler((Object Result, String ee) =>
               {
                   var datalist = NetHelper.LoadTry<DaiLiTeam>(Result, "Data");
                   if (datalist.Count > 0)
                   {
                       // Sorted by FlTime, newest first, within this page only.
                       datalist = datalist.OrderByDescending(i => i.FlTime).ToList();
                       foreach (DaiLiTeam dt in datalist)
                       {
                           // Numeric totals and counts are copied into string fields, and FlTime
                           // is formatted as yyyy/MM/dd.
                           dt.Sum = dt.SumFR.ToString();
                           dt.Users = dt.countUsers.ToString();
                           dt.Com = dt.countCom.ToString();
                           dt.TimeDate = dt.FlTime.ToString("yyyy/MM/dd");
                           // LV mapping: empty becomes "0". "0" gets img_head1, "1" and "2" both
                           // get img_head2 with different titles, and "3" gets img_head3. Any
                           // other value leaves LVName and Headimage unset.
                           if (string.IsNullOrEmpty(dt.LV))
                           {
                               dt.LV = "0";
                           }
                           if (dt.LV.Equals("0"))
                           {
                               dt.LVName = "普通会员";
                               dt.Headimage = "img_head1.png";
                           }
                           else if (dt.LV.Equals("1"))
                           {
                               dt.LVName = "普通代理";
                               dt.Headimage = "img_head2.png";
                           }
                           else if (dt.LV.Equals("2"))
                           {
                               dt.LVName = "金牌代理";
                               dt.Headimage = "img_head2.png";
                           }
                           else if (dt.LV.Equals("3"))
                           {
                               dt.LVName = "合伙人";
                               dt.Headimage = "img_head3.png";
                           }

                           // An empty Relation or one equal to "3" gets icon_lv3; every other
                           // Relation gets icon_lv2.
                           if (string.IsNullOrEmpty(dt.Relation.ToString()) || dt.Relation.Equals("3"))
                           {
                               dt.LVimage = "icon_lv3.png";
                           }
                           else
                           {
                               dt.LVimage = "icon_lv2.png";
                           }
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               DaiLiTeam.Add(dt);
                           });
                       }
                       // ItemsSource is assigned only for the first page. Later pages reach
                       // listView_Vip through the same ObservableCollection's change notifications
                       // as rows are added.
                       if (Temindex.Equals(1))
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               listView_Vip.ItemsSource = DaiLiTeam;
                           });
                       }

                       Temindex++;
                   }
                   else
                   {
                       // Unlike the two order loaders, this empty-reply branch dismisses the HUD
                       // before showing its toast.
                       if (Temindex.Equals(1))
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               ihud.Dismiss();
                               ihud.Show_Toast("抱歉,您的团队还没有成员哦，赶快去发展吧");
                           });
                       }
                       else
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               ihud.Dismiss();
                               ihud.Show_Toast("抱歉,没有更多数据！");
                           });
                       }
                   }
               });
            NetHelper.GetStringByUrl(Url, _AsyncMsg);
        }
    }
}
