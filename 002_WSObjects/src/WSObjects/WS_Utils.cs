/*
 * Provides the shared plumbing for the web service entry points: opening a per-company database
 * connection, authenticating the caller, checking API version and rights, and resolving ID/code
 * pairs against lookup tables. A typical call runs CreateConnection, then Authorize (which also
 * runs ValidateVersion), then CheckRights, then the work, then CloseConnection.
 * CallNamedVersionedFunction runs that sequence around a method it finds by reflection. Many
 * members use the static Connection that CreateConnection opens, so they must run after it and
 * before it is closed. Database credentials come from application settings or, failing that, from
 * registry values decoded by the nested Tools class.
 */
using System;
using System.Reflection;
using System.Net;
using System.Collections;
using System.Data ;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Configuration ;
using System.Text;

using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using Microsoft.Win32;

using DG.DB;
using DG.DB.Utils;
using LMWrapper;
using ApplicationCompliance;
using DG.Common.Utils.Encryption;

namespace WSObjects
{
  /// <summary>
  /// Utility functions for working in and working with web service calls.
  /// </summary>
  public class WS_Utils
  {

    #region "Common functions"

    /// <summary>
    /// Reads one value under HKEY_LOCAL_MACHINE\sParentKey and returns its ToString, or an empty
    /// string when the value is absent. A missing parent key throws instead, so callers can tell an
    /// absent key from an absent value.
    /// </summary>
    public static string GetRegistryOption(string sOptionName, string sParentKey)
    {
      string sTemp = "";
      RegistryKey key = Registry.LocalMachine.OpenSubKey(sParentKey);

      if (key == null)
      {
        throw new System.ApplicationException("Configuration is incomplete, unable to get registry option.  Incorrect APPL_MD_PATH?  Contact your system administrator.");
      }

      try
      {
        object valueObj = key.GetValue(sOptionName);
        if (valueObj != null)
        {
          sTemp = valueObj.ToString();
        }
      }
      finally
      {
        // Closing in finally releases the registry handle even when GetValue throws.
        key.Close();
      }

      return sTemp;
    }

    #endregion

    #region "Field checking stuff"

    /// <summary>
    /// Raises the "required field not supplied" message for every ensureX field check below.
    /// </summary>
    private static void ThrowFieldException(string sFieldName)
    {
      throw new Exception("The required field '" + sFieldName + "' was not supplied.");
    }

    /// <summary>
    /// Each field check throws only when the wrapper's Valid flag is false. The value itself is not
    /// inspected, so a Valid wrapper holding an empty string or zero passes.
    /// </summary>
    public static void ensureDouble(string sFieldName, WSObjects.WSTypes.Double_ex fld)
    {
      if (!fld.Valid)
        ThrowFieldException(sFieldName);
    }

    public static void ensureString(string sFieldName, WSObjects.WSTypes.String_ex fld)
    {
      if (!fld.Valid)
        ThrowFieldException(sFieldName);
    }

    public static void ensureDateTime(string sFieldName, WSObjects.WSTypes.DateTime_ex fld)
    {
      if (!fld.Valid)
        ThrowFieldException(sFieldName);
    }

    public static void ensureBool(string sFieldName, WSObjects.WSTypes.Bool_ex fld)
    {
      if (!fld.Valid)
        ThrowFieldException(sFieldName);
    }

    public static void ensureInt(string sFieldName, WSObjects.WSTypes.Int_ex fld)
    {
      if (!fld.Valid)
        ThrowFieldException(sFieldName);
    }

    #endregion

    #region "Rights testing"

    // Defines the Right Constants
    public enum CO_RIGHTS_ENUM
    {
      /// <summary>
      /// Bit flags, combined with | and tested with &amp; in CheckRights. VIEW, INSERT and EDIT are
      /// aliases of the first three values; rDelete has no alias.
      /// </summary>
      rSelect = 1,
      rInsert = 2,
      rUpdate = 4,
      rDelete = 8,
      VIEW = rSelect, INSERT = rInsert, EDIT = rUpdate
    }

    /// <summary>
    /// Same as the four-argument overload with bSkipRightsIfAdmin false, so rights are checked even
    /// for the admin user.
    /// </summary>
    public static void ValidateRights(AuthInfo Auth, string sSecuredObjectID, CO_RIGHTS_ENUM nRightsFlag)
    {
      ValidateRights(Auth, sSecuredObjectID, nRightsFlag, false);
    }

    /// <summary>
    /// Opens the company connection and authenticates before the rights lookup, because CheckRights
    /// reads rights and the object description through that connection. The connection is left open
    /// for the caller's own database work.
    /// </summary>
    public static void ValidateRights(AuthInfo Auth, string sSecuredObjectID, CO_RIGHTS_ENUM nRightsFlag, bool bSkipRightsIfAdmin)
    {
      CreateConnection(Auth.CompanyID);
      Authorize(Auth);

      // A null sSecuredObjectID means only authentication applies. Otherwise the rights check is
      // skipped only when bSkipRightsIfAdmin is true and the lower-cased, trimmed user is "admin",
      // so " Admin " also qualifies.
      if (sSecuredObjectID != null)
      {
        //Check for Admin
        if (((bSkipRightsIfAdmin == false) || (Auth.User.ToLower().Trim() != "admin")))
          CheckRights(sSecuredObjectID, nRightsFlag, Auth);
      }
    }

    #endregion

    #region "Generic function "

    /// <summary>
    /// Calls a public method chosen by name on a WSObjects type chosen by name. It first runs the
    /// same connect, authenticate and rights steps as ValidateRights, plus an API version check.
    /// The type is created with its parameterless constructor, and args go to MethodInfo.Invoke
    /// unchanged, so their count and types must match the target's parameters. The finally block
    /// closes the shared connection whether the call succeeded or threw.
    /// </summary>
    public static object CallNamedVersionedFunction(String type, String function, string sSecuredObjectID, CO_RIGHTS_ENUM nRightsFlag, AuthInfo Auth, object[] args)
    {
      object res = null;

      try
      {
        CreateConnection(Auth.CompanyID);
        Authorize(Auth);

        if (sSecuredObjectID != null)
        {
          CheckRights(sSecuredObjectID, nRightsFlag, Auth);
        }

        ValidateVersion(Auth.Version);

        bool executed = false;
        // Callers may pass a short name or a full one: "Foo" becomes "WSObjects.Foo", and
        // "WSObjects.Foo" is kept as it is.
        if (!type.StartsWith("WSObjects."))
          type = "WSObjects." + type;
        // Only the executing assembly is searched. Passing false makes an unknown name return null
        // rather than throw, so it falls through to the "does not exist" error.
        if (Assembly.GetExecutingAssembly().GetType(type, false) != null)
        {
          object obj = Assembly.GetExecutingAssembly().CreateInstance(type);
          // GetMethod(string) finds only public methods and throws AmbiguousMatchException when
          // the name is overloaded.
          MethodInfo method = obj.GetType().GetMethod(function);

          if (method != null)
          {
            executed = true;

            try
            {
              // Exceptions raised inside the target arrive wrapped in TargetInvocationException.
              // The catch rethrows that wrapper, so callers reach the original error only through
              // InnerException.
              res = method.Invoke(obj, args);
            }
            catch (Exception e)
            {
              throw e;
            }
          }
        }

        // Reached when either the type or the method was not found. The two names are joined with
        // no separator, e.g. type Foo and function Bar give "WSObjects.FooBar does not exist."
        if (!executed)
          throw new System.Exception(type + function + " does not exist.");

        return res;
      }
      finally
      {
        CloseConnection();
      }
    }

    /// Validates the current version against a minimum requirement
		/// The minimum requirement may be updated in the future to allow adding resources to the web services that may not want to break compatibility with the
		/// current version (i.e. adding invoice resource should be backward compatible, but may require an increment from the minimum, but should not
		/// break the current UI as a new minor version might in the future.
    private static void ValidateVersion(string versionString)
    {
      // The client version string must parse as at least major.minor and be no lower than 20.1.
      // For example "20.1" and "21.0.3" pass, "20.0" fails the comparison, and "21" or null fails
      // TryParse; every failure gives the same incompatibility error.
      Version minVersion = new Version(20, 1);
      Version inputVersion;
      if (!Version.TryParse(versionString, out inputVersion) || minVersion > inputVersion)
        throw new Exception("Incompatible API version.  The API only supports version 20.1 and greater.");
    }

    /// <summary>
    /// Overload with no secured object, so CheckRights is skipped and the rSelect flag it passes
    /// along has no effect.
    /// </summary>
    public static object CallNamedVersionedFunction(string type, string function, AuthInfo Auth, object[] args)
    {
      return CallNamedVersionedFunction(type, function, null, CO_RIGHTS_ENUM.rSelect, Auth, args);
    }

    /// <summary>Given a eaCodeType structure copy over the values given to the standard types that WSObjection uses if
    /// both include the IDs and the text of the entities associated with them. </summary>
    public static void FilleaCode(ref WSObjects.WSTypes.eaCodeType input, DG.DB.Results rs, string IDField, string CodeField)
    {
      // The field value is converted to int. Any non-positive ID counts as no entity and clears
      // the value instead of reading the code column.
      input.ID = Convert.ToInt32(rs.NZFieldValue(IDField));
      if (input.ID <= 0)
        input.clearValue();
      else
        input.Code = (string)rs.NZFieldValue(CodeField);
    }

    public static void FilleaCode(ref WSObjects.WSTypes.eaCodeType input, int ID, string Code)
    {
      // Replaces whatever the caller passed with a fresh instance, so any other fields return to
      // their defaults.
      input = new WSObjects.WSTypes.eaCodeType();
      input.ID = ID;
      input.Code = Code;
    }

