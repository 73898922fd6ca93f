/*
 * Runs the app's catalogue, search, product-detail, cart, sharing, push-notification and
 * system-broadcast flows against the in-process server, and compares what pages show with the
 * server's store. Lists of products are shown two to a row, so expected row counts are computed as
 * (products + 1) / 2. Taps on products go through TapProduct, which binds a cell built from the
 * list's own template. Details pages are opened from the home list by product guid. Some tests add
 * products or members to the store before acting, and a few read static app state such as
 * ViewHelper pages and the local search history database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Headless;
using com.norvirex.mall;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms;
using Xunit;
using ServerProduct = MallServer.Product;

namespace MallTests
{
    public class CatalogueTests
    {
        static Label LabelWithText(Element root, string text)
        {
            // Returns null when no label matches, so callers can assert that text is absent as
            // well as find it.
            return MallApp.Descendants(root).OfType<Label>().FirstOrDefault(l => l.Text == text);
        }

        /// <summary>A tap on the left (0) or right (1) product of a two-product row.</summary>
        static void TapProduct(ListView list, Product row, int column)
        {
            // Builds the cell the list's template would produce and binds it to the row. The
            // tapped tile then carries that row's data, even if the list never rendered it.
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = row;
            // Each row's Grid holds the left product in column 0 and the right one in column 1.
            var tile = ((Grid)cell.View).Children.First(v => Grid.GetColumn(v) == column);
            MallApp.Tap(tile);
        }

        /// <summary>More products in a category on the server (test setup), each a copy of a seeded one with its own price.</summary>
        static List<ServerProduct> AddProducts(MallServer.Store store, string categoryCode, int count)
        {
            // Copies come from the first seeded product in the category. First throws if the
            // category has none.
            var model = store.Products.First(p => p.ProductCategoryCode == categoryCode);
            var added = new List<ServerProduct>();
            for (int i = 0; i < count; i++)
            {
                // Prices rise by 3 per copy: copy 0 sells at 10 and lists at 20, and copy 24 sells
                // at 82. Sale counts cycle, for example copy 8 gets (8 × 7) % 50 = 6. Each copy
                // gets new SKUs for the model's specification values, priced like the copy with a
                // stock of 5.
                var p = new ServerProduct
                {
                    Guid = Guid.NewGuid().ToString(),
                    Name = model.Name + " 加" + i,
                    ProductCategoryCode = categoryCode,
                    ShopPrice = 10 + i * 3,
                    MarketPrice = 20 + i * 3,
                    SmallImage = model.SmallImage,
                    OriginalImage = model.OriginalImage,
                    ShopID = model.ShopID,
                    ShopName = model.ShopName,
                    SaleNumber = (i * 7) % 50,
                    Specifications = model.Specifications,
                    Skus = model.Skus.Select(s => new MallServer.Sku { Guid = Guid.NewGuid().ToString(), Spec = s.Spec, Price = 10 + i * 3, Stock = 5 }).ToList()
                };
                store.Products.Add(p);
                added.Add(p);
            }
            return added;
        }


        /// <summary>Opens a product from the home list, as a tap on it does.</summary>
        static ProductDetailsPage OpenFromHome(string guid)
        {
            // The home view is reached through ViewHelper.mainview, so this works whatever page is
            // in front.
            var list = MallApp.Find<ListView>(com.norvirex.mall.Helpers.ViewHelper.mainview, "list_Data");
            var row = MallApp.Items<Product>(list).First(r => r.Guid.ToString() == guid || r.Guid1.ToString() == guid);
            // Column 0 is tapped when the guid is the row's left product, and column 1 when it is
            // the right one.
            TapProduct(list, row, row.Guid.ToString() == guid ? 0 : 1);
            return Assert.IsType<ProductDetailsPage>(MallApp.Front);
        }

        /// <summary>A seeded product on the home's first page with two specification groups and a sold-out combination.</summary>
        static ServerProduct TwoGroupProductOnHome(MallServer.Store store)
        {
            var home = MallApp.Items<Product>(MallApp.Find<ListView>(com.norvirex.mall.Helpers.ViewHelper.mainview, "list_Data"));
            // Both products of every home row are collected, so the chosen product is sure to be
            // reachable by OpenFromHome.
            var shown = home.SelectMany(r => new[] { r.Guid.ToString(), r.Guid1.ToString() }).ToList();
            // First throws if no shown product has two specification groups with at least one SKU
            // out of stock.
            return store.Products.First(p => shown.Contains(p.Guid) && p.Specifications.Count == 2 && p.Skus.Any(s => s.Stock == 0));
        }

        /// <summary>The chip of a specification value in the buy panel.</summary>
        static Label Chip(ProductDetailsPage page, string value)
        {
            // Chips are labels in the buy panel whose binding context is the Specification holding
            // that value.
            return MallApp.Descendants(MallApp.Find<StackLayout>(page, "Stack_Spec")).OfType<Label>()
                .First(l => l.BindingContext is Specification s && s.SpecValueName == value);
        }

        static void LogInAndGoHome(MallApp app)
        {
            app.AddMember("lisi", "abc12345", "13800000002");
            MallApp.LogIn("lisi", "abc12345");
            Assert.True(LoginClass.IsLogin);
            // Logging in leaves the personal centre in front. Popping to the root brings back the
            // home list that OpenFromHome reads.
            MallApp.OnMain(() => com.norvirex.mall.Helpers.ViewHelper.AppNavigationPage.PopToRootAsync());
        }

        [Fact]
        public void CategoryTabBrowsesToASortedPagedProductList()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                // 25 added products give the category more than one 20-product page, which the
                // paging steps below depend on.
                AddProducts(store, "001001001", 25);
                var nuts = store.Products.Where(p => p.ProductCategoryCode == "001001001").ToList();

                MallApp.Tap(MallApp.Find<View>(MallApp.Home(), "btn_Footer_cate"));
                var catePage = Assert.IsType<CategoryPage>(MallApp.Front);
                // The first top category is chosen: its sub-categories are tiles carrying their codes.
                var tile = MallApp.Descendants(MallApp.Find<StackLayout>(catePage, "Stack_contents")).OfType<View>()
                    .First(v => v.ClassId == "001001001" && v.GestureRecognizers.Count > 0);
                MallApp.Tap(tile);

                var listPage = Assert.IsType<CategoryListPage>(MallApp.Front);
                var list = MallApp.Find<ListView>(listPage, "list_Data");
                // Newest first, 20 a page, two to a row.
                var rows = MallApp.Items<Product>(list);
                // The first page holds 20 products, which makes 10 rows of two.
                Assert.Equal(10, rows.Count);
                // Newest first: the last product in the store's list is the most recently added
                // copy.
                Assert.Equal(nuts.Last().Name, rows[0].Name);

                // Price, high to low.
                MallApp.OnMain(() => MallApp.Find<Button>(listPage, "btn_shopprice").SendClicked());
                rows = MallApp.Items<Product>(list);
                var byPrice = nuts.OrderByDescending(p => p.ShopPrice).ToList();
                Assert.Equal(byPrice[0].Name, rows[0].Name);
                // Sorted by price, the first row pairs the two dearest products, left then right.
                Assert.Equal(byPrice[1].Name, rows[0].Name1);
                Assert.Equal(byPrice[0].ShopPrice, rows[0].ShopPrice);

                // Scrolling near the end loads the next page, then the server has no more.
                MallApp.ShowRow(list, rows[rows.Count - 3]);
                rows = MallApp.Items<Product>(list);
                // All products are now loaded. For example, 27 products would give (27 + 1) / 2 =
                // 14 rows, the last holding one product, which is why the cheapest product's name
                // is read with Name1 ?? Name.
                Assert.Equal((nuts.Count + 1) / 2, rows.Count);
                Assert.Equal(byPrice.Last().Name, rows.Last().Name1 ?? rows.Last().Name);
                // A second scroll finds no more products on the server. The row count stays the
                // same and the no-more image shows.
                MallApp.ShowRow(list, rows[rows.Count - 3]);
                Assert.Equal((nuts.Count + 1) / 2, MallApp.Items<Product>(list).Count);
                Assert.True(MallApp.Find<Image>(listPage, "img_Noshop").IsVisible);

                // A product of the list opens its details.
                TapProduct(list, rows[0], 1);
                var details = Assert.IsType<ProductDetailsPage>(MallApp.Front);
                Assert.Equal(byPrice[1].Name, MallApp.Find<Label>(details, "lbl_ProductName").Text);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void SearchByKeywordKeepsListsAndClearsTheHistory()
        {
            using (var app = MallApp.Start())
            {
                MallApp.Tap(MallApp.Find<View>(MallApp.Home(), "btn_Footer_cate"));
                // The search bar is the parent of the label that shows the placeholder text.
                var searchBar = (View)LabelWithText(MallApp.Front, "搜索商品").Parent;
                MallApp.Tap(searchBar);
                var search = Assert.IsType<SeaRelustPage>(MallApp.Front);
                var entry = MallApp.Find<Entry>(search, "sear");

                // An empty keyword searches nothing: the history stays in front.
                MallApp.OnMain(() => entry.SendCompleted());
                // Completing an empty entry leaves the results hidden and the history in front.
                Assert.False(MallApp.Find<StackLayout>(search, "Stack_Content").IsVisible);

                MallApp.OnMain(() => entry.Text = "坚果");
                MallApp.OnMain(() => entry.SendCompleted());
                var rows = MallApp.Items<Product>(MallApp.Find<ListView>(search, "list_Data"));
                var expected = MallServer.Catalogue.Search(app.Server.Store, "坚果").ToList();
                // Search results come back two to a row, and each result name contains the
                // keyword.
                Assert.Equal((expected.Count + 1) / 2, rows.Count);
                Assert.All(rows, r => Assert.Contains("坚果", r.Name));
                // The keyword has been saved in the app's local history database.
                Assert.Contains(App.Database.GetItemsAsync().Result, h => h.SeaName == "坚果");
                TapProduct(MallApp.Find<ListView>(search, "list_Data"), rows[0], 0);
                Assert.Equal(rows[0].Name, MallApp.Find<Label>(Assert.IsType<ProductDetailsPage>(MallApp.Front), "lbl_ProductName").Text);
                MallApp.Tap(MallApp.Find<View>(MallApp.Front, "img_Close"));

                // The next visit lists the search as a chip; a tap on it searches again; 清除 empties the history.
                MallApp.Tap(MallApp.Find<View>(search, "img_Close"));
                MallApp.Tap(searchBar);
                var again = Assert.IsType<SeaRelustPage>(MallApp.Front);
                Assert.NotSame(search, again);
                // History chips show their keyword padded with a space on each side.
                var chip = LabelWithText(MallApp.Find<StackLayout>(again, "Stack_History"), " 坚果 ");
                Assert.NotNull(chip);
                MallApp.Tap(chip);
                Assert.Equal(rows.Count, MallApp.Items<Product>(MallApp.Find<ListView>(again, "list_Data")).Count);
                // A search made on this visit is cleared with the others.
                MallApp.OnMain(() => MallApp.Find<Entry>(again, "sear").Text = "咖啡");
                MallApp.OnMain(() => MallApp.Find<Entry>(again, "sear").SendCompleted());
                // The clear control empties the whole history, including the search made on this
                // visit.
                MallApp.Tap(MallApp.Find<View>(again, "lbl_CloseHistory"));
                Assert.Empty(App.Database.GetItemsAsync().Result);
                Assert.False(MallApp.Find<StackLayout>(again, "Stack_History").IsVisible);
                MallApp.Tap(MallApp.Find<View>(again, "img_Close"));
                MallApp.Tap(searchBar);
                var history = MallApp.Find<StackLayout>(Assert.IsType<SeaRelustPage>(MallApp.Front), "Stack_History");
                // After clearing, a new search page shows neither keyword.
                Assert.Null(LabelWithText(history, " 咖啡 "));
                Assert.Null(LabelWithText(history, " 坚果 "));
            }
        }
        [Fact]
        public void ChosenSpecificationsShowTheirStockAndGoIntoTheCart()
        {
            using (var app = MallApp.Start())
            {
                LogInAndGoHome(app);
                var store = app.Server.Store;
                var product = TwoGroupProductOnHome(store);
                var page = OpenFromHome(product.Guid);
                Assert.Equal(product.Name, MallApp.Find<Label>(page, "lbl_ProductName").Text);
                // Before any choice the page shows the product's total stock.
                Assert.Equal("库存" + product.Stock + "件", MallApp.Find<Label>(page, "lbl_Stock").Text);

                MallApp.OnMain(() => MallApp.ButtonWithText(page, "加入购物车").SendClicked());
                Assert.True(MallApp.Find<StackLayout>(page, "Stack_Buy").IsVisible);

                // Choosing a first value greys the second values that are sold out with it.
                var soldOut = product.Skus.First(s => s.Stock == 0).Spec.Split(',');
                MallApp.Tap(Chip(page, soldOut[0]));
                // A first value greys (#ccc) every second value whose combination with it has no
                // stock, and leaves the other second values in their normal color.
                Assert.Equal(Color.FromHex("#ccc"), Chip(page, soldOut[1]).TextColor);
                var other = product.Specifications[1].Values.First(v => v != soldOut[1]);
                Assert.NotEqual(Color.FromHex("#ccc"), Chip(page, other).TextColor);

                // The full choice shows that combination's price and stock.
                MallApp.Tap(Chip(page, other));
                // The chosen SKU's Spec is the two values joined by a comma, first group first.
                var sku = product.Skus.First(s => s.Spec == soldOut[0] + "," + other);
                Assert.Equal("库存" + sku.Stock + "件", MallApp.Find<Label>(page, "lbl_Stock").Text);
                Assert.Equal("¥" + sku.Price.ToString("0.00"), MallApp.Find<Label>(page, "lbl_Price").Text);

                // An amount far beyond any stock is refused with the out-of-stock toast.
                MallApp.OnMain(() => MallApp.Find<Entry>(page, "ety_number").Text = "99999999999");
                MallApp.OnMain(() => MallApp.Find<Button>(page, "btn_Submit").SendClicked());
                Assert.Equal("亲，超出库存咯", MallApp.LastToast());
                MallApp.OnMain(() => MallApp.Find<Entry>(page, "ety_number").Text = "1");
                MallApp.Tap(MallApp.Find<View>(page, "img_addnumber"));
                // The plus control adds one to the amount, so 1 becomes 2.
                Assert.Equal("2", MallApp.Find<Entry>(page, "ety_number").Text);
                MallApp.OnMain(() => MallApp.Find<Button>(page, "btn_Submit").SendClicked());
                Assert.Contains("加入购物车成功！", HeadlessHost.Toasts);
                var line = Assert.Single(store.Cart);
                Assert.Equal("lisi", line.MemLoginID);
                Assert.Equal(sku.Guid, line.SkuGuid);
                // The cart line stores the SKU's guid and the amount of 2 for the logged-in
                // member.
                Assert.Equal(2, line.BuyNumber);
            }
        }

        [Fact]
        public void DetailsShowTheTaxTheComparisonAndWhatCannotBeBought()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                // The first product with a tax value set, so the tax label has something to show.
                var taxed = store.Products.First(p => p.SuiFei != "");
                var page = OpenFromHome(taxed.Guid);
                Assert.True(MallApp.Find<Label>(page, "lbl_SuiFei").IsVisible);
                Assert.Equal("税费¥" + taxed.SuiFei, MallApp.Find<Label>(page, "lbl_SuiFei").Text);
                Assert.True(MallApp.Find<View>(page, "Grid_buy").IsVisible);
                // 比价 opens the product on the comparison site by its number.
                MallApp.Tap(MallApp.Find<View>(page, "Font_VS"));
                var compare = Assert.IsType<ActivityPage>(MallApp.Front);
                // The comparison page loads the external product page built from the product's
                // number.
                Assert.Equal("https://detail.tmall.com/item.htm?id=" + taxed.ProductNum, ((UrlWebViewSource)MallApp.Find<WebView>(compare, "Web_view").Source).Url);

                // Off sale, or sold by a closed shop: the buy bar gives way to a notice.
                foreach (var removed in new[] { store.Products.First(p => p.IsSell == 0), store.Products.First(p => store.ClosedShops.Contains(p.ShopID)) })
                {
                    page = OpenFromHome(removed.Guid);
                    Assert.False(MallApp.Find<View>(page, "Grid_buy").IsVisible);
                    Assert.Equal("商品已下架", MallApp.Find<Button>(page, "btn_Dali").Text);
                }
            }
        }

        [Fact]
        public void ABrandOpensItsShop()
        {
            using (var app = MallApp.Start())
            {
                MallApp.Tap(MallApp.Find<View>(MallApp.Home(), "btn_Footer_cate"));
                var catePage = Assert.IsType<CategoryPage>(MallApp.Front);
                var levels = MallApp.Find<ListView>(catePage, "listview_btn");
                // Selecting the brand level puts brand logos in Stack_Header. Single throws unless
                // exactly one level has that name.
                MallApp.OnMain(() => levels.SelectedItem = MallApp.Items<ProductCatagory>(levels).Single(c => c.Name == "品牌"));
                var brand = app.Server.Store.Brands.First(b => b.WebSite != "");
                var logo = MallApp.Descendants(MallApp.Find<StackLayout>(catePage, "Stack_Header")).OfType<Image>().Single(i => ((Brand)i.BindingContext).Name == brand.Name);
                MallApp.Tap(logo);
                var shop = Assert.IsType<com.norvirex.mall.Views.Shop.ShopDetailsPage>(MallApp.Front);
                // The brand's WebSite value is used as the shop ID the shop page opens with.
                Assert.Equal(brand.WebSite, shop.StoreID);
                var rows = MallApp.Items<Product>(MallApp.Find<ListView>(shop, "list_Data"));
                // The shop lists every product of that shop, two to a row.
                Assert.Equal((app.Server.Store.Products.Count(p => p.ShopID == brand.WebSite) + 1) / 2, rows.Count);
            }
        }

        [Fact]
        public void TheLuxuryHallShowsEachSectionsProductsAndBrands()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                var nav = MallApp.Find<Grid>(com.norvirex.mall.Helpers.ViewHelper.mainview, "Grid_Navigation");
                // The navigation tile is chosen by the Active value of its ADimg binding.
                MallApp.Tap(nav.Children.OfType<StackLayout>().Single(s => ((ADimg)s.BindingContext).Active == "奢侈品"));
                var hall = Assert.IsType<com.norvirex.mall.Views.RareFlashlights.LuxuryView>(MallApp.Front);
                // The first entry of ad group "50" names the section, and its text is also the
                // search keyword for the section's cards.
                var section = store.Ads["50"][0]["bewrite"];
                Assert.Equal(section, MallApp.Find<Label>(hall, "lbl_1").Text);
                var cards = MallApp.Find<StackLayout>(hall, "Stack_Shop1").Children.Select(c => ((Product)c.BindingContext).Name);
                // Cards are compared as sorted name lists, so the order in which they are shown
                // does not matter.
                Assert.Equal(MallServer.Catalogue.Search(store, section).Select(p => p.Name).OrderBy(n => n), cards.OrderBy(n => n));
                var logos = MallApp.Find<Grid>(hall, "Grid_Brand1").Children.OfType<Image>().ToList();
                // The section shows four brand logos.
                Assert.Equal(4, logos.Count);

                // A brand opens a list of its products.
                MallApp.Tap(logos[0]);
                var list = Assert.IsType<com.norvirex.mall.Views.RareFlashlights.LuxuryListPage>(MallApp.Front);
                var rows = MallApp.Items<Product>(MallApp.Find<ListView>(list, "list_Data"));
                // Each logo's AutomationId is the keyword its list is searched by.
                Assert.Equal((MallServer.Catalogue.Search(store, logos[0].AutomationId).Count() + 1) / 2, rows.Count);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void AGuestIsSentToLogInAndAMemberMustChooseEveryGroup()
        {
            using (var app = MallApp.Start())
            {
                var store = app.Server.Store;
                var product = TwoGroupProductOnHome(store);
                var page = OpenFromHome(product.Guid);
                MallApp.OnMain(() => MallApp.ButtonWithText(page, "加入购物车").SendClicked());
                MallApp.OnMain(() => MallApp.Find<Button>(page, "btn_Submit").SendClicked());
                var login = Assert.IsType<LoginPage>(MallApp.Front);
                // The details page sent the guest to log in and was stored as the page to return
                // to.
                Assert.Same(page, login.JumpPage);

                // Logged in, with one group left unchosen, nothing is stored.
                app.AddMember("wangwu", "abc12345", "13800000003");
                MallApp.OnMain(() =>
                {
                    MallApp.Find<Entry>(login, "ety_Account").Text = "wangwu";
                    MallApp.Find<Entry>(login, "ety_Password").Text = "abc12345";
                });
                MallApp.Tap(MallApp.Find<View>(login, "Btn_login"));
                // After logging in, the app returns to the details page instead of the personal
                // centre.
                Assert.Same(page, MallApp.Front);
                MallApp.OnMain(() => MallApp.ButtonWithText(page, "加入购物车").SendClicked());
                MallApp.Tap(Chip(page, product.Specifications[0].Values[0]));
                MallApp.OnMain(() => MallApp.Find<Button>(page, "btn_Submit").SendClicked());
                // With one group still unchosen, submit only toasts and the cart stays empty.
                Assert.Contains("亲，你还有规格没选哦", HeadlessHost.Toasts);
                Assert.Empty(store.Cart);
            }
        }

        [Fact]
        public void AMemberCollectsAProductAndTakesItBack()
        {
            using (var app = MallApp.Start())
            {
                LogInAndGoHome(app);
                var store = app.Server.Store;
                var product = TwoGroupProductOnHome(store);
                var page = OpenFromHome(product.Guid);
                var collect = MallApp.Find<View>(page, "Stack_Collect");

                MallApp.Tap(collect);
                // A tap stores a collect record for the member and product and relabels the
                // control.
                Assert.Equal("已收藏", MallApp.Find<Label>(page, "lbl_Collect").Text);
                var kept = Assert.Single(store.Collects);
                Assert.Equal(product.Guid, kept.ProductGuid);
                Assert.Equal("lisi", kept.MemLoginID);

                // Opened again, the page knows it is collected; a tap takes it back.
                MallApp.Tap(MallApp.Find<View>(page, "img_Close"));
                page = OpenFromHome(product.Guid);
                // A newly opened page asks the server, so the label already shows the product as
                // collected.
                Assert.Equal("已收藏", MallApp.Find<Label>(page, "lbl_Collect").Text);
                MallApp.Tap(MallApp.Find<View>(page, "Stack_Collect"));
                Assert.Equal("收藏", MallApp.Find<Label>(page, "lbl_Collect").Text);
                Assert.Empty(store.Collects);
            }
        }

        [Fact]
        public void SharingAProductReachesWeChatAndQQ()
        {
            using (var app = MallApp.Start())
            {
                var product = TwoGroupProductOnHome(app.Server.Store);
                var page = OpenFromHome(product.Guid);
                // 分享 slides the panel in (an animation); its buttons share.
                MallApp.Tap(MallApp.Find<View>(page, "lbl_fengxian"));

                int sent = Com.Tencent.MM.Sdk.Openapi.WXStandIn.Requests.Count;
                MallApp.Tap(MallApp.Find<View>(page, "Stack_WXF"));
                var wx = (Com.Tencent.MM.Sdk.Modelmsg.SendMessageToWX.Req)Com.Tencent.MM.Sdk.Openapi.WXStandIn.Requests.Skip(sent).Single();
                // Friends sharing targets the chat session scene, not the timeline.
                Assert.Equal(Com.Tencent.MM.Sdk.Modelmsg.SendMessageToWX.Req.WXSceneSession, wx.Scene);
                var web = (Com.Tencent.MM.Sdk.Modelmsg.WXWebpageObject)wx.Message.MyMediaObject;
                // The shared address ends with the product guid and an empty CommendPeople value.
                // No one is logged in during this test.
                Assert.EndsWith("ProductDetail.aspx?id=" + product.Guid + "&CommendPeople=", web.WebpageUrl);
                Assert.Equal(product.Name, wx.Message.Description);

                int shared = Com.Tencent.Tauth.Tencent.Shares.Count;
                MallApp.Tap(MallApp.Find<View>(page, "Stack_HY"));
                var qq = Com.Tencent.Tauth.Tencent.Shares.Skip(shared).Single();
                // QQ receives the same address under the targetUrl key of the share bundle.
                Assert.EndsWith("ProductDetail.aspx?id=" + product.Guid + "&CommendPeople=", qq.GetString("targetUrl"));
                Assert.Empty(HeadlessHost.Crashes);
            }
        }
        [Fact]
        public void TheOverseasImageListShowsTheServersEntriesAndOpensTheirSearch()
        {
            using (var app = MallApp.Start())
            {
                MallApp.Tap(MallApp.Find<View>(com.norvirex.mall.Helpers.ViewHelper.mainview, "lbl_genduo"));
                var page = Assert.IsType<com.norvirex.mall.Views.ImagePage.ImagePageList>(MallApp.Front);
                Assert.Equal("海外直邮", MallApp.Find<Label>(page, "lbl_Title").Text);
                // Ad group "60" lists the page's images, one per entry. Their sources end with the
                // entry's Value under /images/.
                var ads = app.Server.Store.Ads["60"];
                var images = MallApp.Descendants(MallApp.Find<StackLayout>(page, "stack_image")).OfType<Image>().ToList();
                Assert.Equal(ads.Count, images.Count);
                Assert.EndsWith("/images/" + ads[0]["Value"], ((UriImageSource)images[0].Source).Uri.ToString());

                // An entry with a key opens the search for it.
                var entry = MallApp.Descendants(page).OfType<StackLayout>().First(l => l.BindingContext is ADimg ad && ad.key == ads[0]["key"] && l.GestureRecognizers.Count > 0);
                MallApp.Tap(entry);
                var list = Assert.IsType<CategoryListPage>(MallApp.Front);
                var rows = MallApp.Items<Product>(MallApp.Find<ListView>(list, "list_Data"));
                Assert.NotEmpty(rows);
                // Every listed product contains the entry's key in its name.
                Assert.All(rows, r => Assert.Contains(ads[0]["key"], r.Name));
            }
        }

        [Fact]
        public void AScannedCodeIsShownOnTheScanResultPage()
        {
            using (var app = MallApp.Start())
            {
                var scanner = DependencyService.Get<com.norvirex.mall.Services.IScanner>();
                // Backing out of the scanner gives no text.
                Assert.Equal("", scanner.Scan().Result);

                // PresentNext queues the text, and the next Scan dequeues it as a QR code result.
                ZXing.Mobile.MobileBarcodeScanner.PresentNext("会员卡 8866");
                var text = scanner.Scan().Result;
                Assert.Equal("会员卡 8866", text);
                // Nothing in the app opens this page yet (see the report): opened as its caller would.
                MallApp.OnMain(() => com.norvirex.mall.Helpers.ViewHelper.OpenPage(new ScanResultPage { Result = text }));
                var page = Assert.IsType<ScanResultPage>(MallApp.Front);
                Assert.Equal("已扫描的内容是：会员卡 8866", MallApp.Find<Label>(page, "lbl_ScannResult").Text);
                // The text is not treated as an address, so the web view stays hidden.
                Assert.False(MallApp.Find<WebView>(page, "Web_ScanUrl").IsVisible);
            }
        }

        /// <summary>JPush's server pushes a notification with these extras and the person opens it.</summary>
        static void OpenNotification(string type, string value)
        {
            // Extras carry the message type and value that the app's open handler routes on.
            CN.Jpush.Android.Api.JPushServer.OpenNotification("好物购", "新消息", new Dictionary<string, string> { { "MsgType", type }, { "MsgValue", value } });
            // Opening a notification is handled asynchronously, so the host runs until idle before
            // the test reads the page in front.
            HeadlessHost.RunUntilIdle();
        }

        static IReadOnlyList<Page> Stack()
        {
            // The cast assumes the application's main page is a NavigationPage. Any other page
            // type throws here.
            return ((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack;
        }

        [Fact]
        public void APushedProductOpensItsDetailsOverTheHome()
        {
            using (var app = MallApp.Start())
            {
                var product = app.Server.Store.Products[5];
                OpenNotification("productguid", product.Guid);
                var page = Assert.IsType<ProductDetailsPage>(MallApp.Front);
                Assert.Equal(product.Name, MallApp.Find<Label>(page, "lbl_ProductName").Text);
                Assert.IsType<MainPage>(Stack()[0]);
                // The details page is pushed over the home page only, giving exactly two pages on
                // the stack.
                Assert.Equal(2, Stack().Count);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Theory]
        [InlineData("key", "面霜", typeof(CategoryListPage))]
        [InlineData("code", "002001", typeof(CategoryListPage))]
        [InlineData("shopid", "shop3", typeof(com.norvirex.mall.Views.Shop.ShopDetailsPage))]
        [InlineData("oid", "日本,5", typeof(CategoryListPage))]
        [InlineData("url", "http://127.0.0.1/notice.aspx", typeof(ActivityPage))]
        [InlineData("free", "", typeof(FreeNaPage))]
        [InlineData("vipproduct", "", typeof(VipListPage))]
        [InlineData("vipexplain", "", typeof(LoginPage))]
        public void EachPushKindOpensItsPageOverTheHome(string type, string value, Type expected)
        {
            using (var app = MallApp.Start())
            {
                OpenNotification(type, value);
                Assert.IsType(expected, MallApp.Front);
                Assert.IsType<MainPage>(Stack()[0]);
                Assert.Equal(2, Stack().Count);
                // List-opening kinds are checked against the server's own query for the same
                // value.
                if (type == "key" || type == "code" || type == "shopid" || type == "oid")
                {
                    var store = app.Server.Store;
                    // "key" searches by name, "code" by category, "shopid" by shop, and "oid" by
                    // country. For "oid" only the country 日本 is checked.
                    var expectedProducts = type == "key" ? MallServer.Catalogue.Search(store, value)
                        : type == "code" ? MallServer.Catalogue.InCategory(store, value)
                        : type == "oid" ? store.Products.Where(p => p.Country == "日本")
                        : store.Products.Where(p => p.ShopID == value);
                    var rows = MallApp.Items<Product>(MallApp.Find<ListView>(MallApp.Front, "list_Data"));
                    Assert.Equal((expectedProducts.Count() + 1) / 2, rows.Count);
                }
                if (type == "url")
                {
                    // A "url" push opens the web page at exactly the pushed address.
                    Assert.Equal(value, ((UrlWebViewSource)MallApp.Find<WebView>(MallApp.Front, "Web_view").Source).Url);
                }
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void TheBootBroadcastReachesTheBootReceiver()
        {
            using (var app = MallApp.Start())
            {
                // The system's broadcast once the phone has started: the app starts again from its launcher.
                var running = HeadlessHost.TopActivity;
                // The broadcast is sent on the main thread so the receiver runs as the system
                // would run it.
                MallApp.OnMain(() => HeadlessHost.Application.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionBootCompleted)));
                Assert.Equal("接收到开机广播", MallApp.LastToast());
                Assert.NotSame(running, HeadlessHost.TopActivity);
                // The receiver starts the launcher activity anew, so a different MainActivity
                // instance is now on top.
                Assert.IsType<com.norvirex.mall.Droid.MainActivity>(HeadlessHost.TopActivity);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void TheMainPageActivityOpensTheHome()
        {
            using (var app = MallApp.Start())
            {
                // The activity class is loaded by name from the app assembly and started with an
                // explicit intent.
                MallApp.OnMain(() => HeadlessHost.Application.StartActivity(new Android.Content.Intent(HeadlessHost.Application, typeof(com.norvirex.mall.Droid.MainActivity).Assembly.GetType("com.norvirex.mall.Droid.PageActivity.MainPageActivity"))));
                Assert.IsType<MainPage>(MallApp.Front);
                // The activity replaces the stack with the home page alone.
                Assert.Single(Stack());
            }
        }
        [Fact]
        public void TheSavedPosterIsWrittenToThePhotos()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("lisi", "abc12345", "13800000002");
                // The member is made an agent before logging in, so the centre offers the posters
                // entry.
                app.Server.Store.MakeAgent("lisi", 1);
                MallApp.LogIn("lisi", "abc12345");
                MallApp.Tap(MallApp.Find<View>(com.norvirex.mall.Helpers.ViewHelper.CenterPage, "Stack_QZQ"));
                var posters = Assert.IsType<com.norvirex.mall.Views.Profit.BillImagePage>(MallApp.Front);
                MallApp.Tap(MallApp.Descendants(posters).OfType<Image>().First(i => i.Source is UriImageSource u && u.Uri.ToString().EndsWith("img_vip03.jpg")));
                var page = Assert.IsType<ActivityPage>(MallApp.Front);

                var photos = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath;
                // Files already in the photo folder are listed first, so the one this save writes
                // can be told apart.
                var before = System.IO.Directory.GetFiles(photos, "Vip*.jpg");
                var copy = System.IO.Path.Combine(HeadlessHost.Application.FilesDir.Path, "downloaded.png");
                // An earlier copy is deleted first, so the comparison at the end reads a file this
                // save wrote.
                System.IO.File.Delete(copy);
                MallApp.OnMain(() => MallApp.ButtonWithText(page, "保存图片").SendClicked());
                // Saving downloads the image in the background. The test waits up to 10 seconds
                // for the success toast.
                Assert.True(HeadlessHost.RunUntil(() => HeadlessHost.Toasts.Contains("保存成功"), TimeSpan.FromSeconds(10)));
                var saved = Assert.Single(System.IO.Directory.GetFiles(photos, "Vip*.jpg").Except(before));
                // The poster the server made for this member.
                var served = new System.Net.Http.HttpClient().GetByteArrayAsync(app.Server.Url + "images/jiemi_lisi.png").Result;
                // The saved photo must be byte-for-byte the poster the server serves for this
                // member.
                Assert.Equal(served, System.IO.File.ReadAllBytes(saved));
                // Its copy in the Personal folder is in the app's own files.
                Assert.Equal(served, System.IO.File.ReadAllBytes(copy));
            }
        }
    }
}
