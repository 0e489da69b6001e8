namespace DG.EA.BL
{
    /// <summary>
    /// The part of an inventory document line (receipt, shipment) that goes into or out of one warehouse bin, in stocking
    /// units: OrigQuantity is what the bin can take or give, Quantity what the document moves.
    /// </summary>
    public class CoICDetailBin
    {
        public int WarehouseID { get; set; }
        public int BinID { get; set; }
        public double OrigQuantity { get; set; }
        public double Quantity { get; set; }
    }
}