    /// <summary>
    /// Marks each part Valid only when its argument is non-null. ID must be a boxed int, since the
    /// unboxing cast throws for other boxed types such as long or string.
    /// </summary>
    public static WSObjects.WSTypes.eaCodeType GetNewEaCode(object ID, string Code)
    {
      WSObjects.WSTypes.eaCodeType NewRecord = new WSObjects.WSTypes.eaCodeType();
      if (ID != null)
      {
        NewRecord.ID.Value = (int)ID;
        NewRecord.ID.Valid = true;
      }

      if (Code != null)
      {
        NewRecord.Code.Value = Code;
        NewRecord.Code.Valid = true;
      }

      return NewRecord;
    }

    /*
     * The following ensure functions are used for resolving the passed in eaCodeTypes down to a valid ID.  If the ID was not given 
     * then searcher the code for a potentiall match with corresponding code field.  Using the description and ID of the entity creates
     * a friendly exception with known info about the entity type and how to solve the issue.
     */

    public static void ensureItemID(ref WSObjects.WSTypes.eaCodeType Item)
    {
      // Items are first resolved like any other entity, using the ItemID and Item columns of
      // ICItems. If that throws, the code is offered to IdentifyPart, which runs
      // WS_SCResolvePartNumber and can map a code the plain lookup did not match. On success both
      // Code and ID take the returned values; otherwise the original exception is rethrown.
      try
      {
        ensureID(ref Item, "Item", "ICItems", "ItemID", "Item");
      }
      catch (Exception ex)
      {
        // IdentifyPart is an instance method, so a throwaway WS_Utils is created just to call it.
        WS_Utils wsu = new WS_Utils();
        string itemString = Item.Code.Value;
        int itemID;
        if (wsu.IdentifyPart(ref itemString, out itemID))
        {
          Item.Code = itemString;
          Item.ID = itemID;
        }
        else
          throw ex;
      }
    }


    /// <summary>
    /// The ID-style wrappers go through ensureID and fill a missing or non-positive ID from the
    /// code. The Number-style and similar wrappers go through ensureCode and fill a missing code
    /// from the ID. Each wrapper only supplies the entity label for messages, the table, the ID
    /// column and the code column.
    /// </summary>
    public static void ensureARInvoiceID(ref WSObjects.WSTypes.eaCodeType Invoice)
    {
      ensureID(ref Invoice, "Invoice", "ARInvoices", "InvoiceID", "InvoiceNumber");
    }

    public static void ensureARInvoiceNumber(ref WSObjects.WSTypes.eaCodeType Invoice)
    {
      ensureCode(ref Invoice, "Invoice", "ARInvoices", "InvoiceID", "InvoiceNumber");
    }

    public static void ensureARReceiptID(ref WSObjects.WSTypes.eaCodeType Receipt)
    {
      ensureID(ref Receipt, "Receipt", "ARReceipts", "ReceiptID", "ReceiptNumber");
    }

    public static void ensureARReceiptNumber(ref WSObjects.WSTypes.eaCodeType Receipt)
    {
      ensureCode(ref Receipt, "Receipt", "ARReceipts", "ReceiptID", "ReceiptNumber");
    }

    public static void ensureSalesRepID(ref WSObjects.WSTypes.eaCodeType SalesRep)
    {
      // Sales reps and technicians both resolve against SHAgents by AgentID and AgentNumber, so
      // the same agents satisfy either.
      ensureID(ref SalesRep, "SalesRep", "SHAgents", "AgentID", "AgentNumber");
    }

    public static void ensureSalesRep(ref WSObjects.WSTypes.eaCodeType SalesRep)
    {
      ensureCode(ref SalesRep, "SalesRep", "SHAgents", "AgentID", "AgentNumber");
    }


    public static void ensureServiceCodeID(ref WSObjects.WSTypes.eaCodeType ServiceCode)
    {
      ensureID(ref ServiceCode, "ServiceCode", "ICServiceCodes", "ServiceCodeID", "ServiceCode");
    }

    public static void ensureUnitID(ref WSObjects.WSTypes.eaCodeType Unit)
    {
      // Units use the generic ID and TextID columns of ICUnits.
      ensureID(ref Unit, "Unit", "ICUnits", "ID", "TextID");
    }

    public static void ensureWarehouseID(ref WSObjects.WSTypes.eaCodeType Warehouse)
    {
      ensureID(ref Warehouse, "Warehouse", "ICWarehouses", "WarehouseID", "Warehouse");
    }
    public static void ensureWarehouse(ref WSObjects.WSTypes.eaCodeType Warehouse)
    {
      ensureCode(ref Warehouse, "Warehouse", "ICWarehouses", "WarehouseID", "Warehouse");
    }

    /// <summary>
    /// Resolves the warehouse, then the bin (which may be omitted when bOptional is true), then
    /// confirms that an ICBins row links the two IDs.
    /// </summary>
    public static void ensureWarehouseBin(ref WSObjects.WSTypes.eaCodeType Warehouse, ref WSObjects.WSTypes.eaCodeType Bin, bool bOptional)
    {
      ensureID(ref Warehouse, "Warehouse", "ICWarehouses", "WarehouseID", "Warehouse");
      ensureID(ref Bin, "Bin", "ICBins", "BinID", "Bin", bOptional);
      // The exception is built up front from the IDs just resolved, so its message shows the
      // values that were checked.
      Exception WhsBinException = new Exception("The Warehouse (" + Warehouse.ID.Value + ") and Bin (" + Bin.ID.Value + ") assigment is not valid");
      // When an optional bin was omitted, its ID stays invalid and the pairing check is skipped.
      if (Bin.ID.Valid)
      {
        try
        {
          // Only whether the lookup succeeds matters: the returned value is discarded, and any
          // exception from the query is replaced with the assignment exception.
          int binID = Connection.GetSingleDBValueInt("BinID", "ICBins", "WarehouseID = " + Warehouse.ID.Value + " AND BinID = " + Bin.ID.Value);
        }
        catch (Exception)
        {
          throw WhsBinException;
        }
      }

    }

    public static void ensureWorkOrder(ref WSObjects.WSTypes.eaCodeType WorkOrder)
    {
      ensureCode(ref WorkOrder, "WorkOrder", "SCWorkOrders", "WorkOrderID", "WorkOrderNumber");
    }
    public static void ensureWorkOrderID(ref WSObjects.WSTypes.eaCodeType WorkOrder)
    {
      ensureID(ref WorkOrder, "WorkOrder", "SCWorkOrders", "WorkOrderID", "WorkOrderNumber");
    }

    public static void ensureCategoryID(ref WSObjects.WSTypes.eaCodeType Category)
    {
      ensureID(ref Category, "Category", "ICCategories", "CategoryID", "Category");
    }

    public static void ensureCustomerID(ref WSObjects.WSTypes.eaCodeType CustomerNumber)
    {
      ensureCustomerID(ref CustomerNumber, false);
    }
    public static void ensureCustomerID(ref WSObjects.WSTypes.eaCodeType CustomerNumber, bool bOptional)
    {
      // With bOptional true, an eaCodeType whose overall Valid flag is false passes without a
      // lookup; one that is Valid must still resolve.
      ensureID(ref CustomerNumber, "Customer", "ARCustomers", "CustomerID", "CustomerNumber", bOptional);
    }
    public static void ensureCustomerNumber(ref WSObjects.WSTypes.eaCodeType CustomerNumber)
    {
      ensureCode(ref CustomerNumber, "Customer", "ARCustomers", "CustomerID", "CustomerNumber");
    }


    public static void ensureEquipmentID(ref WSObjects.WSTypes.eaCodeType EquipmentNumber)
    {
      ensureID(ref EquipmentNumber, "Equipment", "SCEquipments", "EquipmentID", "EquipmentNumber");
    }

    public static void ensureEquipmentConfigID(ref WSObjects.WSTypes.eaCodeType EquipmentConfig)
    {
      ensureID(ref EquipmentConfig, "Equipment Config", "ShTrackingConfigs", "ShTrackingConfigID", "TrackingConfigName");
    }


    public static void ensureInventoryID(ref WSObjects.WSTypes.eaCodeType InventoryCode)
    {
      ensureID(ref InventoryCode, "Inventory Code", "ICInventoryCodes", "InventoryCodeID", "InventoryCode");
    }

    public static void ensureChargeAccountID(ref WSObjects.WSTypes.eaCodeType ChargeAccount)
    {
      ensureID(ref ChargeAccount, "ChargeAccount", "ARChargeAccounts", "ChargeAccountID", "ChargeAccountInfo");
    }
    public static void ensureChargeAccountNumber(ref WSObjects.WSTypes.eaCodeType ChargeAccount)
    {
      ensureCode(ref ChargeAccount, "ChargeAccount", "ARChargeAccounts", "ChargeAccountID", "ChargeAccountInfo");
    }


    public static void ensureChargeTypeID(ref WSObjects.WSTypes.eaCodeType ChargeType)
    {
      ensureID(ref ChargeType, "ChargeType", "ARChargeAccountTypes", "ChargeAccountTypeID", "[Type]");
    }

    public static void ensureChargeType(ref WSObjects.WSTypes.eaCodeType ChargeType)
    {
      ensureCode(ref ChargeType, "ChargeType", "ARChargeAccountTypes", "ChargeAccountTypeID", "[Type]");
    }

