/*
 * Shows the member's red-packet balance, their share or withdrawal progress, and a two-column list
 * of products, and handles the share sheet and pop-up prompt. The constructor starts a repeating
 * nudge animation. The first OnAppearing sets the share text, loads page 1 of products and sizes
 * the frames. Every appearance then calls LoadHB and loadHongbao, which refresh progress and
 * balance. Each network call hands its JSON to an AsyncMsg Completion callback, and UI changes are
 * posted to the main thread. Shareurl and LoginClass's static fields connect the loaders to the
 * tap handlers.
 */
using System;
using System.Collections.Generic;
using com.norvirex.mall.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Helpers;
using System.Collections.ObjectModel;
namespace com.norvirex.mall.Views.Hongbao
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HongbaoCenter : ContentPage
    {
        /// <summary>
        /// Backing field for ShopData. The getter creates it lazily, so appending a later page
        /// never meets null, even if page 1 never replaced it.
        /// </summary>
        private ObservableCollection<Product> _ShopData;
        private ObservableCollection<Product> ShopData
        { //修改列表属性
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<Product>();
                }
                return _ShopData;
            }
            set
            {
                _ShopData = value;
            }
        }
        bool tixiang = true;
        /// <summary>
        /// Stops LoadData from starting a second request while one is running. The completion
        /// handler clears it after an empty page, a filled page or an exception.
        /// </summary>
        bool loading = false;
        /// <summary>
        /// The 1-based page number sent with the product request. It advances only after a
        /// non-empty page, and the value 1 decides whether results replace the list or are appended
        /// to it.
        /// </summary>
        int pageIndex = 1;
        /// <summary>
        /// Limits the setup block in OnAppearing to the first appearance of this page instance.
        /// </summary>
        bool isIndex = true;
        bool isShow = true;
        /// <summary>
        /// Flips on each timer tick to choose which way lbl_zhi slides next.
        /// </summary>
        bool Isanimation = true;
        /// <summary>
        /// Chooses the value that every tap in TapGestureRecognizer_Tapped writes to
        /// LoginClass.isShare.
        /// </summary>
        bool isZQ = false;

        iWX iwx = DependencyService.Get<iWX>();
        iHUD ihud = DependencyService.Get<iHUD>();
        DateTime nowtime = System.DateTime.Now;

        /// <summary>
        /// Base share link. loadHongbao rebuilds it with the member's CommendPeople code, and the
        /// share tap sends whatever value it holds at that moment.
        /// </summary>
        string Shareurl = "http://share.shop.example/hongbao.html";
        string title = "一家只卖正品的电商平台";
        string content = "你买正品我买单！现金红包请收好！";
        /// <summary>
        /// The title, content and image here go out together with Shareurl in the share call.
        /// </summary>
        string 分享图片 = "http://app.shop.example/images/HongBaoLog.png";
        public HongbaoCenter()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }


            NavigationPage.SetHasNavigationBar(this, false);

            // isShow starts true, so each page instance starts the timer exactly once.
            if (isShow)
            {
                // Every 0.5 s lbl_zhi slides 10 units right over 200 ms, then back on the next
                // tick. Returning true keeps the timer repeating.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                {
                    if (Isanimation)
                    {
                        lbl_zhi.TranslateTo(10, 0, 200);
                        Isanimation = false;

                    }
                    else
                    {
                        lbl_zhi.TranslateTo(0, 0, 200);
                        Isanimation = true;

                    }

                    return true;
                });

          
                isShow = false;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This block runs once per instance. LoadHB and loadHongbao below it run on every
            // appearance, so balance and progress refresh when the user comes back to the page.
            if (isIndex)
            {
                // The first entry of LoginClass.text becomes the share text. When that array is
                // null, a built-in two-line text is used instead.
                if(LoginClass.text!=null)
                {
                    lbl_official.Text = LoginClass.text[0];
                }else
                {
                    lbl_official.Text = "我就想静静的领个红包，\n\n我确定不是被逼着分享的。";

                }
             
                LoadData();

                isIndex = false;
                // The label is never added to the layout; it only becomes the page's
                // BindingContext, carrying sizes scaled from the screen. On a 360-wide screen,
                // HeightRequest is 165.6 and FontSize is 54.
                Label label = new Label
                {
                    HeightRequest = App.ScreenWidth * 0.46,
                    WidthRequest = App.ScreenWidth * 0.09,
                    MinimumWidthRequest = App.ScreenWidth * 0.694,
                    MinimumHeightRequest = App.ScreenHeight * 0.694,
                    TranslationX = App.ScreenWidth * 0.8,
                    TranslationY = App.ScreenHeight * 0.494,
                    AnchorY = App.ScreenHeight * 0.139,
                    AnchorX = App.ScreenHeight * 0.06,
                    RotationX = App.ScreenWidth * 0.694,
                    RotationY = App.ScreenHeight * 0.144,
                    FontSize = App.ScreenWidth * 0.15

                };
                BindingContext = label;
       

                // Sets the corner radius of both xf_bro frames: 20 on iOS, 50 on every other
                // platform.
                if (Device.RuntimePlatform.ToString() == "iOS")
                {
                    xf_bro1.CornerRadius = 20;
                    xf_bro2.CornerRadius = 20;
                }
                else
                {
                    xf_bro1.CornerRadius = 50;
                    xf_bro2.CornerRadius = 50;
                }

            }
            LoadHB();
            loadHongbao();
        }

        /// <summary>
        /// 红包回调
        /// </summary>
        /// <param name="istrue"></param>
        /// <param name="message"></param>
        public void showHb(string istrue, string message)
        {
            // Refreshes the balance first, then reacts to the status code. 200 and 202 open the
            // prompt overlay with the message, 400 and 500 show an error, and each of these four
            // re-enables Btn_tixiang. Any other code changes nothing else.
            loadHongbao();
            if (istrue.Equals("200"))
            {
                // With this button text, TapGestureRecognizer_Tapped_1 opens HongbaoAreaPage
                // rather than the share sheet.
                lbl_qufengxiangtext.Text = "使用红包购物";
                lbl_Message.Text = message;
                Stack_back1.IsVisible = true;
                Stack_prompt.IsVisible = true;
                Btn_tixiang.IsEnabled = true;
            }else if (istrue.Equals("202"))
            {
                lbl_qufengxiangtext.Text = "使用红包购物";
                lbl_Message.Text = message;
                Stack_back1.IsVisible = true;
                Stack_prompt.IsVisible = true;
                Btn_tixiang.IsEnabled = true;
            }else if (istrue.Equals("400"))
            {
                ihud.Show_Error(message);
                Btn_tixiang.IsEnabled = true;
            }else if(istrue.Equals("500"))
            {
                ihud.Show_Error(message);
                Btn_tixiang.IsEnabled = true;
            }
          
        }
        //获取提现或者领取红包进度
        public void LoadHB()
        {
            // Requests the logged-in member's share and withdrawal progress, identified by
            // LoginClass.Login_MemLoginID. The returned result code decides which panel the page
            // shows.
            string Arguments = Common.appDomain + "GetHongBaoShareByMemloginid0511/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg async = new AsyncMsg();
            async.Completion += (jsonData, jsonEve) =>
            {
                // Cleared before parsing so a value from an earlier load does not survive. Only
                // codes 200 and 202 set it again.
                LoginClass.JumpType = string.Empty;
                // A null result means the response could not be parsed; an error is shown and
                // handling stops.
                var obj = NetHelper.LoadTryTwo(jsonData.ToString());
                //错误处理
                if (obj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("获取数据异常");
                    });
                    LoginClass.JumpType = string.Empty;
                    return;
                }


                // Codes 200 and 400 show the qufengxiang panel, and only 200 also sets JumpType to
                // "tixiang". 201 shows the progress panel with the server message. 203 and 204 set
                // the message and button text, 500 shows a toast, and 202 only sets JumpType.
                // Unlisted codes leave the page unchanged.
                if (obj["result"].ToString().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        stack_kanliucheng.IsVisible = false;
                        stack_qufengxiang.IsVisible = true;
                        LoginClass.JumpType = "tixiang";
                    });
                }else if (obj["result"].ToString().Equals("201"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        stack_kanliucheng.IsVisible = true;
                        stack_qufengxiang.IsVisible = false;
                        lbl_liuchengMessage.Text =obj["Message"].ToString();
                    });
                }else if (obj["result"].ToString().Equals("203"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Message.Text = obj["Message"].ToString();
                        lbl_qufengxiangtext.Text = "使用红包购物";

                    });

                }else if (obj["result"].ToString().Equals("204"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Message.Text = obj["Message"].ToString();
                        lbl_qufengxiangtext.Text = "使用红包购物";

                    });

                }else if (obj["result"].ToString().Equals("500"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast(obj["Message"].ToString());

                    });


                }else if (obj["result"].ToString().Equals("202"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoginClass.JumpType = "202";

                    });

                }else if (obj["result"].ToString().Equals("400"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        stack_kanliucheng.IsVisible = false;
                        stack_qufengxiang.IsVisible = true;
                        lbl_qufengxiangtext.Text = "使用红包购物";

                    });

                }

            };
            // A cancelled request is ignored, so the panels keep their previous state and no error
            // appears.
            async.Cancel += (jsonError, JsonMessage) =>
            {
                return;
            };
            NetHelper.GetStringByUrl(Arguments, async);

        }

        public void loadHongbao()
        {
            // Fetches the balance. On result 200, the Data field holds a second JSON document,
            // which is parsed again below.
            string Arguments = Common.appDomain + "GetHongBaoByMemloginID//?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg async = new AsyncMsg();
            async.Completion += (jsonData, jsonEve) =>
            {
                var jobj = NetHelper.LoadTryTwo(jsonData.ToString());

                //错误处理
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                   {
                       ihud.Show_Error("获取失败");
                   });
                    return;
                }
                if (jobj["result"].ToString().Equals("200"))
                {
                    var job = NetHelper.LoadTryTwo(jobj["Data"].ToString());
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_hongbao.Text = "¥" + job["Surplus"].ToString();
                        // Surplus is both shown and stored as a decimal. For example, "8.50"
                        // displays "¥8.50" and stores 8.50 in LoginClass.myhaobao.
                        LoginClass.myhaobao = Convert.ToDecimal(job["Surplus"].ToString());
                        lbl_zhuanqiang.Text = "已赚" + job["Cmoney"].ToString() + "元";
                        // Resetting to the base link before appending stops repeated loads from
                        // stacking query strings. A HongBaoPwd of "abc" gives the base link plus
                        // "?CommendPeople=abc".
                        Shareurl = "http://share.shop.example/hongbao.html";
                        Shareurl = Shareurl + "?CommendPeople=" + job["HongBaoPwd"].ToString();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                  {
                      ihud.Show_Toast(jobj["Message"].ToString());
                  });
                    return;
                }



            };
            // A cancelled request shows the same error HUD as an unparseable response.
            async.Cancel += (jsonError, jsonMessage) =>
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   ihud.Show_Error("获取失败");
               });
                return;

            };

            NetHelper.GetStringByUrl(Arguments, async);
        }
        /// <summary>
        /// 获取热门分享商品
        /// </summary>
        private void LoadData()
        {
            // Returns at once while an earlier request is still being handled.
            if (loading)
            {
                return;
            }
            loading = true;
            AsyncMsg async = new AsyncMsg();
            // Asks for 18 products per page, newest ModifyTime first, with no name filter. A full
            // page therefore makes 9 two-product rows.
            string Arguments = Common.appDomain + "member/ProductList/?name=&pageIndex=" + pageIndex + "&pageCount=18&sorts=ModifyTime&isASC=false";


            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });

            async.Completion += (obj, ee) =>
            {
                try
                 {
                List<Product> products = new List<Product>();
                // Any response text containing "error" counts as a server failure. products stays
                // empty, so the empty-page branch below also runs.
                if (obj.ToString().Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_gengduo.IsVisible = false;
                        Stack_Loading.IsVisible = false;
                        DisplayAlert("提示", "服务端数据错误~", "知道了");
                    });

                }
                else
                {
                    NetHelper.LoadTryTwo(obj.ToString());
                    // LoadTry<Product> maps the Data array of the response into products.
                    products = NetHelper.LoadTry<Product>(obj, "Data");
                }
                List<Product> sRelease = new List<Product>();

                // Packs two products into each row object. An even index starts a new row, and an
                // odd index i fills the "1" fields of row i/2. For example, 5 products give 3
                // rows: products 1 and 3 fill the second half of rows 0 and 1, and row 2 has only
                // a first product.
                if (products.Count > 0)
                {

                    for (int i = 0; i < products.Count; i++)
                    {
                        // A missing cashback value is set to 0 so it always holds a number.
                        if (!products[i].WdgradeCashbackP1.HasValue)
                        {
                            products[i].WdgradeCashbackP1 = 0;
                        }
                        // Two decimals are kept, so 12.34 is shown as "¥12.34".
                        products[i].Honbao = "¥" + products[i].FavourableHongBao.ToString("0.00");
                        products[i].ShopPricemoneny = "¥" + products[i].ShopPrice.ToString("0.00");
                        // Each image takes half the screen width after 30 units of margin: a
                        // 360-wide screen gives 165.
                        products[i].imageH = (App.ScreenWidth - 30) / 2;
                        products[i].State = true;
                            if (i % 2== 0)
                            {
                                sRelease.Add(products[i]);
                            }
                            else
                            {
                                // When the paired product has no name, State1 is set false for
                                // that row instead of copying its fields.
                                if (!string.IsNullOrEmpty(products[i].Name))
                                {
                                    sRelease[i / 2].vipMoneny1 = products[i].vipMoneny;
                                    sRelease[i / 2].Name1 = products[i].Name;
                                    sRelease[i / 2].Guid1 = products[i].Guid;
                                    sRelease[i / 2].OriginalImage1 = products[i].OriginalImage;
                                    sRelease[i / 2].State1 = true;
                                    sRelease[i / 2].ShopPricemoneny1 = products[i].ShopPricemoneny;
                                    sRelease[i / 2].Honbao1 = products[i].Honbao;
                                }
                                else
                                {
                                    sRelease[i / 2].State1 = false;

                                }
                            }
                    }


                    // Page 1 replaces the collection and rebinds ItemsSource. Later pages add rows
                    // to the same ObservableCollection, so the bound list grows in place.
                    if (pageIndex == 1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShopData = new ObservableCollection<Product>(sRelease);
                            list_Data.ItemsSource = ShopData;
                        });


                    }
                    else
                    {
                        // An exception while appending hides the loading indicator and the "more"
                        // label instead of reaching the outer catch.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                foreach (var item in sRelease)
                                {
                                    ShopData.Add(item);
                                }
                            }
                            catch
                            {
                                Stack_Loading.IsVisible = false;
                                lbl_gengduo.IsVisible = false;
                            }

                        });
                    }
                    pageIndex++;
                }
                else
                {
                    // An empty first page hides the whole list. An empty later page shows
                    // img_Noshop beneath the rows already loaded, and pageIndex stays the same.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pageIndex == 1)
                        {
                            Stack_Loading.IsVisible = false;
                            list_Data.IsVisible = false;
                        }
                        else
                        {
                            Stack_Loading.IsVisible = false;
                            img_Noshop.IsVisible = true;
                        }

                    });
                    loading = false;
                }
                // Runs after both branches: it hides the loading indicator and frees LoadData for
                // the next call.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
                loading = false;
                }
                catch
                {
                    // Any exception while handling the response shows the alert and clears
                    // loading, so a later call can try again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_gengduo.IsVisible = false;
                        Stack_Loading.IsVisible = false;
                        DisplayAlert("提示", "服务端数据错误~", "知道了");
                    });
                    loading = false;
                }

            };
            NetHelper.GetStringByUrl(Arguments, async);
        }
        /// <summary>
        /// 手势点击事件
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            // Runs on every tap, before the tapped element is identified.
            if (isZQ)
            {
                LoginClass.isShare = false;
            }
            else
            {
                LoginClass.isShare = true;
            }

            // One handler serves many gestures; the sender is compared with each named element in
            // turn.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();

            }
            else if (sender.Equals(lbl_fengxian))
            {
                LoginClass.isTX = false;
                // Drops the sheet 200 units, shows the dark backdrop, then slides the sheet back
                // to 0, each slide taking 250 ms. await keeps these steps in order.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;


            }
            else if (sender.Equals(st_black))
            {
                // The backdrop tap and the close icon hide the sheet in the same way.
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
            }
            else if (sender.Equals(Stack_WXQ))
            {
                LoginClass.JumpPage = this;

                st_fenxiang.IsVisible = false;
                st_black.IsVisible = false;
                // Sends Shareurl with the content, the title, the "Friends" target and the image.
                // The link carries a CommendPeople code only after loadHongbao has succeeded.
                iwx.shareWebPage(Shareurl, content, title, "Friends", 分享图片);
            }
            else if (sender.Equals(lbl_replace))
            {
                try
                {
                    // Swaps in a text from Common.Getstring. If that call throws, the current text
                    // stays.
                    lbl_official.Text = Common.Getstring();
                }
                catch
                {
                }


            }
            else if (sender.Equals(Fra_copy))
            {
                // Passes the current share text to ISaveImage.SaveTest.
                DependencyService.Get<ISaveImage>().SaveTest(lbl_official.Text);
            }
            else if (sender.Equals(lbl_Rule))
            {
                ViewHelper.OpenPage(new HongbaoRulePage(), false, false);
            }
            else if (sender.Equals(lbl_gengduo))
            {
                ViewHelper.OpenPage(new HongbaoAreaPage(), false, false);
            }

        }
        /// <summary>
        /// 图片和标题栏商品手势点击事件
        /// </summary>
        private void TapGestureRecognizer_r(object senders, EventArgs e)
        {
            // The tapped StackLayout's BindingContext is a row object. This handler opens the
            // detail page for the row's first product (Guid); TapGestureRecognizer_l opens the
            // second product (Guid1).
            var sss = ((StackLayout)senders).BindingContext;
            Product product = (Product)sss;
            ViewHelper.OpenPage(new HongBaoDetilPage() { ProductGuid = product.Guid.ToString() }, false, false);

        }
        private void TapGestureRecognizer_l(object senders, EventArgs e)
        {
            var sss = ((StackLayout)senders).BindingContext;
            Product product = (Product)sss;
            ViewHelper.OpenPage(new HongBaoDetilPage() { ProductGuid = product.Guid1.ToString() }, false, false);

        }
        /// <summary>
        /// ListView元素出现事件
        /// </summary>
        private void list_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Once more than 6 rows are loaded, the fifth row coming into view shows lbl_top. A
            // full first page of 9 rows qualifies, and nothing here hides the label again.
            if (ShopData.Count > 6)
            {
                if (e.Item == ShopData[4])

                {
                    lbl_top.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// 弹窗点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {

            // Both closing the prompt and opening the flow page hide the overlay first.
            if (sender.Equals(lbl_closehongbao))
            {
                Stack_back1.IsVisible = false;
                Stack_prompt.IsVisible = false;
            }
            else if (sender.Equals(lbl_liucheng))
            {
                Stack_back1.IsVisible = false;
                Stack_prompt.IsVisible = false;
                ViewHelper.OpenPage(new HongbaoRulePage() { source = "http://hongbao.shop.example/flow.html" }, false, false);

            }else if (sender.Equals(lbl_qufenxiang))
            {
                Stack_back1.IsVisible = false;
                Stack_prompt.IsVisible = false;
                // The button text decides the action. "去分享" opens the share sheet with the same
                // animation as lbl_fengxian; any other text, such as the one set by showHb and
                // LoadHB, opens HongbaoAreaPage.
                if (lbl_qufengxiangtext.Text.Equals("去分享"))
                {
                    await st_fenxiang.TranslateTo(0, 200, 250);
                    st_black.IsVisible = true;
                    await st_fenxiang.TranslateTo(0, 0, 250);
                    st_fenxiang.IsVisible = true;

                }
                else
                {
                    ViewHelper.OpenPage(new HongbaoAreaPage(), false, false);
                }
            }

        }
    }

}
