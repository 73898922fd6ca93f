// The mall server's stand-in: the VIP gift, VIP centre and free-take paths.
using System.Text.RegularExpressions;

namespace MallServer
{
    /// <summary>
    /// The paths of the app's Vip pages: the VIP gift list, the gift bag (add, list, count, delete,
    /// confirm), the gift address, the confirmed gifts; the VIP centre's notes and ticker; and free-take (offers, my team, claims).
    /// </summary>
    public static class RoutesVip
    {
        private static IResult Reply(params (string, object)[] fields)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            foreach ((string key, object value) in fields)
            {
                reply[key] = value;
            }
            return Req.Json(reply);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A bag line or confirmed gift as the app's VipCartModel reads it.</summary>
        private static Dictionary<string, object> CartJson(HttpContext ctx, Store store, VipCartItem line)
        {
            Product p = store.FindProduct(line.ProductGuid);
            (Product _, Sku sku) = store.FindSku(line.SkuGuid);
            decimal price = sku == null ? p.ShopPrice : sku.Price;
            return new Dictionary<string, object>
            {
                { "Guid", line.Guid },
                { "ProductGuId", p.Guid },
                { "Name", p.Name },
                { "OriginalImge", ctx.Image(p.OriginalImage) },
                { "SpecificationName", Specs.Describe(sku) },
                { "ShopPrice", price },
                { "BuyPrice", price * line.BuyNumber },
                { "BuyNumber", line.BuyNumber },
                { "RepertoryCount", sku == null ? 0 : sku.Stock },
                { "IsMust", line.IsMust },
                // A product taken off the gift list can no longer be chosen.
                { "issellshop", !store.VipTakeProducts.Any(g => Same(g, p.Guid)) }
            };
        }

        private static List<VipCartItem> Bag(Store store, string memLoginID)
        {
            return store.VipCart.Where(c => Same(c.MemLoginID, memLoginID)).OrderBy(c => c.Added).ToList();
        }

        private static decimal LineTotal(Store store, VipCartItem line)
        {
            (Product p, Sku sku) = store.FindSku(line.SkuGuid);
            return (sku == null ? 0 : sku.Price) * line.BuyNumber;
        }

        public static void Map(WebApplication app)
        {
            // The gift list, paged: {"return":"200","Data":[products]}.
            app.MapGet("/VipProductListTake", (HttpContext ctx, Store store) =>
            {
                IEnumerable<Product> gifts = store.VipTakeProducts.Select(g => store.FindProduct(g)).Where(p => p != null);
                return Req.Json(Catalogue.DataList(ctx, Req.Page(gifts, ctx.GetInt("pageid", 1), ctx.GetInt("pagesize", 10))));
            });

            // The bag's count and value: {"IsComfirm":"0"|"1"|"error","BuyNumber","BuyPrice"}.
            app.MapGet("/sumVIPCartNumber", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                if (m == null)
                {
                    return Reply(("IsComfirm", "error"), ("BuyNumber", 0), ("BuyPrice", 0m));
                }
                List<VipCartItem> bag = Bag(store, m.MemLoginID);
                return Reply(("IsComfirm", store.Vip(m.MemLoginID).IsComfirmVip), ("BuyNumber", bag.Sum(c => c.BuyNumber)), ("BuyPrice", bag.Sum(c => LineTotal(store, c))));
            });

            // POST MemLoginID, ProductGuid, BuyNumber, SpecificationValue ("name,valueId|..."): adds to the bag.
            // {"return":"1"} added; "-1" no member; "-2" not a VIP; "-3" bag already confirmed; "0" no such gift or stock.
            app.MapPost("/AddVipCart", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                if (m == null)
                {
                    return Reply(("return", "-1"), ("Message", "请先登录"));
                }
                VipAllowance vip = store.Vip(m.MemLoginID);
                if (!store.IsVip(m.MemLoginID))
                {
                    return Reply(("return", "-2"), ("Message", "您还不是VIP会员，是否现在去开通？"));
                }
                if (vip.IsComfirmVip != "0")
                {
                    return Reply(("return", "-3"), ("Message", "您已确认过赠品"));
                }
                Product p = store.FindProduct(ctx.Get("ProductGuid"));
                if (p == null || !store.VipTakeProducts.Any(g => Same(g, p.Guid)))
                {
                    return Reply(("return", "0"), ("Message", "该商品不是赠品"));
                }
                Sku sku = Specs.Find(p, ctx.Get("SpecificationValue"));
                int number = ctx.GetInt("BuyNumber", 0);
                if (sku == null)
                {
                    return Reply(("return", "0"), ("Message", "请选择规格"));
                }
                VipCartItem line = store.VipCart.FirstOrDefault(c => Same(c.MemLoginID, m.MemLoginID) && c.SkuGuid == sku.Guid);
                int total = number + (line == null ? 0 : line.BuyNumber);
                if (number < 1 || total > sku.Stock)
                {
                    return Reply(("return", "0"), ("Message", "库存不足"));
                }
                if (line == null)
                {
                    store.VipCart.Add(new VipCartItem { Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, ProductGuid = p.Guid, SkuGuid = sku.Guid, BuyNumber = number, Added = DateTime.Now });
                }
                else
                {
                    line.BuyNumber = total;
                }
                return Reply(("return", "1"), ("Message", "加入赠品袋成功"));
            });

