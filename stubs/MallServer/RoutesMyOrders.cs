// The mall server's stand-in: kuaidi100's parcel-tracking query, which the phone's network sends here for the order pages.
namespace MallServer
{
    /// <summary>The paths of the member's order pages (lists, receipt, comments, returns, logistics, collections).</summary>
    public static class RoutesMyOrders
    {
        public static void Map(WebApplication app)
        {
            // The parcel-tracking service's query (kuaidi100: the phone asks www.kuaidi100.com/query, which the stand-in
            // answers here) for ?type=<company code>&postid=<number>: {"status":"200","data":[{time,ftime,context}]}, newest
            // step first, for a parcel the store holds; else status "201" and no steps.
            app.MapGet("/query", (HttpContext ctx, Store store) =>
            {
                Shipment s = store.FindShipment(ctx.Get("type"), ctx.Get("postid"));
                if (s == null)
                {
                    return Req.Json(new Dictionary<string, object>
                    {
                        { "message", "快递公司参数异常：单号不存在或者已经过期" },
                        { "nu", ctx.Get("postid") },
                        { "com", ctx.Get("type") },
                        { "status", "201" },
                        { "data", new List<object>() }
                    });
                }
                return Req.Json(new Dictionary<string, object>
                {
                    { "message", "ok" },
                    { "nu", s.Number },
                    { "com", s.CompanyCode },
                    { "status", "200" },
                    { "data", s.Steps.AsEnumerable().Reverse().Select(step => new Dictionary<string, object>
                        {
                            { "time", step.Time.ToString("yyyy-MM-dd HH:mm:ss") },
                            { "ftime", step.Time.ToString("yyyy-MM-dd HH:mm:ss") },
                            { "context", step.Context }
                        }).ToList() }
                });
            });
        }
    }
}
