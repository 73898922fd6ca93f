/*
 * UI tests for the group-buy (拼团) flow, each run against a fresh in-process mall app with its own
 * server store, which is disposed after the test. The helpers work in a fixed order: add a member
 * and address, log in, open the list from the home shortcut, tap into a product's page, then
 * submit and confirm an order. The server store is read and changed directly alongside the UI,
 * both to arrange state and to check it. Payment is never completed by the UI; AlipayPays marks an
 * order paid, which is what makes a team count that member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Headless;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.PinTuan;
using MallServer;
using Xamarin.Forms;
using Xunit;
using Order = MallServer.Order;
using PinTuanTeam = MallServer.PinTuanTeam;

namespace MallTests
{
    public class PinTuanTests
    {
        /// <summary>清源坚果 01号: 88.00 ("小包" 88.00, "大包" 93.00); teams of 2, the leader 20% off, members 10% off.</summary>
        const string Nuts = "5eed0000-0000-4000-8000-000000000001";

        /// <summary>
        /// Writes the address straight into the store and sets IsDefault to 1, so the order page
        /// shows this name and address without the member picking one.
        /// </summary>
        static Address AddAddress(MallApp app, string member, string name)
        {
            var address = new Address
            {
                Guid = Guid.NewGuid().ToString(),
                MemLoginID = member,
                NAME = name,
                Mobile = "13900000000",
                AddressCode = "440106",
                AddressValue = "广东省,广州市,天河区",
                Street = "体育西路1号",
                IsDefault = 1
            };
            // The caller gets the address back so its Guid can be passed to PlacePinTuanOrder.
            app.Server.Store.Addresses.Add(address);
            return address;
        }

        /// <summary>Another member's team on the nuts, paid (test setup, as that member's own order and payment would make it).</summary>
        static PinTuanTeam TeamOf(MallApp app, string leader)
        {
            // Registers the leader as a member first, because the order is placed under that login
            // ID.
            app.AddMember(leader, "abc12345", "13800000009");
            var address = AddAddress(app, leader, "李四");
            string reason;
            // Passes team 0 with no existing team, so the order starts a new team. The out reason
            // is discarded here.
            AlipayPays(app.Server.Store.PlacePinTuanOrder(leader, Nuts, "规格,101", 0, address.Guid, "", "P20000000", out reason));
            // Single() holds only while this is the first team in the store, so TeamOf must run
            // before any other team is created.
            return app.Server.Store.Teams.Single();
        }

        /// <summary>The home's "拼团" shortcut opens the group-buy list.</summary>
        static PinTuanListPage OpenList()
        {
            // Pops to the root first so the shortcut grid on the main view is reachable from
            // whatever page is in front.
            MallApp.OnMain(() => ViewHelper.AppNavigationPage.Navigation.PopToRootAsync(false));
            var nav = MallApp.Find<Grid>(ViewHelper.mainview, "Grid_Navigation");
            // Finds the shortcut by its bound ADimg's Active text rather than by position.
            // Single() throws if no shortcut, or more than one, matches.
            MallApp.Tap(nav.Children.OfType<StackLayout>().Single(s => ((ADimg)s.BindingContext).Active == "拼团"));
            return Assert.IsType<PinTuanListPage>(MallApp.Front);
        }

        /// <summary>A row's "去拼团"/"查看" icon (the last view of the row's right column).</summary>
        static void TapRow(StackLayout rows, int index)
        {
            var row = (StackLayout)rows.Children[index];
            // Relies on the row layout: the icon is the last child of the row's last child.
            MallApp.Tap(((StackLayout)row.Children.Last()).Children.Last());
        }

        /// <summary>The first row's first small picture, tapped, shows in the row's large picture.</summary>
        static void TapSmallPicture(StackLayout rows)
        {
            var row = (StackLayout)rows.Children[0];
            var small = MallApp.Descendants(row).OfType<AsNum.XFControls.CircleBox>().First();
            MallApp.Tap(small);
            // The small picture's ClassId carries the image URI, which should become the large
            // image's UriImageSource after the tap.
            Assert.Equal(small.ClassId, ((UriImageSource)MallApp.Descendants(row).OfType<Image>().First().Source).Uri.ToString());
        }

        /// <summary>A named element of the page in front (PinTuanOrderPaage builds itself in code: its fields).</summary>
        static T Named<T>(string name) where T : class
        {
            // Uses whatever page is in front at call time, so it must be called after the
            // navigation it depends on.
            var page = MallApp.Front;
            // Looks the element up by XAML name first; otherwise it falls back to reading a
            // non-public instance field of that name by reflection.
            return MallApp.Find<T>(page, name)
                ?? (T)page.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page);
        }

        /// <summary>The order page's "确认" button (built in code, not named).</summary>
        static void Confirm()
        {
            // Selects the button by its text. Single() fails if the page shows none or several 确认
            // buttons.
            var button = MallApp.Descendants(MallApp.Front).OfType<Button>().Single(b => b.Text == "确认");
            // SendClicked runs on the main thread, like the other UI actions in these tests.
            MallApp.OnMain(() => button.SendClicked());
        }

        /// <summary>
        /// The Alipay page is not served here; the test plays the payment service and marks the order paid,
        /// as its notification to the mall's server would.
        /// </summary>
        static void AlipayPays(Order order)
        {
            // These four fields together are what the store treats as paid. A team counts a member
            // only after this has run on that member's order.
            order.PaymentStatus = 2;
            order.OderStatus = 1;
            // The paid amount is copied from ShouldPayPrice, so the order shows as fully paid.
            order.AlreadPayPrice = order.ShouldPayPrice;
            order.PayTime = DateTime.Now;
        }

        /// <summary>Logged in as "wangwu", from the list: the nuts' group-buy page, the leader's price, "大包", submit, Alipay or WeChat, confirm.</summary>
        static Order StartTeam(MallApp app, bool alipay = true)
        {
            // Login, phone and address are fixed, so StartTeam can run at most once per app.
            app.AddMember("wangwu", "abc12345", "13800000001");
            AddAddress(app, "wangwu", "王五");
            MallApp.LogIn("wangwu", "abc12345");
            var list = OpenList();
            // Row 0 is the nuts, so the first offer on the list is the one started.
            TapRow(MallApp.Find<StackLayout>(list, "Stack_PintaunlistData"), 0);
            Assert.IsType<PinTuanDetailPage>(MallApp.Front);
            // btn_Buy is the leader's price button, so the spec choice that follows is priced at
            // the leader's discount.
            MallApp.OnMain(() => Named<Button>("btn_Buy").SendClicked());
            // The spec labels carry a space on each side, so the match needs them.
            var big = MallApp.Descendants(Named<StackLayout>("Stack_Spec")).OfType<Label>().Single(l => l.Text == " 大包 ");
            MallApp.Tap(big);
            // 93.00 × 0.8 = 74.40 for the leader's 大包.
            Assert.Equal("¥74.40", Named<Label>("lbl_Price").Text);
            MallApp.OnMain(() => Named<Button>("btn_Submit").SendClicked());
            Assert.IsType<PinTuanOrderPaage>(MallApp.Front);
            Assert.Equal("王五", Named<Label>("lbl_UserName").Text);
            Assert.Equal("广东省,广州市,天河区 体育西路1号", Named<Label>("lbl_UserAddress").Text);
            // Without the Alipay choice, the page's default payment is left selected, which the
            // WeChat test uses.
            if (alipay)
            {
                MallApp.Tap(Named<View>("Stack_zfb"));
            }
            Confirm();
            // Single() expects exactly one order by wangwu once confirm has gone through.
            return app.Server.Store.Orders.Single(o => o.MemLoginID == "wangwu");
        }

        [Fact]
        public void TheListPagesAndAProductShowsItsOpenTeams()
        {
            using (var app = MallApp.Start())
            {
                var team = TeamOf(app, "lisi");
                var list = OpenList();
                var rows = MallApp.Find<StackLayout>(list, "Stack_PintaunlistData");
                // The first page of the list holds 10 offers.
                Assert.Equal(10, rows.Children.Count);

                // Near the end of the scroll the next page (the last 2 offers) comes, and the "no more" mark shows.
                var scroll = MallApp.Find<ScrollView>(list, "Scro_Data");
                // Scrolling to 10 units above the bottom triggers loading of the next page.
                MallApp.OnMain(() => scroll.SetScrolledPosition(0, scroll.ContentSize.Height - scroll.Height - 10));
                Assert.Equal(12, rows.Children.Count);
                Assert.True(MallApp.Find<StackLayout>(list, "img_Noshop").IsVisible);
                TapSmallPicture(rows);

                TapRow(rows, 0);
                Assert.IsType<PinTuanDetailPage>(MallApp.Front);
                Assert.Equal("清源坚果 01号", Named<Label>("lbl_ProductName").Text);
                // The member price for 小包 is 88.00 × 0.9 = 79.20, and the leader price on btn_Buy
                // is 88.00 × 0.8 = 70.40.
                Assert.Equal("团员价¥79.20", Named<Label>("lbl_ShopPrice").Text);
                Assert.Equal("团长价¥70.40", Named<Button>("btn_Buy").Text);
                Assert.Equal("lisi", Named<Label>("lbl_username1").Text);
                Assert.Equal("1", Named<Span>("span_Number1").Text);
                // The list's items are the app model's team type, not the server type aliased
                // above, so they are matched by Tid.
                var open = ((IEnumerable<com.norvirex.mall.Models.PinTuanTeam>)Named<ListView>("listView_pintuan").ItemsSource).Single();
                Assert.Equal(team.Tid, open.Tid);
                // In a team of 2 with only the paid leader, one place is left.
                Assert.Equal("还差1人", open.Number);
            }
        }

        [Fact]
        public void StartingATeamOrdersThePieceAndMyTeamShowsWhoIsStillMissing()
        {
            using (var app = MallApp.Start())
            {
                var order = StartTeam(app);
                Assert.Equal(74.40m, order.ShouldPayPrice);
                Assert.Equal("大包", order.Lines.Single().Spec);
                // Stock is taken from the 大包 SKU (index 1), which shows the chosen spec was the
                // one reserved.
                Assert.Equal(29, app.Server.Store.FindProduct(Nuts).Skus[1].Stock);
                var team = app.Server.Store.Teams.Single();
                Assert.Equal("wangwu", team.Leader);

                // Alipay's page stays unpaid: closing it asks the server, which says so; the team counts nobody yet.
                var pay = Assert.IsType<PayPage>(MallApp.Front);
                // Closing the pay page without paying makes the app ask the server, which reports
                // the order unpaid.
                MallApp.Tap(MallApp.Find<View>(pay, "img_Close"));
                Assert.Contains("订单未支付", HeadlessHost.Toasts);
                Assert.Empty(app.Server.Store.Joined(team));
                // Paying only now means the later list views see a paid leader.
                AlipayPays(order);

                var list = OpenList();
                // The "my teams" count shows 1 for the team wangwu leads.
                Assert.Equal("1", MallApp.Find<Label>(list, "lbl_Mypintuannumber").Text);
                MallApp.Tap(MallApp.Find<View>(list, "Stack_MyPintuan"));
                TapSmallPicture(MallApp.Find<StackLayout>(list, "Stack_MypintaunData"));
                TapRow(MallApp.Find<StackLayout>(list, "Stack_MypintaunData"), 0);
                Assert.IsType<PinTuanLiji>(MallApp.Front);
                Assert.Equal("1", Named<Span>("lbl_Number").Text);
                // The team page's shortcut grid holds 2 children.
                Assert.Equal(2, Named<Grid>("Grid_Navigation").Children.Count);
            }
        }

        [Fact]
        public void WeChatPayStaysUnpaidAndTheTeamCountsNobody()
        {
            using (var app = MallApp.Start())
            {
                var order = StartTeam(app, alipay: false);
                // With no Alipay choice, confirming goes the WeChat way, which is cancelled here.
                // The order stays at PaymentStatus 0 and the app stays on the order page.
                Assert.Contains("您已取消支付", HeadlessHost.Toasts);
                Assert.Equal(0, order.PaymentStatus);
                Assert.Empty(app.Server.Store.Joined(app.Server.Store.Teams.Single()));
                Assert.IsType<PinTuanOrderPaage>(MallApp.Front);
            }
        }

        [Fact]
        public void ASecondMemberCompletesTheTeam()
        {
            using (var app = MallApp.Start())
            {
                var team = TeamOf(app, "lisi");
                app.AddMember("zhaoliu", "abc12345", "13800000002");
                AddAddress(app, "zhaoliu", "赵六");
                MallApp.LogIn("zhaoliu", "abc12345");
                TapRow(MallApp.Find<StackLayout>(OpenList(), "Stack_PintaunlistData"), 0);
                // img_mashangpin1 joins the first open team shown on the product page, which is
                // lisi's team.
                MallApp.Tap(Named<View>("img_mashangpin1"));
                Assert.IsType<PinTuanLiji>(MallApp.Front);
                Assert.Equal("1", Named<Span>("lbl_Number").Text);
                // img_zt leads to the spec choice at the member price.
                MallApp.Tap(Named<View>("img_zt"));
                MallApp.OnMain(() => Named<Button>("btn_Submit").SendClicked());
                Assert.IsType<PinTuanOrderPaage>(MallApp.Front);
                MallApp.Tap(Named<View>("Stack_zfb"));
                Confirm();

                var order = app.Server.Store.Orders.Single(o => o.MemLoginID == "zhaoliu");
                // With no spec chosen, 小包 applies: 88.00 × 0.9 = 79.20.
                Assert.Equal(79.20m, order.ShouldPayPrice);
                Assert.Equal("小包", order.Lines.Single().Spec);
                AlipayPays(order);
                // After both orders are paid, TeamState reads 1 for the full team.
                Assert.Equal(1, app.Server.Store.TeamState(team));
                MallApp.Tap(Named<View>("img_Close"));

                var success = Assert.IsType<PinTuanLiji>(MallApp.Front);
                // Once the team is full, the success mark shows and the not-complete label is
                // hidden.
                Assert.True(MallApp.Find<View>(success, "Font_Success").IsVisible);
                Assert.False(MallApp.Find<View>(success, "lbl_weipincheng").IsVisible);
                Assert.Equal(2, MallApp.Find<Grid>(success, "Grid_Navigation").Children.Count);

                // The result page (which nothing opens) offers the shortcut icons: "拼团" opens the group-buy list.
                var result = MallApp.Open(new PinTuanSuccess { IsSuccess = "成功" });
                // PinTuanSuccess is built in code, so its grid is read from its private field.
                var grid = (Grid)typeof(PinTuanSuccess).GetField("Grid_Navigation", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(result);
                MallApp.Tap(grid.Children.OfType<StackLayout>().Single(s => ((ADimg)s.BindingContext).Active == "拼团"));
                Assert.IsType<PinTuanListPage>(MallApp.Front);
            }
        }

        [Fact]
        public void AJoinerChoosesASpecification()
        {
            using (var app = MallApp.Start())
            {
                TeamOf(app, "lisi");
                app.AddMember("zhaoliu", "abc12345", "13800000002");
                AddAddress(app, "zhaoliu", "赵六");
                MallApp.LogIn("zhaoliu", "abc12345");
                TapRow(MallApp.Find<StackLayout>(OpenList(), "Stack_PintaunlistData"), 0);
                MallApp.Tap(Named<View>("img_mashangpin1"));
                MallApp.Tap(Named<View>("img_zt"));
                MallApp.Tap(MallApp.Descendants(Named<StackLayout>("Stack_Spec")).OfType<Label>().Single(l => l.Text == " 大包 "));
                // The member's 大包 price is 93.00 × 0.9 = 83.70.
                Assert.Equal("¥83.70", Named<Label>("lbl_Price").Text);
                MallApp.OnMain(() => Named<Button>("btn_Submit").SendClicked());
                MallApp.Tap(Named<View>("Stack_zfb"));
                Confirm();

                var order = app.Server.Store.Orders.Single(o => o.MemLoginID == "zhaoliu");
                Assert.Equal("大包", order.Lines.Single().Spec);
                Assert.Equal(83.70m, order.ShouldPayPrice);
            }
        }

        [Fact]
        public void AJoinIsRefusedOnceTheTeamIsComplete()
        {
            using (var app = MallApp.Start())
            {
                var team = TeamOf(app, "lisi");
                app.AddMember("zhaoliu", "abc12345", "13800000002");
                AddAddress(app, "zhaoliu", "赵六");
                MallApp.LogIn("zhaoliu", "abc12345");
                TapRow(MallApp.Find<StackLayout>(OpenList(), "Stack_PintaunlistData"), 0);
                MallApp.Tap(Named<View>("img_mashangpin1"));
                MallApp.Tap(Named<View>("img_zt"));
                MallApp.OnMain(() => Named<Button>("btn_Submit").SendClicked());

                // Meanwhile another member fills the team.
                app.AddMember("sunqi", "abc12345", "13800000003");
                string reason;
                // Joins sunqi to lisi's team directly through the store and pays the order,
                // filling the 2-member team before zhaoliu confirms.
                AlipayPays(app.Server.Store.PlacePinTuanOrder("sunqi", Nuts, "", team.Tid, AddAddress(app, "sunqi", "孙七").Guid, "", "P30000000", out reason));
                // zhaoliu confirms after the team is already full, so the server refuses the
                // order.
                Confirm();

                Assert.Contains("订单提交失败，请稍后重试", HeadlessHost.Toasts);
                Assert.IsType<PinTuanOrderPaage>(MallApp.Front);
                Assert.DoesNotContain(app.Server.Store.Orders, o => o.MemLoginID == "zhaoliu");
                // The team keeps exactly its 2 paid members: lisi and sunqi.
                Assert.Equal(2, team.Members.Count);
            }
        }

        [Fact]
        public void ATeamIsSharedThroughWeChatAndQQ()
        {
            using (var app = MallApp.Start())
            {
                var order = StartTeam(app);
                AlipayPays(order);
                // After payment, closing the pay page opens the share page instead of the unpaid
                // path.
                MallApp.Tap(Named<View>("img_Close"));
                var share = Assert.IsType<pintuanfengxian>(MallApp.Front);
                Assert.Equal("1", MallApp.Find<Span>(share, "lbl_Number").Text);

                int tid = app.Server.Store.Teams.Single().Tid;
                // The titles read the countdown, which shows from its first tick on.
                Assert.True(HeadlessHost.RunUntil(() => !string.IsNullOrEmpty(MallApp.Find<Span>(share, "lbl_Day").Text)));
                MallApp.Tap(MallApp.Find<View>(share, "Stack_WXP"));
                var wx = (Com.Tencent.MM.Sdk.Modelmsg.SendMessageToWX.Req)Com.Tencent.MM.Sdk.Openapi.WXStandIn.Requests.Last();
                Assert.Contains("groupsDetail.aspx?tid=" + tid + "&CommendPeople=wangwu", ((Com.Tencent.MM.Sdk.Modelmsg.WXWebpageObject)wx.Message.MyMediaObject).WebpageUrl);
                MallApp.Tap(MallApp.Find<View>(share, "Stack_QQ"));
                // The QQ share is checked the same way, through the targetUrl of its last recorded
                // share.
                Assert.Contains("tid=" + tid, Com.Tencent.Tauth.Tencent.Shares.Last().GetString("targetUrl"));
            }
        }
    }
}
