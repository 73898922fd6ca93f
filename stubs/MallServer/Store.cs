// The mall server's stand-in: its in-memory store, seeded from seed.json: catalogue, members, carts, orders, addresses, vouchers.
using System.Reflection;
using System.Text.Json;

namespace MallServer
{
    /// <summary>
    /// The mall's data, held in memory. Seeded from seed.json (categories, products with their
    /// specifications, stock and prices, advertisement lists); members, codes, carts, orders and
    /// addresses are made by the requests. Every route runs one at a time (see Server), so the
    /// lists need no locks of their own; a test reading the store between requests sees a settled
    /// state.
    /// </summary>
    public partial class Store
    {
        public List<Category> Categories { get; set; } = new List<Category>();
        public List<Product> Products { get; set; } = new List<Product>();
        public Dictionary<string, List<Dictionary<string, string>>> Ads { get; set; } = new Dictionary<string, List<Dictionary<string, string>>>();
        public List<Brand> Brands { get; set; } = new List<Brand>();
        /// <summary>The ids of the shops that are closed: their products show as removed.</summary>
        public List<string> ClosedShops { get; set; } = new List<string>();
        public ShippingFee ShippingFee { get; set; } = new ShippingFee();
        public List<string> Banks { get; set; } = new List<string>();
        public List<string> RefundReasons { get; set; } = new List<string>();
        public List<Region> Regions { get; set; } = new List<Region>();
        /// <summary>The newest app version per platform ("Android", "IOS"): Revision and Detail.</summary>
        public Dictionary<string, Dictionary<string, string>> AppRevisions { get; set; } = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>Vouchers a member may claim by name (account/AddMallVoucher/{name}).</summary>
        public List<Voucher> VoucherKinds { get; set; } = new List<Voucher>();

        public List<Member> Members { get; } = new List<Member>();
        /// <summary>Last code sent to each mobile number (the SMS gateway's stand-in).</summary>
        public Dictionary<string, SmsCode> SmsCodes { get; } = new Dictionary<string, SmsCode>();
        public List<CartItem> Cart { get; } = new List<CartItem>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<Address> Addresses { get; } = new List<Address>();
        public List<Collect> Collects { get; } = new List<Collect>();
        public List<MemberBankAccount> BankAccounts { get; } = new List<MemberBankAccount>();
        public List<string> SearchHistory { get; } = new List<string>();
        public List<Voucher> Vouchers { get; } = new List<Voucher>();
        public List<Refund> Refunds { get; } = new List<Refund>();
        public List<Comment> Comments { get; } = new List<Comment>();
        /// <summary>Pictures the app uploaded (comments, refunds), by file name.</summary>
        public Dictionary<string, byte[]> Uploads { get; } = new Dictionary<string, byte[]>();

        private int nextId = 1;
        private readonly Random random = new Random();

        public int NextId()
        {
            return nextId++;
        }

