/*
 * Reads and writes service equipment records in SCEquipments for the web-service layer, turning
 * result rows into EquipmentData, ItemDataForSalesOrder and FMA list objects. Lookups by ID, by
 * serial number and by number pattern all end in fillEquipmentData, which then calls LoadMeters
 * and _LoadCustomProperties, so each filled row costs two further queries. Serial-number lookups
 * build their filter text in the caller and add the matching parameters through
 * addSerialNumberParameters, and the single-match lookup first counts matches and then fetches the
 * one ID. saveEquipment wraps its update and optional custom-property writes in a named
 * transaction and stamps LastUpdate, which the change-window list methods filter on.
 * ECIFMAUpdateDevice chains getEquipment, saveEquipment and WS_Meter to apply an FMA device
 * report.
 */
using System;
using System.Data.SqlTypes;

namespace WSObjects
{
	/// <summary>
	/// Has no fields. Each method opens and closes its own result sets through DG.DB.Connection and
	/// reports info or warnings through ReturnValues.Errors, so instances can be created per call,
	/// as ECIFMAUpdateDevice does with WS_Meter.
	/// </summary>
	public class WS_Equipment
	{
		public WS_Equipment()
		{
			
		}


		#region Private Methods
		/// <summary>
		/// Returns the shared SELECT and FROM with no WHERE clause. Callers append their own
		/// filter, which is why the text ends with a space. Aliases such as BillToNumber,
		/// LocationNumber, StatusCode and ParentEquipmentNumber are the exact names
		/// fillEquipmentData reads, so renaming one here means renaming it there too.
		/// </summary>
		private string getEquipmentSelectStatement()
		{
			// Every join is LEFT, so equipment missing a customer, model, contact or other lookup
			// row still comes back, with nulls in those columns. ARCustomers and CMContacts are
			// each joined three times under separate aliases to keep the customer, bill-to and
			// location numbers and the three contact numbers apart. The TypeID filter sits in the
			// status join's ON clause, so a non-matching status nulls StatusCode rather than
			// dropping the row. MakeID comes from ICMakes through the model, not from
			// SCEquipments.
			return "SELECT e.EquipmentID, e.EquipmentNumber, e.ItemID, it.Item, e.SerialNumber, " +
				"e.CustomerID, c.CustomerNumber, e.BillToID, cb.CustomerNumber [BillToNumber], e.BillCodeID, bc.BillCode, sla.ResponseTime, e.LocationID, cl.CustomerNumber [LocationNumber], " +
				"e.Address, e.City, e.State, e.Zip, e.Country, e.Location, e.OfficeOpen, e.OfficeClose, e.InstallDate, e.Contact, e.ContactPhone, " +
				"e.ContactFax, e.DecisionMaker, e.DecisionMakerPhone, e.DecisionMakerFax, e.TerritoryID, tr.Territory, " +
				"e.TechnicianID, a.AgentNumber, e.WarrantyDate, e.WarrantyMeter, e.PMMeterDue, e.PMDateDue, e.PMUseMeter, e.PMUseDate, " +
				"e.Remarks, e.Active, e.StatusID, et.EntryName [StatusCode], e.ConditionID, cc.ConditionName, e.ParentID, ep.EquipmentNumber [ParentEquipmentNumber], " +
				"e.Hosting, e.Attached, e.ModelID, m.Model, m.Description [ModelDescription], ma.MakeID, ma.Make, ma.Description [MakeDescription], e.IsMetered," +
				" e.RequireMeteronServiceCalls, e.PriorityID, p.Priority, e.PriorityWeight, e.EquipmentContactID, cmce.ContactNumber [EquipmentContactNumber], e.DecisionContactID, cmcd.ContactNumber [DecisionContactNumber], " +
				"e.EinfoEnabled, e.AllowAutoMeterRequests, e.ShipToContactID, cmcs.ContactNumber [ShipToContactNumber], e.MACAddress, e.IPAddress " +

				"FROM SCEquipments e " +
				"LEFT JOIN SHEntryTypes et ON e.StatusID = et.shEntryTypeID " +
				"AND TypeID = 3 " +
				"LEFT JOIN ICItems it ON e.ItemID = it.ItemID " +
				"LEFT JOIN ARCustomers c ON e.CustomerID = c.CustomerID " +
				"LEFT JOIN ARCustomers cb ON e.BillToID = cb.CustomerID " +
				"LEFT JOIN ARCustomers cl ON e.LocationID = cl.CustomerID " +
				"LEFT JOIN SCBillCodes bc ON e.BillCodeID = bc.BillCodeID " +
				"LEFT JOIN SCEquipmentConditions cc ON e.ConditionID = cc.SCEquipmentConditionID " +
				"LEFT JOIN SCEquipments ep ON e.ParentID = ep.EquipmentID " +
				"LEFT JOIN ICModels m ON e.ModelID = m.ModelID " +
				"LEFT JOIN ICMakes ma on m.MakeID = ma.MakeID " +
				"LEFT JOIN CMContacts cmce ON e.EquipmentContactID = cmce.ContactID " +
				"LEFT JOIN CMContacts cmcd ON e.DecisionContactID = cmcd.ContactID " +
				"LEFT JOIN CMContacts cmcs ON e.ShipToContactID = cmcs.ContactID " +
				"LEFT JOIN SHAgents a ON e.TechnicianID = a.AgentID " +
				"LEFT JOIN SCTerritories tr ON e.TerritoryID = tr.TerritoryID " +
				"LEFT JOIN SCPriorities p ON e.PriorityID = p.PriorityID " +
				"LEFT JOIN SCSLACodes sla ON sla.SLACodeID = e.SLACodeID ";
		}

