using System;
using System.Collections.Generic;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>
    /// A receipt of purchase order lines (POReceipts, POReceiptDetails). LoadFromPO offers what is left to receive of each
    /// line, into the line's bins; Save records the lines that have a quantity, puts stocked items into their bins (ICInventory,
    /// ICItems.OnHandQty and AvgCost), adds the quantity to the PO line's Received and closes the PO once all is received.
    /// </summary>
    public class CoPOReceipt
    {
        /// <summary>POStatuses: the PO is open until every line is received, then closed.</summary>
        const int StatusOpen = 1, StatusClosed = 2;

        /// <summary>The branch of PO po: the active branch whose default warehouse is the PO's, else the main (or first active) branch.</summary>
        internal const string POBranchSQL = "ISNULL((SELECT TOP 1 b.BranchID FROM GLBranches b WHERE b.DefaultWarehouseID = po.WarehouseID " +
            "AND b.Active = 1 ORDER BY b.BranchID), (SELECT TOP 1 b.BranchID FROM GLBranches b WHERE b.Active = 1 ORDER BY b.MainBranch DESC, b.BranchID))";

        readonly CoCollection<CoPOReceiptDetail> _details = new CoCollection<CoPOReceiptDetail>();

        public int ReceiptID { get; private set; }
        /// <summary>Given by Save (registry counter Config\P/O, R).</summary>
        public string ReceiptNumber { get; private set; }
        public int POID { get; private set; }
        public string PONumber { get; private set; }
        public int VendorID { get; private set; }
        /// <summary>The document's base type (1: inventory), as LoadFromPO was given it.</summary>
        public int BaseTypeID { get; private set; }
        public int TransactionTypeID { get; private set; }
        /// <summary>Today when not set.</summary>
        public DateTime TransDate { get; set; }
        /// <summary>The periods (yyyymm) of TransDate and of the posting; from the I/C post period when not set.</summary>
        public int DatePeriod { get; set; }
        public int Period { get; set; }

        public CoCollection<CoPOReceiptDetail> Details
        {
            get { return _details; }
        }

        /// <summary>
        /// Loads the PO's lines that are not fully received (Quantity - Canceled - Received), one detail per line, or one per unit
        /// for serialized items. OrigQuantity is what is left to receive; Quantity offers all of it, except on serialized units,
        /// which wait for their serial number (0). Stocked lines get the line's bins (POOrderDetailBins), each able to take the
        /// whole quantity in stocking units (ConvFactor, ICItemVendors); the first bin is offered it.
        /// </summary>
        public void LoadFromPO(int poID, int baseTypeID, int transactionTypeID)
        {
            Results rs = null;
            try
            {
                SQLString ss = new SQLString();
                ss.Append("SELECT po.PONumber, po.VendorID, " + POBranchSQL + " AS BranchID FROM POOrders po WHERE po.POID = [@POID]");
                ss.addInt("@POID", poID);
                if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
                    throw new InformationalException("Purchase order " + poID + " does not exist.");
                POID = poID;
                PONumber = rs.FieldValueString("PONumber");
                VendorID = rs.FieldValueInt("VendorID");
                int branchID = rs.NZFieldValueInt("BranchID");
                Connection.CloseResults(rs);
                BaseTypeID = baseTypeID;
                TransactionTypeID = transactionTypeID;

                // The lines' bins, in the order they were added.
                Dictionary<int, List<int[]>> bins = new Dictionary<int, List<int[]>>();
                Connection.GetResults("SELECT db.DetailID, ISNULL(db.WarehouseID, b.WarehouseID) AS WarehouseID, db.BinID FROM POOrderDetailBins db " +
                    "LEFT JOIN ICBins b ON b.BinID = db.BinID WHERE db.POID = " + poID + " AND db.BinID IS NOT NULL ORDER BY db.PODetailBinID", out rs);
                for (; rs.HasMoreRecords(); rs.MoveNext())
                {
                    int detailID = rs.FieldValueInt("DetailID");
                    if (!bins.ContainsKey(detailID))
                        bins[detailID] = new List<int[]>();
                    bins[detailID].Add(new int[] { rs.NZFieldValueInt("WarehouseID"), rs.FieldValueInt("BinID") });
                }
                Connection.CloseResults(rs);

                ss = new SQLString();
                ss.Append("SELECT pd.DetailID, pd.ItemID, pd.Description, pd.Price, pd.DisplayPrice, ");
                ss.Append("pd.Quantity - pd.Canceled - pd.Received AS Remaining, i.Serialized, ");
                ss.Append("CASE WHEN ISNULL(i.InventoryCodeID, 0) <> 0 OR ISNULL(i.ExpenseCodeID, 0) = 0 THEN 1 ELSE 0 END AS Stocked, ");
                ss.Append("ISNULL(iv.ConvFactor, 1) AS ConvFactor ");
                ss.Append("FROM POOrderDetails pd INNER JOIN ICItems i ON i.ItemID = pd.ItemID ");
                ss.Append("LEFT JOIN ICItemVendors iv ON iv.ItemID = pd.ItemID AND iv.VendorID = [@VendorID] ");
                ss.Append("WHERE pd.POID = [@POID] AND pd.Quantity - pd.Canceled - pd.Received > 0 ORDER BY pd.DetailID");
                ss.addInt("@VendorID", VendorID);
                ss.addInt("@POID", poID);
                _details.Clear();
                Connection.ExecuteSQLStringWithRs(ss, out rs);
                for (; rs.HasMoreRecords(); rs.MoveNext())
                {
                    bool serialized = rs.NZFieldValueBool("Serialized");
                    double remaining = rs.FieldValueDouble("Remaining");
                    int units = serialized ? (int)Math.Floor(remaining + 1e-9) : 1;
                    for (int u = 0; u < units; u++)
                    {
                        CoPOReceiptDetail det = new CoPOReceiptDetail();
                        det.POID = poID;
                        det.PODetailID = rs.FieldValueInt("DetailID");
                        det.ItemID = rs.FieldValueInt("ItemID");
                        det.Description = rs.NZFieldValueString("Description");
                        det.Price = rs.NZFieldValueCurrency("Price");
                        det.DisplayPrice = rs.NZFieldValueCurrency("DisplayPrice");
                        det.Serialized = serialized;
                        det.Stocked = rs.FieldValueInt("Stocked") != 0;
                        det.ConvFactor = rs.FieldValueDouble("ConvFactor") > 0 ? rs.FieldValueDouble("ConvFactor") : 1;
                        det.OrigQuantity = serialized ? 1 : remaining;
                        det.Quantity = serialized ? 0 : remaining;
                        det.POBranchID = branchID;
                        List<int[]> lineBins;
                        if (det.Stocked && bins.TryGetValue(det.PODetailID, out lineBins))
                        {
                            foreach (int[] wb in lineBins)
                            {
                                CoICDetailBin bin = new CoICDetailBin();
                                bin.WarehouseID = wb[0];
                                bin.BinID = wb[1];
                                bin.OrigQuantity = det.OrigQuantity * det.ConvFactor;
                                bin.Quantity = det.Bins.Count == 0 ? det.Quantity * det.ConvFactor : 0;
                                det.Bins.Add(bin);
                            }
                        }
                        _details.Add(det);
                    }
                }
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }

        /// <summary>Saves the receipt of the details with a quantity and returns its ReceiptID (see the class).</summary>
        public int Save()
        {
            List<CoPOReceiptDetail> lines = new List<CoPOReceiptDetail>();
            foreach (CoPOReceiptDetail det in _details)
            {
                if (det.Quantity == 0)
                    continue;
                string line = "PO " + PONumber + ", line " + det.PODetailID + ": ";
                if (det.Serialized && string.IsNullOrEmpty(det.SerialNumber))
                    throw new InformationalException(line + "a serialized item needs its serial number.");
                if (det.Stocked && Math.Abs(det.BinQuantity() - det.Quantity * det.ConvFactor) > 1e-6)
                    throw new InformationalException(line + "the quantity is not distributed over the line's bins.");
                lines.Add(det);
            }
            if (lines.Count == 0)
                throw new InformationalException("The receipt of PO " + PONumber + " receives nothing.");

            if (TransDate <= Basic.DateNull)
                TransDate = DateTime.Today;
            if (Period == 0)
            {
                int postPeriod = CoConnection.Instance.IC.GetPostPeriod();
                DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(postPeriod, TransDate);
                Period = CoConnection.Instance.GL.MakePostPeriod(postPeriod, DatePeriod);
            }

            Connection.BeginTrans("CoPOReceipt.Save");
            try
            {
                ReceiptNumber = CoDocumentCounter.Next(@"Config\P/O", "R");
                SQLStatement st = new SQLStatement("POReceipts");
                st.addString("ReceiptNumber", ReceiptNumber);
                st.addInt("POID", POID);
                st.addInt("VendorID", VendorID);
                st.addDateTime("TransDate", TransDate);
                st.addInt("DatePeriod", DatePeriod);
                st.addInt("Period", Period);
                st.addInt("BaseTypeID", BaseTypeID);
                st.addPreparedString("TransactionTypeID", CoDBUtilities.IDValue(TransactionTypeID));
                st.addString("CreatorID", DG.Environment.Common.AppUserName);
                ReceiptID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);

                foreach (CoPOReceiptDetail det in lines)
                {
                    st = new SQLStatement("POReceiptDetails");
                    st.addInt("ReceiptID", ReceiptID);
                    st.addInt("POID", det.POID);
                    st.addInt("PODetailID", det.PODetailID);
                    st.addInt("ItemID", det.ItemID);
                    st.addString("SerialNumber", det.SerialNumber ?? "");
                    st.addDouble("Quantity", det.Quantity);
                    st.addDouble("ConvFactor", det.ConvFactor);
                    st.addPreparedString("Price", CoDBUtilities.MoneyValue((decimal)det.Price));
                    st.addPreparedString("DisplayPrice", CoDBUtilities.MoneyValue((decimal)det.DisplayPrice));
                    st.addDouble("Discount", det.Discount);
                    st.addPreparedString("Freight", CoDBUtilities.MoneyValue((decimal)det.Freight));
                    st.addPreparedString("BranchID", CoDBUtilities.IDValue(det.BranchID));
                    st.addPreparedString("DivisionID", CoDBUtilities.IDValue(det.DivisionID));
                    st.addPreparedString("BalanceSheetGroupID", CoDBUtilities.IDValue(det.BalanceSheetGroupID));
                    det.ReceiptDetailID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);

                    st = new SQLStatement("POOrderDetails");
                    st.addPreparedString("Received", "Received + " + SQLString.DoubleLiteral(det.Quantity));
                    st.Where.Append("POID = " + det.POID + " AND DetailID = " + det.PODetailID);
                    Connection.ExecuteStatement(st, SQLStatement.StatementType.Update);

                    if (det.Stocked)
                        det.PutInStock();
                }

                SQLString ss = new SQLString();
                ss.Append("UPDATE POOrders SET StatusID = CASE WHEN StatusID = [@Open] AND NOT EXISTS (SELECT * FROM POOrderDetails ");
                ss.Append("WHERE POID = [@POID] AND Quantity - Canceled - Received > 0) THEN [@Closed] ELSE StatusID END, ");
                ss.Append("LastUpdate = GETDATE() WHERE POID = [@POID]");
                ss.addInt("@Open", StatusOpen);
                ss.addInt("@Closed", StatusClosed);
                ss.addInt("@POID", POID);
                Connection.ExecuteSQLString(ss);

                Connection.CommitTrans("CoPOReceipt.Save");
            }
            catch
            {
                Connection.RollbackTrans("CoPOReceipt.Save");
                throw;
            }
            return ReceiptID;
        }
    }

    /// <summary>A line of a PO receipt: Quantity in the PO's unit, its Bins in stocking units (ConvFactor per PO unit).</summary>
    public class CoPOReceiptDetail
    {
        readonly CoCollection<CoICDetailBin> _bins = new CoCollection<CoICDetailBin>();

        public int ReceiptDetailID { get; internal set; }
        public int POID { get; internal set; }
        public int PODetailID { get; internal set; }
        public int ItemID { get; internal set; }
        public string Description { get; internal set; }
        public bool Serialized { get; internal set; }
        /// <summary>The item goes into stock: an inventory item, or one that is not an expense item.</summary>
        public bool Stocked { get; internal set; }
        public double ConvFactor { get; internal set; }
        /// <summary>What was left to receive when the receipt was loaded.</summary>
        public double OrigQuantity { get; internal set; }
        public double Quantity { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>Unit price in the PO's unit (Price) and as shown (DisplayPrice).</summary>
        public currency Price { get; set; }
        public currency DisplayPrice { get; set; }
        /// <summary>Amount taken off the line.</summary>
        public double Discount { get; set; }
        /// <summary>Freight for the line.</summary>
        public currency Freight { get; set; }
        /// <summary>The branch of the PO (its warehouse's branch, else the main branch).</summary>
        public int POBranchID { get; internal set; }
        public int BranchID { get; set; }
        public int DivisionID { get; set; }
        public int BalanceSheetGroupID { get; set; }

        public CoCollection<CoICDetailBin> Bins
        {
            get { return _bins; }
        }

        internal double BinQuantity()
        {
            double total = 0;
            foreach (CoICDetailBin bin in _bins)
                total += bin.Quantity;
            return total;
        }

        /// <summary>Adds the bins' quantities to ICInventory and the item's on-hand quantity, and averages in the line's cost.</summary>
        internal void PutInStock()
        {
            foreach (CoICDetailBin bin in _bins)
            {
                if (bin.Quantity == 0)
                    continue;
                SQLStatement st = new SQLStatement("ICInventory");
                st.addPreparedString("Quantity", "Quantity + " + SQLString.DoubleLiteral(bin.Quantity));
                st.Where.Append("ItemID = [@ItemID] AND WarehouseID = [@WarehouseID] AND BinID = [@BinID] AND SerialNumber = [@Serial]");
                st.Where.addInt("@ItemID", ItemID);
                st.Where.addInt("@WarehouseID", bin.WarehouseID);
                st.Where.addInt("@BinID", bin.BinID);
                st.Where.addString("@Serial", SerialNumber ?? "");
                if (Connection.ExecuteStatement(st, SQLStatement.StatementType.Update) == 0)
                {
                    st = new SQLStatement("ICInventory");
                    st.addInt("ItemID", ItemID);
                    st.addInt("WarehouseID", bin.WarehouseID);
                    st.addInt("BinID", bin.BinID);
                    st.addString("SerialNumber", SerialNumber ?? "");
                    st.addDouble("Quantity", bin.Quantity);
                    Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert);
                }
            }

            double stock = BinQuantity();
            double unitCost = ((double)Price * Quantity - Discount + (double)Freight) / stock;
            SQLString ss = new SQLString();
            ss.Append("UPDATE ICItems SET AvgCost = CASE WHEN OnHandQty > 0 THEN (OnHandQty * AvgCost + [@Stock] * [@Cost]) / (OnHandQty + [@Stock]) ");
            ss.Append("ELSE [@Cost] END, OnHandQty = OnHandQty + [@Stock], ");
            ss.Append("Ordered = CASE WHEN Ordered > [@Stock] THEN Ordered - [@Stock] ELSE 0 END, LastUpdate = GETDATE() WHERE ItemID = [@ItemID]");
            ss.addDouble("@Stock", stock);
            ss.addPreparedString("@Cost", CoDBUtilities.MoneyValue(unitCost));
            ss.addInt("@ItemID", ItemID);
            Connection.ExecuteSQLString(ss);
        }
    }

    /// <summary>Document numbers kept as registry counters (Co_GetRegCounter).</summary>
    internal static class CoDocumentCounter
    {
        internal static string Next(string subKey, string name)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_GetRegCounter");
            cmd.AddString("@vs_UserID", DG.Environment.Common.AppUserName);
            cmd.AddZNInt("@vi_ParentID", Basic.IDNull);
            cmd.AddString("@vs_SubKey", subKey);
            cmd.AddString("@vs_Name", name);
            cmd.AddString("@rs_Counter", "", 255, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(cmd);
            return cmd.ParameterString("@rs_Counter").Trim();
        }
    }
}