            // The bag: {"return":"200","Data":[VipCartModel],"Message","Button"} (Message and Button say what to do when it is empty).
            app.MapGet("/GetVIPCart0503", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                List<VipCartItem> bag = m == null ? new List<VipCartItem>() : Bag(store, m.MemLoginID);
                bool confirmed = m != null && store.Vip(m.MemLoginID).IsComfirmVip != "0";
                string message = bag.Count > 0 ? "" : confirmed ? "您已领取过赠品" : "赠品袋空空如也，快去挑选赠品吧";
                string button = bag.Count > 0 ? "" : confirmed ? "已领取" : "去挑选";
                return Reply(("return", "200"), ("Data", bag.Select(c => CartJson(ctx, store, c)).ToList()), ("Message", message), ("Button", button));
            });

            // A line's new count (1 up to the stock): {"SumPrice":line total}; "error" for a wrong line or count.
            app.MapGet("/UpdateVipCartCount", (HttpContext ctx, Store store) =>
            {
                VipCartItem line = store.VipCart.FirstOrDefault(c => Same(c.Guid, ctx.Get("guid")));
                (Product p, Sku sku) = line == null ? (null, null) : store.FindSku(line.SkuGuid);
                int number = ctx.GetInt("BuyNum", 0);
                if (sku == null || number < 1 || number > sku.Stock)
                {
                    return Reply(("SumPrice", "error"));
                }
                line.BuyNumber = number;
                return Reply(("SumPrice", Req.Money(LineTotal(store, line))));
            });

            // POST memloginid, guids (comma separated): removes those lines, never a must-take one. {"return":"200"|"400"}.
            app.MapPost("/DeleteVIPCartGoos", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memloginid");
                string[] guids = ctx.Get("guids").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                int removed = store.VipCart.RemoveAll(c => Same(c.MemLoginID, member) && c.IsMust != "1" && guids.Any(g => Same(g, c.Guid)));
                return Reply(("return", removed > 0 ? "200" : "400"));
            });

            // The gift address: {name, mobile, address} ("" when none; name "error" for an unknown member).
            app.MapGet("/GetVIPAddress", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                if (m == null)
                {
                    return Reply(("name", "error"), ("mobile", ""), ("address", ""));
                }
                VipAddress a;
                store.VipAddresses.TryGetValue(m.MemLoginID, out a);
                return Reply(("name", a == null ? "" : a.Name), ("mobile", a == null ? "" : a.Mobile), ("address", a == null ? "" : a.Address));
            });

            // Saves the gift address: {"result":"200"}; "400" for an unknown member, a wrong mobile or no name/address.
            app.MapGet("/UpdateVipAddress", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                string mobile = ctx.Get("mobile");
                if (m == null || !Regex.IsMatch(mobile, @"^1\d{10}$") || ctx.Get("name").Length == 0 || ctx.Get("address").Length == 0)
                {
                    return Reply(("result", "400"));
                }
                store.VipAddresses[m.MemLoginID] = new VipAddress { Name = ctx.Get("name"), Mobile = mobile, Address = ctx.Get("address") };
                return Reply(("result", "200"));
            });

            // The notice shown before confirming: {"Message":text}.
            app.MapGet("/GetHoliDayMessage", (Store store) => Reply(("Message", store.VipHolidayMessage ?? "")));

            // POST memloginid, guids: confirms those bag lines as the member's gifts, to the gift address.
            // {"result":"1","Message","OrderNumber" (the order for the amount above the allowance, "" when covered),"price"};
            // "-2" not a VIP or already confirmed; "0" no address or no lines; "-3" not enough stock; "error" no member.
            app.MapPost("/YuComfirmVipProduct0329", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                if (m == null)
                {
                    return Reply(("result", "error"), ("Message", "会员不存在"), ("OrderNumber", ""), ("price", "0"));
                }
                VipAllowance vip = store.Vip(m.MemLoginID);
                if (!store.IsVip(m.MemLoginID) || vip.IsComfirmVip != "0")
                {
                    return Reply(("result", "-2"), ("Message", "您不满足领取条件"), ("OrderNumber", ""), ("price", "0"));
                }
                VipAddress address;
                if (!store.VipAddresses.TryGetValue(m.MemLoginID, out address))
                {
                    return Reply(("result", "0"), ("Message", "请填写收货地址"), ("OrderNumber", ""), ("price", "0"));
                }
                string[] guids = ctx.Get("guids").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                List<VipCartItem> lines = Bag(store, m.MemLoginID).Where(c => guids.Any(g => Same(g, c.Guid))).ToList();
                if (lines.Count == 0)
                {
                    return Reply(("result", "0"), ("Message", "请选择赠品"), ("OrderNumber", ""), ("price", "0"));
                }
                foreach (VipCartItem line in lines)
                {
                    (Product p, Sku sku) = store.FindSku(line.SkuGuid);
                    if (sku == null || sku.Stock < line.BuyNumber)
                    {
                        return Reply(("result", "-3"), ("Message", (p == null ? "" : p.Name) + "库存不足"), ("OrderNumber", ""), ("price", "0"));
                    }
                }
                decimal total = lines.Sum(c => LineTotal(store, c));
                decimal toPay = Math.Max(0, total - vip.NoComfirmMoney);
                string orderNumber = toPay > 0 ? store.NewOrderNumber() : "";
                foreach (VipCartItem line in lines)
                {
                    (Product p, Sku sku) = store.FindSku(line.SkuGuid);
                    sku.Stock -= line.BuyNumber;
                    store.VipGifts.Add(new VipGift
                    {
                        Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, ProductGuid = p.Guid, SkuGuid = sku.Guid,
                        Name = p.Name, Spec = Specs.Describe(sku), Image = p.OriginalImage, Price = sku.Price, BuyNumber = line.BuyNumber,
                        OrderNumber = orderNumber, ReceiverName = address.Name, ReceiverMobile = address.Mobile, ReceiverAddress = address.Address,
                        CreateTime = DateTime.Now
                    });
                    store.VipCart.Remove(line);
                }
                vip.IsComfirmMoney += vip.NoComfirmMoney;
                vip.NoComfirmMoney = 0;
                vip.IsComfirmVip = "1";
                return Reply(("result", "1"), ("Message", "提交成功"), ("OrderNumber", orderNumber), ("price", Req.Money(toPay)));
            });

            // The confirmed gifts with their shipment: {"Data":[VipCartModel + WuLiName, WuLiNum]}.
            app.MapGet("/GetComfirmVIPProduct", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memloginid");
                List<Dictionary<string, object>> gifts = store.VipGifts.Where(g => Same(g.MemLoginID, member)).Select(g => new Dictionary<string, object>
                {
                    { "Guid", g.Guid },
                    { "ProductGuId", g.ProductGuid },
                    { "Name", g.Name },
                    { "OriginalImge", ctx.Image(g.Image) },
                    { "SpecificationName", g.Spec },
                    { "ShopPrice", g.Price },
                    { "BuyPrice", g.Price * g.BuyNumber },
                    { "BuyNumber", g.BuyNumber },
                    { "WuLiName", g.WuLiName },
                    { "WuLiNameType", "" },
                    { "WuLiNum", g.WuLiNum }
                }).ToList();
                return Reply(("return", "200"), ("Data", gifts));
            });

            // ---- the VIP centre (VipContenPage) ----

            // The notes under its perks: {"CommendPeopleCount" (members brought in), "VoucherCount" (vouchers usable now),
            // "FreefreightVouchercount" (those of them that pay the shipping: the free-freight vouchers)}.
            app.MapGet("/GetMemberVoucherInfo", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memloginid");
                List<Voucher> usable = store.Vouchers.Where(v => Same(v.MemLoginID, member) && !v.Used && v.StartTime <= DateTime.Now && DateTime.Now <= v.EndTime).ToList();
                int freeFreight = usable.Count(v => v.FreeFreight);
                return Reply(("CommendPeopleCount", store.Juniors(member).Count.ToString()), ("VoucherCount", (usable.Count - freeFreight).ToString()), ("FreefreightVouchercount", freeFreight.ToString()));
            });

            // Its ticker "X刚刚赚了¥Y": the newest commission earned in the mall (Store.Distribution.cs): {"name","photo","money"}, "" before any.
            app.MapGet("/pintuan/GetfictitiousUser", (Store store) =>
            {
                Order order = store.PaidOrdersOf(store.Members.Where(m => !string.IsNullOrEmpty(m.CommendPeople))).FirstOrDefault(o => store.Commission(o) > 0);
                Member earner = order == null ? null : store.FindMember(store.FindMember(order.MemLoginID).CommendPeople);
                return Reply(("name", earner == null ? "" : earner.MemLoginID), ("photo", earner == null ? "" : earner.Photo ?? ""), ("money", order == null ? "" : Req.Money(store.Commission(order))));
            });

            // ---- free-take ----

            // The running offers, paged: {"Data":[FreeNaProduct]}.
            app.MapGet("/FreenaProduct/FreenaProduct20171018", (HttpContext ctx, Store store) =>
            {
                IEnumerable<Dictionary<string, object>> offers = store.FreeNaProducts
                    .Where(o => store.FreeNaEnd(o) > DateTime.Now && store.FindProduct(o.ProductGuid) != null)
                    .Select(o =>
                    {
                        Product p = store.FindProduct(o.ProductGuid);
                        return new Dictionary<string, object>
                        {
                            { "ProductGuid", p.Guid },
                            { "ProductName", p.Name },
                            { "ProductImg", ctx.Image(p.OriginalImage) },
                            { "TmallUrl", "" },
                            { "ShopPrice", p.ShopPrice },
                            { "Number", o.Number },
                            { "EndTime", store.FreeNaEnd(o).ToString("yyyy-MM-ddTHH:mm:ss") }
                        };
                    });
                return Reply(("return", "200"), ("Data", Req.Page(offers, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10))));
            });

            // How many of the member's team have helped, and the team's size: {"Data":"n","Sum":"m"}.
            app.MapGet("/FreenaProduct/MyTeamCount20171018", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memloginid");
                return Reply(("Data", store.FreeNaHelpers(member).ToString()), ("Sum", store.FreeNaTeam(member).Count.ToString()));
            });

            // The member's team, paged: {"Data":[{Memloginid, Photo, DownLoadDate, IsUser "1" helped / "0" waiting}]}.
            app.MapGet("/FreenaProduct/MyTeam20171018", (HttpContext ctx, Store store) =>
            {
                IEnumerable<Dictionary<string, object>> team = store.FreeNaTeam(ctx.Get("memloginid")).OrderBy(m => m.RegDate).Select(m => new Dictionary<string, object>
                {
                    { "Memloginid", m.MemLoginID },
                    { "Photo", m.Photo ?? "" },
                    { "DownLoadDate", m.RegDate.ToString("yyyy-MM-ddTHH:mm:ss") },
                    { "IsUser", m.LastLoginDate.HasValue ? "1" : "0" }
                });
                return Reply(("Data", Req.Page(team, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10))));
            });

            // Claims an offer once the team has helped enough: {"Data":"200"}; "400" when it cannot be taken.
            app.MapGet("/FreenaProduct/ReceiveFreeNaProduct20171101", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                FreeNaOffer offer = store.FreeNaProducts.FirstOrDefault(o => Same(o.ProductGuid, ctx.Get("productguid")));
                Product p = offer == null ? null : store.FindProduct(offer.ProductGuid);
                Sku sku = p == null ? null : Specs.Find(p, ctx.Get("spec"));
                if (m == null || p == null || store.FreeNaEnd(offer) <= DateTime.Now || store.FreeNaHelpers(m.MemLoginID) < offer.Number
                    || sku == null || sku.Stock < 1 || store.FreeNaClaims.Any(c => Same(c.MemLoginID, m.MemLoginID) && Same(c.ProductGuid, p.Guid)))
                {
                    return Reply(("Data", "400"));
                }
                sku.Stock--;
                store.FreeNaClaims.Add(new FreeNaClaim
                {
                    Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, ProductGuid = p.Guid, SkuGuid = sku.Guid, Spec = Specs.Describe(sku), Helpers = store.FreeNaHelpers(m.MemLoginID),
                    ReceiverName = ctx.Get("recivename"), Mobile = ctx.Get("mobile"), Address = ctx.Get("address"), CreateTime = DateTime.Now
                });
                return Reply(("Data", "200"));
            });

            // The member's claims, paged: {"Data":[FreeNaProductReceive]} (Number: the helpers counted for the claim).
            app.MapGet("/FreenaProduct/FreeNaProductReceive20171019", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("MemLoginID");
                IEnumerable<Dictionary<string, object>> claims = store.FreeNaClaims.Where(c => Same(c.MemLoginID, member)).OrderByDescending(c => c.CreateTime).Select(c =>
                {
                    Product p = store.FindProduct(c.ProductGuid);
                    return new Dictionary<string, object>
                    {
                        { "ProductName", p.Name },
                        { "ProductImg", ctx.Image(p.OriginalImage) },
                        { "Productprice", Req.Money(p.ShopPrice) },
                        { "Number", c.Helpers.ToString() },
                        { "WuLiName", c.WuLiName },
                        { "WuLiNum", c.WuLiNum }
                    };
                });
                return Reply(("Data", Req.Page(claims, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10))));
            });
        }
    }
}