		/// <summary>
		/// Full read: custom properties are loaded without the NOLOCK hints.
		/// </summary>
		private EquipmentData fillEquipmentData(DG.DB.Results rs){
			return fillEquipmentData(rs, false);
		}
		/// <summary>
		/// Maps the row rs currently points at into a new EquipmentData. It does not advance rs, so
		/// callers that loop call MoveNext themselves. Meters and custom properties are loaded last
		/// because both queries filter on data.EquipmentNumber.ID. fastRead changes only the
		/// custom-property query.
		/// </summary>
		private EquipmentData fillEquipmentData(DG.DB.Results rs, bool fastRead)
		{
			EquipmentData data = new EquipmentData();
			// Must stay ahead of LoadMeters and _LoadCustomProperties, which read the ID this
			// fills in.
			WS_Utils.FilleaCode(ref data.EquipmentNumber, rs, "EquipmentID", "EquipmentNumber");
			data.Active = (WSTypes.Bool_ex)rs.FieldValueBool("Active");
			data.Address = (WSTypes.String_ex)rs.FieldValueString("Address");
			data.AllowAutoMeterRequests = (WSTypes.Bool_ex)rs.FieldValueBool("AllowAutoMeterRequests");
			data.Attached = (WSTypes.Bool_ex)rs.FieldValueBool("Attached");
			WS_Utils.FilleaCode(ref data.BillCode, rs, "BillCodeID", "BillCode");
			WS_Utils.FilleaCode(ref data.BillToNumber, rs, "BillToID", "BillToNumber");
			data.City = (WSTypes.String_ex)rs.FieldValueString("City");
			WS_Utils.FilleaCode(ref data.ConditionCode, rs, "ConditionID", "ConditionName");
			data.Contact = (WSTypes.String_ex)rs.FieldValueString("Contact");
			data.ContactFax = (WSTypes.String_ex)rs.FieldValueString("ContactFax");
			data.ContactPhone = (WSTypes.String_ex)rs.FieldValueString("ContactPhone");
			data.Country = (WSTypes.String_ex)rs.FieldValueString("Country");
			WS_Utils.FilleaCode(ref data.CustomerNumber, rs, "CustomerID", "CustomerNumber");
			WS_Utils.FilleaCode(ref data.DecisionContactNumber, rs, "DecisionContactID", "DecisionContactNumber");
			WS_Utils.FilleaCode(ref data.ShipToContact, rs, "ShipToContactID", "ShipToContactNumber");
			
			data.DecisionMaker = (WSTypes.String_ex)rs.FieldValueString("DecisionMaker");
			data.DecisionMakerFax = (WSTypes.String_ex)rs.FieldValueString("DecisionMakerFax");
			data.DecisionMakerPhone = (WSTypes.String_ex)rs.FieldValueString("DecisionMakerPhone");
			WS_Utils.FilleaCode(ref data.EquipmentContactNumber, rs, "EquipmentContactID",
				"EquipmentContactNumber");
			data.Hosting = (WSTypes.Bool_ex)rs.FieldValueBool("Hosting");
			data.InstallDate = (WSTypes.DateTime_ex)rs.NZFieldValueDateTime("InstallDate");
			data.IsMetered = (WSTypes.Bool_ex)rs.FieldValueBool("IsMetered");
			WS_Utils.FilleaCode(ref data.ItemNumber, rs, "ItemID", "Item");
			data.Location = (WSTypes.String_ex)rs.NZFieldValueString("Location");
			WS_Utils.FilleaCode(ref data.LocationNumber, rs, "LocationID", "LocationNumber");
			// Make columns come from the join through the model, so equipment with no model row
			// gets no make here.
			WS_Utils.FilleaCode(ref data.MakeNumber, rs, "MakeID", "Make");
			data.MakeDescription = (WSTypes.String_ex)rs.FieldValueString("MakeDescription");
			WS_Utils.FilleaCode(ref data.ModelNumber, rs, "ModelID", "Model");
			data.OfficeClose = (WSTypes.DateTime_ex)rs.NZFieldValueDateTime("OfficeClose");
			data.OfficeOpen = (WSTypes.DateTime_ex)rs.NZFieldValueDateTime("OfficeOpen");
			WS_Utils.FilleaCode(ref data.ParentNumber, rs, "ParentID",
				"ParentEquipmentNumber");
			data.PMDateDue = (WSTypes.DateTime_ex)rs.NZFieldValueDateTime("PMDateDue");
			data.PMMeterDue = (WSTypes.Int_ex)rs.NZFieldValueInt("PMMeterDue");
			data.PMUseDate = (WSTypes.Bool_ex)rs.FieldValueBool("PMUseDate");
			data.PMUseMeter = (WSTypes.Bool_ex)rs.FieldValueBool("PMUseMeter");
			WS_Utils.FilleaCode(ref data.PriorityCode, rs, "PriorityID",
				"Priority");
			
			data.PriorityWeight = (WSTypes.Double_ex)rs.FieldValueDouble("PriorityWeight");
			data.Remarks = (WSTypes.String_ex)rs.FieldValueString("Remarks");
			data.RequireMeteronServiceCalls =
				(WSTypes.Bool_ex)rs.FieldValueBool("RequireMeteronServiceCalls");
			// ResponseTime is read from the SLA code join, not from a column of the equipment row.
			data.ResponseTime = (WSTypes.Int_ex)rs.NZFieldValueInt("ResponseTime");
			data.SerialNumber = (WSTypes.String_ex)rs.FieldValueString("SerialNumber");
			data.State = (WSTypes.String_ex)rs.FieldValueString("State");
			WS_Utils.FilleaCode(ref data.StatusCode, rs, "StatusID", "StatusCode");
			// The technician's number comes from the SHAgents join's AgentNumber column, paired
			// with TechnicianID.
			WS_Utils.FilleaCode(ref data.TechnicianNumber, rs, "TechnicianID", "AgentNumber");
			WS_Utils.FilleaCode(ref data.TerritoryCode, rs, "TerritoryID", "Territory");
			data.WarrantyDate = (WSTypes.DateTime_ex)rs.NZFieldValueDateTime("WarrantyDate");
			data.WarrantyMeter = (WSTypes.Int_ex)rs.NZFieldValueInt("WarrantyMeter");
			data.Zip = (WSTypes.String_ex)rs.FieldValueString("Zip");
			data.EinfoEnabled = (WSTypes.Bool_ex)rs.FieldValueBool("EinfoEnabled");
			
			data.MACAddress = (WSTypes.String_ex)rs.FieldValueString("MACAddress");
			data.IPAddress = (WSTypes.String_ex)rs.FieldValueString("IPAddress");

			
			
			// Each of these two calls runs its own query per equipment. Filling N rows therefore
			// costs 2N extra round trips, made while the caller's result set is still open.
			LoadMeters(ref data);
			_LoadCustomProperties(data, fastRead);
			return data;
		}

		private void addSerialNumberParameters(DG.DB.SQLString sql, string serialNumber, string make, string model)
		{
			sql.addString("@SerialNumber", serialNumber);
			if (make != null)
			{
				sql.addString("@Make", make);
			}
			if (model != null)
			{
				sql.addString("@Model", model);
			}
		}

		/// <summary>
		/// Runs statement with the serial-number parameters and returns the int in fieldName from
		/// the row the results point at. It returns 0 when execution reports no result.
		/// getEquipmentFromSerialNumber calls it twice with the same filter, once for the count and
		/// once for the ID.
		/// </summary>
		private int getSerialNumberQueryValue(string statement, string fieldName, string serialNumber, string make, string model)
		{
			int value = 0;
			DG.DB.SQLString sql = new DG.DB.SQLString();
			sql.Append(statement);
			addSerialNumberParameters(sql, serialNumber, make, model);
			DG.DB.Results rs;
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
			{
				value = rs.FieldValueInt(fieldName);
			}
			// Runs whether or not the execute succeeded. rs is an out argument, so it is always
			// assigned by the time it gets here.
			DG.DB.Connection.CloseResults(rs);
			return value;
		}
		#endregion


