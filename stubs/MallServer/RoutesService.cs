// The mall server's stand-in: after-sale paths (refunds, comments, uploaded pictures), version check, red-envelope claims.
using System.Text.Json.Nodes;

namespace MallServer
{
    /// <summary>After the sale: refunds, comments, uploaded pictures; and the app version check, red packets.</summary>
    public static class RoutesService
    {
        private static IResult Flag(bool ok)
        {
            return Req.Json(new Dictionary<string, object> { { "return", ok } });
        }

        private static string Text(JsonNode node, string name)
        {
            JsonNode value = node == null ? null : node[name];
            return value == null ? "" : value.ToString().Trim();
        }

        /// <summary>Keeps a Base64 picture ({"content":...}, '+' possibly sent as %2B) and answers {"ImgPath":address}.</summary>
        private static IResult SaveImage(HttpContext ctx, Store store)
        {
            string content = "";
            try
            {
                JsonNode body = JsonNode.Parse(ctx.Body());
                content = Text(body, "content");
            }
            catch (Exception)
            {
                content = ctx.Get("content");
            }
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(content.Replace("%2B", "+").Replace("%2b", "+").Replace(' ', '+'));
            }
            catch (FormatException)
            {
                bytes = null;
            }
            if (bytes == null || bytes.Length == 0)
            {
                return Req.Json(new Dictionary<string, object> { { "return", "400" }, { "ImgPath", "" } });
            }
            string name = "upload" + store.NextId() + ".jpg";
            store.Uploads[name] = bytes;
            return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "ImgPath", ctx.Request.Scheme + "://" + ctx.Request.Host + "/upload/" + name } });
        }

        public static void Map(WebApplication app)
        {
            // Reasons one may give: {"Data":[{"Reason":...}]}.
            app.MapGet("/getrefundreason", (Store store) =>
            {
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "Data", store.RefundReasons.Select(r => new Dictionary<string, object> { { "Reason", r } }).ToList() } });
            });

            // ?OrderID&Productguid&RefundType&RefundMoney&RefundReason&RefundContent&RefundImg&MemloginId...: asks for a refund of
            // a paid order, at most what was paid: {"return":true|false}.
            app.MapGet("/newreturnofgoods0522", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("MemloginId");
                Order o = store.Orders.FirstOrDefault(x => string.Equals(x.Guid, ctx.Get("OrderID"), StringComparison.OrdinalIgnoreCase) && string.Equals(x.MemLoginID, member, StringComparison.OrdinalIgnoreCase));
                decimal money = ctx.GetDecimal("RefundMoney", -1);
                bool ok = o != null && o.PaymentStatus == 2 && o.RefundStatus == 0 && money >= 0 && money <= o.AlreadPayPrice
                    && ctx.Get("RefundReason").Length > 0 && o.Lines.Any(l => string.Equals(l.ProductGuid, ctx.Get("Productguid"), StringComparison.OrdinalIgnoreCase));
                if (ok)
                {
                    o.RefundStatus = 1;
                    store.Refunds.Add(new Refund
                    {
                        Guid = Guid.NewGuid().ToString(),
                        OrderGuid = o.Guid,
                        ProductGuid = ctx.Get("Productguid"),
                        MemLoginID = o.MemLoginID,
                        RefundType = ctx.GetInt("RefundType", 0),
                        RefundMoney = money,
                        RefundReason = ctx.Get("RefundReason"),
                        RefundContent = ctx.Get("RefundContent"),
                        RefundImg = ctx.Get("RefundImg"),
                        CreateTime = DateTime.Now
                    });
                }
                return Flag(ok);
            });

            // POST json=[{OrderGuid,ProductGuid,MemLoginID,CommentType,Comment,imgjson,...}]: comments on received orders, by their
            // buyer or anonymous:
            // "200" kept (the order counts as evaluated), "404" none could be kept.
            app.MapPost("/ProductComment/Add", (HttpContext ctx, Store store) =>
            {
                JsonArray items = null;
                try
                {
                    items = JsonNode.Parse(ctx.Get("json")) as JsonArray;
                }
                catch (Exception)
                {
                }
                int kept = 0;
                foreach (JsonNode item in items ?? new JsonArray())
                {
                    string member = Text(item, "MemLoginID");
                    // An anonymous comment ("匿名买家", ShopCommentPage's other button) is the order's buyer's, under that name.
                    Order o = store.Orders.FirstOrDefault(x => string.Equals(x.Guid, Text(item, "OrderGuid"), StringComparison.OrdinalIgnoreCase) && (member == "匿名买家" || string.Equals(x.MemLoginID, member, StringComparison.OrdinalIgnoreCase)));
                    if (o == null || o.OderStatus != 3)
                    {
                        continue;
                    }
                    int type;
                    int.TryParse(Text(item, "CommentType"), out type);
                    store.Comments.Add(new Comment
                    {
                        Guid = Guid.NewGuid().ToString(),
                        OrderGuid = o.Guid,
                        ProductGuid = Text(item, "ProductGuid"),
                        MemLoginID = member,
                        CommentType = type,
                        Text = Text(item, "Comment"),
                        Images = Text(item, "imgjson"),
                        CommentTime = DateTime.Now
                    });
                    o.IsBuyComment = 1;
                    kept++;
                }
                return Req.Json(new Dictionary<string, object> { { "return", kept > 0 ? "200" : "404" } });
            });

            app.MapPost("/ProductComment/ImgSave", (Func<HttpContext, Store, IResult>)SaveImage);
            app.MapPost("/ProductComment/RefundImgSave", (Func<HttpContext, Store, IResult>)SaveImage);
            app.MapPost("/ProductComment/WiXinQRcodeImgSave", (Func<HttpContext, Store, IResult>)SaveImage);

            // An uploaded picture.
            app.MapGet("/upload/{name}", (Store store, string name) =>
            {
                byte[] bytes;
                return store.Uploads.TryGetValue(name, out bytes) ? Results.Bytes(bytes, "image/jpeg") : Results.NotFound();
            });

            // The newest app version for ?type=Android|IOS: {"Data":{"Revision","Detail"}}.
            app.MapGet("/GetAPPRevision20171108", (HttpContext ctx, Store store) =>
            {
                Dictionary<string, string> revision;
                store.AppRevisions.TryGetValue(ctx.Get("type"), out revision);
                return Req.Json(new Dictionary<string, object>
                {
                    { "return", revision == null ? "404" : "200" },
                    { "Data", revision ?? new Dictionary<string, string> { { "Revision", "" }, { "Detail", "" } } }
                });
            });

            // Claiming the red packet the back office gave the member: {"result":"200","Money"} (it joins the red-envelope
            // balance), else "400" and a Message.
            app.MapGet("/AddHongBao", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                decimal money;
                if (m == null || !store.HongbaoToClaim.Remove(m.MemLoginID, out money))
                {
                    return Req.Json(new Dictionary<string, object> { { "result", "400" }, { "Message", m == null ? "请先登录" : "暂无可领取的红包" } });
                }
                store.HongbaoOf(m.MemLoginID).Surplus += money;
                store.HongbaoOf(m.MemLoginID).Cmoney += money;
                return Req.Json(new Dictionary<string, object> { { "result", "200" }, { "Money", Req.Money(money) } });
            });
        }
    }
}
