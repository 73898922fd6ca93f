/*
 * Drives the red-envelope (hongbao) pages: the centre with its claim, share and withdrawal, the
 * product area and details, the red-envelope cart, and the order page paid from the balance or by
 * WeChat. StartLoggedIn seeds one member in the server store with balances, a pay password and a
 * default address, then logs in. OpenCentre, OpenArea, OpenFirstProduct and OpenCart build on each
 * other to reach each page from the personal centre. RowTaps renders a row through the list's own
 * item template so a test can tap that row's controls in template order. Amounts are checked both
 * on page labels and in the store.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Headless;
using Com.Tencent.MM.Sdk.Modelmsg;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.Hongbao;
using Xamarin.Forms;
using Xunit;

namespace MallTests
{
    public class HongbaoTests
    {
        const string Member = "zhangsan";
        // 悦颜糖果 27号 (first in the red-envelope area, 99.00; red envelope may pay 10 % of an item) and 百味餐具 15号 (59.00, 5 %).
        const string Candy = "5eed0000-0000-4000-8000-00000000001b";
        const string Tableware = "5eed0000-0000-4000-8000-00000000000f";
        // 百味耳机 20号 (59.00, 5 %, shop3).
        const string Headphones = "5eed0000-0000-4000-8000-000000000014";

        /// <summary>A member with a red-envelope balance (and one the back office gave, to claim), a pay password, money and a default address, logged in.</summary>
        static MallApp StartLoggedIn(decimal hongbao, decimal money, decimal toClaim = 0)
        {
            var app = MallApp.Start();
            var member = app.AddMember(Member, "abc12345", "13800000001");
            // Stored hashed, as the server compares it; the plain 123456 is what the tests pass to
            // PayFromBalance.
            member.PayPwd = MallServer.Store.HashPassword("123456");
            member.AdvancePayment = money;
            // HongbaoOf returns the member's red-envelope account, and Surplus is its spendable
            // balance.
            app.Server.Store.HongbaoOf(Member).Surplus = hongbao;
            if (toClaim > 0)
            {
                // Only a positive amount leaves a packet waiting, which changes what the centre
                // icon does.
                app.Server.Store.HongbaoToClaim[Member] = toClaim;
            }
            app.Server.Store.Addresses.Add(new MallServer.Address { Guid = System.Guid.NewGuid().ToString(), MemLoginID = Member, NAME = "张三", Mobile = "13800000001", AddressCode = "440106", AddressValue = "广东省,广州市,天河区", Street = "天河路1号", IsDefault = 1 });
            MallApp.LogIn(Member, "abc12345");
            return app;
        }

        /// <summary>The personal centre's red-envelope icon opens the centre when there is none to claim.</summary>
        static HongbaoCenter OpenCentre()
        {
            MallApp.Tap(MallApp.Find<View>(MallApp.Front, "Stack_HBicon"));
            return (HongbaoCenter)MallApp.Front;
        }

        static HongbaoAreaPage OpenArea()
        {
            MallApp.Tap(MallApp.Find<View>(OpenCentre(), "lbl_gengduo"));
            return (HongbaoAreaPage)MallApp.Front;
        }

        /// <summary>The row's cell as the platform makes it; its views that take taps, in order.</summary>
        static List<View> RowTaps(Page page, string list, object row)
        {
            // A fresh cell from the template, not the one on screen; binding the row makes the
            // cell's bindings and tap handlers act on that row's item.
            var cell = (ViewCell)MallApp.Find<ListView>(page, list).ItemTemplate.CreateContent();
            MallApp.OnMain(() => cell.BindingContext = row);
            // The views come back in template layout order, so the indexes callers use, such as
            // [0] and [4], depend on that layout.
            return Tappable(cell.View);
        }

        static List<View> Tappable(View root)
        {
            var found = new List<View>();
            // Depth first: a view comes before its children, and the children follow in logical
            // order.
            if (root.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                found.Add(root);
            }
            foreach (var child in root.LogicalChildren.OfType<View>())
            {
                found.AddRange(Tappable(child));
            }
            return found;
        }

        /// <summary>The first product of the area (its left card) opened.</summary>
        static HongBaoDetilPage OpenFirstProduct()
        {
            var area = OpenArea();
            MallApp.Tap(RowTaps(area, "list_Data", MallApp.Items<Product>(area, "list_Data")[0])[0]);
            return (HongBaoDetilPage)MallApp.Front;
        }

        /// <summary>Puts lines in the member's red-envelope cart (test setup) and opens the cart from product details.</summary>
        static HongBaoCartPage OpenCart(MallApp app, params (string, int)[] lines)
        {
            foreach ((string guid, int count) in lines)
            {
                var product = app.Server.Store.FindProduct(guid);
                // Added times rise with position, so the cart keeps the given order as long as it
                // starts empty: with two lines, the first gets now − 2 s (cart count 0) and the
                // second gets now − 1 s (count 1).
                app.Server.Store.HongbaoCart.Add(new MallServer.CartItem { Guid = System.Guid.NewGuid().ToString(), MemLoginID = Member, ProductGuid = guid, SkuGuid = product.Skus[0].Guid, Detail = product.Skus[0].Spec, BuyNumber = count, Added = System.DateTime.Now.AddSeconds(-lines.Length + app.Server.Store.HongbaoCart.Count) });
            }
            // The cart is reached through the first product's cart icon.
            MallApp.Tap(MallApp.Find<View>(OpenFirstProduct(), "img_Car"));
            return (HongBaoCartPage)MallApp.Front;
        }

        /// <summary>Ticks every line of the cart and settles: the red-envelope order page.</summary>
        static HongBaoOrderPage Settle(HongBaoCartPage cart)
        {
            foreach (var line in MallApp.Items<HongBaoCart>(cart, "listView"))
            {
                // Tapping each line's first tappable view ticks that line.
                MallApp.Tap(RowTaps(cart, "listView", line)[0]);
            }
            MallApp.OnMain(() => MallApp.Find<Button>(cart, "btn_Settlement").SendClicked());
            return (HongBaoOrderPage)MallApp.Front;
        }

        static void PayFromBalance(HongBaoOrderPage order, string password)
        {
            MallApp.Tap(MallApp.Find<View>(order, "Stack_ye"));
            MallApp.OnMain(() => MallApp.Find<Button>(order, "btn_Submit").SendClicked());
            // Choosing the balance makes submit ask for the pay password in Stack_YcAlipay before
            // anything is charged.
            Assert.True(MallApp.Find<View>(order, "Stack_YcAlipay").IsVisible);
            MallApp.OnMain(() => MallApp.Find<Entry>(order, "ety_Pwd").Text = password);
            // The panel's single button confirms the password.
            MallApp.OnMain(() => MallApp.Find<StackLayout>(order, "Stack_YcAlipay").Children.OfType<Button>().Single().SendClicked());
        }

        /// <summary>提现, then the prompt's 去分享 and 朋友圈: WeChat answers the share as sent.</summary>
        static void WithdrawThroughAShare(HongbaoCenter centre)
        {
            MallApp.OnMain(() => MallApp.Find<Button>(centre, "Btn_tixiang").SendClicked());
            // Before a share, withdrawing only prompts for a share to Moments.
            Assert.Equal("请分享到朋友圈后再提现", MallApp.Find<Label>(centre, "lbl_Message").Text);
            MallApp.Tap(MallApp.Find<View>(centre, "lbl_qufenxiang"));
            MallApp.Tap(MallApp.Find<View>(centre, "Stack_WXQ"));
            // Runs queued work so the WeChat reply is handled before the test reads the result.
            HeadlessHost.RunUntilIdle();
        }

        [Fact]
        public void CentreShowsMyBalanceAndRecordAndOffersTheShare()
        {
            // 30 of balance plus 20 waiting to be claimed, which is why the centre shows ¥50 after
            // the claim.
            using (var app = StartLoggedIn(30, 0, toClaim: 20))
            {
                app.Server.Store.HongbaoOf(Member).Cmoney = 50;
                // The back office's red packet: the icon offers it, "开" and "查看" claim it and open the centre.
                var personal = MallApp.Front;
                MallApp.Tap(MallApp.Find<View>(personal, "Stack_HBicon"));
                MallApp.OnMain(() => MallApp.Find<Button>(personal, "btn_true").SendClicked());
                MallApp.OnMain(() => MallApp.Find<Button>(personal, "btn_look").SendClicked());
                var centre = (HongbaoCenter)MallApp.Front;
                Assert.Equal("¥50", MallApp.Find<Label>(centre, "lbl_hongbao").Text);
                Assert.Equal("已赚70元", MallApp.Find<Label>(centre, "lbl_zhuanqiang").Text);

                MallApp.OnMain(() => ((Button)MallApp.Find<AsNum.XFControls.Border>(centre, "xf_bro2").Content).SendClicked());
                // The share picture is on the mall's own host, which the phone reaches as the server replacement.
                int sent = Com.Tencent.MM.Sdk.Openapi.WXStandIn.Requests.Count;
                MallApp.Tap(MallApp.Find<View>(centre, "Stack_WXQ"));
                var moments = (SendMessageToWX.Req)Com.Tencent.MM.Sdk.Openapi.WXStandIn.Requests.Skip(sent).Single();
                Assert.Equal(SendMessageToWX.Req.WXSceneTimeline, moments.Scene);
                // A non-empty thumbnail and no share-error toast show that the share picture was
                // fetched.
                Assert.NotEmpty(moments.Message.ThumbData);
                Assert.DoesNotContain("微信分享异常，请稍候重试", HeadlessHost.Toasts);

                // Withdrawing: a share to Moments comes first.
                var account = app.Server.Store.HongbaoOf(Member);
                // The first pass only marks the account as shared.
                WithdrawThroughAShare(centre);
                Assert.Equal("分享成功，现在可以提现了", MallApp.Find<Label>(centre, "lbl_Message").Text);
                Assert.True(account.Shared);

                // Claimed: back on the personal centre, the icon opens the centre at once. Shared, the next share withdraws.
                MallApp.OnMain(() => centre.Navigation.PopAsync(false));
                Assert.Same(personal, MallApp.Front);
                centre = OpenCentre();
                WithdrawThroughAShare(centre);
                // The second share withdraws the whole 50.00, leaving ¥0 on the label and 50 in
                // Withdrawing.
                Assert.Equal("已申请提现 ¥50.00，请等待处理", MallApp.Find<Label>(centre, "lbl_Message").Text);
                Assert.Equal("¥0", MallApp.Find<Label>(centre, "lbl_hongbao").Text);
                Assert.Equal(50m, account.Withdrawing);

                // The centre shows the withdrawal under way.
                MallApp.OnMain(() => centre.Navigation.PopAsync(false));
                centre = OpenCentre();
                // When reopened, the centre shows the withdrawal still pending.
                Assert.True(MallApp.Find<View>(centre, "stack_kanliucheng").IsVisible);
                Assert.Equal("红包提现 ¥50.00 正在处理中", MallApp.Find<Label>(centre, "lbl_liuchengMessage").Text);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void AreaListsItsProductsPageByPage()
        {
            using (var app = StartLoggedIn(0, 0))
            {
                var area = OpenArea();
                // Only products with a positive cashback percentage belong to the area.
                int products = app.Server.Store.Products.Count(p => p.WdgradeCashbackP1 > 0);
                // The first page holds 9 rows, that is 18 products.
                Assert.Equal(9, MallApp.Items<Product>(area, "list_Data").Count);
                // Each card shows its product's red envelope (10 % of the candy's 99.00).
                Assert.Equal("¥9.90", MallApp.Items<Product>(area, "list_Data")[0].Honbao);
                for (int i = 0; i < 3; i++)
                {
                    var rows = MallApp.Items<Product>(area, "list_Data");
                    // Each pass raises cell appearing for a fresh cell bound to the third row from
                    // the end, which loads another page; three passes are expected to reach the
                    // end.
                    var cell = (Cell)MallApp.Find<ListView>(area, "list_Data").ItemTemplate.CreateContent();
                    MallApp.OnMain(() =>
                    {
                        cell.BindingContext = rows[rows.Count - 3];
                        MallApp.Find<ListView>(area, "list_Data").SendCellAppearing(cell);
                    });
                }
                // Every area product is loaded, two to a row, and the no-more image is shown.
                Assert.Equal((products + 1) / 2, MallApp.Items<Product>(area, "list_Data").Count);
                Assert.True(MallApp.Find<View>(area, "img_Noshop").IsVisible);
            }
        }

        [Fact]
        public void DetailsShareChooseASpecificationCollectAndAddToTheRedEnvelopeCart()
        {
            using (var app = StartLoggedIn(0, 0))
            {
                var detail = OpenFirstProduct();
                var product = app.Server.Store.FindProduct(Candy);
                Assert.Equal(product.Name, MallApp.Find<Label>(detail, "lbl_ProductName").Text);

                MallApp.Tap(MallApp.Find<View>(detail, "Stack_Collect"));
                Assert.Equal("已收藏", MallApp.Find<Label>(detail, "lbl_Collect").Text);
                Assert.Contains(app.Server.Store.Collects, c => c.ProductGuid == Candy);
                // A second tap removes the collect again.
                MallApp.Tap(MallApp.Find<View>(detail, "Stack_Collect"));
                Assert.Equal("收藏", MallApp.Find<Label>(detail, "lbl_Collect").Text);
                Assert.Empty(app.Server.Store.Collects);

                // Shared to WeChat friends and to QQ: the product's page with the member as CommendPeople.
                string page = com.norvirex.mall.Helpers.Common.wfxDomain + "ProductDetail.aspx?id=" + Candy + "&CommendPeople=" + Member;
                MallApp.Tap(MallApp.Find<View>(detail, "Stack_WXF"));
                var share = (SendMessageToWX.Req)Com.Tencent.MM.Sdk.Openapi.WXStandIn.Requests.Last();
                Assert.Equal(page, ((WXWebpageObject)share.Message.MyMediaObject).WebpageUrl);
                MallApp.Tap(MallApp.Find<View>(detail, "Stack_HY"));
                // QQ gets the same target URL as the WeChat share.
                Assert.Contains(Com.Tencent.Tauth.Tencent.Shares, b => b.GetString("targetUrl") == page);

                MallApp.OnMain(() => MallApp.Find<Button>(detail, "btn_Cart").SendClicked());
                // The cart button opens the specification chooser; the Label inside the last
                // Border is the chip that gets tapped.
                var chip = (Label)MallApp.Find<StackLayout>(detail, "Stack_Spec").Children.OfType<StackLayout>()
                    .SelectMany(s => s.Children.OfType<AsNum.XFControls.Border>()).Last().Content;
                MallApp.Tap(chip);
                // The test expects that chip to select the product's second SKU, and the stock
                // label to show that SKU's stock.
                var sku = product.Skus[1];
                Assert.Equal("库存" + sku.Stock + "件", MallApp.Find<Label>(detail, "lbl_Stock").Text);
                // One tap on the plus raises the count from 1 to 2.
                MallApp.Tap(MallApp.Find<View>(detail, "img_addnumber"));
                MallApp.OnMain(() => MallApp.Find<Button>(detail, "btn_Submit").SendClicked());

                var line = app.Server.Store.HongbaoCart.Single();
                Assert.Equal(sku.Guid, line.SkuGuid);
                Assert.Equal(2, line.BuyNumber);
                Assert.Contains("已加入红包袋", HeadlessHost.Toasts);
            }
        }

        [Fact]
        public void BuyAtOnceFromTheDetailsTakesTheSpecificationsPriceLessTheRedEnvelope()
        {
            using (var app = StartLoggedIn(30, 0))
            {
                // A store member: this page prices the line at the specification's price (99.00, no shipping) all the same.
                app.Server.Store.MakeAgent(Member, 1);
                var detail = OpenFirstProduct();
                MallApp.OnMain(() => MallApp.Find<Button>(detail, "btn_Buy").SendClicked());
                MallApp.Tap(MallApp.Find<StackLayout>(detail, "Stack_Spec").Children.OfType<StackLayout>()
                    .SelectMany(s => s.Children.OfType<AsNum.XFControls.Border>()).First().Content);
                MallApp.OnMain(() => MallApp.Find<Button>(detail, "btn_Submit").SendClicked());
                var order = (HongBaoOrderPage)MallApp.Front;
                // 99.00 less the candy's 10 % red envelope of 9.90 gives 89.10.
                Assert.Equal(89.10m, decimal.Parse(MallApp.Find<Label>(order, "lbl_sum").Text));

                MallApp.OnMain(() => MallApp.Find<Button>(order, "btn_Submit").SendClicked());
                Assert.Equal(89.10m, app.Server.Store.Orders.Single().ShouldPayPrice);
                // 30 − 9.90 leaves 20.10 of red envelope.
                Assert.Equal(20.10m, app.Server.Store.HongbaoOf(Member).Surplus);
            }
        }

        [Fact]
        public void CartChangesACountAndDeletesALine()
        {
            using (var app = StartLoggedIn(0, 0))
            {
                var cart = OpenCart(app, (Candy, 1), (Tableware, 2));
                var lines = MallApp.Items<HongBaoCart>(cart, "listView");
                Assert.Equal(2, lines.Count);

                var candy = lines.Single(l => l.ProductGuid.ToString() == Candy);
                // The candy row's fifth tappable view raises its count from 1 to 2, both in the
                // row and in the store.
                MallApp.Tap(RowTaps(cart, "listView", candy)[4]);
                Assert.Equal(2, candy.BuyNumber);
                Assert.Equal(2, app.Server.Store.HongbaoCart.Single(c => c.ProductGuid == Candy).BuyNumber);

                // Ticks only the tableware line, so delete removes that line alone.
                MallApp.Tap(RowTaps(cart, "listView", lines.Single(l => l != candy))[0]);
                MallApp.OnMain(() => MallApp.Find<Button>(cart, "btn_Delete").SendClicked());
                Assert.Equal(Candy, app.Server.Store.HongbaoCart.Single().ProductGuid);
                Assert.Single(MallApp.Items<HongBaoCart>(cart, "listView"));
            }
        }

        [Fact]
        public void RedEnvelopeOrderIsPaidFromTheBalanceAndTheRedEnvelopeTakenDown()
        {
            using (var app = StartLoggedIn(30, 500))
            {
                app.Server.Store.ShopDiscounts["shop1"] = new MallServer.ShopDiscount { Above = 150, Off = 20 };
                // shop3: 59.00 goods, 8.00 freight (under 99.00); shop1: 198.00 goods, 20.00 off; 2.95 + 19.80 of red envelope.
                var order = Settle(OpenCart(app, (Headphones, 1), (Candy, 2)));
                Assert.Equal("张三", MallApp.Find<Label>(order, "lbl_UserName").Text);
                Assert.Equal("¥22.75", MallApp.Find<Label>(order, "lbl_Hongbao").Text);
                // 222.25 = (59 + 8 − 2.95) + (198 − 20 − 19.80), that is 64.05 for shop3 plus
                // 158.20 for shop1, one order per shop.
                Assert.Equal(222.25m, decimal.Parse(MallApp.Find<Label>(order, "lbl_sum").Text));

                PayFromBalance(order, "123456");
                var placed = app.Server.Store.Orders;
                Assert.Equal(new[] { 64.05m, 158.20m }, placed.Select(o => o.ShouldPayPrice).OrderBy(m => m));
                Assert.All(placed, o => Assert.Equal(2, o.PaymentStatus));
                // 500 − 222.25 leaves 277.75 of balance and 30 − 22.75 leaves 7.25 of red
                // envelope, and the paid lines leave the cart.
                Assert.Equal(277.75m, app.Server.Store.FindMember(Member).AdvancePayment);
                Assert.Equal(7.25m, app.Server.Store.HongbaoOf(Member).Surplus);
                Assert.Empty(app.Server.Store.HongbaoCart);
                Assert.Contains("支付成功", HeadlessHost.Toasts);

                // Back to the centre: it shows the balance that is left.
                while (!(MallApp.Front is HongbaoCenter))
                {
                    MallApp.OnMain(() => MallApp.Front.Navigation.PopAsync(false));
                }
                Assert.Equal("¥7.25", MallApp.Find<Label>(MallApp.Front, "lbl_hongbao").Text);
            }
        }

        [Fact]
        public void WeChatPaymentLeavesTheOrderUnpaid()
        {
            using (var app = StartLoggedIn(30, 0))
            {
                var order = Settle(OpenCart(app, (Tableware, 1)));
                // Without choosing the balance, submit goes to WeChat Pay, and the order it places
                // stays at PaymentStatus 0.
                MallApp.OnMain(() => MallApp.Find<Button>(order, "btn_Submit").SendClicked());
                Assert.IsType<com.norvirex.mall.Views.OrderDetail.WXPayPage>(MallApp.Front);
                Assert.Equal(0, app.Server.Store.Orders.Single().PaymentStatus);
            }
        }

        [Fact]
        public void PayingMoreThanTheBalanceIsRefused()
        {
            using (var app = StartLoggedIn(30, 20))
            {
                // Tableware at 59.00 less its 2.95 of red envelope still costs more than the 20.00
                // balance, so the order stays unpaid and the balance unchanged.
                PayFromBalance(Settle(OpenCart(app, (Tableware, 1))), "123456");
                Assert.Contains("账户余额不足", HeadlessHost.Toasts);
                Assert.Equal(0, app.Server.Store.Orders.Single().PaymentStatus);
                Assert.Equal(20m, app.Server.Store.FindMember(Member).AdvancePayment);
            }
        }

        [Fact]
        public void MoreRedEnvelopeThanIsLeftIsRefused()
        {
            using (var app = StartLoggedIn(30, 0))
            {
                var order = Settle(OpenCart(app, (Tableware, 1)));
                // Spent elsewhere after the order page counted it.
                app.Server.Store.HongbaoOf(Member).Surplus = 2;
                MallApp.OnMain(() => MallApp.Find<Button>(order, "btn_Submit").SendClicked());
                // With 2 left against the 2.95 the page counted, no order is created, and both the
                // red envelope and the cart stay as they were.
                Assert.Contains("订单创建失败！", HeadlessHost.Toasts);
                Assert.Empty(app.Server.Store.Orders);
                Assert.Equal(2m, app.Server.Store.HongbaoOf(Member).Surplus);
                Assert.Single(app.Server.Store.HongbaoCart);
            }
        }

        [Fact]
        public void RulePageShowsItsRulesAddress()
        {
            using (var app = StartLoggedIn(0, 0))
            {
                MallApp.Tap(MallApp.Find<View>(OpenCentre(), "lbl_Rule"));
                var rule = (HongbaoRulePage)MallApp.Front;
                // The rule page's web view loads a fixed address.
                Assert.Equal("https://promo.example/hongbao.html", ((UrlWebViewSource)MallApp.Find<WebView>(rule, "web_source").Source).Url);
            }
        }
    }
}