		/// <summary>
		/// Full read: custom properties are loaded without the NOLOCK hints.
		/// </summary>
		public EquipmentData getEquipment(WSTypes.eaCodeType EquipmentNumber)
		{
			return getEquipment(EquipmentNumber, false);
		}
		/// <summary>
		/// Resolves the code to an ID, then runs the shared select filtered to that ID. When
		/// execution reports no result it returns the blank EquipmentData built before the query
		/// rather than null. Any failure is rethrown as a new Exception whose message is the method
		/// name followed by the original message text.
		/// </summary>
		public EquipmentData getEquipment(WSTypes.eaCodeType EquipmentNumber, bool fastRead)
		{
			try
			{
				// Must set EquipmentNumber.ID before the cast on the next line reads it.
				WS_Utils.ensureEquipmentID(ref EquipmentNumber);
				int equipmentID = (int)EquipmentNumber.ID;
				DG.DB.SQLString sql = new DG.DB.SQLString();
				sql.Append(getEquipmentSelectStatement());
				// Placeholders are written in brackets in the SQL text and registered without
				// brackets by addInt or addString, a convention used throughout this class.
				sql.Append(" WHERE e.EquipmentID = [@EquipmentID]");
				sql.addInt("@EquipmentID", equipmentID);
				EquipmentData ed = new EquipmentData();
				DG.DB.Results rsEquipment;
				// When execution reports no result, ed stays the blank record created above.
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rsEquipment))
				{
					ed = fillEquipmentData(rsEquipment, fastRead);
				}
				DG.DB.Connection.CloseResults(rsEquipment);
				return ed;
		
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Equipment.getEquipment, " + ex.Message);
			}

		}

		/// <summary>
		/// Loads the full equipment record only to get its customer and equipment IDs, then runs
		/// the Web_SORelatedItemsForItem procedure with them. Returns null when the procedure
		/// reports no result; otherwise it returns an array with one entry per row, in row order.
		/// _strERR is never reassigned, so wrapped error messages begin with "::".
		/// </summary>
		public ItemDataForSalesOrder[] getRelatedItemsForEquipment(WSTypes.eaCodeType EquipmentCode)
		{
			string _strERR = "";
			try
			{
				ItemDataForSalesOrder[] relatedItems = null;
				EquipmentData eq = null;

				eq = getEquipment(EquipmentCode);
				if (eq != null)
				{
					DG.DB.Command _cmd = new DG.DB.Command();
					DG.DB.Results _rs = null;
					_cmd.SetProcedure("Web_SORelatedItemsForItem ");

					_cmd.AddInt("@CustomerID", eq.CustomerNumber.ID.Value);
					_cmd.AddInt("@EquipmentID", eq.EquipmentNumber.ID.Value);


					if (DG.DB.Connection.ExecuteCommandWithRs(_cmd, out _rs))
					{
						// The array is sized from RecordCount before the loop, and _i advances in
						// step with MoveNext, so the row count and the number of rows walked must
						// agree.
						relatedItems = new ItemDataForSalesOrder[_rs.RecordCount()];
						int _i = 0;
						while (_rs.HasMoreRecords())
						{
							ItemDataForSalesOrder newItemDetails = new ItemDataForSalesOrder();

							WS_Utils.FilleaCode(ref newItemDetails.Item, _rs, "ItemID", "Item");
							newItemDetails.Description = (WSTypes.String_ex)(string)_rs.FieldValue("ItemDescription");
							newItemDetails.CategoryDescription = (WSTypes.String_ex)(string)_rs.FieldValue("CatDescription");
							newItemDetails.UnitOfMeasure = (WSTypes.String_ex)(string)_rs.FieldValue("UOM");
							newItemDetails.ContractID = (WSTypes.Int_ex)(int)_rs.NZFieldValue("ContractID");
							{
								// Price goes through Convert.ToString rather than a cast, so a
								// numeric column arrives as its current-culture text form. A null
								// or DBNull value becomes an empty string.
								object price = _rs.FieldValue("Price");
								newItemDetails.Price = (WSTypes.String_ex)Convert.ToString(price);
							}
							relatedItems[_i] = newItemDetails;
							_i++;
							_rs.MoveNext();

						}
					}
					DG.DB.Connection.CloseResults(_rs);
					return relatedItems;
				}
				return null;
			}
			catch (Exception ex)
			{
				throw new Exception(_strERR + "::" + "WS_Equipment.getRelatedItemsForEquipment, " +
					ex.Message);
			}
		}

		/// <summary>
		/// Returns exactly one equipment record matched by serial number, optionally narrowed by
		/// make and model, each used only when it is non-null, Valid and non-empty. It counts the
		/// matches first. One match fetches that ID with the same filter and loads the full record
		/// through getEquipment. Zero or several matches throw, and every exception is rewrapped
		/// with the method name as a prefix.
		/// </summary>
		public EquipmentData getEquipmentFromSerialNumber(WSTypes.String_ex SerialNumber,
			WSTypes.String_ex Make, WSTypes.String_ex Model
			)
		{
			try
			{
				WSTypes.eaCodeType EquipmentID = new WSTypes.eaCodeType();
				string SQLEquipmentCount = "select Count(EquipmentID) [EquipmentCount] ";
				string makeValue = null;
				string modelValue = null;
				// The joins are INNER and reach the model through the item's ICItems.ModelID,
				// unlike the shared select, which uses the equipment's own ModelID. Equipment
				// whose item has no model or make row therefore never matches, even when no make
				// or model filter is given.
				string fromWhereStatements = " from SCEquipments " +
					" inner join ICItems on ICItems.ItemID = SCEquipments.ItemID " +
					" inner join ICModels on ICItems.ModelID = ICModels.ModelID " +
					" inner join ICMakes on ICModels.MakeID = ICMakes.MakeID " +
					" where SCEquipments.SerialNumber = [@SerialNumber] ";
				// Case is ignored on both sides: lower() is applied to the column and the value is
				// lower-cased here, so a given make of "Abc" matches a stored "ABC".
				if (((string)Make != null) && Make.Valid && (Make.Value.Length > 0))
				{
					fromWhereStatements += " and lower(ICMakes.Make) = [@Make] ";
					makeValue = Make.Value.ToLower();
				}

				if (((string)Model != null) && Model.Valid && (Model.Value.Length > 0))
				{
					fromWhereStatements += " and lower(ICModels.Model) = [@Model] ";
					modelValue = Model.Value.ToLower();
				}
				// fromWhereStatements and the parameter values are reused for the ID query, so the
				// ID fetched below comes from the same filter that produced the count.
				int count = getSerialNumberQueryValue(SQLEquipmentCount + fromWhereStatements, "EquipmentCount",
					SerialNumber.Value, makeValue, modelValue);

				if (count == 1)
				{
					string SQLEquipmentID = "select EquipmentID ";
					EquipmentID.ID = (WSTypes.Int_ex)getSerialNumberQueryValue(SQLEquipmentID + fromWhereStatements, "EquipmentID",
						SerialNumber.Value, makeValue, modelValue);
					EquipmentID.ID.Valid = true;
					
					return getEquipment(EquipmentID);
				}
				else if (count == 0){
					// Caught by the catch below, which puts the
					// "WS_Equipment.getEquipmentFromSerialNumber, " prefix in front of this
					// message.
					throw new  Exception("Error in getEquipmentFromSerialNumber(): No equipment record found with Serial Number: " + SerialNumber.Value);
				}
				else
				{
					throw new Exception("Error in getEquipmentFromSerialNumber(): The supplied parameters match more then one Equipment record.");

				}
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Equipment.getEquipmentFromSerialNumber, " +
					ex.Message);
			}

		}



		/// <summary>
		/// Resolves each serial number in list order with getEquipmentFromSerialNumber. Nothing
		/// here catches errors, so the first entry with zero or several matches throws out of the
		/// loop and no partial list is returned.
		/// </summary>
		public EquipmentListAllData getEquipmentsFromSerialNumbers(SerialNumberListData SerialNumbers)
		{
			EquipmentListAllData allEquipment = new EquipmentListAllData();
			foreach (SerialNumberListDetail item in SerialNumbers.Details)
			{
				allEquipment.addDetail(getEquipmentFromSerialNumber(item.SerialNumber, item.optMake, item.optModel));
			}
			return allEquipment;

		}


		/// <summary>
		/// Unlike getEquipmentFromSerialNumber, this returns every match (none, one or many) and
		/// uses the same make/model filter rules. Each match is loaded in full through
		/// getEquipment. Returns null when execution reports no result; otherwise it returns a list
		/// with one entry per row.
		/// </summary>
		public EquipmentListAllData getEquipmentsFromSerialNumber(WSTypes.String_ex SerialNumber, WSTypes.String_ex Make
			, WSTypes.String_ex Model)
		{
			// Declared outside the try so the finally block can close it on every path, including
			// when getEquipment throws partway through the loop.
			DG.DB.Results rsEquipment = null;
			try
			{
				EquipmentListAllData equipmentDetails = null;
				WSTypes.eaCodeType equipmentID = new WSTypes.eaCodeType();
				string makeValue = null;
				string modelValue = null;
				string sqlSelectStatement = "select EquipmentID, EquipmentNumber" +
					" from SCEquipments " +
					" inner join ICItems on ICItems.ItemID = SCEquipments.ItemID " +
					" inner join ICModels on ICItems.ModelID = ICModels.ModelID " +
					" inner join ICMakes on ICModels.MakeID = ICMakes.MakeID " +
					" where SCEquipments.SerialNumber = [@SerialNumber] ";
					

				if (((string)Make != null) && Make.Valid && (Make.Value.Length > 0)) {
					sqlSelectStatement += " and lower(ICMakes.Make) = [@Make] ";
					makeValue = Make.Value.ToLower();
				}
			
				if (((string)Model != null) && Model.Valid && (Model.Value.Length > 0))
				{
					sqlSelectStatement += " and lower(ICModels.Model) = [@Model] ";
					modelValue = Model.Value.ToLower();
				}


				DG.DB.SQLString sql = new DG.DB.SQLString();
				sql.Append(sqlSelectStatement);
				addSerialNumberParameters(sql, SerialNumber.Value, makeValue, modelValue);
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rsEquipment))
				{
					equipmentDetails = new EquipmentListAllData();
					while (rsEquipment.HasMoreRecords())
					{
						// equipmentID is one object reused and refilled for each row. getEquipment
						// runs while rsEquipment is still open, so each row opens three more
						// result sets: the record, its meters and its properties.
						WS_Utils.FilleaCode(ref equipmentID, rsEquipment, "EquipmentID", 
							"EquipmentNumber");
						equipmentDetails.addDetail(getEquipment(equipmentID));
						rsEquipment.MoveNext();
					}
				}
				return equipmentDetails;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Equipment.getEquipmentsFromSerialNumber, " +
					ex.Message);
			}
			finally
			{
				DG.DB.Connection.CloseResults(rsEquipment);
			}
		}

		/// <summary>
		/// Appends one EquipmentMeterDetail per meter to eq.Meters. It adds to that collection
		/// without creating it, so eq.Meters must already exist, and it filters on
		/// eq.EquipmentNumber.ID, which must already be filled. The finally block closes the result
		/// set even when reading a row throws.
		/// </summary>
		private void LoadMeters(ref EquipmentData eq)
		{
			DG.DB.Results rsMeters = null;
			try
			{
				DG.DB.SQLString sql = new DG.DB.SQLString();
				// Virtual is computed in SQL: a null or empty MeterFormula gives 0, anything else
				// gives 1. The latest reading's Display and its group's ReadingDate come through
				// LEFT JOINs, so meters never read still appear, with null reading columns. The
				// INNER JOIN on MTMeterTypes leaves out meters whose type row is missing.
				sql.Append("SELECT " +
					"m.MeterID, " +
					"m.Description [Meter], " +
					"m.MeterTypeID, " +
					"mt.MeterType, " +
					"m.MeterDigits, " +
					"m.Active, " +
					"m.AvgMonthlyVolume3Mo, " +
					"m.MfgSuggestedMonthlyVolume, " +
					"m.TargetMonthlyVolume, " +
					"m.IncludeInMeterRequests, " +
					"CONVERT(BIT,(CASE WHEN MeterFormula IS NULL OR LEN(MeterFormula) <=0 THEN 0 ELSE 1 END )) [Virtual], " +
					"m.RequireReading, " +
					"mr.Display, " +
					"mg.ReadingDate, " +
					"m.InterfaceName  " +
					"FROM MTMeters m  " +
					"INNER JOIN MTMeterTypes mt ON m.MeterTypeID = mt.MeterTypeID  " +
					"LEFT JOIN MTMeterReadings mr ON m.MostRecentMeterReadingID = mr.MeterReadingID  " +
					"LEFT JOIN MTMeterReadingGroups mg ON mr.MeterReadingGroupID = mg.MeterReadingGroupID  " +
					"WHERE m.EquipmentID = [@EquipmentID]");
				sql.addInt("@EquipmentID", (int)eq.EquipmentNumber.ID);
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rsMeters))
				{
					while (rsMeters.HasMoreRecords())
					{
						EquipmentMeterDetail det = new EquipmentMeterDetail();
						det.MeterID = (WSTypes.Int_ex)rsMeters.FieldValueInt("MeterID");
						det.MeterDescription = (WSTypes.String_ex)rsMeters.FieldValueString("Meter");
						WS_Utils.FilleaCode(ref det.MeterType, rsMeters, "MeterTypeID", "MeterType");
						det.MeterDigits = (WSTypes.Int_ex)rsMeters.FieldValueInt("MeterDigits");
						det.Active = (WSTypes.Bool_ex)rsMeters.FieldValueBool("Active");
						det.AvgMonthlyVolume3Mo = (WSTypes.Double_ex)rsMeters.FieldValueDouble("AvgMonthlyVolume3Mo");
						det.IncludeInMeterRequests = (WSTypes.Bool_ex)rsMeters.FieldValueBool("IncludeInMeterRequests");
						det.MfgSuggestedMonthlyVolume = (WSTypes.Double_ex)rsMeters.FieldValueDouble("MfgSuggestedMonthlyVolume");
						det.TargetMonthlyVolume = (WSTypes.Double_ex)rsMeters.FieldValueDouble("TargetMonthlyVolume");
						det.Virtual = (WSTypes.Bool_ex)rsMeters.FieldValueBool("Virtual");
						det.MostRecentReadingDate = (WSTypes.DateTime_ex)rsMeters.NZFieldValueDateTime("ReadingDate");
						det.MostRecentReading = (WSTypes.Double_ex)rsMeters.NZFieldValueDouble("Display");
						det.RequireReading = (WSTypes.Bool_ex)rsMeters.FieldValueBool("RequireReading");
						eq.Meters.addDetail(det);
						rsMeters.MoveNext();
					}
				}
				return;

			}
			catch (Exception ex)
			{
				throw new Exception("WS_Equipment.LoadMeters, " +
					ex.Message);
			}
			finally
			{
				DG.DB.Connection.CloseResults(rsMeters);
			}
		}

		/// <summary>
		/// Inserts a new SCEquipments row. Number, item, serial, customer, bill-to, model, MAC and
		/// IP come from eq, read through .Value, so those must be populated. Every other listed
		/// column gets a fixed value: empty strings, 1 for territory, technician and branch, PM
		/// flags and Locks false, and Active true. auth.User is stored as both creator and updater.
		/// </summary>
		public WSTypes.eaCodeType AddEquipment(EquipmentData eq, AuthInfo auth)
		{
			DG.DB.SQLStatement stmt = new DG.DB.SQLStatement("SCEquipments");

			stmt.addString("EquipmentNumber", eq.EquipmentNumber.Code.Value, 32);
			stmt.addInt("ItemId", eq.ItemNumber.ID.Value);
			stmt.addString("SerialNumber", eq.SerialNumber.Value, 30);
			stmt.addInt("CustomerId", eq.CustomerNumber.ID.Value);
			stmt.addInt("BillToId", eq.BillToNumber.ID.Value);
			stmt.addInt("ModelId", eq.ModelNumber.ID.Value);
			stmt.addString("Address", string.Empty, 64);
			stmt.addString("City", string.Empty, 32);
			stmt.addString("State", string.Empty, 16);
			stmt.addString("Zip", string.Empty, 16);
			stmt.addString("Country", string.Empty, 16);
			stmt.addString("Contact", string.Empty, 50);
			stmt.addString("ContactPhone", string.Empty, 50);
			stmt.addString("ContactFax", string.Empty, 50);
			stmt.addString("DecisionMaker", string.Empty, 50);
			stmt.addString("DecisionMakerPhone", string.Empty, 50);
			stmt.addString("DecisionMakerFax", string.Empty, 50);
			stmt.addInt("TerritoryId", 1);
			stmt.addInt("TechnicianId", 1);
			stmt.addString("Remarks", string.Empty, 64);
			stmt.addBool("PMUseMeter", false);
			stmt.addBool("PMUseDate", false);
			stmt.addBool("Locks", false);
			stmt.addString("MACAddress", eq.MACAddress.Value, 32);
			stmt.addString("IPAddress", eq.IPAddress.Value, 32);
			stmt.addInt("BranchID", 1);
			stmt.addBool("Active", true);
			stmt.addString("UpdatorID", auth.User, 8);
			stmt.addString("CreatorID", auth.User, 8);
			// With true as the last argument, the value this call returns is taken as the new
			// EquipmentID. Only ID is set on the returned eaCodeType, not Code.
			int equipmentID = DG.DB.Connection.ExecuteStatement(stmt, DG.DB.SQLStatement.StatementType.Insert, true);
			return new WSTypes.eaCodeType()
			{
				ID = new WSTypes.Int_ex()
				{
					Valid = true,
					Value = equipmentID
				}
			};

		}
		/// <summary>
		/// Saves without custom properties, so the empty user name is never used.
		/// </summary>
		public void saveEquipment(EquipmentData eq)
		{
			saveEquipment(eq, false, "");
			return;
		}
		/// <summary>
		/// Updates, inside the "saveEquipment" transaction, only the fields whose Valid flag is
		/// set: EquipmentNumber code, Active, MACAddress and IPAddress. Each written field adds an
		/// info entry. Any exception rolls the transaction back and is rethrown. A failure inside
		/// SaveCustomProperties is caught on its own and recorded as a warning, and the equipment
		/// update is still committed.
		/// </summary>
		public void saveEquipment(EquipmentData eq, bool saveCustomProperties, string userName)
		{
			try
			{
				DG.DB.Connection.BeginTrans("saveEquipment");
				WS_Utils.ensureEquipmentID(ref eq.EquipmentNumber);
				// Only EquipmentNumber.Valid or Active.Valid decide whether the UPDATE runs.
				// MACAddress and IPAddress are written only when this branch is taken.
				bool isUpdateNeeded = ((eq.EquipmentNumber.Valid)||(eq.Active.Valid));
				if (isUpdateNeeded) {
					DG.DB.SQLStatement stmt = new DG.DB.SQLStatement("SCEquipments");
					// Tests Code.Valid rather than EquipmentNumber.Valid, so a record identified
					// only by its ID keeps its existing number.
					if (eq.EquipmentNumber.Code.Valid) {
						stmt.addString("EquipmentNumber",
										(string)eq.EquipmentNumber.Code);
						ReturnValues.Errors.AddInfo("EquipmentNumber.Code was updated.");
					}

					if (eq.Active.Valid)
					{
						stmt.addBool("Active", (bool)eq.Active);
						ReturnValues.Errors.AddInfo("Active was updated.");
					}

					if (eq.MACAddress.Valid)
					{
						stmt.addString("MACAddress", eq.MACAddress.Value);
						ReturnValues.Errors.AddInfo("MACAddress was updated.");
					}

					if (eq.IPAddress.Valid)
					{
						stmt.addString("IPAddress", eq.IPAddress.Value);
						ReturnValues.Errors.AddInfo("IPAddress was updated.");
					}
					// Set on every update with the database clock. getList, getListForCustomer and
					// getFMAEquipmentUpdateList select by LastUpdate, so any save here makes the
					// record show up in their next change window.
					stmt.addPreparedString("LastUpdate", "GetDate()");
					stmt.Where.Append("EquipmentID=[@EquipmentID]");
					stmt.Where.addInt("@EquipmentID", eq.EquipmentNumber.ID.Value);
					DG.DB.Connection.ExecuteStatement(stmt, DG.DB.SQLStatement.StatementType.Update);
					try
					{
						if (saveCustomProperties)
						{
							SaveCustomProperties(eq, userName);
						}
					}
					catch (Exception)
					{
						ReturnValues.Errors.AddWarning("Custom Properties not saved.");
					}
				}
				else {
					ReturnValues.Errors.AddWarning("saveEquipment was called, but neither of the " +
						"two fields that can be updated were supplied. (EquipmentNumber, Active)");

				}

				// Reached even when custom properties failed, since that failure is caught above.
				// The equipment update is then committed without them.
				DG.DB.Connection.CommitTrans("saveEquipment");
				
			}
			catch (Exception ex)
			{
				// Rolls back the named transaction for any failure in ensureEquipmentID or the
				// update, then rethrows the same exception object.
				DG.DB.Connection.RollbackTrans("saveEquipment");
				throw ex;

			}
		}

		/// <summary>
		/// Writes each custom property to SCEquipmentCustomProperties as an update or an insert. A
		/// property without a positive ID is resolved first: ensureShAttribute turns its Name into
		/// an attribute ID, and CustomPropertyExistsForEquipment looks for an existing row. This
		/// way properties read by _LoadCustomProperties, which sets no ID, update their row instead
		/// of duplicating it. The ID found is written back into the caller's property. Value is
		/// trimmed, so a null Value throws at Trim.
		/// </summary>
		private void SaveCustomProperties(EquipmentData equipment, string userName)
		{
			if (equipment.CustomProperties == null || equipment.CustomProperties.Length == 0) {
				return;
			}
			foreach (CustomProperty cp in equipment.CustomProperties) {
				DG.DB.SQLStatement stmt = new DG.DB.SQLStatement("SCEquipmentCustomProperties");
				stmt.addString("TextVal", cp.Value.Trim());
				WSTypes.eaCodeType attribute = new WSTypes.eaCodeType();
				attribute.Code = new WSTypes.String_ex();
				attribute.Code.Valid = true;
				attribute.Code.Value = cp.Name;
				// Example: a property with ID 0 whose attribute already has a row for this
				// equipment gets that row's key here and takes the update branch. With no such
				// row, cp.ID stays 0 and it is inserted with the attribute and equipment IDs.
				if (cp.ID <= 0) {
					WS_Utils.ensureShAttribute(ref attribute);
					cp.ID = CustomPropertyExistsForEquipment(equipment.EquipmentNumber.ID.Value, attribute.ID.Value);
				}
				// The update sets only TextVal. The attribute, equipment and creator columns are
				// written only on insert.
				if (cp.ID > 0)
				{//update
					//set the where clause:
					stmt.Where.Append("EquipmentCustomPropertyId=[@EquipmentCustomPropertyId]");
					stmt.Where.addInt("@EquipmentCustomPropertyId", cp.ID);
					//execute statement.
					DG.DB.Connection.ExecuteStatement(stmt, DG.DB.SQLStatement.StatementType.Update);
				}
				else
				{//insert
					stmt.addInt("SHAttributeId", attribute.ID.Value);
					stmt.addInt("EquipmentId", equipment.EquipmentNumber.ID.Value);
					stmt.addString("CreatorId", userName);
					//execute statement.
					DG.DB.Connection.ExecuteStatement(stmt, DG.DB.SQLStatement.StatementType.Insert);
				}
			}
		}

		/// <summary>
		/// Returns the EquipmentCustomPropertyID for this equipment and attribute pair. It returns
		/// 0 when there is no such row or execution reports no result, and that 0 is what sends
		/// SaveCustomProperties down its insert branch.
		/// </summary>
		private int CustomPropertyExistsForEquipment(int equipID, int attributeID)
		{
			int returnVal = 0;
			DG.DB.SQLString sql = new DG.DB.SQLString();
			sql.Append("SELECT EquipmentCustomPropertyID " +
				"FROM SCEquipmentCustomProperties " +
				"WHERE EquipmentID = [@EquipmentID] and " +
				"SHAttributeId = [@AttributeID]");
			sql.addInt("@EquipmentID", equipID);
			sql.addInt("@AttributeID", attributeID);
			DG.DB.Results rs;
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs)) {
				if (rs.FieldValueInt("EquipmentCustomPropertyID") > 0)
				{
					returnVal = rs.FieldValueInt("EquipmentCustomPropertyId");
				}
			}
			DG.DB.Connection.CloseResults(rs);
			return returnVal;
		}

		/// <summary>
		/// Fills only the code pair and the Active flag, which is exactly what the two list queries
		/// select.
		/// </summary>
		private void PopulateListDetail(ref EquipmentListDetail dt, DG.DB.Results rs)
		{
			WS_Utils.FilleaCode(ref dt.EquipmentNumber, rs, "EquipmentID",
				"EquipmentNumber");
			dt.Active = (WSTypes.Bool_ex)rs.FieldValueBool("Active");


		}

		/// <summary>
		/// Returns this customer's equipment whose LastUpdate falls between the time decoded from
		/// lastTimeStamp and now, plus a stamp for now. Passing that stamp back on the next call
		/// returns only records changed since. BETWEEN includes both ends, so a record stamped
		/// exactly at the boundary can appear in two consecutive calls.
		/// </summary>
		public EquipmentListData getListForCustomer(WSTypes.eaCodeType CustomerNumber, string lastTimeStamp)
		{
			try
			{
				// The ID is looked up only when a code is given without an ID. Otherwise the
				// supplied ID is used as is.
				if (CustomerNumber.Valid && (!CustomerNumber.ID.Valid))
				{
					WS_Utils.ensureCustomerID(ref CustomerNumber);
				}
				int customerID = (int)CustomerNumber.ID;
				EquipmentListData eq = new EquipmentListData();
				// This is the web server's clock, while saveEquipment stamps LastUpdate with the
				// database's GetDate(), so the window compares times from two clocks.
				DateTime nowTime = DateTime.Now;
				DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
				DG.DB.SQLString sql = new DG.DB.SQLString();
				sql.Append("SELECT EquipmentID, EquipmentNumber, Active FROM SCEquipments " +
					" WHERE CustomerID=[@CustomerID] " +
					"AND LastUpdate BETWEEN [@StartTime] AND [@EndTime] ");
				sql.addInt("@CustomerID", customerID);
				sql.addDateTime("@StartTime", startTime);
				sql.addDateTime("@EndTime", nowTime);
				DG.DB.Results rs;
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
				{
					while (rs.HasMoreRecords())
					{
						EquipmentListDetail dt = new EquipmentListDetail();
						PopulateListDetail(ref dt, rs);
						eq.addDetail(dt);
						rs.MoveNext();
					}

				}
				DG.DB.Connection.CloseResults(rs);
				// The stamp encodes nowTime, the same value used as @EndTime, so the next window
				// starts where this one ended.
				eq.TimeStamp = WS_Utils.StampFromTime(nowTime);
				return eq;
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Equipment.getListForCustomer, "
					+ ex.Message);
			}
		}
		/// <summary>
		/// Same change-window query as getListForCustomer but across all customers. There is no
		/// try/catch here, so database errors come out without the method-name prefix.
		/// </summary>
		public EquipmentListData getList(string lastTimeStamp)
		{
			EquipmentListData eq = new EquipmentListData();
			DateTime nowTime = DateTime.Now;
			DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
			DG.DB.SQLString sql = new DG.DB.SQLString();
			sql.Append("SELECT EquipmentID, EquipmentNumber, Active FROM SCEquipments " +
				" WHERE " +
				"LastUpdate BETWEEN [@StartTime] AND [@EndTime] ");
			sql.addDateTime("@StartTime", startTime);
			sql.addDateTime("@EndTime", nowTime);
			DG.DB.Results rs;
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
			{
				while (rs.HasMoreRecords())
				{
					EquipmentListDetail dt = new EquipmentListDetail();
					PopulateListDetail(ref dt, rs);
					eq.addDetail(dt);
					rs.MoveNext();
				}

			}
			DG.DB.Connection.CloseResults(rs);
			eq.TimeStamp = WS_Utils.StampFromTime(nowTime);
			return eq;
		}

		/// <summary>
		/// Full read: no NOLOCK hints.
		/// </summary>
		private void _LoadCustomProperties(EquipmentData data) {
			_LoadCustomProperties(data, false);
		}
		/// <summary>
		/// Replaces data.CustomProperties with the Name/Value pairs joined from
		/// SCEquipmentCustomProperties and ShAttributes for this equipment. fastRead adds WITH
		/// (NOLOCK) to all three tables, so the read does not wait on locks but may see uncommitted
		/// rows. When execution reports no result, CustomProperties keeps its previous value;
		/// otherwise it becomes an array, possibly empty. Only Name and Value are set.
		/// </summary>
		private void _LoadCustomProperties(EquipmentData data, bool fastRead)
		{
			try
			{
				DG.DB.Results rs;
				DG.DB.SQLString sql = new DG.DB.SQLString();
				if(fastRead){
					sql.Append(
					"SELECT AttributeName [Name], TextVal[Value] " +
					" FROM SCEquipments sce WITH (NOLOCK) " +
					" INNER JOIN SCEquipmentCustomProperties scc WITH (NOLOCK)" +
					" ON scc.EquipmentID = sce.EquipmentID " +
					" INNER JOIN ShAttributes sha WITH (NOLOCK)" +
					" ON sha.ShAttributeID = scc.ShAttributeID " +
					" WHERE sce.EquipmentID = [@EquipmentID] ");
				}else{
					sql.Append(
						"SELECT AttributeName [Name], TextVal[Value] " +
						" FROM SCEquipments sce" +
						" INNER JOIN SCEquipmentCustomProperties scc" +
						" ON scc.EquipmentID = sce.EquipmentID " +
						" INNER JOIN ShAttributes sha" +
						" ON sha.ShAttributeID = scc.ShAttributeID " +
						" WHERE sce.EquipmentID = [@EquipmentID] ");
				}
				sql.addInt("@EquipmentID", data.EquipmentNumber.ID.Value);
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs)) {
					System.Collections.ArrayList props = new System.Collections.ArrayList();
					while (rs.HasMoreRecords()) {
						CustomProperty prop = new CustomProperty();
						prop.Name = rs.FieldValueString("Name");
						prop.Value = rs.FieldValue("Value").ToString();
						props.Add(prop);
						rs.MoveNext();
					}
					data.CustomProperties = (CustomProperty[])props.ToArray(typeof(CustomProperty));
				}
				DG.DB.Connection.CloseResults(rs);
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Equipment._LoadCustomProperties, " + ex.Message);
			}
		}
		/// <summary>
		/// Finds equipment whose number contains the given text, ignoring case and spaces, and
		/// fills each match with its meters and properties. Example: "ab 12" becomes "%ab 12%" here
		/// and "%ab12%" after replace() in SQL, so it matches both "XAB12" and "x ab12y". A % or _
		/// typed by the caller also acts as a LIKE wildcard. Returns null for null input.
		/// </summary>
		public EquipmentData[] getEquipmentsByNumber(string EquipmentNumber)
		{

			DG.DB.Results rs;
			DG.DB.SQLString sql = new DG.DB.SQLString();
			if (EquipmentNumber != null)
			{
				EquipmentNumber = "%" + EquipmentNumber + "%";
			}
			else
			{
				return null;
			}
			sql.Append(getEquipmentSelectStatement());
			sql.Append(" WHERE replace(lower(e.EquipmentNumber),' ','') like replace(lower([@sName]),' ','')");
			sql.addString("@sName", EquipmentNumber);
			System.Collections.ArrayList eqs = null;
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
			{

				eqs = new System.Collections.ArrayList();
				while (rs.HasMoreRecords())
				{
					eqs.Add(fillEquipmentData(rs));
					rs.MoveNext();
				}
			}
			DG.DB.Connection.CloseResults(rs);
			// eqs stays null only when execution reports no result. An executed query with no rows
			// gives an empty array.
			if (eqs == null)
			{
				return null;
			}
			return (EquipmentData[])eqs.ToArray(typeof(EquipmentData));
		}

		/// <summary>
		/// Full-list form of getFMAEquipmentUpdateList. It passes SqlDateTime.MinValue as text,
		/// which the callee parses back with DateTime.Parse in the same culture, so the LastUpdate
		/// window starts at the earliest SQL Server datetime and every record updated up to now
		/// qualifies.
		/// </summary>
		public FMAEquipmentList getFMAEquipmentList(WSTypes.eaCodeType CustomerNumber, WSTypes.Bool_ex OnlyWithMetersDue, NameValuePair[] OptionalParameters)
		{
			WSTypes.String_ex modfiedDate = new WSTypes.String_ex();
			modfiedDate.Value = SqlDateTime.MinValue.ToString();
			modfiedDate.Valid = true;

			return getFMAEquipmentUpdateList(CustomerNumber, OnlyWithMetersDue, modfiedDate, OptionalParameters);

		}

		/// <summary>
		/// Builds an FMA asset list from equipment changed between a start time and now. The list
		/// can be limited to one customer and, after the query, to equipment with meters due today.
		/// The start time is ModifiedDate parsed when it is Valid, otherwise seven days ago. Status
		/// is preset to "Success" and not changed later in this method. Errors are rethrown with
		/// the method name as a prefix.
		/// </summary>
		public FMAEquipmentList getFMAEquipmentUpdateList(WSTypes.eaCodeType CustomerNumber, WSTypes.Bool_ex OnlyWithMetersDue, WSTypes.String_ex ModifiedDate, NameValuePair[] OptionalParameters)
		{
			FMAEquipmentList returnData = new FMAEquipmentList();
			returnData.StatusDescription = string.Empty;
			returnData.Status = "Success";
			try
			{
				if (CustomerNumber.Valid && (!CustomerNumber.ID.Valid))
				{
					WS_Utils.ensureCustomerID(ref CustomerNumber);
				}
				int customerID = (int)CustomerNumber.ID;

				DG.DB.Results rs;
				DG.DB.SQLString sql = new DG.DB.SQLString();
				// The bill code is picked by COALESCE: the contract detail's first, then the
				// contract's, then the equipment's own. Expiration likewise prefers the detail's
				// EndDate. MeterDueDate is NextMeterReading unless the equipment uses the contract
				// overage cycle. The eight procedure columns default to 0. Make2DCode and
				// Make40DCode come from custom properties by attribute name. Several contract
				// details or spiff assignments can give several rows per equipment, and DISTINCT
				// removes only exact duplicates.
				sql.Append(" SELECT DISTINCT " +
                                                         " e.EquipmentID, " +
                                                         " e.EquipmentNumber, " +
                                                         " c.CustomerID, " +
														" c.CustomerNumber, " + 
														" scc.ContractCodeID AS ContractTypeID, " +
														" scc.ContractCode AS ContractType, " +
														" COALESCE(cd.EndDate, ct.ExpDate) AS ContractExpiration," +
														" ct.Active AS IsContractActive," +
								                        " bc.BillCodeID," +
                                                        " bc.BillCode, " +
                                                        " bc.Description AS BillCodeDescription, " +
                                                        " mk.Description AS MakeDescription, " +
                                                        " md.Description AS ModelDescription, " +
                                                        " CASE WHEN e.UseContractOverageCycle = 0 THEN e.NextMeterReading ELSE ct.OverageNextBillingDate END AS MeterDueDate," +
                                                         " e.SerialNumber, " +
                                                         " e.MACAddress, " +
                                                         " e.IPAddress, " +
                                                         " e.InstallDate," +
                                                        " e.Location, " +
                                                         " cc.PrefFullName AS Contact, " +
                                                         " cc.EMail AS ContactEMail, " +
                                                         " cc.Phone1 AS ContactPhone, " +
                                                         " e.Address," +
                                                         " e.City, " +
                                                         " e.State, " +
                                                         " e.Zip, " +
                                                         " e.Active, " +
                                                         " cd.SKU AS CoverageSKU, " +
                                                         " cd.SKUDescription AS CoverageSKUDescription " +
                                                         " , COALESCE(scpMeterIPBlack, 0) AS BlackMFPProcedure " +
                                                         " , COALESCE(scpMeterIPMono, 0) AS MonoMFPProcedure " +
                                                         " , COALESCE(scpMeterIPColor, 0) AS ColorMFPProcedure " +
                                                         " , COALESCE(scpMeterIPFullColor, 0) AS FullColorMFPProcedure " +
                                                         " , COALESCE(scpMeterIPScan, 0) AS BlackScanProcedure " +
			" , COALESCE(scpMeterIPColorScan, 0) AS ColorScanProcedure " +
			" , COALESCE(scpMeterPrintBlack, 0) AS BlackPrinterProcedure " +
			" , COALESCE(scpMeterPrintColor, 0) AS ColorPrinterProcedure " +
			" , cc.PrefFullName AS EquipmentContact " +
			" , cc.Phone2 AS EquipmentContactPhone " +
			" , cc.Fax AS EquipmentContactFax " +
			" , cc.EMail AS EquipmentContactEmail " +
			" , cc.HomePhone AS EquipmentContactHomePhone " +
			" , cc.OfficeExt AS EquipmentContactOfficeExt " +
			" , cc.MobilePhone AS EquipmentContactMobilePhone " +
			" , shae.Name AS Make2DCode " +
			" , shae.Value AS Make2DCodeValue " +
			" , shat.Name AS Make40DCode " +
			" , shat.Value AS Make40DCodeValue " +
			" , si.Culture AS Language " +
							" FROM SCEquipments e " +
							" LEFT JOIN ICModels md ON e.ModelID = md.ModelID " +
							" LEFT JOIN ICMakes mk ON md.MakeID = mk.MakeID " +
							" LEFT JOIN CMContacts cc ON e.EquipmentContactID = cc.ContactID " +
							" LEFT JOIN SCContractDetails cd ON e.EquipmentID = cd.EquipmentID " +
							" LEFT JOIN SCContracts ct ON cd.ContractID = ct.ContractID " +
							"    AND ct.Active = 1 " +
							"    AND ct.ContractStatusID NOT IN (1,7) " +
							" LEFT JOIN SCContractCodes scc ON ct.ContractCodeID = scc.ContractCodeID " +
							"   AND scc.Active = 1 " +
							" LEFT JOIN SCBillCodes bc ON COALESCE(cd.BillCodeID, ct.BillCodeID, e.BillCodeID) = bc.BillCodeID " +
			" LEFT JOIN SCSpiffAssignments assin ON cd.ContractDetailID = assin.DetailID " +
			"      AND GETDATE() BETWEEN assin.BeginDate AND COALESCE(assin.EndDate, '01/01/2099') " +
			" LEFT JOIN SCSpiffs ss ON assin.SpiffID = ss.SpiffID                                               " +
			" LEFT JOIN SHCultures si (NOLOCK) ON ISNULL(ss.LanguageID, 3) = si.CultureID " + // English-US - if nothing declared.
			" LEFT JOIN (SELECT p.EquipmentID, a.AttributeName [Name], p.TextVal [Value] FROM SCEquipmentCustomProperties p INNER JOIN ShAttributes a ON a.ShAttributeID = p.ShAttributeID WHERE a.AttributeName = 'Make2DCode') shae ON shae.EquipmentID = e.EquipmentID " +
			" LEFT JOIN (SELECT p.EquipmentID, a.AttributeName [Name], p.TextVal [Value] FROM SCEquipmentCustomProperties p INNER JOIN ShAttributes a ON a.ShAttributeID = p.ShAttributeID WHERE a.AttributeName = 'Make40DCode') shat ON shat.EquipmentID = e.EquipmentID ");

                // The customer is LocationID when set, otherwise CustomerID. The INNER JOIN drops
                // equipment whose resolved customer row is missing. It is appended after the LEFT
                // JOINs so the WHERE added below follows it directly.
                sql.Append(" INNER JOIN ARCustomers c ON c.CustomerID = ISNULL(e.LocationID, e.CustomerID) ");
				System.DateTime now = System.DateTime.Now;
				// Default window: at noon on a Friday with no valid ModifiedDate, it runs from
				// noon the previous Friday to now.
				System.DateTime weekAgo = now.AddDays(-7.0);
				if (ModifiedDate.Valid)
				{
					// Parsed with the current culture. Text that does not parse throws
					// FormatException, which the catch rewraps.
					weekAgo = DateTime.Parse(ModifiedDate.Value);
				}
				if (CustomerNumber.Valid)
				{
				        // The same @CustomerID value is compared with both CustomerID and
				        // LocationID, so equipment placed at this customer as its location is
				        // included too.
				        sql.Append(" WHERE (e.CustomerID=[@CustomerID] OR e.LocationID=[@CustomerID])" +
				        " AND (e.LastUpdate BETWEEN [@StartTime] AND [@EndTime] ) ");
					sql.addInt("@CustomerID", customerID);
					sql.addDateTime("@StartTime", weekAgo);
					sql.addDateTime("@EndTime", now);

				}
				else
				{
				    	sql.Append(" WHERE (e.LastUpdate BETWEEN [@StartTime] AND [@EndTime] ) ");
					sql.addDateTime("@StartTime", weekAgo);
					sql.addDateTime("@EndTime", now);
				}

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs)) {

					while (rs.HasMoreRecords()) {
						FMAEquipmentListData ed = new FMAEquipmentListData();

						// AssetID and EquipmentNumber are filled from the same two columns, so
						// they carry the same ID and number.
						WS_Utils.FilleaCode(ref ed.AssetID, rs, "EquipmentID", "EquipmentNumber");
						WS_Utils.FilleaCode(ref ed.EquipmentNumber, rs, "EquipmentID", "EquipmentNumber");
						WS_Utils.FilleaCode(ref ed.CustomerNumber, rs, "CustomerID", "CustomerNumber");
						WS_Utils.FilleaCode(ref ed.ContractType, rs, "ContractTypeID", "ContractType");
						WS_Utils.FilleaCode(ref ed.BillCode, rs, "BillCodeID", "BillCode");
						ed.BillCodeDescription = (WSTypes.String_ex)rs.NZFieldValueString("BillCodeDescription");
						ed.ContractExpiration = (WSTypes.DateTime_ex)rs.NZFieldValueDateTime("ContractExpiration");
						// this fixes a problem where the expiration date is invalid
						if(ed.ContractExpiration.Value == SqlDateTime.MinValue){
							// The last representable day, so such rows read as never expiring.
							ed.ContractExpiration = (WSTypes.DateTime_ex)System.DateTime.MaxValue.Date;
						}
						ed.IsContractActive = (WSTypes.Bool_ex)rs.NZFieldValueBool("IsContractActive");
						ed.MeterDueDate = (WSTypes.DateTime_ex)rs.NZFieldValueDateTime("MeterDueDate");
						ed.MakeDescription = (WSTypes.String_ex)rs.NZFieldValueString("MakeDescription");
						ed.ModelDescription = (WSTypes.String_ex)rs.NZFieldValueString("ModelDescription");
						ed.SerialNumber = (WSTypes.String_ex)rs.NZFieldValueString("SerialNumber");
						ed.MACAddress = (WSTypes.String_ex)rs.NZFieldValueString("MACAddress");
						ed.IPAddress = (WSTypes.String_ex)rs.NZFieldValueString("IPAddress");
						ed.InstallDate = (WSTypes.DateTime_ex)rs.NZFieldValueDateTime("InstallDate");
						ed.Location = (WSTypes.String_ex)rs.NZFieldValueString("Location");
						ed.Contact = (WSTypes.String_ex)rs.NZFieldValueString("Contact");
						ed.ContactEMail = (WSTypes.String_ex)rs.NZFieldValueString("ContactEMail");
						ed.ContactPhone = (WSTypes.String_ex)rs.NZFieldValueString("ContactPhone");
						ed.Address = (WSTypes.String_ex)rs.NZFieldValueString("Address");
						ed.City = (WSTypes.String_ex)rs.NZFieldValueString("City");
						ed.State = (WSTypes.String_ex)rs.NZFieldValueString("State");
						ed.Zip = (WSTypes.String_ex)rs.NZFieldValueString("Zip");
						ed.IsActive = (WSTypes.Bool_ex)rs.NZFieldValueBool("Active");
						ed.CoverageSKU = (WSTypes.eaSkuType.eaStringType)rs.NZFieldValueString("CoverageSKU");
						ed.CoverageSKUDescription = (WSTypes.eaSkuType.eaStringType)rs.NZFieldValueString("CoverageSKUDescription");
						ed.BlackMFPProcedure = rs.NZFieldValueString("BlackMFPProcedure");
						ed.MonoMFPProcedure = rs.NZFieldValueString("MonoMFPProcedure");
						ed.ColorMFPProcedure = rs.NZFieldValueString("ColorMFPProcedure");
						ed.FullColorMFPProcedure = rs.NZFieldValueString("FullColorMFPProcedure");
						ed.BlackScanProcedure = rs.NZFieldValueString("BlackScanProcedure");
						ed.ColorScanProcedure = rs.NZFieldValueString("ColorScanProcedure");
						ed.BlackPrinterProcedure = rs.NZFieldValueString("BlackPrinterProcedure");
						ed.ColorPrinterProcedure = rs.NZFieldValueString("ColorPrinterProcedure");
						ed.EquipmentContact = rs.NZFieldValueString("EquipmentContact");
						ed.EquipmentContactPhone = rs.NZFieldValueString("EquipmentContactPhone");
						ed.EquipmentContactFax = rs.NZFieldValueString("EquipmentContactFax");
						ed.EquipmentContactEmail = rs.NZFieldValueString("EquipmentContactEmail");
						ed.EquipmentContactHomePhone = rs.NZFieldValueString("EquipmentContactHomePhone");
						ed.EquipmentContactOfficeExt = rs.NZFieldValueString("EquipmentContactOfficeExt");
						ed.EquipmentContactMobilePhone = rs.NZFieldValueString("EquipmentContactMobilePhone");
						ed.Make2DCode = rs.NZFieldValueString("Make2DCode");
						ed.Make2DCodeValue = rs.NZFieldValueString("Make2DCodeValue");
						ed.Make40DCode = rs.NZFieldValueString("Make40DCode");
						ed.Make40DCodeValue = rs.NZFieldValueString("Make40DCodeValue");
						ed.Language = rs.NZFieldValueString("Language");
						returnData.EquipmentList.Add(ed);
						rs.MoveNext();


					}
				}

				DG.DB.Connection.CloseResults(rs);

				// Filtering happens in memory after the query. A row is kept only if
				// getMeterDueList, called for the same customer and today, lists its equipment
				// number. The loop runs backwards so RemoveAt does not shift rows not yet checked.
				// If the summary or its Details is null, every row is removed.
				if (OnlyWithMetersDue)
				{
					// remove records that do not have meters due
					WS_Meter cmeter = new WS_Meter();
					WSTypes.DateTime_ex today = new WSTypes.DateTime_ex();
					today.Value = DateTime.Today;
					today.Valid = true;
					MeterDueSummary summary = cmeter.getMeterDueList(CustomerNumber, today);
					for (int i = returnData.EquipmentList.Count-1; i >= 0; i--) {

						string equipNo = returnData.EquipmentList[i].EquipmentNumber.Code.Value;
						bool found = false;
						if (summary != null && summary.Details != null) {
							foreach (MeterDueEquipmentDetail detail in summary.Details) {
								// Matching is by exact, case-sensitive equipment number text, not
								// by ID.
								if (detail.EquipmentNumber.Code.Value == equipNo) {
									found = true;
									break;
								}
							}
							if (!found) {
								returnData.EquipmentList.RemoveAt(i);
							}
						}
						else {
							returnData.EquipmentList.RemoveAt(i);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("WS_Equipment.getFMAEquipmentUpdateList, " + ex.Message);
			}
			return returnData;
		}

		/// <summary>
		/// Applies one FMA device report to the equipment whose number is AssetID: it loads the
		/// record, copies valid MAC and IP values and saves. A valid LastAuditDate later than
		/// DateTime.MinValue is stored as a current-culture short date in the LASTFMAAUDITDATE
		/// property, updated in place or appended, and saved with custom properties as "FMAudit".
		/// Without it, a save happens only when MAC or IP is valid. Meters, if any, then go to
		/// WS_Meter.ECIFMAAddReadings, whose result is returned.
		/// </summary>
		public FMAMeterResults ECIFMAUpdateDevice(FMAAssetMeterReadings AssetMeterReadings, string apiUser)
		{

			FMAMeterResults returnData = new FMAMeterResults();
			try
			{

				WSTypes.eaCodeType assetNumber = new WSTypes.eaCodeType();
				assetNumber.Code = new WSTypes.String_ex();
				// AssetID is treated as an equipment code. Its ID is resolved here, before
				// getEquipment, which resolves it again.
				assetNumber.Code.setValue(AssetMeterReadings.AssetID.Value);
				WS_Utils.ensureEquipmentID(ref assetNumber);

				EquipmentData returnedData = getEquipment(assetNumber);

				if (AssetMeterReadings.MACAddress.Valid)
				{
					returnedData.MACAddress = AssetMeterReadings.MACAddress;
				}

				if (AssetMeterReadings.IPAddress.Valid)
				{
					returnedData.IPAddress = AssetMeterReadings.IPAddress;
				}

				// _LoadCustomProperties can leave this null, so an empty array is put in place for
				// the loop and Array.Resize below.
				if (returnedData.CustomProperties == null) {
					returnedData.CustomProperties = new CustomProperty[] { };
				}
				bool foundLastAudit = false;
				if (AssetMeterReadings.LastAuditDate.Valid && AssetMeterReadings.LastAuditDate.Value > System.DateTime.MinValue) {
					foreach (CustomProperty cp in returnedData.CustomProperties)
					{
						if (cp.Name == CustomPropertyTypes.EACUSTOMPROP_LASTFMAAUDITDATE)
						{
							foundLastAudit = true;
							cp.Value = AssetMeterReadings.LastAuditDate.Value.ToShortDateString();
							break;
						}
					}
					if(!foundLastAudit){
						CustomProperty lastAudit = new CustomProperty();
						lastAudit.Name = CustomPropertyTypes.EACUSTOMPROP_LASTFMAAUDITDATE;
						lastAudit.Value = AssetMeterReadings.LastAuditDate.Value.ToShortDateString();
						// Example: with 3 existing properties, count is 3, the array grows to 4
						// and the new property goes at index 3.
						int count = returnedData.CustomProperties.Length;
						Array.Resize<CustomProperty>(ref returnedData.CustomProperties, count + 1);
						returnedData.CustomProperties[count] = lastAudit;
					}
					// Properties loaded from the database carry no ID, so SaveCustomProperties
					// looks each one up and updates its existing row. saveEquipment's own rule
					// still decides whether MAC, IP and the equipment fields are written.
					saveEquipment(returnedData, true, "FMAudit");
				}
				else if (AssetMeterReadings.MACAddress.Valid || AssetMeterReadings.IPAddress.Valid)
				{
					saveEquipment(returnedData);
				}


				// With no meters, the method returns success after any equipment save and never
				// calls WS_Meter.
				if (AssetMeterReadings.Meters == null || AssetMeterReadings.Meters.Count == 0)
				{
					returnData.Status = (WSTypes.String_ex)"Success";
					returnData.StatusDescription = (WSTypes.String_ex)"Equipment record updated with no meters processed.";
					return returnData;
				}

				WS_Meter wsmeter = new WS_Meter();
				// The object returned by ECIFMAAddReadings replaces returnData entirely, including
				// its status.
				returnData = wsmeter.ECIFMAAddReadings(AssetMeterReadings, apiUser, false);

				return returnData;

			}
			catch (Exception ex)
			{
				throw ex;
			}

		}

	}
}
