// The mall server's stand-in: the account paths (log in, register, SMS codes, passwords, bindings, invitees) and the member answer.
using System.Text.RegularExpressions;

namespace MallServer
{
    /// <summary>Members: register, log in, SMS codes, passwords, mobile/e-mail binding, bank accounts, the personal centre's counts.</summary>
    public static class RoutesAccount
    {
        /// <summary>The member as the app's AccoutInfo reads it (Common.SaveUserInfo and the pages).</summary>
        public static Dictionary<string, object> MemberJson(Store store, Member m)
        {
            int referred = store.Members.Count(x => x.CommendPeople == m.MemLoginID);
            return new Dictionary<string, object>
            {
                { "Guid", m.Guid },
                { "MemLoginID", m.MemLoginID },
                { "Pwd", m.Pwd },
                { "PayPwd", m.PayPwd ?? "" },
                { "AdvancePayment", m.AdvancePayment },
                { "Mobile", m.Mobile ?? "" },
                { "Email", m.Email ?? "" },
                { "RealName", m.RealName ?? "" },
                { "Name", string.IsNullOrEmpty(m.RealName) ? m.MemLoginID : m.RealName },
                { "Photo", m.Photo ?? "" },
                { "Score", m.Score },
                { "CommendPeople", m.CommendPeople ?? "" },
                { "RegDate", m.RegDate.ToString("yyyy-MM-dd HH:mm:ss") },
                { "RegeDate", m.RegDate.ToString("yyyy-MM-dd HH:mm:ss") },
                { "CartCount", store.Cart.Where(c => c.MemLoginID == m.MemLoginID).Sum(c => c.BuyNumber).ToString() },
                { "CollectProductCount", store.Collects.Count(c => c.MemLoginID == m.MemLoginID).ToString() },
                { "CommendPeopleCount", referred },
                // A company customer (Store.Company.cs).
                { "IsLine", store.IsCompanyCustomer(m.MemLoginID) ? "1" : "0" },
                // The VIP gift allowance (Store.Vip.cs) and the agent level (Store.Distribution.cs).
                { "IsComfirmMoney", store.Vip(m.MemLoginID).IsComfirmMoney },
                { "NoComfirmMoney", store.Vip(m.MemLoginID).NoComfirmMoney },
                { "IsComfirmVip", store.Vip(m.MemLoginID).IsComfirmVip },
                { "IsPayVip", store.AgentLevel(m.MemLoginID) > 0 ? "1" : "0" },
                { "Ispartner", store.AgentLevel(m.MemLoginID) == 3 ? "1" : "0" },
                // "0" while the back office's red packet waits to be claimed (AddHongBao); then the icon opens the centre.
                { "IsRecieve", store.HongbaoToClaim.ContainsKey(m.MemLoginID) ? "0" : "1" },
                // The VIP gift (VipContenPage's img_500) is open to a VIP with a gift allowance; others are told why not.
                { "IsHideVipSend", store.IsVip(m.MemLoginID) && store.VipGiftMoney(m.MemLoginID) > 0 ? 0 : 1 },
                { "IsHideTrip", 1 },
                { "HideVipSendMsg", !store.IsVip(m.MemLoginID) ? "您还不是VIP会员，开通VIP即送任选商品" : store.VipGiftMoney(m.MemLoginID) > 0 ? "" : "您暂无可领取的赠品" },
                { "LoginImg", "" },
                { "VipSendMoney", store.VipGiftMoney(m.MemLoginID) },
                { "BackGround", "" },
                { "isWDStore", store.AgentLevel(m.MemLoginID) > 0 ? 1 : 0 }
            };
        }

        private static IResult Return(string code, params (string, object)[] more)
        {
            Dictionary<string, object> reply = new Dictionary<string, object> { { "return", code } };
            foreach ((string key, object value) in more)
            {
                reply[key] = value;
            }
            return Req.Json(reply);
        }

