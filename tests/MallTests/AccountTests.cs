/*
 * Drives the app's account pages end to end through the MallApp helpers, with an in-process server
 * whose store the tests both seed and inspect. Each test starts the app in a using block, adds the
 * members it needs with AddMember, and then taps, types and clicks as a person would. Verification
 * codes are read straight from the server's store instead of from a phone. The tests then check
 * the server's records, the static LoginClass and Settings state, the toasts the host recorded and
 * the page in front. Each test closes by asserting that the host recorded no crash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Headless;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using MallServer;
using Xamarin.Forms;
using Xunit;

namespace MallTests
{
    public class AccountTests
    {
        /// <summary>The login page, opened from the home's footer "我的" tab.</summary>
        static LoginPage OpenLogin()
        {
            // The footer's centre tab leads to the login page only while no one is logged in, so
            // callers use this before logging in or after logging out.
            MallApp.Tap(MallApp.Find<View>(MallApp.Home(), "btn_Footer_center"));
            return Assert.IsType<LoginPage>(MallApp.Front);
        }

        static void Click(Element page, string button)
        {
            // The click is raised through OnMain, so the button's handler runs on the app's main
            // thread as a real click would.
            MallApp.OnMain(() => MallApp.Find<Button>(page, button).SendClicked());
        }

        /// <summary>An element the XAML leaves unnamed, found as a person finds it: by its type and what it shows.</summary>
        static T Unnamed<T>(Element root, Func<T, bool> match) where T : Element
        {
            // First throws when nothing matches, so a missing control fails the test at once and
            // never yields null.
            return MallApp.Descendants(root).OfType<T>().First(match);
        }

        static void ClickText(Element page, string text)
        {
            // The button is looked up before OnMain, so a missing label fails here on the test
            // thread, not inside the main-thread action.
            var button = Unnamed<Button>(page, b => b.Text == text);
            MallApp.OnMain(() => button.SendClicked());
        }

        static string Code(MallApp app, string mobile)
        {
            // The store keeps the last code it sent for each mobile number, so the page's get-code
            // control must have been used for this number before this is called.
            return app.Server.Store.SmsCodes[mobile].Code;
        }

        static bool Toasted(string text)
        {
            // Searches every toast recorded since the app started, not only the latest one, so an
            // older toast with the same text also satisfies it.
            return HeadlessHost.Toasts.Contains(text);
        }

        /// <summary>The member logs in and opens 设置 → 账户和安全 from the personal centre.</summary>
        static AccountManagePage OpenAccountManage(string account, string password)
        {
            // LogIn leaves the personal centre in front. The next steps follow its settings link
            // and then the account-and-security row.
            MallApp.LogIn(account, password);
            var centre = Assert.IsType<PersonalPage>(MallApp.Front);
            MallApp.Tap(MallApp.Find<View>(centre, "lbl_Set"));
            var setup = Assert.IsType<setupPage>(MallApp.Front);
            MallApp.Tap(MallApp.Find<View>(setup, "Stack_anquan"));
            return Assert.IsType<AccountManagePage>(MallApp.Front);
        }

        /// <summary>On UpdataBindingMobilePage: the code sent to the bound mobile, typed and submitted.</summary>
        static void VerifyBoundMobile(MallApp app, string mobile)
        {
            // The code goes to the mobile the member already has bound, which is how the app
            // confirms a change before it opens the edit page.
            var verify = Assert.IsType<UpdataBindingMobilePage>(MallApp.Front);
            Click(verify, "btnGetCode");
            MallApp.Type(verify, "ety_SMS", Code(app, mobile));
            Click(verify, "btn_Submit");
        }

        [Fact]
        public void RegisterANewMemberWithTheSmsCode()
        {
            using (var app = MallApp.Start())
            {
                // lbl_More reveals the registration link, so it must be tapped before lbl_Reg can
                // be tapped.
                var login = OpenLogin();
                MallApp.Tap(MallApp.Find<View>(login, "lbl_More"));
                MallApp.Tap(MallApp.Find<View>(login, "lbl_Reg"));
                var reg = Assert.IsType<RegPage>(MallApp.Front);
                MallApp.Type(reg, "Ety_Phone", "13900000002");
                MallApp.Type(reg, "Ety_password", "abc12345");
                MallApp.Type(reg, "Ety_newpassword", "abc12345");
                // Requesting the code starts a countdown on the same label. "60s" shows the
                // request was accepted, and the code now sits in the store for the number.
                MallApp.Tap(MallApp.Find<View>(reg, "lbl_message"));
                Assert.Equal("60s", MallApp.Find<Label>(reg, "lbl_message").Text);
                MallApp.Type(reg, "Ety_code", Code(app, "13900000002"));
                // The submit control is an unnamed image. It is found as the first image in the
                // page that has a tap recognizer.
                MallApp.Tap(Unnamed<Image>(reg, i => i.GestureRecognizers.Count > 0));

                Member member = app.Server.Store.FindMember("13900000002");
                Assert.NotNull(member);
                // The store keeps only the hashed password, so the check compares it with
                // Store.HashPassword of the typed text.
                Assert.Equal(Store.HashPassword("abc12345"), member.Pwd);
                Assert.True(LoginClass.IsLogin);
                Assert.Equal("13900000002", LoginClass.Login_MemLoginID);
                // The saved log-in holds the new member, whom the inviter binding then names.
                Assert.Equal("13900000002", Settings.loginAccount);
                Assert.IsType<PersonalPage>(MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void RegistrationRefusesATakenNumberAndAWrongCode()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("lisi", "abc12345", "13800000003");
                var login = OpenLogin();
                MallApp.Tap(MallApp.Find<View>(login, "lbl_More"));
                MallApp.Tap(MallApp.Find<View>(login, "lbl_Reg"));
                var reg = Assert.IsType<RegPage>(MallApp.Front);
                MallApp.Type(reg, "Ety_Phone", "13800000003");
                MallApp.Type(reg, "Ety_password", "abc12345");
                MallApp.Type(reg, "Ety_newpassword", "abc12345");
                MallApp.Tap(MallApp.Find<View>(reg, "lbl_message"));
                // A number that already belongs to a member is refused before any code is sent.
                // The next line checks that the store holds no code for it.
                Assert.True(Toasted("您已经是我的会员了，快去登录吧"));
                Assert.False(app.Server.Store.SmsCodes.ContainsKey("13800000003"));

                MallApp.Type(reg, "Ety_Phone", "13900000004");
                MallApp.Tap(MallApp.Find<View>(reg, "lbl_message"));
                // Picks a code that is sure to differ from the one sent. If the sent code is
                // "111111", "222222" is typed; any other sent code gets "111111".
                string wrong = Code(app, "13900000004") == "111111" ? "222222" : "111111";
                MallApp.Type(reg, "Ety_code", wrong);
                MallApp.Tap(Unnamed<Image>(reg, i => i.GestureRecognizers.Count > 0));
                Assert.True(Toasted("对不起，验证失败。请检查验证码是否正确"));
                Assert.Null(app.Server.Store.FindMember("13900000004"));
                Assert.False(LoginClass.IsLogin);
                // On a wrong code the registration page stays in front, and no member is created
                // or logged in.
                Assert.Same(reg, MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void LogInWithAccountAndPassword()
        {
            using (var app = MallApp.Start())
            {
                // The password contains '+' and '&', which have meanings in form-encoded data. A
                // successful login shows both characters reached the server as typed.
                app.AddMember("zhangsan", "abc+12&3", "13800000001");
                MallApp.LogIn("zhangsan", "abc+12&3");
                Assert.True(LoginClass.IsLogin);
                Assert.Equal("zhangsan", LoginClass.Login_MemLoginID);
                Assert.True(Toasted("登录成功"));
                Assert.IsType<PersonalPage>(MallApp.Front);

                // The log-in is saved: the app started again logs in by itself.
                MallApp.Relaunch();
                Assert.True(LoginClass.IsLogin);
                Assert.Equal("zhangsan", LoginClass.Login_MemLoginID);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void LogInRefusesEmptyFieldsAndAWrongPassword()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                var login = OpenLogin();
                // With both fields empty the app refuses before asking the server, and it shows
                // the "enter account and password" toast.
                MallApp.Tap(MallApp.Find<View>(login, "Btn_login"));
                Assert.True(Toasted("请输入账户名和密码！"));

                MallApp.Type(login, "ety_Account", "zhangsan");
                MallApp.Type(login, "ety_Password", "wrong999");
                MallApp.Tap(MallApp.Find<View>(login, "Btn_login"));
                Assert.True(Toasted("账号密码不正确！"));
                Assert.False(LoginClass.IsLogin);
                Assert.Same(login, MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void LogInWithAnSmsCode()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("wangwu", "abc12345", "13800000005");
                var login = OpenLogin();
                // Switches the page to code login, so ety_Account now takes a mobile number and
                // the lbl_message control requests a code for it.
                MallApp.Tap(MallApp.Find<View>(login, "lbl_LoginType"));
                MallApp.Type(login, "ety_Account", "13800000005");
                MallApp.Tap(MallApp.Find<View>(login, "lbl_message"));
                MallApp.Type(login, "Ety_code", Code(app, "13800000005"));
                MallApp.Tap(MallApp.Find<View>(login, "Btn_login"));
                Assert.True(LoginClass.IsLogin);
                // The member is found by mobile, yet the logged-in ID is the account name the
                // member was added with.
                Assert.Equal("wangwu", LoginClass.Login_MemLoginID);
                Assert.IsType<PersonalPage>(MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void RecoverAForgottenPasswordThenLogInWithTheNewOne()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhaoliu", "old12345", "13800000006");
                var login = OpenLogin();
                MallApp.Tap(MallApp.Find<View>(login, "lbl_More"));
                MallApp.Tap(MallApp.Find<View>(login, "lbl_Retrieve"));
                var retrieve = Assert.IsType<RetrievePwdPage>(MallApp.Front);
                MallApp.Type(retrieve, "ety_Account", "zhaoliu");
                // Looking up the account opens the verify page, which shows the member's bound
                // mobile. The code is sent there.
                MallApp.Tap(MallApp.Find<View>(retrieve, "Btn_login"));
                var verify = Assert.IsType<RetrievePwdVerifyPage>(MallApp.Front);
                Assert.Equal("13800000006", MallApp.Find<Label>(verify, "lbl_Phone").Text);
                MallApp.Type(verify, "ety_VerifyCode", Code(app, "13800000006"));
                MallApp.Type(verify, "ety_PassWord", "new12345");
                MallApp.Type(verify, "ety_PassWords", "new12345");
                ClickText(verify, "确定");
                Assert.True(Toasted("修改密码成功！"));
                // The stored hash changes before the next login attempt, so the refused old
                // password below reflects the server, not the page.
                Assert.Equal(Store.HashPassword("new12345"), app.Server.Store.FindMember("zhaoliu").Pwd);

                var again = Assert.IsType<LoginPage>(MallApp.Front);
                MallApp.Type(again, "ety_Account", "zhaoliu");
                MallApp.Type(again, "ety_Password", "old12345");
                MallApp.Tap(MallApp.Find<View>(again, "Btn_login"));
                Assert.True(Toasted("账号密码不正确！"));
                MallApp.Type(again, "ety_Password", "new12345");
                MallApp.Tap(MallApp.Find<View>(again, "Btn_login"));
                Assert.True(LoginClass.IsLogin);
                Assert.Equal("zhaoliu", LoginClass.Login_MemLoginID);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void ThePersonalCentreShowsTheMembersFigures()
        {
            using (var app = MallApp.Start())
            {
                // The advance payment of 123.45 is set on the member the store returns, and the
                // centre shows it as "123.45".
                app.AddMember("qianqi", "abc12345", "13800000007").AdvancePayment = 123.45m;
                // The order carries only an ID, a number, its member and a creation time. The
                // assertions below treat it as one order awaiting payment.
                app.Server.Store.Orders.Add(new MallServer.Order { Guid = Guid.NewGuid().ToString(), OrderNumber = "1", MemLoginID = "qianqi", CreateTime = DateTime.Now });
                MallApp.LogIn("qianqi", "abc12345");
                var centre = Assert.IsType<PersonalPage>(MallApp.Front);
                // The app keeps its personal centre in ViewHelper.CenterPage, and the page in
                // front must be that same instance.
                Assert.Same(ViewHelper.CenterPage, centre);
                Assert.Equal("qianqi", MallApp.Find<Label>(centre, "lbl_username").Text);
                Assert.Equal("123.45", MallApp.Find<Label>(centre, "lbl_Predeposit").Text);
                // One order to pay: its count shows on 待付款; the other order tabs have none.
                Assert.True(MallApp.Find<View>(centre, "Grid_Dfk").IsVisible);
                Assert.Equal("1", MallApp.Find<Label>(centre, "lbl_Dfk").Text);
                Assert.False(MallApp.Find<View>(centre, "Grid_Dfh").IsVisible);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void ThePersonalCentreCountsAndListsTheMembersBroughtIn()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                MallApp.LogIn("zhangsan", "abc12345");
                var centre = Assert.IsType<PersonalPage>(MallApp.Front);
                Assert.Equal("0", MallApp.Find<Label>(centre, "lbl_Number").Text);
                Assert.Equal("抱歉，您没有推荐人数", MallApp.Find<Label>(centre, "lbl_NoData").Text);
                Assert.False(MallApp.Find<ListView>(centre, "listView_Vip").IsVisible);

                // A member joins under zhangsan; back on the (kept) centre, both the count and the list show him.
                app.AddMember("lisi", "abc12345", "13800000003").CommendPeople = "zhangsan";
                MallApp.Tap(MallApp.Find<View>(centre, "lbl_Set"));
                // Going to settings and pressing back returns to the same centre instance. Its
                // refreshed count and list prove that it reloads on reappearing.
                MallApp.OnMain(() => HeadlessHost.TopActivity.OnBackPressed());
                Assert.Same(centre, MallApp.Front);
                Assert.Equal("1", MallApp.Find<Label>(centre, "lbl_Number").Text);
                Assert.True(MallApp.Find<ListView>(centre, "listView_Vip").IsVisible);
                Assert.False(MallApp.Find<Label>(centre, "lbl_NoData").IsVisible);
                Assert.Equal("lisi", Assert.Single(MallApp.Items<AccoutInfo>(centre, "listView_Vip")).MemLoginID);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void LogOutFromTheSetUpPage()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                MallApp.LogIn("zhangsan", "abc12345");
                MallApp.Tap(MallApp.Find<View>(MallApp.Front, "lbl_Set"));
                var setup = Assert.IsType<setupPage>(MallApp.Front);
                Assert.Equal("zhangsan", MallApp.Find<Span>(setup, "lbl_userId").Text);
                ClickText(setup, "退出当前账户");
                Assert.False(LoginClass.IsLogin);
                // Logging out clears the saved account to an empty string, so a relaunch would not
                // log in again.
                Assert.Equal("", Settings.loginAccount);
                Assert.IsType<MainPage>(MallApp.Front);

                // The footer's "我的" now asks for a login again.
                OpenLogin();
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void AMemberWithoutAMobileBindsOneAtLogIn()
        {
            using (var app = MallApp.Start())
            {
                // A member added with a null mobile cannot finish logging in. The app opens the
                // binding page, and IsLogin stays false until a number is bound.
                app.AddMember("sunba", "abc12345", null);
                MallApp.LogIn("sunba", "abc12345");
                var bind = Assert.IsType<BindingMobilePage>(MallApp.Front);
                Assert.False(LoginClass.IsLogin);
                MallApp.Type(bind, "ety_Mobile", "13800000008");
                Click(bind, "btnGetCode");
                MallApp.Type(bind, "ety_SMS", Code(app, "13800000008"));
                Click(bind, "btn_Submit");
                // Binding both stores the number on the server and completes the login, with
                // LoginClass.Login_Mobile set to the new number.
                Assert.Equal("13800000008", app.Server.Store.FindMember("sunba").Mobile);
                Assert.True(LoginClass.IsLogin);
                Assert.Equal("13800000008", LoginClass.Login_Mobile);
                Assert.IsType<PersonalPage>(MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void ChangeTheBoundMobile()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                var manage = OpenAccountManage("zhangsan", "abc12345");
                Assert.Equal("13800000001", MallApp.Find<Label>(manage, "lbl_Phone").Text);
                ClickText(manage, "绑定手机号");
                // The current number is verified first, and only then does the binding page for
                // the new number open.
                VerifyBoundMobile(app, "13800000001");
                var bind = Assert.IsType<BindingMobilePage>(MallApp.Front);
                MallApp.Type(bind, "ety_Mobile", "13800000009");
                Click(bind, "btnGetCode");
                MallApp.Type(bind, "ety_SMS", Code(app, "13800000009"));
                Click(bind, "btn_Submit");
                Assert.True(Toasted("手机号码绑定成功！"));
                Assert.Equal("13800000009", app.Server.Store.FindMember("zhangsan").Mobile);
                // After binding the app returns to the account page, whose label now shows the new
                // number.
                var shown = Assert.IsType<AccountManagePage>(MallApp.Front);
                Assert.Equal("13800000009", MallApp.Find<Label>(shown, "lbl_Phone").Text);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void BindAnEmail()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                // Nothing in the app opens the page (README); it is opened as the app opens every page.
                var manage = OpenAccountManage("zhangsan", "abc12345");
                // MallApp.Open pushes the page the same way the app's own navigation does.
                var email = MallApp.Open(new BindingEmailPage());
                MallApp.Type(email, "ety_Email", "not-an-address");
                Click(email, "btn_Submit");
                Assert.True(Toasted("请填写正确的邮箱地址！"));
                // A '+' in the address reaches the server as typed.
                MallApp.Type(email, "ety_Email", "zhang+san@example.com");
                Click(email, "btn_Submit");
                Assert.True(Toasted("邮箱绑定成功！"));
                Assert.Equal("zhang+san@example.com", app.Server.Store.FindMember("zhangsan").Email);
                Assert.Same(manage, MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void ChangeTheLoginPasswordThenLogInWithTheNewOne()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                var manage = OpenAccountManage("zhangsan", "abc12345");
                ClickText(manage, "登录密码");
                VerifyBoundMobile(app, "13800000001");
                var change = Assert.IsType<ReLoginPassPage>(MallApp.Front);
                MallApp.Type(change, "ety_NewPass", "new12345");
                MallApp.Type(change, "ety_NewPass1", "new12345");
                Click(change, "btn_Submit");
                Assert.True(Toasted("修改登录密码成功！"));
                // A changed login password ends the session. The app logs out and returns to the
                // home page, so the test logs in again with the new one.
                Assert.False(LoginClass.IsLogin);
                Assert.IsType<MainPage>(MallApp.Front);

                MallApp.LogIn("zhangsan", "new12345");
                Assert.True(LoginClass.IsLogin);
                Assert.Equal(Store.HashPassword("new12345"), app.Server.Store.FindMember("zhangsan").Pwd);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void SetThePayPassword()
        {
            // Setting the first pay password and changing it later are one path: RePayPassPage posts updatepaypwd.
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                var manage = OpenAccountManage("zhangsan", "abc12345");
                ClickText(manage, "支付密码");
                VerifyBoundMobile(app, "13800000001");
                var change = Assert.IsType<RePayPassPage>(MallApp.Front);
                MallApp.Type(change, "ety_NewPay", "pay111");
                MallApp.Type(change, "ety_NewPay1", "pay111");
                Click(change, "btn_Submit");
                Assert.True(Toasted("修改支付密码成功！"));
                // The pay password is stored hashed in PayPwd, apart from the login password.
                Assert.Equal(Store.HashPassword("pay111"), app.Server.Store.FindMember("zhangsan").PayPwd);
                Assert.Same(manage, MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void AddAndListACashAccount()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                var manage = OpenAccountManage("zhangsan", "abc12345");
                ClickText(manage, "现金账户");
                var accounts = Assert.IsType<CashAccountPage>(MallApp.Front);
                Click(accounts, "btn_AddAddress");
                var add = Assert.IsType<OpCashAccountPage>(MallApp.Front);
                var banks = MallApp.Find<ListView>(add, "listView_Blank");
                // The first bank in the list's source is the row that NotifyRowTapped(0) selects
                // next, so its name is expected on lbl_Bank.
                var bank = ((IEnumerable<Bank>)banks.ItemsSource).First();
                MallApp.OnMain(() => banks.NotifyRowTapped(0, null));
                Assert.Equal(bank.BankName, MallApp.Find<Label>(add, "lbl_Bank").Text);
                MallApp.Type(add, "ety_Name", "张三");
                MallApp.Type(add, "ety_Account", "6222020000000001");
                Click(add, "btn_Submit");
                Assert.True(Toasted("添加提现账户成功！"));

                // Exactly one bank account is stored, and it belongs to the logged-in member under
                // the chosen bank.
                MemberBankAccount stored = Assert.Single(app.Server.Store.BankAccounts);
                Assert.Equal("zhangsan", stored.MemLoginID);
                Assert.Equal(bank.BankName, stored.BankName);
                // The page leaves and the account list shows again, reloaded.
                var list = Assert.IsType<CashAccountPage>(MallApp.Front);
                // The reloaded list holds MemberBank rows, so the card number and real name are
                // read from there.
                var row = Assert.Single((IEnumerable<MemberBank>)MallApp.Find<ListView>(list, "listView").ItemsSource);
                Assert.Equal("6222020000000001", row.BankCardID);
                Assert.Equal("张三", row.RealName);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void WeChatSignInAnsweredCancelledEndsInTheEntryActivity()
        {
            using (var app = MallApp.Start())
            {
                var created = new List<Activity>();
                Action<Activity> onCreated = a => created.Add(a);
                // ActivityCreated is static on the host, so the handler is removed in finally.
                // Otherwise it would keep collecting activities in later tests.
                HeadlessHost.ActivityCreated += onCreated;
                try
                {
                    var login = OpenLogin();
                    // The counts before the tap let Skip look only at the requests and analytics
                    // events this tap adds.
                    int asked = Com.Tencent.MM.Sdk.Openapi.WXStandIn.Requests.Count;
                    int events = Com.Umeng.Analytics.MobclickAgent.Events.Count;
                    MallApp.Tap(MallApp.Find<View>(login, "Stack_WX"));
                    var request = Assert.Single(Com.Tencent.MM.Sdk.Openapi.WXStandIn.Requests.Skip(asked));
                    // The sign-in request asks for the user-info scope.
                    Assert.Equal("snsapi_userinfo", Assert.IsType<Com.Tencent.MM.Sdk.Modelmsg.SendAuth.Req>(request).Scope);
                    var entry = Assert.Single(created.OfType<com.norvirex.mall.wxapi.WXEntryActivity>());
                    // The entry activity receives the cancelled answer, finishes itself, and is
                    // gone from the host's live activities.
                    Assert.True(entry.IsFinishing);
                    Assert.DoesNotContain(entry, HeadlessHost.Activities);
                    Assert.Contains("event:Login", Com.Umeng.Analytics.MobclickAgent.Events.Skip(events));
                    // The login page is kept as the page to remove after a successful sign-in. A
                    // cancel leaves it in front and no one logged in.
                    Assert.Same(login, LoginClass.JumpRemvPage);
                    Assert.False(LoginClass.IsLogin);
                    Assert.Same(login, MallApp.Front);
                    Assert.Empty(HeadlessHost.Crashes);
                }
                finally
                {
                    HeadlessHost.ActivityCreated -= onCreated;
                }
            }
        }

        [Fact]
        public void QQSignInAnsweredCancelledEndsInTheListener()
        {
            using (var app = MallApp.Start())
            {
                var login = OpenLogin();
                MallApp.Tap(MallApp.Find<View>(login, "Stack_QQ"));
                // The cancelled QQ answer reaches the listener, which shows the cancel toast. No
                // QQ activity stays open.
                Assert.True(Toasted("登录授权取消"));
                Assert.DoesNotContain(HeadlessHost.Activities, a => a is com.norvirex.mall.Droid.QQActivity);
                Assert.False(LoginClass.IsLogin);
                Assert.Same(login, MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
    }
}
