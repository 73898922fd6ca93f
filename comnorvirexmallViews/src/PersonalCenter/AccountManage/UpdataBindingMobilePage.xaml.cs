/*
 * Checks the logged-in user's bound mobile number by SMS code before opening a follow-up page. The
 * get-code button first calls imms/checkmobile with a key built from the server time. A "0" result
 * swaps the button for a 120-second countdown. Submit sends the typed code with the stored mobile
 * number to imms/CheckCode; on "PASS" it opens the page that matches Type and removes itself,
 * otherwise it shows an error. Network replies arrive through AsyncMsg Completion callbacks, so
 * all UI updates are posted with Device.BeginInvokeOnMainThread.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.AccountManage
{
    public partial class UpdataBindingMobilePage : ContentPage
    {
        /// <summary>
        /// Shows the error popups and toasts used throughout the page.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// OnAppearing assigns a new value here directly, which skips the change notification that
        /// the randomCode property raises.
        /// </summary>
        public string _randomCode = string.Empty;
        /// <summary>
        /// Public, so a caller may set it before the page appears; OnAppearing copies it into the
        /// title and button text, and Btn_Submit_Clicked uses it to choose the next page.
        /// </summary>
        public string Type = "修改绑定手机";
        public UpdataBindingMobilePage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            // One recognizer is attached only to the close image, and Tgr_Tapped still checks the
            // sender.
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btnGetCode.Clicked += BtnGetCode_Clicked;
            btn_Submit.Clicked += Btn_Submit_Clicked;
            ety_SMS.Focused += Ety_SMS_Focused;
        }
        public string randomCode
        {
            get { return _randomCode; }
            set
            {
                _randomCode = value;
                OnPropertyChanged("randomCode");
            }
        }
        /// <summary>
        /// When the code entry gains focus, its label moves up 28 units and shrinks to 80% over 800
        /// ms, and the underline turns darker, like a floating label.
        /// </summary>
        void Ety_SMS_Focused(object sender, FocusEventArgs e)
        {
            lbl_SMS.TranslateTo(0, -28, 800, Easing.SpringIn);
            lbl_SMS.ScaleTo(0.8, 800, Easing.CubicOut);
            lbl_SMSLine.BackgroundColor = Color.FromHex("#666666");
        }

        void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(ety_SMS.Text))
            {
                // The request uses LoginClass.Login_Mobile, not any typed number, and trims the
                // entered code.
                var code = Common.appDomain + "imms/CheckCode/?mobile=" + LoginClass.Login_Mobile + "&code=" + ety_SMS.Text.Trim();

                AsyncMsg a = new AsyncMsg();
                a.Completion += delegate (object senders, string ee)
                {
                    var responseObj = NetHelper.LoadTryTwo(senders.ToString());
                    // The result is upper-cased before the comparison, so "pass" and "Pass" also
                    // succeed.
                    if (!string.IsNullOrEmpty(responseObj.ToString()) && responseObj["result"].ToString().ToUpper() == "PASS")
                    {
                        // "修改登录密码" leads to ReLoginPassPage, "修改支付密码" to RePayPassPage, and any
                        // other Type, including the default, to BindingMobilePage.
                        if (Type.Equals("修改登录密码"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new ReLoginPassPage(), false, false);
                                // This page is removed only after the next page has been opened,
                                // inside the same main-thread call.
                                ViewHelper.RemovePage(this);
                            });
                        }
                        else if (Type.Equals("修改支付密码"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new RePayPassPage(), false, false);
                                ViewHelper.RemovePage(this);
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new BindingMobilePage(), false, false);
                                ViewHelper.RemovePage(this);
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("对不起，您输入的短信验证码有误，请重新输入！");
                            // Re-enables submit so the user can try another code.
                            btn_Submit.IsEnabled = true;
                        });
                    }
                };
                NetHelper.GetStringByUrl(code, a);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入验证码！");
                });
            }
        }

        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lbl_Title.Text = Type;
            btn_Submit.Text = Type;
            // A new code is made each time the page appears, so returning to the page replaces the
            // old one.
            _randomCode = Common.CreateRandomCode(4);
            lbl_Mobile.Text = "已绑定手机：" + LoginClass.Login_Mobile;
        }

        void BtnGetCode_Clicked(object sender, EventArgs e)
        {
            // This reads the label text that OnAppearing fills, while the request itself sends
            // Login_Mobile.
            if (!string.IsNullOrWhiteSpace(lbl_Mobile.Text))
            {
                AsyncMsg a = new AsyncMsg();
                var time = loadServerTime();
                // The key is Common.GetID applied to the string that loadServerTime returns.
                var validateUrl = Common.appDomain + "imms/checkmobile/?Mobile=" + LoginClass.Login_Mobile + "&key=" + Common.GetID(time);
                a.Completion += delegate (object senders, string ee)
                {
                    var responseObj = NetHelper.LoadTryTwo(senders.ToString());
                    if (!string.IsNullOrEmpty(responseObj.ToString()) && responseObj["result"].ToString() == "0")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btnGetCode.IsVisible = false;
                            CountDown.IsVisible = true;
                            GetVerifyCode();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("连接短信接口失败！");
                        });
                    }
                };
                NetHelper.GetStringByUrl(validateUrl, a);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入欲绑定的手机号码！");
                });
            }
        }

        /// <summary>
        /// Counts down once per second from 120. After 119 ticks, seconds is 1: the countdown hides
        /// and the get-code button returns. One more tick reaches 0, and returning false stops the
        /// timer.
        /// </summary>
        void GetVerifyCode()
        {
            float initialSeconds = 120;
            CountDown.Text = initialSeconds.ToString() + "s后重新获取";
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                float seconds = initialSeconds - 1;
                CountDown.Text = seconds.ToString() + "s后重新获取";
                initialSeconds = seconds;
                if (seconds == 1)
                {
                    CountDown.IsVisible = false;
                    btnGetCode.IsVisible = true;
                }
                return seconds > 0;
            });

        }

        /// <summary>
        /// Requests imms/DateTime/. The completion callback copies the reply's "Data" field into
        /// the local Data, and the method returns Data after GetStringByUrl is called.
        /// </summary>
        private string loadServerTime()
        {
            string Data = string.Empty;
            AsyncMsg msge = new AsyncMsg();
            var API = Common.appDomain + "imms/DateTime/";
            msge.Completion += delegate (object senders, string ee)
            {
                var responseObj = NetHelper.LoadTryTwo(senders.ToString());
                Data = responseObj["Data"].ToString();
            };
            NetHelper.GetStringByUrl(API, msge);
            return Data;
        }
    }
}
