// The mall server's stand-in: its store's VIP gift allowances, bags and gifts; free-take offers and claims.
namespace MallServer
{
    /// <summary>
    /// The VIP area and free-take: who is a VIP and their gift allowance, the gift list, each VIP's
    /// gift bag, gift address and confirmed gifts; the free-take offers and the claims made.
    /// </summary>
    public partial class Store
    {
        /// <summary>Guids of the products a VIP may take as gifts (seeded "vipTakeProducts"), in list order.</summary>
        public List<string> VipTakeProducts { get; set; } = new List<string>();

        /// <summary>Free-take offers (seeded "freeNaProducts").</summary>
        public List<FreeNaOffer> FreeNaProducts { get; set; } = new List<FreeNaOffer>();

        /// <summary>The notice shown before a gift bag is confirmed (GetHoliDayMessage); none unless set.</summary>
        public string VipHolidayMessage { get; set; } = "";

        /// <summary>
        /// Each VIP's gift allowance and whether their gift bag is confirmed, by login id. Who is a VIP
        /// is the agent level (Store.Distribution.cs); no page of the app grants an allowance, a test sets one.
        /// </summary>
        public Dictionary<string, VipAllowance> VipAllowances { get; } = new Dictionary<string, VipAllowance>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Lines in the VIP gift bags.</summary>
        public List<VipCartItem> VipCart { get; } = new List<VipCartItem>();

        /// <summary>The one gift address of each member, by login id.</summary>
        public Dictionary<string, VipAddress> VipAddresses { get; } = new Dictionary<string, VipAddress>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Gifts confirmed from the bags.</summary>
        public List<VipGift> VipGifts { get; } = new List<VipGift>();

        /// <summary>Free-take products claimed.</summary>
        public List<FreeNaClaim> FreeNaClaims { get; } = new List<FreeNaClaim>();

        /// <summary>When the store was made: the free-take offers run for their Days from here.</summary>
        private readonly DateTime freeNaStart = DateTime.Now;

        /// <summary>The member's gift allowance, or an empty one (nothing to take, not confirmed) that is not kept.</summary>
        public VipAllowance Vip(string memLoginID)
        {
            VipAllowance vip;
            if (!string.IsNullOrEmpty(memLoginID) && VipAllowances.TryGetValue(memLoginID.Trim(), out vip))
            {
                return vip;
            }
            return new VipAllowance();
        }

        /// <summary>The whole gift allowance, taken or not: the goods membership gives (VipSendMoney).</summary>
        public decimal VipGiftMoney(string memLoginID)
        {
            return Vip(memLoginID).NoComfirmMoney + Vip(memLoginID).IsComfirmMoney;
        }

        /// <summary>A VIP may take gifts (the app's isWDStore 1 and IsPayVip "1").</summary>
        public bool IsVip(string memLoginID)
        {
            return AgentLevel(memLoginID) > 0;
        }

        public DateTime FreeNaEnd(FreeNaOffer offer)
        {
            return freeNaStart.AddDays(offer.Days);
        }

        /// <summary>
        /// The member's free-take team: the members who registered with them as recommender. A team
        /// member has helped once they have logged in (used the app).
        /// </summary>
        public List<Member> FreeNaTeam(string memLoginID)
        {
            if (string.IsNullOrWhiteSpace(memLoginID))
            {
                return new List<Member>();
            }
            return Members.Where(m => string.Equals(m.CommendPeople, memLoginID.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public int FreeNaHelpers(string memLoginID)
        {
            return FreeNaTeam(memLoginID).Count(m => m.LastLoginDate.HasValue);
        }
    }

    public class VipAllowance
    {
        /// <summary>The gift allowance not yet confirmed (NoComfirmMoney).</summary>
        public decimal NoComfirmMoney { get; set; }
        /// <summary>The allowance already confirmed (IsComfirmMoney).</summary>
        public decimal IsComfirmMoney { get; set; }
        /// <summary>"1" once the gift bag has been confirmed.</summary>
        public string IsComfirmVip { get; set; } = "0";
    }

    public class VipCartItem
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string ProductGuid { get; set; }
        public string SkuGuid { get; set; }
        public int BuyNumber { get; set; }
        /// <summary>"1" for a gift that must be taken (it cannot be removed).</summary>
        public string IsMust { get; set; } = "0";
        public DateTime Added { get; set; }
    }

    public class VipAddress
    {
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Address { get; set; }
    }

    public class VipGift
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string ProductGuid { get; set; }
        public string SkuGuid { get; set; }
        public string Name { get; set; }
        public string Spec { get; set; }
        public string Image { get; set; }
        public decimal Price { get; set; }
        public int BuyNumber { get; set; }
        /// <summary>The order for the amount above the allowance; "" when the allowance covered it.</summary>
        public string OrderNumber { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverMobile { get; set; }
        public string ReceiverAddress { get; set; }
        public string WuLiName { get; set; } = "";
        public string WuLiNum { get; set; } = "";
        public DateTime CreateTime { get; set; }
    }

    public class FreeNaOffer
    {
        public string ProductGuid { get; set; }
        /// <summary>Helpers needed to take it.</summary>
        public int Number { get; set; }
        /// <summary>How many days the offer runs.</summary>
        public int Days { get; set; }
    }

    public class FreeNaClaim
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string ProductGuid { get; set; }
        public string SkuGuid { get; set; }
        public string Spec { get; set; }
        /// <summary>The helpers counted when it was claimed.</summary>
        public int Helpers { get; set; }
        public string ReceiverName { get; set; }
        public string Mobile { get; set; }
        public string Address { get; set; }
        public string WuLiName { get; set; } = "";
        public string WuLiNum { get; set; } = "";
        public DateTime CreateTime { get; set; }
    }
}
