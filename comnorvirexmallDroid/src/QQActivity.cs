/*
 * Runs QQ sign-in and QQ sharing as title-less, translucent Android activities that hand control
 * to the Tencent SDK and finish once its callbacks report back. For sign-in, OnCreate starts the
 * SDK login, OnActivityResult routes the SDK result into LoginListener, which stores the token and
 * openid on the shared static Tencent instance and requests the QQ profile. UserInfoListener then
 * registers that profile with the mall server, loads the account into the static LoginClass and
 * Settings, and opens the page recorded in LoginClass.JumpPage. For sharing, QQShareActivity
 * builds an SDK bundle from its Intent extras and reports the outcome in a toast. Network
 * continuations run off the UI thread, so the page changes and toasts they raise go through
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.OS;
using Android.App;
using Android.Views;
using Org.Json;
using Newtonsoft.Json.Linq;
using Com.Tencent.Tauth;
using Com.Tencent.Connect;
using Android.Content;
using Android.Widget;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Com.Umeng.Analytics;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.Hongbao;
using com.norvirex.mall.Views.PinTuan;
using Xamarin.Forms;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Shop;
namespace com.norvirex.mall.Droid
{
    /// <summary>
    /// No content view is ever set, so with the translucent theme the only things the user sees are
    /// SDK screens and toasts.
    /// </summary>
    [Activity(Label = "QQActivity", Theme = "@android:style/Theme.Translucent")]
    public class QQActivity : Activity
    {
        private static string APPID = "YOUR_QQ_APP_ID";
        /// <summary>
        /// Static, so every QQActivity instance and both nested listeners share it. It is created
        /// on the first OnCreate and reused after that. The listeners reach it as
        /// QQActivity.mTencent.
        /// </summary>
        private static Tencent mTencent;
        /// <summary>
        /// Set to "all" in OnCreate and passed as the permission scope of the login request.
        /// </summary>
        string scope;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Requesting a window feature only works before content is added, which is why it
            // comes right after base.OnCreate.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            
            if (mTencent == null)
            {
                mTencent = Tencent.CreateInstance(APPID, this);
            }

            scope = "all";
            var listener = new LoginListener() { qqActivity = this };

            // Login starts only when the SDK reports no valid session. With a valid session,
            // nothing further is started here, and no listener callback follows from this method.
            if (!mTencent.IsSessionValid)
            {
                mTencent.Login(this, scope, listener);
            }
        }

        /// <summary>
        /// The SDK returns the login result through this activity's OnActivityResult.
        /// OnActivityResultData parses it and calls the matching LoginListener method. The listener
        /// from OnCreate isn't kept, so a new one pointing at this same activity is built here.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            var listener = new LoginListener() { qqActivity = this };
            // Convert.ToInt32 turns the Result enum into the raw Android code the SDK expects. For
            // example, Result.Ok becomes -1 and Result.Canceled becomes 0.
            Tencent.OnActivityResultData(requestCode, Convert.ToInt32(resultCode), data, listener);
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Logs the shared instance out whenever this activity is destroyed, whether or not the
            // sign-in went through.
            mTencent.Logout(this);
        }

        //QQ授权，openid,openKey
        private class LoginListener : Java.Lang.Object, Com.Tencent.Tauth.IUiListener
        {
            /// <summary>
            /// Supplies the context for toasts and is the activity finished on each outcome. It
            /// must be set, as the object initializers do, before the listener reaches the SDK.
            /// </summary>
            public QQActivity qqActivity;
            /// <summary>
            /// Cancel and error each show a toast and finish the activity, ending the sign-in
            /// attempt.
            /// </summary>
            public void OnCancel()
            {
                Toast.MakeText(qqActivity, "登录授权取消", ToastLength.Long).Show();
                qqActivity.Finish();
            }

            /// <summary>
            /// Handles the SDK's login JSON. The token, expiry and openid must be stored on the
            /// shared instance before getUserInfo runs, because the profile request is built from
            /// mTencent.QQToken.
            /// </summary>
            public void OnComplete(Java.Lang.Object p0)
            {
                //获取openid和openkey、access_token
                if (null == p0)
                {
                    // A null result returns without a toast and without finishing the activity.
                    return;
                }
                try
                {
                    // GetString throws JSONException when any of the three keys is absent. The
                    // catch below turns that into a toast and closes the activity.
                    JSONObject obj = (JSONObject)p0;
                    string openid = obj.GetString("openid");
                    string access_token = obj.GetString("access_token");
                    string expires = obj.GetString("expires_in");

                    QQActivity.mTencent.SetAccessToken(access_token, expires);
                    QQActivity.mTencent.OpenId = openid;

                    getUserInfo(openid);

                }
                catch (JSONException e)
                {
                    Toast.MakeText(qqActivity, e.Message, ToastLength.Long).Show();
                    qqActivity.Finish();
                }
            }
            public void OnError(Com.Tencent.Tauth.UiError p0)
            {
                Toast.MakeText(qqActivity, "登录授权出错", ToastLength.Long).Show();
                qqActivity.Finish();
            }

            /// <summary>
            /// Builds a UserInfo request from the token just stored. The openid is passed along to
            /// UserInfoListener separately, because only nickname, photo and gender are read from
            /// the profile response.
            /// </summary>
            public void getUserInfo(string openid)
            {
                Com.Tencent.Connect.Auth.QQToken qt = mTencent.QQToken;
                UserInfo qzone = new UserInfo(qqActivity, qt);
                UserInfoListener info = new UserInfoListener() { thisActivity = qqActivity, openid = openid };

                qzone.GetUserInfo(info);
            }
        }

        //获取用户信息
        private class UserInfoListener : Java.Lang.Object, Com.Tencent.Tauth.IUiListener
        {
            /// <summary>
            /// Filled in by getUserInfo. It becomes the QQ field of the registration form.
            /// </summary>
            public string openid = string.Empty;
            public QQActivity thisActivity;
            public void OnCancel()
            {
                Toast.MakeText(thisActivity, "获取用户信息取消", ToastLength.Long).Show();
                thisActivity.Finish();

            }

            /// <summary>
            /// Reads the QQ profile and posts it to account/QQRegist. The continuation then decides
            /// between binding a phone, loading the account, or reporting failure.
            /// </summary>
            public void OnComplete(Java.Lang.Object p0)
            {
                //获取qq上用户资料
                if (null == p0)
                {
                    return;
                }
                try
                {
                    JSONObject obj = (JSONObject)p0;
                    string openid = this.openid;
                    string nickname = obj.GetString("nickname");
                    string figureurl_qq_2 = obj.GetString("figureurl_qq_2");
                    string sex = obj.GetString("gender");

                    // A gender equal to the exact literal "男" gives Sex=0. Every other value,
                    // including an empty one, gives Sex=1.
                    int Codes = sex == "男" ? 0 : 1;

                    // Each text value is URL-encoded, so spaces, ampersands or non-ASCII nicknames
                    // can't break the form body. For example, "a&b" is sent as "a%26b". Sex is an
                    // int and is appended as is.
                    NetHelper.Post_FormData(Common.appDomain + "account/QQRegist",
                        "QQ=" + System.Net.WebUtility.UrlEncode(openid) +
                        "&RealName=" + System.Net.WebUtility.UrlEncode(nickname) +
                        "&Photo=" + System.Net.WebUtility.UrlEncode(figureurl_qq_2) +
                        "&Sex=" + Codes).ContinueWith(t =>
                        {
                            // A faulted POST shows its message and ends the flow without reading
                            // any response.
                            if (t.Exception != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Toast.MakeText(thisActivity, "登录错误" + t.Exception.Message, ToastLength.Long).Show();
                                });
                                thisActivity.Finish();
                                return;
                            }
                            if (t.Status == TaskStatus.RanToCompletion)
                            {
                                string result = t.Result;
                                JObject Login_Obj = NetHelper.LoadTryTwo(result);
                                // The parsed object is judged by its text form. Empty text shows a
                                // generic error and closes the activity.
                                if (!string.IsNullOrEmpty(Login_Obj.ToString()))
                                {
                                    // Success is taken to be the raw response text containing
                                    // "200" anywhere, not a parsed status field.
                                    if (result.Contains("200"))
                                    {
                                        // An empty Mobile sends the user to BindingMobilePage.
                                        // Before that, LoginClass is primed with Memloginid and an
                                        // empty password. SaveUserInfo is not called on this path.
                                        if (string.IsNullOrEmpty(Login_Obj["Mobile"].ToString()))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                LoginClass.type = "账号统一";
                                                LoginClass.loginid = Login_Obj["Memloginid"].ToString();
                                                LoginClass.melogid = Login_Obj["Memloginid"].ToString();
                                                LoginClass.loginpwd = "";

                                                ViewHelper.OpenPage(new BindingMobilePage(), false, false);

                                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                                thisActivity.Finish();
                                            });
                                            return;
                                        }
                                        else if (string.IsNullOrEmpty(Login_Obj["Fatherid"].ToString()))
                                        {
                                            SaveUserInfo(Login_Obj["Memloginid"].ToString());

                                            //友盟统计登录
                                            MobclickAgent.OnProfileSignIn("QQ", Login_Obj["Memloginid"].ToString());
                                        }
                                        else
                                        {
                                            SaveUserInfo(Login_Obj["Fatherid"].ToString());
                                            MobclickAgent.OnProfileSignIn("QQ", Login_Obj["Fatherid"].ToString());
                                        }
                                        // SaveUserInfo only starts its request, so these lines run
                                        // without waiting for it. loginid ends up as Memloginid
                                        // even when the Fatherid account was loaded.
                                        LoginClass.loginid = Login_Obj["Memloginid"].ToString();
                                        LoginClass.loginpwd = "";
                                    }
                                    else
                                    {
                                        // The response parsed but lacked "200", so a login-failure
                                        // toast is shown and the activity closes.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Toast.MakeText(thisActivity, "登录失败", ToastLength.Long).Show();
                                            thisActivity.Finish();
                                        });
                                    }
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Toast.MakeText(thisActivity, "登录错误", ToastLength.Long).Show();
                                        thisActivity.Finish();
                                    });
                                }
                            }
                        });
                }
                catch (JSONException e)
                {
                    Toast.MakeText(thisActivity, e.Message, ToastLength.Long).Show();
                    thisActivity.Finish();
                }

            }
            public void OnError(Com.Tencent.Tauth.UiError p0)
            {
                Toast.MakeText(thisActivity, "获取用户信息出错", ToastLength.Long).Show();
                thisActivity.Finish();
            }

            /// <summary>
            /// Fetches account/{text} and copies the AccoutInfo fields into LoginClass and
            /// Settings. It then runs SetDistribution and opens the follow-up page. Any exception
            /// is caught below and shown as a toast before finishing. This covers a failed request
            /// rethrown by t.Result, a missing field whose null token fails on ToString, or text
            /// that Convert can't parse.
            /// </summary>
            void SaveUserInfo(string text)
            {
                NetHelper.GetStringByUrl(Common.appDomain + "account/" + text).ContinueWith(t =>
                {
                    try
                    {
                    JObject User_Obj = NetHelper.LoadTryTwo(t.Result);
                    if (!string.IsNullOrEmpty(User_Obj.ToString()))
                    {
                        LoginClass.Login_Guid = User_Obj["AccoutInfo"]["Guid"].ToString();
                        LoginClass.Login_MemLoginID = User_Obj["AccoutInfo"]["MemLoginID"].ToString();
                        LoginClass.Login_Pwd = User_Obj["AccoutInfo"]["Pwd"].ToString();
                        LoginClass.Login_PayPwd = User_Obj["AccoutInfo"]["PayPwd"].ToString();
                        LoginClass.Login_AdvancePayment = User_Obj["AccoutInfo"]["AdvancePayment"].ToString();
                        LoginClass.Login_Mobile = User_Obj["AccoutInfo"]["Mobile"].ToString();
                        LoginClass.Login_RealName = User_Obj["AccoutInfo"]["RealName"].ToString();
                        LoginClass.Login_Name = User_Obj["AccoutInfo"]["Name"].ToString();
                        LoginClass.Login_Photo = User_Obj["AccoutInfo"]["Photo"].ToString();
                        LoginClass.IsPayVip = User_Obj["AccoutInfo"]["IsPayVip"].ToString();
                        LoginClass.IsComfirmVip = User_Obj["AccoutInfo"]["IsComfirmVip"].ToString();
                        // SetDistribution reads Settings.loginAccount, so these assignments must
                        // stay ahead of that call.
                        Settings.loginAccount = LoginClass.Login_MemLoginID;
                        Settings.loginPassword = LoginClass.Login_Pwd;

                        LoginClass.IsLine = User_Obj["AccoutInfo"]["IsLine"].ToString();
                        LoginClass.IsRecieve = User_Obj["AccoutInfo"]["IsRecieve"].ToString();
                        // Convert.ToDecimal and Convert.ToInt32 throw on empty or non-numeric
                        // text, which sends the whole continuation into the catch before any
                        // navigation.
                        LoginClass.IsComfirmMoney = Convert.ToDecimal(User_Obj["AccoutInfo"]["IsComfirmMoney"].ToString());
                        LoginClass.NoComfirmMoney = Convert.ToDecimal(User_Obj["AccoutInfo"]["NoComfirmMoney"].ToString());
                        LoginClass.IsHideVipSend = Convert.ToInt32(User_Obj["AccoutInfo"]["IsHideVipSend"].ToString());
                        LoginClass.IsHideTrip = Convert.ToInt32(User_Obj["AccoutInfo"]["IsHideTrip"].ToString());
                        LoginClass.HideVipSendMsg = User_Obj["AccoutInfo"]["HideVipSendMsg"].ToString();
                        LoginClass.LoginImg = User_Obj["AccoutInfo"]["LoginImg"].ToString();
                        LoginClass.VipSendMoney = Convert.ToDecimal(User_Obj["AccoutInfo"]["VipSendMoney"].ToString());
                        LoginClass.BackGround = User_Obj["AccoutInfo"]["BackGround"].ToString();

                        // Unlike the numeric fields above, an empty isWDStore is allowed and
                        // becomes 0. A value of "3" becomes 3.
                        if (string.IsNullOrEmpty(User_Obj["AccoutInfo"]["isWDStore"].ToString()))
                        {
                            LoginClass.Login_isWDStore = 0;
                        }
                        else
                        {
                            LoginClass.Login_isWDStore = Convert.ToInt32(User_Obj["AccoutInfo"]["isWDStore"].ToString());
                        }

                        SetDistribution();

                        // The red-packet redirect takes priority over JumpPage. Clearing ishongbao
                        // first makes it fire only once. It needs IsRecieve to be exactly "1".
                        if (LoginClass.ishongbao == true && LoginClass.IsRecieve.Equals("1"))
                        {
                            LoginClass.ishongbao = false;
                            //跳转领取红包
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new HongbaoCenter(), false, false);

                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                            return;
                        }
                        // With no recorded destination, the user lands on ViewHelper.CenterPage.
                        if (LoginClass.JumpPage == null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);

                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                            return;
                        }
                        // Destinations are matched by full type name, one branch per page type.
                        // Within a branch, JumpType picks the action. On ProductDetailsPage,
                        // "Order" calls Open_OrderDetailPage and "Cart" calls Open_CartPage. The
                        // other JumpType values only remove JumpRemvPage and finish.
                        if (LoginClass.JumpPage.GetType().FullName == typeof(ProductDetailsPage).FullName)
                        {
                            if (LoginClass.JumpType == "Order")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var MyPage = (ProductDetailsPage)LoginClass.JumpPage;
                                    MyPage.Open_OrderDetailPage();

                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });

                            }
                            else if (LoginClass.JumpType == "Cart")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var MyPage = (ProductDetailsPage)LoginClass.JumpPage;
                                    MyPage.Open_CartPage();

                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });

                            }
                            else if (LoginClass.JumpType == "Collect")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });
                            }
                            else if (LoginClass.JumpType == "DetailsVoucher")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });

                            }
                            else if (LoginClass.JumpType == "ShopVoucher")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var MyPage = (ProductDetailsPage)LoginClass.JumpPage;

                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });

                            }
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(ShopDetailsPage).FullName)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });

                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(MainPage).FullName)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var MyPage = (MainPage)LoginClass.JumpPage;
                                MyPage.OpenCartPage();

                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(CategoryPage).FullName)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var MyPage = (CategoryPage)LoginClass.JumpPage;
                                MyPage.OpenCartPage();

                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(VipListPage).FullName)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new VipListPage(), false, false);

                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(FreeNaPage).FullName)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new FreeNaPage(), false, false);

                                thisActivity.Finish();
                            });
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(PinTuanDetailPage).FullName)
                        {
                            if (LoginClass.JumpType == "Pintuan")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        var MyPage = (PinTuanDetailPage)LoginClass.JumpPage;
                                        MyPage.提交结算();
                                        thisActivity.Finish();
                                    });
                                });
                            }
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(PinTuanListPage).FullName)
                        {
                            if (LoginClass.JumpType == "PintuanMYList")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var MyPage = (PinTuanListPage)LoginClass.JumpPage;
                                    MyPage.查看我的拼团();
                                    thisActivity.Finish();
                                });
                            }
                            else if (LoginClass.JumpType == "PintuanList")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var MyPage = (PinTuanListPage)LoginClass.JumpPage;
                                    MyPage.查看我参加的团();
                                    thisActivity.Finish();
                                });
                            }
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(PinTuanLiji).FullName)
                        {
                            if (LoginClass.JumpType == "pintuanliji")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var MyPage = (PinTuanLiji)LoginClass.JumpPage;
                                    MyPage.拼团商品();
                                    thisActivity.Finish();
                                });
                            }
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(VipContenPage).FullName)
                        {
                            if (LoginClass.JumpType == "vipcontent")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var MyPage = (VipContenPage)LoginClass.JumpPage;
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });
                            }
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(VipTaskPage).FullName)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var MyPage = (VipTaskPage)LoginClass.JumpPage;

                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(VipDetilPage).FullName)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var MyPage = (VipDetilPage)LoginClass.JumpPage;

                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }
                        else if (LoginClass.JumpPage.GetType().FullName == typeof(TourchPage).FullName)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var MyPage = (TourchPage)LoginClass.JumpPage;

                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }

                    }
                    }
                    catch (Exception e)
                    {
                        // Any failure in loading or navigation ends here with the error text in a
                        // toast.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Toast.MakeText(thisActivity, "登录错误" + e.Message, ToastLength.Long).Show();
                            thisActivity.Finish();
                        });
                    }
                });
            }

            /// <summary>
            /// Runs only when Settings.InterestCode is non-blank and differs from the logged-in
            /// account. In that case it sends a GET whose completion handler is empty, so the
            /// response is ignored. For example, account "u1" with code "s9" requests
            /// AddAppIPShopid/u1?shopid=s9.
            /// </summary>
            void SetDistribution()
            {
                if (!string.IsNullOrWhiteSpace(Settings.InterestCode))
                {
                    if (!Settings.loginAccount.Equals(Settings.InterestCode))
                    {
                        AsyncMsg msg = new AsyncMsg();
                        string url = Common.appDomain + "AddAppIPShopid/";
                        string parm = Settings.loginAccount + "?shopid=" + Settings.InterestCode ?? "";
                        msg.Completion += (o, state) =>
                        {
                        };
                        NetHelper.GetStringByUrl(url + parm, msg);
                    }
                }
            }
        }
    }

    //QQ分享
    [Activity(Label = "QQShareActivity", Theme = "@android:style/Theme.Translucent")]
    public class QQShareActivity : Activity
    {
        /// <summary>
        /// QQShareActivity keeps its own static Tencent instance, separate from QQActivity's,
        /// created on first use and reused after that.
        /// </summary>
        private static string APPID = "YOUR_QQ_APP_ID";
        private static Tencent mTencent;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);

            if (mTencent == null)
            {
                mTencent = Tencent.CreateInstance(APPID, this);
            }

            var listener = new ShareListener() { activity = this };
            // The caller supplies url, title, desc, imgurl and tag as Intent extras. A missing
            // extra reads as null and is put into the bundle unchanged.
            var url = Intent.GetStringExtra("url");
            var title = Intent.GetStringExtra("title");
            var desc = Intent.GetStringExtra("desc");
            var imgUrl = Intent.GetStringExtra("imgurl");
            var tag = Intent.GetStringExtra("tag");//得到此次分享的目的標識

            Bundle bundle = new Bundle();
            // A tag of "hy" sets req_type to 1. Any other tag, including null, sets cflag to 1
            // instead. The other four keys are the same in both branches.
            if (tag == "hy")
            {
                bundle.PutInt("req_type", 1);
                bundle.PutString("title", title);//title分享的标题,最多30个字符
                bundle.PutString("summary", desc);//summary分享的消息摘要,最多40个字
                bundle.PutString("targetUrl", url);//targeturl这条分享消息被好友点击后跳转的URL
                bundle.PutString("imageUrl", imgUrl);//image_url分享的图片URL
            }
            else
            {
                bundle.PutInt("cflag", 1);//cflag分享到QZone的标识
                bundle.PutString("title", title);//title分享的标题,最多30个字符
                bundle.PutString("summary", desc);//summary分享的消息摘要,最多40个字
                bundle.PutString("targetUrl", url);//targeturl这条分享消息被好友点击后跳转的URL
                bundle.PutString("imageUrl", imgUrl);//image_url分享的图片URL
            }

            // ShareToQQ is called for both tag cases. The outcome comes back through
            // OnActivityResult below.
            mTencent.ShareToQQ(this, bundle, listener);
        }

        /// <summary>
        /// As in QQActivity, the SDK result is decoded here and delivered to a fresh ShareListener
        /// bound to this activity.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            var listener = new ShareListener() { activity = this };
            Tencent.OnActivityResultData(requestCode, Convert.ToInt32(resultCode), data, listener);
        }

        //QQ分享
        private class ShareListener : Java.Lang.Object, Com.Tencent.Tauth.IUiListener
        {
            /// <summary>
            /// Every outcome shows a toast and then finishes this activity.
            /// </summary>
            public QQShareActivity activity;
            public void OnCancel()
            {
                Toast.MakeText(activity, "分享取消", ToastLength.Long).Show();
                activity.Finish();
            }

            /// <summary>
            /// The SDK payload is ignored, and completion always counts as success.
            /// </summary>
            public void OnComplete(Java.Lang.Object p0)
            {
                Toast.MakeText(activity, "分享成功", ToastLength.Long).Show();
                activity.Finish();
            }
            public void OnError(Com.Tencent.Tauth.UiError p0)
            {
                Toast.MakeText(activity, "分享出错", ToastLength.Long).Show();
                activity.Finish();
            }
        }
    }
}
