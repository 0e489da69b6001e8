/*
 * Defines the data shapes for lookup tables. Most kinds of code get three types: a ...ListData
 * wrapper, a ...ListDetail row and a ...Data record with the full set of fields. Each list wrapper
 * keeps its rows in a private ArrayList. That list is created lazily by addDetail, replaced
 * wholesale through the Details setter, and set back to null by clearDetails. The Details getter
 * returns a new typed array copied from the list, or null when no list exists, so callers must
 * treat null and an empty array as two different states. Field types such as eaCodeType and the
 * _ex types come from WSObjects.WSTypes.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.Adapters;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using WSObjects.WSTypes;

namespace WSObjects
{
    #region "Charge Account"

    /// <summary>
    /// Wraps charge account rows for a list result. Every other ...ListData class in this namespace
    /// has this same member layout, with its own detail type.
    /// </summary>
    public class ChargeAccountListData
    {
        /// <summary>
        /// Kept as a plain string beside the rows. Nothing in this class reads, sets, compares or
        /// formats it.
        /// </summary>
        public string TimeStamp;

        /// <summary>
        /// Null until the first addDetail call or a non-null Details assignment, and set back to
        /// null by clearDetails. The getter relies on this null to return null instead of an empty
        /// array.
        /// </summary>
        private System.Collections.ArrayList _details;

        /// <summary>
        /// Empties the list and then discards it. Afterwards Details returns null rather than an
        /// empty array, and the next addDetail starts a new list whose first index is 0.
        /// </summary>
        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        /// <summary>
        /// Creates the list on first use and then appends to it. The return value is the zero-based
        /// position from ArrayList.Add, so three calls on a new object return 0, 1 and 2. A null
        /// argument is stored as a null row.
        /// </summary>
        public int addDetail(ChargeAccountListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        /// <summary>
        /// Exposes the rows as a typed array. Reads and writes both go through copies and never
        /// hand out the private list itself.
        /// </summary>
        public ChargeAccountListDetail[] Details
        {
            get
            {
                // ToArray with the element type builds a new ChargeAccountListDetail[] on every
                // read. Changing slots in the returned array leaves the stored rows as they were,
                // but the detail objects are shared references, so editing their fields does
                // change the stored rows.
                if (_details != null)
                    return (ChargeAccountListDetail[])_details.ToArray(typeof(ChargeAccountListDetail));
                else return null;
            }
            set
            {
                // Assignment replaces the rows rather than appending to them. Existing rows are
                // dropped first, so assigning null leaves the object in the same state as a
                // clearDetails call.
                clearDetails();

                // An empty array still creates a list. Details = new ChargeAccountListDetail[0]
                // therefore makes the getter return an empty array, not null.
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    // Copies element by element, so later changes to the slots of the caller's
                    // array do not reach the stored list.
                    foreach (ChargeAccountListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    /// <summary>
    /// Compact row held by ChargeAccountListData. It carries only the account code and its Active
    /// flag, a small subset of ChargeAccountData.
    /// </summary>
    public class ChargeAccountListDetail
    {
        public eaCodeType ChargeAccount;
        public Bool_ex Active;
    }

    /// <summary>
    /// Full charge account record. Every member uses a wrapper type from WSObjects.WSTypes rather
    /// than a raw string, int or DateTime.
    /// </summary>
    public class ChargeAccountData
    {
        public eaCodeType ChargeAccount;
        public eaCodeType ChargeAccountType;
        public eaCodeType CustomerNumber;

        public String_ex Name;
        public String_ex Address;
        public String_ex City;
        public String_ex State;
        public String_ex Zip;
        /// <summary>
        /// The card-related values are String_ex like the address fields around them. The
        /// exceptions are VaultID, an Int_ex, and ExpDate, a DateTime_ex.
        /// </summary>
        public String_ex MaskedCardNumber;
        public String_ex ChargeAccountInfo;
        public String_ex VaultToken;
        public Int_ex VaultID;
        public DateTime_ex ExpDate;
        public String_ex SecurityCode;
        public String_ex Remarks;

        public Bool_ex Active;
    }

    #endregion

    #region "Expense Code"

    /// <summary>
    /// Same list pattern, holding ExpenseCodeListDetail rows. For example, two addDetail calls
    /// followed by Details = null make Details return null, and the next addDetail returns 0.
    /// </summary>
    public class ExpenseCodeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(ExpenseCodeListDetail dt)
        {
            // Lazy creation means a newly built object uses no list until its first row is added.
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public ExpenseCodeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (ExpenseCodeListDetail[])_details.ToArray(typeof(ExpenseCodeListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (ExpenseCodeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    /// <summary>
    /// Row form of an expense code. It adds Description to the code and the Active flag.
    /// </summary>
    public class ExpenseCodeListDetail
    {
        public eaCodeType ExpenseCode;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Full expense code record. ExpenseAccount and Department use eaCodeType, the same type as the
    /// record's own ExpenseCode key.
    /// </summary>
    public class ExpenseCodeData
    {
        public eaCodeType ExpenseCode;
        public String_ex Description;
        public eaCodeType ExpenseAccount;
        public eaCodeType Department;
        public Bool_ex Active;
    }
    #endregion

    #region "Warehouse"

    /// <summary>
    /// Warehouse list wrapper with the shared layout and WarehouseListDetail rows.
    /// </summary>
    public class WarehouseListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(WarehouseListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public WarehouseListDetail[] Details
        {
            get
            {
                // addDetail and the setter accept only WarehouseListDetail references or nulls.
                // That is what allows ToArray(typeof(WarehouseListDetail)) to cast every stored
                // element without failing.
                if (_details != null)
                    return (WarehouseListDetail[])_details.ToArray(typeof(WarehouseListDetail));
                else return null;
            }
            set
            {
                // Because the list is dropped before the new rows are copied in, assigning an
                // array of two rows to a wrapper that held five leaves exactly two.
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (WarehouseListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    /// <summary>
    /// List row with the warehouse code, Description and Active. The address fields and the
    /// opt-prefixed fields appear only on WarehouseData.
    /// </summary>
    public class WarehouseListDetail
    {
        public eaCodeType Warehouse;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Full warehouse record. It has an address block and an Active flag, followed by a group of
    /// opt-prefixed members. Most of these are eaCodeType values named for bins, and one,
    /// optBranchID, is an Int_ex.
    /// </summary>
    public class WarehouseData
    {
        public eaCodeType Warehouse;

        public String_ex Description;
        public eaCodeType WarehouseType;
        public String_ex Address;
        public String_ex City;
        public String_ex State;
        public String_ex Zip;
        public String_ex Country;

        public Bool_ex Active;

        public String_ex NameExternal;
        /// <summary>
        /// optBranchID is an Int_ex, while GLBranchData identifies a branch by an eaCodeType Branch
        /// field. This class does not convert between the two.
        /// </summary>
        public Int_ex optBranchID;
        public eaCodeType optParentWarehouse;
        public eaCodeType optDropShipBin;
        public eaCodeType optSpecialOrderBin;
        public eaCodeType optDefaultStandardBin;
        public eaCodeType optDefaultDefectiveBin;
        public eaCodeType optDefaultUnavailableBin;
        public eaCodeType optDefaultReceivingBin;
        public eaCodeType optDefaultIncreaseBin;
        public eaCodeType optDefaultDecreaseBin;
        public eaCodeType optDefaultTransferBin;
        public eaCodeType optDefaultPreAssemblyBin;
        public eaCodeType optDefaultPostAssemblyBin;
        
    }

    #endregion

    #region "Vendor Configuration"
    /// <summary>
    /// Standalone group of three String_ex values. It has no list wrapper, key code or Active flag.
    /// </summary>
    public class VendorConnectorAuth
    {
        public String_ex URL;
        public String_ex AuthToken;
        public String_ex PassKey;
    }

    #endregion
    
    #region "Bin"

    /// <summary>
    /// Bin list wrapper. For example, Details = new BinListDetail[] { a, b } followed by
    /// addDetail(c) returns 2, and the getter then returns the three rows a, b, c in that order.
    /// </summary>
    public class BinListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(BinListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            // Rows keep their insertion order, and that order is the order the getter reports them
            // in.
            return _details.Add(dt);
        }

        public BinListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (BinListDetail[])_details.ToArray(typeof(BinListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (BinListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class BinListDetail
    {
        public eaCodeType Bin;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Full bin record. Warehouse has the same eaCodeType as WarehouseData's key field, and
    /// StockType is also an eaCodeType.
    /// </summary>
    public class BinData
    {
        public eaCodeType Bin;

        public String_ex Description;
        public eaCodeType Warehouse;
        public eaCodeType StockType;
        public Bool_ex Active;
    }

    #endregion

    #region "Make"

    /// <summary>
    /// Make list wrapper with the shared behavior. Reading Details right after clearDetails gives
    /// null.
    /// </summary>
    public class MakeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(MakeListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            // The index returned here matches the row's position in the array that Details returns
            // later, provided no rows are replaced in between.
            return _details.Add(dt);
        }

        public MakeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (MakeListDetail[])_details.ToArray(typeof(MakeListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (MakeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class MakeListDetail
    {
        public eaCodeType Make;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Has exactly the same three members as MakeListDetail.
    /// </summary>
    public class MakeData
    {
        public eaCodeType Make;
        public String_ex Description;
        public Bool_ex Active;
    }

    #endregion

    #region "Model"

    /// <summary>
    /// Model list wrapper with the shared layout.
    /// </summary>
    public class ModelListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(ModelListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public ModelListDetail[] Details
        {
            get
            {
                // Each read allocates a new array, so a caller looping over Details should read it
                // once rather than on every pass.
                if (_details != null)
                    return (ModelListDetail[])_details.ToArray(typeof(ModelListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (ModelListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class ModelListDetail
    {
        public eaCodeType Model;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Full model record. Make and Category have the same eaCodeType as MakeData.Make and
    /// CategoryData.Category. This class enforces no rules on the four Bool_ex flags or the three
    /// DateTime_ex dates, such as their ordering.
    /// </summary>
    public class ModelData
    {
        public eaCodeType Model;

        public String_ex Description;
        public eaCodeType Make;
        public eaCodeType Category;
        public Bool_ex Active;
        public Bool_ex Host;
        public Bool_ex Accessory;
        public Bool_ex Metered;
        public String_ex MeterInstructions;
        public DateTime_ex IntroductionDate;
        public DateTime_ex MfgDiscontinuedDate;
        public DateTime_ex ServiceDiscontinuedDate;
        public Bool_ex RequireMeteronServiceCalls;

    }

    #endregion

    #region "Model Category"
    /// <summary>
    /// Wrapper for ModelCategoryListDetail rows, with the same lazy list and copy semantics as the
    /// other wrappers.
    /// </summary>
    public class ModelCategoryListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(ModelCategoryListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public ModelCategoryListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (ModelCategoryListDetail[])_details.ToArray(typeof(ModelCategoryListDetail));
                else return null;
            }
            set
            {
                // Clearing first also discards any rows added earlier through addDetail, not just
                // those from a previous assignment.
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (ModelCategoryListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class ModelCategoryListDetail
    {
        public eaCodeType ModelCategory;
        public String_ex Description;
        public Bool_ex Active;
    }
    #endregion

    #region "Category"

    /// <summary>
    /// Category list wrapper with the shared layout.
    /// </summary>
    public class CategoryListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(CategoryListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public CategoryListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (CategoryListDetail[])_details.ToArray(typeof(CategoryListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                // A non-null array that contains null slots copies those nulls in as rows, and
                // they come back as nulls from the getter.
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (CategoryListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class CategoryListDetail
    {
        public eaCodeType Category;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Adds WebEnabled to the fields of the row form. Like every Bool_ex here, this class stores it
    /// without interpreting it.
    /// </summary>
    public class CategoryData
    {
        public eaCodeType Category;
        public String_ex Description;
        public Bool_ex WebEnabled;
        public Bool_ex Active;
    }

    #endregion

    #region "Contract Billing Cycle"
    /// <summary>
    /// Contract billing cycle list wrapper with the shared layout.
    /// </summary>
    public class ContractBillingCycleListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(ContractBillingCycleListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public ContractBillingCycleListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (ContractBillingCycleListDetail[])_details.ToArray(typeof(ContractBillingCycleListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (ContractBillingCycleListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    /// <summary>
    /// The row carries only the cycle code and Active. Description exists only on
    /// ContractBillingCycleData.
    /// </summary>
    public class ContractBillingCycleListDetail
    {
        public eaCodeType ContractBillingCycle;
        public Bool_ex Active;
    }

    public class ContractBillingCycleData
    {
        public eaCodeType ContractBillingCycle;
        public String_ex Description;
        public Bool_ex Active;
    }
    #endregion

    #region "Inventory Code"
    /// <summary>
    /// Inventory code list wrapper with the shared layout.
    /// </summary>
    public class InventoryCodeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(InventoryCodeListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public InventoryCodeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (InventoryCodeListDetail[])_details.ToArray(typeof(InventoryCodeListDetail));
                else return null;
            }
            set
            {
                // For example, assigning new InventoryCodeListDetail[] { x } to a wrapper that
                // held three rows leaves one row, x.
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (InventoryCodeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class InventoryCodeListDetail
    {
        public eaCodeType InventoryCode;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// optDepartment is an eaCodeType here, while ServiceCodeData.optDepartment is an Int_ex, so
    /// the two cannot be swapped for each other without a conversion.
    /// </summary>
    public class InventoryCodeData
    {
        public eaCodeType InventoryCode;
        public String_ex Description;
        public eaCodeType optDepartment;
        public Bool_ex Active;
    }

    #endregion

    #region "Sales Code"

    /// <summary>
    /// Sales code list wrapper with the shared layout.
    /// </summary>
    public class SalesCodeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(SalesCodeListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public SalesCodeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (SalesCodeListDetail[])_details.ToArray(typeof(SalesCodeListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (SalesCodeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class SalesCodeListDetail
    {
        public eaCodeType SalesCode;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Two separate department members, both eaCodeType, follow the Active flag.
    /// </summary>
    public class SalesCodeData
    {
        public eaCodeType SalesCode;
        public String_ex Description;
        public Bool_ex Active;
        public eaCodeType optSalesDepartment;
        public eaCodeType optPointOfSaleDepartment;
    }

    #endregion

    #region "Branch"

    /// <summary>
    /// List wrapper for GLBranchListDetail rows with the shared layout.
    /// </summary>
    public class GLBranchListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(GLBranchListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public GLBranchListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (GLBranchListDetail[])_details.ToArray(typeof(GLBranchListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (GLBranchListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    /// <summary>
    /// This row names its text field BranchName rather than Description, matching GLBranchData.
    /// </summary>
    public class GLBranchListDetail
    {
        public eaCodeType Branch;
        public String_ex BranchName;
        public Bool_ex Active;
    }

    /// <summary>
    /// Customer and DefaultWarehouse are eaCodeType. MainBranch is a Bool_ex alongside Active, and
    /// nothing in this class limits how many records set it.
    /// </summary>
    public class GLBranchData
    {
        public eaCodeType Branch;

        public String_ex BranchName;
        public eaCodeType Customer;
        public eaCodeType DefaultWarehouse;
        public Bool_ex MainBranch;
        public Bool_ex Active;
    }

    #endregion

    #region "Sales Order Status"

    /// <summary>
    /// Sales order status list wrapper with the shared layout.
    /// </summary>
    public class SalesOrderStatusListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(SalesOrderStatusListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public SalesOrderStatusListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (SalesOrderStatusListDetail[])_details.ToArray(typeof(SalesOrderStatusListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (SalesOrderStatusListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    /// <summary>
    /// Like the contract billing cycle row, this row has no Description.
    /// </summary>
    public class SalesOrderStatusListDetail
    {
        public eaCodeType OrderStatus;
        public Bool_ex Active;
    }

    /// <summary>
    /// The IsSystemSource and IsSelectable flags sit beside Active. This class does not relate any
    /// of the three to one another.
    /// </summary>
    public class SalesOrderStatusData
    {
        public eaCodeType OrderStatus;
        public String_ex Description;
        public Bool_ex IsSystemSource;
        public Bool_ex IsSelectable;
        public Bool_ex Active;
    }

    #endregion

    #region "Sales Order Type"

    /// <summary>
    /// Sales order type list wrapper with the shared layout.
    /// </summary>
    public class SalesOrderTypeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(SalesOrderTypeListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public SalesOrderTypeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (SalesOrderTypeListDetail[])_details.ToArray(typeof(SalesOrderTypeListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (SalesOrderTypeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class SalesOrderTypeListDetail
    {
        public eaCodeType OrderType;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// OrderTypeCategoryID is an eaCodeType despite its ID suffix, while BaseTypeID is an Int_ex.
    /// The two need different handling.
    /// </summary>
    public class SalesOrderTypeData
    {
        public eaCodeType OrderType;
        public String_ex Description;
        public Bool_ex Active;
        public Bool_ex AllowFulfilling;
        public eaCodeType OrderTypeCategoryID;
        public Bool_ex IsSystemType;
        public Int_ex BaseTypeID;
    }

    #endregion

    #region "Service Code"

    /// <summary>
    /// Service code list wrapper with the shared layout.
    /// </summary>
    public class ServiceCodeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(ServiceCodeListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public ServiceCodeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (ServiceCodeListDetail[])_details.ToArray(typeof(ServiceCodeListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (ServiceCodeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class ServiceCodeListDetail
    {
        public eaCodeType ServiceCode;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// ServiceCategory is a String_ex rather than an eaCodeType, and optDepartment is an Int_ex.
    /// </summary>
    public class ServiceCodeData
    {
        public eaCodeType ServiceCode;
        public String_ex Description;
        public String_ex ServiceCategory;
        public Bool_ex Active;
        public Int_ex optDepartment;

    }

    #endregion

    #region "Call Type"
    /// <summary>
    /// Call type list wrapper with the shared layout.
    /// </summary>
    public class CallTypeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(CallTypeListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public CallTypeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (CallTypeListDetail[])_details.ToArray(typeof(CallTypeListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (CallTypeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    /// <summary>
    /// Declares Active before Description, the reverse of the other list rows in this namespace.
    /// Code that relies on the order in which members are declared sees a different order here.
    /// </summary>
    public class CallTypeListDetail
    {
        public eaCodeType CallType;
        public Bool_ex Active;
        public String_ex Description;
    }

    /// <summary>
    /// EstDuration and PriorityID are Int_ex, and this class checks no unit or range for them.
    /// Category is a free String_ex, not an eaCodeType.
    /// </summary>
    public class CallTypeData
    {
        public eaCodeType CallType;

        public String_ex Description;
        public Int_ex EstDuration;
        public String_ex Category;
        public Int_ex PriorityID;
        public Bool_ex Active;
        public Bool_ex Escalate;
    }

    #endregion
       
    #region "Equipment Code"

    /// <summary>
    /// Equipment code list wrapper with the shared layout.
    /// </summary>
    public class EquipmentCodeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(EquipmentCodeListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public EquipmentCodeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (EquipmentCodeListDetail[])_details.ToArray(typeof(EquipmentCodeListDetail));
                else return null;
            }
            set
            {
                // Setting Details to the array the getter just returned rebuilds the list from
                // that copy, which holds the same row objects.
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (EquipmentCodeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class EquipmentCodeListDetail
    {
        public eaCodeType EquipmentCode;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Has the same three members as EquipmentCodeListDetail.
    /// </summary>
    public class EquipmentCodeData
    {
        public eaCodeType EquipmentCode;
        public String_ex Description;
        public Bool_ex Active;
    }

    #endregion

    #region "On Hold Code"

    /// <summary>
    /// On-hold code list wrapper with the shared layout.
    /// </summary>
    public class OnHoldCodeListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(OnHoldCodeListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public OnHoldCodeListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (OnHoldCodeListDetail[])_details.ToArray(typeof(OnHoldCodeListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (OnHoldCodeListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class OnHoldCodeListDetail
    {
        public eaCodeType OnHoldCode;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Has the same members as OnHoldCodeListDetail.
    /// </summary>
    public class OnHoldCodeData
    {
        public eaCodeType OnHoldCode;

        public String_ex Description;
        public Bool_ex Active;
    }

    #endregion

    #region "Term"

    /// <summary>
    /// Term list wrapper with the shared layout.
    /// </summary>
    public class TermListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(TermListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            // For example, after Details is given a two-element array, this call returns 2 and
            // appends the row as the third element.
            return _details.Add(dt);
        }

        public TermListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (TermListDetail[])_details.ToArray(typeof(TermListDetail));
                else return null;
            }
            set
            {
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (TermListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class TermListDetail
    {
        public eaCodeType Term;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// The discount rate is a Double_ex and both periods are Int_ex. This class does not check how
    /// the discount period relates to the due period, or any other relation between these fields.
    /// </summary>
    public class TermData
    {
        public eaCodeType Term;
        public String_ex Description;
        public Double_ex optDiscountRate;
        public Int_ex optDiscountPeriod;
        public Int_ex optDuePeriod;
        public Bool_ex Active;
    }

    #endregion

    #region "Ship Method"

    /// <summary>
    /// Ship method list wrapper with the shared layout.
    /// </summary>
    public class ShipMethodListData
    {
        public string TimeStamp;

        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (_details != null) _details.Clear();
            _details = null;
        }

        public int addDetail(ShipMethodListDetail dt)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();

            return _details.Add(dt);
        }

        public ShipMethodListDetail[] Details
        {
            get
            {
                if (_details != null)
                    return (ShipMethodListDetail[])_details.ToArray(typeof(ShipMethodListDetail));
                else return null;
            }
            set
            {
                // Replacement happens in place on this object. A reference to an array obtained
                // earlier from the getter keeps its old rows.
                clearDetails();

                if (value != null)
                {
                    _details = new System.Collections.ArrayList();
                    foreach (ShipMethodListDetail x in value)
                        _details.Add(x);
                }
            }
        }
    }

    public class ShipMethodListDetail
    {
        public eaCodeType ShipMethod;
        public String_ex Description;
        public Bool_ex Active;
    }

    /// <summary>
    /// Has the same three members as ShipMethodListDetail.
    /// </summary>
    public class ShipMethodData
    {
        public eaCodeType ShipMethod;
        public String_ex Description;
        public Bool_ex Active;
    }

    #endregion
}
