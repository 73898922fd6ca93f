// The mall server's stand-in: its store's company customers and holiday gift packages.
namespace MallServer
{
    /// <summary>Company customers: who they are, the holiday gift packages offered to them and the package each one chose.</summary>
    public partial class Store
    {
        /// <summary>Holiday gift packages (seeded): each holiday offers a few products, one of which a company customer may choose.</summary>
        public List<Holiday> Holidays { get; set; } = new List<Holiday>();

        /// <summary>Login ids of the members who are company customers (the app's IsLine "1"); no page makes one, a test adds it.</summary>
        public HashSet<string> CompanyCustomers { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The package each company customer chose, one per holiday.</summary>
        public List<HolidayOrder> HolidayOrders { get; } = new List<HolidayOrder>();

        public bool IsCompanyCustomer(string memLoginID)
        {
            return !string.IsNullOrEmpty(memLoginID) && CompanyCustomers.Contains(memLoginID.Trim());
        }

        public Holiday FindHoliday(string name)
        {
            return Holidays.FirstOrDefault(h => h.Name == (name ?? "").Trim());
        }

        public HolidayOrder FindHolidayOrder(string memLoginID, string holiday)
        {
            return HolidayOrders.FirstOrDefault(o => string.Equals(o.MemLoginID, memLoginID, StringComparison.OrdinalIgnoreCase) && o.Holiday == holiday);
        }

        /// <summary>The company's step, which no page of the app takes: ships a chosen package, after which it cannot be changed.</summary>
        public bool ShipHolidayOrder(string memLoginID, string holiday)
        {
            HolidayOrder order = FindHolidayOrder(memLoginID, holiday);
            if (order == null)
            {
                return false;
            }
            order.Shipped = true;
            return true;
        }
    }

    public class Holiday
    {
        public string Name { get; set; }
        /// <summary>The holiday's banner (a seeded image name).</summary>
        public string Image { get; set; }
        /// <summary>Guids of the products offered as packages.</summary>
        public List<string> Products { get; set; } = new List<string>();
    }

    public class HolidayOrder
    {
        public string Guid { get; set; }
        public string MemLoginID { get; set; }
        public string Holiday { get; set; }
        public string ProductGuid { get; set; }
        public DateTime CreateTime { get; set; }
        public bool Shipped { get; set; }
    }
}
