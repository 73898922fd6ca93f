/*
 * Lets a member buy either a VIP package or a partner package and pay for it by Alipay, WeChat Pay
 * or a password-checked prepaid balance. Each time the page appears, LoadAgent fetches both
 * packages' names and prices and the partner's DaiJin price into page fields. Taps and entry
 * events then change which package is selected, which payment method is chosen and the DaiJin
 * password state, all held in fields. Submitting reads those fields to pick the order type, name
 * and price and posts an order record to the server. On success it either opens a PayPage with an
 * Alipay URL or runs WxPlay to place a WeChat unified order and start the app payment.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using com.norvirex.mall.Views.Pay;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class AgentOrderPage : ContentPage
    {
        //创建微信支付实例
        iWX WXDependency = DependencyService.Get<iWX>();
        //创建HUD实例
        iHUD HUDDependency = DependencyService.Get<iHUD>();



        //支付方式
        bool Alipay = true, WeChat = false, YcAlipay = false;
        private string VipShopprict = string.Empty;
        private string HHRShopprict = string.Empty;
        //商品名字
        private string VipShopname = string.Empty;
        /// <summary>
        /// HHRShopname and HHRvipprict are also filled by LoadAgent. HHRvipprict is the partner
        /// price used once a DaiJin password check has passed.
        /// </summary>
        private string HHRShopname = string.Empty;
        private string HHRvipprict = string.Empty;
        /// <summary>
        /// Starts true, which matches LoadAgent writing the partner text into Span_Money. It
        /// selects Ordertype 2 and the HHR fields at submit, and it gates the DaiJin password
        /// check.
        /// </summary>
        bool isHHR = true;
        /// <summary>
        /// 是否查询代金 is false while a CheackDaiJinPwd request is in flight; both submit paths refuse a
        /// partner order until it returns to true. 是否用代金 is set true only when a check replies
        /// pass, and any text change or package switch clears it.
        /// </summary>
        private bool 是否查询代金 = true,是否用代金;
        //统计方法
        private iStatistical iStatistical = DependencyService.Get<iStatistical>();


        /// <summary>
        /// Submit overwrites both fields from the selected package. The Alipay URL and WxPlay read
        /// ProductPrice when the server's reply arrives, not when the order was posted.
        /// </summary>
        public string ProductName = string.Empty;
        public double ProductPrice;
        /// <summary>
        /// One recognizer is shared by every tappable view, so Tap_Tapped must tell them apart by
        /// comparing sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// A second iHUD instance, obtained the same way as HUDDependency. Toasts use ihud, while
        /// WxPlay's errors use HUDDependency.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Builds the page, hides the navigation bar and attaches the single shared tap recognizer
        /// to the nine tappable views.
        /// </summary>
        public AgentOrderPage()
        {
            InitializeComponent();
            //自适应X
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            tap.Tapped += Tap_Tapped;
            Grid_Submit.GestureRecognizers.Add(tap);
            Stack_Alipay.GestureRecognizers.Add(tap);
            Stack_Wechat.GestureRecognizers.Add(tap);
            Stack_Ycalipy.GestureRecognizers.Add(tap);
            lbl_colse.GestureRecognizers.Add(tap);
            lbl_ForgotPassword.GestureRecognizers.Add(tap);
            img_Close.GestureRecognizers.Add(tap);
            Stack_VipOrder1.GestureRecognizers.Add(tap);
            Stack_HHROrder1.GestureRecognizers.Add(tap);
        }
        /// <summary>
        /// Dispatches on sender: it switches the selected package or payment method, submits an
        /// order, shows or closes the prepaid overlay, or opens a page for changing the payment
        /// password.
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            // This is a separate if rather than part of the else-if chain below, but img_Close
            // matches none of those branches, so a close tap only closes the page.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }

            // Highlights the partner card and resets any DaiJin state, so a password accepted
            // earlier must be checked again after switching back.
            if (sender.Equals(Stack_HHROrder1))
            {
                Stack_HHROrder.BackgroundColor = Color.FromHex("#67bbf3");
                lbl_ShopName1.TextColor = Color.White;
                lbl_ShopName.TextColor = Color.FromHex("#363636");
                Stack_VipOrder.BackgroundColor = Color.White;
                Span_Money.Text = "¥" + HHRShopprict + "开通合伙人";
                ety_daijin.Text = "";
                是否用代金 = false;
                isHHR = true;
            }
            else if (sender.Equals(Stack_VipOrder1))
            {
                Stack_HHROrder.BackgroundColor = Color.White;
                Stack_VipOrder.BackgroundColor = Color.FromHex("#67bbf3");
                lbl_ShopName1.TextColor = Color.FromHex("#363636");
                lbl_ShopName.TextColor = Color.White;
                Span_Money.Text = "¥" + VipShopprict + "开通VIP";
                // Restores the partner card to its full price in case a passed DaiJin check had
                // replaced it with HHRvipprict.
                lbl_ShopPrice1.Text = "¥" + HHRShopprict;
                ety_daijin.Text = "";
                是否用代金 = false;
                isHHR = false;
            }
            else if (sender.Equals(Grid_Submit))
            {
                // Ordertype 2 means partner and 1 means VIP. The same selection logic is repeated
                // in Btn_True_clicked.
                int Ordertype = 1;
                if (isHHR)
                {
                    Ordertype = 2;
                    ProductName = HHRShopname;
                    // A DaiJin check is still running, so whether the discounted price applies is
                    // not yet known.
                    if (!是否查询代金)
                    {
                        ihud.Show_Toast("正在查询代金密码,请稍后");
                        return;
                    }
                    if (是否用代金)
                    {
                        // Example: if HHRShopprict is "999" and HHRvipprict is "699" and the check
                        // passed, 699 is charged; otherwise 999.
                        ProductPrice = Convert.ToDouble(HHRvipprict);
                    }
                    else
                    {
                        ProductPrice = Convert.ToDouble(HHRShopprict);
                    }

                }
                else
                {
                    Ordertype = 1;
                    ProductName = VipShopname;
                    ProductPrice = Convert.ToDouble(VipShopprict);
                }


                //支付宝支付
                if (Alipay)
                {
                    //创建订单号
                    string TradeID = "T" + DateTime.Now.ToString("yyyyMMddHHmmssf");


                    // TradeID is "T" followed by 15 digits from yyyyMMddHHmmssf, the last digit
                    // being tenths of a second, so it is 16 characters long.
                    AsyncMsg am = new AsyncMsg();
                    // Alipay and WeChat post to the same endpoint and differ only in the PayType
                    // text. A separate reply handler is attached per request.
                    string stringUrl = Common.appDomain + "dailiorder0204/three/";
                    am.Completion += delegate (Object tage, String ee)
                    {
                        try
                        {
                            // If jObj is null, jObj.ToString() throws and the empty catch drops
                            // the reply, so no toast appears.
                            JObject jObj = NetHelper.LoadTryTwo(tage.ToString());
                            if (!string.IsNullOrEmpty(jObj.ToString()) && jObj["return"]?.ToString() == "200")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The subject is "DT" plus TradeID, and out_trade_no is
                                    // TradeID itself, so the payment matches the order record just
                                    // posted.
                                    string tradeNo = "DT" + TradeID;
                                    string url = Common.appPay + "alipay/Appdefault.aspx?subject=" + tradeNo + "&out_trade_no=" + TradeID + "&total_fee=" + ProductPrice;
                                    PayPage payPage = new PayPage() { Type = "Agent", OrderNumber = TradeID, url = url };
                                    ViewHelper.OpenPage(payPage);
                                    // The page is removed after PayPage is pushed, so going back
                                    // from PayPage skips this page.
                                    ViewHelper.RemovePage(this);
                                });


                            }
                            else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("400"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("创建订单失败");
                                });
                            }
                            else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("null"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("账号为空");
                                });
                            }
                            else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("erroe"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付异常");
                                });
                            }
                        }
                        catch (Exception)
                        {

                        }
                    };
                    // DaiJinPWD sends whatever is in ety_daijin, which is empty after a package
                    // switch. ProductPrice is written with double's default ToString, so 199.0 is
                    // sent as 199.
                    var FormData = "memlogid=" + LoginClass.Login_MemLoginID + "&ProductName=" + ProductName + "&ProductPrice=" + ProductPrice + "&PayType=支付宝支付&OrderNumber=" + TradeID + "&Ordertype=" + Ordertype + "&DaiJinPWD=" + ety_daijin.Text;
                    NetHelper.Post_FormData(stringUrl, FormData, am);
                }

                else if (WeChat)
                {
                    //创建订单号
                    string TradeID = "T" + DateTime.Now.ToString("yyyyMMddHHmmssf");
                    AsyncMsg am = new AsyncMsg();
                    string stringUrl = Common.appDomain + "dailiorder0204/three/";
                    am.Completion += delegate (Object tage, String ee)
                    {
                        try
                        {
                            JObject jObj = NetHelper.LoadTryTwo(tage.ToString());
                            // Hands the same TradeID to WxPlay, so WeChat's out_trade_no equals
                            // the OrderNumber stored by the server.
                            if (!string.IsNullOrEmpty(jObj.ToString()) && jObj["return"]?.ToString() == "200")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    WxPlay(TradeID);



                                });
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("400"))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("创建订单失败");
                                    });
                                }
                                else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("null"))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("账号为空");
                                    });
                                }
                                else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("erroe"))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("支付异常");
                                    });
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    };
                    var FormData = "memlogid=" + LoginClass.Login_MemLoginID + "&ProductName=" + ProductName + "&ProductPrice=" + ProductPrice + "&PayType=微信支付&OrderNumber=" + TradeID + "&Ordertype=" + Ordertype + "&DaiJinPWD=" + ety_daijin.Text;
                    NetHelper.Post_FormData(stringUrl, FormData, am);
                }
                else if (YcAlipay)
                {

                    // No order is posted here. The overlay is shown and the charge happens in
                    // Btn_True_clicked, using the password in ety_Pwd.
                    Stack_Blank.IsVisible = true;
                    Stack_YcAlipay.IsVisible = true;
                }
            }
            else if (sender.Equals(Stack_Alipay))
            {
                // The three method flags are set so exactly one is true, and the selected icon is
                // drawn in red.
                img_Alipay.TextColor = Color.FromHex("#e8264f");
                img_Wechat.TextColor = Color.FromHex("#e4e4e4");
                img_Ycalipy.TextColor = Color.FromHex("#e4e4e4");

                Alipay = true;
                WeChat = false;
                YcAlipay = false;

            }
            else if (sender.Equals(Stack_Wechat))
            {
                img_Alipay.TextColor = Color.FromHex("#e4e4e4");
                img_Wechat.TextColor = Color.FromHex("#e8264f");
                img_Ycalipy.TextColor = Color.FromHex("#e4e4e4");
                Alipay = false;

                WeChat = true;
                YcAlipay = false;
            }
            else if (sender.Equals(Stack_Ycalipy))
            {
                img_Alipay.TextColor = Color.FromHex("#e4e4e4");
                img_Wechat.TextColor = Color.FromHex("#e4e4e4");
                img_Ycalipy.TextColor = Color.FromHex("#e8264f");
                Alipay = false;

                WeChat = false;
                YcAlipay = true;
            }
            else if (sender.Equals(lbl_colse))
            {
                // Hides the prepaid overlay and then also closes the whole page.
                Stack_Blank.IsVisible = false;
                Stack_YcAlipay.IsVisible = false;
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(lbl_ForgotPassword))
            {
                // A member with no bound mobile is sent to bind one; otherwise to the page for
                // changing the bound number. Both pages get the same Type text.
                if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
                {
                    BindingMobilePage bindingMobilePage = new BindingMobilePage() { Type = "修改支付密码" };
                    ViewHelper.OpenPage(bindingMobilePage);
                }
                else
                {
                    UpdataBindingMobilePage updataBindingMobilePage = new UpdataBindingMobilePage() { Type = "修改支付密码" };
                    ViewHelper.OpenPage(updataBindingMobilePage);
                }

            }
        }
        /// <summary>
        /// Places a WeChat unified order for OrderNo, then signs the returned prepay_id for the app
        /// and calls WXDependency.WXPay. The fee comes from ProductPrice at the time of the call.
        /// </summary>
        private void WxPlay(String OrderNo)
        {
            // A 32-character value from Common.GenerateRandomNumber. The same value is sent in the
            // XML and included in the signed parameters.
            string nonce_str = Common.GenerateRandomNumber(32);
            string url = Common.appDomain + "wxpay/WeiXinNotifyUrl.aspx";
            string outKey = "YOUR_WECHAT_PAY_API_KEY";

            // Converts yuan to fen. Convert.ToInt32 rounds to nearest, so 19.99 × 100, which is
            // 1998.9999999999998 as a double, still gives 1999.
            var total = Convert.ToInt32(ProductPrice * 100);
            Dictionary<string, string> qDisParameters = new Dictionary<string, string>();

            qDisParameters.Add("appid", "YOUR_WECHAT_APP_ID");
            qDisParameters.Add("mch_id", "YOUR_WECHAT_MCH_ID");
            qDisParameters.Add("nonce_str", nonce_str);
            qDisParameters.Add("body", "在线购物");
            qDisParameters.Add("out_trade_no", OrderNo);
            qDisParameters.Add("total_fee", total.ToString());
            qDisParameters.Add("spbill_create_ip", "127.0.0.1");
            qDisParameters.Add("notify_url", url);
            qDisParameters.Add("trade_type", "APP");
            string content = Common.GetSignContent(qDisParameters);
            iCryptProvider Dependency = DependencyService.Get<iCryptProvider>();
            // The sign is the uppercase MD5 of Common.GetSignContent's output followed by &key=
            // and outKey. Every parameter put in the XML below must match the dictionary, or the
            // sign will not match.
            string sign = Dependency.GetMD5(content + "&key=" + outKey).ToUpper();
            // The request XML repeats the dictionary values by hand. The reply is handled in a
            // continuation that runs off the UI thread, so UI calls inside it are marshalled.
            NetHelper.Unifiedorder("<xml><appid>YOUR_WECHAT_APP_ID</appid><mch_id>YOUR_WECHAT_MCH_ID</mch_id><nonce_str>" + nonce_str + "</nonce_str><sign>" + sign + "</sign><body>在线购物</body><out_trade_no>" + OrderNo + "</out_trade_no> <total_fee>" + total + "</total_fee><spbill_create_ip>127.0.0.1</spbill_create_ip><notify_url>" + url + "</notify_url><trade_type>APP</trade_type></xml>", "https://api.mch.weixin.qq.com/pay/unifiedorder").ContinueWith(t =>
            {
                //处理统一下单结果
                if (t.Exception != null)
                {
                    // t.Exception is an AggregateException, so its Message may be generic rather
                    // than the inner error.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HUDDependency.Show_Error("统一下单失败:" + t.Exception.Message);
                    });
                }
                else if (t.Status == TaskStatus.RanToCompletion)
                {
                    // A reply without prepay_id is treated as a failed order. Element("nonce_str")
                    // is read without a null check, so it is expected whenever prepay_id is
                    // present.
                    XDocument doc = XDocument.Parse(t.Result);
                    XElement prepayElement = doc.Element("xml").Element("prepay_id");
                    if (prepayElement == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            HUDDependency.Show_Error("统一下单失败");
                        });
                        return;
                    }
                    string prepayId = prepayElement.Value;
                    string noncestr = doc.Element("xml").Element("nonce_str").Value;
                    // The second signature covers appid, partnerid, prepayid, noncestr, timestamp
                    // and the fixed package value. It uses the nonce returned by WeChat, not the
                    // one generated above.
                    string timestamp = Common.getTimestamp();
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("appid", "YOUR_WECHAT_APP_ID");
                    parameters.Add("partnerid", "YOUR_WECHAT_MCH_ID");
                    parameters.Add("prepayid", prepayId);
                    parameters.Add("noncestr", noncestr);
                    parameters.Add("timestamp", timestamp);
                    parameters.Add("package", "Sign=WXPay");
                    string content1 = Common.GetSignContent(parameters);
                    string sign1 = Dependency.GetMD5(content1 + "&key=" + outKey).ToUpper();

                    // The order number and price are recorded on LoadingClass before WXPay is
                    // called. Note that WXPay runs inside the continuation, not through
                    // BeginInvokeOnMainThread.
                    LoginClass.payOrderNo = OrderNo;
                    LoginClass.payOrderPrice = ProductPrice.ToString();
                    WXDependency.WXPay(prepayId, noncestr, sign1, timestamp);
                }
            });
        }
        /// <summary>
        /// Charges the prepaid balance. It repeats the package and price selection from Tap_Tapped,
        /// then posts the password from ety_Pwd to the yuxunkuan endpoint.
        /// </summary>
        void Btn_True_clicked(Object sender, EventArgs e)
        {
            int Ordertype = 1;
            if (isHHR)
            {
                Ordertype = 2;
                ProductName = HHRShopname;
                if (!是否查询代金)
                {
                    ihud.Show_Toast("正在查询代金密码,请稍后");
                    return;
                }
                if (是否用代金)
                {
                    ProductPrice = Convert.ToDouble(HHRvipprict);
                }
                else
                {
                    ProductPrice = Convert.ToDouble(HHRShopprict);
                }

            }
            else
            {
                Ordertype = 1;
                ProductName = VipShopname;
                ProductPrice = Convert.ToDouble(VipShopprict);
            }
            //创建订单号
            string TradeID = "T" + DateTime.Now.ToString("yyyyMMddHHmmssf");
            // Whitespace-only input is rejected before any request is made; TradeID has already
            // been generated by then.
            string viewMsg = ety_Pwd.Text;
            if (!String.IsNullOrWhiteSpace(viewMsg))
            {
                AsyncMsg am = new AsyncMsg();
                string stringUrl = Common.appDomain + "dailiorder0204/yuxunkuan/";
                am.Completion += delegate (Object tage, String ee)
                {
                    try
                    {
                        JObject jObj = NetHelper.LoadTryTwo(tage.ToString());
                        string strResult = tage.ToString();
                        // This endpoint's status is read from "result", not "return". A missing
                        // key throws, and the empty catch swallows it.
                        if (jObj["result"].ToString().Equals("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {

                                // Success for either package type sets Login_isWDStore to 1 and
                                // IsPayVip to "1", then replaces this page with VipListPage.
                                ViewHelper.OpenPage(new VipListPage());
                                LoginClass.Login_isWDStore = 1;
                                LoginClass.IsPayVip = "1";
                                ViewHelper.RemovePage(this);
                            });
                        }
                        else if (jObj["result"].ToString().Equals("-1"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("密码错误");
                            });
                        }
                        else if (jObj["result"].ToString().Equals("-2"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("账户余额不足");
                            });
                        }
                        else if (jObj["result"].ToString().Equals("400"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("支付异常");
                            });
                        }
                    }
                    catch (Exception)
                    {
                    }
                };
                var FormData = "memlogid=" + LoginClass.Login_MemLoginID + "&pwd=" + viewMsg + "&ProductName=" + ProductName + "&ProductPrice=" + ProductPrice + "&PayType=预存款支付&OrderNumber=" + TradeID + "&Ordertype=" + Ordertype + "&DaiJinPWD=" + ety_daijin.Text;
                NetHelper.Post_FormData(stringUrl, FormData, am);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("支付密码不能为空。");
                });
            }
        }



        /// <summary>
        /// Runs on every appearance, so returning to this page reloads both packages and rewrites
        /// Span_Money with the partner text.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A Label built from screen size becomes the BindingContext. Its RotationX, RotationY,
            // AnchorX and WidthRequest are screen-scaled numbers the XAML can bind to.
            Label lbl_Bg = new Label();
            lbl_Bg.RotationX = App.ScreenWidth * 0.694;
            lbl_Bg.RotationY = App.ScreenHeight * 0.344;
            lbl_Bg.AnchorX = App.ScreenWidth * 0.16;
            lbl_Bg.WidthRequest = App.ScreenWidth * 0.378;
            BindingContext = lbl_Bg;
            LoadAgent();
        }
        /// <summary>
        /// Fetches the VIP (Recharge*) and partner (partner*) package data. It fills both cards and
        /// the fields that submit later converts into ProductName and ProductPrice.
        /// </summary>
        private void LoadAgent()
        {
            AsyncMsg am = new AsyncMsg();
            string stringUrl = Common.appDomain + "GetMemberRecharge0204/";
            am.Completion += delegate (Object Result, String ee)
            {
                try
                {
                    JObject jObj = NetHelper.LoadTryTwo(Result.ToString());
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The whole UI update runs later on the main thread, so exceptions from
                        // missing keys here happen outside the surrounding try.
                        img_Agentimg.Source = jObj["Data"]["RechargeImg"].ToString();
                        lbl_ShopName.Text = jObj["Data"]["RechargeName"].ToString();
                        lbl_ShopPrice.Text = "¥" + jObj["Data"]["RechargePrice"].ToString();
                        // Sets ProductPrice and ProductName to the VIP values, but submit
                        // overwrites them from the selected package.
                        ProductPrice = Convert.ToDouble(jObj["Data"]["RechargePrice"].ToString());

                        ProductName = jObj["Data"]["RechargeName"].ToString();
                        VipShopname = jObj["Data"]["RechargeName"].ToString();
                        VipShopprict = jObj["Data"]["RechargePrice"].ToString();


                        img_Agentimg1.Source = jObj["Data"]["partnerImg"].ToString();
                        lbl_ShopName1.Text = jObj["Data"]["partnerName"].ToString();
                        lbl_ShopPrice1.Text = "¥" + jObj["Data"]["partnerPrice"].ToString();
                        HHRShopprict = jObj["Data"]["partnerPrice"].ToString();
                        HHRShopname = jObj["Data"]["partnerName"].ToString();
                        // Stored only as text; it is shown and charged only after a DaiJin check
                        // passes.
                        HHRvipprict = jObj["Data"]["partnerDaiJinPrice"].ToString();
                        Span_Money.Text = "¥" + jObj["Data"]["partnerPrice"].ToString() + "开通合伙人";
                    });
                }
                catch (Exception)
                {
                }
            };
            NetHelper.GetStringByUrl(stringUrl, am);
        }

        /// <summary>
        /// Runs when entry is completed in the DaiJin password box. It checks the password with the
        /// server, but only for the partner package and only if no check is already running.
        /// </summary>
        private void MyEntry_Completed(object sender, EventArgs e)
        {

            if (isHHR)
            {
                // A second completion while a check is in flight is ignored without a message.
                if(!是否查询代金)
                {
                    return;
                }
                是否查询代金 = false;
                // The flag is cleared before the request, so submit waits until a reply resets it.
                // The entry text is appended to the query unchanged.
                string stringUrl = Common.appDomain + "CheackDaiJinPwd/?daijinpwd=" + ((MyEntry)sender).Text;
                AsyncMsg am = new AsyncMsg();
                am.Completion += delegate (Object JsonData, String ee)
                {
                    try
                    {
                        JObject jObj = NetHelper.LoadTryTwo(JsonData.ToString());
                        if (jObj == null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("对不起，查询失败");
                                是否查询代金 = true;
                            });
                        }
                        else
                        {
                            // The comparison ignores case, so "Pass" or "PASS" also succeed.
                            if (jObj["result"].ToString().ToLower().Equals("pass"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Both flags and the displayed price change together on the
                                    // main thread, so submit sees a consistent state.
                                    是否用代金 = true;
                                    是否查询代金 = true;
                                    Span_Money.Text = "¥" + HHRvipprict + "开通合伙人";
                                    lbl_ShopPrice1.Text = "¥" + HHRvipprict;
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("代金密码错误");
                                    是否查询代金 = true;
                                });
                            }
                        }
                        

                    }
                    catch (Exception)
                    {


                    }
                };
                NetHelper.GetStringByUrl(stringUrl, am);
            }
            else
            {
                ihud.Show_Toast("代金密码仅成为合伙人才能使用");
            }
        }

        /// <summary>
        /// Checks the DaiJin password as it is typed, using the same request and reply handling as
        /// MyEntry_Completed.
        /// </summary>
        private void ety_daijin_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit cancels a previously accepted password, even if the new text is never
            // checked.
            是否用代金 = false;
            // Both conditions must hold, so the query starts at six characters with at least two
            // that are not spaces. For example, "abc123" is checked and "12345" is not.
            if (e.NewTextValue.Trim().Length > 1)
            {
                if (e.NewTextValue.Length > 5)
                {
                    if (isHHR)
                    {
                        // Shows the full partner price until a new check passes.
                        lbl_ShopPrice1.Text = "¥" + HHRShopprict;
                        // Keystrokes typed while a check is in flight are not queried. If the
                        // in-flight check then passes, 是否用代金 becomes true for the text that was
                        // sent, not the current text.
                        if (!是否查询代金)
                        {
                            return;
                        }
                        是否查询代金 = false;
                        string stringUrl = Common.appDomain + "CheackDaiJinPwd/?daijinpwd=" + ((MyEntry)sender).Text;
                        AsyncMsg am = new AsyncMsg();
                        am.Completion += delegate (Object JsonData, String ee)
                        {
                            try
                            {
                                JObject jObj = NetHelper.LoadTryTwo(JsonData.ToString());
                                if (jObj == null)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("对不起，查询失败");
                                        是否查询代金 = true;
                                    });
                                }
                                else
                                {
                                    if (jObj["result"].ToString().ToLower().Equals("pass"))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            是否用代金 = true;
                                            是否查询代金 = true;
                                            Span_Money.Text = "¥" + HHRvipprict + "开通合伙人";
                                            lbl_ShopPrice1.Text = "¥" + HHRvipprict;
                                        });
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("代金密码错误");
                                            是否查询代金 = true;
                                        });
                                    }
                                }
                            }
                            catch (Exception)
                            {


                            }
                        };
                        NetHelper.GetStringByUrl(stringUrl, am);
                    }
                    else
                    {
                        // For the VIP package this toast appears on every keystroke once the text
                        // is longer than five characters.
                        ihud.Show_Toast("代金密码仅成为合伙人才能使用");
                    }
                }
            }
        }
    }
}
