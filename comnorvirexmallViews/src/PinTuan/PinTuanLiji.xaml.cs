/*
 * Displays one group-buy group, identified by tid, with its members, a countdown and a main action
 * button. When the page appears it copies tid and ProductGuid into LoginClass and calls the
 * product and guess-like loaders. LoDataNavigation fetches the members, fills a five-column avatar
 * grid, and picks the button's mode from State and whether the logged-in member is in the group.
 * That mode, stored as a string in 显示按钮, decides what 拼团商品 does when img_zt is tapped. A single
 * TapGestureRecognizer serves every tappable view, and Tap_Tapped tells them apart by sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using AsNum.XFControls;
using com.norvirex.mall.Controls;
namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinTuanLiji : ContentPage
    {
        /// <summary>
        /// 团员位置
        /// </summary>
        public int JoinNumber { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime Endtime { get; set; }
        /// <summary>
        /// 团体人数
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 颜色id
        /// </summary>
        string Specvalueid { get; set; }

        /// <summary>
        /// 颜色名称
        /// </summary>
        string specname { get; set; }

        ///<summary>
        /// 商家的名称
        /// </summary>
        public string ShopName = string.Empty;
        /// <summary>
        /// 商品Guid
        /// </summary>
        public string ProductGuid = string.Empty;
        /// <summary>
        /// 拼团编号
        /// </summary>
        public string PintuanNumber = string.Empty;
        /// <summary>
        /// 图片的地址
        /// </summary>
        public string imgurl = string.Empty;
        /// <summary>
        /// 拼团状态
        /// </summary>
        public int State { get; set; }
        public decimal tuanyuanWD;
        public  decimal ShopPrice;
        /// <summary>
        /// 拼团Guid过来的
        /// </summary>
        public string tid = string.Empty;
        /// <summary>
        /// 库存
        /// </summary>
        string KuCun = string.Empty;

        /// <summary>
        /// 拼团结束时间
        /// </summary>
        DateTime StateTime = DateTime.Now;

        ///<summary>
        /// 是否是团长
        /// </summary>
        private bool IsReust = false;

        /// <summary>
        /// 选择规格的规格名
        /// </summary>
        string orderSpecnam = string.Empty;
        /// <summary>
        /// 选择定金的id
        /// </summary>
        string orderSpecvalueData = string.Empty;

        /// <summary>
        /// 判断团购是否出现
        /// </summary>
        bool Ispintuan = true;

        /// <summary>
        ///今日合拼数量
        /// </summary>
        string tadayNum = string.Empty;

        /// <summary>
        /// 选择几件商品的几件
        /// </summary>
        string orderMoneny = string.Empty;

        ///<summary>
        /// 分享的小图片地址
        /// </summary>
        string Fximg = string.Empty;


        /// <summary>
        /// 定时器是否关闭
        /// </summary>
        bool IsCountDown = true;

        /// <summary>
        /// Mode of the main button, set only in LoDataNavigation to "分享", "立即拼团" or "开团". While it
        /// is still empty, 拼团商品 shows the loading toast instead of acting.
        /// </summary>
        string 显示按钮 = string.Empty;
               
        /// <summary>
        /// 原生
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// 分享微信
        /// </summary>
        iWX iwx = DependencyService.Get<iWX>();
        /// <summary>
        /// 分享QQ
        /// </summary>
        iQQ iqq = DependencyService.Get<iQQ>();

        /// <summary>
        /// QQ状态
        /// </summary>
        bool QQState = true;

        /// <summary>
        /// Backing field for QueryData. It may hold null after an explicit set, but the getter
        /// replaces null with an empty list first.
        /// </summary>
        private List<SpecificationProudct> _QueryData;
        public List<SpecificationProudct> QueryData
        {
            // Lazily creates the list, so callers can add to or enumerate QueryData without a null
            // check.
            get
            {
                if (_QueryData == null)
                {
                    _QueryData = new List<SpecificationProudct>();
                }

                return _QueryData;
            }
            set
            {
                _QueryData = value;
            }
        }

        /// <summary>
        /// One recognizer is attached to every tappable view in the constructor, so its single
        /// Tapped handler receives all taps and must branch on sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        public PinTuanLiji()
        {
            InitializeComponent();  

            // Adds 35 units at the top and 15 at the bottom on devices detected as iPhone X,
            // keeping content clear of the screen cutouts.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }

            
            // The page hides the navigation bar and draws its own close image, img_Close, in its
            // place.
            NavigationPage.SetHasNavigationBar(this, false);
              //参加团购，邀请好友
            img_Close.GestureRecognizers.Add(tap);
            // The handler is subscribed once even though the recognizer is shared. Every view
            // listed here routes through Tap_Tapped.
            tap.Tapped += Tap_Tapped;
            img_zt.GestureRecognizers.Add(tap);
            //关闭支付宝
            st_black.GestureRecognizers.Add(tap);
            //关闭分享
            img_Buy_Close.GestureRecognizers.Add(tap);

            Stack_HY.GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);
            img_Buy_Close.GestureRecognizers.Add(tap);
            img_fengxian.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
            Stack_PTGenduo.GestureRecognizers.Add(tap);

        }

        /// <summary>
        /// Dispatches a tap by comparing sender with each tappable view. A tap comes from one view,
        /// so normally only one branch runs. The panel branches await TranslateTo animations, which
        /// is why the method is async void.
        /// </summary>
        async void Tap_Tapped(object sender, EventArgs e)
        {
           

            if (sender.Equals(img_Close))
            {
                 ViewHelper.ClosePage();
            }

            if (sender.Equals(img_zt))
            {
                拼团商品();
            }

            // Tapping the dark overlay dismisses both the buy panel and the share panel. The share
            // panel slides 200 units down before it is hidden.
            if (sender.Equals(st_black))
            {
                st_black.IsVisible = false;
                Stack_Buy.IsVisible = false;
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }

            if (sender.Equals(img_Buy_Close))
            {
                st_black.IsVisible = false;
                Stack_Buy.IsVisible = false;

            }



            // Moves the share panel to its off-screen offset, shows the overlay, then slides the
            // panel back to 0. This order makes it enter from below. 拼团商品 uses the same sequence.
            if (sender.Equals(img_fengxian))
            {

                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                 await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;

            }

            if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                 st_fenxiang.IsVisible = false;
            }

            // Shares the group link to a WeChat chat. The title depends on the countdown labels.
            // For example, day 0 and hours 5 gives the "only 5 hours left" text. Day 1, or hours 7
            // or more, gives the "N people remaining" text read from lbl_Number.
            if (sender.Equals(Stack_WXF))
            {
                string TitleName = string.Empty;
                // Convert.ToInt32 requires lbl_Day and lbl_Hours to hold integer text when this
                // runs.
                if (Convert.ToInt32(lbl_Day.Text) == 0 && Convert.ToInt32(lbl_Hours.Text) < 7)
                {
                    TitleName = "【仅剩" + lbl_Hours.Text + "小时】我在好物汇发现了这款好货，求帮拼，快到时间啦！";
                }
                else
                {
                    TitleName = "【剩余" + lbl_Number.Text + "人】我在好物汇发现了这个好货，快来帮我拼，价格真的好低";
                }

                // The link carries the group id and the logged-in member's id as CommendPeople, so
                // the shared page can tell who recommended it.
                string Url = Common.wfxDomain + "/Active/fightGroup/groupsDetail.aspx?tid="+tid + "&CommendPeople="+LoginClass.Login_MemLoginID; ;


                iwx.shareWebPage(Url, TitleName, LoginClass.Product_Name, "Chat", Fximg);

            }
            // Same title and link as the chat share, but sent with "Friends" as the target instead
            // of "Chat".
            if (sender.Equals(Stack_WXQ))
            {
                string TitleName = string.Empty;
                if (Convert.ToInt32(lbl_Day.Text) == 0 && Convert.ToInt32(lbl_Hours.Text) < 7)
                {
                    TitleName = "【仅剩" + lbl_Hours.Text + "小时】我在好物汇发现了这款好货，求帮拼，快到时间啦！";
                }
                else
                {
                    TitleName = "【剩余" + lbl_Number.Text + "人】我在好物汇发现了这个好货，快来帮我拼，价格真的好低";
                }


                 string FbackMsg= Common.wfxDomain + "/Active/fightGroup/groupsDetail.aspx?tid="+tid + "&CommendPeople="+LoginClass.Login_MemLoginID;


                iwx.shareWebPage(FbackMsg, TitleName, LoginClass.Product_Name, "Friends", Fximg);
            }
            // QQ friend share, passed as "hy". When QQState is false, which OnAppearing sets on
            // iOS, only a "coming soon" toast is shown.
            if (sender.Equals(Stack_HY))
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
                    string TitleName = string.Empty;
                    if (Convert.ToInt32(lbl_Day.Text) == 0 && Convert.ToInt32(lbl_Hours.Text) < 7)
                    {
                        TitleName = "【仅剩" + lbl_Hours.Text + "小时】我在好物汇发现了这款好货，求帮拼，快到时间啦！";
                    }
                    else
                    {
                        TitleName = "【剩余" + lbl_Number.Text + "人】我在好物汇发现了这个好货，快来帮我拼，价格真的好低";
                    }

                    string FbackMsg = Common.wfxDomain + "/Active/fightGroup/groupsDetail.aspx?tid="+tid + "&CommendPeople="+LoginClass.Login_MemLoginID;

                    iqq.QQShare(FbackMsg, TitleName, LoginClass.Product_Name, Fximg, "hy");
                }

            }
            // QQ space share, passed as "kj". It has the same iOS gate and title rules as the QQ
            // friend share.
            if (sender.Equals(Stack_KJ))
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
                    string TitleName = string.Empty;
                    if (Convert.ToInt32(lbl_Day.Text) == 0 && Convert.ToInt32(lbl_Hours.Text) < 7)
                    {
                        TitleName = "【仅剩" + lbl_Hours.Text + "小时】我在好物汇发现了这款好货，求帮拼，快到时间啦！";
                    }
                    else
                    {
                        TitleName = "【剩余" + lbl_Number.Text + "人】我在好物汇发现了这个好货，快来帮我拼，价格真的好低";
                    }

                    string FbackMsg = Common.wfxDomain + "/Active/fightGroup/groupsDetail.aspx?tid="+tid + "&CommendPeople="+LoginClass.Login_MemLoginID;


                    iqq.QQShare(FbackMsg, TitleName, LoginClass.Product_Name, Fximg, "kj");
                }
            }
            if (sender.Equals(Stack_PTGenduo)) {
                //打开拼团列表页
                ViewHelper.OpenPage(new PinTuanListPage(),false,false);
            }
        }


        /// <summary>
        ///拼团进入
        /// </summary>
        public async void 拼团商品()
        {

            // Users who are not logged in are sent to LoginPage. JumpPage and JumpType tell it to
            // return to this page.
            if (LoginClass.IsLogin)
            {
 
                // "分享" is set for a member of an open group. This branch opens the share panel
                // with the same slide-in sequence as img_fengxian.
                if (显示按钮.Equals("分享"))
                {
                   
                     await st_fenxiang.TranslateTo(0, 200, 250);
                    st_black.IsVisible = true;
                     await st_fenxiang.TranslateTo(0, 0, 250);
                    st_fenxiang.IsVisible = true;
                }
                else if(显示按钮.Equals("立即拼团"))
                {

                    // "立即拼团" is set for a non-member of an open group. This branch shows the
                    // overlay and buy panel, then loads the specification list for choosing
                    // options.
                    st_black.IsVisible = true;
                    Stack_Buy.IsVisible = true;
                    LoadSpecificationList();
                }
                else if (显示按钮.Equals("开团"))
                {
                   
                    // "开团" is set after success or failure while LoginClass.EndTime is still
                    // ahead. This branch opens a detail page for the same product so the user can
                    // start a new group.
                    ViewHelper.OpenPage(new PinTuanDetailPage() { ProductGuid = ProductGuid.ToString() },false,false);


                }

                else
                {
                    // Reached while 显示按钮 is still empty, that is, before the member list has
                    // loaded.
                    ihud.Show_Toast("商品正在加载中，请稍后...");
                 
                }
            }
            else
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this,JumpType = "pintuanliji" }, false, false);
            }
        }





        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On iOS the QQ buttons are disabled: QQState turns false and their labels are grayed.
            // Tap_Tapped checks QQState before sharing to QQ.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QQState = false;
                    lbl_HY.TextColor = Color.FromHex("#9a999a");
                    lbl_KJ.TextColor = Color.FromHex("#9a999a");
                });
            }

            // Runs on every appearance, so LoginClass always holds this page's group and product
            // while it is visible.
            LoginClass.tid = tid;
            LoginClass.Product_Guid = ProductGuid;
            // Keeps the product image square at a quarter of the screen width. For example, a
            // width of 400 gives 100 by 100.
            img_Shopimg.HeightRequest = App.ScreenWidth / 4;
            img_Shopimg.WidthRequest = App.ScreenWidth / 4;

            加载商品信息();

            GuessLikeData();
        }

        /// <summary>
        /// 添加几个头像
        /// </summary>
        void LoDataNavigation()
        {
            // Requests the member list for tid. The Completion handler runs when the response
            // arrives and marshals all UI work to the main thread.
            AsyncMsg asyn = new AsyncMsg();

            string url = Common.appDomain + "pintuan/GetPinTuanMember/?tid=" + tid;
            asyn.Completion += (senders, ee) =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {

                    try
                    {
                        // Parses the response's "Data" array into users. When the list is empty, a
                        // toast is shown and the grid, labels and button mode are left unchanged.
                        List<UserClass> UserData = NetHelper.LoadTry<UserClass>(senders, "Data");

                        if (UserData.Count==0)
                        {
                            ihud.Show_Toast("获取团员失败");
                            return;
                        }


                        // Remaining places are group size minus members. For example, Number 5
                        // with 2 members shows 3. The same count is stored in LoginClass.Number.
                        lbl_Number.Text = (Number - UserData.Count).ToString();

                        LoginClass.Number = Number - UserData.Count;

                        Grid_Navigation.Children.Clear();
                        int rows = 0;
                        int columns = 0;

                        // Marks the logged-in user as part of the group if any member's MemLoginID
                        // matches theirs. This choice decides between share and join in the State
                        // 0 branch.
                        if (UserData.Where(o=>o.MemLoginID==LoginClass.Login_MemLoginID).ToList().Count > 0)
                        {
                            IsReust = true;
                        }

                        // State 0 is an open group: members get the invite image and share mode,
                        // and everyone else gets the join image and buy mode.
                        if (State.Equals(0))
                        {

                            if (IsReust)
                            {
                                img_zt.Source = "icon_yaoqinghaoyou.png";
                                显示按钮 = "分享";
                            }
                            else
                            {
                                img_zt.Source = "icon_lijipintuan.png";
                                显示按钮 = "立即拼团";
                            }
                           
                        }
                        else if (State.Equals(1))//拼团成功
                        {
                            // Success swaps the status icons, hides the "not completed" label and
                            // clears IsCountDown.
                            Font_Fail.IsVisible = false;
                            Font_Success.IsVisible = true;
                            lbl_weipincheng.IsVisible = false;
                            IsCountDown = false;

                            // If this group's Endtime has passed, the button is hidden. The return
                            // also skips the avatar loop below, so the grid cleared above stays
                            // empty in this case.
                            if (Endtime<DateTime.Now)
                            {
                                img_zt.IsVisible = false;
                                return;
                            }
                            else if (LoginClass.EndTime > DateTime.Now)
                            {

                                // The group succeeded but LoginClass.EndTime is still ahead, so
                                // the button offers to open another group.
                                img_zt.Source = "icon_zaikaiyigetuan.png";
                                显示按钮 = "开团";
                              
                              }
                             else
                            {
                                img_zt.IsVisible = false;
                            }


                        }
                        else if (State.Equals(2))//拼团失败
                        {

                            // State 2 is a failed group: it shows the fail icon and stops the
                            // countdown. It offers a new group only while LoginClass.EndTime is
                            // ahead, with no Endtime check.
                            Font_Success.IsVisible = false;
                            Font_Fail.IsVisible = true;
                            lbl_weipincheng.IsVisible = false;

                            IsCountDown = false;

                            if (LoginClass.EndTime > DateTime.Now)
                            {

                                img_zt.Source = "icon_zaikaiyigetuan.png";
                                显示按钮 = "开团";
                       
                              }
                             else
                            {
                                img_zt.IsVisible = false;
                            }

                        }


                        // Builds one avatar per place in the group, Number in total. Places beyond
                        // the member count get a placeholder image, so empty places stay visible.
                        for (int i = 0; i < Number; i++)
                        {
                            string  image = "http://wfx.shop.example/Active/fightGroup/images/noMan.png";

                            if (i < UserData.Count)
                            {
                                image = UserData[i].Photo;

                            }

                            Grid StackTu = new Grid();

                            StackTu.HorizontalOptions = LayoutOptions.StartAndExpand;

                            StackTu.HeightRequest = 50;
                            StackTu.WidthRequest = 50;

                            CircleBox circle = new CircleBox()
                            {
                                Radius = 20,
                                BackgroundColor = Color.Transparent
                            };


                            // Badge holder, hidden unless a label is placed in it. Its corner
                            // radius is 18, or 15 on iOS.
                            Border th = new Border()
                            {
                                IsVisible = false,
                                CornerRadius = 18,
                                BackgroundColor = Color.Transparent,
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                            };
                            if (Device.RuntimePlatform.ToString() == "iOS")
                            {
                                th.CornerRadius = 15;
                            }

                            // Only the first place gets the red "团长" badge, so the member order in
                            // Data decides who is shown as the group leader.
                            if (i == 0)
                            {
                                Label label = new Label()
                                {
                                    Text = "团长",
                                    TextColor = Color.White,
                                    BackgroundColor = Color.Red,
                                    HeightRequest = 20,
                                    FontSize = 11,
                                    VerticalTextAlignment = TextAlignment.Center,
                                };

                                th.Content = label;
                                th.IsVisible = true;

                        }

                            Image imageTU = new Image()
                            {
                                Source = image,
                                HeightRequest = 50,
                                WidthRequest = 50,
                            };

                            circle.Content = imageTU;

                            // The circle-clipped image and the badge share cell 0,0, so the badge
                            // is drawn over the avatar's corner.
                            StackTu.Children.Add(circle, 0, 0);
                            StackTu.Children.Add(th, 0, 0);

                            Grid_Navigation.Children.Add(StackTu, columns, rows);

                            // Wraps after five columns. For example, Number 7 fills row 0 at
                            // columns 0 to 4 and row 1 at columns 0 and 1.
                            columns++;
                            if (columns > 4)
                            {
                                columns = 0;
                                rows++;
                            }


                        }
                    }
                    catch
                    {
                    }

                   

                });
            };

            // Starts the request. Everything above runs later, inside the Completion handler.
            // Exceptions in that handler are caught and ignored, so a partly updated grid can
            // remain.
            NetHelper.GetStringByUrl(url, asyn);
        }
    }
}
