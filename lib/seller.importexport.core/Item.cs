namespace seller.importexport.core
{
    /// <summary>An order line: the item in a unit of measure, how many and at what cost.</summary>
    public class Item
    {
        public Item(string id, UnitMeasure unitMeasure)
        {
            Id = id;
            UnitMeasure = unitMeasure;
        }

        public string Id { get; private set; }
        public UnitMeasure UnitMeasure { get; private set; }
        public Reference Reference { get; set; }
        public int LineNumber { get; set; }
        public string Description { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public decimal Quantity { get; set; }
        public string Remarks { get; set; }
        public money UnitCost { get; set; }
    }

    /// <summary>A unit of measure: its code (EA, BX …) and how many single units it holds.</summary>
    public class UnitMeasure
    {
        public UnitMeasure(string code, int quantity)
        {
            Code = code;
            Quantity = quantity;
        }

        public string Code { get; private set; }
        public int Quantity { get; private set; }
        public string Description { get; set; }
    }

    /// <summary>The carrier an order ships with, and its service.</summary>
    public class ShippingCarrier
    {
        public ShippingCarrier(string name, string service)
        {
            Name = name;
            Service = service;
        }

        public string Name { get; private set; }
        public string Service { get; private set; }
    }
}
