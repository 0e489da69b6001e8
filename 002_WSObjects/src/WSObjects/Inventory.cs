/*
 * Defines the data-contract shapes that carry item, stock, vendor and physical-count data through
 * serialization; none of them do any work beyond holding values. Three classes
 * (ItemInventorySummary, GroupedItemInventorySummary and ItemVendorListData) keep their detail
 * rows in a private untyped ArrayList. They expose those rows only through a typed Details array
 * property, which is the member the serializer reads and writes. Callers build the rows one at a
 * time with addDetail and reset them with clearDetails, while the serializer replaces the whole
 * list through the Details setter.
 */
using System;
using System.Collections;
using WSObjects.WSTypes;
using System.Runtime.Serialization;
using Logging;
using ApplicationCompliance;

namespace WSObjects
{
	/// <summary>
	/// A warehouse and bin pair, both held as code values.
	/// </summary>
	[DataContractAttribute()]
	public class eaInventoryLocation
	{
		[DataMemberAttribute()]public eaCodeType Warehouse;
		[DataMemberAttribute()]public eaCodeType Bin;
	}
	
	
	[DataContractAttribute()]
	public class ItemPriceData
	{
		[DataMemberAttribute()]public eaCodeType Item;
		[DataMemberAttribute()]public Double_ex Price;
	}

	/// <summary>
	/// A full item record. Most members use the wrapped value types, but NoteCount and NoteID are
	/// plain Int32, so they are always present and read as 0 when not set.
	/// </summary>
	[DataContractAttribute()]
	public class ItemData
	{
		[DataMemberAttribute()]public eaCodeType Item;
		[DataMemberAttribute()]public String_ex Description;
		[DataMemberAttribute()]public String_ex BarCode;
		[DataMemberAttribute()]public Bool_ex Serialized;
		[DataMemberAttribute()]public Int_ex ItemType;
		[DataMemberAttribute()]public eaCodeType SalesCode;
		[DataMemberAttribute()]public eaCodeType InventoryCode;
		[DataMemberAttribute()]public eaCodeType EquipmentCode;
		[DataMemberAttribute()]public eaCodeType ServiceCode;
        [DataMemberAttribute()]public String_ex ServiceCodeCategory;
        [DataMemberAttribute()]public Bool_ex WebEnabled;
		[DataMemberAttribute()]public eaCodeType UnitOfMeasure;
		[DataMemberAttribute()]public eaCodeType CategoryCode;
		[DataMemberAttribute()]public Int_ex Yield;
		[DataMemberAttribute()]public Decimal_ex Weight;
		[DataMemberAttribute()]public eaCodeType WeightUnitOfMeasure;
		[DataMemberAttribute()]public eaCodeType Make;
		[DataMemberAttribute()]public eaCodeType Model;
		[DataMemberAttribute()]public Int_ex TaxFlag;
		[DataMemberAttribute()]public Decimal_ex OnHandQty;
		[DataMemberAttribute()]public Decimal_ex Ordered;
		[DataMemberAttribute()]public Decimal_ex Allocated;
		[DataMemberAttribute()]public Bool_ex Active;
		[DataMemberAttribute()]public String_ex Remarks;
		[DataMemberAttribute()]public Decimal_ex StandardQty;
		[DataMemberAttribute()]public Decimal_ex DefectiveQty;
		[DataMemberAttribute()]public Decimal_ex UnavailableQty;
		[DataMemberAttribute()]public Decimal_ex Cost;
		[DataMemberAttribute()]public Decimal_ex MSRP;
		[DataMemberAttribute()]public Bool_ex Metered;
        [DataMemberAttribute()]public String_ex VendorStatus;
        [DataMemberAttribute()]public DateTime_ex IntroductionDate;
        [DataMemberAttribute()]public String_ex Segment;
        [DataMemberAttribute()]public String_ex OEMNumber;
        [DataMemberAttribute()]public Bool_ex OEMCompatible;
        [DataMemberAttribute()]public Bool_ex Returnable;
        [DataMemberAttribute()]public eaCodeType TrackingConfig;
		[DataMemberAttribute()]public String_ex ItemTypeDescription;
		[DataMemberAttribute()]public String_ex PrefMfgNumber;
        [DataMemberAttribute()]public Int32 NoteCount;
        [DataMemberAttribute()]public Int32 NoteID;
        [DataMemberAttribute()]public CustomProperty[] CustomProperties;
    }

