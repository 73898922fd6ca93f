/*
 * Runs the second step of password recovery: the user enters the SMS code and the new password
 * twice, and the page checks the code and then updates the password on the server. It needs
 * OwnerPage set beforehand, because the mobile number and login id come from RetrievePwdPage's
 * properties. A 120-second countdown starts as soon as the page is built and again after each
 * successful resend, swapping the resend button for a countdown label. Submitting chains two GET
 * requests, code check then password update, guarded by isReg as in the first step; on success the
 * page is replaced by LoginPage.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    public partial class RetrievePwdVerifyPage : ContentPage
    {
        /// <summary>
        /// Must be assigned before the page appears or resend is tapped; OnAppearing and both
        /// request paths dereference it.
        /// </summary>
        public RetrievePwdPage OwnerPage { get; set; }
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// True while no submit chain is running; BtnSubmit_Clicked clears it and each outcome sets
        /// it back.
        /// </summary>
        private bool isReg = true;
        iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);

        public RetrievePwdVerifyPage()
        {
            InitializeComponent();
            // When Common.IsIphoneX is true, 35 units of top padding and 15 of bottom padding are
            // added.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            img_ispassword.GestureRecognizers.Add(tgr);
            img_ispassword1.GestureRecognizers.Add(tgr);
            // Resend uses the button's Clicked event; close and the two visibility icons share the
            // tap recognizer.
            btnGetCode.Clicked += BtnGetCode_Clicked;
            // The previous page already requested an SMS, so the countdown starts right away.
            GetVerifyCode();
            ety_PassWord.TextChanged += Ety_PassWord_TextChanged;
            ety_PassWords.TextChanged += Ety_PassWords_TextChanged;
        }

        /// <summary>
        /// When the confirmation entry is emptied, it is masked again and its icon glyph reset, so
        /// a cleared field never stays in plain text.
        /// </summary>
        void Ety_PassWords_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ety_PassWords.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ety_PassWords.IsPassword = true;
                    img_ispassword1.Text = "\ue60e";
                });
            }
        }


        /// <summary>
        /// Same reset for the new-password entry and its icon.
        /// </summary>
        void Ety_PassWord_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ety_PassWord.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ety_PassWord.IsPassword = true;
                    img_ispassword.Text = "\ue60e";
                });
            }
        }

        /// <summary>
        /// Asks the same SMS endpoint the previous page used, for OwnerPage.userMobile; on result
        /// "0" the countdown restarts. Exceptions inside the handler are swallowed, and this path
        /// does not use isReg.
        /// </summary>
        private void BtnGetCode_Clicked(object sender, EventArgs e)
        {
            if (!Common.isNetwork())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                });
                return;
            }
            if (!string.IsNullOrWhiteSpace(OwnerPage.userMobile))
            {
                AsyncMsg re = new AsyncMsg();
                string URL = Common.appDomain + "imms/checkmobile/?Mobile=" + OwnerPage.userMobile + "&key=0";
                re.Completion += delegate (object senders, string ee)
                {
                    try
                    {
                        JObject JOs = NetHelper.LoadTryTwo(senders.ToString());
                        // A missing "result" key or a null reply throws into the empty catch, so
                        // nothing is shown in that case.
                        if (!string.IsNullOrEmpty(JOs.ToString()) && JOs["result"].ToString() == "0")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                btnGetCode.IsVisible = false;
                                CountDown.IsVisible = true;
                                // Starts a fresh timer; GetVerifyCode begins its own counter at
                                // 120.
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
                    }
                    catch (Exception ex)
                    {

                    }

                };


                NetHelper.GetStringByUrl(URL, re);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入预绑定的手机号码！");
                });
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Shows the number the code was sent to, read each time the page appears.
            lbl_Phone.Text = OwnerPage.userMobile;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
        /// <summary>
        /// Close pops the page; each visibility icon flips its entry between masked and plain text
        /// and changes that icon's glyph.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(img_ispassword))
            {
                //密码
                if (ety_PassWord.IsPassword)   //是密文
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ety_PassWord.IsPassword = false;
                        img_ispassword.Text = "\ue60e";
                    });


                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ety_PassWord.IsPassword = true;

                        img_ispassword.Text = "\ue60d";

                    });

                }
            }
            if (sender.Equals(img_ispassword1))
            {
                //密码
                if (ety_PassWords.IsPassword)   //是密文
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ety_PassWords.IsPassword = false;
                        img_ispassword1.Text = "\ue60e";
                    });


                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ety_PassWords.IsPassword = true;

                        img_ispassword1.Text = "\ue60d";

                    });

                }
            }
        }

        /// <summary>
        /// All three entries must be non-blank and the two passwords equal after trimming before
        /// any request is made. The mismatch branch resets isReg itself because it returns before a
        /// request could do so.
        /// </summary>
        private void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            if (!Common.isNetwork())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                });
                return;
            }
            if (!isReg)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("正在修改请稍后");
                });
                return;
            }
            isReg = false;
            if (!string.IsNullOrWhiteSpace(ety_VerifyCode.Text) && !string.IsNullOrWhiteSpace(ety_PassWord.Text) && !string.IsNullOrWhiteSpace(ety_PassWords.Text))
            {
                string strVerifyCode = ety_VerifyCode.Text.Trim();
                string strPassWord = ety_PassWord.Text.Trim();
                string strPassWords = ety_PassWords.Text.Trim();
                //新密码
                if (!strPassWord.Equals(strPassWords))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("密码输入不一致！");
                    });
                    isReg = true;
                    return;
                }
                AsyncMsg re = new AsyncMsg();
                // The code is checked against OwnerPage.userMobile; a "result" of "PASS", compared
                // upper-cased, means it matched.
                string URL = Common.appDomain + "imms/CheckCode/?mobile=" + OwnerPage.userMobile + "&code=" + ety_VerifyCode.Text.Trim();
                re.Completion += delegate (object senders, string ee)
                {
                    JObject JOs = NetHelper.LoadTryTwo(senders.ToString());
                    try
                    {
                        if (!string.IsNullOrEmpty(JOs.ToString()) && JOs["result"].ToString().ToUpper() == "PASS")
                        {
                            AsyncMsg re1 = new AsyncMsg();
                            // The new password is percent-escaped with Uri.EscapeDataString so
                            // characters such as & or = cannot break the query string.
                            string URL1 = Common.appDomain + "updateloginpwdnew/?MemLoginID=" + OwnerPage.userMemloginid + "&newPwd=" + Uri.EscapeDataString(strPassWords);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // A progress toast is shown while the update runs and dismissed
                                // when its reply arrives.
                                ihud.Show_Toast("修改中...");
                            });
                            re1.Completion += delegate (object senders1, string ee1)
                            {
                                try
                                {
                                    JObject JOs1 = NetHelper.LoadTryTwo(senders1.ToString());
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Dismiss();
                                    });
                                    // A "return" of "200" means updated and "404" means the update
                                    // failed; any other value gets the interface-error toast. A
                                    // null reply or missing key throws into the catch, which only
                                    // re-enables submission.
                                    if (!string.IsNullOrEmpty(JOs1.ToString()) && JOs1["return"].ToString() == "200")
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Success("修改密码成功！");
                                            // On success this page is removed and LoginPage opened
                                            // in its place.
                                            LoginPage loginpage = new LoginPage();
                                            ViewHelper.RemovePage(this);
                                            ViewHelper.OpenPage(loginpage, false, false);
                                        });
                                        isReg = true;

                                    }
                                    else if (JOs1["return"].ToString() == "404")
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("修改密码失败！");
                                        });
                                        isReg = true;
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("修改密码接口异常！");
                                        });
                                        isReg = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    isReg = true;
                                }
                            };
                            re1.Cancel += delegate (object errorData, string error)
                            {
                                Device.BeginInvokeOnMainThread(() => isReg = true);
                            };
                            NetHelper.GetStringByUrl(URL1, re1);
                        }
                        else
                        {
                            // Wrong code: toast and re-enable so the user can retry.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("短信验证错误！");
                            });
                            isReg = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        isReg = true;
                    }
                };
                // The Cancel handler only re-enables submission; no message is shown.
                re.Cancel += delegate (object errorData, string error)
                {
                    Device.BeginInvokeOnMainThread(() => isReg = true);
                };
                NetHelper.GetStringByUrl(URL, re);
            }
            else
            {
                // Any blank entry: warn and re-enable without a request.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入短信验证码、密码及新密码！");
                });
                isReg = true;
            }

        }

        /// <summary>
        /// Counts down from 120 with Device.StartTimer ticking every second, hiding the resend
        /// button meanwhile. initialSeconds is a local captured by the callback, so each call has
        /// its own counter. Trace: the label shows 120s, after one second 119s; on the tick that
        /// reaches 1, about 119 seconds in, the label hides and the button returns. One more tick
        /// reaches 0, and returning false then stops the timer.
        /// </summary>
        private void GetVerifyCode()
        {
            double initialSeconds = 120;
            CountDown.Text = initialSeconds.ToString() + "s后重新获取";
            CountDown.IsVisible = true;
            btnGetCode.IsVisible = false;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                var seconds = initialSeconds - 1;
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
    }
}
