// The mall server's stand-in: the distribution shop, commission, agent, balance withdrawal and profit paths.
using System.Globalization;

namespace MallServer
{
    /// <summary>
    /// The paths of the app's Distribution pages: the distribution shop and its juniors, commissions and their
    /// withdrawal, the agent centre (orders, team, today's orders), buying the agent membership, withdrawing the
    /// balance, profit and bills, and the share pictures. Figures are computed from the store (Store.Distribution.cs).
    /// </summary>
    public static class RoutesDistribution
    {
        private static IResult Reply(string key, object code, params (string, object)[] more)
        {
            Dictionary<string, object> reply = new Dictionary<string, object> { { key, code } };
            foreach ((string name, object value) in more)
            {
                reply[name] = value;
            }
            return Req.Json(reply);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string Name(Member m)
        {
            return string.IsNullOrEmpty(m.RealName) ? m.MemLoginID : m.RealName;
        }

        private static decimal Amount(HttpContext ctx, string name)
        {
            return ctx.GetDecimal(name, 0m);
        }

        /// <summary>A paid order as the agent pages' DaiLiOrder reads it; FlPrice is the commission it earns.</summary>
        private static Dictionary<string, object> AgentOrderJson(HttpContext ctx, Store store, Order o)
        {
            Member buyer = store.FindMember(o.MemLoginID);
            OrderLine first = o.Lines.FirstOrDefault();
            return new Dictionary<string, object>
            {
                { "MemloginidName", buyer == null ? o.MemLoginID : Name(buyer) },
                { "Mobile", buyer == null ? "" : buyer.Mobile ?? "" },
                { "LV", store.AgentLevel(o.MemLoginID).ToString() },
                { "ProductPic", ctx.Image(first == null ? "" : first.Image) },
                { "OrderPrice", Req.Money(o.AlreadPayPrice) },
                { "FlPrice", Req.Money(store.Commission(o)) },
                { "OrderStatus", o.RefundStatus != 0 ? 4 : o.OderStatus },
                { "Paytime", o.PayTime.Value.ToString("yyyy-MM-dd HH:mm:ss") }
            };
        }

        private static List<Member> SecondLevel(Store store, string memLoginID)
        {
            return store.Juniors(memLoginID).SelectMany(j => store.Juniors(j.MemLoginID)).ToList();
        }

        private static decimal CommissionOfDay(Store store, List<Order> orders, DateTime day)
        {
            return orders.Where(o => o.PayTime.Value.Date == day.Date).Sum(o => store.Commission(o));
        }

        private static decimal CommissionOfMonth(Store store, List<Order> orders, DateTime month)
        {
            return orders.Where(o => o.PayTime.Value.Year == month.Year && o.PayTime.Value.Month == month.Month).Sum(o => store.Commission(o));
        }

        /// <summary>A withdrawal as TiXianModel reads it.</summary>
        private static Dictionary<string, object> WithdrawalJson(Withdrawal w)
        {
            return new Dictionary<string, object>
            {
                { "BankName", w.BankName ?? "" },
                { "BankNumber", w.BankNumber ?? "" },
                { "OwnerName", w.OwnerName ?? "" },
                { "WithdrawPrice", w.Amount },
                { "CreateTime", w.Created.ToString("yyyy-MM-dd HH:mm:ss") },
                { "Status", w.Status }
            };
        }

        /// <summary>The voucher code (代金密码) an agent hands out: lets a new partner buy at PartnerDaiJinPrice.</summary>
        public static string DaiJinCode(Member m)
        {
            return m.Guid.Replace("-", "").Substring(8, 8).ToUpperInvariant();
        }

        private static Member DaiJinOwner(Store store, string code)
        {
            code = (code ?? "").Trim();
            if (code.Length == 0)
            {
                return null;
            }
            return store.Members.FirstOrDefault(m => store.AgentLevel(m.MemLoginID) > 0 && string.Equals(DaiJinCode(m), code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The price of the agent membership of this type (1 VIP, 2 partner), with a valid voucher code for a partner.</summary>
        private static decimal OfferPrice(Store store, int ordertype, string daijin, out string name)
        {
            if (ordertype == 2)
            {
                name = store.AgentOffer.PartnerName;
                return DaiJinOwner(store, daijin) != null ? store.AgentOffer.PartnerDaiJinPrice : store.AgentOffer.PartnerPrice;
            }
            name = store.AgentOffer.RechargeName;
            return store.AgentOffer.RechargePrice;
        }

        /// <summary>A poster picture's address for the member (served as a placeholder under /images).</summary>
        private static string Poster(HttpContext ctx, string kind, Member m)
        {
            return ctx.Image(kind + "_" + Uri.EscapeDataString(m.MemLoginID) + ".png");
        }

        /// <summary>Takes a balance withdrawal (Alipay or WeChat) off the member's balance: "200", or "400" when refused.</summary>
        private static IResult WithdrawBalance(HttpContext ctx, Store store, string bankName, string account, string owner)
        {
            Member m = store.FindMember(ctx.Get("MemloginId"));
            decimal amount = Amount(ctx, "WithdrawPrice");
            if (m == null || amount <= 0 || amount > m.AdvancePayment || account.Length == 0 || owner.Length == 0)
            {
                return Reply("return", "400");
            }
            m.AdvancePayment -= amount;
            store.Withdrawals.Add(new Withdrawal { ID = store.NextId(), MemLoginID = m.MemLoginID, Kind = "yucunkuan", Amount = amount, BankName = bankName, BankNumber = account, OwnerName = owner, Created = DateTime.Now });
            CashAccount cash;
            if (!store.CashAccounts.TryGetValue(m.MemLoginID, out cash))
            {
                cash = new CashAccount { RealName = "", AliPayAccount = "", WeiXinQcrd = "" };
                store.CashAccounts[m.MemLoginID] = cash;
            }
            if (bankName == "支付宝")
            {
                cash.AliPayAccount = account;
                cash.RealName = owner;
            }
            else
            {
                cash.WeiXinQcrd = account;
            }
            return Reply("return", "200");
        }

        public static void Map(WebApplication app)
        {
            // POST memloginid, name, Modile: opens the member's distribution shop (makes them an agent): "200";
            // "404" for an unknown member, a blank field or a shop already opened.
            app.MapPost("/account/addWDStore", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                if (m == null || ctx.Get("name").Length == 0 || ctx.Get("Modile").Length == 0 || store.WDStores.Any(w => Same(w.MemLoginID, m.MemLoginID)))
                {
                    return Reply("return", "404");
                }
                store.WDStores.Add(new WDStore { MemLoginID = m.MemLoginID, Name = ctx.Get("name"), Mobile = ctx.Get("Modile"), Created = DateTime.Now });
                store.MakeAgent(m.MemLoginID, 1);
                return Reply("return", "200");
            });

            // {id}?mobile=: before adding the member with that mobile under {id}, sends (makes) a code to that mobile:
            // result success, isnomember, isyousalf (oneself), isbieren (someone else's junior), fail (unknown {id}).
            app.MapGet("/account/iswdstor/{id}", (HttpContext ctx, Store store, string id) =>
            {
                Member m = store.FindMember(id);
                Member junior = store.FindMember(ctx.Get("mobile"));
                if (m == null)
                {
                    return Reply("result", "fail");
                }
                if (junior == null || string.IsNullOrEmpty(junior.Mobile))
                {
                    return Reply("result", "isnomember");
                }
                if (junior == m)
                {
                    return Reply("result", "isyousalf");
                }
                if (!string.IsNullOrEmpty(junior.CommendPeople) && !Same(junior.CommendPeople, m.MemLoginID))
                {
                    return Reply("result", "isbieren");
                }
                store.MakeSmsCode(junior.Mobile);
                return Reply("result", "success");
            });

            // {id}?mobile=&key=: adds the member with that mobile under {id} when key is the code sent to it:
            // result success, null (no such member), equer (oneself), exit (someone else's junior), codeerroe, fail.
            app.MapGet("/account/addmember/{id}", (HttpContext ctx, Store store, string id) =>
            {
                Member m = store.FindMember(id);
                Member junior = store.FindMember(ctx.Get("mobile"));
                if (m == null)
                {
                    return Reply("result", "fail");
                }
                if (junior == null || string.IsNullOrEmpty(junior.Mobile))
                {
                    return Reply("result", "null");
                }
                if (junior == m)
                {
                    return Reply("result", "equer");
                }
                if (!string.IsNullOrEmpty(junior.CommendPeople) && !Same(junior.CommendPeople, m.MemLoginID))
                {
                    return Reply("result", "exit");
                }
                if (!store.CheckSmsCode(junior.Mobile, ctx.Get("key")))
                {
                    return Reply("result", "codeerroe");
                }
                junior.CommendPeople = m.MemLoginID;
                return Reply("result", "success");
            });

            // Commissions: expected (paid, not received), earned (received), withdrawn: {"return":"12.30"}.
            app.MapGet("/account/YuYingLi/{id}", (Store store, string id) => Reply("return", Req.Money(store.ExpectedCommission(id))));
            app.MapGet("/account/YiYingLi/{id}", (Store store, string id) => Reply("return", Req.Money(store.EarnedCommission(id))));
            app.MapGet("/account/YiTiXian/{id}", (Store store, string id) => Reply("return", Req.Money(store.WithdrawnCommission(id))));

            // POST MemloginId, WithdrawPrice, BankNumber, BankName, TrueName: withdraws earned commission to one of the
            // member's cash accounts: "200"; "400" for more than is withdrawable, "404" without a cash account of theirs.
            app.MapPost("/account/YongJin", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemloginId"));
                decimal amount = Amount(ctx, "WithdrawPrice");
                if (m == null || amount <= 0 || amount > store.WithdrawableCommission(m.MemLoginID))
                {
                    return Reply("return", "400");
                }
                MemberBankAccount bank = store.BankAccounts.FirstOrDefault(b => Same(b.MemLoginID, m.MemLoginID) && b.BankCardID == ctx.Get("BankNumber"));
                if (bank == null)
                {
                    return Reply("return", "404");
                }
                store.Withdrawals.Add(new Withdrawal { ID = store.NextId(), MemLoginID = m.MemLoginID, Kind = "yongjin", Amount = amount, BankName = bank.BankName, BankNumber = bank.BankCardID, OwnerName = bank.RealName, Created = DateTime.Now });
                return Reply("return", "200");
            });

            // The members someone brought in, as a bare array: [{Photo, RealName, PromotionMoney (the commission they
            // brought), ProductCount (products they bought), JuniorCount (members they brought in)}], paged by pageid/pagecount.
            app.MapGet("/GetJuniorUsers/{id}", (HttpContext ctx, Store store, string id) =>
            {
                List<Member> juniors = Req.Page(store.Juniors(id).OrderByDescending(j => j.RegDate), ctx.GetInt("pageid", 1), ctx.GetInt("pagecount", 10));
                return Req.Json(juniors.Select(j =>
                {
                    List<Order> orders = store.PaidOrdersOf(new[] { j });
                    return new Dictionary<string, object>
                    {
                        { "MemLoginID", j.MemLoginID },
                        { "Photo", ctx.Image(j.Photo) },
                        { "RealName", Name(j) },
                        { "PromotionMoney", Req.Money(orders.Sum(o => store.Commission(o))) },
                        { "ProductCount", orders.SelectMany(o => o.Lines).Select(l => l.ProductGuid).Distinct().Count() },
                        { "JuniorCount", store.Juniors(j.MemLoginID).Count }
                    };
                }).ToList());
            });

            // The distribution shop's figures and lists (the web side's WDStoreController, called by the app for JSON):
            // handler=GetWDStore {SumOrder, SumMember, SumProduct}; GetWDStoreOrder [order lines of the juniors' paid orders
            // with the commission each earns]; GetWDStoreProduct [the products they bought, with the commission earned].
            app.MapGet("/api/WDStoreController.aspx", (HttpContext ctx, Store store) =>
            {
                string id = ctx.Get("MemLoginID");
                List<Member> juniors = store.FindMember(id) == null ? new List<Member>() : store.Juniors(id);
                List<Order> orders = store.PaidOrdersOf(juniors);
                var lines = orders.SelectMany(o => o.Lines.Select(l => (Line: l, Commission: store.Commission(o) == 0 ? 0m : store.LineCommission(l)))).ToList();
                switch (ctx.Get("handler"))
                {
                    case "GetWDStore":
                        return Req.Json(new Dictionary<string, object>
                        {
                            { "SumOrder", orders.Count },
                            { "SumMember", juniors.Count },
                            { "SumProduct", lines.Select(l => l.Line.ProductGuid).Distinct().Count() }
                        });
                    case "GetWDStoreOrder":
                        return Req.Json(lines.Select(l => new Dictionary<string, object>
                        {
                            { "ProductImg", ctx.Image(l.Line.Image) },
                            { "ProductName", l.Line.Name },
                            { "BuyPrice", Req.Money(l.Line.Price * l.Line.BuyNumber) },
                            { "OperationPrice", Req.Money(l.Commission) }
                        }).ToList());
                    case "GetWDStoreProduct":
                        return Req.Json(lines.GroupBy(l => l.Line.ProductGuid).Select(g => new Dictionary<string, object>
                        {
                            { "ProductImg", ctx.Image(g.First().Line.Image) },
                            { "ProductName", g.First().Line.Name },
                            { "BuyPrice", Req.Money(g.First().Line.Price) },
                            { "PromotionMoney", Req.Money(g.Sum(l => l.Commission)) }
                        }).ToList());
                }
                return Results.NotFound();
            });

            // ?memloginid=: the agent centre's head: {"Data":{Name, Photo, LV, SumFR, TadayFR, YesTadayFR, ThisMonth,
            // MyOrderCount (paid orders of the members one brought in), MyTeamOrderCount (of the members they brought in),
            // MyTeamCount (both levels of members)}}.
            app.MapGet("/daili/userinfo", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                List<Order> mine = m == null ? new List<Order>() : store.PaidOrdersOf(store.Juniors(m.MemLoginID));
                List<Member> second = m == null ? new List<Member>() : SecondLevel(store, m.MemLoginID);
                return Req.Json(new Dictionary<string, object>
                {
                    { "return", m == null ? "404" : "200" },
                    { "Data", new Dictionary<string, object>
                        {
                            { "Name", m == null ? "" : Name(m) },
                            { "Photo", m == null ? "" : ctx.Image(m.Photo) },
                            { "LV", m == null ? "" : store.AgentLevel(m.MemLoginID).ToString() },
                            { "SumFR", Req.Money(mine.Sum(o => store.Commission(o))) },
                            { "TadayFR", Req.Money(CommissionOfDay(store, mine, DateTime.Today)) },
                            { "YesTadayFR", Req.Money(CommissionOfDay(store, mine, DateTime.Today.AddDays(-1))) },
                            { "ThisMonth", Req.Money(CommissionOfMonth(store, mine, DateTime.Today)) },
                            { "MyOrderCount", mine.Count.ToString() },
                            { "MyTeamOrderCount", store.PaidOrdersOf(second).Count.ToString() },
                            { "MyTeamCount", (m == null ? 0 : store.Juniors(m.MemLoginID).Count + second.Count).ToString() }
                        }
                    }
                });
            });

            // ?memloginid&pageIndex&pageCount: the paid orders of the members one brought in: {"Data":[DaiLiOrder]}.
            app.MapGet("/dailiorder/myorder", (HttpContext ctx, Store store) =>
            {
                List<Order> orders = store.PaidOrdersOf(store.Juniors(ctx.Get("memloginid")));
                return Reply("return", "200", ("Data", Req.Page(orders, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 20)).Select(o => AgentOrderJson(ctx, store, o)).ToList()));
            });

            // ?memloginid&pageIndex&pageCount: the paid orders of the members those brought in (the team's second level),
            // each with the commission it earned within the team.
            app.MapGet("/dailiorder/teamorder", (HttpContext ctx, Store store) =>
            {
                List<Order> orders = store.PaidOrdersOf(SecondLevel(store, ctx.Get("memloginid")));
                return Reply("return", "200", ("Data", Req.Page(orders, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 20)).Select(o => AgentOrderJson(ctx, store, o)).ToList()));
            });

