/*
 * Lets a signed-in member set a new payment password. Two entries are checked on the device, and
 * then the value is sent with the member's login ID through NetHelper.GetStringByUrl. The AsyncMsg
 * Completion handler reads the JSON "return" code: "200" shows success and closes the page, and
 * other codes show an error through the iHUD service. Unlike the login password change, success
 * leaves the login state untouched. The focus handlers animate a floating label over each entry,
 * and leaving the page dismisses any HUD.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PersonalCenter.AccountManage
{
    public partial class RePayPassPage : ContentPage
    {
        /// <summary>
        /// The HUD service is resolved once per page and shows every message; OnDisappearing
        /// dismisses it.
        /// </summary>
        private iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// This tap recognizer is attached only to img_Close, so the close image can close the
        /// page.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
		public RePayPassPage()
		{
			InitializeComponent ();
            // The extra 35 top and 15 bottom padding is used only when Common.IsIphoneX() returns
            // true.
            if (Common.IsIphoneX()){
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this,false);
            this.btn_Submit.Clicked += Btn_Submit_Clicked;
            this.tgr.Tapped += Tgr_Tapped;
            this.img_Close.GestureRecognizers.Add(this.tgr);
            // These handlers keep Pass in their names but are wired to the payment entries
            // ety_NewPay and ety_NewPay1.
            this.ety_NewPay.Focused += Ety_NewPass_Focused;
            this.ety_NewPay1.Focused += Ety_NewPass1_Focused;
		}

        /// <summary>
        /// The first entry's label returns to rest (offset 0, scale 1, light underline) only while
        /// that entry is empty. The confirmation label then rises 28 units and scales to 0.8 over
        /// 800 ms, with a darker underline.
        /// </summary>
        void Ety_NewPass1_Focused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.ety_NewPay.Text)){
                this.lbl_NewPay.TranslateTo(0, 0, 800, Easing.SpringIn);
                this.lbl_NewPay.ScaleTo(1, 800, Easing.CubicOut);
                this.lbl_NewPayLine.BackgroundColor = Color.FromHex("#cccccc");
            }
            this.lbl_NewPay1.TranslateTo(0, -28, 800, Easing.SpringIn);
            this.lbl_NewPay1.ScaleTo(0.8, 800, Easing.CubicOut);
            this.lbl_NewPay1Line.BackgroundColor = Color.FromHex("#666666");
        }

        /// <summary>
        /// This is the same animation as Ety_NewPass1_Focused, with the two payment entries
        /// swapped.
        /// </summary>
        void Ety_NewPass_Focused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.ety_NewPay1.Text)){
                this.lbl_NewPay1.TranslateTo(0, 0, 800, Easing.SpringIn);
                this.lbl_NewPay1.ScaleTo(1, 800, Easing.CubicOut);
                this.lbl_NewPay1Line.BackgroundColor = Color.FromHex("#cccccc");
            }
            this.lbl_NewPay.TranslateTo(0, -28, 800, Easing.SpringIn);
            this.lbl_NewPay.ScaleTo(0.8, 800, Easing.CubicOut);
            this.lbl_NewPayLine.BackgroundColor = Color.FromHex("#666666");
        }

        /// <summary>
        /// The checks run in order: both fields are non-empty, the first matches 6 to 20 letters,
        /// digits or underscores, and it equals the confirmation. The first check that fails shows
        /// its own error and stops, so no request is sent. Example: "pay_2024" confirmed as
        /// "pay_2024" passes all three checks.
        /// </summary>
        void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            string pattern = "^[a-zA-Z0-9_]{6,20}$";
            // Null Text becomes an empty string before Trim, so an untouched entry counts as
            // empty.
            string pass = (this.ety_NewPay.Text ?? string.Empty).Trim();
            string pass1 = (this.ety_NewPay1.Text ?? string.Empty).Trim();
            if (!string.IsNullOrWhiteSpace(pass) && !string.IsNullOrWhiteSpace(pass1)){
                if (Regex.IsMatch(pass,pattern)){
                    if (pass.Equals(pass1)){
                        AsyncMsg asyn = new AsyncMsg();
                        // The pattern restricts the value to letters, digits and underscore before
                        // it is added to the query string.
                        string url = Common.appDomain + "updatepaypwd/?MemLoginID=" + LoginClass.Login_MemLoginID + "&PayPwd=" + pass;
						// The handler is attached before the request starts. senders holds the
						// response text, which LoadTryTwo turns into a JObject.
						asyn.Completion += (senders, ee) => {
							JObject json = NetHelper.LoadTryTwo(senders.ToString());
                            if (!string.IsNullOrEmpty(json.ToString()) && json["return"].ToString() == "200")
							{
                                // Success only closes this page; no cached login data is cleared.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success("修改支付密码成功！");
                                    ViewHelper.ClosePage();
                                });
							}
                            else if (json["return"].ToString() == "404")
							{
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("修改支付密码失败！");
                                });
							}
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("修改支付密码接口异常！");
                                });
                            }
						};
						NetHelper.GetStringByUrl(url, asyn);
                    }
                    else{
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("输入密码不一致");
                        });
                    }
                }
                else{
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("密码格式错误，有6-20位字母、数字和下划线组成");
                    });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("输入密码不能为空");
                });
            }
        }

        /// <summary>
        /// The title label is set on each appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.lbl_Title.Text = "修改支付密码";
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Any HUD message still shown is dismissed on the main thread when the page leaves.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        void Tgr_Tapped(object sender, EventArgs e)
        {
            // Only img_Close carries this recognizer, so the check matches taps on the close
            // image.
            if (sender.Equals(this.img_Close)){
                ViewHelper.ClosePage();
            }
        }

	}
}
