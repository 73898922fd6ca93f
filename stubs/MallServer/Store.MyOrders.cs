// The mall server's stand-in: its store's parcels of shipped orders.
namespace MallServer
{
    /// <summary>
    /// The parcels of shipped orders, as the carrier's tracking service (the outside service the order pages
    /// query, kuaidi100) knows them: a company code, a tracking number and the steps so far.
    /// </summary>
    public partial class Store
    {
        /// <summary>The carrier the shop hands its parcels to (a company code of the tracking service and its name).</summary>
        public const string CarrierCode = "yuantong";
        public const string CarrierName = "圆通速递";

        public List<Shipment> Shipments { get; } = new List<Shipment>();

        /// <summary>The order's parcel, null while it is not shipped.</summary>
        public Shipment ShipmentOf(Order order)
        {
            return Shipments.LastOrDefault(s => s.OrderNumber == order.OrderNumber);
        }

        /// <summary>The parcel the tracking service knows under this company code and number, else null.</summary>
        public Shipment FindShipment(string companyCode, string number)
        {
            return Shipments.FirstOrDefault(s => string.Equals(s.CompanyCode, companyCode, StringComparison.OrdinalIgnoreCase) && s.Number == number);
        }

        /// <summary>Hands a shipped order to the carrier: a tracking number, and the pick-up as its first step.</summary>
        private Shipment StartShipment(Order order)
        {
            Shipment shipment = new Shipment
            {
                OrderNumber = order.OrderNumber,
                CompanyCode = CarrierCode,
                CompanyName = CarrierName,
                Number = "YT" + order.OrderNumber
            };
            shipment.Steps.Add(new ShipmentStep { Time = DateTime.Now, Context = "卖家已发货，" + CarrierName + "已揽收" });
            Shipments.Add(shipment);
            return shipment;
        }
    }

    public class Shipment
    {
        public string OrderNumber { get; set; }
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public string Number { get; set; }
        /// <summary>Oldest first.</summary>
        public List<ShipmentStep> Steps { get; } = new List<ShipmentStep>();
    }

    public class ShipmentStep
    {
        public DateTime Time { get; set; }
        public string Context { get; set; }
    }
}