    public static void ensureContractID(ref WSObjects.WSTypes.eaCodeType ContractNumber)
    {
      ensureID(ref ContractNumber, "Contract", "SCContracts", "ContractID", "ContractNumber");
    }

    public static void ensureContractNumber(ref WSObjects.WSTypes.eaCodeType ContractNumber)
    {
      ensureCode(ref ContractNumber, "Contract", "SCContracts", "ContractID", "ContractNumber");
    }

    public static void ensureContractLeaseID(ref WSObjects.WSTypes.eaCodeType ContractLease)
    {
      ensureID(ref ContractLease, "ContractLease", "SCContractLeases", "ContractLeaseID", "LeaseNumber");
    }

    public static void ensureContractLease(ref WSObjects.WSTypes.eaCodeType LeaseNumber)
    {
      ensureCode(ref LeaseNumber, "ContractLease", "SCContractLeases", "ContractLeaseID", "LeaseNumber");
    }

    public static void ensureCallID(ref WSObjects.WSTypes.eaCodeType CallNumber)
    {
      ensureID(ref CallNumber, "Call", "SCCalls", "CallID", "CallNumber");
    }

    public static void ensureBillCodeID(ref WSObjects.WSTypes.eaCodeType BillCode)
    {
      ensureID(ref BillCode, "Bill Code", "SCBillCodes", "BillCodeID", "BillCode");
    }

    public static void ensurePOID(ref WSObjects.WSTypes.eaCodeType PONumber)
    {
      ensureID(ref PONumber, "Purchase Order", "POOrders", "POID", "PONumber");
    }

    public static void ensurePOReceiptID(ref WSObjects.WSTypes.eaCodeType POReceiptNumber)
    {
      ensureID(ref POReceiptNumber, "Purchase Order Receipt", "POReceipts", "ReceiptID", "ReceiptNumber");
    }

    public static void ensurePOVoucherID(ref WSObjects.WSTypes.eaCodeType POVoucherNumber)
    {
      ensureID(ref POVoucherNumber, "Purchase Order Voucher", "APVouchers", "VoucherID", "VoucherNumber");
    }

    public static void ensureSOID(ref WSObjects.WSTypes.eaCodeType SONumber)
    {
      ensureID(ref SONumber, "Sales Order", "SOOrders", "SOID", "SONumber");
    }

    public static void ensureProblemCodeID(ref WSObjects.WSTypes.eaCodeType ProblemCode)
    {
      ensureID(ref ProblemCode, "Problem Code", "SCProblemCodes", "ProblemCodeID", "ProblemCode");
    }

    public static void ensurePriorityCodeID(ref WSObjects.WSTypes.eaCodeType PriorityCode)
    {
      ensureID(ref PriorityCode, "Priority Code", "SCPriorities", "PriorityID", "Priority");
    }

    public static void ensureTerritoryCodeID(ref WSObjects.WSTypes.eaCodeType TerritoryCode)
    {
      ensureID(ref TerritoryCode, "Territory Code", "SCTerritories", "TerritoryID", "Territory");
    }

    public static void ensureRepairCodeID(ref WSObjects.WSTypes.eaCodeType RepairCode)
    {
      ensureID(ref RepairCode, "Repair Code", "SCRepairCodes", "RepairCodeID", "RepairCode");
    }

    public static void ensureCancelCodeID(ref WSObjects.WSTypes.eaCodeType CancelCode)
    {
      ensureID(ref CancelCode, "Cancel Code", "SCCancelCodes", "CancelCodeID", "CancelCode");
    }

    public static void ensureIncompleteCodeID(ref WSObjects.WSTypes.eaCodeType IncompleteCode)
    {
      ensureID(ref IncompleteCode, "Incomplete Code", "SCIncompleteCodes", "IncompleteCodeID", "IncompleteCode");
    }

    public static void ensureJobID(ref WSObjects.WSTypes.eaCodeType JobID)
    {
      ensureID(ref JobID, "Job", "ICJobs", "JobID", "JobNumber");
    }

    /// <summary>
    /// The optional form lets an unset job pass untouched, as described for ensureID.
    /// </summary>
    public static void ensureJobID(ref WSObjects.WSTypes.eaCodeType JobID, bool optional)
    {
      ensureID(ref JobID, "Job", "ICJobs", "JobID", "JobNumber", optional);
    }
    public static void ensureHoldCodeID(ref WSObjects.WSTypes.eaCodeType HoldCode)
    {
      ensureID(ref HoldCode, "Hold Code", "SHOnHoldCodes", "OnHoldCodeID", "OnHoldCode");
    }

    public static void ensureDeliveryMethodID(ref WSObjects.WSTypes.eaCodeType DeliveryMethod)
    {
      ensureID(ref DeliveryMethod, "Delivery Method", "ICDeliveryMethods", "DeliveryMethodID", "DeliveryMethod");
    }

    public static void ensureContactID(ref WSObjects.WSTypes.eaCodeType Contact)
    {
      ensureID(ref Contact, "Contact", "CMContacts", "ContactID", "ContactNumber");
    }


    public static void ensureContactNumber(ref WSObjects.WSTypes.eaCodeType ContactNumber)
    {
      ensureCode(ref ContactNumber, "Contact", "CMContacts", "ContactID", "ContactNumber");
    }

    public static void ensureMakeID(ref WSObjects.WSTypes.eaCodeType Make)
    {
      ensureID(ref Make, "Make", "ICMakes", "MakeID", "Make");
    }

    public static void ensureModelCategoryID(ref WSObjects.WSTypes.eaCodeType ModelCategory)
    {
      ensureID(ref ModelCategory, "ModelCategory", "ICModelCategories", "ModelCategoryID", "ModelCategory");
    }

    public static void ensureModelID(ref WSObjects.WSTypes.eaCodeType Model)
    {
      ensureID(ref Model, "Model", "ICModels", "ModelID", "Model");
    }

    public static void ensureTaxCodeID(ref WSObjects.WSTypes.eaCodeType TaxCode)
    {
      ensureID(ref TaxCode, "TaxCode", "ShTaxCodes", "TaxCodeID", "TaxCode");
    }

    public static void ensureCallTypeID(ref WSObjects.WSTypes.eaCodeType CallType)
    {
      ensureCallTypeID(ref CallType, false);
    }
    /// <summary>
    /// The optional form lets an unset call type pass untouched.
    /// </summary>
    public static void ensureCallTypeID(ref WSObjects.WSTypes.eaCodeType CallType, bool bOptional)
    {
      ensureID(ref CallType, "Call Type", "SCCallTypes", "CallTypeID", "CallType", bOptional);
    }

    public static void ensureEquipmentCodeID(ref WSObjects.WSTypes.eaCodeType EquipmentCode)
    {
      ensureID(ref EquipmentCode, "Equipment Code", "ICEquipmentCodes", "EquipmentCodeID", "EquipmentCode");
    }

    public static void ensureOnHoldCodeID(ref WSObjects.WSTypes.eaCodeType OnHold)
    {
      ensureID(ref OnHold, "OnHold Code", "ShOnHoldCodes", "OnHoldCodeID", "OnHoldCode");
    }

    public static void ensureSalesCodeID(ref WSObjects.WSTypes.eaCodeType SalesCode)
    {
      ensureID(ref SalesCode, "Sales Code", "ICSalesCodes", "SalesCodeID", "SalesCode");
    }

    public static void ensureSalesOrderTypeID(ref WSObjects.WSTypes.eaCodeType OrderType)
    {
      ensureID(ref OrderType, "Sales Order Type", "SOOrderTypes", "OrderTypeID", "OrderType");
    }

    public static void ensureSalesOrderStatusID(ref WSObjects.WSTypes.eaCodeType OrderStatus)
    {
      ensureID(ref OrderStatus, "Sales Order Status", "SOStatuses", "StatusID", "Status");
    }

    public static void ensureShipCodeID(ref WSObjects.WSTypes.eaCodeType ShipMethod)
    {
      ensureID(ref ShipMethod, "Ship Method", "ShShipMethods", "ShipMethodID", "ShipMethod");
    }

    public static void ensureShAttribute(ref WSObjects.WSTypes.eaCodeType ShAttribute)
    {
      ensureID(ref ShAttribute, "Custom Attribute", "SHAttributes", "SHAttributeID", "AttributeName");
    }

    public static void ensureTechnicianID(ref WSObjects.WSTypes.eaCodeType Technician)
    {
      ensureTechnicianID(ref Technician, false);
    }
    /// <summary>
    /// The optional form lets an unset technician pass untouched.
    /// </summary>
    public static void ensureTechnicianID(ref WSObjects.WSTypes.eaCodeType Technician, bool bOptional)
    {
      ensureID(ref Technician, "Technician", "SHAgents", "AgentID", "AgentNumber", bOptional);
    }

    public static void ensureTermID(ref WSObjects.WSTypes.eaCodeType Term)
    {
      ensureID(ref Term, "Term", "ShTerms", "TermID", "Term");
    }
    public static void ensureTerm(ref WSObjects.WSTypes.eaCodeType Term)
    {
      ensureCode(ref Term, "Term", "ShTerms", "TermID", "Term");
    }

    public static void ensureCallNumber(ref WSObjects.WSTypes.eaCodeType CallNumber)
    {
      ensureCode(ref CallNumber, "Call", "SCCalls", "CallID", "CallNumber");
    }

    public static void ensureSONumber(ref WSObjects.WSTypes.eaCodeType SONumber)
    {
      ensureCode(ref SONumber, "SalesOrder", "SOOrders", "SOID", "SONumber");
    }

