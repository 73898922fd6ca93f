/*
 * Drives the company-customer pages end to end against the server started by MallApp. Each test
 * starts a fresh app and server in a using block and seeds members, SKUs, cart lines or gifts
 * straight into app.Server.Store. It then logs in through the UI and acts on the page's named XAML
 * elements on the main thread. Assertions check both what the page shows and what the store holds
 * afterwards, so the store is the state that seeding and checks share. In each test, members and
 * their flags (company customer, agent level, allowance) are added to the store before LogIn.
 */
using System.Linq;
using Android.Headless;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.CompanyCustomer;
using Xamarin.Forms;
using Xunit;

namespace MallTests
{
    /// <summary>
    /// Company customers: holiday gift packages, the company shop centre, product details, cart and
    /// receiver list. Nothing in the app opens these pages (see README), so each test opens its entry
    /// page with the app's own ViewHelper.OpenPage, as a tap on an entry would.
    /// </summary>
    public class CompanyTests
    {
        /// <summary>
        /// Guids of products seeded in the server's store; Tea is the 数码星茶叶 04号 product that the
        /// detail, receiver and holiday tests assert on.
        /// </summary>
        const string Tea = "5eed0000-0000-4000-8000-000000000004";
        const string Coffee = "5eed0000-0000-4000-8000-000000000005";

        /// <summary>
        /// Marks the member as a company customer before logging in; the assert stops the test here
        /// if the login did not take.
        /// </summary>
        static void CompanyMemberLoggedIn(MallApp app)
        {
            app.AddMember("qiye01", "abc12345", "13800000011");
            app.Server.Store.CompanyCustomers.Add("qiye01");
            MallApp.LogIn("qiye01", "abc12345");
            Assert.True(LoginClass.IsLogin);
        }

        /// <summary>The gift images of the holiday list, in the order shown.</summary>
        static Image[] GiftImages(HolidayGiftsPage page)
        {
            // Each gift is an Image inside a Grid inside a row StackLayout of the content stack,
            // so the query flattens rows, then grids, then images, and skips any other child type.
            var content = MallApp.Find<StackLayout>(page, "Sctack_Context");
            return content.Children.OfType<StackLayout>().SelectMany(s => s.Children.OfType<Grid>())
                .SelectMany(g => g.Children.OfType<Image>()).ToArray();
        }

        static HolidayGiftsDetilPage OpenGift(HolidayGiftsPage list, string productGuid)
        {
            // Matches on the ProductGuid of the HolidayGiftscs bound to each image; First fails
            // the test if no shown gift has that guid.
            var image = GiftImages(list).First(i => ((HolidayGiftscs)i.BindingContext).ProductGuid == productGuid);
            MallApp.Tap(image);
            // IsType both checks that the tap navigated to the detail page and returns that page
            // typed.
            return Assert.IsType<HolidayGiftsDetilPage>(MallApp.Front);
        }

        static void CompanyMemberIsVip(MallApp app)
        {
            // Agent level 1 in the store is what these tests use for a VIP; it is set before
            // LogIn.
            app.Server.Store.AgentLevels["qiye01"] = 1;
        }

        /// <summary>The specification tag of that value on the product page.</summary>
        static Label SpecTag(CompanyShopDetil page, string value)
        {
            // Tags are Labels held in Border controls within the rows of Stack_Spec; the label's
            // bound Specification supplies the value, and First fails when no tag has it.
            return MallApp.Find<StackLayout>(page, "Stack_Spec").Children.OfType<StackLayout>()
                .SelectMany(row => row.Children.OfType<AsNum.XFControls.Border>())
                .Select(b => (Label)b.Content)
                .First(l => ((Specification)l.BindingContext).SpecValueName == value);
        }

