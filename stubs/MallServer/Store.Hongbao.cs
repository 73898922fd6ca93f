// The mall server's stand-in: its store's red-envelope balances, cart and orders.
namespace MallServer
{
    /// <summary>
    /// Red envelopes: each member's red-envelope balance, the red-envelope cart and the amount each
    /// red-envelope order took from the balance.
    /// </summary>
    public partial class Store
    {
        /// <summary>The percentage of an item's price that red envelope may pay, by product guid (seed "hongbaoProducts").</summary>
        public Dictionary<string, decimal> HongbaoProducts { get; set; } = new Dictionary<string, decimal>();

        public Dictionary<string, HongbaoAccount> HongbaoAccounts { get; } = new Dictionary<string, HongbaoAccount>(StringComparer.OrdinalIgnoreCase);
        public List<CartItem> HongbaoCart { get; } = new List<CartItem>();
        /// <summary>The red envelope each red-envelope order used, by order guid.</summary>
        public Dictionary<string, decimal> HongbaoOrders { get; } = new Dictionary<string, decimal>();

        /// <summary>The member's red-envelope account, made empty on first use; null for an unknown member.</summary>
        public HongbaoAccount HongbaoOf(string memLoginID)
        {
            Member m = FindMember(memLoginID);
            if (m == null)
            {
                return null;
            }
            HongbaoAccount account;
            if (!HongbaoAccounts.TryGetValue(m.MemLoginID, out account))
            {
                account = new HongbaoAccount { MemLoginID = m.MemLoginID, HongBaoPwd = m.Guid.Replace("-", "").Substring(0, 8).ToUpperInvariant() };
                HongbaoAccounts[m.MemLoginID] = account;
            }
            return account;
        }

        /// <summary>The percentage of an item's price that red envelope may pay (0 for a product that takes none).</summary>
        public decimal HongbaoRate(Product p)
        {
            decimal value;
            return p != null && HongbaoProducts.TryGetValue(p.Guid, out value) ? value : 0m;
        }

        /// <summary>The red envelope one item at this price may use: price × rate / 100, rounded to 2 places as the product page rounds it.</summary>
        public decimal HongbaoFor(Product p, decimal price)
        {
            return Math.Round(price - price * (1 - HongbaoRate(p) / 100), 2);
        }

        /// <summary>The red envelope an order used (0 for an order paid without one).</summary>
        public decimal HongbaoUsed(Order o)
        {
            decimal value;
            return o != null && HongbaoOrders.TryGetValue(o.Guid, out value) ? value : 0m;
        }
    }

    public class HongbaoAccount
    {
        public string MemLoginID { get; set; }
        /// <summary>The balance left to spend.</summary>
        public decimal Surplus { get; set; }
        /// <summary>All the red envelope the member was ever given (the centre's "已赚").</summary>
        public decimal Cmoney { get; set; }
        /// <summary>The member's share code, carried as CommendPeople in the shared address.</summary>
        public string HongBaoPwd { get; set; }
        /// <summary>Whether the member has shared to Moments since the last withdrawal (a share comes before withdrawing).</summary>
        public bool Shared { get; set; }
        /// <summary>The red envelope taken out as a withdrawal that is under way.</summary>
        public decimal Withdrawing { get; set; }
    }
}
