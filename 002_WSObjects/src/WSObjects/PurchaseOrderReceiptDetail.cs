using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderReceiptDetail
	{
		public eaCodeType PONumber;
		public eaCodeType POReceiptNumber;
		public Int_ex PODetailID;
		public Decimal_ex Quantity;
		public String_ex SerialNumber;
		public Int_ex POReceiptDetailID;
		public Decimal_ex optCost;
		public Decimal_ex optFreight;
		public Decimal_ex optDiscount;
		public bool Received;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderReceiptDetail ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