            // ?memloginid&pageIndex&pageCount: today's paid orders of the members one brought in, and today's commission:
            // {"money":"¥1.50","Data":[DaiLiOrder]}.
            app.MapGet("/daili/tadayorder", (HttpContext ctx, Store store) =>
            {
                List<Order> orders = store.PaidOrdersOf(store.Juniors(ctx.Get("memloginid"))).Where(o => o.PayTime.Value.Date == DateTime.Today).ToList();
                return Reply("return", "200", ("money", "¥" + Req.Money(orders.Sum(o => store.Commission(o)))),
                    ("Data", Req.Page(orders, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 20)).Select(o => AgentOrderJson(ctx, store, o)).ToList()));
            });

            // ?memloginid&pageIndex&pageCount: the team: the members one brought in (Relation "1") and those they brought in
            // ("2"), each with the commission they earn (SumFR), the members they brought in (countUsers) and how many of
            // those became agents (countCom).
            app.MapGet("/daili/team", (HttpContext ctx, Store store) =>
            {
                string id = ctx.Get("memloginid");
                var team = store.Juniors(id).Select(j => (Member: j, Relation: "1")).Concat(SecondLevel(store, id).Select(j => (Member: j, Relation: "2")));
                var page = Req.Page(team.OrderByDescending(t => t.Member.RegDate), ctx.GetInt("pageIndex", 1), ctx.GetInt("pageCount", 20));
                return Reply("return", "200", ("Data", page.Select(t => new Dictionary<string, object>
                {
                    { "memloginid", t.Member.MemLoginID },
                    { "LV", store.AgentLevel(t.Member.MemLoginID).ToString() },
                    { "Relation", t.Relation },
                    { "FlTime", t.Member.RegDate.ToString("yyyy-MM-dd HH:mm:ss") },
                    { "SumFR", store.PaidOrdersOf(store.Juniors(t.Member.MemLoginID)).Sum(o => store.Commission(o)) },
                    { "countUsers", store.Juniors(t.Member.MemLoginID).Count },
                    { "countCom", store.Juniors(t.Member.MemLoginID).Count(j => store.AgentLevel(j.MemLoginID) > 0) }
                }).ToList()));
            });

