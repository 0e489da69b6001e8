using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderReceiptData
	{
		public eaCodeType PONumber;
		public eaCodeType POReceiptNumber;
		public DateTime_ex Date;
		public PurchaseOrderReceiptDetail[] Details;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderReceiptData ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
