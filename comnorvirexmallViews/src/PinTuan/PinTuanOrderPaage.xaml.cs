/*
 * Places a group-buy order for one product and starts its payment. The caller fills the public
 * fields before showing the page. OnAppearing copies them into the labels and the price, then
 * loads the member's default address. A list tap can replace that address, and the two payment
 * rows set IsWeChatPay. Button_Clicked posts the order under a locally built order number. On
 * success it either runs WxPlay, which gets a WeChat prepay id and hands it to the native SDK, or
 * opens PayPage with an Alipay URL. The 多次点击 flag gates resubmission until the order request's
 * reply comes back.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using com.norvirex.mall.Views.PinTuan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinTuanOrderPaage : ContentPage
    {
        /// <summary>
        /// 点击事件
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Both HUD fields and WXDependency resolve to platform implementations registered with the
        /// Xamarin.Forms DependencyService.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        iWX WXDependency = DependencyService.Get<iWX>();
        iHUD HUDDependency = DependencyService.Get<iHUD>();

        public PinTuanOrderPaage()
        {
            InitializeComponent();
            listView.ItemTemplate = CreateAddressTemplate();

            if (Common.IsIphoneX())
            {
                // Extra top and bottom padding keeps content clear of the iPhone X notch and home
                // indicator.
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            tap.Tapped += Tap_Tapped;
            // Clearing the selection at once lets the same row be tapped again; the actual choice
            // is handled in ListView_ItemTapped.
            listView.ItemSelected += (sender, e) => listView.SelectedItem = null;
            listView.ItemTapped += ListView_ItemTapped;

            // One recognizer serves all five views; Tap_Tapped tells them apart by sender.
            img_Close.GestureRecognizers.Add(tap);
            Stack_Address.GestureRecognizers.Add(tap);
            Stack_NoAddress.GestureRecognizers.Add(tap);
            Stack_wx.GestureRecognizers.Add(tap);
            Stack_zfb.GestureRecognizers.Add(tap);

        }

        /// <summary>
        /// 价格
        /// </summary>
        decimal ProductPrice { get; set; }

        /// <summary>
        /// 是否有收货地址
        /// </summary>
        public bool isHasAddress = false;

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string ShopName = string.Empty;
        /// <summary>
        /// 商铺规格
        /// </summary>
        public string SpecName = string.Empty;

        /// <summary>
        /// 规格id
        /// </summary>
        public string Specid = string.Empty;

        /// <summary>
        /// 金额
        /// </summary>
        public string ShopMoneny = string.Empty;
        /// <summary>
        /// 图片地址
        /// </summary>
        public string imgurl = string.Empty;
        /// <summary>
        /// 产品Id
        /// </summary>
        public string ProductGuid = string.Empty;
        /// <summary>
        /// 规格名称
        /// </summary>
        public string SpecificationName = string.Empty;
        /// <summary>
        /// 规格值
        /// </summary>
        public string SpecificationValue = string.Empty;

        /// <summary>
        /// tid and ClientToSellerMsg are passed through unchanged into the order post; IsWeChatPay
        /// starts true, so WeChat is used unless the other payment row is tapped.
        /// </summary>
        public string tid = string.Empty;
        public string ClientToSellerMsg = string.Empty;
        public bool IsWeChatPay = true;

        /// <summary>
        /// Set by LoadDefaultAddress or by a list tap; it stays empty and is posted empty if
        /// neither happened.
        /// </summary>
        string AddressGuid = string.Empty;

        List<MemberAddress> _QueryData;
        /// <summary>
        /// 我的地址List
        /// </summary>
        public List<MemberAddress> QueryData
        {
            get
            {
                // Created lazily so ListView_ItemTapped can loop over an empty list before
                // LoadAddress has replied.
                if (_QueryData == null)
                {
                    _QueryData = new List<MemberAddress>();
                }

                return _QueryData;
            }
            set
            {
                _QueryData = value;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoginClass.Product_Guid = ProductGuid;
            img_Shopimg.Source = imgurl;
            img_Shopimg.HeightRequest = App.ScreenWidth / 4;
            img_Shopimg.WidthRequest = App.ScreenWidth / 4;
            lbl_ShopName.Text = ShopName;
            lbl_ShopSpec.Text = SpecificationName;
            lbl_ShopMoneny.Text = "¥" + ShopMoneny;
            lbl_Sum.Text = "¥" + ShopMoneny;
            // ShopMoneny must hold a decimal string such as "0.51" by this point, or
            // Convert.ToDecimal throws; that 0.51 later becomes 51 in WxPlay.
            ProductPrice = Convert.ToDecimal(ShopMoneny);
            // Runs on every appearance, so returning from the add-address page fetches the default
            // address again.
            LoadDefaultAddress();
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e != null && e.Item != null)
            {
                if (e.Item is MemberAddress)
                {
                    // Matches the tapped row by Guid against QueryData; this list view fills the
                    // address label from AddressDesc.
                    Guid Guid = ((MemberAddress)(e.Item)).Guid;
                    foreach (var item in QueryData)
                    {
                        if (item.Guid == Guid)
                        {
                            this.lbl_UserName.Text = item.NAME;
                            this.lbl_UserPhone.Text = item.Mobile;
                            this.lbl_UserAddress.Text = item.AddressDesc;
                            AddressGuid = item.Guid.ToString();
                        }
                    }
                    // Closes the overlay and the address list once a choice is made.
                    st_black.IsVisible = false;
                    st_Address.IsVisible = false;
                }
            }
        }

        private void Tap_Tapped(object sender, EventArgs e)
        {
            // These are separate ifs, not else-ifs, but each sender equals only one of the five
            // views.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(Stack_NoAddress))
            {
                ViewHelper.OpenPage(new OperationPage() { OperationType = "add", order = "add" }, false, false);
            }
            if (sender.Equals(Stack_Address))
            {
                // Shows the overlay at once and fills the list when the address request replies.
                st_black.IsVisible = true;
                st_Address.IsVisible = true;
                LoadAddress();
            }
            if (sender.Equals(Stack_wx))
            {
                IsWeChatPay = true;
                // The chosen method's icon turns red and the other grey.
                img_wx.TextColor = Color.FromHex("#e94e46");
                img_zfb.TextColor = Color.FromHex("#e4e4e4");
            }
            if (sender.Equals(Stack_zfb))
            {
                IsWeChatPay = false;
                img_wx.TextColor = Color.FromHex("#e4e4e4");
                img_zfb.TextColor = Color.FromHex("#e94e46");
            }
        }

        private void LoadAddress()
        {
            //查询所有地址
            AsyncMsg msg = new AsyncMsg();
            string memid = LoginClass.Login_MemLoginID.ToString();
            string WebAPI_URL = Common.appDomain + "address/" + memid;
            WebAPI_URL = WebAPI_URL ?? "";
            msg.Completion += (senders, ee) =>
            {
                // The reply arrives off the UI thread, so parsing and binding are posted to the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var Json = senders;
                    // The addresses are read from the reply's "AddressList" key and kept in
                    // QueryData for the tap lookup.
                    List<MemberAddress> Data = NetHelper.LoadTry<MemberAddress>(Json, "AddressList");
                    QueryData = Data;

                    this.listView.ItemsSource = Data;

                });

            };
            NetHelper.GetStringByUrl(WebAPI_URL, msg);
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // 多次点击 true means ready; it is cleared here and set back in the reply branches below
            // and in Cancel, so a second tap meanwhile only shows a toast.
            if (多次点击)
            {
                多次点击 = false;
            }
            else {
                ihud.Show_Toast("请稍后，正在提交订单");
                return;
            }

            // The order number is "P" followed by 19 digits: 14 for date and time down to seconds
            // and 5 of fractional seconds. The same value is the out_trade_no for either payment
            // route.
            string TradeID = "P" + DateTime.Now.ToString("yyyyMMddHHmmssfffff");
            LoginClass.OrderNumber = TradeID;
            #region
            //拿到下单商品的 价格 和名称
            string url = Common.appDomain + "pintuanordernew/";
            // The server receives the product, specification, group id, address, message and the
            // client-built order number as form fields.
            string postData = "MemLoginID=" + LoginClass.Login_MemLoginID + "&ProductGuid=" + ProductGuid + "&SpecificationName=" + SpecificationName
                             + "&SpecificationValue=" + SpecificationValue + "&tid=" + tid + "&addressGuid=" + AddressGuid
                             + "&ClientToSellerMsg=" + ClientToSellerMsg + "&OrderNumber=" + TradeID;//重新拼接Post数据
            AsyncMsg msg1 = new AsyncMsg();
            msg1.Completion += (Json, Jsonee) =>
            {
                JObject jsonStr = NetHelper.LoadTryTwo(Json.ToString());
                // The reply's "return" field selects the outcome: "400" and "error" show a toast,
                // "200" goes on to payment.
                if (jsonStr["return"].ToString().Equals("400"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("订单提交失败，请稍后重试");
                    });
                    多次点击 = true;
                    return;
                }
                if (jsonStr["return"].ToString().ToLower().Equals("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("订单提交异常");
                    });
                    多次点击 = true;
                    return;
                }
                if (jsonStr["return"].ToString().Equals("200"))
                {
                    if (IsWeChatPay)
                    {
                        // WxPlay only starts an asynchronous request, so the flag is reset before
                        // payment has finished.
                        WxPlay(TradeID);
                        多次点击 = true;
                        return;
                    }
                    else {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            var page = new PayPage();
                            page.OrderID = TradeID;
                            // Alipay takes total_fee in yuan as the decimal price, e.g. 0.51,
                            // while WeChat takes an integer in fen.
                            page.url = Common.appPay + "alipay/Appdefault.aspx?subject=" + TradeID + "&out_trade_no=" + TradeID + "&total_fee=" + ProductPrice;//支付URL拼接
                            ViewHelper.OpenPage(page, false);
                            // Removing this page means going back from PayPage skips the order
                            // form.
                            ViewHelper.RemovePage(this);
                        });
                        多次点击 = true;
                    }
                }
                
            };
            // Cancel is raised when the request itself fails, not when the server rejects the
            // order.
            msg1.Cancel += (ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("抱歉，下单失败请稍后重试");
                });
                多次点击 = true;
            };

            NetHelper.Post_FormData(url, postData, msg1);
            #endregion
        }

        /// <summary>
        /// 加载默认地址
        /// </summary>
        private void LoadDefaultAddress()
        {
            AsyncMsg msg = new AsyncMsg();
            string WebAPI_URL = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
            msg.Completion += (senders, ee) =>
            {
                JObject ModeJson = NetHelper.LoadTryTwo(senders.ToString());
                // The address object is read from the reply's "Data" key; a null result leaves the
                // no-address panel visible and asks the user to set one.
                MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(ModeJson["Data"].ToString());
                if (model != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.isHasAddress = true;
                        this.lbl_UserName.Text = model.NAME;
                        this.lbl_UserPhone.Text = model.Mobile;
                        this.lbl_UserAddress.Text = model.AddressValue;
                        // Swaps the no-address prompt for the filled address panel.
                        Stack_NoAddress.IsVisible = false;
                        Stack_Address.IsVisible = true;
                        AddressGuid = model.Guid.ToString();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isHasAddress = false;
                        ihud.Show_Toast("请先设置配送地址！");
                    });
                }
            };

            NetHelper.GetStringByUrl(WebAPI_URL, msg);
        }

        private bool 多次点击 = true;
        /// <summary>
        /// 微信支付
        /// </summary>
        /// <param name="OrderNo"></param>
        private void WxPlay(string OrderNo)
        {
            // Stores the order number for the payment result.
            LoginClass.payOrderNo = OrderNo;

            // This nonce is shared by the signed dictionary and the XML body, so both must use the
            // same value.
            string randomNumber = Common.GenerateRandomNumber(32);
            string successUrl = Common.appDomain + "wxpay/WeiXinNotifyUrl.aspx";
            // This key is appended as "&key=" to both signatures below; the same value must be
            // used in both places.
            string outKey = "YOUR_WECHAT_PAY_KEY";

            //计算钱数，乘以100。 不然会报错：prepay_id=-1,返回错误： -1 统一下单错误，错误原因：[出现错误, 错误原因：付款金额0.51, 支付平台允许的最小金额是0.01元]

            int PriceInt = Convert.ToInt32(ProductPrice * 100);

            /* 微信支付 */
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // These fields and values must match the XML body below one for one, or the signature
            // will not match the request.
            dictionary.Add("appid", "YOUR_WECHAT_APP_ID");
            dictionary.Add("mch_id", "YOUR_WECHAT_MCH_ID");
            dictionary.Add("nonce_str", randomNumber);
            dictionary.Add("body", "示例电子商城");
            dictionary.Add("out_trade_no", OrderNo);//微信
            dictionary.Add("total_fee", PriceInt.ToString());
            dictionary.Add("spbill_create_ip", "127.0.0.1");
            dictionary.Add("notify_url", successUrl);
            dictionary.Add("trade_type", "APP");

            string signContent = Common.GetSignContent(dictionary);
            var Dependency = DependencyService.Get<iCryptProvider>();
            // The uppercased MD5 of the joined parameters plus "&key=" is the sign field of the
            // WeChat Pay v2 unified order.
            string sign = Dependency.GetMD5(signContent + "&key=" + outKey).ToUpper();


            // The XML body repeats the signed values literally, so any change to the dictionary
            // must be mirrored here.
            string UnifiedorderPostData = "<xml><appid>YOUR_WECHAT_APP_ID</appid><mch_id>YOUR_WECHAT_MCH_ID</mch_id><nonce_str>" +
                                          randomNumber + "</nonce_str><sign>" + sign + "</sign><body>示例电子商城</body><out_trade_no>" + OrderNo + "</out_trade_no> <total_fee>" + PriceInt
                                          + "</total_fee><spbill_create_ip>127.0.0.1</spbill_create_ip><notify_url>" + successUrl
                                          + "</notify_url><trade_type>APP</trade_type></xml>";

            // The continuation runs on a pool thread, so every UI call inside it is posted to the
            // main thread.
            NetHelper.Unifiedorder(UnifiedorderPostData, "https://api.mch.weixin.qq.com/pay/unifiedorder").ContinueWith(t =>
            {
                // A faulted task carries an AggregateException whose Message is shown in the error
                // popup.
                if (t.Exception != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HUDDependency.Show_Error("统一下单失败:" + t.Exception.Message);
                    });
                }
                else if (t.Status == TaskStatus.RanToCompletion)
                {
                    XDocument xxx = XDocument.Parse(t.Result);
                    // A missing prepay_id means the unified order was not accepted; only a generic
                    // error is shown then.
                    XElement prepayElement = xxx.Element("xml")?.Element("prepay_id");
                    if (prepayElement == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            HUDDependency.Show_Error("统一下单失败");
                        });
                        return;
                    }
                    string prepay_id = prepayElement.Value;
                    // The nonce from WeChat's reply, not the local one, goes into the client-side
                    // signature.
                    string nonce_str = xxx.Element("xml").Element("nonce_str").Value;
                    string timestamp = Common.getTimestamp();

                    // The second signature covers the client-side parameters for the app payment
                    // call, with partnerid standing for the merchant id and a fixed "Sign=WXPay"
                    // package.
                    Dictionary<string, string> dictionary1 = new Dictionary<string, string>();
                    dictionary1.Add("appid", "YOUR_WECHAT_APP_ID");
                    dictionary1.Add("partnerid", "YOUR_WECHAT_MCH_ID");
                    dictionary1.Add("prepayid", prepay_id);
                    dictionary1.Add("noncestr", nonce_str);
                    dictionary1.Add("timestamp", timestamp);
                    dictionary1.Add("package", "Sign=WXPay");

                    string signContent1 = Common.GetSignContent(dictionary1);
                    string sign1 = Dependency.GetMD5(signContent1 + "&key=" + outKey).ToUpper();
                    //调起微信支付SDK
                    LoginClass.payOrderNo = OrderNo;
                    LoginClass.payOrderPrice = ProductPrice.ToString();
                    // This hands the prepay id, nonce, signature and timestamp to the native
                    // WeChat SDK; its result is not awaited here.
                    WXDependency.WXPay(prepay_id, nonce_str, sign1, timestamp);

                }
            });

        }
    }
}
