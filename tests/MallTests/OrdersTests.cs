/*
 * End-to-end tests of the member's order and personal-centre screens, run against the in-process
 * mall server that MallApp starts. Each test seeds the server's Store directly, using helpers that
 * set orders to the states that checkout, payment, shipping and receipt would leave. It then logs
 * in through the UI, opens a page from the personal centre, and drives taps and clicks on the main
 * thread. Finally it asserts two things: what the page shows, read from labels, buttons and list
 * items, and how the Store's objects changed. Every test ends by checking that HeadlessHost
 * recorded no crashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Headless;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PersonalCenter.Order;
using com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods;
using Xamarin.Forms;
using Xunit;
using ServerOrder = MallServer.Order;
using ServerProduct = MallServer.Product;

namespace MallTests
{
    /// <summary>
    /// Each Fact starts its own server and app and disposes them, so no state carries from one test
    /// to the next apart from MallApp's saved first static values.
    /// </summary>
    public class OrdersTests
    {
        /// <summary>
        /// Login id used both for the member the tests register and as MemLoginID on every seeded
        /// order, so the logged-in member sees those orders.
        /// </summary>
        const string Member = "wangwu";
        const string Password = "abc12345";

        /// <summary>
        /// Walks LogicalChildren depth first, yielding each child before its own children; the root
        /// itself is never yielded.
        /// </summary>
        static IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                yield return child;
                foreach (var below in Descendants(child))
                {
                    yield return below;
                }
            }
        }

        /// <summary>
        /// Null when no toast has been shown yet; assertions compare against the newest toast only.
        /// </summary>
        static string LastToast()
        {
            return HeadlessHost.Toasts.LastOrDefault();
        }

        /// <summary>
        /// SendClicked runs inside MallApp.OnMain, so the click's handlers run on the main thread
        /// and the app is idle when this returns.
        /// </summary>
        static void Click(Button button)
        {
            MallApp.OnMain(() => button.SendClicked());
        }

        /// <summary>Test setup: an order of one product as checkout makes it (stock taken), unpaid.</summary>
        static ServerOrder PlaceOrder(MallServer.Store store, ServerProduct p, int number, int minutesAgo)
        {
            // Only the first SKU is used, so its Price and Stock are the ones the tests compare
            // against.
            var sku = p.Skus[0];
            var order = new ServerOrder
            {
                Guid = Guid.NewGuid().ToString(),
                OrderNumber = store.NewOrderNumber(),
                MemLoginID = Member,
                ShopID = p.ShopID,
                ShopName = p.ShopName,
                Name = "王五",
                Mobile = "13900000009",
                Address = "北京 东城区 人民路1号",
                CreateTime = DateTime.Now.AddMinutes(-minutesAgo)
            };
            // TradeID is set equal to the order number.
            order.TradeID = order.OrderNumber;
            order.Lines.Add(new MallServer.OrderLine
            {
                Guid = Guid.NewGuid().ToString(),
                ProductGuid = p.Guid,
                SkuGuid = sku.Guid,
                Name = p.Name,
                Spec = sku.Spec,
                Image = p.OriginalImage,
                Price = sku.Price,
                MarketPrice = p.MarketPrice,
                BuyNumber = number
            });
            // Worked example: with a SKU price of 10 and number 2, ProductPrice is 20;
            // DispatchPrice is whatever store.Dispatch returns for 20, and ShouldPayPrice is their
            // sum.
            order.ProductPrice = sku.Price * number;
            order.DispatchPrice = store.Dispatch(order.ProductPrice);
            order.ShouldPayPrice = order.ProductPrice + order.DispatchPrice;
            // Stock is taken at placing time. The cancel test relies on this: cancelling gives the
            // units back.
            sku.Stock -= number;
            store.Orders.Add(order);
            return order;
        }

        /// <summary>Test setup: the order paid from the balance, as order/BuyAdvancePayment leaves it.</summary>
        static ServerOrder Paid(ServerOrder order)
        {
            // The paid codes used by these tests: status 1, payment status 2, the whole
            // ShouldPayPrice recorded as paid. The payment tests assert PaymentStatus 2 after a
            // real payment too.
            order.OderStatus = 1;
            order.PaymentStatus = 2;
            order.AlreadPayPrice = order.ShouldPayPrice;
            order.PaymentName = "余额支付";
            order.PayTime = DateTime.Now;
            return order;
        }

        static ServerOrder Shipped(MallServer.Store store, ServerOrder order)
        {
            // The order is marked paid before shipping. Setup fails at once if store.Ship returns
            // false for its number.
            Assert.True(store.Ship(Paid(order).OrderNumber));
            return order;
        }

        /// <summary>Test setup: the buyer has confirmed receipt (order/UpdateShipmentStatus).</summary>
        static ServerOrder Received(MallServer.Store store, ServerOrder order)
        {
            Shipped(store, order);
            // Status 3 is the value the confirm-receipt test expects the app's own confirmation to
            // produce.
            order.OderStatus = 3;
            order.ShipmentStatus = 2;
            return order;
        }

        /// <summary>Test setup: the member with pay password 654321 and a balance of 300 (the back office's part).</summary>
        static MallServer.Member Payer(MallApp app)
        {
            // The pay password and balance are set on the Store's member object directly, so tests
            // can read member.AdvancePayment afterwards to check the deduction from 300.
            var member = app.AddMember(Member, Password, "13900000009");
            member.PayPwd = MallServer.Store.HashPassword("654321");
            member.AdvancePayment = 300;
            return member;
        }

        /// <summary>Logs in (landing on the personal centre) with the store set up by the caller.</summary>
        static PersonalPage LogIn()
        {
            MallApp.LogIn(Member, Password);
            // Logging in is expected to land on the personal centre; Assert.IsType fails the test
            // otherwise.
            return Assert.IsType<PersonalPage>(MallApp.Front);
        }

        /// <summary>The order cards of a list page, in the order shown.</summary>
        static List<View> Cards(Page page)
        {
            // The cards are the children of the StackLayout named searchList, so the order of
            // Children is the order on screen.
            return MallApp.Find<StackLayout>(page, "searchList").Children.ToList();
        }

        /// <summary>The order number each card shows.</summary>
        static List<string> Numbers(Page page)
        {
            // For each card, takes the first label starting with 订单编号： and strips that prefix. For
            // example, "订单编号：A1" gives "A1". A card without such a label makes First throw.
            return Cards(page).Select(c => Descendants(c).OfType<Label>().Select(l => l.Text).First(t => t != null && t.StartsWith("订单编号："))
                .Substring("订单编号：".Length)).ToList();
        }

        static View Card(Page page, ServerOrder order)
        {
            // Single throws unless exactly one card shows the order's number, so this also asserts
            // the order is listed once.
            return Cards(page).Single(c => Descendants(c).OfType<Label>().Any(l => l.Text == "订单编号：" + order.OrderNumber));
        }

        static List<string> Texts(Element view)
        {
            // Null and empty label texts are dropped, so Contains and SequenceEqual checks see
            // only visible wording.
            return Descendants(view).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
        }

        static Button ButtonIn(Element view, string text)
        {
            // Hidden buttons are skipped. A card may hold several buttons with one text as long as
            // only one is visible; Single fails if none or more than one is visible.
            return Descendants(view).OfType<Button>().Single(b => b.Text == text && b.IsVisible);
        }

        /// <summary>The first view under the root that reacts to a tap (e.g. a card's product row).</summary>
        static View Tappable(Element root)
        {
            // Depth-first order decides which tappable view is chosen, so a card's first
            // tap-enabled view is the one tapped.
            return Descendants(root).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        /// <summary>A row as the platform shows it: its cell made from the list's template for that item.</summary>
        static ViewCell Row(ListView list, object item)
        {
            // The cell is built outside the platform's own list rendering; setting its Parent to
            // the list places it under the list as a shown row would be.
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            cell.Parent = list;
            return cell;
        }

        static List<T> Items<T>(ListView list)
        {
            // A list with no ItemsSource yet gives an empty list instead of throwing.
            return ((System.Collections.IEnumerable)list.ItemsSource ?? new List<T>()).Cast<T>().ToList();
        }

        /// <summary>Opens a page from the personal centre (its order row, its collection).</summary>
        static T Open<T>(PersonalPage center, string name) where T : Page
        {
            // The crash check comes before the type check, so a crash while opening is reported as
            // such, not as a wrong page type.
            MallApp.Tap(MallApp.Find<View>(center, name));
            Assert.Empty(HeadlessHost.Crashes);
            return Assert.IsType<T>(MallApp.Front);
        }

        /// <summary>The page's close icon: back to the page below.</summary>
        static void Close(Page page)
        {
            // Every order and collection page here has an img_Close icon that returns to the page
            // below.
            MallApp.Tap(MallApp.Find<View>(page, "img_Close"));
        }

        [Fact]
        public void OrderListsShowEachStateAndPage()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000009");
                var p = store.Products[0];
                // minutesAgo runs 1 to 7, so newest-first order is toPay, toShip, toReceive,
                // toComment, commented, refund, older.
                var toPay = PlaceOrder(store, p, 1, 1);
                var toShip = Paid(PlaceOrder(store, p, 1, 2));
                var toReceive = Shipped(store, PlaceOrder(store, p, 1, 3));
                var toComment = Received(store, PlaceOrder(store, p, 1, 4));
                var commented = Received(store, PlaceOrder(store, p, 1, 5));
                // Marks one received order as already commented; it shows 已评价 and is counted on
                // the evaluate page's 已评价 button.
                commented.IsBuyComment = 1;
                var refund = Paid(PlaceOrder(store, p, 1, 6));
                // A paid order under refund. It is left out of the to-ship list below (only toShip
                // is there) and shows 退款中.
                refund.RefundStatus = 1;
                // The second unpaid order. Its two units make the card show x2, and it is the
                // oldest, so it is on the second page.
                var older = PlaceOrder(store, p, 2, 7);
                var center = LogIn();

                // All orders, newest first, five to a page; scrolling to the end loads the next page.
                var all = Open<AllOrderPage>(center, "stack_All");
                // Only the five newest orders are on the first page.
                Assert.Equal(new[] { toPay, toShip, toReceive, toComment, commented }.Select(o => o.OrderNumber), Numbers(all));
                Assert.Contains("待付款", Texts(Card(all, toPay)));
                Assert.Contains("待收货", Texts(Card(all, toReceive)));
                Assert.Contains("已评价", Texts(Card(all, commented)));
                var scroll = MallApp.Find<ScrollView>(all, "ScrollList");
                // Scrolling to y 10000, far past any content, reaches the end and loads the second
                // page, which adds refund and older.
                MallApp.OnMain(() => ((IScrollViewController)scroll).SetScrolledPosition(0, 10000));
                Assert.Equal(new[] { toPay, toShip, toReceive, toComment, commented, refund, older }.Select(o => o.OrderNumber), Numbers(all));
                Assert.Contains("退款中", Texts(Card(all, refund)));
                Assert.Contains("x2", Texts(Card(all, older)));
                Close(all);

                // Each state's own list.
                var pay = Open<PendingPayPage>(center, "btn_Dfk");
                // Both unpaid orders are listed, the newer one (toPay, 1 minute ago) before older
                // (7 minutes ago).
                Assert.Equal(new[] { toPay.OrderNumber, older.OrderNumber }, Numbers(pay));
                Assert.NotNull(ButtonIn(Card(pay, toPay), "立即支付"));
                Close(pay);
                var ship = Open<PendingShipmentPage>(center, "btn_Dfh");
                Assert.Equal(new[] { toShip.OrderNumber }, Numbers(ship));
                Close(ship);
                var receive = Open<PendingReceiptPage>(center, "btn_Dsh");
                Assert.Equal(new[] { toReceive.OrderNumber }, Numbers(receive));
                Assert.NotNull(ButtonIn(Card(receive, toReceive), "确认收货"));
                Close(receive);
                var evaluate = Open<PendingEvaluatePage>(center, "btn_Dpj");
                Assert.Equal(new[] { toComment.OrderNumber }, Numbers(evaluate));
                // The 已评价 button counts commented orders; clicking it switches the list from
                // to-comment orders to commented ones.
                Assert.Equal("已评价（1）", MallApp.Find<Button>(evaluate, "btn_HaveEvaluation").Text);
                Click(MallApp.Find<Button>(evaluate, "btn_HaveEvaluation"));
                Assert.Equal(new[] { commented.OrderNumber }, Numbers(evaluate));
                Close(evaluate);
                var refunds = Open<PendingRefundPage>(center, "btn_Dtk");
                Assert.Equal(new[] { refund.OrderNumber }, Numbers(refunds));
                Close(refunds);
                Assert.Same(center, MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void CancelAnUnpaidOrderThenPayAnotherFromTheList()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                var member = Payer(app);
                var p = store.Products[0];
                // Stock is read before either order is placed, so placing them takes it down by 1
                // + 2.
                var stock = p.Skus[0].Stock;
                var first = PlaceOrder(store, p, 1, 2);
                var second = PlaceOrder(store, p, 2, 1);
                var center = LogIn();
                var list = Open<PendingPayPage>(center, "btn_Dfk");

                // The first order's details: cancel it (after the app's own question).
                MallApp.Tap(Tappable(Card(list, first)));
                var detail = Assert.IsType<PendingStatusPage>(MallApp.Front);
                Assert.Equal("等待买家付款", MallApp.Find<Label>(detail, "lbl_OrderStutas").Text);
                var cancel = MallApp.Find<Button>(detail, "lbl_case");
                Assert.Equal("取消订单", cancel.Text);
                // Queues a yes for the confirmation question the cancel click shows; without it
                // the cancel would not go through.
                HeadlessHost.AnswerNextAlert(true);
                Click(cancel);
                Assert.Equal("取消成功", LastToast());
                Assert.Equal("订单关闭", MallApp.Find<Label>(detail, "lbl_OrderStutas").Text);
                // Only asserts the status left 0 (unpaid), not which closed code the server uses.
                Assert.NotEqual(0, first.OderStatus);
                // Worked example: starting stock S drops to S - 3 after placing 1 and 2 units, and
                // cancelling the first order returns its 1 unit, leaving S - 2.
                Assert.Equal(stock - 2, p.Skus[0].Stock);
                Close(detail);

                // Back on the list only the second one is left to pay: from the balance, the wrong password first.
                Assert.Same(list, MallApp.Front);
                Assert.Equal(new[] { second.OrderNumber }, Numbers(list));
                Click(ButtonIn(Card(list, second), "立即支付"));
                // The pay-choice panel st_fenxiang opens. Tapping Stack_YCk then shows
                // Stack_YcAlipay, which holds the ety_Pwd entry and the Btn_ture confirm button.
                Assert.True(MallApp.Find<View>(list, "st_fenxiang").IsVisible);
                MallApp.Tap(MallApp.Find<View>(list, "Stack_YCk"));
                Assert.True(MallApp.Find<View>(list, "Stack_YcAlipay").IsVisible);
                var pwd = MallApp.Find<Entry>(list, "ety_Pwd");
                MallApp.OnMain(() => pwd.Text = "111111");
                Click(MallApp.Find<Button>(list, "Btn_ture"));
                Assert.Equal("密码错误", LastToast());
                // A wrong pay password leaves the order unpaid.
                Assert.Equal(0, second.PaymentStatus);
                MallApp.OnMain(() => pwd.Text = "654321");
                Click(MallApp.Find<Button>(list, "Btn_ture"));
                Assert.Equal("支付成功", LastToast());
                Assert.Equal(2, second.PaymentStatus);
                // The balance drops from the 300 that Payer set by exactly the order's
                // ShouldPayPrice.
                Assert.Equal(300 - second.ShouldPayPrice, member.AdvancePayment);
                // After a successful payment the app moves to the all-orders page, where the paid
                // order is to ship and the cancelled one is closed.
                var all = Assert.IsType<AllOrderPage>(MallApp.Front);
                Assert.Contains("待发货", Texts(Card(all, second)));
                Assert.Contains("订单关闭", Texts(Card(all, first)));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void PayAnUnpaidOrderOnTheBalancePayPage()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                var member = Payer(app);
                var order = PlaceOrder(store, store.Products[0], 1, 1);
                var list = Open<PendingPayPage>(LogIn(), "btn_Dfk");
                MallApp.Tap(Tappable(Card(list, order)));
                var detail = Assert.IsType<PendingStatusPage>(MallApp.Front);
                Assert.Equal("账户余额", MallApp.Find<Label>(detail, "lbl_PayType").Text);
                Click(MallApp.Find<Button>(detail, "btn_Submit"));

                // The pay page shows the server's balance pay page: the order, its amount and a pay-password form.
                var pay = Assert.IsType<com.norvirex.mall.Views.Pay.PayPage>(MallApp.Front);
                // The pay page is a WebView. The test fetches its URL with its own HttpClient and
                // acts as the browser, posting the server's form directly.
                var address = ((UrlWebViewSource)MallApp.Find<WebView>(pay, "Browser").Source).Url;
                using (var web = new System.Net.Http.HttpClient())
                {
                    var page = web.GetStringAsync(address).Result;
                    Assert.Contains(order.OrderNumber, page);
                    // Amount is shown with two decimals; for example, 12.5 appears as "应付 ¥12.50".
                    Assert.Contains("应付 ¥" + order.ShouldPayPrice.ToString("0.00"), page);
                    // Collects every name="…" value="…" pair in the page (name written before
                    // value), HTML-decoded, so the repost carries the form's own fields.
                    var form = System.Text.RegularExpressions.Regex.Matches(page, "name=\"(\\w+)\" value=\"([^\"]*)\"")
                        .ToDictionary(m => m.Groups[1].Value, m => System.Net.WebUtility.HtmlDecode(m.Groups[2].Value));
                    // Each submit copies the collected fields, replaces PayPwd, posts them
                    // form-encoded to the same address and returns the response HTML; .Result
                    // blocks until the server answers.
                    Func<string, string> submit = payPwd => web.PostAsync(address, new System.Net.Http.FormUrlEncodedContent(
                        new Dictionary<string, string>(form) { ["PayPwd"] = payPwd })).Result.Content.ReadAsStringAsync().Result;
                    Assert.Contains("支付密码错误", submit("111111"));
                    Assert.Equal(0, order.PaymentStatus);
                    Assert.Contains("支付成功", submit("654321"));
                }
                // The payment is observed on the Store's order object itself, not through the app,
                // since the post bypassed the app.
                Assert.Equal(2, order.PaymentStatus);
                Assert.Equal("余额支付", order.PaymentName);
                Assert.Equal(300 - order.ShouldPayPrice, member.AdvancePayment);

                // Closing the pay page shows the orders, this one now to ship.
                Close(pay);
                var all = Assert.IsType<AllOrderPage>(MallApp.Front);
                Assert.Contains("待发货", Texts(Card(all, order)));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void ConfirmReceiptOfAShippedOrder()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000009");
                var order = Shipped(store, PlaceOrder(store, store.Products[0], 1, 1));
                var center = LogIn();
                var list = Open<PendingReceiptPage>(center, "btn_Dsh");
                Click(ButtonIn(Card(list, order), "确认收货"));
                // Confirming receipt sets status 3 on the server's order, and the to-receive list
                // reloads to empty.
                Assert.Equal("收货成功！", LastToast());
                Assert.Equal(3, order.OderStatus);
                Assert.Empty(Numbers(list));
                Close(list);
                var evaluate = Open<PendingEvaluatePage>(center, "btn_Dpj");
                // The received order now waits on the evaluate page.
                Assert.Equal(new[] { order.OrderNumber }, Numbers(evaluate));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void CommentOnAReceivedOrderWithoutText()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000009");
                var order = Received(store, PlaceOrder(store, store.Products[0], 1, 1));
                var other = Received(store, PlaceOrder(store, store.Products[1], 1, 2));
                var center = LogIn();
                var list = Open<PendingEvaluatePage>(center, "btn_Dpj");
                Click(ButtonIn(Card(list, order), "评价"));
                var page = Assert.IsType<ShopCommentPage>(MallApp.Front);
                var goods = MallApp.Find<ListView>(page, "listView");
                // The order has one line, so the comment page lists exactly one product.
                var line = Assert.Single(Items<OrderProduct>(goods));
                Assert.Equal(store.Products[0].Name, line.ProductName);

                // A middling rating, three stars for the description, and no text at all.
                var row = Row(goods, line);
                // Picks the StackLayout whose only non-empty label reads 中评. Its tap recognizer
                // selects the middling rating for that product.
                MallApp.Tap(Descendants(row.View).OfType<StackLayout>().First(s => Texts(s).SequenceEqual(new[] { "中评" })));
                MallApp.Tap(MallApp.Find<View>(page, "img_miaoshu_3"));
                Click(Descendants(page).OfType<Button>().Single(b => b.Text == "发表评论"));
                Assert.Equal("评论成功", LastToast());
                var comment = Assert.Single(store.Comments);
                // The middling rating is stored as comment type 1.
                Assert.Equal(1, comment.CommentType);
                // No text typed is stored as an empty string.
                Assert.Equal("", comment.Text);
                Assert.Equal(Member, comment.MemLoginID);
                Assert.Equal(1, order.IsBuyComment);
                // After commenting, the app moves to the all-orders page, where the order shows
                // 已评价.
                var all = Assert.IsType<AllOrderPage>(MallApp.Front);
                Assert.Contains("已评价", Texts(Card(all, order)));

                // The other received order, commented on anonymously from its details: kept for the order under the anonymous name.
                MallApp.Tap(Tappable(Card(all, other)));
                // The detail page's btn_Submit opens the comment page for a received order.
                Click(MallApp.Find<Button>(Assert.IsType<PendingStatusPage>(MallApp.Front), "btn_Submit"));
                page = Assert.IsType<ShopCommentPage>(MallApp.Front);
                Click(Descendants(page).OfType<Button>().Single(b => b.Text == "匿名评论"));
                Assert.Equal("评论成功", LastToast());
                // An anonymous comment is stored under 匿名买家 instead of the member's login id. It
                // is found by the order's Guid because two comments now exist.
                Assert.Equal("匿名买家", store.Comments.Single(c => c.OrderGuid == other.Guid).MemLoginID);
                Assert.Equal(1, other.IsBuyComment);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void AskForARefundWithAReasonAndSeeItsState()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000009");
                var p = store.Products[0];
                var order = Paid(PlaceOrder(store, p, 1, 1));
                var center = LogIn();
                var list = Open<PendingShipmentPage>(center, "btn_Dfh");
                Click(ButtonIn(Card(list, order), "退货/退款"));
                var kind = Assert.IsType<ReountGooodStatePage>(MallApp.Front);
                MallApp.Tap(MallApp.Find<View>(kind, "Stack_tuikuan"));
                var form = Assert.IsType<ReountGoodTuihuiPage>(MallApp.Front);
                // The same submit button is clicked twice, before and after a reason is picked.
                var submit = Descendants(form).OfType<Button>().Single(b => b.Text == "提交申请");

                // No reason yet: the page's own message.
                Click(submit);
                // Without a reason the page stops with its own toast; the Single check on
                // store.Refunds later shows this click stored nothing.
                Assert.Equal("请填写退款原因", LastToast());

                // Pick a reason: the most that can be refunded is filled in.
                MallApp.Tap(MallApp.Find<View>(form, "Stack_tkyy"));
                var reasons = MallApp.Find<ListView>(form, "listView_Reason");
                var reason = Items<RefundReason>(reasons)[1];
                Assert.Equal(store.RefundReasons[1], reason.Reason);
                // Simulates tapping the second reason row, index 1, with a cell built from the
                // reasons list's template.
                MallApp.OnMain(() => reasons.NotifyRowTapped(1, Row(reasons, reason)));
                Assert.Equal(reason.Reason, MallApp.Find<Label>(form, "lbl_tkyy").Text);
                // The amount filled in is the SKU price for the one unit, in two-decimal form. It
                // excludes the dispatch price that ShouldPayPrice includes.
                Assert.Equal(p.Skus[0].Price.ToString("0.00"), MallApp.Find<Entry>(form, "ety_number").Text);
                MallApp.OnMain(() => MallApp.Find<Entry>(form, "ety_counet").Text = "不想要了");
                Click(submit);
                Assert.Equal("申请成功，等待商家退款", LastToast());
                var refund = Assert.Single(store.Refunds);
                Assert.Equal(reason.Reason, refund.RefundReason);
                Assert.Equal(p.Skus[0].Price, refund.RefundMoney);
                Assert.Equal("不想要了", refund.RefundContent);

                // The order left the list to ship; the refunds list and its details show it under way.
                Assert.Same(list, MallApp.Front);
                // The refunding order no longer counts as to ship.
                Assert.Empty(Numbers(list));
                Close(list);
                var refunds = Open<PendingRefundPage>(center, "btn_Dtk");
                Assert.Contains("退款中", Texts(Card(refunds, order)));
                MallApp.Tap(Tappable(Card(refunds, order)));
                var detail = Assert.IsType<PendingStatusPage>(MallApp.Front);
                Assert.Equal("退款中", MallApp.Find<Label>(detail, "lbl_OrderStutas").Text);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void FollowAShipmentsLogistics()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000009");
                var order = Shipped(store, PlaceOrder(store, store.Products[0], 1, 1));
                // The shipment store.Ship created for the order.
                var parcel = store.ShipmentOf(order);
                // The added step is one minute in the future, so it is the newest and should be
                // listed first.
                parcel.Steps.Add(new MallServer.ShipmentStep { Time = DateTime.Now.AddMinutes(1), Context = "快件已到达北京转运中心" });
                var center = LogIn();
                var list = Open<PendingReceiptPage>(center, "btn_Dsh");
                Click(ButtonIn(Card(list, order), "查看物流"));
                var ems = Assert.IsType<EmsDatePage>(MallApp.Front);
                Assert.Equal(MallServer.Store.CarrierName, MallApp.Find<Label>(ems, "lbl_ShopEmsName").Text);
                Assert.Equal(parcel.Number, MallApp.Find<Label>(ems, "lbl_ShopEmsCode").Text);
                var steps = Items<Ems>(MallApp.Find<ListView>(ems, "listView"));
                // Steps are listed newest first: the added step, then the shipment's first step.
                Assert.Equal(new[] { "快件已到达北京转运中心", parcel.Steps[0].Context }, steps.Select(s => s.context));
                // The newest step is drawn red, and older steps have State false.
                Assert.Equal(Color.Red, steps[0].color);
                Assert.False(steps[1].State);

                // 复制单号 copies the number.
                Click(Descendants(ems).OfType<Button>().Single(b => b.Text == "复制单号"));
                // 复制单号 puts the shipment number on the clipboard.
                Assert.Equal(parcel.Number, HeadlessHost.ClipboardText);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void CollectedProductsListAndOneIsRemoved()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000009");
                // Test setup: six products collected (the product page's heart is the catalogue's job), newest last.
                for (int i = 0; i < 6; i++)
                {
                    // CollectTime grows with i, so product 5 is the newest collection and product
                    // 0 the oldest.
                    store.Collects.Add(new MallServer.Collect { Guid = Guid.NewGuid().ToString(), MemLoginID = Member, ProductGuid = store.Products[i].Guid, CollectTime = DateTime.Now.AddMinutes(i) });
                }
                var center = LogIn();
                var page = Open<MyCollectionPage>(center, "stack_shoucang");
                var list = MallApp.Find<ListView>(page, "listView");
                // The first page holds five collections, newest first, so product 0 is not loaded
                // yet.
                Assert.Equal(new[] { 5, 4, 3, 2, 1 }.Select(i => store.Products[i].Name), Items<Collect>(list).Select(c => c.ProductName));

                // The last row coming into view loads the next page.
                var rows = Items<Collect>(list);
                // Row 4 is the last row of the first page; its appearing loads the next page,
                // which adds product 0.
                MallApp.OnMain(() => list.SendCellAppearing(Row(list, rows[4])));
                Assert.Equal(new[] { 5, 4, 3, 2, 1, 0 }.Select(i => store.Products[i].Name), Items<Collect>(list).Select(c => c.ProductName));

                // 取消收藏 on the second row.
                var second = Items<Collect>(list)[1];
                // The second row is product 4. Its 取消收藏 label carries the tap recognizer that
                // removes the collection.
                MallApp.Tap(Descendants(Row(list, second).View).OfType<Label>().Single(l => l.Text == "取消收藏"));
                Assert.Equal("取消收藏成功", LastToast());
                Assert.DoesNotContain(store.Collects, c => c.ProductGuid == store.Products[4].Guid);
                // The removed row leaves the list and the rest keep their order.
                Assert.Equal(new[] { 5, 3, 2, 1, 0 }.Select(i => store.Products[i].Name), Items<Collect>(list).Select(c => c.ProductName));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void VersionPageShowsTheAppVersionAndChecksForANewerOne()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000009");
                var center = LogIn();
                MallApp.Tap(MallApp.Find<View>(center, "lbl_Set"));
                var setup = Assert.IsType<setupPage>(MallApp.Front);
                MallApp.Tap(MallApp.Find<View>(setup, "Stack_guanyu"));
                var page = Assert.IsType<VersionPage>(MallApp.Front);
                // The version shown comes from the app manifest's VersionName.
                Assert.Equal("版本号：" + HeadlessHost.Manifest.VersionName, MallApp.Find<Label>(page, "lbl_Version").Text);

                // The server's newest release is this one.
                var check = MallApp.Find<Button>(page, "btn_Version");
                Click(check);
                Assert.Equal("当前版本是最新版", LastToast());

                // A newer release: its notes, and 立即更新 opens the download page.
                store.AppRevisions["Android"] = new Dictionary<string, string> { { "Revision", "1.1" }, { "Detail", "【修复若干问题】【优化体验】" } };
                Click(check);
                // The labels match splitting the detail on 】. For example, "【修复若干问题】【优化体验】" gives
                // "【修复若干问题", "【优化体验" and a trailing empty string, after the "最新版本：1.1" header.
                Assert.Equal(new[] { "最新版本：1.1", "【修复若干问题", "【优化体验", "" }, MallApp.Find<StackLayout>(page, "stack_versionData").Children.OfType<Label>().Select(l => l.Text));
                // Once a newer version is shown the same button becomes 立即更新; clicking it again
                // opens the download page URI.
                Assert.Equal("立即更新", check.Text);
                Click(check);
                Assert.EndsWith("APPDownloadNew.aspx", HeadlessHost.OpenedUris.Last());
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
    }
}
