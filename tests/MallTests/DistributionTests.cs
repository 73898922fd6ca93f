/*
 * Drives the mall app headlessly through its distribution, agent and profit pages against an
 * in-process server store, checking labels, toasts, navigation and the store's records after each
 * step. Each test starts an app in a using block, seeds members, agent levels, orders, withdrawals
 * or bank accounts straight into app.Server.Store, logs in, and then opens or taps its way to the
 * page under test. PaidOrder, Team and the small lookup helpers are shared setup. Click, Type and
 * Tap act on the main thread, so each assertion reads the state left by the action before it.
 * Every test ends by asserting that the headless host recorded no crashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Headless;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Views.PersonalCenter.DistributionManage;
using MallServer;
using Xamarin.Forms;
using Xunit;
using Member = MallServer.Member;
using Order = MallServer.Order;

namespace MallTests
{
    public class DistributionTests
    {
        /// <summary>居然精华 08号: 199.00, earns 15% commission.</summary>
        const string Serum = "5eed0000-0000-4000-8000-000000000008";

        /// <summary>A paid order of one product placed in the store (test setup): status 1 paid, 2 shipped, 3 received.</summary>
        static Order PaidOrder(Store store, Member buyer, string productGuid, int number, int status, DateTime? paid = null)
        {
            // FindProduct supplies the shop, price and first SKU, so the order looks like a real
            // checkout of that product; for example, two serums give 398.00 in all three price
            // fields.
            var p = store.FindProduct(productGuid);
            var order = new Order
            {
                Guid = Guid.NewGuid().ToString(),
                OrderNumber = store.NewOrderNumber(),
                MemLoginID = buyer.MemLoginID,
                ShopID = p.ShopID,
                ShopName = p.ShopName,
                ProductPrice = p.ShopPrice * number,
                ShouldPayPrice = p.ShopPrice * number,
                AlreadPayPrice = p.ShopPrice * number,
                OderStatus = status,
                PaymentStatus = 2,
                ShipmentStatus = status == 3 ? 2 : status == 2 ? 1 : 0,
                PaymentName = "微信支付",
                CreateTime = paid ?? DateTime.Now,
                PayTime = paid ?? DateTime.Now
            };
            order.Lines.Add(new OrderLine { Guid = Guid.NewGuid().ToString(), ProductGuid = p.Guid, SkuGuid = p.Skus[0].Guid, Name = p.Name, Image = p.OriginalImage, Price = p.ShopPrice, MarketPrice = p.MarketPrice, BuyNumber = number });
            // Added straight to the store's order list, so the server sees a paid order without
            // going through the app's checkout.
            store.Orders.Add(order);
            return order;
        }

        static string Text(Page page, string name)
        {
            // Looks the label up by its x:Name on the page.
            return MallApp.Find<Label>(page, name).Text;
        }

        /// <summary>A button without a name, by its text.</summary>
        static Button ButtonOf(Element root, string text)
        {
            // Single throws when no button or more than one button has this text, so a click can
            // never land on the wrong one.
            return MallApp.Descendants(root).OfType<Button>().Single(b => b.Text == text);
        }

        static void Click(Element root, string text)
        {
            // Clicked is raised on the main thread, as a real tap would be, so handlers that touch
            // the UI run where they expect.
            MallApp.OnMain(() => ButtonOf(root, text).SendClicked());
        }

        /// <summary>The texts of the labels inside a view, in order.</summary>
        static List<string> Texts(Element root)
        {
            // Labels with null text are dropped, so the result can be compared with exact arrays.
            return MallApp.Descendants(root).OfType<Label>().Select(l => l.Text).Where(t => t != null).ToList();
        }

        /// <summary>alice, with bob (who bought) and carol brought in by her.</summary>
        static (Member alice, Member bob, Member carol) Team(MallApp app)
        {
            var alice = app.AddMember("alice", "abc12345", "13800000001");
            var bob = app.AddMember("bob", "abc12345", "13800000002");
            var carol = app.AddMember("carol", "abc12345", "13800000003");
            bob.RealName = "Bob";
            // CommendPeople holds the recommender's login ID; setting it directly makes bob and
            // carol juniors of alice without the add-junior flow.
            bob.CommendPeople = "alice";
            carol.CommendPeople = "alice";
            // Level 1 is the level the agent centre shows as 普通代理.
            app.Server.Store.MakeAgent("alice", 1);
            return (alice, bob, carol);
        }

        [Fact]
        public void OpenADistributionShop()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("alice", "abc12345", "13800000001");
                MallApp.LogIn("alice", "abc12345");
                var apply = MallApp.Open(new NoDistributionPage());

                // Only the name is filled, so the contact check fails before anything reaches the
                // server, and WDStores stays empty.
                MallApp.Type(apply, "ety_Name", "Alice");
                Click(apply, "提交申请");
                Assert.Equal("请输入联系人、手机号码！", HeadlessHost.Toasts.Last());
                Assert.Empty(app.Server.Store.WDStores);

                MallApp.Type(apply, "ety_Phone", "13800000001");
                Click(apply, "提交申请");
                Assert.Equal("申请分销商成功！", HeadlessHost.Toasts.Last());
                // On success the shop page replaces the apply page, and the server records one
                // store under the typed name plus agent level 1.
                Assert.IsType<DistributionPage>(MallApp.Front);
                Assert.Equal("Alice", app.Server.Store.WDStores.Single().Name);
                Assert.Equal(1, app.Server.Store.AgentLevel("alice"));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
            [Fact]
        public void AddAMemberUnderMeAndListMyJuniors()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("alice", "abc12345", "13800000001");
                var bob = app.AddMember("bob", "abc12345", "13800000002");
                var carol = app.AddMember("carol", "abc12345", "13800000003");
                app.AddMember("dave", "abc12345", "13800000004");
                // Dave is carol's recommender, so carol is already taken when alice tries to add
                // her.
                carol.CommendPeople = "dave";
                app.Server.Store.MakeAgent("alice", 1);
                MallApp.LogIn("alice", "abc12345");
                var shop = MallApp.Open(new DistributionPage());
                Click(shop, "推广二维码");
                var qr = (QRCodePage)MallApp.Front;
                // The QR image points at the server's QrCode.aspx with the logged-in member as
                // CommendPeople.
                Assert.Equal(app.Server.Url + "QrCode.aspx?CommendPeople=alice", ((UriImageSource)MallApp.Find<Image>(qr, "Img_QR").Source).Uri.ToString());
                Click(qr, "手动添加下级");
                var add = (AddDistributionPage)MallApp.Front;

                // Someone else's junior is refused before a code is sent.
                MallApp.Type(add, "ety_Mobile", "13800000003");
                // The page draws its own check code in lbl_RandomCode, and copying it in passes
                // that check, so the refusal can only come from the server's junior check.
                MallApp.Type(add, "ety_VerifyCode", Text(add, "lbl_RandomCode"));
                MallApp.OnMain(() => MallApp.Find<Button>(add, "btnGetCode").SendClicked());
                Assert.Equal("对不起，他已经是别人的下级会员了", HeadlessHost.Toasts.Last());
                // No SMS code is stored for the refused number, which shows the check runs before
                // any code is sent.
                Assert.False(app.Server.Store.SmsCodes.ContainsKey("13800000003"));

                MallApp.Type(add, "ety_Mobile", "13800000002");
                MallApp.OnMain(() => MallApp.Find<Button>(add, "btnGetCode").SendClicked());
                // The real code is read from the store and a different six-digit value is typed,
                // so the wrong-code path is reached whatever code was generated.
                string code = app.Server.Store.SmsCodes["13800000002"].Code;
                MallApp.Type(add, "ety_SMS", code == "111111" ? "222222" : "111111");
                Click(add, "确定");
                Assert.Equal("验证码输入错误，请重新输入", HeadlessHost.Toasts.Last());
                // A wrong code leaves bob without a recommender.
                Assert.Null(bob.CommendPeople);

                MallApp.Type(add, "ety_SMS", code);
                Click(add, "确定");
                Assert.Equal("添加成功", HeadlessHost.Toasts.Last());
                Assert.Equal("alice", bob.CommendPeople);
                // After adding, the add page closes back to the QR page.
                Assert.Same(qr, MallApp.Front);

                MallApp.Tap(MallApp.Find<View>(qr, "img_Close"));
                Assert.Same(shop, MallApp.Front);
                // The member count reads 1, bob only, because carol belongs to dave.
                Assert.Equal("1", Text(shop, "btn_member"));
                MallApp.Tap(MallApp.Find<View>(shop, "stack_member"));
                var rows = MallApp.Find<StackLayout>(shop, "st").Children;
                Assert.Single(rows);
                // Bob's row has his login ID, zero earnings, and zero for both shared products and
                // promoted members.
                Assert.Equal(new[] { "bob", "+￥0.00", "分享商品（0)", "推广会员（0)" }, Texts(rows[0]));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void CommissionsAndWithdrawingThemToTheCashAccount()
        {
            using (var app = MallApp.Start())
            {
                var (alice, bob, carol) = Team(app);
                var store = app.Server.Store;
                PaidOrder(store, bob, Serum, 2, 1);   // paid: 59.70 expected
                PaidOrder(store, bob, Serum, 1, 3);   // received: 29.85 earned
                PaidOrder(store, alice, Serum, 1, 3); // her own order earns her nothing
                // A commission withdrawal of 10.00 made yesterday, so the withdrawable amount is
                // 29.85 − 10 = 19.85.
                store.Withdrawals.Add(new Withdrawal { MemLoginID = "alice", Kind = "yongjin", Amount = 10m, BankName = "工商银行", Created = DateTime.Now.AddDays(-1) });
                // A default card with ID 7; the masked label built from it ends in the last four
                // digits of BankCardID.
                store.BankAccounts.Add(new MemberBankAccount { ID = 7, MemLoginID = "alice", BankName = "招商银行", BankCardID = "6225880011112222", RealName = "Alice", IsDefault = 1 });
                MallApp.LogIn("alice", "abc12345");
                var shop = MallApp.Open(new DistributionPage());
                // Expected 59.70 is 15 % of bob's paid 398.00, earned 29.85 comes from his
                // received order, and alice's own order counts in neither.
                Assert.Equal("¥59.70", Text(shop, "lbl_YuYingLi"));
                Assert.Equal("¥29.85", Text(shop, "lbl_YiYingLi"));
                Assert.Equal("¥19.85", Text(shop, "lbl_KeTiXian"));

                Click(shop, "提现");
                var withdraw = (WithdrawalsPage)MallApp.Front;
                // The card row is the first StackLayout under Stack_BankContent that carries a
                // gesture recognizer; tapping it selects that card for the withdrawal.
                var card = MallApp.Descendants(MallApp.Find<StackLayout>(withdraw, "Stack_BankContent")).OfType<StackLayout>().First(s => s.GestureRecognizers.Count > 0);
                Assert.Contains("招商银行*2222", Texts(card));
                MallApp.Tap(card);

                MallApp.Type(withdraw, "En_ketixin", "20");
                Click(withdraw, "确认提现");
                // 20 exceeds the 19.85 withdrawable, so no withdrawal is added to the store.
                Assert.Equal("可提现金额不足", HeadlessHost.Toasts.Last());
                Assert.Single(store.Withdrawals);

                MallApp.Type(withdraw, "En_ketixin", "15");
                Click(withdraw, "确认提现");
                Assert.Equal("申请提现成功", HeadlessHost.Toasts.Last());
                var taken = store.Withdrawals.Last();
                // The new withdrawal copies the chosen card's number and holder name, and 19.85 −
                // 15 leaves 4.85 withdrawable.
                Assert.Equal((15m, "6225880011112222", "Alice"), (taken.Amount, taken.BankNumber, taken.OwnerName));
                Assert.Equal(4.85m, store.WithdrawableCommission("alice"));

                var record = MallApp.Open(new com.norvirex.mall.Views.PersonalCenter.PresentationRecordPage());
                var listed = ((IEnumerable<com.norvirex.mall.Models.TiXianModel>)MallApp.Find<ListView>(record, "listView").ItemsSource).ToList();
                // The record page lists the newest first: today's 15 before yesterday's 10.
                Assert.Equal(new[] { 15m, 10m }, listed.Select(t => t.WithdrawPrice));
                Assert.Equal("招商银行", listed[0].BankName);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
        [Fact]
        public void AgentCentreTeamAndTodaysOrders()
        {
            using (var app = MallApp.Start())
            {
                var (alice, bob, carol) = Team(app);
                var store = app.Server.Store;
                var erin = app.AddMember("erin", "abc12345", "13800000005");
                erin.CommendPeople = "bob";
                // Bob at level 3, with erin as his junior, so alice's team reaches two levels
                // down.
                store.MakeAgent("bob", 3);
                PaidOrder(store, bob, Serum, 2, 1);
                // Received yesterday at 10:00, so its 29.85 counts as yesterday's profit, while
                // bob's paid order of two placed now is today's 59.70.
                PaidOrder(store, bob, Serum, 1, 3, DateTime.Today.AddDays(-1).AddHours(10));
                var teamOrder = PaidOrder(store, erin, Serum, 1, 1);
                // Erin's order is paid but refunded; it still counts as a team order but earns
                // 0.00.
                teamOrder.RefundStatus = 1;
                MallApp.LogIn("alice", "abc12345");

                var centre = MallApp.Open(new com.norvirex.mall.Views.PersonalCenter.AgentView.AgentCenterPage());
                // The total 89.55 is 59.70 + 29.85, and level 1 shows as 普通代理.
                Assert.Equal(("alice", "普通代理", "¥89.55", "¥59.70", "¥29.85"), (Text(centre, "lbl_MelogName"), Text(centre, "lbl_Vip"), Text(centre, "lbl_SumMeony"), Text(centre, "lbl_TadayFR"), Text(centre, "lbl_YesTadayFR")));
                // The test expects 2 for bob's orders, 1 for erin's team order and 3 for the team
                // members bob, carol and erin.
                Assert.Equal(("2", "1", "3"), (Text(centre, "lbl_WDDD"), Text(centre, "lbl_TTDD"), Text(centre, "lbl_WDTD")));
                var mine = MallApp.Items<com.norvirex.mall.Models.DaiLiOrder>(centre, "listView");
                Assert.Equal(new[] { "收益：¥59.70", "收益：¥29.85" }, mine.Select(o => o.FlPrice));
                Assert.Equal(new[] { "已付款", "已完成" }, mine.Select(o => o.OrderStatu));
                var team = MallApp.Items<com.norvirex.mall.Models.DaiLiOrder>(centre, "listView_Team").Single();
                Assert.Equal(("erin", "已退款", "收益：¥0.00"), (team.MemloginidName, team.OrderStatu, team.FlPrice));

                MallApp.Tap(MallApp.Find<View>(centre, "btn_WDTD"));
                Assert.True(MallApp.Find<ListView>(centre, "listView_Vip").IsVisible);
                var members = MallApp.Items<com.norvirex.mall.Models.DaiLiTeam>(centre, "listView_Vip");
                // Sorted here because the list's own order is not what is being checked.
                Assert.Equal(new[] { "bob", "carol", "erin" }, members.Select(m => m.memloginid).OrderBy(m => m));
                var bobRow = members.Single(m => m.memloginid == "bob");
                // Bob's row shows level 3 as 合伙人, a sum of 0 and one member under him, erin.
                Assert.Equal(("合伙人", "0", "1"), (bobRow.LVName, bobRow.Sum, bobRow.Users));

                var today = MallApp.Open(new com.norvirex.mall.Views.PersonalCenter.AgentView.TadayFRPage());
                Assert.Equal("¥59.70", Text(today, "lbl_TadayFR"));
                // The today page lists only the order placed today: two serums, 398.00.
                Assert.Equal("¥398.00", MallApp.Items<com.norvirex.mall.Models.DaiLiOrder>(today, "listView").Single().OrderPrice);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void BuyTheAgentMembershipFromTheBalance()
        {
            using (var app = MallApp.Start())
            {
                var alice = app.AddMember("alice", "abc12345", "13800000001");
                var dave = app.AddMember("dave", "abc12345", "13800000004");
                // 5000.00 of balance and a hashed pay password, so the balance path can be paid.
                alice.AdvancePayment = 5000m;
                alice.PayPwd = Store.HashPassword("135790");
                // Dave is a level 1 agent, and his voucher code is what the buyer types.
                app.Server.Store.MakeAgent("dave", 1);
                MallApp.LogIn("alice", "abc12345");
                MallApp.Tap(MallApp.Find<View>(ViewHelper.CenterPage, "XF_UpData"));
                var buy = (com.norvirex.mall.Views.OrderDetail.AgentOrderPage)MallApp.Front;
                // The upgrade page offers VIP at 399.00 and partner at 3999.00, and the pay
                // button's span starts on the partner price.
                Assert.Equal(("VIP会员", "¥399.00", "合伙人", "¥3999.00开通合伙人"), (Text(buy, "lbl_ShopName"), Text(buy, "lbl_ShopPrice"), Text(buy, "lbl_ShopName1"), MallApp.Find<Span>(buy, "Span_Money").Text));

                // A VIP's voucher code lowers the partner price.
                MallApp.Type(buy, "ety_daijin", RoutesDistribution.DaiJinCode(dave));
                Assert.Equal("¥2999.00开通合伙人", MallApp.Find<Span>(buy, "Span_Money").Text);

                // Switching plans drops the code: Alipay is asked for the partner's full price, as the order stores.
                MallApp.Tap(MallApp.Find<View>(buy, "Stack_VipOrder1"));
                MallApp.Tap(MallApp.Find<View>(buy, "Stack_HHROrder1"));
                MallApp.Tap(MallApp.Find<View>(buy, "Grid_Submit"));
                var alipay = Assert.IsType<com.norvirex.mall.Views.Pay.PayPage>(MallApp.Front);
                Assert.EndsWith("&total_fee=3999", alipay.url);
                Assert.Equal(3999m, Assert.Single(app.Server.Store.AgentOrders).Price);
                // Closing the Alipay page and tapping the upgrade entry again gives a fresh order
                // page, so the voucher is typed once more.
                MallApp.OnMain(ViewHelper.ClosePage);
                MallApp.Tap(MallApp.Find<View>(ViewHelper.CenterPage, "XF_UpData"));
                buy = (com.norvirex.mall.Views.OrderDetail.AgentOrderPage)MallApp.Front;
                MallApp.Type(buy, "ety_daijin", RoutesDistribution.DaiJinCode(dave));

                // Stack_Ycalipy chooses the balance, so submitting opens the password panel
                // instead of Alipay.
                MallApp.Tap(MallApp.Find<View>(buy, "Stack_Ycalipy"));
                MallApp.Tap(MallApp.Find<View>(buy, "Grid_Submit"));
                Assert.True(MallApp.Find<View>(buy, "Stack_YcAlipay").IsVisible);
                MallApp.Type(buy, "ety_Pwd", "000000");
                Click(buy, "确定");
                Assert.Equal("密码错误", HeadlessHost.Toasts.Last());
                // A wrong password leaves alice without an agent level.
                Assert.Equal(0, app.Server.Store.AgentLevel("alice"));

                MallApp.Type(buy, "ety_Pwd", "135790");
                Click(buy, "确定");
                Assert.Equal(3, app.Server.Store.AgentLevel("alice"));
                // Partner is bought at the voucher price of 2999.00: 5000 − 2999 = 2001 is left,
                // and alice is now level 3.
                Assert.Equal(2001m, alice.AdvancePayment);
                Assert.IsType<com.norvirex.mall.Views.Category.VipListPage>(MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void ProfitBillsAndSharePictures()
        {
            using (var app = MallApp.Start())
            {
                var (alice, bob, carol) = Team(app);
                var store = app.Server.Store;
                // Carol becomes an agent, which the opened count of 1 and her VIP badge rest on.
                store.MakeAgent("carol", 1);
                PaidOrder(store, bob, Serum, 2, 3);
                store.Withdrawals.Add(new Withdrawal { MemLoginID = "alice", Kind = "yongjin", Amount = 10m, BankName = "招商银行", Created = DateTime.Now });
                MallApp.LogIn("alice", "abc12345");
                MallApp.Tap(MallApp.Find<View>(ViewHelper.CenterPage, "Stack_HHR"));
                var profit = (com.norvirex.mall.Views.Profit.ProfitPage)MallApp.Front;
                // 49.70 is the 59.70 commission on bob's received 398.00 order less the 10.00
                // withdrawn; 2 members were promoted (bob, carol) and 1 has opened (carol).
                Assert.Equal(("49.70", "2", "1"), (Text(profit, "lbl_KetiXianmoney"), Text(profit, "lbl_TuiGuangNum"), Text(profit, "lbl_KaiTongNum")));
                Assert.Equal(("¥398.00", "¥59.70"), (MallApp.Find<Span>(profit, "Span_Money").Text, MallApp.Find<Span>(profit, "Span_ShouYi").Text));

                // The members she brought in, carol with the VIP badge.
                MallApp.Tap(MallApp.Find<Label>(profit, "lbl_TuiGuangNum"));
                var juniors = MallApp.Items<com.norvirex.mall.Models.AccoutInfo>(profit, "listView_Vip");
                Assert.Equal("icon_tvip.png", juniors.Single(j => j.MemLoginID == "carol").Grade);

                MallApp.Tap(MallApp.Descendants(profit).OfType<Label>().Single(l => l.Text == "账单明细"));
                var bill = (com.norvirex.mall.Views.Profit.BillDetailedPage)MallApp.Front;
                // Bill lines come withdrawal first and show −10 and 59.7 in the page's own number
                // format.
                Assert.Equal(new[] { "-10元", "59.7元" }, MallApp.Items<com.norvirex.mall.Models.BillClass>(bill, "list_Data").Select(b => b.moneny));
                // lbl_pay narrows the list to the withdrawal line, whose memo names its bank.
                MallApp.Tap(MallApp.Find<Label>(bill, "lbl_pay"));
                Assert.Equal("佣金提现 招商银行", MallApp.Items<com.norvirex.mall.Models.BillClass>(bill, "list_Data").Single().Memo);
                MallApp.Tap(MallApp.Find<View>(bill, "img_Close"));

                MallApp.Tap(MallApp.Find<View>(profit, "xf_ZQ"));
                var posters = (com.norvirex.mall.Views.Profit.BillImagePage)MallApp.Front;
                // The page builds itself in code (no names to find): the QQ group line, then the poster the right half opens.
                Assert.Contains("QQ群:800800800", Texts(posters));
                // The two halves are the empty, tappable StackLayouts placed directly in a Grid;
                // anything else matching these conditions would break the count of 2.
                var halves = MallApp.Descendants(posters).OfType<StackLayout>().Where(s => s.GestureRecognizers.Count > 0 && s.Children.Count == 0 && s.Parent is Grid).ToList();
                Assert.Equal(2, halves.Count);
                MallApp.Tap(halves.Last());
                var shown = MallApp.Descendants(posters).OfType<Image>().Select(i => i.Source).OfType<UriImageSource>().Select(u => u.Uri.ToString());
                // The poster is a per-member image on the server, and the failure message lists
                // every image URL shown.
                Assert.True(shown.Contains(app.Server.Url + "images/bill0_alice.png"), string.Join(" ", shown));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void MySpreadAndThePresentationRecord()
        {
            using (var app = MallApp.Start())
            {
                var alice = app.AddMember("alice", "abc12345", "13800000001");
                alice.AdvancePayment = 100m;
                MallApp.LogIn("alice", "abc12345");
                var spread = MallApp.Open(new com.norvirex.mall.Views.PersonalCenter.MySpreadPage());
                // Both the web view and the QR image are built from the server URL and the
                // logged-in login ID.
                Assert.Equal(app.Server.Url + "TuiGuang.aspx?memloginid=alice", ((UrlWebViewSource)MallApp.Find<WebView>(spread, "web_Server").Source).Url);
                Assert.Equal(app.Server.Url + "QrCodeNew.aspx?CommendPeople=alice", ((UriImageSource)MallApp.Find<Image>(spread, "Img_Sperad").Source).Uri.ToString());
                MallApp.Tap(MallApp.Find<View>(spread, "img_Close"));

                // Withdrawing the balance to Alipay: more than the balance is refused.
                MallApp.Tap(MallApp.Find<View>(ViewHelper.CenterPage, "Stack_TX"));
                var post = (com.norvirex.mall.Views.PersonalCenter.AgentView.AgentPostlPage)MallApp.Front;
                // The page shows the 100.00 balance without decimals.
                Assert.Equal("100", Text(post, "lbl_sum"));
                MallApp.Type(post, "ety_Number", "150");
                MallApp.Type(post, "ety_AlipayNumber", "alice@example.com");
                MallApp.Type(post, "ety_AlipayName", "Alice");
                MallApp.Tap(MallApp.Find<View>(post, "Grid_Submit"));
                // 150 is more than the 100.00 balance.
                Assert.Equal("对不起，您输入的金额超出可提现金额", HeadlessHost.Toasts.Last());
                MallApp.Type(post, "ety_Number", "60");
                MallApp.Tap(MallApp.Find<View>(post, "Grid_Submit"));
                Assert.Equal("提交成功，请等待提现成功", HeadlessHost.Toasts.Last());
                // The 60 is taken from the balance at once, leaving 40.
                Assert.Equal(40m, alice.AdvancePayment);

                var record = MallApp.Open(new com.norvirex.mall.Views.PersonalCenter.PresentationRecordPage());
                // Switches the record page to balance withdrawals.
                Click(record, "预存款提现");
                var row = MallApp.Items<com.norvirex.mall.Models.TiXianModel>(record, "listView").Single();
                // Tapping row 0 opens the detail page for that withdrawal.
                MallApp.OnMain(() => MallApp.Find<ListView>(record, "listView").NotifyRowTapped(0, null));
                var detail = (com.norvirex.mall.Views.PersonalCenter.TixianListPage)MallApp.Front;
                // The detail shows the Alipay account typed earlier and an unhandled status.
                Assert.Equal(("预存款提现", "¥60", "支付宝", "alice@example.com", "未处理"), (Text(detail, "lbl_xingshi"), Text(detail, "lbl_WithdrawPrice"), Text(detail, "lbl_BankName"), Text(detail, "lbl_BankNumber"), Text(detail, "lbl_Status")));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
            [Fact]
        public void TheEarnTabAndThePageForAMemberWhoIsNoAgent()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("alice", "abc12345", "13800000001");
                // Alice exists but is not logged in, so the tab and the no-agent page are reached
                // as a guest.
                var home = (com.norvirex.mall.Views.MainPage)((NavigationPage)Application.Current.MainPage).RootPage;
                MallApp.Tap(MallApp.Find<View>(home, "btn_Footer_tip"));
                var tab = Assert.IsType<com.norvirex.mall.Views.Category.AgentListPage>(MallApp.Front);
                // The whole mall's list, best sellers first, 20 a page two to a row.
                var best = app.Server.Store.Products.OrderByDescending(p => p.SaleNumber).ToList();
                var rows = MallApp.Items<com.norvirex.mall.Models.Product>(tab, "list_Data");
                // 10 rows means 20 products at two per row, with each row carrying its pair as
                // Name and Name1.
                Assert.Equal(("优品汇商城", 10, best[0].Name, best[1].Name), (Text(tab, "lbl_Title"), rows.Count, rows[0].Name, rows[0].Name1));
                // The loading indicator is hidden once the first page has arrived.
                Assert.False(MallApp.Find<StackLayout>(tab, "Stack_Loading").IsVisible);

                var noAgent = MallApp.Open(new com.norvirex.mall.Views.MainView.NoAgentPage());
                Assert.Equal(app.Server.Url + "ImgUpload/daili.jpg", ((UriImageSource)MallApp.Find<Image>(noAgent, "Img_Sperad").Source).Uri.ToString());
                // With nobody logged in, the button opens the login page first.
                Click(noAgent, "立即成为代理");
                var login = (com.norvirex.mall.Views.LoginPage)MallApp.Front;
                MallApp.OnMain(() =>
                {
                    MallApp.Find<Entry>(login, "ety_Account").Text = "alice";
                    MallApp.Find<Entry>(login, "ety_Password").Text = "abc12345";
                });
                MallApp.Tap(MallApp.Find<View>(login, "Btn_login"));
                // After logging in the app comes back to the no-agent page, and the same button
                // now opens the upgrade order page.
                var again = Assert.IsType<com.norvirex.mall.Views.MainView.NoAgentPage>(MallApp.Front);
                Click(again, "立即成为代理");
                Assert.IsType<com.norvirex.mall.Views.OrderDetail.AgentOrderPage>(MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
    }
}
