// The mall server's stand-in: the home's paths (adverts, product strips) and the placeholder pictures.
namespace MallServer
{
    /// <summary>The home page: advertisement lists and the product strips on it.</summary>
    public static class RoutesHome
    {
        private static readonly string[] AdFields = { "Value", "bewrite", "oid", "detail", "code", "shopid", "productguid", "type", "url", "key", "Active", "Country" };

        public static void Map(WebApplication app)
        {
            // An advertisement list by its number: {"ImageList":[ADimg...]}; an unknown number gives an empty list.
            app.MapGet("/ShopGGlist/{id}", (HttpContext ctx, Store store, string id) =>
            {
                List<Dictionary<string, string>> list;
                store.Ads.TryGetValue(id, out list);
                List<Dictionary<string, object>> images = new List<Dictionary<string, object>>();
                int n = 0;
                foreach (Dictionary<string, string> ad in list ?? new List<Dictionary<string, string>>())
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["ID"] = id + "-" + (++n);
                    foreach (string field in AdFields)
                    {
                        string value;
                        ad.TryGetValue(field, out value);
                        item[field] = value ?? "";
                    }
                    item["Value"] = ctx.Image((string)item["Value"]);
                    images.Add(item);
                }
                return Req.Json(new Dictionary<string, object> { { "return", images.Count > 0 ? "200" : "202" }, { "ImageList", images } });
            });

            // The flip strip: products marked for the home page.
            app.MapGet("/product/IndexProduct", (HttpContext ctx, Store store) =>
            {
                return Req.Json(Catalogue.DataList(ctx, store.Products.Where(p => p.IsIndex)));
            });

            // "Guess you like": every product, best sellers first, paged.
            app.MapGet("/product/LikeProduct20171101", (HttpContext ctx, Store store) =>
            {
                IEnumerable<Product> all = store.Products.OrderByDescending(p => p.SaleNumber).ThenBy(p => store.Products.IndexOf(p));
                return Req.Json(Catalogue.DataList(ctx, Req.Page(all, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 18))));
            });

            // The "top" page: recommended products as activity tiles ("http://" + Oimg is the picture).
            app.MapGet("/product/JianHuoProduct", (HttpContext ctx, Store store) =>
            {
                List<Dictionary<string, object>> data = store.Products.Where(p => p.IsCommend).Select(p => new Dictionary<string, object>
                {
                    { "ProductGuid", p.Guid },
                    { "Title", p.Name },
                    { "ActiveDetail", p.Instruction + " ¥" + Req.Money(p.ShopPrice) },
                    { "Oimg", ctx.Image(p.OriginalImage).Replace("http://", "").Replace("https://", "") }
                }).ToList();
                return Req.Json(new Dictionary<string, object> { { "return", data.Count > 0 ? "200" : "202" }, { "Data", data } });
            });

            // Placeholder picture for every seeded image name (a headless app loads nothing, a browser sees a grey square).
            app.MapGet("/images/{name}", (string name) =>
            {
                return Results.Bytes(Convert.FromBase64String(Png), "image/png");
            });
            app.MapGet("/ImgUpload/{**name}", (string name) =>
            {
                return Results.Bytes(Convert.FromBase64String(Png), "image/png");
            });
            // Any other picture it does not hold (those the code names on the mall's own hosts, e.g. images/vip/...): the same.
            app.MapGet("/{**picture:regex(\\.(png|jpg|jpeg|gif)$)}", (string picture) =>
            {
                return Results.Bytes(Convert.FromBase64String(Png), "image/png");
            });
        }

        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGO4e/cuAAVlAqF9Dtc+AAAAAElFTkSuQmCC";
    }
}