    /// <summary>
    /// A reduced item view in which UnitOfMeasure, CategoryDescription and Price are carried as
    /// strings rather than as code or numeric types.
    /// </summary>
    [DataContractAttribute()]
    public class ItemDataForSalesOrder
    {
        [DataMemberAttribute()]public eaCodeType Item;
        [DataMemberAttribute()]public String_ex Description;
        [DataMemberAttribute()]public String_ex UnitOfMeasure;
        [DataMemberAttribute()]public String_ex CategoryDescription;
        [DataMemberAttribute()]public String_ex Price;
        [DataMemberAttribute()]public Int_ex ContractID;
    }

	/// <summary>
	/// Stock totals for an item together with a list of InventoryDetail rows.
	/// </summary>
	[DataContractAttribute()]
	public class ItemInventorySummary
	{
		[DataMemberAttribute()]public Decimal_ex OnHandQty;
		[DataMemberAttribute()]public Decimal_ex Ordered;
		[DataMemberAttribute()]public Decimal_ex Allocated;

		/// <summary>
		/// This field is not a data member, so it is serialized only through the Details property
		/// below.
		/// </summary>
		private System.Collections.ArrayList _details = new ArrayList();

		public void clearDetails()
		{
			_details.Clear(); 
		}

		/// <summary>
		/// Appends a row and returns the ArrayList index it was stored at. The first row added
		/// returns 0 and the second returns 1.
		/// </summary>
		public int addDetail(InventoryDetail dt)
		{
			return _details.Add(dt);
		}

		/// <summary>
		/// The getter copies the list into a new typed array on each read, so adding elements to or
		/// removing them from that array leaves the list unchanged. The array holds the same row
		/// objects as the list, so edits made to a row through the array are seen by the list.
		/// </summary>
		[DataMemberAttribute()]
		public WSObjects.InventoryDetail[] Details
		{
			get
			{
				// The cast holds because addDetail and the setter only accept InventoryDetail, so
				// every stored element matches the requested element type.
				return (WSObjects.InventoryDetail[])_details.ToArray(typeof(WSObjects.InventoryDetail));
			}

			set
			{
				// Rows are replaced rather than merged, and the setter does not depend on the
				// existing list. The value must not be null, because foreach over a null array
				// throws.
				_details = new ArrayList();
				foreach(InventoryDetail  dt in value)
				{
					_details.Add(dt);
				}
			}
		}
	}


	/// <summary>
	/// A single stock row. It has a serial number field and a decimal quantity.
	/// </summary>
	[DataContractAttribute()]
	public class InventoryDetail
	{	
		[DataMemberAttribute()]public eaCodeType Item;
		[DataMemberAttribute()]public Bool_ex Serialized;
		[DataMemberAttribute()]public eaCodeType Warehouse;
		[DataMemberAttribute()]public eaCodeType Bin;
		[DataMemberAttribute()]public eaCodeType StockType;
		[DataMemberAttribute()]public Decimal_ex Quantity;
		[DataMemberAttribute()]public String_ex SerialNumber;
	}	

    /// <summary>
    /// Has the same shape and list handling as ItemInventorySummary, but holds
    /// GroupedInventoryDetail rows instead.
    /// </summary>
    [DataContractAttribute()]
    public class GroupedItemInventorySummary
    {
        [DataMemberAttribute()]public Decimal_ex OnHandQty;
        [DataMemberAttribute()]public Decimal_ex Ordered;
        [DataMemberAttribute()]public Decimal_ex Allocated;

        private System.Collections.ArrayList _details = new ArrayList();

        public void clearDetails()
        {
            _details.Clear();
        }

        public int addDetail(GroupedInventoryDetail dt)
        {
            return _details.Add(dt);
        }

        [DataMemberAttribute()]
        public WSObjects.GroupedInventoryDetail[] Details
        {
            get
            {
                return (WSObjects.GroupedInventoryDetail[])_details.ToArray(typeof(WSObjects.GroupedInventoryDetail));
            }

            set
            {
                _details = new ArrayList();
                foreach (GroupedInventoryDetail dt in value)
                {
                    _details.Add(dt);
                }
            }
        }
    }


