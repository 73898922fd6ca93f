/*
 * Shows the VIP payment page for an order whose TradeID and ProductPrice the caller sets before
 * the page appears, and lets the user pick one of three payment methods. Every tap goes through
 * one shared recognizer into Tap_Tapped, which keeps the Alipay, WeChat and YcAlipay flags
 * exclusive and recolours the option icons. Button_Clicked then branches on those flags. Alipay
 * opens a web PayPage; WeChat sends a signed unified-order request and signs again before calling
 * the native WXPay; the third shows a password panel whose confirm button sends a balance payment
 * and maps the numeric result to navigation or a toast.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Pay
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VipPay : ContentPage
	{

    /// <summary>
    /// Only one of these three flags is true at a time, and Tap_Tapped keeps it so; Alipay starts
    /// true, so with no tap Button_Clicked takes the Alipay branch.
    /// </summary>
    private bool WeChat;
    private bool YcAlipay;
    private bool Alipay = true;
    /// <summary>
    /// A single recognizer is shared by every tappable view, so Tap_Tapped must tell the views
    /// apart by comparing sender.
    /// </summary>
    TapGestureRecognizer tap = new TapGestureRecognizer();
    iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);
    iWX WXDependency = DependencyService.Get<iWX>(DependencyFetchTarget.GlobalInstance);

    /// 商品名称
    public string ProductName = string.Empty;
    /// 商品价格
    public double ProductPrice;
    /// <summary>
    /// Must be set before the page appears; OnAppearing shows it, and every payment path sends it
    /// as the order number.
    /// </summary>
    public string TradeID = string.Empty;
    public VipPay()
		{
			InitializeComponent();
      NavigationPage.SetHasNavigationBar(this, false);

      // The handler is attached once and then added to each view, so a new tappable view also
      // needs a new branch in Tap_Tapped, or its taps do nothing.
      tap.Tapped += Tap_Tapped;
      img_Close.GestureRecognizers.Add(tap);
      Stack_Wechat.GestureRecognizers.Add(tap);
      Stack_Alipay.GestureRecognizers.Add(tap);
      Stack_Ycalipy.GestureRecognizers.Add(tap);
      lbl_ForgotPassword.GestureRecognizers.Add(tap);
      lbl_colse.GestureRecognizers.Add(tap);
    }

    /// <summary>
    /// 单击事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Tap_Tapped(object sender, EventArgs e)
    {
      if (sender.Equals(img_Close))//返回按钮
      {
        ViewHelper.ClosePage();
      }
      else if (sender.Equals(Stack_Alipay))
      {
        // The selected option gets the accent colour and the others get grey, so the icon colours
        // always match the flags set below.
        img_Alipay.TextColor = Color.FromHex("#9e4e46");
        img_Wechat.TextColor = Color.FromHex("#e4e4e4");
        img_Ycalipy.TextColor = Color.FromHex("#e4e4e4");
        Alipay = true;
        WeChat = false;
        YcAlipay = false;
      }
      else if (sender.Equals(Stack_Wechat))
      {
        img_Alipay.TextColor = Color.FromHex("#e4e4e4");
        img_Wechat.TextColor = Color.FromHex("#9e4e46");
        img_Ycalipy.TextColor = Color.FromHex("#e4e4e4");
        Alipay = false;
        WeChat = true;
        YcAlipay = false;
      }
      else if (sender.Equals(Stack_Ycalipy))
      {
        img_Alipay.TextColor = Color.FromHex("#e4e4e4");
        img_Wechat.TextColor = Color.FromHex("#e4e4e4");
        img_Ycalipy.TextColor = Color.FromHex("#9e4e46");
        Alipay = false;
        WeChat = false;
        YcAlipay = true;
      }
      else if (sender.Equals(lbl_ForgotPassword))
      {

        // The user is sent to bind a mobile number if none is stored yet; otherwise they go to the
        // page that changes the bound number. Both pages are told they were opened to change the
        // payment password.
        if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
        {
          ViewHelper.OpenPage(new BindingMobilePage()
          {
            Type = "修改支付密码"
          }, false, false);
        }
        else
        {
          ViewHelper.OpenPage(new UpdataBindingMobilePage()
          {
            Type = "修改支付密码"
          }, false, false);
        }

      }
      else if (sender.Equals(lbl_colse))//取消按钮
      {
        // The password panel is hidden before the page closes, so it is not left showing.
        Stack_Blank.IsVisible = false;
        Stack_YcAlipay.IsVisible = false;
        ViewHelper.ClosePage();
      }

    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      lbl_orderNumber.Text = TradeID;
      // The "0.00" format always shows two decimals, e.g. 5 shows as 5.00.
      lbl_orderMeoney.Text = ProductPrice.ToString("0.00");

      // This Label is never added to the page; it only carries screen-scaled numbers as the
      // binding context. For example, a screen 360 wide gives WidthRequest 360 × 0.378 = 136.08.
      var bindCtx = new Label();
      bindCtx.RotationX = App.ScreenWidth * 0.694;
      bindCtx.RotationY = App.ScreenHeight * 0.344;
      bindCtx.AnchorX = App.ScreenWidth * 0.16;
      bindCtx.WidthRequest = App.ScreenWidth * 0.378;
      this.BindingContext = bindCtx;
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
      if (Alipay)
      {
        string subject = "DT" + TradeID;
        var PayPage = new PayPage();
        PayPage.Type = "ye";
        PayPage.OrderNumber = TradeID;
        // The total is added with the default double ToString, not the "0.00" format, so 5 is sent
        // as 5. The subject is the trade ID with a DT prefix.
        PayPage.url = Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no=" + TradeID + "&total_fee=" + ProductPrice;
        ViewHelper.OpenPage(PayPage, false, false);
        // This page is removed after PayPage opens, so going back skips this page.
        ViewHelper.RemovePage(this);
      }
      else if (WeChat)
      {

        WxPlay(TradeID);

      }
      else if (YcAlipay)
      {
        Stack_Blank.IsVisible = true;
        // The password panel is only shown here; the payment itself is sent from Btn_True_clicked.
        Stack_YcAlipay.IsVisible = true;
      }

    }
    /// <summary>
    /// 微信支付
    /// </summary>
    private void WxPlay(string OrderNo)
    {
      string nonceStr = Common.GenerateRandomNumber(32);
      string url_notify = Common.appDomain + "wxpay/WeiXinNotifyUrl.aspx";
      string outKey = "YOUR_WXPAY_API_KEY";
      // The amount is converted to the smallest currency unit, e.g. 12.34 gives 1234.
      // Convert.ToInt32 rounds, so floating-point error such as 1233.9999 still gives 1234.
      int intpice = Convert.ToInt32(ProductPrice * 100);//微信支付单位是分.      
      //微信统一下单接口.
      Dictionary<string, string> dic = new Dictionary<string, string>();
      dic.Add("appid", "YOUR_WECHAT_APP_ID");
      dic.Add("mch_id", "YOUR_MCH_ID");
      dic.Add("nonce_str", nonceStr);
      dic.Add("body", "示例网店");
      dic.Add("out_trade_no", OrderNo);
      dic.Add("total_fee", intpice.ToString());
      dic.Add("spbill_create_ip", "127.0.0.1");
      dic.Add("notify_url", url_notify);
      dic.Add("trade_type", "APP");
      // The first signature covers the same nine fields that go into the XML below, so any field
      // changed in one place must also change in the other.
      string signcontent = Common.GetSignContent(dic);
      iCryptProvider Dependency = DependencyService.Get<iCryptProvider>(DependencyFetchTarget.GlobalInstance);
      string signSting = Dependency.GetMD5(signcontent + "&key=" + outKey).ToUpper();
      //将参数格式化为xml.
      string xmlStr = "<xml>" + "<appid>YOUR_WECHAT_APP_ID</appid>"
       + "<mch_id>YOUR_MCH_ID</mch_id>"
       + "<nonce_str>" + nonceStr + "</nonce_str>"
       + "<sign>" + signSting + "</sign>"
       + "<body>示例网店</body>"
       + "<out_trade_no>" + OrderNo + "</out_trade_no> "
       + "<total_fee>" + intpice.ToString() + "</total_fee>"
       + "<spbill_create_ip>127.0.0.1</spbill_create_ip>"
       + "<notify_url>" + url_notify + "</notify_url>"
       + "<trade_type>APP</trade_type>"
       + "</xml>";
      // The continuation runs off the UI thread, so every HUD call inside it goes through
      // BeginInvokeOnMainThread.
      NetHelper.Unifiedorder(xmlStr, "https://api.mch.weixin.qq.com/pay/unifiedorder").ContinueWith((t) =>
      {
        if (t.Exception != null)
        {
          Device.BeginInvokeOnMainThread(() =>
          {
            ihud.Show_Error("统一下单失败:" + t.Exception.Message);
          });
          return;
        }
        if (t.Status == TaskStatus.RanToCompletion)
        {
          //解析下单结果
          System.Xml.Linq.XDocument resultdocument = System.Xml.Linq.XDocument.Parse(t.Result);
          System.Xml.Linq.XElement prepayElement = resultdocument.Element("xml").Element("prepay_id");
          // A reply with no prepay_id means the order was not created; the method stops here and
          // never calls WXPay.
          if (prepayElement == null)
          {
            Device.BeginInvokeOnMainThread(() =>
            {
              ihud.Show_Error("统一下单失败");
            });
            return;
          }
          string prepay_id = prepayElement.Value;
          //再次签名
          nonceStr = resultdocument.Element("xml").Element("nonce_str").Value;
          string pkg = "Sign=WXPay";
          string timestamp = Common.getTimestamp();
          Dictionary<string, string> paramDict = new Dictionary<string, string>();
          paramDict.Add("appid", "YOUR_WECHAT_APP_ID");
          paramDict.Add("partnerid", "YOUR_MCH_ID");
          paramDict.Add("prepayid", prepay_id);
          paramDict.Add("noncestr", nonceStr);
          paramDict.Add("timestamp", timestamp);
          paramDict.Add("package", pkg);
          string signContent = Common.GetSignContent(paramDict);
          string sign = Dependency.GetMD5(signContent + "&key=" + outKey).ToUpper();
          //调起支付
          LoginClass.payOrderNo = OrderNo;
          LoginClass.payOrderPrice = ProductPrice.ToString();
          LoginClass.JumpRemvPage = this;
          WXDependency.WXPay(prepay_id, nonceStr, sign, timestamp);
        }
      });

    }

    private void Btn_True_clicked(object sender, EventArgs e)
    {
      var tbPayPwd = ety_Pwd.Text;

      // A whitespace-only password counts as empty, and no request is sent.
      if (!string.IsNullOrWhiteSpace(tbPayPwd))
      {
        AsyncMsg empl;
        var path = Common.appDomain + "order/BuyAdvancePayment/";
        empl = new AsyncMsg();
        // The reply handler runs when GetStringByUrl completes. Any exception in parsing or in
        // these branches is caught and dropped, so the user then sees no message.
        empl.Completion += async (tage, ee) =>
        {
          try
          {
            var jobj = NetHelper.LoadTryTwo(tage.ToString());
            var Resultsss = tage.ToString();
            if (jobj["result"].ToString().ToLower().Equals("error"))
            {
              Device.BeginInvokeOnMainThread(() =>
              {
                ihud.Show_Toast("支付失败");
              });
            }
            // Any result of 1 or more, apart from 400, counts as success. The user info is
            // refreshed first; then the VIP shop list opens and this page is removed.
            if (Convert.ToInt32(jobj["result"].ToString()) >= 1 && !jobj["result"].ToString().Equals("400"))
            {
              await Common.SaveUserInfo(LoginClass.Login_MemLoginID);
              Device.BeginInvokeOnMainThread(() =>
              {
                ViewHelper.OpenPage(new VIPShopList(), false, false);
                ViewHelper.RemovePage(this);
              });
            }
            else if (jobj["result"].ToString().Equals("-1"))
            {
              Device.BeginInvokeOnMainThread(() =>
              {
                ihud.Show_Toast("密码错误");
              });
            }
            else if (jobj["result"].ToString().Equals("-2"))
            {
              Device.BeginInvokeOnMainThread(() =>
              {
                ihud.Show_Toast("账户余额不足");
              });
            }
            else if (jobj["result"].ToString().Equals("400"))
            {
              Device.BeginInvokeOnMainThread(() =>
              {
                ihud.Show_Toast("支付异常");
              });
            }
            else if (jobj["result"].ToString().Equals("-3"))
            {
              Device.BeginInvokeOnMainThread(() =>
              {
                ihud.Show_Toast("支付失败");
              });
            }

          }
          catch (Exception)
          {
          }
        };
        // The member ID goes into the URL path and the password into the query. Only the password
        // is escaped.
        var Values = LoginClass.Login_MemLoginID + "?PayPwd=" + Uri.EscapeDataString(tbPayPwd) + "&OrderNumber=" + TradeID;
        NetHelper.GetStringByUrl(path + Values, empl);
      }
      else
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          ihud.Show_Toast("支付密码不能为空。");
        });
      }
    }
  }
}
