// The mall server's stand-in: the catalogue paths (categories, product lists, search, details, specifications, collections).
namespace MallServer
{
    /// <summary>Categories, product lists, search, product details, specifications, stock, collections.</summary>
    public static class RoutesCatalogue
    {
        private static Dictionary<string, object> List(string key, object items)
        {
            return new Dictionary<string, object> { { "return", "200" }, { key, items } };
        }

        private static IResult Return(string code)
        {
            return Req.Json(new Dictionary<string, object> { { "return", code } });
        }

        public static Dictionary<string, object> ProductDetail(HttpContext ctx, Store store, Product p)
        {
            Dictionary<string, object> json = Catalogue.ProductJson(ctx, p);
            List<string> images = (p.MultiImages.Count > 0 ? p.MultiImages : new List<string> { p.OriginalImage }).Select(i => ctx.Image(i)).ToList();
            json["MultiImages"] = string.Join(",", images);
            json["Wap_desc"] = "<p>" + p.Instruction + "</p>" + string.Concat(images.Select(i => "<img src=\"" + i + "\" />"));
            json["MemLoginID"] = p.ShopID;
            json["ProductNum"] = p.ProductNum;
            json["IsSell"] = p.IsSell;
            json["ShopInfoModel"] = new Dictionary<string, object> { { "ShopID", p.ShopID }, { "ShopName", p.ShopName }, { "IsClose", store.ClosedShops.Contains(p.ShopID) ? 1 : 0 } };
            json["SuiFei"] = p.SuiFei;
            json["BuyCount"] = p.SaleNumber;
            json["FeeDesc"] = "满" + Req.Money(store.ShippingFee.FreeAbove) + "包邮，否则运费" + Req.Money(store.ShippingFee.Fee);
            json["Specifications"] = string.Join(";", p.Specifications.Select(s => s.Name + ":" + string.Join(",", s.Values)));
            return json;
        }

        /// <summary>The app's SpecificationProudct list: one entry per group, each with its values and their stock.</summary>
        public static List<Dictionary<string, object>> SpecificationGroups(HttpContext ctx, Product p)
        {
            List<Dictionary<string, object>> groups = new List<Dictionary<string, object>>();
            for (int g = 0; g < p.Specifications.Count; g++)
            {
                SpecGroup group = p.Specifications[g];
                List<Dictionary<string, object>> values = new List<Dictionary<string, object>>();
                for (int v = 0; v < group.Values.Count; v++)
                {
                    int stock = Specs.Matching(p, new Dictionary<int, string> { { g, group.Values[v] } }).Sum(s => s.Stock);
                    values.Add(SpecValue(p, g, v, stock));
                }
                groups.Add(new Dictionary<string, object>
                {
                    { "Specid", Specs.GroupId(g) },
                    { "SpecValueName", group.Name },
                    { "Specification", values }
                });
            }
            return groups;
        }

        /// <summary>
        /// The older SpecificationProudctList (PinTuanLiji): one row per SKU, its group names, value names and value ids
        /// as parallel comma lists. The first place is the colour ("颜色" group, empty when the product has none), then
        /// the other groups; at least two places. No rows for a product without specifications.
        /// </summary>
        public static List<Dictionary<string, object>> SpecificationRows(HttpContext ctx, Product p)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            if (p.Specifications.Count == 0)
            {
                return rows;
            }
            List<int> places = Enumerable.Range(0, p.Specifications.Count).ToList();
            if (p.Specifications[0].Name != "颜色")
            {
                places.Insert(0, -1);
            }
            while (places.Count < 2)
            {
                places.Add(-1);
            }
            foreach (Sku sku in p.Skus)
            {
                string[] values = Specs.Values(sku);
                List<string> groupNames = new List<string>(), valueNames = new List<string>(), ids = new List<string>();
                foreach (int g in places)
                {
                    bool has = g >= 0 && g < values.Length;
                    groupNames.Add(g >= 0 ? p.Specifications[g].Name : "");
                    valueNames.Add(has ? values[g] : "");
                    ids.Add(has ? Specs.ValueId(g, p.Specifications[g].Values.IndexOf(values[g])).ToString() : "");
                }
                rows.Add(new Dictionary<string, object>
                {
                    { "ProductGuid", p.Guid },
                    { "SpecName", string.Join(",", groupNames) },
                    { "SpecValue", string.Join(",", valueNames) },
                    { "SpecValueId", string.Join(",", ids) },
                    { "GoodsImage", ctx.Image(p.SmallImage) },
                    { "GoodsPrice", sku.Price }
                });
            }
            return rows;
        }

