/*
 * Serves customer records for web-service calls: it creates customers through the
 * WS_ARCustomers_Insert procedure, applies partial updates through a loaded CoARCustomer object,
 * and reads customers, customer lists and custom properties with SQL built on SQLString. Lookup
 * codes that arrive as eaCodeType pairs are resolved to IDs through WS_Utils before they are
 * written. addCustomer inserts inside a DG.DB transaction and then passes the same CustomerData to
 * saveCustomerInternal, which copies the remaining fields and ends with SaveCustomProperties. The
 * single-customer and multi-customer reads share getCustomerSelectStatement and fillCustomerData,
 * and fillCustomerData runs one more query per customer to attach its custom properties. The FMA
 * methods build on these: one merges meter-due and new-equipment lists, the other writes a "Last
 * FMAudit" custom property for each account.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using WSObjects.WSTypes;

namespace WSObjects
{
	/// <summary>
	/// Declares no fields, so each call depends only on its arguments and the static DG.DB
	/// Connection, and one instance can serve any number of calls.
	/// </summary>
	public class WS_Customer
	{
		
		public WS_Customer()
		{
		}


        public bool AddCustomerCustomProperties()
        {
            CustomProperty cp = new CustomProperty();
            CoARCustomer coarc = new CoARCustomer();

            return true;
        }
		/// <summary>
		/// Creates a customer in two stages: the stored procedure inserts the core row inside a
		/// transaction, then saveCustomerInternal applies the fields the procedure does not take,
		/// such as contacts, county and custom properties. Returns the new customer's ID and number
		/// as an eaCodeType, which is also written back to Customer.CustomerNumber.
		/// </summary>
		public eaCodeType addCustomer(AuthInfo auth, CustomerData Customer)
		{
			try
			{
				// The name is the only field checked up front, and this check runs before any
				// transaction is opened.
				if (!Customer.CustomerName.Valid)
					throw new Exception("Customer name is a required field you must supply to add a customer.");

				//If billto customer is provided, ensure it is valid
                if (Customer.BillToNumber.Code.Valid)
				{
					// When both the bill-to code and ID are valid, the code wins and is resolved
					// to an ID; the ID branch only fills in the number when no code was sent.
					WS_Utils.ensureCustomerID(ref Customer.BillToNumber);
				}
                else if (Customer.BillToNumber.ID.Valid)
                {
                    WS_Utils.ensureCustomerNumber(ref Customer.BillToNumber);
                }
                // Each lookup below is resolved only when its code is present; if only an ID is
                // sent, that ID is passed to the procedure as it is.
                if (Customer.TaxCode.Code.Valid)
                {
                    WS_Utils.ensureTaxCodeID(ref Customer.TaxCode); 
                }
                if (Customer.ShipMethodCode.Code.Valid)
                {
                    WS_Utils.ensureShipCodeID(ref Customer.ShipMethodCode);
                }
                if (Customer.TermCode.Code.Valid)
                {
                    WS_Utils.ensureTermID(ref Customer.TermCode);
                }
                if (Customer.OnHoldCode.Code.Valid)
                {
                    WS_Utils.ensureOnHoldCodeID(ref Customer.OnHoldCode);
                }
                // The branch is resolved in either direction, so both BranchNumber.Code and
                // BranchNumber.ID can be filled before the insert.
                if (Customer.BranchNumber.Code.Valid)
                {
                    WS_Utils.ensureGLBranch(ref Customer.BranchNumber);
                }
                else if (Customer.BranchNumber.ID.Valid)
                {
                    // When only an ID is given, the branch number is read straight from GLBranches
                    // and stored as the code.
                    Customer.BranchNumber.Code = Connection.GetSingleDBValueNZString("BranchNumber", "GLBranches", "BranchID = " + Customer.BranchNumber.ID.Value);
                }

                // The transaction starts only after every lookup, so it covers just the insert and
                // the read-back of the new number.
                DG.DB.Connection.BeginTrans("WS_Customer.addCustomer");

                DG.DB.Command objCommand = new DG.DB.Command();

                // Output-only parameter that returns the ID the procedure assigns; the 0 passed in
                // is only a placeholder value.
                objCommand.AddInt("@ri_CustomerID", 0, Command.ParameterDirection.Output);
                // Sent with the caller's number and also read back, so the procedure's value
                // replaces the caller's number in the result.
                objCommand.AddString("@vs_CustomerNumber", Customer.CustomerNumber.Code.Value, Command.ParameterDirection.Output);
                objCommand.AddString("@vs_CustomerName", Customer.CustomerName.Value);
                // Optional text fields that are absent are sent as empty strings, not database
                // nulls.
                objCommand.AddString("@vs_Attn", (Customer.Attn.Valid ? Customer.Attn.Value : ""));
                objCommand.AddString("@vs_Address", (Customer.Address.Valid ? Customer.Address.Value : ""));
                objCommand.AddString("@vs_City", (Customer.City.Valid ? Customer.City.Value : ""));
                objCommand.AddString("@vs_State", (Customer.State.Valid ? Customer.State.Value : ""));
                objCommand.AddString("@vs_Zip", (Customer.Zip.Valid ? Customer.Zip.Value : ""));
                objCommand.AddString("@vs_Country", (Customer.Country.Valid ? Customer.Country.Value : ""));
                objCommand.AddString("@vs_Phone1", (Customer.Phone1.Valid ? Customer.Phone1.Value : ""));
                objCommand.AddString("@vs_Phone2", (Customer.Phone2.Valid ? Customer.Phone2.Value : ""));
                objCommand.AddString("@vs_Fax", (Customer.Fax.Valid ? Customer.Fax.Value : ""));
                objCommand.AddString("@vs_Email", (Customer.Email.Valid ? Customer.Email.Value : ""));
                objCommand.AddString("@vs_Website", (Customer.WebSite.Valid ? Customer.WebSite.Value : ""));
                objCommand.AddZNInt("@vi_TaxCodeID", Customer.TaxCode.ID.Value);
                objCommand.AddZNInt("@vi_BillToCustomerID", Customer.BillToNumber.ID.Value);
                objCommand.AddZNInt("@vi_ShipMethodID", Customer.ShipMethodCode.ID.Value);
                objCommand.AddBool("@vb_Prospect", (Customer.Prospect.Valid ? Customer.Prospect.Value : false));
                objCommand.AddString("@vs_Remarks", (Customer.Remarks.Valid ? Customer.Remarks.Value : ""));
                // The sales rep and term fall back to Basic.IDNull when not supplied; tax code,
                // bill-to and ship method pass their ID values unchanged.
                objCommand.AddZNInt("@vi_SalesRepID", (Customer.SalesRep.Valid ? Customer.SalesRep.ID.Value : Basic.IDNull));
                objCommand.AddZNInt("@vi_TermID", (Customer.TermCode.ID.Valid ? Customer.TermCode.ID.Value : Basic.IDNull));
                objCommand.AddString("@vs_CreatorID", auth.User);
                // The parameters from here on are fixed defaults that do not come from
                // CustomerData, apart from branch and on-hold code: no EIN, parent or price level,
                // a zero credit limit and no finance charges.
                objCommand.AddString("@vs_EIN", "");
                // Branch 1 is used when no branch ID was resolved above.
                objCommand.AddInt("@vi_BranchID", (Customer.BranchNumber.ID.Valid ? Customer.BranchNumber.ID.Value : 1));
                objCommand.AddZNInt("@vi_ParentCustomerID", 0);
                objCommand.AddZNInt("@vi_PriceLevelID", 0);
                objCommand.AddZNInt("@vi_OnHoldCodeID", (Customer.OnHoldCode.ID.Valid ? Customer.OnHoldCode.ID.Value: 0));
                objCommand.AddDouble("@vm_CreditLimit", 0.00);
                objCommand.AddBool("@vb_DoFinCharges", false);
                objCommand.AddString("@vs_TaxNumber", "");
                objCommand.AddString("@vs_BlanketPO", "");
                objCommand.SetProcedure("WS_ARCustomers_Insert");

                Connection.ExecuteCommand(objCommand);

                eaCodeType newCustomerNumber = new eaCodeType();

                // Both output values are read after ExecuteCommand, so they reflect what the
                // procedure actually stored.
                newCustomerNumber.ID = objCommand.ParameterInt("@ri_CustomerID");
                newCustomerNumber.Code = objCommand.ParameterString("@vs_CustomerNumber");
                
                // Reconciles the returned pair through ensureCustomerNumber, as is done for a
                // bill-to given only by ID, so the ID and number agree before they are returned.
                WS_Utils.ensureCustomerNumber(ref newCustomerNumber);


                DG.DB.Connection.CommitTrans("WS_Customer.addCustomer");

                // The follow-up save runs after CommitTrans, outside the transaction begun in this
                // method, and it needs the new ID in CustomerNumber to load the record.
                Customer.CustomerNumber = newCustomerNumber;
                saveCustomerInternal(auth, Customer);

                return newCustomerNumber;

			}
			catch(Exception ex)
			{
				// Any failure, including one from the validation or lookups before BeginTrans,
				// passes through this rollback call before being rethrown.
				DG.DB.Connection.RollbackTrans("WS_Customer.addCustomer");
				throw ex;
			}
		}

		/// <summary>
		/// Public entry for updating an existing customer; returns Customer.CustomerNumber, which
		/// saveCustomerInternal has filled with the resolved ID through the ref call.
		/// </summary>
		public eaCodeType saveCustomer(AuthInfo auth, CustomerData Customer)
		{
			try
			{
				saveCustomerInternal(auth, Customer);

                return Customer.CustomerNumber;

			}
			catch(Exception ex)
			{
				DG.DB.Connection.RollbackTrans("WS_Customer.saveCustomer");
				throw ex;
			}
		}

		/// <summary>
		/// Applies a partial update: the stored customer is loaded, only fields whose wrapper is
		/// marked Valid are overwritten, and the rest keep their stored values. Custom properties
		/// are saved after the main record.
		/// </summary>
		private eaCodeType saveCustomerInternal(AuthInfo auth, CustomerData Customer)
		{
			try
			{
				//Get ID of the customer being saved
				WS_Utils.ensureCustomerID(ref Customer.CustomerNumber);

				CoARCustomer custObj = new CoARCustomer();
				
				//Load object for existing ID
                if (Customer.CustomerNumber.Valid)
                {
                    // Loads by ID with a null Results argument, so the current database row
                    // supplies every field not overwritten below.
                    custObj.Load((DG.DB.Results)null, Customer.CustomerNumber.ID.Value);

                    //Set all the fields
                    if (Customer.Active.Valid)
                    {
                        custObj.Active = Customer.Active.Value;
                    }
                    if (Customer.Address.Valid)
                    {
                        custObj.Address = Customer.Address.Value;
                    }
                    if (Customer.AllowAutoOnHoldUpdates.Valid)
                    {
                        custObj.AllowAutoOnHoldUpdates = Customer.AllowAutoOnHoldUpdates.Value;
                    }
                    if (Customer.AllowAutoMeterRequests.Valid)
                    {
                        custObj.AllowAutoMeterRequests = Customer.AllowAutoMeterRequests.Value;
                    }
                    // The AR contact is only ever set here, never cleared; sending an empty code
                    // leaves the stored contact in place.
                    if (Customer.ARContact.Code.Valid)
                    {
                        WS_Utils.ensureContactID(ref Customer.ARContact);
                        custObj.ARContactID = Customer.ARContact.ID.Value;
                    }
                    if (Customer.Attn.Valid)
                    {
                        custObj.Attn = Customer.Attn.Value;
                    }
                    // Bill-to is taken only from a code; unlike addCustomer, an ID-only bill-to is
                    // ignored on update.
                    if (Customer.BillToNumber.Code.Valid)
                    {
                        WS_Utils.ensureCustomerID(ref Customer.BillToNumber);
                        custObj.BillToID = Customer.BillToNumber.ID.Value;
                    }
                    if (Customer.BranchNumber.Code.Valid)
                    {
                        WS_Utils.ensureGLBranch(ref Customer.BranchNumber);
                        custObj.BranchID = Customer.BranchNumber.ID.Value;
                    }
                    if (Customer.City.Valid)
                    {
                        custObj.City = Customer.City.Value;
                    }
                    if (Customer.Country.Valid)
                    {
                        custObj.Country = Customer.Country.Value;
                    }
                    if (Customer.County.Valid)
                    {
                        custObj.County = Customer.County.Value;
                    }
                    if (Customer.CustomerName.Valid)
                    {
                        custObj.CustomerName = Customer.CustomerName.Value;
                    }
                    // The decision, equipment, meter and on-hold fields use a clearing rule: if
                    // the wrapper is valid but its code is invalid or empty, the stored ID is set
                    // to Basic.IDNull. For example, DecisionContact sent as valid with Code ""
                    // clears the contact, while a code "C100" is resolved and stored.
                    if (Customer.DecisionContact.Valid)
                    {
                        if (Customer.DecisionContact.Code.Valid && Customer.DecisionContact.Code.Value.Length > 0)
                        {
                            WS_Utils.ensureContactID(ref Customer.DecisionContact);
                            custObj.DecisionContactID = Customer.DecisionContact.ID.Value;
                        }
                        else
                            custObj.DecisionContactID = Basic.IDNull;

                    }
                    if (Customer.Email.Valid)
                    {
                        custObj.Email = Customer.Email.Value;
                    }
                    if (Customer.EquipmentContact.Valid)
                    {
                        if (Customer.EquipmentContact.Code.Valid && Customer.EquipmentContact.Code.Value.Length > 0)
                        {
                            WS_Utils.ensureContactID(ref Customer.EquipmentContact);
                            custObj.EquipmentContactID = Customer.EquipmentContact.ID.Value;
                        }
                        else
                            custObj.EquipmentContactID = DG.DB.Utils.Basic.IDNull;
                    }
                    if (Customer.Fax.Valid)
                    {
                        custObj.Fax = Customer.Fax.Value;
                    }
                    if (Customer.MeterContact.Valid)
                    {
                        if (Customer.MeterContact.Code.Valid && Customer.MeterContact.Code.Value.Length > 0)
                        {
                            WS_Utils.ensureContactID(ref Customer.MeterContact);
                            custObj.MeterContactID = Customer.MeterContact.ID.Value;
                        }
                        else
                            custObj.MeterContactID = DG.DB.Utils.Basic.IDNull;
                    }
                    if (Customer.OnHoldCode.Valid)
                    {
                        if (Customer.OnHoldCode.Code.Valid && Customer.OnHoldCode.Code.Value.Length > 0)
                        {
                            WS_Utils.ensureOnHoldCodeID(ref Customer.OnHoldCode);
                            custObj.OnHoldCodeID = Customer.OnHoldCode.ID.Value;
                        }
                        else
                            custObj.OnHoldCodeID = DG.DB.Utils.Basic.IDNull;
                    }
                    // The parent location number is resolved as a customer and stored as this
                    // customer's LocationID.
                    if (Customer.ParentLocationNumber.Code.Valid)
                    {
                        WS_Utils.ensureCustomerID(ref Customer.ParentLocationNumber);
                        custObj.LocationID = Customer.ParentLocationNumber.ID.Value;
                    }
                    if (Customer.Phone1.Valid)
                    {
                        custObj.Phone1 = Customer.Phone1.Value;
                    }
                    if (Customer.Phone2.Valid)
                    {
                        custObj.Phone2 = Customer.Phone2.Value;
                    }
                    if (Customer.Prospect.Valid)
                    {
                        custObj.Prospect = Customer.Prospect.Value;
                    }
                    if (Customer.Remarks.Valid)
                    {
                        custObj.Remarks = Customer.Remarks.Value;
                    }
                    if (Customer.RequirePONum.Valid)
                    {
                        custObj.RequirePONum = Customer.RequirePONum.Value;
                    }
                    // A sales rep code that fails to resolve is skipped silently, so the customer
                    // keeps its current SalesRepID and the rest of the save goes on.
                    if (Customer.SalesRep.Code.Valid)
                    {
                        try
                        {
                            WS_Utils.ensureSalesRepID(ref Customer.SalesRep);
                            custObj.SalesRepID = Customer.SalesRep.ID.Value;
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // The check is on the whole wrapper being valid, not its code, and the ID is
                    // resolved through ensureShipMethodID.
                    if (Customer.ShipMethodCode.Valid)
                    {
                        WS_Utils.ensureShipMethodID(ref Customer.ShipMethodCode);
                        custObj.ShipMethodID = Customer.ShipMethodCode.ID.Value;
                    }
                    if (Customer.State.Valid)
                    {
                        custObj.State = Customer.State.Value;
                    }
                    if (Customer.Taxable.Valid)
                    {
                        custObj.Taxable = Customer.Taxable.Value;
                    }
                    // Unlike the sales rep, a tax code that fails to resolve clears the stored tax
                    // code to Basic.IDNull.
                    if (Customer.TaxCode.Code.Valid)
                    {
                        try
                        {
                            WS_Utils.ensureTaxCodeID(ref Customer.TaxCode);
                            custObj.TaxCodeID = Customer.TaxCode.ID.Value;
                        }
                        catch (Exception)
                        {
                            custObj.TaxCodeID = DG.DB.Utils.Basic.IDNull;
                        }
                    }
                    if (Customer.WebSite.Valid)
                    {
                        custObj.WebSite = Customer.WebSite.Value;
                    }
                    if (Customer.Zip.Valid)
                    {
                        custObj.Zip = Customer.Zip.Value;
                    }


                    //Save
                    custObj.Save();

                    // Runs after the main record is saved; it uses the customer ID resolved at the
                    // start of this method to find, update or insert each property row.
                    SaveCustomProperties(auth, Customer);
                                     
                }

				return Customer.CustomerNumber;
			
			}
			catch(Exception ex)
			{
				// Rolls back under the saveCustomer name whichever public method called this, then
				// rethrows.
				DG.DB.Connection.RollbackTrans("WS_Customer.saveCustomer");
				throw ex;
			}
		}

        /// <summary>
        /// Reports whether the customer's POP_ROUTING_LABEL custom property is set; RoutingLabel
        /// stays at its default when the customer has no such property.
        /// </summary>
        public CustomerPOPInfo getCustomerPOPInfo(eaCodeType CustomerNumber) 
        {
            try
            {
                WS_Utils.ensureCustomerID(ref CustomerNumber);

                DG.DB.SQLString strSQL = new SQLString();
                strSQL.Append("select c.CustomerNumber, isnull(cp.TextVal,'') RoutingLabel ");
                strSQL.Append("from ARCustomers c ");
                strSQL.Append("left join ARCustomerCustomProperties cp on c.CustomerID = cp.CustomerID ");
                strSQL.Append("left join ShAttributes a on cp.ShAttributeID = a.ShAttributeID ");
                // The attribute-name filter in WHERE means only rows that have the
                // POP_ROUTING_LABEL property come back, even though the joins are written as left
                // joins.
                strSQL.Append("where c.CustomerID = [@CustomerID] and a.AttributeName = 'POP_ROUTING_LABEL' ");
                strSQL.addInt("@CustomerID", (int)CustomerNumber.ID);

                CustomerPOPInfo info = new CustomerPOPInfo();

                DG.DB.Results rs = null;
                if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        // Only the exact text "Yes" counts as true, so "yes" or "Y" give false; if
                        // several rows match, the last one read decides.
                        if (rs.NZFieldValueString("RoutingLabel") == "Yes")
                        {
                            info.RoutingLabel = true;
                        }
                        else
                        {
                            info.RoutingLabel = false;
                        }
                        rs.MoveNext();
                    }
                }
                // Results are closed on the success path; a failure is rethrown with the method
                // name prefixed to its message.
                Connection.CloseResults(rs);
                return info;
            }
            catch(Exception ex)
            {
                throw new Exception("WS_Customer.getCustomerPOPInfo, " + ex.Message);
            }
        }

		/// <summary>
		/// Returns the full CustomerData for one customer, or null when the query returns no row.
		/// </summary>
		public CustomerData getCustomer(eaCodeType CustomerNumber)
		{
			try
			{
				WS_Utils.ensureCustomerID(ref CustomerNumber);

				int iCustomerID = CustomerNumber.ID.Value;

				SQLString strSQL = new SQLString();
				
				strSQL.Append(getCustomerSelectStatement());
                strSQL.Append(" WHERE c.CustomerID = [@CustomerID]");
				
				strSQL.addInt("@CustomerID",iCustomerID);

				CustomerData cust = null;

				Results rs;

				if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
				{				
					while (rs.HasMoreRecords())
					{
						// The loop keeps only the last row; CustomerID is expected to match at
						// most one customer.
						cust = fillCustomerData(rs);					
						rs.MoveNext();
					}
				}
				Connection.CloseResults(rs);

				return cust;
				
			}
			catch(Exception ex)
			{
				throw new Exception("WS_Customer.getCustomer, " + ex.Message);
			}
		}

        /// <summary>
        /// Finds a customer by the text value of a named custom attribute and returns the full
        /// record through getCustomer.
        /// </summary>
        public CustomerData GetCustomerByCustomAttribute(eaCodeType attribute, string attributeValue)
        {
            WS_Utils.ensureShAttribute(ref attribute);

            SQLString str = new SQLString();
            str.Append("SELECT  CustomerID  FROM ARCustomerCustomProperties  WHERE SHAttributeId = [@SHAttributeId] AND TextVal = [@TextValue]");
            str.addInt("@SHAttributeId", attribute.ID.Value);
            // The value parameter is declared with a length of 64 characters.
            str.addString("@TextValue", attributeValue, 64);


            Results rs;
            eaCodeType cusNum = new eaCodeType();
            cusNum.ID = new Int_ex();
            cusNum.Code = new String_ex();

            if (Connection.ExecuteSQLStringWithRs(str, out rs))
            {               
                while (rs.HasMoreRecords())
                {
                    // Only the first matching customer is used; the break stops at the first row
                    // even when several customers share the value.
                    cusNum.ID.Valid = true;
                    cusNum.ID.Value = rs.FieldValueInt("CustomerId");
                    break;
                }
            }
            Connection.CloseResults(rs);

            // ID and Code start as fresh, unset wrappers; when no row matches, the ID is never
            // marked valid, and the outcome is left to getCustomer and ensureCustomerID.
            return this.getCustomer(cusNum);
        }

		/// <summary>
		/// Lists the customers returned by WS_GetMeterDueCustomers; the procedure must return
		/// CustomerID, CustomerNumber, CustomerName and Active columns.
		/// </summary>
		public CustomerListData getMeterDueCustomerList()
		{
			CustomerListData custDetails = new CustomerListData();
						
			Command objCommand = new Command();
			objCommand.SetProcedure("WS_GetMeterDueCustomers");

			Results rs;

			if (Connection.ExecuteCommandWithRs(objCommand, out rs))
			{				
				while(rs.HasMoreRecords())
				{
					CustomerListDetail detail = new CustomerListDetail();

					// FilleaCode fills both the ID and the code of the eaCodeType from the two
					// named columns.
					WS_Utils.FilleaCode(ref detail.CustomerNumber, rs, "CustomerID", "CustomerNumber");
					detail.CustomerName = rs.NZFieldValueString("CustomerName");
					detail.Active = rs.NZFieldValueBool("Active");
					
					custDetails.addDetail(detail);

					rs.MoveNext();
				}
			}

			Connection.CloseResults(rs);

			return custDetails;
		}

		/// <summary>
		/// Same mapping as the meter-due list, fed by WS_GetNewEquipmentCustomers;
		/// getFMACustomerList merges the two.
		/// </summary>
		public CustomerListData getNewEquipmentCustomerList()
		{
			CustomerListData custDetails = new CustomerListData();
			
			Command objCommand = new Command();
			objCommand.SetProcedure("WS_GetNewEquipmentCustomers");

			Results rs;

			if (Connection.ExecuteCommandWithRs(objCommand, out rs))
			{				
				while(rs.HasMoreRecords())
				{
					CustomerListDetail detail = new CustomerListDetail();

					WS_Utils.FilleaCode(ref detail.CustomerNumber, rs, "CustomerID", "CustomerNumber");
					detail.CustomerName = rs.NZFieldValueString("CustomerName");
					detail.Active = rs.NZFieldValueBool("Active");
					
					custDetails.addDetail(detail);

					rs.MoveNext();
				}
			}

			Connection.CloseResults(rs);

			return custDetails;
		}


		/// <summary>
		/// Returns customers changed between the caller's last stamp and now, plus a new stamp for
		/// the caller to send next time.
		/// </summary>
		public CustomerListData getList(string lastTimeStamp)
		{
			CustomerListData custDetails = new CustomerListData();

            // The end time is taken before the query and returned as the next stamp, so a row
            // updated during this call falls inside the next window.
            DateTime endTime = DateTime.Now;
            DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
			
			SQLString strSQL = new SQLString();

            strSQL.Append(" SELECT ");
            strSQL.Append("   CustomerID, ");
            strSQL.Append("   CustomerNumber, ");
            strSQL.Append("   CustomerName, ");
            strSQL.Append("   Active ");
            strSQL.Append(" FROM ARCustomers ");
            // BETWEEN includes both ends, so a row whose LastUpdate equals a boundary appears both
            // at the end of one window and at the start of the next.
            strSQL.Append(" WHERE LastUpdate BETWEEN [@StartTime] AND [@EndTime]");

            strSQL.addDateTime("@StartTime", startTime);
            strSQL.addDateTime("@EndTime", endTime);

			Results rs;

			if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
			{				
				while(rs.HasMoreRecords())
				{
					CustomerListDetail detail = new CustomerListDetail();

					WS_Utils.FilleaCode(ref detail.CustomerNumber,rs,"CustomerID","CustomerNumber");
					detail.CustomerName = rs.NZFieldValueString("CustomerName");
					detail.Active = rs.NZFieldValueBool("Active");
					
					custDetails.addDetail(detail);

					rs.MoveNext();
				}
			}

			Connection.CloseResults(rs);

            // The stamp is set only after the rows are read; callers should keep it and pass it
            // back unchanged.
            custDetails.TimeStamp = WS_Utils.StampFromTime(endTime);

			return custDetails;
		}

        /// <summary>
        /// Lists customers that have at least one equipment line on an active, non-terminated
        /// contract whose end date is today or later, or open-ended.
        /// </summary>
        public CustomerListData getCustomersWithEquipOnContract()
        {
            SQLString qry = new SQLString();
            CustomerListData custList = new CustomerListData();

            qry.Append("SELECT c.*, ");
            qry.Append("case when (ISNULL(c.LocationID,c.CustomerID) <> c.CustomerID) then 1 else 0 end as ShipTo, ");
            qry.Append("cl.CustomerNumber [ParentLocationNumber], ");
            qry.Append("cm.CustomerNumber [MailToNumber], ");
            qry.Append("cb.CustomerNumber [BillToNumber], ");
            qry.Append("ct.CustomerType, ");
            qry.Append("sr.AgentNumber, ");
            qry.Append("sm.ShipMethod, ");
            qry.Append("tm.Term, ");
            qry.Append("t.Territory, ");
            qry.Append("tx.TaxCodeID, ");
            qry.Append("tx.TaxCode, ");
            qry.Append("cmar.ContactNumber [ARContact], ");
            qry.Append("cmd.ContactNumber [DecisionContact], ");
            qry.Append("cme.ContactNumber [EquipmentContact], ");
            qry.Append("cmm.ContactNumber [MeterContact], ");
            qry.Append("coalesce(tx.Description,'') [TaxCodeDescription], ");
            qry.Append("ISNULL(txd1.TaxRate, 0.00) as TaxRate ");
            qry.Append(" FROM ARCustomers c ");
            qry.Append("LEFT JOIN ARCustomers cm ON cm.CustomerID = c.MailToID ");
            qry.Append("LEFT JOIN ARCustomers cl ON cl.CustomerID = c.LocationID ");
            qry.Append("LEFT JOIN ARCustomers cb ON cb.CustomerID = c.BillToID ");
            qry.Append("LEFT JOIN ARCustomerTypes ct ON ct.CustomerTypeID = c.CustomerTypeID ");
            qry.Append("LEFT JOIN SHAgents sr ON sr.AgentID = c.SalesRepID ");
            qry.Append("LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = c.ShipMethodID ");
            qry.Append("LEFT JOIN SHTerms tm ON tm.TermID = c.TermID ");
            qry.Append("LEFT JOIN SCTerritories t ON t.TerritoryID = c.TerritoryID ");
            qry.Append("LEFT JOIN ShTaxCodes tx ON tx.TaxCodeID = c.TaxCodeID ");
            qry.Append(" LEFT JOIN CMContacts cmar ON cmar.ContactID = c.ARContactID ");
            qry.Append(" LEFT JOIN CMContacts cmd ON cmd.ContactID = c.DecisionContactID ");
            qry.Append(" LEFT JOIN CMContacts cme ON cme.ContactID = c.EquipmentContactID ");
            qry.Append(" LEFT JOIN CMContacts cmm ON cmm.ContactID = c.MeterContactID ");
            qry.Append(" LEFT JOIN ( SELECT txd.TaxCodeID, ");
            qry.Append("ISNULL(SUM (CONVERT(DECIMAL(14,9),Rate)),0.00) [TaxRate] ");
            qry.Append(" FROM ShTaxCodeDetails txd ");
            qry.Append(" INNER JOIN ShTaxAuthorities ta on ta.TaxAuthorityID = txd.TaxAuthorityID ");
            qry.Append(" GROUP BY txd.TaxCodeID ");
            qry.Append(" ) txd1 ON txd1.TaxCodeID = c.TaxCodeID ");
            // The subquery counts equipment per contract location and keeps locations with a count
            // above zero; matching is on the location's CustomerID, so the listed customers are
            // the locations themselves.
            qry.Append("WHERE c.CustomerID in (select CustomerID from (select Count(cd.EquipmentID) AS EquipmentCount, cd.LocationID, arc.CustomerID, arc.CustomerName from SCContractDetails cd join SCContracts c on cd.ContractID = c.ContractID join ARCustomers arc on cd.LocationID = arc.CustomerID where c.Active = 1 and c.Terminated = 0 and (cd.EndDate >= GETDATE() or cd.EndDate is null) group by cd.locationid, arc.CustomerID, arc.CustomerName) as counts where equipmentcount > 0) ");
            
            Results rs;

            if (Connection.ExecuteSQLStringWithRs(qry, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    CustomerListDetail detail = new CustomerListDetail();

                    // Of all the selected columns, only ID, number, name and Active are read into
                    // the list.
                    WS_Utils.FilleaCode(ref detail.CustomerNumber, rs, "CustomerID", "CustomerNumber");
                    detail.CustomerName = rs.NZFieldValueString("CustomerName");
                    detail.Active = rs.NZFieldValueBool("Active");

                    custList.addDetail(detail);

                    rs.MoveNext();
                }
            }

            Connection.CloseResults(rs);

            if (custList == null)
            {
                return null;
            }
            else
            {
                return custList;
            }
        }
		/// <summary>
		/// Expands a list of customer references into full records with one IN query; returns null
		/// when no entry has a valid ID.
		/// </summary>
		public CustomerData[] getDataList(CustomerListData Customers)
		{		
			string sIDs = "(";
				
			// A null Details array is treated as empty, which leads to the null return below.
			foreach(CustomerListDetail detail in Customers.Details ?? new CustomerListDetail[0])
			{
				if (detail.CustomerNumber.ID.Valid)
				{
					sIDs += detail.CustomerNumber.ID.Value + ",";
				}
			}
			// A length of 1 means only "(" was written. Example: IDs 3, 5 and 9 build "(3,5,9,",
			// which the next two steps turn into "(3,5,9)".
			if (sIDs.Length == 1)
				return null;	//no IDs, so no customers
			
			// Drops the trailing comma left by the loop.
			sIDs = sIDs.Substring(0,sIDs.Length-1);		//lose last character (,)
			sIDs += ")";

			Results rs;

			SQLString strSQL = new SQLString();
			
			strSQL.Append(getCustomerSelectStatement());
			strSQL.Append(" WHERE c.CustomerID in " + sIDs);

			ArrayList list = null;

			// The list exists only when the query ran, so a failed query returns null, while a
			// successful query with no rows returns an empty array.
			if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
			{
				list = new ArrayList();

				while(rs.HasMoreRecords())
				{
					CustomerData custData = fillCustomerData(rs);

					list.Add(custData);

					rs.MoveNext();
				}
			}

			Connection.CloseResults(rs);

			if (list == null)
			{
				return null;
			}
			else
			{
				return (CustomerData[])list.ToArray(typeof(CustomerData));
			}
		}

		/// <summary>
		/// Searches by name with a contains match that ignores case and spaces; a null name returns
		/// null without running a query.
		/// </summary>
		public CustomerData[] getCustomersByName(string CustomerName)
		{
			Results rs;

			SQLString strSQL = new SQLString();

			if (CustomerName != null)
			{
				// Wraps the term in SQL wildcards, so any % or _ the caller includes also acts as
				// a LIKE wildcard.
				CustomerName = "%" + CustomerName + "%";
			} 
			else
			{
				return null;
			}

			strSQL.Append(getCustomerSelectStatement());
            // Both sides are lowercased and stripped of spaces: "Acme Co" becomes "%acmeco%" and
            // matches a stored "ACME Corp", which becomes "acmecorp".
            strSQL.Append(" WHERE replace(lower(c.CustomerName),' ','') like replace(lower([@sName]),' ','') ");
			strSQL.addString("@sName",CustomerName);

			ArrayList list = null;

			if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
			{
				list = new ArrayList();

				while(rs.HasMoreRecords())
				{
					CustomerData custData = fillCustomerData(rs);

					list.Add(custData);

					rs.MoveNext();
				}
			}

			Connection.CloseResults(rs);

			if (list == null)
			{
				return null;
			}
			else
			{
				return (CustomerData[])list.ToArray(typeof(CustomerData));
			}
		}

        /// <summary>
        /// Shared SELECT for the full customer record; every column fillCustomerData reads must be
        /// named here. ShipTo is 1 only when LocationID points to a different customer: customer 42
        /// with LocationID 7 gives 1, while LocationID null or 42 gives 0. TaxRate sums the code's
        /// detail rates as DECIMAL(14,9), so rates 0.06 and 0.01 give 0.07, and a code with no
        /// details gives 0.00.
        /// </summary>
        private string getCustomerSelectStatement()
        {
            return "SELECT c.CustomerID, c.CustomerNumber, c.CustomerName, c.Attn, c.Address, c.County, c.City, c.State, c.Zip, c.Country, c.Phone1, c.Phone2, c.Fax, c.Email, c.Active, c.Website, c.Prospect, c.AllowAutoMeterRequests, c.AllowAutoOnHoldUpdates, case when (ISNULL(c.LocationID,c.CustomerID) <> c.CustomerID) then 1 else 0 end as ShipTo, c.Remarks, c.RequirePONum, c.Hold, c.OnHoldCodeID, h.OnHoldCode, c.LocationID, cl.CustomerNumber [ParentLocationNumber], c.MailToID, cm.CustomerNumber [MailToNumber], c.BillToID, cb.CustomerNumber [BillToNumber], c.UseBillToAddress, c.BillToAttn, c.BillToAddress, c.BillToCity, c.BillToCounty, c.BillToState, c.BillToZip, c.BillToCountry, c.CustomerTypeID, ct.CustomerType, c.SalesRepID, sr.AgentNumber, c.ShipMethodID, sm.ShipMethod, c.InvoiceMethod, dm.DocSendMethod, c.TermID, tm.Term, c.TerritoryID, t.Territory, c.Taxable, tx.TaxCodeID, tx.TaxCode, c.ARContactID, cmar.ContactNumber [ARContact], c.DecisionContactID, cmd.ContactNumber [DecisionContact], c.EquipmentContactID, cme.ContactNumber [EquipmentContact], c.MeterContactID, cmm.ContactNumber [MeterContact], coalesce(tx.Description,'') [TaxCodeDescription], ISNULL(txd1.TaxRate, 0.00) as TaxRate, c.BranchID, b.BranchNumber " +
                    " FROM ARCustomers c" +
                    " LEFT JOIN ARCustomers cm ON cm.CustomerID = c.MailToID" +
                    " LEFT JOIN ARCustomers cl ON cl.CustomerID = c.LocationID" +
                    " LEFT JOIN ARCustomers cb ON cb.CustomerID = c.BillToID" +
                    " LEFT JOIN GLBranches b ON b.BranchID = c.BranchID" +
                    " LEFT JOIN ARCustomerTypes ct ON ct.CustomerTypeID = c.CustomerTypeID" +
                    " LEFT JOIN SHAgents sr ON sr.AgentID = c.SalesRepID" +
                    " LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = c.ShipMethodID" +
                    " LEFT JOIN SHDocSendMethods dm ON dm.DocSendMethodID = c.InvoiceMethod" +
                    " LEFT JOIN SHTerms tm ON tm.TermID = c.TermID" +
                    " LEFT JOIN SCTerritories t ON t.TerritoryID = c.TerritoryID" +
                    " LEFT JOIN ShTaxCodes tx ON tx.TaxCodeID = c.TaxCodeID " +
                    " LEFT JOIN CMContacts cmar ON cmar.ContactID = c.ARContactID " +
                    " LEFT JOIN CMContacts cmd ON cmd.ContactID = c.DecisionContactID " +
                    " LEFT JOIN CMContacts cme ON cme.ContactID = c.EquipmentContactID " +
                    " LEFT JOIN CMContacts cmm ON cmm.ContactID = c.MeterContactID " +
                    " LEFT JOIN SHOnHoldCodes h ON h.OnHoldCodeID = c.OnHoldCodeID " +
                    " LEFT JOIN ( SELECT txd.TaxCodeID, ISNULL(SUM (CONVERT(DECIMAL(14,9),Rate)),0.00) [TaxRate] " +
                    " FROM ShTaxCodeDetails txd " +
                    " INNER JOIN ShTaxAuthorities ta on ta.TaxAuthorityID = txd.TaxAuthorityID " +
                    " GROUP BY txd.TaxCodeID " +
                    " ) txd1 ON txd1.TaxCodeID = c.TaxCodeID ";
        }

        /// <summary>
        /// Maps the current row of a getCustomerSelectStatement query into CustomerData; it reads
        /// the row without moving the cursor, so the caller owns MoveNext and CloseResults.
        /// </summary>
        private CustomerData fillCustomerData(Results rs)
        {
            CustomerData custData = new CustomerData();

            WS_Utils.FilleaCode(ref custData.CustomerNumber, rs, "CustomerID", "CustomerNumber");
            custData.CustomerName = rs.NZFieldValueString("CustomerName");
            custData.Active = rs.NZFieldValueBool("Active");
            custData.Address = rs.NZFieldValueString("Address");
            custData.AllowAutoMeterRequests = rs.NZFieldValueBool("AllowAutoMeterRequests");
            custData.AllowAutoOnHoldUpdates = rs.NZFieldValueBool("AllowAutoOnHoldUpdates");
            custData.Attn = rs.NZFieldValueString("Attn");
            WS_Utils.FilleaCode(ref custData.BillToNumber, rs, "BillToID", "BillToNumber");
            custData.UseBillToAddress = rs.NZFieldValueBool("UseBillToAddress");
            custData.BillToAttn = rs.NZFieldValueString("BillToAttn");
            custData.BillToAddress = rs.NZFieldValueString("BillToAddress");
            custData.BillToCity = rs.NZFieldValueString("BillToCity");
            custData.BillToCountry = rs.NZFieldValueString("BillToCountry");
            custData.BillToCounty = rs.NZFieldValueString("BillToCounty");
            custData.BillToState = rs.NZFieldValueString("BillToState");
            custData.BillToZip = rs.NZFieldValueString("BillToZip");
            custData.City = rs.NZFieldValueString("City");
            custData.County = rs.NZFieldValueString("County");
            custData.Country = rs.NZFieldValueString("Country");
            WS_Utils.FilleaCode(ref custData.CustomerTypeCode, rs, "CustomerTypeID", "CustomerType");
            custData.Email = rs.NZFieldValueString("Email");
            custData.Fax = rs.NZFieldValueString("Fax");
            WS_Utils.FilleaCode(ref custData.MailToNumber, rs, "MailToID", "MailToNumber");
            custData.OnHold = rs.NZFieldValueBool("Hold");
            WS_Utils.FilleaCode(ref custData.ParentLocationNumber, rs, "LocationID", "ParentLocationNumber");
            custData.Phone1 = rs.NZFieldValueString("Phone1");
            custData.Phone2 = rs.NZFieldValueString("Phone2");
            custData.Prospect = rs.NZFieldValueBool("Prospect");
            custData.Remarks = rs.NZFieldValueString("Remarks");
            custData.RequirePONum = rs.NZFieldValueBool("RequirePONum");
            WS_Utils.FilleaCode(ref custData.SalesRep, rs, "SalesRepID", "AgentNumber");
            WS_Utils.FilleaCode(ref custData.ShipMethodCode, rs, "ShipMethodID", "ShipMethod");
            WS_Utils.FilleaCode(ref custData.InvoiceMethod, rs, "InvoiceMethod", "DocSendMethod");
            // ShipTo comes back as the integer 1 or 0 from the CASE expression and is converted
            // here to a bool.
            custData.ShipTo = Convert.ToBoolean(rs.NZFieldValue("ShipTo"));
            custData.State = rs.NZFieldValueString("State");
            WS_Utils.FilleaCode(ref custData.TermCode, rs, "TermID", "Term");
            WS_Utils.FilleaCode(ref custData.TerritoryCode, rs, "TerritoryID", "Territory");
            custData.Zip = rs.NZFieldValueString("Zip");
            WS_Utils.FilleaCode(ref custData.TaxCode, rs, "TaxCodeID", "TaxCode");
            custData.Taxable = rs.NZFieldValueBool("Taxable");
            custData.TaxCodeDescription = rs.NZFieldValueString("TaxCodeDescription");
            // The direct cast needs TaxRate to arrive as a decimal; the ISNULL in the query keeps
            // it from being null.
            custData.TaxRate = (Decimal)rs.NZFieldValue("TaxRate");
            WS_Utils.FilleaCode(ref custData.ARContact, rs, "ARContactID", "ARContact");
            WS_Utils.FilleaCode(ref custData.DecisionContact, rs, "DecisionContactID", "DecisionContact");
            WS_Utils.FilleaCode(ref custData.EquipmentContact, rs, "EquipmentContactID", "EquipmentContact");
            WS_Utils.FilleaCode(ref custData.MeterContact, rs, "MeterContactID", "MeterContact");
            WS_Utils.FilleaCode(ref custData.BranchNumber, rs, "BranchID", "BranchNumber");
            WS_Utils.FilleaCode(ref custData.OnHoldCode, rs, "OnHoldCodeID", "OnHoldCode");
            custData.WebSite = rs.NZFieldValueString("Website");

            // Runs one more query for each customer row, so a list of N customers costs N extra
            // round trips.
            _LoadCustomProperties(custData);

            return custData;
        }

        /// <summary>
        /// Attaches the customer's custom properties as ID, attribute name and text value;
        /// data.CustomerNumber.ID must already hold the customer ID.
        /// </summary>
        private void _LoadCustomProperties(CustomerData data)
        {
            try
            {
                //Load custom properties
                SQLString strSQL = new SQLString();
                strSQL.Append("SELECT CustomerCustomPropertyID [ID], AttributeName [Name], TextVal[Value]" +
                                "  FROM ARCustomers c " +
                                " INNER JOIN ARCustomerCustomProperties cc ON cc.CustomerID = c.CustomerID " +
                                " INNER JOIN ShAttributes sha ON sha.ShAttributeID = cc.ShAttributeID " +
                                " WHERE c.CustomerID = [@CustomerID] ");
                strSQL.addInt("@CustomerID", data.CustomerNumber.ID.Value);

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
                {
                    ArrayList customDetails = new ArrayList();

                    while (rs.HasMoreRecords())
                    {
                        CustomProperty prop = new CustomProperty();

                        prop.ID = rs.FieldValueID("ID");
                        prop.Name = rs.FieldValueString("Name");
                        // The value is turned into a string with ToString, so the text column is
                        // read as whatever object the result set returns.
                        prop.Value = rs.FieldValue("Value").ToString();

                        customDetails.Add(prop);

                        rs.MoveNext();
                    }

                    // CustomProperties is assigned only when the query runs; then it is an empty
                    // array when there are no rows, otherwise it keeps its earlier value, which
                    // may be null.
                    data.CustomProperties = (CustomProperty[])customDetails.ToArray(typeof(CustomProperty));
                }

                Connection.CloseResults(rs);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Customer._LoadCustomProperties, " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the customer linked to the main GL branch, or null when no such customer is
        /// found.
        /// </summary>
        public CustomerData getCompanyCustomer()
        {
            CustomerData custData = null;

            SQLString strSQL = new SQLString();
		
			// If more than one branch is marked MainBranch, the loop keeps the last row read.
			strSQL.Append("select c.CustomerID, c.CustomerNumber from GLBranches b inner join ARCustomers c on b.CustomerID = c.CustomerID where MainBranch = 1");

            Results rs;

            eaCodeType CustomerNumber = new eaCodeType();

			if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
			{				
				CustomerNumber = new eaCodeType();
				
				while(rs.HasMoreRecords())
				{
					WS_Utils.FilleaCode(ref CustomerNumber, rs, "CustomerID", "CustomerNumber");
					
					rs.MoveNext();
				}
			}

            Connection.CloseResults(rs);

            // getCustomer is called only when a row filled in a valid ID.
            if (CustomerNumber.ID.Valid)
            {
                custData = getCustomer(CustomerNumber);
            }

            return custData;
        }

        /// <summary>
        /// Upserts each custom property: a property with a positive ID is updated by that ID, and
        /// any other property is first matched by attribute name to an existing row for this
        /// customer, then either updated or inserted. Resolved IDs are written back onto the
        /// caller's CustomProperty objects.
        /// </summary>
        private void SaveCustomProperties(AuthInfo auth, CustomerData Customer)
        {
            if (Customer.CustomProperties != null && Customer.CustomProperties.Length > 0)
            {
                foreach (CustomProperty prop in Customer.CustomProperties)
                {

                    SQLStatement stmt = new SQLStatement("ARCustomerCustomProperties");

                    // The value is trimmed before it is stored, so every property passed in must
                    // have a non-null Value.
                    stmt.addString("TextVal", prop.Value.Trim());

                    eaCodeType attribute = new eaCodeType();
                    attribute.Code = new String_ex { Valid = true, Value = prop.Name };

                    // A zero or negative ID means the caller did not know the row, so the
                    // attribute name is resolved to an ID and the existing row, if any, is looked
                    // up.
                    if (prop.ID <= 0)
                    {
                        WS_Utils.ensureShAttribute(ref attribute);
                        prop.ID = this.CheckForExistingCustomerCustomProperty(Customer.CustomerNumber.ID.Value, attribute.ID.Value);
                    }

                    // The update also filters on CustomerID, so a property ID that belongs to
                    // another customer updates no row.
                    if (prop.ID > 0)
                    {
                        stmt.Where.Append("CustomerCustomPropertyId=[@CustomerCustomPropertyId] AND CustomerID=[@CustomerID]");
                        stmt.Where.addInt("@CustomerCustomPropertyId", prop.ID);
                        stmt.Where.addInt("@CustomerID", Customer.CustomerNumber.ID.Value);

                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
                    }
                    else
                    {
                        // Only inserts set the attribute, customer and creator; updates change
                        // TextVal alone.
                        stmt.addInt("SHAttributeId", attribute.ID.Value);
                        stmt.addInt("CustomerId", Customer.CustomerNumber.ID.Value);
                        stmt.addString("CreatorId", auth.User);

                        Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert);

                    }
                }
            }
        }

        /// <summary>
        /// Returns the CustomerCustomPropertyID for this customer and attribute pair, or 0 when no
        /// positive ID is found.
        /// </summary>
        private int CheckForExistingCustomerCustomProperty(int customerId, int attributeId)
        {
            int i = 0;

            SQLString str = new SQLString();
            str.Append("SELECT CustomerCustomPropertyID FROM ARCustomerCustomProperties WHERE CustomerID = [@CustomerID] and SHAttributeId = [@AttributeID]");
            str.addInt("@CustomerID", customerId);
            str.addInt("@AttributeID", attributeId);

            Results rs;

            if (Connection.ExecuteSQLStringWithRs(str, out rs))
            {
                if (rs.FieldValueInt("CustomerCustomPropertyID") > 0)
                    i = rs.FieldValueInt("CustomerCustomPropertyId");
            }

            Connection.CloseResults(rs);

            return i;
        }

        /// <summary>
        /// Reports whether the code resolves to a customer; any exception from ensureCustomerID is
        /// treated as not existing.
        /// </summary>
        public bool CustomerExists(eaCodeType Customer)
        {
            bool exists = false;

            try
            {
                WS_Utils.ensureCustomerID(ref Customer);
                exists = true;
            }
            catch (Exception)
            {
                exists = false;
            }

            return exists;
        }

        /// <summary>
        /// Builds the FMA customer list and reports errors through Status and StatusDescription
        /// rather than throwing. With OnlyWithMetersDue it returns meter-due customers, optionally
        /// adding new-equipment customers; otherwise it returns the whole getList result.
        /// </summary>
        public FMACustomerList getFMACustomerList(Bool_ex OnlyWithMetersDue, Bool_ex IncludeNewEquipment, NameValuePair[] OptionalParameters)
        {
            FMACustomerList fCustList = new FMACustomerList();
            fCustList.StatusDescription = string.Empty;
            fCustList.Status = "Success";

            try
            {
                // Status starts as "Success" and is changed only by the catch block below.
                if (OnlyWithMetersDue)
                {
                    fCustList.Customers = getMeterDueCustomerList();

                    if (IncludeNewEquipment)
                    {
                        CustomerListData newEquip = getNewEquipmentCustomerList();
                        if (newEquip.Details != null)
                        {
                            foreach (CustomerListDetail newEquipDetail in newEquip.Details)
                            {
                                bool exists = false;

                                foreach (CustomerListDetail oldCustDetail in fCustList.Customers.Details)
                                {
                                    // Duplicates are detected by customer number code; a
                                    // new-equipment customer whose code already appears is
                                    // skipped, so each code is listed once.
                                    if (oldCustDetail.CustomerNumber.Code.Value == newEquipDetail.CustomerNumber.Code.Value)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                if (!exists)
                                {
                                    fCustList.Customers.addDetail(newEquipDetail);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Passes an empty stamp to getList, so the start of the window is left to
                    // WS_Utils.TimeFromStamp.
                    fCustList.Customers = this.getList("");
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes an "Error" status with the exception message, and whatever
                // was already placed in Customers is returned with it.
                fCustList.Status = "Error";
                fCustList.StatusDescription = ex.Message;
            }

            return fCustList;
        }

        /// <summary>
        /// Stores each account's last audit date as the "Last FMAudit" custom property and returns
        /// a count summary. Records whose account cannot be resolved or saved are skipped without
        /// stopping the loop.
        /// </summary>
        public FMACustomerList ECIFMAUpdateAccounts(AuthInfo auth, FMAAccountAuditDates AccountAuditDates)
        {
            FMACustomerList returnList = new FMACustomerList();

            // The total counts every record sent, including those skipped for a missing or invalid
            // date.
            int NumofRecordsToBeUpdated = AccountAuditDates.AuditDates.Count;
            int recordsupdated = 0;

            foreach (FMAAccountAuditDate updateData in AccountAuditDates.AuditDates)
            {
                try
                {
                    eaCodeType Customer = new eaCodeType();
                    Customer.Code = new String_ex();
                    Customer.Code.setValue(updateData.AccountID.Value);

                    // Turns the account ID text into a customer ID; when the account is not found,
                    // the exception goes to the per-record catch.
                    WS_Utils.ensureCustomerID(ref Customer);

                    int customerID = Customer.ID.Value;

                    // A date that is not valid, or that equals DateTime.MinValue, leaves the
                    // account untouched and uncounted.
                    if (updateData.LastAuditDate.Valid && updateData.LastAuditDate.Value > DateTime.MinValue)
                    {
                        CustomerData CustomerDetails = new CustomerData();
                        CustomerDetails.CustomerNumber = Customer;
                        _LoadCustomProperties(CustomerDetails);
                        // _LoadCustomProperties may leave the array null, so it is replaced with
                        // an empty one before the search and resize below.
                        if (CustomerDetails.CustomProperties == null)
                            CustomerDetails.CustomProperties = new CustomProperty[] { };

                        bool foundCustomProperty = false;

                        foreach (CustomProperty prop in CustomerDetails.CustomProperties)
                        {
                            if (prop.Name == "Last FMAudit")
                            {
                                foundCustomProperty = true;
                                // ToShortDateString formats with the current culture's short date
                                // pattern, so the stored text depends on the server's culture
                                // settings.
                                prop.Value = updateData.LastAuditDate.Value.ToShortDateString();
                                break;
                            }
                        }

                        //if custom property doesn't exist, create it, if it does, update the value
                        if (!foundCustomProperty)
                        {
                            CustomProperty newProp = new CustomProperty();
                            newProp.Name = "Last FMAudit";
                            newProp.Value = updateData.LastAuditDate.Value.ToShortDateString();

                            int count = CustomerDetails.CustomProperties.Length;

                            // Appends the new property with ID 0, so SaveCustomProperties resolves
                            // "Last FMAudit" by name and then updates an existing row or inserts a
                            // new one.
                            Array.Resize(ref CustomerDetails.CustomProperties, count + 1);
                            CustomerDetails.CustomProperties[count] = newProp;
                        }

                        // Each account is saved on its own with no shared transaction, so earlier
                        // accounts stay updated when a later one fails.
                        SaveCustomProperties(auth, CustomerDetails);
                        recordsupdated = recordsupdated + 1;
                    }
                }
                catch (Exception ex) 
                {
                    // The message is kept in a local only; failed records show up just in the gap
                    // between the two counts.
                    string message = ex.Message;
                    // Account number not found
                    // skip past record and continue to next
                }
            }

            returnList.Status = "Success";
            // Status is always "Success"; the counts show partial results, for example "2 of 3
            // accounts updated." when one record was skipped.
            returnList.StatusDescription = recordsupdated.ToString() + " of " + NumofRecordsToBeUpdated.ToString() + " accounts updated.";


            return returnList;
        }
	}
}
