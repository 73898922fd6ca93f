// The mall server's stand-in: the company customers' holiday-gift paths.
namespace MallServer
{
    /// <summary>The paths of the app's Company pages: holiday gift packages for company customers (the company shop, cart and receiver list use the VIP paths, RoutesVip).</summary>
    public static class RoutesCompany
    {
        private static IResult Reply(string result, string msg)
        {
            return Req.Json(new Dictionary<string, object> { { "result", result }, { "Msg", msg } });
        }

        public static void Map(WebApplication app)
        {
            // {"Data":[{HoliDay, ImagePath, IsShow (1: this member may choose), ShowMsg, PTable:[{ProductGuid, ImagePath}]}]}
            app.MapGet("/GetHolidayProduct", (HttpContext ctx, Store store) =>
            {
                bool company = store.IsCompanyCustomer(ctx.Get("memloginid"));
                List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
                foreach (Holiday h in store.Holidays)
                {
                    List<Dictionary<string, object>> table = new List<Dictionary<string, object>>();
                    foreach (string guid in h.Products)
                    {
                        Product p = store.FindProduct(guid);
                        if (p != null)
                        {
                            table.Add(new Dictionary<string, object> { { "ProductGuid", p.Guid }, { "ImagePath", ctx.Image(p.OriginalImage) } });
                        }
                    }
                    data.Add(new Dictionary<string, object>
                    {
                        { "HoliDay", h.Name },
                        { "ImagePath", ctx.Image(h.Image) },
                        { "IsShow", company ? 1 : 0 },
                        { "ShowMsg", company ? "" : "您还不是集团客户，不能领取节日礼包" },
                        { "PTable", table }
                    });
                }
                return Req.Json(new Dictionary<string, object> { { "Data", data } });
            });

            // What the member chose for the holiday: ProductGuid ("" for none), IsChange (may the choice still be made or changed), IsChoose (chosen already), Msg.
            app.MapGet("/CheckIsHoliDayOrder", (HttpContext ctx, Store store) =>
            {
                string id = ctx.Get("Memloginid");
                HolidayOrder order = store.FindHolidayOrder(id, ctx.Get("Holiday"));
                string change = "yes";
                string msg = "";
                if (!store.IsCompanyCustomer(id))
                {
                    change = "no";
                    msg = "您还不是集团客户";
                }
                else if (order != null && order.Shipped)
                {
                    change = "no";
                    msg = "礼包已发货，不能更换";
                }
                else if (order != null)
                {
                    msg = "您已选择过其他套餐，确定更换为此套餐吗？";
                }
                return Req.Json(new Dictionary<string, object>
                {
                    { "ProductGuid", order == null ? "" : order.ProductGuid },
                    { "IsChange", change },
                    { "IsChoose", order == null ? "no" : "yes" },
                    { "Msg", msg }
                });
            });

            // Chooses (or changes to) a package: "200" chosen; "201" this one is chosen already; "202" the chosen one has shipped;
            // "401" not a company customer; "402" no such package for the holiday.
            app.MapGet("/AddHoliDayOrder", (HttpContext ctx, Store store) =>
            {
                string id = ctx.Get("Memloginid");
                Member m = store.FindMember(id);
                if (m == null || !store.IsCompanyCustomer(m.MemLoginID))
                {
                    return Reply("401", "您还不是集团客户，不能选择套餐");
                }
                Holiday h = store.FindHoliday(ctx.Get("Holiday"));
                Product p = store.FindProduct(ctx.Get("ProductGuid"));
                if (h == null || p == null || !h.Products.Any(g => string.Equals(g, p.Guid, StringComparison.OrdinalIgnoreCase)))
                {
                    return Reply("402", "套餐不存在");
                }
                HolidayOrder order = store.FindHolidayOrder(m.MemLoginID, h.Name);
                if (order != null && string.Equals(order.ProductGuid, p.Guid, StringComparison.OrdinalIgnoreCase))
                {
                    return Reply("201", "您已选择此套餐");
                }
                if (order != null && order.Shipped)
                {
                    return Reply("202", "礼包已发货，不能更换");
                }
                if (order == null)
                {
                    order = new HolidayOrder { Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, Holiday = h.Name };
                    store.HolidayOrders.Add(order);
                }
                order.ProductGuid = p.Guid;
                order.CreateTime = DateTime.Now;
                return Reply("200", "选择成功");
            });
        }
    }
}
