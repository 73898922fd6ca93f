// The mall server's stand-in: its store's agents, commissions, withdrawals and bills.
namespace MallServer
{
    /// <summary>
    /// Distribution, agents and profit. A member who opens a distribution shop or buys the agent
    /// membership becomes an agent (level 1 VIP/普通代理, 2 金牌代理, 3 合伙人). Commissions are
    /// not kept: they are computed from the paid orders of the members a member brought in
    /// (Member.CommendPeople), each line earning its product's WdgradeCashbackP1 percent. A
    /// commission is "expected" while its order is paid but not received and "earned" once the
    /// order is received; a refunded order earns nothing. Withdrawals are kept and listed.
    /// </summary>
    public partial class Store
    {
        /// <summary>The two agent memberships one can buy (seed "agentOffer").</summary>
        public AgentOffer AgentOffer { get; set; } = new AgentOffer();

        /// <summary>The mall's WeChat/QQ group pictures and QQ group number (seed "qun").</summary>
        public Dictionary<string, string> Qun { get; set; } = new Dictionary<string, string>();

        /// <summary>Agent level by login id (1 VIP, 2 金牌代理, 3 合伙人); a member not listed is no agent.</summary>
        public Dictionary<string, int> AgentLevels { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>When each member became an agent.</summary>
        public Dictionary<string, DateTime> AgentSince { get; } = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Applications for a distribution shop (account/addWDStore).</summary>
        public List<WDStore> WDStores { get; } = new List<WDStore>();

        /// <summary>Agent memberships bought (dailiorder0204/*).</summary>
        public List<AgentOrder> AgentOrders { get; } = new List<AgentOrder>();

        /// <summary>Commission ("yongjin") and balance ("yucunkuan") withdrawals.</summary>
        public List<Withdrawal> Withdrawals { get; } = new List<Withdrawal>();

        /// <summary>The Alipay account and WeChat pay code each member last withdrew the balance to.</summary>
        public Dictionary<string, CashAccount> CashAccounts { get; } = new Dictionary<string, CashAccount>(StringComparer.OrdinalIgnoreCase);

        public int AgentLevel(string memLoginID)
        {
            int level;
            return !string.IsNullOrEmpty(memLoginID) && AgentLevels.TryGetValue(memLoginID.Trim(), out level) ? level : 0;
        }

        /// <summary>Makes the member an agent of at least this level.</summary>
        public void MakeAgent(string memLoginID, int level)
        {
            if (AgentLevel(memLoginID) >= level)
            {
                return;
            }
            if (AgentLevel(memLoginID) == 0)
            {
                AgentSince[memLoginID] = DateTime.Now;
            }
            AgentLevels[memLoginID] = level;
        }

        /// <summary>The members this one brought in.</summary>
        public List<Member> Juniors(string memLoginID)
        {
            return Members.Where(m => !string.IsNullOrEmpty(m.CommendPeople) && string.Equals(m.CommendPeople, memLoginID, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>Paid orders (refunded ones too) of the given members, newest first.</summary>
        public List<Order> PaidOrdersOf(IEnumerable<Member> members)
        {
            HashSet<string> ids = new HashSet<string>(members.Select(m => m.MemLoginID), StringComparer.OrdinalIgnoreCase);
            return Orders.Where(o => o.PayTime.HasValue && ids.Contains(o.MemLoginID)).OrderByDescending(o => o.PayTime).ToList();
        }

        /// <summary>What the order earns the member who brought its buyer in (0 when refunded).</summary>
        public decimal Commission(Order o)
        {
            if (o.RefundStatus != 0 || o.OderStatus == 5 || !o.PayTime.HasValue)
            {
                return 0m;
            }
            return o.Lines.Sum(line => LineCommission(line));
        }

        /// <summary>One order line's share of the commission: its amount times its product's WdgradeCashbackP1 percent.</summary>
        public decimal LineCommission(OrderLine line)
        {
            Product p = FindProduct(line.ProductGuid);
            decimal rate = p == null ? 0m : p.WdgradeCashbackP1;
            return Math.Round(line.Price * line.BuyNumber * rate / 100m, 2);
        }

        /// <summary>Commissions of paid orders not yet received (预计盈利).</summary>
        public decimal ExpectedCommission(string memLoginID)
        {
            return PaidOrdersOf(Juniors(memLoginID)).Where(o => o.OderStatus == 1 || o.OderStatus == 2).Sum(o => Commission(o));
        }

        /// <summary>Commissions of received orders (已盈利).</summary>
        public decimal EarnedCommission(string memLoginID)
        {
            return PaidOrdersOf(Juniors(memLoginID)).Where(o => o.OderStatus == 3).Sum(o => Commission(o));
        }

        /// <summary>Commission withdrawn or asked for (已提现); refused withdrawals give it back.</summary>
        public decimal WithdrawnCommission(string memLoginID)
        {
            return Withdrawals.Where(w => w.Kind == "yongjin" && w.Status != 2 && string.Equals(w.MemLoginID, memLoginID, StringComparison.OrdinalIgnoreCase)).Sum(w => w.Amount);
        }

        /// <summary>Earned commission not yet withdrawn (可提现).</summary>
        public decimal WithdrawableCommission(string memLoginID)
        {
            return EarnedCommission(memLoginID) - WithdrawnCommission(memLoginID);
        }

        /// <summary>
        /// The member's bill: commissions in (when their order was paid), withdrawals, balance
        /// payments of orders and agent memberships out; newest first.
        /// </summary>
        public List<BillEntry> Bill(string memLoginID)
        {
            List<BillEntry> bill = new List<BillEntry>();
            foreach (Order o in PaidOrdersOf(Juniors(memLoginID)))
            {
                decimal c = Commission(o);
                if (c > 0)
                {
                    bill.Add(new BillEntry { Memo = "推广佣金 订单" + o.OrderNumber, Date = o.PayTime.Value, Money = c });
                }
            }
            foreach (Withdrawal w in Withdrawals.Where(w => string.Equals(w.MemLoginID, memLoginID, StringComparison.OrdinalIgnoreCase) && w.Status != 2))
            {
                bill.Add(new BillEntry { Memo = (w.Kind == "yongjin" ? "佣金提现 " : "预存款提现 ") + w.BankName, Date = w.Created, Money = -w.Amount });
            }
            foreach (Order o in Orders.Where(o => string.Equals(o.MemLoginID, memLoginID, StringComparison.OrdinalIgnoreCase) && o.PayTime.HasValue && o.PaymentName == "余额支付"))
            {
                bill.Add(new BillEntry { Memo = "余额支付 订单" + o.OrderNumber, Date = o.PayTime.Value, Money = -o.AlreadPayPrice });
            }
            foreach (AgentOrder a in AgentOrders.Where(a => string.Equals(a.MemLoginID, memLoginID, StringComparison.OrdinalIgnoreCase) && a.Paid && a.PayType == "预存款支付"))
            {
                bill.Add(new BillEntry { Memo = "余额支付 " + a.Name, Date = a.Created, Money = -a.Price });
            }
            return bill.OrderByDescending(b => b.Date).ToList();
        }
    }

    public class AgentOffer
    {
        public string RechargeName { get; set; }
        public decimal RechargePrice { get; set; }
        public string RechargeImg { get; set; }
        public string PartnerName { get; set; }
        public decimal PartnerPrice { get; set; }
        /// <summary>The partner price with a VIP's voucher code (代金密码).</summary>
        public decimal PartnerDaiJinPrice { get; set; }
        public string PartnerImg { get; set; }
    }

    public class WDStore
    {
        public string MemLoginID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public DateTime Created { get; set; }
    }

    public class AgentOrder
    {
        public string OrderNumber { get; set; }
        public string MemLoginID { get; set; }
        /// <summary>1 VIP, 2 partner.</summary>
        public int Ordertype { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string PayType { get; set; }
        public bool Paid { get; set; }
        public DateTime Created { get; set; }
    }

    public class Withdrawal
    {
        public int ID { get; set; }
        public string MemLoginID { get; set; }
        /// <summary>"yongjin" (commission) or "yucunkuan" (balance).</summary>
        public string Kind { get; set; }
        public decimal Amount { get; set; }
        public string BankName { get; set; }
        public string BankNumber { get; set; }
        public string OwnerName { get; set; }
        public DateTime Created { get; set; }
        /// <summary>0 asked, 1 paid out, 2 refused (no page decides it).</summary>
        public int Status { get; set; }
    }

    public class CashAccount
    {
        public string RealName { get; set; }
        public string AliPayAccount { get; set; }
        public string WeiXinQcrd { get; set; }
    }

    public class BillEntry
    {
        public string Memo { get; set; }
        public DateTime Date { get; set; }
        public decimal Money { get; set; }
    }
}
