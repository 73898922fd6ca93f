// The mall server's stand-in: the red-envelope paths (balance, cart, orders).
using System.Text.Json.Nodes;

namespace MallServer
{
    /// <summary>The paths of the app's Hongbao pages: the red-envelope balance, cart and orders.</summary>
    public static class RoutesHongbao
    {
        private static IResult Result(string code, params (string, object)[] more)
        {
            Dictionary<string, object> reply = new Dictionary<string, object> { { "result", code } };
            foreach ((string key, object value) in more)
            {
                reply[key] = value;
            }
            return Req.Json(reply);
        }

        private static string Text(JsonNode node, string name)
        {
            JsonNode value = node == null ? null : node[name];
            return value == null ? "" : value.ToString().Trim();
        }

        private static decimal Money(JsonNode node, string name)
        {
            decimal value;
            return decimal.TryParse(Text(node, name), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0m;
        }

        /// <summary>Whether the entry's first line is priced at its specification's member price.</summary>
        private static bool SentMemberPrice(Store store, JsonNode entry)
        {
            JsonNode line = (entry["ProductList"] as JsonArray)?.FirstOrDefault();
            Product p = store.FindProduct(Text(line, "ProductGuid"));
            Sku sku = p == null ? null : Specs.Find(p, Text(line, "SpecificationValue"));
            return sku != null && Money(line, "BuyPrice") == store.MemberPrice(p, sku.Price);
        }

        /// <summary>A red-envelope cart line as the app's HongBaoCart model reads it.</summary>
        private static Dictionary<string, object> CartJson(HttpContext ctx, Store store, CartItem c)
        {
            Product p = store.FindProduct(c.ProductGuid);
            Sku sku = p == null ? null : p.Skus.FirstOrDefault(s => s.Guid == c.SkuGuid);
            decimal price = sku == null ? 0m : sku.Price;
            return new Dictionary<string, object>
            {
                { "Guid", c.Guid },
                { "ProductGuid", c.ProductGuid },
                { "Name", p == null ? "" : p.Name },
                { "OriginalImage", ctx.Image(p == null ? "" : p.OriginalImage) },
                { "SpecificationName", Specs.Describe(sku) },
                { "SpecificationValue", c.Detail ?? "" },
                { "ShopMemloginid", p == null ? "" : p.ShopID },
                { "ShopPrice", price },
                { "BuyPrice", price },
                { "FavourableHongBao", store.HongbaoFor(p, price) },
                { "RepertoryCount", sku == null ? 0 : sku.Stock },
                { "BuyNumber", c.BuyNumber }
            };
        }

        /// <summary>
        /// Makes the red-envelope orders (one per shop entry) with the store's prices, shipping, voucher and stock, and takes
        /// their lines out of the cart they came from; each takes the red envelope it asks for, at most the red envelope
        /// each item may use at its specification's price, from the member's balance. Null and a reason when a line cannot
        /// be bought or the red envelope asked for is more than the balance; then nothing is changed. Buying at
        /// once (buyNow), the product page prices a store member's line at the member price and the red-envelope page at
        /// the specification's price: a store member pays the member price when the page sent it.
        /// </summary>
        private static List<Order> PlaceOrders(Store store, List<(JsonNode, decimal)> entries, bool buyNow, List<CartItem> cart, out string reason)
        {
            reason = "";
            List<Order> orders = new List<Order>();
            Dictionary<Sku, int> wanted = new Dictionary<Sku, int>();
            Dictionary<Order, decimal> used = new Dictionary<Order, decimal>();
            HongbaoAccount account = null;
            foreach ((JsonNode entry, decimal hongbao) in entries)
            {
                account = store.HongbaoOf(Text(entry, "MemLoginID"));
                if (account == null)
                {
                    reason = "会员不存在";
                    return null;
                }
                Order order = RoutesOrder.MakeOrder(store, entry, account.MemLoginID, orders, wanted, buyNow && store.IsVip(account.MemLoginID) && SentMemberPrice(store, entry), out reason);
                if (order == null)
                {
                    return null;
                }
                decimal most = order.Lines.Sum(l => store.HongbaoFor(store.FindProduct(l.ProductGuid), store.FindSku(l.SkuGuid).Item2.Price) * l.BuyNumber);
                used[order] = Math.Min(Math.Max(hongbao, 0m), most);
                order.DownMoney = store.DownMoney(order.ShopID, order.ProductPrice);
                order.ShouldPayPrice = Math.Max(0, order.ProductPrice + order.DispatchPrice + order.InvoiceTax - order.VoucherMoney - order.DownMoney - used[order]);
                orders.Add(order);
            }
            if (orders.Count == 0)
            {
                reason = "没有订单";
                return null;
            }
            if (used.Values.Sum() > account.Surplus)
            {
                reason = "红包余额不足";
                return null;
            }
            foreach (Order order in orders)
            {
                foreach (OrderLine line in order.Lines)
                {
                    Product p = store.FindProduct(line.ProductGuid);
                    p.Skus.First(s => s.Guid == line.SkuGuid).Stock -= line.BuyNumber;
                    p.SaleNumber += line.BuyNumber;
                    cart.RemoveAll(c => c.MemLoginID == order.MemLoginID && c.SkuGuid == line.SkuGuid);
                }
                foreach (Voucher v in store.Vouchers.Where(v => v.Guid == order.VoucherGuid || v.Guid == order.FreeFreightGuid))
                {
                    v.Used = true;
                }
                account.Surplus -= used[order];
                store.HongbaoOrders[order.Guid] = used[order];
                store.Orders.Add(order);
                Console.WriteLine("Red-envelope order " + order.OrderNumber + " for " + order.MemLoginID + ": " + Req.Money(order.ShouldPayPrice) + " after red envelope " + Req.Money(used[order]));
            }
            return orders;
        }

        /// <summary>The member's account when it has red envelope to withdraw; else null and the refusal: "500" an unknown member, "400" nothing to withdraw.</summary>
        private static IResult Withdrawable(HttpContext ctx, Store store, out HongbaoAccount account)
        {
            account = store.HongbaoOf(ctx.Get("memloginid"));
            if (account == null)
            {
                return Result("500", ("Message", "请先登录"));
            }
            return account.Surplus <= 0 ? Result("400", ("Message", "没有可提现的红包")) : null;
        }

        private static JsonNode Parse(string text)
        {
            try
            {
                return JsonNode.Parse(text);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void Map(WebApplication app)
        {
            // The red-envelope balance: {"result":"200","Data":"{\"Surplus\":..,\"Cmoney\":..,\"HongBaoPwd\":..}"}.
            app.MapGet("/GetHongBaoByMemloginID", (HttpContext ctx, Store store) =>
            {
                HongbaoAccount account = store.HongbaoOf(ctx.Get("memloginid"));
                if (account == null)
                {
                    return Result("404", ("Message", "请先登录"));
                }
                string data = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object>
                {
                    { "Surplus", account.Surplus },
                    { "Cmoney", account.Cmoney },
                    { "HongBaoPwd", account.HongBaoPwd }
                }, Server.JsonOptions);
                return Result("200", ("Data", data));
            });

            // Where the member stands with withdrawing: "201" and a Message while a withdrawal is under way, "400" nothing
            // left (spend it on goods), "202" a share comes before withdrawing, "200" shared (it can be withdrawn), "500" and
            // a Message for an unknown member.
            app.MapGet("/GetHongBaoShareByMemloginid0511", (HttpContext ctx, Store store) =>
            {
                HongbaoAccount account = store.HongbaoOf(ctx.Get("memloginid"));
                if (account == null)
                {
                    return Result("500", ("Message", "请先登录"));
                }
                if (account.Withdrawing > 0)
                {
                    return Result("201", ("Message", "红包提现 ¥" + Req.Money(account.Withdrawing) + " 正在处理中"));
                }
                return Result(account.Surplus <= 0 ? "400" : account.Shared ? "200" : "202", ("Message", ""));
            });

            // ?memloginid: the share to Moments that comes before withdrawing: "200" and a Message recorded; "400" nothing to
            // withdraw, "500" an unknown member, each with a Message.
            app.MapGet("/AddHongBaoShare", (HttpContext ctx, Store store) =>
            {
                HongbaoAccount account;
                IResult refused = Withdrawable(ctx, store, out account);
                if (refused != null)
                {
                    return refused;
                }
                account.Shared = true;
                return Result("200", ("Message", "分享成功，现在可以提现了"));
            });

            // ?memloginid: withdraws the red-envelope balance: "200" and a Message naming the amount, now a withdrawal under
            // way; "202" no share yet, "400" nothing to withdraw, "500" an unknown member, each with a Message.
            app.MapGet("/AddHongBaoCash", (HttpContext ctx, Store store) =>
            {
                HongbaoAccount account;
                IResult refused = Withdrawable(ctx, store, out account);
                if (refused != null)
                {
                    return refused;
                }
                if (!account.Shared)
                {
                    return Result("202", ("Message", "请分享到朋友圈后再提现"));
                }
                decimal money = account.Surplus;
                account.Withdrawing += money;
                account.Surplus = 0;
                account.Shared = false;
                return Result("200", ("Message", "已申请提现 ¥" + Req.Money(money) + "，请等待处理"));
            });

            // POST ProductGuid, BuyNumber, MemLoginID, SpecificationValue ("name,valueId|..."), ...: {"return":"200"} added,
            // "202" and a Message when refused (unknown product or specification, more than the stock). Prices are the store's.
            app.MapPost("/AddHongBaoCart", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                Product p = store.FindProduct(ctx.Get("ProductGuid"));
                string detail = ctx.Get("SpecificationValue");
                Sku sku = p == null ? null : Specs.Find(p, detail.Length > 0 ? detail : ctx.Get("SpecificationName"));
                int number = ctx.GetInt("BuyNumber", 0);
                if (m == null || sku == null || number < 1)
                {
                    return Req.Json(new Dictionary<string, object> { { "return", "202" }, { "Message", "商品或规格不存在" } });
                }
                CartItem line = store.HongbaoCart.FirstOrDefault(c => c.MemLoginID == m.MemLoginID && c.SkuGuid == sku.Guid);
                if ((line == null ? 0 : line.BuyNumber) + number > sku.Stock)
                {
                    return Req.Json(new Dictionary<string, object> { { "return", "202" }, { "Message", "库存不足" } });
                }
                if (line == null)
                {
                    line = new CartItem { Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, ProductGuid = p.Guid, SkuGuid = sku.Guid, Detail = detail, Added = DateTime.Now };
                    store.HongbaoCart.Add(line);
                }
                line.BuyNumber += number;
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "Message", "已加入红包袋" } });
            });

