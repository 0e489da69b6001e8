/*
 * Plain data holders for customer web-service payloads, plus two list wrappers that store their
 * rows in an untyped ArrayList and expose them as a typed array. In both wrappers the list is
 * created lazily by addDetail or the Details setter, and clearDetails drops it back to null. A
 * null list is reported as a null Details array, while an empty one is reported as a zero-length
 * array. Each read of Details builds a fresh array, so editing the returned array does not change
 * the stored rows; only addDetail and the setter do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG;

namespace WSObjects
{
    /// <summary>
    /// Wraps a customer list with a status pair and extra name/value parameters; the constructor
    /// pre-creates Customers and OptionalParameters so callers can add to them at once, while
    /// Status and StatusDescription start null.
    /// </summary>
    public class FMACustomerList
    {
        public CustomerListData Customers;
        public String Status;
        public String StatusDescription;
        public List<NameValuePair> OptionalParameters;
        public FMACustomerList()
        {
            Customers = new CustomerListData();
            OptionalParameters = new List<NameValuePair>();
        }
    }


    public class FMAAccountAuditDates
    {
        public List<FMAAccountAuditDate> AuditDates;
        /// <summary>
        /// The constructor does not create AuditDates, so the list stays null until a caller
        /// assigns one.
        /// </summary>
        public FMAAccountAuditDates()
        {
        }
    }

    public class FMAAccountAuditDate
    {
        public WSTypes.String_ex AccountID;
        public WSTypes.DateTime_ex LastAuditDate;
        public FMAAccountAuditDate()
        {
        }
    }

    /// <summary>
    /// Pairs a TimeStamp string with a list of customer summary rows; _details is null until the
    /// first addDetail or a non-null Details assignment.
    /// </summary>
    public class CustomerListData
    {
        public string TimeStamp;
        private ArrayList _details;

        /// <summary>
        /// Afterwards Details returns null, not an empty array, until addDetail or the setter
        /// creates a new list.
        /// </summary>
        public void clearDetails()
        {
            if (_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        /// <summary>
        /// Returns the zero-based index from ArrayList.Add, so the first call on a fresh or cleared
        /// object returns 0.
        /// </summary>
        public int addDetail(CustomerListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return _details.Add(dt);
        }

        /// <summary>
        /// The getter copies the rows into a new CustomerListDetail array on each call.
        /// </summary>
        public CustomerListDetail[] Details
        {
            get
            {
                if (_details != null)
                { return (CustomerListDetail[])_details.ToArray(typeof(CustomerListDetail)); }
                return null;
            }
            set
            {
                // The setter always discards the old rows first; assigning null leaves Details
                // null, while assigning an empty array yields an empty list that reads back as a
                // zero-length array.
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (CustomerListDetail dt in value)
                    { _details.Add(dt); }
                }
            }
        }
    }

    public class CustomerListDetail
    {
        public WSTypes.eaCodeType CustomerNumber;
        public WSTypes.String_ex CustomerName;
        public WSTypes.Bool_ex Active;
    }

    public class CustomerPOPInfo
    {
        public WSTypes.Bool_ex RoutingLabel;
    }

    public class CustomerData
    {
        public WSTypes.eaCodeType CustomerNumber;
        public WSTypes.String_ex CustomerName;
        public WSTypes.String_ex Attn;
        public WSTypes.String_ex Address;
        public WSTypes.String_ex City;
        public WSTypes.String_ex State;
        public WSTypes.String_ex Zip;
        public WSTypes.String_ex Country;
        public WSTypes.String_ex Phone1;
        public WSTypes.String_ex Phone2;
        public WSTypes.String_ex Fax;
        public WSTypes.String_ex Email;
        public WSTypes.String_ex WebSite;
        public WSTypes.Bool_ex Active;
        public WSTypes.Bool_ex Prospect;
        public WSTypes.Bool_ex AllowAutoMeterRequests;
        public WSTypes.Bool_ex AllowAutoOnHoldUpdates;
        public WSTypes.Bool_ex ShipTo;
        public WSTypes.String_ex Remarks;
        public WSTypes.Bool_ex RequirePONum;
        public WSTypes.Bool_ex OnHold;
        public WSTypes.eaCodeType ParentLocationNumber;
        public WSTypes.eaCodeType MailToNumber;
        public WSTypes.eaCodeType BillToNumber;
        public WSTypes.eaCodeType CustomerTypeCode;
        public WSTypes.eaCodeType SalesRep;
        public WSTypes.eaCodeType ShipMethodCode;
        public WSTypes.eaCodeType InvoiceMethod;
        public WSTypes.eaCodeType TermCode;
        public WSTypes.eaCodeType TerritoryCode;
        public WSTypes.eaCodeType TaxCode;
        public WSTypes.Bool_ex Taxable;
        public WSTypes.String_ex TaxCodeDescription;
        public WSTypes.Decimal_ex TaxRate;
        public WSTypes.eaCodeType ARContact;
        public WSTypes.eaCodeType DecisionContact;
        public WSTypes.eaCodeType EquipmentContact;
        public WSTypes.eaCodeType MeterContact;
        public WSTypes.Bool_ex UseBillToAddress;
        public WSTypes.String_ex BillToAttn;
        public WSTypes.String_ex BillToAddress;
        public WSTypes.String_ex BillToCity;
        public WSTypes.String_ex BillToCounty;
        public WSTypes.String_ex BillToState;
        public WSTypes.String_ex BillToZip;
        public WSTypes.String_ex BillToCountry;
        public WSTypes.eaCodeType OnHoldCode;
        public WSTypes.eaCodeType BranchNumber;
        public WSTypes.String_ex County;
        /// <summary>
        /// Stays null unless the caller assigns an array.
        /// </summary>
        public CustomProperty[] CustomProperties;
    }

    /// <summary>
    /// Same lazy ArrayList pattern as CustomerListData, but holding full CustomerData records
    /// instead of summary rows.
    /// </summary>
    public class CustomerDataList
    {
        public string TimeStamp;
        private ArrayList _details;
        public void clearDetails()
        {
            if (_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }
        public int addDetail(CustomerData data)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return _details.Add(data);
        }
        public CustomerData[] Details
        {
            get
            {
                if (_details != null)
                { return (CustomerData[])_details.ToArray(typeof(CustomerData)); }
                return null;
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (CustomerData dt in value)
                    { _details.Add(dt); }
                }
            }
        }
    }

}
