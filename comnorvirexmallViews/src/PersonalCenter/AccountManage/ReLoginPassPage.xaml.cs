/*
 * Lets a signed-in member set a new login password. Both entries are checked on the device, and
 * then the new value is sent with the member's login ID through NetHelper.GetStringByUrl. The
 * AsyncMsg Completion handler reads the JSON "return" code. On "200" it clears the cached login
 * state and saved credentials and returns to the root page; any other code shows an error through
 * the iHUD service. The focus handlers animate a floating label over each entry, and leaving the
 * page dismisses any HUD still shown.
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
    public partial class ReLoginPassPage : ContentPage
    {
        /// <summary>
        /// The HUD service is resolved once per page. It shows every success and error message here
        /// and is dismissed in OnDisappearing.
        /// </summary>
        private iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// This one tap recognizer is attached only to img_Close, so the close image acts as a
        /// button.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
		public ReLoginPassPage()
		{
			InitializeComponent ();
            // The extra 35 top and 15 bottom padding is applied only when Common.IsIphoneX()
            // returns true.
            if (Common.IsIphoneX()){
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            // The navigation bar is hidden; the page fills lbl_Title itself and offers img_Close
            // for leaving.
            NavigationPage.SetHasNavigationBar(this, false);
            this.btn_Submit.Clicked += Btn_Submit_Clicked;
            this.tgr.Tapped += Tgr_Tapped;
            this.img_Close.GestureRecognizers.Add(this.tgr);
            this.ety_NewPass.Focused += Ety_NewPass_Focused;
            this.ety_NewPass1.Focused += Ety_NewPass1_Focused;
		}

        /// <summary>
        /// The other entry's label drops back to rest (offset 0, scale 1, light underline) only if
        /// that entry is empty, so a filled field keeps its label raised. This entry's label then
        /// rises 28 units and shrinks to 0.8 over 800 ms, with a darker underline.
        /// </summary>
        void Ety_NewPass1_Focused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.ety_NewPass.Text)){
                this.lbl_NewPass.TranslateTo(0, 0, 800, Easing.SpringIn);
                this.lbl_NewPass.ScaleTo(1,800,Easing.CubicOut);
                this.lbl_NewPassLine.BackgroundColor = Color.FromHex("#cccccc");
            }
            this.lbl_NewPass1.TranslateTo(0, -28, 800, Easing.SpringIn);
            this.lbl_NewPass1.ScaleTo(0.8, 800, Easing.CubicOut);
            this.lbl_NewPass1Line.BackgroundColor = Color.FromHex("#666666");
        }

        /// <summary>
        /// This is the same animation as Ety_NewPass1_Focused, with the roles of the two entries
        /// swapped.
        /// </summary>
        void Ety_NewPass_Focused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.ety_NewPass1.Text)){
                this.lbl_NewPass1.TranslateTo(0, 0, 800, Easing.SpringIn);
                this.lbl_NewPass1.ScaleTo(1, 800, Easing.CubicOut);
                this.lbl_NewPass1Line.BackgroundColor = Color.FromHex("#cccccc");
            }
            this.lbl_NewPass.TranslateTo(0, -28, 800, Easing.SpringIn);
            this.lbl_NewPass.ScaleTo(0.8, 800, Easing.CubicOut);
            this.lbl_NewPassLine.BackgroundColor = Color.FromHex("#666666");
        }

        /// <summary>
        /// The checks run in order: both fields are non-empty after Trim, the first matches 6 to 20
        /// letters, digits or underscores, and it equals the confirmation. The first check that
        /// fails shows its own error and no request is sent. Example: "abc12" fails the length
        /// check, while "abc_123" confirmed as "abc_124" fails the equality check.
        /// </summary>
        void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            string pattern = "^[a-zA-Z0-9_]{6,20}$";
            // Null Text becomes an empty string, so Trim works on an entry that was never touched.
            string pass = (this.ety_NewPass.Text ?? string.Empty).Trim();
            string pass1 = (this.ety_NewPass1.Text ?? string.Empty).Trim();
            if (!string.IsNullOrWhiteSpace(pass) && !string.IsNullOrWhiteSpace(pass1)){
                // Only pass is tested against the pattern; pass1 is covered by the equality test
                // that follows.
                if (Regex.IsMatch(pass,pattern)){
                    if (pass.Equals(pass1)){
                        AsyncMsg asyn = new AsyncMsg();
                        // The pattern limits the password to letters, digits and underscore, so it
                        // is placed in the query string as is.
                        string url = Common.appDomain + "updateloginpwdnew/?MemLoginID=" + LoginClass.Login_MemLoginID + "&newPwd=" + pass;
                        // The handler is attached before GetStringByUrl starts the request.
                        // senders carries the response text, which LoadTryTwo turns into a
                        // JObject.
                        asyn.Completion += (senders, ee) => {
							JObject json = NetHelper.LoadTryTwo(senders.ToString());
							if (!string.IsNullOrEmpty(json.ToString()) && json["return"].ToString() == "200")
							{
                                // Clears the cached login flag, session Guid and saved account and
                                // password, so none of the old login stays stored.
                                LoginClass.Login_State = false;
                                LoginClass.Login_Guid = string.Empty;
                                Settings.loginAccount = "";
                                Settings.loginPassword = "";
                                // HUD and navigation calls from the completion handler are
                                // marshalled back to the main thread.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success("修改登录密码成功！");
                                    // This page is removed from the stack before PopToRootAsync
                                    // returns to the root page.
                                    ViewHelper.RemovePage(this);
                                    ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
                                });
							}
							else if (json["return"].ToString() == "404")
							{
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("修改登录密码失败！");
                                });
							}
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("修改登录密码接口异常！");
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
            else{
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("输入密码不能为空");
                });
            }
        }

        /// <summary>
        /// The title label is filled each time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.lbl_Title.Text = "修改登录密码";
        }

        void Tgr_Tapped(object sender, EventArgs e)
        {
            // The recognizer sits only on img_Close, so this check passes for taps on the close
            // image.
            if (sender.Equals(this.img_Close)){
                ViewHelper.ClosePage();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismissing on the main thread clears any HUD left from a submit once the page is
            // gone.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
	}
}
