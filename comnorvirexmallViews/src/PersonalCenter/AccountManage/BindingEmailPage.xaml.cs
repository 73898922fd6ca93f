/*
 * Lets the logged-in member bind an email address to their account. The constructor wires the
 * submit button, the close image and the email entry's focus. On submit the input is checked as
 * non-blank and email-shaped, then posted with the member's login id to the "account/email"
 * endpoint through an AsyncMsg. Its Completion callback reads the response's "return" field: "200"
 * shows success and closes the page, "404" shows a binding failure, and any other value reports
 * that the call failed.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.AccountManage
{
    public partial class BindingEmailPage : ContentPage
    {
        /// <summary>
        /// One HUD instance serves every message on this page, and OnDisappearing dismisses
        /// whatever it is still showing.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Attached only to the close image.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public BindingEmailPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX()) //判断是否为iphoneX
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }

            // The navigation bar is hidden, so the close image is the in-page way back.
            NavigationPage.SetHasNavigationBar(this, false);
            btn_Submit.Clicked += Btn_Submit_Clicked;
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            ety_Email.Focused += Ety_Email_Focused;
        }

        private void Ety_Email_Focused(object sender, FocusEventArgs e)
        {
            // Floats the label up 28 units and shrinks it to 80% over 800 ms. No blur handler
            // exists, so the label stays raised after focus leaves.
            lbl_Email.TranslateTo(0, -28, 800, Easing.SpringIn);
            lbl_Email.ScaleTo(0.8, 800, Easing.CubicOut);
            lbl_EmailLine.BackgroundColor = Color.FromHex("#666666");
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            // The id is read from LoginClass at click time, before any validation.
            string _memloginid = LoginClass.Login_MemLoginID.ToString();
            // Blank or whitespace-only input only shows a toast and sends nothing.
            if (!string.IsNullOrWhiteSpace(ety_Email.Text))
            {
                string email = ety_Email.Text.Trim();
                if (Common.IsEmail(email))
                {
                    AsyncMsg am = new AsyncMsg();

                    string serviceUrl = Common.appDomain + "account/email";
                    am.Completion += (object senders, string ee) =>
                    {
                        // The response body comes in through the sender object's string form, and
                        // every resulting UI call is queued onto the main thread.
                        JObject jo = NetHelper.LoadTryTwo(senders.ToString());
                        // "return" is compared as text, so only the exact strings "200" and "404"
                        // get their own outcomes.
                        if (jo["return"].ToString() == "200")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("邮箱绑定成功！");
                                ViewHelper.ClosePage();
                            });
                        }
                        else if (jo["return"].ToString() == "404")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("邮箱绑定失败！");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("邮箱绑定接口调用失败！");
                            });
                        }
                    };

                    // The email is sent as entered, apart from trimming, URL-encoded so that a '+',
                    // '&' or '=' in it reaches the server as typed.
                    NetHelper.Post_FormData(serviceUrl, $"memloginid={_memloginid}&email={Uri.EscapeDataString(email)}", am);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("请填写正确的邮箱地址！");
                    });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入邮箱地址！");
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reset on every appearance, not just on the first.
            lbl_Title.Text = "邮箱绑定";
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
    }
}
