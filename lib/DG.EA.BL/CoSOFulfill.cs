using System;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>A sales order's fulfillment (SOFulfills): what was shipped of the order, with prices, until it is invoiced.</summary>
    public class CoSOFulfill
    {
        readonly CoCollection<CoSOFulfillDetail> _details = new CoCollection<CoSOFulfillDetail>();

        /// <summary>The customer's PO number of the sales order.</summary>
        public string PONumber { get; private set; }

        public CoCollection<CoSOFulfillDetail> Details
        {
            get { return _details; }
        }

        public CoSOFulfill()
        {
            PONumber = "";
        }

        /// <summary>
        /// Loads the fulfillment fulfillID, or when that is Basic.IDNull the one invoiced by invoiceID. includeHidden: also the
        /// lines hidden on the order's documents (SOOrderDetails.Hidden); loadDetails: load the lines at all.
        /// </summary>
        public void Load(int fulfillID, int invoiceID, bool includeHidden, bool loadDetails)
        {
            _details.Clear();
            SQLString ss = new SQLString();
            ss.Append("SELECT f.FulfillID, so.PONumber FROM SOFulfills f LEFT JOIN SOOrders so ON so.SOID = f.SOID WHERE ");
            ss.Append(fulfillID != Basic.IDNull ? "f.FulfillID = [@FulfillID]" : "f.InvoiceID = [@InvoiceID]");
            ss.addInt("@FulfillID", fulfillID);
            ss.addInt("@InvoiceID", invoiceID);
            Results rs;
            if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
            {
                Connection.CloseResults(rs);
                throw new InformationalException("Sales order fulfillment " + (fulfillID != Basic.IDNull ? fulfillID.ToString() : "of invoice " + invoiceID) + " was not found.");
            }
            fulfillID = rs.FieldValueInt("FulfillID");
            PONumber = rs.NZFieldValueString("PONumber");
            Connection.CloseResults(rs);
            if (!loadDetails)
                return;

            ss = new SQLString();
            ss.Append("SELECT fd.ItemID, fd.Description, fd.Quantity, fd.Price, fd.Cost, fd.EquipmentID, e.EquipmentNumber ");
            ss.Append("FROM SOFulfillDetails fd ");
            ss.Append("LEFT JOIN SOOrderDetails sd ON sd.SOID = fd.SOID AND sd.DetailID = fd.DetailID ");
            ss.Append("LEFT JOIN SCEquipments e ON e.EquipmentID = fd.EquipmentID ");
            ss.Append("WHERE fd.FulfillID = [@FulfillID]");
            if (!includeHidden)
                ss.Append(" AND ISNULL(sd.Hidden, 0) = 0");
            ss.Append(" ORDER BY fd.FulfillDetailID");
            ss.addInt("@FulfillID", fulfillID);
            Connection.ExecuteSQLStringWithRs(ss, out rs);
            while (rs.HasMoreRecords())
            {
                CoSOFulfillDetail d = new CoSOFulfillDetail();
                d.ItemID = rs.FieldValueInt("ItemID");
                d.Description = rs.NZFieldValueString("Description");
                d.Quantity = rs.FieldValueDouble("Quantity");
                d.Price = rs.FieldValueDouble("Price");
                d.Cost = rs.FieldValueDouble("Cost");
                d.EquipmentID = rs.NZFieldValueID("EquipmentID");
                d.EquipmentNumber = rs.NZFieldValueString("EquipmentNumber");
                _details.Add(d);
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
        }
    }

    /// <summary>A fulfillment line (SOFulfillDetails): quantity shipped of a sales-order line, its unit price and unit cost.</summary>
    public class CoSOFulfillDetail
    {
        public int ItemID { get; internal set; }
        public string Description { get; internal set; }
        public double Quantity { get; internal set; }
        public double Price { get; internal set; }
        public double Cost { get; internal set; }
        public int EquipmentID { get; internal set; }
        public string EquipmentNumber { get; internal set; }
    }
}