        [Fact]
        public void ProductDetailsSpecificationStockAndAddToCart()
        {
            // Disposing resets the headless host and stops the server, so the next test starts
            // from nothing.
            using (var app = MallApp.Start())
            {
                app.AddMember("qiye01", "abc12345", "13800000011");
                CompanyMemberIsVip(app);
                MallApp.LogIn("qiye01", "abc12345");
                // This member is a VIP but is not added to CompanyCustomers; the detail page is
                // opened directly with the Tea guid.
                var page = MallApp.Open(new CompanyShopDetil { ProductGuid = Tea });
                Assert.Equal("数码星茶叶 04号", MallApp.Find<Label>(page, "lbl_ProductName").Text);
                // Before a spec is chosen the page shows a stock of 29; choosing 大包 below switches
                // it to that SKU's 20.
                Assert.Equal("库存29件", MallApp.Find<Label>(page, "lbl_Stock").Text);

                // The join button has no name in the XAML, so it is found by its text inside
                // Grid_buy; clicking it shows the Stack_Buy panel.
                var join = MallApp.Find<Grid>(page, "Grid_buy").Children.OfType<Button>().Single(b => b.Text == "加入赠品袋");
                MallApp.OnMain(join.SendClicked);
                Assert.True(MallApp.Find<StackLayout>(page, "Stack_Buy").IsVisible);

                MallApp.Tap(SpecTag(page, "大包"));
                Assert.Equal("大包,", MallApp.Find<Label>(page, "lbl_Style").Text);
                Assert.Equal("库存20件", MallApp.Find<Label>(page, "lbl_Stock").Text);
                // A non-numeric count followed by the plus icon: the test only requires that this
                // raises no crash.
                MallApp.OnMain(() => MallApp.Find<Entry>(page, "ety_number").Text = "abc");
                MallApp.Tap(MallApp.Find<View>(page, "img_addnumber"));
                Assert.Empty(HeadlessHost.Crashes);
                MallApp.OnMain(() => MallApp.Find<Entry>(page, "ety_number").Text = "2");
                // Confirming with a count of 2 closes the panel and shows 2 on the page, and the
                // store then holds one VipCart line for Tea, spec 大包, quantity 2, with the spec
                // read back through FindSku.
                MallApp.OnMain(MallApp.Find<Button>(page, "btn_FreeGifts").SendClicked);

                Assert.False(MallApp.Find<StackLayout>(page, "Stack_Buy").IsVisible);
                Assert.Equal("2", MallApp.Find<Span>(page, "Span_Number").Text);
                var line = Assert.Single(app.Server.Store.VipCart);
                Assert.Equal((Tea, "大包", 2), (line.ProductGuid, app.Server.Store.FindSku(line.SkuGuid).Item2.Spec, line.BuyNumber));
            }
        }

        [Fact]
        public void ShopCentreListsProductsWithPaging()
        {
            using (var app = MallApp.Start())
            {
                // No member is logged in for the shop centre.
                var page = MallApp.Open(new CompanyShopCenterPage());
                var list = MallApp.Find<ListView>(page, "List_vip");
                // The first page holds 5 items, and each item has both Name and Name1, which here
                // are two different product names.
                Assert.Equal(5, MallApp.Items<Product>(list).Count);
                Assert.Equal(("清源坚果 01号", "数码星茶叶 04号"), (MallApp.Items<Product>(list)[0].Name, MallApp.Items<Product>(list)[0].Name1));

                MallApp.OnMain(() =>
                {
                    // Acts as the platform showing the third row: a cell is made from the
                    // template, bound to item 2 and sent as appearing, after which the list grows
                    // from 5 to 6 items.
                    var cell = (Cell)list.ItemTemplate.CreateContent();
                    cell.BindingContext = MallApp.Items<Product>(list)[2];
                    list.SendCellAppearing(cell);
                });
                Assert.Equal(6, MallApp.Items<Product>(list).Count);
                Assert.Equal(("居然茶叶 28号", "数码星口红 34号"), (MallApp.Items<Product>(list)[5].Name, MallApp.Items<Product>(list)[5].Name1));
            }
        }

        /// <summary>A company customer who is a VIP with a gift allowance, logged in.</summary>
        static void VipWithAllowance(MallApp app, decimal allowance)
        {
            // Same seeding as CompanyMemberLoggedIn except that CompanyCustomers is left out and
            // agent level 1 plus a NoComfirmMoney allowance are added.
            app.AddMember("qiye01", "abc12345", "13800000011");
            app.Server.Store.AgentLevels["qiye01"] = 1;
            app.Server.Store.VipAllowances["qiye01"] = new MallServer.VipAllowance { NoComfirmMoney = allowance };
            MallApp.LogIn("qiye01", "abc12345");
        }

        static MallServer.VipCartItem BagLine(MallApp app, string product, string spec, int number)
        {
            // Single fails unless the product has exactly one SKU with that spec.
            var sku = app.Server.Store.FindProduct(product).Skus.Single(k => k.Spec == spec);
            // The line goes into the store directly, and the returned object is the one added, so
            // callers read its BuyNumber after the app changes the count.
            var line = new MallServer.VipCartItem { Guid = System.Guid.NewGuid().ToString(), MemLoginID = "qiye01", ProductGuid = product, SkuGuid = sku.Guid, BuyNumber = number, Added = System.DateTime.Now };
            app.Server.Store.VipCart.Add(line);
            return line;
        }

