// The mall server's stand-in: its store's group-buy offers and teams.
namespace MallServer
{
    /// <summary>
    /// Group buying: seeded offers (a store product sold to teams at a discount), and the teams the
    /// orders make. A team is started by an order with tid 0 (its member leads it) and joined by other
    /// members' orders; a member counts once the order is paid (the app counts the places left that
    /// way). A team is complete (State 1) once it counts the offer's Number of members; an open team
    /// whose offer has ended has failed (State 2). Others may join once the leader has paid.
    /// </summary>
    public partial class Store
    {
        /// <summary>The group-buy offers (seed "pinTuans").</summary>
        public List<PinTuanOffer> PinTuans { get; set; } = new List<PinTuanOffer>();
        public List<PinTuanTeam> Teams { get; } = new List<PinTuanTeam>();

        public PinTuanOffer FindPinTuan(string productGuid)
        {
            return PinTuans.FirstOrDefault(o => string.Equals(o.ProductGuid, (productGuid ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public PinTuanTeam FindTeam(int tid)
        {
            return Teams.FirstOrDefault(t => t.Tid == tid);
        }

        /// <summary>The members whose order is paid, in the order they joined.</summary>
        public List<PinTuanMember> Joined(PinTuanTeam team)
        {
            return team.Members.Where(m => Orders.Any(o => o.OrderNumber == m.OrderNumber && o.PaymentStatus == 2)).ToList();
        }

        /// <summary>0 open, 1 complete, 2 failed (the offer ended before the team was complete).</summary>
        public int TeamState(PinTuanTeam team)
        {
            if (Joined(team).Count >= team.Number)
            {
                return 1;
            }
            PinTuanOffer offer = FindPinTuan(team.ProductGuid);
            return offer == null || offer.EndTime <= DateTime.Now ? 2 : 0;
        }

        /// <summary>
        /// A group-buy order of one piece: tid 0 starts a team led by the member, another tid joins that
        /// open team. The price is the SKU's less the leader's or the members' discount; shipping is free.
        /// Without a chosen specification a joining order takes the team's. Null and a reason when the
        /// order cannot be made; then nothing is changed.
        /// </summary>
        public Order PlacePinTuanOrder(string memLoginId, string productGuid, string detail, int tid, string addressGuid, string message, string orderNumber, out string reason)
        {
            reason = "";
            Member m = FindMember(memLoginId);
            PinTuanOffer offer = FindPinTuan(productGuid);
            Product p = offer == null ? null : FindProduct(offer.ProductGuid);
            Address a = Addresses.FirstOrDefault(x => x.Guid == (addressGuid ?? "").Trim() && m != null && string.Equals(x.MemLoginID, m.MemLoginID, StringComparison.OrdinalIgnoreCase));
            PinTuanTeam team = tid == 0 ? null : FindTeam(tid);
            if (m == null || p == null || offer.EndTime <= DateTime.Now)
            {
                reason = "会员或拼团商品不存在";
                return null;
            }
            if (a == null)
            {
                reason = "没有收货地址";
                return null;
            }
            if (tid != 0 && (team == null || team.ProductGuid != offer.ProductGuid || TeamState(team) != 0 || Joined(team).Count == 0
                || team.Members.Any(x => string.Equals(x.MemLoginID, m.MemLoginID, StringComparison.OrdinalIgnoreCase))))
            {
                reason = "该团不能参加";
                return null;
            }
            Sku sku = Specs.Find(p, detail);
            if (sku == null && team != null && string.IsNullOrWhiteSpace(detail))
            {
                Order first = Orders.First(o => o.OrderNumber == team.Members[0].OrderNumber);
                sku = p.Skus.FirstOrDefault(s => s.Guid == first.Lines[0].SkuGuid);
            }
            if (sku == null || sku.Stock < 1)
            {
                reason = "规格不存在或库存不足";
                return null;
            }
            decimal price = Math.Round(sku.Price * (1 - (team == null ? offer.TuanzhangWD : offer.TuanyuanWD) / 100), 2);
            string number = (orderNumber ?? "").Trim();
            Order order = new Order
            {
                Guid = System.Guid.NewGuid().ToString(),
                OrderNumber = number.Length >= 8 && !Orders.Any(o => o.OrderNumber == number) ? number : NewOrderNumber(),
                MemLoginID = m.MemLoginID,
                ShopID = p.ShopID,
                ShopName = p.ShopName,
                ProductPrice = price,
                ShouldPayPrice = price,
                Name = a.NAME,
                Mobile = a.Mobile,
                Address = a.AddressValue + " " + a.Street,
                ClientToSellerMsg = message ?? "",
                CreateTime = DateTime.Now
            };
            order.TradeID = order.OrderNumber;
            order.Lines.Add(OrderLine.For(p, sku, price, 1));
            if (team == null)
            {
                team = new PinTuanTeam { Tid = NextId(), ProductGuid = p.Guid, Leader = m.MemLoginID, Number = offer.Number, Created = DateTime.Now };
                Teams.Add(team);
            }
            team.Members.Add(new PinTuanMember { MemLoginID = m.MemLoginID, OrderNumber = order.OrderNumber, Joined = DateTime.Now });
            sku.Stock -= 1;
            p.SaleNumber += 1;
            Orders.Add(order);
            Console.WriteLine("Group-buy order " + order.OrderNumber + " for " + m.MemLoginID + " in team " + team.Tid + ": " + Req.Money(price));
            return order;
        }
    }

    /// <summary>A product offered to teams: the leader pays TuanzhangWD and the members TuanyuanWD percent less.</summary>
    public class PinTuanOffer
    {
        public string ProductGuid { get; set; }
        public decimal TuanzhangWD { get; set; }
        public decimal TuanyuanWD { get; set; }
        /// <summary>Members a team needs to be complete.</summary>
        public int Number { get; set; }
        /// <summary>How many days from the server's start the offer runs.</summary>
        public int Days { get; set; }
        public string Detail { get; set; }
        public DateTime Started { get; set; } = DateTime.Today;

        public DateTime EndTime
        {
            get { return Started.AddDays(Days); }
        }
    }

    public class PinTuanTeam
    {
        public int Tid { get; set; }
        public string ProductGuid { get; set; }
        public string Leader { get; set; }
        public int Number { get; set; }
        public DateTime Created { get; set; }
        /// <summary>Every order made for the team (paid or not): the leader's first.</summary>
        public List<PinTuanMember> Members { get; } = new List<PinTuanMember>();
    }

    public class PinTuanMember
    {
        public string MemLoginID { get; set; }
        public string OrderNumber { get; set; }
        public DateTime Joined { get; set; }
    }
}
