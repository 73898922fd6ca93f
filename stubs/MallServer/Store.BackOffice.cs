// Part of the mall server's stand-in: what only the mall's back office gives members, seeded from seed.json.
namespace MallServer
{
    /// <summary>
    /// The back office's part of the seed ("backOffice"): cross-border shops, shop discounts, and members (their log-ins
    /// are in README.md) with what no page of the app gives (a balance and pay password, vouchers, a red envelope, company-customer status, a VIP gift
    /// allowance, an agent level, the members they brought in, collected shops, a cart) and their orders in each state, the
    /// shipped ones handed to the carrier. The tests start the store without it (Load's backOffice false).
    /// </summary>
    public partial class Store
    {
        public BackOffice BackOffice { get; set; } = new BackOffice();

        /// <summary>The shops (seed "shops") as a collection lists them.</summary>
        public List<Shop> Shops { get; set; } = new List<Shop>();

        /// <summary>Cross-border shops (the back office's "crossBorderShops"): their buyers give an ID card number (IsKJGShop).</summary>
        public List<string> CrossBorderShops { get; } = new List<string>();

        /// <summary>Each shop's discount on an order of at least Above (the back office's "shopDiscounts", the order pages' DownMoney).</summary>
        public Dictionary<string, ShopDiscount> ShopDiscounts { get; } = new Dictionary<string, ShopDiscount>();

