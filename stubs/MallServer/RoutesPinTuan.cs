// The mall server's stand-in: the group-buying paths (offers, teams, team orders).
namespace MallServer
{
    /// <summary>The paths of the app's PinTuan pages: the group-buy offers, teams and their orders.</summary>
    public static class RoutesPinTuan
    {
        private static IResult Data(object data, params (string, object)[] more)
        {
            Dictionary<string, object> reply = new Dictionary<string, object> { { "return", "200" }, { "Data", data } };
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

        /// <summary>The product's pictures as the app wants them: comma separated, without the extension (it adds "_300x300.jpg").</summary>
        private static string Images(HttpContext ctx, Product p)
        {
            return string.Join(",", p.MultiImages.Select(i => ctx.Image(Path.ChangeExtension(i, null))));
        }

        /// <summary>An offer as the app's PinTuan model reads it.</summary>
        private static Dictionary<string, object> OfferJson(HttpContext ctx, Store store, PinTuanOffer o)
        {
            Product p = store.FindProduct(o.ProductGuid);
            List<PinTuanMember> joined = store.Teams.Where(t => t.ProductGuid == o.ProductGuid).SelectMany(t => store.Joined(t)).ToList();
            return new Dictionary<string, object>
            {
                { "Productguid", p.Guid },
                { "name", p.Name },
                { "Detail", o.Detail ?? p.Instruction ?? "" },
                { "MultiImages", Images(ctx, p) },
                { "ShopPrice", p.ShopPrice },
                { "tuanzhangWD", o.TuanzhangWD },
                { "tuanyuanWD", o.TuanyuanWD },
                { "Number", o.Number },
                { "RepertoryCount", p.Stock },
                { "tadayNum", joined.Count(m => m.Joined.Date == DateTime.Today) },
                { "sumnum", joined.Count },
                { "EndTime", o.EndTime.ToString("yyyy-MM-ddTHH:mm:ss") }
            };
        }

        /// <summary>A team as the app's PinTuanTeam model reads it, with the price the member's own order came to.</summary>
        private static Dictionary<string, object> TeamJson(HttpContext ctx, Store store, PinTuanTeam t, string member)
        {
            Product p = store.FindProduct(t.ProductGuid);
            Member leader = store.FindMember(t.Leader);
            PinTuanMember mine = t.Members.FirstOrDefault(m => Same(m.MemLoginID, member));
            Order order = mine == null ? null : store.Orders.FirstOrDefault(o => o.OrderNumber == mine.OrderNumber);
            return new Dictionary<string, object>
            {
                { "Tid", t.Tid },
                { "Productguid", t.ProductGuid },
                { "Name", p == null ? "" : p.Name },
                { "MultiImages", p == null ? "" : Images(ctx, p) },
                { "Tmemlogid", t.Leader },
                { "Photo", ctx.Image(leader == null ? "" : leader.Photo) },
                { "joincount", store.Joined(t).Count },
                { "State", store.TeamState(t) },
                { "ShouldPayPrice", order == null ? 0m : order.ShouldPayPrice }
            };
        }

        public static void Map(WebApplication app)
        {
            // The offers, paged: {"Data":[PinTuan]}.
            app.MapGet("/pintuan/Getpintuanproduct", (HttpContext ctx, Store store) =>
            {
                List<PinTuanOffer> live = store.PinTuans.Where(o => o.EndTime > DateTime.Now && store.FindProduct(o.ProductGuid) != null).ToList();
                return Data(Req.Page(live, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10)).Select(o => OfferJson(ctx, store, o)).ToList());
            });

            // One offer: {"Data":PinTuan}; Data null for an unknown product.
            app.MapGet("/pintuan/GetPinTuanProductByProductguid", (HttpContext ctx, Store store) =>
            {
                PinTuanOffer offer = store.FindPinTuan(ctx.Get("productguid"));
                if (offer == null || store.FindProduct(offer.ProductGuid) == null)
                {
                    return Req.Json(new Dictionary<string, object> { { "return", "404" }, { "Data", null } });
                }
                return Data(OfferJson(ctx, store, offer));
            });

            // The open teams of a product that others may join (the leader has paid), oldest first: {"Data":[PinTuanTeam]}.
            app.MapGet("/pintuan/GetallTeamBuyProduct", (HttpContext ctx, Store store) =>
            {
                string guid = ctx.Get("productguid");
                return Data(store.Teams.Where(t => Same(t.ProductGuid, guid) && store.TeamState(t) == 0 && store.Joined(t).Count > 0).Select(t => TeamJson(ctx, store, t, null)).ToList());
            });

            // The teams a member leads (GetMyPinTuanTeam) or joined (GetOtherPinTuanTeam), newest first, paged.
            app.MapGet("/pintuan/GetMyPinTuanTeam", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memloginid");
                IEnumerable<PinTuanTeam> teams = store.Teams.Where(t => Same(t.Leader, member)).OrderByDescending(t => t.Tid);
                return Data(Req.Page(teams, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10)).Select(t => TeamJson(ctx, store, t, member)).ToList());
            });
            app.MapGet("/pintuan/GetOtherPinTuanTeam", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memloginid");
                IEnumerable<PinTuanTeam> teams = store.Teams.Where(t => !Same(t.Leader, member) && t.Members.Any(m => Same(m.MemLoginID, member))).OrderByDescending(t => t.Tid);
                return Data(Req.Page(teams, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 10)).Select(t => TeamJson(ctx, store, t, member)).ToList());
            });

            // How many teams the member leads and has joined: {"myteamcount","otherteamcount"}.
            app.MapGet("/pintuan/Getpintuanteamcount", (HttpContext ctx, Store store) =>
            {
                string member = ctx.Get("memloginid");
                int mine = store.Teams.Count(t => Same(t.Leader, member));
                int other = store.Teams.Count(t => !Same(t.Leader, member) && t.Members.Any(m => Same(m.MemLoginID, member)));
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "myteamcount", mine.ToString() }, { "otherteamcount", other.ToString() } });
            });

            // A team's members (paid), the leader first: {"Data":[UserClass]}.
            app.MapGet("/pintuan/GetPinTuanMember", (HttpContext ctx, Store store) =>
            {
                PinTuanTeam team = store.FindTeam(ctx.GetInt("tid", -1));
                List<Dictionary<string, object>> members = new List<Dictionary<string, object>>();
                foreach (PinTuanMember m in team == null ? new List<PinTuanMember>() : store.Joined(team))
                {
                    Member member = store.FindMember(m.MemLoginID);
                    members.Add(new Dictionary<string, object> { { "MemLoginID", m.MemLoginID }, { "Photo", ctx.Image(member == null ? "" : member.Photo) } });
                }
                return Data(members);
            });

            // The team an order belongs to: {"result":tid}; {} for an order of no team.
            app.MapGet("/pintuan/GetPinTuanTid", (HttpContext ctx, Store store) =>
            {
                string number = ctx.Get("ordernumber");
                PinTuanTeam team = store.Teams.FirstOrDefault(t => t.Members.Any(m => m.OrderNumber == number));
                if (team == null)
                {
                    return Req.Json(new Dictionary<string, object>());
                }
                return Req.Json(new Dictionary<string, object> { { "result", team.Tid.ToString() } });
            });

            // POST (form) MemLoginID, ProductGuid, SpecificationName, SpecificationValue, tid, addressGuid,
            // ClientToSellerMsg, OrderNumber: a group-buy order; {"return":"200"}, "400" when it cannot be made.
            app.MapPost("/pintuanordernew", (HttpContext ctx, Store store) =>
            {
                int tid;
                string reason;
                Order order = null;
                if (int.TryParse(ctx.Get("tid", "0"), out tid))
                {
                    order = store.PlacePinTuanOrder(ctx.Get("MemLoginID"), ctx.Get("ProductGuid"), ctx.Get("SpecificationValue"), tid,
                        ctx.Get("addressGuid"), ctx.Get("ClientToSellerMsg"), ctx.Get("OrderNumber"), out reason);
                }
                else
                {
                    reason = "团号不对";
                }
                if (order == null)
                {
                    return Req.Json(new Dictionary<string, object> { { "return", "400" }, { "msg", reason } });
                }
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "OrderNumber", order.OrderNumber } });
            });
        }
    }
}