        private static bool IsMobile(string text)
        {
            return Regex.IsMatch(text ?? "", @"^1\d{10}$");
        }

        public static void Map(WebApplication app)
        {
            // POST MemLoginID, Pwd (login id or mobile): "200" with MemLoginID, Mobile, Fatherid; "404" for a wrong pair.
            app.MapPost("/account/login", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                if (m == null || m.Pwd != Store.HashPassword(ctx.Get("Pwd")))
                {
                    return Return("404", ("message", "账号或密码不正确"));
                }
                m.LastLoginDate = DateTime.Now;
                return Return("200", ("MemLoginID", m.MemLoginID), ("Mobile", m.Mobile ?? ""), ("Fatherid", m.Fatherid ?? ""));
            });

            // {"return":true|false}: is there a member with this login id or mobile.
            app.MapGet("/account/userexist/{id}", (Store store, string id) =>
            {
                return Req.Json(new Dictionary<string, object> { { "return", store.FindMember(id) != null } });
            });

            // {"AccoutInfo":{...}} for a login id or mobile; {"return":"404"} when there is none.
            app.MapGet("/account/{id}", (Store store, string id) =>
            {
                Member m = store.FindMember(id);
                if (m == null)
                {
                    return Return("404");
                }
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "AccoutInfo", MemberJson(store, m) } });
            });

            // POST Guid, MemLoginID (a mobile number), Pwd: "202" and memloginid when stored; "201" when taken, "400" when invalid.
            app.MapPost("/account/Regist20171102", (HttpContext ctx, Store store) =>
            {
                string id = ctx.Get("MemLoginID");
                string pwd = ctx.Get("Pwd");
                if (id.Length == 0 || pwd.Length == 0)
                {
                    return Return("400", ("message", "账号和密码不能为空"));
                }
                if (store.FindMember(id) != null)
                {
                    return Return("201", ("message", "账号已存在"));
                }
                Guid guid;
                Member m = new Member
                {
                    Guid = Guid.TryParse(ctx.Get("Guid"), out guid) ? guid.ToString() : Guid.NewGuid().ToString(),
                    MemLoginID = id,
                    Pwd = Store.HashPassword(pwd),
                    Mobile = IsMobile(id) ? id : "",
                    RegDate = DateTime.Now
                };
                store.Members.Add(m);
                Console.WriteLine("Member registered: " + id);
                return Return("202", ("memloginid", m.MemLoginID));
            });

            // GET {memloginid}?shopid=: binds a new member to the member who invited them (once).
            app.MapGet("/AddAppIPShopid/{id}", (HttpContext ctx, Store store, string id) =>
            {
                Member m = store.FindMember(id);
                string inviter = ctx.Get("shopid");
                if (m == null)
                {
                    return Return("404");
                }
                if (string.IsNullOrEmpty(m.CommendPeople) && inviter.Length > 0 && store.FindMember(inviter) != null && !string.Equals(inviter, m.MemLoginID, StringComparison.OrdinalIgnoreCase))
                {
                    m.CommendPeople = store.FindMember(inviter).MemLoginID;
                    return Return("200");
                }
                return Return("201");
            });

            // Sends (here: makes, keeps and prints) a code: {"result":"0"} when sent, {"result":"1","detail":...} otherwise.
            app.MapGet("/imms/checkmobile", (HttpContext ctx, Store store) =>
            {
                string mobile = ctx.Get("Mobile");
                if (!IsMobile(mobile))
                {
                    return Req.Json(new Dictionary<string, object> { { "result", "1" }, { "detail", "手机号码格式不正确" } });
                }
                store.MakeSmsCode(mobile);
                return Req.Json(new Dictionary<string, object> { { "result", "0" }, { "detail", "短信已发送" } });
            });

            // {"result":"PASS"} when the code is the one sent to the number, else "FAIL".
            app.MapGet("/imms/CheckCode", (HttpContext ctx, Store store) =>
            {
                bool ok = store.CheckSmsCode(ctx.Get("mobile"), ctx.Get("code"));
                return Req.Json(new Dictionary<string, object> { { "result", ok ? "PASS" : "FAIL" } });
            });

            // Login by SMS code: {"result":"PASS","memloginid":...} for the member with that mobile.
            app.MapGet("/imms/CheckCodeNew", (HttpContext ctx, Store store) =>
            {
                string mobile = ctx.Get("mobile");
                Member m = store.Members.FirstOrDefault(x => x.Mobile == mobile);
                bool ok = m != null && store.CheckSmsCode(mobile, ctx.Get("code"));
                if (ok)
                {
                    m.LastLoginDate = DateTime.Now;
                }
                return Req.Json(new Dictionary<string, object> { { "result", ok ? "PASS" : "FAIL" }, { "memloginid", ok ? (string.IsNullOrEmpty(m.Fatherid) ? m.MemLoginID : m.Fatherid) : "" } });
            });

            // The server's clock: {"Data":"yyyy-MM-dd HH:mm:ss"}.
            app.MapGet("/imms/DateTime", () =>
            {
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "Data", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") } });
            });

            // ?MemLoginID=&newPwd=: "200" when changed; "404" when there is no such member or its mobile's code was not checked in the last 10 minutes.
            app.MapGet("/updateloginpwdnew", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                string pwd = ctx.Get("newPwd");
                if (m == null || pwd.Length == 0 || !store.MobileVerified(m.Mobile))
                {
                    return Return("404");
                }
                m.Pwd = Store.HashPassword(pwd);
                return Return("200");
            });

            // ?MemLoginID=&PayPwd=: the pay password, same rule as above.
            app.MapGet("/updatepaypwd", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginID"));
                string pwd = ctx.Get("PayPwd");
                if (m == null || pwd.Length == 0 || !store.MobileVerified(m.Mobile))
                {
                    return Return("404");
                }
                m.PayPwd = Store.HashPassword(pwd);
                return Return("200");
            });

            // ?mobile=: {"return":"exist"} when a member has this mobile, {"return":"free"} otherwise.
            app.MapGet("/existmobile", (HttpContext ctx, Store store) =>
            {
                string mobile = ctx.Get("mobile");
                return Return(store.Members.Any(x => x.Mobile == mobile) ? "exist" : "free");
            });

            // POST memloginid, mobile: binds a (checked) mobile to the member: "200", "404".
            app.MapPost("/account/mobile", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                string mobile = ctx.Get("mobile");
                if (m == null || !IsMobile(mobile) || !store.MobileVerified(mobile) || store.Members.Any(x => x != m && x.Mobile == mobile))
                {
                    return Return("404");
                }
                m.Mobile = mobile;
                return Return("200");
            });

            // POST memloginid, mobile, for an account without a mobile. When another member has that mobile the reply
            // has an empty "return" and that member as fatherid/fatheridname; "400" when it is this member's already;
            // "200" when bound.
            app.MapPost("/account/MobielAccountBind", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                string mobile = ctx.Get("mobile");
                if (m == null || !IsMobile(mobile) || !store.MobileVerified(mobile))
                {
                    return Return("404");
                }
                Member owner = store.Members.FirstOrDefault(x => x.Mobile == mobile);
                if (owner == m)
                {
                    return Return("400");
                }
                if (owner != null)
                {
                    return Return("", ("fatherid", owner.MemLoginID), ("fatheridname", string.IsNullOrEmpty(owner.RealName) ? owner.MemLoginID : owner.RealName));
                }
                m.Mobile = mobile;
                return Return("200");
            });

            // POST memloginid, fatherid: the account is merged into the one that has the mobile (logins then go to fatherid).
            app.MapPost("/AddBindMember", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                Member father = store.FindMember(ctx.Get("fatherid"));
                if (m == null || father == null || m == father)
                {
                    return Return("404");
                }
                m.Fatherid = father.MemLoginID;
                return Return("200");
            });

            // POST memloginid, email: "200", "404".
            app.MapPost("/account/email", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                string email = ctx.Get("email");
                if (m == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                {
                    return Return("404");
                }
                m.Email = email;
                return Return("200");
            });

            // The banks one can pick: {"ImageList":[{"BankName":...}]}.
            app.MapGet("/GetBanklist", (Store store) =>
            {
                int n = 0;
                return Req.Json(new Dictionary<string, object>
                {
                    { "return", "200" },
                    { "ImageList", store.Banks.Select(b => new Dictionary<string, object> { { "ID", ++n }, { "BankName", b } }).ToList() }
                });
            });

            // The member's withdrawal accounts: {"Date":[MemberBank...]}.
            app.MapGet("/bank/get/{id}", (Store store, string id) =>
            {
                Member m = store.FindMember(id);
                List<MemberBankAccount> list = m == null ? new List<MemberBankAccount>() : store.BankAccounts.Where(b => b.MemLoginID == m.MemLoginID).OrderByDescending(b => b.IsDefault).ToList();
                return Req.Json(new Dictionary<string, object> { { "return", "200" }, { "Date", list } });
            });

            // POST memloginid, BankName, BankCardID, IsDefault, RealName: "200", "404".
            app.MapPost("/account/addBank", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                if (m == null || ctx.Get("BankCardID").Length == 0 || ctx.Get("RealName").Length == 0)
                {
                    return Return("404");
                }
                MemberBankAccount account = new MemberBankAccount { ID = store.NextId(), MemLoginID = m.MemLoginID };
                FillBank(ctx, store, account);
                store.BankAccounts.Add(account);
                return Return("200", ("ID", account.ID));
            });

            // POST memloginid, id, BankName, BankCardID, IsDefault, RealName: "200", "404".
            app.MapPost("/account/updateBank", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("memloginid"));
                MemberBankAccount account = m == null ? null : store.BankAccounts.FirstOrDefault(b => b.ID == ctx.GetInt("id", -1) && b.MemLoginID == m.MemLoginID);
                if (account == null)
                {
                    return Return("404");
                }
                FillBank(ctx, store, account);
                return Return("200");
            });

            // POST MemLoginId, id: "200" when removed, "404".
            app.MapPost("/account/deleteBank", (HttpContext ctx, Store store) =>
            {
                Member m = store.FindMember(ctx.Get("MemLoginId"));
                int removed = m == null ? 0 : store.BankAccounts.RemoveAll(b => b.ID == ctx.GetInt("id", -1) && b.MemLoginID == m.MemLoginID);
                return Return(removed > 0 ? "200" : "404");
            });

            // The members someone invited, paged: {"Data":[AccoutInfo...]}.
            app.MapGet("/member/GetByCommendPeople/{id}", (HttpContext ctx, Store store, string id) =>
            {
                List<Dictionary<string, object>> data = Req.Page(store.Members.Where(x => string.Equals(x.CommendPeople, id, StringComparison.OrdinalIgnoreCase)).OrderByDescending(x => x.RegDate),
                    ctx.GetInt("pageIndex", 1), ctx.GetInt("pageSize", 20)).Select(x => MemberJson(store, x)).ToList();
                return Req.Json(new Dictionary<string, object> { { "return", data.Count > 0 ? "200" : "202" }, { "Data", data } });
            });
        }

        private static void FillBank(HttpContext ctx, Store store, MemberBankAccount account)
        {
            account.BankName = ctx.Get("BankName");
            account.BankCardID = ctx.Get("BankCardID");
            account.RealName = ctx.Get("RealName");
            account.IsDefault = ctx.Get("IsDefault") == "1" ? 1 : 0;
            if (account.IsDefault == 1)
            {
                foreach (MemberBankAccount other in store.BankAccounts.Where(b => b.MemLoginID == account.MemLoginID && b != account))
                {
                    other.IsDefault = 0;
                }
            }
        }
    }
}
