using System;
using System.Collections.Generic;
using DG.DB;

namespace WSObjects
{
	/// <summary>
	/// Meter readings (MTMeterReadingGroups, MTMeterReadings against the equipment's MTMeters) and meters due.
	/// </summary>
	public class WS_Meter
	{
		public WS_Meter()
		{

		}

		/// <summary>
		/// Adds the group's readings, or updates them when the equipment already has a group on that reading date.
		/// A reading lower than the meter's previous one is refused unless optIgnoreCheck is true.
		/// </summary>
		public void addReadings(MeterReadingGroup ReadingGroup, WSTypes.Bool_ex optIgnoreCheck)
		{
			saveReadings(ReadingGroup, DG.Environment.Common.AppUserName, optIgnoreCheck.Value);
		}

		/// <summary>
		/// Saves the meters FMAudit read on the asset (AssetID = equipment number) as a reading group dated LastAuditDate
		/// (now when it has none). bIgnoreCheck as optIgnoreCheck of addReadings.
		/// </summary>
		public FMAMeterResults ECIFMAAddReadings(FMAAssetMeterReadings AssetMeterReadings, string apiUser, bool bIgnoreCheck)
		{
			MeterReadingGroup group = new MeterReadingGroup();
			group.EquipmentNumber = new WSTypes.eaCodeType(AssetMeterReadings.AssetID.Value);
			if (AssetMeterReadings.LastAuditDate.Valid)
				group.ReadingDate = AssetMeterReadings.LastAuditDate;
			else
				group.ReadingDate = DateTime.Now;
			group.Remarks = "FMAudit";
			if (AssetMeterReadings.Meters != null)
				group.Readings = AssetMeterReadings.Meters.ToArray();

			saveReadings(group, apiUser, bIgnoreCheck);

			FMAMeterResults returnData = new FMAMeterResults();
			returnData.Status = "Success";
			returnData.StatusDescription = group.Readings.Length.ToString() + " meter reading(s) saved for asset " + AssetMeterReadings.AssetID.Value + ".";
			return returnData;
		}

		/// <summary>Number of meters due (see getMeterDueList).</summary>
		public int getMeterDueCount(WSTypes.eaCodeType CustomerNumber, WSTypes.DateTime_ex dtBillingCutoffDate)
		{
			int count = 0;
			MeterDueSummary summary = getMeterDueList(CustomerNumber, dtBillingCutoffDate);
			if (summary.Details != null)
			{
				foreach (MeterDueEquipmentDetail detail in summary.Details)
					count += detail.MeterTypes.Length;
			}
			return count;
		}

