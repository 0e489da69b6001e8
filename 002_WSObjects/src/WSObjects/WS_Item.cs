/*
 * Reads and writes inventory items, their vendor links, stock levels, prices, out costs and
 * physical inventory counts, using SQL text, stored procedures and statement builders run through
 * DG.DB.Connection. Read methods build a query, bind named parameters, walk the returned rows and
 * copy columns into the data objects they return. Item creation runs from addSupplyOrPart and
 * addItem into addItem2, which inserts the row and then hands off to saveItem for the remaining
 * fields, notes, tracking link and custom properties. Code strings from callers are resolved to
 * IDs through WS_Utils before use, and most methods rethrow failures with their own name prefixed
 * to the message.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WSObjects {
  
	/// <summary>
	/// The class declares no fields, so each call works only from its arguments and the database.
	/// One instance can serve any number of calls in any order, and methods share no state beyond
	/// the open connection and its transactions.
	/// </summary>
	public class WS_Item
	{
		#region Public Interface

    public WS_Item() 
		{
		}
    #region Private Methods
    /// <summary>
    /// Shared projection for the single-item lookups (getItem, getItemByModel,
    /// getItemByMakeModelOEMVendorNum); callers append their own WHERE clause. TOP 1 limits them to
    /// one row. Units and categories are INNER JOINed, so an item without a unit of measure or a
    /// category is not found by these lookups, while make, model, sales, equipment, service and
    /// inventory codes are LEFT JOINed and may come back empty.
    /// </summary>
    private string getItemSelectStatement()
    {
      // ItemType ORs three bits: 1 when an inventory code is set, 2 for an expense code, 4 for a
      // sales code. For example, an item with both InventoryCodeID and SalesCodeID yields 1|4 = 5.
      // ItemTypeDescription instead picks one label by precedence (Inventory, then Expense, then
      // Sales, else Undefined), so the same item is described as 'Inventory'.
      return "SELECT TOP 1"
        + "it.ItemID, it.Item,it.Description,it.Cost,it.BarCode,it.Serialized,it.WebEnabled,it.UMID,um.TextID [UnitOfMeasure],it.CategoryID,"
        + " ct.Category,it.Yield, it.SalesCodeID, ics.SalesCode, it.Weight, it.WeightUMID, umw.TextID [WeightUnitofMeasure], it.ModelID, "
        + "m.Model, m.MakeID, mk.Make, it.TaxFlag, it.OnHandQty, it.Ordered,it.Allocated, it.EnableDefaultPrice, it.DefaultPrice, "
        + "it.Active, it.Remarks, it.StandardQty, it.DefectiveQty, it.UnavailableQty, it.ExpenseCodeID, (CASE WHEN it.InventoryCodeID "
        + "IS NOT NULL THEN 1 ELSE 0 END | CASE WHEN it.ExpenseCodeID IS NOT NULL THEN 2 ELSE 0 END | CASE WHEN it.SalesCodeID IS NOT "
        + "NULL THEN 4 ELSE 0 END)  [ItemType], (CASE WHEN it.InventoryCodeID IS NOT NULL THEN 'Inventory' ELSE (CASE WHEN it.ExpenseCodeID "
        + "IS NOT NULL THEN 'Expense' ELSE (CASE WHEN it.SalesCodeID IS NOT NULL THEN 'Sales' ELSE 'Undefined' END) END) END)  [ItemTypeDescription],"
        + " sc.Category [ServiceCodeCategory], it.EquipmentCodeID, ec.EquipmentCode, it.ServiceCodeID, sc.ServiceCode, it.InventoryCodeID, ic.InventoryCode,"
        + "it.OEMNumber,it.IsOEMCompatibleItem,it.IsReturnable,it.PrefMfgNumber "
        + "FROM ICItems it INNER JOIN ICUnits um ON it.UMID = um.ID "
        + "INNER JOIN ICCategories ct ON it.CategoryID = ct.CategoryID "
        + "LEFT JOIN ICSalesCodes ics on it.SalesCodeID = ics.SalesCodeID LEFT JOIN ICUnits umw ON it.WeightUMID = umw.ID "
        + "LEFT JOIN ICModels m ON it.ModelID = m.ModelID LEFT JOIN ICMakes mk ON m.MakeID = mk.MakeID "
        + "LEFT JOIN ICEquipmentCodes ec ON it.EquipmentCodeID = ec.EquipmentCodeID LEFT JOIN ICServiceCodes sc ON it.ServiceCodeID = sc.ServiceCodeID "
        + "LEFT JOIN ICInventoryCodes ic ON it.InventoryCodeID = ic.InventoryCodeID";
    }

    /// <summary>
    /// Copies the current row of a result from getItemSelectStatement into a new ItemData. It
    /// relies on that query's column aliases (UnitOfMeasure, WeightUnitofMeasure, ItemType,
    /// ServiceCodeCategory and so on), so any column renamed there must be renamed here as well.
    /// The caller must already be positioned on a row; this method doesn't advance the result.
    /// </summary>
    private ItemData fillItemData( DG.DB.Results rs )
    {
      ItemData dt = new ItemData();

      // Each FilleaCode call fills both halves of a code pair, reading the ID from the first
      // column and the code text from the second.
      WS_Utils.FilleaCode( ref dt.Item, rs, "ItemID", "Item" );
      dt.Description = rs.NZFieldValueString( "Description" );
      // Cost is read as a currency value and converted to decimal by way of double.
      dt.Cost = System.Convert.ToDecimal((double)rs.NZFieldValueCurrency("Cost"));
      dt.BarCode = rs.NZFieldValueString( "BarCode" );
      dt.Serialized = rs.FieldValueBool( "Serialized" );
      dt.WebEnabled = rs.FieldValueBool( "WebEnabled" );
      WS_Utils.FilleaCode( ref dt.UnitOfMeasure, rs, "UMID", "UnitOfMeasure" );
      dt.Yield = rs.NZFieldValueInt( "Yield" );
      dt.Weight = (decimal)rs.FieldValue("Weight");
      WS_Utils.FilleaCode( ref dt.WeightUnitOfMeasure, rs, "WeightUMID", "WeightUnitOfMeasure" );
      WS_Utils.FilleaCode( ref dt.Make, rs, "MakeID", "Make" );
      WS_Utils.FilleaCode( ref dt.Model, rs, "ModelID", "Model" );
      dt.TaxFlag = rs.FieldValueInt( "TaxFlag" );
      // Quantity columns go through Convert.ToDecimal, which accepts any numeric value the reader
      // hands back.
      dt.OnHandQty = System.Convert.ToDecimal(rs.NZFieldValue("OnHandQty"));
      dt.Ordered = System.Convert.ToDecimal(rs.NZFieldValue("Ordered"));
      dt.Allocated = System.Convert.ToDecimal(rs.NZFieldValue("Allocated"));
      dt.Active = rs.FieldValueBool( "Active" );
      dt.Remarks = rs.NZFieldValueString( "Remarks" );
      dt.StandardQty= System.Convert.ToDecimal(rs.NZFieldValue( "StandardQty" ));
      dt.DefectiveQty = System.Convert.ToDecimal(rs.NZFieldValue( "DefectiveQty" ));
      dt.UnavailableQty = System.Convert.ToDecimal(rs.NZFieldValue( "UnavailableQty" ));
      dt.ItemType = rs.NZFieldValueInt("ItemType");
      dt.ItemTypeDescription = rs.NZFieldValueString("ItemTypeDescription");
      dt.OEMNumber = rs.NZFieldValueString("OEMNumber");
      dt.OEMCompatible = rs.FieldValueBool("IsOEMCompatibleItem");
      dt.PrefMfgNumber = rs.FieldValueString("PrefMfgNumber");
      dt.Returnable = rs.FieldValueBool("IsReturnable");
      dt.ServiceCodeCategory = rs.NZFieldValueString("ServiceCodeCategory");

      WS_Utils.FilleaCode( ref dt.CategoryCode, rs, "CategoryID", "Category" );
      WS_Utils.FilleaCode( ref dt.EquipmentCode, rs, "EquipmentCodeID", "EquipmentCode" );
      WS_Utils.FilleaCode( ref dt.InventoryCode, rs, "InventoryCodeID", "InventoryCode" );
      WS_Utils.FilleaCode( ref dt.SalesCode, rs, "SalesCodeID", "SalesCode" );
      WS_Utils.FilleaCode( ref dt.ServiceCode, rs, "ServiceCodeID", "ServiceCode" );

      // Tracking configuration takes two extra queries per item: first the config ID linked to
      // this item in tracking group 1, then that config's name. Group 1 is the same group that
      // UpdateTrackingConfigLink writes from saveItem, so a link saved there is read back here.
      // The second query uses whatever ID the first one produced.
      dt.TrackingConfig.ID.Value = DG.DB.Connection.GetSingleDBValueNZInt( "ShTrackingConfigID", "ShTrackingConfigLinks",
                                                                          "ShTrackingGroupID = 1 AND LinkID = " + dt.Item.ID.Value.ToString() );
      dt.TrackingConfig.Code.Value = DG.DB.Connection.GetSingleDBValueNZString( "TrackingConfigName", "ShTrackingConfigs",
                                                                               "ShTrackingConfigID = " + dt.TrackingConfig.ID.Value.ToString() );
      return dt;
    }

    public bool AddItemCustomProperties()
    {
      CustomProperty cp = new CustomProperty();


      return true;
    }
    #endregion
    
    /// <summary>
    /// Convenience wrapper around addItem that takes codes as plain strings. Each string is placed
    /// in a code object with 0 as the ID argument; addItem2 then resolves the ones it treats as
    /// valid to real IDs. Model and equipment code are passed as newly constructed, unfilled code
    /// objects.
    /// </summary>
    public ItemData addSupplyOrPart(string Item, string Description, decimal Cost, WSTypes.eaCodeType UnitOfMeasure,
                                   string sInventoryCode, string sCategory, string sSalesCode, string sServiceCode,
                                   AuthInfo auth )
    {
      WSTypes.eaCodeType EquipmentCode = new WSTypes.eaCodeType();
      WSTypes.eaCodeType InventoryCode = new WSTypes.eaCodeType();
      WSTypes.eaCodeType Category = new WSTypes.eaCodeType();
      WSTypes.eaCodeType SalesCode = new WSTypes.eaCodeType();
      WSTypes.eaCodeType ServiceCode = new WSTypes.eaCodeType();
      WSTypes.eaCodeType Model = new WSTypes.eaCodeType();
      WS_Utils.FilleaCode(ref InventoryCode, 0, sInventoryCode);
      WS_Utils.FilleaCode(ref Category, 0, sCategory);
      WS_Utils.FilleaCode(ref SalesCode, 0, sSalesCode);
      WS_Utils.FilleaCode(ref ServiceCode, 0, sServiceCode);

      return this.addItem(Item, Description, Model, Cost, UnitOfMeasure, InventoryCode, Category,
                            SalesCode, ServiceCode, EquipmentCode, auth);
    }

    /// <summary>
    /// Inserts an item–vendor link through WS_ICItemVendorAdd. The item and vendor are only
    /// resolved when their IDs are not already valid, so a caller that already holds IDs avoids the
    /// lookups. Optional fields that are not valid are sent as an empty string or zero rather than
    /// omitted.
    /// </summary>
    public ItemVendorData addItemVendor( ItemVendorData itemVendor, AuthInfo auth )
    {
      try
      {
        if ( !itemVendor.Item.ID.Valid )
        {
          WS_Utils.ensureItemID( ref itemVendor.Item );
        }
        if ( !itemVendor.Vendor.ID.Valid )
        {
          WS_Utils.ensureVendorID( ref itemVendor.Vendor );
        }
        DG.DB.Command ItemVendoradd = new DG.DB.Command();
        ItemVendoradd.SetProcedure( "WS_ICItemVendorAdd" );
        ItemVendoradd.AddInt( "@ItemID", itemVendor.Item.ID.Value );
        ItemVendoradd.AddInt( "@VendorID", itemVendor.Vendor.ID.Value );
        // Invalid optional values fall back to "" for text fields and 0 for numeric fields
        // (conversion factor, minimum order, lead time, cost).
        ItemVendoradd.AddString( "@MfgNumber", itemVendor.VendorMfgNumber.Valid ? itemVendor.VendorMfgNumber.Value.ToString() : "" );
        ItemVendoradd.AddString( "@PurchaseUM", itemVendor.PurchaseUM.Valid ? itemVendor.PurchaseUM.Value.ToString() : "" );
        ItemVendoradd.AddDecimal( "@ConvFactor", itemVendor.ConvFactor.Valid ? itemVendor.ConvFactor.Value : 0.00m );
        ItemVendoradd.AddDecimal( "@MinOrder", itemVendor.MinOrder.Valid ? itemVendor.MinOrder.Value : 0.00m );
        ItemVendoradd.AddInt( "@LeadTime", itemVendor.LeadTime.Valid ? itemVendor.LeadTime.Value : 0 );
        ItemVendoradd.AddDecimal( "@Cost", itemVendor.Cost.Valid ? itemVendor.Cost.Value : 0.00m );
        DG.DB.Connection.ExecuteCommand( ItemVendoradd );
      }
      catch ( System.Exception ex )
      {
        // The message is prefixed with the method name, so a failed lookup or insert reaches the
        // caller as "WS_Item.addItemVendor, " followed by the inner message.
        throw new System.Exception( "WS_Item.addItemVendor, " + ex.Message );
      }

      return itemVendor;
    }

    /// <summary>
    /// Builds an ItemData from separate arguments and delegates to addItem2 with addRemarksAsNote
    /// set to false, so no note record is created for items added this way. The item number,
    /// description and cost are marked valid here; the code objects are passed through exactly as
    /// the caller built them.
    /// </summary>
    public ItemData addItem( string Item, string Description, WSTypes.eaCodeType Model, decimal Cost, WSTypes.eaCodeType UnitOfMeasure,
                           WSTypes.eaCodeType InventoryCode, WSTypes.eaCodeType Category, WSTypes.eaCodeType SalesCode,
                           WSTypes.eaCodeType ServiceCode, WSTypes.eaCodeType EquipmentCode, AuthInfo auth )
		{

			try
			{
        // A null or empty item number is rejected before any database work.
        if (string.IsNullOrEmpty(Item))
          {
            throw new System.Exception("WS_Item.addItem: Missing Parameter 'Item'.");
          }

        ItemData item = new ItemData();
        
				item.Item = new WSTypes.eaCodeType();
				item.Item.Code = new WSTypes.String_ex();
				item.Item.Code.Value = Item;
				item.Item.Code.Valid = true;

				item.Description = new WSTypes.String_ex();
				item.Description.Value = Description;
				item.Description.Valid = true;

				item.Cost= new WSTypes.Decimal_ex();
				item.Cost.Value = Cost;
				item.Cost.Valid = true;
				item.Model = Model;
				item.UnitOfMeasure = UnitOfMeasure;
				item.InventoryCode = InventoryCode;
				item.CategoryCode = Category;
				item.SalesCode = SalesCode;
				item.ServiceCode = ServiceCode;
				item.EquipmentCode = EquipmentCode;
				return this.addItem2(item, auth, false);

			}
			catch ( System.Exception ex )
			{
				// Errors from addItem2 already carry its "WS_Item.addItem, " prefix, so an
				// existing item surfaces as "WS_Item.addItem, WS_Item.addItem, Item already
				// exists. ..." once this catch wraps it a second time.
				throw new System.Exception( "WS_Item.addItem, " + ex.Message );
			}
		}

    /// <summary>
    /// Inserts a new item and then applies its remaining fields through saveItem. Order matters:
    /// optional codes are resolved first, then the item number is checked for duplicates, then
    /// WS_ICItemAdd_Ext creates the row and returns its ID. That ID is required before saveItem can
    /// run its UPDATE against the new row.
    /// </summary>
    public ItemData addItem2(ItemData item, AuthInfo auth, bool addRemarksAsNote)
    {

      try
      {
        // We need the item number we're adding because it's possible that one already exists.
        if (item.Item.Code.Valid == true)
        {
          int itemCheck = item.Item.ID;
        }
        else
        {
          throw new System.Exception("WS_Item.addItem: Missing valid Item");
        }

        // If filled in, validate the input values, otherwise use the default/empty values.
        if (item.InventoryCode.Valid)
          WS_Utils.ensureInventoryID(ref item.InventoryCode);
          
        // Sales, service, equipment and model codes are resolved only when the caller marked them
        // valid; otherwise they are left as they are and later sent as IDNull.
        if ( item.CategoryCode.Valid )
          WS_Utils.ensureCategoryID(ref item.CategoryCode);

        if ( item.SalesCode.Valid )
          WS_Utils.ensureSalesCodeID(ref item.SalesCode);

        if ( item.ServiceCode.Valid )
          WS_Utils.ensureServiceCodeID(ref item.ServiceCode);

        // The unit of measure is always resolved, with no validity check, so every new item needs
        // one that WS_Utils can find.
        WS_Utils.ensureUnitID(ref item.UnitOfMeasure);

        if ( item.EquipmentCode.Valid )
          WS_Utils.ensureEquipmentCodeID(ref item.EquipmentCode);

        if ( item.Model.Valid )
          WS_Utils.ensureModelID(ref item.Model);

        // The duplicate check runs in reverse: success from ensureItemID means the item number
        // already exists, while an exception is taken to mean it is new. The exception is
        // therefore swallowed on purpose, and only a successful lookup leads to the "already
        // exists" error.
        var existingItem = false;
        try
        {
          WS_Utils.ensureItemID(ref item.Item);
          existingItem = true;
        }
        catch (System.Exception ex)
        {
          
        }
        if (existingItem)
        {
          throw new System.Exception("Item already exists. Item Number (" + item.Item.Code.Value.ToString() + ") may not be added.");
        }

        DG.DB.Command itemAdd = new DG.DB.Command();
        itemAdd.SetProcedure("WS_ICItemAdd_Ext");
        // @ItemID is an output parameter, which is how the stored procedure hands the new key
        // back.
        itemAdd.AddInt("@ItemID", 0, DG.DB.Command.ParameterDirection.Output);
        itemAdd.AddString("@Item", item.Item.Code.Value.ToString()); // Item number
        itemAdd.AddString("@Description", item.Description.Valid ? item.Description.Value.ToString() : ""); // Description
        // The inventory code and category IDs are passed as they stand, while the four optional
        // codes after them fall back to DG.DB.Utils.Basic.IDNull through AddZNInt when they are
        // absent.
        itemAdd.AddInt("@InventoryCodeID", item.InventoryCode.ID.Value); // Inventory code
        itemAdd.AddInt("@CategoryID", item.CategoryCode.ID.Value); // Category code
        itemAdd.AddZNInt("@SalesCodeID", item.SalesCode.ID.Valid ? item.SalesCode.ID.Value : DG.DB.Utils.Basic.IDNull); // Sales code
        itemAdd.AddZNInt("@ServiceCodeID", item.ServiceCode.ID.Valid ? item.ServiceCode.ID.Value : DG.DB.Utils.Basic.IDNull); // Service code
        itemAdd.AddZNInt("@EquipmentCodeID", item.EquipmentCode.Valid ? item.EquipmentCode.ID.Value : DG.DB.Utils.Basic.IDNull); // Equipment code
        itemAdd.AddZNInt("@ModelID", item.Model.Valid ? item.Model.ID.Value : DG.DB.Utils.Basic.IDNull); // Model
        itemAdd.AddDecimal("@Cost", item.Cost.Valid ? item.Cost.Value : 0.00m); // Cost
        itemAdd.AddInt("@UMID", item.UnitOfMeasure.ID.Value); // UM
        itemAdd.AddString("@UserID", auth.User); // user
        itemAdd.AddBool("@Serialized", item.Serialized.Valid ? item.Serialized.Value : false); // Serialized

        DG.DB.Connection.ExecuteCommand(itemAdd);
        // The new key is copied into the item and marked valid, so saveItem and the caller both
        // see the ID of the inserted row.
        item.Item.ID.Value = itemAdd.ParameterInt("@ItemID");
        item.Item.ID.Valid = true;

        // saveItem re-applies every valid field, including the ones the insert already set, and
        // also writes fields the procedure does not take (bar code, weight, remarks, OEM data,
        // tracking link and custom properties).
        saveItem(item, auth, addRemarksAsNote);

        return item;
      }
      catch (System.Exception ex)
      {
        throw new System.Exception("WS_Item.addItem, " + ex.Message);
      }
    }

    /// <summary>
    /// Returns the items changed since a previous call, forming an incremental sync. lastTimeStamp
    /// is expected to be the TimeStamp returned by an earlier call, and each response carries a new
    /// stamp for the next one.
    /// </summary>
    public ItemListData getItemList( string lastTimeStamp )
    {
      ItemListData dt = new ItemListData();
      // The current time is captured before the query runs and becomes the returned stamp. The
      // next call's window therefore starts where this window ended.
      System.DateTime curtime = System.DateTime.Now;
      System.DateTime lasttime = WS_Utils.TimeFromStamp(lastTimeStamp);

      DG.DB.SQLString sql = new DG.DB.SQLString();
      sql.Append( "SELECT ItemID, Item, Active FROM ICItems " );
      sql.Append( " WHERE " );
      // BETWEEN includes both ends. A row whose LastUpdate equals curtime exactly is returned now
      // and again by the next call, whose window starts at that same instant.
      sql.Append("LastUpdate BETWEEN [@StarTime] AND [@EndTime] ");
      sql.addDateTime("@StarTime", lasttime);
      sql.addDateTime("@EndTime", curtime);

      DG.DB.Results rs;
      if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
      {
        while ( rs.HasMoreRecords() )
        {
          ItemListDetail idt = new ItemListDetail( );
          PopulateListDetail( ref idt, rs );
          dt.addDetail( idt );
          rs.MoveNext();
        }
      }
      // CloseResults runs whether or not the query returned rows, because rs is always assigned
      // through the out parameter.
      DG.DB.Connection.CloseResults(rs);
      dt.TimeStamp = WS_Utils.StampFromTime(curtime);
      return dt;
    }

    /// <summary>
    /// Lists the active items linked as related items to the given item number. Make and model come
    /// back as empty strings when the related item has no model. The item is matched by its code
    /// through a subquery, so an unknown number simply returns an empty array.
    /// </summary>
    public RelatedItemListDetail[] getRelatedItemsList(string Item)
    {
      List<RelatedItemListDetail> lstRelatedItems = new List<RelatedItemListDetail>();

      // Related items formatted inline in a SQL Query string
      string sqlRelatedItemsQueryString =
        @"
SELECT iRel.Item, iRel.Description, Yield = CASE WHEN (ri.Yield > 0) THEN ri.Yield ELSE iRel.Yield END,
ISNULL(mo.Model, '') Model, ISNULL(ma.Make, '') Make
FROM ICItems iRel
INNER JOIN ICItemRelatedItems ri ON ri.RelatedItemID = iRel.ItemID
LEFT JOIN ICModels mo ON iRel.ModelID = mo.ModelID
LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID
WHERE iRel.Active = 1 
AND ri.ItemID = (Select ItemID from ICItems where item = [@Item])";

      try
      {
        // The item number is bound as a named parameter instead of being concatenated into the SQL
        // text.
        DG.DB.SQLString sql = new DG.DB.SQLString(sqlRelatedItemsQueryString);
        sql.addString("@Item", Item);

        DG.DB.Results rs;
        if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
        {
          while (rs.HasMoreRecords())
          {
            RelatedItemListDetail idt = new RelatedItemListDetail();
            // Name and Description are both filled from the Description column.
            idt.Code = rs.FieldValueString("Item");
            idt.Name = rs.FieldValueString("Description");
            idt.Description = rs.FieldValueString("Description");
            // The yield comes from the relation when it is above zero and otherwise from the
            // related item itself. For example, a relation yield of 0 and an item yield of 500
            // returns 500.
            idt.Yield = (decimal)rs.FieldValueDouble("Yield");
            idt.Make = rs.FieldValueString("Make");
            idt.Model = rs.FieldValueString("Model");
            lstRelatedItems.Add(idt);
            rs.MoveNext();
          }
        }
        DG.DB.Connection.CloseResults(rs);

        return lstRelatedItems.ToArray();
      }
      catch (System.Exception ex)
      {
        throw new System.Exception("WS_Item.getRelatedItemsList, " + ex.Message);
      }
    }

    /// <summary>
    /// Returns items whose model is active and flagged as a host. Because the WHERE clause tests mo
    /// columns, items with no model drop out even though ICModels is LEFT JOINed: mo.Active is null
    /// for them, and null never equals 1.
    /// </summary>
    public HostItemListDetail[] getHostItemList()
    { // Active Hosts
      string hostsqlqry =
           @"
SELECT i.Item, i.Description, mo.Model, ma.Make
FROM ICItems i
LEFT JOIN ICModels mo ON i.ModelID = mo.ModelID
LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID
WHERE mo.Active = 1 and mo.IsHost = 1";

      List<HostItemListDetail> lstHostItems = new List<HostItemListDetail>();

      try
      {
        DG.DB.SQLString sql = new DG.DB.SQLString(hostsqlqry);

        DG.DB.Results rs;
        if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
        {
          while (rs.HasMoreRecords())
          {
            HostItemListDetail idt = new HostItemListDetail();
            idt.Code = rs.FieldValueString("Item");
            idt.Name = rs.FieldValueString("Description");
            idt.Description = rs.FieldValueString("Description");
            idt.Make = rs.FieldValueString("Make");
            idt.Model = rs.FieldValueString("Model");
            lstHostItems.Add(idt);
            rs.MoveNext();
          }
        }
        DG.DB.Connection.CloseResults(rs);

        return lstHostItems.ToArray();
      }
      catch (System.Exception ex)
      {
        throw new System.Exception("WS_Item.getHostList, " + ex.Message);
      }
    }

    /// <summary>
    /// Looks items up by a part number that may match the item number, the preferred manufacturer
    /// number, or any vendor manufacturer number. When both make and model are supplied, it also
    /// adds partial make/model matches. lastTimeStamp is parsed, but the returned stamp is simply
    /// the time of this call.
    /// </summary>
    public ItemListDataEx getItemListEx(string OEMVendorNum, string make, string model, string lastTimeStamp)
    {
      ItemListDataEx dt = new ItemListDataEx();
      System.DateTime curtime = System.DateTime.Now;
      System.DateTime lasttime = WS_Utils.TimeFromStamp(lastTimeStamp);

      DG.DB.Results rs;
      DG.DB.SQLString sql = new DG.DB.SQLString();
      // DISTINCT collapses the duplicates that the LEFT JOIN to ICItemVendorMfgNumbers produces
      // when an item has several vendor numbers.
      sql.Append("SELECT DISTINCT it.ItemID, it.Item, it.Active, it.OEMNumber, mk.MakeID, mk.Make, m.ModelID, m.Model, it.Description, it.PrefMfgNumber "
        + "FROM ICItems it "
        + "LEFT JOIN ICModels m ON it.ModelID = m.ModelID "
        + "LEFT JOIN ICMakes mk ON m.MakeID = mk.MakeID "
        + "LEFT JOIN ICItemVendorMfgNumbers ivn ON ivn.ItemID = it.ItemID "
        + "WHERE (it.Item = [@OEMVendor]) OR (it.PrefMfgNumber = [@OEMVendor]) OR (ivn.MfgNumber = [@OEMVendor])");
      // The make/model clause is appended only when both are non-empty, and it widens the result
      // with OR rather than narrowing it. LIKE with surrounding % matches a substring, so a model
      // of "20" also matches "2020".
      if (!string.IsNullOrEmpty(make) && !string.IsNullOrEmpty(model))
      {
        sql.Append(" OR (m.Model LIKE '%'+[@Model]+'%' AND mk.Make LIKE '%'+[@Make]+'%')");
        sql.addString("@Model", model);
        sql.addString("@Make", make);
      }
      // @OEMVendor is bound once and used by all three comparisons in the WHERE clause.
      sql.addString("@OEMVendor", OEMVendorNum);
      if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
      {
        while (rs.HasMoreRecords())
        {
          ItemListDetailEx idt = new ItemListDetailEx();
          WS_Utils.FilleaCode(ref idt.Item, rs, "ItemID", "Item");
          WS_Utils.FilleaCode(ref idt.Make, rs, "MakeID", "Make");
          WS_Utils.FilleaCode(ref idt.Model, rs, "ModelID", "Model");
          idt.OEMNumber = rs.FieldValueString("OEMNumber");
          idt.Description = rs.FieldValueString("Description");
          idt.PrefMfgNumber = rs.FieldValueString("PrefMfgNumber");
          idt.Active = rs.FieldValueBool("Active");
          dt.addDetail(idt);
          rs.MoveNext();
        }
      }
      DG.DB.Connection.CloseResults(rs);

      dt.TimeStamp = WS_Utils.StampFromTime(curtime);

      return dt;
    }

    /// <summary>
    /// Fills the two fields getItemList returns for each row: the item code pair and the active
    /// flag.
    /// </summary>
    private void PopulateListDetail(ref ItemListDetail dt, DG.DB.Results rs )
    {
      WS_Utils.FilleaCode( ref dt.Item, rs, "ItemID", "Item" );
      dt.Active = rs.FieldValueBool( "Active" );
    }

    /// <summary>
    /// Returns the first item that matches by make and model or by preferred manufacturer number,
    /// or null when nothing matches.
    /// </summary>
    public ItemData getItemByMakeModelOEMVendorNum(string make, string model, string OEMVendorNum)
    {
      try
      {
        DG.DB.SQLString sql = new DG.DB.SQLString();
        sql.Append(getItemSelectStatement());
        // Because AND binds tighter than OR, the second group reads (Model and Make match) OR
        // PrefMfgNumber matches, and that group already covers the first one. A row therefore
        // qualifies when make and model both match or the preferred number matches, and in either
        // case it must also have a non-empty PrefMfgNumber.
        sql.Append(" WHERE ((m.Model = [@Model] AND mk.Make = [@Make] AND it.PrefMfgNumber = [@OEMVendor]) OR (m.Model = [@Model] AND mk.Make = [@Make] OR it.PrefMfgNumber = [@OEMVendor]))");
        sql.Append(" AND it.PrefMfgNumber <> ''");

        sql.addString("@Model", model);
        sql.addString("@Make", make);
        sql.addString("@OEMVendor", OEMVendorNum);

        // Starts as null, so a lookup with no matching row returns null instead of an empty
        // ItemData.
        ItemData dt = null;
        DG.DB.Results rs;
        if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
        {
          dt = fillItemData(rs);
        }
        DG.DB.Connection.CloseResults(rs);

        return dt;
      }
      catch (System.Exception ex)
      {
        throw new System.Exception("WS_Item.getItemByMakeModelOEMVendorNum, " + ex.Message);
      }
    }

    /// <summary>
    /// Finds one item by model name, or returns null. With no ORDER BY, TOP 1 returns an arbitrary
    /// item when several items share the model.
    /// </summary>
    public ItemData getItemByModel(string model)
    {
      try
      {
        DG.DB.SQLString sql = new DG.DB.SQLString();
        sql.Append(getItemSelectStatement());
        // Both sides are lowered, so the comparison ignores case regardless of the column's
        // collation.
        sql.Append(" WHERE lower(m.Model) = lower([@Model])");
        sql.addString("@Model", model);

        ItemData dt = null;
        DG.DB.Results rs;
        if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
        {
          dt = fillItemData(rs);
        }
        DG.DB.Connection.CloseResults(rs);

        return dt;
      }
      catch (System.Exception ex)
      {
        throw new System.Exception("WS_Item.getItemByModel, " + ex.Message);
      }
    }

    /// <summary>
    /// Loads a full ItemData for a code, resolving the ID first so callers may pass either a code
    /// or an ID. Unlike the model lookups, this method returns a new, unfilled ItemData when the
    /// select finds no row.
    /// </summary>
    public ItemData getItem( WSTypes.eaCodeType Item )
		{
			try
			{
				// Resolving the ID first means an unknown item fails here, wrapped as
				// "WS_Item.getItem, ...", before any select runs.
				WS_Utils.ensureItemID( ref Item );
			  int ItemID = Item.ID;
			  
				DG.DB.SQLString sql = new DG.DB.SQLString();
				sql.Append( getItemSelectStatement());
				sql.Append( " WHERE it.ItemID = [@ItemID]" );
				sql.addInt( "@ItemID", ItemID );

				ItemData dt = new ItemData();
        DG.DB.Results rs;
        if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rs ) )
        {
          dt = fillItemData( rs );
        }
        DG.DB.Connection.CloseResults( rs );

				return dt;
			}
			catch ( System.Exception ex )
			{
				throw new System.Exception( "WS_Item.getItem, " + ex.Message );
			}
		}

		/// <summary>
		/// Builds a stock summary in two queries: first the item's on-hand, ordered and allocated
		/// totals, then one detail per inventory row with its warehouse, bin, quantity and serial
		/// number. A single SQLString is reused for both queries.
		/// </summary>
		public ItemInventorySummary getItemInventorySummary( WSTypes.eaCodeType Item )
		{
			try
			{
				WS_Utils.ensureItemID( ref Item );
			  int ItemID = Item.ID;

				// Get item header info
				DG.DB.SQLString sql = new DG.DB.SQLString();
				// Only the three quantity columns are read from this select; the other columns are
				// fetched but not copied.
				sql.Append("SELECT it.ItemID, it.Item, it.Description, it.Serialized, it.OnHandQty, it.Ordered, it.Allocated " 
		      + " FROM ICItems it" 
		      + " WHERE it.ItemID = [@ItemID] " );
				sql.addInt( "@ItemID", ItemID );

				ItemInventorySummary dt = new ItemInventorySummary();
        DG.DB.Results rs;
        if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rs ) )
        {
          dt.Allocated = System.Convert.ToDecimal(rs.NZFieldValue("Allocated"));
          dt.OnHandQty = System.Convert.ToDecimal(rs.NZFieldValue("OnHandQty"));
          dt.Ordered = System.Convert.ToDecimal(rs.NZFieldValue("Ordered"));
        }
        DG.DB.Connection.CloseResults( rs );
				// Reset clears the previous text and parameters, which is why @ItemID has to be
				// bound again for the second query.
				sql.Reset( );

				// Get item details for each inventoried location
				sql.Append("SELECT it.ItemID, "
					+"it.Item, it.Serialized, "
					+"inv.SerialNumber, "
					+"inv.WarehouseID, "
					+"w.Warehouse, "
					+"inv.BinID, "
					+"b.Bin, "
					+"inv.Quantity " 
		      + " FROM ICInventory inv"
		      + " INNER JOIN ICWarehouses w ON inv.WarehouseID = w.WarehouseID " 
		      + " INNER JOIN ICBins b ON inv.BinID = b.BinID " 
		      + " INNER JOIN ICItems it ON inv.ItemID = it.ItemID " 
		      + " WHERE inv.ItemID = [@ItemID] " );
				// The detail query INNER JOINs warehouses and bins, so inventory rows that point
				// to a missing warehouse or bin are left out of the detail list.
				sql.addInt( "@ItemID", ItemID );
        if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rs ) )
        {
          while ( rs.HasMoreRecords() )
          {
            InventoryDetail detail = new InventoryDetail( );

            WS_Utils.FilleaCode(ref detail.Item, rs, "ItemID", "Item");
            detail.Serialized = rs.FieldValueBool("Serialized");
            WS_Utils.FilleaCode(ref detail.Warehouse, rs, "WarehouseID", "Warehouse");
            WS_Utils.FilleaCode(ref detail.Bin, rs, "BinID", "Bin");
            // Serial numbers are read per row, so a serialized item normally yields one detail for
            // each serial in stock.
            detail.Quantity = (decimal)rs.NZFieldValue("Quantity");
            detail.SerialNumber = rs.NZFieldValueString("SerialNumber");

            dt.addDetail( detail );
            rs.MoveNext();
          }
        }

			  DG.DB.Connection.CloseResults( rs );

				return dt;
			}
			catch ( System.Exception ex )
			{
				throw new System.Exception( "WS_Item.getItemInventorySummary, " + ex.Message );
			}
		}

    /// <summary>
    /// Same two-step summary as getItemInventorySummary, except that the detail rows are limited to
    /// one warehouse. The header totals still cover the item across all warehouses.
    /// </summary>
    public ItemInventorySummary
      getItemInventorySummaryForWarehouse( WSTypes.eaCodeType Item, WSTypes.eaCodeType Warehouse )
    {
      try
      {
        WS_Utils.ensureItemID( ref Item );
        WS_Utils.ensureWarehouseID(ref Warehouse);
        int ItemID = Item.ID;
        int WarehouseID = Warehouse.ID;

        // Get item header info
        DG.DB.SQLString sql = new DG.DB.SQLString();
        sql.Append( "SELECT it.ItemID, it.Item, it.Description, it.Serialized, it.OnHandQty, it.Ordered, it.Allocated " 
          + " FROM ICItems it"
          + " WHERE it.ItemID = [@ItemID]");
        sql.addInt( "@ItemID", ItemID );

        ItemInventorySummary dt = new ItemInventorySummary();
        DG.DB.Results rs;
        if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rs ) )
        {
          // The header quantities here are cast straight to decimal, whereas
          // getItemInventorySummary uses Convert.ToDecimal.
          dt.Allocated = (decimal)rs.NZFieldValue("Allocated");
          dt.OnHandQty = (decimal)rs.NZFieldValue("OnHandQty");
          dt.Ordered = (decimal)rs.NZFieldValue("Ordered");
        }
        DG.DB.Connection.CloseResults( rs );
        sql.Reset( );

        // Get item details for each inventoried location
        sql.Append(
          "SELECT it.ItemID, it.Item, it.Serialized, inv.SerialNumber, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, inv.Quantity " 
          + " FROM ICInventory inv" 
          + " INNER JOIN ICWarehouses w ON inv.WarehouseID = w.WarehouseID " 
          + " INNER JOIN ICBins b ON inv.BinID = b.BinID " 
          + " INNER JOIN ICItems it ON it.ItemID = inv.ItemID " 
          + " WHERE inv.ItemID = [@ItemID] " 
          + " AND w.WarehouseID = [@WarehouseID] " );
        // Both parameters are bound after the Reset above, matching the two placeholders in the
        // new text.
        sql.addInt("@ItemID", ItemID);
        sql.addInt("@WarehouseID", WarehouseID);
        if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rs ) )
        {
          while ( rs.HasMoreRecords() )
          {
            InventoryDetail detail = new InventoryDetail( );

            WS_Utils.FilleaCode(ref detail.Item, rs, "ItemID", "Item");
            detail.Serialized = rs.FieldValueBool("Serialized");
            WS_Utils.FilleaCode(ref detail.Warehouse, rs, "WarehouseID", "Warehouse");
            WS_Utils.FilleaCode(ref detail.Bin, rs, "BinID", "Bin");
            detail.Quantity = (decimal)rs.NZFieldValue("Quantity");
            detail.SerialNumber = rs.NZFieldValueString("SerialNumber");

            dt.addDetail( detail );
            rs.MoveNext();
          }
        }

        DG.DB.Connection.CloseResults( rs );

        return dt;
      }
      catch ( System.Exception ex )
      {
        throw new System.Exception( "WS_Item.getItemInventorySummaryForWarehouse, " + ex.Message );
      }
    }

    /// <summary>
    /// Returns stock for every item, summed per item, warehouse, bin and stock type. For example,
    /// three serialized rows of quantity 1 in the same bin become one row with quantity 3, because
    /// serial numbers are not part of the grouping.
    /// </summary>
    public GroupedInventoryDetail[] getGroupedInventoryInfo()
    {
      var grid = new ArrayList();
      var sql = new DG.DB.SQLString();
      // The stock type is taken from the bin, so every row in a bin carries that bin's stock type.
      sql.Append(
        "SELECT inv.ItemID, it.Item, it.Serialized, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin,"
        + " SUM(inv.Quantity) [Quantity], st.StockTypeID, st.StockType  "
        + " FROM ICInventory inv"
        + " INNER JOIN ICWarehouses w ON inv.WarehouseID = w.WarehouseID " 
        + " INNER JOIN ICBins b ON inv.BinID = b.BinID " 
        + " INNER JOIN ICItems it ON it.ItemID = inv.ItemID " 
        + " INNER JOIN ICStockTypes st ON b.StockTypeID = st.StockTypeID " 
        + " GROUP BY inv.ItemID, it.Item, it.Serialized, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, st.StockTypeID, st.StockType" );

      DG.DB.Results rs;
      if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
      {
        while (rs.HasMoreRecords())
        {
          var detail = new GroupedInventoryDetail();
          WS_Utils.FilleaCode(ref detail.Item, rs, "ItemID", "Item");
          detail.Serialized = rs.FieldValueBool("Serialized");
          WS_Utils.FilleaCode(ref detail.Warehouse, rs, "WarehouseID", "Warehouse");
          WS_Utils.FilleaCode(ref detail.Bin, rs, "BinID", "Bin");
          // Quantity is read as a double here, while the per-location summaries use decimal.
          detail.Quantity = rs.NZFieldValueDouble("Quantity");
          WS_Utils.FilleaCode(ref detail.StockType, rs, "StockTypeID", "StockType");

          grid.Add(detail);
          rs.MoveNext();
        }
      }

      DG.DB.Connection.CloseResults(rs);
      // The untyped ArrayList is turned into a typed array through ToArray(Type); the cast
      // succeeds because only GroupedInventoryDetail objects are ever added.
      return (GroupedInventoryDetail[])grid.ToArray(typeof(GroupedInventoryDetail));
    }

    /// <summary>
    /// Same grouped stock query as getGroupedInventoryInfo, limited to one warehouse. The warehouse
    /// is resolved first, so an unknown warehouse throws instead of returning an empty array.
    /// </summary>
    public GroupedInventoryDetail[] getGroupedInventoryInfoForWarehouse(WSTypes.eaCodeType Warehouse)
    {
      try
      {
        WS_Utils.ensureWarehouseID(ref Warehouse);
        var WarehouseID = Warehouse.ID;
        var grid = new ArrayList();

        var sql = new DG.DB.SQLString();
        sql.Append(
          "SELECT inv.ItemID, it.Item, it.Serialized, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, SUM(inv.Quantity) [Quantity], st.StockTypeID, st.StockType " 
          + " FROM ICInventory inv" 
          + " INNER JOIN ICWarehouses w ON inv.WarehouseID = w.WarehouseID " 
          + " INNER JOIN ICBins b ON inv.BinID = b.BinID " 
          + " INNER JOIN ICItems it ON it.ItemID = inv.ItemID " 
          + " INNER JOIN ICStockTypes st ON b.StockTypeID = st.StockTypeID "
          + " WHERE inv.WarehouseID = [@WarehouseID] "
          + " GROUP BY inv.ItemID, it.Item, it.Serialized, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, st.StockTypeID, st.StockType" );
        sql.addInt("@WarehouseID", WarehouseID);

        DG.DB.Results rs;
        if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
        {
          while (rs.HasMoreRecords())
          {
            var detail = new GroupedInventoryDetail();

            WS_Utils.FilleaCode(ref detail.Item, rs, "ItemID", "Item");
            detail.Serialized = rs.FieldValueBool("Serialized");
            WS_Utils.FilleaCode(ref detail.Warehouse, rs, "WarehouseID", "Warehouse");
            WS_Utils.FilleaCode(ref detail.Bin, rs, "BinID", "Bin");
            detail.Quantity = rs.NZFieldValueDouble("Quantity");
            WS_Utils.FilleaCode(ref detail.StockType, rs, "StockTypeID", "StockType");

            grid.Add(detail);
            rs.MoveNext();
          }
        }

        DG.DB.Connection.CloseResults(rs);
        return (GroupedInventoryDetail[])grid.ToArray(typeof(GroupedInventoryDetail));
      }
      catch (System.Exception ex)
      {
        throw new System.Exception("WS_Item.getGroupedInventoryInfoForWarehouse, " + ex.Message);
      }
    }

    /// <summary>
    /// Lists the vendors of an item whose vendor record changed within the time window. Each row
    /// carries the vendor code pair, name, manufacturer number, active flag and cost, and the
    /// returned stamp marks the end of the window for the next call.
    /// </summary>
    public ItemVendorListData getItemVendorList(WSTypes.eaCodeType Item, string lastTimeStamp)
		{
			try
			{
				WS_Utils.ensureItemID( ref Item );
				ItemVendorListData dt = new ItemVendorListData( );
				System.DateTime curtime = System.DateTime.Now;
				System.DateTime lasttime = WS_Utils.TimeFromStamp( lastTimeStamp );

				DG.DB.SQLString sql = new DG.DB.SQLString( );
				sql.Append("SELECT ap.VendorID, ap.VendorNumber, ap.VendorName, itv.MfgNumber, ap.Active, itv.Cost FROM ICItems it, ICItemVendors itv, APVendors ap ");
				// Despite the parameter's name, @ItemID holds the item code and is compared with
				// it.Item. The ensureItemID call above still makes an unknown item throw rather
				// than return an empty list.
				sql.Append("WHERE it.Item = [@ItemID] AND it.ItemID = itv.ItemID AND itv.VendorID = ap.VendorID ");
        sql.Append ("AND ap.LastUpdate BETWEEN [@StartTime] AND [@EndTime]" );		// Only get vendors that have changed
				sql.addDateTime("@StartTime", lasttime );
				sql.addDateTime("@EndTime", curtime );
				sql.addString( "@ItemID", Item.Code.Value.ToString( ) );

        DG.DB.Results rs;
        if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rs ) )
        {
          while ( rs.HasMoreRecords() )
          {
            ItemVendorListDetail detail = new ItemVendorListDetail( );

            // VendorNumber fills the code half of the vendor pair and VendorID fills the ID half.
            WS_Utils.FilleaCode( ref detail.VendorID, rs, "VendorID", "VendorNumber" );
            detail.VendorName = rs.NZFieldValueString("VendorName");
            detail.MfgNumber = rs.NZFieldValueString("MfgNumber");
            detail.Active = rs.FieldValueBool( "Active" );
            detail.Cost = rs.FieldValueDouble( "Cost" );

            dt.addDetail( detail );
            rs.MoveNext();
          }
        }

        DG.DB.Connection.CloseResults( rs );
				dt.TimeStamp = WS_Utils.StampFromTime( curtime );

				return dt;
			}
			catch ( System.Exception ex )
			{
				throw new System.Exception( "WS_Items.getItemVendorList, " + ex.Message );
			}
		}

		/// <summary>
		/// Returns the branch of a technician as a code pair. When the agent row or its branch is
		/// missing, the returned pair is left unfilled.
		/// </summary>
		public WSTypes.eaCodeType getTechnicianBranch( WSTypes.eaCodeType Technician )
		{
			try
			{
			  WS_Utils.ensureTechnicianID( ref Technician );
			  int TechID = Technician.ID;

				DG.DB.SQLString sql = new DG.DB.SQLString();
				sql.Append("SELECT a.BranchID, b.BranchNumber FROM SHAgents a "
			    + " INNER JOIN GLBranches b ON a.BranchID = b.BranchID "
          + " WHERE a.AgentID = [@AgentID]" );
				sql.addInt( "@AgentID", TechID );

				WSTypes.eaCodeType dt = new WSTypes.eaCodeType();
        DG.DB.Results rs;
        if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rs ) )
        {
          // Fills the pair from the branch ID and its number, not from the branch name.
          WS_Utils.FilleaCode( ref dt, rs, "BranchID", "BranchNumber" );
        }
        DG.DB.Connection.CloseResults( rs );

				return dt;
			}
			catch ( System.Exception ex )
			{
				throw new System.Exception( "WS_Item.getTechnicianBranch, " + ex.Message );
			}
		}

		/// <summary>
		/// Returns the default warehouse of the technician's branch. Unlike getTechnicianBranch, a
		/// missing row is an error here, not an empty result.
		/// </summary>
		public WSTypes.eaCodeType getTechnicianBranchWarehouse( WSTypes.eaCodeType Technician )
		{
			try
			{
			  WS_Utils.ensureTechnicianID( ref Technician );
			  int TechID = Technician.ID;

				DG.DB.SQLString sql = new DG.DB.SQLString();
				sql.Append(
			    " SELECT w.WarehouseID, w.Warehouse " 
          + " FROM SHAgents a " 
          + " INNER JOIN GLBranches b ON a.BranchID = b.BranchID " 
          + " INNER JOIN ICWarehouses w ON w.WarehouseID = b.DefaultWarehouseID " 
          + " WHERE a.AgentID = [@AgentID]" );
				sql.addInt( "@AgentID", TechID );

				WSTypes.eaCodeType dt = new WSTypes.eaCodeType();
        DG.DB.Results rs;
        if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rs ) )
				{
          WS_Utils.FilleaCode( ref dt, rs, "WarehouseID", "Warehouse" );
				}
				else
				{
					// The result set is closed before the throw so that the error path does not
					// leave it open. The outer catch then prefixes the method name to the message.
					DG.DB.Connection.CloseResults( rs );
					throw new System.Exception( "Technician's Branch has no default warehouse specified." );
				}
			  DG.DB.Connection.CloseResults( rs );

				return dt;
			}
			catch ( System.Exception ex )
			{
				throw new System.Exception( "WS_Item.getTechnicianBranchWarehouse, " + ex.Message );
			}
		}

    /// <summary>
    /// Get the Bin and Warehouse to which the technician is assigned.
    /// </summary>
    /// <param name="Technician"></param>
    /// <returns>Bins and Warehouses codeTypes are empty if technician not found or is not assigned
    /// to a bin.</returns>
    public eaInventoryLocation getTechnicianBin( WSTypes.eaCodeType Technician )
    {
      try
      {
        WS_Utils.ensureTechnicianID(ref Technician);
	      int TechID = Technician.ID;

        DG.DB.SQLString sql = new DG.DB.SQLString();
        // The bin comes from the technician record, and the warehouse comes from that bin's own
        // WarehouseID, so the two always belong together.
        sql.Append(
          "SELECT w.WarehouseID, w.Warehouse, b.BinID, b.Bin " 
          + " FROM SCTechnicians t " 
          + " INNER JOIN ICBins b ON b.BinID = t.BinID " 
          + " INNER JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID " 
          + " WHERE t.TechnicianID = [@AgentID]" );
        sql.addInt("@AgentID", TechID);

	      var dt = new eaInventoryLocation();
        DG.DB.Results rs;
        if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
        {
          WS_Utils.FilleaCode( ref dt.Bin, rs, "BinID", "Bin" );
			    WS_Utils.FilleaCode( ref dt.Warehouse, rs, "WarehouseID", "Warehouse" );
        }
        DG.DB.Connection.CloseResults( rs );

        return dt;
      }
      catch ( System.Exception ex )
      {
        throw new System.Exception( "WS_Item.getTechnicianBin, " + ex.Message );
      }
    }

		/// <summary>
		/// Get Price for an Item, checking for contract, equipment, customer prices as screening criteria
		/// in some cases.
		/// </summary>
		/// <param name="Item"></param>
		/// <param name="optCustomerNumber"></param>
		/// <param name="optEquipmentNumber"></param>
		/// <param name="optQuantity"></param>
		/// <returns></returns>
		public ItemPriceData getPriceForItem( WSTypes.eaCodeType Item, 
			WSTypes.eaCodeType optCustomerNumber, WSTypes.eaCodeType optEquipmentNumber, 
			WSTypes.Int_ex optQuantity )
		{
			try
			{
        // Only the item is required; an unknown item throws before the price procedure runs.
        WS_Utils.ensureItemID( ref Item );

				// Handle these parameters as optional but use ID = 0 for lookup
				if ( optCustomerNumber.Valid )
				{
					WS_Utils.ensureCustomerID( ref optCustomerNumber );
				}
				else
				{
					// A missing customer or equipment is looked up as ID 0, as the comment above
					// says, instead of being resolved.
					optCustomerNumber.ID = 0;
				}
				if ( optEquipmentNumber.Valid )
				{
					WS_Utils.ensureEquipmentID( ref optEquipmentNumber );
				}
				else
				{
					optEquipmentNumber.ID = 0;
				}
				if ( ! optQuantity.Valid )
				{
					// With no quantity given, pricing is for one unit.
					optQuantity.Value = 1;
				}

        int ItemID;
        int CustomerID;
        int EquipmentID;
			  int Quantity = optQuantity.Value;
        ItemID = Item.ID;
        CustomerID = optCustomerNumber.ID;
        EquipmentID = optEquipmentNumber.ID;

				DG.DB.Command priceCmd = new DG.DB.Command();
				// Web_SOCalculateItemPrice computes the price from customer, equipment, item and
				// quantity and returns it in the @Price output. The quantity is sent as a double
				// even though it comes in as an integer.
				priceCmd.SetProcedure( "Web_SOCalculateItemPrice" );
				priceCmd.AddInt( "@CustomerID", CustomerID );
				priceCmd.AddInt( "@EquipmentID", EquipmentID );
				priceCmd.AddInt( "@ItemID", ItemID );
				priceCmd.AddDouble( "@Quantity", Quantity );
				priceCmd.AddDouble( "@Price", 0, DG.DB.Command.ParameterDirection.Output );
				priceCmd.AddInt( "@ContractID", 0, DG.DB.Command.ParameterDirection.Output );
				DG.DB.Connection.ExecuteCommand( priceCmd );

				ItemPriceData ret = new ItemPriceData( );
				// Only the price and the item ID are filled into the result.
				ret.Price = priceCmd.ParameterDouble("@Price");
				ret.Item.ID = ItemID;

				return ret;
			}
			catch ( System.Exception ex )
			{
				throw new System.Exception( "WS_Item.getPriceForItem, " + ex.Message );
			}
		}
		/// <summary>
		/// Computes an item's out cost as a rate applied to either its base out cost or its average
		/// cost. The sales rep is optional: when it cannot be resolved or is inactive, a message is
		/// set on the result and the rate is calculated with sales rep ID 0, while the call still
		/// goes ahead.
		/// </summary>
		public ItemOutCostDetail getItemOutCost( WSTypes.eaCodeType Item, WSTypes.eaCodeType SalseRepNumber )
		{
			
			// The cost inputs default to zero, so if the item's cost query returns no row the out
			// cost comes out as 0.
			var outCostRate = 0d;
			int outCostGroup = 0;
			var useBaseOutCost = false;
			var baseOutCost = (DG.DB.currency)0;
			var averageCost = (DG.DB.currency)0;

      int SalesRepID ;
      int ItemID;
			// ensure that we have a valid sales rep, but don't error if not
			var sql = new DG.DB.SQLString();
			var outCostMgr = new DG.EA.BL.CoICOutCostManager();
		  var data = new ItemOutCostDetail();

      try
      {
        // Verify Item
        WS_Utils.ensureItemID(ref Item);
	      ItemID = Item.ID;
	      
        // Verify SalesRepID
        try
        {
          // This nested try keeps a failed sales rep lookup from aborting the method; only the
          // item lookup above is allowed to fail the call.
          WS_Utils.ensureSalesRepID(ref SalseRepNumber);
          SalesRepID = SalseRepNumber.ID;

          
          // check the salesrep
          sql.Reset();
          // Returns a row only for an active rep, so an inactive rep is treated the same as an
          // unknown one.
          sql.Append(
            "SELECT 1 FROM " +
            " ARSalesReps WHERE SalesRepID = [@SalesRepID] " +
            "AND Active = 1");
          sql.addInt("@SalesRepID", SalesRepID);

          DG.DB.Results rs;
          if (!DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
          {
            data.Message = "SalesRep not identified.";
            SalesRepID = 0;
          }
          DG.DB.Connection.CloseResults(rs);
        }
        catch (Exception ex)
        {
          // Any exception in the sales rep check, including an unknown code, leads to the same
          // message and fallback ID.
          data.Message = "SalesRep not identified.";
          SalesRepID = 0;
        }

        sql.Reset();
        // Reads the item's out cost group, whether to use the base out cost, the base out cost
        // itself and the average cost.
        sql.Append(
          "SELECT OutCostGroupID, UseBaseOutCost, BaseOutCost, AvgCost "
           + "FROM ICItems it WHERE it.ItemID = [@ItemID] " );
        sql.addInt("@ItemID", ItemID);
        DG.DB.Results rsOutCost;
        if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rsOutCost))
        {
          outCostGroup =rsOutCost.NZFieldValueID("OutCostGroupID");
          useBaseOutCost = rsOutCost.NZFieldValueBool("UseBaseOutCost");
          baseOutCost = rsOutCost.NZFieldValueCurrency("BaseOutCost");
          averageCost = rsOutCost.NZFieldValueCurrency("AvgCost");
        }
        
        DG.DB.Connection.CloseResults(rsOutCost);
        // CalcOutCostRate receives SalesRepID by reference, so it may replace the ID it was given.
        outCostRate = outCostMgr.CalcOutCostRate (ref SalesRepID, outCostGroup, DateTime.Today);
        // The currency result is converted to decimal for the returned detail, and the item code
        // is echoed back in Code.
        data.OutCost = DG.DB.currency.ToDecimal(getCalculatedOutCost(outCostRate, useBaseOutCost, baseOutCost, averageCost));
			  data.Code = Item.Code.Value;
			  return data;

      }
			catch ( System.Exception ex )
			{
				throw new System.Exception( "WS_Item.getItemOutCost, " + ex.Message );
			}
		}

    /// <summary>
    /// Out cost is (1 + rate) times either the base out cost or the average cost, rounded to 2
    /// decimals with Math.Round. For example, a rate of 0.15 with UseBaseOutCost false and an
    /// average cost of 20.00 gives 1.15 × 20.00 = 23.00. A rate of 0 returns the chosen cost
    /// unchanged.
    /// </summary>
    internal DG.DB.currency getCalculatedOutCost(double OutCostRate, bool UseBaseOutCost, DG.DB.currency BaseOutCost, DG.DB.currency AverageCost)
    {
      return (DG.DB.currency)(Math.Round((1 + OutCostRate) * (double)(UseBaseOutCost ? BaseOutCost : AverageCost), 2));
    }

    /// <summary>
    /// Updates the cost on an existing item–vendor link. Both codes are resolved first, so an
    /// unknown vendor or item throws. A pair that has no link row updates nothing and raises no
    /// error.
    /// </summary>
    public void setVendorItemCost( WSTypes.eaCodeType Vendor, WSTypes.eaCodeType Item, WSTypes.Double_ex Cost )
    {
      WS_Utils.ensureVendorID( ref Vendor );
      WS_Utils.ensureItemID( ref Item );

      DG.DB.SQLString sql = new DG.DB.SQLString();
      sql.Append(
        "UPDATE ICItemVendors SET Cost = [@Cost]" 
        + " WHERE ItemID = [@ItemID] AND VendorID = [@VendorID]" );
      // The Double_ex is passed as it stands to addDouble.
      sql.addDouble( "@Cost", Cost );
      sql.addInt( "@ItemID", (int)Item.ID );
      sql.addInt( "@VendorID", (int)Vendor.ID );

      DG.DB.Connection.ExecuteSQLString( sql );
    }

    /// <summary>
    /// Lists physical inventory lists, optionally only those in Open status, each with the detail
    /// rows from IC_GetPhysicalInventory. This costs one extra query per list.
    /// </summary>
    public PhysicalInventorySummary[] getPhysicalInventorySummary( PhysicalInventorySummaryFilter Filter )
    {
      DG.DB.SQLString sql = new DG.DB.SQLString();
      sql.Append(
        "SELECT p.PhysicalInventoryListID, " 
        + "p.PhysicalInventoryNo, " 
        + "p.Description, " 
        + "b.BranchID, " 
        + "b.BranchName, " 
        + "ps.StatusID, " 
        + "ps.Status, " 
        + "ic.AdjustmentCodeID, " 
        + "ic.AdjustmentCode, "
        + "p.CreateDate FROM ICPhysicalInventoryLists p"
        + " INNER JOIN GLBranches b ON b.BranchID = p.BranchID"
        + " INNER JOIN ICPhysicalInventoryListStatuses ps ON p.StatusID = ps.StatusID"
        + " INNER JOIN ICAdjustmentCodes ic ON ic.AdjustmentCodeID = p.AdjustmentCodeID " );
      
      // 'Spin through invlists to flesh out
      // Remaining details for each invlist
      if ( Filter == PhysicalInventorySummaryFilter.StatusOpen )
      {
        // The status is matched by the literal text 'Open' rather than by ID.
        sql.Append( "WHERE ps.Status='Open'" );
      }

      var lst = new List<PhysicalInventorySummary>();
      DG.DB.Results rsLists;
      if ( DG.DB.Connection.ExecuteSQLStringWithRs( sql, out rsLists ) )
      {
        
        // A do/while is used because a true return from ExecuteSQLStringWithRs is treated as
        // already having a current row, so the first row is read before HasMoreRecords is checked.
        do
        {
          var idt = new PhysicalInventorySummary();
          var physicalInventoryID = rsLists.NZFieldValueInt("PhysicalInventoryListID");
          idt.PhysicalInventoryNo = rsLists.NZFieldValueString("PhysicalInventoryNo");
          idt.PhysicalInventoryDescription = rsLists.NZFieldValueString("Description");
          idt.Adjustment = rsLists.FieldValueString("AdjustmentCode");
          idt.CreateDate = rsLists.FieldValueDateTime("CreateDate").ToString();

          // Get details for each item in the physical inv
          var lstd = new List<PhysicalInventoryDetail>();
          sql.Reset();
          // The list ID is an integer read from the database, and it is placed into the EXEC text
          // together with an empty second argument.
          sql.Append("EXEC IC_GetPhysicalInventory " + physicalInventoryID.ToString() + ",''");

          DG.DB.Results rs;
          if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
          {
            // The same first-row-then-check pattern is used for the detail rows of each list.
            do
            {
              PhysicalInventoryDetail d = new PhysicalInventoryDetail();

              d.Warehouse = rs.FieldValueString("WarehouseNumber");
              d.Bin = rs.FieldValueString("BinNumber");
              d.Item = rs.FieldValueString("Item");
              d.Serialized = rs.FieldValueBool("Serialized");
              d.SerialNumber = rs.FieldValueString("SerialNumber");
              d.Unit = rs.FieldValueString("UnitTextID");

              lstd.Add(d);
              rs.MoveNext();
            } while (rs.HasMoreRecords());
          }
          DG.DB.Connection.CloseResults(rs);
          idt.Details = lstd.ToArray();

          // Add list to list collection
          lst.Add(idt);
          rsLists.MoveNext();
        }
        while (rsLists.HasMoreRecords());
      }     
      DG.DB.Connection.CloseResults(rsLists);

      return lst.ToArray();
    }

    /// <summary>
    /// Saves counted quantities for physical inventory lists inside one named transaction. One
    /// failure rolls back every count sent in the same call.
    /// </summary>
    public void setPhysicalInventoryCounts( string User, PhysicalInventoryCount[] Counts )
    {
      try
      {
        // One command object is reused for every save, which is why each execution clears its
        // parameters first.
        DG.DB.Command wsdpc = new DG.DB.Command();
        wsdpc.SetProcedure("WS_ICPhysicalInventoryListDetail_Save ");

        // Put these Database calls in a transaction
        DG.DB.Connection.BeginTrans("setPhysicalInventoryCounts");

        // Spin through physical inventory count objects
        foreach (PhysicalInventoryCount physinvdetail in Counts)
        {
          // A serialized entry posts one save per serial number, each with a quantity of 1, and
          // its Count is not used. For example, an entry with three serials makes three calls,
          // each counting 1.
          if (physinvdetail.bSerialized)
          {
            // For serial item with n serial #, spin through them incrementing each count by 1
            foreach (string s in physinvdetail.SerialNums)
            {
              // Without ClearParameters, parameters from the previous execution would accumulate
              // on the reused command.
              wsdpc.ClearParameters();
              wsdpc.AddString("@vs_PhysicalInventoryNo", physinvdetail.PhysicalInventoryList);
              wsdpc.AddString("@vs_Item", physinvdetail.Item);
              wsdpc.AddString("@vs_Warehouse", physinvdetail.Warehouse);
              wsdpc.AddString("@vs_Bin", physinvdetail.Bin);
              wsdpc.AddString("@vs_User", User);
              wsdpc.AddDouble("@vd_QuantityCounted", 1);
              wsdpc.AddString("@vs_SerialNumber", s);
              wsdpc.AddBool("@rb_Successful", false);
              wsdpc.AddString("@rs_ErrorMsg", "");                // This and the following look to not be populated
              // by the SP
              DG.DB.Connection.ExecuteCommand(wsdpc);
            }
          }
          else
          {
            // item is simple count
            wsdpc.ClearParameters();
            wsdpc.AddString("@vs_PhysicalInventoryNo", physinvdetail.PhysicalInventoryList);
            wsdpc.AddString("@vs_Item", physinvdetail.Item);
            wsdpc.AddString("@vs_Warehouse", physinvdetail.Warehouse);
            wsdpc.AddString("@vs_Bin", physinvdetail.Bin);
            wsdpc.AddString("@vs_User", User);
            // A non-serialized entry posts its Count in a single call with an empty serial number.
            wsdpc.AddDouble("@vd_QuantityCounted", (double)physinvdetail.Count);
            wsdpc.AddString("@vs_SerialNumber", "");
            wsdpc.AddBool("@rb_Successful", false);
            wsdpc.AddString("@rs_ErrorMsg", "");                // This and the following look to not be populated by
            // the SP
            DG.DB.Connection.ExecuteCommand(wsdpc);
          }

        }
        // Commit runs only after every entry has been sent.
        DG.DB.Connection.CommitTrans("setPhysicalInventoryCounts");
      }
      catch
      {
        // Any failure in the loop rolls back the whole batch, and the bare throw rethrows the
        // original exception unchanged.
        DG.DB.Connection.RollbackTrans("setPhysicalInventoryCounts");
        throw;
      }

    }

    /// <summary>
    /// Reports whether an item code or ID resolves. Any exception from the resolution, for any
    /// reason, is reported as false.
    /// </summary>
    public bool ItemExists(WSTypes.eaCodeType Item)
    {
      var rval = false;

      try
      {
        // Will throw exception if no match so we trap exception and return true, false
        WS_Utils.ensureItemID(ref Item);
        rval = true;
      }
      catch (System.Exception)
      {
        rval = false;
      }
      return rval;
    }

    /// <summary>
    /// Loads the full ItemData for an item given only its number, by wrapping the number in a code
    /// object with 0 as the ID argument and calling getItem.
    /// </summary>
    public ItemData GenericItemForSalesSetting(string ItemNumber)
    {
      var Item = new WSTypes.eaCodeType();
      WS_Utils.FilleaCode(ref Item, 0, ItemNumber);

      return getItem(Item);
    }

    /// <summary>
    /// Applies every valid field of item to its existing row in one transaction, recording old and
    /// new OEM numbers as related numbers along the way. After the commit it also writes the
    /// tracking link and custom properties. Fields that are not valid are left out of the UPDATE,
    /// so callers can send partial changes.
    /// </summary>
    public ItemData saveItem(ItemData item, AuthInfo auth, bool addRemarksAsNote)
    {
      // The item is resolved before the transaction begins, so an unknown item throws without a
      // rollback being attempted.
      WS_Utils.ensureItemID(ref item.Item);

      try
      {
        // The transaction covers the OEM history, the item update and the new related number.
        DG.DB.Connection.BeginTrans("saveItem");

        #region Related OEM Number

        // Check if related numbers exists before update
        if (item.OEMNumber.Valid)
        {
          DG.DB.Results rs;

          //Check when OEM matches Item number
          DG.DB.SQLString sql = new DG.DB.SQLString();
          // Checks whether the OEM number currently stored on the item is already recorded as a
          // vendor-less related number. No row means it is not recorded yet.
          sql.Append("SELECT DISTINCT OEMNumber FROM ICItems ");
          sql.Append("WHERE ItemID = [@ItemID] ");
          sql.Append("AND OEMNumber IN (SELECT MfgNumber FROM ICItemVendorMfgNumbers WHERE ItemID = [@ItemID] and VendorID IS NULL)");
          sql.addInt("@ItemID", item.Item.ID.Value);

          if (!DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
          {
            //Stash OEM number in OEM-OEM table
            DG.DB.Connection.CloseResults(rs);
            sql.Reset();
            sql.Append("SELECT OEMNumber FROM ICItems ");
            sql.Append("WHERE ItemID = [@ItemID] ");
            sql.addInt("@ItemID", item.Item.ID.Value);
            // The stored OEM number is recorded as a related number only when it is non-empty and
            // differs from the incoming one. For example, stored "A1" and incoming "B2" add "A1",
            // so the old number is still on record after the update. If the query returns false,
            // && stops before the row is read.
            if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs) && rs.FieldValueString("OEMNumber").Length > 0
              && rs.FieldValueString("OEMNumber") != item.OEMNumber.Value)
            {
              DG.DB.SQLStatement SQL_rln = new DG.DB.SQLStatement("ICItemVendorMfgNumbers");
              SQL_rln.addString("MfgNumber", rs.FieldValueString("OEMNumber"));
              SQL_rln.addInt("ItemID", item.Item.ID.Value);
              SQL_rln.addString("CreatorID", auth.User);
              SQL_rln.addString("UpdatorID", auth.User);
              // CreateDate and LastUpdate are written as text from DateTime.Now.ToString(), so
              // their format follows the current culture.
              SQL_rln.addString("CreateDate", DateTime.Now.ToString());
              SQL_rln.addString("LastUpdate", DateTime.Now.ToString());
              DG.DB.Connection.ExecuteStatement(SQL_rln, DG.DB.SQLStatement.StatementType.Insert, false);
            }
          }

          DG.DB.Connection.CloseResults(rs);
        }

        #endregion Related OEM Number

        WS_Utils.ensureItemID(ref item.Item);

        // Each valid field adds one column to this UPDATE. A code field is resolved to its ID
        // first, so an unknown code throws and rolls the transaction back.
        DG.DB.SQLStatement itemUpdateStatement = new DG.DB.SQLStatement( "ICItems" );

        if (item.Active.Valid)
          itemUpdateStatement.addBool( "Active", item.Active.Value );

        if ( item.BarCode.Valid )
          itemUpdateStatement.addString( "BarCode", item.BarCode.Value );

        if ( item.CategoryCode.Valid )
        {
          WS_Utils.ensureCategoryID( ref item.CategoryCode );
          itemUpdateStatement.addInt( "CategoryID", item.CategoryCode.ID.Value );
        }

      	if ( item.Cost.Valid )
				{
					itemUpdateStatement.addDouble( "Cost", Convert.ToDouble( item.Cost.Value ) );
				}

        if ( item.Description.Valid )
          itemUpdateStatement.addString( "Description", item.Description.Value );

        if ( item.EquipmentCode.Valid )
        {
          WS_Utils.ensureEquipmentCodeID( ref item.EquipmentCode );
          itemUpdateStatement.addInt( "EquipmentCodeID", item.EquipmentCode.ID.Value );
        }

        if ( item.InventoryCode.Valid )
        {
          WS_Utils.ensureInventoryID( ref item.InventoryCode );
          itemUpdateStatement.addInt( "InventoryCodeID", item.InventoryCode.ID.Value );
        }

        if ( item.Model.Valid )
        {
          WS_Utils.ensureModelID( ref item.Model );
          itemUpdateStatement.addInt( "ModelID", item.Model.ID.Value );
        }

        if ( item.OEMCompatible.Valid )
          itemUpdateStatement.addBool("IsOEMCompatibleItem", item.OEMCompatible.Value);

        if ( item.OEMNumber.Valid )
          itemUpdateStatement.addString("OEMNumber", item.OEMNumber.Value);

        // Note handling runs only when the caller asks for it and there is either non-empty
        // remarks text or a NoteID already set on the item. addItem passes false, so items added
        // through it never reach this block.
        if (addRemarksAsNote && ((item.Remarks.Valid && !string.IsNullOrEmpty(item.Remarks.Value)) || item.NoteID != DG.DB.Utils.Basic.IDNull))
        {
          string previousNote = string.Empty;
          #region Get NoteID - single item
          // Check for existing NoteID and get previous note if exists
          DG.DB.SQLString sqlg = new DG.DB.SQLString();
          // Reads the note ID, remarks and note count currently stored, so SaveNote can tell an
          // edit from an unchanged note and the count can be increased by one.
          sqlg.Append("SELECT NoteID, Remarks, NoteCount FROM ICItems WHERE ItemID =  [@ItemID]");
          sqlg.addInt("@ItemID", item.Item.ID.Value);

          DG.DB.Results rs;
          if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlg, out rs))
          {
            item.NoteID = rs.NZFieldValueID("NoteID");
            previousNote = rs.NZFieldValue("Remarks").ToString();
            item.NoteCount = rs.NZFieldValueInt("NoteCount");
          }
          DG.DB.Connection.CloseResults(rs);
          #endregion Get NoteID - single item
          // NoteFlag is 1 when Remarks holds text and 0 otherwise; NoteCount goes from its stored
          // value to the next one, for example 2 becomes 3.
          itemUpdateStatement.addInt("NoteFlag", string.IsNullOrEmpty((string)item.Remarks) ? 0 : 1);
          itemUpdateStatement.addInt("NoteCount", item.NoteCount + 1);
          
          // SaveNote takes the item by reference and may store a new NoteID on it, which is then
          // linked to the item below.
          SaveNote(previousNote, auth.User, ref item);

          // Get NoteID or change if new
          if (item.NoteID > 0)
          {
            itemUpdateStatement.addInt("NoteID", item.NoteID);
          }
        }

        // Remarks is written in any case when it is valid, whether or not a note was created.
        if ( item.Remarks.Valid )
          itemUpdateStatement.addString("Remarks", item.Remarks.Value);

        if (item.Returnable.Valid)
          itemUpdateStatement.addBool("IsReturnable", item.Returnable.Value);

        if ( item.SalesCode.Valid )
        {
          WS_Utils.ensureSalesCodeID( ref item.SalesCode );
          itemUpdateStatement.addInt( "SalesCodeID", item.SalesCode.ID.Value );
        }

        if ( item.Serialized.Valid )
          itemUpdateStatement.addBool( "Serialized", item.Serialized.Value );

        if ( item.ServiceCode.Valid )
        {
          WS_Utils.ensureServiceCodeID( ref item.ServiceCode );
          itemUpdateStatement.addInt( "ServiceCodeID", item.ServiceCode.ID.Value );
        }

        if ( item.UnitOfMeasure.Valid )
        {
          WS_Utils.ensureUnitID( ref item.UnitOfMeasure );
          itemUpdateStatement.addInt( "UMID", item.UnitOfMeasure.ID.Value );
        }

        if ( item.WebEnabled.Valid )
          itemUpdateStatement.addBool( "WebEnabled", item.WebEnabled.Value );

        if ( item.Weight.Valid )
        {
	        itemUpdateStatement.addDouble("Weight", Convert.ToDouble(item.Weight.Value));
        }

        if ( item.WeightUnitOfMeasure.Valid )
        {
          WS_Utils.ensureUnitID( ref item.WeightUnitOfMeasure );
          itemUpdateStatement.addInt( "WeightUMID", item.WeightUnitOfMeasure.ID.Value );
        }

        if ( item.Yield.Valid )
          itemUpdateStatement.addInt( "Yield", item.Yield.Value );

        // The WHERE clause limits the UPDATE to this item's row through its resolved ID.
        itemUpdateStatement.Where.Append( "ItemID=[@ItemID]" );
        itemUpdateStatement.Where.addInt( "@ItemID", item.Item.ID.Value );

        DG.DB.Connection.ExecuteStatement( itemUpdateStatement, DG.DB.SQLStatement.StatementType.Update );

        #region Insert Unique Related Number
        if (item.OEMNumber.Valid)
        {
          DG.DB.Results rs;

          // After the update, the incoming OEM number is added as a vendor-less related number
          // unless it is already there. This keeps at most one such row per number for the item.
          DG.DB.SQLString sql = new DG.DB.SQLString();
          sql.Append("SELECT DISTINCT OEMNumber FROM ICItems ");
          sql.Append("WHERE ItemID = [@ItemID] ");
          sql.Append("AND [@OEMNumber] IN (SELECT MfgNumber FROM ICItemVendorMfgNumbers WHERE ItemID = [@ItemID] and VendorID IS NULL)");
          sql.addInt("@ItemID", item.Item.ID.Value);
          sql.addString("@OEMNumber",item.OEMNumber.Value);

          // No row means the number is not recorded yet for this item, so it is inserted.
          if (!DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
          {
            
            DG.DB.SQLStatement SQL_rln = new DG.DB.SQLStatement("ICItemVendorMfgNumbers");
            SQL_rln.addString("MfgNumber", item.OEMNumber.Value);
            SQL_rln.addInt("ItemID", item.Item.ID.Value);
            SQL_rln.addString("CreatorID", auth.User);
            SQL_rln.addString("UpdatorID", auth.User);
            SQL_rln.addString("CreateDate", DateTime.Now.ToString());
            SQL_rln.addString("LastUpdate", DateTime.Now.ToString());
            DG.DB.Connection.ExecuteStatement(SQL_rln, DG.DB.SQLStatement.StatementType.Insert, false);
          }

          DG.DB.Connection.CloseResults(rs);
        }
        #endregion Insert Unique Related Number
        // The tracking link and custom properties are written after this commit, so they are not
        // part of the transaction.
        DG.DB.Connection.CommitTrans("saveItem");

        // The tracking link is written with group 1, the group fillItemData reads back.
        if (item.TrackingConfig.ID.Valid)
          UpdateTrackingConfigLink(item.TrackingConfig.ID.Value, item.Item.ID.Value, 1);
        // SaveCustomProperties does nothing when the item carries no custom properties.
        SaveCustomProperties(item, auth);

        return item;
      }
      catch (Exception)
      {
        // The bare throw rethrows the original exception after the rollback.
        DG.DB.Connection.RollbackTrans("saveItem");
        throw;
      }
    }

    /// <summary>
    /// Keeps the item's note record in step with Remarks. If there is no note yet, a new one is
    /// inserted and its ID stored on the item. If a note exists and the text changed, the existing
    /// note is first copied into ICItemNoteDetails and then overwritten. If the text is unchanged,
    /// nothing is written.
    /// </summary>
    private void SaveNote(string previousNote, string user, ref ItemData item)
    {


      try
      {
        DG.DB.SQLString sqln = new DG.DB.SQLString();
        DG.DB.SQLStatement sqlst = new DG.DB.SQLStatement();
        // Same condition saveItem uses to enter its note block, so there are remarks to save or a
        // note already exists.
        if ((item.Remarks.Valid && !string.IsNullOrEmpty(item.Remarks.Value)) || item.NoteID != DG.DB.Utils.Basic.IDNull)
        {
          // Update or Insert single item
          sqlst.Reset("ICItemNotes");
          sqlst.addString("Note", item.Remarks.Value);
          sqlst.addString("UpdatorID", user);
          sqlst.addPreparedString("LastUpdate", "GetDate()");
          // IDNull marks an item without a note, and such an item gets a new note row.
          if (item.NoteID == DG.DB.Utils.Basic.IDNull)
          {
            sqlst.addString("CreatorID", user);
            sqlst.addPreparedString("CreateDate", "GetDate()");
            // true asks ExecuteStatement to return the new row's ID, which becomes the item's
            // NoteID.
            item.NoteID = DG.DB.Connection.ExecuteStatement(sqlst, DG.DB.SQLStatement.StatementType.Insert,true);
          }
          else if (!previousNote.Equals(item.Remarks.Value))
          {
            // Add to note detail records
            if (!string.IsNullOrEmpty(previousNote))
            {
              // The current note is copied as a detail row with TypeID 1 before it is updated.
              // Doing the update first would archive the new text instead of the old one. The copy
              // is skipped when the previous remarks were empty.
              sqln.Append("INSERT INTO ICItemNoteDetails (NoteID, Note, TypeID, CreatorID, CreateDate, UpdatorID, LastUpdate) ");
              sqln.Append("SELECT NoteID, Note, 1 [TypeID], CreatorID, LastUpdate, UpdatorID, LastUpdate FROM ICItemNotes WHERE NoteID = [@NoteID]");
              sqln.addInt("@NoteID", item.NoteID);
              DG.DB.Connection.ExecuteSQLString(sqln);
            }

            // Update note
            sqlst.Where.Append("NoteID = [@NoteID]");
            // The update reuses the columns set above but not CreatorID or CreateDate, which are
            // only added on insert, so the original creator and date are kept.
            sqlst.Where.addInt("@NoteID", item.NoteID);
            DG.DB.Connection.ExecuteStatement(sqlst, DG.DB.SQLStatement.StatementType.Update, false);
            
          }
        }

      }
      catch (Exception ex)
      {
        throw new Exception("WS_Item.SaveNote, " + ex.Message);
      }
    }

    /// <summary>
    /// Creates or updates the link between a tracking configuration and a record through
    /// SH_TGUpdateLinks. saveItem calls it with the item ID and group 1.
    /// </summary>
    private void UpdateTrackingConfigLink( int lTrackingConfigID, int lLinkID, int lTrackingGroupID )
    {
      DG.DB.Command SHTGUpdateLinks = new DG.DB.Command();
      SHTGUpdateLinks.SetProcedure( "SH_TGUpdateLinks", 4 );
      // The new link's ID comes back as an output parameter; nothing here reads it.
      SHTGUpdateLinks.AddDouble( "@ShTrackingConfigLinkID", 0, DG.DB.Command.ParameterDirection.Output );
      SHTGUpdateLinks.AddID( "@ShTrackingConfigID", lTrackingConfigID );
      SHTGUpdateLinks.AddID( "@LinkID", lLinkID );
      SHTGUpdateLinks.AddID( "@ShTrackingGroupID", lTrackingGroupID );

      DG.DB.Connection.ExecuteCommand( SHTGUpdateLinks );
    }

    /// <summary>
    /// Applies every valid field to an existing item–vendor link in one transaction, recording
    /// vendor manufacturer numbers as related numbers along the way. Because item and vendor are
    /// resolved after BeginTrans, a lookup failure also reaches the rollback.
    /// </summary>
    public ItemVendorData saveItemVendor( ItemVendorData itemVendor, AuthInfo auth )
    {
      try
      {
        DG.DB.Connection.BeginTrans( "saveItemVendor" );
        WS_Utils.ensureItemID( ref itemVendor.Item );
        WS_Utils.ensureVendorID( ref itemVendor.Vendor );

        #region Related Vendor Number

        // Check if related numbers exists before update
        if (itemVendor.VendorMfgNumber.Valid)
        {
          DG.DB.Results rs;

          //Check for existing vendor mfg number, not equal existing mfg
          DG.DB.SQLString sql = new DG.DB.SQLString();
          // Checks whether the link's current manufacturer number is already among the pair's
          // related numbers. The comparison uses UPPER, so case is ignored.
          sql.Append("SELECT DISTINCT MfgNumber FROM ICItemVendors ");
          sql.Append("WHERE ItemID = [@ItemID] and VendorID = [@VendorID] ");
          sql.Append("AND UPPER(MfgNumber) IN (SELECT UPPER(MfgNumber) FROM ICItemVendorMfgNumbers WHERE ItemID = [@ItemID] and VendorID = [@VendorID])");
          sql.addInt("@ItemID", itemVendor.Item.ID.Value);
          sql.addInt("@VendorID", itemVendor.Vendor.ID.Value);
          if (!DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
          {
            //Stash vendor mfg no. where it's not equal to existing mfg
            DG.DB.Connection.CloseResults(rs);
            sql.Reset();
            sql.Append("SELECT MfgNumber FROM ICItemVendorMfgNumbers ");
            sql.Append("WHERE ItemID = [@ItemID] and VendorID = [@VendorID]");
            sql.addInt("@ItemID", itemVendor.Item.ID.Value);
            sql.addInt("@VendorID", itemVendor.Vendor.ID.Value);

            // When the current number isn't recorded, the pair has a non-empty related number, and
            // that number differs from the incoming one regardless of case, the incoming number is
            // inserted as a new related number. For example, stored related "abc-1" and incoming
            // "ABC-1" count as equal, so nothing is inserted.
            if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs) && rs.FieldValueString("MfgNumber").Length > 0
              && rs.FieldValueString("MfgNumber").ToUpper() != itemVendor.VendorMfgNumber.Value.ToUpper())
            {
              DG.DB.SQLStatement SQL_rln = new DG.DB.SQLStatement("ICItemVendorMfgNumbers");
              SQL_rln.addInt("ItemID", itemVendor.Item.ID.Value);
              SQL_rln.addInt("VendorID", itemVendor.Vendor.ID.Value);
              SQL_rln.addString("MfgNumber", itemVendor.VendorMfgNumber.Value);
              SQL_rln.addString("CreatorID", auth.User);
              SQL_rln.addString("UpdatorID", auth.User);
              SQL_rln.addString("CreateDate", DateTime.Now.ToString());
              SQL_rln.addString("LastUpdate", DateTime.Now.ToString());
              DG.DB.Connection.ExecuteStatement(SQL_rln, DG.DB.SQLStatement.StatementType.Insert, false);
            }
          }

          DG.DB.Connection.CloseResults(rs);
        }

        #endregion Related Vendor Number

        // Each valid field adds one column; invalid fields leave their columns unchanged.
        DG.DB.SQLStatement ivUpdateStatement = new DG.DB.SQLStatement( "ICItemVendors" );

        if ( itemVendor.ConvFactor.Valid )
          ivUpdateStatement.addDouble("ConvFactor", (double)itemVendor.ConvFactor.Value);

				if ( itemVendor.Cost.Valid )
					ivUpdateStatement.addDouble( "Cost", (double)itemVendor.Cost.Value );

        if ( itemVendor.LeadTime.Valid )
          ivUpdateStatement.addInt( "LeadTime", itemVendor.LeadTime.Value );

        if ( itemVendor.MinOrder.Valid )
          ivUpdateStatement.addDouble("MinOrder", (double)itemVendor.MinOrder.Value);

        if ( itemVendor.Preferred.Valid )
          ivUpdateStatement.addBool( "Preferred", itemVendor.Preferred.Value );

        if ( itemVendor.PurchaseUM.Valid )
          ivUpdateStatement.addString( "PurchaseUM", itemVendor.PurchaseUM.Value );

        if ( itemVendor.VendorMfgNumber.Valid )
          ivUpdateStatement.addString( "MfgNumber", itemVendor.VendorMfgNumber.Value );

        // Both keys restrict the update to one link. A pair with no link row updates nothing.
        ivUpdateStatement.Where.Append( "ItemID=[@ItemID] AND VendorID=[@VendorID]" );
        ivUpdateStatement.Where.addInt( "@ItemID", itemVendor.Item.ID.Value );
        ivUpdateStatement.Where.addInt( "@VendorID", itemVendor.Vendor.ID.Value );

        DG.DB.Connection.ExecuteStatement( ivUpdateStatement, DG.DB.SQLStatement.StatementType.Update );
        DG.DB.Connection.CommitTrans( "saveItemVendor" );

        return itemVendor;
      }
      catch ( Exception )
      {
        DG.DB.Connection.RollbackTrans( "saveItemVendor" );
        throw;
      }
    }

    /// <summary>
    /// Saves each custom property of the item as text, updating the existing item–property row or
    /// inserting a new one. It runs after saveItem's commit, one statement per property.
    /// </summary>
    private void SaveCustomProperties(ItemData Item, AuthInfo auth)
    {
      if (Item.CustomProperties == null || Item.CustomProperties.Length == 0)
      {
        return;
      }

      foreach (var customProp in Item.CustomProperties)
      {
        var insertUpdateStatement = new DG.DB.SQLStatement("ICItemCustomProperties");

        // Values are trimmed before saving, so leading and trailing spaces are never stored.
        insertUpdateStatement.addString("TextVal", customProp.Value.Trim());

        // Ojb is needed for WS_UTILS
        var CustomPropObj = new WSTypes.eaCodeType {Code = new WSTypes.String_ex {Valid = true, Value = customProp.Name}};

        // A property without an ID is looked up by name through ensureShAttribute, and then
        // against the item's existing rows for that attribute. A repeated save of the same name
        // therefore updates the row instead of adding a duplicate.
        if (customProp.ID <= 0)
        {
          WS_Utils.ensureShAttribute(ref CustomPropObj);
          customProp.ID = CheckForExistingItemCustomProperty(Item.Item.ID.Value, (int)CustomPropObj.ID);
        }

        // A positive ID, whether supplied or found, updates that row's text only.
        if (customProp.ID > 0)
        {
          // Update stuff
          insertUpdateStatement.Where.Append("ItemCustomPropertyId=[@ItemCustomPropertyId]");
          insertUpdateStatement.Where.addInt("@ItemCustomPropertyId", customProp.ID);
          DG.DB.Connection.ExecuteStatement(insertUpdateStatement, DG.DB.SQLStatement.StatementType.Update);
        }
        else
        {
          // Insert stuff
          insertUpdateStatement.addInt("SHAttributeId", CustomPropObj.ID.Value);
          // The insert links the new row to the resolved attribute and to the item, and records
          // the user as its creator.
          insertUpdateStatement.addInt("ItemID", Item.Item.ID.Value);
          insertUpdateStatement.addString("CreatorId", auth.User);
          DG.DB.Connection.ExecuteStatement(insertUpdateStatement, DG.DB.SQLStatement.StatementType.Insert);
        }
      }
    }

    /// <summary>
    /// Returns the ID of the item's row for an attribute, or 0 when there is none.
    /// SaveCustomProperties reads 0 as a signal to insert.
    /// </summary>
    private int CheckForExistingItemCustomProperty(int ItemID, int AttributeID)
    {
      var itemproperty = 0;
      // Check if customer has this attribute
      var attrSQL = new DG.DB.SQLString();
      attrSQL.Append("SELECT ItemCustomPropertyID FROM ICItemCustomProperties WHERE ItemID = [@ItemID] and SHAttributeId = [@AttributeID]");
      attrSQL.addInt("@ItemID", ItemID);
      attrSQL.addInt("@AttributeID", AttributeID);
      DG.DB.Results rsAttr;
      // Only a positive ID is accepted; any other value leaves the result at 0.
      if (DG.DB.Connection.ExecuteSQLStringWithRs(attrSQL, out rsAttr) && rsAttr.FieldValueInt("ItemCustomPropertyID") > 0)
        itemproperty = rsAttr.FieldValueInt("ItemCustomPropertyID");

      DG.DB.Connection.CloseResults(rsAttr);
      return itemproperty;
    }
    #endregion
  }
}
