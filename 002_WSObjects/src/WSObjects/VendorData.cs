/*
 * Describes vendors. VendorData is the full record, and it holds its order-to addresses and custom
 * properties as plain arrays. VendorListData and VendorMappedListData wrap ArrayList-backed lists
 * of short entries, VendorListDetail and VendorMappedData. Both list classes follow the same
 * rules: the list is null until the first add or a non-null assignment, and the clear method sets
 * it back to null. Their getters return null in that state and otherwise a new copied array, and
 * their setters replace the whole list. VendorMappedShipMethodData is a separate record that holds
 * a ship method beside three VC text fields.
 */
using System.Collections;
using WSObjects.WSTypes;

namespace WSObjects
{
    public class  VendorData
    {
        public eaCodeType VendorNumber;
        public String_ex Name;
        public String_ex Address;
        public String_ex City;
        public String_ex State;
        public String_ex Zip;
        public String_ex Country;
        public String_ex Contact;
        public String_ex Phone;
        public String_ex Fax;
        public String_ex Email;
        public String_ex WebSite;
        public String_ex PurchaseContact;
        public String_ex PurchasePhone;
        public String_ex PurchaseFax;
        public Bool_ex Active;
        public eaCodeType Term;
        public eaCodeType ShipMethod;
        public String_ex EIN;
        public String_ex VendorAccountNumber;
        public Decimal_ex CreditLimit;
        public Bool_ex Do1099;
        public Bool_ex Hold;
        public eaCodeType OnHoldCode;
        public String_ex Remarks;
        /// <summary>
        /// Unlike the list classes below, these fields are bare public arrays. They start null and
        /// are read and replaced directly, with no add or clear helpers. This field shares its name
        /// with its element type.
        /// </summary>
        public VendorOrderTo[] VendorOrderTo;
        public CustomProperty[] CustomProperties;
    }
    /// <summary>
    /// One order-to address. Preferred is a per-entry flag, and nothing in this class limits how
    /// many entries in an array carry it.
    /// </summary>
    public class  VendorOrderTo
    {
        public String_ex Address;
        public String_ex City;
        public String_ex State;
        public String_ex Zip;
        public String_ex Country;
        public String_ex Contact;
        public String_ex Phone;
        public String_ex Fax;
        public String_ex Email;
        public String_ex WebSite;
        public Bool_ex Preferred;
    }
    public class VendorListData
    {
        /// <summary>
        /// A plain string that is stored and returned as is; nothing in this class fills it in or
        /// checks it.
        /// </summary>
        public  string      TimeStamp;
        ArrayList _details;

        public  void  clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }
        /// <summary>
        /// Returns the zero-based index of the added entry, from ArrayList.Add. A null argument is
        /// stored as an element.
        /// </summary>
        public  int addDetail(VendorListDetail dt)
        {
            if (_details == null) _details = new System.Collections.ArrayList();
            return _details.Add(dt);
        }
        public  VendorListDetail[] Details
        {
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (VendorListDetail s in value)
                    {
                        _details.Add(s);
                    }
                }
            }
            get
            {
                if (_details != null)
                {
                    // Writing into the returned array does not change the stored entries, because
                    // ToArray makes a new array on each read.
                    return (VendorListDetail[])_details.ToArray(typeof(VendorListDetail));
                }
                return null;
            }
        }
    }

    public class VendorMappedShipMethodData
    {
        public eaCodeType ShipMethod;
        public String_ex VCVendorName;
        public String_ex VCShipVia;
        public String_ex VCCarrier;
    }

    /// <summary>
    /// Pairs a vendor number and name with a VC vendor name and a default ship-via code.
    /// VendorMappedListData collects these records.
    /// </summary>
    public class VendorMappedData
    {
        public eaCodeType EAVEndorNumber;
        public String_ex EAVendorName;
        public String_ex VCVendorName;
        public String_ex optVCDefaultShipViaCode;
    }

    /// <summary>
    /// Follows the same list rules as VendorListData, but its methods are named ClearDetails and
    /// AddDetail, and it has no TimeStamp field.
    /// </summary>
    public class VendorMappedListData
    {
        ArrayList _details;

        public void ClearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }
        public int AddDetail(VendorMappedData dt)
        {
            if (_details == null) _details = new System.Collections.ArrayList();
            return _details.Add(dt);
        }
        public VendorMappedData[] Details
        {
            set
            {
                ClearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (VendorMappedData s in value)
                    {
                        _details.Add(s);
                    }
                }
            }
            get
            {
                if (_details != null)
                {
                    return (VendorMappedData[])_details.ToArray(typeof(VendorMappedData));
                }
                return null;
            }
        }
    }

    public class VendorListDetail
    {
        public eaCodeType Vendor;
        public String_ex Name;
        public Bool_ex Active;
    }
}