    public static void ensureSQID(ref WSObjects.WSTypes.eaCodeType SQNumber)
    {
      ensureID(ref SQNumber, "SalesQuote", "SOQuotes", "QuoteID", "QuoteNumber");
    }

    public static void ensureSQNumber(ref WSObjects.WSTypes.eaCodeType SQNumber)
    {
      ensureCode(ref SQNumber, "SalesQuote", "SOQuotes", "QuoteID", "QuoteNumber");
    }

    public static void ensurePONumber(ref WSObjects.WSTypes.eaCodeType PONumber)
    {
      ensureCode(ref PONumber, "PurchaseOrder", "POOrders", "POID", "PONumber");
    }

    public static void ensurePOReceiptNumber(ref WSObjects.WSTypes.eaCodeType POReceiptNumber)
    {
      ensureCode(ref POReceiptNumber, "PurchaseOrderReceipt", "POReceipts", "ReceiptID", "ReceiptNumber");
    }

    public static void ensurePOVoucherNumber(ref WSObjects.WSTypes.eaCodeType POVoucherNumber)
    {
      ensureCode(ref POVoucherNumber, "PurchaseOrderVoucher", "APVouchers", "VoucherID", "VoucherNumber");
    }

    public static void ensureStatusCode(ref WSObjects.WSTypes.eaCodeType StatusCode)
    {
      ensureCode(ref StatusCode, "Call Status", "SCCallStatusTypes", "TypeID", "Type");
    }

    public static void ensureTOID(ref WSObjects.WSTypes.eaCodeType TONumber)
    {
      ensureID(ref TONumber, "TO", "ICTransferOrders", "TOID", "TONumber");
    }

    public static void ensureBinID(ref WSObjects.WSTypes.eaCodeType Bin)
    {
      ensureBinID(ref Bin, false);
    }

    /// <summary>
    /// The optional form lets an unset bin pass untouched; ensureWarehouseBin relies on this for
    /// bins.
    /// </summary>
    public static void ensureBinID(ref WSObjects.WSTypes.eaCodeType Bin, bool bOptional)
    {
      ensureID(ref Bin, "Bin", "ICBins", "BinID", "Bin", bOptional);
    }

    public static void ensureBin(ref WSObjects.WSTypes.eaCodeType Bin)
    {
      ensureCode(ref Bin, "Bin", "ICBins", "BinID", "Bin");
    }

    /// <summary>
    /// Returns 0 rather than throwing when the number is unknown, because getIDFromNumber turns
    /// lookup failures into 0.
    /// </summary>
    public static int getTechnicianIDFromNumber(string TechnicianNumber)
    {
      return getIDFromNumber("SHAgents", "AgentID", "AgentNumber", TechnicianNumber);
    }

    public static void ensureExportModuleID(ref WSObjects.WSTypes.eaCodeType ExportModule)
    {
      ensureID(ref ExportModule, "ExportModule", "SHExportModules", "SHExportModuleID", "ModuleName");
    }

    public static void ensureShipMethodID(ref WSObjects.WSTypes.eaCodeType ShipMethod)
    {
      // Uses the same columns as ensureShipCodeID; only the entity label and the letter case of
      // the table name differ.
      ensureID(ref ShipMethod, "ShipMethod", "SHShipMethods", "ShipMethodID", "ShipMethod");
    }
    public static void ensureVendorID(ref WSObjects.WSTypes.eaCodeType VendorNumber)
    {
      ensureID(ref VendorNumber, "Vendor", "APVendors", "VendorID", "VendorNumber");
    }

    public static void ensureVendorNumber(ref WSObjects.WSTypes.eaCodeType VendorNumber)
    {
      ensureCode(ref VendorNumber, "Vendor", "APVendors", "VendorID", "VendorNumber");
    }

    public static void ensureMeterSourceID(ref WSObjects.WSTypes.eaCodeType MeterSource)
    {
      ensureID(ref MeterSource, "MeterSource", "MTMeterSources", "MeterSourceID", "MeterSource");
    }

    public static void ensureMeterTypeID(ref WSObjects.WSTypes.eaCodeType MeterType)
    {
      ensureID(ref MeterType, "MeterType", "MTMeterTypes", "MeterTypeID", "MeterType");
    }

    public static void ensureGLAccount(ref WSObjects.WSTypes.eaCodeType GLAccount)
    {
      ensureID(ref GLAccount, "GLAccount", "GLAccounts", "AccountID", "AccountNumber");
    }

    public static void ensureGLDept(ref WSObjects.WSTypes.eaCodeType GLDept)
    {
      ensureID(ref GLDept, "GLDept", "GLDepts", "DeptId", "DeptNumber");
    }

    public static void ensureGLBranch(ref WSObjects.WSTypes.eaCodeType GLBranch)
    {
      ensureID(ref GLBranch, "GLBranch", "GLBranches", "BranchID", "BranchNumber");
    }

    public static void ensureGLDivision(ref WSObjects.WSTypes.eaCodeType GLDivision)
    {
      ensureID(ref GLDivision, "GLDivision", "GLDivisions", "DivisionID", "DivisionNumber");
    }


    /// <summary>
    /// Required form: an unset entity always leads to an exception.
    /// </summary>
    private static void ensureID(ref WSObjects.WSTypes.eaCodeType eaCode, string EntityName, string EntityTable, string EntityID, string EntityCode)
    {
      ensureID(ref eaCode, EntityName, EntityTable, EntityID, EntityCode, false);
    }
    /// <summary>
    /// Resolves eaCode in place to a positive ID. A valid, positive ID is accepted as given,
    /// without a check that it exists. Otherwise Code must be non-empty and is looked up: with ID
    /// unset and Code "C100", the customer wrapper queries CustomerID from ARCustomers where
    /// CustomerNumber is "C100". A result of 57 sets ID to 57; if nothing is found, the result is 0
    /// and the "not identified" error names "C100".
    /// </summary>
    private static void ensureID(ref WSObjects.WSTypes.eaCodeType eaCode, string EntityName, string EntityTable, string EntityID, string EntityCode, bool bOptional)
    {
      // With bOptional, an eaCodeType whose overall Valid flag is false is left untouched; one
      // that is Valid still has to resolve.
      if (bOptional && (eaCode.Valid == false))
        return;

      if (eaCode.ID.Valid == false || eaCode.ID <= 0)
      {
        if (eaCode.Code.Value.Length == 0)
          throw new Exception(EntityName + " not specified.  It must be specified by supplying the ID or Code value.");
        eaCode.ID = getIDFromNumber(EntityTable, EntityID, EntityCode, eaCode.Code.Value);
        if (eaCode.ID.Valid == false || eaCode.ID <= 0)
          throw new Exception(EntityName + " not identified.  Invalid Code (" + eaCode.Code.Value + ") specified.");
      }
    }

