using WSObjects.WSTypes;

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderVoucherData
	{
		public eaCodeType PONumber;
		public eaCodeType POVoucherNumber;
		public DateTime_ex Date;
		public String_ex Type;
		public String_ex VendorInvoiceNumber;
		public String_ex Description;
		public eaCodeType Term;
		public DateTime_ex DueDate;
		public DateTime_ex TermDiscountDate;
		public Decimal_ex TermDiscountRate;
		public PurchaseOrderVoucherDetail[] Details;
		public Bool_ex AllocateDetails;
		public eaCodeType Vendor;
		public Bool_ex ExcludeItemFromTermsDisc;
		public Bool_ex ExcludeFreightFromTermsDisc;
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderVoucherData ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
