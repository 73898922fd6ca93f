/*
 * Drives a phone-number registration screen: it checks the phone and the two password entries,
 * asks the server whether the number is already registered, requests an SMS code and shows a
 * 60-second countdown on the code label, then verifies the typed code, posts the registration and
 * finishes by saving the user and leaving the page. The SMS chain runs 验证手机号码 → 获取验证码 →
 * GetVerifyCode, and the submit chain runs TapGestureRecognizer_Tapped → CheckCode request →
 * Reguser → SaveUserInfo → SetDistribution. Each network step hands NetHelper an AsyncMsg whose
 * Completion or Cancel callback starts the next step or reports failure. Two shared flags,
 * codeState and RegState, block repeated SMS requests and repeated submits. Their failure paths
 * set the flags back to true, and UI changes are posted with Device.BeginInvokeOnMainThread.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Hongbao;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegPage : ContentPage
    {
        public RegPage()
        {
            InitializeComponent();
            //iPhone X刘海上下边距适配
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            // The navigation bar is hidden, so img_Close and lbl_login are the page's own ways
            // back.
            NavigationPage.SetHasNavigationBar(this, false);
            // A single recognizer serves all five views, and Tap_Tapped tells them apart by
            // comparing sender. The field initializers have already run before this constructor
            // body, so tap is not null here.
            tap.Tapped += Tap_Tapped;
            lbl_message.GestureRecognizers.Add(tap);
            lbl_login.GestureRecognizers.Add(tap);
            img_Close.GestureRecognizers.Add(tap);
            img_ispassword.GestureRecognizers.Add(tap);
            img_ispassword1.GestureRecognizers.Add(tap);
            // Both password entries reset to masked text when cleared, through the two handlers
            // below.
            Ety_password.TextChanged += Ety_password_TextChanged;
            Ety_newpassword.TextChanged += Ety_newpassword_TextChanged;
        }
        //设置明密文
        private void Ety_newpassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a blank or whitespace-only value triggers the reset; any other text leaves the
            // current masking and icon alone.
            if (string.IsNullOrWhiteSpace(Ety_newpassword.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Ety_newpassword.IsPassword = true;
                    img_ispassword1.Text = "\ue60e";
                });
                return;
            }
        }//设置明密文
        private void Ety_password_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same reset as the confirmation entry: when the field is blank it is masked again and
            // its icon is set back.
            if (string.IsNullOrWhiteSpace(Ety_password.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Ety_password.IsPassword = true;
                    img_ispassword.Text = "\ue60e";
                });
                return;
            }
        }
        /// <summary>
        /// Shared by lbl_message, lbl_login, img_Close and both password icons.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// HUD service used for every toast, error and success message on this page.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// True means an SMS code may be requested. It stays false while the phone check, the SMS
        /// request and the countdown run, and goes back to true on each failure callback and when
        /// the countdown ends.
        /// </summary>
        bool codeState = true;//短信获取的状态
        /// <summary>
        /// True means no registration is in progress. Submit sets it to false, and the close and
        /// login taps then ask for confirmation before leaving.
        /// </summary>
        bool RegState = true;

        #region 关闭当前窗体
        //关闭，显示登录窗体
        private async void Tap_Tapped(object sender, EventArgs e)
        {
            //关闭当前注册窗体
            if (sender.Equals(img_Close))
            {
                // During a registration the page closes only if the user confirms the alert. If
                // they decline, the handler returns and the page stays open.
                if (!RegState)
                {
                    if (await DisplayAlert("提示", "正在注册，是否退出", "确定", "取消"))
                    {
                        try
                        {
                            ViewHelper.ClosePage();
                        }
                        catch (Exception ex)
                        {
                            ihud.Show_Error(ex.Message);
                        }
                    }
                    return;
                }
                try
                {
                    ViewHelper.ClosePage();
                }
                catch (Exception ex)
                {
                    ihud.Show_Error(ex.Message);
                }
                return;
            }//获取验证码    
            // The code label runs the same field checks as submit, so an SMS is only requested for
            // a well-formed phone and matching passwords.
            if (sender.Equals(lbl_message))
            {
                //验证手机号码
                if (string.IsNullOrWhiteSpace(Ety_Phone.Text.Trim()))
                {
                    ihud.Show_Toast("请先输入电话");
                    return;
                }
                if (!Common.IsTelphone(Ety_Phone.Text.Trim()))
                {
                    ihud.Show_Toast("请输入正确的手机号码");
                    return;
                }
                if (string.IsNullOrWhiteSpace(Ety_password.Text.Trim()))
                {
                    ihud.Show_Toast("请输入密码");
                    return;
                }
                // The format message appears only when neither entry passes Common.IsPassWord. If
                // one of them passes, the equality check further down decides.
                if (!Common.IsPassWord(Ety_password.Text)&& !Common.IsPassWord(Ety_newpassword.Text))
                {
                    Device.BeginInvokeOnMainThread(()=> {
                        ihud.Show_Toast("抱歉，您设置的密码格式有误。由6到16个的字母或数字组成");
                    });
                    return;
                }
                if (string.IsNullOrWhiteSpace(Ety_newpassword.Text.Trim()))
                {
                    ihud.Show_Toast("请再次输入密码");
                    return;
                }
                // Both values are trimmed before comparing, so leading or trailing spaces do not
                // count as a mismatch.
                if (!Ety_password.Text.Trim().Equals(Ety_newpassword.Text.Trim()))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        ihud.Show_Toast("两次输入密码不一致！");
                    });
                    return;
                }
                //切换60s验证码
                if (codeState == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("验证码正在路上，请稍后");
                    });
                    return;
                }
                //正在获取状态中
                codeState = false;
                // The request starts only while the label shows its idle text. During the
                // countdown it shows "59s" and so on, and the codeState guard above already
                // returns in that case.
                if (lbl_message.Text.Equals("获取验证码"))
                {
                    验证手机号码();
                }

                return;
            }

            //关闭当前窗体,返回至登录窗体
            if (sender.Equals(lbl_login))
            {
                if (!RegState)
                {
                    if (await DisplayAlert("提示", "正在注册，是否退出", "确定", "取消"))
                    {
                        try
                        {
                            ViewHelper.ClosePage();
                        }
                        catch (Exception ex)
                        {
                            ihud.Show_Error(ex.Message);
                        }
                    }
                    return;
                }
                try
                {
                    ViewHelper.ClosePage();
                }
                catch (Exception ex)
                {
                    ihud.Show_Error(ex.Message);
                }
                return;
            }
            //设置密码是否显示
            if (sender.Equals(img_ispassword))
            {
                // Tapping the icon flips masking on the first entry and swaps the glyph; the
                // change is posted to the main thread.
                if (Ety_password.IsPassword)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Ety_password.IsPassword = false;
                        img_ispassword.Text = "\ue60e";
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Ety_password.IsPassword = true;
                        img_ispassword.Text = "\ue60d";
                    });
                }
                return;
            }
            //设置密码是否显示
            if (sender.Equals(img_ispassword1))
            {
                // Same toggle as above, for the confirmation entry and its own icon.
                if (Ety_newpassword.IsPassword)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Ety_newpassword.IsPassword = false;
                        img_ispassword1.Text = "\ue60e";
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Ety_newpassword.IsPassword = true;
                        img_ispassword1.Text = "\ue60d";
                    });
                }
                return;
            }
        }
        #endregion

        #region 获取验证码
        private void 验证手机号码()
        {
            // With no network it returns before any request. codeState was already set to false by
            // the caller and is not reset on this path.
            if (!Common.isNetwork())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                });
                return;
            }
            var phoneid = Ety_Phone.Text.Trim();
            // The trimmed phone number is appended as the last path segment of the user-exists
            // endpoint.
            string url = Common.appDomain + "account/userexist/" + phoneid + "";
            AsyncMsg getStringName = new AsyncMsg();
            getStringName.Completion += (object objectData, string ee) =>
            {
                try
                {
                    // NetHelper.LoadTryTwo turns the raw response text into a JObject, and the
                    // checks below read that object.
                    JObject IsexistphData = NetHelper.LoadTryTwo(objectData.ToString());
                    if (string.IsNullOrEmpty(IsexistphData.ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("账号验证失败");
                            codeState = true;
                        });
                        return;
                    }
                    // This is a substring test on the whole serialized JSON: any "true" anywhere
                    // counts as an existing account, and the flow stops with a prompt to log in.
                    if (IsexistphData.ToString().Contains("true"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("您已经是我的会员了，快去登录吧");
                            codeState = true;
                        });
                        return;
                    }
                    // Only an unregistered number reaches the SMS request. An exception in this
                    // callback is swallowed, which leaves codeState false.
                    获取验证码(phoneid);
                }
                catch
                {

                }
            };
            // Failure path of the existence check; it re-enables the code label through codeState.
            getStringName.Cancel += (object errordata, string error) =>
            {
                ihud.Show_Toast("验证手机失败");
                codeState = true;
            };
            NetHelper.GetStringByUrl(url, getStringName);
        }

        private void 获取验证码(string iphoneid)
        {
            AsyncMsg AsyncMsg = new AsyncMsg();
            // key=0 is sent as a fixed query value together with the phone number.
            string url = Common.appDomain + "imms/checkmobile/?Mobile=" + iphoneid + "&key=0";
            AsyncMsg.Completion += (object objectData, string ee) =>
            {
                try
                {
                    JObject CheckmobileData = NetHelper.LoadTryTwo(objectData.ToString());
                    // An empty response or a non-zero "result" takes this branch. Otherwise the
                    // countdown starts.
                    if (string.IsNullOrEmpty(CheckmobileData.ToString()) || CheckmobileData["result"].ToString() != "0")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("短信发送失败，请稍后再试！");
                            codeState = true;
                        });
                        return;
                    }
                    GetVerifyCode();
                }
                catch
                {

                }
            };
            // On a failed request a toast is shown and codeState goes back to true, so the user
            // can try again.
            AsyncMsg.Cancel += (object errorData, string error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("系统繁忙，请稍后重试");
                    codeState = true;
                });
                return;
            };
            NetHelper.GetStringByUrl(url, AsyncMsg);
        }

        private void GetVerifyCode()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Worked trace: the label starts at "60s", and the first tick shows "59s" and
                // lowers the counter to 59. On the sixtieth tick the counter reaches 0 and the
                // label returns to its idle text.
                float initialSeconds = 60;
                lbl_message.TextColor = Color.FromHex("#363636");
                lbl_message.Text = initialSeconds.ToString() + "s";
                // The callback is invoked on the UI thread and repeats every second for as long as
                // it returns true. The counter is a local captured by the closure, so each
                // countdown has its own.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    lbl_message.Text = (initialSeconds - 1).ToString() + "s";
                    initialSeconds -= 1;
                    // At zero the label gets its idle text and colour back, and codeState is set
                    // to true. That idle text is what Tap_Tapped checks before it starts a new
                    // request.
                    if (initialSeconds == 0)
                    {
                        lbl_message.TextColor = Color.FromHex("#9e9e9e");
                        lbl_message.Text = "获取验证码";
                        codeState = true;
                    }
                    return initialSeconds > 0;
                });
            });
        }
        #endregion

        #region 注册提交
        /// <summary>
        /// Submit handler: it repeats the field checks from the code label, then verifies the SMS
        /// code with the server and registers only when the server answers PASS.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!Common.isNetwork())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                });
                return;
            }
            if (string.IsNullOrWhiteSpace(Ety_Phone.Text.Trim()))
            {
                ihud.Show_Toast("请先输入电话");
                return;
            }
            if (!Common.IsTelphone(Ety_Phone.Text.Trim()))
            {
                ihud.Show_Toast("请输入正确的手机号码");
                return;
            }
            if (string.IsNullOrWhiteSpace(Ety_password.Text.Trim()))
            {
                ihud.Show_Toast("请输入密码");
                return;
            }
            if (!Common.IsPassWord(Ety_password.Text)&& !Common.IsPassWord(Ety_newpassword.Text))
            {
                Device.BeginInvokeOnMainThread(() => {
                    ihud.Show_Toast("抱歉，您设置的密码格式有误。由6到16个的字母或数字组成");
                });
                return;
            }
            if (string.IsNullOrWhiteSpace(Ety_newpassword.Text.Trim()))
            {
                ihud.Show_Toast("请再次输入密码");
                return;
            }
            if (!Ety_password.Text.Trim().Equals(Ety_newpassword.Text.Trim()))
            {
                Device.BeginInvokeOnMainThread(()=> {
                    ihud.Show_Toast("两次输入密码不一致！");
                });
                return;
            }
            if (!Common.IsPassWord(Ety_password.Text) && !Common.IsPassWord(Ety_newpassword.Text))
            {
                Device.BeginInvokeOnMainThread(() => {
                    ihud.Show_Toast("抱歉，您设置的密码格式有误。由6到16个的字母或数字组成");
                });
                return;
            }
            // The trimmed phone and password are captured here, and the verification callback
            // passes them to Reguser.
            var iphone = Ety_Phone.Text.Trim();
            var password = Ety_password.Text.Trim();

            // A second tap during registration only shows a toast, so only one registration chain
            // runs at a time.
            if (!RegState)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("正在注册中，请稍候");
                });
                return;
            }

            // RegState is cleared before the request. Each failure path below sets it back to true
            // on the main thread.
            RegState = false;

            #region 验证手机
            var iphoneid = Ety_Phone.Text.Trim();
            var code = Ety_code.Text.Trim();

            // The combined blank check uses &&, so it reports only when both the code and the
            // phone are blank.
            if (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(iphoneid))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，手机和验证码不能为空哦");
                    RegState = true;
                });

                return;
            }
            // Phone and code go into the query string as they are, and the answer decides whether
            // Reguser is called.
            string url = Common.appDomain + "imms/CheckCode/?mobile=" + iphoneid + "&code=" + code + "";
            AsyncMsg getStringName = new AsyncMsg();
            getStringName.Completion += (objectData, ee) =>
            {
                try
                {
                    JObject CheckcodeData = NetHelper.LoadTryTwo(objectData.ToString());
                    // Verification passes only when the parsed object is non-empty and its
                    // "result" field, upper-cased, is "PASS". For example "pass" also passes.
                    if (!string.IsNullOrEmpty(CheckcodeData.ToString()) && CheckcodeData["result"].ToString().ToUpper() == "PASS")
                    {
                        // Registration starts straight from this callback. RegState stays false
                        // until Reguser's own callbacks reset it.
                        Reguser(iphone, password);
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起，验证失败。请检查验证码是否正确");
                        RegState = true;
                    });
                }
                catch
                {

                }
            };
            getStringName.Cancel += (object errorData, string error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("验证有误，请稍后再试");
                    RegState = true;
                });
                return;
            };
            NetHelper.GetStringByUrl(url, getStringName);
            #endregion
        }
        #endregion
        #region 注册
        private void Reguser(string phone, string paword)
        {
            AsyncMsg AsyncMsg = new AsyncMsg();
            string url = Common.appDomain + "account/Regist20171102";
            // The form body is built by concatenation: a fresh Guid on each call, the phone as
            // MemLoginID and the trimmed password as Pwd.
            string PostStr = "Guid=" + Guid.NewGuid() + "&MemLoginID=" + phone + "&Pwd=" + paword;
            AsyncMsg.Completion += (object objectData, string ee) =>
            {
                try
                {
                    JObject RegData = NetHelper.LoadTryTwo(objectData.ToString());
                    // A "return" value of "202" is the only success case. The field is read before
                    // the emptiness checks, so a missing "return" throws, and the empty catch then
                    // swallows it.
                    if (RegData["return"].ToString() == "202" && RegData.ToString() != "" && !string.IsNullOrEmpty(RegData.ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success("注册成功");
                        });
                        // After success the user is saved under the server's "memloginid" when
                        // that field exists and is non-empty. Otherwise the typed phone number is
                        // used.
                        if (RegData["memloginid"] != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Dismiss();
                            });
                            if (! string.IsNullOrEmpty(RegData["memloginid"].ToString()))
                            {
                                SaveUserInfo(RegData["memloginid"].ToString());
                                // Statistics are recorded only when the server's login ID is used,
                                // not when the code falls back to the phone.
                                iStatistical.Statisticalin(RegData["memloginid"].ToString());
                                RegState = true;
                                return;
                            }
                            SaveUserInfo(phone);
                            RegState = true;
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Dismiss();
                            });
                            SaveUserInfo(phone);
                            RegState = true;
                        }      
                    }
                    else
                    {
                        // Any other return code shows a retry toast and re-enables submit.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("注册有误，请稍后重试");
                            RegState = true;
                        });
                    }
                }
                catch
                {

                }
            };
            AsyncMsg.Cancel += (object errorData, string error) =>
            {
                // This failure path resets RegState, so the submit button works again after a
                // network error.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("系统繁忙，请稍后重试");
                    RegState = true;
                });
                return;
            };
            NetHelper.Post_FormData(url, PostStr, AsyncMsg);
        }
        #endregion
        #region 单例登录
        /// <summary>
        /// The save is awaited before the inviter binding and navigation run. Those later steps are
        /// inside a try with an empty catch, so a failure there leaves the page open without a
        /// message.
        /// </summary>
        public async void SaveUserInfo(string text)
        {
            await Common.SaveUserInfo(text);
            #region 统计 和 邀请
            try
            {
                // Calls the overload without parameters, which binds the inviter code. The voucher
                // overload that takes a login ID is not called here.
                SetDistribution();
                #region 是否有助力专享（暂时直接在注册接口出）
                // When LoginClass.ishongbao is set and IsRecieve is "1", the user is taken to
                // HongbaoCenter instead of the center page.
                if (LoginClass.ishongbao && LoginClass.IsRecieve.Equals("1"))
                {
                    // The flag is cleared before navigating, so a later save does not open
                    // HongbaoCenter again unless something sets it.
                    LoginClass.ishongbao = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new HongbaoCenter(), false, false);
                        ViewHelper.RemovePage(this);
                    });
                    return;
                }
                #endregion
                // The next page is opened before this one is removed, so the navigation stack is
                // never empty, and the HUD is dismissed afterwards.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
                    ViewHelper.RemovePage(this);
                    ihud.Dismiss();
                });

            }
            catch
            {

            }
            #endregion
        }
        /// <summary>
        /// 新用户领助力红包
        /// </summary>
        private void SetDistribution(string MeLoginID)
        {
            // The voucher name is a fixed path segment, and the member ID is passed in the query
            // string.
            string url = Common.appDomain + "account/AddMallVoucher/新人专享?memloginid=" + MeLoginID;

            AsyncMsg Async = new AsyncMsg();
            string Release = string.Empty;
            Async.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Release = obj.ToString();
                    // Only a response whose text contains "success" pops the app's navigation
                    // stack back to its root. Any other answer is ignored.
                    if (Release.Contains("success"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
                        });
                    }
                });
            };
            // Failures of the voucher request are ignored.
            Async.Cancel += (obj, ee) =>
            {
            };
            NetHelper.GetStringByUrl(url, Async);
        }
        /// <summary>
        /// 新用户默认绑定APP邀请人
        /// </summary>
        private void SetDistribution()
        {
            // The inviter binding is skipped when the logged-in member ID equals
            // Settings.InterestCode.
            if (!LoginClass.Login_MemLoginID.Equals(Settings.InterestCode))
            {
                AsyncMsg Async = new AsyncMsg();
                string url = Common.appDomain + "AddAppIPShopid/";
                // The path uses Settings.loginAccount, and Settings.InterestCode goes in as the
                // shopid query value.
                string str = Settings.loginAccount + "?shopid=" + Settings.InterestCode;
                // The response is not read, and no Cancel handler is attached, so the binding
                // result never reaches the user.
                Async.Completion += (Result, ee) =>
                {
                };
                NetHelper.GetStringByUrl(url + str, Async);
            }
        }
        #endregion
    }
}
