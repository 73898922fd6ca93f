// The mall server's stand-in: how products are shown to the app and listed, and how a specification choice names a SKU.
namespace MallServer
{
    /// <summary>How products are shown to the app (the fields of its Product model) and listed.</summary>
    public static class Catalogue
    {
        public static Dictionary<string, object> ProductJson(HttpContext ctx, Product p)
        {
            return new Dictionary<string, object>
            {
                { "Guid", p.Guid },
                { "Name", p.Name },
                { "ShopPrice", p.ShopPrice },
                { "MarketPrice", p.MarketPrice },
                { "WdgradeCashbackP1", p.WdgradeCashbackP1 },
                { "SmallImage", ctx.Image(p.SmallImage) },
                { "OriginalImage", ctx.Image(p.OriginalImage) },
                { "ProductCategoryCode", p.ProductCategoryCode },
                { "Brand", p.Brand },
                { "Country", p.Country },
                { "ShopID", p.ShopID },
                { "ShopName", p.ShopName },
                { "SaleNumber", p.SaleNumber },
                { "RepertoryCount", p.Stock },
                { "Unit", p.Unit },
                { "Weight", p.Weight },
                { "Instruction", p.Instruction },
                // The red envelope one item may use at the product's own price (the product page's answer gives the rate).
                { "FavourableHongBao", ctx.RequestServices.GetRequiredService<Store>().HongbaoFor(p, p.ShopPrice) }
            };
        }

        /// <summary>{"return":"200","Data":[products]} ("202" and an empty list when there are none).</summary>
        public static Dictionary<string, object> DataList(HttpContext ctx, IEnumerable<Product> products)
        {
            List<Dictionary<string, object>> data = products.Select(p => ProductJson(ctx, p)).ToList();
            return new Dictionary<string, object> { { "return", data.Count > 0 ? "200" : "202" }, { "ImgPath", "" }, { "Data", data } };
        }

        /// <summary>Orders by the app's sort names (modifytime, shopprice, SaleNumber) and the isASC flag.</summary>
        public static IEnumerable<Product> Sort(Store store, IEnumerable<Product> products, string sorts, bool asc)
        {
            string key = (sorts ?? "").Trim().ToLowerInvariant();
            Func<Product, decimal> by;
            if (key == "shopprice")
            {
                by = p => p.ShopPrice;
            }
            else if (key == "salenumber")
            {
                by = p => p.SaleNumber;
            }
            else
            {
                // modifytime: the seed lists older products first.
                by = p => store.Products.IndexOf(p);
            }
            return asc ? products.OrderBy(by) : products.OrderByDescending(by);
        }

        /// <summary>Sorted (sorts, isASC) and paged (pageIndex, pageCount) from the request.</summary>
        public static Dictionary<string, object> SortedPage(HttpContext ctx, Store store, IEnumerable<Product> products, int defaultCount)
        {
            IEnumerable<Product> sorted = Sort(store, products, ctx.Get("sorts"), ctx.GetBool("isASC", false));
            return DataList(ctx, Req.Page(sorted, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", defaultCount)));
        }

        /// <summary>Products in the category with this code or under it (all products for an empty code).</summary>
        public static IEnumerable<Product> InCategory(Store store, string code)
        {
            code = (code ?? "").Trim();
            return store.Products.Where(p => code.Length == 0 || (p.ProductCategoryCode ?? "").StartsWith(code));
        }

        /// <summary>Products whose name, brand, category name, country or shop name holds the words.</summary>
        public static IEnumerable<Product> Search(Store store, string text)
        {
            text = (text ?? "").Trim();
            if (text.Length == 0)
            {
                return store.Products;
            }
            return store.Products.Where(p =>
            {
                // The product's category and the ones above it (their codes are prefixes of its code).
                string categories = string.Join(" ", store.Categories.Where(x => !string.IsNullOrEmpty(x.Code) && (p.ProductCategoryCode ?? "").StartsWith(x.Code)).Select(x => x.Name));
                string hay = p.Name + " " + p.Brand + " " + categories + " " + p.Country + " " + p.ShopName;
                return text.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(w => hay.Contains(w, StringComparison.OrdinalIgnoreCase));
            });
        }
    }
}

namespace MallServer
{
    /// <summary>
    /// Specification ids as the app sees them: group g (0-based) of a product has Specid g+1 and its
    /// value v has SpecValueid (g+1)*100+v+1, so "颜色:白色" of the first group is 101.
    /// </summary>
    public static class Specs
    {
        public static int GroupId(int g)
        {
            return g + 1;
        }

        public static int ValueId(int g, int v)
        {
            return (g + 1) * 100 + v + 1;
        }

        /// <summary>The (group, value) positions of a value id, or null when the product has no such value.</summary>
        public static (int, int)? Decode(Product p, string valueId)
        {
            int id;
            if (!int.TryParse((valueId ?? "").Trim(), out id))
            {
                return null;
            }
            int g = id / 100 - 1;
            int v = id % 100 - 1;
            if (g < 0 || g >= p.Specifications.Count || v < 0 || v >= p.Specifications[g].Values.Count)
            {
                return null;
            }
            return (g, v);
        }

        /// <summary>The value names of a SKU, one per group.</summary>
        public static string[] Values(Sku sku)
        {
            return (sku.Spec ?? "").Split(',');
        }

        /// <summary>SKUs that carry every chosen value (group position -> value name).</summary>
        public static IEnumerable<Sku> Matching(Product p, Dictionary<int, string> chosen)
        {
            return p.Skus.Where(s =>
            {
                string[] values = Values(s);
                return chosen.All(c => c.Key < values.Length && values[c.Key] == c.Value);
            });
        }

        /// <summary>
        /// The SKU named by the app's "name,valueId|name,valueId" text (the ids decide; a value name
        /// alone is also understood), or by a plain "name,name" list. Null when it names none.
        /// </summary>
        public static Sku Find(Product p, string detail)
        {
            if (p.Specifications.Count == 0)
            {
                return p.Skus.FirstOrDefault();
            }
            Dictionary<int, string> chosen = new Dictionary<int, string>();
            string text = (detail ?? "").Trim();
            if (text.Contains("|") || text.Split(',').Any(part => Decode(p, part) != null))
            {
                foreach (string pair in text.Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split(',');
                    (int, int)? pos = parts.Length > 1 ? Decode(p, parts[parts.Length - 1]) : null;
                    if (pos.HasValue)
                    {
                        chosen[pos.Value.Item1] = p.Specifications[pos.Value.Item1].Values[pos.Value.Item2];
                    }
                    else
                    {
                        AddByName(p, chosen, parts[0]);
                    }
                }
            }
            else
            {
                foreach (string name in text.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    AddByName(p, chosen, name);
                }
            }
            if (chosen.Count != p.Specifications.Count)
            {
                return null;
            }
            return Matching(p, chosen).FirstOrDefault();
        }

        private static void AddByName(Product p, Dictionary<int, string> chosen, string name)
        {
            name = name.Trim();
            for (int g = 0; g < p.Specifications.Count; g++)
            {
                if (!chosen.ContainsKey(g) && p.Specifications[g].Values.Contains(name))
                {
                    chosen[g] = name;
                    return;
                }
            }
        }

        /// <summary>The value names "红色,大号" of a SKU as the cart and orders show them.</summary>
        public static string Describe(Sku sku)
        {
            return sku == null ? "" : sku.Spec ?? "";
        }
    }
}
