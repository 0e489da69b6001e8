using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderReceiptAndVoucherData
	{
		public PurchaseOrderReceiptData Receipt;
		public PurchaseOrderVoucherData Voucher;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderReceiptAndVoucherData ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