            // The two agent memberships on offer: {"Data":{RechargeImg, RechargeName, RechargePrice, partnerImg, partnerName,
            // partnerPrice, partnerDaiJinPrice}}.
            app.MapGet("/GetMemberRecharge0204", (HttpContext ctx, Store store) =>
            {
                AgentOffer offer = store.AgentOffer;
                return Reply("return", "200", ("Data", new Dictionary<string, object>
                {
                    { "RechargeImg", ctx.Image(offer.RechargeImg) },
                    { "RechargeName", offer.RechargeName ?? "" },
                    { "RechargePrice", Req.Money(offer.RechargePrice) },
                    { "partnerImg", ctx.Image(offer.PartnerImg) },
                    { "partnerName", offer.PartnerName ?? "" },
                    { "partnerPrice", Req.Money(offer.PartnerPrice) },
                    { "partnerDaiJinPrice", Req.Money(offer.PartnerDaiJinPrice) }
                }));
            });

            // ?daijinpwd=: {"result":"pass"} when it is an agent's voucher code, "fail" otherwise.
            app.MapGet("/CheackDaiJinPwd", (HttpContext ctx, Store store) =>
            {
                return Reply("result", DaiJinOwner(store, ctx.Get("daijinpwd")) != null ? "pass" : "fail");
            });

