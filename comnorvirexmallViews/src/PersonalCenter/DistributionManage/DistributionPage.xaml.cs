/*
 * Shows a member's promotion dashboard: earnings figures, store counts and a list area (`st`) that
 * holds orders, junior members or products. When the page appears, LoadData fetches three account
 * amounts one after another plus the store counts, while LoadOrder fills `st` with order rows. One
 * tap recognizer is shared by every tappable view, and Tgr_Tapped works out which view was tapped
 * from the sender. Depending on the view, it rebuilds `st`, shows or hides the share panel, or
 * passes a referral link to the `iWX` service. The withdrawable amount worked out in LoadData is
 * kept in Ketixian and handed to the withdrawal page.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using System;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;


using com.norvirex.mall.Controls;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Views.PersonalCenter.DistributionManage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DistributionPage : ContentPage
    {
        /// <summary>
        /// Resolved once per page instance through Xamarin's DependencyService, so the platform
        /// project supplies the object whose shareWebPage is called by the two share branches.
        /// </summary>
        iWX iwx = Xamarin.Forms.DependencyService.Get<iWX>();
        /// <summary>
        /// This single recognizer is attached to every tappable view in the constructor, so
        /// Tgr_Tapped has to tell the views apart by comparing its sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Set only at the end of the third chained request in LoadData; until that callback runs
        /// it keeps its default null, and that is what the withdrawal page receives if opened
        /// earlier.
        /// </summary>
        public string Ketixian { get; set; }
        /// <summary>
        /// Sent as the pageid query value for the junior-member list, and reset to 1 on every
        /// member tap before the request.
        /// </summary>
        int PageIndex = 1;
        public DistributionPage()
        {
            InitializeComponent();

            // Hides the system navigation bar; the page sets its own title in lbl_Title and closes
            // through img_Close.
            NavigationPage.SetHasNavigationBar(this, false);
            // Subscribed once here, so each tappable view added below raises the same handler.
            tgr.Tapped += Tgr_Tapped;
            //返回
            img_Close.GestureRecognizers.Add(tgr);
            //订单
            stack_order.GestureRecognizers.Add(tgr);

            //产品
            stack_product.GestureRecognizers.Add(tgr);
            //分享
            Stack_Share.GestureRecognizers.Add(tgr);
            //会员
            stack_member.GestureRecognizers.Add(tgr);
            img_Share_Close.GestureRecognizers.Add(tgr);
            //微信
            Stack_WXF.GestureRecognizers.Add(tgr);

            Stack_WXQ.GestureRecognizers.Add(tgr);
        }


        /// <summary>
        /// Runs every time the page becomes visible, including on return from the QR code or
        /// withdrawal page, so the figures are fetched again and `st` is reset to the order list.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            lbl_Title.Text = "推广大使";
            // LoadData and LoadOrder are async void, so OnAppearing returns without waiting and
            // both run side by side.
            LoadData();
            LoadOrder();
        }

        /// <summary>
        /// Starts three requests in a chain: each one begins only inside the previous request's
        /// Completion handler. The innermost step can then use YiYingLi, which the middle step
        /// captured. The store-count request that follows is awaited on its own and does not wait
        /// for the chain.
        /// </summary>
        async void LoadData()
        {
            string memloginid = LoginClass.Login_MemLoginID;
            //获取预盈利
            AsyncMsg YuMsg = new AsyncMsg();
            string YuYingLiUrl = Common.appDomain + "account/YuYingLi/"+memloginid;
            // The handler receives the response text as its sender, which is why the body is read
            // with senders.ToString().
            YuMsg.Completion += (senders, ee) =>
            {
                // The work is moved to the main thread because it sets label text; the next
                // request in the chain is also started from here.
                Device.BeginInvokeOnMainThread(() =>
                 {
                     JObject jo = NetHelper.LoadTryTwo(senders.ToString());
                     // Each of the three account responses is read from its "return" field and
                     // shown with a yuan sign.
                     string YuYingLi = jo["return"].ToString();
                     lbl_YuYingLi.Text = "¥" + YuYingLi;
                     //获取已盈利
                     AsyncMsg YiMsg = new AsyncMsg();
                     string YiYingLiUrl = Common.appDomain + "account/YiYingLi/" + memloginid;
                     YiMsg.Completion += (sendersd, eed) =>
                     {
                         Device.BeginInvokeOnMainThread(() =>
                         {
                             JObject ji = NetHelper.LoadTryTwo(sendersd.ToString());
                             string YiYingLi = ji["return"].ToString();
                             lbl_YiYingLi.Text = "¥" + YiYingLi;
                             //获取已提现
                             AsyncMsg TxMsg = new AsyncMsg();
                             string TxUrl = Common.appDomain + "account/YiTiXian/"+memloginid;
                             TxMsg.Completion += (senders2, ee2) =>
                             {
                                 Device.BeginInvokeOnMainThread(() =>
                                 {
                                     string YiTixian = NetHelper.LoadTryTwo(senders2.ToString())["return"].ToString();
                                     // Withdrawable is the earned amount minus the amount already
                                     // withdrawn, as decimals parsed with the current culture. For
                                     // example, "120.50" and "20.00" give 100.50, shown as
                                     // "¥100.50".
                                     string KeTiXian = (Convert.ToDecimal(YiYingLi) - Convert.ToDecimal(YiTixian)).ToString();
                                     lbl_KeTiXian.Text = "¥" + KeTiXian;
                                     // Stored for Btn_Drawals_clicked, which passes it to
                                     // WithdrawalsPage.
                                     Ketixian = KeTiXian;
                                 });
                             };
                             NetHelper.GetStringByUrl(TxUrl, TxMsg);
                         });
                     };
                     NetHelper.GetStringByUrl(YiYingLiUrl, YiMsg);
                 });
            };
            // This overload takes the AsyncMsg and is not awaited, so control goes straight on to
            // the store-count request below.
            NetHelper.GetStringByUrl(YuYingLiUrl, YuMsg);


            // The awaited overload returns the response text directly; the three totals are read
            // from its SumOrder, SumMember and SumProduct keys.
            var strOrder = await NetHelper.GetStringByUrl(Common.wfxDomain + "api/WDStoreController.aspx?handler=GetWDStore&MemLoginID=" + memloginid);

            var ja = NetHelper.LoadTryTwo(strOrder);
            btn_order.Text = ja["SumOrder"].ToString();
            btn_member.Text = ja["SumMember"].ToString();
            btn_product.Text = ja["SumProduct"].ToString();

            
        }
        #region 返回按钮
        /// <summary>
        /// Closes the page just as tapping img_Close does in Tgr_Tapped.
        /// </summary>
        void OnTap_Close_Tapped(object sender, EventArgs e)
        {
            ViewHelper.ClosePage();
        }
        #endregion

        #region 手势
        /// <summary>
        /// Each region is a separate if that compares sender with one view, so the region matching
        /// the tapped view runs. Regions that await a request finish after the handler has yielded.
        /// </summary>
        async void Tgr_Tapped(object sender, EventArgs e)
        {
            #region 返回
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            #endregion

            #region 会员
            // Replaces the list with the first page of junior members, up to 10 per request, as
            // set by pagecount.
            if (sender.Equals(stack_member))
            {
                st.Children.Clear();
                PageIndex = 1;
                var strJunior = await NetHelper.GetStringByUrl(Common.appDomain + "GetJuniorUsers/" + LoginClass.Login_MemLoginID + "?pageid=" + PageIndex + "&pagecount=10");
                // The response is a bare JSON array. Wrapping it as {"T":[...]} lets LoadTryTwo
                // return an object, and its "T" value is then parsed back into a JArray. An empty
                // array "[]" leaves the list empty.
                string jsonJunior = "{\"T\":" + strJunior + "}";
                JObject joj = NetHelper.LoadTryTwo(jsonJunior);
                JArray jary = JArray.Parse(joj["T"].ToString());
                for (int i = 0; i < jary.Count; i++)
                {
                    // Each row is 60 units high: a 50x50 photo on the left, and on the right a top
                    // line with the name and red reward amount, plus a bottom line with the
                    // product and member counts.
                    StackLayout st_main = new StackLayout()
                    {
                        Padding = new Thickness(20, 0, 20, 0),
                        WidthRequest = App.ScreenWidth - 20,
                        HeightRequest = 60,
                        Orientation = StackOrientation.Horizontal,
                        Children =

                        {
                            new Image()
                            {
                                // The URL string is turned into an ImageSource by Xamarin's
                                // implicit conversion from string.
                                Source = jary[i]["Photo"].ToString(),
                                WidthRequest=50,
                                HeightRequest=50,
                                Aspect=Aspect.Fill,
                            },
                            new StackLayout()
                            {
                                Spacing=10,
                                HorizontalOptions=LayoutOptions.FillAndExpand,
                                Children =
                                {
                                    new StackLayout()
                                    {
                                        Orientation=StackOrientation.Horizontal,
                                        Children =
                                        {
                                            new Label()
                                            {
                                                // Width ScreenWidth - 40 with NoWrap keeps long
                                                // names on one line so the reward label stays beside
                                                // them.
                                                Text=jary[i]["RealName"].ToString(),

                                                TextColor=Color.Black,
                                                HorizontalOptions=LayoutOptions.FillAndExpand,
                                                HorizontalTextAlignment=TextAlignment.Start,
                                                WidthRequest=App.ScreenWidth-40,
                                                LineBreakMode=LineBreakMode.NoWrap,
                                                FontSize = Controls.Style.FontSize,
                                            },
                                            new Label()
                                            {
                                                Text = "+￥" + jary[i]["PromotionMoney"].ToString(),
                                                TextColor=Color.Red,
                                                HorizontalOptions=LayoutOptions.End,
                                                HorizontalTextAlignment=TextAlignment.End,
                                                FontSize = Controls.Style.FontSize,
                                            },
                                        },
                                    },
                                    new StackLayout()
                                    {
                                        Orientation=StackOrientation.Horizontal,
                                        VerticalOptions=LayoutOptions.EndAndExpand,
                                        Spacing=3,
                                        Children=
                                        {
                                            new Label()
                                            {
                                                // The two counts are split by a 1-unit-wide black
                                                // label used as a vertical divider.
                                                Text = "分享商品（" + jary[i]["ProductCount"].ToString() + ")",
                                                TextColor=Color.Black,
                                                FontSize = Controls.Style.FontSize,
                                            },
                                            new Label()
                                            {
                                                BackgroundColor=Color.Black,
                                                WidthRequest=1,
                                            },
                                            new Label()
                                            {
                                                Text =  "推广会员（" + jary[i]["JuniorCount"].ToString() + ")",
                                                TextColor=Color.Black,
                                                FontSize = Controls.Style.FontSize,
                                            },

                                        },
                                    },

                                }
                            },
                        },
                    };

                    StackLayout st_Parent = st_main;
                    // The temporary alias adds nothing; the row is appended in server order.
                    st.Children.Add(st_Parent);
                }
            }
            #endregion

            #region 订单
            // Order taps reuse LoadOrder, the same method that fills the list when the page
            // appears.
            if (sender.Equals(stack_order))
            {
                LoadOrder();
            }
            #endregion



            #region 产品
            // Unlike the member list, the product request carries no page parameters, so every
            // returned product gets a row.
            if (sender.Equals(stack_product))
            {
                st.Children.Clear();
                var strproduct = await NetHelper.GetStringByUrl(Common.wfxDomain + "api/WDStoreController.aspx?handler=GetWDStoreProduct&MemLoginID=" + LoginClass.Login_MemLoginID);
                // The same {"T":...} wrapping as the member list, done in one expression.
                JArray jproduct = JArray.Parse(NetHelper.LoadTryTwo("{\"T\":" + strproduct + "}")["T"].ToString());
                for (int i = 0; i < jproduct.Count; i++)
                {
                    StackLayout st_main = new StackLayout()
                    {
                        Padding = new Thickness(20, 0, 20, 0),
                        WidthRequest = App.ScreenWidth - 20,
                        HeightRequest = 60,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions=LayoutOptions.Center,
                        Children =
                        {
                            new Image()
                            {
                                // Product rows use the same 60-high layout as order rows, but the
                                // third label shows PromotionMoney as total earnings.
                                Source=jproduct[i]["ProductImg"].ToString(),
                                WidthRequest=50,
                                HeightRequest=50,
                                Aspect=Aspect.Fill,
                            },
                            new StackLayout()
                            {
                                HorizontalOptions=LayoutOptions.FillAndExpand,
                                Spacing=0,
                                Children=
                                {
                                    new Label()
                                    {
                                        Text=jproduct[i]["ProductName"].ToString(),
                                        TextColor=Color.Black,
                                        WidthRequest = App.ScreenWidth - 40,
                                        LineBreakMode=LineBreakMode.NoWrap,
                                        FontSize = Controls.Style.FontSize,
                                    },
                                    new Label()
                                    {
                                        Text="¥"+jproduct[i]["BuyPrice"].ToString(),
                                        TextColor=Color.Black,
                                        HorizontalTextAlignment=TextAlignment.Start,
                                        FontSize = Controls.Style.FontSize,
                                    },
                                    new Label()
                                    {
                                        Text="总盈利+￥"+jproduct[i]["PromotionMoney"].ToString(),
                                        TextColor=Color.Black,
                                        VerticalTextAlignment=TextAlignment.Start,
                                        HorizontalTextAlignment=TextAlignment.End,
                                        VerticalOptions=LayoutOptions.StartAndExpand,
                                        FontSize = Controls.Style.FontSize,
                                    },
                                },
                            },
                        },
                    };


                    StackLayout st_Parent = st_main;
                    st.Children.Add(st_Parent);
                }

            }
            #endregion


            //分享
            #region Stack_Share
            if (sender.Equals(Stack_Share))
            {
                // The dimming layer st_black and the share panel st_fenxiang are always shown
                // together here and hidden together by img_Share_Close.
                st_black.IsVisible = true;
                st_fenxiang.IsVisible = true;
            }
            #endregion

            //关闭
            #region Stack_s
            if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                st_fenxiang.IsVisible = false;
            }
            #endregion

            #region 微信朋友
            // The shared link carries the current member ID as CommendPeople, so anyone opening it
            // is tied to this member.
            if (sender.Equals(Stack_WXF))
            {
                //微信
                string Url = Common.wfxDomain + "/wxpay/GoWeiXin.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
                // The two share branches differ only in the fourth argument, "Chat" here and
                // "Friends" below, which selects the share target passed to the platform service.
                iwx.shareWebPage(Url, "示例商城•环球正品共享系统", "", "Chat", "");
            }
            #endregion

            #region 微信群
            if (sender.Equals(Stack_WXQ))
            {
                //微信
                string Url = Common.wfxDomain + "/wxpay/GoWeiXin.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
                iwx.shareWebPage(Url, "示例商城•环球正品共享系统", "", "Friends", "");
            }
            #endregion

        }

        //加载订单
        public async void LoadOrder()
        {
            // Cleared before the request, so the list holds only the rows added below.
            st.Children.Clear();
            var strorder = await NetHelper.GetStringByUrl(Common.wfxDomain + "api/WDStoreController.aspx?handler=GetWDStoreOrder&MemLoginID=" + LoginClass.Login_MemLoginID);
            string jsonorder = "{\"T\":" + strorder + "}";
            // Same array wrapping as the member and product lists; an empty array leaves `st`
            // empty.
            JArray jsonarray = JArray.Parse(NetHelper.LoadTryTwo(jsonorder)["T"].ToString());
            for (int i = 0; i < jsonarray.Count; i++)
            {
                StackLayout st_main = new StackLayout()
                {
                    Padding = new Thickness(20, 0, 20, 0),
                    WidthRequest = App.ScreenWidth - 20,
                    HeightRequest = 60,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                        {
                            new Image()
                            {
                                // Each order row shows the product image, name, purchase price and
                                // OperationPrice as the earning for that order.
                                Source=jsonarray[i]["ProductImg"].ToString(),
                                WidthRequest=50,
                                HeightRequest=50,
                                Aspect=Aspect.Fill,
                            },
                            new StackLayout()
                            {
                                Spacing=0,
                                Children=
                                {
                                    new Label()
                                    {
                                        Text=jsonarray[i]["ProductName"].ToString(),
                                        TextColor=Color.Black,
                                        WidthRequest = App.ScreenWidth - 40,
                                        LineBreakMode=LineBreakMode.NoWrap,
                                        FontSize = Controls.Style.FontSize,
                                    },
                                    new Label()
                                    {
                                        Text="¥"+jsonarray[i]["BuyPrice"].ToString(),
                                        TextColor=Color.Black,
                                        HorizontalTextAlignment=TextAlignment.Start,
                                        FontSize = Controls.Style.FontSize,
                                    },
                                    new Label()
                                    {
                                        Text="+￥"+jsonarray[i]["OperationPrice"].ToString(),
                                        TextColor=Color.Black,
                                        VerticalTextAlignment=TextAlignment.Start,
                                        HorizontalTextAlignment=TextAlignment.End,
                                        VerticalOptions=LayoutOptions.StartAndExpand,
                                        FontSize = Controls.Style.FontSize,
                                    },
                                },
                            },
                        },
                };

                StackLayout st_Parent = st_main;
                // Rows are appended in the order the server returned them.
                st.Children.Add(st_Parent);
            }
        }
        #endregion

        #region 点击事件
        private void Btn_QRcode_clicked(object sernder, EventArgs e)
        {
            // Opens the QR code page through ViewHelper.OpenPage with both flags false, the same
            // call used for the withdrawal page.
            ViewHelper.OpenPage(new QRCodePage(), false, false);
        }

        /// <summary>
        /// Passes the current Ketixian; if the LoadData chain has not finished yet, the withdrawal
        /// page gets null.
        /// </summary>
        private void Btn_Drawals_clicked(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new WithdrawalsPage() { Ketixin = Ketixian }, false, false);
        }
        #endregion
    }
}