    private static int getIDFromNumber(string EntityTable, string EntityID, string EntityCode, string EntityCodeValue)
    {
      SQLString ss = new SQLString();
      ss.Append("SELECT [@EntityID] FROM [@EntityTable] WHERE [@EntityCode] = [@EntityCodeValue]");
      ss.addPreparedString("@EntityID", EntityID);
      ss.addPreparedString("@EntityTable", EntityTable);
      ss.addPreparedString("@EntityCode", EntityCode);
      ss.addString("@EntityCodeValue", EntityCodeValue);
      try
      {
        return Connection.GetSingleDBValueInt(ss.getSQLString());
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Mirror of ensureID: a valid, non-empty code is accepted as given; otherwise the positive
    /// ID.Value is used to fetch the code column. Unlike ensureID it tests ID.Value rather than
    /// ID.Valid, and it has no optional form.
    /// </summary>
    private static void ensureCode(ref WSObjects.WSTypes.eaCodeType eaCode, string EntityName, string EntityTable, string EntityID, string EntityCode)
    {
      if (!(eaCode.Code.Valid) || eaCode.Code.Value.Length <= 0)
      {
        if (eaCode.ID.Value <= 0)
          throw new Exception(EntityName + " not specified.  It must be specified by supplying the ID or Code value.");
        eaCode.Code = getNumberFromID(EntityTable, EntityID, EntityCode, eaCode.ID.Value);
        if (!(eaCode.Code.Valid) || eaCode.Code.Value.Length <= 0)
          throw new Exception(EntityName + " not identified.  Invalid ID (" + eaCode.ID.Value.ToString() + ") specified.");
      }
    }

    /// <summary>
    /// Same query shape as getIDFromNumber with the two columns swapped and the ID added through
    /// addInt. Any failure becomes an empty string, which ensureCode reports as an invalid ID.
    /// </summary>
    private static string getNumberFromID(string EntityTable, string EntityID, string EntityCode, int EntityIDValue)
    {
      SQLString ss = new SQLString();
      ss.Append("SELECT [@EntityCode] FROM [@EntityTable] WHERE [@EntityID] = [@EntityIDValue]");
      ss.addPreparedString("@EntityCode", EntityCode);
      ss.addPreparedString("@EntityTable", EntityTable);
      ss.addPreparedString("@EntityID", EntityID);
      ss.addInt("@EntityIDValue", EntityIDValue);
      try
      {
        return Connection.GetSingleDBValueString(ss.getSQLString());
      }
      catch
      {
        return "";
      }
    }

    /// <summary>
    /// An empty stamp stands for the SQL Server minimum datetime, formatted and parsed back under
    /// the current culture. A null stamp is not treated as empty, and DateTime.Parse throws for it.
    /// </summary>
    public static DateTime TimeFromStamp(string timeStamp)
    {
      if (timeStamp == "")
      {
        SqlDateTime MinDate = SqlDateTime.MinValue;
        timeStamp = MinDate.Value.ToString();
      }
      return DateTime.Parse(timeStamp);
    }

    /// <summary>
    /// Uses the current culture's default format, which TimeFromStamp parses back under the same
    /// culture. Fractional seconds are dropped.
    /// </summary>
    public static string StampFromTime(DateTime time)
    {
      return time.ToString();
    }


    #endregion "Data type retrieval functions."

    #region "WSObjects Utilities"

    /// <summary>Open up a connection to the database.</summary>
    public static void CreateConnection(string CompanyID)
    {
      // Opens the shared connection on the CoSystem catalog first, because the map from company to
      // database lives in its CoCompanies table. It then switches that same connection to the
      // company's own database. The outer catch rewraps every failure, including the company
      // lookup error below, as an ApplicationException whose message starts with the executing
      // application name.
      try
      {
        if (CompanyID == null)
          throw new Exception("Company not specified.");

        string dbName;
        string sUserID, sPassword, sServer;

        GetDBAuthInfo(out sUserID, out sPassword, out sServer);

        dbName = "CoSystem";

        Connection.OpenConnection(sServer, dbName, sUserID, sPassword, "DGIWebServices_PublicAPI", true);
        SQLString ss = new SQLString();
        ss.Append("SELECT DBName FROM CoCompanies WHERE CompanyID=[@CompanyID]");
        ss.addString("@CompanyID", CompanyID);

        try
        {
          // An empty DBName is forced into the same path as a failed query, so both report "does
          // not exist or is not accessible".
          dbName = Connection.GetSingleDBValueString(ss.getSQLString());
          if (dbName == "")
            throw new Exception();
        }
        catch
        {
          // The connection is closed before throwing, so a bad CompanyID does not leave the
          // CoSystem connection open.
          Connection.CloseConnection();
          throw new Exception("Company " + CompanyID + " does not exist or is not accessible.");
        }
        // From here on the shared connection points at the company database, which the rights
        // checks and entity lookups then query.
        Connection.ChangeDatabase(dbName, false);

        // Check version
        VersionCompatibility compat = new VersionCompatibility(AppName.PublicApi, sServer, dbName, sUserID, sPassword);
        // Runs last, against the company database, using the running application's version. Any
        // exception it raises is rewrapped like the others.
        compat.EnsureCompanyCompatibility(DG.Environment.Common.ExecutingAppVersion);
      }
      catch (Exception e)
      {
        throw new ApplicationException(DG.Environment.Common.ExecutingAppName + ":  " + e.Message, e);
      }
    }

    /// <summary>Execute script from a file located in server</summary>
    public static bool runScriptFromFile(string Filename, string CompanyID)
    {
      // Runs the file's script in a transaction named "ServerUpdate" on the company connection. A
      // failure, whether reported through the error out-parameter or thrown, rolls back and
      // rethrows, so the method only ever returns true.
      CreateConnection(CompanyID);
      Connection.BeginTrans("ServerUpdate");

      try
      {
        string error;
        if (Connection.RunScriptFromFile(Filename, out error))
          Connection.CommitTrans("ServerUpdate");
        else
          throw new Exception(error);
      }
      catch (Exception e)
      {
        Connection.RollbackTrans("ServerUpdate");
        throw e;
      }
      return true;
    }

    /// <summary>Open a connection and run the sql given.</summary>
    public static DataSet GetDSfromQuery(string sql, string CompanyID, AuthInfo Auth)
    {
      // Uses the CompanyID argument, not Auth.CompanyID, to choose the database, and does so
      // before authenticating.
      CreateConnection(CompanyID);
      Authorize(Auth);

      // The caller's SQL is wrapped as SET IMPLICIT_TRANSACTIONS ON, the SQL, ROLLBACK, SET
      // IMPLICIT_TRANSACTIONS OFF. Result sets are still read, but data changes made by the batch
      // are rolled back at its end.
      try
      {
        //Let's be extra nice and have an implicit transaction
        sql = "SET IMPLICIT_TRANSACTIONS ON \n" + sql + " \nROLLBACK \n SET IMPLICIT_TRANSACTIONS OFF\n";
        // Runs on the shared connection's underlying SqlConnection, so the query targets the
        // company database chosen by CreateConnection.
        SqlConnection sqlConn = Connection.InternalConnection();
        return ExecuteSql(sql, sqlConn);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    // Retrieves the SQL Server version
    public static DataSet GetSQLServerVersion(AuthInfo Auth)
    {
      // Unlike the other query helpers it does not call CreateConnection, so the shared connection
      // must already be open.
      Authorize(Auth);

      try
      {
        string sql = "SELECT SERVERPROPERTY('productversion') AS Version";
        SqlConnection sqlConn = Connection.InternalConnection();
        return ExecuteSql(sql, sqlConn);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// SqlDataAdapter.Fill opens a closed connection for the fill and closes it again, and leaves
    /// an open connection open. Every filled table belongs to result, so the expression below
    /// returns result itself whenever any table was filled, and null for a batch that produced no
    /// result sets.
    /// </summary>
    public static DataSet ExecuteSql(string cmd, SqlConnection sqlConn)
    {
      SqlCommand sqlCmd = new SqlCommand()
      {
        Connection = sqlConn,
        CommandType = CommandType.Text,
        CommandText = cmd
      };

      SqlDataAdapter sqlAdapter = new SqlDataAdapter();
      sqlAdapter.SelectCommand = sqlCmd;
      DataSet result = new DataSet();

      sqlAdapter.Fill(result);

      int tableCount = result.Tables.Count;
      if (tableCount > 0)
        return result.Tables[tableCount - 1].DataSet;
      else
        return null;
    }

    /// <summary>
    /// Connects and authenticates like the other helpers, then returns the first column of the
    /// first row, or null when there are no rows. The finally block closes and disposes the
    /// SqlConnection taken from the shared connection.
    /// </summary>
    public static object ExecuteSqlScalar(AuthInfo auth, string sql)
    {
      object ret_val = null;
      CreateConnection(auth.CompanyID);
      Authorize(auth);
      SqlCommand cmd = new SqlCommand(sql);
      SqlConnection sqlConn = Connection.InternalConnection();
      try
      {
        cmd.Connection = sqlConn;
        ret_val = cmd.ExecuteScalar();
        return ret_val;
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        sqlConn.Close();
        sqlConn.Dispose();
        cmd = null;
        sqlConn = null;
      }
    }

    /// <summary>
    /// Same flow using ExecuteNonQuery: returns true on success and otherwise lets the exception
    /// propagate.
    /// </summary>
    public static bool ExecuteSql(AuthInfo auth, string sql)
    {
      CreateConnection(auth.CompanyID);
      Authorize(auth);
      SqlCommand cmd = new SqlCommand(sql);
      SqlConnection sqlConn = Connection.InternalConnection();
      try
      {
        cmd.Connection = sqlConn;
        cmd.ExecuteNonQuery();
        return true;
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        sqlConn.Close();
        sqlConn.Dispose();
        cmd = null;
        sqlConn = null;
      }
    }

    /// <summary>
    /// GetDBAuthInfo throws when neither source is configured, so that case never reaches this
    /// check. False comes back only when the registry values decode to three empty strings.
    /// </summary>
    public static bool isDBAuthInfoSet()
    {
      string UserID, Password, Server;

      GetDBAuthInfo(out UserID, out Password, out Server);

      if (UserID.Length > 0 || Password.Length > 0 || Server.Length > 0)
        return true;

      return false;

    }

    /// <summary> Return database server time</summary>
    public static System.DateTime testConnection()
    {
      // Opens its own unpooled connection to the cosystem catalog, separate from the shared
      // Connection, so it checks credentials and reachability without disturbing the current
      // company connection.
      SqlConnection sqlConn = null;
      try
      {
        string dbName = "cosystem";
        string sUserID, sPassword, sServer;

        GetDBAuthInfo(out sUserID, out sPassword, out sServer);

        string ls_ConnectionString = string.Format("Pooling=false;Application Name=DG_PIP;User ID={0};Password={1};Initial Catalog={2};Data Source={3};",
          sUserID, sPassword, dbName, sServer);

        sqlConn = new SqlConnection(ls_ConnectionString);
        sqlConn.Open();

        // get the current date using the database server as reference
        SqlCommand cmd = new SqlCommand()
        {
          CommandText = "SELECT GETDATE()",
          CommandType = CommandType.Text,
          Connection = sqlConn
        };

        // The unboxing cast matches GETDATE(), which returns a datetime.
        DateTime dt = (DateTime)cmd.ExecuteScalar();
        cmd.Dispose();
        return dt;
      }
      finally
      {
        // Cleanup runs whether Open, the query or the cast failed; after a failed Open, sqlConn is
        // non-null and is disposed here.
        if (sqlConn != null)
        {
          if (sqlConn.State == ConnectionState.Open)
            sqlConn.Close();

          sqlConn.Dispose();
        }

        sqlConn = null;
      }
    }

    /// <summary>
    /// Needs HttpContext.Current, so outside a web request it throws NullReferenceException.
    /// </summary>
    public static string ApplMDPath
    {
      get
      {
        return System.Web.HttpContext.Current.Request.ServerVariables["APPL_MD_PATH"];
      }
    }

    /// <summary>
    /// Fills the three database credentials from one of two sources. Application settings win when
    /// both server and password come out non-empty. Any exception on that side, such as a failed
    /// decrypt, is swallowed and the registry is tried instead.
    /// </summary>
    public static void GetDBAuthInfo(out string sUserID, out string sPassword, out string sServer)
    {
      //read the value from the config file first
      try
      {
        // Only the password setting is stored encrypted and decrypted with RijndaelHelper; user
        // and server are read as plain text.
        DG.Common.Utils.Encryption.RijndaelHelper rijn = new DG.Common.Utils.Encryption.RijndaelHelper("enmParameterType.passwordenc");

        sUserID = ConfigurationManager.AppSettings["DatabaseUser"];
        sPassword = rijn.Decrypt(ConfigurationManager.AppSettings["DatabasePassword"]);
        sServer = ConfigurationManager.AppSettings["DatabaseServer"];
        if (!string.IsNullOrEmpty(sServer) && !string.IsNullOrEmpty(sPassword))
          return;
      }
      catch { }
      
      try
      {
        // The per-application key is the shared key with the IIS application path appended, so
        // each web application can carry its own credentials and fall back to the shared ones.
        string VersionKey = @"Software\FenraRa Inc\Shared\Web\" + ApplMDPath;
        string DefaultKey = @"Software\FenraRa Inc\Shared";

        // Each key is tried through WOWRegistryHelper and then through the plain OpenSubKey, the
        // per-application key before the shared key; the first non-null result is used.
        RegistryKey VersionSubKey = DG.Utils.Registry.WOWRegistryHelper.openSubKey(Microsoft.Win32.Registry.LocalMachine, VersionKey);
        if (VersionSubKey == null)
          VersionSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VersionKey);
        if (VersionSubKey == null)
        {
          VersionSubKey = DG.Utils.Registry.WOWRegistryHelper.openSubKey(Microsoft.Win32.Registry.LocalMachine, DefaultKey);
        }
        if (VersionSubKey == null)
        {
          VersionSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DefaultKey);
        }

        if (VersionSubKey != null)
        {
          // Values "1", "2" and "3" hold server, user and password. A missing value makes ToString
          // throw NullReferenceException, which the catch below rewraps as a configuration error.
          sServer = VersionSubKey.GetValue("1").ToString();
          sUserID = VersionSubKey.GetValue("2").ToString();
          sPassword = VersionSubKey.GetValue("3").ToString();

          // SimpleCrypt with type 1 and bEncrypting false decodes, so the stored values are Base64
          // text. The key is the Tools.TOOL constant passed through UnMangle.
          sPassword = WS_Utils.Tools.SimpleCrypt(1, sPassword, WS_Utils.Tools.UnMangle(WS_Utils.Tools.TOOL), false);
          sUserID = WS_Utils.Tools.SimpleCrypt(1, sUserID, WS_Utils.Tools.UnMangle(WS_Utils.Tools.TOOL), false);
          sServer = WS_Utils.Tools.SimpleCrypt(1, sServer, WS_Utils.Tools.UnMangle(WS_Utils.Tools.TOOL), false);
        }
        else
        {
          throw new System.ApplicationException(DG.Environment.Common.ExecutingAppName + "Application registry config key not found.");
        }
      }

      catch (System.Exception e)
      {
        // Wraps every registry-side failure, including the key-not-found exception above, and
        // keeps the original as InnerException.
        throw new System.ApplicationException(DG.Environment.Common.ExecutingAppName + "Application is not properly configured.  Unable to obtain database connection information.", e);
      }
    }

    /// <summary> Closes an open connection</summary>
    public static void CloseConnection()
    {
      // The empty finally changes nothing, so exceptions from closing reach the caller.
      try
      {
        DG.DB.Connection.CloseConnection();
      }
      finally { }
    }

    /// <summary> Set up an account structure complete with the account number, name, id, and type </summary>
    public static void Authorize(AuthInfo auth)
    {
      // Same as the two-argument overload with bCheckLicense false.
      Authorize(auth, false);
    }

    /// <summary> Set up an account structure complete with the account number, name, id, and type </summary>
    public static void Authorize(AuthInfo auth, bool bCheckLicense)
    {
      // Update the internal tracking to the current user name trimmed to remove any whitespace
      DG.Environment.Common.AppUserName = auth.User.Trim();

      // Validate that the credentials have properly been loaded
      if (auth.CompanyID.Length <= 0 || auth.User.Length <= 0)
        throw new System.Exception("Authorization parameters not properly supplied.  Some values are missing.");

      // The version is checked before the password, so an outdated client gets the version error
      // even with correct credentials.
      ValidateVersion(auth.Version);

      // The trimmed user name is passed twice, with auth.Password, to DGProtectedData.TestValue,
      // and a false result means a wrong user or password. AppUserName is set before this test and
      // again after it, so it holds the caller's name even when authentication fails.
      if (auth.User.Length > 0)
      {
        // Test the password with the options on store if supported
        if (!DGProtectedData.Instance.TestValue(DGProtectedData.RequestContext.PublicAPI, auth.User.Trim(), DGProtectedDataValue.enmCategory.xpUser, auth.User.Trim(), auth.Password))
          throw new System.Exception("Not authorized.  Incorrect user or password.");

        // Update the internal tracking to the current user name trimmed to remove any whitespace
        DG.Environment.Common.AppUserName = auth.User.Trim();
      }
      else
        throw new System.Exception("Not authorized.  Web service refused authentication.  Invalid or incomplete information was given.");
    }

    /// <summary>
    /// A no-op sink handed to the license client in CheckLicense, so its log messages are
    /// discarded.
    /// </summary>
    static void LMHLogHandler(String sMsg)
    { }

    /// <summary>Returns if the program is in hosted mode</summary>
    public static bool IsInHostedMode()
    {
      // Answers from the InHostedMode column of the WS_IsInHostedMode procedure. Any exception or
      // empty result counts as not hosted, and the results are closed in the finally on every
      // path.
      DG.DB.Results rs = null;

      try
      {
        // check to see if company in hosted mode
        DG.DB.Command cmd = new DG.DB.Command();
        cmd.SetProcedure("WS_IsInHostedMode");

        if (DG.DB.Connection.ExecuteCommandWithRs(cmd, out rs))
          return rs.NZFieldValueBool("InHostedMode");
      }
      catch (Exception) { }
      finally
      {
        DG.DB.Connection.CloseResults(rs);
      }

      return false;
    }

    public static void CheckLicense(AuthInfo auth)
    {
      // Get the database authentication information
      string UserID, Password, Server;
      // The license client is pointed at the same SQL server and credentials the web service uses.
      GetDBAuthInfo(out UserID, out Password, out Server);

      // Set up the INI settings with database information
      DG.Utils.Net.DGServer.LMH.LogEventHandler LogEvents = new DG.Utils.Net.DGServer.LMH.LogEventHandler(LMHLogHandler);
      DG.Utils.Net.DGServer.LMH license = new DG.Utils.Net.DGServer.LMH(LogEvents);
      // The log handler and server info must be set before LoadKey, which reads the key through
      // that server.
      license.SetClientSqlServerInfo(Server, UserID, Password, "DGI PIP Server");

      // Set the client version - the server will check this
      Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
      // Only Major and Minor of the assembly version are sent; build and revision are ignored.
      license.SetClientVersion(ver.Major, ver.Minor);

      // Load the key - might take some retries
      if (license.LoadKey(true, ""))
      {
        // Loaded, check the license
        if (!IsInHostedMode() && !license.IssueSiteLicense(DG.LM.Features.cpPublicAPI))
          throw new ApplicationException("Access denied.  This feature is not enabled.  Be sure you have a current software license key installed.");
        else // Check against the allowable tokens
        {
          // The partner-token check also runs in hosted mode, where the short-circuit skips
          // IssueSiteLicense. An empty token or empty feature data lets the call through;
          // otherwise the token must appear as a substring of the feature data. With feature data
          // "A1;B2", token "B2" passes, "C3" is denied, and "1" passes because it appears inside
          // "A1".
          String feature = license.GetFeatureData(DG.LM.Features.cpPublicAPI);
          if (auth.PartnerToken != null && auth.PartnerToken != "" && !feature.Contains(auth.PartnerToken) && feature != "")
            throw new ApplicationException("Access denied.  Partner token not authorized.");
        }
      }
      else
        throw new ApplicationException("Unable to load license key for current product version.  Be sure you have a current software license key installed.");
    }

    /// <summary> Uses the part number sent to it and tries to resolve it into a meaningful Item from the ICItems table. If it
    /// can't find in the regular ICItems table, then it checks the converted part numbers table to see if it has been superseded.IF
    /// it can't even find in the convert table, then it just returns the StringCode sent in.</summary>
    public bool IdentifyPart(ref string PartNumber, out int ItemID)
    {
      // Runs WS_SCResolvePartNumber with TechnicianID 0. A returned row with a positive ItemID
      // replaces PartNumber with the returned Item value and gives true. A row without a positive
      // ID clears PartNumber, and with no row PartNumber is left as passed; both cases return
      // false with ItemID 0.
      bool success = false;
      ItemID = 0;

      DG.DB.Command cmd = new DG.DB.Command();
      cmd.SetProcedure("WS_SCResolvePartNumber");
      cmd.AddInt("@TechnicianID", 0);
      cmd.AddString("@PartNumber", PartNumber);
      DG.DB.Results results;

      if (DG.DB.Connection.ExecuteCommandWithRs(cmd, out results))
      {
        ItemID = results.NZFieldValueInt("ItemID");
        if (ItemID > 0)
        {
          PartNumber = results.FieldValueString("Item");
          success = true;
        }
        else
        {
          PartNumber = "";
          success = false;
        }
      }
      DG.DB.Connection.CloseResults(results);
      return success;
    }

    /// <summary> Check for config problems. May make this a public WSDL call. Returns info on any found problems.</summary>
    public static string[] CheckConfig()
    {

      // Collects the first column of each row from WS_ConfigCheck into a string array, which is
      // empty when no rows come back.
      DG.DB.Command cmd = new DG.DB.Command();
      cmd.SetProcedure("WS_ConfigCheck");

      System.Collections.ArrayList problems = new System.Collections.ArrayList();
      DG.DB.Results rs;
      if (DG.DB.Connection.ExecuteCommandWithRs(cmd, out rs))
      {
        while (rs.HasMoreRecords())
        {
          problems.Add(rs.NZFieldValue(0));
          rs.MoveNext();
        }
      }
      DG.DB.Connection.CloseResults(rs);
      return (String[])(problems.ToArray(typeof(String)));
    }

    public bool GetTechBin(WSObjects.WSTypes.eaCodeType TechNumber, out WSObjects.WSTypes.eaCodeType Warehouse, out WSObjects.WSTypes.eaCodeType Bin)
    {
      // The technician is resolved before the outputs are set up, so an unknown technician throws
      // before any procedure call.
      ensureTechnicianID(ref TechNumber);
      Warehouse = new WSObjects.WSTypes.eaCodeType();
      Bin = new WSObjects.WSTypes.eaCodeType();
      // Initialize the values to zero so when the stored procedure fails these values won't be equal null and effect the next techno calls.
      bool success = false;
      Warehouse.ID = 0;
      Bin.ID = 0;

      DG.DB.Command cmd = new DG.DB.Command();
      cmd.SetProcedure("WS_FindTechBin");
      cmd.AddInt("@TechnicianID", TechNumber.ID.Value);
      DG.DB.Results rs;
      // Success needs a positive warehouse ID and a positive bin ID from the same result row;
      // FilleaCode clears either one whose ID is not positive.
      if (DG.DB.Connection.ExecuteCommandWithRs(cmd, out rs))
      {
        FilleaCode(ref Warehouse, rs, "WareHouseID", "Warehouse");
        FilleaCode(ref Bin, rs, "BinID", "Bin");
        if (Warehouse.ID > 0 && Bin.ID > 0)
          success = true;
      }
      DG.DB.Connection.CloseResults(rs);
      return success;
    }

    public bool GetTechBranchWhsBin(WSObjects.WSTypes.eaCodeType TechNumber, WSObjects.WSTypes.eaCodeType Item, out WSObjects.WSTypes.eaCodeType Warehouse, out WSObjects.WSTypes.eaCodeType Bin)
    {
      // Both technician and item must resolve first, because their IDs are the procedure's
      // parameters.
      ensureTechnicianID(ref TechNumber);
      ensureItemID(ref Item);
      Warehouse = new WSObjects.WSTypes.eaCodeType();
      Bin = new WSObjects.WSTypes.eaCodeType();
      // Initialize the values to zero so when the stored procedure fails these values won't be equal null and effect the next techno calls.
      bool success = false;
      Warehouse.ID = 0;
      Bin.ID = 0;

      DG.DB.Command cmd = new DG.DB.Command();
      cmd.SetProcedure("WS_FindTechBranchWarehouseBin");
      cmd.AddInt("@TechnicianID", TechNumber.ID.Value);
      cmd.AddInt("@ItemID", Item.ID.Value);
      DG.DB.Results rs;
      if (DG.DB.Connection.ExecuteCommandWithRs(cmd, out rs))
      {
        FilleaCode(ref Warehouse, rs, "WarehouseID", "Warehouse");
        FilleaCode(ref Bin, rs, "BinID", "Bin");
        // Same success rule as GetTechBin.
        if (Warehouse.ID > 0 && Bin.ID > 0)
          success = true;
      }
      DG.DB.Connection.CloseResults(rs);
      return success;
    }

    /// <summary> Do a item transfer from one tech to another.</summary>
    public void TechToTechItemTransfer(WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.String_ex optSerialNumber, WSObjects.WSTypes.Double_ex Quantity, WSObjects.WSTypes.eaCodeType FromTechnicianNumber, WSObjects.WSTypes.eaCodeType ToTechnicianNumber)
    {
      WS_Utils wsu = new WS_Utils();

      WSObjects.WSTypes.eaCodeType SrcWhs;
      WSObjects.WSTypes.eaCodeType SrcBin;
      // The source is the from-technician's own bin and the destination is the to-technician's. A
      // failed lookup on either side stops the transfer before any stock moves.
      if (!wsu.GetTechBin(FromTechnicianNumber, out SrcWhs, out SrcBin))
        throw new Exception("Can't find Warehouse and Bin for Source Technician.");

      WSObjects.WSTypes.eaCodeType DestWhs;
      WSObjects.WSTypes.eaCodeType DestBin;
      if (!wsu.GetTechBin(ToTechnicianNumber, out DestWhs, out DestBin))
        throw new Exception("Can't find Warehouse and Bin for Destination Technician.");

      // TransferItem resolves every eaCodeType again, but these already carry valid positive IDs,
      // so ensureID accepts them without further lookups.
      TransferItem(Item, optSerialNumber, Quantity, SrcWhs, SrcBin, DestWhs, DestBin, (WSObjects.WSTypes.String_ex)"Web Service Tech to Tech Part Transfer.");
    }

    /// <summary> Do a item transfer from warehouse to tech.</summary>
    public void WhsToTechItemTransfer(WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.String_ex optSerialNumber, WSObjects.WSTypes.Double_ex Quantity, WSObjects.WSTypes.eaCodeType ToTechnicianNumber)
    {
      // The item is resolved first because GetTechBranchWhsBin needs its ID. Both lookups use the
      // receiving technician: the source comes from WS_FindTechBranchWarehouseBin and the
      // destination from the technician's own bin.
      ensureItemID(ref Item);

      WS_Utils wsu = new WS_Utils();

      WSObjects.WSTypes.eaCodeType SrcWhs;
      WSObjects.WSTypes.eaCodeType SrcBin;
      if (!wsu.GetTechBranchWhsBin(ToTechnicianNumber, Item, out SrcWhs, out SrcBin))
        throw new Exception("Can't find Source Warehouse and Bin.  This comes from the item's default bin in the default warehouse for the technician's branch.");

      WSObjects.WSTypes.eaCodeType DestWhs;
      WSObjects.WSTypes.eaCodeType DestBin;
      if (!wsu.GetTechBin(ToTechnicianNumber, out DestWhs, out DestBin))
        throw new Exception("Can't find Warehouse and Bin for Destination Technician.");

      wsu.TransferItem(Item, optSerialNumber, Quantity, SrcWhs, SrcBin, DestWhs, DestBin, (WSObjects.WSTypes.String_ex)"Web Service Warehouse to Tech Transfer.");
    }

    /// <summary> Do a item transfer from one tech to another.</summary>
    public void TransferItem(WSObjects.WSTypes.eaCodeType Item, WSObjects.WSTypes.String_ex optSerialNumber, WSObjects.WSTypes.Double_ex Quantity, WSObjects.WSTypes.eaCodeType SrcWhs, WSObjects.WSTypes.eaCodeType SrcBin, WSObjects.WSTypes.eaCodeType DestWhs, WSObjects.WSTypes.eaCodeType DestBin, WSObjects.WSTypes.String_ex Description)
    {
      // Every lookup runs before the command is built, because the parameters read the resolved
      // IDs. Description and Quantity must be Valid, while the serial number is passed on
      // unchecked.
      ensureItemID(ref Item);
      ensureWarehouseID(ref SrcWhs);
      ensureWarehouseID(ref DestWhs);
      ensureBinID(ref SrcBin);
      ensureBinID(ref DestBin);
      ensureString("Description", Description);
      ensureDouble("Quantity", Quantity);

      DG.DB.Command cmd = new DG.DB.Command();
      cmd.SetProcedure("WS_ICTransfer");
      cmd.AddInt("@ItemID", Item.ID);
      cmd.AddString("@SerialNumber", optSerialNumber);
      cmd.AddDouble("@Quantity", Quantity);
      cmd.AddInt("@SrcWarehouseID", SrcWhs.ID);
      cmd.AddInt("@SrcBinID", SrcBin.ID);
      cmd.AddInt("@DestWarehouseID", DestWhs.ID);
      cmd.AddInt("@DestBinID", DestBin.ID);
      cmd.AddString("@Description", Description);
      // The transfer is always recorded under the user ID "admin", not the authenticated caller.
      cmd.AddString("@UserID", "admin");
      DG.DB.Connection.ExecuteCommand(cmd);
    }
    #endregion

    #region "Rights Checking"

    /// <summary> Check and see if this user is supposed to be able to access
    /// thus data.  If they don't and then trow an exception. Otherwise
    /// everything continues on.</summary>
    public static void CheckRights(string sSecuredObjectID, CO_RIGHTS_ENUM nRightsFlag, AuthInfo auth)
    {
      // Passes when the user's rights share any bit with nRightsFlag, so a combined flag needs
      // only one of its rights. Rights 5 (select and delete) against rInsert (2) give 5 & 2 = 0
      // and fail. Rights 4 against rInsert | rUpdate (6) give 4 and pass.
      if ((GetRights(auth.User, auth.CompanyID, sSecuredObjectID) & Convert.ToInt32(nRightsFlag)) == 0)
      {
        // Lists the requested rights in the order delete, create, edit, view, then trims the
        // trailing ", "; a flag of 10 (8 | 2) yields "delete, create".
        string temp = "";
        if ((Convert.ToInt32(nRightsFlag) & Convert.ToInt32(CO_RIGHTS_ENUM.rDelete)) > 0)
          temp += "delete, ";
        if ((Convert.ToInt32(nRightsFlag) & Convert.ToInt32(CO_RIGHTS_ENUM.rInsert)) > 0)
          temp += "create, ";
        if ((Convert.ToInt32(nRightsFlag) & Convert.ToInt32(CO_RIGHTS_ENUM.rUpdate)) > 0)
          temp += "edit, ";
        if ((Convert.ToInt32(nRightsFlag) & Convert.ToInt32(CO_RIGHTS_ENUM.rSelect)) > 0)
          temp += "view, ";

        temp = temp.Substring(0, temp.Length - 2);

        // Reads the secured object's description for the message, quoting the ID with
        // Basic.SQLQuotedString.
        string description = Connection.GetSingleDBValueString("SELECT Description FROM CoSecuredObjects WHERE SecuredObjectID = " + Basic.SQLQuotedString(sSecuredObjectID));
        throw new System.Exception("Insufficient rights for requested action.  (note: you need " + temp + " rights to " + description + " to perform the requested action.)");
      }
    }

    private static int GetRights(string sUserID, string sCompanyID, string sSecuredObjectID)
    {
      DG.DB.Command cmd = new DG.DB.Command();
      cmd.SetProcedure("Co_GetRights");
      cmd.AddString("@vs_UserID", sUserID);
      cmd.AddString("@vs_CompanyID", sCompanyID);
      cmd.AddString("@vs_SecuredObjectID", sSecuredObjectID);
      cmd.AddInt("@ri_Rights", 0, DG.DB.Command.ParameterDirection.cpOutput);

      Connection.ExecuteCommand(cmd);

      return cmd.ParameterInt("@ri_Rights");
    }

    #endregion

    #region "Locking"

    /// <summary>
    /// Checks whether the record is checked out under a lease that has not yet expired, for the
    /// module, record ID and company in oLockInfo.
    /// </summary>
    public void CheckLock(ref LockInfo oLockInfo)
    {
      DG.DB.SQLString ss = new SQLString();
      // The LEFT JOIN with ISNULL keeps a lock visible even when the lease's user ID has no
      // CoUsers row; the raw ID is shown instead.
      ss.Append("SELECT ISNULL(u.UserName, l.UserID) [UserName], c.CreateDate ");
      ss.Append("FROM CoSystem..CoCheckOuts c INNER JOIN CoSystem..LMLS l ON c.LeaseID = l.LeaseID ");
      ss.Append("LEFT JOIN CoUsers u ON l.UserID = u.UserID ");
      ss.Append("WHERE l.ExpireTime >= GetDate() ");
      ss.Append("AND Module = [@Module] AND RecordID = [@RecordID] AND l.CompanyID = [@CompanyID] ");

      ss.addInt("@Module", oLockInfo.Module);
      ss.addInt("@RecordID", oLockInfo.RecordID);
      ss.addString("@CompanyID", oLockInfo.CompanyID);

      DG.DB.Results rs;
      // Only the first row is read, and UpdateLockMessage runs after UserName and CheckOutDate
      // have been filled in.
      if (DG.DB.Connection.ExecuteSQLStringWithRs(ss, out rs))
      {
        oLockInfo.UserName = rs.FieldValueString("UserName");
        oLockInfo.CheckOutDate = rs.FieldValueDateTime("CreateDate");
        oLockInfo.iLocked = 1;
        oLockInfo.UpdateLockMessage();
      }
      else
        oLockInfo.iLocked = 0;
      DG.DB.Connection.CloseResults(rs);
    }

    #endregion

    #region "Misc."

    public static Int64 GetCounter(string sTable, string sColumn)
    {
      DG.DB.Command cmd = new DG.DB.Command();
      cmd.SetProcedure("Co_GetCounter");
      cmd.AddString("@vs_TableName", sTable);
      cmd.AddString("@vs_ColumnName", sColumn);
      cmd.AddInt("@ri_Counter", 0, DG.DB.Command.ParameterDirection.cpOutput);

      Connection.ExecuteCommand(cmd);

      return cmd.ParameterInt("@ri_Counter");
    }

	/// <summary>Returns the CompanyID for the given DBName value</summary>
	public static String GetCompanyIDByDBName(String DBName)
	{
		String CompanyID = String.Empty;

		if (DBName == null)
			throw new Exception("Database name not specified.");

		string dbName;
		string sUserID, sPassword, sServer;

		GetDBAuthInfo(out sUserID, out sPassword, out sServer);

		dbName = "CoSystem";

		// Opens the shared connection on CoSystem, which holds the CoCompanies map. The finally
		// below closes it on success and failure, so callers must open a connection again
		// afterwards.
		Connection.OpenConnection(sServer, dbName, sUserID, sPassword, "DGIWebServices_PublicAPI");
		SQLString ss = new SQLString();
		ss.Append("SELECT CompanyID FROM CoCompanies WHERE DBName=[@DBName]");
		ss.addString("@DBName", DBName);

		try
		{
			CompanyID = Connection.GetSingleDBValueString(ss.getSQLString());
		}
		catch
		{
			throw new Exception("Cannot retrieve company name for the db name: " + DBName);
		}
		finally
		{
			Connection.CloseConnection();
		}

		return CompanyID;
	}

	/// <summary>Returns dbo.FormatVersion(ServerVersion) value from the CoSystem..Config table</summary>
	public static String GetServerVersion()
	{
		try
		{
			// The finally closes the shared connection even after a successful read, so any
			// connection the caller had open is gone afterwards.
			return DG.DB.Utils.Core.GetCoSystemRegValueString("ServerVersion");
		}
		finally
		{
			Connection.CloseConnection();
		}
	}

		#endregion


    /// <summary>
    /// Turns the registry credential values into plain text for GetDBAuthInfo: UnMangle produces
    /// the key from TOOL, and SimpleCrypt applies it.
    /// </summary>
    internal class Tools
    {
      public const string EXECPWDKY = "executivepwd";
      public const string RDPWDKY = "readonlypwd";
      public const string TOOL = "ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ.";
      public const string COEXECUSER = "coexecutive";

      public const int CurrentEncType = 1;

      /// <summary>
      /// A '.' is copied unchanged. At even zero-based indexes the high bit is masked off; at odd
      /// ones the code is shifted right one bit and masked to seven bits. A character with code 200
      /// becomes 200 &amp; 127 = 72 at index 0, and (200 &gt;&gt; 1) &amp; 127 = 100 at index 1.
      /// </summary>
      public static string UnMangle(string sMangled)
      {
        int Count = sMangled.Length;

        char[] InChars = sMangled.ToCharArray();
        char[] OutChars = new char[Count];

        for (int x = 0; x < Count; x++)
        {
          if (InChars[x] != '.')
          {
            if (((x + 1) % 2) == 1) // Odd
              OutChars[x] = (char)(InChars[x] & 0x7f); // Mask the high bit for an odd char position 
            else
              OutChars[x] = (char)((InChars[x] >> 1) & 0x7f); // Right shifting for an even char position 

          }
          else
            OutChars[x] = InChars[x];
        }
        return new string(OutChars);
      }
      /// <summary>
      /// XORs each byte with the cycling key byte, a running chain value and a position term. The
      /// position term is round((i+1)/3) % 255, giving 0, 1, 1, 1, 2, 2, 2 for i = 0 to 6. The
      /// chain always holds the previous plain byte, so decoding mirrors encoding.
      /// </summary>
      public static string SimpleCrypt(int iEncType, string sTextValue, string sKeyValue, bool bEncrypting)
      {
        int ii;
        float iPos;
        short tt, ky, xc, j, kyl, iNum;

        byte[] KeyChars = System.Text.Encoding.ASCII.GetBytes(sKeyValue);
        byte[] InChars = null;
        // OutChars is sized from the input text length. When decoding Base64 there are fewer
        // decoded bytes, and the trailing zero bytes left over are stripped by the NUL removal
        // below.
        byte[] OutChars = new byte[sTextValue.Length];

        // A nonzero iEncType means the encrypted form is Base64: decoded from Base64 on input when
        // decrypting, and encoded to Base64 on output when encrypting.
        if ((iEncType != 0) && (!bEncrypting))
          InChars = Convert.FromBase64String(sTextValue);
        else
          InChars = System.Text.Encoding.ASCII.GetBytes(sTextValue);
        // The chain value starts at 42 for the first byte.
        xc = 42;
        j = 0;
        kyl = (short)sKeyValue.Length;
        for (ii = 0; ii < InChars.Length; ii++)
        {
          tt = InChars[ii];
          // j cycles from 0 to kyl - 1; kyl counts characters, which equals the key's ASCII byte
          // count.
          ky = KeyChars[j];
          iPos = (float)(ii + 1);
          iNum = (short)(tt ^ ky ^ xc ^ (short)(Math.Round(iPos / 3) % 255));
          OutChars[ii] = (byte)iNum;
          // Encrypting feeds the input byte into the chain and decrypting feeds the output byte,
          // so both directions chain on the plain byte.
          if (bEncrypting)
            xc = tt;
          else
            xc = iNum;
          j++;
          if (j == kyl)
            j = 0;
        }
        string Result = "";
        if ((iEncType != 0) && (bEncrypting))
          Result = Convert.ToBase64String(OutChars);
        else
        {
          Result = System.Text.Encoding.ASCII.GetString(OutChars);
          // Removes NUL characters, including the padding bytes left over when decoding Base64
          // input.
          Result = Result.Replace("\0", "");
        }
        return Result;
      }
    }
  }
}
