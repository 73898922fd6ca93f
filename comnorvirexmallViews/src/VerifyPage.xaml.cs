/*
 * Handles the second step of sign-up. The user enters a password twice for the phone number handed
 * over by the previous page, and a tap sends it as form data to the account registration endpoint.
 * The ispassword field is a gate shared by the submit handler and the network callbacks. It is
 * cleared when a submission starts and set back on validation failures and in the response and
 * cancel handlers. A 202 response always reaches SaveUserInfo, which stores the login, sends the
 * invite-code binding request and swaps this page for HongbaoCenter or the main page.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Hongbao;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    public partial class VerifyPage : ContentPage
    {
        public RegPage OwnerPage { get; set; }
        /// <summary>
        /// Sent as MemLoginID in the registration form, and saved as the login when the response
        /// carries no usable memloginid.
        /// </summary>
        public string phone=String.Empty;//从上一个页面传过来的手机号码
        public bool flag;//是否是登陆界面过来的 还是注册过来的
        /// <summary>
        /// True means no registration is in flight. The submit handler clears it to refuse repeat
        /// taps until a handler or validation exit restores it.
        /// </summary>
        bool ispassword=true;//是否忙
        iHUD ihud = DependencyService.Get<iHUD>();
        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// One recognizer serves both eye icons and the close icon, and Tgr_TappedAsync tells them
        /// apart by comparing sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
       
        public VerifyPage()
        {

            InitializeComponent();
            if (Common.IsIphoneX())
            {
                // When Common.IsIphoneX reports true, the page is padded by 35 at the top and 15
                // at the bottom.
                this.Padding = new Thickness(0, 35, 0, 15);

            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_TappedAsync;        
            img_ispassword.GestureRecognizers.Add(tgr);
            img_ispassword1.GestureRecognizers.Add(tgr);
            img_Close.GestureRecognizers.Add(tgr);
            Ety_password.TextChanged += Ety_password_TextChanged;
            Ety_newpassword.TextChanged += Ety_newpassword_TextChanged;
        }

        private void Ety_newpassword_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (string.IsNullOrWhiteSpace(Ety_newpassword.Text))
            {
                Ety_newpassword.IsEnabled = true;
                img_ispassword1.Source = "nosee.png";

            }
        }

        private void Ety_password_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the first field masks it again and resets its icon, so the next entry
            // starts hidden even if the user had revealed it.
            if (string.IsNullOrWhiteSpace(Ety_password.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Ety_password.IsPassword = true;
                    img_ispassword.Source = "nosee.png";

                });




            }

        }

        private async void Tgr_TappedAsync(object sender, EventArgs e)
        {
            // Closing asks for confirmation first, and ViewHelper.ClosePage runs only when the
            // user picks the confirm button.
            if (sender.Equals(img_Close))
            {
                bool flag_ = await DisplayAlert("确认放弃注册？", "直接离开，注册将被终止", "确定", "取消");
                if (flag_)
                {
                    ViewHelper.ClosePage();
                }
                
            }
            else if (sender.Equals(img_ispassword))
            {
                // A masked field is revealed and shows nopassword.png, and a revealed one is
                // masked again with nosee.png.
                if (Ety_password.IsPassword)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Ety_password.IsPassword = false;
                        img_ispassword.Source = "nopassword.png";

                    });
                }

                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Ety_password.IsPassword = true;
                        img_ispassword.Source = "nosee.png";
                    });
                }
            }


            else if (sender.Equals(img_ispassword1))
            {
                // Same toggle as above, applied to the confirmation field and its own icon.
                if (Ety_newpassword.IsPassword)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_ispassword1.Source = "nopassword.png";
                        Ety_newpassword.IsPassword = false;
                    });
                }

                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_ispassword1.Source = "nosee.png";
                        Ety_newpassword.IsPassword = true;
                    });
                }
            }

        }

        /// <summary>
        /// 提交注册
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Checks run in this order: network, in-flight gate, empty fields, format, then match.
            // Each failure shows a toast and returns, and every check after the gate is cleared
            // sets it back first.
            if (!Common.isNetwork())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                });
                return;
            }
            if (!ispassword)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("正在注册中，请稍候");
                });
                return;
            }
            // Cleared before validation so a second tap during the request is refused. Each early
            // return below must restore it, or later taps will keep getting the in-progress toast.
            ispassword = false;
            if (string.IsNullOrWhiteSpace(Ety_newpassword.Text) || string.IsNullOrWhiteSpace(Ety_password.Text))//空密码处理
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("输入的密码不能为空哦");
                });
                ispassword = true;
                return;
            }



            // Common.IsPassWord is applied to both fields, and the format toast appears only when
            // neither field passes.
            if (!Common.IsPassWord(Ety_password.Text) && !Common.IsPassWord(Ety_newpassword.Text))//密码有效性
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("抱歉，您设置的密码格式有误。由6到16个的字母和数字组成且必须包含字母");
                });
                ispassword = true;
                return;
            }

            // Example: abc123 and abc124 fail here. The comparison is ordinal and case-sensitive,
            // so Abc123 and abc123 also count as different.
            if (!Ety_password.Text.Equals(Ety_newpassword.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("抱歉，您输入的密码不一致。");
                });
                ispassword = true;
                return;

            }
            AsyncMsg postMsg = new AsyncMsg();
            var url = "" + Common.appDomain + "account/Regist20171102";
            // Example body: Guid=<fresh GUID>&MemLoginID=<phone>&Pwd=<password>. A new GUID is
            // generated on every submit that gets this far.
            var param = "Guid=" + Guid.NewGuid().ToString() + "&MemLoginID=" + phone + "&Pwd=" + Ety_password.Text;

            // Both handlers are attached before Post_FormData at the end of the method starts the
            // request.
            postMsg.Completion += ((objectData, ee) =>
            {
                try
                {
                    JObject json = NetHelper.LoadTryTwo(objectData.ToString());
                    if (json == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("注册有误，请稍后重试");
                        });
                        ispassword = true;
                        return;
                    }

                    // A return value of 202 counts as success. Any other value shows the retry
                    // toast and reopens the gate.
                    if (json["return"].ToString() == "202" && json.ToString() != "" && !string.IsNullOrEmpty(json.ToString()))
                    {
                        // The saved login prefers the server's memloginid and falls back to phone
                        // when that value is missing or empty. Only the non-empty case also
                        // reports the ID through iStatistical and dismisses the HUD.
                        if(json["memloginid"]!=null)
                        {
                            if (!string.IsNullOrEmpty(json["memloginid"].ToString()) )
                            {
                                SaveUserInfo(  json["memloginid"].ToString());
                                iStatistical.Statisticalin(json["memloginid"].ToString());
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Dismiss();
                                       
                                });
                                   
                                ispassword = true;
                                return;
                            }
                            else
                            {
                                SaveUserInfo(phone);
                               
                                ispassword = true;
                                return;

                            }
                        }
                        SaveUserInfo(phone);
                        ispassword = true;
                        return;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("注册有误，请稍后重试");
                        });
                        ispassword = true;
                    }
                }
                catch
                {

                }

            });
            // A cancelled request shows the busy toast and reopens the gate so the user can submit
            // again.
            postMsg.Cancel += ((errorData, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("系统繁忙，请稍后重试");
                });
                ispassword = true;
                return;
            });
            NetHelper.Post_FormData(url, param, postMsg);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismisses any HUD still showing when the page leaves the screen.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
   

       
        /// <summary>
        /// 保存用户登陆信息
        /// </summary>
        /// <param name="text"></param>
        public async void SaveUserInfo(string text)
        {
            // The login is stored first, and SetDistribution and the page switch run only after
            // this await completes.
            await Common.SaveUserInfo(text);

            try
            {
                SetDistribution();
                // Example: with ishongbao true and IsRecieve "1", this opens HongbaoCenter and
                // clears ishongbao. A later call then goes to CenterPage unless the flag is set
                // again.
                if (LoginClass.ishongbao&& LoginClass.IsRecieve.Equals("1"))//已投递，但是没有领取红包，领取下
                {
                    LoginClass.ishongbao = false;//只投递红包一次
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new HongbaoCenter(),false,false);
                        ViewHelper.RemovePage(this);
                    });
                   
                }
                else
                {
                    //打开首页
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
                        ViewHelper.RemovePage(this);

                        ihud.Dismiss();
                    });
                }
               
                

            }
            catch
            {

            }

        }
        /// <summary>
        /// 绑定邀请码的会员关系
        /// </summary>
        void SetDistribution()
        {
            // The binding request is skipped when the logged-in member ID equals the stored invite
            // code.
            if (!LoginClass.Login_MemLoginID.Equals(Helpers.Settings.InterestCode))
            {
                AsyncMsg postMsg = new AsyncMsg();
                var url = "" + Common.appDomain + "AddAppIPShopid/";

                // Example: a loginAccount of abc and an InterestCode of 42 produce appDomain +
                // AddAppIPShopid/abc?shopid=42.
                var param = Settings.loginAccount + "?shopid=" + Helpers.Settings.InterestCode;
                // The reply is ignored, so the outcome of the binding request has no effect on the
                // navigation that follows.
                postMsg.Completion += ((Result, ee) =>
                {
                    return;
                });

                NetHelper.GetStringByUrl(url + param, postMsg);
            }


        }
    }
}
