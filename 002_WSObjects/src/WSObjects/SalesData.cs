/*
 * Defines plain data-transfer classes for sales reps, orders, quotes and invoices, built from
 * public fields whose types come from WSObjects.WSTypes, plus four list wrappers. Each ...ListData
 * class holds a TimeStamp string and a private ArrayList of its matching ...ListDetail entries.
 * Callers fill that list with addDetail, or read and replace it as a whole through the Details
 * array property. The full records (orders, quotes, invoices) carry their line items directly as
 * public arrays instead. The list wrappers keep their list null until the first add or a non-null
 * assignment, and Details reports that state as null rather than as an empty array.
 */
using System;
using System.Xml.Serialization;
using WSObjects.WSTypes;

namespace WSObjects
{
    public class SalesRepListData
    {
        public string TimeStamp;
        /// <summary>
        /// Stays null until addDetail or a non-null Details assignment creates it; clearDetails
        /// returns it to null, which is the state Details reports as null.
        /// </summary>
        private System.Collections.ArrayList _details;

        /// <summary>
        /// Empties and then drops the list, so afterwards Details returns null rather than an empty
        /// array, and the next addDetail starts a fresh list at index 0.
        /// </summary>
        public void clearDetails() { if (_details != null) { _details.Clear(); } _details = null; }

        /// <summary>
        /// Creates the list on first use and returns the zero-based index that ArrayList.Add gives
        /// the new entry, so the first call returns 0 and the third returns 2. A null argument is
        /// stored like any other entry.
        /// </summary>
        public int addDetail(SalesRepListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();
            return _details.Add(dt);
        }

        /// <summary>
        /// Each read builds a new typed array from the list, so replacing slots in the returned
        /// array does not change the stored list, though the detail objects themselves are shared.
        /// Each write replaces the whole list.
        /// </summary>
        public SalesRepListDetail[] Details
        {
            get
            {
                // Null only when no list exists; a list set from a zero-length array yields an
                // empty array instead.
                if (_details != null)
                    return (SalesRepListDetail[])_details.ToArray(typeof(SalesRepListDetail));
                return null;
            }
            set
            {
                // Clearing first means a null assignment leaves Details reading null, and a
                // non-null one discards entries added earlier instead of appending to them.
                clearDetails();
                if (value != null)
                {
                    // Copies the references one by one into a new list, so later changes to the
                    // caller's array do not reach this object.
                    _details = new System.Collections.ArrayList();
                    foreach (SalesRepListDetail o in value)
                        _details.Add(o);
                }
            }
        }
    }

    /// <summary>
    /// One row of a SalesRepListData: the rep's code and an active flag.
    /// </summary>
    public class SalesRepListDetail
    {
        public eaCodeType AgentNumber;
        public Bool_ex Active;
    }

    /// <summary>
    /// Single-record form of a sales rep, carrying name, address, active flag and user id.
    /// </summary>
    public class SalesRepData
    {
        public eaCodeType AgentNumber;
        public String_ex LastName;
        public String_ex FirstName;
        public String_ex MiddleName;
        public String_ex Address;
        public String_ex City;
        public String_ex State;
        public String_ex Zip;
        public Bool_ex Active;
        public String_ex UserID;
    }

