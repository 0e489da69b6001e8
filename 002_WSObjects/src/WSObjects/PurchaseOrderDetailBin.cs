using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderDetailBin
	{
		public eaCodeType Bin;
		public eaCodeType Warehouse;
		public eaCodeType optSalesOrder;
		public eaCodeType optCustomer;
		public Int_ex optSODetailID;
		public Bool_ex DropShipToCustomer;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderDetailBin ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