        /// <summary>The store seeded from seed.json (or the given file); without the back office's part when backOffice is false.</summary>
        public static Store Load(string seedPath = null, bool backOffice = true)
        {
            string text;
            if (seedPath == null)
            {
                string beside = Path.Combine(AppContext.BaseDirectory, "seed.json");
                seedPath = File.Exists(beside) ? beside : null;
            }
            if (seedPath != null)
            {
                text = File.ReadAllText(seedPath);
            }
            else
            {
                using (Stream stream = typeof(Store).Assembly.GetManifestResourceStream("MallServer.seed.json"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
            }
            Store store = JsonSerializer.Deserialize<Store>(text, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            store.nextId = 1000;
            if (backOffice)
            {
                store.OpenBackOffice();
            }
            return store;
        }

        public Product FindProduct(string guid)
        {
            if (string.IsNullOrWhiteSpace(guid))
            {
                return null;
            }
            guid = guid.Trim();
            return Products.FirstOrDefault(p => string.Equals(p.Guid, guid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The product and the specification entry (SKU) that carries this guid.</summary>
        public (Product, Sku) FindSku(string skuGuid)
        {
            foreach (Product p in Products)
            {
                foreach (Sku s in p.Skus)
                {
                    if (string.Equals(s.Guid, skuGuid, StringComparison.OrdinalIgnoreCase))
                    {
                        return (p, s);
                    }
                }
            }
            return (null, null);
        }

        public Member FindMember(string loginIdOrMobile)
        {
            if (string.IsNullOrWhiteSpace(loginIdOrMobile))
            {
                return null;
            }
            string key = loginIdOrMobile.Trim();
            return Members.FirstOrDefault(m => string.Equals(m.MemLoginID, key, StringComparison.OrdinalIgnoreCase))
                ?? Members.FirstOrDefault(m => !string.IsNullOrEmpty(m.Mobile) && m.Mobile == key);
        }

        public Category FindCategory(int id)
        {
            return Categories.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>Makes a six-digit code for the number, keeps it, and prints it (no SMS gateway here).</summary>
        public SmsCode MakeSmsCode(string mobile)
        {
            string code = random.Next(100000, 1000000).ToString();
            SmsCode sms = new SmsCode { Mobile = mobile, Code = code, Created = DateTime.Now };
            SmsCodes[mobile] = sms;
            Console.WriteLine("SMS to " + mobile + ": code " + code);
            return sms;
        }

        /// <summary>True when the code is the last one sent to the number and at most 10 minutes old.</summary>
        public bool CheckSmsCode(string mobile, string code)
        {
            if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(code))
            {
                return false;
            }
            SmsCode sms;
            if (!SmsCodes.TryGetValue(mobile.Trim(), out sms))
            {
                return false;
            }
            if (sms.Code == code.Trim() && (DateTime.Now - sms.Created).TotalMinutes <= 10)
            {
                sms.Passed = DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>True when a code sent to this number was checked right in the last 10 minutes.</summary>
        public bool MobileVerified(string mobile)
        {
            SmsCode sms;
            return !string.IsNullOrEmpty(mobile) && SmsCodes.TryGetValue(mobile, out sms) && sms.Passed.HasValue
                && (DateTime.Now - sms.Passed.Value).TotalMinutes <= 10;
        }

        /// <summary>The password as kept and shown back to the app (MD5, upper-case hex).</summary>
        public static string HashPassword(string password)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(password ?? ""));
            return Convert.ToHexString(hash);
        }

        public string NewOrderNumber()
        {
            return DateTime.Now.ToString("yyMMddHHmmss") + NextId().ToString("0000");
        }

        /// <summary>The seller's step, which no page of the app takes: marks a paid order shipped.</summary>
        public bool Ship(string orderNumber)
        {
            Order order = Orders.FirstOrDefault(o => o.OrderNumber == orderNumber);
            if (order == null || order.OderStatus != 1)
            {
                return false;
            }
            order.OderStatus = 2;
            order.ShipmentStatus = 1;
            StartShipment(order);
            return true;
        }

        /// <summary>Shipping for one shop's goods: free from ShippingFee.FreeAbove on, else ShippingFee.Fee.</summary>
        public decimal Dispatch(decimal goods)
        {
            return goods <= 0 || goods >= ShippingFee.FreeAbove ? 0 : ShippingFee.Fee;
        }
    }

    public class Category
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int ParentID { get; set; }
        public string Image { get; set; }
    }

    public class SpecGroup
    {
        public string Name { get; set; }
        public List<string> Values { get; set; } = new List<string>();
    }

    /// <summary>One buyable combination of a product's specification values, with its own price and stock.</summary>
    public class Sku
    {
        public string Guid { get; set; }
        /// <summary>The values, comma separated, in the order of the product's Specifications.</summary>
        public string Spec { get; set; }
        public decimal Price { get; set; }
        public int Stock { get; set; }
    }

    public class Product
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        /// <summary>The product's number on the price-comparison site (比价).</summary>
        public string ProductNum { get; set; }
        /// <summary>0 when the product is off sale.</summary>
        public int IsSell { get; set; } = 1;
        /// <summary>The tax on one item, as the app shows it ("" when none).</summary>
        public string SuiFei { get; set; } = "";
        public string ProductCategoryCode { get; set; }
        public decimal ShopPrice { get; set; }
        public decimal MarketPrice { get; set; }
        public decimal WdgradeCashbackP1 { get; set; }
        public string SmallImage { get; set; }
        public string OriginalImage { get; set; }
        public List<string> MultiImages { get; set; } = new List<string>();
        public string Brand { get; set; }
        public string Country { get; set; }
        public string ShopID { get; set; }
        public string ShopName { get; set; }
        public int SaleNumber { get; set; }
        public decimal Weight { get; set; }
        public string Unit { get; set; }
        public bool IsIndex { get; set; }
        public bool IsCommend { get; set; }
        public string Instruction { get; set; }
        public List<SpecGroup> Specifications { get; set; } = new List<SpecGroup>();
        public List<Sku> Skus { get; set; } = new List<Sku>();
        /// <summary>How often the product was opened for buying (OpenProduct).</summary>
        public int Views { get; set; }

        public int Stock
        {
            get { return Skus.Count > 0 ? Skus.Sum(s => s.Stock) : 0; }
        }
    }

    /// <summary>A brand: WebSite is the id of its shop, empty when a tap on it searches its Keywords.</summary>
    public class Brand
    {
        public string Name { get; set; }
        public string Logo { get; set; }
        public string Keywords { get; set; }
        public string WebSite { get; set; }
    }

    public class ShippingFee
    {
        /// <summary>Orders of at least this amount ship free.</summary>
        public decimal FreeAbove { get; set; }
        public decimal Fee { get; set; }
    }

    public class Member
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string Pwd { get; set; }
        public string PayPwd { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string RealName { get; set; }
        public string Photo { get; set; }
        public string CommendPeople { get; set; }
        public decimal AdvancePayment { get; set; }
        public int Score { get; set; }
        /// <summary>The account this one was merged into (mobile binding, "AddBindMember").</summary>
        public string Fatherid { get; set; }
        public string IDCard { get; set; }
        public DateTime RegDate { get; set; }
        public DateTime? LastLoginDate { get; set; }
    }

    public class SmsCode
    {
        public string Mobile { get; set; }
        public string Code { get; set; }
        public DateTime Created { get; set; }
        /// <summary>When the code was last checked right (a password or mobile change needs this).</summary>
        public DateTime? Passed { get; set; }
    }

    public class CartItem
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string ProductGuid { get; set; }
        public string SkuGuid { get; set; }
        /// <summary>The specification text the app sent ("name,valueId|..."), given back to it for the order.</summary>
        public string Detail { get; set; }
        public int BuyNumber { get; set; }
        public DateTime Added { get; set; }
    }

    public class OrderLine
    {
        public string Guid { get; set; }
        public string ProductGuid { get; set; }
        public string SkuGuid { get; set; }
        public string Name { get; set; }
        /// <summary>The chosen values, e.g. "白色,大号".</summary>
        public string Spec { get; set; }
        public string Image { get; set; }
        public decimal Price { get; set; }
        public decimal MarketPrice { get; set; }
        public int BuyNumber { get; set; }

        /// <summary>A line of count items of the product's specification at this price.</summary>
        public static OrderLine For(Product p, Sku sku, decimal price, int count)
        {
            return new OrderLine
            {
                Guid = System.Guid.NewGuid().ToString(),
                ProductGuid = p.Guid,
                SkuGuid = sku.Guid,
                Name = p.Name,
                Spec = Specs.Describe(sku),
                Image = p.OriginalImage,
                Price = price,
                MarketPrice = p.MarketPrice,
                BuyNumber = count
            };
        }
    }

    /// <summary>One order per shop; orders submitted together share a TradeID.</summary>
    public class Order
    {
        public string Guid { get; set; }
        public string OrderNumber { get; set; }
        public string TradeID { get; set; }
        public string MemLoginID { get; set; }
        public string ShopID { get; set; }
        public string ShopName { get; set; }
        public List<OrderLine> Lines { get; set; } = new List<OrderLine>();
        public decimal ProductPrice { get; set; }
        public decimal DispatchPrice { get; set; }
        public decimal VoucherMoney { get; set; }
        public string VoucherGuid { get; set; }
        /// <summary>The free-freight voucher that paid the shipping, if any.</summary>
        public string FreeFreightGuid { get; set; }
        /// <summary>The shop's discount (Store.DownMoney).</summary>
        public decimal DownMoney { get; set; }
        /// <summary>The tax on the lines of a cross-border shop's products (Product.SuiFei per item).</summary>
        public decimal InvoiceTax { get; set; }
        public decimal ShouldPayPrice { get; set; }
        public decimal AlreadPayPrice { get; set; }
        /// <summary>0 to pay, 1 paid (to ship), 2 shipped (to receive), 3 received, 5 cancelled.</summary>
        public int OderStatus { get; set; }
        /// <summary>0 unpaid, 2 paid.</summary>
        public int PaymentStatus { get; set; }
        /// <summary>0 not shipped, 1 shipped, 2 received.</summary>
        public int ShipmentStatus { get; set; }
        /// <summary>0 none, 1 refund asked.</summary>
        public int RefundStatus { get; set; }
        public int IsBuyComment { get; set; }
        public string PaymentName { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Address { get; set; }
        public string ClientToSellerMsg { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? PayTime { get; set; }

        /// <summary>The order paid in full this way: it waits to be shipped.</summary>
        public void Pay(string paymentName, DateTime when)
        {
            OderStatus = 1;
            PaymentStatus = 2;
            AlreadPayPrice = ShouldPayPrice;
            PaymentName = paymentName;
            PayTime = when;
        }
    }

    public class Address
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string NAME { get; set; }
        public string Mobile { get; set; }
        /// <summary>The region code (district) picked from the region tree.</summary>
        public string AddressCode { get; set; }
        /// <summary>The region names, e.g. "广东省,广州市,天河区".</summary>
        public string AddressValue { get; set; }
        /// <summary>Street and house.</summary>
        public string Street { get; set; }
        public int IsDefault { get; set; }
    }

    public class Region
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int ParentID { get; set; }
        public int CategoryLevel { get; set; }
    }

    public class Voucher
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string Name { get; set; }
        public decimal ConditionsMoney { get; set; }
        public decimal ParValue { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool Used { get; set; }
        /// <summary>A free-freight voucher (包邮券): it pays one shop order's shipping instead of taking ParValue off.</summary>
        public bool FreeFreight { get; set; }
    }

    public class Refund
    {
        public string Guid { get; set; }
        public string OrderGuid { get; set; }
        public string ProductGuid { get; set; }
        public string MemLoginID { get; set; }
        /// <summary>The goods state the buyer chose (RefundType).</summary>
        public int RefundType { get; set; }
        public decimal RefundMoney { get; set; }
        public string RefundReason { get; set; }
        public string RefundContent { get; set; }
        public string RefundImg { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class Comment
    {
        public string Guid { get; set; }
        public string OrderGuid { get; set; }
        public string ProductGuid { get; set; }
        public string MemLoginID { get; set; }
        public int CommentType { get; set; }
        public string Text { get; set; }
        public string Images { get; set; }
        public DateTime CommentTime { get; set; }
    }

    public class Collect
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string ProductGuid { get; set; }
        public DateTime CollectTime { get; set; }
    }

    public class MemberBankAccount
    {
        public int ID { get; set; }
        public string MemLoginID { get; set; }
        public string BankName { get; set; }
        public string BankCardID { get; set; }
        public string RealName { get; set; }
        public int IsDefault { get; set; }
    }
}
