using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>A vendor (APVendors). Save inserts it when VendorID is not set, else updates the row.</summary>
    public class CoAPVendor
    {
        double? _creditLimit;

        public int VendorID { get; set; }
        public string VendorNumber { get; set; }
        public string VendorName { get; set; }
        /// <summary>The dealer's account number with the vendor (VendorAccountNumber).</summary>
        public string AccountNumber { get; set; }
        public bool Active { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string WebSite { get; set; }
        public string PurchaseContact { get; set; }
        public string PurchasePhone { get; set; }
        public string PurchaseFax { get; set; }
        public string EIN { get; set; }
        public bool Do1099 { get; set; }
        public bool Hold { get; set; }
        public string Remarks { get; set; }
        /// <summary>Basic.IDNull for none, as for ShipMethodID, TermID and OrderMethodID.</summary>
        public int OnHoldCodeID { get; set; }
        public int ShipMethodID { get; set; }
        public int TermID { get; set; }
        public int OrderMethodID { get; set; }

        /// <summary>Written only when set (an update keeps the vendor's limit otherwise).</summary>
        public double CreditLimit
        {
            get { return _creditLimit ?? 0; }
            set { _creditLimit = value; }
        }

        /// <summary>Inserts the vendor (VendorID then holds its new id) or updates it.</summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(VendorNumber) && VendorID == Basic.IDNull)
                throw new InformationalException("A new vendor needs a vendor number.");

            SQLStatement st = new SQLStatement("APVendors");
            if (!string.IsNullOrEmpty(VendorNumber))
                st.addString("VendorNumber", VendorNumber);
            st.addString("VendorName", VendorName ?? "");
            st.addString("VendorAccountNumber", AccountNumber ?? "");
            st.addBool("Active", Active);
            st.addString("Address", Address ?? "");
            st.addString("City", City ?? "");
            st.addString("State", State ?? "");
            st.addString("Zip", Zip ?? "");
            st.addString("Country", Country ?? "");
            st.addString("Contact", Contact ?? "");
            st.addString("Phone", Phone ?? "");
            st.addString("Fax", Fax ?? "");
            st.addString("Email", Email ?? "");
            st.addString("WebSite", WebSite ?? "");
            st.addString("PurchaseContact", PurchaseContact ?? "");
            st.addString("PurchasePhone", PurchasePhone ?? "");
            st.addString("PurchaseFax", PurchaseFax ?? "");
            st.addString("EIN", EIN ?? "");
            st.addBool("Do1099", Do1099);
            st.addBool("Hold", Hold);
            st.addString("Remarks", Remarks ?? "");
            st.addPreparedString("OnHoldCodeID", CoDBUtilities.IDValue(OnHoldCodeID));
            st.addPreparedString("ShipMethodID", CoDBUtilities.IDValue(ShipMethodID));
            st.addPreparedString("TermID", CoDBUtilities.IDValue(TermID));
            st.addPreparedString("OrderMethodID", CoDBUtilities.IDValue(OrderMethodID));
            if (_creditLimit.HasValue)
                st.addPreparedString("CreditLimit", CoDBUtilities.MoneyValue(_creditLimit.Value));
            st.addString("UpdatorID", DG.Environment.Common.AppUserName);
            st.addPreparedString("LastUpdate", "GETDATE()");

            if (VendorID == Basic.IDNull)
            {
                st.addString("CreatorID", DG.Environment.Common.AppUserName);
                VendorID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);
            }
            else
            {
                st.Where.Append("VendorID = [@ID]");
                st.Where.addInt("@ID", VendorID);
                if (Connection.ExecuteStatement(st, SQLStatement.StatementType.Update) == 0)
                    throw new InformationalException("Vendor " + VendorID + " does not exist.");
            }
        }
    }
}
