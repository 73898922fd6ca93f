/*
 * Handles WeChat SDK callbacks for the app, covering both share results and WeChat OAuth login.
 * OnCreate and OnNewIntent pass the incoming intent to the SDK, which calls back into OnResp.
 * Share responses either show a toast or, when LoginClass.isShare is set, call one of three
 * hongbao endpoints chosen by LoginClass.JumpPage and JumpType. Login responses run on a
 * background task: the code is exchanged for a token, the user profile is fetched, and the profile
 * is posted to account/WXRegist. SaveUserInfo then fills the static LoginClass fields and resumes
 * the action of the page stored in LoginClass.JumpPage. UI work goes through
 * Device.BeginInvokeOnMainThread, and the paths close the translucent activity with Finish.
 */
using System;
using System.Threading.Tasks;

using Com.Tencent.MM.Sdk.Openapi;
using Com.Tencent.MM.Sdk.Modelbase;
using Com.Tencent.MM.Sdk.Constants;
using System.Net;


using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Hongbao;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using com.norvirex.mall.Views.Shop;
using com.norvirex.mall.Views.PinTuan;
using CarouselView.FormsPlugin.Abstractions;

namespace com.norvirex.mall.wxapi
{

    /// <summary>
    /// WeChat's SDK delivers results to an activity named WXEntryActivity inside the package's
    /// wxapi namespace, so the Name must keep this form, and Exported lets the WeChat app start it.
    /// SingleTop sends a new result to the running instance through OnNewIntent instead of creating
    /// a second one. The translucent theme keeps the app's own page visible behind this short-lived
    /// activity.
    /// </summary>
    [Activity(Label = "WXEntryActivity", Name = "com.norvirex.mall.wxapi.WXEntryActivity", Theme = "@android:style/Theme.Translucent", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true)]
    public class WXEntryActivity : Activity, IWXAPIEventHandler
    {
        #region Wechat
        /// <summary>
        /// Created in OnCreate; OnNewIntent calls HandleIntent on it, so it must already be set by
        /// then.
        /// </summary>
        private IWXAPI api;
        /// <summary>
        /// Sent as the secret parameter of the OAuth token request in GetToken.
        /// </summary>
        string WX_APP_SECRET = "YOUR_WECHAT_APP_SECRET";
        /// <summary>
        /// Used both to create the SDK handle in OnCreate and as the appid of the token request, so
        /// both places use the same registered app.
        /// </summary>
        string WX_APP_ID = "YOUR_WECHAT_APP_ID";
        /// <summary>
        /// Shared by GetToken and GetUserInfo. Within one login they run one after the other on the
        /// same background task.
        /// </summary>
        System.Net.WebClient webClient = new System.Net.WebClient();

        /// <summary>
        /// Requests that WeChat sends into the app are ignored; only responses to the app's own
        /// share or auth calls are handled.
        /// </summary>
        public void OnReq(BaseReq req)
        {

        }

        /// <summary>
        /// Reports this activity to Umeng analytics under the page name "MainPage". OnPause closes
        /// the page with the same name, so the two names must stay equal.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            Com.Umeng.Analytics.MobclickAgent.OnPageStart("MainPage");                //统计页面
            Com.Umeng.Analytics.MobclickAgent.OnResume(this);                          //统计时长
        }