        /// <summary>The cart's row view for that line, made by the list's own template.</summary>
        static View CartRow(CompanyCartPage page, string lineGuid)
        {
            var list = MallApp.Find<ListView>(page, "listView");
            // The item is found by comparing the Guid's string form with the line's guid; the cell
            // is not sent as appearing and only serves to reach the row's icons and their
            // handlers.
            var item = ((System.Collections.IEnumerable)list.ItemsSource).Cast<VipCartModel>().Single(c => c.Guid.ToString() == lineGuid);
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            return cell.View;
        }

        static T[] Descendants<T>(Element root) where T : Element
        {
            // Uses MallApp.Descendants, which walks logical children depth first and leaves out
            // the root.
            return root.Descendants().OfType<T>().ToArray();
        }

        [Fact]
        public void CartCountDeleteCheckAllAndSettleWithAddress()
        {
            using (var app = MallApp.Start())
            {
                VipWithAllowance(app, 300m);
                // Nuts 小包 ×1 and juice 小包 ×44 are put in the bag before the cart page opens.
                var nuts = BagLine(app, "5eed0000-0000-4000-8000-000000000001", "小包", 1);
                var juice = BagLine(app, "5eed0000-0000-4000-8000-000000000006", "小包", 44);
                var page = MallApp.Open(new CompanyCartPage());
                // No address is saved yet, so the no-address panel shows; tapping it later opens
                // the address form.
                Assert.True(MallApp.Find<StackLayout>(page, "Stack_NoAddress").IsVisible);

                // Count: the row's plus icon.
                MallApp.Tap(Descendants<FontIcon>(CartRow(page, nuts.Guid)).Single(i => i.Text == "\uE6D9"));
                // The count on the store's line goes from 1 to 2.
                Assert.Equal(2, nuts.BuyNumber);
                // One below the stock of 45, the plus icon takes the last one.
                MallApp.Tap(Descendants<FontIcon>(CartRow(page, juice.Guid)).Single(i => i.Text == "\uE6D9"));
                Assert.Equal(45, juice.BuyNumber);

                // Delete: tick the juice, edit, delete, confirm.
                MallApp.Tap(Descendants<FontIcon>(CartRow(page, juice.Guid)).First());
                MallApp.OnMain(MallApp.Find<Button>(page, "btn_Edit").SendClicked);
                MallApp.OnMain(MallApp.Find<Button>(page, "btn_Delete").SendClicked);
                Assert.Equal("确认删除选中商品", MallApp.Find<Label>(page, "lbl_delShop").Text);
                // The confirm button inside Stack_UpData has no name, so it is found by its text
                // 确定.
                MallApp.OnMain(Descendants<Button>(MallApp.Find<StackLayout>(page, "Stack_UpData")).Single(b => b.Text == "确定").SendClicked);
                // Only the nuts line remains, and it is the same object BagLine returned.
                Assert.Equal(new[] { nuts }, app.Server.Store.VipCart.ToArray());
                // Edit mode is left before checking all.
                MallApp.OnMain(MallApp.Find<Button>(page, "btn_Complate").SendClicked);

                // Check all gives the total of what is left.
                MallApp.OnMain(MallApp.Find<Button>(page, "btn_CheckAll").SendClicked);
                // The total covers the one remaining line at its count of 2, and the settlement
                // button counts one selected line.
                Assert.Equal("合计 ¥176.0", MallApp.Find<Label>(page, "lbl_Total").Text);
                Assert.Equal("结算(1)", MallApp.Find<Button>(page, "btn_Settlement").Text);

                // The address, then settle within the allowance.
                MallApp.Tap(MallApp.Find<StackLayout>(page, "Stack_NoAddress"));
                MallApp.OnMain(() =>
                {
                    MallApp.Find<Entry>(page, "ety_Name").Text = "王五";
                    MallApp.Find<Entry>(page, "ety_Iphone").Text = "13800000012";
                    MallApp.Find<Entry>(page, "ety_Address").Text = "广州市天河路1号";
                });
                MallApp.OnMain(MallApp.Find<Button>(page, "btn_true").SendClicked);
                Assert.Equal("王五", MallApp.Find<Label>(page, "lbl_UserName").Text);
                // The yes answer is queued before the click, since the confirm alert is raised
                // during settlement.
                HeadlessHost.AnswerNextAlert(true);
                MallApp.OnMain(MallApp.Find<Button>(page, "btn_Settlement").SendClicked);

                // Settlement leaves the receiver list in front, and the gift records the count of
                // 2, an empty order number, and the receiver name and address typed into the form.
                Assert.IsType<CompanyReceiveList>(MallApp.Front);
                var gift = app.Server.Store.VipGifts.Single();
                Assert.Equal((2, "", "王五", "广州市天河路1号"), (gift.BuyNumber, gift.OrderNumber, gift.ReceiverName, gift.ReceiverAddress));
            }
        }

