/*
 * A form for withdrawing commission to one of the member's bank cards. Ketixin holds the
 * withdrawable amount as a string and is not set anywhere in this class. OnAppearing shows Ketixin
 * in the amount placeholder and fetches the cards again. Tapping a card row marks it checked and
 * copies its bank name, card number and real name into the page properties. Confirm checks the
 * amount against Ketixin and posts it with those card fields. It then reports the server's result
 * through the HUD.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;

namespace com.norvirex.mall.Views.PersonalCenter.DistributionManage
{
    public partial class WithdrawalsPage : ContentPage
    {
        /// <summary>可重现金</summary>
        public string Ketixin
        {
            get;
            set;
        }

        /// <summary>银行卡号</summary>
        public string BankNumber
        {
            get;
            set;
        }

        /// <summary>银行卡种类</summary>
        public string BankName
        {
            get;
            set;
        }

        /// <summary>用户真实姓名</summary>
        public string TrueName
        {
            get;
            set;
        }

        /// <summary>
        /// Filled from the bank-card response in LoadBank; read again by every row's tap handler to
        /// toggle the radio icons.
        /// </summary>
        private List<MemberBank> _QueryData = null;

        /// <summary>个人银行信息
        /// </summary>
        public List<MemberBank> QueryData
        {
            get
            {
                // Created lazily, so reads never return null, even before the first load or after
                // null is assigned through the setter.
                if (_QueryData == null)
                {
                    _QueryData = new List<MemberBank>();
                }

                return _QueryData;
            }
            set
            {
                _QueryData = value;
            }
        }

        iHUD ihud = DependencyService.Get<iHUD>();//弹出框

        TapGestureRecognizer tgr = new TapGestureRecognizer();//关闭界面

        public WithdrawalsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);//取消顶部导航栏
            tgr.Tapped += Tgr_Tapped;//关闭该界面
            img_Close.GestureRecognizers.Add(tgr);
        }

     
        private void Tgr_Tapped(Object sender, EventArgs e) {
            ViewHelper.ClosePage();       
        }


        ///<summary>绑定银行卡信息
        ///</summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Built from Ketixin as-is; if Ketixin was never set, the number part of the
            // placeholder is empty.
            En_ketixin.Placeholder = "  本次最多可体现" + Ketixin +"元";
             // Runs on each appearance, so cards are refetched after returning from
             // OpCashAccountPage.
             LoadBank();
        }


        private void LoadBank()
        {
            // Cleared first so repeated appearances replace the list instead of stacking copies.
            this.Stack_BankContent.Children.Clear();

            AsyncMsg msg = new AsyncMsg();

            string url = Common.appDomain + "bank/get/" + LoginClass.Login_MemLoginID ;

            msg.Completion += (senders, ee) =>
            {
                // The card list is read from the response's "Date" key.
                var data = NetHelper.LoadTry<MemberBank>(senders, "Date");

                QueryData = data;

                if (QueryData.Count > 0)
                {
                    StackLayout stack_rd = new StackLayout() { Padding = new Thickness(20, 0, 0, 0), Spacing = 10 };

                    for (int i = 0; i < QueryData.Count; i++)
                    {
                        // Row text is the bank name, "*" and the last four characters of the card
                        // ID; for example card "6222000011112345" at bank "Bank" shows
                        // "Bank*2345". Card IDs need at least four characters for this Substring
                        // call.
                        string BankName = QueryData[i].BankName + "*" + QueryData[i].BankCardID.ToString().Substring(QueryData[i].BankCardID.ToString().Length - 4, 4);
                        // Each row is one eighth of the screen width tall.
                        StackLayout Bk_Stack = new StackLayout() { BindingContext = QueryData[i], Orientation = StackOrientation.Horizontal, Spacing = 30, HeightRequest = App.ScreenWidth / 8 };
                        Image Img_Choice = new Image() { BindingContext = QueryData[i], HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 15, WidthRequest = 15 };
                        // The icon's Source is bound to the card's source property; the tap
                        // handler changes that property, not the image.
                        Img_Choice.SetBinding(Image.SourceProperty, "source");

                        StackLayout st_BankRight = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand };

                        StackLayout st_Bankasd = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.CenterAndExpand };
                        st_Bankasd.Children.Add(new Label() { Text = BankName, TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Start, FontSize = Controls.Style.TitleFontSize ,VerticalOptions=LayoutOptions.CenterAndExpand});

                        st_BankRight.Children.Add(st_Bankasd);

                        st_BankRight.Children.Add(new Label() { BackgroundColor = Color.FromHex("#f3f3f3"), HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End });

                        StackLayout Bk_RightStack = st_BankRight;

                        TapGestureRecognizer tgreGesture = new TapGestureRecognizer();//银行卡选择
                        // Walks every card. Only the one that is the same object as this row's
                        // BindingContext becomes checked and supplies BankName, BankNumber and
                        // TrueName; all others are unchecked. Until a row is tapped, those three
                        // properties stay null and are sent as empty strings.
                        tgreGesture.Tapped += (object sender, EventArgs e) =>
                        {
                            foreach (MemberBank Mdata in QueryData)
                            {
                                if (Mdata == Img_Choice.BindingContext)
                                {
                                    Mdata.source = "Radio_Checked.png";
                                    this.BankName = Mdata.BankName;
                                    this.BankNumber = Mdata.BankCardID;
                                    this.TrueName = Mdata.RealName;


                                }
                                else
                                {
                                    Mdata.source = "Radio_Unchecked.png";
                                }
                            }
                        };
                        Bk_Stack.GestureRecognizers.Add(tgreGesture);

                        Bk_Stack.Children.Add(Img_Choice);
                        Bk_Stack.Children.Add(Bk_RightStack);
                        stack_rd.Children.Add(Bk_Stack);
                    }
                    this.Stack_BankContent.Children.Add(stack_rd);
                }
                
                else
                {
                    Label rdLabel = new Label()
                    {
                        Text = "还没有银行卡，请先添加。",
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = Controls.Style.TitleFontSize,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };

                    // With no cards, the content area gets a fixed height of one third of the
                    // screen width to hold the prompt.
                    Stack_BankContent.HeightRequest = App.ScreenWidth / 3;

                    this.Stack_BankContent.Children.Add(rdLabel);
                }
            };

            NetHelper.GetStringByUrl(url, msg);
        }


        private static string FormValue(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// Opens the account page in "add" mode; the new card appears when OnAppearing reloads the
        /// list.
        /// </summary>
        private void Btn_Addaccount_clicked(Object senders, EventArgs e) {
            ViewHelper.OpenPage(new OpCashAccountPage() { OperationType="add"},false,false);
        }

        private async void Btn_confirm_clicked(Object senders, EventArgs e) {
           string memid= LoginClass.Login_MemLoginID;
          double money;
        
           // Rejects both non-numeric text and amounts of zero or less with the same message;
           // "abc", "0" and "-5" all stop here.
           if (!double.TryParse(En_ketixin.Text, out money) || money<=0) {
               Device.BeginInvokeOnMainThread(() =>
               {
                   ihud.Show_Error("提现金额不能为0");
               });
               return;
           }
           if (Convert.ToDouble(En_ketixin.Text) > Convert.ToDouble(Ketixin)) {
               Device.BeginInvokeOnMainThread(() =>
               {
                   ihud.Show_Error("可提现金额不足");
               });
               return;
           }



            string url = Common.appDomain + "account/YongJin";
            string param = "MemloginId=" + FormValue(memid) + "&WithdrawPrice=" + FormValue(money.ToString()) + "&BankNumber=" + FormValue(BankNumber) + "&BankName=" + FormValue(BankName) + "&TrueName=" + FormValue(TrueName) ?? "";

            // This Post_FormData call is awaited directly, instead of using an AsyncMsg completion
            // callback as LoadBank does.
            JObject j = NetHelper.LoadTryTwo(await NetHelper.Post_FormData(url, param));

            //判断数据
            if (!string.IsNullOrEmpty(j.ToString()) && j["return"].ToString() == "200")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Success("申请提现成功");
                });
                return;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("申请提现失败");
                });
               
            }
        
        }
    }
}
