/*
 * Drives the mall app headlessly through the VIP gift and free-take screens. Each test checks both
 * what the pages show and what the in-memory server store holds afterwards. A test starts an app
 * in a using block and seeds members, allowances, cart lines, orders or teams straight into
 * app.Server.Store. It then logs in, moves by tapping or clicking named views, and asserts on page
 * labels, toasts, dialogs and store records. The helpers chain: PersonalCentre reaches the
 * personal page from the home footer, GiftList and FreeTake start there, and OpenBag and
 * GiftDetails go on from the gift list. Any alert a click raises must be answered with
 * AnswerNextAlert before that click.
 */
using System.Linq;
using Android.Headless;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.ImagePage;
using com.norvirex.mall.Views.Pay;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using com.norvirex.mall.Views.PersonalCenter.CreditCardModeul;
using Xamarin.Forms;
using Xunit;

namespace MallTests
{
    /// <summary>
    /// The VIP area (VIP product list, VIP gift list and details, gift bag, gift address and
    /// confirmation, calculator, VIP pages of the personal centre) and free-take.
    /// </summary>
    public class VipTests
    {
        /// <summary>
        /// Guids of seeded products, used both as keys for FindProduct and to match list rows; the
        /// gift tests use the first two and the free-take tests the third.
        /// </summary>
        const string Nuts = "5eed0000-0000-4000-8000-000000000001";
        const string Tea = "5eed0000-0000-4000-8000-000000000004";
        const string Charger = "5eed0000-0000-4000-8000-000000000013";

        /// <summary>A view of a page that builds itself in code (no XAML names): its field.</summary>
        static T Field<T>(Page page, string name)
        {
            // GetField returns null for an unknown name, so a wrong name fails with a
            // NullReferenceException, and a field of another type fails the cast.
            return (T)page.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page);
        }

        /// <summary>The tappable view inside a row whose recognizer calls the given handler.</summary>
        static View Tappable(View row, System.Func<View, bool> which)
        {
            // Keeps only descendants that carry at least one TapGestureRecognizer and returns the
            // first the predicate accepts; First throws when none match, so a missing control
            // fails the test.
            return MallApp.Descendants(row).OfType<View>().Where(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).First(which);
        }

        /// <summary>
        /// Turns a new member into a VIP (agent level 1 plus an unconfirmed gift allowance) before
        /// logging in, then fails early if the login did not take.
        /// </summary>
        static void VipLoggedIn(MallApp app, string id, decimal allowance)
        {
            app.AddMember(id, "abc12345", "13800000071");
            app.Server.Store.AgentLevels[id] = 1;
            app.Server.Store.VipAllowances[id] = new MallServer.VipAllowance { NoComfirmMoney = allowance };
            MallApp.LogIn(id, "abc12345");
            Assert.True(LoginClass.IsLogin);
        }

        static PersonalPage PersonalCentre()
        {
            // Taps the footer only when another page is in front, so repeated calls after
            // ClosePage do not navigate a second time.
            if (!(MallApp.Front is PersonalPage))
            {
                MallApp.Tap(MallApp.Find<View>(MallApp.Home(), "btn_Footer_center"));
            }
            return Assert.IsType<PersonalPage>(MallApp.Front);
        }

        static VipTaskPage GiftList()
        {
            // Stack_ZPD in the personal centre opens the gift list page, so this helper needs a
            // logged-in session for the centre to be reachable.
            MallApp.Tap(MallApp.Find<View>(PersonalCentre(), "Stack_ZPD"));
            return Assert.IsType<VipTaskPage>(MallApp.Front);
        }

        static void AddToBag(MallApp app, string id, string product, int skuIndex, int number)
        {
            var p = app.Server.Store.FindProduct(product);
            // Writes the cart line directly to the store. Added is offset by the current cart size
            // in seconds, so lines seeded in the same instant keep increasing times: the second
            // line is one second after the first. The bag test relies on this, since it treats the
            // first seeded product as the first row.
            app.Server.Store.VipCart.Add(new MallServer.VipCartItem { Guid = System.Guid.NewGuid().ToString(), MemLoginID = id, ProductGuid = p.Guid, SkuGuid = p.Skus[skuIndex].Guid, BuyNumber = number, Added = System.DateTime.Now.AddSeconds(app.Server.Store.VipCart.Count) });
        }