        private static Dictionary<string, object> SpecValue(Product p, int g, int v, int stock)
        {
            return new Dictionary<string, object>
            {
                { "Specid", Specs.GroupId(g) },
                { "SpecName", p.Specifications[g].Name },
                { "SpecValueid", Specs.ValueId(g, v) },
                { "SpecValueName", p.Specifications[g].Values[v] },
                { "GoodsStock", stock },
                { "Imagepath", "" }
            };
        }

        public static void Map(WebApplication app)
        {
            // Categories under a parent id (0: the top level, plus the brand entry): {"productcatagory":[{ID,Name,Code,...}]}.
            app.MapGet("/productcatagory/{parentId:int}", (HttpContext ctx, Store store, int parentId) =>
            {
                List<Dictionary<string, object>> list = store.Categories.Where(c => c.ParentID == parentId)
                    .Select(c => new Dictionary<string, object> { { "ID", c.ID }, { "Name", c.Name }, { "Code", c.Code }, { "ParentID", c.ParentID }, { "ImageUrlFirst", ctx.Image(c.Image) } })
                    .ToList();
                if (parentId == 0 && store.Products.Any(p => !string.IsNullOrEmpty(p.Brand)))
                {
                    list.Add(new Dictionary<string, object> { { "ID", 0 }, { "Name", "品牌" }, { "Code", "" }, { "ParentID", 0 }, { "ImageUrlFirst", "" } });
                }
                return Req.Json(List("productcatagory", list));
            });

            // The second level of a top category with the third level as children: {"Data":[{Name,Code,children:[...]}]}.
            app.MapGet("/ActionProductListType", (HttpContext ctx, Store store) =>
            {
                int parent = ctx.GetInt("ParentID", -1);
                List<Dictionary<string, object>> data = store.Categories.Where(c => c.ParentID == parent).Select(c => new Dictionary<string, object>
                {
                    { "ID", c.ID },
                    { "Name", c.Name },
                    { "Code", c.Code },
                    { "children", store.Categories.Where(x => x.ParentID == c.ID).Select(x => new Dictionary<string, object>
                        {
                            { "ID", x.ID }, { "Name", x.Name }, { "Code", x.Code }, { "ImageUrlFirst", ctx.Image(x.Image) }
                        }).ToList() }
                }).ToList();
                return Req.Json(List("Data", data));
            });

            // The children of a category three to a row: {"productcatagory":[{Name1,code1,Name2,code2,Name3,code3}]}.
            app.MapGet("/productcatagorynew/{id:int}", (Store store, int id) =>
            {
                List<Category> children = store.Categories.Where(c => c.ParentID == id).ToList();
                List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
                for (int i = 0; i < children.Count; i += 3)
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int k = 0; k < 3; k++)
                    {
                        Category c = i + k < children.Count ? children[i + k] : null;
                        row["Name" + (k + 1)] = c == null ? null : c.Name;
                        row["code" + (k + 1)] = c == null ? null : c.Code;
                    }
                    rows.Add(row);
                }
                return Req.Json(List("productcatagory", rows));
            });

            // Brands: {"DataList":[{"name":"pinpai","data":[Brand]}, {"name":<country>,"data":[Brand]}...]}; a brand's country is its products'.
            app.MapGet("/product/GetPinPai", (HttpContext ctx, Store store) =>
            {
                var brands = store.Brands.Select(b => new
                {
                    Brand = b,
                    Country = store.Products.Where(p => p.Brand == b.Name).Select(p => p.Country).FirstOrDefault()
                }).ToList();
                Func<Brand, string, Dictionary<string, object>> brand = (b, country) => new Dictionary<string, object>
                {
                    { "Name", b.Name }, { "Logo", ctx.Image(b.Logo) }, { "Keywords", b.Keywords }, { "WebSite", b.WebSite ?? "" }, { "Country", country }
                };
                List<Dictionary<string, object>> groups = new List<Dictionary<string, object>>
                {
                    new Dictionary<string, object> { { "name", "pinpai" }, { "data", brands.Select(b => brand(b.Brand, b.Country)).ToList() } }
                };
                foreach (var byCountry in brands.GroupBy(b => b.Country ?? ""))
                {
                    groups.Add(new Dictionary<string, object> { { "name", byCountry.Key }, { "data", byCountry.Select(b => brand(b.Brand, b.Country)).ToList() } });
                }
                return Req.Json(List("DataList", groups));
            });

            // The luxury hall's sections are named by the words of their products (ShopGGlist/50's bewrite, CodeName here).
            // A section's brands, those with products under its name: {"Data":[{Name,Logo,Keywords}]}, paged by pageid, pagesize.
            app.MapGet("/getLuxuryBrand", (HttpContext ctx, Store store) =>
            {
                List<Product> found = Catalogue.Search(store, ctx.Get("CodeName")).ToList();
                List<Dictionary<string, object>> data = Req.Page(store.Brands.Where(b => found.Any(p => p.Brand == b.Name)), ctx.GetInt("pageid", 1), ctx.GetInt("pagesize", 4))
                    .Select(b => new Dictionary<string, object> { { "Name", b.Name }, { "Logo", ctx.Image(b.Logo) }, { "Keywords", b.Keywords } }).ToList();
                return Req.Json(List("Data", data));
            });

            // A section's products, best sellers first: {"Data":[Product]}, paged by pageid, pagesize.
            app.MapGet("/GetluxuryProductListByCode", (HttpContext ctx, Store store) =>
            {
                IEnumerable<Product> found = Catalogue.Search(store, ctx.Get("CodeName")).OrderByDescending(p => p.SaleNumber);
                return Req.Json(Catalogue.DataList(ctx, Req.Page(found, ctx.GetInt("pageid", 1), ctx.GetInt("pagesize", 6))));
            });

            // Products of a category code (and its sub-categories): sorts, isASC, pageIndex, pageCount.
            app.MapGet("/product/newlist1201/{code?}", (HttpContext ctx, Store store, string code) =>
            {
                return Req.Json(Catalogue.SortedPage(ctx, store, Catalogue.InCategory(store, code), 12));
            });

            // Search by words (name, brand, category, country, shop): name, sorts, isASC, pageIndex, pageCount.
            Func<HttpContext, Store, IResult> search = (ctx, store) =>
            {
                string name = ctx.Get("name");
                if (name.Length > 0 && ctx.GetInt("pageIndex", 1) == 1)
                {
                    store.SearchHistory.Remove(name);
                    store.SearchHistory.Insert(0, name);
                }
                return Req.Json(Catalogue.SortedPage(ctx, store, Catalogue.Search(store, name), 20));
            };
            app.MapGet("/Productsearch", search);
            app.MapGet("/productsearchbiaozhun", search);

            // Suggestions while typing: {"Result":[{"Text":...}]} from earlier searches, product, brand and category names.
            app.MapGet("/QueryHistory/GetList", (HttpContext ctx, Store store) =>
            {
                string text = ctx.Get("Text");
                IEnumerable<string> names = store.SearchHistory
                    .Concat(store.Categories.Select(c => c.Name))
                    .Concat(store.Products.Select(p => p.Brand))
                    .Concat(store.Products.Select(p => p.Name));
                List<Dictionary<string, object>> result = names.Where(n => text.Length > 0 && !string.IsNullOrEmpty(n) && n.Contains(text, StringComparison.OrdinalIgnoreCase))
                    .Distinct().Take(10).Select(n => new Dictionary<string, object> { { "Text", n } }).ToList();
                return Req.Json(List("Result", result));
            });

            // A shop's products: shopid, sorts, isASC, pageIndex, pageCount.
            Func<HttpContext, Store, IResult> shopList = (ctx, store) =>
            {
                string shop = ctx.Get("shopid");
                return Req.Json(Catalogue.SortedPage(ctx, store, store.Products.Where(p => string.Equals(p.ShopID, shop, StringComparison.OrdinalIgnoreCase)), 20));
            };
            app.MapGet("/shop/productlist", shopList);
            app.MapGet("/shop/productlist1201", shopList);

            // Products from one country (oid is the country's name): pageIndex, pageCount.
            app.MapGet("/product/getProductByAddress", (HttpContext ctx, Store store) =>
            {
                string country = ctx.Get("oid");
                return Req.Json(Catalogue.SortedPage(ctx, store, store.Products.Where(p => p.Country == country), 20));
            });

            // The members' area: products with a member discount, optionally matching name.
            app.MapGet("/member/ProductList", (HttpContext ctx, Store store) =>
            {
                IEnumerable<Product> found = Catalogue.Search(store, ctx.Get("name")).Where(p => p.WdgradeCashbackP1 > 0);
                return Req.Json(Catalogue.SortedPage(ctx, store, found, 10));
            });

            // One product: {"ProductInfo":{...}}; "404" for an unknown guid. The product page (product0626) reads
            // FavourableHongBao as the red-envelope rate in percent; the other pages read it as an amount per item.
            Func<HttpContext, Store, string, bool, IResult> detail = (ctx, store, guid, rate) =>
            {
                Product p = store.FindProduct(guid);
                if (p == null)
                {
                    return Return("404");
                }
                Dictionary<string, object> info = ProductDetail(ctx, store, p);
                if (rate)
                {
                    info["FavourableHongBao"] = store.HongbaoRate(p);
                }
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "ProductInfo", info } });
            };
            app.MapGet("/product0626/{guid}", (HttpContext ctx, Store store, string guid) => detail(ctx, store, guid, true));
            app.MapGet("/product/{guid:guid}", (HttpContext ctx, Store store, Guid guid) => detail(ctx, store, guid.ToString(), false));

            // Whether member prices are shown: {"IsPrice":"1"} while any product has a member discount.
            app.MapGet("/IsLine", (Store store) =>
            {
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "IsPrice", store.Products.Any(p => p.WdgradeCashbackP1 > 0) ? "1" : "0" } });
            });

            // A product was opened for buying (id: the device, produgtguid: the product): counted.
            app.MapGet("/OpenProduct", (HttpContext ctx, Store store) =>
            {
                Product p = store.FindProduct(ctx.Get("produgtguid"));
                if (p == null)
                {
                    return Return("404");
                }
                p.Views++;
                return Return("200");
            });

            // A product's specification groups and values with their stock: {"SpecificationProudct":[...]}, and the same
            // as one row per SKU: {"SpecificationProudctList":[{SpecName,SpecValue,SpecValueId,...}]}.
            Func<HttpContext, Store, string, IResult> specList = (ctx, store, guid) =>
            {
                Product p = store.FindProduct(guid);
                Dictionary<string, object> json = List("SpecificationProudct", p == null ? new List<Dictionary<string, object>>() : SpecificationGroups(ctx, p));
                json["SpecificationProudctList"] = p == null ? new List<Dictionary<string, object>>() : SpecificationRows(ctx, p);
                return Req.Json(json);
            };
            app.MapGet("/SpecificationList1226/{guid}", specList);
            app.MapGet("/SpecificationList/{guid}", specList);

            // The chosen combination (?Detail=name,valueId|name,valueId): {"Specification":{GoodsStock,GoodsPrice,...}}, null when there is none.
            app.MapGet("/Specification/{guid}", (HttpContext ctx, Store store, string guid) =>
            {
                Product p = store.FindProduct(guid);
                Sku sku = p == null ? null : Specs.Find(p, ctx.Get("Detail"));
                object spec = null;
                if (sku != null)
                {
                    spec = new Dictionary<string, object>
                    {
                        { "Guid", sku.Guid },
                        { "ProductGuid", p.Guid },
                        { "SpecName", string.Join(",", p.Specifications.Select(s => s.Name)) },
                        { "SpecValueName", sku.Spec },
                        { "GoodsStock", sku.Stock },
                        { "GoodsPrice", sku.Price }
                    };
                }
                return Req.Json(new Dictionary<string, object> { { "return", sku == null ? "404" : "200" }, { "Specification", spec } });
            });

            // With the values chosen so far (specname: value ids, comma separated), the values of the other groups that
            // no longer lead to stock: {"SpecificationProudct":[{SpecName,SpecValueid,...}]}.
            app.MapGet("/GetGoodsStockByGuid", (HttpContext ctx, Store store) =>
            {
                Product p = store.FindProduct(ctx.Get("ProductGuid"));
                List<Dictionary<string, object>> unavailable = new List<Dictionary<string, object>>();
                if (p != null)
                {
                    Dictionary<int, string> chosen = new Dictionary<int, string>();
                    foreach (string id in ctx.Get("specname").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    {
                        (int, int)? pos = Specs.Decode(p, id);
                        if (pos.HasValue)
                        {
                            chosen[pos.Value.Item1] = p.Specifications[pos.Value.Item1].Values[pos.Value.Item2];
                        }
                    }
                    for (int g = 0; g < p.Specifications.Count; g++)
                    {
                        if (chosen.ContainsKey(g))
                        {
                            continue;
                        }
                        for (int v = 0; v < p.Specifications[g].Values.Count; v++)
                        {
                            Dictionary<int, string> with = new Dictionary<int, string>(chosen) { { g, p.Specifications[g].Values[v] } };
                            int stock = Specs.Matching(p, with).Sum(s => s.Stock);
                            if (stock <= 0)
                            {
                                unavailable.Add(SpecValue(p, g, v, 0));
                            }
                        }
                    }
                }
                return Req.Json(List("SpecificationProudct", unavailable));
            });

            // Is the product in the member's collection: {"return":true|false}.
            app.MapGet("/collectcheck", (HttpContext ctx, Store store) =>
            {
                bool found = store.Collects.Any(c => c.MemLoginID == ctx.Get("MemLoginID") && string.Equals(c.ProductGuid, ctx.Get("ProductGuid"), StringComparison.OrdinalIgnoreCase));
                return Req.Json(new Dictionary<string, object> { { "return", found } });
            });

            // Adds to the collection: "202" added, "300" already there or unknown member/product.
            app.MapGet("/collect", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                Product p = store.FindProduct(ctx.Get("productGuid"));
                if (m == null || p == null || store.Collects.Any(c => c.MemLoginID == m.MemLoginID && c.ProductGuid == p.Guid))
                {
                    return Return("300");
                }
                store.Collects.Add(new Collect { Guid = Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, ProductGuid = p.Guid, CollectTime = DateTime.Now });
                return Return("202");
            });

            // Removes a product (Guid is the product's guid) from the collection: "200", "404".
            app.MapGet("/mycollect/delete", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("MemLoginID");
                string guid = ctx.Get("Guid");
                int removed = store.Collects.RemoveAll(c => string.Equals(c.MemLoginID, member, StringComparison.OrdinalIgnoreCase)
                    && (string.Equals(c.ProductGuid, guid, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Guid, guid, StringComparison.OrdinalIgnoreCase)));
                return Return(removed > 0 ? "200" : "404");
            });

            // The member's collection, newest first, paged: {"Data":[Collect]}.
            app.MapGet("/CollectList", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("MemLoginID");
                List<Dictionary<string, object>> data = Req.Page(store.Collects.Where(c => string.Equals(c.MemLoginID, member, StringComparison.OrdinalIgnoreCase)).OrderByDescending(c => c.CollectTime),
                    ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10)).Select(c =>
                    {
                        Product p = store.FindProduct(c.ProductGuid);
                        return new Dictionary<string, object>
                        {
                            { "Guid", c.Guid },
                            { "ProductGuid", c.ProductGuid },
                            { "MemLoginID", c.MemLoginID },
                            { "ProductName", p.Name },
                            { "Name", p.Name },
                            { "ShopPrice", p.ShopPrice },
                            { "MarketPrice", p.MarketPrice },
                            { "OriginalImage", ctx.Image(p.OriginalImage) },
                            { "SmallImage", ctx.Image(p.SmallImage) },
                            { "CollectTime", c.CollectTime.ToString("yyyy-MM-dd HH:mm:ss") }
                        };
                    }).ToList();
                return Req.Json(List("Data", data));
            });

            // The shops a member collected (seeded by the back office; no page of the app collects a shop), paged:
            // {"Data":[ShopCollect]}.
            app.MapGet("/ShopCollectList", (HttpContext ctx, Store store) =>
            {
                List<string> shops;
                store.ShopCollects.TryGetValue(ctx.Get("MemLoginID"), out shops);
                List<Dictionary<string, object>> data = Req.Page(shops ?? new List<string>(), ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10)).Select(id =>
                {
                    Shop shop = store.Shops.FirstOrDefault(x => x.ShopID == id) ?? new Shop { ShopID = id };
                    return new Dictionary<string, object>
                    {
                        { "ShopID", shop.ShopID },
                        { "ShopName", shop.ShopName ?? "" },
                        { "Banner", ctx.Image(shop.Banner) },
                        { "MainGoods", shop.MainGoods ?? "" },
                        { "MemLoginID", ctx.Get("MemLoginID") }
                    };
                }).ToList();
                return Req.Json(List("Data", data));
            });

            // ?shopid&MemLoginID: "200" removed from the member's collected shops, "404" not collected.
            app.MapGet("/Shopcollect/delete", (HttpContext ctx, Store store) =>
            {
                List<string> shops;
                return Return(store.ShopCollects.TryGetValue(ctx.Get("MemLoginID"), out shops) && shops.Remove(ctx.Get("shopid")) ? "200" : "404");
            });
        }
    }
}
