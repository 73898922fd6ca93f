/*
 * Binds a mobile number to the logged-in member through a chain of asynchronous requests. Each
 * request reports back through an AsyncMsg Completion callback, and every user-interface change is
 * posted with Device.BeginInvokeOnMainThread. One of two flows runs, chosen by LoginClass.type:
 * either a code check followed by an account bind that may link to another account, or an
 * existence check, a code check and a plain bind. The "get code" button starts a 120-second
 * countdown after the server accepts the request. SaveUserInfo reloads the static LoginClass
 * session from the server and decides where to navigate. It shares state with the rest of the app
 * only through LoginClass and Settings.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Hongbao;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.AccountManage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BindingMobilePage : ContentPage
    {
        /// <summary>
        /// Shows toasts, success and error messages for every step; OnDisappearing dismisses it
        /// when the page goes away.
        /// </summary>
        private iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Receives the account id whose data was reloaded after a successful bind in the
        /// unified-account flow.
        /// </summary>
        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// Set by the opening code; after a successful bind in the second flow it picks the next
        /// page: the login-password page, the pay-password page, or the account-manage page as the
        /// default.
        /// </summary>
        public string Type = string.Empty;
        public string _randomCode = string.Empty;
        /// <summary>
        /// Raises a change notification on set; OnAppearing writes the backing field directly with
        /// a new 4-character code.
        /// </summary>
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
        /// A single recognizer attached only to the close image, so Tgr_Tapped only needs to check
        /// for that sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public BindingMobilePage()
        {
            InitializeComponent();
            ///刘海屏手机UI
            if (Common.IsIphoneX())
            {
                // On notched iPhones the page is padded 35 at the top and 15 at the bottom so the
                // content stays clear of the notch and home indicator.
                Padding = new Thickness(0, 35, 0, 15);
            }
            // The page draws its own title label and close image in place of the navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);
            btnGetCode.Clicked += BtnGetCode_Clicked;
            btn_Submit.Clicked += Btn_Submit_Clicked;
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// Disables the button first so repeated taps do not start parallel request chains; each
        /// failure branch re-enables it inside its main-thread callback.
        /// </summary>
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            btn_Submit.IsEnabled = false;
            // Phone is null when the entry is empty, but the checks below test the raw entry text
            // before Phone is used.
            string Phone = ety_Mobile.Text?.Trim();
            string VerfyCode = ety_SMS.Text?.Trim();
            // Read at tap time and used as the member id in the non-unified flow's bind request.
            string memLoginID = LoginClass.Login_MemLoginID.ToString();
            // Unified-account flow: verify the SMS code, then ask the server to bind, where the
            // reply may name a different existing account that owns this mobile.
            if (LoginClass.type.Equals("账号统一"))
            {
                try
                {
                    // Both the mobile and code entries must be non-whitespace; otherwise a toast
                    // is shown and no request is made.
                    if (!string.IsNullOrWhiteSpace(ety_Mobile.Text) && !string.IsNullOrWhiteSpace(ety_SMS.Text))
                    {
                        // The number format is checked locally before any network call.
                        if (Common.IsTelphone(ety_Mobile.Text))
                        {
                            AsyncMsg CheckMobileMsg = new AsyncMsg();
                            string CheckCodeURL = Common.appDomain + $"imms/CheckCode/?mobile={ety_Mobile.Text.Trim()}&code={ety_SMS.Text.Trim()}";
                            CheckMobileMsg.Completion += (senders, ee) =>
                            {
                                // The check passes on "PASS" in any letter case, because the
                                // result is upper-cased before comparing.
                                JObject CheckCodejob = NetHelper.LoadTryTwo(senders.ToString());
                                if (CheckCodejob["result"].ToString().ToUpper() == "PASS")
                                {
                                    AsyncMsg AccountBindingMsg = new AsyncMsg();
                                    // Runs only after the code has passed, posting
                                    // LoginClass.melogid and the trimmed mobile as form data.
                                    string AccountBindingURL = Common.appDomain + "account/MobielAccountBind";
                                    AccountBindingMsg.Completion += (senders1, ee1) =>
                                    {
                                        try
                                        {
                                            JObject AccountBindingjob = NetHelper.LoadTryTwo(senders1.ToString());

                                            // An empty "return" means the mobile already belongs
                                            // to another account, identified by fatherid and shown
                                            // by fatheridname, so the user is asked whether to
                                            // sync with it.
                                            if (string.IsNullOrEmpty(AccountBindingjob["return"].ToString()))
                                            {
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    bool result = await DisplayAlert("提示", $"您的手机已绑定{AccountBindingjob["fatheridname"].ToString()}是否同步", "是", "否");
                                                    if (result)
                                                    {
                                                        // On "yes" this links melogid to fatherid; only a
                                                        // "return" of 200 counts as success.
                                                        AsyncMsg BindMemberMsg = new AsyncMsg();
                                                        string BindMemberURL = Common.appDomain + "AddBindMember";

                                                        BindMemberMsg.Completion += (senders2, ee2) =>
                                                        {
                                                            JObject BindMemberjob = NetHelper.LoadTryTwo(senders2.ToString());
                                                            if (!string.IsNullOrEmpty(BindMemberjob.ToString()) && BindMemberjob["return"].ToString().Equals("200"))
                                                            {
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    // Reloading with fatherid switches the session's
                                                                    // LoginClass data to the linked account.
                                                                    SaveUserInfo(AccountBindingjob["fatherid"].ToString());
                                                                });
                                                                iStatistical.Statisticalin(AccountBindingjob["fatherid"].ToString());
                                                            }
                                                            else
                                                            {
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    ihud.Show_Error("绑定失败");
                                                                    btn_Submit.IsEnabled = true;
                                                                });
                                                            }
                                                        };
                                                        NetHelper.Post_FormData(BindMemberURL, "memloginid=" + LoginClass.melogid + "&fatherid=" + AccountBindingjob["fatherid"].ToString(), BindMemberMsg);
                                                    }
                                                    else
                                                    {
                                                        // On "no" the page just closes and nothing is
                                                        // linked.
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            ViewHelper.ClosePage();
                                                        });
                                                    }
                                                });

                                            }
                                            else if (AccountBindingjob["return"].ToString().Equals("200"))
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    SaveUserInfo(LoginClass.loginid);
                                                    iStatistical.Statisticalin(LoginClass.loginid);
                                                });
                                            }
                                            else if (AccountBindingjob["return"].ToString().Equals("400"))
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    SaveUserInfo(LoginClass.loginid);
                                                    iStatistical.Statisticalin(LoginClass.loginid);
                                                });
                                            }
                                            else
                                            {
                                                // Any other reply code counts as a failed bind.
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ihud.Show_Error("绑定失败");
                                                    btn_Submit.IsEnabled = true;
                                                });
                                            }
                                        }
                                        catch
                                        { }
                                    };
                                    NetHelper.Post_FormData(AccountBindingURL, "memloginid=" + LoginClass.melogid + "&mobile=" + Phone, AccountBindingMsg);
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Error("对不起，您输入的短信验证码有误，请重新输入！");
                                        btn_Submit.IsEnabled = true;
                                    });
                                }
                            };
                            NetHelper.GetStringByUrl(CheckCodeURL, CheckMobileMsg);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("对不起，您输入的手机号码有误，请重新输入！");
                                btn_Submit.IsEnabled = true;
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请输入手机号码、短信验证码和验证码！");
                            btn_Submit.IsEnabled = true;
                        });
                    }
                }
                catch { }
            }
            else
            {
                // Non-unified flow, run in strict order: the mobile must not already exist, then
                // the SMS code must pass, then the bind is posted.
                if (!string.IsNullOrWhiteSpace(ety_Mobile.Text) && !string.IsNullOrWhiteSpace(ety_SMS.Text))
                {
                    if (Common.IsTelphone(ety_Mobile.Text))
                    {
                        AsyncMsg CheckMobileMsg = new AsyncMsg();
                        string CheckMobileurl = Common.appDomain + "existmobile/?mobile=" + Phone;
                        CheckMobileMsg.Completion += (senders, ee) =>
                        {
                            // Any response text containing "exist" is treated as already bound,
                            // and the chain stops here.
                            if (senders.ToString().Contains("exist"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("对不起，该手机已绑定账号，请重新输入");
                                    btn_Submit.IsEnabled = true;
                                });
                                return;
                            }
                            AsyncMsg CheckCodeMsg = new AsyncMsg();
                            string CheckCodeURL = Common.appDomain + $"imms/CheckCode/?mobile={ety_Mobile.Text.Trim()}&code={ety_SMS.Text.Trim()}";
                            CheckCodeMsg.Completion += (senders1, ee1) =>
                            {
                                JObject CheckCodejob = NetHelper.LoadTryTwo(senders1.ToString());
                                // Requires a non-empty parsed response whose result is "PASS" in
                                // any case before posting the bind.
                                if (!string.IsNullOrEmpty(CheckCodejob.ToString()) && CheckCodejob["result"].ToString().ToUpper() == "PASS")
                                {
                                    AsyncMsg AccountMobileMsg = new AsyncMsg();
                                    string AccountMobileURL = Common.appDomain + "account/mobile";
                                    AccountMobileMsg.Completion += (senders2, ee2) =>
                                    {
                                        JObject jr = NetHelper.LoadTryTwo(senders2.ToString());
                                        // Only a "return" of 200 counts as success; 404 and other
                                        // codes show different error messages.
                                        if (!string.IsNullOrEmpty(jr.ToString()) && jr["return"].ToString() == "200")
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Success("手机号码绑定成功！");
                                            });
                                            // Updates the session's mobile with the entry text as
                                            // typed, before navigating.
                                            LoginClass.Login_Mobile = ety_Mobile.Text;
                                            if (Type.Equals("修改登录密码"))
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ViewHelper.OpenPage(new ReLoginPassPage(), false, false);
                                                });
                                            }
                                            else if (Type.Equals("修改支付密码"))
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ViewHelper.OpenPage(new RePayPassPage(), false, false);
                                                });
                                            }
                                            else
                                            {
                                                // Removing this page after opening the
                                                // account-manage page keeps back navigation from
                                                // returning to the bind form.
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ViewHelper.OpenPage(new AccountManagePage(), false, false);
                                                    ViewHelper.RemovePage(this);
                                                });
                                            }
                                        }
                                        else if (jr["return"].ToString() == "404")
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Error("手机号码绑定失败！");
                                                btn_Submit.IsEnabled = true;
                                            });
                                        }
                                        else
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Error("手机号码绑定接口调用失败！");
                                                btn_Submit.IsEnabled = true;
                                            });
                                        }
                                    };
                                    // Posts the member id captured when the button was tapped,
                                    // together with the trimmed mobile.
                                    NetHelper.Post_FormData(AccountMobileURL, "memloginid=" + memLoginID + "&mobile=" + ety_Mobile.Text.Trim(), AccountMobileMsg);

                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Error("对不起，您输入的短信验证码有误，请重新输入！");
                                        btn_Submit.IsEnabled = true;
                                    });
                                }
                            };
                            NetHelper.GetStringByUrl(CheckCodeURL, CheckCodeMsg);

                        };
                        NetHelper.GetStringByUrl(CheckMobileurl, CheckMobileMsg);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("对不起，您输入的手机号码有误，请重新输入！");
                            btn_Submit.IsEnabled = true;
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请输入手机号码、短信验证码和验证码！");
                    });
                }
            }
            btn_Submit.IsEnabled = true;
        }
        /*重写OnAppearing方法*/
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A fresh 4-character code is generated each time the page appears, and the title is
            // set here rather than in XAML.
            _randomCode = Common.CreateRandomCode(4);


            lbl_Title.Text = "手机绑定";
        }
        /*重写OnDisappearing方法*/
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismissal is posted to the main thread so that a HUD left open by a pending callback
            // does not stay up after the page leaves.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // The only recognizer is on img_Close, so this check normally passes; closing goes
            // through ViewHelper.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        /// <summary>
        /// Asks the server to send an SMS code, then swaps the button for the countdown label;
        /// nothing is sent for an empty or badly formatted number.
        /// </summary>
        private void BtnGetCode_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ety_Mobile.Text))
            {
                if (!Common.IsTelphone(ety_Mobile.Text))
                {
                    ihud.Show_Toast("请输入正确的手机号码");
                    return;
                }
                AsyncMsg SerVerDataMsg = new AsyncMsg();
                // key=0 is sent as part of the request; a "result" of "0" in the reply is treated
                // as success.
                string SerVerDataUrl = Common.appDomain + "imms/checkmobile/?Mobile=" + ety_Mobile.Text.Trim() + "&key=0";
                SerVerDataMsg.Completion += (senders, ee) =>
                {
                    JObject jr = NetHelper.LoadTryTwo(senders.ToString());

                    if (!string.IsNullOrEmpty(jr.ToString()) && jr["result"].ToString() == "0")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btnGetCode.IsVisible = false;
                            CountDown.IsVisible = true;
                            // Called on the main thread because it writes label text and starts a
                            // UI timer.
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
                NetHelper.GetStringByUrl(SerVerDataUrl, SerVerDataMsg);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入预绑定的手机号码！");
                });
            }
        }
        /// <summary>
        /// Counts down once per second from 120. The first tick shows 119; on the tick that reaches
        /// 1 the label hides and the button reappears; the next tick reaches 0 and returns false,
        /// which stops the timer.
        /// </summary>
        void GetVerifyCode()
        {
            float initialSeconds = 120;
            // The initial text is written at once so the label never shows stale text before the
            // first tick.
            CountDown.Text = initialSeconds.ToString() + "s后重新获取";
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                var timeleft = initialSeconds - 1;
                CountDown.Text = timeleft.ToString() + "s后重新获取";

                // The button comes back at 1 rather than 0, one tick before the timer stops.
                if (timeleft == 1)
                {
                    CountDown.IsVisible = false;
                    btnGetCode.IsVisible = true;
                }

                // Carries the decremented value into the next tick, because the lambda captures
                // initialSeconds.
                initialSeconds = timeleft;

                // Device.StartTimer keeps calling the lambda while it returns true.
                return timeleft > 0;
            });
        }
        /// <summary>
        ///获取服务器时间
        /// </summary>
        /// <returns></returns>
        private async Task<string> loadServerTime()
        {
            // Uses the awaitable overload of GetStringByUrl and returns the reply's "Data" field
            // as a string.
            string result = await NetHelper.GetStringByUrl(Common.appDomain + "imms/DateTime/");
            var jr = NetHelper.LoadTryTwo(result);
            return jr["Data"].ToString();
        }


        /// <summary>
        /// Fetches account/{text} and copies the AccoutInfo fields into LoginClass. The
        /// ContinueWith body may run off the UI thread, so navigation and Settings writes are
        /// posted to the main thread.
        /// </summary>
        public void SaveUserInfo(string text)
        {
            NetHelper.GetStringByUrl(Common.appDomain + "account/" + text).ContinueWith(t =>
            {
                // t.Result is read directly; a faulted fetch or a missing AccoutInfo key raises
                // inside the continuation and leaves the later fields unset.
                JObject jr = NetHelper.LoadTryTwo(t.Result);
                LoginClass.Login_Guid = jr["AccoutInfo"]["Guid"].ToString();
                LoginClass.Login_MemLoginID = jr["AccoutInfo"]["MemLoginID"].ToString();
                LoginClass.Login_PayPwd = jr["AccoutInfo"]["PayPwd"].ToString();
                LoginClass.Login_AdvancePayment = jr["AccoutInfo"]["AdvancePayment"].ToString();
                LoginClass.Login_Mobile = jr["AccoutInfo"]["Mobile"].ToString();
                LoginClass.Login_RealName = jr["AccoutInfo"]["RealName"].ToString();
                LoginClass.Login_Name = jr["AccoutInfo"]["Name"].ToString();
                LoginClass.Login_Photo = jr["AccoutInfo"]["Photo"].ToString();
                LoginClass.Login_CartCount = jr["AccoutInfo"]["CartCount"].ToString();
                LoginClass.Login_CollectProductCount = jr["AccoutInfo"]["CollectProductCount"].ToString();
                LoginClass.IsLine = jr["AccoutInfo"]["IsLine"].ToString();
                // Convert.ToDecimal and Convert.ToInt32 throw on non-numeric text, which stops the
                // copying at that field.
                LoginClass.IsComfirmMoney = Convert.ToDecimal(jr["AccoutInfo"]["IsComfirmMoney"].ToString());
                LoginClass.NoComfirmMoney = Convert.ToDecimal(jr["AccoutInfo"]["NoComfirmMoney"].ToString());
                LoginClass.IsRecieve = jr["AccoutInfo"]["IsRecieve"].ToString();
                LoginClass.IsHideVipSend = Convert.ToInt32(jr["AccoutInfo"]["IsHideVipSend"].ToString());
                LoginClass.IsHideTrip = Convert.ToInt32(jr["AccoutInfo"]["IsHideTrip"].ToString());
                LoginClass.HideVipSendMsg = jr["AccoutInfo"]["HideVipSendMsg"].ToString();
                LoginClass.LoginImg = jr["AccoutInfo"]["LoginImg"].ToString();
                LoginClass.VipSendMoney = Convert.ToDecimal(jr["AccoutInfo"]["VipSendMoney"].ToString());
                LoginClass.BackGround = jr["AccoutInfo"]["BackGround"].ToString();
                // An empty isWDStore becomes 0; any other value must parse as an integer.
                if (string.IsNullOrEmpty(jr["AccoutInfo"]["isWDStore"].ToString()))
                {
                    LoginClass.Login_isWDStore = 0;
                }
                else
                {
                    LoginClass.Login_isWDStore = Convert.ToInt32(jr["AccoutInfo"]["isWDStore"].ToString());
                }

                // This is a one-time red-packet redirect. When the flag is set and IsRecieve is
                // "1", the flag is cleared and HongbaoCenter opens in place of the center page.
                // The early return skips saving the credentials and SetDistribution.
                if (LoginClass.ishongbao && LoginClass.IsRecieve.Equals("1"))
                {
                    LoginClass.ishongbao = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new HongbaoCenter(), false, false);
                        ViewHelper.RemovePage(this);
                    });
                    return;
                }


                Device.BeginInvokeOnMainThread(() =>
                {
                    // loginAccount must be saved before SetDistribution, which compares it with
                    // InterestCode.
                    Settings.loginAccount = LoginClass.Login_MemLoginID;
                    Settings.loginPassword = LoginClass.loginpwd;
                    SetDistribution();
                    ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
                });

            });
        }
        /// <summary>
        /// 设置分销员
        /// </summary>
        private void SetDistribution()
        {
            // Runs only when an InterestCode is stored and differs from the logged-in account, so
            // an account is never registered under its own code.
            if (!string.IsNullOrWhiteSpace(Settings.InterestCode) && !Settings.loginAccount.Equals(Settings.InterestCode))
            {
                AsyncMsg SetDistributionMsg = new AsyncMsg();
                string SetDistributionUrl = Common.appDomain + "AddAppIPShopid/";
                string SetDistributionUrl_ = Settings.loginAccount + "?shopid=" + Settings.InterestCode ?? "";
                // The completion handler is empty, so the reply is ignored and a failure goes
                // unnoticed.
                SetDistributionMsg.Completion += (Result, ee) => { };
                NetHelper.GetStringByUrl(SetDistributionUrl + SetDistributionUrl_, SetDistributionMsg);
            }
        }
    }
}
