/*
 * Runs the login screen. Password login posts the form, and SMS login checks that the phone
 * exists, sends a code, counts down and then verifies the code; both lead into SaveUserInfo, which
 * chooses the next page from JumpPage's runtime type and JumpType. The iWX and iQQ logins only
 * store the jump target in LoginClass and hand off to the platform service. Most taps go through
 * one shared TapGestureRecognizer and are told apart by sender. The isLogin flag allows one login
 * request at a time and must be restored on every result path.
 */
using System;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Services;
using System.Linq;

using com.norvirex.mall.Views.Hongbao;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.Shop;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.MainView;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PinTuan;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using System.Threading.Tasks;

namespace com.norvirex.mall.Views
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// The page that opened the login screen; SaveUserInfo compares its exact runtime type to
        /// decide where to go after login, and a null value sends the user to
        /// ViewHelper.CenterPage.
        /// </summary>
        public Page JumpPage
        {
            get;
            set;
        }
        public Page RemovPage
        {
            get;
            set;
        }
        /// <summary>
        /// Selects the follow-up action once JumpPage's type is known, e.g. "Order" or "Cart" for
        /// ProductDetailsPage; it is also copied into LoginClass before a third-party login.
        /// </summary>
        public string JumpType
        {
            get;
            set;
        }
        iHUD ihud = DependencyService.Get<iHUD>();
        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        /// <summary>
        /// True while no login request is running; Btn_Submit_Clicked and codeLogin set it false
        /// before sending and each result path sets it back.
        /// </summary>
        bool isLogin = true;
        /// <summary>
        /// Lets OnAppearing set up the BindingContext only on the first appearance.
        /// </summary>
        bool isFrist = true;
        /// <summary>
        /// Set back to true whenever a verification-code request or countdown ends, whether it
        /// succeeded or failed.
        /// </summary>
        bool codeState = true;
        /// <summary>
        /// A single recognizer shared by nine views, so Tgr_Tapped must compare sender against each
        /// view to know which one was tapped.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public string Data = "z";
        public LoginPage()
        {
            InitializeComponent();
            // Extra top and bottom padding (35 and 15) keeps content clear of the notch and home
            // indicator on that device class.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            // The bar is hidden because the page supplies its own close image (img_Close).
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            Btn_login.GestureRecognizers.Add(tgr);
            img_delete.GestureRecognizers.Add(tgr);
            img_ispassword.GestureRecognizers.Add(tgr);
            lbl_Reg.GestureRecognizers.Add(tgr);
            lbl_Retrieve.GestureRecognizers.Add(tgr);
            Stack_WX.GestureRecognizers.Add(tgr);
            Stack_QQ.GestureRecognizers.Add(tgr);
            Stack_WX1.GestureRecognizers.Add(tgr);
            ety_Password.TextChanged += Ety_Password_TextChanged;
        }
        /// <summary>
        /// When the password field becomes blank it is masked again and the toggle icon reset, so
        /// the next password typed always starts hidden even if the user had revealed the previous
        /// one.
        /// </summary>
        private void Ety_Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ety_Password.Text))
            {
                Device.BeginInvokeOnMainThread(()=>
                {
                    ety_Password.IsPassword = true;
                    img_ispassword.Text = "\ue60e";
                });
            }
        }
        /// <summary>
        /// Each branch tests one view; since a sender equals at most one of them, only one branch
        /// runs per tap even though the checks are not chained with else.
        /// </summary>
        private async void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(lbl_Reg))
            {
                st_black.IsVisible = false;
                // Awaiting the 250 ms slide to offset 200 lets the share panel finish leaving the
                // screen before it is hidden and the new page is pushed.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
                ViewHelper.OpenPage(new RegPage());
            }
            if (sender.Equals(lbl_Retrieve))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
                ViewHelper.OpenPage(new RetrievePwdPage());
            }
            if (sender.Equals(img_delete))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ety_Account.Text = "";
                });
            }
            // Flips between masked and visible text, swapping the icon glyph to match the new
            // state.
            if (sender.Equals(img_ispassword))
            {
                if (ety_Password.IsPassword)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ety_Password.IsPassword = false;
                        img_ispassword.Text = "\ue60d";
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ety_Password.IsPassword = true;
                        img_ispassword.Text = "\ue60e";
                    });
                }
            }

            // Stack_pwdLogin's visibility is the only record of the chosen mode;
            // TapGestureRecognizer_Tapped toggles it together with Stack_codeLogin.
            if (sender.Equals(Btn_login))
            {
                LoginClass.isShowImage = true;
                if (Stack_pwdLogin.IsVisible)
                {
                    Btn_Submit_Clicked();
                }
                else
                {
                    codeLogin();
                }
            }
            // The outcome of this login does not come back through this method, so the jump
            // target, type and this page are parked in LoginClass for whatever code completes the
            // iWX login.
            if (sender.Equals(Stack_WX))//微信登录
            {
                LoginClass.JumpPage = JumpPage;
                LoginClass.JumpType = JumpType;
                LoginClass.JumpRemvPage = this;
                DependencyService.Get<iWX>().WXLogin();
            }
            if (sender.Equals(Stack_QQ))//qq登录
            {
                LoginClass.JumpPage = JumpPage;
                LoginClass.JumpType = JumpType;
                LoginClass.JumpRemvPage = this;
                DependencyService.Get<iQQ>().QQLogin();
            }
            // Same action as Stack_WX; on iOS OnAppearing hides Stack_WX and shows only this
            // variant.
            if (sender.Equals(Stack_WX1))//微信登录
            {
                LoginClass.JumpPage = JumpPage;
                LoginClass.JumpType = JumpType;
                LoginClass.JumpRemvPage = this;
                DependencyService.Get<iWX>().WXLogin();
            }
        }
        /// <summary>
        /// 密码登录
        /// </summary>
        private void Btn_Submit_Clicked()
        {
            // The network check runs before isLogin is touched, so a failed check leaves the user
            // free to retry at once.
            if (!Common.isNetwork())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络竟然崩溃了，请检查网络");
                });
                return;
            }
            // Only one password login may be in flight; a second tap shows a toast and returns
            // without sending.
            if (!isLogin)
            {
                ihud.Show_Toast("登录中请稍后......");
                return;
            }
            else
            {
                isLogin = false;
            }

            // Both fields must contain non-whitespace text; otherwise the else branch shows a
            // prompt and releases isLogin.
            if (!string.IsNullOrWhiteSpace(ety_Account.Text) && !string.IsNullOrWhiteSpace(ety_Password.Text))//判断输入的用户名和密码不为空
            {
                // The trimmed values are used both for the request and for what is later stored in
                // LoginClass and Settings.
                string loginAccount = ety_Account.Text.Trim();
                string loginPassword = ety_Password.Text.Trim();

                string uri = Common.appDomain + "account/login/";

                // Account and password are URL-encoded before they are joined into the form body.
                string body = "MemLoginID=" + Uri.EscapeDataString(loginAccount) + "&Pwd=" + Uri.EscapeDataString(loginPassword);
                // The continuation may run off the UI thread, which is why every UI change inside
                // it is posted with Device.BeginInvokeOnMainThread.
                NetHelper.Post_FormData(uri, body ?? "").ContinueWith(t =>
                {
                    // A faulted task still has its Exception read here. The RanToCompletion check
                    // below means a cancelled task shows no message at all. The next continuation
                    // resets isLogin once this one has finished.
                    if (t.Exception != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("登录异常:" + t.Exception.Message);
                        });
                        isLogin = true;
                        return;
                    }

                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        // The "return" field picks the outcome: "200" means accepted, "404" means
                        // wrong account or password, and any other value gets a generic error.
                        var jsondata = NetHelper.LoadTryTwo(t.Result);
                        if (jsondata["return"].ToString() == "200")
                        {
                            // An accepted login without a mobile number does not save a session
                            // here; instead the credentials and MemLoginID are parked in
                            // LoginClass and BindingMobilePage is opened so the phone can be bound
                            // first.
                            if (string.IsNullOrEmpty(jsondata["Mobile"].ToString()))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    BindingMobilePage bindingMobilePage = new BindingMobilePage();
                                    LoginClass.type = "账号统一";
                                    LoginClass.loginid = loginAccount;
                                    LoginClass.loginpwd = loginPassword;
                                    LoginClass.melogid = jsondata["MemLoginID"].ToString();
                                    ViewHelper.OpenPage(bindingMobilePage);
                                    ety_Password.Text = "";
                                });
                                isLogin = true;
                                return;
                            }
                            else
                            {
                                // When Fatherid is present the session is saved and reported under
                                // it rather than under MemLoginID; for example MemLoginID "a" with
                                // Fatherid "b" calls SaveUserInfo("b") and Statisticalin("b"),
                                // while LoginClass.loginid below still becomes "a".
                                if (string.IsNullOrEmpty(jsondata["Fatherid"].ToString()))
                                {
                                    // SaveUserInfo is async void, so this call returns at its
                                    // first await and the toast and statistics call below run
                                    // without waiting for its navigation.
                                    SaveUserInfo(jsondata["MemLoginID"].ToString());
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("登录成功");
                                        ety_Password.Text = "";
                                        isLogin = true;
                                    });
                                    iStatistical.Statisticalin(jsondata["MemLoginID"].ToString());
                                }
                                else
                                {
                                    SaveUserInfo(jsondata["Fatherid"].ToString());
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("登陆成功");
                                        ety_Password.Text = "";
                                        isLogin = true;
                                    });
                                    iStatistical.Statisticalin(jsondata["Fatherid"].ToString());
                                }
                                LoginClass.loginid = jsondata["MemLoginID"].ToString();
                                LoginClass.loginpwd = loginPassword;
                                Settings.loginPassword = loginPassword;
                            }
                            isLogin = true;
                        }
                        else if (jsondata["return"].ToString() == "404")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("账号密码不正确！");
                                isLogin = true;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("登录接口出现异常！");
                                isLogin = true;
                            });
                        }
                    }
                }).ContinueWith(t => isLogin = true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入账户名和密码！");
                    isLogin = true;
                });
            }
        }
        /// <summary>
        /// On iOS the QQ and Stack_1/Stack_2 entries are hidden and only Stack_WX1 stays visible,
        /// and only when iWX.Visible() reports true; when it reports false every third-party entry
        /// is hidden.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform.ToString() == Device.iOS)
            {
                bool show = DependencyService.Get<iWX>().Visible();
                Stack_WX1.IsVisible = true;
                if (!show)
                {
                    Stack_WX1.IsVisible = false;
                    Stack_WX.IsVisible = false;
                }
                Stack_WX.IsVisible = false;
                Stack_QQ.IsVisible = false;
                Stack_QQ.IsVisible = false;
                Stack_1.IsVisible = false;
                Stack_2.IsVisible = false;
            }

            // On the first appearance only, the BindingContext becomes a Label whose HeightRequest
            // is 8% of App.ScreenHeight, e.g. 64 for a height of 800; later appearances keep that
            // same context.
            if (isFrist)
            {
                Label label = new Label();
                label.HeightRequest = App.ScreenHeight * (0.08);
                this.BindingContext = label;
                isFrist = false;
            }
        }
        /// <summary>
        /// Dismisses any HUD still showing when the page leaves, so feedback from a pending request
        /// is not left over the next page.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
        /// <summary>
        /// Hardware back pops the whole app navigation stack to its root instead of just this page;
        /// returning true stops the default back handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }
        /// <summary>
        /// 保存用户登陆信息
        /// </summary>
        /// <param name="text"></param>
        public async void SaveUserInfo(string text)
        {
            // The user info is saved first; every routing decision below runs only after that
            // await completes.
            await Common.SaveUserInfo(text);
            string photoUrl = LoginClass.Login_Photo;


            // Any exception while choosing a route ends the method silently with the login page
            // still open; the posted lambdas run later on the main thread, outside this try.
            try
            {
                // The red-packet redirect takes priority over JumpPage, and clearing ishongbao
                // makes it happen only once.
                if (LoginClass.ishongbao && LoginClass.IsRecieve.Equals("1"))
                {
                    LoginClass.ishongbao = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new HongbaoCenter());
                        ViewHelper.RemovePage(this);
                    });
                    return;
                }
                // Without a caller to return to, the centre page is opened and the login page
                // removed from the stack.
                if (JumpPage == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(ViewHelper.CenterPage);
                        ViewHelper.RemovePage(this);
                    });
                    return;
                }

                // Matching on FullName of the exact runtime type means a subclass of a listed page
                // does not match any branch.
                if (JumpPage.GetType().FullName == typeof(ProductDetailsPage).FullName)
                {
                    // On Android-style platforms the product page is asked to continue the
                    // interrupted action before the login page is removed; on iOS the login page
                    // is only removed.
                    if (JumpType == "Order")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform.ToString() == Device.iOS)
                            {
                                ViewHelper.RemovePage(this);
                            }
                            else
                            {
                                ((ProductDetailsPage)JumpPage).Open_OrderDetailPage();
                                ViewHelper.RemovePage(this);
                            }
                        });
                        return;
                    }
                    else if (JumpType == "Cart")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform.ToString() == Device.iOS)
                            {
                                ViewHelper.RemovePage(this);
                            }
                            else
                            {
                                ((ProductDetailsPage)JumpPage).Open_CartPage();
                                ViewHelper.RemovePage(this);
                            }
                        });
                        return;
                    }
                    else if (JumpType == "Collect")
                    {
                        // Collect and both voucher types just drop the login page so the product
                        // page shows again with the user logged in.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                        });
                        return;
                    }
                    else if (JumpType == "DetailsVoucher")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                        });
                        return;
                    }
                    else if (JumpType == "ShopVoucher")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                        });
                        return;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform.ToString() == Device.iOS)
                            {
                                ViewHelper.RemovePage(this);
                            }
                            else
                            {
                                var page =(ProductDetailsPage)JumpPage;
                                ViewHelper.RemovePage(this);
                            }
                        });
                        return;
                    }
                }
                // Shop details needs no follow-up; removing the login page reveals it again.
                if (JumpPage.GetType().FullName == typeof(ShopDetailsPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(this);
                    });
                    return;
                }
                // The login page is removed before OpenCartPage so the cart is pushed above the
                // main page rather than above the login screen.
                if (JumpPage.GetType().FullName == typeof(MainPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(this);
                        ((MainPage)JumpPage).OpenCartPage();

                    });
                    return;
                }
                if (JumpPage.GetType().FullName == typeof(CategoryPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(this);
                        ((CategoryPage)JumpPage).OpenCartPage();
                    });

                    return;
                }
                if (JumpPage.GetType().FullName == typeof(CategoryPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(JumpPage);
                        ViewHelper.OpenPage(new AgentOrderPage());
                    });
                    return;
                }
                // For these three page types a fresh instance is opened after the login page is
                // removed, rather than going back to JumpPage itself.
                if (JumpPage.GetType().FullName == typeof(NoAgentPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(this);
                        ViewHelper.OpenPage(new NoAgentPage());
                    });
                    return;
                }
                if (JumpPage.GetType().FullName == typeof(VipListPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(this);
                        ViewHelper.OpenPage(new VipListPage());
                    });
                    return;
                }
                if (JumpPage.GetType().FullName == typeof(FreeNaPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(this);
                        ViewHelper.OpenPage(new FreeNaPage());
                    });
                    return;
                }
                // For the group-buying pages only the listed JumpType values navigate; any other
                // value falls through and leaves the login page open, e.g. PinTuanDetailPage with
                // JumpType "Order".
                if (JumpPage.GetType().FullName == typeof(PinTuanDetailPage).FullName)
                {
                    if (JumpType == "Pintuan")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform.ToString() == Device.iOS)
                            {
                                ViewHelper.RemovePage(this);
                            }
                            else
                            {
                                ((PinTuanDetailPage)JumpPage).提交结算();
                                ViewHelper.RemovePage(this); 
                            }

                        });
                        return;
                    }
                }
                else if (JumpPage.GetType().FullName == typeof(PinTuanListPage).FullName)
                {
                    if (JumpType == "PintuanMYList")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform.ToString() == Device.iOS)
                            {
                                ViewHelper.RemovePage(this);
                            }
                            else
                            {
                                ((PinTuanListPage)JumpPage).查看我的拼团();
                                ViewHelper.RemovePage(this);
                            }

                        });
                        return;
                    }
                    if (JumpType == "PintuanList")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform.ToString() == Device.iOS)
                            {
                                ViewHelper.RemovePage(this);
                            }
                            else
                            {
                                ((PinTuanListPage)JumpPage).查看我参加的团();
                                ViewHelper.RemovePage(this);
                            }
                        });
                        return;
                    }
                }
                else if (JumpPage.GetType().FullName == typeof(PinTuanLiji).FullName)
                {
                    if (JumpType == "pintuanliji")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform.ToString() == Device.iOS)
                            {
                                ViewHelper.RemovePage(this);
                            }
                            else
                            {
                                ((PinTuanLiji)JumpPage).拼团商品();
                                ViewHelper.RemovePage(this);
                            }
                        });
                        return;
                    }
                }else if (JumpPage.GetType().FullName == typeof(VipContenPage).FullName){
                    if (JumpType == "vipcontent")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform.ToString() == Device.iOS)
                            {
                                ViewHelper.RemovePage(this);
                            }
                            else
                            {
                                var vippage = (VipContenPage)JumpPage;
                                ViewHelper.RemovePage(this);
                            }
                        });
                        return;
                    }
                }
                else if(JumpPage.GetType().FullName == typeof(VipTaskPage).FullName){
                    // VIP task, VIP detail and TourchPage simply remove the login page, whatever
                    // JumpType is.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Device.RuntimePlatform.ToString() == Device.iOS)
                        {
                            ViewHelper.RemovePage(this);
                        }
                        else
                        {
                            var vippage = (VipTaskPage)JumpPage;
                            ViewHelper.RemovePage(this);
                        }
                    });
                }else if (JumpPage.GetType().FullName == typeof(VipDetilPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Device.RuntimePlatform.ToString() == Device.iOS)
                        {
                            ViewHelper.RemovePage(this);
                        }
                        else
                        {
                            var vippage = (VipDetilPage)JumpPage;
                            ViewHelper.RemovePage(this);
                        }
                    });
                }else if (JumpPage.GetType().FullName == typeof(TourchPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Device.RuntimePlatform.ToString() == Device.iOS)
                        {
                            ViewHelper.RemovePage(this);
                        }
                        else
                        {
                            var vippage = (TourchPage)JumpPage;
                            ViewHelper.RemovePage(this);
                        }
                    });
                }

              
            }
            catch
            {
                return;
            }

        }

        /// <summary>
        /// The label's own text stores the current mode: it always names the other mode, and each
        /// tap swaps the text and which input stack is visible.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(lbl_LoginType))
            {
                if (lbl_LoginType.Text.Equals("短信验证码登录"))
                {
                    lbl_LoginType.Text = "密码登录";
                    Stack_pwdLogin.IsVisible = false;
                    Stack_codeLogin.IsVisible = true;

                }
                else
                {
                    lbl_LoginType.Text = "短信验证码登录";
                    Stack_pwdLogin.IsVisible = true;
                    Stack_codeLogin.IsVisible = false;
                }
            }
            // Code requests are accepted only while lbl_message shows its idle prompt; during the
            // countdown it shows "Ns", so taps on it do nothing until GetVerifyCode restores the
            // prompt.
            if (sender.Equals(lbl_message))
            {
                if (lbl_message.Text.Equals("获取验证码"))
                {
                    // The phone must be non-blank and pass Common.IsTelphone before any request is
                    // made.
                    if (string.IsNullOrWhiteSpace((ety_Account.Text ?? "").Trim()))
                    {
                        ihud.Show_Toast("请先输入电话");
                        return;
                    }
                    if (!Common.IsTelphone(ety_Account.Text.Trim()))
                    {
                        ihud.Show_Toast("请输入正确的手机号码");
                        return;
                    }
                    string phoneid = ety_Account.Text.Trim();
                    // The account-exists response is inspected as raw text: "true" anywhere
                    // triggers the SMS send, "false" shows the register hint, and "true" is
                    // checked first.
                    string url = Common.appDomain + "account/userexist/" + phoneid;
                    AsyncMsg asyncMsg = new AsyncMsg();
                    // Any exception while handling the response is swallowed with no message and
                    // codeState left unchanged.
                    asyncMsg.Completion += delegate (object objectData, string ee)
                    {
                        try
                        {
                            JObject jsondata_work = NetHelper.LoadTryTwo(objectData.ToString());
                            if (string.IsNullOrEmpty(jsondata_work.ToString()))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("账号验证失败");
                                    codeState = true;

                                });
                                return;
                            }
                            else
                            {
                                if (jsondata_work.ToString().Contains("true"))
                                {
                                    获取验证码(phoneid);
                                }
                                else if (jsondata_work.ToString().Contains("false"))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Toast("您还不是会员，快去注册吧");
                                        codeState = true;

                                    });
                                }
                            }
                        }
                        catch
                        {
                            return;
                        }
                    };
                    // Unlike the other failure paths, this toast is not posted to the main thread.
                    asyncMsg.Cancel += delegate (object errordata, string error)
                    {
                        ihud.Show_Toast("验证手机失败");
                        codeState = true;
                    };
                    NetHelper.GetStringByUrl(url, asyncMsg);
                }
            }
        }
        /// <summary>
        /// Asks the server to send the SMS code; a "result" of "0" means it was sent, and only then
        /// does the countdown start.
        /// </summary>
        private void 获取验证码(string iphoneid)
        {
            AsyncMsg asyncMsg = new AsyncMsg();
            string url = Common.appDomain + "imms/checkmobile/?Mobile=" + iphoneid + "&key=0";
            asyncMsg.Completion += delegate (object objectData, string ee)
            {
                try
                {
                    JObject jsondata_work = NetHelper.LoadTryTwo(objectData.ToString());
                    // An empty JSON text or a non-zero "result" is treated as a failed send.
                    if (string.IsNullOrEmpty(jsondata_work.ToString()) || jsondata_work["result"].ToString() != "0")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("短信发送失败，请稍后再试！");
                            codeState = true;
                        });
                        return;
                    }
                    // The countdown starts only after the send succeeds, so a failed send leaves
                    // lbl_message tappable.
                    GetVerifyCode();
                }
                catch
                {
                    return;
                }
            };
            asyncMsg.Cancel += delegate (object errorData, string error)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("系统繁忙，请稍后重试");
                    codeState = true;

                });
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }
        //秒数的变更
        private void GetVerifyCode()
        {
            // The label starts at "60s" and drops by one each second; the timer callback returns
            // result > 0, so it stops on the tick that reaches 0, which overwrites "0s" with the
            // idle prompt and re-enables code requests.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The closure captures and updates this local on each tick; subtracting 1 from 60
                // stays exact in a float, so the == 0 test is reached after 60 ticks.
                float initialSeconds = 60;
                lbl_message.TextColor = Color.FromHex("#363636");

                lbl_message.Text = initialSeconds + "s";
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    float result = initialSeconds - 1;
                    lbl_message.Text = result + "s";
                    initialSeconds = result;

                    if (result == 0)
                    {
                        lbl_message.TextColor = Color.FromHex("#9e9e9e");
                        lbl_message.Text = "获取验证码";
                        codeState = true;
                    }
                    return result > 0;
                });
            });

        }
        /// <summary>
        /// Checks run in order (phone present, phone format, code present), and all of them return
        /// before isLogin is touched, so invalid input never blocks a later attempt.
        /// </summary>
        private void codeLogin()
        {
            string phoneid = (ety_Account.Text ?? "").Trim();
            string checkcode = (Ety_code.Text ?? "").Trim();
            if (string.IsNullOrWhiteSpace(phoneid))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，手机号码不能为空哦");
                });
                return;
            }
            if (!Common.IsTelphone(ety_Account.Text.Trim()))
            {
                ihud.Show_Toast("请输入正确的手机号码");
                return;
            }
            if (string.IsNullOrWhiteSpace(checkcode))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，验证码不能为空哦");
                });
                return;
            }

            // A tap while a code login is in flight is ignored silently, unlike the toast shown by
            // the password path.
            if (!isLogin)
            {
                return;
            }
            isLogin = false;
            // The server verdict is in "result", compared to "PASS" after ToUpper, so any casing
            // is accepted.
            string url = Common.appDomain + "imms/CheckCodeNew/?mobile=" + phoneid + "&code=" + checkcode;
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += delegate (object objectData, string ee)
            {
                try
                {
                    JObject jsondata_work = NetHelper.LoadTryTwo(objectData.ToString());
                    // On rejection the code field is cleared and lbl_message is reset to its
                    // prompt so a new code can be requested.
                    if (string.IsNullOrEmpty(jsondata_work.ToString()) || jsondata_work["result"].ToString().ToUpper() != "PASS")
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("对不起，验证失败。请检查验证码是否正确");
                            lbl_message.Text = "获取验证码";
                            Ety_code.Text = "";
                            isLogin = true;
                        });
                    }
                    else
                    {
                        // A passed check with a member id saves the session through SaveUserInfo,
                        // which also performs the navigation for this path.
                        if (!string.IsNullOrEmpty(jsondata_work["memloginid"].ToString()))
                        {
                            //保存账户登录
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_message.Text = "获取验证码";
                                Ety_code.Text = "";
                            });
                            SaveUserInfo(jsondata_work["memloginid"].ToString());//保存登录信息
                            isLogin = true;
                        }
                    }
                }
                catch
                {
                    // A malformed response releases the gate without showing any message.
                    isLogin = true;
                }
                return;
            };
            // A failed request shows a toast and releases isLogin so the user can try again.
            asyncMsg.Cancel += delegate (object errorData, string error)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("验证有误，请稍后再试");
                });
                isLogin = true;
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }

        /// <summary>
        /// Shows or hides the slide-up share panel st_fenxiang together with the dim overlay
        /// st_black; TranslateTo takes x, y and a duration in milliseconds.
        /// </summary>
        async void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
            if (sender.Equals(lbl_More))
            {
                // The panel is moved to the off-screen offset 200 first, so the slide to 0 always
                // starts from the same place even if it was already showing.
                await st_fenxiang.TranslateTo(0, 200, 250);

                st_black.IsVisible = true;

                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;

            }
            else if (sender.Equals(Fra_close))
            {
                // The overlay is hidden before the panel slides out, and the panel's IsVisible is
                // cleared only after the animation ends.
                st_black.IsVisible = false;

                await st_fenxiang.TranslateTo(0, 200, 250);

                st_fenxiang.IsVisible = false;

            }
            else if (sender.Equals(st_black))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
        }
    }
}