        [Fact]
        public void ReceiverListShowsWhoReceivedWhat()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("qiye01", "abc12345", "13800000011");
                // The gift is seeded with a carrier code and waybill number, which the logistics
                // page must receive.
                app.Server.Store.VipGifts.Add(new MallServer.VipGift
                {
                    Guid = System.Guid.NewGuid().ToString(), MemLoginID = "qiye01", ProductGuid = Tea, Name = "数码星茶叶 04号", Spec = "大包",
                    Image = "p04.jpg", Price = 104m, BuyNumber = 2, OrderNumber = "", ReceiverName = "王五", WuLiName = "shunfeng", WuLiNum = "SF1001"
                });
                MallApp.LogIn("qiye01", "abc12345");
                var page = MallApp.Open(new CompanyReceiveList());

                var row = Assert.Single(((System.Collections.IEnumerable)MallApp.Find<ListView>(page, "list_shop").ItemsSource).Cast<VipCartModel>());
                // shopmoneny is price times count, here 104 × 2 giving ¥208.00; CnBuyNumber puts a
                // label before the count.
                Assert.Equal(("数码星茶叶 04号", "大包", "¥208.00", "数量：2"), (row.Name, row.SpecificationName, row.shopmoneny, row.CnBuyNumber));
                // The row is built from the list's template so that its unnamed logistics button
                // can be found by text.
                var cell = (ViewCell)MallApp.Find<ListView>(page, "list_shop").ItemTemplate.CreateContent();
                cell.BindingContext = row;
                MallApp.OnMain(Descendants<Button>(cell.View).Single(b => b.Text == "查看物流").SendClicked);
                var ems = Assert.IsType<com.norvirex.mall.Views.PersonalCenter.Order.EmsDatePage>(MallApp.Front);
                Assert.Equal(("shunfeng", "SF1001"), (ems.LogisticsCompanyCode, ems.ShipmentNumber));
            }
        }

        [Fact]
        public void HolidayGiftNotOpenedForMemberWhoIsNoCompanyCustomer()
        {
            using (var app = MallApp.Start())
            {
                // geren01 is never added to CompanyCustomers.
                app.AddMember("geren01", "abc12345", "13800000021");
                MallApp.LogIn("geren01", "abc12345");
                var list = MallApp.Open(new HolidayGiftsPage());
                // The overlay is the first StackLayout inside a gift's Grid; for this member it is
                // visible, and tapping it keeps the list in front and shows the Stack_UpData frame
                // with the refusal text.
                var overlay = MallApp.Find<StackLayout>(list, "Sctack_Context").Children.OfType<StackLayout>()
                    .SelectMany(s => s.Children.OfType<Grid>()).SelectMany(g => g.Children.OfType<StackLayout>()).First();
                Assert.True(overlay.IsVisible);
                MallApp.Tap(overlay);

                Assert.Same(list, MallApp.Front);
                Assert.True(MallApp.Find<Frame>(list, "Stack_UpData").IsVisible);
                Assert.Equal("您还不是集团客户，不能领取节日礼包", MallApp.Find<Label>(list, "lbl_text").Text);
            }
        }

        [Fact]
        public void HolidayGiftsListDetailsAndOrder()
        {
            using (var app = MallApp.Start())
            {
                CompanyMemberLoggedIn(app);
                var list = MallApp.Open(new HolidayGiftsPage());
                // All five gifts are shown to the company customer.
                Assert.Equal(5, GiftImages(list).Length);

                var detail = OpenGift(list, Tea);
                // The detail shows the product's web page, whose URL ends with the product guid.
                Assert.EndsWith("appProductDetail.aspx?id=" + Tea, ((UrlWebViewSource)MallApp.Find<WebView>(detail, "Web_Detil").Source).Url);
                // The click is sent directly rather than through OnMain, so RunUntilIdle follows
                // to let the app finish the order and its toast.
                MallApp.Find<Button>(detail, "Btn_True").SendClicked();
                HeadlessHost.RunUntilIdle();

                Assert.Contains("选择成功", HeadlessHost.Toasts);
                var order = app.Server.Store.HolidayOrders.Single();
                Assert.Equal(("qiye01", "中秋节", Tea), (order.MemLoginID, order.Holiday, order.ProductGuid));

                // The same package again: the page refuses it itself.
                MallApp.OnMain(ViewHelper.ClosePage);
                var again = OpenGift(list, Tea);
                var button = MallApp.Find<Button>(again, "Btn_True");
                Assert.Equal("您已选择此套餐", button.Text);
                Assert.False(button.IsEnabled);
            }
        }
    }
}
