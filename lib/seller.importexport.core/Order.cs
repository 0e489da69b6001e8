using System;

namespace seller.importexport.core
{
    /// <summary>
    /// The core order a buyer sends a seller (a purchase order for the vendor export), serialised to JSON as it stands.
    /// A new order has an empty Reference to fill in.
    /// </summary>
    public class Order
    {
        public Order()
        {
            Reference = new Reference();
        }

        public Reference Reference { get; set; }
        public Contact BillTo { get; set; }
        public Buyer Buyer { get; set; }
        public Consumer Consumer { get; set; }
        public Contact ShipTo { get; set; }
        public DateTime Date { get; set; }
        public DateTime ExpectedDate { get; set; }
        public bool OptionAllowBackorder { get; set; }
        public bool OptionAllowCostChanges { get; set; }
        public bool OptionAllowPartialShipments { get; set; }
        public bool OptionAllowSubstitutions { get; set; }
        public bool OptionDropShip { get; set; }
        /// <summary>The number of items the order says it holds.</summary>
        public int CountEmbedded { get; set; }
        public string Remarks { get; set; }
        public ShippingCarrier Carrier { get; set; }
        public Item[] Items { get; set; }
    }
}
