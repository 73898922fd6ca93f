// The mall server's stand-in: the cart, address, shipping, voucher, order and balance-payment paths, the savings calculator.
using System.Globalization;
using System.Text.Json.Nodes;

namespace MallServer
{
    /// <summary>Cart, addresses and regions, shipping and vouchers, orders and balance payment, the personal centre's counts.</summary>
    public static class RoutesOrder
    {
        private static IResult Return(string code, params (string, object)[] more)
        {
            Dictionary<string, object> reply = new Dictionary<string, object> { { "return", code } };
            foreach ((string key, object value) in more)
            {
                reply[key] = value;
            }
            return Req.Json(reply);
        }

        private static IResult Result(string code, params (string, object)[] more)
        {
            Dictionary<string, object> reply = new Dictionary<string, object> { { "result", code } };
            foreach ((string key, object value) in more)
            {
                reply[key] = value;
            }
            return Req.Json(reply);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A cart line as the app's ShoppingCart model reads it.</summary>
        public static Dictionary<string, object> CartJson(HttpContext ctx, Store store, CartItem c)
        {
            Product p = store.FindProduct(c.ProductGuid);
            Sku sku = p == null ? null : p.Skus.FirstOrDefault(s => s.Guid == c.SkuGuid);
            string image = ctx.Image(p == null ? "" : p.OriginalImage);
            return new Dictionary<string, object>
            {
                { "Guid", c.Guid },
                { "MemLoginID", c.MemLoginID },
                { "ProductGuid", c.ProductGuid },
                { "Name", p == null ? "" : p.Name },
                { "BuyNumber", c.BuyNumber },
                { "BuyPrice", sku == null ? 0m : sku.Price },
                // The chosen specification's price, its member price and the tax on one item, as the cart checkout prices the line.
                { "ShopPrice", sku == null ? 0m : sku.Price },
                { "VipProduct", sku == null ? 0m : store.MemberPrice(p, sku.Price) },
                { "SuiFei", p == null ? "" : p.SuiFei },
                { "MarketPrice", p == null ? 0m : p.MarketPrice },
                { "WdgradeCashbackP1", p == null ? 0m : p.WdgradeCashbackP1 },
                // The red envelope one item may use, which the checkout's 使用红包 hands out per line.
                { "FavourableHongBao", sku == null ? 0m : store.HongbaoFor(p, sku.Price) },
                { "OriginalImage", image },
                { "OriginalImge", image },
                { "RepertoryCount", sku == null ? 0 : sku.Stock },
                { "IsSell", sku == null ? 0 : 1 },
                { "ShopID", p == null ? "" : p.ShopID },
                { "ShopName", p == null ? "" : p.ShopName },
                { "SpecificationName", Specs.Describe(sku) },
                { "SpecificationValue", c.Detail ?? "" },
                // Off sale, or its shop closed: the cart shows it sold out and leaves it out of checkout.
                { "issellshop", p == null || p.IsSell == 0 || store.ClosedShops.Contains(p.ShopID) }
            };
        }

        public static Dictionary<string, object> AddressJson(Address a)
        {
            return new Dictionary<string, object>
            {
                { "Guid", a.Guid },
                { "MemLoginID", a.MemLoginID },
                { "NAME", a.NAME },
                { "Mobile", a.Mobile },
                { "Address", a.Street },
                { "AddressCode", a.AddressCode },
                { "AddressValue", a.AddressValue },
                { "AddressDesc", ((a.AddressValue ?? "") + " " + (a.Street ?? "")).Trim() },
                { "IsDefault", a.IsDefault }
            };
        }

        public static Dictionary<string, object> OrderJson(HttpContext ctx, Order o)
        {
            // The parcel of a shipped order (Store.MyOrders.cs); the order pages follow it with the tracking service.
            Store store = ctx.RequestServices.GetRequiredService<Store>();
            Shipment parcel = store.ShipmentOf(o);
            return new Dictionary<string, object>
            {
                { "Guid", o.Guid },
                { "OrderNumber", o.OrderNumber },
                { "TradeID", o.TradeID },
                { "MemLoginID", o.MemLoginID },
                { "ShopID", o.ShopID },
                { "ShopName", o.ShopName },
                { "OderStatus", o.OderStatus },
                { "PaymentStatus", o.PaymentStatus },
                { "ShipmentStatus", o.ShipmentStatus },
                { "RefundStatus", o.RefundStatus },
                { "IsBuyComment", o.IsBuyComment },
                { "ProductPrice", o.ProductPrice },
                { "DispatchPrice", o.DispatchPrice },
                { "VoucherMoney", o.VoucherMoney },
                { "FavourableHongBao", store.HongbaoUsed(o) },
                { "ShouldPayPrice", o.ShouldPayPrice },
                { "AlreadPayPrice", o.AlreadPayPrice },
                { "PaymentName", o.PaymentName ?? "" },
                { "Name", o.Name },
                { "Mobile", o.Mobile },
                { "Address", o.Address },
                { "ClientToSellerMsg", o.ClientToSellerMsg ?? "" },
                { "CreateTime", o.CreateTime.ToString("yyyy-MM-dd HH:mm:ss") },
                { "PayTime", o.PayTime.HasValue ? o.PayTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "" },
                { "SumNum", o.Lines.Sum(l => l.BuyNumber) },
                { "ShipmentNumber", parcel == null ? "" : parcel.Number },
                { "LogisticsCompanyCode", parcel == null ? "" : parcel.CompanyCode },
                { "ProductList", o.Lines.Select(l => new Dictionary<string, object>
                    {
                        { "Guid", l.Guid },
                        { "ProductGuid", l.ProductGuid },
                        { "ProductName", l.Name },
                        { "ProductImg", ctx.Image(l.Image) },
                        { "SpecificationName", l.Spec },
                        { "BuyNumber", l.BuyNumber },
                        { "BuyPrice", l.Price },
                        { "MarketPrice", l.MarketPrice },
                        { "ShopPrice", l.Price },
                        { "ShopID", o.ShopID },
                        { "OrderInfoGuid", o.Guid },
                        { "PShipmentNumber", parcel == null ? "" : parcel.Number },
                        { "PShipmentType", parcel == null ? "" : parcel.CompanyCode },
                        { "PShipmentTypeName", parcel == null ? "" : parcel.CompanyName }
                    }).ToList() }
            };
        }

        /// <summary>Orders of one list tab: t=1 to pay, 2 to ship, 3 to receive, 4 to evaluate, 5 evaluated, 7 refunds, else all.</summary>
        private static bool InTab(Order o, string t)
        {
            switch (t)
            {
                case "1": return o.RefundStatus == 0 && o.OderStatus == 0;
                case "2": return o.RefundStatus == 0 && o.OderStatus == 1;
                case "3": return o.RefundStatus == 0 && o.OderStatus == 2;
                case "4": return o.RefundStatus == 0 && o.OderStatus == 3 && o.IsBuyComment == 0;
                case "5": return o.RefundStatus == 0 && o.OderStatus == 3 && o.IsBuyComment == 1;
                case "7": return o.RefundStatus > 0;
                default: return true;
            }
        }

        /// <summary>The member's unused free-freight vouchers.</summary>
        private static IEnumerable<Voucher> FreeFreightVouchers(Store store, string member)
        {
            DateTime now = DateTime.Now;
            return store.Vouchers.Where(v => Same(v.MemLoginID, member) && !v.Used && v.FreeFreight && v.StartTime <= now && now <= v.EndTime);
        }

        /// <summary>Vouchers the member can use on goods of this amount.</summary>
        private static IEnumerable<Voucher> Usable(Store store, string member, decimal money)
        {
            DateTime now = DateTime.Now;
            return store.Vouchers.Where(v => Same(v.MemLoginID, member) && !v.Used && !v.FreeFreight && v.ConditionsMoney <= money && v.StartTime <= now && now <= v.EndTime)
                .OrderByDescending(v => v.ParValue);
        }

        private static string Text(JsonNode node, string name)
        {
            JsonNode value = node == null ? null : node[name];
            return value == null ? "" : value.ToString().Trim();
        }

        private static JsonNode ParseModel(string body)
        {
            string text = body.StartsWith("model=") ? body.Substring(6) : body;
            try
            {
                return JsonNode.Parse(text);
            }
            catch (Exception)
            {
                try
                {
                    return JsonNode.Parse(Uri.UnescapeDataString(text.Replace('+', ' ')));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Makes one order for the member from an entry the app sends: its address and order number (kept when long enough
        /// and held neither by the store nor by the earlier orders) and its lines with the store's prices (the member price
        /// where memberPrice, else the specification's), shipping (paid by a free-freight voucher where the page chose one
        /// and the earlier orders hold none of them) and the voucher the page chose (where the goods reach its condition and
        /// no earlier order holds it), adding each line to the stock wanted. Null and a reason when the address is incomplete
        /// or a line cannot be bought. Takes no stock.
        /// </summary>
        internal static Order MakeOrder(Store store, JsonNode entry, string memLoginID, IEnumerable<Order> earlier, Dictionary<Sku, int> wanted, bool memberPrice, out string reason)
        {
            reason = "";
            if (Text(entry, "Name").Length == 0 || Text(entry, "Mobile").Length == 0 || Text(entry, "Address").Length == 0)
            {
                reason = "收货地址不完整";
                return null;
            }
            Order order = new Order
            {
                Guid = Guid.NewGuid().ToString(),
                MemLoginID = memLoginID,
                TradeID = Text(entry, "TradeID"),
                Name = Text(entry, "Name"),
                Mobile = Text(entry, "Mobile"),
                Address = Text(entry, "Address"),
                ClientToSellerMsg = Text(entry, "ClientToSellerMsg"),
                CreateTime = DateTime.Now
            };
            string number = Text(entry, "OrderNumber");
            order.OrderNumber = number.Length >= 8 && !store.Orders.Any(o => o.OrderNumber == number) && !earlier.Any(o => o.OrderNumber == number) ? number : store.NewOrderNumber();
            if (order.TradeID.Length == 0)
            {
                order.TradeID = order.OrderNumber;
            }
            JsonArray lines = entry["ProductList"] as JsonArray;
            foreach (JsonNode line in lines ?? new JsonArray())
            {
                Product p = store.FindProduct(Text(line, "ProductGuid"));
                string detail = Text(line, "SpecificationValue");
                Sku sku = p == null ? null : Specs.Find(p, detail.Length > 0 ? detail : Text(line, "SpecificationName"));
                int count;
                if (p == null || sku == null || !int.TryParse(Text(line, "BuyNumber"), out count) || count < 1)
                {
                    reason = "商品或规格不存在";
                    return null;
                }
                int already;
                wanted.TryGetValue(sku, out already);
                wanted[sku] = already + count;
                if (wanted[sku] > sku.Stock)
                {
                    reason = "库存不足";
                    return null;
                }
                order.ShopID = p.ShopID;
                order.ShopName = p.ShopName;
                order.Lines.Add(OrderLine.For(p, sku, memberPrice ? store.MemberPrice(p, sku.Price) : sku.Price, count));
            }
            if (order.Lines.Count == 0)
            {
                reason = "没有商品";
                return null;
            }
            order.ProductPrice = order.Lines.Sum(l => l.Price * l.BuyNumber);
            order.DispatchPrice = store.Dispatch(order.ProductPrice);
            // The shipping is paid by a free-freight voucher, one an order, where the page chose one.
            Voucher free = FreeFreightVouchers(store, memLoginID).FirstOrDefault(v => !earlier.Any(o => o.FreeFreightGuid == v.Guid));
            if (Text(entry, "IsFreefreightVoucher") == "1" && order.DispatchPrice > 0 && free != null)
            {
                order.FreeFreightGuid = free.Guid;
                order.DispatchPrice = 0;
            }
            Voucher voucher = Usable(store, memLoginID, order.ProductPrice).FirstOrDefault(v => Same(v.Guid, Text(entry, "VoucherGuid")));
            if (voucher != null && !earlier.Any(o => o.VoucherGuid == voucher.Guid))
            {
                order.VoucherGuid = voucher.Guid;
                order.VoucherMoney = voucher.ParValue;
            }
            order.InvoiceTax = order.Lines.Sum(l => store.Tax(store.FindProduct(l.ProductGuid)) * l.BuyNumber);
            return order;
        }

        /// <summary>
        /// Makes the orders the app sends (one per shop), with prices, shipping and voucher from the store, and takes the
        /// stock. The member price is charged in the pages' 使用会员价 mode (IsMemberPrice 1), and on buying at once
        /// (buyNow) to a store member, as the product page prices it. Null and a reason when any line cannot be bought;
        /// then nothing is changed.
        /// </summary>
        private static List<Order> PlaceOrders(Store store, IEnumerable<JsonNode> entries, bool buyNow, out string reason)
        {
            reason = "";
            List<Order> orders = new List<Order>();
            Dictionary<Sku, int> wanted = new Dictionary<Sku, int>();
            foreach (JsonNode entry in entries)
            {
                Member m = store.FindMember(Text(entry, "MemLoginID"));
                if (m == null)
                {
                    reason = "会员不存在";
                    return null;
                }
                bool memberPrice = Text(entry, "IsMemberPrice") == "1" || (buyNow && store.IsVip(m.MemLoginID));
                Order order = MakeOrder(store, entry, m.MemLoginID, orders, wanted, memberPrice, out reason);
                if (order == null)
                {
                    return null;
                }
                order.DownMoney = store.DownMoney(order.ShopID, order.ProductPrice);
                order.ShouldPayPrice = Math.Max(0, order.ProductPrice + order.DispatchPrice + order.InvoiceTax - order.VoucherMoney - order.DownMoney);
                orders.Add(order);
            }
            if (orders.Count == 0)
            {
                reason = "没有订单";
                return null;
            }
            foreach (Order order in orders)
            {
                foreach (OrderLine line in order.Lines)
                {
                    Product p = store.FindProduct(line.ProductGuid);
                    Sku sku = p.Skus.First(s => s.Guid == line.SkuGuid);
                    sku.Stock -= line.BuyNumber;
                    p.SaleNumber += line.BuyNumber;
                    store.Cart.RemoveAll(c => Same(c.MemLoginID, order.MemLoginID) && c.SkuGuid == line.SkuGuid);
                }
                foreach (Voucher v in store.Vouchers.Where(v => v.Guid == order.VoucherGuid || v.Guid == order.FreeFreightGuid))
                {
                    v.Used = true;
                }
                store.Orders.Add(order);
                Console.WriteLine("Order " + order.OrderNumber + " for " + order.MemLoginID + ": " + Req.Money(order.ShouldPayPrice));
            }
            return orders;
        }

        /// <summary>
        /// Pays the member's unpaid orders with this number (an order number or the trade id) from the balance: "1" paid,
        /// "-2" wrong pay password, "-1" balance too small, "0" nothing to pay; the total paid goes out.
        /// </summary>
        private static string PayFromBalance(Store store, Member m, string number, string payPwd, out decimal total)
        {
            List<Order> orders = m == null ? new List<Order>() : store.Orders.Where(o => o.MemLoginID == m.MemLoginID && o.OderStatus == 0 && (o.OrderNumber == number || o.TradeID == number)).ToList();
            total = orders.Sum(o => o.ShouldPayPrice);
            if (orders.Count == 0)
            {
                return "0";
            }
            if (string.IsNullOrEmpty(m.PayPwd) || m.PayPwd != Store.HashPassword(payPwd))
            {
                return "-2";
            }
            if (m.AdvancePayment < total)
            {
                return "-1";
            }
            m.AdvancePayment -= total;
            foreach (Order o in orders)
            {
                o.Pay("余额支付", DateTime.Now);
            }
            m.Score += (int)total;
            return "1";
        }

        /// <summary>A plain web page (the pages shown in the app's WebViews).</summary>
        private static IResult Page(string body)
        {
            return Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>好物商店</title></head><body>" + body + "</body></html>", "text/html; charset=utf-8");
        }

        public static void Map(WebApplication app)
        {
            // ---- cart ----

            // POST MemLoginID, ProductGuid, BuyNumber, SpecificationValue ("name,valueId|..."), ...: "202" added, "404" refused
            // (unknown member/product/specification, or more than the stock). The price is the store's, not the posted one.
            app.MapPost("/shoppingcart20180626", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                Product p = store.FindProduct(ctx.Get("ProductGuid"));
                string detail = ctx.Get("SpecificationValue");
                Sku sku = p == null ? null : Specs.Find(p, detail.Length > 0 ? detail : ctx.Get("SpecificationName"));
                int number = ctx.GetInt("BuyNumber", 0);
                if (m == null || sku == null || number < 1)
                {
                    return Return("404");
                }
                CartItem line = store.Cart.FirstOrDefault(c => c.MemLoginID == m.MemLoginID && c.SkuGuid == sku.Guid);
                if ((line == null ? 0 : line.BuyNumber) + number > sku.Stock)
                {
                    return Return("404", ("message", "库存不足"));
                }
                if (line == null)
                {
                    line = new CartItem { Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, ProductGuid = p.Guid, SkuGuid = sku.Guid, Detail = detail, Added = DateTime.Now };
                    store.Cart.Add(line);
                }
                line.BuyNumber += number;
                return Return("202");
            });

            // The member's cart, newest first, paged: {"shoppingCart":[ShoppingCart]}.
            app.MapGet("/shoppingcart20180626/{id}", (HttpContext ctx, Store store, string id) =>
            {
                List<Dictionary<string, object>> lines = Req.Page(store.Cart.Where(c => Same(c.MemLoginID, id)).OrderByDescending(c => c.Added),
                    ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 5)).Select(c => CartJson(ctx, store, c)).ToList();
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "shoppingCart", lines } });
            });

            // POST loginId, carId (cart line guids, comma separated): "200" removed, "400" none removed.
            app.MapPost("/shoppingcart/deleteAll", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("loginId");
                HashSet<string> ids = new HashSet<string>(ctx.Get("carId").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
                int removed = store.Cart.RemoveAll(c => Same(c.MemLoginID, member) && ids.Contains(c.Guid));
                return Return(removed > 0 ? "200" : "400");
            });

            // POST Data=[{productGuid,MemLoginID,...}]: moves cart products into the collection: "202", "300" when none could be added.
            app.MapPost("/newcollectAll", (HttpContext ctx, Store store) =>
            {
                JsonArray items = null;
                try
                {
                    items = JsonNode.Parse(ctx.Get("Data")) as JsonArray;
                }
                catch (Exception)
                {
                }
                int added = 0;
                foreach (JsonNode item in items ?? new JsonArray())
                {
                    Member m = store.FindMember(Text(item, "MemLoginID"));
                    Product p = store.FindProduct(Text(item, "productGuid"));
                    if (m != null && p != null && !store.Collects.Any(c => c.MemLoginID == m.MemLoginID && c.ProductGuid == p.Guid))
                    {
                        store.Collects.Add(new Collect { Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, ProductGuid = p.Guid, CollectTime = DateTime.Now });
                        added++;
                    }
                }
                return Return(added > 0 ? "202" : "300");
            });

            // Suggestions under an empty cart: recommended products first, then best sellers (8).
            app.MapGet("/product/LikeProduct", (HttpContext ctx, Store store) =>
            {
                return Req.Json(Catalogue.DataList(ctx, store.Products.OrderByDescending(p => p.IsCommend).ThenByDescending(p => p.SaleNumber).Take(8)));
            });

            // ---- addresses and regions ----

            // {"AddressList":[MemberAddress]}, the default first.
            app.MapGet("/address/{id}", (Store store, string id) =>
            {
                List<Dictionary<string, object>> list = store.Addresses.Where(a => Same(a.MemLoginID, id)).OrderByDescending(a => a.IsDefault).Select(AddressJson).ToList();
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "AddressList", list } });
            });

            // The default address (else the first one): {"Data":MemberAddress|null}. The order pages show AddressValue or
            // AddressDesc as the whole address, so here both hold it; the address editor's own path
            // (getmemberaddressisdefault20171019) keeps AddressValue the region alone, as the address list does.
            Func<HttpContext, Store, bool, IResult> defaultAddress = (ctx, store, forOrder) =>
            {
                string member = ctx.Get("MemLoginID");
                Address a = store.Addresses.Where(x => Same(x.MemLoginID, member)).OrderByDescending(x => x.IsDefault).FirstOrDefault();
                Dictionary<string, object> data = a == null ? null : AddressJson(a);
                if (data != null && forOrder)
                {
                    data["AddressValue"] = data["AddressDesc"];
                }
                return Req.Json(new Dictionary<string, object> { { "return", a == null ? "404" : "200" }, { "Data", data } });
            };
            app.MapGet("/getmemberaddressisdefault", (HttpContext ctx, Store store) => defaultAddress(ctx, store, true));
            app.MapGet("/getmemberaddressisdefault20171019", (HttpContext ctx, Store store) => defaultAddress(ctx, store, false));

            // ?id=(-1 or anything not an address guid: new; else that address)&NAME&Address&Mobile&MemLoginID&AddressCode&AddressValue&IsDefault:
            // "201" added, "200" changed, "417" refused.
            app.MapGet("/addressnew", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                string name = ctx.Get("NAME");
                string mobile = ctx.Get("Mobile");
                string street = ctx.Get("Address");
                if (m == null || name.Length == 0 || mobile.Length == 0 || street.Length == 0)
                {
                    return Return("417");
                }
                string id = ctx.Get("id");
                Address a = store.Addresses.FirstOrDefault(x => Same(x.Guid, id) && x.MemLoginID == m.MemLoginID);
                bool isNew = a == null;
                if (isNew)
                {
                    a = new Address { Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID };
                    store.Addresses.Add(a);
                }
                a.NAME = name;
                a.Mobile = mobile;
                a.Street = street;
                a.AddressCode = ctx.Get("AddressCode");
                a.AddressValue = ctx.Get("AddressValue");
                a.IsDefault = ctx.Get("IsDefault") == "1" || !store.Addresses.Any(x => x != a && x.MemLoginID == m.MemLoginID) ? 1 : 0;
                if (a.IsDefault == 1)
                {
                    foreach (Address other in store.Addresses.Where(x => x != a && x.MemLoginID == m.MemLoginID))
                    {
                        other.IsDefault = 0;
                    }
                }
                return Return(isNew ? "201" : "200", ("Guid", a.Guid));
            });

            // address/del/{guid}?memloginid=: "200", "417".
            app.MapGet("/address/del/{guid}", (HttpContext ctx, Store store, string guid) =>
            {
                string member = ctx.Get("memloginid");
                int removed = store.Addresses.RemoveAll(a => Same(a.Guid, guid) && Same(a.MemLoginID, member));
                return Return(removed > 0 ? "200" : "417");
            });

            // Regions under a parent id (0: provinces): {"Data":[Region{ID,Name,Code,CategoryLevel}]}.
            app.MapGet("/getaddressinfonew", (HttpContext ctx, Store store) =>
            {
                int parent = ctx.GetInt("id", 0);
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "Data", store.Regions.Where(r => r.ParentID == parent).ToList() } });
            });

            // ---- shipping, vouchers, ID card ----

            // POST carguid="shopId,amount,guid￥n^guid￥n|shopId,amount,...", code: per shop {"Data":[{Shopid,Shop,Express,DownMoney}]}.
            app.MapPost("/product/feetemplate", (HttpContext ctx, Store store) =>
            {
                List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
                foreach (string shop in ctx.Get("carguid").Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = shop.Split(',');
                    decimal goods = 0;
                    if (parts.Length > 2)
                    {
                        foreach (string item in parts[2].Split('^', StringSplitOptions.RemoveEmptyEntries))
                        {
                            string[] pn = item.Split('￥');
                            Product p = store.FindProduct(pn[0]);
                            int n;
                            if (p != null && pn.Length > 1 && int.TryParse(pn[1], out n))
                            {
                                goods += p.ShopPrice * n;
                            }
                        }
                    }
                    decimal posted;
                    if (parts.Length > 1 && decimal.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out posted) && posted > 0)
                    {
                        // The posted amount carries the chosen specifications' prices.
                        goods = posted;
                    }
                    data.Add(new Dictionary<string, object> { { "Shopid", parts[0] }, { "Shop", parts[0] }, { "Express", store.Dispatch(goods) }, { "DownMoney", store.DownMoney(parts[0], goods) } });
                }
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "Data", data } });
            });

            // One shop's shipping for a single product: ?totalMoney&productguid&buynumber&code: {"Express","DownMoney"}.
            app.MapGet("/product/shopfeetemplate/{shopid}", (HttpContext ctx, Store store, string shopid) =>
            {
                decimal goods = ctx.GetDecimal("totalMoney", 0);
                Product p = store.FindProduct(ctx.Get("productguid"));
                if (goods <= 0 && p != null)
                {
                    goods = p.ShopPrice * ctx.GetInt("buynumber", 1);
                }
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "Express", store.Dispatch(goods) }, { "DownMoney", store.DownMoney(shopid, goods) } });
            });

            // Free-shipping vouchers the member holds: {"return":count}.
            app.MapGet("/GetFreefreightVoucher", (HttpContext ctx, Store store) => Return(FreeFreightVouchers(store, ctx.Get("memloginid")).Count().ToString()));

            // Cross-border shops among the given ones (?shopmemloginid, comma separated) need the buyer's ID card: {"KJGShopCount","IDCard"}.
            app.MapGet("/IsKJGShop", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                int count = ctx.Get("shopmemloginid").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Count(shop => store.CrossBorderShops.Any(c => Same(c, shop)));
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "KJGShopCount", count.ToString() }, { "IDCard", m == null ? "" : m.IDCard ?? "" } });
            });

            // ?memloginid&IDCard: {"result":"200"} kept, "400" not an ID card number.
            app.MapGet("/IDCardBind", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                string card = ctx.Get("IDCard");
                if (m == null || !System.Text.RegularExpressions.Regex.IsMatch(card, @"^\d{17}[\dXx]$"))
                {
                    return Result("400");
                }
                m.IDCard = card.ToUpperInvariant();
                return Result("200");
            });

            // Vouchers usable on goods of ?money=: {"DATA":[ShopVoucher]} (also under "shopvoucher").
            app.MapGet("/account/GetMemberVoucher/{id}", (HttpContext ctx, Store store, string id) =>
            {
                List<Dictionary<string, object>> list = Usable(store, id, ctx.GetDecimal("money", 0)).Select(VoucherJson).ToList();
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "DATA", list }, { "shopvoucher", list } });
            });

            // The member's vouchers: {"MemberVoucher":[...]}.
            app.MapGet("/membervoucher/{id}", (Store store, string id) =>
            {
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "MemberVoucher", store.Vouchers.Where(v => Same(v.MemLoginID, id)).Select(VoucherJson).ToList() } });
            });

            // account/AddMallVoucher/{kind}?memloginid=: gives the member that voucher once: "success", else "fail".
            app.MapGet("/account/AddMallVoucher/{kind}", (HttpContext ctx, Store store, string kind) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                Voucher template = store.VoucherKinds.FirstOrDefault(v => v.Name == kind);
                if (m == null || template == null || store.Vouchers.Any(v => v.MemLoginID == m.MemLoginID && v.Name == kind))
                {
                    return Return("fail");
                }
                store.Vouchers.Add(new Voucher
                {
                    Guid = Guid.NewGuid().ToString(),
                    MemLoginID = m.MemLoginID,
                    Name = kind,
                    ConditionsMoney = template.ConditionsMoney,
                    ParValue = template.ParValue,
                    StartTime = DateTime.Now.Date,
                    EndTime = DateTime.Now.Date.AddDays(30)
                });
                return Return("success");
            });

            // ---- orders ----

            // POST {"JsonData":[order per shop]} (from the cart): "200" made, "400" refused.
            app.MapPost("/ordernew20171208", (HttpContext ctx, Store store) =>
            {
                JsonNode body = ParseModel(ctx.Body());
                JsonArray entries = body == null ? null : body["JsonData"] as JsonArray;
                string reason = "";
                List<Order> orders = entries == null ? null : PlaceOrders(store, entries, false, out reason);
                if (orders == null)
                {
                    Console.WriteLine("Order refused: " + (entries == null ? "not a JsonData list" : reason));
                    return Return("400");
                }
                return Return("200", ("count", orders.Count));
            });

            // POST model={order} (one product): "200" made, "202" refused (the app reads "202" before "200", so the reply
            // carries no order number).
            app.MapPost("/ordernew20171211", (HttpContext ctx, Store store) =>
            {
                JsonNode model = ParseModel(ctx.Body());
                string reason = "";
                List<Order> orders = model == null ? null : PlaceOrders(store, new[] { model }, true, out reason);
                if (orders == null)
                {
                    Console.WriteLine("Order refused: " + (model == null ? "not an order" : reason));
                }
                return Return(orders == null ? "202" : "200");
            });

            // order/BuyAdvancePayment/{member}?OrderNumber=(an order number or the trade id)&PayPwd=: pays the unpaid orders from
            // the balance: {"result":"1"} paid, "-2" wrong pay password, "-1" balance too small, "0" nothing to pay.
            app.MapGet("/order/BuyAdvancePayment/{id}", (HttpContext ctx, Store store, string id) =>
            {
                decimal total;
                string code = PayFromBalance(store, store.FindMember(id), ctx.Get("OrderNumber"), ctx.Get("PayPwd"), out total);
                return code == "1" ? Result(code, ("money", total)) : Result(code);
            });

            // The balance pay page that PayPage shows (?memloginid&pwd (the kept password)&ordernumber): the order, its
            // amount and a pay-password field; its form posts back here and pays as order/BuyAdvancePayment does.
            Func<HttpContext, Store, IResult> appPay = (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                string number = ctx.Get("ordernumber");
                if (m == null || m.Pwd != ctx.Get("pwd"))
                {
                    return Page("账户信息有误，请重新登录");
                }
                decimal total;
                if (HttpMethods.IsPost(ctx.Request.Method))
                {
                    string code = PayFromBalance(store, m, number, ctx.Get("PayPwd"), out total);
                    return Page(code == "1" ? "支付成功，已从余额支付 ¥" + Req.Money(total) : code == "-2" ? "支付密码错误" : code == "-1" ? "余额不足" : "没有待支付的订单");
                }
                total = store.Orders.Where(o => o.MemLoginID == m.MemLoginID && o.OderStatus == 0 && (o.OrderNumber == number || o.TradeID == number)).Sum(o => o.ShouldPayPrice);
                string enc(string v) => System.Net.WebUtility.HtmlEncode(v);
                return Page(total == 0 ? "没有待支付的订单" : "订单 " + enc(number) + "<br>应付 ¥" + Req.Money(total) + "<br>余额 ¥" + Req.Money(m.AdvancePayment)
                    + "<form method=\"post\"><input type=\"hidden\" name=\"memloginid\" value=\"" + enc(m.MemLoginID) + "\"><input type=\"hidden\" name=\"pwd\" value=\"" + enc(m.Pwd)
                    + "\"><input type=\"hidden\" name=\"ordernumber\" value=\"" + enc(number) + "\">支付密码 <input type=\"password\" name=\"PayPwd\"> <button type=\"submit\">确认支付</button></form>");
            };
            app.MapGet("/AppPay.aspx", appPay);
            app.MapPost("/AppPay.aspx", appPay);

            // POST OrderNumber, totalPay: what WXPayEntryActivity reports after WeChat Pay answered paid. The unpaid orders
            // (or agent membership order) with that number are marked paid by WeChat when the amount is theirs: "OK";
            // otherwise "nopay".
            app.MapPost("/order/weixinpay0204", (HttpContext ctx, Store store) =>
            {
                string number = ctx.Get("OrderNumber");
                decimal paid = ctx.GetDecimal("totalPay", -1);
                List<Order> orders = store.Orders.Where(o => o.OderStatus == 0 && (o.OrderNumber == number || o.TradeID == number)).ToList();
                AgentOrder agent = store.AgentOrders.FirstOrDefault(a => !a.Paid && a.OrderNumber == number);
                if (orders.Count > 0 && orders.Sum(o => o.ShouldPayPrice) == paid)
                {
                    foreach (Order o in orders)
                    {
                        o.Pay("微信支付", DateTime.Now);
                    }
                    return Results.Text("OK");
                }
                if (agent != null && agent.Price == paid)
                {
                    agent.Paid = true;
                    store.MakeAgent(agent.MemLoginID, agent.Ordertype == 2 ? 3 : 1);
                    return Results.Text("OK");
                }
                return Results.Text("nopay");
            });

            // ?ordernumber=: {"result":"200"} paid, "300" not paid, "400" no such order.
            app.MapGet("/GetOrderState", (HttpContext ctx, Store store) =>
            {
                string number = ctx.Get("ordernumber");
                List<Order> orders = store.Orders.Where(o => o.OrderNumber == number || o.TradeID == number).ToList();
                if (orders.Count == 0)
                {
                    return Result("400");
                }
                return Result(orders.All(o => o.PaymentStatus == 2) ? "200" : "300");
            });

            // ?pageIndex&pageCount&memLoginID&t: the member's orders of one tab, newest first: {"Count" (all pages),"Data":[Order]}.
            app.MapGet("/order/member/OrderList", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memLoginID");
                string t = ctx.Get("t");
                List<Dictionary<string, object>> data = Req.Page(store.Orders.Where(o => Same(o.MemLoginID, member) && InTab(o, t)).OrderByDescending(o => o.CreateTime).ThenByDescending(o => store.Orders.IndexOf(o)),
                    ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 5)).Select(o => OrderJson(ctx, o)).ToList();
                string count = store.Orders.Count(o => Same(o.MemLoginID, member) && InTab(o, t)).ToString();
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "Count", count }, { "Data", data } });
            });

            // The personal centre's counters.
            app.MapGet("/order/member/OrderListCount", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memLoginID");
                List<Order> mine = store.Orders.Where(o => Same(o.MemLoginID, member)).ToList();
                return Req.Json(new Dictionary<string, object>
                {
                    { "return", "200" },
                    { "daifukuan", mine.Count(o => InTab(o, "1")).ToString() },
                    { "daifahuo", mine.Count(o => InTab(o, "2")).ToString() },
                    { "daishouhuo", mine.Count(o => InTab(o, "3")).ToString() },
                    { "daituikuan", mine.Count(o => InTab(o, "7")).ToString() },
                    { "daipingjia", mine.Count(o => InTab(o, "4")).ToString() },
                    { "yipingjia", mine.Count(o => InTab(o, "5")).ToString() }
                });
            });

            // Cancels an unpaid order and puts its stock back: "200", else "404".
            app.MapGet("/order/OrderUpdate/{guid}", (Store store, string guid) =>
            {
                Order o = store.Orders.FirstOrDefault(x => Same(x.Guid, guid));
                if (o == null || o.OderStatus != 0)
                {
                    return Return("404");
                }
                o.OderStatus = 5;
                foreach (OrderLine line in o.Lines)
                {
                    Product p = store.FindProduct(line.ProductGuid);
                    Sku sku = p == null ? null : p.Skus.FirstOrDefault(s => s.Guid == line.SkuGuid);
                    if (sku != null)
                    {
                        sku.Stock += line.BuyNumber;
                        p.SaleNumber -= line.BuyNumber;
                    }
                }
                foreach (Voucher v in store.Vouchers.Where(x => x.Guid == o.VoucherGuid || x.Guid == o.FreeFreightGuid))
                {
                    v.Used = false;
                }
                return Return("200");
            });

            // order/UpdateShipmentStatus/{guid}/{member}: the buyer confirms receipt of a shipped order: {"return":true|false}.
            app.MapGet("/order/UpdateShipmentStatus/{guid}/{member}", (Store store, string guid, string member) =>
            {
                Order o = store.Orders.FirstOrDefault(x => Same(x.Guid, guid) && Same(x.MemLoginID, member));
                bool ok = o != null && o.OderStatus == 2;
                if (ok)
                {
                    o.OderStatus = 3;
                    o.ShipmentStatus = 2;
                }
                return Req.Json(new Dictionary<string, object> { { "return", ok } });
            });

            // order/Returnofgoods/{guid}/{member}: asks for a refund of a paid order: {"return":true|false}.
            app.MapGet("/order/Returnofgoods/{guid}/{member}", (Store store, string guid, string member) =>
            {
                Order o = store.Orders.FirstOrDefault(x => Same(x.Guid, guid) && Same(x.MemLoginID, member));
                bool ok = o != null && o.PaymentStatus == 2 && o.RefundStatus == 0;
                if (ok)
                {
                    o.RefundStatus = 1;
                }
                return Req.Json(new Dictionary<string, object> { { "return", ok } });
            });

            // ---- personal centre money ----

            // What membership saved, as CalPage's rows describe it: {"Data":{gouwu (member discount on paid goods), tuijianCount
            // (members invited), tuijian (成功推荐会员奖励50元/人: 50.00 for each of them), youhui (vouchers used), yunfei
            // (shipping paid on up to 5 orders a month: 每月5张免运费券), dingzhi (the VIP gift allowance: goods of one's own choice)}}.
            app.MapGet("/member/MemberCalculator", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                List<Order> paid = m == null ? new List<Order>() : store.Orders.Where(o => o.MemLoginID == m.MemLoginID && o.PaymentStatus == 2).ToList();
                decimal shipping = paid.GroupBy(o => (o.PayTime ?? o.CreateTime).ToString("yyyy-MM")).Sum(month => month.OrderBy(o => o.PayTime ?? o.CreateTime).Take(5).Sum(o => o.DispatchPrice));
                decimal discount = paid.SelectMany(o => o.Lines).Sum(l =>
                {
                    Product p = store.FindProduct(l.ProductGuid);
                    return p == null ? 0 : Math.Round(l.Price * l.BuyNumber * p.WdgradeCashbackP1 / 100, 2);
                });
                return Req.Json(new Dictionary<string, object>
                {
                    { "return", "200" },
                    { "Data", new Dictionary<string, object>
                        {
                            { "gouwu", Req.Money(discount) },
                            { "tuijianCount", m == null ? "0" : store.Members.Count(x => x.CommendPeople == m.MemLoginID).ToString() },
                            { "tuijian", Req.Money(m == null ? 0 : 50m * store.Juniors(m.MemLoginID).Count) },
                            { "youhui", Req.Money(paid.Sum(o => o.VoucherMoney)) },
                            { "yunfei", Req.Money(shipping) },
                            { "dingzhi", Req.Money(m == null ? 0 : store.VipGiftMoney(m.MemLoginID)) }
                        } }
                });
            });
        }

        private static Dictionary<string, object> VoucherJson(Voucher v)
        {
            return new Dictionary<string, object>
            {
                { "Guid", v.Guid },
                { "Name", v.Name },
                { "ConditionsMoney", v.ConditionsMoney },
                { "ParValue", v.ParValue },
                { "StartTime", v.StartTime.ToString("yyyy-MM-dd") },
                { "EndTime", v.EndTime.ToString("yyyy-MM-dd") },
                { "Validity", v.EndTime.ToString("yyyy-MM-dd HH:mm:ss") },
                { "ShowTime", v.StartTime.ToString("yyyy.MM.dd") + "-" + v.EndTime.ToString("yyyy.MM.dd") },
                { "ShopMemLoginID", "admin" },
                { "IsUse", v.Used ? 1 : 0 }
            };
        }
    }
}
