/*
 * Drives the mall app headless through its cart, order, payment, address and voucher pages, and
 * checks both what the pages show and what the in-process server store holds afterwards. Each test
 * starts an app with MallApp.Start inside a using block and seeds the server store directly with a
 * member, cart lines, vouchers and addresses. It then taps views or sends button clicks on the
 * main thread. Assertions read MallApp.Front, the last toast, named labels and the store's
 * records. The static helpers locate views by name or by the tap handler attached to them, and
 * they wait on the HeadlessHost loop where a page animates or closes on a timer. Most tests end by
 * asserting that HeadlessHost recorded no crashes.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.Headless;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using com.norvirex.mall.Views.PersonalCenter.MyVoucher;
using com.norvirex.mall.Views.PersonalCenter.Order;
using com.norvirex.mall.Views.ShoppingCart;
using Xamarin.Forms;
using Xunit;
using ServerAddress = MallServer.Address;
using ServerCartItem = MallServer.CartItem;
using ServerProduct = MallServer.Product;
using ServerVoucher = MallServer.Voucher;

namespace MallTests
{
    public class CheckoutTests
    {
        /// <summary>
        /// Used both to seed the server and to log in; every record the helpers seed carries Member
        /// as its MemLoginID, so it belongs to whoever logs in with these credentials.
        /// </summary>
        const string Member = "lisi";
        const string Password = "abc12345";

        /// <summary>
        /// True when any tap recognizer on the view has a subscriber whose method has this name;
        /// only the method name is compared, not its declaring type.
        /// </summary>
        static bool HasTapHandler(View view, string handler)
        {
            // Reads the private delegate field behind the Tapped event by reflection, because the
            // event itself cannot be inspected from outside.
            var field = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic);
            // A recognizer with no subscribers gives a null delegate, and the null-conditional
            // comparison with true turns that into no match rather than an exception.
            return view.GestureRecognizers.OfType<TapGestureRecognizer>()
                .Any(t => ((Delegate)field.GetValue(t))?.GetInvocationList().Any(d => d.Method.Name == handler) == true);
        }

        /// <summary>Taps the view of the row whose tap recognizer runs the named handler.</summary>
        static void TapInRow(ListView list, object item, string handler)
        {
            // Row resolves the cell that displays this item, so the search is confined to that one
            // row.
            var cell = MallApp.Row(list, item);
            // The cell's root view is put first so a handler on the row itself is found before one
            // on a child; First throws, and so fails the test, when no view in the row runs the
            // handler.
            var view = MallApp.Descendants(cell.View).OfType<View>().Prepend(cell.View).First(v => HasTapHandler(v, handler));
            MallApp.Tap(view);
        }

        /// <summary>The address page closes after its success toast has shown for a moment.</summary>
        static void BackOn(Page page)
        {
            // Waits for navigation to return to the page, then drains pending work, so a later
            // navigation cannot still be queued; Assert.Same then confirms the page stayed in
            // front.
            HeadlessHost.RunUntil(() => MallApp.Front == page);
            HeadlessHost.RunUntilIdle();
            Assert.Same(page, MallApp.Front);
        }

        /// <summary>
        /// Writes a cart line straight into the server store for the member. Added is offset by the
        /// current cart count in seconds, so each later line is newer. With nuts put first and tea
        /// second, the cart test expects tea listed above nuts.
        /// </summary>
        static ServerCartItem PutInCart(MallServer.Store store, ServerProduct p, int sku, int number)
        {
            // Test setup: the product page's "add to cart" has its own test in CatalogueTests.
            var line = new ServerCartItem
            {
                Guid = Guid.NewGuid().ToString(),
                MemLoginID = Member,
                ProductGuid = p.Guid,
                SkuGuid = p.Skus[sku].Guid,
                Detail = p.Skus[sku].Spec,
                BuyNumber = number,
                Added = DateTime.Now.AddSeconds(store.Cart.Count)
            };
            // The line goes into the store before any page loads, so the cart page fetches it as
            // server data.
            store.Cart.Add(line);
            return line;
        }

        /// <summary>
        /// condition becomes ConditionsMoney, the order amount required, and value becomes
        /// ParValue, the amount taken off; for example (50, 5) shows as 满50减5. The voucher is valid
        /// from today's midnight for 30 days, and callers set FreeFreight or Used on the returned
        /// object afterwards.
        /// </summary>
        static ServerVoucher GiveVoucher(MallServer.Store store, decimal condition, decimal value)
        {
            var v = new ServerVoucher
            {
                Guid = Guid.NewGuid().ToString(),
                MemLoginID = Member,
                Name = "新人专享",
                ConditionsMoney = condition,
                ParValue = value,
                StartTime = DateTime.Now.Date,
                EndTime = DateTime.Now.Date.AddDays(30)
            };
            store.Vouchers.Add(v);
            return v;
        }

        static void GiveAddress(MallServer.Store store, string name)
        {
            // IsDefault = 1 makes this the address the order pages preload, which is what the
            // tests check through lbl_UserName and lbl_UserAddress.
            store.Addresses.Add(new ServerAddress
            {
                Guid = Guid.NewGuid().ToString(),
                MemLoginID = Member,
                NAME = name,
                Mobile = "13900000002",
                Street = "人民路1号",
                AddressCode = "110101",
                AddressValue = "北京,北京市,东城区",
                IsDefault = 1
            });
        }

        /// <summary>优惠方式, then one of its choices; the page prices again once its panel has slid away.</summary>
        static void ChooseOffer(OrderCarDetailPage order, string choice)
        {
            // The offer panel is located before it opens so its visibility can be polled while it
            // slides in and out.
            var panel = MallApp.Find<View>(order, "st_fenxiang");
            MallApp.Tap(MallApp.Descendants(order).OfType<Label>().First(l => l.Text == "优惠方式"));
            // The choices can only be tapped once the panel has finished appearing.
            HeadlessHost.RunUntil(() => panel.IsVisible);
            MallApp.Tap(MallApp.Find<View>(order, choice));
            // The page reprices only after the panel is hidden, and RunUntilIdle lets that
            // repricing finish before callers read lbl_sum.
            HeadlessHost.RunUntil(() => !panel.IsVisible);
            HeadlessHost.RunUntilIdle();
        }

        /// <summary>A guest taps the footer's cart, is sent to log in, and lands on the cart.</summary>
        static CartPage OpenCartAsGuest()
        {
            // Tapping the footer cart while logged out must land on the login page, which is
            // asserted first.
            MallApp.Tap(MallApp.Find<View>(MallApp.Home(), "btn_Footer_cart"));
            var login = Assert.IsType<LoginPage>(MallApp.Front);
            // Entry text is set on the main thread, as the UI requires.
            MallApp.OnMain(() =>
            {
                MallApp.Find<Entry>(login, "ety_Account").Text = Member;
                MallApp.Find<Entry>(login, "ety_Password").Text = Password;
            });
            MallApp.Tap(MallApp.Find<View>(login, "Btn_login"));
            // After a successful login the app continues to the cart instead of the home, and the
            // caller receives that page.
            return Assert.IsType<CartPage>(MallApp.Front);
        }

        [Fact]
        public void CartListsChangesQuantitySelectsAndDeletes()
        {
            // Disposing the app at the end of the block shuts it down along with its server, so
            // each test starts from a fresh store.
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000001");
                var nuts = store.Products[0];
                var tea = store.Products[3];
                // Stock 2 means one tap on add reaches the limit and the second tap is refused.
                nuts.Skus[0].Stock = 2;
                PutInCart(store, nuts, 0, 1);
                PutInCart(store, tea, 0, 1);

                var cart = OpenCartAsGuest();
                var list = MallApp.Find<ListView>(cart, "listView");
                var rows = MallApp.Items<ShoppingCart>(list);
                // Tea was put in the cart second and so has the later Added time; it is listed
                // first.
                Assert.Equal(new[] { tea.Name, nuts.Name }, rows.Select(r => r.Name));

                // Quantity: not below 1, not above the stock.
                var nutsRow = rows[1];
                // Starting at 1, reduce is refused with a toast and the quantity stays at 1.
                TapInRow(list, nutsRow, "Tap_Reduce");
                Assert.Equal("亲，不能在减咯。", MallApp.LastToast());
                TapInRow(list, nutsRow, "Tap_add");
                Assert.Equal(2, nutsRow.BuyNumber);
                // At 2, which equals the stock, add is refused and BuyNumber stays 2.
                TapInRow(list, nutsRow, "Tap_add");
                Assert.Equal("亲，不能在加满咯。", MallApp.LastToast());
                Assert.Equal(2, nutsRow.BuyNumber);

                // Selecting a line totals it.
                TapInRow(list, nutsRow, "tap_Check");
                // Only checked lines count: 2 × the first specification's price, formatted by
                // plain decimal concatenation.
                Assert.Equal("合计 ¥" + (nuts.Skus[0].Price * 2), MallApp.Find<Label>(cart, "lbl_Total").Text);
                // The count in the button is the number of checked lines (1), not the quantity
                // (2).
                Assert.Equal("结算(1)", MallApp.Find<Button>(cart, "btn_Settlement").Text);

                // Delete the selected line, then everything.
                MallApp.OnMain(() => MallApp.Find<Button>(cart, "btn_Edit").SendClicked());
                MallApp.OnMain(() => MallApp.Find<Button>(cart, "btn_Delete").SendClicked());
                Assert.Equal(new[] { tea.Guid }, store.Cart.Select(c => c.ProductGuid));
                Assert.Equal(new[] { tea.Name }, MallApp.Items<ShoppingCart>(list).Select(r => r.Name));

                // Check-all selects the remaining tea line, so this delete empties the cart and
                // the page shows its empty-state view.
                MallApp.Tap(MallApp.Find<View>(cart, "img_CheckAll"));
                MallApp.OnMain(() => MallApp.Find<Button>(cart, "btn_Delete").SendClicked());
                Assert.Empty(store.Cart);
                Assert.True(MallApp.Find<ScrollView>(cart, "Stack_NoResult").IsVisible);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void CheckoutFromTheCartThenPayFromTheBalance()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                var member = app.AddMember(Member, Password, "13900000001");
                // The pay password is stored hashed with the store's own HashPassword, which the
                // server checks at payment; the balance of 500 pays for both orders below.
                member.PayPwd = MallServer.Store.HashPassword("654321");
                member.AdvancePayment = 500;
                GiveAddress(store, "李四");
                // A 满50减5 voucher, and a zero-condition voucher of 8 marked as free freight.
                var voucher = GiveVoucher(store, 50, 5);
                var freeFreight = GiveVoucher(store, 0, 8);
                freeFreight.FreeFreight = true;
                // 百味坚果 25号 大包 (34.00, its product 29.00; member price 10 % off) and 清源保护壳 21号 (99.00, tax 12.00), two shops.
                var nuts = store.Products.Single(p => p.Name == "百味坚果 25号");
                var shell = store.Products.Single(p => p.Name == "清源保护壳 21号");
                // Captured so the later decrement of 2 (the quantity bought) can be checked.
                int stock = nuts.Skus[1].Stock;
                PutInCart(store, nuts, 1, 2);
                PutInCart(store, shell, 0, 1);

                var cart = OpenCartAsGuest();
                var list = MallApp.Find<ListView>(cart, "listView");
                // Every cart row is checked so both shops' lines go to settlement.
                foreach (var row in MallApp.Items<ShoppingCart>(list))
                {
                    TapInRow(list, row, "tap_Check");
                }
                MallApp.OnMain(() => MallApp.Find<Button>(cart, "btn_Settlement").SendClicked());

                // The order page: default address, the chosen specification's price, the tax, freight (the nuts' shop is
                // under 99 and pays 8), the usable voucher, the total.
                var order = Assert.IsType<OrderCarDetailPage>(MallApp.Front);
                Assert.Equal("李四", MallApp.Find<Label>(order, "lbl_UserName").Text);
                // The line is priced at the chosen specification's 34.00, not the product's 29.00.
                Assert.Equal(34m, MallApp.Items<ShoppingCart>(MallApp.Find<ListView>(order, "list_Data")).Single(l => l.Name == nuts.Name).BuyPrice);
                Assert.Equal("¥12.00", MallApp.Find<Label>(order, "lbl_suifei").Text);
                Assert.Equal("+8.0元", MallApp.Find<Label>(order, "lbl_EmsMomoney").Text);
                Assert.Equal("满" + voucher.ConditionsMoney + "减" + voucher.ParValue, MallApp.Find<Label>(order, "lbl_Favorable").Text);
                // 34 × 2 + 99 + 8 freight − 5 voucher + 12 tax = 182.
                Assert.Equal(68m + 99m + 8m - 5m + 12m, decimal.Parse(MallApp.Find<Label>(order, "lbl_sum").Text));

                // 使用会员价: the nuts at 30.60, and the free-freight voucher pays the nuts' shop's freight.
                ChooseOffer(order, "Stack_VIP");
                Assert.Equal("免运费券减8.0元", MallApp.Find<Label>(order, "lbl_Yunfei").Text);
                decimal total = 61.20m + 99m - 5m + 12m;
                Assert.Equal(total, decimal.Parse(MallApp.Find<Label>(order, "lbl_sum").Text));

                // Pay from the balance: submitting makes the orders at the page's prices and asks for the pay password.
                MallApp.Tap(MallApp.Find<View>(order, "Stack_ye"));
                MallApp.OnMain(() => MallApp.Find<Button>(order, "btn_Submit").SendClicked());
                // One order for each of the two shops, and together they must cost exactly what
                // the page totalled.
                Assert.Equal(2, store.Orders.Count);
                Assert.Equal(total, store.Orders.Sum(o => o.ShouldPayPrice));
                // Each voucher is attached to exactly one of the two orders.
                Assert.Equal(voucher.Guid, Assert.Single(store.Orders, o => o.VoucherGuid != null).VoucherGuid);
                Assert.Equal(freeFreight.Guid, Assert.Single(store.Orders, o => o.FreeFreightGuid != null).FreeFreightGuid);
                Assert.Equal(stock - 2, nuts.Skus[1].Stock);
                // Submitting reserves stock and clears the bought lines from the cart before
                // anything is paid.
                Assert.Empty(store.Cart);
                // The pay-password panel appears instead of a payment page.
                Assert.True(MallApp.Find<View>(order, "Stack_YcAlipay").IsVisible);

                var pwd = MallApp.Find<Entry>(order, "ety_Pwd");
                // The panel has a single button, the one that pays.
                var pay = MallApp.Descendants(MallApp.Find<View>(order, "Stack_YcAlipay")).OfType<Button>().Single();
                MallApp.OnMain(() => pay.SendClicked());
                Assert.Equal("支付密码不能为空。", MallApp.LastToast());
                MallApp.OnMain(() => pwd.Text = "111111");
                MallApp.OnMain(() => pay.SendClicked());
                Assert.Equal("密码错误", MallApp.LastToast());
                // A wrong password leaves both orders unpaid (status 0).
                Assert.All(store.Orders, o => Assert.Equal(0, o.PaymentStatus));

                MallApp.OnMain(() => pwd.Text = "654321");
                MallApp.OnMain(() => pay.SendClicked());
                Assert.Equal("支付成功", MallApp.LastToast());
                // Paid orders have status 2; the balance drops to 500 − 167.20 = 332.80.
                Assert.All(store.Orders, o => Assert.Equal(2, o.PaymentStatus));
                Assert.Equal(500 - total, member.AdvancePayment);
                Assert.IsType<AllOrderPage>(MallApp.Front);

                // 使用红包 from the cart: the shell may use 10 % of its 99.00 from the red-envelope balance, and a new voucher.
                store.HongbaoOf(Member).Surplus = 50;
                store.HongbaoProducts[shell.Guid] = 10;
                var second = GiveVoucher(store, 50, 5);
                PutInCart(store, shell, 0, 1);
                // Back to the root so the footer cart can be opened again; the member is still
                // logged in, so no login page comes up.
                MallApp.OnMain(() => ViewHelper.AppNavigationPage.Navigation.PopToRootAsync(false));
                MallApp.Tap(MallApp.Find<View>(MallApp.Home(), "btn_Footer_cart"));
                cart = Assert.IsType<CartPage>(MallApp.Front);
                list = MallApp.Find<ListView>(cart, "listView");
                TapInRow(list, MallApp.Items<ShoppingCart>(list).Single(), "tap_Check");
                MallApp.OnMain(() => MallApp.Find<Button>(cart, "btn_Settlement").SendClicked());
                order = Assert.IsType<OrderCarDetailPage>(MallApp.Front);
                ChooseOffer(order, "Stack_Hongbao");
                // 10 % of 99.00 = 9.90, shown as ¥9.9.
                Assert.Equal("¥9.9", MallApp.Find<Label>(order, "lbl_HonongBao").Text);
                // 99 − 5 voucher + 12 tax − 9.90 = 96.10; the shell's shop reaches 99 and pays no
                // freight.
                decimal redTotal = 99m - 5m + 12m - 9.90m;
                Assert.Equal(redTotal, decimal.Parse(MallApp.Find<Label>(order, "lbl_sum").Text));

                MallApp.Tap(MallApp.Find<View>(order, "Stack_ye"));
                MallApp.OnMain(() => MallApp.Find<Button>(order, "btn_Submit").SendClicked());
                // The new order is the only one after the first two.
                var red = Assert.Single(store.Orders.Skip(2));
                Assert.Equal(redTotal, red.ShouldPayPrice);
                Assert.Equal(second.Guid, red.VoucherGuid);
                // 50 − 9.90 = 40.10 left in the red-envelope balance, taken at submission.
                Assert.Equal(40.10m, store.HongbaoOf(Member).Surplus);
                Assert.Empty(store.Cart);
                MallApp.OnMain(() => MallApp.Find<Entry>(order, "ety_Pwd").Text = "654321");
                MallApp.OnMain(() => MallApp.Descendants(MallApp.Find<View>(order, "Stack_YcAlipay")).OfType<Button>().Single().SendClicked());
                Assert.Equal(2, red.PaymentStatus);
                // 500 − 167.20 − 96.10 = 236.70.
                Assert.Equal(500 - total - redTotal, member.AdvancePayment);

                // The network gone while the order goes out: the page says so, and 提交订单 can be tapped again.
                PutInCart(store, shell, 0, 1);
                MallApp.OnMain(() => ViewHelper.AppNavigationPage.Navigation.PopToRootAsync(false));
                MallApp.Tap(MallApp.Find<View>(MallApp.Home(), "btn_Footer_cart"));
                list = MallApp.Find<ListView>(Assert.IsType<CartPage>(MallApp.Front), "listView");
                TapInRow(list, MallApp.Items<ShoppingCart>(list).Single(), "tap_Check");
                MallApp.OnMain(() => MallApp.Find<Button>((Page)MallApp.Front, "btn_Settlement").SendClicked());
                var submit = MallApp.Find<Button>(Assert.IsType<OrderCarDetailPage>(MallApp.Front), "btn_Submit");
                // The server is stopped after the order page has loaded, so only the submission
                // fails.
                app.Server.StopAsync().GetAwaiter().GetResult();
                MallApp.OnMain(() => submit.SendClicked());
                Assert.Equal("订单提交失败！", MallApp.LastToast());
                // The submit button is enabled again after the failure, so the order can be
                // retried.
                Assert.True(submit.IsEnabled);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        /// <summary>
        /// A store member (isWDStore 1) with an address and this red-envelope balance opens the home's first product (15%
        /// member discount, red envelope on 10 % of the price), 立即购买, its first specification (at this price, where one is
        /// given): the order page.
        /// </summary>
        static OrderNewDetilPage BuyAtOnce(MallApp app, decimal hongbao, out MallServer.Sku sku, decimal price = 0)
        {
            // Seeds a member who is also made an agent at level 1, gives them a red-envelope
            // balance and a default address, logs in, and continues in OrderAtOnce.
            var store = app.Server.Store;
            app.AddMember(Member, Password, "13900000001");
            store.MakeAgent(Member, 1);
            store.HongbaoOf(Member).Surplus = hongbao;
            GiveAddress(store, "李四");
            MallApp.LogIn(Member, Password);
            return OrderAtOnce(app, out sku, price);
        }

        /// <summary>From the home: its first product, 立即购买, its first specification: the order page.</summary>
        static OrderNewDetilPage OrderAtOnce(MallApp app, out MallServer.Sku sku, decimal price = 0)
        {
            var store = app.Server.Store;
            // Starts from the home tab, whatever page is in front.
            MallApp.Tap(MallApp.Find<View>(MallApp.Front, "btn_Footer_home"));

            var homeList = MallApp.Find<ListView>(ViewHelper.mainview, "list_Data");
            // The first home tile decides the product, and its Guid maps back to the server's
            // product record.
            var tile = MallApp.Items<Product>(homeList)[0];
            var product = store.FindProduct(tile.Guid.ToString());
            sku = product.Skus[0];
            // A positive price overrides the first specification's price on the server; 0 keeps
            // it.
            sku.Price = price > 0 ? price : sku.Price;
            // Discount and red-envelope share are set on the server before the product page opens,
            // so the page loads with them.
            product.WdgradeCashbackP1 = 15;
            store.HongbaoProducts[product.Guid] = 10;
            TapInRow(homeList, tile, "TapGestureRecognizer_r");
            var details = Assert.IsType<ProductDetailsPage>(MallApp.Front);
            MallApp.OnMain(() => MallApp.Descendants(details).OfType<Button>().First(b => b.Text == "立即购买").SendClicked());
            // Spec holds comma-separated values; tapping the label bound to each value selects
            // exactly the first specification.
            foreach (var value in sku.Spec.Split(','))
            {
                MallApp.Tap(MallApp.Descendants(MallApp.Find<StackLayout>(details, "Stack_Spec")).OfType<Label>()
                    .First(l => (l.BindingContext as Specification)?.SpecValueName == value));
            }
            MallApp.OnMain(() => MallApp.Find<Button>(details, "btn_Submit").SendClicked());
            return Assert.IsType<OrderNewDetilPage>(MallApp.Front);
        }

        [Fact]
        public void BuyAtOnceFromProductDetailsThenPayByWeChatUnpaidAndPaid()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                // A store member buys at the member price.
                var order = BuyAtOnce(app, 0, out var sku);
                // Read after the order page opens; submitting takes one from it.
                int stock = sku.Stock;
                Assert.Equal("李四", MallApp.Find<Label>(order, "lbl_UserName").Text);
                // Both of the page's address loaders show the whole address.
                Assert.Equal("北京,北京市,东城区 人民路1号", MallApp.Find<Label>(order, "lbl_UserAddress").Text);
                // 15 % off, rounded to cents away from zero.
                decimal price = Math.Round(sku.Price * 0.85m, 2, MidpointRounding.AwayFromZero);
                // Freight is whatever the store's Dispatch charges for that price; the label's "+"
                // and "元" are trimmed before parsing.
                decimal freight = store.Dispatch(price);
                Assert.Equal(freight, decimal.Parse(MallApp.Find<Label>(order, "lbl_EmsMomoney").Text.Trim('+', '元')));
                Assert.Equal(price + freight, decimal.Parse(MallApp.Find<Label>(order, "lbl_sum").Text));

                // WeChat is the preselected way to pay: the order is made and the WeChat pay page shows it.
                MallApp.OnMain(() => MallApp.Find<Button>(order, "btn_Submit").SendClicked());
                var made = Assert.Single(store.Orders);
                Assert.Equal(price + freight, made.ShouldPayPrice);
                Assert.Equal(stock - 1, sku.Stock);
                var wx = Assert.IsType<WXPayPage>(MallApp.Front);
                Assert.Equal(made.OrderNumber, MallApp.Find<Label>(wx, "lbl_OrderNo").Text);
                Assert.Equal(made.ShouldPayPrice, decimal.Parse(MallApp.Find<Label>(wx, "lbl_OrderAmount").Text));
                Assert.Equal(0, made.PaymentStatus);

                // WeChat answers unpaid: the app says so and the order stays unpaid.
                MallApp.OnMain(() => MallApp.Find<Button>(wx, "btn_Submit").SendClicked());
                Assert.Equal("您已取消支付", MallApp.LastToast());
                Assert.Equal(0, made.PaymentStatus);

                // Paid (this test's own answer): the app reports it to the mall, which marks the order paid by WeChat.
                Com.Tencent.MM.Sdk.Openapi.WXStandIn.AnswerNextPay(Com.Tencent.MM.Sdk.Modelbase.ErrCode.ErrOk);
                MallApp.OnMain(() => MallApp.Find<Button>(wx, "btn_Submit").SendClicked());
                // Reporting the payment to the mall runs asynchronously, so the test waits for the
                // order's status to become 2.
                HeadlessHost.RunUntil(() => made.PaymentStatus == 2);
                HeadlessHost.RunUntilIdle();
                Assert.Equal("支付成功", MallApp.LastToast());
                Assert.Equal("微信支付", made.PaymentName);
                Assert.IsType<PendingShipmentPage>(MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void BuyAtOnceWithTheRedEnvelopeChargesWhatThePageShows()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                // 使用红包: a store member's line stays at the member price, the red envelope (10 % of a specification above
                // 100.00) comes off and a free-freight voucher pays the shipping.
                var freeFreight = GiveVoucher(store, 0, 8);
                freeFreight.FreeFreight = true;
                // A price of 110 puts the specification above 100.00.
                var order = BuyAtOnce(app, 50, out var sku, 110);
                // The red-envelope details are opened before the red envelope is chosen.
                MallApp.Tap(MallApp.Find<View>(order, "stack_HongbaoDetil"));
                MallApp.Tap(MallApp.Find<View>(order, "Stack_Hongbao"));
                // 110 × 0.85 = 93.50, less 10 % of 110 = 11.00, gives 82.50; freight is paid by
                // the voucher, so nothing is added.
                decimal price = Math.Round(sku.Price * 0.85m, 2, MidpointRounding.AwayFromZero);
                decimal hongbao = Math.Round(sku.Price * 0.10m, 2);
                decimal total = decimal.Parse(MallApp.Find<Label>(order, "lbl_sum").Text);
                Assert.Equal(price - hongbao, total);

                MallApp.OnMain(() => MallApp.Find<Button>(order, "btn_Submit").SendClicked());
                Assert.IsType<WXPayPage>(MallApp.Front);
                Assert.Equal(total, Assert.Single(store.Orders).ShouldPayPrice);
                // 50 − 11.00 = 39.00 remain in the balance, and the free-freight voucher is marked
                // used.
                Assert.Equal(50 - hongbao, store.HongbaoOf(Member).Surplus);
                Assert.True(freeFreight.Used);

                // The network gone while the next order goes out: the page says so, and 提交订单 can be tapped again.
                MallApp.OnMain(() => ViewHelper.AppNavigationPage.Navigation.PopToRootAsync(false));
                // The member stays logged in, so the same product is ordered directly from the
                // home; the price passed is 0, so the specification keeps 110.
                var submit = MallApp.Find<Button>(OrderAtOnce(app, out sku), "btn_Submit");
                // The server is stopped between loading the order page and submitting.
                app.Server.StopAsync().GetAwaiter().GetResult();
                MallApp.OnMain(() => submit.SendClicked());
                Assert.Equal("订单提交失败！", MallApp.LastToast());
                Assert.True(submit.IsEnabled);
            }
        }

        [Fact]
        public void AddressesAddEditSetDefaultAndDelete()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000001");
                MallApp.LogIn(Member, Password);
                // LogIn leaves the personal center in front; settings, then the receiving-address
                // entry, lead to the address list.
                var center = Assert.IsType<PersonalPage>(MallApp.Front);
                MallApp.Tap(MallApp.Find<View>(center, "lbl_Set"));
                var setup = Assert.IsType<setupPage>(MallApp.Front);
                MallApp.Tap(MallApp.Find<View>(setup, "Stack_shouhuo"));
                var page = Assert.IsType<AddressPage>(MallApp.Front);
                var list = MallApp.Find<ListView>(page, "listView");

                // Add: the code's own checks first.
                MallApp.OnMain(() => MallApp.Find<Button>(page, "btn_AddAddress").SendClicked());
                var add = Assert.IsType<OperationPage>(MallApp.Front);
                var save = MallApp.Find<Button>(add, "btn_Submit");
                // The marker shows what a save sends unless tapped: the default.
                Assert.Equal(Color.FromHex("#e94e46"), MallApp.Find<Label>(add, "img_Default").TextColor);
                MallApp.OnMain(() =>
                {
                    MallApp.Find<Entry>(add, "ety_Phone").Text = "13900000002";
                    MallApp.Find<Entry>(add, "ety_Address").Text = "人民路1号";
                });
                // Without a name, saving is refused by the page before any request is made.
                MallApp.OnMain(() => save.SendClicked());
                Assert.Equal("请输入收货人、手机号、详细地址！", MallApp.LastToast());
                MallApp.OnMain(() =>
                {
                    MallApp.Find<Entry>(add, "ety_Name").Text = "李四";
                    MallApp.Find<Entry>(add, "ety_Phone").Text = "12345";
                });
                // A five-digit phone fails the page's mobile format check.
                MallApp.OnMain(() => save.SendClicked());
                Assert.Equal("手机格式错误，请重新输入！", MallApp.LastToast());
                // Neither refused save reached the server.
                Assert.Empty(store.Addresses);
                MallApp.OnMain(() => MallApp.Find<Entry>(add, "ety_Phone").Text = "13900000002");
                MallApp.OnMain(() => save.SendClicked());
                // After a successful save the page shows a toast and then closes by itself.
                BackOn(page);
                var first = Assert.Single(store.Addresses);
                Assert.Equal(1, first.IsDefault);

                // A second address.
                MallApp.OnMain(() => MallApp.Find<Button>(page, "btn_AddAddress").SendClicked());
                add = Assert.IsType<OperationPage>(MallApp.Front);
                MallApp.OnMain(() =>
                {
                    MallApp.Find<Entry>(add, "ety_Name").Text = "王五";
                    MallApp.Find<Entry>(add, "ety_Phone").Text = "13900000003";
                    MallApp.Find<Entry>(add, "ety_Address").Text = "解放路2号";
                });
                MallApp.OnMain(() => MallApp.Find<Button>(add, "btn_Submit").SendClicked());
                BackOn(page);
                Assert.Equal(2, MallApp.Items<MemberAddress>(list).Count);

                // A new address becomes the default.
                var second = store.Addresses.Single(a => a.NAME == "王五");
                // Saving a new default clears the old one: first is now 0 and second is 1.
                Assert.Equal(new[] { 0, 1 }, new[] { first.IsDefault, second.IsDefault });

                // Edit the first one: a new name, and the default again.
                var firstRow = MallApp.Items<MemberAddress>(list).Single(a => a.NAME == "李四");
                // The row's own 编辑 button opens the form filled from that address.
                MallApp.OnMain(() => MallApp.Descendants(MallApp.Row(list, firstRow).View).OfType<Button>().Single(b => b.Text == "编辑").SendClicked());
                var edit = Assert.IsType<OperationPage>(MallApp.Front);
                Assert.Equal("李四", MallApp.Find<Entry>(edit, "ety_Name").Text);
                MallApp.OnMain(() => MallApp.Find<Entry>(edit, "ety_Name").Text = "李四娘");
                // Tapping the marker sets the edited address as the default again.
                MallApp.Tap(MallApp.Find<View>(edit, "Stack_Default"));
                MallApp.OnMain(() => MallApp.Find<Button>(edit, "btn_Submit").SendClicked());
                BackOn(page);
                Assert.Equal("李四娘", first.NAME);
                // The defaults swap back: first is 1 and second is 0.
                Assert.Equal(new[] { 1, 0 }, new[] { first.IsDefault, second.IsDefault });
                Assert.Contains(MallApp.Items<MemberAddress>(list), a => a.NAME == "李四娘");

                // Delete the second one.
                var secondRow = MallApp.Items<MemberAddress>(list).Single(a => a.NAME == "王五");
                // Deleting from the row removes the address from the server and from the list,
                // with no page change.
                MallApp.OnMain(() => MallApp.Descendants(MallApp.Row(list, secondRow).View).OfType<Button>().Single(b => b.Text == "删除").SendClicked());
                Assert.Equal("删除收货地址成功！", MallApp.LastToast());
                Assert.Equal(new[] { "李四娘" }, store.Addresses.Select(a => a.NAME));
                Assert.Equal(new[] { "李四娘" }, MallApp.Items<MemberAddress>(list).Select(a => a.NAME));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void VouchersListTheMembersUnusedOnesAndOpenOne()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                app.AddMember(Member, Password, "13900000001");
                var voucher = GiveVoucher(store, 100, 10);
                // A used voucher is seeded alongside, and the list must leave it out.
                GiveVoucher(store, 50, 5).Used = true;
                MallApp.LogIn(Member, Password);
                var center = Assert.IsType<PersonalPage>(MallApp.Front);
                MallApp.Tap(MallApp.Find<View>(center, "stack_Voucher"));
                var page = Assert.IsType<MyVoucherPage>(MallApp.Front);
                var list = MallApp.Find<ListView>(page, "listView");
                // Only the unused 10-off voucher is listed.
                var unused = Assert.Single(MallApp.Items<MemberVoucher>(list));
                Assert.Equal(10m, unused.ParValue);

                // Opens the details page as a real row tap would, at row 0.
                MallApp.OnMain(() => list.NotifyRowTapped(0, MallApp.Row(list, unused)));
                var details = Assert.IsType<VoucherDetails>(MallApp.Front);
                // The condition label reads 满100减10元优惠券 for this voucher.
                Assert.Equal("满" + voucher.ConditionsMoney + "减" + voucher.ParValue + "元优惠券", MallApp.Find<Label>(details, "lbl_VouchmoneyCondition").Text);
                Assert.Equal("平台优惠券", MallApp.Find<Label>(details, "lbl_VouchmoneyProduct").Text);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
    }
}