        static VipGiftBag OpenBag()
        {
            // Btn_Car is a Button held in a private field of the gift list page, so it is clicked
            // rather than tapped.
            MallApp.Click(Field<Button>(GiftList(), "Btn_Car"));
            return Assert.IsType<VipGiftBag>(MallApp.Front);
        }

        [Fact]
        public void VipProductListFromTheHomeListsAndPages()
        {
            using (var app = MallApp.Start())
            {
                // img_Agent on the main view opens the VIP product list; no login is needed for
                // it.
                MallApp.Tap(MallApp.Find<View>(ViewHelper.mainview, "img_Agent"));
                var page = Assert.IsType<VipListPage>(MallApp.Front);
                var list = MallApp.Find<ListView>(page, "List_vip");
                // The expected VIP products are those with a positive WdgradeCashbackP1, reversed
                // to match the newest-first order of the list.
                var vip = app.Server.Store.Products.Where(p => p.WdgradeCashbackP1 > 0).Reverse().ToList();
                // 18 a page, newest first, two to a row; the member price takes off the discount.
                Assert.Equal(9, MallApp.Items<Product>(list).Count);
                var first = MallApp.Items<Product>(list)[0];
                // Each row holds two products, the left one in Name and the right one in Name1.
                Assert.Equal((vip[0].Name, vip[1].Name), (first.Name, first.Name1));
                // The price is computed in double and formatted to two places: a ShopPrice of 100
                // with a cashback of 15 gives "¥85.00".
                Assert.Equal("¥" + ((double)vip[0].ShopPrice * (1 - (double)vip[0].WdgradeCashbackP1 / 100)).ToString("0.00"), first.vipMoneny);

                var rows = MallApp.Items<Product>(list);
                // Showing the row third from the end loads the next page; the assertion then
                // expects every VIP product to be listed, as rows of two with an odd one alone,
                // e.g. 23 products give 12 rows.
                MallApp.ShowRow(list, rows[rows.Count - 3]);
                Assert.Equal((vip.Count + 1) / 2, MallApp.Items<Product>(list).Count);
                // No crash may have been recorded while paging.
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void VipGiftListPagesAndOpensTheGiftDetails()
        {
            using (var app = MallApp.Start())
            {
                VipLoggedIn(app, "vip01", 300m);
                var page = GiftList();
                var list = Field<ListView>(page, "List_vip");
                var gifts = app.Server.Store.VipTakeProducts;
                // 10 a page, two to a row; the row third from the end brings the next page.
                Assert.Equal(5, MallApp.Items<Product>(list).Count);
                // With five rows, index 2 is the row third from the end, which triggers the second
                // page.
                MallApp.ShowRow(list, MallApp.Items<Product>(list)[2]);
                Assert.Equal((gifts.Count + 1) / 2, MallApp.Items<Product>(list).Count);
                // The store's gift list holds guid strings; with ten per page, gift 10 opens the
                // second page and lands in the left half of row 5.
                Assert.Equal(gifts[10], MallApp.Items<Product>(list)[5].Guid.ToString());
                // The allowance left: 300 less an empty bag.
                Assert.Equal("¥300.0", Field<Label>(page, "lbl_ShopPrice").Text);

                var row = MallApp.ShowRow(list, MallApp.Items<Product>(list)[0]);
                // The first visible tappable view in row 0 is its left half, so this opens the
                // first gift.
                MallApp.Tap(Tappable(row, v => v.IsVisible));
                var detail = Assert.IsType<VipDetilPage>(MallApp.Front);
                Assert.Equal("清源坚果 01号", MallApp.Find<Label>(detail, "lbl_ProductName").Text);
            }
        }

        static VipDetilPage GiftDetails(string productGuid)
        {
            var page = GiftList();
            var list = Field<ListView>(page, "List_vip");
            // Either half of a row can match, Guid for the left and Guid1 for the right; no paging
            // happens, so the product must be on the first page.
            var rowItem = MallApp.Items<Product>(list).First(r => r.Guid.ToString() == productGuid || r.Guid1.ToString() == productGuid);
            var row = MallApp.ShowRow(list, rowItem);
            // The two halves are the StackLayouts that carry a gesture recognizer, in descendant
            // order: left first, then right.
            var halves = MallApp.Descendants(row).OfType<StackLayout>().Where(v => v.GestureRecognizers.Any()).ToList();
            MallApp.Tap(rowItem.Guid.ToString() == productGuid ? halves[0] : halves[1]);
            return Assert.IsType<VipDetilPage>(MallApp.Front);
        }

        static void ChooseSpec(VipDetilPage detail, string value)
        {
            // Spec chips pad the value with one space on each side, so the match adds them; First
            // throws if the value is not offered.
            var chip = MallApp.Descendants(MallApp.Find<StackLayout>(detail, "Stack_Spec")).OfType<Label>().First(l => l.Text == " " + value + " ");
            MallApp.Tap(chip);
        }

        [Fact]
        public void GiftDetailsWithSpecificationAndStockAddToTheGiftBag()
        {
            using (var app = MallApp.Start())
            {
                VipLoggedIn(app, "vip02", 300m);
                var detail = GiftDetails(Tea);
                // For a VIP this first click only reveals the buy panel; the actual add goes
                // through btn_FreeGifts.
                MallApp.Click(MallApp.ButtonWithText(detail, "加入赠品袋"));
                Assert.True(MallApp.Find<StackLayout>(detail, "Stack_Buy").IsVisible);

                // Without a specification the page refuses; with one it shows that SKU's price and stock.
                MallApp.Click(MallApp.Find<Button>(detail, "btn_FreeGifts"));
                Assert.Contains("亲，你还有规格没选哦", HeadlessHost.Toasts);
                // "大包" is the product's second SKU, as the later check against Skus[1] confirms;
                // its stock and price show up once it is chosen.
                ChooseSpec(detail, "大包");
                Assert.Equal("库存20件", MallApp.Find<Label>(detail, "lbl_Stock").Text);
                Assert.Equal("¥104.00", MallApp.Find<Label>(detail, "lbl_Price").Text);

                // Entry text is changed through OnMain so the change runs on the UI thread.
                MallApp.OnMain(() => MallApp.Find<Entry>(detail, "ety_number").Text = "2");
                MallApp.Click(MallApp.Find<Button>(detail, "btn_FreeGifts"));
                Assert.Contains("加入赠品袋成功", HeadlessHost.Toasts);
                // The panel totals price times number: 104.00 × 2 = 208.00.
                Assert.Equal(("208.00", "2"), (MallApp.Find<Span>(detail, "Span_Buyprice").Text, MallApp.Find<Span>(detail, "Span_Number").Text));
                // Single also proves the refused first attempt stored nothing.
                var line = app.Server.Store.VipCart.Single();
                Assert.Equal(("vip02", 2), (line.MemLoginID, line.BuyNumber));
                Assert.Equal(app.Server.Store.FindProduct(Tea).Skus[1].Guid, line.SkuGuid);

                MallApp.Click(MallApp.ButtonWithText(detail, "赠品袋"));
                Assert.IsType<VipGiftBag>(MallApp.Front);
            }
        }

        [Fact]
        public void NonVipIsOfferedMembershipInsteadOfTheGiftBag()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("putong", "abc12345", "13800000072");
                MallApp.LogIn("putong", "abc12345");
                var detail = GiftDetails(Tea);
                // The membership prompt is declined in advance, so the page stays put with the buy
                // panel hidden.
                HeadlessHost.AnswerNextAlert(false);
                MallApp.Click(MallApp.ButtonWithText(detail, "加入赠品袋"));
                Assert.Contains(HeadlessHost.Dialogs, d => d.Message == "您不满足改活动的条件，是否现在去开通会员");
                Assert.False(MallApp.Find<StackLayout>(detail, "Stack_Buy").IsVisible);
                Assert.Empty(app.Server.Store.VipCart);
            }
        }

