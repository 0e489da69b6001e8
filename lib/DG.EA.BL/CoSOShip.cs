using System;
using System.Collections.Generic;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>
    /// A shipment of a sales order (SOShipments): what it shipped of the order's lines (SOShipmentDetails, the bins it took
    /// them from in SOShipmentDetailBins) and its packages (SOShipmentPackages). It belongs to the order's open fulfillment
    /// (SOFulfills without an invoice), which gathers the shipped lines for invoicing (SOFulfillDetails).
    /// A line's OrigQuantity is the most it may ship and Quantity what it ships; the same holds for each of its bins.
    /// </summary>
    public class CoSOShip
    {
        readonly CoCollection<CoSOShipDetail> _details = new CoCollection<CoSOShipDetail>();
        readonly CoCollection<CoSOShipPackage> _packages = new CoCollection<CoSOShipPackage>();

        /// <summary>SOShipments.ShipmentID; set by Save and Load.</summary>
        public int ShipmentID { get; private set; }
        public int FulfillID { get; private set; }
        public int SOID { get; private set; }
        public string SONumber { get; private set; }
        public DateTime TransDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public DateTime EstDeliveryDate { get; set; }
        public int ShipMethodID { get; set; }
        /// <summary>Freight billed to the customer.</summary>
        public currency Freight { get; set; }
        /// <summary>What the freight cost.</summary>
        public currency FreightCost { get; set; }

        public CoCollection<CoSOShipDetail> Details
        {
            get { return _details; }
        }

        public CoCollection<CoSOShipPackage> Packages
        {
            get { return _packages; }
        }

        public CoSOShip()
        {
            Clear();
        }

        void Clear()
        {
            ShipmentID = FulfillID = SOID = ShipMethodID = Basic.IDNull;
            SONumber = "";
            TransDate = DateTime.Today;
            DeliveryDate = EstDeliveryDate = Basic.DateNull;
            Freight = FreightCost = 0;
            _details.Clear();
            _packages.Clear();
        }

        /// <summary>
        /// A new shipment of everything the sales order still has to ship (ordered less shipped and canceled): one line per
        /// order line, one per unit for serialized items; stocked lines get the order line's bins (not drop-ship ones), each
        /// with what is on hand there up to the line's quantity. zeroQuantities: Quantity 0 (ship nothing yet) with the
        /// shippable quantity in OrigQuantity; otherwise both hold it.
        /// </summary>
        public void CreateFromSalesOrder(int soID, bool zeroQuantities)
        {
            Clear();
            SQLString ss = new SQLString();
            ss.Append("SELECT SOID, SONumber, ShipMethodID FROM SOOrders WHERE SOID = [@SOID]");
            ss.addInt("@SOID", soID);
            Results rs;
            if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
            {
                Connection.CloseResults(rs);
                throw new InformationalException("Sales order " + soID + " does not exist.");
            }
            SOID = rs.FieldValueInt("SOID");
            SONumber = rs.NZFieldValueString("SONumber");
            ShipMethodID = rs.NZFieldValueID("ShipMethodID");
            Connection.CloseResults(rs);

            ss = new SQLString();
            ss.Append("SELECT sd.DetailID, sd.ItemID, sd.Description, sd.Quantity - sd.Shipped - sd.Canceled AS Remaining, ");
            ss.Append("it.Serialized, CASE WHEN it.InventoryCodeID IS NULL THEN 0 ELSE 1 END AS Inventoried ");
            ss.Append("FROM SOOrderDetails sd INNER JOIN ICItems it ON it.ItemID = sd.ItemID ");
            ss.Append("WHERE sd.SOID = [@SOID] AND sd.Quantity - sd.Shipped - sd.Canceled > 0 ORDER BY sd.SortOrder, sd.DetailID");
            ss.addInt("@SOID", SOID);
            Connection.ExecuteSQLStringWithRs(ss, out rs);
            List<CoSOShipDetail> lines = new List<CoSOShipDetail>();
            List<double> remaining = new List<double>();
            while (rs.HasMoreRecords())
            {
                CoSOShipDetail d = new CoSOShipDetail();
                d.SOID = SOID;
                d.SODetailID = rs.FieldValueInt("DetailID");
                d.ItemID = rs.FieldValueInt("ItemID");
                d.Description = rs.NZFieldValueString("Description");
                d.Serialized = rs.FieldValueBool("Serialized");
                d.Stocked = rs.FieldValueInt("Inventoried") == 1;
                lines.Add(d);
                remaining.Add(rs.FieldValueDouble("Remaining"));
                rs.MoveNext();
            }
            Connection.CloseResults(rs);

            for (int i = 0; i < lines.Count; i++)
            {
                CoSOShipDetail line = lines[i];
                List<CoICDetailBin> bins = line.Stocked ? LineBins(line) : new List<CoICDetailBin>();
                // A line whose bins are all drop-ship ones ships from the vendor, not from stock.
                if (line.Stocked && bins.Count == 0 && HasBins(line))
                    line.Stocked = false;
                int units = line.Serialized ? (int)Math.Ceiling(remaining[i]) : 1;
                for (int u = 0; u < units; u++)
                {
                    CoSOShipDetail d = u == 0 ? line : line.Copy();
                    double quantity = line.Serialized ? 1 : remaining[i];
                    double left = quantity;
                    foreach (CoICDetailBin b in bins)
                    {
                        double take = Math.Min(left, b.OrigQuantity);
                        left -= take;
                        d.Bins.Add(NewBin(b.WarehouseID, b.BinID, take, zeroQuantities));
                    }
                    d.OrigQuantity = quantity;
                    d.Quantity = zeroQuantities ? 0 : quantity;
                    _details.Add(d);
                }
            }
        }

        /// <summary>
        /// Gives every stocked line that still has room (OrigQuantity above Quantity) but no bin the bins its item is on hand
        /// in, each with room for what is there (Quantity 0), and returns the numbers of all the shipment's bins,
        /// comma-separated, in binNumbers. requireBins: throw when a stocked line with room is left without a bin.
        /// </summary>
        public void PopulateShippedBinIDs(ref string binNumbers, bool requireBins)
        {
            foreach (CoSOShipDetail d in _details)
            {
                double room = d.OrigQuantity - d.Quantity;
                if (!d.Stocked || room <= 0 || d.Bins.Count > 0)
                    continue;
                foreach (CoICDetailBin b in OnHandBins(d.ItemID))
                {
                    if (room <= 0)
                        break;
                    double take = Math.Min(room, b.OrigQuantity);
                    room -= take;
                    d.Bins.Add(NewBin(b.WarehouseID, b.BinID, take, true));
                }
                if (requireBins && d.Bins.Count == 0)
                    throw new InformationalException("Sales order " + SONumber + ", line " + d.SODetailID + ": the item is not on hand in any bin.");
            }

            List<int> binIDs = new List<int>();
            foreach (CoSOShipDetail d in _details)
                foreach (CoICDetailBin b in d.Bins)
                    if (!binIDs.Contains(b.BinID))
                        binIDs.Add(b.BinID);
            List<string> numbers = new List<string>();
            foreach (int binID in binIDs)
                numbers.Add(Connection.GetSingleDBValueNZString("Bin", "ICBins", "BinID = " + binID));
            binNumbers = string.Join(",", numbers.ToArray());
        }

        /// <summary>
        /// Records the shipment with the lines that ship something and its packages, in one transaction: adds the lines to the
        /// order's open fulfillment (opening one when there is none), raises the order lines' Shipped, and takes stocked
        /// lines out of their bins (ICInventory; serialized items by serial number) and out of the items' on-hand quantity.
        /// Sets ShipmentID, FulfillID and the packages' IDs.
        /// </summary>
        public void Save()
        {
            if (ShipmentID != Basic.IDNull)
                throw new InvalidOperationException("Shipment " + ShipmentID + " is already saved.");
            if (SOID == Basic.IDNull)
                throw new InvalidOperationException("The shipment belongs to no sales order.");

            Connection.BeginTrans("CoSOShip.Save");
            try
            {
                string user = DG.Environment.Common.AppUserName;
                SQLStatement st;
                FulfillID = Connection.GetSingleDBValueNZInt("MIN(FulfillID)", "SOFulfills", "SOID = " + SOID + " AND InvoiceID IS NULL");
                if (FulfillID == Basic.IDNull)
                {
                    st = new SQLStatement("SOFulfills");
                    st.addInt("SOID", SOID);
                    st.addDateTime("Date", TransDate);
                    st.addString("CreatorID", user, 8);
                    FulfillID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);
                }

                st = new SQLStatement("SOShipments");
                st.addInt("FulfillID", FulfillID);
                st.addInt("SOID", SOID);
                st.addDateTime("Date", TransDate);
                st.addZNDateTime("DeliveryDate", DeliveryDate);
                st.addZNDateTime("EstDeliveryDate", EstDeliveryDate);
                st.addPreparedString("ShipMethodID", CoDBUtilities.IDValue(ShipMethodID));
                st.addPreparedString("Freight", CoDBUtilities.MoneyValue((decimal)Freight));
                st.addPreparedString("FreightCost", CoDBUtilities.MoneyValue((decimal)FreightCost));
                st.addString("CreatorID", user, 8);
                ShipmentID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);

                foreach (CoSOShipDetail d in _details)
                    if (d.Quantity > 0)
                        SaveDetail(d);

                foreach (CoSOShipPackage p in _packages)
                {
                    st = new SQLStatement("SOShipmentPackages");
                    st.addInt("ShipmentID", ShipmentID);
                    st.addString("TrackingNumber", p.TrackingNumber ?? "", 64);
                    st.addZNDateTime("DeliveryDate", p.DeliveryDate);
                    st.addDouble("Weight", p.Weight);
                    p.ShipmentPackageID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);
                    p.ShipmentID = ShipmentID;
                }
                Connection.CommitTrans("CoSOShip.Save");
            }
            catch
            {
                Connection.RollbackTrans("CoSOShip.Save");
                ShipmentID = FulfillID = Basic.IDNull;
                throw;
            }
        }

        void SaveDetail(CoSOShipDetail d)
        {
            string where = "SOID = " + SOID + " AND DetailID = " + d.SODetailID;
            if (Connection.GetSingleDBValueNZInt("COUNT(*)", "SOOrderDetails", where) == 0)
                throw new InformationalException("Sales order " + SONumber + " has no line " + d.SODetailID + ".");

            // The order line's part of the fulfillment.
            d.FulfillDetailID = Connection.GetSingleDBValueNZInt("FulfillDetailID", "SOFulfillDetails", "FulfillID = " + FulfillID + " AND DetailID = " + d.SODetailID);
            SQLStatement st;
            if (d.FulfillDetailID == Basic.IDNull)
            {
                SQLString ss = new SQLString();
                ss.Append("INSERT INTO SOFulfillDetails (FulfillID, SOID, DetailID, ItemID, Description, Quantity, Price, Cost, EquipmentID) ");
                ss.Append("SELECT [@FulfillID], sd.SOID, sd.DetailID, sd.ItemID, sd.Description, [@Quantity], sd.Price, it.Cost, sd.EquipmentID ");
                ss.Append("FROM SOOrderDetails sd INNER JOIN ICItems it ON it.ItemID = sd.ItemID WHERE sd.SOID = [@SOID] AND sd.DetailID = [@DetailID]");
                ss.addInt("@FulfillID", FulfillID);
                ss.addDouble("@Quantity", d.Quantity);
                ss.addInt("@SOID", SOID);
                ss.addInt("@DetailID", d.SODetailID);
                Connection.ExecuteSQLString(ss);
                d.FulfillDetailID = Connection.GetSingleDBValueNZInt("FulfillDetailID", "SOFulfillDetails", "FulfillID = " + FulfillID + " AND DetailID = " + d.SODetailID);
            }
            else
            {
                st = new SQLStatement("SOFulfillDetails");
                st.addPreparedString("Quantity", "Quantity + " + SQLValue(d.Quantity));
                st.Where.Append("FulfillDetailID = " + d.FulfillDetailID);
                Connection.ExecuteStatement(st, SQLStatement.StatementType.Update);
            }

            st = new SQLStatement("SOShipmentDetails");
            st.addInt("ShipmentID", ShipmentID);
            st.addInt("SOID", SOID);
            st.addInt("SODetailID", d.SODetailID);
            st.addInt("FulfillDetailID", d.FulfillDetailID);
            st.addInt("ItemID", d.ItemID);
            st.addDouble("Quantity", d.Quantity);
            st.addString("SerialNumber", d.Serialized ? d.SerialNumber ?? "" : "", 30);
            int shipmentDetailID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);

            st = new SQLStatement("SOOrderDetails");
            st.addPreparedString("Shipped", "Shipped + " + SQLValue(d.Quantity));
            st.Where.Append(where);
            Connection.ExecuteStatement(st, SQLStatement.StatementType.Update);

            if (!d.Stocked)
                return;
            if (d.Serialized)
                PlaceSerial(d);
            double fromBins = 0;
            foreach (CoICDetailBin b in d.Bins)
            {
                if (b.Quantity <= 0)
                    continue;
                TakeFromBin(d, b);
                st = new SQLStatement("SOShipmentDetailBins");
                st.addInt("ShipmentDetailID", shipmentDetailID);
                st.addInt("WarehouseID", b.WarehouseID);
                st.addInt("BinID", b.BinID);
                st.addDouble("Quantity", b.Quantity);
                Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert);
                fromBins += b.Quantity;
            }
            if (Math.Abs(fromBins - d.Quantity) > 0.00001)
                throw new InformationalException("Sales order " + SONumber + ", line " + d.SODetailID + ": the bins give " + fromBins + " of the " + d.Quantity + " shipped.");

            st = new SQLStatement("ICItems");
            st.addPreparedString("OnHandQty", "OnHandQty - " + SQLValue(d.Quantity));
            st.addPreparedString("Allocated", "CASE WHEN Allocated > " + SQLValue(d.Quantity) + " THEN Allocated - " + SQLValue(d.Quantity) + " ELSE 0 END");
            st.Where.Append("ItemID = " + d.ItemID);
            Connection.ExecuteStatement(st, SQLStatement.StatementType.Update);
        }

        /// <summary>A serialized unit comes out of the bin that holds its serial number: of the line's bins, that one gets the quantity.</summary>
        void PlaceSerial(CoSOShipDetail d)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT WarehouseID, BinID, Quantity AS OnHand FROM ICInventory WHERE ItemID = [@ItemID] AND SerialNumber = [@SerialNumber] AND Quantity > 0");
            ss.addInt("@ItemID", d.ItemID);
            ss.addString("@SerialNumber", d.SerialNumber ?? "");
            List<CoICDetailBin> held = ReadBins(ss);
            foreach (CoICDetailBin b in d.Bins)
            {
                if (held.Exists(h => h.WarehouseID == b.WarehouseID && h.BinID == b.BinID))
                {
                    foreach (CoICDetailBin other in d.Bins)
                        other.Quantity = other == b ? d.Quantity : 0;
                    return;
                }
            }
        }

        /// <summary>Lowers the bin's stock of the line's item (its serial number for serialized items) by the bin's Quantity; rows that reach zero go.</summary>
        void TakeFromBin(CoSOShipDetail d, CoICDetailBin b)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT InventoryID, Quantity FROM ICInventory WHERE ItemID = [@ItemID] AND WarehouseID = [@WarehouseID] AND BinID = [@BinID] ");
            ss.Append("AND SerialNumber = [@SerialNumber] AND Quantity > 0 ORDER BY InventoryID");
            ss.addInt("@ItemID", d.ItemID);
            ss.addInt("@WarehouseID", b.WarehouseID);
            ss.addInt("@BinID", b.BinID);
            ss.addString("@SerialNumber", d.Serialized ? d.SerialNumber ?? "" : "");
            Results rs;
            Connection.ExecuteSQLStringWithRs(ss, out rs);
            List<int> ids = new List<int>();
            List<double> quantities = new List<double>();
            while (rs.HasMoreRecords())
            {
                ids.Add(rs.FieldValueInt("InventoryID"));
                quantities.Add(rs.FieldValueDouble("Quantity"));
                rs.MoveNext();
            }
            Connection.CloseResults(rs);

            double left = b.Quantity;
            for (int i = 0; i < ids.Count && left > 0; i++)
            {
                double take = Math.Min(left, quantities[i]);
                left -= take;
                if (take >= quantities[i])
                    Connection.ExecuteSQLString(new SQLString("DELETE FROM ICInventory WHERE InventoryID = " + ids[i]));
                else
                    Connection.ExecuteSQLString(new SQLString("UPDATE ICInventory SET Quantity = Quantity - " + SQLValue(take) + " WHERE InventoryID = " + ids[i]));
            }
            if (left > 0.00001)
            {
                string bin = Connection.GetSingleDBValueNZString("Bin", "ICBins", "BinID = " + b.BinID);
                throw new InformationalException("Sales order " + SONumber + ", line " + d.SODetailID + ": bin " + bin
                    + (d.Serialized ? " does not hold serial number " + d.SerialNumber : " holds less than the " + b.Quantity + " shipped from it") + ".");
            }
        }

        /// <summary>Loads the shipment with its lines (and their bins) and packages.</summary>
        public void Load(int shipmentID)
        {
            Clear();
            SQLString ss = new SQLString();
            ss.Append("SELECT s.ShipmentID, s.FulfillID, f.SOID, so.SONumber, s.Date, s.DeliveryDate, s.EstDeliveryDate, s.ShipMethodID, s.Freight, s.FreightCost ");
            ss.Append("FROM SOShipments s INNER JOIN SOFulfills f ON f.FulfillID = s.FulfillID LEFT JOIN SOOrders so ON so.SOID = f.SOID ");
            ss.Append("WHERE s.ShipmentID = [@ShipmentID]");
            ss.addInt("@ShipmentID", shipmentID);
            Results rs;
            if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
            {
                Connection.CloseResults(rs);
                throw new InformationalException("Shipment " + shipmentID + " does not exist.");
            }
            ShipmentID = rs.FieldValueInt("ShipmentID");
            FulfillID = rs.FieldValueInt("FulfillID");
            SOID = rs.NZFieldValueID("SOID");
            SONumber = rs.NZFieldValueString("SONumber");
            TransDate = rs.FieldValueDateTime("Date");
            DeliveryDate = DateOrNull(rs, "DeliveryDate");
            EstDeliveryDate = DateOrNull(rs, "EstDeliveryDate");
            ShipMethodID = rs.NZFieldValueID("ShipMethodID");
            Freight = rs.NZFieldValueCurrency("Freight");
            FreightCost = rs.NZFieldValueCurrency("FreightCost");
            Connection.CloseResults(rs);

            ss = new SQLString();
            ss.Append("SELECT d.ShipmentDetailID, d.SOID, d.SODetailID, d.FulfillDetailID, d.ItemID, d.Quantity, d.SerialNumber, it.Serialized, sd.Description ");
            ss.Append("FROM SOShipmentDetails d INNER JOIN ICItems it ON it.ItemID = d.ItemID ");
            ss.Append("LEFT JOIN SOOrderDetails sd ON sd.SOID = d.SOID AND sd.DetailID = d.SODetailID ");
            ss.Append("WHERE d.ShipmentID = [@ShipmentID] ORDER BY d.ShipmentDetailID");
            ss.addInt("@ShipmentID", ShipmentID);
            Connection.ExecuteSQLStringWithRs(ss, out rs);
            List<int> detailIDs = new List<int>();
            while (rs.HasMoreRecords())
            {
                CoSOShipDetail d = new CoSOShipDetail();
                detailIDs.Add(rs.FieldValueInt("ShipmentDetailID"));
                d.SOID = rs.FieldValueInt("SOID");
                d.SODetailID = rs.FieldValueInt("SODetailID");
                d.FulfillDetailID = rs.NZFieldValueID("FulfillDetailID");
                d.ItemID = rs.FieldValueInt("ItemID");
                d.Quantity = d.OrigQuantity = rs.FieldValueDouble("Quantity");
                d.SerialNumber = rs.NZFieldValueString("SerialNumber");
                d.Serialized = rs.FieldValueBool("Serialized");
                d.Description = rs.NZFieldValueString("Description");
                _details.Add(d);
                rs.MoveNext();
            }
            Connection.CloseResults(rs);

            for (int i = 0; i < _details.Count; i++)
            {
                CoSOShipDetail d = _details[i];
                Connection.GetResults("SELECT WarehouseID, BinID, Quantity FROM SOShipmentDetailBins WHERE ShipmentDetailID = " + detailIDs[i], out rs);
                while (rs.HasMoreRecords())
                {
                    d.Bins.Add(NewBin(rs.FieldValueInt("WarehouseID"), rs.FieldValueInt("BinID"), rs.FieldValueDouble("Quantity"), false));
                    rs.MoveNext();
                }
                Connection.CloseResults(rs);
                d.Stocked = d.Bins.Count > 0; // a saved stocked line always came out of bins
            }

            Connection.GetResults("SELECT ShipmentPackageID, TrackingNumber, DeliveryDate, Weight FROM SOShipmentPackages WHERE ShipmentID = " + ShipmentID + " ORDER BY ShipmentPackageID", out rs);
            while (rs.HasMoreRecords())
            {
                CoSOShipPackage p = new CoSOShipPackage();
                p.ShipmentPackageID = rs.FieldValueInt("ShipmentPackageID");
                p.ShipmentID = ShipmentID;
                p.TrackingNumber = rs.NZFieldValueString("TrackingNumber");
                p.DeliveryDate = DateOrNull(rs, "DeliveryDate");
                p.Weight = rs.FieldValueDouble("Weight");
                _packages.Add(p);
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
        }

        #region Bins

        /// <summary>The order line's bins that are not drop-ship ones (StockingCodeID 3), each with what is on hand there in OrigQuantity.</summary>
        List<CoICDetailBin> LineBins(CoSOShipDetail d)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT b.WarehouseID, b.BinID, (SELECT SUM(inv.Quantity) FROM ICInventory inv WHERE inv.ItemID = [@ItemID] ");
            ss.Append("AND inv.WarehouseID = b.WarehouseID AND inv.BinID = b.BinID) AS OnHand ");
            ss.Append("FROM SOOrderDetailBins b WHERE b.SOID = [@SOID] AND b.DetailID = [@DetailID] AND b.StockingCodeID <> 3 ");
            ss.Append("AND b.WarehouseID IS NOT NULL AND b.BinID IS NOT NULL ORDER BY b.SODetailBinID");
            ss.addInt("@ItemID", d.ItemID);
            ss.addInt("@SOID", d.SOID);
            ss.addInt("@DetailID", d.SODetailID);
            return ReadBins(ss);
        }

        bool HasBins(CoSOShipDetail d)
        {
            return Connection.GetSingleDBValueNZInt("COUNT(*)", "SOOrderDetailBins", "SOID = " + d.SOID + " AND DetailID = " + d.SODetailID) > 0;
        }

        /// <summary>The bins the item is on hand in, with the quantity there in OrigQuantity.</summary>
        static List<CoICDetailBin> OnHandBins(int itemID)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT WarehouseID, BinID, SUM(Quantity) AS OnHand FROM ICInventory WHERE ItemID = [@ItemID] ");
            ss.Append("GROUP BY WarehouseID, BinID HAVING SUM(Quantity) > 0 ORDER BY WarehouseID, BinID");
            ss.addInt("@ItemID", itemID);
            return ReadBins(ss);
        }

        static List<CoICDetailBin> ReadBins(SQLString ss)
        {
            List<CoICDetailBin> bins = new List<CoICDetailBin>();
            Results rs;
            Connection.ExecuteSQLStringWithRs(ss, out rs);
            while (rs.HasMoreRecords())
            {
                bins.Add(NewBin(rs.FieldValueInt("WarehouseID"), rs.FieldValueInt("BinID"), Math.Max(0, rs.NZFieldValueDouble("OnHand")), false));
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
            return bins;
        }

        /// <summary>A bin that may give quantity: OrigQuantity holds it, Quantity too unless zeroQuantity.</summary>
        static CoICDetailBin NewBin(int warehouseID, int binID, double quantity, bool zeroQuantity)
        {
            CoICDetailBin b = new CoICDetailBin();
            b.WarehouseID = warehouseID;
            b.BinID = binID;
            b.OrigQuantity = quantity;
            b.Quantity = zeroQuantity ? 0 : quantity;
            return b;
        }

        #endregion

        static string SQLValue(double value)
        {
            return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }

        static DateTime DateOrNull(Results rs, string name)
        {
            return rs.FieldValueIsNull(name) ? Basic.DateNull : rs.FieldValueDateTime(name);
        }
    }

    /// <summary>A shipment line: what ships of a sales-order line, from which bins (stocked items), with its serial number (serialized items).</summary>
    public class CoSOShipDetail
    {
        readonly CoCollection<CoICDetailBin> _bins = new CoCollection<CoICDetailBin>();

        public int SOID { get; internal set; }
        /// <summary>The sales-order line (SOOrderDetails.DetailID).</summary>
        public int SODetailID { get; internal set; }
        public bool Serialized { get; internal set; }
        /// <summary>Taken out of stock (an inventory item not shipped from the vendor).</summary>
        public bool Stocked { get; internal set; }
        /// <summary>The most the line may ship.</summary>
        public double OrigQuantity { get; set; }
        /// <summary>What the line ships.</summary>
        public double Quantity { get; set; }
        public string SerialNumber { get; set; }

        internal int ItemID { get; set; }
        internal string Description { get; set; }
        internal int FulfillDetailID { get; set; }

        public CoCollection<CoICDetailBin> Bins
        {
            get { return _bins; }
        }

        public CoSOShipDetail()
        {
            SerialNumber = "";
            Description = "";
        }

        /// <summary>The same order line without bins or quantities.</summary>
        internal CoSOShipDetail Copy()
        {
            CoSOShipDetail d = new CoSOShipDetail();
            d.SOID = SOID;
            d.SODetailID = SODetailID;
            d.Serialized = Serialized;
            d.Stocked = Stocked;
            d.ItemID = ItemID;
            d.Description = Description;
            return d;
        }
    }

    /// <summary>A package of a shipment (SOShipmentPackages).</summary>
    public class CoSOShipPackage
    {
        public int ShipmentPackageID { get; internal set; }
        public int ShipmentID { get; internal set; }
        public string TrackingNumber { get; set; }
        public DateTime DeliveryDate { get; set; }
        public double Weight { get; set; }

        public CoSOShipPackage()
        {
            TrackingNumber = "";
            DeliveryDate = Basic.DateNull;
        }
    }
}
