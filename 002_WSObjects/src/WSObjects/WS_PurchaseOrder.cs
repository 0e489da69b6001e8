/*
 * Reads, creates and edits purchase orders in the database, and turns submitted receipt and
 * invoice data into PO receipts and AP vouchers through the BL business objects. The readers that
 * return a full order build the header from one joined POOrders row, then _loadPODetails runs one
 * query for the lines and one more per line for its bins. addPurchaseOrder, savePurchaseOrder and
 * setPODetailPrice open a named transaction on the shared static Connection, write the header,
 * then the lines, then call _postOrder, and commit, rolling back if anything throws. For imports,
 * addPurchaseOrderReceiptAndVoucher first runs _allocateReceiptVoucherPODetails to re-split the
 * submitted lines onto PO detail IDs by item code. It then passes them to addPurchaseOrderReceipt
 * and addPurchaseOrderVoucher, which zero the loaded quantities and spread each submitted line
 * over the matching open lines. Most public methods rethrow failures as a new Exception whose
 * message starts with a method name.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.DB;
using seller.importexport.core;
using DG.DB.Utils;
using Newtonsoft.Json;
using BL = DG.EA.BL;

namespace WSObjects
{
	/// <summary>
	/// Has no instance fields; every method works through the static Connection, WS_Utils lookups
	/// and ReturnValues.Errors, so an instance carries no state between calls. The only class here
	/// with fields is the nested PODetailAllocation.
	/// </summary>
	public class WS_PurchaseOrder
	{
		public WS_PurchaseOrder()
		{
		}

        /// <summary>
        /// Registers the PO Processor menu add-ins for the sales order and purchase order screens
        /// and, when a directory is given, the PO export module. Everything is sent as one SQL
        /// batch whose placeholders are bound after the text is complete.
        /// </summary>
        public void insertPOPMenuLinks(WSTypes.String_ex POProcessorDir, WSTypes.String_ex AddInFileName)
        {
            try
            {
                SQLString strSQL = new SQLString();
                // The batch uses Co_InsertAddIn when that procedure exists and
                // Co_InsertListDialogAddIn otherwise. On the first path the two DELETEs remove any
                // earlier registration with the same names first, so running this again replaces
                // the entries rather than adding a second pair.
                strSQL.Append("IF " +
                    " EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[Co_InsertAddIn]') AND type in (N'P', N'PC')) " +
                    " BEGIN " +
                    "   DELETE FROM CoAddIns WHERE DestKeyName = 'SO_ORDERS' AND AddInName = 'POProcessorSO' AND DisplayName = 'PO Processor' " +
                    "   DELETE FROM CoAddIns WHERE DestKeyName = 'PO_ORDERS' AND AddInName = 'POProcessorPO' AND DisplayName = 'PO Processor' " +
                    "   EXEC Co_InsertAddIn 'POProcessorSO', 'PO Processor', 1, 'SO_ORDERS', 0, [@AddInFileName], 1, 'POOrders', 'Create', 'Automates purchase pricing and creates electronic POs' " +
                    "   EXEC Co_InsertAddIn 'POProcessorPO', 'PO Processor', 1, 'PO_ORDERS', 0, [@AddInFileName], 1, 'POOrders', 'Edit', 'Automates purchase pricing and creates electronic POs' " +
                    " END ELSE IF " +
                    " EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[Co_InsertListDialogAddIn]') AND type in (N'P', N'PC')) " +
                    " BEGIN EXEC Co_InsertListDialogAddIn 'SO_ORDERS', 'POProcessorSO', 'PO Processor', [@AddInFileName], '1', 'POOrders', 'Create', 'Automates purchase pricing and creates electronic POs' " +
                    "       EXEC Co_InsertListDialogAddIn 'PO_ORDERS', 'POProcessorPO', 'PO Processor', [@AddInFileName], '1', 'POOrders', 'Edit', 'Automates purchase pricing and creates electronic POs' " +
                    " END");
                // The export module is an upsert keyed on ModuleName: the first run inserts the
                // SHExportModules row, and later runs only repoint FileName, so moving the install
                // directory updates the stored path without creating a duplicate module.
                if (POProcessorDir.Valid && !string.IsNullOrEmpty((string)POProcessorDir))
                {
                    strSQL.Append(" IF NOT EXISTS (SELECT * FROM SHExportModules WHERE ModuleName = 'POProcessorPOExport') " +
                        "INSERT INTO SHExportModules (Name, Description, TypeID, ModuleName, Configurable, ConfigureCall, ExportCall, FileName, BatchCapable, ConfigString, ExportModes) VALUES " +
                        "('PO Processor PO Export', 'PO Processor PO Export Module', 1, 'POProcessorPOExport', 1, 'Config', 'Export', [@POExportPath], 0, ',,,,1', 3) " +
                        "ELSE " +
                        "UPDATE SHExportModules SET FileName = [@POExportPath] WHERE ModuleName = 'POProcessorPOExport'");
                    // Path.Combine adds the directory separator when needed, so a directory of
                    // "Tools" gives "Tools\POProcessorPOExport.dll" on Windows. This parameter is
                    // added only inside this branch, because the [@POExportPath] placeholder
                    // appears only in the text appended here.
                    strSQL.addString("@POExportPath", System.IO.Path.Combine((string)POProcessorDir, "POProcessorPOExport.dll"));
                }
                // Both add-in procedure calls share one [@AddInFileName] placeholder, so it is
                // bound once after all text is appended. A null, empty or invalid AddInFileName
                // falls back to "POProcessor.lnk".
                strSQL.addString("@AddInFileName", (!string.IsNullOrEmpty((string)AddInFileName) && AddInFileName.Valid ? AddInFileName.Value : "POProcessor.lnk"));
                // A single round trip runs the whole batch, including the conditional add-in block
                // and the optional export-module upsert.
                Connection.ExecuteSQLString(strSQL);
            }
            catch (Exception theException)
            {
                // Only the original message survives the rethrow; the new Exception does not carry
                // the original type or stack trace.
                throw new Exception("WS_PurchaseOrders.insertPOPMenuLinks, " + theException.Message);
            }
        }

		/// <summary>
		/// Returns the number and ID of every PO whose LastUpdate falls in the window from the
		/// caller's stamp up to the server's current time, plus a new stamp for the caller to pass
		/// on the next call. _saveOrderHeaderChanges sets LastUpdate on every save, which is what
		/// makes saved orders show up here.
		/// </summary>
		public PurchaseOrderListData getPurchaseOrderList(string lastTimeStamp)
		{
			try 
			{
				PurchaseOrderListData thePurchaseOrderListData = new PurchaseOrderListData();
				// Captured on this machine before the query runs, so the next call's window begins
				// no later than the moment this query was issued, by this machine's clock.
				DateTime syncTimeStamp = DateTime.Now;
				DateTime theLastTimeStamp = WS_Utils.TimeFromStamp (lastTimeStamp);

				Results POIDResults;
				// The last stamp is formatted into the SQL text by Basic.GetSQLDateString rather
				// than bound. BETWEEN is inclusive at both ends, so a PO updated exactly at the
				// stamp appears both in this call and in the previous one. If GetResults returns
				// false the list stays empty.
				if (Connection.GetResults("SELECT POID, PONumber FROM POOrders WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(theLastTimeStamp) + "' AND GETDATE()", out POIDResults))
				{
					while (POIDResults.HasMoreRecords())
					{
						PurchaseOrderListDetail thePurchaseOrderListDetail = new PurchaseOrderListDetail();
						// FilleaCode fills the eaCodeType from two columns, the ID from POID and
						// the code from PONumber.
						WS_Utils.FilleaCode(ref thePurchaseOrderListDetail.PONumber, POIDResults, "POID","PONumber");
						thePurchaseOrderListData.addDetail(thePurchaseOrderListDetail);

						POIDResults.MoveNext();
					}
				}
			
				// Reached whether or not GetResults succeeded, so the results object is closed on
				// both paths.
				Connection.CloseResults(POIDResults);

				// The stamp returned is the one taken before the query, not the time the list was
				// finished.
				thePurchaseOrderListData.TimeStamp = WS_Utils.StampFromTime (syncTimeStamp);

				return thePurchaseOrderListData;
			}
			catch(Exception theException)
			{
				throw new Exception("WS_PurchaseOrders.getPurchaseOrder, " + theException.Message);
			}
		}

        /// <summary>
        /// Returns every PO whose number contains the given code, each with its lines and bins
        /// loaded through _loadPODetails. When the ID is valid, the number is looked up first,
        /// because the filter is on the number text. Custom properties are not loaded here, unlike
        /// getPurchaseOrder.
        /// </summary>
        public PurchaseOrderData [] getPurchaseOrders(WSTypes.eaCodeType PurchaseOrderNumber)
        {
            try
            {
                if (PurchaseOrderNumber.ID.Valid)
                {
                    WS_Utils.ensurePONumber(ref PurchaseOrderNumber);
                }

                // The code is wrapped in % on both sides, so a code of "1002" matches "PO1002" and
                // "10020" alike. Any % or _ typed in the code also acts as a LIKE wildcard.
                string strPOID = "%" + PurchaseOrderNumber.Code.Value.ToString() + "%";

                SQLString strSQL = new SQLString();
                strSQL.Append("SELECT pos.Status, po.*, " +
                    " vn.VendorNumber, " +
                    " wh.Warehouse, " +
                    " st.Warehouse AS ShipTo, " +
                    " sp.ShipMethod " +
                    " FROM POOrders po LEFT JOIN APVendors vn ON po.VendorID = vn.VendorID " +
                    " LEFT JOIN ICWarehouses wh ON po.WarehouseID = wh.WarehouseID " +
                    " LEFT JOIN ICWarehouses st ON po.ShipToID = st.WarehouseID " +
                    " LEFT JOIN POStatuses pos ON pos.StatusID = po.StatusID " +
                    " LEFT JOIN SHShipMethods sp ON po.ShipMethodID = sp.ShipMethodID " +
                    " WHERE po.PoNumber Like [@POID] ");
                // The third argument gives the parameter length, taken from the padded pattern so
                // the wildcards fit.
                strSQL.addString("@POID", strPOID, strPOID.Length);

                Results rsPO;
                PurchaseOrderData[] arrPOs = new PurchaseOrderData[0];

                if (Connection.ExecuteSQLStringWithRs(strSQL, out rsPO))
                {
                    // The array is sized from RecordCount up front, and the loop advances the
                    // recordset once per slot with MoveNext at the end of each pass. An empty
                    // result or a failed query returns a zero-length array, not null.
                    int recordCount = rsPO.RecordCount();
                    arrPOs = new PurchaseOrderData[recordCount];

                    for (int i = 0; i < recordCount; i++)
                    {
                        arrPOs[i] = new PurchaseOrderData();

                        WS_Utils.FilleaCode(ref arrPOs[i].PONumber, rsPO, "POID", "PONumber");
                        WS_Utils.FilleaCode(ref arrPOs[i].Vendor, rsPO, "VendorID", "VendorNumber");
                        WS_Utils.FilleaCode(ref arrPOs[i].Warehouse, rsPO, "WarehouseID", "Warehouse");
                        arrPOs[i].Description       = (WSTypes.String_ex) rsPO.NZFieldValueString("Description");
                        arrPOs[i].optDate           = (WSTypes.DateTime_ex) rsPO.NZFieldValueDateTime("Date");
                        arrPOs[i].optRequestDate    = (WSTypes.DateTime_ex)rsPO.NZFieldValueDateTime("ReqDate");
                        // Only ShipToTypeID 2 sets DropShipToCustomer to true; 1 or any other
                        // value gives false.
                        arrPOs[i].DropShipToCustomer = rsPO.NZFieldValueInt("ShipToTypeID") == 2 ? (WSTypes.Bool_ex)true : (WSTypes.Bool_ex)false;
                        WS_Utils.FilleaCode(ref arrPOs[i].ShipToWarehouse, rsPO, "ShipToID", "ShipTo");  //actually the warehouse or the customer
                        arrPOs[i].optShipToName     = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToName");
                        arrPOs[i].optShipToATTN     = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToAttn");
                        arrPOs[i].optShipToStreet   = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToAddress");
                        arrPOs[i].optShipToCity     = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToCity");
                        arrPOs[i].optShipToState    = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToState");
                        arrPOs[i].optShipToZip      = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToZip");
                        arrPOs[i].optShipToCountry  = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToCountry");
                        arrPOs[i].optShipToTypeID   = (WSTypes.Int_ex)rsPO.NZFieldValueInt("ShipToTypeID");  //1:warehouse, 2:customer
                        arrPOs[i].Remarks           = (WSTypes.String_ex) rsPO.NZFieldValueString("Remarks");
                        arrPOs[i].Locked            = (WSTypes.Bool_ex) rsPO.NZFieldValueBool("Locked");
                        WS_Utils.FilleaCode(ref arrPOs[i].optShipMethod, rsPO, "ShipMethodID", "ShipMethod");
                        WS_Utils.FilleaCode(ref arrPOs[i].Status, rsPO, "StatusID", "Status");
                        WS_Utils.FilleaCode(ref arrPOs[i].optPOMajor, rsPO, "POID", "POMajor");  //populate POMajor with POID to avoid querying twice
                        // Runs two or more extra queries per PO while rsPO is still open, so a
                        // search that matches many orders costs one query for the header list plus
                        // one for each order's lines and one for each line's bins.
                        _loadPODetails(arrPOs[i]);
                        rsPO.MoveNext();
                    }
                }
                Connection.CloseResults(rsPO);
                return arrPOs;
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrders.getPurchaseOrder, " + theException.Message);
            }
        }

        /// <summary>
        /// Finds all rows whose POMajor equals the given number and returns the one with the
        /// highest POMinor. For example, rows with POMinor 0, 1 and 2 yield the POMinor 2 row.
        /// Lines, bins and custom properties are loaded for the row found.
        /// </summary>
        public PurchaseOrderData getLatestPurchaseOrderRevisionByPOMajor(WSTypes.eaCodeType PurchaseOrderNumber)
        {
            try
            {
                if (PurchaseOrderNumber.ID.Valid)
                {
                    WS_Utils.ensurePONumber(ref PurchaseOrderNumber);
                }

                // Unlike getPurchaseOrders, no wildcards are added, so this is an exact match on
                // POMajor.
                string strPOID = PurchaseOrderNumber.Code.Value.ToString();

                SQLString strSQL = new SQLString();
                // Every row has the same POMajor because of the WHERE clause, so the ORDER BY is
                // decided by POMinor descending and TOP 1 keeps the newest revision.
                strSQL.Append("SELECT TOP 1 pos.Status, po.*, " +
                    " vn.VendorNumber, " +
                    " wh.Warehouse, " +
                    " st.Warehouse AS ShipTo, " +
                    " sp.ShipMethod " +
                    " FROM POOrders po LEFT JOIN APVendors vn ON po.VendorID = vn.VendorID " +
                    " LEFT JOIN ICWarehouses wh ON po.WarehouseID = wh.WarehouseID " +
                    " LEFT JOIN ICWarehouses st ON po.ShipToID = st.WarehouseID " +
                    " LEFT JOIN POStatuses pos ON pos.StatusID = po.StatusID " +
                    " LEFT JOIN SHShipMethods sp ON po.ShipMethodID = sp.ShipMethodID " +
                    " WHERE po.POMajor = [@POID] " +
                    " ORDER BY po.POMajor DESC, po.POMinor DESC ");
                strSQL.addString("@POID", strPOID, strPOID.Length);

                Results rsPO;
                // Stays null when the query fails or finds no row, so callers must check for null.
                // getPurchaseOrder instead returns an empty object in that case.
                PurchaseOrderData thePO = null;

                if (Connection.ExecuteSQLStringWithRs(strSQL, out rsPO))
                {
                    // Only the first row is read; TOP 1 guarantees there is no second one.
                    if (rsPO.RecordCount() > 0)
                    {
                        thePO = new PurchaseOrderData();

                        WS_Utils.FilleaCode(ref thePO.PONumber, rsPO, "POID", "PONumber");
                        WS_Utils.FilleaCode(ref thePO.Vendor, rsPO, "VendorID", "VendorNumber");
                        WS_Utils.FilleaCode(ref thePO.Warehouse, rsPO, "WarehouseID", "Warehouse");
                        thePO.Description = (WSTypes.String_ex) rsPO.NZFieldValueString("Description");
                        thePO.optDate = (WSTypes.DateTime_ex) rsPO.NZFieldValueDateTime("Date");
                        thePO.optRequestDate = (WSTypes.DateTime_ex)rsPO.NZFieldValueDateTime("ReqDate");
                        thePO.DropShipToCustomer = rsPO.NZFieldValueInt("ShipToTypeID") == 2 ? (WSTypes.Bool_ex)true : (WSTypes.Bool_ex)false;
                        WS_Utils.FilleaCode(ref thePO.ShipToWarehouse, rsPO, "ShipToID", "ShipTo");  //actually the warehouse or the customer
                        thePO.optShipToName = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToName");
                        thePO.optShipToATTN = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToAttn");
                        thePO.optShipToStreet = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToAddress");
                        thePO.optShipToCity = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToCity");
                        thePO.optShipToState = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToState");
                        thePO.optShipToZip = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToZip");
                        thePO.optShipToCountry = (WSTypes.String_ex) rsPO.NZFieldValueString("ShipToCountry");
                        thePO.optShipToTypeID = (WSTypes.Int_ex)rsPO.NZFieldValueInt("ShipToTypeID");  //1:warehouse, 2:customer
                        thePO.Remarks = (WSTypes.String_ex) rsPO.NZFieldValueString("Remarks");
                        thePO.Locked = (WSTypes.Bool_ex) rsPO.NZFieldValueBool("Locked");
                        WS_Utils.FilleaCode(ref thePO.optShipMethod, rsPO, "ShipMethodID", "ShipMethod");
                        WS_Utils.FilleaCode(ref thePO.Status, rsPO, "StatusID", "Status");
                        WS_Utils.FilleaCode(ref thePO.optPOMajor, rsPO, "POID", "POMajor");  //populate POMajor with POID to avoid querying twice
                        _loadPODetails(thePO);
                        _LoadPOCustomProperties(thePO);
                    }
				}
                Connection.CloseResults(rsPO);
                return thePO;
			}
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrders.getLatestPurchaseOrderRevisionByPOMajor, " + theException.Message);
            }
        }

        /// <summary>
        /// Returns open POs (StatusID 1) for a vendor whose name matches regardless of case. Each
        /// entry carries only the PO number, vendor and status; lines are not loaded. The inner
        /// joins drop any PO whose vendor or status row is missing.
        /// </summary>
        public PurchaseOrderData [] getPurchaseOrdersByVendor(string vendor)
        {
            try
			{
                SQLString strSQL = new SQLString();
                strSQL.Append("SELECT DISTINCT o.POID, o.PONumber, v.VendorID, v.VendorName, o.StatusID, os.Status " +
                    "FROM POOrders o " +
                    "  JOIN APVendors v ON o.VendorID = v.VendorID " +
                    "  JOIN POStatuses os on o.StatusID = os.StatusID " +
                    "WHERE o.StatusID = 1 AND Lower([VendorName]) = LOWER([@Vendor])");
                strSQL.addString("@Vendor", vendor);

                Results dbResult;
                // A failed query leaves this zero-length array as the result.
                PurchaseOrderData[] arrPOs = new PurchaseOrderData[0];

                if (Connection.ExecuteSQLStringWithRs(strSQL, out dbResult))
                {
                    int recordCount = dbResult.RecordCount();
                    arrPOs = new PurchaseOrderData[recordCount];

					for(int i = 0; i < recordCount; i++)
					{
                        arrPOs[i] = new PurchaseOrderData();

                        WS_Utils.FilleaCode(ref arrPOs[i].PONumber, dbResult, "POID", "PONumber");
						WS_Utils.FilleaCode(ref arrPOs[i].Vendor, dbResult, "VendorID", "VendorName");//VendorName is just a dummy value
                        WS_Utils.FilleaCode(ref arrPOs[i].Status, dbResult, "StatusID", "Status");

                        dbResult.MoveNext();
					}
                }
                Connection.CloseResults(dbResult);
                return arrPOs;
			}
			catch(Exception theException)
			{
                throw new Exception("WS_PurchaseOrders.getPurchaseOrdersByVendor, " + theException.Message);
			}
        }

        public PurchaseOrderData[] getPurchaseOrdersReceivableByVendor(string vendor, bool all)
        {
            try
            {
                Results dbResult;
                PurchaseOrderData[] arrPOs = new PurchaseOrderData[0];

                Command cmd = new Command();
                cmd.SetProcedure("WS_POGetReceivable");
                cmd.AddString("@VendorName", vendor);
                cmd.AddBool("@IncludeAllOpen", all);

                if (Connection.ExecuteCommandWithRs(cmd, out dbResult))
                {
                    int recordCount = dbResult.RecordCount();
                    arrPOs = new PurchaseOrderData[recordCount];

                    for (int i = 0; i < recordCount; i++)
                    {
                        arrPOs[i] = new PurchaseOrderData();

                        WS_Utils.FilleaCode(ref arrPOs[i].PONumber, dbResult, "POID", "PONumber");
                        WS_Utils.FilleaCode(ref arrPOs[i].Vendor, dbResult, "VendorID", "VendorName");//VendorName is just a dummy value
                        WS_Utils.FilleaCode(ref arrPOs[i].Status, dbResult, "StatusID", "Status");
                        // In this result the Locked field carries the procedure's IsUnVouchered
                        // column, not the PO's Locked column, so callers reading Locked from this
                        // list get that flag.
                        arrPOs[i].Locked = (WSTypes.Bool_ex)dbResult.FieldValueBool("IsUnVouchered");

                        dbResult.MoveNext();
                    }
                }
                Connection.CloseResults(dbResult);
                return arrPOs;
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrders.getPurchaseOrdersByVendor, " + theException.Message);
            }
        }

        /// <summary>
        /// Lists open POs (StatusID 1) whose SendStatusID is neither 3 nor 4 and that still have at
        /// least one line with quantity left to ship. Each entry carries only number and vendor.
        /// </summary>
        public PurchaseOrderData[] getPurchaseOrdersAwaitingShipment()
        {
            try
            {
                SQLString strSQL = new SQLString();
                // The IN subquery picks lines with open quantity: Quantity 10, Canceled 2, Shipped
                // 7 gives 8 > 7, so the PO qualifies. The join to POOrderDetails repeats each PO
                // once per line, and the GROUP BY folds those back to one row per PO. A NULL
                // SendStatusID fails the != tests under SQL's NULL rules, so such POs are left
                // out.
                strSQL.Append("SELECT o.POID, o.PONumber, v.VendorID, v.VendorName FROM POOrders o JOIN APVendors v ON o.VendorID = v.VendorID " +
                    "  JOIN POOrderDetails d ON o.POID = d.POID " +
                    "  WHERE o.StatusID = 1 AND o.SendStatusID != 3 AND o.SendStatusID != 4 " +
                    "    AND o.POID IN (SELECT POID FROM POOrderDetails WHERE Quantity - Canceled > Shipped) " +
                    " GROUP BY o.POID, o.PONumber, v.VendorID, v.VendorName");

                Results dbResult;
                PurchaseOrderData[] arrPOs = new PurchaseOrderData[0];

                if (Connection.ExecuteSQLStringWithRs(strSQL, out dbResult))
                {
                    int recordCount = dbResult.RecordCount();
                    arrPOs = new PurchaseOrderData[recordCount];

                    for (int i = 0; i < recordCount; i++)
                    {
                        arrPOs[i] = new PurchaseOrderData();

                        WS_Utils.FilleaCode(ref arrPOs[i].PONumber, dbResult, "POID", "PONumber");
                        WS_Utils.FilleaCode(ref arrPOs[i].Vendor, dbResult, "VendorID", "VendorName");//VendorName is just a dummy value

                        dbResult.MoveNext();
                    }
                }
                Connection.CloseResults(dbResult);
                return arrPOs;
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrders.getPurchaseOrdersAwaitingShipment, " + theException.Message);
            }
        }

		/// <summary>
		/// Loads one PO by ID with its lines, bins, custom properties and order message. It accepts
		/// either half of the code pair: a valid ID gets its number looked up, otherwise the ID is
		/// looked up from the number. It returns a new, empty PurchaseOrderData rather than null
		/// when no row matches.
		/// </summary>
		public PurchaseOrderData getPurchaseOrder (WSTypes.eaCodeType PurchaseOrderNumber)
		{
			try 
			{
				if (PurchaseOrderNumber.ID.Valid)
				{
                    WS_Utils.ensurePONumber(ref PurchaseOrderNumber);
				}
				else
				{
                    WS_Utils.ensurePOID(ref PurchaseOrderNumber);
				}

                // The query is keyed on POID, so this cast needs the ID filled in by one of the
                // two lookups above.
                int intPOID = (int)PurchaseOrderNumber.ID;

                SQLString strSQL = new SQLString();

                // added po.Message for email and order notification message text field
                strSQL.Append("SELECT pos.Status, po.*, " +
                    " vn.VendorNumber, " +
                    " wh.Warehouse, " +
                    " st.Warehouse AS ShipTo, " +
                    " sp.ShipMethod, " +
                    " ISNULL((SELECT TOP 1 Message FROM POOrderMessages WHERE POID = po.POID),'') Message " +
                    " FROM POOrders po LEFT JOIN APVendors vn ON po.VendorID = vn.VendorID " +
                    " LEFT JOIN ICWarehouses wh ON po.WarehouseID = wh.WarehouseID " +
                    " LEFT JOIN ICWarehouses st ON po.ShipToID = st.WarehouseID " +
                    " LEFT JOIN POStatuses pos ON pos.StatusID = po.StatusID " +
                    " LEFT JOIN SHShipMethods sp ON po.ShipMethodID = sp.ShipMethodID " +
                    " WHERE po.POID = [@POID] ");
                strSQL.addInt("@POID", intPOID);

                Results rsPO;
                PurchaseOrderData POData = new PurchaseOrderData();

                if (Connection.ExecuteSQLStringWithRs(strSQL, out rsPO))
                {
                    while (rsPO.HasMoreRecords())
                    {

                        WS_Utils.FilleaCode(ref POData.PONumber, rsPO, "POID", "PONumber");
                        WS_Utils.FilleaCode(ref POData.Vendor, rsPO, "VendorID", "VendorNumber");
                        WS_Utils.FilleaCode(ref POData.Warehouse, rsPO, "WarehouseID", "Warehouse");
                        POData.Description = (WSTypes.String_ex)rsPO.NZFieldValueString("Description");
                        POData.optDate = (WSTypes.DateTime_ex)rsPO.NZFieldValueDateTime("Date");
                        POData.optRequestDate = (WSTypes.DateTime_ex)rsPO.NZFieldValueDateTime("ReqDate");
                        POData.DropShipToCustomer = rsPO.NZFieldValueInt("ShipToTypeID") == 2 ? (WSTypes.Bool_ex)true : (WSTypes.Bool_ex)false;
                        WS_Utils.FilleaCode(ref POData.ShipToWarehouse, rsPO, "ShipToID", "ShipTo");  //actually the warehouse or the customer
                        POData.optShipToName = (WSTypes.String_ex)rsPO.NZFieldValueString("ShipToName");
                        POData.optShipToATTN = (WSTypes.String_ex)rsPO.NZFieldValueString("ShipToAttn");
                        POData.optShipToStreet = (WSTypes.String_ex)rsPO.NZFieldValueString("ShipToAddress");
                        POData.optShipToCity = (WSTypes.String_ex)rsPO.NZFieldValueString("ShipToCity");
                        POData.optShipToState = (WSTypes.String_ex)rsPO.NZFieldValueString("ShipToState");
                        POData.optShipToZip = (WSTypes.String_ex)rsPO.NZFieldValueString("ShipToZip");
                        POData.optShipToCountry = (WSTypes.String_ex)rsPO.NZFieldValueString("ShipToCountry");
                        POData.optShipToTypeID = (WSTypes.Int_ex)rsPO.NZFieldValueInt("ShipToTypeID");  //1:warehouse, 2:customer
                        POData.Remarks = (WSTypes.String_ex)rsPO.NZFieldValueString("Remarks");
                        POData.Locked = (WSTypes.Bool_ex)rsPO.NZFieldValueBool("Locked");
                        WS_Utils.FilleaCode(ref POData.optShipMethod, rsPO, "ShipMethodID", "ShipMethod");
                        WS_Utils.FilleaCode(ref POData.Status, rsPO, "StatusID", "Status");
                        WS_Utils.FilleaCode(ref POData.optPOMajor, rsPO, "POID", "POMajor");  //populate POMajor with POID to avoid querying twice
                        // The Message column is the first POOrderMessages row for the PO, or ''
                        // through ISNULL when there is none. It is trimmed here.
                        // _saveOrderHeaderChanges keeps at most one message per PO by deleting
                        // before it inserts.
                        POData.Message = (WSTypes.String_ex)rsPO.NZFieldValueString("Message").Trim();
                        _loadPODetails(POData);
                        // Custom properties are loaded after the lines; the two loaders are
                        // independent and both resolve the PO number again through ensurePONumber.
                        _LoadPOCustomProperties(POData);
                        rsPO.MoveNext();
                    }
                }
                Connection.CloseResults(rsPO);
                return POData;
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrders.getPurchaseOrder, " + theException.Message);
            }
        }

		/// <summary>
		/// Creates a PO and its lines in one transaction. The header is inserted first to get the
		/// new POID, then each line is added under that ID, and PO_PostOrder runs last. Any failure
		/// rolls back everything, including the header. Details must not be null: there is no null
		/// check here, so a null list throws and ends in rollback.
		/// </summary>
		public WSTypes.eaCodeType addPurchaseOrder (PurchaseOrderData POData, string sUser)
		{
			try
			{
				Connection.BeginTrans ("WS_PurchaseOrder.addPurchaseOrder");

				WSTypes.eaCodeType thePONumber = _addOrderHeader (POData, sUser);
				
				for (int i = 0; i < POData.Details.Length; i++)
				{
					// Lines are renumbered 1..n in array order whatever DetailID the caller sent,
					// so three lines become DetailIDs 1, 2 and 3. The value is written back into
					// the caller's array.
					POData.Details[i].DetailID.Value = i + 1;
					_addOrderDetail (thePONumber, ref POData.Details[i]);
				}
				
				// Posting runs inside the same transaction after all lines exist, so a posting
				// failure also removes the new header and lines.
				_postOrder (thePONumber);

				Connection.CommitTrans ("WS_PurchaseOrder.addPurchaseOrder");

                POData.PONumber = thePONumber;
                // The number is resolved again from the database after the commit, so the caller
                // gets the stored PO number rather than whatever Code it sent.
                WS_Utils.ensurePONumber(ref POData.PONumber);

				return POData.PONumber;
			}
			catch(Exception theException)
			{
				// The rollback uses the same transaction name as BeginTrans and CommitTrans above.
				Connection.RollbackTrans ("WS_PurchaseOrder.addPurchaseOrder");

				throw new Exception("WS_PurchaseOrders.addPurchaseOrder, " + theException.Message);
			}
		}

		/// <summary>
		/// Updates an existing PO in one transaction: header fields, then each submitted line
		/// (updated in place, or added when its DetailID is not yet on the PO), then PO_PostOrder.
		/// A null Details array saves the header alone. Lines already on the PO but missing from
		/// Details are left as they are.
		/// </summary>
		public WSTypes.eaCodeType savePurchaseOrder (PurchaseOrderData PurchaseOrder, string sUser)
		{
			WSTypes.eaCodeType PONumber;

			try 
			{
				Connection.BeginTrans ("WS_PurchaseOrder.savePurchaseOrder");

				// The PO must already exist; ensurePOID resolves its ID from the number when only
				// the code is sent, and both header updates below are keyed on that ID.
				WS_Utils.ensurePOID(ref PurchaseOrder.PONumber);
				// _saveOrderHeaderChanges and _saveOrderHeader each issue their own UPDATE on the
				// same POOrders row, covering different columns, so together they make up the full
				// header save.
				_saveOrderHeaderChanges (PurchaseOrder);
				_saveOrderHeader (PurchaseOrder, sUser);
				PONumber = PurchaseOrder.PONumber;

				if (PurchaseOrder.Details != null)
				{
					for (int i = 0; i < PurchaseOrder.Details.Length; i++)
					{
						_saveOrderDetail (PONumber, ref PurchaseOrder.Details[i]);
					}
				}

				// Posting runs after every line write, inside the transaction, so it sees the
				// final state of all lines.
				_postOrder (PONumber);

				Connection.CommitTrans ("WS_PurchaseOrder.savePurchaseOrder");

				// The returned code gets its number resolved for the caller, as addPurchaseOrder
				// does.
				WS_Utils.ensurePONumber(ref PONumber);
			}
			catch(Exception theException)
			{
				Connection.RollbackTrans ("WS_PurchaseOrder.savePurchaseOrder");

				throw new Exception("WS_PurchaseOrders.savePurchaseOrder, " + theException.Message);
			}

			return PONumber;

		}

		// The header fields _saveOrderHeader leaves alone: vendor, warehouse, customer, dates, ship-to, ship method and message.
		private void _saveOrderHeaderChanges (PurchaseOrderData POData)
		{
			// Builds the UPDATE from only the fields whose Valid flag is set, so an unset field
			// keeps its stored value. Code references such as vendor, warehouse and ship method
			// are resolved to IDs before being written.
			SQLStatement POStatement = new SQLStatement ("POOrders");
			if (POData.Vendor.Valid)
			{
				WS_Utils.ensureVendorID(ref POData.Vendor);
				POStatement.addInt ("VendorID", (int)POData.Vendor.ID);
			}
			if (POData.Warehouse.Valid)
			{
				WS_Utils.ensureWarehouseID(ref POData.Warehouse);
				POStatement.addInt ("WarehouseID", (int)POData.Warehouse.ID);
			}
			if (POData.Customer.Valid)
			{
				WS_Utils.ensureCustomerID(ref POData.Customer);
				POStatement.addInt ("CustomerID", (int)POData.Customer.ID);
			}
			if (POData.optDate.Valid)
			{
				POStatement.addDateTime ("Date", POData.optDate.Value);
			}
			if (POData.optRequestDate.Valid)
			{
				POStatement.addDateTime ("ReqDate", POData.optRequestDate.Value);
			}
			// With drop-ship set, the ship-to points at optShipToCustomer when it is given, else
			// at the order's Customer. Customer was already resolved above whenever it is Valid,
			// so its ID can be used here as is.
			if (POData.DropShipToCustomer.Valid && POData.DropShipToCustomer.Value)
			{
				POStatement.addInt ("ShipToTypeID", 2);  //ship to customer
				if (POData.optShipToCustomer.Valid)
				{
					WS_Utils.ensureCustomerID(ref POData.optShipToCustomer);
					POStatement.addInt ("ShipToID", (int)POData.optShipToCustomer.ID);
				}
				else if (POData.Customer.Valid)
				{
					POStatement.addInt ("ShipToID", (int)POData.Customer.ID);
				}
			}
			else if (POData.DropShipToCustomer.Valid && POData.ShipToWarehouse.Valid)
			{
				WS_Utils.ensureWarehouseID(ref POData.ShipToWarehouse);
				POStatement.addInt ("ShipToTypeID", 1);  //ship to warehouse
				POStatement.addInt ("ShipToID", (int)POData.ShipToWarehouse.ID);
			}
			if (POData.optShipToName.Valid)
			{
				POStatement.addString ("ShipToName", POData.optShipToName.Value);
			}
			if (POData.optShipToATTN.Valid)
			{
				POStatement.addString ("ShipToAttn", POData.optShipToATTN.Value);
			}
			if (POData.optShipToStreet.Valid)
			{
				POStatement.addString ("ShipToAddress", POData.optShipToStreet.Value);
			}
			if (POData.optShipToCity.Valid)
			{
				POStatement.addString ("ShipToCity", POData.optShipToCity.Value);
			}
			if (POData.optShipToState.Valid)
			{
				POStatement.addString ("ShipToState", POData.optShipToState.Value);
			}
			if (POData.optShipToZip.Valid)
			{
				POStatement.addString ("ShipToZip", POData.optShipToZip.Value);
			}
			if (POData.optShipToCountry.Valid)
			{
				POStatement.addString ("ShipToCountry", POData.optShipToCountry.Value);
			}
			if (POData.optShipMethod.Valid)
			{
				WS_Utils.ensureShipMethodID(ref POData.optShipMethod);
				POStatement.addInt ("ShipMethodID", (int)POData.optShipMethod.ID);
			}
			// LastUpdate is set on every save, which is what getPurchaseOrderList and
			// getPurchaseOrderListBySentId use to find changed orders.
			POStatement.addPreparedString ("LastUpdate", "GETDATE()");

			POStatement.Where.Append("POID=[@POID]");
			POStatement.Where.addInt("@POID", POData.PONumber.ID.Value);
			// Because LastUpdate is always in the SET list, the statement never has an empty SET
			// even when no other field is Valid.
			Connection.ExecuteStatement (POStatement, SQLStatement.StatementType.stUpdate);

			// A Valid Message always deletes the stored message. It is re-inserted only when it
			// has non-blank text, so a Valid message of "   " clears it. The inserted text is the
			// untrimmed value. A message that is not Valid leaves POOrderMessages alone.
			if (POData.Message.Valid)
			{
				SQLString strSQL = new SQLString();
				strSQL.Append("DELETE FROM POOrderMessages WHERE POID = [@POID] ");
				if (POData.Message.Value.Trim().Length > 0)
				{
					strSQL.Append("INSERT INTO POOrderMessages (POID, Message) VALUES ([@POID], [@Message])");
					strSQL.addString("@Message", POData.Message.Value);
				}
				// Both the DELETE and the optional INSERT use the one [@POID] parameter, bound
				// after the text is assembled.
				strSQL.addInt("@POID", POData.PONumber.ID.Value);
				Connection.ExecuteSQLString(strSQL);
			}
		}

		// Saves a line's changes; a line the PO does not have yet is added after its last line.
		private void _saveOrderDetail (WSTypes.eaCodeType PONumber, ref PurchaseOrderDetail dt)
		{
			// A line counts as new when its DetailID is not Valid or no POOrderDetails row has
			// that POID and DetailID. The PO's ID is concatenated into this SQL text rather than
			// bound.
			if (!dt.DetailID.Valid || Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM POOrderDetails WHERE POID = " + PONumber.ID.Value + " AND DetailID = " + dt.DetailID.Value) == 0)
			{
				// New lines get the next number after the highest on the PO: existing DetailIDs 1,
				// 2 and 5 give 6, and a PO with no lines gives ISNULL(NULL,0)+1 = 1.
				// _addOrderDetail then needs the full line data (item, warehouse, quantity,
				// price), not just changed fields.
				dt.DetailID = Connection.GetSingleDBValueInt("SELECT ISNULL(MAX(DetailID), 0) + 1 FROM POOrderDetails WHERE POID = " + PONumber.ID.Value);
				_addOrderDetail (PONumber, ref dt);
				return;
			}

			SQLStatement DetailStatement = new SQLStatement ("POOrderDetails");
			if (dt.Item.Valid)
			{
				WS_Utils.ensureItemID(ref dt.Item);
				DetailStatement.addInt ("ItemID", (int)dt.Item.ID);
			}
			if (dt.Description.Valid)
			{
				DetailStatement.addString ("Description", dt.Description.Value);
			}
			if (dt.Quantity.Valid)
			{
				DetailStatement.addDouble ("Quantity", (double)dt.Quantity.Value);
			}
			if (dt.Canceled.Valid)
			{
				DetailStatement.addDouble ("Canceled", (double)dt.Canceled.Value);
			}
			// The UpdateVendorCost flag is set by a separate statement that runs before the main
			// UPDATE, while the old price is still stored. With a stored 10.00 and a new 12.00 the
			// flag is set; resending 10.00 leaves the flag alone. Reversing the two statements
			// would compare the new price with itself.
			if (dt.Price.Valid)
			{
				// a new price updates the vendor's cost, as setPODetailPrice does
				SQLString strSQL = new SQLString();
				strSQL.Append("UPDATE POOrderDetails SET UpdateVendorCost = 1 WHERE POID = [@POID] AND DetailID = [@DetailID] AND Price <> [@Price]");
				strSQL.addDouble("@Price", (double)dt.Price.Value);
				strSQL.addInt("@POID", PONumber.ID.Value);
				strSQL.addInt("@DetailID", dt.DetailID.Value);
				Connection.ExecuteSQLString(strSQL);

				// Price and DisplayPrice are always written together with the same value.
				DetailStatement.addDouble ("Price", (double)dt.Price.Value);
				DetailStatement.addDouble ("DisplayPrice", (double)dt.Price.Value);
			}
			if (dt.Notes.Valid)
			{
				DetailStatement.addString ("Notes", dt.Notes.Value);
			}

			// The UPDATE runs only when at least one column was added, because an UPDATE with no
			// SET columns would be invalid SQL.
			if (dt.Item.Valid || dt.Description.Valid || dt.Quantity.Valid || dt.Canceled.Valid || dt.Price.Valid || dt.Notes.Valid)
			{
				DetailStatement.Where.Append("POID=[@POID] AND DetailID=[@DetailID]");
				DetailStatement.Where.addInt("@POID", PONumber.ID.Value);
				DetailStatement.Where.addInt("@DetailID", dt.DetailID.Value);
				Connection.ExecuteStatement (DetailStatement, SQLStatement.StatementType.stUpdate);
			}
			// Sets the line's PO reference for the caller, on both the update path and, through
			// _addOrderDetail, the insert path.
			dt.PO = PONumber;
			// Adds an entry to the shared ReturnValues.Errors log; the insert path logs through
			// _addOrderDetail instead.
			ReturnValues.Errors.AddInfo("WS_PurchaseOrder._saveOrderDetail()");
		}

        /// <summary>
        /// Replaces the PO's Remarks text as a whole; unlike savePurchaseOrder, it does not post
        /// the order or use a transaction.
        /// </summary>
        public void setPurchaseOrderRemarks(WSTypes.eaCodeType PONumber, WSTypes.String_ex Remarks)
        {
            try
            {
                WS_Utils.ensurePOID(ref PONumber);

                // Each "\n" is sent as the marker "|n|", which the SQL below turns into
                // CHAR(13)+CHAR(10). So "a\nb" is stored as "a", CR, LF, "b".
                Remarks.Value = Remarks.Value.Replace("\n", "|n|");

                SQLString strSQL = new SQLString();
                // SUBSTRING keeps the first 1024 characters after the line breaks are expanded, so
                // each break counts as two characters toward that limit.
                strSQL.Append("UPDATE POOrders SET Remarks = SUBSTRING(REPLACE([@Remarks],'|n|',CHAR(13)+CHAR(10)),1,1024) WHERE POID = [@POID]");
                strSQL.addInt("@POID", (int)PONumber.ID);
                strSQL.addString("@Remarks", (string)Remarks);

                Connection.ExecuteSQLString(strSQL);
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrder.setPurchaseOrderRemarks, " + theException.Message);
            }
        }

        /// <summary>
        /// Sets one line's Price and DisplayPrice to the same value and reposts the PO in one
        /// transaction. UpdateVendorCost is set to 1 whether or not the price changed, unlike
        /// _saveOrderDetail, which sets it only when the price differs.
        /// </summary>
        public void setPODetailPrice(WSTypes.eaCodeType PONumber, WSTypes.Int_ex DetailID, WSTypes.Double_ex Price)
        {
            try
            {
                Connection.BeginTrans("WS_PurchaseOrder.setPODetailPrice");

                WS_Utils.ensurePOID(ref PONumber);

                SQLString strSQL = new SQLString();
                strSQL.Append("UPDATE POOrderDetails SET Price = [@Price], DisplayPrice = [@Price], UpdateVendorCost = 1 WHERE POID = [@POID] AND DetailID = [@DetailID]");
                strSQL.addDouble("@Price", (double)Price);
                strSQL.addInt("@POID", (int)PONumber.ID);
                strSQL.addInt("@DetailID", (int)DetailID);

                Connection.ExecuteSQLString(strSQL);

                // PO_PostOrder runs after the price change and before the commit, so a posting
                // failure also undoes the price update.
                _postOrder(PONumber);

                Connection.CommitTrans("WS_PurchaseOrder.setPODetailPrice");
            }
            catch (Exception theException)
            {
                Connection.RollbackTrans("WS_PurchaseOrder.setPODetailPrice");

                throw new Exception("WS_PurchaseOrder.setPODetailPrice, " + theException.Message);
            }
        }

		/// <summary>
		/// Inserts the header through WS_POAdd and returns the new PO's ID and number. Vendor
		/// resolution is required and its failure propagates; the caller's transaction then rolls
		/// back. The resolved values are written back into the caller's PurchaseOrderData.
		/// </summary>
		private WSTypes.eaCodeType _addOrderHeader (PurchaseOrderData PO, string sUser)
		{
            WS_Utils.ensureVendorID(ref PO.Vendor);
            WS_Utils.ensureCustomerID(ref PO.Customer, true);
            try
            {
                WS_Utils.ensureWarehouseID(ref PO.Warehouse);
            }
            catch (Exception)
            {
                // A warehouse that cannot be resolved does not fail the add; it is replaced with
                // an entry whose ID is not Valid, so @WarehouseID is left out of the call below.
                PO.Warehouse = new WSTypes.eaCodeType() { Code = new WSTypes.String_ex() { Valid = false }, ID = new WSTypes.Int_ex() { Valid = false } };
            }

			int ShipToType;
            int lngShipToId=0;
            // DropShipToCustomer.Value is read without its Valid flag. For a drop-ship, the
            // ship-to ID comes from optShipToCustomer when its ID is Valid, else from Customer.ID.
            // Otherwise ShipToWarehouse is resolved, and a failure there aborts the add.
            if (PO.DropShipToCustomer.Value)
            {
                ShipToType = 2;  //ship to customer
                lngShipToId = PO.optShipToCustomer.ID.Valid ? PO.optShipToCustomer.ID.Value : PO.Customer.ID.Value;
            }
            else
            {
                WS_Utils.ensureWarehouseID(ref PO.ShipToWarehouse);
                lngShipToId = (int)PO.ShipToWarehouse.ID;
                ShipToType = 1;  //ship to warehouse
            }

            string purchaserUserId = string.Empty;
            // The purchaser defaults to sUser when optPurchasersUserID is missing or not Valid.
            if ((string)PO.optPurchasersUserID == null || !PO.optPurchasersUserID.Valid)
            {
                purchaserUserId = sUser;
            }
            else
            {
                purchaserUserId = (string)PO.optPurchasersUserID;
            }

            Command cmd = new Command();
            cmd.SetProcedure("WS_POAdd");
            // @POID is an output parameter; WS_POAdd fills it with the new order's ID, which is
            // read back after the call.
            cmd.AddID("@POID", 0, Command.ParameterDirection.dpOutput);
            cmd.AddInt("@VendorID", (int)PO.Vendor.ID);

            // When the warehouse ID is not Valid, the parameter is not added at all, leaving the
            // value to the procedure's own default.
            if (PO.Warehouse.ID.Valid)
            {
                cmd.AddInt("@WarehouseID", (int)PO.Warehouse.ID);
            }

            // A missing customer is sent as 0, not as NULL.
            cmd.AddInt("@CustomerID", PO.Customer.Valid ? (int)PO.Customer.ID : 0);

            cmd.AddString("@Description", PO.Description.Value);
            cmd.AddInt("@ShipToTypeID", ShipToType);
            cmd.AddInt("@ShipToID", lngShipToId);
            cmd.AddZNString("@ShipToName", PO.optShipToName.Valid ? PO.optShipToName.Value : "");
            cmd.AddZNString("@ShipToAttn", PO.optShipToATTN.Valid ? PO.optShipToATTN.Value : "");
            cmd.AddZNString("@ShipToAddress", PO.optShipToStreet.Valid ? PO.optShipToStreet.Value : "");
            cmd.AddZNString("@ShipToCity", PO.optShipToCity.Valid ? PO.optShipToCity.Value : "");
            cmd.AddZNString("@ShipToState", PO.optShipToState.Valid ? PO.optShipToState.Value : "");
            cmd.AddZNString("@ShipToZip", PO.optShipToZip.Valid ? PO.optShipToZip.Value : "");
            cmd.AddZNString("@ShipToCountry", PO.optShipToCountry.Valid ? PO.optShipToCountry.Value : "");
            // The caller's PONumber.Code, when Valid, is sent as @HBPONumber; an unset code sends
            // "".
            cmd.AddZNString("@HBPONumber", PO.PONumber.Code.Valid ? PO.PONumber.Code.Value : "");
            cmd.AddZNDateTime("@Date", PO.optDate.Valid ? PO.optDate.Value : Basic.DateNull);
            // @ReqDate is added only when a request date is Valid, so the procedure's default
            // applies otherwise.
            if (PO.optRequestDate.Valid)
            {
                cmd.AddZNDateTime("@ReqDate", PO.optRequestDate.Valid ? PO.optRequestDate.Value : Basic.DateNull);
            }
            cmd.AddZNString("@PurchaserUserID", purchaserUserId);
            Connection.ExecuteCommand(cmd);
            var resultPOId = cmd.ParameterInt("@POID");
            var ret = new WSTypes.eaCodeType();
            ret.ID = (WSTypes.Int_ex)resultPOId;
            ret.Code = new WSTypes.String_ex();
            // The returned code starts with the new ID and an empty Code; ensurePONumber then
            // fills the number the database assigned.
            WS_Utils.ensurePONumber(ref ret);
            PO.PONumber = ret;
            // WS_POAdd receives no Remarks, Locked or UpdatorID, so _saveOrderHeader writes them
            // now. The PONumber column is written with the number just read back, so it keeps its
            // value.
            _saveOrderHeader(PO, sUser);
            ReturnValues.Errors.AddInfo("WS_PurchaseOrder._addOrderHeader()");
            return ret;
		}

		/// <summary>
		/// Adds one line through WS_PODetailAdd and stores the returned PODetailBinID in
		/// dt.optDetailBin. The ship-to type is chosen per line from DropShipToCustomer: 2 resolves
		/// the bin against DefaultWarehouse, 1 resolves CurrentWarehouse first and then the bin
		/// against it.
		/// </summary>
		private void _addOrderDetail (WSTypes.eaCodeType PONumber, ref PurchaseOrderDetail dt)
		{
            int ShipToType=0;
            if (dt.DropShipToCustomer.Value)
            {
                ShipToType = 2;  //ship to customer
            }
            else
            {
                ShipToType = 1;  //ship to warehouse
                WS_Utils.ensureWarehouseID(ref dt.CurrentWarehouse);
            }

            // The item must resolve; if the lookup throws, the line is not added and the caller's
            // transaction rolls back.
            WS_Utils.ensureItemID(ref dt.Item);

            if (ShipToType == 2)
            {
                WS_Utils.ensureWarehouseBin(ref dt.DefaultWarehouse, ref dt.DefaultBin, true);
            }
            else if (dt.CurrentWarehouse.Valid)
            {
                WS_Utils.ensureWarehouseBin(ref dt.CurrentWarehouse, ref dt.DefaultBin, true);
            }

            Command cmd = new Command();
            cmd.SetProcedure("WS_PODetailAdd");
            cmd.AddInt("@PODetailBinID", 0, Command.ParameterDirection.dpOutput);
            cmd.AddInt("@POID", PONumber.ID.Value);
            cmd.AddInt("@DetailID", dt.DetailID.Value);
            cmd.AddInt("@ItemID", dt.Item.ID.Value);

            cmd.AddString("@Description", dt.Description.Value);
            // DescriptionShort takes the first 253 characters when the description is longer than
            // 255, else the whole text: 300 characters give 253, and 255 give all 255.
            cmd.AddString("@DescriptionShort", dt.Description.Value.Substring(0,dt.Description.Value.Length>255?253:dt.Description.Value.Length));
            
            cmd.AddDecimal("@Quantity", dt.Quantity.Value);
            cmd.AddDecimal("@Price", dt.Price.Value);

            // A linked sales order needs both its ID and number resolved, because both are passed.
            // Without a link, @SOID gets Basic.IDNull through AddZNInt and @SONumber gets "".
            if (dt.optSalesOrder.Valid)
            {
                WS_Utils.ensureSOID(ref dt.optSalesOrder);
                WS_Utils.ensureSONumber(ref dt.optSalesOrder);

                cmd.AddInt("@SOID", dt.optSalesOrder.ID.Value);
                cmd.AddString("@SONumber", dt.optSalesOrder.Code.Value);
            }
            else
            {
                cmd.AddZNInt("@SOID", Basic.IDNull);
                cmd.AddZNString("@SONumber", "");
            }

            cmd.AddInt("@ShipToTypeID", ShipToType);
            cmd.AddInt("@CurrentWareHouseID", dt.CurrentWarehouse.ID.Value);
            cmd.AddInt("@DefaultWareHouseID", dt.DefaultWarehouse.ID.Value);
            cmd.AddInt("@DefaultBinID", dt.DefaultBin.ID.Value);

            // @SODetailBinID falls back to Basic.IDNull, while @SODetailID is added only when
            // Valid, leaving that one to the procedure's default.
            cmd.AddZNInt("@SODetailBinID", dt.optSalesOrderDetailBin.Valid ? dt.optSalesOrderDetailBin.Value : Basic.IDNull);
            if (dt.SODetailID.Valid)
            {
                cmd.AddInt("@SODetailID", dt.SODetailID.Value);
            }
            // New lines always start with UpdateVendorCost off; setPODetailPrice and a price
            // change in _saveOrderDetail are what turn it on.
            cmd.AddBool("@UpdateVendorCost", false);

            Connection.ExecuteCommand(cmd);
            // The output parameter is read with NZParameterInt after the procedure has run. The
            // new PODetailBinID is kept on the line so the caller can see which bin row was
            // created.
            var resultPODetailBinId = cmd.NZParameterInt("@PODetailBinID");  //POOrderDetailBins.PODetailBinID

            dt.optDetailBin = new WSTypes.eaCodeType();
            dt.optDetailBin.ID = new WSTypes.Int_ex();
            dt.optDetailBin.ID.Value = resultPODetailBinId;
            dt.optDetailBin.ID.Valid = true;

            dt.PO = PONumber;
            ReturnValues.Errors.AddInfo("WS_PurchaseOrder._addOrderDetail()");
		}

		/// <summary>
		/// Runs PO_PostOrder for one PO. addPurchaseOrder, savePurchaseOrder and setPODetailPrice
		/// call it after their line writes and before committing, so it always sees the completed
		/// lines.
		/// </summary>
		private void _postOrder (WSTypes.eaCodeType PONumber)
		{
            Command cmd = new Command();
            cmd.SetProcedure("PO_PostOrder");
            cmd.AddInt("@vi_POID", PONumber.ID.Value);

            Connection.ExecuteCommand(cmd);
            ReturnValues.Errors.AddInfo("WS_PurchaseOrder._postOrder()");
		}

        /// <summary>
        /// Passes the PO's ID and the confirmation text to WS_POUpdateSent. It runs without a
        /// transaction of its own, and exceptions reach the caller unwrapped.
        /// </summary>
        public void updatePOToPlaced(WSTypes.eaCodeType PONumber, string ConfirmationNr)
        {
            WS_Utils.ensurePOID(ref PONumber);

            Command cmd = new Command();
            cmd.SetProcedure("WS_POUpdateSent");
            cmd.AddInt("@POID", PONumber.ID.Value);
            cmd.AddString("@ConfirmationNr", ConfirmationNr);

            Connection.ExecuteCommand(cmd);

            ReturnValues.Errors.AddInfo("WS_PurchaseOrder.updatePOToPlaced()");
        }

        public string getNextPONumber()
        {
            try
            {
                Command cmd = new Command();
                cmd.SetProcedure("Co_GetRegCounter");
				cmd.AddString("@vs_UserID", "Admin");
				cmd.AddZNInt("@vi_ParentID", Basic.IDNull);
				cmd.AddString("@vs_SubKey", "Config\\P/O");
				cmd.AddString("@vs_Name", "O");
				cmd.AddString("@rs_Counter", "", 255, Command.ParameterDirection.dpOutput);

                Connection.ExecuteCommand(cmd);
				return cmd.ParameterString("@rs_Counter").Trim();
		    }
            catch (Exception theException)
            {
                Connection.RollbackTrans("WS_PurchaseOrder.getNextPONumber");
                throw theException;
            }
        }

        /// <summary>
        /// Lists the POs that have bin rows linked to a sales order. The SO can be given by ID or
        /// by number; the missing half is looked up. DISTINCT makes a PO linked through several
        /// lines appear once. No TimeStamp is set on the result.
        /// </summary>
        public PurchaseOrderListData getPurchaseOrderListForSalesOrder(WSTypes.eaCodeType SONumber)
        {
            try
            {
                if (SONumber.ID.Valid)
                {
                    WS_Utils.ensureSONumber(ref SONumber);
                }
                else
                {
                    WS_Utils.ensureSOID(ref SONumber);
                }

                // The query filters on POOrderDetailBins.SOID, so the ID resolved above is what is
                // used.
                int intSOID = (int)SONumber.ID;
                PurchaseOrderListData thePurchaseOrderListData = new PurchaseOrderListData();

                SQLString strSQL = new SQLString();
                strSQL.Append("SELECT DISTINCT podb.POID, po.PONumber");
                strSQL.Append(" FROM POOrderDetailBins podb");
                strSQL.Append(" INNER JOIN POOrders po ON podb.POID = po.POID");
                strSQL.Append(" WHERE podb.SOID = [@SOID]");
                strSQL.addInt("@SOID", intSOID);

                Results POResults;
                if (Connection.ExecuteSQLStringWithRs(strSQL, out POResults))
                {
                    while (POResults.HasMoreRecords())
                    {
                        PurchaseOrderListDetail thePurchaseOrderListDetail = new PurchaseOrderListDetail();

                        WS_Utils.FilleaCode(ref thePurchaseOrderListDetail.PONumber, POResults, "POID", "PONumber");
                        thePurchaseOrderListData.addDetail(thePurchaseOrderListDetail);

                        POResults.MoveNext();
                    }
                }
                Connection.CloseResults(POResults);
                return thePurchaseOrderListData;
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrder.getPODetailsBySalesOrder, " + theException.Message);
            }
        }

        /// <summary>
        /// Fills POData.Details from POOrderDetails and gives each line its bins from
        /// POOrderDetailBins. The first bin row also supplies the line's DefaultBin,
        /// DefaultWarehouse, sales order link and drop-ship flag. As a side effect, POData.Customer
        /// is set from the customer on each line's first bin, so the last line whose first bin has
        /// a customer wins.
        /// </summary>
        private void _loadPODetails(PurchaseOrderData POData)
		{
			try
			{
                WS_Utils.ensurePONumber(ref POData.PONumber);

                SQLString strSQL;

                strSQL = new SQLString();
                strSQL.Append(" SELECT pd.*, i.Item, po.PONumber, i.Serialized");
                // Vouchered is the sum of POReceiptDetails.Vouchered for the line over all
                // receipts, or 0 when the line has no receipt rows.
                strSQL.Append(", isnull((select SUM(Vouchered) from POReceiptDetails pord where pord.POID = pd.POID and pord.PODetailID = pd.DetailID),0) Vouchered");//fetch vouchered quantity
                strSQL.Append(" FROM POOrderDetails pd");
                // The INNER JOIN to ICItems leaves out any line whose item row is missing, so such
                // lines do not appear in Details.
                strSQL.Append(" INNER JOIN ICItems i ON i.ItemID = pd.ItemID");
                strSQL.Append(" INNER JOIN POOrders po ON po.POID = pd.POID");
                strSQL.Append(" WHERE pd.POID = [@POID]");
                strSQL.addInt("@POID", POData.PONumber.ID.Value);

                Results DetailsResults;
                if (Connection.ExecuteSQLStringWithRs(strSQL, out DetailsResults))
                {
                    var arrayDetails = new ArrayList();
                    while (DetailsResults.HasMoreRecords())
                    {
                        PurchaseOrderDetail thePurchaseOrderDetail = new PurchaseOrderDetail();

                        thePurchaseOrderDetail.DetailID = (WSTypes.Int_ex)DetailsResults.NZFieldValueInt("DetailID");
                        WS_Utils.FilleaCode(ref thePurchaseOrderDetail.Item, DetailsResults, "ItemID", "Item");
                        WS_Utils.FilleaCode(ref thePurchaseOrderDetail.PO, DetailsResults, "POID", "PONumber");

                        thePurchaseOrderDetail.Description = (WSTypes.String_ex)DetailsResults.NZFieldValueString("Description");
                        // Prices and quantities come back as double and are converted to decimal
                        // for the Decimal_ex fields.
                        thePurchaseOrderDetail.Price = (WSTypes.Decimal_ex)Convert.ToDecimal(DetailsResults.NZFieldValueDouble("Price"));
                        thePurchaseOrderDetail.Quantity = (WSTypes.Decimal_ex)Convert.ToDecimal(DetailsResults.NZFieldValueDouble("Quantity"));
                        thePurchaseOrderDetail.Canceled = (WSTypes.Decimal_ex)Convert.ToDecimal(DetailsResults.NZFieldValueDouble("Canceled"));
                        thePurchaseOrderDetail.optReceived = (WSTypes.Decimal_ex)Convert.ToDecimal(DetailsResults.NZFieldValueDouble("Received"));
                        thePurchaseOrderDetail.optVouchered = (WSTypes.Decimal_ex)Convert.ToDecimal(DetailsResults.NZFieldValueDouble("Vouchered"));
                        thePurchaseOrderDetail.optItemSerialized = (WSTypes.Bool_ex)DetailsResults.NZFieldValueBool("Serialized");

                        thePurchaseOrderDetail.Notes = (WSTypes.String_ex)DetailsResults.NZFieldValueString("Notes");

                        arrayDetails.Add(thePurchaseOrderDetail);
                        // The lines cursor moves on before the bin query runs. The bin query uses
                        // its own Results, so the outer loop's position is not disturbed.
                        DetailsResults.MoveNext();

                        //get the default bin for every order detail
                        strSQL = new SQLString();
                        // ISNULL turns a missing warehouse row into WarehouseTypeID 6, which the
                        // checks below treat as drop-ship. A bin row whose WarehouseID has no
                        // ICWarehouses row therefore reads as drop-ship.
                        strSQL.Append("SELECT podb.SOID, podb.WarehouseID, podb.BinID, so.PONumber CustPONumber, isnull(w.WarehouseTypeID,6) as WarehouseTypeID,");
                        strSQL.Append(" sodb.DetailID as SODetailID, c.CustomerID, c.CustomerNumber");
                        strSQL.Append(" FROM POOrderDetailBins podb LEFT JOIN ICWarehouses w ON podb.WarehouseID = w.WarehouseID");
                        strSQL.Append(" LEFT JOIN SOOrderDetailBins sodb ON podb.SODetailBinID = sodb.SODetailBinID");
                        strSQL.Append(" LEFT JOIN SOOrders so ON so.SOID = sodb.SOID");
                        strSQL.Append(" LEFT JOIN ARCustomers c ON so.CustomerID = c.CustomerID");
                        strSQL.Append(" WHERE podb.POID = [@POID] AND podb.DetailID = [@DetailID]");
                        strSQL.addInt("@POID", POData.PONumber.ID.Value);
                        strSQL.addInt("@DetailID", thePurchaseOrderDetail.DetailID.Value);

                        Results rsDetailBins;
                        // If the bin query fails, the line keeps its default bin fields and its
                        // Bins array is not set, but it is still added to Details.
                        if (Connection.ExecuteSQLStringWithRs(strSQL, out rsDetailBins))
                        {
                            thePurchaseOrderDetail.DefaultBin.ID = (WSTypes.Int_ex)rsDetailBins.NZFieldValueInt("BinID");
                            thePurchaseOrderDetail.DefaultWarehouse.ID = (WSTypes.Int_ex)rsDetailBins.NZFieldValueInt("WarehouseID");
                            thePurchaseOrderDetail.optSalesOrder.ID = (WSTypes.Int_ex)rsDetailBins.NZFieldValueInt("SOID");
                            thePurchaseOrderDetail.DropShipToCustomer = rsDetailBins.NZFieldValueInt("WarehouseTypeID") == 6 ? (WSTypes.Bool_ex)true : (WSTypes.Bool_ex)false;
                            // SODetailID and CustPONumber are assigned only when the column is not
                            // NULL, so lines with no sales order keep their default values.
                            if (!rsDetailBins.FieldValueIsNull("SODetailID"))
                            {
                                thePurchaseOrderDetail.SODetailID = (WSTypes.Int_ex)rsDetailBins.NZFieldValueInt("SODetailID");
                            }
                            if (!rsDetailBins.FieldValueIsNull("CustPONumber"))
                            {
                                thePurchaseOrderDetail.optCustPONumber = (WSTypes.String_ex)rsDetailBins.NZFieldValueString("CustPONumber");
                            }

                            // The code lookups are skipped for an ID of 0, which is how an unset
                            // link reads here, so no lookup runs for a missing bin, warehouse or
                            // sales order.
                            if (thePurchaseOrderDetail.DefaultBin.ID.Valid && (int)thePurchaseOrderDetail.DefaultBin.ID != 0)
                            {
                                WS_Utils.ensureBin(ref thePurchaseOrderDetail.DefaultBin);
                            }
                            if (thePurchaseOrderDetail.DefaultWarehouse.ID.Valid && (int)thePurchaseOrderDetail.DefaultWarehouse.ID != 0)
                            {
                                WS_Utils.ensureWarehouse(ref thePurchaseOrderDetail.DefaultWarehouse);
                            }
                            if (thePurchaseOrderDetail.optSalesOrder.ID.Valid && (int)thePurchaseOrderDetail.optSalesOrder.ID != 0)
                            {
                                WS_Utils.ensureSONumber(ref thePurchaseOrderDetail.optSalesOrder);
                            }

                            //Retrieve Customer info
                            WSTypes.eaCodeType customer = new WSTypes.eaCodeType();
                            // FilleaCode fills the code from CustomerID and CustomerNumber; the
                            // LEFT JOINs leave these NULL when the bin has no sales order.
                            WS_Utils.FilleaCode(ref customer, rsDetailBins, "CustomerID", "CustomerNumber");
                            if (customer.Valid)
                            {
                                POData.Customer = customer;
                            }

                            PurchaseOrderDetailBin bin = new PurchaseOrderDetailBin();
                            // The first bin row is recorded twice: as the line's default fields
                            // above and as the first entry in Bins, built from those same values.
                            bin.Bin = thePurchaseOrderDetail.DefaultBin;
                            bin.Warehouse = thePurchaseOrderDetail.DefaultWarehouse;
                            bin.DropShipToCustomer = thePurchaseOrderDetail.DropShipToCustomer;
                            bin.optSalesOrder = thePurchaseOrderDetail.optSalesOrder;
                            bin.optSODetailID = thePurchaseOrderDetail.SODetailID;
                            if (customer.Valid)
                            {
                                bin.optCustomer = customer;
                            }
                            var theBinList = new List<PurchaseOrderDetailBin> { bin };
                            rsDetailBins.MoveNext();
                            
                            // Each further row becomes an extra PurchaseOrderDetailBin. These rows
                            // set the bin's optCustomer but never POData.Customer, and they do not
                            // read CustPONumber.
                            while (rsDetailBins.HasMoreRecords())
                            {
                                bin = new PurchaseOrderDetailBin();
                                bin.Bin.ID = (WSTypes.Int_ex)rsDetailBins.NZFieldValueInt("BinID");
                                bin.Warehouse.ID = (WSTypes.Int_ex)rsDetailBins.NZFieldValueInt("WarehouseID");
                                bin.optSalesOrder.ID = (WSTypes.Int_ex)rsDetailBins.NZFieldValueInt("SOID");
                                bin.DropShipToCustomer = rsDetailBins.NZFieldValueInt("WarehouseTypeID") == 6 ? (WSTypes.Bool_ex)true : (WSTypes.Bool_ex)false;
                                if (!rsDetailBins.FieldValueIsNull("SODetailID"))
                                {
                                    bin.optSODetailID = (WSTypes.Int_ex)rsDetailBins.NZFieldValueInt("SODetailID");
                                }

                                if (bin.Bin.ID.Valid && (int)bin.Bin.ID != 0)
                                {
                                    WS_Utils.ensureBin(ref bin.Bin);
                                }
                                if (bin.Warehouse.ID.Valid && (int)bin.Warehouse.ID != 0)
                                {
                                    WS_Utils.ensureWarehouse(ref bin.Warehouse);
                                }
                                if (bin.optSalesOrder.ID.Valid && (int)bin.optSalesOrder.ID != 0)
                                {
                                    WS_Utils.ensureSONumber(ref bin.optSalesOrder);
                                }

                                //Retrieve Customer info
                                customer = new WSTypes.eaCodeType();
                                WS_Utils.FilleaCode(ref customer, rsDetailBins, "CustomerID", "CustomerNumber");
                                if (customer.Valid)
                                {
                                    bin.optCustomer = customer;
                                }

                                theBinList.Add(bin);
                                rsDetailBins.MoveNext();
                            }
                            thePurchaseOrderDetail.Bins = theBinList.ToArray();
                        }
                        Connection.CloseResults(rsDetailBins);
                    }
                    // Details keeps the order in which the lines query returned them. If that
                    // query fails, POData.Details is left as it was.
                    POData.Details = (PurchaseOrderDetail[])arrayDetails.ToArray(typeof(PurchaseOrderDetail));
                }
                Connection.CloseResults(DetailsResults);
			}
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrder._loadPODetails, " + theException.Message);
			}
		}

        /// <summary>
        /// Builds a seller.importexport.core.Order for one PO number from the
        /// vendorexport.Order_Get procedure and returns it as JSON via Json.NET. The result has one
        /// row per order item: header fields come from the first row, and every row adds one Item.
        /// </summary>
        public string GetJSONCoreOrder(string poNumber)
        {
            try
            {
                seller.importexport.core.Order order = new seller.importexport.core.Order();
                var arrItems = new List<seller.importexport.core.Item>();

                var strSQL = new SQLString();

                strSQL.Append("EXEC vendorexport.Order_Get [@orderid], [@ordernumber]");

                // The order ID argument is bound as null, so the procedure receives only the PO
                // number to look up.
                strSQL.addString("@orderid", (string)null);
                strSQL.addString("@ordernumber", poNumber);

                Results poResults;

                if (Connection.ExecuteSQLStringWithRs(strSQL, out poResults))
                {
                    // The header is copied once, from the first row; the same header columns on
                    // later rows are ignored.
                    bool first = true;
                    while (poResults.HasMoreRecords())
                    {
                        if (first)
                        {
                            first = false;
                            order.Reference.BuyerReference = poResults.NZFieldValueString("PONumber");
                            order.Reference.BuyerConsumerTransactionReference = poResults.NZFieldValueString("BuyerSONumber");
                            order.Reference.ConsumerReference = poResults.NZFieldValueString("ConsumerReference");
                            order.BillTo = new seller.importexport.core.Contact();
                            order.BillTo.Name = poResults.NZFieldValueString("BillToName");
                            order.BillTo.Address = new seller.importexport.core.Address();
                            order.BillTo.Address.Street = poResults.NZFieldValueString("BillToAddress");
                            order.BillTo.Address.City = poResults.NZFieldValueString("BillToCity");
                            order.BillTo.Address.State = poResults.NZFieldValueString("BillToState");
                            order.BillTo.Address.Zip = poResults.NZFieldValueString("BillToZip");
                            order.BillTo.Address.Country = poResults.NZFieldValueString("BillToCountry");
                            order.BillTo.Phone = poResults.NZFieldValueString("BillToPhone");
                            order.Buyer = new Buyer();
                            order.Buyer.Reference = new Reference() { SellerReference = poResults.NZFieldValueString("BuyerSellerReference") };
                            order.Buyer.Name = poResults.NZFieldValueString("BuyerName");
                            order.Buyer.Address = new Address();
                            order.Buyer.Address.Street = poResults.NZFieldValueString("BuyerAddress");
                            order.Buyer.Address.City = poResults.NZFieldValueString("BuyerCity");
                            order.Buyer.Address.State = poResults.NZFieldValueString("BuyerState");
                            order.Buyer.Address.Zip = poResults.NZFieldValueString("BuyerZip");
                            order.Buyer.Address.Country = poResults.NZFieldValueString("BuyerCountry");
                            order.Buyer.Email = poResults.NZFieldValueString("BuyerEmail");
                            order.Buyer.Phone = poResults.NZFieldValueString("BuyerPhone");
                            order.Buyer.TaxNumber = poResults.NZFieldValueString("BuyerTaxNumber");
                            order.Buyer.Remarks = poResults.NZFieldValueString("BuyerRemarks");
                            order.Consumer = new Consumer();
                            order.Consumer.Reference = new Reference() { BuyerReference = poResults.NZFieldValueString("ConsumerBuyerReference") };
                            order.Consumer.Name = poResults.NZFieldValueString("ConsumerName");
                            order.Consumer.Address = new Address();
                            order.Consumer.Address.Street = poResults.NZFieldValueString("ConsumerAddress");
                            order.Consumer.Address.City = poResults.NZFieldValueString("ConsumerCity");
                            order.Consumer.Address.State = poResults.NZFieldValueString("ConsumerState");
                            order.Consumer.Address.Zip = poResults.NZFieldValueString("ConsumerZip");
                            order.Consumer.Address.Country = poResults.NZFieldValueString("ConsumerCountry");
                            order.Consumer.Email = poResults.NZFieldValueString("ConsumerEmail");
                            order.Consumer.Phone = poResults.NZFieldValueString("ConsumerPhone");
                            order.Consumer.TaxNumber = poResults.NZFieldValueString("ConsumerTaxNumber");
                            order.Consumer.Remarks = poResults.NZFieldValueString("ConsumerRemarks");
                            order.Date = poResults.FieldValueDateTime("Date");
                            order.ExpectedDate = poResults.FieldValueDateTime("ExpectedDate");
                            order.OptionAllowBackorder = poResults.FieldValueBool("AllowBackorder");
                            order.OptionAllowCostChanges = poResults.FieldValueBool("AllowCostChanges");
                            order.OptionAllowPartialShipments = poResults.FieldValueBool("AllowPartialShipments");
                            order.OptionAllowSubstitutions = poResults.FieldValueBool("AllowSubstitutions");
                            order.OptionDropShip = poResults.FieldValueBool("Dropship");
                            order.ShipTo = new seller.importexport.core.Contact();
                            order.ShipTo.Name = poResults.NZFieldValueString("ShipToName");
                            order.ShipTo.Address = new seller.importexport.core.Address();
                            order.ShipTo.Address.Attention = poResults.NZFieldValueString("ShipToATTN");
                            order.ShipTo.Address.Street = poResults.NZFieldValueString("ShipToAddress");
                            order.ShipTo.Address.AlternateLocation = poResults.NZFieldValueString("ShipToAlternate");
                            order.ShipTo.Address.City = poResults.NZFieldValueString("ShipToCity");
                            order.ShipTo.Address.State = poResults.NZFieldValueString("ShipToState");
                            order.ShipTo.Address.Zip = poResults.NZFieldValueString("ShipToZip");
                            order.ShipTo.Address.Country = poResults.NZFieldValueString("ShipToCountry");
                            order.ShipTo.Phone = poResults.NZFieldValueString("ShipToPhone");
                            // CountEmbedded takes the procedure's ItemCount column, not the number
                            // of rows read here.
                            order.CountEmbedded = poResults.FieldValueInt("ItemCount");
                            order.Remarks = poResults.NZFieldValueString("OrderRemarks");
                            order.Carrier = new ShippingCarrier(poResults.NZFieldValueString("ShipVia"), "");
                        }
                        // The UOM quantity comes back as a double and is converted with
                        // Convert.ToInt32, which rounds to the nearest integer and sends halves to
                        // the even neighbour: 2.5 becomes 2, 3.5 becomes 4.
                        seller.importexport.core.UnitMeasure uom = new seller.importexport.core.UnitMeasure(
                            poResults.FieldValueString("OrderItemUOMTextID"),
                            Convert.ToInt32(poResults.FieldValueDouble("OrderItemUOMQuantity"))) 
                            { Description = poResults.FieldValueString("OrderItemUOMDescription") };
                        seller.importexport.core.Item orderItem = new seller.importexport.core.Item("", uom);
                        orderItem.Reference = new Reference() 
                        { 
                            BuyerReference = poResults.NZFieldValueString("OrderItemBuyerReference"),
                            SellerReference = poResults.NZFieldValueString("OrderItemSellerReference")
                        };
                        orderItem.Description = poResults.NZFieldValueString("OrderItemDescription");
                        orderItem.LineNumber = poResults.FieldValueInt("OrderItemLineId");
                        orderItem.Make = poResults.NZFieldValueString("OrderItemMake");
                        orderItem.Model = poResults.NZFieldValueString("OrderItemModel");
                        orderItem.Quantity = Convert.ToDecimal(poResults.FieldValueDouble("OrderItemQuantity"));
                        orderItem.Remarks = poResults.NZFieldValueString("OrderItemRemarks");
                        // Every item's unit cost is put in currency.Default; no currency column is
                        // read.
                        orderItem.UnitCost = new money(
                            Convert.ToDecimal(poResults.FieldValueDouble("OrderItemCost")),
                            seller.importexport.core.currency.Default
                            );
                        arrItems.Add(orderItem);
                        poResults.MoveNext();
                    }
                    if (order != null)
                    {
                        // When the query succeeds with no rows, Items becomes an empty array and
                        // the header keeps its default values.
                        order.Items = arrItems.ToArray();
                    }
                }
                Connection.CloseResults(poResults);
                // Serialization happens even when the query failed, so the caller gets JSON for a
                // default Order rather than an exception.
                return JsonConvert.SerializeObject(order);
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrder.GetJSONCoreOrder, " + theException.Message);
            }
        }

        /// <summary>
        /// Loads the PO's custom properties from POOrderCustomProperties, named through
        /// ShAttributes. Each property carries its row ID, attribute name, text value and ID value.
        /// </summary>
        private void _LoadPOCustomProperties(PurchaseOrderData POData)
        {
            try
            {
                WS_Utils.ensurePONumber(ref POData.PONumber);

                SQLString strSQL = new SQLString();

                strSQL.Append(" SELECT cp.POCustomPropertyID, a.AttributeName, cp.TextVal, cp.IDVal");
                strSQL.Append(" FROM POOrderCustomProperties cp");
                // The inner join leaves out any property whose attribute row is missing.
                strSQL.Append(" JOIN ShAttributes a on cp.ShAttributeID = a.ShAttributeID");
                strSQL.Append(" WHERE cp.POID = [@POID]");
                strSQL.addInt("@POID", POData.PONumber.ID.Value);

                Results results;

                if (Connection.ExecuteSQLStringWithRs(strSQL, out results))
                {
                    var arrayDetails = new ArrayList();
                    while (results.HasMoreRecords())
                    {
                        CustomProperty theCustomProperty = new CustomProperty();
                        theCustomProperty.ID = results.NZFieldValueID("POCustomPropertyID");
                        theCustomProperty.Name = results.NZFieldValueString("AttributeName");
                        theCustomProperty.Value = results.NZFieldValueString("TextVal");
                        theCustomProperty.IDVal = results.NZFieldValueID("IDVal");
                        arrayDetails.Add(theCustomProperty);
                        
                        results.MoveNext();
                    }
                    // No matching rows gives an empty array; a failed query leaves
                    // CustomProperties unchanged.
                    POData.CustomProperties = (CustomProperty[])arrayDetails.ToArray(typeof(CustomProperty));
                }
                Connection.CloseResults(results);
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrder._LoadPOCustomProperties, " + theException.Message);
            }
        }

        /// <summary>
        /// Writes PONumber, Description, Remarks and Locked when each is Valid, and always writes
        /// UpdatorID. _addOrderHeader and savePurchaseOrder both call it after their own header
        /// write. Each field written adds an info entry to ReturnValues.Errors.
        /// </summary>
        public void _saveOrderHeader (PurchaseOrderData POData, string sUser)
		{
            WS_Utils.ensurePOID(ref POData.PONumber);

			SQLStatement POStatement = new SQLStatement ("POOrders");
			if (POData.PONumber.Code.Valid)
			{
				POStatement.addString ("PONumber", (string)POData.PONumber.Code);
				ReturnValues.Errors.AddInfo("PONumber.Code was updated.");
			}

			if (POData.Description.Valid)
			{
				POStatement.addString ("Description", POData.Description.Value);
				ReturnValues.Errors.AddInfo("Description was updated.");
			}

            if (POData.Remarks.Valid)
            {
                POStatement.addString("Remarks", POData.Remarks.Value);
                ReturnValues.Errors.AddInfo("Remarks was updated.");
            }
                
			if (POData.Locked.Valid)
			{
				POStatement.addBool ("Locked", POData.Locked.Value);
				ReturnValues.Errors.AddInfo("Locked was updated.");
			}
			// UpdatorID is written unconditionally, so the SET list is never empty even when
			// nothing else is Valid.
			POStatement.addString ("UpdatorID", sUser);

			// WHERE Clause
			POStatement.Where.Append("POID=[@POID]");
			POStatement.Where.addInt("@POID", POData.PONumber.ID.Value);

			//execute the UPDATE statement
			Connection.ExecuteStatement (POStatement, SQLStatement.StatementType.stUpdate);
		}

        /// <summary>
        /// Returns the PO Processor ship-via code for a PO: the mapping for the PO's ship method
        /// when one exists, otherwise the vendor's default code. The result stays not Valid when
        /// the vendor has no map row or both codes are NULL.
        /// </summary>
        public WSTypes.String_ex getPurchaseOrderShipViaCode(WSTypes.eaCodeType PONumber)
        {
            WSTypes.String_ex shipViaCode = new WSTypes.String_ex();
            WS_Utils.ensurePOID(ref PONumber);
            WS_Utils.ensurePONumber(ref PONumber);

            SQLString strSQL = new SQLString();
            // ISNULL prefers the ship-method mapping. A vendor with default "GND" and a mapping
            // "AIR" for the PO's ship method gives "AIR"; with no mapping for that method it gives
            // "GND".
            strSQL.Append(" select isnull(s.POProcessorShipViaCode, v.DefaultShipViaCode) as POProcessorShipViaCode");
            strSQL.Append(" from SHExportModulePOProcessorVendorMap v");
            strSQL.Append("   inner join POOrders p on v.eautomateVendorID = p.VendorID");
            strSQL.Append("   left outer join SHExportModulePOProcessorShipMethodMap s on v.POProcessorVendor = s.POProcessorVendor and s.eautomateShipMethodID = p.ShipMethodID");
            strSQL.Append(" where p.POID = [@POID]");
            strSQL.addInt("@POID", PONumber.ID.Value);

            Results results;

            if (Connection.ExecuteSQLStringWithRs(strSQL, out results))
            {
                // If the vendor map holds several rows for the vendor, each non-NULL code
                // overwrites the one before, so the last row returned wins.
                while (results.HasMoreRecords())
                {
                    if (!results.FieldValueIsNull("POProcessorShipViaCode"))
                    {
                        shipViaCode.Value = results.NZFieldValueString("POProcessorShipViaCode");
                        shipViaCode.Valid = true;
                    }
                    results.MoveNext();
                }
            }
            Connection.CloseResults(results);

            return shipViaCode;
        }

        /// <summary>
        /// Works like getPurchaseOrderList, with an added filter on the Sent column equal to
        /// SentId. SentId is an int and goes straight into the SQL text, and the returned TimeStamp
        /// is again taken before the query.
        /// </summary>
        public PurchaseOrderListData getPurchaseOrderListBySentId(string TimeStamp, int SentId)
        {
            try
            {
                PurchaseOrderListData thePurchaseOrderListData = new PurchaseOrderListData();
                DateTime syncTimeStamp = DateTime.Now;
                DateTime theLastTimeStamp = WS_Utils.TimeFromStamp(TimeStamp);

                Results POIDResults;
                if (Connection.GetResults("SELECT POID, PONumber FROM POOrders WHERE Sent = " + SentId + " AND LastUpdate BETWEEN '" + Basic.GetSQLDateString(theLastTimeStamp) + "' AND GETDATE()", out POIDResults))
                {
                    while (POIDResults.HasMoreRecords())
                    {
                        PurchaseOrderListDetail thePurchaseOrderListDetail = new PurchaseOrderListDetail();
                        WS_Utils.FilleaCode(ref thePurchaseOrderListDetail.PONumber, POIDResults, "POID", "PONumber");
                        thePurchaseOrderListData.addDetail(thePurchaseOrderListDetail);

                        POIDResults.MoveNext();
                    }
                }

                Connection.CloseResults(POIDResults);

                thePurchaseOrderListData.TimeStamp = WS_Utils.StampFromTime(syncTimeStamp);

                return thePurchaseOrderListData;
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrders.getPurchaseOrderListBySentId, " + theException.Message);
            }
        }

        /// <summary>
        /// Auto-receives a purchase order
        /// </summary>
        /// <param name="PONumber">required</param>
        /// <param name="Date">required</param>
        public WSTypes.eaCodeType autoReceivePurchaseOrder(WSTypes.eaCodeType PONumber, WSTypes.DateTime_ex Date, string sUser)
        {
            // Stays an empty code when the PO has nothing to receive, but in that case the method
            // throws before returning.
            var ret = new WSTypes.eaCodeType();  //do not initialize with the couple -1 -> Valid = true at start
            try
            {

                // Receives every open line of a PO in full, with a given date, through the BL
                // CoPOReceipt object, and returns the new receipt's ID and number.
                WS_Utils.ensurePOID(ref PONumber);
                BL.CoPOReceipt oReceipt = new BL.CoPOReceipt();
                WS_Utils.ensurePOID(ref PONumber);
                oReceipt.LoadFromPO((int)PONumber.ID, 1, 30);
                // LoadFromPO leaves no details when nothing is left to receive, and that case is
                // reported as already fully received.
                if (oReceipt.Details.Count > 0)
                {
                    if (oReceipt.BaseTypeID != 1) //1: coBaseTypeIC
                    {
                        throw new Exception("Only purchase orders with a base type ID of 1 can be auto received");
                    }

                    //set header Date information
                    oReceipt.TransDate = Date.Value.Date;
                    oReceipt.DatePeriod = BL.CoConnection.Instance.GL.MakeDatePeriod(BL.CoConnection.Instance.IC.GetPostPeriod(), oReceipt.TransDate);
                    oReceipt.Period = BL.CoConnection.Instance.GL.MakePostPeriod(BL.CoConnection.Instance.IC.GetPostPeriod(), oReceipt.DatePeriod);

                    for (int Line = 0; Line < oReceipt.Details.Count; Line++)
                    {
                        BL.CoPOReceiptDetail oICDetail = oReceipt.Details[Line];
                        string errorLine = "PONumber: " + (string)PONumber.Code + "; Line: " + oICDetail.PODetailID.ToString();

                        // Lines with a non-negative original quantity that are not serialized
                        // receive their full OrigQuantity. Serialized lines and lines with a
                        // negative original quantity keep the quantity LoadFromPO gave them.
                        if ((oICDetail.OrigQuantity >= 0) && (!oICDetail.Serialized))
                        {
                            oICDetail.Quantity = oICDetail.OrigQuantity;

                            double DistQty = oICDetail.Quantity;

                            if (oICDetail.Stocked)
                            {
                                // Stocked lines fill their bins in order, each with its own
                                // OrigQuantity, until the line's quantity is used up. A line of 10
                                // with bins of 6 and 4 ends at 10-6-4 = 0. With bins of 6 and 6 it
                                // reaches -2, never hits 0, and the check below throws.
                                for (int j = 0; j < oICDetail.Bins.Count; j++)
                                {
                                    BL.CoICDetailBin oBin = oICDetail.Bins[j];
                                    oBin.Quantity = oBin.OrigQuantity;

                                    DistQty = DistQty - oBin.Quantity;

                                    oBin = null;

                                    if (DistQty == 0)
                                    {
                                        break;
                                    }
                                }

                                if (DistQty != 0) // Not all quantity is distributed
                                {
                                    throw new Exception(errorLine + " does not have sufficent bin quantity to receive");
                                }
                            }//if (oICDetail.Stocked)
                        }
                        oICDetail = null;
                    }
                    // Save returns the new receipt's ID; ensurePOReceiptNumber then looks up its
                    // number for the result.
                    int ReceiptId = oReceipt.Save();
                    ret.Code = new WSTypes.String_ex();
                    ret.ID = new WSTypes.Int_ex();
                    ret.ID.Value = ReceiptId;
                    ret.ID.Valid = true;
                    WS_Utils.ensurePOReceiptNumber(ref ret);
                }
                else
                {
                    throw new Exception("The following PO has already been fully received: " + PONumber.ID.Value);
                }
                oReceipt = null;
            }
            catch (Exception theException)
            {
                Connection.RollbackTrans("WS_PurchaseOrder.addPurchaseOrderReceipt");
                throw theException;
            }
            // Logged only when the receipt was saved, because every other path ends in a throw.
            ReturnValues.Errors.AddInfo("WS_PurchaseOrder.autoReceivePurchaseOrder()");
            return ret;
        }

        /// <summary>
        /// Saves a receipt, a voucher, or both in one transaction. When a voucher is given, both
        /// sets of lines are first re-split onto PO detail IDs by item code. The receipt is saved
        /// before the voucher, so the voucher's LoadDetailsByPOID runs after the receipt rows are
        /// written. Any failure rolls back both.
        /// </summary>
        public PurchaseOrderReceiptAndVoucherData addPurchaseOrderReceiptAndVoucher(PurchaseOrderReceiptData Receipt, PurchaseOrderVoucherData Voucher, string sUser)
        {
            try
            {
                Connection.BeginTrans("WS_PurchaseOrder.addPurchaseOrderReceiptAndVoucher");

				if (Voucher != null)
				{
					// Allocation runs only when a voucher is present; a receipt sent alone goes to
					// addPurchaseOrderReceipt exactly as submitted. This call replaces
					// Receipt.Details and Voucher.Details with the split lines.
					_allocateReceiptVoucherPODetails(Receipt, Voucher);
				}

                var theData = new PurchaseOrderReceiptAndVoucherData();
                if (Receipt != null)
                {
                    theData.Receipt = addPurchaseOrderReceipt (Receipt, sUser);
                }

                if (Voucher != null)
                {
                    theData.Voucher = addPurchaseOrderVoucher (Voucher, sUser);
                }

                Connection.CommitTrans("WS_PurchaseOrder.addPurchaseOrderReceiptAndVoucher");
                return theData;
            }
            catch (Exception theException)
            {
                Connection.RollbackTrans("WS_PurchaseOrder.addPurchaseOrderReceiptAndVoucher");
                throw theException;
            }
        }

        /// <summary>
        /// Runs the WS_POReAssignToRemitTo procedure for one PO, identified by ID once the number
        /// has been resolved.
        /// </summary>
        private void _reassignVendorToRemitTo(WSTypes.eaCodeType PONumber)
        {
            WS_Utils.ensurePOID(ref PONumber);

            try
            {
                Command cmd = new Command();
                cmd.SetProcedure("WS_POReAssignToRemitTo");
                cmd.AddID("@POID", (int)PONumber.ID);

                Connection.ExecuteCommand(cmd);
            }
            catch (Exception theException)
            {
                throw new Exception("WS_PurchaseOrders._reassignVendorToRemitTo, " + theException.Message);
            }
        }

        /// <summary>
        /// Returns true when every voucher line's PODetailID exists on the PO and that PO line's
        /// item code equals the voucher line's item code, after the code is resolved against the PO
        /// through ensurePOItem. The first line that fails either test returns false.
        /// </summary>
        private bool _validateVoucherDetailIDs (PurchaseOrderVoucherData Voucher)
        {
            WS_Utils.ensurePOID(ref Voucher.PONumber);

            BL.CoConnection.Instance.InitOpen();

            BL.CoAPVoucher oVoucher = new BL.CoAPVoucher();
            string sPONumbers = String.Empty;
            oVoucher.LoadDetailsByPOID((int)Voucher.PONumber.ID, "I", ref sPONumbers);

            BL.CoPOReceipt oReceipt = new BL.CoPOReceipt();
            oReceipt.LoadFromPO((int)Voucher.PONumber.ID, 1, 30);

            BL.CoPOOrder poOrder = new BL.CoPOOrder();
            poOrder.Load((int)Voucher.PONumber.ID);

            for (int RecDetailsIndex = 0; RecDetailsIndex < Voucher.Details.Length; RecDetailsIndex++)
            {
                PurchaseOrderVoucherDetail detail = Voucher.Details[RecDetailsIndex];

                ensurePOItem(Voucher.PONumber, ref detail.optItem);

                // Line IDs are matched first; once a PO line with the same DetailID is found, a
                // differing item code fails at once rather than searching further.
                bool Found = false;
                for (int PODetailsIndex = 0; PODetailsIndex < poOrder.Details.Count; PODetailsIndex++)
                {
                    BL.CoPOOrderDetail oOrderDetail = poOrder.Details[PODetailsIndex];
                    if (oOrderDetail.DetailID == (int)detail.PODetailID)
                    {
                        if (oOrderDetail.Item != (string)detail.optItem.Code)
                        {
                            return false;
                        }

                        Found = true;
                        break;
                    }
                }
                if (!Found)
                {
                    return false;
                }
            }

            return true;
        }

		/// <summary>
		/// One entry per PO line: the line's POID, DetailID and item code, plus two running
		/// quantities that the allocation loop draws down as submitted voucher and receipt lines
		/// are assigned to the line.
		/// </summary>
		private class PODetailAllocation
		{
			public int POID;
			public int PODetailID;
			public string Item;
			public double Unvouchered;
			public double Unreceived;
		}

		// Find the detail ids (POOrderDetail: POID, DetailID) based on the item codes received
		private void _allocateReceiptVoucherPODetails(PurchaseOrderReceiptData Receipt, PurchaseOrderVoucherData Voucher)
		{
			// Returns at once for a null voucher; addPurchaseOrderReceiptAndVoucher also checks
			// this before calling.
			if (Voucher == null)
			{
				return;
			}

			WS_Utils.ensurePOID(ref Voucher.PONumber);

			// InitOpen is called before the BL objects are created and loaded.
			BL.CoConnection.Instance.InitOpen();

			BL.CoAPVoucher oVoucher = new BL.CoAPVoucher();
			string sPONumbers = String.Empty;

			// Details already vouchered for the PO
			oVoucher.LoadDetailsByPOID((int)Voucher.PONumber.ID, "I", ref sPONumbers);
			
			// Details received for the PO
			BL.CoPOReceipt oReceipt = new BL.CoPOReceipt();
			oReceipt.LoadFromPO((int)Voucher.PONumber.ID, 1, 30);

			// Order details: quantity, canceled, item code
			BL.CoPOOrder poOrder = new BL.CoPOOrder();
			poOrder.Load((int)Voucher.PONumber.ID);

			// List of allocation based on (PO, Line, Item, Alloc Qty)
			List<PODetailAllocation> allocationList = new List<PODetailAllocation>();

			// Builds one allocation entry per PO line, in the order poOrder loaded them. It totals
			// the receipt quantities and the already-vouchered quantities whose POID and
			// PODetailID match that line.
			for (int podIndex = 0; podIndex < poOrder.Details.Count; podIndex++)
			{
				BL.CoPOOrderDetail oOrderDetail = poOrder.Details[podIndex];

				var iPoOrderReceived = 0.0;
				var iPoOrderVouchered = 0.0;
				PODetailAllocation allocation;

				for (int poRcIndex = 0; poRcIndex < oReceipt.Details.Count; poRcIndex++)
				{
					BL.CoPOReceiptDetail poReceipt = oReceipt.Details[poRcIndex];
					if (poReceipt.POID == oOrderDetail.POID && poReceipt.PODetailID == oOrderDetail.DetailID)
					{
						iPoOrderReceived += poReceipt.Quantity;
					}
				}

				for (int i = 0; i < oVoucher.PODetails.Count; i++)
				{
					BL.CoPOVoucherDetail oPOVoucherDetail = oVoucher.PODetails[i];
					if (oPOVoucherDetail.POID == oOrderDetail.POID && oPOVoucherDetail.PODetailID == oOrderDetail.DetailID)
					{
						iPoOrderVouchered += oPOVoucherDetail.Quantity;
					}
				}

				iPoOrderVouchered += iPoOrderReceived;

				allocation = new PODetailAllocation();
				allocation.POID = oOrderDetail.POID;
				allocation.PODetailID = oOrderDetail.DetailID;
				allocation.Item = oOrderDetail.Item;			// Item Code
				allocation.Unreceived = iPoOrderReceived;
				allocation.Unvouchered = iPoOrderVouchered;

				allocationList.Add(allocation);
			}// for(int podIndex = 0; podIndex < poOrder.Details.Count; podIndex++)

			// Assign POID and PODetailID to the invoice voucher detail
			List<PurchaseOrderVoucherDetail> invoiceDetails = new List<PurchaseOrderVoucherDetail>();

			List<PurchaseOrderReceiptDetail> invoiceReceiptDetails = new List<PurchaseOrderReceiptDetail>();

			// Rebuilds both detail lists from the submitted voucher lines. A voucher line may
			// become several lines, one per PO line it is allocated to, and the receipt list is
			// built only from voucher lines paired with a receipt line.
			for (int i = 0; i < Voucher.Details.Length; i++)
			{
				PurchaseOrderVoucherDetail poVoucherDetail = Voucher.Details[i];

				// Lines without an item code are kept unchanged, for example non-item charges;
				// they are not matched to any PO line.
				if (string.IsNullOrEmpty(poVoucherDetail.optItem.Code.Value))
				{
					invoiceDetails.Add(poVoucherDetail);
				}
				else
				{
					PurchaseOrderReceiptDetail matchingReceipt = null;

					// A receipt line is paired with a voucher line only by position:
					// Receipt.Details[i] must exist and have the same PODetailID, cost and
					// quantity as Voucher.Details[i]. Otherwise the voucher line is allocated with
					// no receipt portion.
					if (Receipt  != null && Receipt.Details.Length > i &&
						poVoucherDetail.PODetailID.Value == Receipt.Details[i].PODetailID.Value &&
						poVoucherDetail.optCost.Value    == Receipt.Details[i].optCost.Value    &&
						poVoucherDetail.Quantity.Value   == Receipt.Details[i].Quantity.Value)
					{
						matchingReceipt = Receipt.Details[i];
					} // if

					// qty and qtyRcpt are what remains to place for this line; freight and
					// freightRcpt are the freight not yet given to a split portion.
					double qty     = (double)poVoucherDetail.Quantity.Value;
					double qtyRcpt = matchingReceipt == null ? 0 : (double)matchingReceipt.Quantity.Value;
					double freight = (double)poVoucherDetail.optFreight.Value;
					double freightRcpt = matchingReceipt == null ? 0 : (double)matchingReceipt.optFreight.Value;

					// The code is resolved against this PO's items through WS_POGetItem before
					// comparing with the allocation entries' item codes.
					ensurePOItem(Voucher.PONumber, ref poVoucherDetail.optItem);

					bool bItemAllocFound = false;
					// Every allocation entry with the same item code is offered quantity in PO
					// line order, so one voucher line can be split over several PO lines. Against
					// entries with Unvouchered 4 and 6, a quantity of 7 becomes 4 on the first
					// line and 3 on the second.
					for (int j = 0; j < allocationList.Count; j++)
					{
						PODetailAllocation detailAlloc = allocationList[j];

						if ((string)poVoucherDetail.optItem.Code == detailAlloc.Item)
						{
							bItemAllocFound = true;
							// Math.Min caps each portion at what the PO line can still take, and
							// the subtraction below lowers that amount so later voucher lines see
							// less.
							double AllocatedQty = Math.Min(qty, detailAlloc.Unvouchered);

							// Receipt Detail
							double AllocatedQtyReceipt = Math.Min(qtyRcpt, detailAlloc.Unreceived);
							
							// Voucher Detail
							if (AllocatedQty > 0)
							{
								PurchaseOrderVoucherDetail newDtl = new PurchaseOrderVoucherDetail();

								newDtl.PONumber	= Voucher.PONumber;
								newDtl.Quantity	= (WSTypes.Decimal_ex)(decimal)AllocatedQty;
								newDtl.optItem	= poVoucherDetail.optItem;

								newDtl.SerialNumber	= poVoucherDetail.SerialNumber;
								newDtl.PODetailID		= (WSTypes.Int_ex)detailAlloc.PODetailID;										// Correct PODetailID
								newDtl.optCost		= poVoucherDetail.optCost;
								newDtl.optDiscount	= poVoucherDetail.optDiscount;
								// Freight follows the quantity share: freight 10 on quantity 7
								// gives the first portion of 4 a share of 10 × 4/7 ≈ 5.7143.
								newDtl.optFreight = (WSTypes.Decimal_ex)(poVoucherDetail.optFreight.Value * ((decimal)AllocatedQty / poVoucherDetail.Quantity.Value));

								newDtl.optDescription	= poVoucherDetail.optDescription;

								qty -= AllocatedQty;
								detailAlloc.Unvouchered -= AllocatedQty;

								// last portion takes the remaining freight
								if (qty == 0)
								{
									// The portion that finishes the line takes whatever freight is
									// left, 10 - 5.7143 = 4.2857 in that example, so the split
									// portions add up to the submitted freight.
									newDtl.optFreight = (WSTypes.Decimal_ex)(decimal)freight;
								}

								freight -= (double)newDtl.optFreight.Value;

								invoiceDetails.Add(newDtl);
							} // if (AllocatedQty)

							// Receipt
							if (AllocatedQtyReceipt > 0)
							{
								// Receipt portions are split the same way from the paired receipt
								// line. matchingReceipt is never null here, because
								// AllocatedQtyReceipt can be above 0 only when qtyRcpt came from a
								// matched receipt.
								PurchaseOrderReceiptDetail recptDtl = new PurchaseOrderReceiptDetail();

								recptDtl.PONumber = Voucher.PONumber;
								recptDtl.Quantity = (WSTypes.Decimal_ex)(decimal)AllocatedQtyReceipt;

								recptDtl.SerialNumber = matchingReceipt.SerialNumber;
								recptDtl.PODetailID = (WSTypes.Int_ex)detailAlloc.PODetailID;										// Correct PODetailID
								recptDtl.optCost = matchingReceipt.optCost;
								recptDtl.optDiscount = matchingReceipt.optDiscount;
								recptDtl.optFreight = (WSTypes.Decimal_ex)(matchingReceipt.optFreight.Value * ((decimal)AllocatedQtyReceipt / matchingReceipt.Quantity.Value));

								qtyRcpt			 -= AllocatedQtyReceipt;
								detailAlloc.Unreceived -= AllocatedQtyReceipt;

								// last portion takes the remaining freight
								if (qtyRcpt == 0)
								{
									// The last receipt portion gets the remaining receipt freight,
									// as on the voucher side.
									recptDtl.optFreight = (WSTypes.Decimal_ex)(decimal)freightRcpt;
								}

								freightRcpt -= (double)recptDtl.optFreight.Value;

								invoiceReceiptDetails.Add(recptDtl);
							} // if (AllocatedQtyReceipt)
						} // if
					}// for

					// Services like freight or category details are not on the PO; pass them through as is
    				if (!bItemAllocFound && matchingReceipt == null)
					{
						// Items not on the PO, with no paired receipt line, pass through whole
						// with their own freight; the copy keeps no PODetailID from the submitted
						// line.
						PurchaseOrderVoucherDetail newDtl = new PurchaseOrderVoucherDetail();

						newDtl.PONumber = Voucher.PONumber;
						newDtl.Quantity = (WSTypes.Decimal_ex)(decimal)qty;

						newDtl.optItem = poVoucherDetail.optItem;

						newDtl.SerialNumber = poVoucherDetail.SerialNumber;
						newDtl.optCost = poVoucherDetail.optCost;
						newDtl.optDiscount = poVoucherDetail.optDiscount;

						newDtl.optDescription = poVoucherDetail.optDescription;
						newDtl.optFreight = poVoucherDetail.optFreight;

						qty = 0;
						invoiceDetails.Add(newDtl);
					}// if(!bItemAllocFound)
					else if (!bItemAllocFound)
					{
						// An item not on the PO that did have a paired receipt line stops the
						// import.
						throw new Exception(String.Format("Item {0} (Line {1}) not found on Purchase Order.", poVoucherDetail.optItem.Code.Value, poVoucherDetail.PODetailID.Value));
					}
					else if (qtyRcpt > 0 && poOrder.StatusID == 1) // If order is still open, send a message stating they cannot invoice something that hasn't been received
					{
						// Leftovers are checked in this order. Receipt quantity still unplaced on
						// an open PO (StatusID 1) gets the partially-received message. Then
						// voucher quantity no PO line could take, for example 7 against only 5
						// available leaves 2. Then receipt quantity left on a PO that is not open.
						throw new Exception(String.Format("Item {0} (Line {1}, Qty {2}, UnVouchered {3}): This purchase order has been partially received through e-automate. Please fully receive the invoice quantity in order to import the invoice through PO Receiver.", poVoucherDetail.optItem.Code.Value, poVoucherDetail.PODetailID.Value, poVoucherDetail.Quantity.Value, qtyRcpt));
					}
					else if (qty > 0)
					{
						throw new Exception(String.Format("Item {0} (Line {1}, Qty {2}): Quantity not found on any unvouchered PO receipt", poVoucherDetail.optItem.Code.Value, poVoucherDetail.PODetailID.Value, poVoucherDetail.Quantity.Value));
					}
					else if (qtyRcpt > 0)
					{
						throw new Exception(String.Format("Item {0} (Line {1}, Qty {2}): You cannot receive more than what is remaining to be received.", poVoucherDetail.optItem.Code.Value, poVoucherDetail.PODetailID.Value, poVoucherDetail.Quantity.Value));
					}
				}//else voucherdetail with valid item code

			}// for(int i = 0; i < Voucher.Details.Length; i++)

			// Overwrite the receipt and voucher details
			if (Receipt  != null && Receipt.Details != null && (Receipt.Details.Length != 0))
			{
				// The receipt's lines are replaced only when it had some; receipt lines that were
				// not paired with a voucher line are dropped here.
				Receipt.Details = invoiceReceiptDetails.ToArray();
			}

			// The voucher always receives the rebuilt list, which includes the pass-through lines.
			Voucher.Details = invoiceDetails.ToArray();

		}// method _allocateReceiptVoucherPODetails

		/// <summary>
		/// Loads a receipt for every open line of the PO, zeroes its quantities, applies each
		/// submitted line through _addOrderReceiptDetail, drops the lines left at zero, and saves.
		/// It returns the submitted data with POReceiptNumber set and each line's Received flag
		/// filled. It opens no transaction of its own.
		/// </summary>
		public PurchaseOrderReceiptData addPurchaseOrderReceipt (PurchaseOrderReceiptData PORData, string sUser)
        {
			BL.CoConnection.Instance.InitOpen();

			BL.CoPOReceipt oReceipt = new BL.CoPOReceipt();
			WS_Utils.ensurePOID(ref PORData.PONumber);

			oReceipt.LoadFromPO(PORData.PONumber.ID.Value, 1, 30);

			if (oReceipt.BaseTypeID != 1)
			{
				throw new Exception("Only purchase orders with a base type ID of 1 can be auto received");
			}

			//set header Date information
			oReceipt.TransDate = PORData.Date.Value.Date;
			oReceipt.DatePeriod = BL.CoConnection.Instance.GL.MakeDatePeriod(BL.CoConnection.Instance.IC.GetPostPeriod(), oReceipt.TransDate);
			oReceipt.Period = BL.CoConnection.Instance.GL.MakePostPeriod(BL.CoConnection.Instance.IC.GetPostPeriod(), oReceipt.DatePeriod);
			// reset item and bin quantities before applying the submitted lines
			for (int i = 0; i < oReceipt.Details.Count; i++)
			{
				oReceipt.Details[i].Quantity = 0;

				for (int k = 0; k < oReceipt.Details[i].Bins.Count; k++)
				{
					oReceipt.Details[i].Bins[k].Quantity = 0;
				}
			}

			// Each submitted line records whether any of its quantity landed on a receipt line; a
			// line that throws stops the whole receipt.
			bool[] bProcessed = new bool[PORData.Details.Length];

			for (int Line = 0; Line < PORData.Details.Length; Line++)
			{
				bProcessed[Line] = _addOrderReceiptDetail(ref PORData.Details[Line], oReceipt);
				PORData.Details[Line].Received = bProcessed[Line];
			}

			// Remove all details that received nothing
			for (int i = oReceipt.Details.Count - 1; i >= 0; i--)
			{
				// The loop walks backwards so Remove(i) only shifts lines that have already been
				// checked.
				if (oReceipt.Details[i].Quantity == 0.0)
				{
					oReceipt.Details.Remove(i);
				}
			}

			// Save returns the new receipt ID; the receipt number is read from oReceipt
			// afterwards, so the BL object fills it during Save.
			int receiptId = oReceipt.Save();

			var poReceiptCode = new WSTypes.eaCodeType();

			poReceiptCode.Code = (WSTypes.String_ex)oReceipt.ReceiptNumber;
			poReceiptCode.Code.Valid = true;
			poReceiptCode.ID = (WSTypes.Int_ex)receiptId;
			poReceiptCode.ID.Valid = true;

			PORData.POReceiptNumber = poReceiptCode;
			return PORData;
        }

        /// <summary>
        /// Places one submitted receipt line on the loaded receipt lines with the same PODetailID,
        /// in their order. Each line takes no more than OrigQuantity minus what is already placed.
        /// Returns true if any quantity was placed, and throws if quantity is left over.
        /// </summary>
        private bool _addOrderReceiptDetail(ref PurchaseOrderReceiptDetail dt, BL.CoPOReceipt oReceipt)
        {
            bool bProcessed = false;

            double detailQty = (double)dt.Quantity.Value;

            string errorLine = "PONumber: " + (string)dt.PONumber.Code + "; Line: " + dt.PODetailID.ToString();

            bool bFreightAllocated = false;
            DG.DB.currency Freight = (DG.DB.currency)0;
            // Holds the submitted freight still to be handed out; the last portion takes whatever
            // remains.
            DG.DB.currency matchingReceiptDetailFreight = (DG.DB.currency)(double)dt.optFreight.Value;

            if (dt.optFreight.Valid)
            {
                // Freight is spread only when optFreight is Valid. The unit freight is rounded to
                // cents: 10.00 over quantity 3 gives 3.33.
                bFreightAllocated = true;

                // unit freight, rounded to cents
                Freight = (DG.DB.currency)(double)Math.Round(dt.optFreight.Value / dt.Quantity.Value, 2);
            }// if(dt.optFreight.Valid)


            for (int Line = 0; Line < oReceipt.Details.Count; Line++)
            {

                BL.CoPOReceiptDetail oDetail = oReceipt.Details[Line];

                // Quantity accumulates across calls on the same oReceipt, so two submitted lines
                // for the same PODetailID share one line's capacity. With OrigQuantity 5, a first
                // line of 3 leaves 2 for the second.
                double remainingQty = (oDetail.OrigQuantity - oDetail.Quantity);

                // Lines with nothing remaining are skipped entirely, including the break check at
                // the bottom.
                if (remainingQty != 0)
                {
                    if (oDetail.PODetailID == dt.PODetailID.Value)
                    {
                        // A line receiving quantity is posted to its PO branch and the main
                        // division. GetBalanceSheetGroupIDOrThrow throws when that pair has no
                        // balance sheet group, which stops the receipt.
                        oDetail.BranchID = oDetail.POBranchID;
                        oDetail.DivisionID = BL.CoConnection.Instance.GL.Divisions.MainDivisionID;
                        oDetail.BalanceSheetGroupID = BL.CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oDetail.BranchID, oDetail.DivisionID, "");

                        // A negative remaining quantity matches the line but places nothing.
                        if (remainingQty > 0) 
                        {
                            // Serialized lines accept exactly one unit with a non-empty serial
                            // number; non-serialized lines reject any serial number.
                            if (oDetail.Serialized)
                            {
                                if (detailQty != 1)
                                {
                                    throw new Exception(errorLine + " Quantity can only be one on serialized items");
                                }

                                if ((string)dt.SerialNumber == null || !dt.SerialNumber.Valid || dt.SerialNumber.Value.Length == 0)
                                {
                                    throw new Exception(errorLine + " Serial Number is required on serialized items");
                                }
                            }
                            else if (!string.IsNullOrEmpty(dt.SerialNumber.Value))
                            {
                                throw new Exception(errorLine + " Serial Number cannot be submitted on non-serialized items");
                            }
                                
                            // Places as much as both sides allow: 4 submitted against 3 remaining
                            // places 3 and carries 1 on to the next line with the same PODetailID.
                            double quantityUpdate = Math.Min(detailQty, remainingQty);

                            if (quantityUpdate > 0)
                            {
                                detailQty -= quantityUpdate;
                                oDetail.Quantity += quantityUpdate;

                                if (oDetail.Serialized)
                                {
                                    oDetail.SerialNumber = (string)dt.SerialNumber;
                                }

                                DG.DB.currency matchingReceiptDetailFreightToAllocate = (DG.DB.currency)0;
                                if(detailQty == 0)
                                {
                                    // last portion takes the remaining freight
                                    matchingReceiptDetailFreightToAllocate = matchingReceiptDetailFreight;
                                    matchingReceiptDetailFreight = (DG.DB.currency)0;
                                }
                                else
                                {
                                    // A portion that does not finish the submitted line gets unit
                                    // freight × quantity, rounded to cents. Freight 10.00 for 3
                                    // units split 1 and 2 gives 3.33 first, and the last portion
                                    // takes the remaining 6.67.
                                    matchingReceiptDetailFreightToAllocate = (DG.DB.currency)Math.Round((double)Freight * quantityUpdate, 2);
                                    matchingReceiptDetailFreight -= matchingReceiptDetailFreightToAllocate;
                                }

                                // Bins hold stocking units, so the received quantity is multiplied
                                // by the line's ConvFactor: 2 units at a factor of 12 need 24 in
                                // the bins.
                                double conversionFactor = quantityUpdate * oDetail.ConvFactor;
                                if (oDetail.Stocked)
                                {
                                    for (int j = 0; j < oDetail.Bins.Count; j++)
                                    {
                                        BL.CoICDetailBin oBin = oDetail.Bins[j];

                                        // Bins are filled in order up to each one's open amount:
                                        // 24 against bins with 10 and 20 open places 10, then 14.
                                        // If the bins run out first, the check below throws.
                                        double quantityBinUpdate = Math.Min(conversionFactor, oBin.OrigQuantity - oBin.Quantity);

                                        conversionFactor -= quantityBinUpdate;
                                        oBin.Quantity += quantityBinUpdate;
                                        oBin = null;

                                        if (conversionFactor == 0)
                                        {
                                            break;
                                        }
                                    }

                                    if (conversionFactor != 0)
                                    {
                                        throw new Exception(errorLine + " does not have sufficent bin quantity to receive");
                                    }
                                }//if (oDetail.Stocked)

                                // Cost, freight and discount are applied only to lines that
                                // actually received quantity here.
                                if (dt.optCost.Valid)
                                {
                                    oDetail.Price = (DG.DB.currency)(double)dt.optCost.Value;
                                    oDetail.DisplayPrice = (DG.DB.currency)(double)dt.optCost.Value;
                                }

                                if (bFreightAllocated)
                                {
                                    oDetail.Freight += matchingReceiptDetailFreightToAllocate;
                                }                         

                                if (dt.optDiscount.Valid)
                                {
                                    oDetail.Discount = (double)dt.optDiscount.Value;
                                }

                                bProcessed = true;
                            }//if (quantityUpdate > 0)
                        }//if remainingQty > 0
                    }//if (oDetail.PODetailID == dt.PODetailID.Value)

                    // Placement stops as soon as the submitted quantity is used up. This check
                    // sits outside the PODetailID match, so it runs for every line that still had
                    // quantity remaining.
                    if(detailQty == 0)
                    {
                        break;
                    }

                    oDetail = null;
                }//if (remainingQty != 0)
            }//Retrive PO Details by line level loop

            // Any quantity left after the scan means the PO lines with this PODetailID had too
            // little open, and the receipt stops.
            if(detailQty != 0) // Not all quantity is distributed
            {
                throw new Exception(errorLine + " You cannot receive more than what is remaining to be received");
            }

            ReturnValues.Errors.AddInfo("WS_PurchaseOrder._addOrderReceiptDetail()");

            return bProcessed;
        }


        /// <summary>
        /// Builds an AP invoice voucher for a PO. It loads the PO's voucher lines, sets dates,
        /// vendor, term and discount, zeroes the loaded lines, applies each submitted line, drops
        /// lines left at zero, populates costs and saves. It returns the submitted data with
        /// POVoucherNumber set and opens no transaction of its own.
        /// </summary>
        public PurchaseOrderVoucherData addPurchaseOrderVoucher(PurchaseOrderVoucherData POVData, string sUser)
        {
            WS_Utils.ensurePOID(ref POVData.PONumber);

            BL.CoConnection.Instance.InitOpen();
            var oVoucher = new BL.CoAPVoucher();
            var linkingPONumberDummy = "";
            var poId = (int)POVData.PONumber.ID;

			oVoucher.VoucherType = "I";
			oVoucher.Module = "P/O";

			// This method clears the PO detail collection then fills it out so we need to 
			// wire up the appropriate transaction type prior to the call.
			oVoucher.TransactionTypeID = 43;
			oVoucher.LoadDetailsByPOID(poId, oVoucher.VoucherType, ref linkingPONumberDummy);

			// Only the date part is used; the periods are derived from it and the IC post period.
			oVoucher.TransDate = POVData.Date.Value.Date;
			oVoucher.DatePeriod = BL.CoConnection.Instance.GL.MakeDatePeriod(BL.CoConnection.Instance.IC.GetPostPeriod(), oVoucher.TransDate);
			oVoucher.Period = BL.CoConnection.Instance.GL.MakePostPeriod(BL.CoConnection.Instance.IC.GetPostPeriod(), oVoucher.DatePeriod);

			oVoucher.InvoiceNumber = POVData.VendorInvoiceNumber.Value;
            oVoucher.Description = POVData.Description.Valid ? POVData.Description.Value : "";
            // Unless sent, freight is excluded from the terms discount and items are not.
            oVoucher.ExcludeFreightFromTermsDisc = POVData.ExcludeFreightFromTermsDisc.Valid ? POVData.ExcludeFreightFromTermsDisc.Value : true;
            oVoucher.ExcludeItemFromTermsDisc = POVData.ExcludeItemFromTermsDisc.Valid ? POVData.ExcludeItemFromTermsDisc.Value : false;
            bool invoiceTermEnabled = false;

            if (POVData.Vendor.Valid)
            {
                WS_Utils.ensureVendorID(ref POVData.Vendor);
                // When the sent vendor differs from the one the voucher loaded, the description is
                // tagged with the loaded vendor's name: empty gives "PO:<number> (<name>)", a
                // description already containing the PO number gets " (<name>)" appended, and any
                // other is prefixed with both. A failed vendor lookup skips the tagging silently.
                if ((int)POVData.Vendor.ID != oVoucher.VendorID)
                {
                    try
                    {
                        WS_Vendor vendor = new WS_Vendor();
                        VendorData vendorData = vendor.getVendor(new WSTypes.eaCodeType(oVoucher.VendorID));
                        if (string.IsNullOrEmpty(oVoucher.Description))
                        {
                            oVoucher.Description = string.Format("PO:{0} ({1})", POVData.PONumber.Code.Value, vendorData.Name.Value);
                        }
                        else if (oVoucher.Description.Contains((string)POVData.PONumber.Code))
                        {
                            oVoucher.Description = string.Format("{0} ({1})", oVoucher.Description, vendorData.Name.Value);
                        }
                        else
                        {
                            oVoucher.Description = string.Format("PO:{0} ({1}) {2}", POVData.PONumber.Code.Value, vendorData.Name.Value, oVoucher.Description);
                        }
                        oVoucher.Remarks = "Invoice created for PO# " + POVData.PONumber.Code.Value + " from supplier " + vendorData.Name.Value + " (" + vendorData.VendorNumber.Code.Value + ")";
                    }
                    catch (Exception)
                    {
                    }
                    //just override the vendor id even if the ensure function set it because the voucher
                    //may be set to the remittance vendor and we want to set it back to the PO vendor
                    oVoucher.VendorID = (int)POVData.Vendor.ID;
                    // This flag is passed as disableUpdateCost, so vouchers whose vendor was
                    // overridden do not update vendor costs on PO lines.
                    invoiceTermEnabled = true;
                }
            }

            // The term is resolved in steps: a positive TermID; else the code through
            // ensureTermID; else an SHTerms description match that ignores spaces; else the
            // vendor's default term, with a remark; else no term, with a remark. With no term
            // sent, the vendor's default is applied without a remark.
            if (POVData.Term.ID.Valid && POVData.Term.ID.Value > 0)
            {
                oVoucher.TermID = (int)POVData.Term.ID;
            }
            else if ((string)POVData.Term.Code != null && POVData.Term.Code.Valid)
            {
                try
                {
                    WS_Utils.ensureTermID(ref POVData.Term);
                    oVoucher.TermID = (int)POVData.Term.ID;
                }
                catch (Exception)
                {
                    try
                    {
                        Results rsterm = null;
                        try
                        {
                            var strSQL = new SQLString();
                            strSQL.Append("SELECT TOP 1 TermID, Term ");
                            strSQL.Append("FROM SHTerms ");
                            // Spaces are removed from both sides, so a sent code of "Net 30"
                            // matches the description "Net30".
                            strSQL.Append("WHERE REPLACE(Description,' ','') = REPLACE([@Term],' ','')");
                            strSQL.addString("@Term", (string)POVData.Term.Code);

                            if (Connection.ExecuteSQLStringWithRs(strSQL, out rsterm))
                            {
                                WS_Utils.FilleaCode(ref POVData.Term, rsterm, "TermID", "Term");
                                oVoucher.TermID = (int)POVData.Term.ID;
                            }
                            else
                            {
                                // An empty throw moves on to the vendor-default step; the finally
                                // still closes the recordset.
                                throw new Exception();
                            }
                        }
                        finally
                        {
                            Connection.CloseResults(rsterm);
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            WS_Vendor vendor = new WS_Vendor();
                            VendorData vendorData = vendor.getVendor(new WSTypes.eaCodeType(oVoucher.VendorID));
                            if (vendorData.Term.ID.Valid && vendorData.Term.ID.Value > 0)
                            {
                                oVoucher.Remarks = ((string.IsNullOrEmpty(oVoucher.Remarks)) ? "":oVoucher.Remarks+"\r\n") + 
                                    string.Format(@"Vendor-supplied Term ""{0}"" was not found; default Term for vendor has been applied instead.", POVData.Term.Code.Value);
                                POVData.Term = vendorData.Term;
                                oVoucher.TermID = (int)POVData.Term.ID;
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                        catch (Exception)
                        {
                            oVoucher.Remarks = ((string.IsNullOrEmpty(oVoucher.Remarks)) ? "" : oVoucher.Remarks + "\r\n") + 
                                string.Format(@"Vendor-supplied Term ""{0}"" was not found and Vendor is missing default Term; no Term has been applied.", POVData.Term.Code.Value);
                        }
                    }
                }
            }
            else
            {
                WS_Vendor vendor = new WS_Vendor();
                VendorData vendorData = vendor.getVendor(new WSTypes.eaCodeType(oVoucher.VendorID));
                if (vendorData.Term.ID.Valid && vendorData.Term.ID.Value > 0)
                {
                    POVData.Term = vendorData.Term;
                    oVoucher.TermID = (int)POVData.Term.ID;
                }
            }

            // With a term set, the due date is the transaction date plus DuePeriod days, so a
            // DuePeriod of 30 lands 30 days later. The discount date is set only when both
            // DiscountRate and DiscountPeriod are non-zero, and is NULL otherwise.
            if (oVoucher.TermID > 0)
            {
                Results rsterm = null;
                SQLString strSQL = new SQLString();
                strSQL.Append("SELECT ISNULL(DiscountRate,0) AS TermDiscountRate, ");

                strSQL.Append("CASE WHEN ISNULL(DiscountRate, 0) <> 0 AND  ISNULL(DiscountPeriod, 0) <> 0 THEN ");
                strSQL.Append("DATEADD(day,DiscountPeriod,[@vd_Date1]) ELSE NULL END AS TermDiscountDate, ");

                strSQL.Append("DATEADD(day,DuePeriod,[@vd_Date2]) AS DueDate ");
                strSQL.Append("FROM SHTerms ");
                strSQL.Append("WHERE TermID = [@TermID]");
                strSQL.addDateTime("@vd_Date1", oVoucher.TransDate);
                strSQL.addDateTime("@vd_Date2", oVoucher.TransDate);
                strSQL.addInt("@TermID", oVoucher.TermID);

                if (Connection.ExecuteSQLStringWithRs(strSQL,out rsterm))
                {
                    oVoucher.TermDiscountRate = rsterm.FieldValueDouble("TermDiscountRate");
                    oVoucher.TermDiscountDate = rsterm.NZFieldValueDateTime("TermDiscountDate");
                    oVoucher.DueDate = rsterm.NZFieldValueDateTime("DueDate");
                }
                Connection.CloseResults(rsterm);
            }

            // Header Due Date based on the Term, but not if the host has provided a custom one.
            if (POVData.DueDate.Valid && POVData.DueDate.Value > POVData.Date.Value && POVData.DueDate.Value != oVoucher.DueDate)
            {
                // A custom due date is accepted only if it is after the invoice date and differs
                // from the term's date. Clearing TermID then keeps the saved voucher from tying
                // that date to a term.
                oVoucher.DueDate = POVData.DueDate.Value;
                oVoucher.TermID = 0;
            }

            // A sent discount replaces the term's values only when the rate is positive, the date
            // is after the invoice date, and either value differs from the term's. TermID is then
            // cleared as for a custom due date.
            if(POVData.TermDiscountRate.Valid && POVData.TermDiscountRate.Value > 0 && POVData.TermDiscountDate.Valid && POVData.TermDiscountDate.Value > POVData.Date.Value)
            {
                if ((double)POVData.TermDiscountRate.Value != oVoucher.TermDiscountRate || POVData.TermDiscountDate.Value != oVoucher.TermDiscountDate)
                {
                    oVoucher.TermDiscountDate = POVData.TermDiscountDate.Value;
                    oVoucher.TermDiscountRate = (double)POVData.TermDiscountRate.Value;
                    oVoucher.TermID = 0;
                }
            }

            // Let PO Processor add details, need to wipe those out at this juncture.
            for (int detailIdx = 0; detailIdx < oVoucher.PODetails.Count; detailIdx++)
            {
                (oVoucher.PODetails[detailIdx]).Quantity = 0;
                // Every loaded line starts at zero quantity and zero freight, so only the
                // submitted lines decide what is vouchered.
                oVoucher.PODetails[detailIdx].Freight = (DG.DB.currency)0;
            } // for


            for (int i = 0; i < POVData.Details.Length; i++)
            {
                // Lines are applied in submitted order, so earlier lines take open quantity first.
                _addOrderVoucherDetail(ref POVData.Details[i], oVoucher, invoiceTermEnabled);
            }

            // Remove the details with quantity being 0
            for (int detailIdx = oVoucher.PODetails.Count - 1; detailIdx >= 0; detailIdx--)
            {
                // Walking backwards keeps Remove from shifting lines not yet checked. Non-stock
                // lines added by _addOrderVoucherDetail have quantity 1.0, so they are kept.
                if (oVoucher.PODetails[detailIdx].Quantity == 0.0)
                {
                    oVoucher.PODetails.Remove(detailIdx);
                } // if
            } // for

            // PopulateCosts runs after the zero-quantity lines are removed, so only the remaining
            // lines get cost and freight.
            oVoucher.PopulateCosts();  // Populate voucher detail cost and freight

            var invoiceID = oVoucher.Save();

            var voucherCode = new WSTypes.eaCodeType();
            voucherCode.Code  = (WSTypes.String_ex)oVoucher.VoucherNumber;
            voucherCode.Code.Valid = true;
            voucherCode.ID = (WSTypes.Int_ex)invoiceID;
            voucherCode.ID.Valid = true;

            POVData.POVoucherNumber = voucherCode;

            return POVData;
        }

        /// <summary>
        /// A line with a positive PODetailID is spread over the loaded voucher lines with that ID.
        /// Any other line becomes a non-stock line of quantity 1 at the sent cost. Throws when
        /// quantity is left unplaced.
        /// </summary>
        private void _addOrderVoucherDetail(ref PurchaseOrderVoucherDetail dt, BL.CoAPVoucher oVoucher, bool disableUpdateCost)
        {
            // Invoice voucher Quantity
            double detailQty = (double)dt.Quantity.Value;

            string errorLine = "PONumber: " + (string)dt.PONumber.Code + "; Line: " + dt.PODetailID.Value.ToString();

            // PO Freight check
            bool FreightAllocated = false;
            DG.DB.currency Freight = (DG.DB.currency)0;
            DG.DB.currency invoiceDetailFreight = (DG.DB.currency)(double)dt.optFreight.Value;

            if (dt.optFreight.Valid)
            {
                FreightAllocated = true;

                // unit freight, rounded to cents
                Freight = (DG.DB.currency)(double)Math.Round(dt.optFreight.Value / dt.Quantity.Value, 2);
            }// if(dt.optFreight.Valid)

            // Adding the serial number to errorLine lets the messages below name the unit that
            // failed.
            if (dt.SerialNumber.Value.Length > 0)
            {
                errorLine = errorLine + "; Serial Number: " + dt.SerialNumber.Value;
            }

            if (dt.PODetailID.Value > 0)
            {
                for (int Line = 0; Line < oVoucher.PODetails.Count; Line++)
                {
                    BL.CoPOVoucherDetail oDetail = oVoucher.PODetails[Line];

                    // Quantity accumulates across calls, so submitted lines for the same
                    // PODetailID share one loaded line's open amount.
                    double remainingQty = (oDetail.OrigQty - oDetail.Quantity);

                    if (remainingQty != 0)
                    {
                        if (oDetail.PODetailID == dt.PODetailID.Value)
                        {
                            oDetail.ExcludeFreightFromTermsDisc = oVoucher.ExcludeFreightFromTermsDisc;

                            double quantityUpdate = 0;
                            // A serialized line takes one unit only when its serial equals the
                            // sent one and exactly one unit is open. A valid single-unit line with
                            // a different serial places nothing there, and the scan moves to the
                            // next loaded line with the same PODetailID.
                            if (oDetail.Serialized)
                            {
                                if (oDetail.SerialNumber == dt.SerialNumber.Value && remainingQty == 1)
                                {
                                    quantityUpdate = 1;
                                }
                                else
                                {
                                    if (detailQty != 1)
                                    {
                                        throw new Exception(errorLine + " Quantity can only be one on serialized items - " + detailQty);
                                    }
                                    if ((string)dt.SerialNumber == "")
                                    {
                                        throw new Exception(errorLine + " Serial Number is required on serialized items");
                                    }
                                }
                            }
                            else
                            {
                                if ((string)dt.SerialNumber != "")
                                {
                                    throw new Exception(errorLine + " Serial Number cannot be submitted on non-serialized items");
                                }

                                // Non-serialized lines take as much as both sides allow; the rest
                                // carries to the next matching line.
                                quantityUpdate = Math.Min(detailQty, remainingQty); // allocate only what we can
                            }

                            detailQty -= quantityUpdate;
                            oDetail.Quantity += quantityUpdate;

                            DG.DB.currency invoiceDetailFreightToAllocate = (DG.DB.currency)0;
                            if (detailQty == 0)
                            {
                                // last portion takes the remaining freight
                                invoiceDetailFreightToAllocate = invoiceDetailFreight;
                                invoiceDetailFreight = (DG.DB.currency)0;
                            }
                            else
                            {
                                // Freight is split as in _addOrderReceiptDetail: rounded unit
                                // freight for partial portions, and the remainder for the portion
                                // that finishes the line.
                                invoiceDetailFreightToAllocate = (DG.DB.currency)Math.Round((double)Freight * quantityUpdate, 2);
                                invoiceDetailFreight -= invoiceDetailFreightToAllocate;
                            }

                            if (dt.optCost.Valid)
                            {
                                oDetail.Price = (DG.DB.currency)(double)dt.optCost.Value;
                                oDetail.DisplayPrice = (DG.DB.currency)(double)dt.optCost.Value;
                            }

                            if (FreightAllocated)
                            {
                                oDetail.Freight += invoiceDetailFreightToAllocate;
                            }

                            if (dt.optDiscount.Valid)
                            {
                                oDetail.Discount = (double)dt.optDiscount.Value;
                            }

                            // Turning off UpdateVendorCost keeps this line's price from flowing
                            // back to the vendor's cost.
                            if (disableUpdateCost)
                            {
                                oDetail.UpdateVendorCost = false;
                            }

                            if (detailQty == 0)
                            {
                                break;
                            }
                        }

                        oDetail = null;
                    }//if (remainingQty != 0)
                }//Retrive PO Details by line level loop
            }
            else
            {
                // A line with an item code resolves it to an ID. Without one, an unset or
                // non-positive ID becomes Basic.IDNull, which enters the line as a service line.
                if (dt.optItem.Valid && !String.IsNullOrEmpty(dt.optItem.Code.Value))
                {
                    WS_Utils.ensureItemID(ref dt.optItem);
                }
                else
                {
                    if (!dt.optItem.ID.Valid || dt.optItem.ID.Value <= 0)
                    {
                        dt.optItem.ID = new WSTypes.Int_ex() { Valid = true, Value = Basic.IDNull };//we're gonna enter this as service line
                    }
                }

                var vdiscount = 0.0;

                if (dt.optDiscount.Valid)
                {
                    vdiscount = (double)dt.optDiscount.Value;
                }

                // The non-stock line always gets quantity 1.0, whatever quantity was sent, at
                // optCost. GL account and department fall back to Basic.IDNull when not Valid, and
                // the branch is the voucher's.
                oVoucher.AddNonStockDetail(dt.optItem.ID.Value,
                                           dt.optDescription.Valid ? dt.optDescription.Value : "",
                                           1.0,
                                           (DG.DB.currency)(double)dt.optCost.Value,
                                           dt.optPurchaseGLID.Valid ? dt.optPurchaseGLID.ID.Value : Basic.IDNull,
                                           dt.optPurchaseDept.Valid ? dt.optPurchaseDept.ID.Value : Basic.IDNull,
                                           oVoucher.BranchID, vdiscount);

                // AddNonStockDetail appends, so the new line is the last in PODetails.
                BL.CoPOVoucherDetail newdt = oVoucher.PODetails[oVoucher.PODetails.Count - 1];

                newdt.ExcludeFreightFromTermsDisc = oVoucher.ExcludeFreightFromTermsDisc;
                // A line described exactly "Freight" with quantity 1.0 follows the freight
                // exclusion setting for its item exclusion too; every other non-stock line follows
                // the item setting.
                if ((newdt.Description == "Freight") && (newdt.Quantity == 1.0))
                { //Freight Service line
                    newdt.ExcludeItemFromTermsDisc = oVoucher.ExcludeFreightFromTermsDisc;
                }
                else
                {
                    newdt.ExcludeItemFromTermsDisc = oVoucher.ExcludeItemFromTermsDisc;
                }  

                // A new line with no purchase GL account takes the first positive PurchaseGLID
                // among the voucher's lines. If lines hold 0, 412 and 500, it gets 412.
                if (oVoucher.PODetails[oVoucher.PODetails.Count - 1].PurchaseGLID == 0)
                {
                    for (int index = 0; index < oVoucher.PODetails.Count; index++)
                    {
                        if (oVoucher.PODetails[index].PurchaseGLID > 0)
                        {
                            oVoucher.PODetails[oVoucher.PODetails.Count - 1].PurchaseGLID = oVoucher.PODetails[index].PurchaseGLID;
                            break;
                        }
                    }
                }

                // The non-stock line absorbs the whole submitted line, so the leftover check below
                // never throws for it.
                detailQty = 0;
            }

            // Leftover quantity means the loaded lines with this PODetailID had too little open;
            // serialized submissions get a message naming the serial number.
            if (detailQty != 0) // Not all quantity is distributed
            {
                if (dt.SerialNumber.Value.Length > 0)
                {
                    throw new Exception(errorLine + " The serial number is not found on any unvouchered PO receipt");
                }
                else
                {
                    throw new Exception(errorLine + " Sufficient unvouchered quantity was not found");
                }
            }

            ReturnValues.Errors.AddInfo ("WS_PurchaseOrder._addOrderVoucherDetail()");
        } // _addOrderVoucherDetail

        /// <summary>
        /// Resolves an item code against the items on one PO through WS_POGetItem and fills Item's
        /// ID and code from the result. If the procedure returns no recordset, Item is left as it
        /// was.
        /// </summary>
        public void ensurePOItem(WSTypes.eaCodeType PONumber, ref WSTypes.eaCodeType Item)
        {
            WS_Utils.ensurePOID(ref PONumber);

            Command cmd = new Command();
            cmd.SetProcedure("WS_POGetItem");
            cmd.AddInt("@POID", (int)PONumber.ID);
            cmd.AddString("@ItemNumber", (string)Item.Code);

            Results rs;
            if (Connection.ExecuteCommandWithRs(cmd, out rs))
            {
                WS_Utils.FilleaCode(ref Item, rs, "ItemID", "Item");
            }
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Resolves an item through WS_POResolveItemNumber using the PO, line and item code. -1
        /// marks "not resolved": a failed call, a NULL ItemID or an exception all leave it, and the
        /// global ensureItemID lookup is used instead.
        /// </summary>
        private void _ensurePOItemID(WSTypes.eaCodeType PONumber, WSTypes.Int_ex PODetailID, ref WSTypes.eaCodeType Item)
        {
            Results rs;

            Command cmd = new Command();
            cmd.SetProcedure("WS_POResolveItemNumber");
            cmd.AddInt("@POID", (int)PONumber.ID);
            cmd.AddInt("@PODetailID", (int)PODetailID);
            cmd.AddString("@ItemNumber", (string)Item.Code);

            var ItemID = -1;

            try
            {
                // The && stops evaluation when the call fails, so FieldValueIsNull is read only
                // from a returned recordset.
                if (Connection.ExecuteCommandWithRs(cmd, out rs) && !rs.FieldValueIsNull("ItemID"))
                {
                    ItemID = rs.NZFieldValueInt("ItemID");
                }
            }
            catch (Exception)
            {
            }

            if (ItemID == -1)
            {
                WS_Utils.ensureItemID(ref Item);
                return;
            }

            // Only the ID is set from the procedure; Item.Code keeps the code that was sent.
            Item.ID = (WSTypes.Int_ex)ItemID;
        }

    }
}
