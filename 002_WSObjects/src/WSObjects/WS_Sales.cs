/*
 * Exposes sales orders, sales quotes, sales reps and invoices to web-service callers, reading and
 * writing the database through Connection, Command, SQLString and SQLStatement and turning rows
 * into the WSTypes data objects. The add methods for orders and quotes open a named transaction
 * and write the header first. They then write each detail line and post the document before
 * committing, and they roll back when an exception reaches their catch. The list methods take a
 * caller timestamp, return the rows whose LastUpdate falls between it and the present, and hand
 * back a new stamp for the next incremental call. The single-record readers resolve the incoming
 * code/ID pair through WS_Utils, load the header row, then call private loaders that add details,
 * bins and custom properties to the same object. Exceptions are mostly rethrown with the method
 * name prefixed to the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.EA.BL;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;
using WSObjects.WSTypes;
using ReturnValues;

namespace WSObjects
{
	///<summary>
	///	Retrieves sales information from Exchange.
	///	
	///	The use of timestamps provides a recognizable point in time with which to 
	///	compare retrieved data.  This allows an integration software to get a 'batch'
	///	of information from Exchange that has been updated since the last connection.
	///</summary>
	public class WS_Sales
	{
		/// <summary>
		/// Builds the order in a fixed order inside one transaction: header first, because the
		/// details, custom properties and SO_PostOrder all need the SOID the header returns. Then
		/// each detail line, then the custom properties, then the post. A null Details array throws
		/// inside the try, so it is rolled back like any other failure. The same SOData object is
		/// returned, with its SOID ID and number filled in.
		/// </summary>
		public SalesOrderData addSalesOrder(AuthInfo Auth, SalesOrderData SOData)
		{
			try
			{
				// The same label string is passed to CommitTrans and RollbackTrans below; keep all
				// three identical when renaming.
				Connection.BeginTrans("WS_Sales.addSalesOrder");

				//	need to add new order header and get the ID back
				int iSOID = _addOrderHeader(Auth, SOData);
				// _addOrderHeader returns the SOID read from the WS_SOAdd output parameter; only a
				// nonzero result overwrites SOData.SOID.ID here.
				if (iSOID != 0) { SOData.SOID.ID = iSOID; }

				//	add each order detail to the database
				for (int i = 0; i < SOData.Details.Length; i++)
				{
					// Detail IDs come from array position plus one, so Details[0] becomes DetailID
					// 1 and Details[2] becomes DetailID 3; _addOrderDetails uses the same number
					// to key its follow-up UPDATEs of SOOrderDetails.
					_addOrderDetails(Auth, i + 1, iSOID, SOData.CustomerNumber, SOData.Details[i]);
				}

				// Custom properties are optional; a null or empty array skips the attribute lookup
				// entirely. The SOID set on the header is what links each property to this order.
				if (SOData.CustomProperties != null && SOData.CustomProperties.Length > 0)
				{
					_addCustomProperties(SOData.SOID, SOData.CustomProperties);
				}

				//	add the order to the database
				Command oComm = new Command();
				// Posting runs only after every detail row exists; the group reservation parameter
				// is always passed as 0.
				oComm.SetProcedure("SO_PostOrder");
				oComm.AddInt("@vi_SOID", iSOID);
				oComm.AddInt("@vi_GroupReservationID", 0);
				Connection.ExecuteCommand(oComm);

				// Commit happens only after the post succeeds, so a failure in any detail,
				// property or the post itself undoes the header as well.
				Connection.CommitTrans("WS_Sales.addSalesOrder");
				SOData.SOID.ID.Value = iSOID;
				// The ID was just set, so ensureSONumber can fill the order number and the caller
				// receives both halves of the code.
				WS_Utils.ensureSONumber(ref SOData.SOID);
				return SOData;
			}
			catch (Exception ex)
			{
				// Only the message of the caught exception survives; its type and stack are
				// replaced by a plain Exception carrying the method prefix.
				Connection.RollbackTrans("WS_Sales.addSalesOrder");
				throw new Exception("WS_Sales.addSalesOrder, " + ex.Message);
			}
		}

		/// <summary>
		/// Updates an existing order: the header through _saveOrderHeader, then each supplied
		/// detail, all in one transaction. A null Details array means only the header is saved.
		/// Each detail's DetailID.Value, together with the order SOID and the detail's item ID,
		/// selects the row to update.
		/// </summary>
		public SalesOrderData saveSalesOrder(AuthInfo Auth, SalesOrderData SOData)
		{
			try
			{
				Connection.BeginTrans("WS_Sales.saveSalesOrder");
				_saveOrderHeader(Auth, SOData);
				if (SOData.Details != null)
				{
					for (int i = 0; i < SOData.Details.Length; i++)
					{
						// SOData.SOID.ID.Value is read after _saveOrderHeader has run ensureSOID
						// on it, so a caller may supply only the order number. Details without a
						// valid optBackOrdered are passed but produce no UPDATE.
						_saveOrderDetail(Auth, SOData.Details[i], SOData.SOID.ID.Value, SOData.Details[i].DetailID.Value);
					}
				}
				Connection.CommitTrans("WS_Sales.saveSalesOrder");
				return SOData;
			}
			catch (Exception ex)
			{
				Connection.RollbackTrans("WS_Sales.saveSalesOrder");
				throw ex;
			}
		}

		/// <summary>
		/// Returns the order numbers of orders changed since lastTimeStamp. The lower bound comes
		/// from the caller's stamp and the upper bound is the database's GETDATE(), while the stamp
		/// handed back is this process's clock read before the query.
		/// </summary>
		public SalesOrderListData getSalesOrderList(string lastTimeStamp)
		{
			try
			{
				SalesOrderListData oRetVal = new SalesOrderListData();
				// Captured before querying so the next call starts from this moment. Because
				// BETWEEN includes both ends, a row updated exactly at the boundary is returned in
				// both batches: with a previous stamp of 10:00 and nowTime 10:05, a row stamped
				// 10:05 appears now and again when 10:05 is passed back.
				DateTime nowTime = System.DateTime.Now;
				DateTime oLastTimeStamp = WS_Utils.TimeFromStamp(lastTimeStamp);

				//	Sales orders have two parts - WSHead and WSDetail
				//	We will start with the WSHead, which will give you the basic header information on a given order.
				Results oWSHead;
				// All columns are selected, but only SOID and SONumber are read from each row.
				if (Connection.GetResults("SELECT * FROM SOOrders WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(oLastTimeStamp) + "' AND GETDATE()", out oWSHead))
				{
					while (oWSHead.HasMoreRecords())
					{
						SalesOrderListDetail oTemp = new SalesOrderListDetail();
						// Fills the list entry's SONumber code from the SOID and SONumber columns
						// of the current row.
						WS_Utils.FilleaCode(ref oTemp.SONumber, oWSHead, "SOID", "SONumber");

						oRetVal.addDetail(oTemp);
						oWSHead.MoveNext();
					}
				}
				// Runs whether or not GetResults reported results, so the result set is released
				// on both paths.
				Connection.CloseResults(oWSHead);

				oRetVal.TimeStamp = WS_Utils.StampFromTime(nowTime);
				return oRetVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesOrderList, " + ex.Message);
			}
		}

		/// <summary>
		/// Same time window and stamp handling as getSalesOrderList, but it only lists orders whose
		/// back-ordered quantity is not yet covered by linked purchase-order lines. Inner joins to
		/// SOOrderDetailBins drop orders with no bin rows.
		/// </summary>
		public SalesOrderListData getSalesOrderListUnlinked(string lastTimeStamp)
		{
			try
			{
				SalesOrderListData oRetVal = new SalesOrderListData();
				DateTime nowTime = System.DateTime.Now;
				DateTime oLastTimeStamp = WS_Utils.TimeFromStamp(lastTimeStamp);

				//	Sales orders have two parts - WSHead and WSDetail
				//	We will start with the WSHead, which will give you the basic header information on a given order.
				Results oWSHead;

				// HAVING keeps an order when linked PO quantity is below total BackOrdered.
				// Example with one bin per detail: details back-ordered 5 and 3 sum to 8; linked
				// PO quantity 6 gives 6 < 8, so the order is listed. With no PO link, ISNULL turns
				// the sum into 0, so any positive backorder lists it. Since sd is joined to its
				// bins, a detail's BackOrdered enters the sum once per bin row it has.
				string qry = string.Format(
					@"select so.SOID, so.SONumber
					from SOOrders so
						inner join SOOrderDetails sd on so.SOID = sd.SOID
						inner join SOOrderDetailBins sdb on sd.SOID = sdb.SOID and sd.DetailID = sdb.DetailID
						left outer join POOrderDetailBins pdb on sdb.SODetailBinID = pdb.SODetailBinID
						left outer join POOrderDetails pd on pdb.POID = pd.POID and pdb.DetailID = pd.DetailID
					where so.LastUpdate BETWEEN '{0}' AND GETDATE()
					group by so.SOID, so.SONumber
					having isnull(SUM(pd.Quantity),0) < SUM(sd.BackOrdered)",
					Basic.GetSQLDateString(oLastTimeStamp)
				);

				if (Connection.GetResults(qry, out oWSHead))
				{
					while (oWSHead.HasMoreRecords())
					{
						SalesOrderListDetail oTemp = new SalesOrderListDetail();
						WS_Utils.FilleaCode(ref oTemp.SONumber, oWSHead, "SOID", "SONumber");

						oRetVal.addDetail(oTemp);
						oWSHead.MoveNext();
					}
				}
				Connection.CloseResults(oWSHead);

				oRetVal.TimeStamp = WS_Utils.StampFromTime(nowTime);
				return oRetVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesOrderListUnlinked, " + ex.Message);
			}
		}

		/// <summary>
		/// Loads one complete order: the header joined to its lookup names, then details with bins,
		/// custom properties, a dropship decision, and the first type-1 message. When no header row
		/// matches, an empty SalesOrderData is returned.
		/// </summary>
		public SalesOrderData getSalesOrder(eaCodeType SalesOrderNumber)
		{
			try
			{
				// Whichever half of the code is valid drives resolution: a valid ID fills in the
				// number, otherwise the number is used to find the ID.
				if (SalesOrderNumber.ID.Valid) { WS_Utils.ensureSONumber(ref SalesOrderNumber); } else { WS_Utils.ensureSOID(ref SalesOrderNumber); }

				int iSOID = SalesOrderNumber.ID;

				Results Temp;
				SQLString q = new SQLString();
				q.Append(
					@"SELECT so.*,  
					c.CustomerNumber,  
					tx.TaxCode,  
					sm.ShipMethod,  
					cb.CustomerNumber [optBillToNumber],  
					cs.CustomerNumber [optShipToNumber],  
					ot.OrderType,  
					sos.Status,  
					hc.OnHoldCode,  
					tm.Term,  
					wh.Warehouse,  
					wh.WarehouseTypeID 
					
					FROM SOOrders so 
					LEFT JOIN ARCustomers c ON so.CustomerID = c.CustomerID   
					LEFT JOIN SHTerms tm ON so.TermID = tm.TermID   
					LEFT JOIN ARCustomers cb ON so.BillToID = cb.CustomerID   
					LEFT JOIN ARCustomers cs ON so.LocationID = cs.CustomerID   
					LEFT JOIN ShTaxCodes tx ON so.TaxCodeID = tx.TaxCodeID   
					LEFT JOIN ShShipMethods sm ON so.ShipMethodID = sm.ShipMethodID   
					LEFT JOIN SOOrderTypes ot ON so.OrderTypeID = ot.OrderTypeID   
					LEFT JOIN SOStatuses sos ON so.StatusID = sos.StatusID   
					LEFT JOIN SHOnHoldCodes hc ON so.OnHoldCodeID = hc.OnHoldCodeID   
					LEFT JOIN ICWarehouses wh ON so.WarehouseID = wh.WarehouseID   
					WHERE so.SOID = [@SOID] "
				);
				// Bound as a parameter through the [@SOID] placeholder in the query text.
				q.addInt("@SOID", iSOID);

				SalesOrderData oRetVal = new SalesOrderData();

				// The WHERE clause filters on one SOID, so the loop body runs at most once per
				// call.
				if (Connection.ExecuteSQLStringWithRs(q, out Temp))
				{

					while (Temp.HasMoreRecords())
					{
						// Each FilleaCode call pairs an ID column with the joined display column,
						// e.g. CustomerID with c.CustomerNumber from ARCustomers.
						WS_Utils.FilleaCode(ref oRetVal.SOID, Temp, "SOID", "SONumber");
						WS_Utils.FilleaCode(ref oRetVal.CustomerNumber, Temp, "CustomerID", "CustomerNumber");

						oRetVal.Description = Temp.NZFieldValueString("Description");
						oRetVal.Date = Temp.FieldValueDateTime("Date");
						oRetVal.ReqDate = Temp.NZFieldValueDateTime("ReqDate");
						oRetVal.CreateDate = Temp.FieldValueDateTime("CreateDate");
						oRetVal.LastUpdate = Temp.FieldValueDateTime("LastUpdate");
						oRetVal.ShipToATTN = Temp.NZFieldValueString("ShipToATTN");
						oRetVal.ShipToName = Temp.NZFieldValueString("ShipToName");
						oRetVal.ShipToStreet = Temp.NZFieldValueString("ShipToAddress");
						oRetVal.ShipToCity = Temp.NZFieldValueString("ShipToCity");
						oRetVal.ShipToState = Temp.NZFieldValueString("ShipToState");
						oRetVal.ShipToZip = Temp.NZFieldValueString("ShipToZip");
						oRetVal.ShipToCountry = Temp.NZFieldValueString("ShipToCountry");
						oRetVal.MailToATTN = Temp.NZFieldValueString("MailToAttn");
						oRetVal.MailToName = Temp.NZFieldValueString("MailToName");
						oRetVal.MailToStreet = Temp.NZFieldValueString("MailToAddress");
						oRetVal.MailToCity = Temp.NZFieldValueString("MailToCity");
						oRetVal.MailToState = Temp.NZFieldValueString("MailToState");
						oRetVal.MailToZip = Temp.NZFieldValueString("MailToZip");
						oRetVal.MailToCountry = Temp.NZFieldValueString("MailToCountry");
						oRetVal.Remarks = Temp.NZFieldValueString("Remarks");
						oRetVal.SONumber = Temp.NZFieldValueString("SONumber");
						oRetVal.PONumber = Temp.NZFieldValueString("PONumber");
						oRetVal.DiscountRate = Temp.NZFieldValueDouble("DiscountRate");
						oRetVal.Discount = Temp.NZFieldValueDouble("Discount");
						oRetVal.Freight = Temp.NZFieldValueDouble("Freight");
						oRetVal.BilledFreight = Temp.NZFieldValueDouble("BilledFreight");
						WS_Utils.FilleaCode(ref oRetVal.TaxCode, Temp, "TaxCodeID", "TaxCode");
						oRetVal.Tax = Temp.NZFieldValueDouble("Tax");
						oRetVal.Total = Temp.NZFieldValueDouble("Total");
						// Bill-to and ship-to numbers come from the column aliases optBillToNumber
						// and optShipToNumber defined in the SELECT, not from SOOrders itself.
						WS_Utils.FilleaCode(ref oRetVal.optBillToNumber, Temp,
											 "BillToID", "optBillToNumber");
						WS_Utils.FilleaCode(ref oRetVal.optShipToNumber, Temp,
											 "LocationID", "optShipToNumber");
						WS_Utils.FilleaCode(ref oRetVal.OrderType, Temp,
											 "OrderTypeID", "OrderType");
						WS_Utils.FilleaCode(ref oRetVal.Status, Temp,
											 "StatusID", "Status");
						WS_Utils.FilleaCode(ref oRetVal.OnHoldCode, Temp,
											 "OnHoldCodeID", "OnHoldCode");
						WS_Utils.FilleaCode(ref oRetVal.Term, Temp,
											 "TermID", "Term");
						WS_Utils.FilleaCode(ref oRetVal.ShipMethod, Temp,
											 "ShipMethodID", "ShipMethod");
						// Warehouse stays unset when the header has no WarehouseID; the check
						// after the details load depends on that.
						if (!Temp.FieldValueIsNull("WarehouseID"))
						{
							WS_Utils.FilleaCode(ref oRetVal.Warehouse, Temp,
												 "WarehouseID", "Warehouse");
						}

						//	does this sales order rely entirely on dropship inventory to fulfill the order?
						oRetVal.Dropship = true;
						//	if the warehouse type id = "DropShip", the order is most likely a dropship order, 
						//	but it's not a foregone conclusion.  During virtual inventory allocation, it's possible 
						//	that the warehouse will be changed to something other than dropship...
						if (!Temp.FieldValueIsNull("WarehouseTypeID"))
						{
							// Dropship starts true and only a non-null WarehouseTypeID other than
							// 6 clears it; a null type or a type of exactly 6 leaves it true at
							// this point.
							if (Temp.NZFieldValueInt("WarehouseTypeID") != 6)
								oRetVal.Dropship = false;
						}

						// Details must be loaded before the fallback below, because
						// _LoadSODetailsWithBins sets each detail's ShipToTypeID and
						// optCurrentWareHouse from its first bin row.
						_LoadSODetailsWithBins(oRetVal);
						_LoadSOCustomProperties(oRetVal);

						//	well, did the sales order warehouse actually get selected as a dropship warehouse?
						//	if it didn't get set while we were loading the details (with inventory bins and dropship codes), 
						//	it's not a dropship order.  So we're going to double-check the header here
						if (!oRetVal.Warehouse.ID.Valid)
						{
							oRetVal.Dropship = true;
							foreach (SalesOrderDetail oDetail in oRetVal.Details)
							{
								if (oDetail.ShipToTypeID != 2 && oDetail.optCurrentWareHouse.ID.Valid)
								{
									//	found it, so we're doing a warehouse order
									oRetVal.Dropship = false;
									oRetVal.Warehouse = oDetail.optCurrentWareHouse;
									break;
								}
							}
						}

						Temp.MoveNext();
					}

					// The header results are closed before Temp and q are reused; q.Reset empties
					// the builder so the message query starts fresh.
					Connection.CloseResults(Temp);
					q.Reset();
					// The message query runs only when the header query succeeded, and uses the
					// SOID just read into oRetVal; only MessageTypeID 1 is considered.
					q.Append("SELECT TOP 1 * FROM SOOrderMessages WHERE SOID = " + oRetVal.SOID.ID.Value + " AND MessageTypeID = 1");
					if (Connection.ExecuteSQLStringWithRs(q, out Temp))
					{
						while (Temp.HasMoreRecords())
						{
							// TOP 1 returns at most one row, so Message is set from that row or
							// left untouched.
							oRetVal.Message = Temp.NZFieldValueString("Message");

							//move on to the next record from result
							Temp.MoveNext();
						}
					}
				}
				// Closes whichever result set Temp holds last: the message results, or the header
				// results if the first query did not succeed.
				Connection.CloseResults(Temp);
				return oRetVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesOrder, " + ex.Message);
			}
		}

		/// <summary>
		/// Mirrors addSalesOrder for quotes: _addQuoteHeader returns both the new QuoteID and
		/// number, each detail gets DetailID position plus one, SO_PostQuote posts the quote, then
		/// the transaction commits. Any exception rolls back and is rethrown.
		/// </summary>
		public SalesQuoteData addSalesQuote(AuthInfo Auth, SalesQuoteData SQData)
		{
			try
			{
				Connection.BeginTrans("WS_Sales.addSalesQuote");

				//	need to add new quote header and get the ID back
				int iQuoteID;
				eaCodeType oQuote = _addQuoteHeader(Auth, SQData);
				iQuoteID = oQuote.ID.Value;

				//	add each quote detail to the database
				for (int i = 0; i < SQData.Details.Length; i++)
				{
					_addQuoteDetails(Auth, i + 1, iQuoteID, SQData.CustomerNumber, SQData.Details[i]);
				}

				//	add the quote to the database
				Command oComm = new Command();
				oComm.SetProcedure("SO_PostQuote");
				oComm.AddInt("@vi_QuoteID", iQuoteID);
				Connection.ExecuteCommand(oComm);

				Connection.CommitTrans("WS_Sales.addSalesQuote");
				SQData.QuoteID.ID.Value = iQuoteID;
				WS_Utils.ensureSQNumber(ref SQData.QuoteID);
				return SQData;
			}
			catch (Exception ex)
			{
				Connection.RollbackTrans("WS_Sales.addSalesQuote");
				throw ex;
			}
		}

		public SalesQuoteData getSalesQuote(eaCodeType quote)
		{
			try
			{
				// Same resolution rule as getSalesOrder: a valid ID fills the quote number,
				// otherwise the number yields the ID.
				if (quote.ID.Valid) { WS_Utils.ensureSQNumber(ref quote); } else { WS_Utils.ensureSQID(ref quote); }

				int iQuoteID = quote.ID;

				SQLString q = new SQLString();
				q.Append(
					@"SELECT sq.*,  
					c.CustomerNumber,  
					tx.TaxCode,  
					cb.CustomerNumber [optBillToNumber]  
					FROM SOQuotes sq 
					LEFT JOIN ARCustomers c ON sq.CustomerID = c.CustomerID  
					LEFT JOIN ARCustomers cb ON sq.BillToID = cb.CustomerID  
					LEFT JOIN ShTaxCodes tx ON sq.TaxCodeID = tx.TaxCodeID  
					WHERE sq.QuoteID = [@QuoteID] "
				);
				q.addInt("@QuoteID", iQuoteID);

				Results Temp;
				SalesQuoteData oRetVal = new SalesQuoteData();

				if (Connection.ExecuteSQLStringWithRs(q, out Temp))
				{

					while (Temp.HasMoreRecords())
					{
						WS_Utils.FilleaCode(ref oRetVal.QuoteID, Temp, "QuoteID", "QuoteNumber");
						WS_Utils.FilleaCode(ref oRetVal.CustomerNumber, Temp, "CustomerID", "CustomerNumber");

						oRetVal.Description = Temp.NZFieldValueString("Description");
						// QuoteNumber is copied from the code FilleaCode just placed in QuoteID,
						// rather than read from a separate column.
						oRetVal.QuoteNumber = oRetVal.QuoteID.Code.Value.ToString();
						oRetVal.PONumber = Temp.NZFieldValueString("PONumber");
						WS_Utils.FilleaCode(ref oRetVal.optBillToNumber, Temp,
											 "BillToID", "optBillToNumber");

						// Called per header row; it fills SQData.Details from SOQuoteDetails for
						// this QuoteID.
						_LoadSQDetails(oRetVal);

						Temp.MoveNext();
					}
				}
				Connection.CloseResults(Temp);
				return oRetVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesQuote, " + ex.Message);
			}
		}

		/// <summary>
		/// Lists quotes changed since lastTimeStamp with their Active flag. Unlike
		/// getSalesOrderList, both bounds are taken from this process's clock, and the returned
		/// stamp equals the upper bound used in the query.
		/// </summary>
		public SalesQuoteListData getSalesQuoteList(string lastTimeStamp)
		{
			try
			{
				SalesQuoteListData oRetVal = new SalesQuoteListData();
				DateTime nowTime = System.DateTime.Now;
				DateTime oLastTimeStamp = WS_Utils.TimeFromStamp(lastTimeStamp);

				Results oWSHead;
				if (Connection.GetResults("SELECT * FROM SOQuotes WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(oLastTimeStamp) + "' AND '" + Basic.GetSQLDateString(nowTime) + "'", out oWSHead))
				{
					while (oWSHead.HasMoreRecords())
					{
						SalesQuoteListDetail oTemp = new SalesQuoteListDetail();
						WS_Utils.FilleaCode(ref oTemp.QuoteNumber, oWSHead, "QuoteID", "QuoteNumber");
						oTemp.Active = oWSHead.NZFieldValueBool("Active");

						oRetVal.addDetail(oTemp);
						oWSHead.MoveNext();
					}
				}
				Connection.CloseResults(oWSHead);

				oRetVal.TimeStamp = WS_Utils.StampFromTime(nowTime);
				return oRetVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesQuoteList, " + ex.Message);
			}
		}

		public SalesQuoteListData getSalesQuoteListForCustomer(string lastTimeStamp, eaCodeType CustomerNumber)
		{
			// Runs before the try, so a failure resolving the customer reaches the caller without
			// the method-name prefix.
			WS_Utils.ensureCustomerID(ref CustomerNumber);
			try
			{
				SalesQuoteListData oRetVal = new SalesQuoteListData();
				DateTime nowTime = System.DateTime.Now;
				DateTime oLastTimeStamp = WS_Utils.TimeFromStamp(lastTimeStamp);

				SQLString q = new SQLString();
				q.Append(
					@"SELECT QuoteID, QuoteNumber, Active FROM SOQuotes  
					WHERE LastUpdate BETWEEN [@StartTime] AND [@EndTime] AND CustomerID = [@CustomerID] "
				);
				// Both bounds and the customer ID are bound as parameters; the returned stamp
				// equals @EndTime.
				q.addDateTime("@StartTime", oLastTimeStamp);
				q.addDateTime("@EndTime", nowTime);
				q.addInt("@CustomerID", CustomerNumber.ID.Value);

				Results oWSHead;
				if (Connection.ExecuteSQLStringWithRs(q, out oWSHead))
				{
					while (oWSHead.HasMoreRecords())
					{
						SalesQuoteListDetail oTemp = new SalesQuoteListDetail();
						WS_Utils.FilleaCode(ref oTemp.QuoteNumber, oWSHead, "QuoteID", "QuoteNumber");
						oTemp.Active = oWSHead.NZFieldValueBool("Active");

						oRetVal.addDetail(oTemp);
						oWSHead.MoveNext();
					}
				}
				Connection.CloseResults(oWSHead);

				oRetVal.TimeStamp = WS_Utils.StampFromTime(nowTime);
				return oRetVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesQuoteListForCustomer, " + ex.Message);
			}
		}

		/// <summary>
		/// Creates a quote header through Web_CreateQuote and returns an eaCodeType with both ID
		/// and number valid. Bill-to, mail-to and ship-to default to the customer when not
		/// supplied. The creator and updator are then stamped with a separate UPDATE because the
		/// procedure call carries no user.
		/// </summary>
		private eaCodeType _addQuoteHeader(AuthInfo Auth, SalesQuoteData quote)
		{
			eaCodeType retVal = new eaCodeType();
			try
			{
				WS_Utils.ensureCustomerID(ref quote.CustomerNumber);

				//if the bill to, mail to or ship to is not valid, we're making it the same as the customer
				if (!quote.optBillToNumber.Valid) { quote.optBillToNumber.ID = quote.CustomerNumber.ID; }
				if (!quote.optMailToNumber.Valid) { quote.optMailToNumber.ID = quote.CustomerNumber.ID; }
				if (!quote.optShipToNumber.Valid) { quote.optShipToNumber.ID = quote.CustomerNumber.ID; }

				//and now that we know we've got a valid information for the customer number, making sure the information is good
				WS_Utils.ensureCustomerID(ref quote.optBillToNumber);
				WS_Utils.ensureCustomerID(ref quote.optMailToNumber);
				WS_Utils.ensureCustomerID(ref quote.optShipToNumber);

				Command oComm = new Command();
				oComm.SetProcedure("Web_CreateQuote");
				oComm.AddInt("@CustomerID", quote.CustomerNumber.ID.Value);
				oComm.AddInt("@BillToID", quote.optBillToNumber.ID.Value);
				oComm.AddString("@Description", quote.Description.Value);
				oComm.AddString("@PONumber", quote.PONumber.Value);
				oComm.AddInt("@MailToID", quote.optMailToNumber.ID.Value);
				oComm.AddInt("@ShipToID", quote.optShipToNumber.ID.Value);
				oComm.AddString("@ShipToATTN", quote.ShipToATTN.Value);
				oComm.AddString("@EMail", quote.Email.Value);
				// QuoteID and QuoteNumber are the output parameters read back after execution;
				// their initial values are placeholders the procedure overwrites.
				oComm.AddInt("@QuoteID", 0, Command.ParameterDirection.Output);
				oComm.AddString("@CustomerName", "", Command.ParameterDirection.Output);
				oComm.AddString("@CustomerAddress", "", Command.ParameterDirection.Output);
				oComm.AddString("@CustomerCity", "", Command.ParameterDirection.Output);
				oComm.AddString("@CustomerState", "", Command.ParameterDirection.Output);
				oComm.AddString("@CustomerZip", "", Command.ParameterDirection.Output);
				oComm.AddString("@QuoteNumber", "", Command.ParameterDirection.Output);
		
				Connection.ExecuteCommand(oComm);
				int iQuoteID = oComm.ParameterInt("@QuoteID");
				string sQuoteNumber = oComm.ParameterString("@QuoteNumber");
				Errors.AddInfo("Sales Quote Number " + sQuoteNumber + " Added.");

				// Code and ID are replaced with fresh objects so the returned code carries exactly
				// the procedure's output, both marked valid.
				retVal.Code = new String_ex();
				retVal.ID = new Int_ex();
				retVal.Code.Value = sQuoteNumber;
				retVal.Code.Valid = true;
				retVal.ID.Value = iQuoteID;
				retVal.ID.Valid = true;

				//	update the quote that we just created to have the CreatorID and UpdatorID fields set to the UserID 
				//	that was used to create this quote
				SQLStatement statement = new SQLStatement("SOQuotes");
				statement.addString("CreatorID", Auth.User.Trim());
				statement.addString("UpdatorID", Auth.User.Trim());
				statement.Where.Append("QuoteID=[@QuoteID]");
				statement.Where.addInt("@QuoteID", retVal.ID.Value);
				Connection.ExecuteStatement(statement);

			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales._addQuoteHeader, " + ex.Message);
			}
			return retVal;
		}

		/// <summary>
		/// Adds one quote line through WebQuote_AddDetailLine and then stamps its creator and
		/// updator. The item must resolve; equipment and contract are resolved only when supplied,
		/// and their ID.Value is passed either way. LineNumber is the DetailID as text, so DetailID
		/// 3 becomes "3".
		/// </summary>
		private void _addQuoteDetails(AuthInfo Auth, int DetailID, int QuoteID, eaCodeType CustomerNumber, SalesQuoteDetail dt)
		{
			try
			{
				WS_Utils.ensureItemID(ref dt.Item);
				if (dt.optEquipmentNumber.Valid) { WS_Utils.ensureEquipmentID(ref dt.optEquipmentNumber); }
				if (dt.optContractNumber.Valid) { WS_Utils.ensureContractID(ref dt.optContractNumber); }

				Command oComm = new Command();
				oComm.SetProcedure("WebQuote_AddDetailLine");
				oComm.AddInt("@CustomerID", CustomerNumber.ID.Value);
				oComm.AddInt("@QuoteID", QuoteID);
				oComm.AddInt("@DetailID", DetailID);
				oComm.AddInt("@ItemID", dt.Item.ID.Value);
				oComm.AddDouble("@Quantity", dt.Quantity.Value);
				oComm.AddDouble("@Price", dt.Price.Value);
				oComm.AddInt("@EquipmentID", dt.optEquipmentNumber.ID.Value);
				oComm.AddInt("@ContractID", dt.optContractNumber.ID.Value);
				oComm.AddString("@LineNumber", DetailID.ToString());

				Connection.ExecuteCommand(oComm);

				//	Update SOQuoteDetails to have CreatorID and UpdatorID fields set to UserID for current user
				SQLStatement statement = new SQLStatement("SOQuoteDetails");
				statement.addString("CreatorID", Auth.User.Trim());
				statement.addString("UpdatorID", Auth.User.Trim());
				statement.Where.Append("QuoteID=[@QuoteID] AND DetailID=[@DetailID]");
				statement.Where.addInt("@QuoteID", QuoteID);
				statement.Where.addInt("@DetailID", DetailID);
				// Keyed on QuoteID and DetailID together, so it touches only the line just added.
				Connection.ExecuteStatement(statement);
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales._addQuoteDetails, " + ex.Message);
			}
		}

		/// <summary>
		/// Creates the order header and returns the new SOID. It resolves the customer, bill-to and
		/// ship-to, finds a sales rep (falling back to the customer's), then calls WS_SOAdd and
		/// reads back the ID and number. Afterwards it optionally writes tax and a charge-account
		/// transaction, stamps the creator, and applies the remaining fields via _saveOrderHeader.
		/// It has no catch, so every failure surfaces in addSalesOrder's rollback.
		/// </summary>
		private int _addOrderHeader(AuthInfo Auth, SalesOrderData SOData)
		{
			//	make sure the eacode objects are all completed (possibly just using the integer stored in the sub/parent objects)
			WS_Utils.ensureCustomerID(ref SOData.CustomerNumber);

			//if the bill to is not valid, we're making the bill to the same as the customer
			if (!SOData.optBillToNumber.Valid) { SOData.optBillToNumber.ID = SOData.CustomerNumber.ID; }
			//and now that we know we've got a valid information for the customer number, making sure the information is good
			WS_Utils.ensureCustomerID(ref SOData.optBillToNumber);

			//if the ship to is not valid, we're making the ship to the same as the customer
			if (!SOData.optShipToNumber.Valid) { SOData.optShipToNumber.ID = SOData.CustomerNumber.ID; }
			//and now that we know we've got a valid information for the customer number, making sure the information is good
			WS_Utils.ensureCustomerID(ref SOData.optShipToNumber);

			//	check the sales rep field to see if we validated a sales rep number
			//	if not, grab it from the customer
			if (SOData.SalesRep.Valid)
			{
				WS_Utils.ensureSalesRepID(ref SOData.SalesRep);
			}
			else
			{
				try
				{
					SOData.SalesRep = new eaCodeType();
					SOData.SalesRep.ID = new Int_ex();
					// Reads the customer's SalesRepID; an InvalidCastException from this lookup or
					// from ensureSalesRepID is reported as neither the order nor the customer
					// having a rep.
					SOData.SalesRep.ID = Connection.GetSingleDBValueInt("SELECT c.SalesRepID FROM ARCustomers c WHERE c.CustomerID=" + SOData.CustomerNumber.ID.Value);
					SOData.SalesRep.ID.Valid = true;
					WS_Utils.ensureSalesRepID(ref SOData.SalesRep);
				}
				catch (InvalidCastException ex)
				{
					throw new Exception("WS_Sales._addOrderHeader, Neither the sales order or the customer has an assigned sales rep. " + ex.Message);
				}
			}

			if (SOData.OrderType.Valid) { WS_Utils.ensureSalesOrderTypeID(ref SOData.OrderType); }

			if (SOData.OnHoldCode.Valid) { WS_Utils.ensureOnHoldCodeID(ref SOData.OnHoldCode); }

			Command oComm = new Command();
			oComm.SetProcedure("WS_SOAdd");
			oComm.AddInt("@SOID", 0, Command.ParameterDirection.Output);
			if (SOData.SOID.Code.Valid)
			{
				// @SONumber is both input and output: a caller-supplied number is sent in, and the
				// procedure's final number is read back after execution.
				oComm.AddString("@SONumber", SOData.SOID.Code.Value, Command.ParameterDirection.Output);
			}
			else
			{
				oComm.AddString("@SONumber", "", Command.ParameterDirection.Output); //Empty to enable Document Numbering. SO Number is updated with the assigned number.
			}
			oComm.AddInt("@CustomerID", SOData.CustomerNumber.ID.Value);
			// When the sales rep or order type ID is not valid, 1 is sent; an invalid on-hold code
			// is sent as Basic.IDNull through AddZNInt.
			oComm.AddInt("@SalesRepID", SOData.SalesRep.ID.Valid ? SOData.SalesRep.ID.Value : 1);
			oComm.AddString("@Description", SOData.Description.Value);
			oComm.AddInt("@OrderTypeID", SOData.OrderType.ID.Valid ? SOData.OrderType.ID.Value : 1);
			oComm.AddZNInt("@OnHoldCodeID", SOData.OnHoldCode.ID.Valid ? SOData.OnHoldCode.ID.Value : Basic.IDNull);
			oComm.AddDateTime("@Date", SOData.Date.Value);
			oComm.AddDateTime("@ReqDate", SOData.ReqDate.Value);
			// Each single quote is doubled before sending, so O'Neil is passed as O''Neil;
			// PONumber.Value must be non-null or Replace throws.
			oComm.AddString("@PONumber", SOData.PONumber.Value.Replace("'", "''")); //replace single quotes with two single quotes for escaping
			// Checked after the defaulting and ensureCustomerID above, so it reflects the resolved
			// ship-to rather than only what the caller sent.
			if (SOData.optShipToNumber.Valid)	//	only if the alternate is valid, but if your update the customer ID at least take that as gospel
				oComm.AddBool("@CustomShipToProvided", true);
			else
				oComm.AddBool("@CustomShipToProvided", false);
			// -1 is sent for a bill-to or ship-to whose ID is still not valid.
			oComm.AddInt("@BillToID", SOData.optBillToNumber.ID.Valid ? SOData.optBillToNumber.ID.Value : -1);
			oComm.AddInt("@ShipToID", SOData.optShipToNumber.ID.Valid ? SOData.optShipToNumber.ID.Value : -1);
			// Ship-to address parts that are not valid go through AddZNString as empty strings.
			oComm.AddZNString("@ShipToAttn", SOData.ShipToATTN.Valid ? SOData.ShipToATTN.Value : "");
			oComm.AddZNString("@ShipToAddress", SOData.ShipToStreet.Valid ? SOData.ShipToStreet.Value : "");
			oComm.AddZNString("@ShipToCity", SOData.ShipToCity.Valid ? SOData.ShipToCity.Value : "");
			oComm.AddZNString("@ShipToState", SOData.ShipToState.Valid ? SOData.ShipToState.Value : "");
			oComm.AddZNString("@ShipToZip", SOData.ShipToZip.Valid ? SOData.ShipToZip.Value : "");
			oComm.AddZNString("@ShipToCountry", SOData.ShipToCountry.Valid ? SOData.ShipToCountry.Value : "");

			// Missing freight values are sent as 0 through AddZNDouble instead of AddDouble.
			if (SOData.Freight.Valid) { oComm.AddDouble("@Freight", SOData.Freight.Value); } else { oComm.AddZNDouble("@Freight", 0); }
			if (SOData.BilledFreight.Valid) { oComm.AddDouble("@BilledFreight", SOData.BilledFreight.Value); } else { oComm.AddZNDouble("@BilledFreight", 0); }
			// Warehouse and branch parameters are added only when supplied; a code without an ID
			// is resolved first. When absent, the parameter is omitted from the call entirely.
			if (SOData.Warehouse.Valid)
			{
				if (!SOData.Warehouse.ID.Valid)
					WS_Utils.ensureWarehouseID(ref SOData.Warehouse);

				oComm.AddInt("@WarehouseID", SOData.Warehouse.ID.Value);
			}

			if (SOData.Branch.Valid)
			{
				if (!SOData.Branch.ID.Valid)
					WS_Utils.ensureGLBranch(ref SOData.Branch);

				oComm.AddInt("@BranchID", SOData.Branch.ID.Value);
			}

			Connection.ExecuteCommand(oComm);

			// Both outputs are copied back into SOData; _saveOrderHeader and the info message
			// below rely on them.
			SOData.SOID.ID = oComm.ParameterInt("@SOID");
			SOData.SONumber = oComm.ParameterString("@SONumber");

			// Tax and TaxCodeID are written only when either half of the tax code was supplied;
			// the Tax value goes with it even if Tax itself is not valid.
			if (SOData.TaxCode.ID.Valid || SOData.TaxCode.Code.Valid)
			{
				WS_Utils.ensureTaxCodeID(ref SOData.TaxCode);

				SQLStatement s = new SQLStatement("SOOrders");
				s.addDouble("Tax", SOData.Tax.Value);
				s.addInt("TaxCodeID", SOData.TaxCode.ID.Value);
				s.Where.Append("SOID = [@SOID]");
				s.Where.addInt("@SOID", SOData.SOID.ID.Value);
				Connection.ExecuteStatement(s);
			}

			// Runs three statements in one batch, in an order that matters. First the charge
			// account is copied into ARChargeAccountTransactions with blank authorization fields
			// and a zero amount. Then the new row is linked to the order through @@IDENTITY, which
			// must directly follow that insert. Finally the order gets ChargeMethodID 1 and the
			// account's ChargeAccountInfo. The user recorded here is Common.AppUserName, not
			// Auth.User.
			if (SOData.ChargeAccountID.ID.Valid || SOData.ChargeAccountID.Code.Valid)
			{
				WS_Utils.ensureChargeAccountID(ref SOData.ChargeAccountID);

				SQLString q = new SQLString();
				q.Append(
					@"INSERT INTO ARChargeAccountTransactions ([ChargeAccountTypeID],[Name],[Address],  [City],[State],[Zip],[BnCdNumber],[CardNumber],[ChargeAccountInfo],[AuthorizationNumber],  [TempAmount],[ExpDate],[SecurityCode],[PNREF],[Results],[DelayedAuthorization],[Active],  BnPaymentAccountID, TransactionNumber, ResultCode, ChargeAccountID, CCVaultID,  [CreatorID],[UpdatorID],[CreateDate],[LastUpdate])  SELECT [ChargeAccountTypeID],[Name],[Address],[City],[State],[Zip],[BnCdNumber],[CardNumber],  [ChargeAccountInfo],'' as [AuthorizationNumber],0 as [TempAmount],[ExpDate],NULL,''  as [PNREF],'' as [Results],0 as [DelayedAuthorization],[Active],  BnPaymentAccountID, '', 0, ChargeAccountID, CCVaultID, [@User],[@User],  GETDATE(),GETDATE() FROM ARChargeAccounts WHERE ChargeAccountID = [@ChargeAccountID]

					INSERT INTO SOOrderChargeTransactions ([SOID],[ChargeAccountTransactionID],[CreateDate])  VALUES ([@SOID], @@IDENTITY, GETDATE()) 

					UPDATE SOOrders set ChargeMethodID = 1, ChargeAccountInfo = c.ChargeAccountInfo from SOOrders  JOIN ARChargeAccounts c on c.ChargeAccountID = [@ChargeAccountID] and SOOrders.SOID = [@SOID] "
				);
				q.addString("@User", Common.AppUserName);
				q.addInt("@ChargeAccountID", (int)SOData.ChargeAccountID.ID);
				q.addInt("@SOID", SOData.SOID.ID.Value);
				Connection.ExecuteSQLString(q);
			}

			//	update the SOOrder that we just created to have the CreatorID and UpdatorID fields set to the UserID that was used to create this order
			SQLStatement statement = new SQLStatement("SOOrders");
			statement.addString("CreatorID", Auth.User.Trim());
			statement.addString("UpdatorID", Auth.User.Trim());
			statement.Where.Append("SOID=[@SOID]");
			statement.Where.addInt("@SOID", SOData.SOID.ID.Value);
			Connection.ExecuteStatement(statement);
			// Applies the remaining optional header fields (ship method, terms, mail-to address,
			// message and others) to the new row; fields already sent to WS_SOAdd, such as
			// warehouse and freight, are written again when valid.
			_saveOrderHeader(Auth, SOData);

			// SONumber here is the number the procedure returned, including one it assigned
			// itself.
			Errors.AddInfo("Sales Order Number " + SOData.SONumber.Value.ToString() + " Added.");

			return SOData.SOID.ID.Value;
		}

		/// <summary>
		/// Updates an existing order header with only the fields the caller marked valid, logging
		/// an info message for each. It always writes UpdatorID, so the UPDATE has at least one
		/// column. After the UPDATE it adds or replaces the order's type-1 message when one is
		/// supplied. If the SOID cannot be resolved, nothing is written and a warning is logged.
		/// </summary>
		public void _saveOrderHeader(AuthInfo Auth, SalesOrderData SOData)
		{
			//	we need to check we've got a valid sales order ID before we go through the bother of updating things
			WS_Utils.ensureSOID(ref SOData.SOID);
			if (SOData.SOID.Valid)
			{
				//	first up, check to see if the sonumber and shiptoattn aren't valid
				if (!SOData.SOID.Valid) Errors.AddWarning("Not all required fields were supplied.  Required field: SOID.");

				SQLStatement s = new SQLStatement("SOOrders");
				//	check for each piece of data individually 

				//	format: if change property is valid then change it, and dump this into the output string
				if (SOData.SOID.Code.Valid) { s.addString("SONumber", SOData.SOID.Code); Errors.AddInfo("SONumber.Code was updated."); }
				if (SOData.ShipToATTN.Valid) { s.addString("ShipToAttn", SOData.ShipToATTN); Errors.AddInfo("ShipToAttn was updated."); }
				if (SOData.OnHoldCode.Valid)
				{
					WS_Utils.ensureOnHoldCodeID(ref SOData.OnHoldCode);
					s.addInt("OnHoldCodeID", SOData.OnHoldCode.ID.Value);
					Errors.AddInfo("OnHold Code was updated.");
					// Any supplied on-hold code also sets OnHold to true; nothing here sets it
					// back to false.
					s.addBool("OnHold", true);
					Errors.AddInfo("OnHold was set to true.");
				}
				if (SOData.OrderType.Valid)
				{
					WS_Utils.ensureSalesOrderTypeID(ref SOData.OrderType);
					s.addInt("OrderTypeID", SOData.OrderType.ID.Value);
					Errors.AddInfo("OrderType was updated.");
				}
				if (SOData.ShipMethod.Valid)
				{
					// Ship method, terms, tax code, order type and on-hold code are each resolved
					// to their IDs before being written.
					WS_Utils.ensureShipCodeID(ref SOData.ShipMethod);
					s.addInt("ShipMethodID", SOData.ShipMethod.ID.Value);
					Errors.AddInfo("ShipMethod was updated.");
				}

				//	other fields that can be updated if wanted
				if (SOData.PONumber.Valid) { s.addString("PONumber", SOData.PONumber.Value); Errors.AddInfo("PONumber was updated."); }
				if (SOData.Description.Valid) { s.addString("Description", SOData.Description.Value); Errors.AddInfo("Description was updated."); }
				if (SOData.Remarks.Valid) { s.addString("Remarks", SOData.Remarks.Value); Errors.AddInfo("Remarks was updated."); }
				if (SOData.Term.Valid)
				{
					WS_Utils.ensureTermID(ref SOData.Term);
					s.addInt("TermID", SOData.Term.ID.Value);
					Errors.AddInfo("TermID was updated.");
				}
				if (SOData.Tax.Valid) { s.addDouble("Tax", SOData.Tax.Value); Errors.AddInfo("Tax was updated."); }
				if (SOData.TaxCode.Valid)
				{
					WS_Utils.ensureTaxCodeID(ref SOData.TaxCode);
					s.addInt("TaxCodeID", SOData.TaxCode.ID.Value);
					Errors.AddInfo("TaxCode was updated.");
				}
				if (SOData.Discount.Valid) { s.addDouble("Discount", SOData.Discount.Value); Errors.AddInfo("Discount was updated."); }
				if (SOData.DiscountRate.Valid) { s.addDouble("DiscountRate", SOData.DiscountRate.Value); Errors.AddInfo("DiscountRate was updated."); }
				if (SOData.MailToATTN.Valid) { s.addString("MailToAttn", SOData.MailToATTN.Value); Errors.AddInfo("MailToATTN was updated."); }
				if (SOData.MailToName.Valid) { s.addString("MailToName", SOData.MailToName.Value); Errors.AddInfo("MailToName was updated."); }
				if (SOData.MailToStreet.Valid) { s.addString("MailToAddress", SOData.MailToStreet.Value); Errors.AddInfo("MailToStreet was updated."); }
				if (SOData.MailToCity.Valid) { s.addString("MailToCity", SOData.MailToCity.Value); Errors.AddInfo("MailToCity was updated."); }
				if (SOData.MailToState.Valid) { s.addString("MailToState", SOData.MailToState.Value); Errors.AddInfo("MailToState was updated."); }
				if (SOData.MailToZip.Valid) { s.addString("MailToZip", SOData.MailToZip.Value); Errors.AddInfo("MailToZip was updated."); }
				if (SOData.MailToCountry.Valid) { s.addString("MailToCountry", SOData.MailToCountry.Value); Errors.AddInfo("MailToCountry was updated."); }
				if (SOData.BilledFreight.Valid) { s.addDouble("BilledFreight", SOData.BilledFreight.Value); Errors.AddInfo("BilledFreight was updated."); }
				if (SOData.Freight.Valid) { s.addDouble("Freight", SOData.Freight.Value); Errors.AddInfo("Freight was updated."); }
				if (SOData.Warehouse.Valid)
				{
					if (!SOData.Warehouse.ID.Valid)
						WS_Utils.ensureWarehouseID(ref SOData.Warehouse);

					s.addInt("WarehouseID", SOData.Warehouse.ID.Value);
					Errors.AddInfo("Warehouse was updated.");
				}
				if (SOData.Branch.Valid)
				{
					if (!SOData.Branch.ID.Valid)
						WS_Utils.ensureGLBranch(ref SOData.Branch);

					s.addInt("BranchID", SOData.Branch.ID.Value);
					Errors.AddInfo("Branch was updated.");
				}

				s.addString("UpdatorID", Auth.User.Trim());
				s.Where.Append("SOID=[@SOID]");
				s.Where.addInt("@SOID", SOData.SOID.ID.Value);
				Connection.ExecuteStatement(s);

				//	if message was specified, we need to check for any messages that currently are set and update it instead of adding a new one
				if (SOData.Message.Valid)
				{
					string sText = "";
					int iMessageID = 0;

					//	first check to see if there are messages currently set up
					Results Message;
					SQLString q = new SQLString();
					q.Append("SELECT * FROM SOOrderMessages WHERE SOID = " + SOData.SOID.ID.Value + " AND MessageTypeID = 1");
					// When the query succeeds and RecordCount is above zero, the current row's
					// MessageID is taken; the insert path runs only when ExecuteSQLStringWithRs
					// returns false.
					if (Connection.ExecuteSQLStringWithRs(q, out Message))
					{
						//	if there are messages set for this order, get the ID
						if (Message.RecordCount() > 0)
						{
							iMessageID = Message.NZFieldValueInt("MessageID");
							sText = Message.NZFieldValueString("Message");
						}
					}
					else
					{
						//	if there were none set, then we're going to have to go through the trouble of making one to hold it
						q.Reset();
						// The placeholder row is inserted with empty subject and message, and
						// Recurring and Active both 1; its text is filled by the UPDATE below.
						q.Append("INSERT INTO SOOrderMessages (SOID, MessageTypeID, Subject, Message, Recurring, CreatorID, UpdatorID, CreateDate, Active) " +
							" VALUES (" + SOData.SOID.ID.Value.ToString() + ", 1, '', '', 1, [@User], [@User], GETDATE(), 1)");
						q.addString("@User", Auth.User.Trim());
						Connection.ExecuteSQLString(q);

						//	need to make sure we've got the ID so that we can update it later on in the function
						iMessageID = Connection.GetSingleDBValueInt("SELECT TOP 1 MessageID FROM SOOrderMessages " +
							"WHERE SOID = " + SOData.SOID.ID.Value + " AND MessageTypeID = 1");
					}
					Connection.CloseResults(Message);

					//	if there were messages associated with this order, then let's update it
					if (iMessageID > 0)
					{
						sText = SOData.Message.Value.ToString();
						q.Reset();
						q.Append("UPDATE SOOrderMessages SET Message = [@Message] WHERE MessageID = " + iMessageID);
						q.addString("@Message", sText);
						Connection.ExecuteSQLString(q);
					}
				}
			}
			else
			{
				Errors.AddWarning("saveOrderHeader was called, but neither of the two fields that can be updated were supplied. (SONumber, ShipToAttn)");
			}
		}

		/// <summary>
		/// Inserts one order line through WS_SODetailAdd, then applies optional detail fields with
		/// _saveOrderDetail and stamps the creator. The item must resolve. Equipment is passed only
		/// when valid with a non-null code, as a string limited to 32.
		/// </summary>
		private void _addOrderDetails(AuthInfo Auth, int iDetailID, int iSOID, eaCodeType CustomerNumber, SalesOrderDetail dt)
		{

			WS_Utils.ensureItemID(ref dt.Item);

			Command oComm = new Command();
			oComm.SetProcedure("WS_SODetailAdd");

			oComm.AddInt("@SODetailBinID", 0);
			oComm.AddInt("@SOID", iSOID);
			oComm.AddInt("@DetailID", iDetailID);
			oComm.AddInt("@ItemID", dt.Item.ID.Value);

			//	check for equipment and item fields
			//	these fields are optional based on item specifics, so we need to check and see if they have been populated
			if (dt.optEquipmentNumber.Valid)
				if (dt.optEquipmentNumber.Code.Value != null)
					oComm.AddString("@EquipmentNumber", dt.optEquipmentNumber.Code.Value, 32);

			oComm.AddDouble("@Quantity", dt.Quantity.Value);
			oComm.AddDouble("@Price", dt.Price.Value);
			oComm.AddInt("@ShipToTypeID", dt.ShipToTypeID.Value);
			//additional sales order detail properties
			if (dt.optCurrentWareHouse.Valid)
			{
				WS_Utils.ensureWarehouseID(ref dt.optCurrentWareHouse);
				oComm.AddInt("@CurrentWareHouseID", dt.optCurrentWareHouse.ID.Value);
			}
			else
			{
				// Absent warehouses and bins are sent as fixed IDs: 0 for the current warehouse, 1
				// for the default warehouse and 1 for the default bin.
				oComm.AddInt("@CurrentWareHouseID", 0); //Zero to let the system decide if this is ShipToVendor or not
			}

			//since the warehouse text property in the stored procedure defaults to using the default warehouse, there is no 
			//need to pass it a value if we don't receive a warehouse from the caller. (normal use case)
			if (dt.optDefaultWareHouse.Valid)
			{
				WS_Utils.ensureWarehouseID(ref dt.optDefaultWareHouse);
				oComm.AddInt("@DefaultWareHouseID", dt.optDefaultWareHouse.ID.Value);
			}
			else { oComm.AddInt("@DefaultWareHouseID", 1); }  //Exchange general warehouse

			//since the bin text property in the stored procedure defaults to using the default bin, there is no 
			//need to pass it a value if we don't receive a bin from the caller. (normal use case)
			if (dt.optDefaultBin.Valid)
			{
				// The bin is resolved together with the default warehouse, which is passed by
				// reference and may be updated by the call.
				WS_Utils.ensureWarehouseBin(ref dt.optDefaultWareHouse, ref dt.optDefaultBin, true);
				oComm.AddInt("@DefaultBinID", dt.optDefaultBin.ID.Value);
			}
			else { oComm.AddInt("@DefaultBinID", 1); }  //Exchange general bin

			// Description is always sent, as an empty string when missing; optOutCost and Remarks
			// are omitted when not supplied.
			if (dt.Description.Valid) { oComm.AddString("@Description", dt.Description.Value); }
			else { oComm.AddString("@Description", ""); }
			if (dt.optOutCost.Valid) { oComm.AddDouble("@optOutCost", dt.optOutCost.Value); }
			if (dt.Remarks.Valid) { oComm.AddString("@Remarks", dt.Remarks.Value); }

			//	send the USP to the database to execute the insert
			Connection.ExecuteCommand(oComm);

			// Follows the insert so that the row exists for the UPDATE keyed on SOID, DetailID and
			// ItemID.
			_saveOrderDetail(Auth, dt, iSOID, iDetailID);

			SQLStatement statement = new SQLStatement("SOOrderDetails");
			statement.addString("CreatorID", Auth.User.Trim());
			statement.addString("UpdatorID", Auth.User.Trim());
			statement.Where.Append("SOID=[@SOID] AND DetailID=[@DetailID]");
			statement.Where.addInt("@SOID", iSOID);
			statement.Where.addInt("@DetailID", iDetailID);
			Connection.ExecuteStatement(statement);
		}

		/// <summary>
		/// Writes optional detail fields through one UPDATE, but only when optBackOrdered is valid;
		/// without it, Notes, ParentID, LineNumber, Depth, SortOrder, RollUpPrice and Hidden are
		/// all ignored. The row is matched on SOID, DetailID and the detail's item ID, so an item
		/// that differs from the stored one matches no row.
		/// </summary>
		public void _saveOrderDetail(AuthInfo Auth, SalesOrderDetail dt, int iSOID, int iDetailID)
		{
			if (dt.optBackOrdered.Valid)
			{
				SQLStatement statement = new SQLStatement("SOOrderDetails");
				statement.addDouble("BackOrdered", dt.optBackOrdered.Value);
				Errors.AddInfo("BackOrdered value was updated.");

				if (dt.Notes.Valid)
				{
					statement.addString("Notes", dt.Notes.Value);
					Errors.AddInfo("Notes value was updated.");
				}

				if (dt.ParentID.Valid)
				{
					statement.addInt("ParentID", dt.ParentID.Value);
					Errors.AddInfo("ParentID value was updated.");
				}

				if (dt.LineNumber.Valid)
				{
					statement.addString("LineNumber", dt.LineNumber.Value);
					Errors.AddInfo("LineNumber value was updated.");
				}

				if (dt.Depth.Valid)
				{
					statement.addInt("Depth", dt.Depth.Value);
					Errors.AddInfo("Depth value was updated.");
				}

				if (dt.SortOrder.Valid)
				{
					statement.addInt("SortOrder", dt.SortOrder.Value);
					Errors.AddInfo("SortOrder value was updated.");
				}

				if (dt.RollUpPrice.Valid)
				{
					statement.addBool("RollUpPrice", dt.RollUpPrice.Value);
					Errors.AddInfo("RollUpPrice value was updated.");
				}

				if (dt.Hidden.Valid)
				{
					statement.addBool("Hidden", dt.Hidden.Value);
					Errors.AddInfo("Hidden value was updated.");
				}

				statement.addString("UpdatorID", Auth.User.Trim());
				statement.Where.Append("SOID=[@SOID]");
				statement.Where.Append("AND DetailID=[@DetailID]");
				statement.Where.Append("AND ItemID=[@ItemID]");

				statement.Where.addInt("@SOID", iSOID);
				statement.Where.addInt("@DetailID", iDetailID);
				statement.Where.addInt("@ItemID", dt.Item.ID.Value);
				Connection.ExecuteStatement(statement);
			}
		}

		/// <summary>
		/// Pairs a caller's custom property with the attribute ID, configuration ID and required
		/// flag found for its name.
		/// </summary>
		private class CustomPropertyLookup
		{
			public CustomProperty property;
			public int shAttributeID;
			public int shTrackingConfigID;
			public bool required;
		}

		/// <summary>
		/// Matches the caller's properties by exact name against every attribute of entry type 511
		/// and its tracking configuration. It inserts each match through SH_InsertCustomProperty,
		/// then stores the chosen configuration on the order. The first match fixes ConfigID, and
		/// rows from any other configuration are skipped. Example: props A and B, rows (A, config
		/// 7) and (B, config 9) insert only A and set ShTrackingConfigID 7.
		/// </summary>
		private void _addCustomProperties(eaCodeType SONumber, CustomProperty[] props)
		{
			SQLString sql = new SQLString();
			sql.Append(
				@"select	cet.ShTrackingConfigID, a.*, ca.Required FROM ShAttributes a 
					INNER JOIN ShTrackingConfigAttributes ca ON ca.ShAttributeID = a.ShAttributeID 
					INNER JOIN ShTrackingConfigEntryTypes cet on ca.ShTrackingConfigEntryTypeID = cet.ShTrackingConfigEntryTypeID
					WHERE ShEntryTypeID = 511 "
			);

			Results rs;
			List<CustomPropertyLookup> data = new List<CustomPropertyLookup>();

			int ConfigID = 0;	//	keep track of the parent for this order

			if (Connection.ExecuteSQLStringWithRs(sql, out rs))
			{
				while (rs.HasMoreRecords())
				{
					CustomPropertyLookup x = new CustomPropertyLookup();
					// The first property with the matching name wins; a duplicate name later in
					// props is never used.
					foreach (CustomProperty p in props)
					{
						if (p.Name == rs.NZFieldValueString("AttributeName"))
						{
							if (ConfigID != 0)
							//	the parent for this sales order has already been defined but
							//	the next custom property is trying to set it to a new variable, 
							//	this is a no-no because one sales order should have one custom 
							//	properties configuration
							{
								if (ConfigID != rs.FieldValueInt("ShTrackingConfigID"))
								{
									//the custom property belongs to another configuration, so it is skipped
									break;
								}
							}

							//	set the up the configuration
							x.property = p;
							x.shAttributeID = rs.FieldValueInt("ShAttributeID");
							x.shTrackingConfigID = rs.FieldValueInt("ShTrackingConfigID");
							x.required = rs.FieldValueBool("Required");
							ConfigID = rs.FieldValueInt("ShTrackingConfigID");

							//	jump out of the foreach loop
							break;
						}
					}
					// shAttributeID stays 0 when no property matched or the row belonged to
					// another configuration, so such rows are not kept.
					if (x.shAttributeID > 0)
					{
						data.Add(x);
					}
					rs.MoveNext();
				}
			}
			Connection.CloseResults(rs);

			if (data.Count > 0)
			{
				foreach (CustomPropertyLookup l in data)
				{
					Command oComm = new Command();
					oComm.SetProcedure("SH_InsertCustomProperty");
					oComm.AddInt("@OUTCustomPropertyID", 0, Command.ParameterDirection.Output);
					oComm.AddInt("@CustomPropertyID", 0);
					// Each property is linked to the order by SOID with tracking group 12, a null
					// IDVal and the caller's value as text.
					oComm.AddInt("@ShTrackingGroupID", 12);
					oComm.AddInt("@LinkID", SONumber.ID.Value);
					oComm.AddInt("@ShAttributeID", l.shAttributeID);
					oComm.AddZNInt("@IDVal", Basic.IDNull);
					oComm.AddString("@TextVal", l.property.Value);
					oComm.AddBool("@Required", l.required);
					oComm.AddString("@CreatorID", "Admin", 8);

					Connection.ExecuteCommand(oComm);
					oComm.ParameterInt("@OUTCustomPropertyID");
				}


				//	update the parent for each of the custom properties...we will only get here if the parent object for them all is the same
				SQLStatement statement = new SQLStatement("SOOrders");
				// One configuration for the whole order, the ConfigID fixed by the first matched
				// row.
				statement.addInt("ShTrackingConfigID", ConfigID);
				statement.Where.Append("SOID=[@SOID]");
				statement.Where.addInt("@SOID", SONumber.ID.Value);
				Connection.ExecuteStatement(statement);
			}
		}

		/// <summary>
		/// Replaces SOData.CustomProperties with the rows from SOOrderCustomProperties for this
		/// SOID; Name and Value come from the aliased AttributeName and TextVal columns. When the
		/// query reports results but returns no rows, the array is empty; when it reports none, the
		/// existing array is left as it was.
		/// </summary>
		private void _LoadSOCustomProperties(SalesOrderData SOData)
		{
			try
			{
				SQLString sql = new SQLString();
				sql.Append(
					@"SELECT	AttributeName [Name], TextVal[Value], socp.*, sha.*  FROM SOOrders so  
					INNER JOIN SOOrderCustomProperties socp ON socp.SOID = so.SOID  
					INNER JOIN ShAttributes sha ON sha.ShAttributeID = socp.ShAttributeID  
					WHERE so.SOID = [@SOID] "
				);
				sql.addInt("@SOID", SOData.SOID.ID.Value);

				Results rs;

				if (Connection.ExecuteSQLStringWithRs(sql, out rs))
				{
					List<CustomProperty> data = new List<CustomProperty>();

					while (rs.HasMoreRecords())
					{
						CustomProperty iCP = new CustomProperty();
						iCP.ID = rs.NZFieldValueID("SOCustomPropertyID");

						//	the name and the value are always required to be valid
						iCP.Name = rs.NZFieldValueString("Name");
						iCP.Value = rs.NZFieldValueString("Value");

						//	id val is the PO to SO properties link
						iCP.IDVal = rs.NZFieldValueID("IDVal");
						data.Add(iCP);
						rs.MoveNext();
					}
					SOData.CustomProperties = data.ToArray();
				}
				Connection.CloseResults(rs);
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales._LoadSOCustomProperties, " + ex.Message);
			}
		}

		/// <summary>
		/// Loads order lines with item, equipment and contract codes into SOData.Details, without
		/// bins or ship-to contact; the number is resolved first so the SOID is usable.
		/// </summary>
		private void _LoadSODetails(SalesOrderData SOData)
		{
			try
			{
				WS_Utils.ensureSONumber(ref SOData.SOID);
				SQLString sql = new SQLString();
				sql.Append(
					@" SELECT sd.*, i.Item, e.EquipmentNumber, c.ContractNumber FROM SOOrderDetails sd INNER JOIN ICItems i ON i.ItemID = sd.ItemID 
					LEFT JOIN SCEquipments e ON e.EquipmentID = sd.EquipmentID 
					LEFT JOIN SCContracts c ON c.ContractID = sd.ContractID 
					WHERE sd.SOID = [@SOID] "
				);
				sql.addInt("@SOID", SOData.SOID.ID.Value);

				Results rs;

				if (Connection.ExecuteSQLStringWithRs(sql, out rs))
				{
					List<SalesOrderDetail> data = new List<SalesOrderDetail>();
					while (rs.HasMoreRecords())
					{
						SalesOrderDetail SODetail = new SalesOrderDetail();
						SODetail.DetailID = rs.NZFieldValueInt("DetailID");
						WS_Utils.FilleaCode(ref SODetail.Item, rs, "ItemID", "Item");
						SODetail.Description = rs.NZFieldValueString("Description");
						SODetail.Price = rs.NZFieldValueDouble("Price");
						SODetail.Quantity = rs.NZFieldValueDouble("Quantity");
						SODetail.optBackOrdered = rs.NZFieldValueDouble("BackOrdered");
						SODetail.optBilled = rs.NZFieldValueDouble("Billed");
						SODetail.optCanceled = rs.NZFieldValueDouble("Canceled");
						SODetail.optPicketed = rs.NZFieldValueDouble("Picketed");
						SODetail.optShipped = rs.NZFieldValueDouble("Shipped");
						SODetail.optOutCost = rs.NZFieldValueDouble("CalculatedOutCost");
						WS_Utils.FilleaCode(ref SODetail.optContractNumber, rs, "ContractID", "ContractNumber");
						WS_Utils.FilleaCode(ref SODetail.optEquipmentNumber, rs, "EquipmentID", "EquipmentNumber");

						data.Add(SODetail);
						rs.MoveNext();
					}
					SOData.Details = data.ToArray();
				}
				Connection.CloseResults(rs);
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales._LoadSODetails, " + ex.Message);
			}
		}

		/// <summary>
		/// Loads order lines like _LoadSODetails, plus the ship-to contact, then queries each
		/// line's bins. The first bin row of a line sets its ShipToTypeID and current warehouse,
		/// which getSalesOrder later uses for its dropship and warehouse fallback.
		/// </summary>
		private void _LoadSODetailsWithBins(SalesOrderData SOData)
		{
			try
			{
				WS_Utils.ensureSONumber(ref SOData.SOID);
				SQLString sql = new SQLString();
				sql.Append(
					@" SELECT sd.*, i.Item, e.EquipmentNumber, c.ContractNumber, cm.ContactNumber  FROM SOOrderDetails sd 
					INNER JOIN ICItems i ON i.ItemID = sd.ItemID  
					LEFT JOIN SCEquipments e ON e.EquipmentID = sd.EquipmentID 
					LEFT JOIN SCContracts c ON c.ContractID = sd.ContractID 
					LEFT JOIN CMContacts cm ON cm.ContactID = sd.ShipToContactID WHERE sd.SOID = [@SOID] "
				);
				sql.addInt("@SOID", SOData.SOID.ID.Value);

				Results rs;

				if (Connection.ExecuteSQLStringWithRs(sql, out rs))
				{
					List<SalesOrderDetail> data = new List<SalesOrderDetail>();
					while (rs.HasMoreRecords())
					{
						SalesOrderDetail SODetail = new SalesOrderDetail();
						SODetail.DetailID = rs.NZFieldValueInt("DetailID");
						WS_Utils.FilleaCode(ref SODetail.Item, rs, "ItemID", "Item");
						SODetail.Description = rs.NZFieldValueString("Description");
						SODetail.Price = rs.NZFieldValueDouble("Price");
						SODetail.Quantity = rs.NZFieldValueDouble("Quantity");

						SODetail.optBackOrdered = rs.NZFieldValueDouble("BackOrdered");
						SODetail.optBilled = rs.NZFieldValueDouble("Billed");
						SODetail.optCanceled = rs.NZFieldValueDouble("Canceled");
						SODetail.optPicketed = rs.NZFieldValueDouble("Picketed");
						SODetail.optShipped = rs.NZFieldValueDouble("Shipped");
						SODetail.optOutCost = rs.NZFieldValueDouble("CalculatedOutCost");

						WS_Utils.FilleaCode(ref SODetail.optContractNumber, rs, "ContractID", "ContractNumber");
						WS_Utils.FilleaCode(ref SODetail.optEquipmentNumber, rs, "EquipmentID", "EquipmentNumber");
						WS_Utils.FilleaCode(ref SODetail.ShipToContact, rs, "ShipToContactID", "ContactNumber");

						data.Add(SODetail);
						rs.MoveNext();
					}
					SOData.Details = data.ToArray();
				}
				Connection.CloseResults(rs);


				//	make sure we've got some details in the sales order before moving forward
				if (SOData.Details == null || SOData.Details.Length == 0) return;

				//	loop through each sales order detail and get the associated inventory bins
				foreach (SalesOrderDetail detail in SOData.Details)
				{
					//create a new array for the inventory bins in the sales order
					detail.optSalesOrderDetailBins = new BinListData();

					// rs and sql are reused for each line's bin query; sql is reset and
					// re-parameterized with this line's DetailID.
					rs = null;

					sql.Reset();
					sql.Append("SELECT BinID/*SODetailBinID*/, StockingCodeID, WarehouseID FROM SOOrderDetailBins WHERE SOID = [@SOID] AND DetailID = [@DetailID]");
					sql.addInt("@SOID", SOData.SOID.ID.Value);
					sql.addInt("@DetailID", detail.DetailID);

					//get the inventory bins back and set it in the sales order
					if (Connection.ExecuteSQLStringWithRs(sql, out rs))
					{
						bool first = true;
						while (rs.HasMoreRecords())
						{
							//	all of the items will have the same stocking code and warehouse (the detail does, not the bins in the details)
							if (first)
							{
								// StockingCodeID 3 maps to ShipToTypeID 2 and any other value to
								// 1; only the first bin row of a line is consulted.
								detail.ShipToTypeID = (rs.NZFieldValueInt("StockingCodeID") == 3) ? 2 : 1;

								//	get the warehouse from the first bin entry
								detail.optCurrentWareHouse.ID = rs.NZFieldValueInt("WarehouseID");

								first = false;
							}
							BinListDetail bld = new BinListDetail();
							// Each bin row becomes a BinListDetail whose bin code is resolved from
							// its ID and marked active.
							bld.Bin = new eaCodeType(rs.NZFieldValueInt("BinID"));

							WS_Utils.ensureBin(ref bld.Bin);

							bld.Active = new Bool_ex();
							bld.Active.Valid = true;
							bld.Active.Value = true;

							detail.optSalesOrderDetailBins.addDetail(bld);

							rs.MoveNext();
						}
					}
					Connection.CloseResults(rs);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales._LoadSODetailsWithBins, " + ex.Message);
			}
		}

		/// <summary>
		/// Loads quote lines with item, equipment and contract codes into SQData.Details after
		/// resolving the quote so its ID is usable.
		/// </summary>
		private void _LoadSQDetails(SalesQuoteData SQData)
		{
			try
			{
				WS_Utils.ensureSQNumber(ref SQData.QuoteID);

				int iQuoteID = SQData.QuoteID.ID.Value;

				SQLString q = new SQLString();
				q.Append(
					@" SELECT sq.*, i.Item, e.EquipmentNumber, c.ContractNumber 
					FROM SOQuoteDetails sq INNER JOIN ICItems i ON i.ItemID = sq.ItemID 
					LEFT JOIN SCEquipments e ON e.EquipmentID = sq.EquipmentID 
					LEFT JOIN SCContracts c ON c.ContractID = sq.ContractID 
					WHERE sq.QuoteID = [@QuoteID] "
				);
				q.addInt("@QuoteID", iQuoteID);

				Results rs;

				if (Connection.ExecuteSQLStringWithRs(q, out rs))
				{
					List<SalesQuoteDetail> data = new List<SalesQuoteDetail>();
					while (rs.HasMoreRecords())
					{
						SalesQuoteDetail SQDetail = new SalesQuoteDetail();
						WS_Utils.FilleaCode(ref SQDetail.Item, rs, "ItemID", "Item");
						SQDetail.Price = rs.NZFieldValueDouble("Price");
						SQDetail.Quantity = rs.NZFieldValueDouble("Quantity");
						WS_Utils.FilleaCode(ref SQDetail.optContractNumber, rs, "ContractID", "ContractNumber");
						WS_Utils.FilleaCode(ref SQDetail.optEquipmentNumber, rs, "EquipmentID", "EquipmentNumber");
						data.Add(SQDetail);
						rs.MoveNext();
					}

					SQData.Details = data.ToArray();
				}
				Connection.CloseResults(rs);
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales._LoadSODetails, " + ex.Message);
			}
		}

		/// <summary>
		/// Lists agents that also appear in ARSalesReps with the same ID and changed between
		/// lastTimeStamp and now, both bounds from this process's clock. Active is cast directly
		/// from NZFieldValue.
		/// </summary>
		public SalesRepListData getSalesRepList(string lastTimeStamp)
		{
			try
			{
				SalesRepListData oRetVal = new SalesRepListData();
				DateTime nowTime = System.DateTime.Now;
				DateTime oLastTimeStamp = WS_Utils.TimeFromStamp(lastTimeStamp);

				string sTemp = "SELECT sh.* " +
					"FROM SHAgents sh, ARSalesReps ar " +
					"WHERE sh.agentID = ar.salesrepid " +
					"AND sh.LastUpdate BETWEEN '" + Basic.GetSQLDateString(oLastTimeStamp) + "' AND '" + Basic.GetSQLDateString(nowTime) + "'";

				Results oWSHead;
				if (Connection.GetResults(sTemp, out oWSHead))
				{
					while (oWSHead.HasMoreRecords())
					{
						SalesRepListDetail oTemp = new SalesRepListDetail();
						WS_Utils.FilleaCode(ref oTemp.AgentNumber, oWSHead, "AgentID", "AgentNumber");

						oTemp.Active = (bool)oWSHead.NZFieldValue("Active");
						oRetVal.addDetail(oTemp);
						oWSHead.MoveNext();
					}
				}
				Connection.CloseResults(oWSHead);


				oRetVal.TimeStamp = WS_Utils.StampFromTime(nowTime);
				return oRetVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesRepList, " + ex.Message);
			}
		}

		/// <summary>
		/// Resolves the rep code and reads its SHAgents row into a SalesRepData without looping,
		/// trimming every text field. When GetResults reports no results, an empty SalesRepData is
		/// returned.
		/// </summary>
		public SalesRepData getSalesRep(eaCodeType SalesRepCode)
		{
			try
			{
				WS_Utils.ensureSalesRepID(ref SalesRepCode);

				string sTemp = "SELECT * FROM SHAgents WHERE AgentID = " + SalesRepCode.ID.Value;

				SalesRepData retVal = new SalesRepData();

				Results oWSHead;
				if (Connection.GetResults(sTemp, out oWSHead))
				{
					WS_Utils.FilleaCode(ref retVal.AgentNumber, oWSHead, "AgentID", "AgentNumber");
					retVal.Active = oWSHead.NZFieldValueBool("Active");
					retVal.Address = oWSHead.NZFieldValueString("Address").Trim();
					retVal.City = oWSHead.NZFieldValueString("City").Trim();
					retVal.FirstName = oWSHead.NZFieldValueString("FirstName").Trim();
					retVal.LastName = oWSHead.NZFieldValueString("LastName").Trim();
					retVal.MiddleName = oWSHead.NZFieldValueString("MiddleName").Trim();
					retVal.State = oWSHead.NZFieldValueString("State").Trim();
					retVal.Zip = oWSHead.NZFieldValueString("Zip").Trim();
					retVal.UserID = oWSHead.NZFieldValueString("UserID").Trim();

				}
				Connection.CloseResults(oWSHead);

				return retVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesRep, " + ex.Message);
			}
		}

		/// <summary>
		/// Wraps a rep number in a code with ID 0 so that getSalesRep resolves the ID from the
		/// number.
		/// </summary>
		public SalesRepData defaultSalesRepSetting(string SalesRepCode)
		{
			eaCodeType eaCodeSalesRep = new eaCodeType();
			WS_Utils.FilleaCode(ref eaCodeSalesRep, 0, SalesRepCode);
			return (getSalesRep(eaCodeSalesRep));
		}

		/// <summary>
		/// Lists invoices from fulfillments of orders whose type name starts with sOrderType and
		/// whose order date lies between the two parsed times. Example: "Serv" is bound as "Serv%".
		/// The returned stamp is the parsed end time, and Convert.ToDateTime throws for unparseable
		/// input, which is then wrapped.
		/// </summary>
		public SalesInvoiceListData getSalesInvoiceListByOrderType(string sOrderType, string startTime, string endTime)
		{
			try
			{
				SalesInvoiceListData oRetVal = new SalesInvoiceListData();
				DateTime oEndTime = Convert.ToDateTime(endTime);
				DateTime oStartTime = Convert.ToDateTime(startTime);

				SQLString q = new SQLString();
				q.Append(
					@"SELECT sof.InvoiceID, ar.InvoiceNumber, ar.Void 
					FROM SOFulfills sof 
					JOIN SOOrders so ON  so.SOID = sof.SOID 
					JOIN SOOrderTypes sot ON sot.OrderTypeID = so.OrderTypeID 
					JOIN ARInvoices ar ON ar.InvoiceID = sof.InvoiceID 
					WHERE sof.SOID IS NOT NULL AND sof.InvoiceID IS NOT NULL AND 
					sot.OrderType LIKE [@OrderType] AND so.Date BETWEEN [@StartTime] AND [@EndTime]
					ORDER BY ar.InvoiceID ASC"
				);
				q.addString("@OrderType", sOrderType + "%");
				q.addDateTime("@StartTime", oStartTime);
				q.addDateTime("@EndTime", oEndTime);

				Results oWSHead;
				if (Connection.ExecuteSQLStringWithRs(q, out oWSHead))
				{
					while (oWSHead.HasMoreRecords())
					{
						SalesInvoiceListDetail oTemp = new SalesInvoiceListDetail();
						WS_Utils.FilleaCode(ref oTemp.InvoiceNumber, oWSHead, "InvoiceID", "InvoiceNumber");
						oTemp.Void = (bool)oWSHead.NZFieldValue("Void");

						oRetVal.addDetail(oTemp);
						oWSHead.MoveNext();
					}
				}
				Connection.CloseResults(oWSHead);

				oRetVal.TimeStamp = WS_Utils.StampFromTime(oEndTime);
				return oRetVal;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesOrderList, " + ex.Message);
			}
		}


		/// <summary>
		/// Builds an invoice view from the AR invoice, its fulfillment and per-line item data. The
		/// invoice code is resolved first, then the AR record and the fulfillment are loaded, and
		/// each fulfillment line is enriched with equipment fields and the item's make, model and
		/// sales code.
		/// </summary>
		public SalesInvoiceData getSalesInvoice(eaCodeType InvoiceNumber)
		{
			SalesInvoiceData oRetVal = new SalesInvoiceData();
			try
			{
				if (InvoiceNumber.ID.Valid) { WS_Utils.ensureARInvoiceNumber(ref InvoiceNumber); } else { WS_Utils.ensureARInvoiceID(ref InvoiceNumber); }

				CoARInvoice oAR = new CoARInvoice();
				CoARInvoiceDetail oARDetails = new CoARInvoiceDetail();
				CoGL oGL = new CoGL();
				oAR.Load(InvoiceNumber.ID.Value);
				int iFullfillID = 0;
				string sBillNum, sCustNum, sSalesRep;

				try
				{
					// Looks up the fulfillment for the invoice and the customer, bill-to and agent
					// numbers as separate single-value queries; an InvalidCastException from any
					// of them is rethrown and wrapped by the outer catch.
					iFullfillID = DG.DB.Connection.GetSingleDBValueInt("SELECT FulFillID FROM SOFulfills WHERE InvoiceID=" + InvoiceNumber.ID.Value);
					sCustNum = DG.DB.Connection.GetSingleDBValueNZString("SELECT CustomerNumber FROM ARCustomers WHERE CustomerID=" + oAR.CustomerID);
					sBillNum = DG.DB.Connection.GetSingleDBValueNZString("SELECT CustomerNumber FROM ARCustomers WHERE CustomerID=" + oAR.BillToID);
					sSalesRep = DG.DB.Connection.GetSingleDBValueNZString("SELECT AgentNumber FROM SHAgents WHERE AgentID=" + oAR.SalesRepID);
				}
				catch (InvalidCastException cx)
				{
					throw cx;
				}

				CoSOFulfill oSO = new CoSOFulfill();
				oSO.Load(iFullfillID, InvoiceNumber.ID.Value, false, true);

				oRetVal.BillToNumber = WS_Utils.GetNewEaCode(oAR.BillToID, sBillNum);
				WS_Utils.ensureCustomerNumber(ref oRetVal.BillToNumber);
				oRetVal.CustomerNumber = WS_Utils.GetNewEaCode(oAR.CustomerID, sCustNum);
				WS_Utils.ensureCustomerNumber(ref oRetVal.CustomerNumber);
				oRetVal.Date = oAR.TransDate;
				oRetVal.Description = oAR.Description;
				oRetVal.InvoiceNumber = WS_Utils.GetNewEaCode(oAR.InvoiceID, oAR.InvoiceNumber);
				WS_Utils.ensureARInvoiceNumber(ref oRetVal.InvoiceNumber);
				oRetVal.PONumber = oAR.PONumber;
				oRetVal.Remarks = oAR.Remarks;
				// The sales rep is filled only when an agent number was found.
				if (sSalesRep.Length > 0)
				{
					oRetVal.SalesRep = WS_Utils.GetNewEaCode(oAR.SalesRepID, sSalesRep);
					WS_Utils.ensureSalesRepID(ref oRetVal.SalesRep);
				}

				List<SalesInvoiceDetail> data = new List<SalesInvoiceDetail>();
				for (int i = 0; i < oSO.Details.Count; i++)
				{
					SalesInvoiceDetail dt = new SalesInvoiceDetail();

					// Cost and Price are converted to double; Quantity is copied as given.
					dt.Cost = Convert.ToDouble(oSO.Details[i].Cost);

					dt.CustomerPONumber = oSO.PONumber;

					dt.Description = oSO.Details[i].Description;

					dt.EquipmentNumber = WS_Utils.GetNewEaCode(oSO.Details[i].EquipmentID, oSO.Details[i].EquipmentNumber);

					dt.Price = Convert.ToDouble(oSO.Details[i].Price);

					dt.Quantity = oSO.Details[i].Quantity;

					//additional information from CoSCEquipment
					CoSCEquipment oEquip = new CoSCEquipment();
					oEquip.EquipmentNumber = oSO.Details[i].EquipmentNumber;
					dt.Address = oEquip.Address;
					dt.City = oEquip.City;
					dt.InstallDate = oEquip.InstallDate;
					dt.ProductCode = oEquip.Item;
					dt.SerialNumber = oEquip.SerialNumber;
					dt.State = oEquip.State;
					dt.ZipCode = oEquip.Zip;

					//additional information from ICItems
					SQLString q = new SQLString();
					// ItemType is a bit mask: 1 for an inventory code, 2 for an expense code, 4
					// for a sales code, so an item with inventory and sales codes gets 5. The
					// inner joins drop items without a category or sales code. Only Make, Model
					// and SalesCode are read from this result.
					q.Append(
						@"SELECT it.ItemID, it.Item,it.Description,it.Cost,it.CategoryID, ct.Category,it.SalesCodeID, ics.SalesCode, it.ModelID, m.Model, m.MakeID, mk.Make, it.DefaultPrice, it.Active, it.Remarks,
							(CASE WHEN it.InventoryCodeID IS NOT NULL THEN 1 ELSE 0 END |
							CASE WHEN it.ExpenseCodeID IS NOT NULL THEN 2 ELSE 0 END |
							CASE WHEN it.SalesCodeID IS NOT NULL THEN 4 ELSE 0 END) 
							[ItemType], sc.Category [ServiceCodeCategory],
							it.EquipmentCodeID, ec.EquipmentCode,
							it.ServiceCodeID, sc.ServiceCode,
							it.InventoryCodeID, ic.InventoryCode
							FROM ICItems it INNER JOIN ICCategories ct ON it.CategoryID = ct.CategoryID
							INNER JOIN ICSalesCodes ics on it.SalesCodeID = ics.SalesCodeID 
							LEFT JOIN ICModels m ON it.ModelID = m.ModelID 
							LEFT JOIN ICMakes mk ON m.MakeID = mk.MakeID 
							LEFT JOIN ICEquipmentCodes ec ON it.EquipmentCodeID = ec.EquipmentCodeID 
							LEFT JOIN ICServiceCodes sc ON it.ServiceCodeID = sc.ServiceCodeID 
							LEFT JOIN ICInventoryCodes ic ON it.InventoryCodeID = ic.InventoryCodeID 
							WHERE it.ItemID = [@ItemID] "
					);
					q.addInt("@ItemID", oSO.Details[i].ItemID);
					Results rs;
					if (Connection.ExecuteSQLStringWithRs(q, out rs))
					{
						// Make and model come from the LEFT JOINs and may be null when the item
						// has no model.
						WS_Utils.FilleaCode(ref dt.Make, rs, "MakeID", "Make");
						WS_Utils.FilleaCode(ref dt.Model, rs, "ModelID", "Model");
						WS_Utils.FilleaCode(ref dt.SalesCode, rs, "SalesCodeID", "SalesCode");
					}
					data.Add(dt);

				}
				oRetVal.Details = data.ToArray();
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Sales.getSalesInvoice, " + ex.Message);
			}
			return oRetVal;
		}
	}
}