        [Fact]
        public void GiftBagChecksAllChangesAndDeletes()
        {
            using (var app = MallApp.Start())
            {
                VipLoggedIn(app, "vip03", 300m);
                // Nuts first SKU × 1 and tea first SKU × 2. The tea line is worth 198 (see the
                // confirmation test), so the nuts unit price is 286 − 198 = 88.
                AddToBag(app, "vip03", Nuts, 0, 1);
                AddToBag(app, "vip03", Tea, 0, 2);
                var bag = OpenBag();
                var list = MallApp.Find<ListView>(bag, "listView");
                var rows = MallApp.Items<VipCartModel>(list);
                Assert.Equal(2, rows.Count);

                // Check all: the total of the checked lines, price times number as the page counts it.
                MallApp.Click(MallApp.Find<Button>(bag, "btn_CheckAll"));
                // Totals the page computes itself show one decimal place; after the server returns
                // a line sum they show two, as the later assertion shows.
                Assert.Equal("合计 ¥286.0", MallApp.Find<Label>(bag, "lbl_Total").Text);
                Assert.Equal("结算(2)", MallApp.Find<Button>(bag, "btn_Settlement").Text);

                // One more nuts: the server keeps it and the line takes the server's sum.
                var nuts = MallApp.ShowRow(list, rows[0]);
                // The "+" icon raises the nuts line from 1 to 2 on the server; the total becomes
                // 88 × 2 + 198 = 374.00.
                MallApp.Tap(Tappable(nuts, v => v is com.norvirex.mall.Controls.FontIcon f && f.Text == "+"));
                Assert.Equal(2, app.Server.Store.VipCart.First(c => c.ProductGuid == Nuts).BuyNumber);
                Assert.Equal("合计 ¥374.00", MallApp.Find<Label>(bag, "lbl_Total").Text);

                // Uncheck the nuts and delete the tea.
                MallApp.Tap(Tappable(nuts, v => v is com.norvirex.mall.Controls.FontIcon f && f.Text != "+" && f.Text != "-"));
                Assert.Equal("合计 ¥198.0", MallApp.Find<Label>(bag, "lbl_Total").Text);
                // Edit mode reveals the delete button. The confirmation inside Stack_UpData
                // removes only the checked line, the tea, since the nuts were just unchecked.
                MallApp.Click(MallApp.Find<Button>(bag, "btn_Edit"));
                MallApp.Click(MallApp.Find<Button>(bag, "btn_Delete"));
                MallApp.Click(MallApp.ButtonWithText(MallApp.Find<StackLayout>(bag, "Stack_UpData"), "确定"));
                Assert.Equal(Nuts, app.Server.Store.VipCart.Single().ProductGuid);
                Assert.Single(MallApp.Items<VipCartModel>(MallApp.Find<ListView>(bag, "listView")));
            }
        }