        /// <summary>Shops each member collected, by login id.</summary>
        public Dictionary<string, List<string>> ShopCollects { get; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Red envelope given to a member and not yet claimed (AddHongBao), by login id.</summary>
        public Dictionary<string, decimal> HongbaoToClaim { get; } = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The shop's discount on goods of this amount (0 below its threshold or for a shop without one).</summary>
        public decimal DownMoney(string shopId, decimal goods)
        {
            ShopDiscount discount;
            return shopId != null && ShopDiscounts.TryGetValue(shopId, out discount) && goods >= discount.Above ? discount.Off : 0m;
        }

        /// <summary>The tax on one item of the product (its SuiFei; 0 when it has none).</summary>
        public decimal Tax(Product p)
        {
            decimal tax;
            return p != null && decimal.TryParse(p.SuiFei, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tax) ? tax : 0m;
        }

        /// <summary>The member price of one item at this price: less the product's WdgradeCashbackP1 percent, to the fen, as the product page shows it.</summary>
        public decimal MemberPrice(Product p, decimal price)
        {
            return Math.Round(price * (1 - p.WdgradeCashbackP1 / 100), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>Makes the seeded members and all that the back office gave them.</summary>
        private void OpenBackOffice()
        {
            CrossBorderShops.AddRange(BackOffice.CrossBorderShops);
            foreach (KeyValuePair<string, ShopDiscount> discount in BackOffice.ShopDiscounts)
            {
                ShopDiscounts[discount.Key] = discount.Value;
            }
            foreach (SeedMember s in BackOffice.Members)
            {
                Member m = new Member
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    MemLoginID = s.MemLoginID,
                    Pwd = HashPassword(s.Password),
                    PayPwd = string.IsNullOrEmpty(s.PayPassword) ? null : HashPassword(s.PayPassword),
                    Mobile = s.Mobile,
                    RealName = s.RealName,
                    CommendPeople = s.CommendPeople,
                    AdvancePayment = s.AdvancePayment,
                    RegDate = DateTime.Now.AddDays(-30),
                    LastLoginDate = DateTime.Now.AddDays(-1)
                };
                Members.Add(m);
                if (s.Hongbao > 0)
                {
                    HongbaoOf(m.MemLoginID).Surplus = s.Hongbao;
                    HongbaoOf(m.MemLoginID).Cmoney = s.Hongbao;
                }
                if (s.HongbaoToClaim > 0)
                {
                    HongbaoToClaim[m.MemLoginID] = s.HongbaoToClaim;
                }
                if (s.AgentLevel > 0)
                {
                    MakeAgent(m.MemLoginID, s.AgentLevel);
                }
                if (s.Company)
                {
                    CompanyCustomers.Add(m.MemLoginID);
                }
                if (s.VipAllowance > 0)
                {
                    VipAllowances[m.MemLoginID] = new VipAllowance { NoComfirmMoney = s.VipAllowance };
                }
                foreach (Voucher v in s.Vouchers)
                {
                    v.Guid = System.Guid.NewGuid().ToString();
                    v.MemLoginID = m.MemLoginID;
                    v.StartTime = DateTime.Today;
                    v.EndTime = DateTime.Today.AddDays(30);
                    Vouchers.Add(v);
                }
                if (s.CollectedShops.Count > 0)
                {
                    ShopCollects[m.MemLoginID] = s.CollectedShops.ToList();
                }
                if (s.Address != null)
                {
                    s.Address.Guid = System.Guid.NewGuid().ToString();
                    s.Address.MemLoginID = m.MemLoginID;
                    s.Address.IsDefault = 1;
                    Addresses.Add(s.Address);
                }
                foreach (string guid in s.Cart)
                {
                    Product p = FindProduct(guid);
                    Cart.Add(new CartItem { Guid = System.Guid.NewGuid().ToString(), MemLoginID = m.MemLoginID, ProductGuid = p.Guid, SkuGuid = p.Skus[0].Guid, Detail = p.Skus[0].Spec, BuyNumber = 1, Added = DateTime.Now.AddMinutes(-Cart.Count) });
                }
                int age = s.Orders.Count;
                foreach (SeedOrder o in s.Orders)
                {
                    SeedAnOrder(m, s.Address, o, age--);
                }
            }
        }

        /// <summary>One order of a product's first specification, made as checkout makes it and taken to the seeded state.</summary>
        private void SeedAnOrder(Member m, Address a, SeedOrder seed, int daysAgo)
        {
            Product p = FindProduct(seed.Product);
            Sku sku = p.Skus[0];
            Order o = new Order
            {
                Guid = System.Guid.NewGuid().ToString(),
                OrderNumber = NewOrderNumber(),
                MemLoginID = m.MemLoginID,
                ShopID = p.ShopID,
                ShopName = p.ShopName,
                Name = a.NAME,
                Mobile = a.Mobile,
                Address = a.AddressValue + " " + a.Street,
                CreateTime = DateTime.Now.AddDays(-daysAgo)
            };
            o.TradeID = o.OrderNumber;
            o.Lines.Add(OrderLine.For(p, sku, sku.Price, seed.BuyNumber));
            o.ProductPrice = sku.Price * seed.BuyNumber;
            o.DispatchPrice = Dispatch(o.ProductPrice);
            o.DownMoney = DownMoney(o.ShopID, o.ProductPrice);
            o.InvoiceTax = Tax(p) * seed.BuyNumber;
            o.ShouldPayPrice = o.ProductPrice + o.DispatchPrice + o.InvoiceTax - o.DownMoney;
            Orders.Add(o);
            if (seed.State == "cancelled")
            {
                o.OderStatus = 5;
                return;
            }
            sku.Stock -= seed.BuyNumber;
            p.SaleNumber += seed.BuyNumber;
            if (seed.State == "unpaid")
            {
                return;
            }
            o.Pay("余额支付", o.CreateTime.AddMinutes(5));
            if (seed.State == "shipped" || seed.State == "received")
            {
                Ship(o.OrderNumber);
            }
            if (seed.State == "received")
            {
                o.OderStatus = 3;
                o.ShipmentStatus = 2;
            }
        }
    }

    public class BackOffice
    {
        public List<string> CrossBorderShops { get; set; } = new List<string>();
        public Dictionary<string, ShopDiscount> ShopDiscounts { get; set; } = new Dictionary<string, ShopDiscount>();
        public List<SeedMember> Members { get; set; } = new List<SeedMember>();
    }

    public class SeedMember
    {
        public string MemLoginID { get; set; }
        public string Password { get; set; }
        public string PayPassword { get; set; }
        public string Mobile { get; set; }
        public string RealName { get; set; }
        /// <summary>Who brought the member in.</summary>
        public string CommendPeople { get; set; }
        public decimal AdvancePayment { get; set; }
        /// <summary>Red envelope to spend.</summary>
        public decimal Hongbao { get; set; }
        /// <summary>Red envelope given and not yet claimed.</summary>
        public decimal HongbaoToClaim { get; set; }
        /// <summary>1 VIP, 2 金牌代理, 3 合伙人.</summary>
        public int AgentLevel { get; set; }
        public bool Company { get; set; }
        /// <summary>The VIP (or company customer's) gift allowance.</summary>
        public decimal VipAllowance { get; set; }
        /// <summary>Vouchers (Name, ConditionsMoney, ParValue, FreeFreight), valid for 30 days from the start.</summary>
        public List<Voucher> Vouchers { get; set; } = new List<Voucher>();
        public List<string> CollectedShops { get; set; } = new List<string>();
        /// <summary>Products in the cart (their first specification, one each), some since taken off sale.</summary>
        public List<string> Cart { get; set; } = new List<string>();
        /// <summary>The default address.</summary>
        public Address Address { get; set; }
        public List<SeedOrder> Orders { get; set; } = new List<SeedOrder>();
    }

    public class SeedOrder
    {
        public string Product { get; set; }
        public int BuyNumber { get; set; } = 1;
        /// <summary>unpaid, paid, shipped, received or cancelled.</summary>
        public string State { get; set; }
    }

    public class Shop
    {
        public string ShopID { get; set; }
        public string ShopName { get; set; }
        public string Banner { get; set; }
        public string MainGoods { get; set; }
    }

    public class ShopDiscount
    {
        public decimal Above { get; set; }
        public decimal Off { get; set; }
    }
}