		/// <summary>
		/// The active meters of the customer's active equipment (CustomerID or LocationID; every customer's when no customer is given)
		/// that are due: the equipment's meter due date (NextMeterReading, or its active contract's OverageNextBillingDate when the
		/// equipment uses the contract's overage cycle) is on or before the cutoff date, and the meter has no reading on or after it.
		/// </summary>
		public MeterDueSummary getMeterDueList(WSTypes.eaCodeType CustomerNumber, WSTypes.DateTime_ex dtBillingCutoffDate)
		{
			WS_Utils.ensureCustomerID(ref CustomerNumber, true);
			WS_Utils.ensureDateTime("dtBillingCutoffDate", dtBillingCutoffDate);

			SQLString sql = new SQLString();
			sql.Append("SELECT d.EquipmentID, d.EquipmentNumber, d.MeterTypeID, d.MeterType, d.MeterDueDate FROM (" +
				"SELECT e.EquipmentID, e.EquipmentNumber, m.MeterID, mt.MeterTypeID, mt.MeterType, " +
				"CASE WHEN e.UseContractOverageCycle = 0 THEN e.NextMeterReading ELSE " +
				"(SELECT MIN(ct.OverageNextBillingDate) FROM SCContractDetails cd INNER JOIN SCContracts ct ON cd.ContractID = ct.ContractID " +
				"WHERE cd.EquipmentID = e.EquipmentID AND ct.Active = 1 AND ct.ContractStatusID NOT IN (1,7)) END AS MeterDueDate " +
				"FROM SCEquipments e " +
				"INNER JOIN MTMeters m ON m.EquipmentID = e.EquipmentID " +
				"INNER JOIN MTMeterTypes mt ON m.MeterTypeID = mt.MeterTypeID " +
				"WHERE e.Active = 1 AND m.Active = 1");
			if (CustomerNumber.Valid)
			{
				sql.Append(" AND (e.CustomerID = [@CustomerID] OR e.LocationID = [@CustomerID])");
				sql.addInt("@CustomerID", CustomerNumber.ID);
			}
			sql.Append(") d WHERE d.MeterDueDate <= [@CutoffDate] AND NOT EXISTS (SELECT r.MeterReadingID FROM MTMeterReadings r " +
				"INNER JOIN MTMeterReadingGroups g ON r.MeterReadingGroupID = g.MeterReadingGroupID " +
				"WHERE r.MeterID = d.MeterID AND g.ReadingDate >= d.MeterDueDate) " +
				"ORDER BY d.EquipmentNumber, d.EquipmentID, d.MeterType");
			sql.addDateTime("@CutoffDate", dtBillingCutoffDate.Value);

			MeterDueSummary summary = new MeterDueSummary();
			Results rs = null;
			try
			{
				MeterDueEquipmentDetail detail = null;
				List<WSTypes.eaCodeType> meterTypes = new List<WSTypes.eaCodeType>();
				Connection.ExecuteSQLStringWithRs(sql, out rs);
				while (rs.HasMoreRecords())
				{
					if (detail == null || detail.EquipmentNumber.ID != rs.FieldValueInt("EquipmentID"))
					{
						if (detail != null)
							detail.MeterTypes = meterTypes.ToArray();
						detail = new MeterDueEquipmentDetail();
						WS_Utils.FilleaCode(ref detail.EquipmentNumber, rs, "EquipmentID", "EquipmentNumber");
						detail.MeterDueDate = rs.FieldValueDateTime("MeterDueDate");
						meterTypes.Clear();
						summary.addDetail(detail);
					}
					WSTypes.eaCodeType meterType = new WSTypes.eaCodeType();
					WS_Utils.FilleaCode(ref meterType, rs, "MeterTypeID", "MeterType");
					meterTypes.Add(meterType);
					rs.MoveNext();
				}
				if (detail != null)
					detail.MeterTypes = meterTypes.ToArray();
			}
			finally
			{
				Connection.CloseResults(rs);
			}
			return summary;
		}

