/*
 * Lets a logged-in member add a subordinate distribution member by mobile number, guarded by a
 * locally generated four-character picture code and an SMS code. When the page appears it fills
 * randomCode and shows it in lbl_RandomCode, and tapping that label makes a new one. Both the
 * get-code and submit handlers compare the typed picture code against that shared randomCode
 * before calling a server endpoint. A "success" from account/iswdstor swaps the get-code button
 * for a countdown. The submit path sends mobile and SMS code to account/addmember and maps each
 * result string to a toast. The focus handlers only animate the floating field labels.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.DistributionManage
{
    public partial class AddDistributionPage : ContentPage
    {
        /// <summary>
        /// 图片验证码
        /// </summary>
        public string randomCode
        { 
            get 
            {
                return _randomCode;
            }
            set
            {
                _randomCode = value;
                // Raises change notification so bindings see a new code. OnAppearing writes
                // _randomCode directly instead, which skips the notification, so it sets the label
                // text itself.
                OnPropertyChanged("randomCode");
            }
        }

        /// <summary>
        /// 点击控件
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Resolved once, when the page is built; every toast, success and error message on this
        /// page goes through this instance.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// 图片验证码
        /// </summary>
        public string _randomCode = string.Empty;
        /// <summary>
        /// 构造函数
        /// </summary>
        public AddDistributionPage()
        {
            InitializeComponent();
            // The navigation bar is hidden, so img_Close, wired to the shared tap recognizer
            // below, is the page's own way out.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            //添加事件
            tap.Tapped += Tap_Tapped;
            //注册点击图标关闭
            img_Close.GestureRecognizers.Add(tap);
            // One recognizer instance serves both the close image and the code label; Tap_Tapped
            // tells them apart by comparing the sender.
            lbl_RandomCode.GestureRecognizers.Add(tap);
            //输入监听事件
            ety_Mobile.Focused += Ety_Mobile_Focused;
            ety_SMS.Focused += Ety_SMS_Focused;
            // Each focus handler floats its own label and returns the other labels to rest only
            // when their entries are blank, so filled fields keep their raised label.
            ety_VerifyCode.Focused += Ety_VerifyCode_Focused;
            //添加短信验证码点击事件
            btnGetCode.Clicked += BtnGetCode_Clicked1Async;
        }

        /// <summary>
        /// Checks run in order (mobile present, picture code present, picture code matches), and
        /// the first failure shows its toast and stops. A request is sent only when all three pass.
        /// </summary>
        private void BtnGetCode_Clicked1Async(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ety_Mobile.Text))
            { 
                if(!string.IsNullOrWhiteSpace(ety_VerifyCode.Text))
                {
                    // Case-insensitive match after trimming the input only: a stored "aB3k"
                    // accepts a typed " AB3K " but rejects "aB3 k".
                    if(ety_VerifyCode.Text.Trim().ToLower().Equals(randomCode.ToLower()))
                    {
                        AsyncMsg msg = new AsyncMsg();
                        string memLoginID = LoginClass.Login_MemLoginID;
                        // Sends the logged-in member's ID in the path and the trimmed mobile as a
                        // query value.
                        string url = Common.appDomain + "account/iswdstor/" + memLoginID + "?mobile=" + ety_Mobile.Text.Trim();
                        //发送绑定验证请求
                        msg.Completion += (senders, ee) =>
                        {
                            // All result handling runs on the main thread, because it changes
                            // button and countdown visibility and shows toasts.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                JObject jobj = NetHelper.LoadTryTwo(senders.ToString());
                                // Only "success" starts the countdown. The other recognised codes
                                // each map to one toast, and any result string not listed here
                                // produces no feedback at all.
                                if (!string.IsNullOrEmpty(jobj.ToString()) && jobj["result"].ToString() == "success")
                                {
                                    btnGetCode.IsVisible = false;
                                    CountDown.IsVisible = true;
                                    GetVerifyCode();
                                }
                                else if (jobj["result"].ToString() == "fail")
                                {
                                    ihud.Show_Toast("验证码发送失败");
                                }
                                else if (jobj["result"].ToString() == "isyousalf")
                                {
                                    ihud.Show_Toast("抱歉，下级分销商不能是自己哦");
                                }
                                else if (jobj["result"].ToString() == "isbieren")
                                {
                                    ihud.Show_Toast("对不起，他已经是别人的下级会员了");
                                }
                                else if (jobj["result"].ToString() == "isnomember")
                                {
                                    ihud.Show_Toast("还不是商城会员哦");
                                }
                                else if (jobj["result"].ToString() == "error")
                                {
                                    ihud.Show_Toast("短信异常");
                                }
                            });
                        };
                        // The request starts only after the Completion handler is attached, so the
                        // response always has a subscriber.
                        NetHelper.GetStringByUrl(url, msg);
                    }
                    else
                    {
                        ihud.Show_Toast("图片验证码输入错误");
                    }
                }
                else
                {
                    ihud.Show_Toast("请先输入图片验证码");
                }
            }
            else
            {
                ihud.Show_Toast("请输入下级分销会员手机号码");
            }
        }

        private void Ety_VerifyCode_Focused(object sender, FocusEventArgs e)
        {
            //如果手机号码为空
            if (string.IsNullOrWhiteSpace(ety_Mobile.Text))
            {
                // Returns the mobile label to its resting place (no offset, full scale) and greys
                // its underline, because the field is empty.
                lbl_Mobile.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_Mobile.ScaleTo(1, 800, Easing.CubicOut);
                lbl_MobileLine.BackgroundColor = Color.FromHex("#cccccc");
            }
            //如果短信验证码为空
            if (string.IsNullOrWhiteSpace(ety_SMS.Text))
            {
                lbl_SMS.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_SMS.ScaleTo(1, 800, Easing.CubicOut);
                lbl_SMSLine.BackgroundColor = Color.FromHex("#cccccc");
            }
            //动画-将标签移开
            lbl_VerifyCode.TranslateTo(0, -28, 800, Easing.SpringIn);
            // The focused field's label moves up 28 units and shrinks to 0.8 over 800 ms. The
            // calls are not awaited, so the move, scale and colour change happen together.
            lbl_VerifyCode.ScaleTo(0.8, 800, Easing.CubicOut);
            lbl_VerifyCodeLine.BackgroundColor = Color.FromHex("#666666");
        }

        private void Ety_SMS_Focused(object sender, FocusEventArgs e)
        {
            //如果手机号码为空
            if (string.IsNullOrWhiteSpace(ety_Mobile.Text))
            {
                lbl_Mobile.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_Mobile.ScaleTo(1, 800, Easing.CubicOut);
                lbl_MobileLine.BackgroundColor = Color.FromHex("#cccccc");
            }
            //如果图片验证码为空
            if (string.IsNullOrWhiteSpace(ety_VerifyCode.Text))
            {
                lbl_VerifyCode.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_VerifyCode.ScaleTo(1, 800, Easing.CubicOut);
                lbl_VerifyCodeLine.BackgroundColor = Color.FromHex("#cccccc");
            }
            //动画-将标签移开
            lbl_SMS.TranslateTo(0, -28, 800, Easing.SpringIn);
            lbl_SMS.ScaleTo(0.8, 800, Easing.CubicOut);
            lbl_SMSLine.BackgroundColor = Color.FromHex("#666666");
        }

        private void Ety_Mobile_Focused(object sender, FocusEventArgs e)
        {
            //如果短信验证码为空
            if (string.IsNullOrWhiteSpace(ety_SMS.Text))
            {
                lbl_SMS.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_SMS.ScaleTo(1, 800, Easing.CubicOut);
                lbl_SMSLine.BackgroundColor = Color.FromHex("#cccccc");
            }
            //如果图片验证码为空
            if (string.IsNullOrWhiteSpace(ety_VerifyCode.Text))
            {
                lbl_VerifyCode.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_VerifyCode.ScaleTo(1, 800, Easing.CubicOut);
                lbl_VerifyCodeLine.BackgroundColor = Color.FromHex("#cccccc");
            }
            //动画-将标签移开
            lbl_Mobile.TranslateTo(0, -28, 800, Easing.SpringIn);
            lbl_Mobile.ScaleTo(0.8, 800, Easing.CubicOut);
            lbl_MobileLine.BackgroundColor = Color.FromHex("#666666");
        }

        /// <summary>
        /// Another get-code flow that checks only the mobile (no picture code) against
        /// imms/checkmobile, where a result of "0" counts as success.
        /// </summary>
        private void BtnGetCode_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ety_Mobile.Text))
            {
                AsyncMsg msg = new AsyncMsg();
                string url = Common.appDomain + "imms/checkmobile/?Mobile=" + ety_Mobile.Text.Trim() + "&key=0";
                //发送绑定验证请求
                msg.Completion += (senders, ee) =>
                {
                    JObject jobj = NetHelper.LoadTryTwo(senders.ToString());
                    // On "0" the countdown starts and the return skips the error below. Any other
                    // result, including an unlisted one, shows the connection error.
                    if(!string.IsNullOrEmpty(jobj.ToString()) && jobj["result"].ToString() == "0")
                    {
                        btnGetCode.IsVisible = false;
                        CountDown.IsVisible = true;
                        GetVerifyCode();
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("连接短信接口失败！");
                    });
                };
                NetHelper.GetStringByUrl(url, msg);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入需要绑定的手机号码！");
                });
            }
        }

        private void GetVerifyCode()
        {           
            // Counter local to this call, captured by the timer callback. Every call starts its
            // own independent countdown.
            float initialSeconds = 120;//倒计时120s
            CountDown.Text = initialSeconds + "s后重新获取";
            // Ticks once per second. With a start of 120, the first tick shows "119s后重新获取". On the
            // tick that reaches 1 the button comes back and the countdown hides. The next tick
            // reaches 0 and returns false, which stops the timer.
            Device.StartTimer(TimeSpan.FromSeconds(1.0), () =>
            {
                initialSeconds = initialSeconds - 1;
                CountDown.Text = initialSeconds + "s后重新获取";
                if (initialSeconds == 1)
                {
                    CountDown.IsVisible = false;
                    btnGetCode.IsVisible = true;
                }
                return initialSeconds > 0;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs each time the page appears, so coming back to it always shows a fresh picture
            // code.
            _randomCode = Common.CreateRandomCode(4);
            lbl_RandomCode.Text = randomCode;
        }

        private void Tap_Tapped(object sender, EventArgs e)
        {
            // The two checks are independent ifs, but a sender can match only one of the two
            // controls.
            if(sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            //刷新验证码        
            if(sender.Equals(lbl_RandomCode))
            {
                // Goes through the property, so listeners are notified, and then sets the label
                // text to match.
                randomCode = Common.CreateRandomCode(4);
                lbl_RandomCode.Text = randomCode;
            }
        }

        /// <summary>
        /// Repeats the mobile and picture-code checks from the get-code handler, then also requires
        /// a non-blank SMS code before sending the add request.
        /// </summary>
        private void btn_Submit_Clicked(object sender, EventArgs e)
        {
            if(!string.IsNullOrWhiteSpace(ety_Mobile.Text))
            {
                if (!string.IsNullOrWhiteSpace(ety_VerifyCode.Text))
                {
                    if (ety_VerifyCode.Text.Trim().ToLower().Equals(randomCode.ToLower()))
                    {
                        string memLoginID = LoginClass.Login_MemLoginID;
                        string mobile = ety_Mobile.Text.Trim();
                        // The null-conditional avoids a throw when the SMS entry was never typed
                        // in. The value is used only after the blank check below passes.
                        string key = ety_SMS.Text?.Trim();
                        if (!string.IsNullOrWhiteSpace(ety_SMS.Text))
                        {
                            AsyncMsg msg = new AsyncMsg();
                            // The SMS code travels as the key query value together with the member
                            // ID and the trimmed mobile.
                            string url = Common.appDomain + "account/addmember/" + memLoginID + "?mobile=" + mobile + "&key=" + key;
                            //发送绑定验证请求
                            msg.Completion += (senders, ee) =>
                            {
                                JObject jobj = NetHelper.LoadTryTwo(senders.ToString());
                                // This endpoint uses different result strings from iswdstor for
                                // similar cases: "equer" for self, "exit" for already bound,
                                // "null" for non-member, and "codeerroe" for a wrong SMS code.
                                // Unknown results stay silent.
                                if (!string.IsNullOrEmpty(jobj.ToString()) && jobj["result"].ToString() == "success")
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // On success a message is shown and the page closes, on
                                        // the main thread.
                                        ihud.Show_Success("添加成功");
                                        ViewHelper.ClosePage();
                                    });
                                }
                                else if (jobj["result"].ToString() == "fail")
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("添加失败");
                                    });
                                }
                                else if (jobj["result"].ToString() == "equer")
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("抱歉，下级分销商不能是自己哦");
                                    });
                                }
                                else if (jobj["result"].ToString() == "exit")
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("对不起，他已经是别人的下级会员了");
                                    });
                                }
                                else if (jobj["result"].ToString() == "null")
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("还不是商城会员哦");
                                    });
                                }
                                else if (jobj["result"].ToString() == "error")
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("添加异常");
                                    });
                                }
                                else if (jobj["result"].ToString() == "codeerroe")
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("验证码输入错误，请重新输入");
                                    });
                                }
                            };
                            NetHelper.GetStringByUrl(url, msg);
                        }
                        else
                        {
                            // Reached only after the mobile and picture-code checks pass, so the
                            // user corrects one field at a time.
                            ihud.Show_Toast("短信验证码不能为空");
                        }
                    }
                    else
                    {
                        ihud.Show_Toast("图片验证码输入错误");
                    }
                }
                else
                {
                    ihud.Show_Toast("请先输入图片验证码");
                }
            }
            else
            {
                ihud.Show_Toast("请输入下级分销会员手机号码");
            }
        }
    }
}
