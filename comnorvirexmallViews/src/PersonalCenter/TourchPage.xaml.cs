/*
 * Hosts a VIP web page in a WebView and turns that page's special navigation URLs into native
 * actions: opening login, closing the page, opening the agent order page, or showing a payment
 * picker with an order number. The order number read from the URL is kept in a field and used by
 * the WeChat and Alipay button handlers, so the picker only has useful data after such a
 * navigation. A single tap recognizer drives the share panel, which shares a referral link to
 * WeChat or QQ. QQ sharing is turned off on iOS each time the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TourchPage : ContentPage
    {
        /// <summary>
        /// ihud and HUDDependency resolve the same iHUD service, and iwx and WXDependency the same
        /// iWX service; each pair is used by different handlers.
        /// </summary>
        Services.iHUD ihud = DependencyService.Get<Services.iHUD>();
        Services.iWX WXDependency = DependencyService.Get<Services.iWX>();
        Services.iHUD HUDDependency = DependencyService.Get<Services.iHUD>();
        Services.iWX iwx = DependencyService.Get<Services.iWX>();
        Services.iQQ iqq = DependencyService.Get<Services.iQQ>();
        /// <summary>
        /// Starts true and is cleared in OnAppearing on iOS, after which both QQ targets show a
        /// toast instead of sharing.
        /// </summary>
        bool QQState = true;
        string IsPayOrder = string.Empty;
        /// <summary>
        /// Sent unchanged as the payment amount; with the value 1, WeChat receives total_fee 100
        /// and Alipay receives total_fee=1.
        /// </summary>
        double ProductPrice = 1;
        /// <summary>
        /// Filled only by Web_HKMH_Navigated on a trip-pay URL. It stays empty until then.
        /// </summary>
        string OrderNo = string.Empty;
        /// <summary>
        /// One recognizer is attached to eight views, so Tap_Tapped must tell them apart by
        /// comparing the sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        public TourchPage()
        {
            // The navigation bar is hidden here because the page supplies its own close image.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            //判断是否是iphone x系列机型
            if (Helpers.Common.IsIphoneX())
            {
                // Adds 35 units of top padding and 15 of bottom padding so content clears the
                // notch and home indicator on iPhone X-style devices.
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            //初始化点击手势
            tap.Tapped += Tap_Tapped;

            img_Close.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
            lbl_fengxian.GestureRecognizers.Add(tap);
            Stack_HY.GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);

            //当页面跳转时执行
            Web_HKMH.Navigated += Web_HKMH_Navigated;
        }
        /// <summary>
        /// 当内部页面跳转(支付宝、微信浏览器和WebView页面跳转不会产生该事件)
        /// </summary>
        private void Web_HKMH_Navigated(object sender, WebNavigatedEventArgs e)
        {
            string url = e.Url;
            // Only URLs carrying the norvirex query key are acted on; every other navigation is
            // ignored.
            if (url.Contains("?norvirex="))
            {
                // The URL is split on every '='. For "...?norvirex=trippay&ordernumber=123" this
                // gives three parts, so part 1 is "trippay&ordernumber" and part 2 is "123".
                string[] urlValue = url.Split('=');
                // Only the "nologin" match ignores case; the other three values must match
                // exactly.
                if (urlValue[1].ToLower().Equals("nologin"))
                {
                    // Passes this page as JumpPage so the login page has a page to return to.
                    Helpers.ViewHelper.OpenPage(new LoginPage() { JumpPage = this }, false, false);
                }
                else if (urlValue[1].Equals("vipCenter"))
                {
                    Helpers.ViewHelper.ClosePage();
                }
                else if (urlValue[1].Equals("pay"))
                {
                    Helpers.ViewHelper.OpenPage(new OrderDetail.AgentOrderPage(), false, false);
                }
                else if (urlValue[1].Equals("trippay&ordernumber"))
                {
                    // Reads part 2 without a length check, so the URL must carry a second '='
                    // followed by the order number.
                    OrderNo = urlValue[2];
                    // Shows the dark overlay together with the payment picker; the three button
                    // handlers below hide both again.
                    st_black.IsVisible = true;
                    Stack_Alpay.IsVisible = true;
                }
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The Label only carries two numbers for bindings: RotationX is 0.694 of screen width
            // and RotationY is 0.344 of screen height. For example, a width of 375 gives 260.25.
            this.BindingContext = new Label()
            {
                RotationX = App.ScreenWidth * 0.694,
                RotationY = App.ScreenHeight * 0.344
            };
            //判断设备类型
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Sets the flag and greys both QQ labels on the main thread, so the QQ tap
                    // handlers see the disabled state.
                    this.QQState = false;
                    this.lbl_HY.TextColor = Color.FromHex("#9a999a");
                    this.lbl_KJ.TextColor = Color.FromHex("#9a999a");
                });
            }
            //判断是否是合伙人或者合伙人成员，加载不同的web路径
            if (!Models.LoginClass.Ispartner.Equals("0") || Models.LoginClass.IsLine.Equals("1"))
            {
                // Partners, or members whose IsLine is "1", get appindex1; the return skips the
                // default assignment below.
                this.Web_HKMH.Source = Helpers.Common.wfxDomain + "Active/lottery/appindex1.aspx?MemLoginID=" + Models.LoginClass.Login_MemLoginID;
                return;
            }
            
            // All other users load appindex. Both pages receive the member login ID as a query
            // parameter.
            this.Web_HKMH.Source = Helpers.Common.wfxDomain + "Active/lottery/appindex.aspx?MemLoginID=" + Models.LoginClass.Login_MemLoginID;
            
        }
        /// <summary>
        /// 手势点击事件
        /// </summary>
        async void Tap_Tapped(object sender, EventArgs e)
        {
            // Every share target sends the same URL, title, description and image; the URL carries
            // the member ID as the referrer.
            string Shareurl = Helpers.Common.wfxDomain + "Active/lottery/index.aspx?CommendPeople=" + Models.LoginClass.Login_MemLoginID;
            string title = "好物汇vip会员说明";
            string content = "加入好物汇VIP，送任选500元商品，港澳游VIP抽奖送、合伙人免费送……";
            string 分享图片 = @"https://images.example/vip/free.jpg";
            if (sender.Equals(this.img_Close))
            {
                Helpers.ViewHelper.ClosePage();
            }
            else if (sender.Equals(this.lbl_fengxian))
            {
                // Slides the panel down 200 units, shows the overlay, and then slides the panel
                // back to its resting position before marking it visible.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(this.st_black))
            {
                // Tapping the overlay and tapping the panel's close image do the same thing: hide
                // the overlay, slide the panel away, then hide it.
                this.st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(this.img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(this.Stack_WXF))
            {
                // "Chat" and "Friends" choose the WeChat share target; the other arguments are the
                // same in both calls.
                iwx.shareWebPage(Shareurl,
                                title,
                                content,
                                "Chat", 分享图片);
            }
            else if (sender.Equals(this.Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl,
                                title,
                                content,
                                "Friends", 分享图片);

            }
            else if (sender.Equals(this.Stack_HY))
            {
                // While QQ is disabled, a toast is shown instead. It is posted to the main thread
                // because this handler can be reached after an await.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }
                else
                {
                    // The last argument, "hy" here and "kj" below, is the only thing that
                    // distinguishes the two QQ targets.
                    iqq.QQShare(Shareurl,title,
                                   content,
                                   分享图片, "hy");
                }
            }
            else if (sender.Equals(this.Stack_KJ))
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
                    iqq.QQShare(Shareurl,title,
                                   content,
                                   分享图片, "kj");
                }
            }
        }

        #region 微信和支付宝支付功能


        private void Button_Wechat_Clicked(object sender, EventArgs e)
        {
            //随机生成Nonce_str
            string temp = Helpers.Common.GenerateRandomNumber(32);
            //weixinNotifyUrl
            string NoticeUrl = Helpers.Common.appDomain + "wxpay/WeiXinNotifyUrl.aspx";
            string outKey = "YOUR_PAY_API_KEY";
            // The price is converted to the smallest currency unit: 1 becomes 100. Convert.ToInt32
            // rounds rather than truncates.
            int total_fee = Convert.ToInt32(this.ProductPrice * 100);
            Dictionary<string, string> signParams = new Dictionary<string, string>();
            signParams.Add("appid", "YOUR_WX_APPID");
            signParams.Add("mch_id", "YOUR_MCH_ID");
            signParams.Add("nonce_str", temp);
            signParams.Add("body", "好物汇电子商城");
            signParams.Add("out_trade_no", OrderNo);
            signParams.Add("total_fee", total_fee.ToString());
            signParams.Add("spbill_create_ip", "127.0.0.1");
            signParams.Add("notify_url", NoticeUrl);
            signParams.Add("trade_type", "APP");
            //获取签名字符串
            string signPlainText = Helpers.Common.GetSignContent(signParams);
            Services.iCryptProvider CryptHelper = DependencyService.Get<Services.iCryptProvider>();
            //获取签名
            string MD5Str = CryptHelper.GetMD5(signPlainText + "&key=" + outKey).ToUpper();//生成32位小写,toupper转换成大写
            string xmlPlainText = "<xml><appid>YOUR_WX_APPID</appid>"
                                   + "<mch_id>YOUR_MCH_ID</mch_id>"
                                   + "<nonce_str>" + temp + "</nonce_str>"
                                   + "<sign>" + MD5Str + "</sign>"
                                   + "<body>好物汇电子商城</body>"
                                   + "<out_trade_no>" + OrderNo + "</out_trade_no> "
                                   + "<total_fee>" + total_fee.ToString() + "</total_fee>"
                                   + "<spbill_create_ip>127.0.0.1</spbill_create_ip>"
                                   + "<notify_url>" + NoticeUrl + "</notify_url>"
                                   + "<trade_type>APP</trade_type>"
                                   + "</xml>";
            //发送http请求
            Helpers.NetHelper.Unifiedorder(xmlPlainText, "https://api.mch.weixin.qq.com/pay/unifiedorder").ContinueWith(t =>
            {
                // ContinueWith runs off the UI thread, so every UI update in this continuation is
                // wrapped in BeginInvokeOnMainThread.
                if (t.Exception != null)
                {
                    //统一下单异常信息
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HUDDependency.Show_Error("统一下单失败:" + t.Exception.Message);
                    });
                    return;
                }
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    //构造XDocument
                    System.Xml.Linq.XDocument xd = System.Xml.Linq.XDocument.Parse(t.Result);
                    //读取字段
                    System.Xml.Linq.XElement prepayElement = xd.Element("xml")?.Element("prepay_id");
                    System.Xml.Linq.XElement nonceElement = xd.Element("xml")?.Element("nonce_str");
                    // A response without prepay_id or nonce_str counts as a failure, and the
                    // server's return_msg is displayed.
                    if (prepayElement == null || nonceElement == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            HUDDependency.Show_Error("统一下单失败:" + xd.Element("xml")?.Element("return_msg")?.Value);
                        });
                        return;
                    }
                    string prepay_id = prepayElement.Value;
                    string nonce_str = nonceElement.Value;
                    string timestamp = Helpers.Common.getTimestamp();
                    // The second signature covers the client payment parameters. It uses the nonce
                    // from the response and the fixed package value "Sign=WXPay", not the first
                    // request's values.
                    Dictionary<string, string> secondParams = new Dictionary<string, string>();
                    secondParams.Add("appid", "YOUR_WX_APPID");
                    secondParams.Add("partnerid", "YOUR_MCH_ID");
                    secondParams.Add("prepayid", prepay_id);
                    secondParams.Add("noncestr", nonce_str);
                    secondParams.Add("timestamp", timestamp);
                    secondParams.Add("package", "Sign=WXPay");
                    //重新获取签名
                    string sign2 = Helpers.Common.GetSignContent(secondParams);
                    string MD5Str2 = CryptHelper.GetMD5(sign2 + "&key=" + outKey).ToUpper();//生成32位小写,toupper转换成大写
                    //设置支付订单之前先保存订单信息
                    Models.LoginClass.payOrderNo = OrderNo;
                    Models.LoginClass.payOrderPrice = this.ProductPrice.ToString();
                    WXDependency.WXPay(prepay_id, nonce_str, MD5Str2, timestamp);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.st_black.IsVisible = false;
                        this.Stack_Alpay.IsVisible = false;
                    });
                }
            });

        }
        /// <summary>
        /// Alipay skips the unified order step and opens a PayPage whose URL carries the order
        /// details as query parameters.
        /// </summary>
        private void Button_Alipay_Clicked(object sender, EventArgs e)
        {
            //支付宝支付前需要下单的值，和微信支付是不一样的
            string subject = "DT" + OrderNo;
            Views.Pay.PayPage ppage = new Views.Pay.PayPage();
            ppage.Type = "HKT";
            ppage.OrderNumber = subject; 
            ppage.url = Helpers.Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no=" + OrderNo + "&total_fee=" + this.ProductPrice;
            Helpers.ViewHelper.OpenPage(ppage, false, false);

            this.st_black.IsVisible = false;
            this.Stack_Alpay.IsVisible = false;
        }

        /// <summary>
        /// This is the picker's dismiss action, which only hides the overlay and the picker.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            this.st_black.IsVisible = false;
            this.Stack_Alpay.IsVisible = false;
        }
        #endregion

    }
}
