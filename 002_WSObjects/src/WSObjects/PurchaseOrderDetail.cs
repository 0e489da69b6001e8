using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderDetail
	{
		public Int_ex DetailID;
		public eaCodeType PO;
		public eaCodeType Item;
		public String_ex Description;
		public Decimal_ex Quantity;
		public Decimal_ex Canceled;
		public Decimal_ex Price;
		public Bool_ex DropShipToCustomer;
		public eaCodeType CurrentWarehouse;
		public eaCodeType DefaultWarehouse;
		public eaCodeType DefaultBin;
		public Int_ex SODetailID;
		public eaCodeType optSalesOrder;
		public eaCodeType optDetailBin;
		public String_ex Notes;
		public Int_ex optSalesOrderDetailBin;
		public eaCodeType Status;
		public BinListData optSalesOrderDetailBins;
		public String_ex optCustPONumber;
		public Decimal_ex optReceived;
		public Decimal_ex optVouchered;
		public Bool_ex optItemSerialized;
		public PurchaseOrderDetailBin[] Bins;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderDetail ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