        static void EditGiftAddress(VipGiftBag bag, string name, string mobile, string address)
        {
            // Tapping the no-address area opens the address editor inside the bag page; the
            // entries are filled on the UI thread and btn_true saves them to the store.
            MallApp.Tap(MallApp.Find<View>(bag, "Stack_NoAddress"));
            MallApp.OnMain(() =>
            {
                MallApp.Find<Entry>(bag, "ety_Name").Text = name;
                MallApp.Find<Entry>(bag, "ety_Iphone").Text = mobile;
                MallApp.Find<Entry>(bag, "ety_Address").Text = address;
            });
            MallApp.Click(MallApp.Find<Button>(bag, "btn_true"));
        }

        [Fact]
        public void ConfirmTheGiftsWithTheGiftAddress()
        {
            using (var app = MallApp.Start())
            {
                VipLoggedIn(app, "vip04", 300m);
                AddToBag(app, "vip04", Tea, 0, 2);
                var bag = OpenBag();
                MallApp.Click(MallApp.Find<Button>(bag, "btn_CheckAll"));

                // Without an address the page asks for one.
                MallApp.Click(MallApp.Find<Button>(bag, "btn_Settlement"));
                Assert.Contains("亲，请填写您的收货地址哦！", HeadlessHost.Toasts);

                EditGiftAddress(bag, "李四", "13900000004", "上海市浦东新区1号");
                Assert.Equal("李四", MallApp.Find<Label>(bag, "lbl_UserName").Text);
                Assert.Equal("上海市浦东新区1号", app.Server.Store.VipAddresses["vip04"].Address);

                // The confirm dialog is accepted in advance, so the settlement goes through.
                HeadlessHost.AnswerNextAlert(true);
                MallApp.Click(MallApp.Find<Button>(bag, "btn_Settlement"));
                // 198.0 is the tea line (99 × 2), and 102.0 is what is left of the 300 allowance.
                Assert.Contains(HeadlessHost.Dialogs, d => d.Message == "当前选择的商品金额为198.0元，还可以选择102.0元，是否确认提交？");
                var shop = Assert.IsType<VIPShopList>(MallApp.Front);
                var gift = app.Server.Store.VipGifts.Single();
                // Inside the allowance nothing is paid, so the gift gets an empty order number,
                // and the cart is emptied.
                Assert.Equal((Tea, 2, "", "李四"), (gift.ProductGuid, gift.BuyNumber, gift.OrderNumber, gift.ReceiverName));
                Assert.Empty(app.Server.Store.VipCart);
                // Confirming gifts sets the member's IsComfirmVip flag to "1".
                Assert.Equal("1", app.Server.Store.Vip("vip04").IsComfirmVip);
                Assert.Equal("¥198.00", MallApp.Items<VipCartModel>(MallApp.Find<ListView>(shop, "list_shop")).Single().shopmoneny);
            }
        }

