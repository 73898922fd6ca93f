/*
 * Shows an order number and amount and, on submit, requests a WeChat Pay unified order, then signs
 * the returned prepay id and passes it to the platform payment service. Callers must set OrderNo
 * and Amount before the page appears, because OnAppearing copies them into the labels that the
 * submit path later reads back. The submit handler computes two MD5 signatures with the same key:
 * one for the order request and one for the client payment call. Network results arrive in a
 * continuation, so both HUD error messages are posted to the main thread.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class WXPayPage : ContentPage
    {
        public decimal Amount { get; set; }
        public string OrderNo { get; set; }
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iWX WXDependency = DependencyService.Get<iWX>();
        iHUD HUDDependency = DependencyService.Get<iHUD>();

        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        public WXPayPage()
        {
            InitializeComponent();

            if (Common.IsIphoneX()) {
                this.Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this,false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);

            btn_Submit.Clicked += Btn_Submit_Clicked;      
        }

        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            
            string NONCE_STR = Common.GenerateRandomNumber(32);
            string Notify_Url = Common.appDomain + "wxpay/WeiXinNotifyUrl.aspx";

            string outKey = "YOUR_WXPAY_API_KEY";

            // Converts the amount to the fee in the smallest currency unit. Convert.ToInt32 rounds
            // half to even, so 12.34 becomes 1234 and 0.125 (12.5) becomes 12.
            int amoney = Convert.ToInt32(Amount * 100);

            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("appid", "YOUR_WX_APP_ID");
            dict.Add("mch_id", "YOUR_WX_MCH_ID");
            dict.Add("nonce_str", NONCE_STR);           
            dict.Add("body", "示例电子商城");            
            dict.Add("out_trade_no", OrderNo);
            dict.Add("total_fee", amoney.ToString());
            dict.Add("spbill_create_ip", "127.0.0.1");
            dict.Add("notify_url", Notify_Url);
            dict.Add("trade_type", "APP");
            string str_UnSigned = Common.GetSignContent(dict);
            iCryptProvider crypto = DependencyService.Get<iCryptProvider>();
            // The signature is the uppercase MD5 of the sign content with "&key=" and the key
            // appended. The XML below must carry the same field values as the dictionary, or the
            // signature will not match the request.
            string sign = crypto.GetMD5(str_UnSigned + "&key=" + outKey).ToUpper();
            string postStr = "<xml><appid>YOUR_WX_APP_ID</appid><mch_id>YOUR_WX_MCH_ID</mch_id><nonce_str>" + NONCE_STR +
"</nonce_str><sign>" + sign + "</sign><body>示例电子商城</body><out_trade_no>" + OrderNo + "</out_trade_no> <total_fee>" + amoney.ToString() +

"</total_fee><spbill_create_ip>127.0.0.1</spbill_create_ip><notify_url>" + Notify_Url + "</notify_url><trade_type>APP</trade_type></xml>";

            NetHelper.Unifiedorder(postStr, "https://api.mch.weixin.qq.com/pay/unifiedorder").ContinueWith(t =>
            {
                // The continuation runs off the UI thread, so failures are marshalled to the main
                // thread before the HUD is shown.
                if (t.Exception != null)
                {
                    Device.BeginInvokeOnMainThread(new Action(() => {
                        HUDDependency.Show_Error("统一下单失败:" + t.Exception.Message);
                    }));
                    return;
                }
                else
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        XDocument xdoc = XDocument.Parse(t.Result);
                        // Assumes the reply has an xml root. A reply without prepay_id stops here
                        // with a generic error.
                        XElement prepayElement = xdoc.Element("xml").Element("prepay_id");
                        if (prepayElement == null)
                        {
                            Device.BeginInvokeOnMainThread(new Action(() => {
                                HUDDependency.Show_Error("统一下单失败");
                            }));
                            return;
                        }
                        string prepay_id = prepayElement.Value;
                        // The nonce echoed in the response, not the one generated for the request,
                        // is the one signed and passed to the payment call.
                        string nonce_str = xdoc.Element("xml").Element("nonce_str").Value;
                        string timestamp = Common.getTimestamp();

                        // Second signature, over the fields the client payment call needs,
                        // including the fixed package value and a fresh timestamp.
                        Dictionary<string, string> dict1 = new Dictionary<string, string>();
                        dict1.Add("appid", "YOUR_WX_APP_ID");
                        dict1.Add("partnerid", "YOUR_WX_MCH_ID");
                        dict1.Add("prepayid", prepay_id);
                        dict1.Add("noncestr", nonce_str);
                        dict1.Add("timestamp", timestamp);
                        dict1.Add("package", "Sign=WXPay");
                        string str_UnSigned1 = Common.GetSignContent(dict1);
                        string sign1 = crypto.GetMD5(str_UnSigned1 + "&key=" + outKey).ToUpper();
                        // Copies the label texts, which OnAppearing filled from OrderNo and
                        // Amount, into shared static fields on LoginClass before the payment call.
                        LoginClass.payOrderNo = lbl_OrderNo.Text;
                        LoginClass.payOrderPrice = lbl_OrderAmount.Text;
                        WXDependency.WXPay(prepay_id, nonce_str, sign1, timestamp);

                    }
                    return;
                }
            });
        }

        void Tgr_Tapped(object sender, EventArgs e)
        {
            // The recognizer is attached only to img_Close, so this branch is the page's close
            // path.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Posts the label updates to the main thread so the current OrderNo and Amount are
            // shown each time the page appears.
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                lbl_OrderNo.Text = OrderNo;
                lbl_OrderAmount.Text = Amount.ToString();
            }));
        }
    }
}
