using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderListDetail
	{
		public eaCodeType PONumber;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderListDetail ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