        /// <summary>
        /// Mirrors OnResume so each page start and session resume reported to Umeng has a matching
        /// end.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            Com.Umeng.Analytics.MobclickAgent.OnPageEnd("MainPage");                //统计页面
            Com.Umeng.Analytics.MobclickAgent.OnPause(this);                          //统计时长
        }



        /// <summary>
        /// The SDK calls this through HandleIntent. A share response is handled and returned from
        /// first; any other response type is treated as a SendAuth login result.
        /// </summary>
        public void OnResp(BaseResp resp)
        {
              // Responses to a send-message call are share results; they never reach the login
              // code below.
              if (resp.Type == ConstantsAPI.CommandSendmessageToWx)
            {
                switch (resp.MyErrCode)
                {
                    case BaseResp.ErrOk:
                        // LoginClass.isShare marks a share that earns a hongbao reward. It is
                        // cleared before the request starts, so a later plain share only gets the
                        // success toast.
                        if (LoginClass.isShare)
                        {
                            LoginClass.isShare = false;
                            // Chooses the reward endpoint: a PersonalPage jump page leads to
                            // loadIsShare (AddHongBao), JumpType "tixiang" leads to loadtixina
                            // (AddHongBaoCash), and anything else leads to loadistixian
                            // (AddHongBaoShare). LoginClass.JumpPage must be non-null here,
                            // because GetType is called on it.
                            if (LoginClass.JumpPage.GetType().FullName == typeof(PersonalPage).FullName)
                                loadIsShare();
                            else if (LoginClass.JumpType.Equals("tixiang"))
                                loadtixina();                                       
                            else
                                loadistixian();
                            
                        }
                        else
                        {
                            // A plain share with no reward shows a "share succeeded" toast on the
                            // UI thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Android.Widget.Toast.MakeText(this, "分享成功", ToastLength.Long).Show();
                            });
                        }
                        // Closes the activity right after the reward request starts, without
                        // waiting for the server's reply.
                        Finish();
                        break;
                    // A denied share shows "share failed".
                    case BaseResp.ErrAuthDenied:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Android.Widget.Toast.MakeText(this, "分享失败", ToastLength.Long).Show();
                        });
                        Finish();
                        break;
                    // A share the user cancelled shows "share cancelled".
                    case BaseResp.ErrUserCancel:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Android.Widget.Toast.MakeText(this, "取消分享", ToastLength.Long).Show();
                        });
                        Finish();
                        break;
                    // Any other error code closes the activity without a message.
                    default:
                        Finish();
                        break;
                }
                // Keeps share responses out of the login handling below.
                return;
            }
            // Logs the Umeng "Login" event before the error code is checked, so cancelled and
            // denied logins are counted too.
            Com.Umeng.Analytics.MobclickAgent.OnEvent(this, "Login");
            switch (resp.MyErrCode)
            {
                case BaseResp.ErrOk:
                    // The cast assumes that every response other than a share is a SendAuth
                    // response; the code it carries is the one-time authorization code.
                    string code = ((Com.Tencent.MM.Sdk.Modelmsg.SendAuth.Resp)resp).Code;
                    // The WeChat calls use blocking WebClient.DownloadString, so the whole login
                    // chain runs off the UI thread and sends its toasts and navigation back
                    // through BeginInvokeOnMainThread.
                    Task.Run(() =>
                    {
                    // Holds the raw JSON text of the token reply. The same variable is reused
                    // below for the token value itself.
                    string access_token=GetToken(code);
                 
                    JObject getTokenResult = NetHelper.LoadTryTwo(access_token);
                    // WeChat error replies carry errcode and errmsg fields, so the raw text is
                    // searched for "errcode" and errmsg is shown as "login error:".
                    if(!string.IsNullOrEmpty(getTokenResult.ToString())&& access_token.Contains("errcode"))
                        {
                            Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + getTokenResult["errmsg"].ToString(), ToastLength.Short).Show());
                            Finish();
                            return;
                        }
                    // On success the reply holds access_token and openid, and both are needed for
                    // the profile request.
                    access_token = getTokenResult["access_token"].ToString();
                    string openid = getTokenResult["openid"].ToString();

                    // Raw profile JSON. The checks below parse it first and then search the raw
                    // text for "errcode".
                    string UserInfo=GetUserInfo(access_token, openid);
                    JObject UserInfoResult = NetHelper.LoadTryTwo(UserInfo);
                    if(string.IsNullOrEmpty(UserInfoResult.ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录出错:" + UserInfoResult["errmsg"].ToString(), ToastLength.Short).Show());
                        Finish();
                        return;
                    }
                    if(UserInfo.Contains("errcode"))
                        {
                            Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + UserInfoResult["errmsg"].ToString(), ToastLength.Short).Show());
                            Finish();
                            return;
                        }
                    // The app server's registration endpoint, which receives the WeChat identity
                    // fields.
                    string url = Common.appDomain + "account/WXRegist";


                    // Fields from the WeChat userinfo reply: openid, nickname, avatar URL
                    // (headimgurl) and sex code.
                    string openID = UserInfoResult["openid"].ToString();
                    string RealName = UserInfoResult["nickname"].ToString();
                    string Photo = UserInfoResult["headimgurl"].ToString();
                    string Sex = UserInfoResult["sex"].ToString();

                    // Each value is URL-encoded so that characters such as & or = in a nickname
                    // cannot split the form body; for example, "A&B" is sent as "A%26B". The
                    // continuation runs once the post finishes.
                    NetHelper.Post_FormData(url, "WeiXin=" + WebUtility.UrlEncode(openID) + "&RealName=" + WebUtility.UrlEncode(RealName) + "&Photo=" + WebUtility.UrlEncode(Photo) + "&Sex=" + WebUtility.UrlEncode(Sex)).ContinueWith(t =>
                    {
                        // A faulted post shows the exception message and closes.
                        if (t.Exception != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + t.Exception.Message, ToastLength.Short).Show();
                            });
                            Finish();
                            return;
                        }
                        else
                        {
                            // Result is read only when the task ran to completion. A cancelled
                            // post reaches neither branch.
                            if (t.Status == TaskStatus.RanToCompletion)
                            {
                                String JSON = t.Result;
                                JObject Login_Obj = NetHelper.LoadTryTwo(JSON);
                                if (!string.IsNullOrEmpty(Login_Obj.ToString()))
                                {
                                    // Success is judged by the text "200" appearing anywhere in
                                    // the raw reply, for example inside {"result":"200",...}.
                                    if (JSON.Contains("200"))
                                    {
                                        // An account with no bound mobile number stores the member
                                        // id in LoginClass, opens BindingMobilePage and closes.
                                        // SaveUserInfo is not called on this path.
                                        if (string.IsNullOrEmpty(Login_Obj["Mobile"].ToString()))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                LoginClass.type = "账号统一";
                                                LoginClass.loginid = Login_Obj["Memloginid"].ToString();
                                                LoginClass.melogid = Login_Obj["Memloginid"].ToString();
                                                LoginClass.loginpwd = "";
                                                ViewHelper.OpenPage(new BindingMobilePage(), false, false);
                                                Finish();
                                            });
                                            return;
                                        }
                                        else
                                        {
                                            // An empty Fatherid loads the account by the member's
                                            // own Memloginid; otherwise the account named by
                                            // Fatherid is loaded.
                                            if (string.IsNullOrEmpty(Login_Obj["Fatherid"].ToString()))
                                            {
                                                // With no page to return to, the center page opens
                                                // at once. SaveUserInfo below still runs and fills
                                                // LoginClass in the background.
                                                if (LoginClass.JumpPage == null)
                                                {
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
                                                        Finish();
                                                    });
                                                }


                                                // Fetches the full account, fills LoginClass and
                                                // performs the return navigation. The Umeng sign-in
                                                // is recorded under the same id.
                                                SaveUserInfo(Login_Obj["Memloginid"].ToString());
                                                Com.Umeng.Analytics.MobclickAgent.OnProfileSignIn("WeChat", Login_Obj["Memloginid"].ToString());

                                            }
                                            else
                                            {
                                                if (LoginClass.JumpPage == null)
                                                {
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
                                                        Finish();
                                                    });
                                                }
                                                // Loads and signs in the Fatherid account instead of
                                                // the member's own id.
                                                SaveUserInfo(Login_Obj["Fatherid"].ToString());
                                                Com.Umeng.Analytics.MobclickAgent.OnProfileSignIn("WeChat", Login_Obj["Fatherid"].ToString());
                                            }
                                            // LoginClass.loginid always takes the member's own
                                            // Memloginid, even when the profile was loaded from
                                            // Fatherid.
                                            LoginClass.loginid = Login_Obj["Memloginid"].ToString();
                                            LoginClass.loginpwd = "";

                                        }
                                    }
                                    else
                                    {
                                        // A reply without "200" shows "login failed" and closes.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录失败", ToastLength.Short).Show();
                                        });
                                        Finish();
                                        return;
                                    }
                                }
                                else
                                {
                                    // A reply that parses to empty text shows "login went wrong"
                                    // and closes.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {

                                        Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录出错", ToastLength.Short).Show();
                                    });
                                    Finish();
                                }
                            }
                        }
                    });
                    }).ContinueWith(t =>
                    {
                        // Catches exceptions thrown in the background lambda, such as a failed
                        // WeChat request or a missing JSON key. The lambda returns without waiting
                        // for the registration post's continuation, so that continuation runs on
                        // its own.
                        if (t.Exception != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + t.Exception.Message, ToastLength.Short).Show();
                                Finish();
                            });
                        }
                    });
                    break;
                // A cancelled or denied login, and any other code, closes the activity without a
                // message.
                case BaseResp.ErrUserCancel:
                    Finish();
                    break;
                case BaseResp.ErrAuthDenied:
                    Finish();
                    break;
                default:
                    Finish();
                    break;

            }
        }


        /// <summary>
        /// Claims the share reward from AddHongBao for the logged-in member. Only a result of "200"
        /// with a PersonalPage jump page leads on to the hongbao center.
        /// </summary>
        private void loadIsShare()
        {
            LoginClass.isShare = false;
                // Built from LoginClass.Login_MemLoginID, so a member must already be logged in
                // when the share starts.
                string url = Common.appDomain + "AddHongBao//?memloginid=" + LoginClass.Login_MemLoginID;
                AsyncMsg ansync = new AsyncMsg();
                // Runs when the GET returns. The reply is parsed, and a null parse shows "share
                // failed".
                ansync.Completion += (jsonData, jsonEve) =>
                {
                    JObject jsonObj = NetHelper.LoadTryTwo(jsonData.ToString());
                    if (jsonObj == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Android.Widget.Toast.MakeText(this, "分享失败", ToastLength.Long).Show();
                        });
                        return;
                    }
                    // The server's result field is compared as a string, so "200" matches and a
                    // numeric 200 serialized the same way also matches.
                    if (jsonObj["result"].ToString().Equals("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (LoginClass.JumpPage.GetType().FullName == typeof(PersonalPage).FullName)
                            {
                                // IsRecieve is set to "1" before HongbaoCenter opens.
                                LoginClass.IsRecieve = "1";
                                ViewHelper.OpenPage(new HongbaoCenter(), false, false);
                            }
                        });
                    }
                    else
                    {
                        // For any other result the server's Message text is shown as the toast.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Android.Widget.Toast.MakeText(this, jsonObj["Message"].ToString(), ToastLength.Long).Show();
                        });
                    }
                    return;
                };
                // Request errors are ignored: no toast is shown and nothing changes.
                ansync.Cancel += (jsonError, jsonMessage) =>
                {
                    return;
                };
                // Starts the GET. The two handlers above must be attached before this call.
                NetHelper.GetStringByUrl(url, ansync);
        }
        /// <summary>
        /// Claims the share reward from AddHongBaoShare. The result codes "200", "202", "400" and
        /// "500" are each passed with the server Message to HongbaoCenter.showHb, which shows the
        /// outcome; other codes are ignored.
        /// </summary>
        private void loadistixian()
        {
            LoginClass.isShare = false;
            string url = Common.appDomain + "AddHongBaoShare/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg ansync = new AsyncMsg();
            ansync.Completion += (jsonData, jsonEve) =>
            {
                // A null parse shows "share failed"; the code branches below are not reached.
                JObject jsonObj = NetHelper.LoadTryTwo(jsonData.ToString());
                if (jsonObj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Android.Widget.Toast.MakeText(this, "分享失败", ToastLength.Long).Show();
                    });
                    return;
                }
                // Each branch passes the result code through unchanged, so showHb gets "200",
                // "202", "400" or "500" and decides what to show.
                if (jsonObj["result"].ToString().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only a HongbaoCenter jump page gets the result. The cast that follows
                        // relies on this type check.
                        if (LoginClass.JumpPage.GetType().FullName == typeof(HongbaoCenter).FullName)
                        {
                            ((HongbaoCenter)LoginClass.JumpPage).showHb(jsonObj["result"].ToString(), jsonObj["Message"].ToString());
                        }
                    });
                }else if(jsonObj["result"].ToString().Equals("202"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LoginClass.JumpPage.GetType().FullName == typeof(HongbaoCenter).FullName)
                        {
                            ((HongbaoCenter)LoginClass.JumpPage).showHb(jsonObj["result"].ToString(), jsonObj["Message"].ToString());
                        }
                    });
                }
                else if(jsonObj["result"].ToString().Equals("400"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LoginClass.JumpPage.GetType().FullName == typeof(HongbaoCenter).FullName)
                        {
                            ((HongbaoCenter)LoginClass.JumpPage).showHb(jsonObj["result"].ToString(), jsonObj["Message"].ToString());
                        }
                    });
                }
                else if(jsonObj["result"].ToString().Equals("500"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LoginClass.JumpPage.GetType().FullName == typeof(HongbaoCenter).FullName)
                        {
                            ((HongbaoCenter)LoginClass.JumpPage).showHb(jsonObj["result"].ToString(), jsonObj["Message"].ToString());
                        }
                    });
                }
                return;
            };
            // Request errors end quietly with no feedback.
            ansync.Cancel += (jsonError, jsonMessage) =>
            {
                return;
            };
            NetHelper.GetStringByUrl(url, ansync);
        }
        /// <summary>
        /// Claims the cash reward from AddHongBaoCash; it is chosen in OnResp when JumpType is
        /// "tixiang". Result handling matches loadistixian, and showHb receives the code and
        /// Message.
        /// </summary>
        private void loadtixina()
        {
            LoginClass.isShare = false;
            string url = Common.appDomain + "AddHongBaoCash/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg ansync = new AsyncMsg();
            ansync.Completion += (jsonData, jsonEve) =>
            {
                JObject jsonObj = NetHelper.LoadTryTwo(jsonData.ToString());
                if (jsonObj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Android.Widget.Toast.MakeText(this, "分享失败", ToastLength.Long).Show();
                    });
                    return;
                }
                if (jsonObj["result"].ToString().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LoginClass.JumpPage.GetType().FullName == typeof(HongbaoCenter).FullName)
                        {
                            ((HongbaoCenter)LoginClass.JumpPage).showHb(jsonObj["result"].ToString(), jsonObj["Message"].ToString());
                            // Clearing JumpType after a successful claim means the next rewarded
                            // share no longer matches "tixiang" in OnResp and goes to loadistixian
                            // instead.
                            LoginClass.JumpType = string.Empty;

                        }
                    });
                }
                else if (jsonObj["result"].ToString().Equals("202"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LoginClass.JumpPage.GetType().FullName == typeof(HongbaoCenter).FullName)
                        {
                            ((HongbaoCenter)LoginClass.JumpPage).showHb(jsonObj["result"].ToString(), jsonObj["Message"].ToString());
                        }
                    });
                }
                else if (jsonObj["result"].ToString().Equals("400"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LoginClass.JumpPage.GetType().FullName == typeof(HongbaoCenter).FullName)
                        {
                            ((HongbaoCenter)LoginClass.JumpPage).showHb(jsonObj["result"].ToString(), jsonObj["Message"].ToString());
                        }
                    });
                }
                else if (jsonObj["result"].ToString().Equals("500"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LoginClass.JumpPage.GetType().FullName == typeof(HongbaoCenter).FullName)
                        {
                            ((HongbaoCenter)LoginClass.JumpPage).showHb(jsonObj["result"].ToString(), jsonObj["Message"].ToString());
                        }
                    });
                }
                return;
            };
            ansync.Completion += (jsonError, jsonMessage) =>
            {
                return;
            };
            // Starts the cash-reward GET for the current member.
            NetHelper.GetStringByUrl(url, ansync);
        }
        /// <summary>
        /// Entry point when WeChat starts the activity with a result.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must run before any content is added to the window, so it comes right after
            // base.OnCreate.
            RequestWindowFeature(WindowFeatures.NoTitle);
            // Creates the SDK handle with the app id. The false argument turns off the SDK's
            // signature check.
            api = WXAPIFactory.CreateWXAPI(this, WX_APP_ID, false);
            // Parses WeChat's extras from the intent and calls OnReq or OnResp on this activity.
            api.HandleIntent(Intent, this);

        }
        /// <summary>
        /// Because of SingleTop, a result arriving while this activity is on top comes here instead
        /// of to OnCreate.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replaces the stored Intent so later reads see the newest result rather than the
            // launch intent.
            Intent = intent;
            api.HandleIntent(intent, this);
        }
        #endregion

        #region Login

        /// <summary>
        /// GETs account/{text}, where text is a member id, and copies the AccoutInfo object into
        /// the static LoginClass fields. It then calls SetDistribution and resumes the action of
        /// LoginClass.JumpPage. The whole continuation is in a try, so a faulted GET (t.Result
        /// throws), a missing key or a failed number conversion shows "login error" and closes.
        /// </summary>
        private void SaveUserInfo(string text)
        {
            string url = Common.appDomain + "account/" + text;
            NetHelper.GetStringByUrl(url).ContinueWith(t =>
            {
                try
                {
                // The account data sits under the key "AccoutInfo", spelled as written here; every
                // lookup below depends on that spelling.
                JObject jsonObj = NetHelper.LoadTryTwo(t.Result);

                LoginClass.Login_Guid = jsonObj["AccoutInfo"]["Guid"].ToString();
                LoginClass.Login_MemLoginID = jsonObj["AccoutInfo"]["MemLoginID"].ToString();
                LoginClass.Login_Pwd = jsonObj["AccoutInfo"]["Pwd"].ToString();
                LoginClass.Login_PayPwd = jsonObj["AccoutInfo"]["PayPwd"].ToString();
                LoginClass.Login_AdvancePayment = jsonObj["AccoutInfo"]["AdvancePayment"].ToString();
                LoginClass.Login_Mobile = jsonObj["AccoutInfo"]["Mobile"].ToString();
                LoginClass.Login_RealName = jsonObj["AccoutInfo"]["RealName"].ToString();
                LoginClass.Login_Name = jsonObj["AccoutInfo"]["Name"].ToString();
                LoginClass.Login_Photo = jsonObj["AccoutInfo"]["Photo"].ToString();
                // Stored before SetDistribution runs, which compares it with
                // Settings.InterestCode.
                Settings.loginAccount = jsonObj["AccoutInfo"]["MemLoginID"].ToString();
                LoginClass.IsPayVip = jsonObj["AccoutInfo"]["IsPayVip"].ToString();
                LoginClass.IsComfirmVip = jsonObj["AccoutInfo"]["IsComfirmVip"].ToString();
                LoginClass.Ispartner = jsonObj["AccoutInfo"]["Ispartner"].ToString();
                LoginClass.IsLine = jsonObj["AccoutInfo"]["IsLine"].ToString();
                // Convert.ToDecimal and Convert.ToInt32 throw on an empty or non-numeric string,
                // so any of these fields arriving empty ends in the catch block.
                LoginClass.IsComfirmMoney = Convert.ToDecimal(jsonObj["AccoutInfo"]["IsComfirmMoney"].ToString());
                LoginClass.NoComfirmMoney = Convert.ToDecimal(jsonObj["AccoutInfo"]["NoComfirmMoney"].ToString());
                LoginClass.IsRecieve = jsonObj["AccoutInfo"]["IsRecieve"].ToString();
                LoginClass.IsHideVipSend = Convert.ToInt32(jsonObj["AccoutInfo"]["IsHideVipSend"].ToString());
                LoginClass.IsHideTrip = Convert.ToInt32(jsonObj["AccoutInfo"]["IsHideTrip"].ToString());
                LoginClass.VipSendMoney = Convert.ToDecimal(jsonObj["AccoutInfo"]["VipSendMoney"].ToString());
                LoginClass.HideVipSendMsg = jsonObj["AccoutInfo"]["HideVipSendMsg"].ToString();
                LoginClass.LoginImg = jsonObj["AccoutInfo"]["LoginImg"].ToString();
                LoginClass.BackGround = jsonObj["AccoutInfo"]["BackGround"].ToString();
                // Unlike the other numeric fields, an empty isWDStore defaults to 0 instead of
                // throwing.
                if (string.IsNullOrEmpty(jsonObj["AccoutInfo"]["isWDStore"].ToString()))
                {
                    LoginClass.Login_isWDStore = 0;
                }else
                    LoginClass.Login_isWDStore = Convert.ToInt32(jsonObj["AccoutInfo"]["isWDStore"].ToString());

                // Reports the referral shop code, if there is one, now that the account id is
                // known.
                SetDistribution();

                // A pending hongbao claim takes priority over any jump page when the account is
                // marked as received ("1"). The flag is cleared so this branch fires only once.
                if (LoginClass.ishongbao && LoginClass.IsRecieve.Equals("1"))
                {
                    LoginClass.ishongbao = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new HongbaoCenter(), false, false);
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });
                    return;
                }

                // With no jump page, only LoginClass.JumpRemvPage is removed before the activity
                // closes.
                if (LoginClass.JumpPage == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });
                    return;
                }
                // Pages are matched by exact type FullName, so a subclass of a listed page matches
                // none of these branches. A page type not listed gets no navigation and no Finish
                // here.
                if (LoginClass.JumpPage.GetType().FullName == typeof(ProductDetailsPage).FullName)
                {
                    // JumpType records which action was interrupted by the login: "Order" opens
                    // the order detail page and marks LoginClass.Login_State as logged in.
                    if (LoginClass.JumpType == "Order")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((ProductDetailsPage)LoginClass.JumpPage).Open_OrderDetailPage();
                            LoginClass.Login_State = true;
                            ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                            Finish();
                        });
                    }
                    else if (LoginClass.JumpType == "Cart")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((ProductDetailsPage)LoginClass.JumpPage).Open_CartPage();
                            ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                            Finish();
                        });
                    }

                    else if (LoginClass.JumpType == "Collect")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                            Finish();
                        });
                    }
                    else if (LoginClass.JumpType == "DetailsVoucher")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Finish();
                        });
                    }
                    else if (LoginClass.JumpType == "ShopVoucher")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Finish();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LoginClass.Login_State = true;
                            ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                            Finish();
                        });
                    }
                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(ShopDetailsPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });
                }

                else if (LoginClass.JumpPage.GetType().FullName == typeof(MainPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((MainPage)LoginClass.JumpPage).OpenCartPage();
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });
                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(CategoryPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((CategoryPage)LoginClass.JumpPage).OpenCartPage();
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });
                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(VipListPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new VipListPage(), false, false);
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });
                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(FreeNaPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new FreeNaPage(), false, false);
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });
                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(PinTuanDetailPage).FullName)
                {
                    // On a PinTuanDetailPage, only JumpType "Pintuan" leads to any action, which
                    // is calling 提交结算 on the stored page.
                    if (LoginClass.JumpType == "Pintuan")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ((PinTuanDetailPage)LoginClass.JumpPage).提交结算();
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                Finish();
                            });
                        });
                    }
                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(PinTuanListPage).FullName)
                {
                    // On a PinTuanListPage, "PintuanMYList" calls 查看我的拼团 and "PintuanList" calls
                    // 查看我参加的团; other JumpType values do nothing.
                    if (LoginClass.JumpType == "PintuanMYList")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((PinTuanListPage)LoginClass.JumpPage).查看我的拼团();
                            ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                            Finish();
                        });
                    }
                    else if (LoginClass.JumpType == "PintuanList")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((PinTuanListPage)LoginClass.JumpPage).查看我参加的团();
                            ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                            Finish();
                        });
                    }
                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(PinTuanLiji).FullName)
                {
                    // On a PinTuanLiji page, only "pintuanliji" continues, by calling 拼团商品.
                    if (LoginClass.JumpType == "pintuanliji")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((PinTuanLiji)LoginClass.JumpPage).拼团商品();
                            ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                            Finish();
                        });
                    }
                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(VipContenPage).FullName)
                {
                    // No method is called on a VipContenPage. The stored page is only removed and
                    // the activity closed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoginClass.Login_Guid = "sdasa";
                        VipContenPage page = (VipContenPage)LoginClass.JumpPage;
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });

                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(VipTaskPage).FullName)
                {
                    // A VipTaskPage only gets the logged-in state set before the stored page is
                    // removed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        VipTaskPage page = (VipTaskPage)LoginClass.JumpPage;
                        LoginClass.Login_State = true;
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });

                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(VipDetilPage).FullName)
                {
                    // A VipDetilPage resumes by calling 确认Vip on the stored page, then sets the
                    // logged-in state.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        VipDetilPage page = (VipDetilPage)LoginClass.JumpPage;
                        page.确认Vip();
                        LoginClass.Login_State = true;
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });

                }
                else if (LoginClass.JumpPage.GetType().FullName == typeof(TourchPage).FullName)
                {
                    // A TourchPage resumes by calling 取消退货 on the stored page.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TourchPage page = (TourchPage)LoginClass.JumpPage;
                        page.取消退货();
                        LoginClass.Login_State = true;
                        ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                        Finish();
                    });
                }
                }
                catch (Exception ex)
                {
                    // Shows the exception text as "login error" and closes, so a malformed account
                    // reply does not leave the translucent activity open.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + ex.Message, ToastLength.Short).Show();
                        Finish();
                    });
                }

            });
        }



        /// <summary>
        /// Sends the stored interest code for the logged-in account, but only when the code is not
        /// blank and differs from the account id. For example, account "u1" with code "s9" requests
        /// AddAppIPShopid/u1?shopid=s9. The reply is ignored.
        /// </summary>
        private void SetDistribution()
        {
            // Settings.loginAccount must be non-null here; SaveUserInfo sets it just before
            // calling this method.
            if (!string.IsNullOrWhiteSpace(Settings.InterestCode) && !Settings.loginAccount.Equals(Settings.InterestCode))
            {
                AsyncMsg ansync = new AsyncMsg();
                string url = Common.appDomain + "AddAppIPShopid/";
                var json = Settings.loginAccount + "?shopid=" + Settings.InterestCode ?? "";
                // The completion handler does nothing, so the outcome of the request has no effect
                // on the login.
                ansync.Completion += (Result, ee) =>
                {
                    return;
                };
                NetHelper.GetStringByUrl(url + json, ansync);

            }
        }
        #endregion


        /// <summary>
        /// Exchanges the one-time authorization code for an access token through WeChat's OAuth
        /// access_token endpoint. The call blocks until the reply arrives and returns the raw JSON
        /// text, which holds either access_token and openid or errcode and errmsg.
        /// </summary>
        private string GetToken(string code)
        {
            string tokenjson = string.Empty;
            string url = "https://api.weixin.qq.com/sns/oauth2/access_token?appid=" + WX_APP_ID + "&secret=" + WX_APP_SECRET + "&code=" + code + "&grant_type=authorization_code";
            tokenjson = webClient.DownloadString(url);
            return tokenjson;
        }

        /// <summary>
        /// Fetches the WeChat profile for the token and openid, blocking until done. It returns the
        /// raw JSON, which OnResp reads for openid, nickname, headimgurl and sex.
        /// </summary>
        private string GetUserInfo(string token, string openid)
        {
            string userinfo = string.Empty;
            string url = "https://api.weixin.qq.com/sns/userinfo?access_token=" + token + "&openid=" + openid;
            userinfo = webClient.DownloadString(url);
            return userinfo;
        }

    }
}