            // The member's red-envelope cart, newest first, paged: {"HongBaoCart":[HongBaoCart]}.
            app.MapGet("/GetHongBaoCartByMember", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memloginid");
                List<Dictionary<string, object>> lines = Req.Page(store.HongbaoCart.Where(c => string.Equals(c.MemLoginID, member, StringComparison.OrdinalIgnoreCase)).OrderByDescending(c => c.Added),
                    ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10)).Select(c => CartJson(ctx, store, c)).ToList();
                return Req.Json(new Dictionary<string, object> { { "result", "200" }, { "HongBaoCart", lines } });
            });

            // ?guid&BuyNum: the line's count, "200"; "500" for an unknown line, a count below 1 or above the stock.
            app.MapGet("/UpdateHongBaoCartCount", (HttpContext ctx, Store store) =>
            {
                CartItem line = store.HongbaoCart.FirstOrDefault(c => string.Equals(c.Guid, ctx.Get("guid"), StringComparison.OrdinalIgnoreCase));
                Sku sku = line == null ? null : store.FindSku(line.SkuGuid).Item2;
                int number = ctx.GetInt("BuyNum", 0);
                if (sku == null || number < 1 || number > sku.Stock)
                {
                    return Result("500", ("Message", "数量不对"));
                }
                line.BuyNumber = number;
                return Result("200");
            });

            // ?guid=a,b: removes the lines, "200"; "202" and a Message when none was there.
            app.MapGet("/DeleteHongBaoCartCount", (HttpContext ctx, Store store) =>
            {
                HashSet<string> guids = new HashSet<string>(ctx.Get("guid").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
                int removed = store.HongbaoCart.RemoveAll(c => guids.Contains(c.Guid));
                return removed > 0 ? Result("200") : Result("202", ("Message", "红包袋里没有这些商品"));
            });

            // POST {"JsonData":[one order per shop, each with its FavourableHongBao]}: {"result":"200"} made (the lines leave
            // the red-envelope cart, the red envelope leaves the balance); "500" and a Message when refused.
            app.MapPost("/AddHongBaoOrderByCart", (HttpContext ctx, Store store) =>
            {
                JsonArray list = Parse(ctx.Body())?["JsonData"] as JsonArray;
                List<(JsonNode, decimal)> entries = (list ?? new JsonArray()).Select(e => (e, Money(e, "FavourableHongBao"))).ToList();
                string reason;
                return PlaceOrders(store, entries, false, store.HongbaoCart, out reason) == null ? Result("500", ("Message", reason)) : Result("200");
            });

            // The shopping cart's checkout in 使用红包 mode: POST {"JsonData":[one order per shop, each with its FavourableHongBao]}:
            // {"result":"200"} made (the lines leave the shopping cart, the red envelope leaves the balance); "500" and a Message
            // when refused.
            app.MapPost("/AddHongBaoOrderByCart20180620", (HttpContext ctx, Store store) =>
            {
                JsonArray list = Parse(ctx.Body())?["JsonData"] as JsonArray;
                List<(JsonNode, decimal)> entries = (list ?? new JsonArray()).Select(e => (e, Money(e, "FavourableHongBao"))).ToList();
                string reason;
                return PlaceOrders(store, entries, false, store.Cart, out reason) == null ? Result("500", ("Message", reason)) : Result("200");
            });

            // POST model={one order, FavourableHongBao at its top}: {"result":"200"} made; "500" and a Message when refused.
            // (The page reads any "202" in the answer as a refusal, so a made order answers nothing more than its code.)
            app.MapPost("/AddHongBaoOrder", (HttpContext ctx, Store store) =>
            {
                string body = ctx.Body();
                JsonNode model = Parse(body.StartsWith("model=") ? body.Substring(6) : body) ?? Parse(ctx.Get("model"));
                List<(JsonNode, decimal)> entries = model == null ? new List<(JsonNode, decimal)>() : new List<(JsonNode, decimal)> { (model, Money(model, "FavourableHongBao")) };
                string reason;
                return PlaceOrders(store, entries, true, store.HongbaoCart, out reason) == null ? Result("500", ("Message", reason)) : Result("200");
            });
        }
    }
}