    public class SalesOrderData
    {
        public eaCodeType SOID;
        public String_ex SONumber;
        public eaCodeType CustomerNumber;
        public eaCodeType optBillToNumber;
        public eaCodeType optShipToNumber;
        public String_ex Description;
        public String_ex PONumber;
        public String_ex Remarks;
        public String_ex Message;
        public eaCodeType Status;
        public DateTime_ex Date;
        public DateTime_ex ReqDate;
        public DateTime_ex CreateDate;
        public DateTime_ex LastUpdate;
        public eaCodeType SalesRep;
        public Double_ex DiscountRate;
        public Double_ex Discount;
        public eaCodeType TaxCode;
        public Double_ex Tax;
        public Double_ex Total;
        public eaCodeType OnHoldCode;
        public eaCodeType OrderType;
        public eaCodeType ChargeAccountID;
        public eaCodeType ChargeMethod;
        public eaCodeType Term;
        public Double_ex Freight;
        public Double_ex BilledFreight;
        public String_ex ShipToATTN;
        public String_ex ShipToStreet;
        public String_ex ShipToCity;
        public String_ex ShipToState;
        public String_ex ShipToZip;
        public String_ex ShipToCountry;
        public eaCodeType ShipMethod;
        public String_ex ShipToName;
        public String_ex MailToATTN;
        public String_ex MailToName;
        public String_ex MailToStreet;
        public String_ex MailToCity;
        public String_ex MailToState;
        public String_ex MailToZip;
        public String_ex MailToCountry;
        public eaCodeType Warehouse;
        public Bool_ex Dropship;
        public eaCodeType Branch;
        /// <summary>
        /// Line items sit in a plain public array rather than behind an ArrayList wrapper like the
        /// list classes, so callers assign and read it directly and it may be null.
        /// </summary>
        public SalesOrderDetail[] Details;
        public CustomProperty[] CustomProperties;
    }

    /// <summary>
    /// Same pattern as SalesRepListData, holding SalesOrderListDetail entries. The list classes
    /// share no base type, so a change to one must be repeated by hand in each of the others.
    /// </summary>
    public class SalesOrderListData
    {
        public string TimeStamp;
        private System.Collections.ArrayList _details;

        public void clearDetails() { if (_details != null) { _details.Clear(); } _details = null; }

        public int addDetail(SalesOrderListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();
            return _details.Add(dt);
        }

