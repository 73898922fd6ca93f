/*
 * Runs the first step of password recovery: the user types an account, and the page checks it
 * against the server with three chained GET requests before opening the verification page. One tap
 * recognizer serves the close icon, the clear icon and the confirm button, and Tgr_Tapped tells
 * them apart by sender. The chain checks that the account exists, then fetches its bound mobile
 * and login id into public properties, then calls the SMS endpoint. Only when that endpoint
 * returns result "0" is RetrievePwdVerifyPage opened with this page as OwnerPage, and that page
 * reads userMobile and userMemloginid back through it. The isReg flag blocks overlapping
 * submissions until some branch of the chain resets it.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    public partial class RetrievePwdPage : ContentPage
    {
        public string _userMemloginid;
        public string _userMobile;

        /// <summary>
        /// Filled from the account details' MemLoginID in the second request; RetrievePwdVerifyPage
        /// reads it through OwnerPage when it submits the new password.
        /// </summary>
        public string userMemloginid
        {
            get { return _userMemloginid; }
            set { _userMemloginid = value; }
        }

        /// <summary>
        /// Filled from the account details' Mobile; the verify page displays it and sends codes to
        /// it.
        /// </summary>
        public string userMobile
        {
            get { return _userMobile; }
            set { _userMobile = value; }
        }
        /// <summary>
        /// True while no request chain is running. Btn_Confirm_Clicked clears it before validating,
        /// and each completion, error, catch and cancel branch sets it back, so a second tap in
        /// between only shows a wait toast.
        /// </summary>
        private bool isReg = true;
        /// <summary>
        /// Shared by three views; Tgr_Tapped dispatches on the sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// HUD service for toasts and errors, fetched as the global instance rather than a new one
        /// per page.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);

        public RetrievePwdPage()
        {
            InitializeComponent();
            // When Common.IsIphoneX is true, 35 units of top padding and 15 of bottom padding are
            // added around the content.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            // The page supplies its own close icon, so the navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            img_delete.GestureRecognizers.Add(tgr);
            Btn_login.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// Each step is an AsyncMsg whose Completion handler starts the next request, so the three
        /// requests run strictly in order; UI work inside the handlers is posted to the main
        /// thread.
        /// </summary>
        private void Btn_Confirm_Clicked()
        {
            // Offline: toast and return before isReg is touched, so the flag stays true.
            if (!Common.isNetwork())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                });
                return;
            }

            // A chain is still running; reject this tap without starting another.
            if (!isReg)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请稍后，正在验证你的账号");
                });
                return;
            }
            // Cleared before the input check, so the empty-input branch below must restore it too.
            isReg = false;
            if (!string.IsNullOrWhiteSpace(ety_Account.Text))
            {
                // The trimmed account is captured by the closures and reused in the second URL.
                string strAccount = ety_Account.Text.Trim();
                string strAccountURL = Common.appDomain + "account/userexist/" + strAccount;
                AsyncMsg re = new AsyncMsg();
                re.Completion += delegate (object sender, string ee)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // LoadTryTwo turns the response text into a JObject; any exception
                            // while parsing or indexing lands in the catch below, which only
                            // re-enables submission.
                            JObject JOs = NetHelper.LoadTryTwo(sender.ToString());
                            // The "return" value is compared lower-cased with "true"; any other
                            // value goes to the not-registered branch, while a missing key throws
                            // into the catch.
                            if (!string.IsNullOrEmpty(JOs.ToString()) && JOs["return"].ToString().ToLower() == "true")
                            {
                                // Second request: account details, which supply the bound mobile
                                // and login id.
                                string URL1 = Common.appDomain + "account/" + strAccount;
                                AsyncMsg re1 = new AsyncMsg();
                                re1.Completion += delegate (object sender1, string ee1)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        try
                                        {
                                            JObject JOs1 = NetHelper.LoadTryTwo(sender1.ToString());
                                            string strMobile = JOs1["AccoutInfo"]["Mobile"].ToString();
                                            string strMemloginid = JOs1["AccoutInfo"]["MemLoginID"].ToString();
                                            // Only an account with a non-empty mobile continues;
                                            // both values are stored before the third request so
                                            // the verify page can read them.
                                            if (!string.IsNullOrEmpty(strMobile))
                                            {
                                                userMobile = strMobile;
                                                userMemloginid = strMemloginid;
                                                // Third request: the SMS endpoint for that mobile
                                                // with key=0; a result of "0" counts as success.
                                                string URL2 = Common.appDomain + "imms/checkmobile/?Mobile=" + strMobile + "&key=0";
                                                AsyncMsg re2 = new AsyncMsg();
                                                re2.Completion += delegate (object temp, string eeee)
                                                {
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        JObject JOs2 = NetHelper.LoadTryTwo(temp.ToString());
                                                        // The null-conditional checks let a null or key-less
                                                        // reply fall into the error branch instead of
                                                        // throwing.
                                                        if (JOs2 != null && !string.IsNullOrEmpty(JOs2.ToString()) && JOs2["result"]?.ToString() == "0")
                                                        {
                                                            // OwnerPage is how the verify page reaches
                                                            // userMobile and userMemloginid.
                                                            var rpvp = new RetrievePwdVerifyPage()
                                                            {
                                                                OwnerPage = this
                                                            };
                                                            ViewHelper.OpenPage(rpvp, false, false);
                                                            isReg = true;
                                                        }
                                                        else
                                                        {
                                                            // Shows the server's detail text, or an empty error
                                                            // when there is none.
                                                            ihud.Show_Error(JOs2?["detail"]?.ToString() ?? "");
                                                            isReg = true;
                                                        }
                                                    });
                                                };
                                                // The Cancel handler only re-enables submission; no
                                                // message is shown.
                                                re2.Cancel += delegate (object errorData, string error)
                                                {
                                                    Device.BeginInvokeOnMainThread(() => isReg = true);
                                                };
                                                NetHelper.GetStringByUrl(URL2, re2);
                                            }
                                            else
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ihud.Show_Toast("该账户并未绑定手机！");
                                                    isReg = true;
                                                });
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // A parsing or indexing failure silently re-enables
                                            // submission.
                                            isReg = true;
                                        }
                                    });
                                };
                                re1.Cancel += delegate (object errorData, string error)
                                {
                                    Device.BeginInvokeOnMainThread(() => isReg = true);
                                };
                                NetHelper.GetStringByUrl(URL1, re1);
                            }
                            else
                            {
                                // Account not found: this page is removed and the registration
                                // page opened in its place, so it is not stacked on top.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("该账号还没有注册哦，快去注册吧");
                                    RegPage regpage = new RegPage();
                                    ViewHelper.RemovePage(this);
                                    ViewHelper.OpenPage(regpage, false, false);
                                    isReg = true;
                                });
                            }
                        }
                        catch (Exception e)
                        {
                            isReg = true;
                        }
                        

                    });

                };
                re.Cancel += delegate (object errorData, string error)
                {
                    Device.BeginInvokeOnMainThread(() => isReg = true);
                };
                // Starts the first request; the method returns at once and everything after
                // happens in the handlers.
                NetHelper.GetStringByUrl(strAccountURL, re);
            }
            else
            {
                // Blank account: warn and re-enable.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入手机号或验证码！");
                    isReg = true;
                });
            }
        }
        /// <summary>
        /// Close pops the page, the delete icon empties the account entry, and the login button
        /// starts the lookup chain.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(img_delete))
            {
                Device.BeginInvokeOnMainThread(() =>                               //被点击后将输入框内容换成空字符
                {
                    ety_Account.Text = "";
                });
            }
            else if (sender.Equals(Btn_login))
            {
                Btn_Confirm_Clicked();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismisses any HUD still showing so it does not stay up after the page goes away.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
    }
}