        [Fact]
        public void GiftsAboveTheAllowanceArePaidForTheDifference()
        {
            using (var app = MallApp.Start())
            {
                // The allowance of 100 is below the 198 of gifts, and the address is seeded
                // directly, so settlement goes straight to the confirm dialog.
                VipLoggedIn(app, "vip05", 100m);
                AddToBag(app, "vip05", Tea, 0, 2);
                app.Server.Store.VipAddresses["vip05"] = new MallServer.VipAddress { Name = "王五", Mobile = "13900000005", Address = "北京" };
                var bag = OpenBag();
                MallApp.Click(MallApp.Find<Button>(bag, "btn_CheckAll"));
                HeadlessHost.AnswerNextAlert(true);
                MallApp.Click(MallApp.Find<Button>(bag, "btn_Settlement"));
                // 198.0 − 100 = 98.0 is the amount to pay.
                Assert.Contains(HeadlessHost.Dialogs, d => d.Message == "当前选择的商品金额为198.0元，需要支付98.0元，是否确认提交？");
                var pay = Assert.IsType<VipPay>(MallApp.Front);
                var gift = app.Server.Store.VipGifts.Single();
                // The gift's order number is handed to the pay page as its trade id, with the
                // difference as the price.
                Assert.Equal(gift.OrderNumber, pay.TradeID);
                Assert.Equal(98.0, pay.ProductPrice);
            }
        }