        public SalesOrderListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (SalesOrderListDetail[])_details.ToArray(typeof(SalesOrderListDetail));
                return null;
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (SalesOrderListDetail o in value)
                        _details.Add(o);
                }
            }
        }
    }

    /// <summary>
    /// One row of a SalesOrderListData, keyed by the order number.
    /// </summary>
    public class SalesOrderListDetail
    {
        public eaCodeType SONumber;
        public Bool_ex Active;
    }

    /// <summary>
    /// One line of a SalesOrderData. The class only carries values; nothing in it checks
    /// quantities, prices or the ParentID, SortOrder and Depth fields against one another.
    /// </summary>
    public class SalesOrderDetail
    {
        public Int_ex DetailID;
        public eaCodeType Item;
        public Double_ex Quantity;
        public Double_ex Price;
        public String_ex Description;
        public Int_ex ShipToTypeID;
        public Double_ex optOutCost;
        public Double_ex optCanceled;
        public eaCodeType optEquipmentNumber;
        public eaCodeType optContractNumber;
        public eaCodeType optCurrentWareHouse;
        public eaCodeType optDefaultWareHouse;
        public eaCodeType optDefaultBin;
        public Double_ex optBackOrdered;
        public Double_ex optPicketed;
        public Double_ex optShipped;
        public Double_ex optBilled;
        /// <summary>
        /// The only field in this class whose type is a list structure, BinListData, rather than a
        /// single value.
        /// </summary>
        public BinListData optSalesOrderDetailBins;
        public eaCodeType ShipToContact;
        public String_ex Notes;
        public Int_ex ParentID;
        public String_ex LineNumber;
        public Bool_ex RollUpPrice;
        public Bool_ex Hidden;
        public Int_ex SortOrder;
        public Int_ex Depth;
        public String_ex Remarks;
    }

    /// <summary>
    /// Quote header with customer, address codes, dates and rep; unlike SalesOrderData it has no
    /// totals, tax or custom properties.
    /// </summary>
    public class SalesQuoteData
    {
        public eaCodeType QuoteID;
        public String_ex QuoteNumber;
        public eaCodeType CustomerNumber;
        public eaCodeType optBillToNumber;
        public eaCodeType optMailToNumber;
        public eaCodeType optShipToNumber;
        public DateTime_ex Date;
        public DateTime_ex RequiredDate;
        public DateTime_ex DueDate;
        public String_ex Description;
        public String_ex PONumber;
        public String_ex ShipToATTN;
        public String_ex Email;
        public eaCodeType SalesRep;
        public DateTime_ex CreateDate;
        public DateTime_ex LastUpdate;
        public String_ex Remarks;
        /// <summary>
        /// Plain public array of SalesQuoteDetail lines, assigned and read directly and possibly
        /// null.
        /// </summary>
        public SalesQuoteDetail[] Details;
    }

    /// <summary>
    /// Quote line with a subset of the SalesOrderDetail fields and none of the shipping or
    /// warehouse ones.
    /// </summary>
    public class SalesQuoteDetail
    {
        public eaCodeType Item;
        public Double_ex Quantity;
        public Double_ex Price;
        public String_ex Description;
        public Int_ex ShipToTypeID;
        public eaCodeType optEquipmentNumber;
        public eaCodeType optContractNumber;
    }

    /// <summary>
    /// Same ArrayList-backed pattern as the other list classes, here for SalesQuoteListDetail
    /// entries.
    /// </summary>
    public class SalesQuoteListData
    {
        public string TimeStamp;
        private System.Collections.ArrayList _details;

        public void clearDetails() { if (_details != null) { _details.Clear(); } _details = null; }

        public int addDetail(SalesQuoteListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();
            return _details.Add(dt);
        }

        /// <summary>
        /// Returns a fresh copy on each read and null before any detail exists; a write discards
        /// the current entries.
        /// </summary>
        public SalesQuoteListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (SalesQuoteListDetail[])_details.ToArray(typeof(SalesQuoteListDetail));
                return null;
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (SalesQuoteListDetail o in value)
                        _details.Add(o);
                }
            }
        }
    }

    /// <summary>
    /// One row of a SalesQuoteListData, keyed by the quote number.
    /// </summary>
    public class SalesQuoteListDetail
    {
        public eaCodeType QuoteNumber;
        public Bool_ex Active;
    }

    /// <summary>
    /// Invoice header; the totals here are stored values, not computed from Details by this class.
    /// </summary>
    public class SalesInvoiceData
    {
        public eaCodeType BillToNumber;
        public eaCodeType CustomerNumber;
        public DateTime_ex Date;
        public String_ex Description;
        public eaCodeType InvoiceNumber;
        public Int_ex NumberOfAssets;
        public Double_ex TotalInventoryCost;
        public Double_ex TotalSellingPrice;
        public String_ex PONumber;
        public eaCodeType SalesRep;
        public String_ex Remarks;
        /// <summary>
        /// Plain public array of equipment lines, assigned and read directly and possibly null.
        /// </summary>
        public SalesInvoiceDetail[] Details;
    }

    public class SalesInvoiceDetail
    {
        public eaCodeType EquipmentNumber;
        public String_ex Description;
        public eaCodeType Make;
        public eaCodeType Model;
        public String_ex SerialNumber;
        public String_ex Address;
        public String_ex City;
        public String_ex State;
        public String_ex ZipCode;
        public String_ex CustomerPONumber;
        public DateTime_ex InstallDate;
        public Double_ex Price;
        public Double_ex Cost;
        public String_ex ProductCode;
        public eaCodeType ShipToNumber;
        public eaCodeType SalesCode;
        public eaCodeType Condition;
        public Double_ex Quantity;
    }

    /// <summary>
    /// Same ArrayList-backed pattern again, for SalesInvoiceListDetail entries.
    /// </summary>
    public class SalesInvoiceListData
    {
        public string TimeStamp;
        private System.Collections.ArrayList _details;

        public void clearDetails() { if (_details != null) { _details.Clear(); } _details = null; }

        public int addDetail(SalesInvoiceListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();
            return _details.Add(dt);
        }

        /// <summary>
        /// As with the other lists, a null list reads as null and a zero-length assignment reads
        /// back as an empty array.
        /// </summary>
        public SalesInvoiceListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (SalesInvoiceListDetail[])_details.ToArray(typeof(SalesInvoiceListDetail));
                return null;
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (SalesInvoiceListDetail o in value)
                        _details.Add(o);
                }
            }
        }
    }

    /// <summary>
    /// One row of a SalesInvoiceListData: the invoice code and a void flag in place of the active
    /// flag the other list rows use.
    /// </summary>
    public class SalesInvoiceListDetail
    {
        public eaCodeType InvoiceNumber;
        public Bool_ex Void;
    }
}
