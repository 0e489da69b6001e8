using DG.DB;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>A purchase order (POOrders) with its lines (POOrderDetails), read-only.</summary>
    public class CoPOOrder
    {
        readonly CoCollection<CoPOOrderDetail> _details = new CoCollection<CoPOOrderDetail>();

        public int POID { get; private set; }
        public string PONumber { get; private set; }
        public int StatusID { get; private set; }

        public CoCollection<CoPOOrderDetail> Details
        {
            get { return _details; }
        }

        /// <summary>Loads the order and its lines in line order; throws when there is no such order.</summary>
        public void Load(int poID)
        {
            Results rs = null;
            try
            {
                if (!Connection.GetResults("SELECT POID, PONumber, StatusID FROM POOrders WHERE POID = " + poID, out rs))
                    throw new InformationalException("Purchase order " + poID + " does not exist.");
                POID = rs.FieldValueInt("POID");
                PONumber = rs.FieldValueString("PONumber");
                StatusID = rs.FieldValueInt("StatusID");
                Connection.CloseResults(rs);

                _details.Clear();
                Connection.GetResults("SELECT pd.POID, pd.DetailID, pd.ItemID, i.Item FROM POOrderDetails pd " +
                    "INNER JOIN ICItems i ON i.ItemID = pd.ItemID WHERE pd.POID = " + poID + " ORDER BY pd.DetailID", out rs);
                while (rs.HasMoreRecords())
                {
                    CoPOOrderDetail detail = new CoPOOrderDetail();
                    detail.POID = rs.FieldValueInt("POID");
                    detail.DetailID = rs.FieldValueInt("DetailID");
                    detail.ItemID = rs.FieldValueInt("ItemID");
                    detail.Item = rs.FieldValueString("Item");
                    _details.Add(detail);
                    rs.MoveNext();
                }
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }
    }

    /// <summary>A purchase order line.</summary>
    public class CoPOOrderDetail
    {
        public int POID { get; internal set; }
        public int DetailID { get; internal set; }
        public int ItemID { get; internal set; }
        /// <summary>The item's number (ICItems.Item).</summary>
        public string Item { get; internal set; }
    }
}