        [Fact]
        public void CalculatorShowsTheMembersSavings()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("calc01", "abc12345", "13800000073");
                // A product with a 15% cashback, so the savings can be worked out by hand.
                var p = app.Server.Store.Products.First(x => x.WdgradeCashbackP1 == 15);
                // Builds a paid order (PaymentStatus 2) for a buyer, with the given order status
                // and shipping charge.
                System.Func<string, int, decimal, MallServer.Order> paid = (buyer, status, shipping) => new MallServer.Order { Guid = System.Guid.NewGuid().ToString(), OrderNumber = "1", MemLoginID = buyer, PaymentStatus = 2, OderStatus = status, DispatchPrice = shipping, PayTime = System.DateTime.Now };
                // The member's own order: two units of the product plus 10 in shipping.
                var own = paid("calc01", 1, 10m);
                own.Lines.Add(new MallServer.OrderLine { ProductGuid = p.Guid, Price = p.ShopPrice, BuyNumber = 2 });
                app.Server.Store.Orders.Add(own);
                // Five more shipped orders this month: the free-shipping vouchers cover five a month.
                for (int i = 0; i < 5; i++)
                {
                    app.Server.Store.Orders.Add(paid("calc01", 1, 10m));
                }
                // Two members brought in (50.00 each, as the page says), with orders of their own.
                foreach (var (junior, status) in new[] { ("calc01_a", 1), ("calc01_b", 3) })
                {
                    // The phone number ends in the order status, so the two recruits get distinct
                    // numbers; CommendPeople ties each one to calc01.
                    app.AddMember(junior, "abc12345", "1390000007" + status).CommendPeople = "calc01";
                    var order = paid(junior, status, 0m);
                    order.Lines.Add(new MallServer.OrderLine { ProductGuid = p.Guid, Price = p.ShopPrice, BuyNumber = 1 });
                    app.Server.Store.Orders.Add(order);
                }
                // The two allowance amounts add up to 300, the figure the test expects on
                // lbl_dingzhi.
                app.Server.Store.VipAllowances["calc01"] = new MallServer.VipAllowance { NoComfirmMoney = 200m, IsComfirmMoney = 100m };
                MallApp.LogIn("calc01", "abc12345");
                // The login may leave another page in front, so it is closed back to the main page
                // before lbl_Cald is tapped.
                if (!(MallApp.Front is MainPage))
                {
                    MallApp.OnMain(ViewHelper.ClosePage);
                }
                MallApp.Tap(MallApp.Find<View>(ViewHelper.mainview, "lbl_Cald"));
                var page = Assert.IsType<CalPage>(MallApp.Front);
                // Savings come only from calc01's own order: a ShopPrice of 100 would give 100 × 2
                // × 15 / 100 = 30.00.
                decimal saved = System.Math.Round(p.ShopPrice * 2 * 15 / 100, 2);
                decimal reward = 2 * 50m;
                Assert.Equal("¥" + saved.ToString("0.00"), MallApp.Find<Label>(page, "lbl_gouwu").Text);
                Assert.Equal("¥" + reward.ToString("0.00"), MallApp.Find<Label>(page, "lbl_tuijian").Text);
                Assert.Equal(("¥50.00", "¥300.00"), (MallApp.Find<Label>(page, "lbl_yunfei").Text, MallApp.Find<Label>(page, "lbl_dingzhi").Text));
                // Six orders carry 10 shipping each, but the test expects 50 for shipping, five
                // months' vouchers. The sum adds that 50 and the 300 to the savings and rewards.
                Assert.Equal("¥" + (saved + reward + 350m).ToString("0.00"), MallApp.Find<Label>(page, "lbl_Sum").Text);
                // The label shows "Hi" followed by the member id.
                Assert.Equal("Hicalc01", MallApp.Find<Label>(page, "lbl_username").Text);
            }
        }

        /// <summary>
        /// Creates helped + waiting members referred by id; the first helped ones get a last-login
        /// time and the rest none. The phone number appends the index, so it stays at eleven digits
        /// only up to ten members.
        /// </summary>
        static void Team(MallApp app, string id, int helped, int waiting)
        {
            for (int i = 0; i < helped + waiting; i++)
            {
                var m = app.AddMember(id + "_f" + i, "abc12345", "1370000000" + i);
                m.CommendPeople = id;
                m.LastLoginDate = i < helped ? System.DateTime.Now : (System.DateTime?)null;
            }
        }

        static CenterFreeNaPage FreeTake()
        {
            // Stack_MFN in the personal centre opens the free-take page.
            MallApp.Tap(MallApp.Find<View>(PersonalCentre(), "Stack_MFN"));
            return Assert.IsType<CenterFreeNaPage>(MallApp.Front);
        }

        static Button TakeButton(CenterFreeNaPage page, string productGuid)
        {
            var list = Field<ListView>(page, "list_Data");
            var row = MallApp.ShowRow(list, MallApp.Items<FreeNaProduct>(list).First(r => r.ProductGuid == productGuid));
            // The claim button is the one whose text equals the BtnName of its FreeNaProduct
            // binding context, which sets it apart from other buttons in the row.
            return MallApp.Descendants(row).OfType<Button>().First(b => b.BindingContext is FreeNaProduct f && b.Text == f.BtnName);
        }

        [Fact]
        public void FreeTakeListsOffersAndMyTeam()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("free01", "abc12345", "13800000074");
                // Two helpers and one waiting member give the "(2/3)" count.
                Team(app, "free01", 2, 1);
                MallApp.LogIn("free01", "abc12345");
                var page = FreeTake();
                Assert.Equal("助力人数(2/3)", Field<Label>(page, "lbl_FreeNumber").Text);
                var offers = MallApp.Items<FreeNaProduct>(Field<ListView>(page, "list_Data"));
                // Offers appear in the same order as the store's free-take products.
                Assert.Equal(app.Server.Store.FreeNaProducts.Select(o => o.ProductGuid), offers.Select(o => o.ProductGuid));
                // Two helpers take the offer that needs two; the one needing five is 40% there.
                Assert.Equal(("立即领取", "免费拿", 40.0), (offers[0].BtnName, offers[1].BtnName, offers[1].width));

                // Tapping the count shows the team; members with a last-login time are marked as
                // having helped, the one without as waiting.
                MallApp.Tap(Field<Label>(page, "lbl_FreeNumber"));
                var team = MallApp.Items<FreeNaProductMember>(Field<ListView>(page, "listView_Vip"));
                Assert.Equal(new[] { "成功助力", "成功助力", "等待助力" }, team.Select(t => t.UserType));

                // Not enough helpers: the page shares the offer instead of claiming it.
                MallApp.Click(TakeButton(page, offers[1].ProductGuid));
                var share = Assert.IsType<FreeimagePage>(MallApp.Front);
                Assert.Equal("Free", share.type);
                Assert.Empty(app.Server.Store.FreeNaClaims);
            }
        }

        [Fact]
        public void FreeTakeClaimWithAnAddressThenTheClaimedList()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("free02", "abc12345", "13800000075");
                Team(app, "free02", 2, 0);
                MallApp.LogIn("free02", "abc12345");
                var page = FreeTake();
                // The stock is read before claiming so the decrease by one can be checked.
                int stock = app.Server.Store.FindProduct(Charger).Skus[0].Stock;
                MallApp.Click(TakeButton(page, Charger));
                var address = Assert.IsType<OperationPage>(MallApp.Front);
                MallApp.OnMain(() =>
                {
                    MallApp.Find<Entry>(address, "ety_Name").Text = "赵六";
                    MallApp.Find<Entry>(address, "ety_Phone").Text = "13900000006";
                    MallApp.Find<Entry>(address, "ety_Address").Text = "中山路8号";
                });
                // Submitting the address stores the claim and opens the success page.
                MallApp.Click(MallApp.Find<Button>(address, "btn_Submit"));
                var done = Assert.IsType<FreeimagePage>(MallApp.Front);
                Assert.Equal("success", done.type);
                var claim = app.Server.Store.FreeNaClaims.Single();
                Assert.Equal(("free02", Charger, "赵六"), (claim.MemLoginID, claim.ProductGuid, claim.ReceiverName));
                Assert.Equal(stock - 1, app.Server.Store.FindProduct(Charger).Skus[0].Stock);

                // A helper who joins after the claim, used to show the claimed list keeps the
                // count taken at claim time.
                var late = app.AddMember("free02_late", "abc12345", "13700000009");
                (late.CommendPeople, late.LastLoginDate) = ("free02", System.DateTime.Now);
                // Closing the success page returns to the free-take page.
                MallApp.OnMain(ViewHelper.ClosePage);
                var centre = Assert.IsType<CenterFreeNaPage>(MallApp.Front);
                // lbl_jiang opens the list of claimed offers.
                MallApp.Tap(Field<Label>(centre, "lbl_jiang"));
                var claimed = Assert.IsType<FreeActivivtyShopPage>(MallApp.Front);
                var row = MallApp.Items<FreeNaProductReceive>(MallApp.Find<ListView>(claimed, "list_shop")).Single();
                // 助力人数: the two helpers counted for the claim, not a helper who came later.
                Assert.Equal((app.Server.Store.FindProduct(Charger).Name, "2"), (row.ProductName, row.Number));
            }
        }

        [Fact]
        public void PersonalCentreVipPagesOpenWithWhatTheyShow()
        {
            using (var app = MallApp.Start())
            {
                // A referred member exists before the VIP logs in, so the VIP centre reports one
                // referral.
                app.AddMember("vip06_a", "abc12345", "13900000076").CommendPeople = "vip06";
                VipLoggedIn(app, "vip06", 300m);
                var centre = PersonalCentre();

                MallApp.Tap(MallApp.Find<View>(centre, "Stack_VIPintersts"));
                var interests = Assert.IsType<vipInterestsPage>(MallApp.Front);
                // The interests image height is 2.46 times the screen width.
                Assert.Equal(com.norvirex.mall.App.ScreenWidth * 2.46, MallApp.Find<Image>(interests, "img_vip1").HeightRequest);
                MallApp.OnMain(ViewHelper.ClosePage);

                MallApp.Tap(MallApp.Find<View>(PersonalCentre(), "Stack_creditCard"));
                var credit = Assert.IsType<ApplicationCreditPage>(MallApp.Front);
                Assert.Equal("icon_icbcbg.png", ((FileImageSource)MallApp.Find<Image>(credit, "img_icbc").Source).File);
                // Tapping the bank image opens the bank's site in the browser, which is recorded
                // in OpenedUris.
                MallApp.Tap(MallApp.Find<Image>(credit, "img_icbc"));
                Assert.Contains(HeadlessHost.OpenedUris, u => u.Contains("icbc.com.cn"));
                MallApp.OnMain(ViewHelper.ClosePage);

                // img_NoVip opens the VIP centre page for this VIP member.
                MallApp.Tap(MallApp.Find<View>(PersonalCentre(), "img_NoVip"));
                var vipCentre = Assert.IsType<VipContenPage>(MallApp.Front);
                Assert.Equal("vip06", MallApp.Find<Label>(vipCentre, "lbl_username").Text);
                // The VIP's notes, the gift allowance, and the gift image opening the gift list.
                Assert.Equal(("注:您已推荐1人", "注:您本月还有0张全品类优惠券", "300.0元商品"), (MallApp.Find<Label>(vipCentre, "lbl_tuijianshu").Text, MallApp.Find<Label>(vipCentre, "lbl_youhuishu").Text, MallApp.Find<Label>(vipCentre, "lbl_banmoneny").Text));
                // The gift image on the VIP centre leads to the gift list.
                MallApp.Tap(MallApp.Find<View>(vipCentre, "img_500"));
                Assert.IsType<VipTaskPage>(MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void ShopListWeChatGroupAndUpgradePagesOpenWithWhatTheyShow()
        {
            using (var app = MallApp.Start())
            {
                VipLoggedIn(app, "vip07", 300m);
                // A gift seeded straight into the store: price 52 × 2 gives the 104.00 shown; an
                // empty OrderNumber marks it as taken within the allowance.
                app.Server.Store.VipGifts.Add(new MallServer.VipGift { Guid = System.Guid.NewGuid().ToString(), MemLoginID = "vip07", ProductGuid = Tea, Name = "茶", Spec = "大包", Image = "", Price = 52m, BuyNumber = 2, OrderNumber = "" });
                // Btn_LQ on the gift list opens the list of gifts already taken.
                MallApp.Click(Field<Button>(GiftList(), "Btn_LQ"));
                var shop = Assert.IsType<VIPShopList>(MallApp.Front);
                var taken = MallApp.Items<VipCartModel>(MallApp.Find<ListView>(shop, "list_shop")).Single();
                Assert.Equal(("茶", "¥104.00", "数量：2"), (taken.Name, taken.shopmoneny, taken.CnBuyNumber));
                // The empty-list placeholder is hidden because one gift exists.
                Assert.False(MallApp.Find<StackLayout>(shop, "img_Noshop").IsVisible);

                // Nothing in the app opens these two.
                var group = MallApp.Open(new WeChatGroupPage());
                // The group page lists its three labels inside Stack_WeChat.
                var cells = MallApp.Descendants(MallApp.Find<StackLayout>(group, "Stack_WeChat")).OfType<Label>().Select(l => l.Text);
                Assert.Equal(new[] { "微信群1", "微信群2", "微信群3" }, cells);
                var upgrade = MallApp.Open(new com.norvirex.mall.Views.PersonalCenter.AgentView.UpgradeVip());
                // The upgrade page opens with no content set.
                Assert.Null(upgrade.Content);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
    }
}