    /// <summary>
    /// Differs from InventoryDetail in two ways: it has no SerialNumber, and its Quantity is a
    /// Double_ex rather than a Decimal_ex.
    /// </summary>
    [DataContractAttribute()]
    public class GroupedInventoryDetail
    {
        [DataMemberAttribute()]
        public eaCodeType Item;
        [DataMemberAttribute()]
        public Bool_ex Serialized;
        [DataMemberAttribute()]
        public eaCodeType Warehouse;
        [DataMemberAttribute()]
        public eaCodeType Bin;
        [DataMemberAttribute()]
        public eaCodeType StockType;
        [DataMemberAttribute()]
        public Double_ex Quantity;
    }	
	
	
	/// <summary>
	/// A physical inventory header in which every member is a plain string, including CreateDate
	/// and Adjustment.
	/// </summary>
	[DataContractAttribute()]
		public class PhysicalInventorySummary
		{
			[DataMemberAttribute()]public string PhysicalInventoryNo;
			[DataMemberAttribute()]public string PhysicalInventoryDescription;
			[DataMemberAttribute()]public string Adjustment;
			[DataMemberAttribute()]public string CreateDate;
			/// <summary>
			/// IsRequired=false lets a payload without a Details element still deserialize, in
			/// which case the array stays null.
			/// </summary>
			[DataMemberAttribute(IsRequired=false)]public PhysicalInventoryDetail[] Details;
		}
		/// <summary>
		/// A row in a physical inventory list. Serialized is a plain bool, so it defaults to false
		/// when not set.
		/// </summary>
		[DataContractAttribute()]
		public class PhysicalInventoryDetail
		{	
			[DataMemberAttribute()]public string Warehouse;
			[DataMemberAttribute()]public string Bin;
			[DataMemberAttribute()]public string Item;
			[DataMemberAttribute()]public bool Serialized;
			[DataMemberAttribute()]public string SerialNumber;
			[DataMemberAttribute()]public string Unit;
		}

    /// <summary>
    /// One count entry for an item at a warehouse and bin within a physical inventory list. It
    /// carries both a numeric Count and an array of serial numbers, and nothing here ties the
    /// length of that array to the count.
    /// </summary>
    [DataContractAttribute()]
    public class PhysicalInventoryCount
    {
        [DataMemberAttribute()]public string PhysicalInventoryList;
        [DataMemberAttribute()]public string Item;
        [DataMemberAttribute()]public string Bin;
        [DataMemberAttribute()]public string Warehouse;
        [DataMemberAttribute()]public int Count;
        [DataMemberAttribute()]public bool bSerialized;
        [DataMemberAttribute()]public string[] SerialNums;

    }

    /// <summary>
    /// Links one item to one vendor, together with that vendor's purchasing terms for the item.
    /// </summary>
    [DataContractAttribute()]
    public class ItemVendorData
    {
        [DataMemberAttribute()]
        public eaCodeType Item;
        [DataMemberAttribute()]
        public eaCodeType Vendor;
        [DataMemberAttribute()]
        public String_ex VendorMfgNumber;
        [DataMemberAttribute()]
        public String_ex PurchaseUM;
        [DataMemberAttribute()]
        public Decimal_ex ConvFactor;
        [DataMemberAttribute()]
        public Decimal_ex MinOrder;
        [DataMemberAttribute()]
        public Int_ex LeadTime;
        [DataMemberAttribute()]
        public Decimal_ex Cost;
        [DataMemberAttribute()]
        public Bool_ex Preferred;
    }

    /// <summary>
    /// A vendor list for an item. It uses the same private-list and Details pattern as the
    /// inventory summaries.
    /// </summary>
    [DataContractAttribute()]
    public class ItemVendorListData
    {
        /// <summary>
        /// A plain string, so the value is carried in whatever text form the sender supplies.
        /// </summary>
        [DataMemberAttribute()]
        public String TimeStamp;
        private System.Collections.ArrayList _details = new ArrayList();

        public void clearDetails()
        {
            _details.Clear();
        }
        /// <summary>
        /// Returns the zero-based index of the new row within the list.
        /// </summary>
        public int addDetail(ItemVendorListDetail dt)
        {
            return _details.Add(dt);
        }


        /// <summary>
        /// Each read returns a fresh copy of the list as an array, and each write replaces the
        /// whole list.
        /// </summary>
        [DataMemberAttribute()]
        public WSObjects.ItemVendorListDetail[] Details
        {
            get
            {
                return (WSObjects.ItemVendorListDetail[])_details.ToArray(typeof(WSObjects.ItemVendorListDetail));
            }

            set
            {
                _details = new ArrayList();
                foreach (ItemVendorListDetail dt in value)
                {
                    _details.Add(dt);
                }
            }
        }
    }

    /// <summary>
    /// One vendor row in the list. Cost here is a Double_ex, whereas ItemVendorData uses a
    /// Decimal_ex.
    /// </summary>
    [DataContractAttribute()]
    public class ItemVendorListDetail
    {
        [DataMemberAttribute()]public eaCodeType VendorID;
        [DataMemberAttribute()]public String_ex VendorName;
        [DataMemberAttribute()]public String_ex MfgNumber;
        [DataMemberAttribute()]public Bool_ex Active;
        [DataMemberAttribute()]public Double_ex Cost;
    }
}