            // POST memlogid, OrderNumber, Ordertype (1 VIP, 2 partner), PayType, DaiJinPWD: an agent membership order to pay
            // by Alipay/WeChat (kept unpaid until order/weixinpay0204 reports it paid by WeChat): {"return":"200"}, {"return":"null"} without a
            // member. The caller looks for "200" anywhere in the reply, so no other field is sent.
            app.MapPost("/dailiorder0204/three", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memlogid"));
                if (m == null)
                {
                    return Reply("return", "null");
                }
                string name;
                decimal price = OfferPrice(store, ctx.GetInt("Ordertype", 1), ctx.Get("DaiJinPWD"), out name);
                store.AgentOrders.Add(new AgentOrder { OrderNumber = ctx.Get("OrderNumber"), MemLoginID = m.MemLoginID, Ordertype = ctx.GetInt("Ordertype", 1), Name = name, Price = price, PayType = ctx.Get("PayType"), Created = DateTime.Now });
                return Reply("return", "200");
            });

            // POST memlogid, pwd (pay password), OrderNumber, Ordertype, DaiJinPWD: buys the agent membership from the
            // balance at the store's price: {"result":"200"} (the member becomes an agent: VIP level 1, partner level 3),
            // "-1" wrong pay password, "-2" balance too small, "400" no member.
            app.MapPost("/dailiorder0204/yuxunkuan", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memlogid"));
                if (m == null)
                {
                    return Reply("result", "400");
                }
                if (string.IsNullOrEmpty(m.PayPwd) || m.PayPwd != Store.HashPassword(ctx.Get("pwd")))
                {
                    return Reply("result", "-1");
                }
                int ordertype = ctx.GetInt("Ordertype", 1);
                string name;
                decimal price = OfferPrice(store, ordertype, ctx.Get("DaiJinPWD"), out name);
                if (m.AdvancePayment < price)
                {
                    return Reply("result", "-2");
                }
                m.AdvancePayment -= price;
                store.AgentOrders.Add(new AgentOrder { OrderNumber = ctx.Get("OrderNumber"), MemLoginID = m.MemLoginID, Ordertype = ordertype, Name = name, Price = price, PayType = "预存款支付", Paid = true, Created = DateTime.Now });
                store.MakeAgent(m.MemLoginID, ordertype == 2 ? 3 : 1);
                return Reply("result", "200");
            });

            // ?memloginid=: where the member last withdrew the balance to: {"Data":{RealName, AliPayAccount, WeiXinQcrd}}.
            app.MapGet("/membertixianaccount", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                CashAccount cash;
                if (m == null || !store.CashAccounts.TryGetValue(m.MemLoginID, out cash))
                {
                    cash = new CashAccount { RealName = m == null ? "" : m.RealName ?? "", AliPayAccount = "", WeiXinQcrd = "" };
                }
                return Reply("return", m == null ? "404" : "200", ("Data", cash));
            });

            // POST MemloginId, WithdrawPrice, AliPayAccount, OwnerName / WeiXinQcrd (the uploaded pay code): withdraws from
            // the balance, at most the balance: {"return":"200"}, "400" refused.
            app.MapPost("/yucunkuantixiantoalipay", (HttpContext ctx, Store store) =>
            {
                return WithdrawBalance(ctx, store, "支付宝", ctx.Get("AliPayAccount"), ctx.Get("OwnerName"));
            });
            app.MapPost("/yucunkuantixiantoweixin", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemloginId"));
                return WithdrawBalance(ctx, store, "微信", ctx.Get("WeiXinQcrd"), m == null ? "" : Name(m));
            });

            // ?memloginid=: the member's withdrawals, newest first: {"YuCunKuanList":[TiXian...], "YongJinList":[...]}.
            app.MapGet("/GetTiXianlist", (HttpContext ctx, Store store) =>
            {
                List<Withdrawal> mine = store.Withdrawals.Where(w => Same(w.MemLoginID, ctx.Get("memloginid"))).OrderByDescending(w => w.Created).ToList();
                return Reply("return", "200",
                    ("YuCunKuanList", mine.Where(w => w.Kind == "yucunkuan").Select(WithdrawalJson).ToList()),
                    ("YongJinList", mine.Where(w => w.Kind == "yongjin").Select(WithdrawalJson).ToList()));
            });

            // ?memloginid=: the profit page: withdrawable commission, members brought in (TuiGuangNum) and how many became
            // agents (KaiTongNum), commission this and last month, and per day (today, yesterday): the sales of the
            // members brought in (Money), new members (TuiGuangNum), commission (ShouYi), new agents (KaiTongNum).
            app.MapGet("/GetBillData", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                List<Member> juniors = m == null ? new List<Member>() : store.Juniors(m.MemLoginID);
                List<Order> orders = store.PaidOrdersOf(juniors);
                Dictionary<string, object> reply = new Dictionary<string, object>
                {
                    { "return", m == null ? "404" : "200" },
                    { "Photo", m == null ? "" : ctx.Image(m.Photo) },
                    { "Name", m == null ? "" : Name(m) },
                    { "KetiXianmoney", Req.Money(m == null ? 0m : store.WithdrawableCommission(m.MemLoginID)) },
                    { "TuiGuangNum", juniors.Count.ToString() },
                    { "KaiTongNum", juniors.Count(j => store.AgentLevel(j.MemLoginID) > 0).ToString() },
                    { "ThisMonthMoney", Req.Money(CommissionOfMonth(store, orders, DateTime.Today)) },
                    { "LastMonthMoney", Req.Money(CommissionOfMonth(store, orders, DateTime.Today.AddMonths(-1))) }
                };
                foreach ((string prefix, DateTime day) in new[] { ("Today", DateTime.Today), ("YesToday", DateTime.Today.AddDays(-1)) })
                {
                    reply[prefix + "Money"] = Req.Money(orders.Where(o => o.PayTime.Value.Date == day && o.RefundStatus == 0).Sum(o => o.AlreadPayPrice));
                    reply[prefix + "TuiGuangNum"] = juniors.Count(j => j.RegDate.Date == day).ToString();
                    reply[prefix + "ShouYi"] = Req.Money(CommissionOfDay(store, orders, day));
                    reply[prefix + "KaiTongNum"] = juniors.Count(j => store.AgentSince.ContainsKey(j.MemLoginID) && store.AgentSince[j.MemLoginID].Date == day).ToString();
                }
                return Req.Json(reply);
            });

            // ?memloginid&type=all|income|pay&pageIndex&pageSize&Date=yyyy-MM: the member's bill for that month:
            // {"Data":[{Memo, DATE, OperateMoney}]} (money out is negative).
            app.MapGet("/GetBillDetail", (HttpContext ctx, Store store) =>
            {
                IEnumerable<BillEntry> bill = store.Bill(ctx.Get("memloginid"));
                string type = ctx.Get("type");
                if (type == "income")
                {
                    bill = bill.Where(b => b.Money > 0);
                }
                else if (type == "pay")
                {
                    bill = bill.Where(b => b.Money < 0);
                }
                DateTime month;
                if (DateTime.TryParseExact(ctx.Get("Date"), "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out month))
                {
                    bill = bill.Where(b => b.Date.Year == month.Year && b.Date.Month == month.Month);
                }
                return Reply("return", "200", ("Data", Req.Page(bill, ctx.GetInt("pageIndex", 1), ctx.GetInt("pageSize", 20)).Select(b => new Dictionary<string, object>
                {
                    { "Memo", b.Memo },
                    { "DATE", b.Date.ToString("yyyy-MM-dd HH:mm") },
                    { "OperateMoney", b.Money }
                }).ToList()));
            });

            // The member's share posters: ?memloginid&type (1 or 0): {"Data":address}; the 解密 poster (ActivityPage saves
            // it); red-envelope poster; the voucher-code
            // poster with the agent's code (daijinpwd, empty for a member who is no agent); the mall's group pictures.
            app.MapGet("/GetBillImgPath", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                return m == null ? Reply("return", "404", ("Data", "")) : Reply("return", "200", ("Data", Poster(ctx, "bill" + ctx.GetInt("type", 0), m)));
            });
            app.MapGet("/GetJieMiImg", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                return m == null ? Reply("return", "404", ("Data", "")) : Reply("return", "200", ("Data", Poster(ctx, "jiemi", m)));
            });
            app.MapGet("/GetHongBaoImgPath", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                return m == null ? Reply("return", "404", ("Data", "")) : Reply("return", "200", ("Data", Poster(ctx, "hongbao", m)));
            });
            app.MapGet("/GetDaiJinPwdImgPath", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("Memloginid"));
                if (m == null)
                {
                    return Reply("return", "404", ("Data", ""), ("daijinpwd", ""));
                }
                return Reply("return", "200", ("Data", Poster(ctx, "daijin", m)), ("daijinpwd", store.AgentLevel(m.MemLoginID) > 0 ? DaiJinCode(m) : ""));
            });
            app.MapGet("/QunImgPath", (HttpContext ctx, Store store) =>
            {
                string value;
                return Req.Json(new Dictionary<string, object>
                {
                    { "WeiXinImg", store.Qun.TryGetValue("WeiXinImg", out value) ? ctx.Image(value) : "" },
                    { "QQImg", store.Qun.TryGetValue("QQImg", out value) ? ctx.Image(value) : "" },
                    { "QQNum", store.Qun.TryGetValue("QQNum", out value) ? value : "" }
                });
            });
        }
    }
}
