using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderData
	{
		public eaCodeType PONumber;
		public eaCodeType Customer;
		public eaCodeType Vendor;
		public eaCodeType Warehouse;
		public String_ex Description;
		public String_ex Notes;
		public DateTime_ex optDate;
		public DateTime_ex optRequestDate;
		public Bool_ex DropShipToCustomer;
		public eaCodeType ShipToWarehouse;
		public eaCodeType optShipToCustomer;
		public String_ex optShipToName;
		public String_ex optShipToATTN;
		public String_ex optShipToStreet;
		public String_ex optShipToCity;
		public String_ex optShipToState;
		public String_ex optShipToZip;
		public String_ex optShipToCountry;
		public Int_ex optShipToTypeID;
		public Bool_ex Locked;
		public String_ex Remarks;
		public eaCodeType Status;
		public String_ex optPurchasersUserID;
		public eaCodeType optShipMethod;
		public PurchaseOrderDetail[] Details;
		public eaCodeType optPOMajor;
		public String_ex Message;
		public CustomProperty[] CustomProperties;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderData ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