		/// <summary>
		/// Writes the group (MTMeterReadingGroups: one per equipment and reading date) and one reading per meter type
		/// (MTMeterReadings), in one transaction, and points each meter's MostRecentMeterReadingID at its latest reading.
		/// </summary>
		private void saveReadings(MeterReadingGroup ReadingGroup, string user, bool ignoreCheck)
		{
			if (ReadingGroup == null)
				throw new Exception("No meter reading group supplied.");
			WS_Utils.ensureEquipmentID(ref ReadingGroup.EquipmentNumber);
			WS_Utils.ensureDateTime("ReadingDate", ReadingGroup.ReadingDate);
			if (ReadingGroup.MeterSource.Valid)
				WS_Utils.ensureMeterSourceID(ref ReadingGroup.MeterSource);
			if (ReadingGroup.Readings == null || ReadingGroup.Readings.Length == 0)
				throw new Exception("No meter readings supplied.");

			int equipmentID = ReadingGroup.EquipmentNumber.ID;
			DateTime readingDate = ReadingGroup.ReadingDate.Value;
			SQLString sql = new SQLString();
			Results rs = null;

			Connection.BeginTrans("WS_Meter.saveReadings");
			try
			{
				sql.Append("SELECT MeterReadingGroupID FROM MTMeterReadingGroups WHERE EquipmentID = [@EquipmentID] AND ReadingDate = [@ReadingDate]");
				sql.addInt("@EquipmentID", equipmentID);
				sql.addDateTime("@ReadingDate", readingDate);
				int groupID = Connection.ExecuteSQLStringWithRs(sql, out rs) ? rs.FieldValueInt("MeterReadingGroupID") : 0;
				Connection.CloseResults(rs);

				SQLStatement stmt = new SQLStatement("MTMeterReadingGroups");
				if (ReadingGroup.MeterSource.Valid)
					stmt.addInt("MeterSourceID", ReadingGroup.MeterSource.ID);
				if (ReadingGroup.Remarks.Valid)
					stmt.addString("Remarks", ReadingGroup.Remarks.Value, 255);
				if (groupID == 0)
				{
					stmt.addInt("EquipmentID", equipmentID);
					stmt.addDateTime("ReadingDate", readingDate);
					stmt.addString("CreatorID", user, 8);
					groupID = Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, true);
				}
				else if (ReadingGroup.MeterSource.Valid || ReadingGroup.Remarks.Valid)
				{
					stmt.Where.Append("MeterReadingGroupID = [@MeterReadingGroupID]");
					stmt.Where.addInt("@MeterReadingGroupID", groupID);
					Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
				}

				foreach (MeterReading reading in ReadingGroup.Readings)
				{
					WS_Utils.ensureMeterTypeID(ref reading.MeterType);
					string meterType = reading.MeterType.Code.Valid ? reading.MeterType.Code.Value : reading.MeterType.ID.Value.ToString();
					string equipment = ReadingGroup.EquipmentNumber.Code.Valid ? ReadingGroup.EquipmentNumber.Code.Value : equipmentID.ToString();
					WS_Utils.ensureDouble("Display", reading.Display);

					sql.Reset();
					sql.Append("SELECT MeterID FROM MTMeters WHERE EquipmentID = [@EquipmentID] AND MeterTypeID = [@MeterTypeID] AND Active = 1");
					sql.addInt("@EquipmentID", equipmentID);
					sql.addInt("@MeterTypeID", reading.MeterType.ID);
					if (!Connection.ExecuteSQLStringWithRs(sql, out rs))
						throw new Exception("The equipment (" + equipment + ") has no active meter of meter type " + meterType + ".");
					int meterID = rs.FieldValueInt("MeterID");
					Connection.CloseResults(rs);

					if (!ignoreCheck)
					{
						sql.Reset();
						sql.Append("SELECT TOP 1 r.Display, g.ReadingDate FROM MTMeterReadings r " +
							"INNER JOIN MTMeterReadingGroups g ON r.MeterReadingGroupID = g.MeterReadingGroupID " +
							"WHERE r.MeterID = [@MeterID] AND g.ReadingDate <= [@ReadingDate] AND g.MeterReadingGroupID <> [@MeterReadingGroupID] " +
							"ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC");
						sql.addInt("@MeterID", meterID);
						sql.addDateTime("@ReadingDate", readingDate);
						sql.addInt("@MeterReadingGroupID", groupID);
						if (Connection.ExecuteSQLStringWithRs(sql, out rs) && reading.Display.Value < rs.FieldValueDouble("Display"))
							throw new Exception("The reading " + reading.Display.Value.ToString() + " of meter type " + meterType + " is lower than the previous reading " +
								rs.FieldValueDouble("Display").ToString() + " of " + rs.FieldValueDateTime("ReadingDate").ToString() + ".");
						Connection.CloseResults(rs);
					}

					sql.Reset();
					sql.Append("SELECT MeterReadingID FROM MTMeterReadings WHERE MeterReadingGroupID = [@MeterReadingGroupID] AND MeterID = [@MeterID]");
					sql.addInt("@MeterReadingGroupID", groupID);
					sql.addInt("@MeterID", meterID);
					int readingID = Connection.ExecuteSQLStringWithRs(sql, out rs) ? rs.FieldValueInt("MeterReadingID") : 0;
					Connection.CloseResults(rs);

					stmt = new SQLStatement("MTMeterReadings");
					stmt.addDouble("Display", reading.Display.Value);
					if (readingID == 0)
					{
						stmt.addInt("MeterReadingGroupID", groupID);
						stmt.addInt("MeterID", meterID);
						Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert);
					}
					else
					{
						stmt.Where.Append("MeterReadingID = [@MeterReadingID]");
						stmt.Where.addInt("@MeterReadingID", readingID);
						Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
					}

					sql.Reset();
					sql.Append("UPDATE MTMeters SET MostRecentMeterReadingID = (SELECT TOP 1 r.MeterReadingID FROM MTMeterReadings r " +
						"INNER JOIN MTMeterReadingGroups g ON r.MeterReadingGroupID = g.MeterReadingGroupID " +
						"WHERE r.MeterID = [@MeterID] ORDER BY g.ReadingDate DESC, r.MeterReadingID DESC) WHERE MeterID = [@MeterID]");
					sql.addInt("@MeterID", meterID);
					Connection.ExecuteSQLString(sql);
				}

				Connection.CommitTrans("WS_Meter.saveReadings");
			}
			catch
			{
				Connection.CloseResults(rs);
				Connection.RollbackTrans("WS_Meter.saveReadings");
				throw;
			}
		}
	}
}
