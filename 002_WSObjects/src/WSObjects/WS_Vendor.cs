/*
 * Moves vendor data between the web-service types (VendorData, eaCodeType, the mapping types) and
 * the database. Reads build SQL, walk a DG.DB.Results cursor with HasMoreRecords/MoveNext, copy
 * each column into the service type and then close the cursor. Writes go out in three ways: stored
 * procedures through Command, parameterised SQLString statements, or the CoAPVendor business
 * object's Save. The WS_Utils ensure* helpers turn a code into an ID, or an ID into a code, before
 * either is used. The multi-statement writes run between BeginTrans and CommitTrans and roll back
 * before rethrowing when anything fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DG.DB;
using ea.BL;
using DG.EA.BL;

using WSObjects.WSTypes;

namespace WSObjects
{
	#region WS_Vendor
	/// <summary>
	///	Manages the communication logic between the Vendor BL objects and the outside world
	/// </summary>
	public class WS_Vendor
	{
		/// <summary>
		/// The class has no fields, so instances keep no state between calls and each method opens
		/// and closes its own result sets.
		/// </summary>
		public WS_Vendor()
		{}
	
		/// <summary>
		/// Returns the vendors whose LastUpdate lies between the caller's previous stamp and now,
		/// together with a new stamp to send on the next poll. BETWEEN includes both ends, so a row
		/// updated exactly at a boundary instant can come back in two consecutive polls.
		/// </summary>
		public VendorListData getVendorList( String lastTimeStamp )
		{
			try
			{
				VendorListData data = new VendorListData();
				// Get the new timestamp, now.
				DateTime thisTimeStamp = System.DateTime.Now;
				// The single Now value taken above is both the query's upper bound and the stamp
				// returned, so the next poll starts exactly where this one stopped.
				DateTime lastDateTime = WS_Utils.TimeFromStamp(lastTimeStamp);

				// Starts as null so the finally block has a value to pass to CloseResults even
				// when GetResults throws before assigning it.
				DG.DB.Results rs = null;
				try
				{
					// The two dates are built into the SQL text as date strings from
					// GetSQLDateString rather than bound as parameters.
					if (DG.DB.Connection.GetResults("SELECT VendorID, VendorNumber, VendorName, Active FROM APVendors WHERE LastUpdate BETWEEN '" +
						DG.DB.Utils.Basic.GetSQLDateString(lastDateTime) + "' AND '" +
						DG.DB.Utils.Basic.GetSQLDateString(thisTimeStamp) + "'",
						out rs))
					{
						// HasMoreRecords tests the current row and MoveNext advances. Without the
						// MoveNext at the end of the body the loop would never end.
						while(rs.HasMoreRecords())
						{
							VendorListDetail detail = new VendorListDetail();
							// Fills both halves of detail.Vendor, the ID and the code, from the
							// VendorID and VendorNumber columns.
							WS_Utils.FilleaCode(ref detail.Vendor, rs, "VendorID", "VendorNumber");
							detail.Name = rs.NZFieldValueString("VendorName");
							detail.Active = rs.NZFieldValueBool("Active");
							data.addDetail(detail);
							rs.MoveNext();
						}
					}
				}
				finally
				{
					// Runs even when reading a row throws, so the cursor is released on every
					// path.
					DG.DB.Connection.CloseResults(rs);
				}

				// The new stamp is set only after every row has been read, so a failed call hands
				// back no stamp that could skip rows.
				data.TimeStamp = WS_Utils.StampFromTime(thisTimeStamp);
				return data;
			}
			catch (System.Exception ex)
			{
				// Only the message is carried forward, prefixed with the method name. The original
				// exception is not attached as an inner exception.
				throw new System.Exception ("WS_Vendor.getVendorList, " + ex.Message);
			}
		}

		/// <summary>
		/// A valid code takes precedence: the ID is looked up from it. Otherwise the ID passed in
		/// is used as it stands.
		/// </summary>
		public VendorData getVendor(eaCodeType VendorNumber)
		{            
			if (VendorNumber.Code.Valid)
			{
				WS_Utils.ensureVendorID(ref VendorNumber);
			}
			int vendorID = (int)VendorNumber.ID;

			SQLString sqlVendorData = new SQLString();
			// The LEFT JOINs keep the vendor row when its ship method, term or hold code is unset.
			// The joined name columns then read as null.
			sqlVendorData.Append("SELECT v.*, sm.ShipMethod, tm.Term, hc.OnHoldCode " +
								 " FROM APVendors v LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = v.ShipMethodID " +
								 "LEFT JOIN SHTerms tm ON tm.TermID = v.TermID " +
								 "LEFT JOIN SHOnHoldCodes hc ON hc.OnHoldCodeID = v.OnHoldCodeID " +
								 "WHERE VendorID = [@iID] ");
			// Binds the integer to the [@iID] placeholder in the SQL text.
			sqlVendorData.addInt("@iID", vendorID);

			DG.DB.Results vendorResults = null;
			VendorData detail = new VendorData();
			try
			{
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlVendorData, out vendorResults))
				{
					// The current row is read once, with no loop, because the query is filtered to
					// a single VendorID.
					WS_Utils.FilleaCode(ref detail.VendorNumber, vendorResults, "VendorID", "VendorNumber");
					detail.Active = vendorResults.NZFieldValueBool("Active");
					detail.Address = vendorResults.NZFieldValueString("Address");
					detail.City = vendorResults.NZFieldValueString("City");
					detail.Contact = vendorResults.NZFieldValueString("Contact");
					detail.Country = vendorResults.NZFieldValueString("Country");
					detail.CreditLimit = Convert.ToDecimal(vendorResults.NZFieldValueDouble("CreditLimit"));
					detail.Do1099 = vendorResults.NZFieldValueBool("Do1099");
					detail.EIN = vendorResults.NZFieldValueString("EIN");
					detail.Email = vendorResults.NZFieldValueString("Email");
					detail.Fax = vendorResults.NZFieldValueString("Fax");
					detail.Hold = vendorResults.NZFieldValueBool("Hold");
					detail.Name = vendorResults.NZFieldValueString("VendorName");
                    WS_Utils.FilleaCode(ref detail.OnHoldCode, vendorResults, "OnHoldCodeID", "OnHoldCode");
					detail.Phone = vendorResults.NZFieldValueString("Phone");
					detail.PurchaseContact = vendorResults.NZFieldValueString("PurchaseContact");
					detail.PurchaseFax = vendorResults.NZFieldValueString("PurchaseFax");
					detail.PurchasePhone = vendorResults.NZFieldValueString("PurchasePhone");
					detail.Remarks = vendorResults.NZFieldValueString("Remarks");
					WS_Utils.FilleaCode(ref detail.ShipMethod, vendorResults, "ShipMethodID", "ShipMethod");
					detail.State = vendorResults.NZFieldValueString("State");
					WS_Utils.FilleaCode(ref detail.Term, vendorResults, "TermID", "Term");
					WS_Utils.FilleaCode(ref detail.VendorNumber, vendorResults, "VendorID", "VendorNumber");
                    detail.VendorAccountNumber = vendorResults.NZFieldValueString("VendorAccountNumber");
                    detail.WebSite = vendorResults.NZFieldValueString("WebSite");
					detail.Zip = vendorResults.NZFieldValueString("Zip");

					// Runs only after the main query has succeeded, and uses
					// detail.VendorNumber.ID filled in above to find the vendor's properties.
					_LoadVendorCustomProperties(detail);
				}
			}
			finally
			{
				// Closes the cursor even if the field copying or the custom-property load throws.
				DG.DB.Connection.CloseResults(vendorResults);
			}
			// If the query reported failure, the VendorData comes back with every field at its
			// default rather than throwing.
			return detail;
		}

		/// <summary>
		/// Reads the vendor's custom properties as attribute name, text value and ID value. The
		/// inner JOIN leaves out any property whose ShAttributeID has no ShAttributes row.
		/// </summary>
		private void _LoadVendorCustomProperties(VendorData vData)
		{
			try
			{
				SQLString vendorCustomProp = new SQLString();
				vendorCustomProp.Append(" SELECT cp.VendorCustomPropertyID, a.AttributeName, cp.TextVal, cp.IDVal");
				vendorCustomProp.Append(" FROM APVendorCustomProperties cp");
				vendorCustomProp.Append(" JOIN ShAttributes a on cp.ShAttributeID = a.ShAttributeID");
				vendorCustomProp.Append(" WHERE cp.VendorID = [@VendorID]");
				vendorCustomProp.addInt("@VendorID", (int)vData.VendorNumber.ID);

				DG.DB.Results rs;
				if (DG.DB.Connection.ExecuteSQLStringWithRs(vendorCustomProp, out rs))
				{
					// CustomProperties is replaced only when the query succeeds. A vendor with no
					// properties gets an empty array.
					System.Collections.ArrayList props = new System.Collections.ArrayList();
					while(rs.HasMoreRecords())
					{
						CustomProperty prop = new CustomProperty();
						prop.ID = rs.NZFieldValueID("VendorCustomPropertyID");
						prop.Name = rs.NZFieldValueString("AttributeName");
						prop.Value = rs.NZFieldValueString("TextVal");
						prop.IDVal = rs.NZFieldValueID("IDVal");

						props.Add(prop);
						rs.MoveNext();
					}

					// ToArray with the element type produces a typed CustomProperty[] rather than
					// object[].
					vData.CustomProperties = (CustomProperty[])props.ToArray(typeof(CustomProperty));
				}
				DG.DB.Connection.CloseResults(rs);
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Vendor._LoadVendorCustomProperties, " + ex.Message);
			}
		}

		/// <summary>
		/// Inserts a vendor through the WS_APVendorAdd procedure and returns the input with
		/// VendorNumber replaced by the new vendor's ID and code. Name is the one field that must
		/// be Valid.
		/// </summary>
		public VendorData addVendor(VendorData vendorData, AuthInfo Auth) 
		{
			try
			{
				if(!vendorData.Name.Valid)
				{
					throw(new Exception("{Name is a required field you must supply to add a Vendor."));
				}
				DG.DB.Connection.BeginTrans("WS_Vendor.addVendor");

				Command cmdAddVendor = new Command();
				// Vendor Table fields
				cmdAddVendor.AddInt("@ri_VendorID", 0, DG.DB.Command.ParameterDirection.Output);
				// The vendor number code goes to the procedure directly. Every field after it
				// falls back to an empty string, false, zero or IDNull when it is not Valid.
				cmdAddVendor.AddString("@vs_VendorNumber"		, vendorData.VendorNumber.Code.Value);
				cmdAddVendor.AddString("@vs_VendorName"			, vendorData.Name.Value);
				cmdAddVendor.AddString("@vs_Address"				, vendorData.Address.Valid ? vendorData.Address.Value : "");
				cmdAddVendor.AddString("@vs_City"				, vendorData.City.Valid ? vendorData.City.Value : "");
				cmdAddVendor.AddString("@vs_State"				, vendorData.State.Valid ? vendorData.State.Value : "");
				cmdAddVendor.AddString("@vs_Zip"					, vendorData.Zip.Valid ? vendorData.Zip.Value : "");
				cmdAddVendor.AddString("@vs_Contact"				, vendorData.Contact.Valid ? vendorData.Contact.Value : "");
				cmdAddVendor.AddString("@vs_Country"				, vendorData.Country.Valid ? vendorData.Country.Value : "");
				cmdAddVendor.AddString("@vs_Phone"				, vendorData.Phone.Valid ? vendorData.Phone.Value : "");
				cmdAddVendor.AddString("@vs_Fax"					, vendorData.Fax.Valid ? vendorData.Fax.Value : "");
				cmdAddVendor.AddString("@vs_Email"				, vendorData.Email.Valid ? vendorData.Email.Value : "");
				cmdAddVendor.AddString("@vs_WebSite"				, vendorData.WebSite.Valid ? vendorData.WebSite.Value : "");
				cmdAddVendor.AddBool("@vb_Active"				, vendorData.Active.Valid ? vendorData.Active.Value : false);
				// Lookup fields are sent as IDs. An absent term, ship method or hold code goes in
				// as IDNull through AddZNInt.
				cmdAddVendor.AddZNInt("@vi_TermID"				, vendorData.Term.ID.Valid ? vendorData.Term.ID.Value : DG.DB.Utils.Basic.IDNull);
				cmdAddVendor.AddZNInt("@vi_ShipMethodID"			, vendorData.ShipMethod.ID.Valid ? vendorData.ShipMethod.ID.Value : DG.DB.Utils.Basic.IDNull);
				cmdAddVendor.AddString("@vs_PurchaseContact"		, vendorData.PurchaseContact.Valid ? vendorData.PurchaseContact.Value : "");
				cmdAddVendor.AddString("@vs_PurchasePhone"		, vendorData.PurchasePhone.Valid ? vendorData.PurchasePhone.Value : "");
				cmdAddVendor.AddString("@vs_PurchaseFax"			, vendorData.PurchaseFax.Valid ? vendorData.PurchaseFax.Value : "");
				cmdAddVendor.AddString("@vs_EIN"					, vendorData.EIN.Valid ? vendorData.EIN.Value : "");
				cmdAddVendor.AddString("@vs_VendorAccountNumber"	, vendorData.VendorAccountNumber.Valid ? vendorData.VendorAccountNumber.Value : "");
				cmdAddVendor.AddDecimal("@vm_CreditLimit"		, vendorData.CreditLimit.Valid ? vendorData.CreditLimit.Value : 0);
				cmdAddVendor.AddBool("@vb_Do1099"				, vendorData.Do1099.Valid ? vendorData.Do1099.Value : false);
				cmdAddVendor.AddBool("@vb_Hold"					, vendorData.Hold.Valid ? vendorData.Hold.Value : false);
				cmdAddVendor.AddString("@vs_Remarks"				, vendorData.Remarks.Valid ? vendorData.Remarks.Value : "");
				cmdAddVendor.AddZNInt("@vi_OnHoldCodeID"			, vendorData.OnHoldCode.ID.Valid ? vendorData.OnHoldCode.ID.Value : DG.DB.Utils.Basic.IDNull);
				
				// The calling user is recorded as both creator and updator of the new row.
				cmdAddVendor.AddString("@vs_CreatorID", Auth.User);
				cmdAddVendor.AddString("@vs_UpdatorID", Auth.User);
				cmdAddVendor.SetProcedure("WS_APVendorAdd");

				DG.DB.Connection.ExecuteCommand(cmdAddVendor);

				// A fresh eaCodeType holding only the new ID is built, and ensureVendorNumber then
				// fills in its code. This runs before CommitTrans, on the same connection as the
				// insert.
				vendorData.VendorNumber = new eaCodeType();
				vendorData.VendorNumber.ID = cmdAddVendor.ParameterInt("@ri_VendorID");
				WS_Utils.ensureVendorNumber(ref vendorData.VendorNumber);

				DG.DB.Connection.CommitTrans("WS_Vendor.addVendor");
			}
			catch (Exception ex)
			{
				// Undoes the insert when the procedure or the number lookup fails, then rethrows.
				DG.DB.Connection.RollbackTrans("WS_Vendor.addVendor");
				throw (ex);
			}
			return vendorData;
		}

		/// <summary>
		/// Adds one order-to address for a vendor through a stored procedure. Each field that is
		/// not Valid is sent as an empty string, or as false for Preferred.
		/// </summary>
		private void addVendorOrderTo(int iVendorID, VendorOrderTo vendorOrderTo)
		{
			Command cmdVendor = new Command();
			cmdVendor.SetProcedure("WS_APVendorOrderAdd");
			cmdVendor.AddZNInt("@vi_VendorID"	, iVendorID);
			cmdVendor.AddString("@vs_Address"	, vendorOrderTo.Address.Valid ? vendorOrderTo.Address.Value : "");
			cmdVendor.AddString("@vs_City"		, vendorOrderTo.City.Valid ? vendorOrderTo.City.Value : "");
			cmdVendor.AddString("@vs_State"		, vendorOrderTo.State.Valid ? vendorOrderTo.State.Value : "");
			cmdVendor.AddString("@vs_Zip"		, vendorOrderTo.Zip.Valid ? vendorOrderTo.Zip.Value : "");
			cmdVendor.AddString("@vs_Country"	, vendorOrderTo.Country.Valid ? vendorOrderTo.Country.Value : "");
			cmdVendor.AddString("@vs_Contact"	, vendorOrderTo.Contact.Valid ? vendorOrderTo.Contact.Value : "");
			cmdVendor.AddString("@vs_Phone"		, vendorOrderTo.Phone.Valid ? vendorOrderTo.Phone.Value : "");
			cmdVendor.AddString("@vs_Fax"		, vendorOrderTo.Fax.Valid ? vendorOrderTo.Fax.Value : "");
			cmdVendor.AddString("@vs_Email"		, vendorOrderTo.Email.Valid ? vendorOrderTo.Email.Value : "");
			cmdVendor.AddString("@vs_WebSite"	, vendorOrderTo.WebSite.Valid ? vendorOrderTo.WebSite.Value : "");
			cmdVendor.AddBool("@vb_Preferred"	, vendorOrderTo.Preferred.Valid ? vendorOrderTo.Preferred.Value : false);
            
            cmdVendor.SetProcedure("WS_APVendorOrderToAdd");
			DG.DB.Connection.ExecuteCommand(cmdVendor);
		}

		/// <summary>
		/// Updates an existing vendor through the CoAPVendor business object and returns the
		/// resolved VendorNumber. Fields the caller leaves not Valid are first filled from the
		/// stored record, so a partial update leaves the other columns unchanged.
		/// </summary>
		public WSObjects.WSTypes.eaCodeType saveVendor(VendorData vendorData)
		{
			try
			{
				// The business-object connection is opened before CoAPVendor is created.
				DG.EA.BL.CoConnection.Instance.InitOpen();
				DG.EA.BL.CoAPVendor vendor = new DG.EA.BL.CoAPVendor();

				// A valid code wins and its ID is looked up. Failing that, a valid ID has its code
				// looked up. If neither is valid, the number goes on to getVendor unresolved.
				if (vendorData.VendorNumber.Code.Valid)
				{
					WS_Utils.ensureVendorID(ref vendorData.VendorNumber);
				}
				else if (vendorData.VendorNumber.ID.Valid)
				{
					WS_Utils.ensureVendorNumber(ref vendorData.VendorNumber);
				}
				// Fields the caller leaves out (not Valid) keep their stored values
				VendorData stored = getVendor(vendorData.VendorNumber);
				// Reflection walks every public field of VendorData. For each field whose type has
				// a Valid property that reads false, the stored value is copied across. For
				// example, a call with only Name and Phone valid takes Address, City and the other
				// fields from the database. Fields whose type has no Valid property are left as
				// sent.
				foreach (System.Reflection.FieldInfo field in typeof(VendorData).GetFields())
				{
					System.Reflection.PropertyInfo valid = field.FieldType.GetProperty("Valid");
					if (valid != null && !(bool)valid.GetValue(field.GetValue(vendorData), null))
						field.SetValue(vendorData, field.GetValue(stored));
				}

				// These .Value reads rely on the ID and the code both having been resolved above.
				vendor.VendorID = vendorData.VendorNumber.ID.Value;
				vendor.VendorNumber = vendorData.VendorNumber.Code.Value;

				//Basic Info
				vendor.AccountNumber = vendorData.VendorAccountNumber;
				vendor.Active = vendorData.Active;
				vendor.Address = vendorData.Address;
				vendor.City = vendorData.City;
				vendor.Contact = vendorData.Contact;
				vendor.Country = vendorData.Country;
				if (vendorData.CreditLimit.Valid)
				{
					vendor.CreditLimit = Convert.ToDouble(vendorData.CreditLimit.Value.ToString());
				}
				vendor.Do1099 = vendorData.Do1099;
				vendor.EIN = vendorData.EIN;
				vendor.Email = vendorData.Email;
				vendor.Fax = vendorData.Fax;
				vendor.Hold = vendorData.Hold;
				// A valid hold code has its ID looked up from the code when the code is present,
				// otherwise its ID is used as given. Because of the merge above, the IDNull branch
				// is taken only when neither the caller nor the stored record had a hold code.
				if (vendorData.OnHoldCode.Valid)
				{
					if (vendorData.OnHoldCode.Code.Valid)
					{
						WS_Utils.ensureOnHoldCodeID(ref vendorData.OnHoldCode);
					}
					vendor.OnHoldCodeID = vendorData.OnHoldCode.ID.Value;
				}
				else
				{
					vendor.OnHoldCodeID = DG.DB.Utils.Basic.IDNull;
				}

				// Written as 1 on every save, whatever the input holds.
				vendor.OrderMethodID = 1;
				vendor.Phone = vendorData.Phone;
				vendor.PurchaseContact = vendorData.PurchaseContact;
				vendor.PurchaseFax = vendorData.PurchaseFax;
				vendor.PurchasePhone = vendorData.PurchasePhone;
				vendor.Remarks = vendorData.Remarks;
				// Same pattern as the hold code: resolve from the code when the code is present,
				// otherwise use the ID, and clear to IDNull only when neither source was valid.
				if (vendorData.ShipMethod.Valid)
				{
					if (vendorData.ShipMethod.Code.Valid)
					{
						WS_Utils.ensureShipCodeID(ref vendorData.ShipMethod);
					}
					vendor.ShipMethodID = vendorData.ShipMethod.ID.Value;
				}
				else
				{
					vendor.ShipMethodID = DG.DB.Utils.Basic.IDNull;
				}
				vendor.State = vendorData.State;
				// Same resolve-or-clear pattern, applied to the payment term.
				if (vendorData.Term.Valid)
				{
					if (vendorData.Term.Code.Valid)
					{
						WS_Utils.ensureTermID(ref vendorData.Term);
					}
					vendor.TermID = vendorData.Term.ID.Value;
				}
				else
				{
					vendor.TermID = DG.DB.Utils.Basic.IDNull;
				}
				vendor.WebSite = vendorData.WebSite;
				vendor.Zip = vendorData.Zip;
				vendor.VendorName = vendorData.Name;
				// Persists every property assigned above in one call.
				vendor.Save();
				
				return vendorData.VendorNumber;
			}
			catch (System.Exception ex)
			{
				// Rolls back and rethrows with only the method name and the message.
				DG.DB.Connection.RollbackTrans("WS_Vendor.saveVendor");
				throw new System.Exception ("WS_Vendor.saveVendor, " + ex.Message);
			}
		}

		/// <summary>
		/// Returns only the vendor's ship method as an ID/code pair. Unlike getVendor, the code is
		/// used to find the ID only when the ID is not already valid.
		/// </summary>
		public eaCodeType getVendorShipMethod(eaCodeType VendorNumber)
		{
			try
			{
				if (! VendorNumber.ID.Valid)
				{
					WS_Utils.ensureVendorID(ref VendorNumber);
				}
				int vendorID = (int)VendorNumber.ID;

				SQLString sqlVendorData = new SQLString();
				sqlVendorData.Append("SELECT v.*, sm.ShipMethod FROM APVendors v LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = v.ShipMethodID " +
								  "WHERE VendorID = [@iID] ");
				sqlVendorData.addInt("@iID", vendorID);

				DG.DB.Results vendorResults;
				eaCodeType detail = new eaCodeType();
				// If the query reports failure, an empty eaCodeType is returned.
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlVendorData, out vendorResults))
				{
					WS_Utils.FilleaCode(ref detail, vendorResults, "ShipMethodID", "ShipMethod");
				}

				DG.DB.Connection.CloseResults(vendorResults);
				return detail;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception ("WS_Vendor.getVendorShipMethod, " + ex.Message);
			}
		}

		/// <summary>
		/// Sets or clears one vendor's ship method with a direct UPDATE. The ship method ID is
		/// looked up from its code only when the ID is missing and the code is present.
		/// </summary>
		public void setVendorShipMethod(eaCodeType VendorNumber, eaCodeType ShipMethod)
		{
			try
			{
				if (! VendorNumber.ID.Valid)
				{
					WS_Utils.ensureVendorID(ref VendorNumber);
				}
				if (! ShipMethod.ID.Valid && ShipMethod.Code.Valid)
				{
					WS_Utils.ensureShipMethodID(ref ShipMethod);
				}
				SQLString sql = new SQLString();
				sql.Append("UPDATE APVendors SET ShipMethodID = [@ShipMethodID] WHERE VendorID = [@VendorID]");
				// The ID is bound as text, for example 7 becomes "7". When no ID could be found,
				// null is bound, which sets the column to NULL and clears the vendor's ship
				// method.
				sql.addString("@ShipMethodID",ShipMethod.ID.Valid ? ShipMethod.ID.Value.ToString() : null) ;
				sql.addInt("@VendorID",(int)VendorNumber.ID);
				DG.DB.Connection.ExecuteSQLString(sql);
			}
			catch (System.Exception ex)
			{
				throw new System.Exception ("WS_Vendor.setVendorShipMethod, " + ex.Message);
			}
		}

		/// <summary>
		/// Finds vendors by a fragment of their name, ignoring case and spaces. A null name returns
		/// an empty array without running a query.
		/// </summary>
		public VendorData[] getVendorsByName( String VendorName)
		{
			System.Collections.ArrayList vendors = new System.Collections.ArrayList();
			DG.DB.Results vendorsResults;

			SQLString sql = new SQLString();
			if (VendorName != null)
			{
				// Wraps the input in % wildcards. An empty string becomes "%%" and matches every
				// vendor.
				VendorName = "%" + VendorName + "%";
			}
			else
			{
				return (VendorData[])vendors.ToArray(typeof(VendorData));
			}
			sql.Append("SELECT v.*, sm.ShipMethod, tm.Term, hc.OnHoldCode " +
					   " FROM APVendors v LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = v.ShipMethodID " +
					   "LEFT JOIN SHTerms tm ON tm.TermID = v.TermID " +
					   "LEFT JOIN SHOnHoldCodes hc ON hc.OnHoldCodeID = v.OnHoldCodeID " +
					   "WHERE replace(lower(VendorName),' ','') like replace(lower([@sName]),' ','') ");
			sql.addString("@sName", VendorName);

			if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out vendorsResults))
			{
				vendors = new System.Collections.ArrayList();
				while (vendorsResults.HasMoreRecords())
				{
					// Fills the same fields as getVendor, but custom properties are not loaded for
					// search results.
					VendorData detail = new VendorData();
					WS_Utils.FilleaCode(ref detail.VendorNumber, vendorsResults, "VendorID", "VendorNumber");
					detail.Active = vendorsResults.NZFieldValueBool("Active");
					detail.Address = vendorsResults.NZFieldValueString("Address");
					detail.City = vendorsResults.NZFieldValueString("City");
					detail.Contact = vendorsResults.NZFieldValueString("Contact");
					detail.Country = vendorsResults.NZFieldValueString("Country");
					detail.CreditLimit = Convert.ToDecimal(vendorsResults.NZFieldValueDouble("CreditLimit"));
					detail.Do1099 = vendorsResults.NZFieldValueBool("Do1099");
					detail.EIN = vendorsResults.NZFieldValueString("EIN");
					detail.Email = vendorsResults.NZFieldValueString("Email");
					detail.Fax = vendorsResults.NZFieldValueString("Fax");
					detail.Hold = vendorsResults.NZFieldValueBool("Hold");
					detail.Name = vendorsResults.NZFieldValueString("VendorName");
                    WS_Utils.FilleaCode(ref detail.OnHoldCode, vendorsResults, "OnHoldCodeID", "OnHoldCode");
					detail.Phone = vendorsResults.NZFieldValueString("Phone");
					detail.PurchaseContact = vendorsResults.NZFieldValueString("PurchaseContact");
					detail.PurchaseFax = vendorsResults.NZFieldValueString("PurchaseFax");
					detail.PurchasePhone = vendorsResults.NZFieldValueString("PurchasePhone");
					detail.Remarks = vendorsResults.NZFieldValueString("Remarks");
					WS_Utils.FilleaCode(ref detail.ShipMethod, vendorsResults, "ShipMethodID", "ShipMethod");
					detail.State = vendorsResults.NZFieldValueString("State");
					WS_Utils.FilleaCode(ref detail.Term, vendorsResults, "TermID", "Term");
                    detail.VendorAccountNumber = vendorsResults.NZFieldValueString("VendorAccountNumber");
                    detail.WebSite = vendorsResults.NZFieldValueString("WebSite");
                    detail.Zip = vendorsResults.NZFieldValueString("Zip");
					vendors.Add(detail);
					vendorsResults.MoveNext();
				}
			}
			// Releases the cursor after the loop. A failed query gives an empty array.
			DG.DB.Connection.CloseResults(vendorsResults);
			return (VendorData[])vendors.ToArray(typeof(VendorData));
		}

		/// <summary>
		/// Replaces the PO-processor ship-method mappings inside one transaction: delete first,
		/// then insert the entries that pass the filter.
		/// </summary>
		public void SetMappedShipMethods(VendorMappedShipMethodData[] datas, String_ex VCVendorName)
		{
			try
			{
				DG.DB.Connection.BeginTrans("WS_Vendor.SetMappedShipMethods");

				SQLString sql = new SQLString();
				// With no valid, non-empty vendor name, the DELETE has no WHERE clause and clears
				// the whole table. With a name, only that vendor's rows are removed.
				sql.Append("DELETE FROM SHExportModulePOProcessorShipMethodMap ");
				if (string.IsNullOrEmpty(VCVendorName) == false && VCVendorName.Valid)
				{
					sql.Append("WHERE POProcessorVendor = [@VendorName] ");
					sql.addString("@VendorName", VCVendorName);
				}
				DG.DB.Connection.ExecuteSQLString(sql);

            // A datas value of null throws here. The catch then rolls back the delete.
            foreach (VendorMappedShipMethodData data in datas)
            {
                // Only save the ones that are valid (or all of them if not specified)
                if (!((string.IsNullOrEmpty(VCVendorName) == false && VCVendorName.Valid && (string)data.VCVendorName != (string)VCVendorName))
                    && string.IsNullOrEmpty(data.VCShipVia) == false && data.VCShipVia.Valid)
                {
                    // The insert needs the ship method's ID, so it is looked up from the code
                    // first.
                    WS_Utils.ensureShipCodeID(ref data.ShipMethod);
                    sql = new SQLString();
                    sql.Append("INSERT INTO SHExportModulePOProcessorShipMethodMap (eautomateShipMethodID, POProcessorShipViaCode, POProcessorCarrier, POProcessorVendor) ");
                    sql.Append("VALUES ([@eautomateShipMethodID], [@POProcessorShipViaCode], [@POProcessorCarrier], [@POProcessorVendor])");
                    sql.addInt("@eautomateShipMethodID", (int)data.ShipMethod.ID);
                    sql.addString("@POProcessorShipViaCode", data.VCShipVia);
                    sql.addString("@POProcessorCarrier", data.VCCarrier);
                    sql.addString("@POProcessorVendor", data.VCVendorName);
                    DG.DB.Connection.ExecuteSQLString(sql);
                }
            }
            // Commits the delete and all inserts together.
            DG.DB.Connection.CommitTrans("WS_Vendor.SetMappedShipMethods");
			}
			catch (System.Exception ex)
			{
				DG.DB.Connection.RollbackTrans("WS_Vendor.SetMappedShipMethods");
				throw new System.Exception ("WS_Vendor.SetMappedShipMethods, " + ex.Message);
			}
		}

		/// <summary>
		/// Lists ship-method mappings, for one PO-processor vendor when a valid, non-empty name is
		/// given, otherwise for all of them. The INNER JOIN leaves out mappings whose ship method
		/// ID has no ShShipMethods row.
		/// </summary>
		public VendorMappedShipMethodData[] GetMappedShipMethods(String_ex VCVendorName)
		{
			try
			{
				List<VendorMappedShipMethodData> list = new List<VendorMappedShipMethodData>();

				SQLString sql = new SQLString();
				sql.Append("SELECT m.*, s.ShipMethod ");
				sql.Append("FROM SHExportModulePOProcessorShipMethodMap m ");
				sql.Append("INNER JOIN ShShipMethods s on m.eautomateShipMethodID = s.ShipMethodID ");
				if (string.IsNullOrEmpty(VCVendorName) == false && VCVendorName.Valid)
				{
					sql.Append("WHERE m.POProcessorVendor = [@VendorName] ");
					sql.addString("@VendorName", VCVendorName);
				}

				DG.DB.Results rs = null;
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
				{
					while (rs.HasMoreRecords())
					{
						VendorMappedShipMethodData data = new VendorMappedShipMethodData();
						WS_Utils.FilleaCode(ref data.ShipMethod, rs, "eautomateShipMethodID", "ShipMethod");
						data.VCCarrier = rs.NZFieldValueString("POProcessorCarrier");
						data.VCVendorName = rs.NZFieldValueString("POProcessorVendor");
						data.VCShipVia = rs.NZFieldValueString("POProcessorShipViaCode");
						list.Add(data);
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
				return list.ToArray();
			}
			catch (System.Exception ex)
			{
				throw new System.Exception ("WS_Vendor.GetMappedShipMethod, " + ex.Message);
			}
		}

		/// <summary>
		/// Removes one PO-processor vendor's mapping, or creates or updates it, depending on
		/// whether any EA vendor ID, code or name was supplied.
		/// </summary>
		public void SaveMappedVendor(VendorMappedData matchedVendor)
		{
			try
			{
				DG.DB.Connection.BeginTrans("WS_Vendor.SaveMappedVendor");

				// When no EA vendor ID, code or name is valid, the mapping row for VCVendorName is
				// deleted.
				if (matchedVendor.EAVEndorNumber.ID.Valid == false
					&& matchedVendor.EAVEndorNumber.Code.Valid == false
					&& matchedVendor.EAVendorName.Valid == false)
				{
					// No EA Vendor specified, so remove the old mapping
					SQLString sql = new SQLString();
					sql.Append("DELETE FROM SHExportModulePOProcessorVendorMap WHERE POProcessorVendor = [@vendorName]");
					sql.addString("@vendorName", matchedVendor.VCVendorName.Value);
					DG.DB.Connection.ExecuteSQLString(sql);
				}
				else
				{
					DG.DB.Command cmd = new DG.DB.Command();
					// Try to get the vendorId if we weren't given it (older one MUST use the name to find)
					if (matchedVendor.EAVEndorNumber.ID.Valid == false && matchedVendor.EAVendorName.Valid)
					{
						// Fill in the ID if we have the name but not the id
						SQLString sql = new SQLString();
						sql.Append("SELECT VendorID, VendorNumber FROM APVendors WHERE VendorName = [@vendorName]");
						sql.addString("@vendorName", matchedVendor.EAVendorName);

						DG.DB.Results rs = null;
						if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
						{
							while (rs.HasMoreRecords())
							{
								WS_Utils.FilleaCode(ref matchedVendor.EAVEndorNumber, rs, "VendorID", "VendorNumber");
								rs.MoveNext();
							}
						}
						DG.DB.Connection.CloseResults(rs);
					}
					// Makes sure an ID exists, looking it up from the code if only the code is
					// known, because the procedure takes the integer ID.
					WS_Utils.ensureVendorID(ref matchedVendor.EAVEndorNumber);

					cmd.SetProcedure("WS_SHSetMappedVendor");
					cmd.AddInt("@eaVendorID", (int)matchedVendor.EAVEndorNumber.ID);
					cmd.AddString("@vcVendorName", matchedVendor.VCVendorName);
					// The default ship-via code is passed only when it is valid and non-empty.
					// Otherwise the parameter is left off the call entirely.
					if (string.IsNullOrEmpty(matchedVendor.optVCDefaultShipViaCode) == false && matchedVendor.optVCDefaultShipViaCode.Valid)
					{
						cmd.AddString("@vcDefaultShipViaCode", matchedVendor.optVCDefaultShipViaCode);
					}
					DG.DB.Connection.ExecuteCommand(cmd);
				}

				DG.DB.Connection.CommitTrans("WS_Vendor.SaveMappedVendor");
			}
			catch (System.Exception ex)
			{
				DG.DB.Connection.RollbackTrans("WS_Vendor.SaveMappedVendor");
				throw ex;
			}
		}

		/// <summary>
		/// Saves each mapping in turn inside an outer transaction. Each SaveMappedVendor call opens
		/// and commits its own named transaction within it. Any failure rolls back here and
		/// rethrows.
		/// </summary>
		public void SaveMatchedVendorList(VendorMappedListData matchedVendors)
		{
			try
			{
				DG.DB.Connection.BeginTrans("WS_Vendor.SaveMatchedVendorList");

				foreach (VendorMappedData v in matchedVendors.Details)
				{
					SaveMappedVendor(v);
				}

				DG.DB.Connection.CommitTrans("WS_Vendor.SaveMatchedVendorList");
			}
			catch (System.Exception ex)
			{
				DG.DB.Connection.RollbackTrans("WS_Vendor.SaveMatchedVendorList");
				throw ex;
			}
		}

		/// <summary>
		/// Returns the mapping for one PO-processor vendor name. With no match, a VendorMappedData
		/// with default fields is returned.
		/// </summary>
		public VendorMappedData GetMappedVendor(string vendorName)
		{
			try
			{
				VendorMappedData mapping = new VendorMappedData();

				SQLString sql = new SQLString();
				sql.Append("SELECT VendorID, VendorNumber, VendorName, POProcessorVendor, DefaultShipViaCode FROM [APVendors] v " +
						   "INNER JOIN SHExportModulePOProcessorVendorMap vm " +
						   "ON v.[VendorID] = vm.eautomateVendorID " +
						   "WHERE POProcessorVendor = [@vendorName] " +
						   "ORDER BY VendorNumber");
				sql.addString("@vendorName", vendorName);

				DG.DB.Results rs;
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
				{
					// The INNER JOIN returns only mapped vendors. If several EA vendors map to the
					// same name, each row overwrites the last, so the one sorted last by
					// VendorNumber is kept.
					while(rs.HasMoreRecords())
					{
						WS_Utils.FilleaCode(ref mapping.EAVEndorNumber, rs, "VendorID", "VendorNumber");
						mapping.EAVendorName = rs.NZFieldValueString("VendorName");
						mapping.EAVendorName.Valid = true;
						mapping.VCVendorName = rs.NZFieldValueString("POProcessorVendor");
						// An empty PO-processor name is marked not Valid so callers can tell it
						// apart from a real mapping.
						if ((string)mapping.VCVendorName == "")
						{
							mapping.VCVendorName.Valid = false;
						}
						// The default ship-via is set only when the column is not null. Otherwise
						// the field keeps its default.
						if (!rs.FieldValueIsNull("DefaultShipViaCode"))
						{
							mapping.optVCDefaultShipViaCode = rs.NZFieldValueString("DefaultShipViaCode");
						}
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
				return mapping;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception ("WS_Vendor.GetMappedVendor, " + ex.Message);
			}
		}

		/// <summary>
		/// Lists every EA vendor with its PO-processor mapping, if it has one. There is no
		/// try/catch, so errors propagate unwrapped.
		/// </summary>
		public VendorMappedListData GetMatchedVendors()
		{
			VendorMappedListData matchedVendors = new VendorMappedListData();

			SQLString sql = new SQLString();
			// The LEFT JOIN keeps vendors that have no mapping. A vendor mapped under several
			// names appears once for each mapping row.
			sql.Append("SELECT VendorID, VendorNumber, VendorName, POProcessorVendor, DefaultShipViaCode FROM [APVendors] v " +
					   "LEFT JOIN SHExportModulePOProcessorVendorMap vm " +
					   "ON v.[VendorID] = vm.eautomateVendorID " +
					   "ORDER BY VendorNumber");

			DG.DB.Results rs;
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
			{
				while(rs.HasMoreRecords())
				{
					VendorMappedData mapping = new VendorMappedData();
					WS_Utils.FilleaCode(ref mapping.EAVEndorNumber, rs, "VendorID", "VendorNumber");
					mapping.EAVendorName = rs.NZFieldValueString("VendorName");
					mapping.EAVendorName.Valid = true;
					mapping.VCVendorName = rs.NZFieldValueString("POProcessorVendor");
					// When the joined name reads as an empty string, VCVendorName is marked not
					// Valid, so callers can separate unmapped vendors from mapped ones.
					if ((string)mapping.VCVendorName == "")
					{
						mapping.VCVendorName.Valid = false;
					}
					if (!rs.FieldValueIsNull("DefaultShipViaCode"))
					{
						mapping.optVCDefaultShipViaCode = rs.NZFieldValueString("DefaultShipViaCode");
					}
					matchedVendors.AddDetail(mapping);
					rs.MoveNext();
				}
			}
			DG.DB.Connection.CloseResults(rs);
			return matchedVendors;
		}
		/// <summary>
		/// Returns true when an active attribute with the property's name exists and its
		/// LookUpCtrlType contains AP_VENDOR. The property's value is not checked, and a failed
		/// query returns false.
		/// </summary>
		public bool IsVendorByCustomProperty(CustomProperty customProperty)
		{
			bool success = false;

			SQLString sqlCustProp = new SQLString();
			sqlCustProp.Append("SELECT 1 FROM ShAttributes ");
			sqlCustProp.Append("WHERE IsActive=1 AND AttributeName=[@AttributeName] AND LookUpCtrlType like [@LookUpCtrlType]");
			sqlCustProp.addString("@AttributeName", customProperty.Name);
			sqlCustProp.addString("@LookUpCtrlType", "%AP_VENDOR%");

			DG.DB.Results rsCustProp;
			if(DG.DB.Connection.ExecuteSQLStringWithRs(sqlCustProp, out rsCustProp))
			{
				// HasMoreRecords is used as an existence test: any returned row means a match.
				success = rsCustProp.HasMoreRecords();
			}
			DG.DB.Connection.CloseResults(rsCustProp);
			return success;
		}
    }
	#endregion
}
