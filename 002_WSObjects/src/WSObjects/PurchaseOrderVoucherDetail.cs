using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderVoucherDetail
	{
		public eaCodeType PONumber;
		public eaCodeType POVoucherNumber;
		public Int_ex PODetailID;
		public Decimal_ex Quantity;
		public String_ex SerialNumber;
		public Int_ex POVoucherDetailID;
		public Decimal_ex optCost;
		public Decimal_ex optFreight;
		public Decimal_ex optDiscount;
		public eaCodeType optItem;
		public String_ex optDescription;
		public eaCodeType optPurchaseGLID;
		public eaCodeType optPurchaseDept;
		public Decimal_ex optPrice;
		public bool ReceiptReceived;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderVoucherDetail ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
