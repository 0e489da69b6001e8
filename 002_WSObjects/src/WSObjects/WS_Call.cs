using System;
using System.Collections.Generic;
using System.Linq;

namespace WSObjects
{
    using DG.DB;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using DG.DB.Utils;
    using ReturnValues;

    public class WS_Call
    {
        public WS_Call()
        {

        }

        public void insertMenuLinks(WSTypes.String_ex AddInFileName)
        {
            try
            {
                SQLString sqlString = new SQLString();
                sqlString.Append(
                    "IF  EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[Co_InsertAddIn]') AND type in (N'P', N'PC'))"
                    + " BEGIN"
                        + " DELETE FROM CoAddIns WHERE DestKeyName = 'SC_CALLS'"
                            + " AND AddInName = 'ServiceCallUploader'"
                        + " DELETE FROM CoAddIns WHERE DestKeyName = 'SC_OPEN_CALLS'"
                            + " AND AddInName = 'ServiceCallUploader'"
                        + " DELETE FROM CoAddIns WHERE DestKeyName = 'SC_DISPATCH'"
                            + " AND AddInName = 'ServiceCallUploader'"
                        + " EXEC Co_InsertAddIn 'ServiceCallUploader', 'Upload Service Call', 1, 'SC_CALLS', 0, [@AddInFileName], 1, 'SCCalls', 'View', 'Uploads service call information to the technician service'"
                        + " EXEC Co_InsertAddIn 'ServiceCallUploader', 'Upload Service Call', 3, 'SC_OPEN_CALLS', 0, [@AddInFileName], 1, 'SCCalls', 'View', 'Uploads service call information to the technician service'"
                        + " EXEC Co_InsertAddIn 'ServiceCallUploader', 'Upload Service Call', 3, 'SC_DISPATCH', 0, [@AddInFileName], 1, 'SCCalls', 'View', 'Uploads service call information to the technician service'"
                    + " END"
                    + " ELSE IF  EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[Co_InsertListDialogAddIn]') AND type in (N'P', N'PC'))"
                    + " BEGIN"
                        + " EXEC Co_InsertListDialogAddIn 'SC_CALLS', 'ServiceCallUploader', 'Upload Service Call', [@AddInFileName], '1', 'SCCalls', 'View', 'Uploads service call information to the technician service'"
                    + " END");

                sqlString.addString("@AddInFileName", !string.IsNullOrEmpty(AddInFileName) && AddInFileName.Valid ? AddInFileName.Value : "ServiceRequestUploader.exe");
                Connection.ExecuteSQLString(sqlString);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.insertMenuLinks, " + ex.Message);
            }
        }
        public Result saveCall(CallData call, WSTypes.Bool_ex optReschedule)
        {
            try
            {
                Connection.BeginTrans("saveCall");

                bool bReschedule = false;
                if (optReschedule.Valid && optReschedule.Value)
                    bReschedule = true;
                if (bReschedule)
                    RescheduleCall(call);
                else
                    Save(call);
                Connection.CommitTrans("saveCall");
            }
            catch (Exception ex)
            {
                Connection.RollbackTrans("saveCall");
                throw ex;
            }
            return Errors.ClearInstance();
        }
        public Result setCallClosed(CallData Call, WSTypes.Bool_ex Reschedule)
        {
            CallData call = getCall(Call.CallNumber);
            call.PONumber = Call.PONumber;
            call.CallType.Code = Call.CallType.Code;
            call.CloseDate = Call.CloseDate;
            call.IncompleteCode.Code = Call.IncompleteCode.Code;
            call.IncompleteDescription = Call.IncompleteDescription;
            call.IncompleteDeliveryMethod.ID = Call.IncompleteDeliveryMethod.ID;
            call.IncompleteRequiredDate = Call.IncompleteRequiredDate;
            call.Notes = Call.Notes;
            call.StatusCode.Code = Call.StatusCode.Code;

            if (Call.IncompleteCode.Valid)
                call.HoldCode.clearValue();

            call.ClearMaterialsUsed();
            call.MaterialsUsed = Call.MaterialsUsed;
            call.ClearMaterialsNeeded();
            call.MaterialsNeeded = Call.MaterialsNeeded;

            call.ClearMeters();
            call.Meters = Call.Meters;
            call.ClearRepairs();
            call.RepairCodes = Call.RepairCodes;
            call.ClearProblems();
            call.ProblemCodes = Call.ProblemCodes;
            call.ClearLabors();
            call.Labors = Call.Labors;

            bool bReschedule = false;
            if (Reschedule.Valid && Reschedule.Value)
                bReschedule = true;
            if (bReschedule)
                RescheduleCall(call);
            else
                Save(call);

            return Errors.ClearInstance();
        }
        public void voidDispatch(int technicianID, bool allTechsOnCall, AuthInfo auth)
        {
            try
            {
                Command cmd = new Command();
                cmd.SetProcedure("SC_VoidDispatch");
                cmd.AddString("@vs_UserID", auth.User);
                cmd.AddInt("@vi_TechnicianID", technicianID);
                cmd.AddBool("@vb_AllTechsOnCall", allTechsOnCall);
                Connection.ExecuteCommand(cmd);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.voidDispatch, " + ex.Message);
            }
        }

        public bool markCallComplete(WSTypes.eaCodeType CallNumber, WSTypes.DateTime_ex CloseDate, AuthInfo auth)
        {
            try
            {
                Results rs;
                bool bDispatched = false;
                int techID = 0;

                WS_Utils.ensureCallID(ref CallNumber);

                SQLString sqlStr = new SQLString();
                sqlStr.Append("SELECT Status, TechnicianID FROM SCCalls WHERE CallID = [@CallID]");
                sqlStr.addInt("@CallID", CallNumber.ID.Value);
                if (Connection.ExecuteSQLStringWithRs(sqlStr, out rs))
                {
                    bDispatched = rs.NZFieldValue("Status").ToString().ToUpper() == "D";
                    techID = rs.NZFieldValueInt("TechnicianID");
                }
                Connection.CloseResults(rs);

                if (!bDispatched)
                {
                    sqlStr = new SQLString();
                    sqlStr.Append("SELECT TechnicianID FROM SCDispatches WHERE CallID = [@CallID]");
                    sqlStr.addInt("@CallID", CallNumber.ID.Value);
                    if (Connection.ExecuteSQLStringWithRs(sqlStr, out rs))
                    {
                        bDispatched = true;
                        techID = rs.NZFieldValueInt("TechnicianID");
                    }
                    Connection.CloseResults(rs);
                }

                if (bDispatched)
                    voidDispatch(techID, false, auth);

                SQLStatement sqlStatement = new SQLStatement("SCCalls");
                sqlStatement.addDateTime("CloseDate", CloseDate.Value);
                sqlStatement.addString("Status", "CMP");
                sqlStatement.Where.Append("CallID=[@CallID]");
                sqlStatement.Where.addInt("@CallID", CallNumber.ID.Value);
                Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.Update);

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.markCallComplete, " + ex.Message);
            }
        }

        #region Codes

        public CodeListData getProblemCodeList(string lastTimeStamp)
        {
            try
            {
                CodeListData problemCodeData = new CodeListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                SQLString sql = new SQLString();
                sql.Append(" SELECT *"
                    + " FROM SCProblemCodes pc"
                    + " WHERE pc.LastUpdate BETWEEN [@StartTime] AND [@EndTime] "
                );

                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CodeListDetail detail = new CodeListDetail();

                        detail.Active = rs.NZFieldValueBool("Active");
                        detail.Description = rs.NZFieldValueString("Description");
                        WS_Utils.FilleaCode(ref detail.Number, rs, "ProblemCodeID", "ProblemCode");
                        problemCodeData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                problemCodeData.TimeStamp = WS_Utils.StampFromTime(endTime);

                return problemCodeData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getProblemCodeList, " + ex.Message);
            }
        }
        public CodeListData getRepairCodeList(string lastTimeStamp)
        {
            try
            {
                CodeListData repairCodeData = new CodeListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                SQLString sql = new SQLString();
                sql.Append(" SELECT *"
                    + " FROM SCRepairCodes rc"
                    + " WHERE rc.LastUpdate BETWEEN [@StartTime] AND [@EndTime]"
                );

                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CodeListDetail detail = new CodeListDetail();

                        detail.Active = rs.FieldValueBool("Active");
                        detail.Description = rs.NZFieldValueString("Description");
                        WS_Utils.FilleaCode(ref detail.Number, rs, "RepairCodeID", "RepairCode");
                        repairCodeData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                repairCodeData.TimeStamp = WS_Utils.StampFromTime(endTime);

                return repairCodeData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getRepairCodeList, " + ex.Message);
            }
        }
        public CodeListData getCallTypeList(string lastTimeStamp)
        {
            try
            {
                CodeListData callTypeData = new CodeListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                SQLString sql = new SQLString();
                sql.Append(" SELECT *"
                    + " FROM SCCallTypes ct"
                    + " WHERE ct.LastUpdate BETWEEN [@StartTime] AND [@EndTime] "
                );

                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CodeListDetail detail = new CodeListDetail();

                        detail.Active = rs.FieldValueBool("Active");
                        detail.Description = rs.NZFieldValueString("Description");
                        WS_Utils.FilleaCode(ref detail.Number, rs, "CallTypeID", "CallType");
                        callTypeData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                callTypeData.TimeStamp = WS_Utils.StampFromTime(endTime);

                return callTypeData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getCallTypeList, " + ex.Message);
            }
        }
        public CodeListData getHoldCodeList(string lastTimeStamp)
        {
            try
            {
                CodeListData holdCodeData = new CodeListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                SQLString sql = new SQLString();
                sql.Append(" SELECT *"
                    + " FROM SHOnHoldCodes hc"
                    + " WHERE hc.LastUpdate BETWEEN [@StartTime] AND [@EndTime]"
                );

                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CodeListDetail detail = new CodeListDetail();

                        detail.Active = rs.FieldValueBool("Active");
                        detail.Description = rs.NZFieldValueString("Description");
                        WS_Utils.FilleaCode(ref detail.Number, rs, "OnHoldCodeID", "OnHoldCode");
                        holdCodeData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                holdCodeData.TimeStamp = WS_Utils.StampFromTime(endTime);

                return holdCodeData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getHoldCodeList, " + ex.Message);
            }
        }
        public CodeListData getCallStatusList(string lastTimeStamp)
        {
            try
            {
                CodeListData callStatusData = new CodeListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                SQLString sql = new SQLString();
                sql.Append(" SELECT *"
                    + " FROM SCCallStatusTypes st"
                    + " WHERE st.LastUpdate BETWEEN [@StartTime] AND [@EndTime]"
                );

                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CodeListDetail detail = new CodeListDetail();

                        detail.Active = true;
                        detail.Description = rs.NZFieldValueString("Description");
                        WS_Utils.FilleaCode(ref detail.Number, rs, "TypeID", "Type");
                        callStatusData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                callStatusData.TimeStamp = WS_Utils.StampFromTime(endTime);

                return callStatusData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getCallStatusList, " + ex.Message);
            }
        }
        public CodeListData getIncompleteCodeList(string lastTimeStamp)
        {
            try
            {
                CodeListData incompleteCodeData = new CodeListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                SQLString sql = new SQLString();
                sql.Append(" SELECT *"
                    + " FROM SCIncompleteCodes inc"
                    + " WHERE inc.LastUpdate BETWEEN [@StartTime] AND [@EndTime]"
                );

                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CodeListDetail detail = new CodeListDetail();

                        detail.Active = rs.FieldValueBool("Active");
                        detail.Description = rs.NZFieldValueString("Description");
                        WS_Utils.FilleaCode(ref detail.Number, rs, "IncompleteCodeID", "IncompleteCode");
                        incompleteCodeData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                incompleteCodeData.TimeStamp = WS_Utils.StampFromTime(endTime);

                return incompleteCodeData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getIncompleteCodeList, " + ex.Message);
            }
        }
        public CodeListData getCancelCodeList(string lastTimeStamp)
        {
            try
            {
                CodeListData cancelCodeData = new CodeListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                SQLString sql = new SQLString();
                sql.Append(" SELECT *"
                    + " FROM SCCancelCodes cc"
                    + " WHERE cc.LastUpdate BETWEEN [@StartTime] AND [@EndTime]"
                );

                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CodeListDetail detail = new CodeListDetail();

                        detail.Active = rs.FieldValueBool("Active");
                        detail.Description = rs.NZFieldValueString("Description");
                        WS_Utils.FilleaCode(ref detail.Number, rs, "CancelCodeID", "CancelCode");
                        cancelCodeData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                cancelCodeData.TimeStamp = WS_Utils.StampFromTime(endTime);

                return cancelCodeData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getCancelCodeList, " + ex.Message);
            }
        }

        public CodeListData getDeliveryMethodList()
        {
            try
            {
                CodeListData deliveryMethodData = new CodeListData();

                SQLString sql = new SQLString();
                sql.Append("SELECT *"
                    + " FROM ICDeliveryMethods dm "
                );

                Results rs;

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CodeListDetail detail = new CodeListDetail();

                        detail.Active = true;
                        detail.Description = "";
                        WS_Utils.FilleaCode(ref detail.Number, rs, "DeliveryMethodID", "DeliveryMethod");
                        deliveryMethodData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                return deliveryMethodData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getDeliveryMethodList, " + ex.Message);
            }
        }

        #endregion
        #region RetreiveCall & GetCallList

        public TechnicianAvailabilitySummary getTechnicianAvailability(WSTypes.eaCodeType Technician, WSTypes.DateTime_ex optStartDate, string lastTimeStamp)
        {
            try
            {
                WS_Utils.ensureTechnicianID(ref Technician);

                if (!optStartDate.Valid)
                    optStartDate.Value = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

                TechnicianAvailabilitySummary techAvail = new TechnicianAvailabilitySummary();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                Results rs;
                SQLString sql = new SQLString();
                sql.Append(" SELECT av.*, a.AgentNumber"
                    + " FROM SHAgentUnavailableHistory av"
                    + " LEFT JOIN SHAgents a ON a.AgentID = av.BackupTechnicianID"
                    + " WHERE av.AgentID =[@TechnicianID] "
                    + " AND av.LastUpdate BETWEEN [@StartTime] AND [@EndTime] "
                    + " AND av.UnavailableTo > [@optStartDate] "
                    );
                sql.addInt("@TechnicianID", Technician.ID);
                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);
                sql.addDateTime("@optStartDate", optStartDate);

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        TechnicianAvailabilityDetail detail = new TechnicianAvailabilityDetail();

                        detail.Description = rs.NZFieldValueString("Description");
                        detail.UnavailableFrom = rs.FieldValueDateTime("UnavailableFrom");
                        detail.UnavailableTo = rs.FieldValueDateTime("UnavailableTo");

                        WS_Utils.FilleaCode(ref detail.BackupTechnician, rs, "BackupTechnicianID", "AgentNumber");

                        techAvail.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                sql.Reset();
                sql.Append("SELECT t.BackupTechnicianID, a.AgentNumber FROM SCTechnicians t INNER JOIN SHAgents a ON a.AgentID = t.BackupTechnicianID WHERE t.TechnicianID = [@TechnicianID] ");
                sql.addInt("@TechnicianID", Technician.ID.Value);
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    WS_Utils.FilleaCode(ref techAvail.BackupTechnician, rs, "BackupTechnicianID", "AgentNumber");
                }
                Connection.CloseResults(rs);

                techAvail.TimeStamp = WS_Utils.StampFromTime(endTime);

                return techAvail;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getTechnicianAvailability, " + ex.Message);
            }
        }

        public CallListData getCallList(string lastTimeStamp)
        {
            return getOpenList(lastTimeStamp, true);
        }

        public CallListData getOpenList(string lastTimeStamp, bool bAll)
        {
            try
            {
                CallListData callData = new CallListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                Results rs;
                SQLString sql = new SQLString();
                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);

                if (!bAll)
                {
                    sql.Append("SELECT c.CallNumber, c.CallID, "
                        + " rc.CallNumber [RescheduledCallNumber], "
                        + " c.RescheduledCallID, "
                        + " e.EquipmentID,"
                        + " e.EquipmentNumber,"
                        + " m.ModelID,"
                        + " m.Model,"
                        + " e.SerialNumber,"
                        + " s.TypeID [StatusID], "
                        + " c.Status,"
                        + " c.OnHoldCodeID,"
                        + " hc.OnHoldCode,"
                        + " c.Date,"
                        + " c.CreateDate,"
                        + " c.LastUpdate,"
                        + " c.TechnicianID,"
                        + " a.AgentNumber [TechnicianNumber],"
                        + " c.MasterCallID,"
                        + " mc.CallNumber [MasterCallNumber]"
                        + " FROM SCCalls c"
                        + " INNER JOIN SCCallStatusTypes s ON c.Status = s.Type"
                        + " LEFT JOIN SCEquipments e ON e.EquipmentID = c.EquipmentID"
                        + " LEFT JOIN ICItems it ON e.ItemID = it.ItemID"
                        + " LEFT JOIN SHAgents a ON c.TechnicianID = a.AgentID"
                        + " LEFT JOIN ICModels m ON it.ModelID = m.ModelID"
                        + " LEFT JOIN SHOnHoldCodes hc ON c.OnHoldCodeID = hc.OnHoldCodeID"
                        + " LEFT JOIN SCCalls rc ON rc.CallID = c.RescheduledCallID"
                        + " LEFT JOIN SCCalls mc ON c.MasterCallID = mc.CallID"
                        + " WHERE c.Status IN ('P','S','D','H') " //only Pending, Scheduled, Dispatched, or On Hold calls
                            + " AND c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] " //only those changed since we last updated
                    );
                }
                else
                {
                    sql.Append("SELECT c.CallNumber, c.CallID, "
                        + " rc.CallNumber [RescheduledCallNumber], "
                        + " c.RescheduledCallID, "
                        + " e.EquipmentID,"
                        + " e.EquipmentNumber,"
                        + " m.ModelID,"
                        + " m.Model,"
                        + " e.SerialNumber,"
                        + " s.TypeID [StatusID], "
                        + " c.Status,"
                        + " c.OnHoldCodeID,"
                        + " hc.OnHoldCode,"
                        + " c.Date,"
                        + " c.CreateDate,"
                        + " c.LastUpdate,"
                        + " c.TechnicianID,"
                        + " a.AgentNumber [TechnicianNumber],"
                        + " c.MasterCallID,"
                        + " mc.CallNumber [MasterCallNumber]"
                        + " FROM SCCalls c"
                        + " INNER JOIN SCCallStatusTypes s ON c.Status = s.Type"
                        + " LEFT JOIN SCEquipments e ON e.EquipmentID = c.EquipmentID"
                        + " LEFT JOIN ICItems it ON e.ItemID = it.ItemID"
                        + " LEFT JOIN SHAgents a ON c.TechnicianID = a.AgentID"
                        + " LEFT JOIN ICModels m ON it.ModelID = m.ModelID"
                        + " LEFT JOIN SHOnHoldCodes hc ON c.OnHoldCodeID = hc.OnHoldCodeID"
                        + " LEFT JOIN SCCalls rc ON rc.CallID = c.RescheduledCallID"
                        + " LEFT JOIN SCCalls mc ON c.MasterCallID = mc.CallID"
                        + " WHERE c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] " //only those changed since we last updated
                    );
                }


                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CallListDetail detail = new CallListDetail();

                        PopulateListDetail(ref detail, rs);

                        callData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                callData.TimeStamp = WS_Utils.StampFromTime(endTime);
                return callData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getOpenList, " + ex.Message);
            }
        }

        public CallListData getOpenListForEquipment(WSTypes.eaCodeType EquipmentNumber, string lastTimeStamp)
        {
            try
            {
                WS_Utils.ensureEquipmentID(ref EquipmentNumber);

                CallListData callData = new CallListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);


                Results rs;
                SQLString sql = new SQLString();
                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);
                sql.Append("SELECT c.CallNumber, c.CallID, "
                    + " rc.CallNumber [RescheduledCallNumber], "
                    + " c.RescheduledCallID, "
                    + " e.EquipmentID,"
                    + " e.EquipmentNumber,"
                    + " m.ModelID,"
                    + " m.Model,"
                    + " e.SerialNumber,"
                    + " s.TypeID [StatusID], "
                    + " c.Status,"
                    + " c.OnHoldCodeID,"
                    + " hc.OnHoldCode,"
                    + " c.Date,"
                    + " c.CreateDate,"
                    + " c.LastUpdate,"
                    + " c.TechnicianID,"
                    + " a.AgentNumber [TechnicianNumber],"
                    + " c.MasterCallID,"
                    + " mc.CallNumber [MasterCallNumber]"
                    + " FROM SCCalls c"
                    + " INNER JOIN SCCallStatusTypes s ON c.Status = s.Type"
                    + " LEFT JOIN SCEquipments e ON e.EquipmentID = c.EquipmentID"
                    + " LEFT JOIN ICItems it ON e.ItemID = it.ItemID"
                    + " LEFT JOIN SHAgents a ON c.TechnicianID = a.AgentID"
                    + " LEFT JOIN ICModels m ON it.ModelID = m.ModelID"
                    + " LEFT JOIN SHOnHoldCodes hc ON c.OnHoldCodeID = hc.OnHoldCodeID"
                    + " LEFT JOIN SCCalls rc ON rc.CallID = c.RescheduledCallID"
                    + " LEFT JOIN SCCalls mc ON c.MasterCallID = mc.CallID"
                    + " WHERE c.Status IN ('P','S','D','H') " //only Pending, Scheduled, Dispatched, or On Hold calls
                        + " AND c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] " // only those changed since we last updated
                        + " AND e.EquipmentID = [@EquipmentID]"
                );
                sql.addInt("@EquipmentID", EquipmentNumber.ID.Value);
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CallListDetail detail = new CallListDetail();

                        PopulateListDetail(ref detail, rs);


                        callData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                callData.TimeStamp = WS_Utils.StampFromTime(endTime);
                return callData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getOpenListForEquipment, " + ex.Message);
            }
        }
        public CallListData getCallListForEquipment(WSTypes.eaCodeType EquipmentNumber, string lastTimeStamp)
        {
            try
            {
                WS_Utils.ensureEquipmentID(ref EquipmentNumber);

                CallListData callData = new CallListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);


                Results rs;
                SQLString sql = new SQLString();
                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);
                sql.Append("SELECT c.CallNumber, c.CallID, "
                    + " rc.CallNumber [RescheduledCallNumber], "
                    + " c.RescheduledCallID, "
                    + " e.EquipmentID,"
                    + " e.EquipmentNumber,"
                    + " m.ModelID,"
                    + " m.Model,"
                    + " e.SerialNumber,"
                    + " s.TypeID [StatusID], "
                    + " c.Status,"
                    + " c.OnHoldCodeID,"
                    + " hc.OnHoldCode,"
                    + " c.Date,"
                    + " c.CreateDate,"
                    + " c.LastUpdate,"
                    + " c.TechnicianID,"
                    + " a.AgentNumber [TechnicianNumber],"
                    + " c.MasterCallID,"
                    + " mc.CallNumber [MasterCallNumber]"
                    + " FROM SCCalls c"
                    + " INNER JOIN SCCallStatusTypes s ON c.Status = s.Type"
                    + " LEFT JOIN SCEquipments e ON e.EquipmentID = c.EquipmentID"
                    + " LEFT JOIN ICItems it ON e.ItemID = it.ItemID"
                    + " LEFT JOIN SHAgents a ON c.TechnicianID = a.AgentID"
                    + " LEFT JOIN ICModels m ON it.ModelID = m.ModelID"
                    + " LEFT JOIN SHOnHoldCodes hc ON c.OnHoldCodeID = hc.OnHoldCodeID"
                    + " LEFT JOIN SCCalls rc ON rc.CallID = c.RescheduledCallID"
                    + " LEFT JOIN SCCalls mc ON c.MasterCallID = mc.CallID"
                    + " WHERE c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] " //only those changed since we last updated
                        + " AND e.EquipmentID = [@EquipmentID]"
                );
                sql.addInt("@EquipmentID", EquipmentNumber.ID.Value);


                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CallListDetail detail = new CallListDetail();

                        PopulateListDetail(ref detail, rs);

                        callData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                callData.TimeStamp = WS_Utils.StampFromTime(endTime);
                return callData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getCallListForEquipment, " + ex.Message);
            }
        }

        public CallListData GetCallListForWorkOrder(WSTypes.eaCodeType workOrderNumber, string lastTimeStamp)
        {
            try
            {
                WS_Utils.ensureWorkOrderID(ref workOrderNumber);

                CallListData callData = new CallListData();

                DateTime endTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);


                Results rs;
                SQLString sql = new SQLString();
                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", endTime);
                sql.Append("SELECT c.CallNumber, c.CallID, "
                    + " rc.CallNumber [RescheduledCallNumber], "
                    + " c.RescheduledCallID, "
                    + " e.EquipmentID,"
                    + " e.EquipmentNumber,"
                    + " m.ModelID,"
                    + " m.Model,"
                    + " e.SerialNumber,"
                    + " s.TypeID [StatusID], "
                    + " c.Status,"
                    + " c.OnHoldCodeID,"
                    + " hc.OnHoldCode,"
                    + " c.Date,"
                    + " c.CreateDate,"
                    + " c.LastUpdate,"
                    + " c.TechnicianID,"
                    + " a.AgentNumber [TechnicianNumber],"
                    + " c.MasterCallID,"
                    + " mc.CallNumber [MasterCallNumber]"
                    + " FROM SCCalls c"
                    + " INNER JOIN SCCallStatusTypes s ON c.Status = s.Type"
                    + " INNER JOIN SCWorkOrders wo ON wo.WorkOrderID = c.WorkOrderID"
                    + " LEFT JOIN SCEquipments e ON e.EquipmentID = c.EquipmentID"
                    + " LEFT JOIN ICItems it ON e.ItemID = it.ItemID"
                    + " LEFT JOIN SHAgents a ON c.TechnicianID = a.AgentID"
                    + " LEFT JOIN ICModels m ON it.ModelID = m.ModelID"
                    + " LEFT JOIN SHOnHoldCodes hc ON c.OnHoldCodeID = hc.OnHoldCodeID"
                    + " LEFT JOIN SCCalls rc ON rc.CallID = c.RescheduledCallID"
                    + " LEFT JOIN SCCalls mc ON c.MasterCallID = mc.CallID"
                    + " WHERE c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] " //only those changed since we last updated
                        + " AND wo.WorkOrderID = [@WorkOrderID]"
                );
                sql.addInt("@WorkOrderID", workOrderNumber.ID.Value);


                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        CallListDetail detail = new CallListDetail();

                        PopulateListDetail(ref detail, rs);

                        callData.addDetail(detail);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);

                callData.TimeStamp = WS_Utils.StampFromTime(endTime);
                return callData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.GetCallListForWorkOrder, " + ex.Message);
            }
        }

        private void PopulateListDetail(ref CallListDetail dt, Results rs)
        {
            try
            {
                WS_Utils.FilleaCode(ref dt.CallNumber, rs, "CallID", "CallNumber");
                WS_Utils.FilleaCode(ref dt.EquipmentNumber, rs, "EquipmentID", "EquipmentNumber");
                WS_Utils.FilleaCode(ref dt.HoldCode, rs, "OnHoldCodeID", "OnHoldCode");
                WS_Utils.FilleaCode(ref dt.ModelNumber, rs, "ModelID", "Model");
                WS_Utils.FilleaCode(ref dt.ParentCallNumber, rs, "RescheduledCallID", "RescheduledCallNumber");
                WS_Utils.FilleaCode(ref dt.MasterParentCallNumber, rs, "MasterCallID", "MasterCallNumber");
                WS_Utils.FilleaCode(ref dt.StatusCode, rs, "StatusID", "Status");
                WS_Utils.FilleaCode(ref dt.TechnicianNumber, rs, "TechnicianID", "TechnicianNumber");

                dt.CallDate = rs.FieldValueDateTime("Date");
                dt.SerialNumber = rs.NZFieldValueString("SerialNumber");
                dt.CreateDate = rs.FieldValueDateTime("CreateDate");
                dt.LastUpdate = rs.FieldValueDateTime("LastUpdate");
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.PopulateListDetail, " + ex.Message);
            }
        }


        public CallData getCall(WSTypes.eaCodeType CallNumber)
        {
            try
            {
                WS_Utils.ensureCallID(ref CallNumber);

                int callID = CallNumber.ID;

                CallData callData = new CallData();
                //Populate Call Header
                Command cmd = new Command();
                Results rs = null;
                cmd.SetProcedure("WS_SCLoadCallHeader");
                cmd.AddInt("@CallID", callID);
                if (Connection.ExecuteCommandWithRs(cmd, out rs))
                {
                    callData.Address = rs.NZFieldValueString("Address");
                    callData.AvgMonthlyVolume3Mo = rs.NZFieldValueDouble("AvgMonthlyVolume3Mo");
                    WS_Utils.FilleaCode(ref callData.BillCode, rs, "BillCodeID", "BillCode");
                    callData.Caller = rs.NZFieldValueString("Caller");
                    WS_Utils.FilleaCode(ref callData.CallNumber, rs, "CallID", "CallNumber");
                    WS_Utils.FilleaCode(ref callData.CallType, rs, "CallTypeID", "CallType");
                    WS_Utils.FilleaCode(ref callData.CancelCode, rs, "CancelCodeID", "CancelCode");
                    callData.CancelDescription = rs.NZFieldValueString("CancelDescription");
                    callData.City = rs.NZFieldValueString("City");
                    callData.CloseDate = rs.NZFieldValueDateTime("CloseDate");
                    callData.CustomerName = rs.NZFieldValueString("CustomerName");
                    WS_Utils.FilleaCode(ref callData.CustomerNumber, rs, "CustomerID", "CustomerNumber");
                    callData.CallDate = rs.NZFieldValueDateTime("Date");
                    callData.Description = rs.NZFieldValueString("Description");
                    callData.EquipmentContact = rs.NZFieldValueString("EquipmentContact");
                    callData.EquipmentLocation = rs.NZFieldValueString("EquipmentLocation");
                    WS_Utils.FilleaCode(ref callData.EquipmentNumber, rs, "EquipmentID", "EquipmentNumber");
                    callData.Fax = rs.NZFieldValueString("Fax");
                    WS_Utils.FilleaCode(ref callData.HoldCode, rs, "HoldCodeID", "HoldCode");
                    WS_Utils.FilleaCode(ref callData.IncompleteCode, rs, "IncompleteCodeID", "IncompleteCode");
                    callData.IncompleteDescription = rs.NZFieldValueString("IncompleteDescription");
                    callData.MiscCharge = rs.NZFieldValueDouble("MiscCharge");
                    callData.MiscDescription = rs.NZFieldValueString("MiscDescription");
                    WS_Utils.FilleaCode(ref callData.Model, rs, "ModelID", "Model");
                    callData.Notes = rs.NZFieldValueString("Notes");
                    callData.Phone1 = rs.NZFieldValueString("Phone1");
                    callData.Phone2 = rs.NZFieldValueString("Phone2");
                    callData.PONumber = rs.NZFieldValueString("PONumber");
                    callData.PORequired = rs.NZFieldValueBool("PORequired");
                    callData.PreventativeMaintenance = rs.NZFieldValueBool("PreventativeMaintenance");
                    WS_Utils.FilleaCode(ref callData.PriorityCode, rs, "PriorityCodeID", "PriorityCode");
                    callData.Rank = rs.NZFieldValueInt("Rank");
                    callData.SerialNumber = rs.NZFieldValueString("SerialNumber");
                    callData.State = rs.NZFieldValueString("State");
                    WS_Utils.FilleaCode(ref callData.StatusCode, rs, "StatusCodeID", "StatusCode");
                    WS_Utils.FilleaCode(ref callData.TechnicianNumber, rs, "TechnicianID", "TechnicianNumber");
                    WS_Utils.FilleaCode(ref callData.TermCode, rs, "TermCodeID", "TermCode");
                    WS_Utils.FilleaCode(ref callData.TerritoryCode, rs, "TerritoryID", "TerritoryCode");
                    callData.WarrantyDate = rs.NZFieldValueDateTime("WarrantyDate");
                    WS_Utils.FilleaCode(ref callData.WorkOrderNumber, rs, "WorkOrderID", "WorkOrderNumber");
                    callData.Zip = rs.NZFieldValueString("Zip");
                    Object o = rs.FieldValue("StandardOffsetFromGMT");
                    WS_Utils.FilleaCode(ref callData.CallerContact, rs, "CallerContactID", "CallerContact");
                    if (o == DBNull.Value)
                        callData.StandardOffsetFromGMT.clearValue();
                    else
                        callData.StandardOffsetFromGMT = (int)o;
                }
                Connection.CloseResults(rs);

                //Populate Meters
                LoadMeters(callData);

                //Populate Labors
                LoadLabors(callData);

                //Populate Materials
                LoadMaterials(callData);

                //Populate Problems
                LoadProblems(callData);

                //Populate Repairs
                LoadRepairs(callData);

                return callData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getCall, " + ex.Message);
            }
        }

        /// <summary>
        /// This method is used strictly for the service call uploader.
        /// The service call uploader is supposed to be able to download open calls
        /// modify them, complete them, and then upload them for processing.
        /// This method has the same functionality as getCall but will provide
        /// access to materials, meters, problems, repairs, and labors for calls
        /// that are already invoiced in this context.
        /// </summary>
        /// <param name="CallNumber"></param>
        /// <returns></returns>
        public CallData getServiceCall(WSTypes.eaCodeType CallNumber)
        {
            try
            {
                WS_Utils.ensureCallID(ref CallNumber);

                int callID = CallNumber.ID;

                CallData callData = new CallData();
                //Populate Call Header
                Command cmd = new Command();
                Results rs = null;
                cmd.SetProcedure("WS_SCLoadCallHeader");
                cmd.AddInt("@CallID", callID);
                if (Connection.ExecuteCommandWithRs(cmd, out rs))
                {
                    callData.Address = rs.NZFieldValueString("Address");
                    callData.AvgMonthlyVolume3Mo = rs.NZFieldValueDouble("AvgMonthlyVolume3Mo");
                    WS_Utils.FilleaCode(ref callData.BillCode, rs, "BillCodeID", "BillCode");
                    callData.Caller = rs.NZFieldValueString("Caller");
                    WS_Utils.FilleaCode(ref callData.CallNumber, rs, "CallID", "CallNumber");
                    WS_Utils.FilleaCode(ref callData.CallType, rs, "CallTypeID", "CallType");
                    WS_Utils.FilleaCode(ref callData.CancelCode, rs, "CancelCodeID", "CancelCode");
                    callData.CancelDescription = rs.NZFieldValueString("CancelDescription");
                    callData.City = rs.NZFieldValueString("City");
                    callData.CloseDate = rs.NZFieldValueDateTime("CloseDate");
                    callData.CustomerName = rs.NZFieldValueString("CustomerName");
                    WS_Utils.FilleaCode(ref callData.CustomerNumber, rs, "CustomerID", "CustomerNumber");
                    callData.CallDate = rs.NZFieldValueDateTime("Date");
                    callData.Description = rs.NZFieldValueString("Description");
                    callData.EquipmentContact = rs.NZFieldValueString("EquipmentContact");
                    callData.EquipmentLocation = rs.NZFieldValueString("EquipmentLocation");
                    WS_Utils.FilleaCode(ref callData.EquipmentNumber, rs, "EquipmentID", "EquipmentNumber");
                    callData.Fax = rs.NZFieldValueString("Fax");
                    WS_Utils.FilleaCode(ref callData.HoldCode, rs, "HoldCodeID", "HoldCode");
                    WS_Utils.FilleaCode(ref callData.IncompleteCode, rs, "IncompleteCodeID", "IncompleteCode");
                    callData.IncompleteDescription = rs.NZFieldValueString("IncompleteDescription");
                    callData.MiscCharge = rs.NZFieldValueDouble("MiscCharge");
                    callData.MiscDescription = rs.NZFieldValueString("MiscDescription");
                    WS_Utils.FilleaCode(ref callData.Model, rs, "ModelID", "Model");
                    callData.Notes = rs.NZFieldValueString("Notes");
                    callData.Phone1 = rs.NZFieldValueString("Phone1");
                    callData.Phone2 = rs.NZFieldValueString("Phone2");
                    callData.PONumber = rs.NZFieldValueString("PONumber");
                    callData.PORequired = rs.NZFieldValueBool("PORequired");
                    callData.PreventativeMaintenance = rs.NZFieldValueBool("PreventativeMaintenance");
                    WS_Utils.FilleaCode(ref callData.PriorityCode, rs, "PriorityCodeID", "PriorityCode");
                    callData.Rank = rs.NZFieldValueInt("Rank");
                    callData.SerialNumber = rs.NZFieldValueString("SerialNumber");
                    callData.State = rs.NZFieldValueString("State");
                    WS_Utils.FilleaCode(ref callData.StatusCode, rs, "StatusCodeID", "StatusCode");
                    WS_Utils.FilleaCode(ref callData.TechnicianNumber, rs, "TechnicianID", "TechnicianNumber");
                    WS_Utils.FilleaCode(ref callData.TermCode, rs, "TermCodeID", "TermCode");
                    WS_Utils.FilleaCode(ref callData.TerritoryCode, rs, "TerritoryID", "TerritoryCode");
                    callData.WarrantyDate = rs.NZFieldValueDateTime("WarrantyDate");
                    WS_Utils.FilleaCode(ref callData.WorkOrderNumber, rs, "WorkOrderID", "WorkOrderNumber");
                    callData.Zip = rs.NZFieldValueString("Zip");
                    Object o = rs.FieldValue("StandardOffsetFromGMT");
                    WS_Utils.FilleaCode(ref callData.CallerContact, rs, "CallerContactID", "CallerContact");
                    if (o == DBNull.Value)
                        callData.StandardOffsetFromGMT.clearValue();
                    else
                        callData.StandardOffsetFromGMT = (int)o;
                }
                Connection.CloseResults(rs);

                //Populate Meters
                LoadMeters(callData, true);

                //Populate Labors
                LoadLabors(callData, true);

                //Populate Materials
                LoadMaterials(callData, true);

                //Populate Problems
                LoadProblems(callData, true);

                //Populate Repairs
                LoadRepairs(callData, true);

                return callData;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getServiceCall, " + ex.Message);
            }
        }

        private void LoadMeters(CallData call, bool includeInvoicedCalls=false)
        {
            try
            {
                if (call.CallNumber.ID > 0)
                {
                    Command cmd = new Command();
                    Results rs = null;
                    cmd.SetProcedure("WS_SCLoadCallMeters");
                    cmd.AddInt("@CallID", call.CallNumber.ID);
                    if (Connection.ExecuteCommandWithRs(cmd, out rs))
                    {
                        while (rs.HasMoreRecords())
                        {
                            CallData.CallMeter meter = new CallData.CallMeter();
                            meter.MeterID = rs.NZFieldValueInt("MeterID");
                            meter.MeterDescription = rs.NZFieldValueString("MeterDescription");
                            WS_Utils.FilleaCode(ref meter.MeterType, rs, "MeterTypeID", "MeterType");
                            Object valMeterReading = rs.FieldValue("MeterReading");
                            if (valMeterReading != null && valMeterReading != DBNull.Value)
                                meter.MeterReading = Convert.ToDouble(valMeterReading);
                            meter.MeterReadingDate = rs.FieldValueDateTime("MeterReadingDate");
                            call.AddMeter(meter);
                            rs.MoveNext();
                        }
                    }
                    Connection.CloseResults(rs);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.LoadMeters, " + ex.Message);
            }
        }
        private void LoadMaterials(CallData Call, bool includeInvoicedCalls = false)
        {
            try
            {
                if (Call.CallNumber.ID > 0)
                {
                    Command cmd = new Command();
                    Results rs = null;
                    cmd.SetProcedure("WS_LoadCallMaterials");
                    cmd.AddInt("@vi_CallID", Call.CallNumber.ID);
                    if (Connection.ExecuteCommandWithRs(cmd, out rs))
                    {
                        while (rs.HasMoreRecords())
                        {
                            CallData.CallMaterial material = new CallData.CallMaterial();
                            material.Quantity = rs.NZFieldValueDouble("Quantity");
                            WS_Utils.FilleaCode(ref material.Item, rs, "ItemID", "Item");
                            WS_Utils.FilleaCode(ref material.UsageStatus, rs, "UsageStatusID", "UsageStatus");
                            Call.AddMaterialUsed(material);
                            rs.MoveNext();
                        }
                    }
                    Connection.CloseResults(rs);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.LoadMaterials, " + ex.Message);
            }
        }
        private void LoadLabors(CallData Call, bool includeInvoicedCalls = false)
        {
            try
            {
                if (Call.CallNumber.ID > 0)
                {
                    Command cmd = new Command();
                    Results rs = null;
                    cmd.SetProcedure("WS_LoadCallLabors");
                    cmd.AddInt("@vi_CallID", Call.CallNumber.ID);
                    if (Connection.ExecuteCommandWithRs(cmd, out rs))
                    {
                        while (rs.HasMoreRecords())
                        {
                            //unless invoiced calls are included, skip labor records of type 2
                            if (!includeInvoicedCalls && 
                                Convert.ToInt32(rs.FieldValue("LaborType")) == 2)
                            {
                                rs.MoveNext();
                            }
                            else
                            {
                                if (includeInvoicedCalls &&
                                    Call.StatusCode.ID == 8 &&
                                    Convert.ToInt32(rs.FieldValue("LaborType")) != 2)
                                {
                                    rs.MoveNext();
                                }
                                else
                                {
                                    CallData.CallLabor labor = new CallData.CallLabor();
                                    labor.DispatchDate = rs.NZFieldValueDateTime("Dispatch");
                                    labor.ArrivalDate = rs.NZFieldValueDateTime("Arrival");
                                    labor.DepartureDate = rs.NZFieldValueDateTime("Departure");
                                    labor.Assist = rs.FieldValueBool("Assist");
                                    labor.OdometerStart = Convert.ToInt32(rs.FieldValue("OdometerStart"));
                                    labor.OdometerEnd = Convert.ToInt32(rs.FieldValue("OdometerEnd"));
                                    labor.TravelHours = Convert.ToDouble(rs.FieldValue("TravelHours"));
                                    WS_Utils.FilleaCode(ref labor.TechnicianNumber, rs, "TechnicianID", "AgentNumber");

                                    Call.AddLabor(labor);

                                    rs.MoveNext();
                                }
                            }
                        }
                    }
                    Connection.CloseResults(rs);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.LoadLabors, " + ex.Message);
            }
        }
        private void LoadProblems(CallData Call, bool includeInvoicedCalls = false)
        {
            try
            {
                if (Call.CallNumber.ID > 0)
                {
                    Results rs = null;
                    SQLString sqls = new SQLString();
                    if (Call.StatusCode.ID == 8 &
                        includeInvoicedCalls)
                    {
                        sqls.Append(" SELECT r.CallID, c.ProblemCodeID, c.ProblemCode"
                            + " FROM SCReports r"
                            + " INNER JOIN SCReportProblemCodes p ON p.ReportID = r.ReportID"
                            + " INNER JOIN SCProblemCodes c ON p.ProblemCodeID = c.ProblemCodeID"
                            + " WHERE r.CallID =[@CallID]"
                        );
                    }
                    else
                    {
                        sqls.Append(" SELECT p.CallID, c.ProblemCodeID, c.ProblemCode"
                            + " FROM SCQReportProblemCodes p"
                            + " INNER JOIN SCProblemCodes c ON p.ProblemCodeID = c.ProblemCodeID"
                            + " WHERE p.CallID =[@CallID]"
                        );
                    }
                    sqls.addInt("@CallID", Call.CallNumber.ID);
                    if (Connection.ExecuteSQLStringWithRs(sqls, out rs))
                    {
                        while (rs.HasMoreRecords())
                        {
                            WSTypes.eaCodeType CallProblem = new WSTypes.eaCodeType();
                            WS_Utils.FilleaCode(ref CallProblem, rs, "ProblemCodeID", "ProblemCode");
                            Call.AddProblem(CallProblem);
                            rs.MoveNext();
                        }
                    }
                    Connection.CloseResults(rs);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.LoadProblems, " + ex.Message);
            }
        }
        private void LoadRepairs(CallData Call, bool includeInvoicedCalls = false)
        {
            try
            {
                if (Call.CallNumber.ID > 0)
                {
                    Results rs=null;
                    SQLString sqls = new SQLString();
                    if (Call.StatusCode.ID == 8 &
                        includeInvoicedCalls)
                    {
                        sqls.Append(" SELECT p.CallID, c.RepairCodeID, c.RepairCode"
                            + " FROM SCReports p"
                            + " INNER JOIN SCReportRepairCodes r ON r.ReportID = p.ReportID"
                            + " INNER JOIN SCRepairCodes c ON r.RepairCodeID = c.RepairCodeID"
                            + " WHERE p.CallID =[@CallID]"
                        );
                    }
                    else
                    {
                        sqls.Append(" SELECT r.CallID, c.RepairCodeID, c.RepairCode"
                            + " FROM SCQReportRepairCodes r"
                            + " INNER JOIN SCRepairCodes c ON r.RepairCodeID = c.RepairCodeID"
                            + " WHERE r.CallID =[@CallID]"
                        );
                    }
                    sqls.addInt("@CallID", Call.CallNumber.ID);
                    if (Connection.ExecuteSQLStringWithRs(sqls, out rs))
                    {
                        while (rs.HasMoreRecords())
                        {
                            WSTypes.eaCodeType repairs = new WSTypes.eaCodeType();
                            WS_Utils.FilleaCode(ref repairs, rs, "RepairCodeID", "RepairCode");
                            Call.AddRepair(repairs);
                            rs.MoveNext();
                        }
                    }
                    Connection.CloseResults(rs);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.LoadRepairs, " + ex.Message);
            }
        }
        #endregion
        #region SetCallInfo
        public WSTypes.eaCodeType addMultipleCalls(AuthInfo Auth, CallDataList calls, WSTypes.DateTime_ex optOpenTimeOverride)
        {
            WSTypes.eaCodeType WorkOrder = calls.WorkOrder;
            WSTypes.eaCodeType NewCallNumber = new WSTypes.eaCodeType();
            try
            {
                Connection.BeginTrans("RemoteDispatchInterface.WS_Call.addMultipleCalls");

                foreach (CallData call in calls.Calls)
                {
                    if (WorkOrder.ID.Valid || WorkOrder.Code.Valid)
                        call.WorkOrderNumber = WorkOrder;

                    NewCallNumber = addCall(Auth, call, optOpenTimeOverride);

                    if (!WorkOrder.ID.Valid)
                    {
                        WorkOrder = getCall(NewCallNumber).WorkOrderNumber;
                        WS_Utils.ensureWorkOrderID(ref WorkOrder);
                        call.WorkOrderNumber = WorkOrder;
                    }


                    call.CallNumber = NewCallNumber;

                    this.saveCall(call, false);
                }
                Connection.CommitTrans("RemoteDispatchInterface.WS_Call.addMultipleCalls");
            }
            catch (Exception ex)
            {
                Connection.RollbackTrans("RemoteDispatchInterface.WS_Call.addMultipleCalls");
                throw ex;
            }

            return WorkOrder;
        }

        public WSTypes.eaCodeType addCallToExistingWorkOrder(AuthInfo Auth, 
                                                             CallData call, 
                                                             WSTypes.eaCodeType WorkOrder, 
                                                             WSTypes.DateTime_ex optOpenTimeOverride)
        {
            WSTypes.eaCodeType newCallNumber = new WSTypes.eaCodeType();

            try
            {

                call.WorkOrderNumber = WorkOrder;

                newCallNumber = addCall(Auth, call, optOpenTimeOverride);

            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.addCall, " + ex.Message);
            }

            return newCallNumber;
        }

        /// <summary>
        /// Add a service call that exists in the remote overseer to the 
        /// automation
        /// </summary>
        /// <param name="Auth"></param>
        /// <param name="call"></param>
        /// <param name="optOpenTimeOverride"></param>
        /// <returns></returns>
        public WSTypes.eaCodeType addCall(AuthInfo           Auth, 
                                          CallData           call, 
                                          WSTypes.DateTime_ex optOpenTimeOverride)
        {
            try
            {
                WSTypes.eaCodeType callNumber = new WSTypes.eaCodeType();

                try
                {
                    //Validate Inputs
                    if(!call.UseUnknownEquipment.Valid || 
                        (call.UseUnknownEquipment.Valid && !call.UseUnknownEquipment.Value))
                        WS_Utils.ensureEquipmentID(ref call.EquipmentNumber);
                    WS_Utils.ensureString("Caller", call.Caller);
                    WS_Utils.ensureString("Description", call.Description);
                    WS_Utils.ensureTechnicianID(ref call.TechnicianNumber, true);
                    WS_Utils.ensureCallTypeID(ref call.CallType, true);
                    WS_Utils.ensureCustomerID(ref call.CustomerNumber, true);

                    Connection.BeginTrans("RemoteDispatchInterface.WS_Call.addCall");

                    Command cmd = new Command();
                    cmd.SetProcedure("pip.WebApp_SCInsertServiceCall");
                    cmd.AddString("@UserID", Auth.User);
                    if (!call.UseUnknownEquipment.Valid ||
                        (call.UseUnknownEquipment.Valid && !call.UseUnknownEquipment.Value))
                        cmd.AddInt("@EquipmentID", call.EquipmentNumber.ID);
                    else
                    {
                        if (!call.CustomerNumber.Valid)
                            throw new Exception("If you are using unknown equipment you need a customer");
                        cmd.AddZNInt("@EquipmentID", 0);
                        cmd.AddInt("@LocationID", (int)call.CustomerNumber.ID);
                        cmd.AddString("@UnknownDesc", "UNKNOWN EQUIPMENT");
                        cmd.AddString("@UnknownSN", "---");
                    }
                    cmd.AddString("@Caller", call.Caller);
                    cmd.AddString("@Description", call.Description);
                    if (call.CallNumber.Code.Valid)
                        cmd.AddString("@CallNumber", call.CallNumber.Code.Value);
                    if (call.WorkOrderNumber.ID.Valid)
                        cmd.AddInt("@WorkOrderID", call.WorkOrderNumber.ID.Value);
                    else if (call.WorkOrderNumber.Code.Valid)
                        cmd.AddString("@WorkOrderNumber", call.WorkOrderNumber.Code.Value);
                    if (call.WorkOrderRemarks.Valid)
                        cmd.AddString("@WorkOrderRemarks", call.WorkOrderRemarks.Value);
                    if(call.CallDate.Valid)
                        cmd.AddDateTime("@CallDate", call.CallDate.Value);

                    if (call.JobID.Valid)
                    {
                        WS_Utils.ensureJobID(ref call.JobID);
                        cmd.AddInt("@JobID", (int)call.JobID.ID);
                    }

                    if (call.CallType.Valid)
                        cmd.AddInt("@CallTypeID", call.CallType.ID.Value);

                    if (call.UseContractInfo.Valid && call.UseContractInfo.Value)
                    {
                        if (!call.ContractNumber.ID.Valid)
                            WS_Utils.ensureContractID(ref call.ContractNumber);
                        cmd.AddInt("@ContractID", call.ContractNumber.ID.Value);
                        if (call.BillCode.Code.Valid || call.BillCode.ID.Valid)
                        {
                            if (!call.BillCode.ID.Valid)
                                WS_Utils.ensureBillCodeID(ref call.BillCode);
                            cmd.AddInt("@BillCodeID", call.BillCode.ID.Value);
                        }
                    }

                    cmd.AddInt("@CallID", 0, Command.ParameterDirection.Output);
                    Connection.ExecuteCommand(cmd);
                    callNumber.ID = cmd.ParameterInt("@CallID");
                    call.CallNumber = new WSTypes.eaCodeType();
                    call.CallNumber.ID.Valid = true;
                    call.CallNumber.ID.Value = (int)callNumber.ID;
                    call.User = Auth.User;
                    WS_Utils.ensureCallNumber(ref callNumber);


                    if(call.Notes.Valid)
                        SaveNote(call, string.Empty);
                    if (call.TechnicianNumber.Valid || optOpenTimeOverride.Valid || call.PONumber.Valid || call.CustomerNumber.Valid || call.BillToNumber.Valid
                        || call.BillCode.Valid || call.ReqDate.Valid || call.EstStartDate.Valid || call.EstDuration.Valid || call.Dispatched.Valid || call.Callback.Valid
                        || call.StatusCode.Valid || call.PriorityCode.Valid || call.CancelCode.Valid || call.HoldCode.Valid
                        || call.Address.Valid || call.City.Valid || call.State.Valid || call.Zip.Valid || call.Country.Valid)
                    {
                        SQLStatement sqlStmt = new SQLStatement("SCCalls");
                        if (call.TechnicianNumber.Valid)
                            sqlStmt.addInt("TechnicianID", call.TechnicianNumber.ID.Value);
                        if (optOpenTimeOverride.Valid)
                            sqlStmt.addDateTime("Date", optOpenTimeOverride.Value);
                        if (call.PONumber.Valid)
                            sqlStmt.addString("PONumber", call.PONumber.Value);
                        if (call.CustomerNumber.Valid)
                        {
                            WS_Utils.ensureCustomerID(ref call.CustomerNumber);
                            sqlStmt.addInt("CustomerID", call.CustomerNumber.ID.Value);
                        }
                        if (call.BillToNumber.Valid)
                        {
                            WS_Utils.ensureCustomerID(ref call.BillToNumber);
                            sqlStmt.addInt("BillToID", call.BillToNumber.ID.Value);
                        }
                        if (call.BillCode.Valid)
                        {
                            WS_Utils.ensureBillCodeID(ref call.BillCode);
                            sqlStmt.addInt("BillCodeID", call.BillCode.ID.Value);
                        }
                        if (call.ReqDate.Valid)
                            sqlStmt.addDateTime("ReqDate", call.ReqDate.Value);
                        if (call.EstStartDate.Valid)
                            sqlStmt.addDateTime("EstStartDate", call.EstStartDate.Value);
                        if (call.EstDuration.Valid)
                            sqlStmt.addString("EstDuration", call.EstDuration.Value);
                        if (call.Dispatched.Valid)
                            sqlStmt.addInt("Dispatched", call.Dispatched.Value);
                        if (call.Callback.Valid)
                            sqlStmt.addBool("Callback", call.Callback.Value);
                        if (call.StatusCode.Valid)
                        {
                            WS_Utils.ensureStatusCode(ref call.StatusCode);
                            sqlStmt.addString("Status", call.StatusCode.Code.Value);
                        }
                        if(call.PriorityCode.Valid)
                        {
                            WS_Utils.ensurePriorityCodeID(ref call.PriorityCode);
                            sqlStmt.addInt("PriorityID", call.PriorityCode.ID.Value);
                        }
                        if(call.CancelCode.Valid)
                        {
                            WS_Utils.ensureCancelCodeID(ref call.CancelCode);
                            sqlStmt.addInt("CancelCodeID", call.CancelCode.ID.Value);
                        }
                        if (call.HoldCode.Valid)
                        {
                            WS_Utils.ensureOnHoldCodeID(ref call.HoldCode);
                            sqlStmt.addInt("OnHoldCodeID", call.HoldCode.ID.Value);
                        }
                        if (call.Address.Valid)
                            sqlStmt.addString("AddressStreet", call.Address.Value);
                        if (call.City.Valid)
                            sqlStmt.addString("AddressCity", call.City.Value);
                        if (call.State.Valid)
                            sqlStmt.addString("AddressState", call.State.Value);
                        if (call.Zip.Valid)
                            sqlStmt.addString("AddressZip", call.Zip.Value);
                        if (call.Country.Valid)
                            sqlStmt.addString("AddressCountry", call.Country.Value);
                        sqlStmt.Where.Append("CallID=[@CallID]");
                        sqlStmt.Where.addInt("@CallID", callNumber.ID.Value);
                        Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Update);
                    }

                    Connection.CommitTrans("RemoteDispatchInterface.WS_Call.addCall");
                }
                catch (Exception ex)
                {
                    Connection.RollbackTrans("RemoteDispatchInterface.WS_Call.addCall");
                    throw ex;
                }

                return callNumber;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.addCall, " + ex.Message);
            }
        }
        public WSTypes.eaCodeType addNew(AuthInfo Auth, WSTypes.eaCodeType Equipment, WSTypes.String_ex Caller, WSTypes.String_ex Description, WSTypes.eaCodeType optTechnicianOverride, WSTypes.DateTime_ex optOpenTimeOverride, WSTypes.String_ex optPONumber, WSTypes.eaCodeType optCallType)
        {
            try
            {
                WSTypes.eaCodeType callNumber = new WSTypes.eaCodeType();

                try
                {
                    //Validate Inputs
                    WS_Utils.ensureEquipmentID(ref Equipment);
                    WS_Utils.ensureString("Caller", Caller);
                    WS_Utils.ensureString("Description", Description);
                    WS_Utils.ensureTechnicianID(ref optTechnicianOverride, true);
                    WS_Utils.ensureCallTypeID(ref optCallType, true);

                    Connection.BeginTrans("RemoteDispatchInterface.WS_Call.addNew");

                    Command cmd = new Command();
                    cmd.SetProcedure("pip.WebApp_SCInsertServiceCall");
                    cmd.AddInt("@EquipmentID", (int)Equipment.ID);
                    cmd.AddString("@Caller", Caller);
                    cmd.AddString("@Description", Description);
                    cmd.AddInt("@CallID", 0, Command.ParameterDirection.Output);
                    cmd.AddString("@UserID", Auth.User);
                    Connection.ExecuteCommand(cmd);
                    callNumber.ID = cmd.ParameterInt("@CallID");
                    WS_Utils.ensureCallNumber(ref callNumber);

                    if (optTechnicianOverride.Valid || optCallType.Valid || optOpenTimeOverride.Valid || optPONumber.Valid)
                    {
                        SQLStatement sqlStmt = new SQLStatement("SCCalls");
                        if (optTechnicianOverride.Valid)
                            sqlStmt.addInt("TechnicianID", optTechnicianOverride.ID.Value);
                        if (optOpenTimeOverride.Valid)
                            sqlStmt.addDateTime("Date", optOpenTimeOverride.Value);
                        if (optPONumber.Valid)
                            sqlStmt.addString("PONumber", optPONumber.Value);
                        if (optCallType.Valid)
                            sqlStmt.addInt("CallTypeID", optCallType.ID.Value);
                        sqlStmt.Where.Append("CallID=[@CallID]");
                        sqlStmt.Where.addInt("@CallID", callNumber.ID.Value);
                        Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.Update);
                    }

                    Connection.CommitTrans("RemoteDispatchInterface.WS_Call.addNew");
                }
                catch (Exception ex)
                {
                    Connection.RollbackTrans("RemoteDispatchInterface.WS_Call.addNew");
                    throw ex;
                }

                return callNumber;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.addNew, " + ex.Message);
            }
        }
        public void Assign(WSTypes.eaCodeType CallNumber, WSTypes.eaCodeType TechnicianNumber)
        {
            try
            {
                WS_Utils.ensureTechnicianID(ref TechnicianNumber);
                WS_Utils.ensureCallID(ref CallNumber);

                Command cmd = new Command();
                cmd.SetProcedure("WS_AssignCall");
                cmd.AddInt("@CallID", (int)CallNumber.ID);
                cmd.AddInt("@TechnicianID", (int)TechnicianNumber.ID);
                Connection.ExecuteCommand(cmd);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.Assign, " + ex.Message);
            }
        }
        public void Dispatch(WSTypes.eaCodeType CallNumber, WSTypes.eaCodeType TechnicianNumber, WSTypes.DateTime_ex DispatchTime)
        {
            try
            {
                WS_Utils.ensureTechnicianID(ref TechnicianNumber);
                WS_Utils.ensureCallID(ref CallNumber);
                WS_Utils.ensureDateTime("DispatchTime", DispatchTime);

                SQLString sqlStr = new SQLString();
                sqlStr.Append("SELECT a.AgentID FROM SCCalls c INNER JOIN SHAgents a ON c.TechnicianID = a.AgentID WHERE c.CallID = [@CallID] ");
                sqlStr.addInt("@CallID", (int)CallNumber.ID);

                Results rs = null;

                try
                {
                    if (Connection.ExecuteSQLStringWithRs(sqlStr, out rs))
                    {
                        if (rs.FieldValueInt("AgentID") != (int)TechnicianNumber.ID)
                            throw new Exception("Technician is not assigned to call.  Can't dispatch.");
                    }
                    else
                        throw new Exception("Call doesn't exist.  Can't dispatch.");
                }
                finally
                {
                    Connection.CloseResults(rs);
                }

                Command cmd = new Command();
                cmd.SetProcedure("WS_DispatchCall");
                cmd.AddInt("@CallID", (int)CallNumber.ID);
                cmd.AddInt("@TechnicianID", (int)TechnicianNumber.ID);
                cmd.AddString("@UserID", "admin");
                cmd.AddDateTime("@DispatchDate", DispatchTime);
                Connection.ExecuteCommand(cmd);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.Dispatch, " + ex.Message);
            }
        }
        public void Undispatch(WSTypes.eaCodeType CallNumber, WSTypes.eaCodeType TechnicianNumber)
        {
            try
            {
                WS_Utils.ensureTechnicianID(ref TechnicianNumber);
                WS_Utils.ensureCallID(ref CallNumber);

                Command cmd = new Command();
                cmd.SetProcedure("WS_UndispatchCall");
                cmd.AddInt("@CallID", (int)CallNumber.ID);
                cmd.AddInt("@TechnicianID", (int)TechnicianNumber.ID);
                Connection.ExecuteCommand(cmd);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.Undispatch, " + ex.Message);
            }
        }
        private void Cancel(CallData call)
        {
            try
            {
                WS_Utils.ensureCallID(ref call.CallNumber);
                WS_Utils.ensureCancelCodeID(ref call.CancelCode);
                WS_Utils.ensureString("CancelDescription", call.CancelDescription);
                WS_Utils.ensureDateTime("CloseDate", call.CloseDate);


                Command cmd = new Command();
                cmd.SetProcedure("SC_PostCancel");
                cmd.AddString("@vs_UserID", "admin");
                cmd.AddInt("@vi_CallID", (int)call.CallNumber.ID);
                cmd.AddInt("@vi_CancelCodeID", (int)call.CancelCode.ID);
                cmd.AddDateTime("@vd_CancelDate", call.CloseDate);
                cmd.AddString("@vs_Comments", call.CancelDescription);
                Connection.ExecuteCommand(cmd);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.Cancel, " + ex.Message);
            }
        }
        public void Save(CallData call)
        {
            SaveInternal(call, false);
        }
        public void RescheduleCall(CallData call)
        {
            SaveInternal(call, true);
        }

        /// <summary>
        /// Internal saving methods
        /// </summary>
        /// <param name="call"></param>
        private void SaveInternal(CallData call, bool bReschedule)
        {
            try
            {
                if (call.StatusCode.Valid)
                {
                    switch (call.StatusCode.Code.Value.Trim())
                    {
                        case "P":
                        case "D":
                        case "S":
                        case "H":
                        case "OKB":
                        case "C":
                        case "CMP":
                            SaveDB(getValid(call), false, bReschedule);
                            break;
                        case "X":
                            Cancel(call);
                            break;
                        case "I":
                            throw new Exception("Call can't be Invoiced Remotely.");
                        default:
                            throw new Exception("Call Status is not a valid code.");
                    }
                }
                else
                    SaveDB(getValid(call), false, bReschedule);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.Save, " + ex.Message);
            }
        }
        private CallData getValid(CallData call)
        {
            try
            {
                CallData Return = getCall(call.CallNumber);
                if (call.BillCode.Valid)
                    Return.BillCode = call.BillCode;
                if (call.CallType.Valid)
                    Return.CallType = call.CallType;
                if (call.CancelCode.Valid)
                    Return.CancelCode = call.CancelCode;
                if (call.CancelDescription.Valid)
                    Return.CancelDescription = call.CancelDescription.Value;
                if (call.CloseDate.Valid)
                    Return.CloseDate = call.CloseDate.Value;
                if (call.Description.Valid)
                    Return.Description = call.Description.Value;
                if (call.EquipmentNumber.Valid)
                    Return.EquipmentNumber = call.EquipmentNumber;
                if (call.HoldCode.Valid)
                    Return.HoldCode = call.HoldCode;
                if (call.IncompleteCode.Valid)
                    Return.IncompleteCode = call.IncompleteCode;
                if (call.IncompleteDescription.Valid && call.IncompleteDescription.Value.Length > 0)
                    Return.IncompleteDescription = call.IncompleteDescription;
                if (call.MiscCharge.Valid)
                    Return.MiscCharge = call.MiscCharge;
                if (call.MiscDescription.Valid && call.MiscDescription.Value.Length > 0)
                    Return.MiscDescription = call.MiscDescription;
                if (call.Notes.Valid)
                    Return.Notes = call.Notes;
                if (call.PONumber.Valid)
                    Return.PONumber = call.PONumber;
                if (call.PreventativeMaintenance.Valid)
                    Return.PreventativeMaintenance = call.PreventativeMaintenance;
                if (call.PriorityCode.Valid)
                    Return.PriorityCode = call.PriorityCode;
                if (call.Rank.Valid)
                    Return.Rank = call.Rank;
                if (call.StatusCode.Valid)
                    Return.StatusCode = call.StatusCode;
                if (call.TechnicianNumber.Valid)
                    Return.TechnicianNumber = call.TechnicianNumber;
                if (call.IncompleteRequiredDate.Valid)
                    Return.IncompleteRequiredDate = call.IncompleteRequiredDate;
                if (call.IncompleteDeliveryMethod.Valid)
                    Return.IncompleteDeliveryMethod = call.IncompleteDeliveryMethod;

                if (call.Labors != null)
                    Return.Labors = call.Labors;
                else
                    Return.Labors = null;

                if (call.MaterialsNeeded != null)
                    Return.MaterialsNeeded = call.MaterialsNeeded;
                else
                    Return.MaterialsNeeded = null;

                if (call.MaterialsUsed != null)
                    Return.MaterialsUsed = call.MaterialsUsed;
                else
                    Return.MaterialsUsed = null;

                if (call.Meters != null)
                    Return.Meters = call.Meters;
                else
                    Return.Meters = null;

                if (call.ProblemCodes != null)
                    Return.ProblemCodes = call.ProblemCodes;
                else
                    Return.ProblemCodes = null;

                if (call.RepairCodes != null)
                    Return.RepairCodes = call.RepairCodes;
                else
                    Return.RepairCodes = null;

                Return.User = call.User;

                return Return;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.getValid, " + ex.Message);
            }
        }
        private void SaveDB(CallData call, bool bIsBCall, bool bReschedule)
        {
            try
            {
                //check materials used for any bad parts before we start
                string badSyncData = FindBadParts(ref call);

                if (!call.TechnicianNumber.Valid)
                {
                    SQLString techSql = new SQLString();
                    techSql.Append("SELECT a.AgentNumber FROM SCCalls c INNER JOIN SHAgents a ON c.TechnicianID = a.AgentID WHERE c.CallID=[@CallID]");
                    techSql.addInt("@CallID", call.CallNumber.ID.Value);
                    call.TechnicianNumber.Code = DG.DB.Connection.GetSingleDBValueString(techSql.getSQLString());
                }

                WS_Utils.ensureTechnicianID(ref call.TechnicianNumber);
                WS_Utils.ensureCallTypeID(ref call.CallType);
                WS_Utils.ensureCustomerID(ref call.CustomerNumber, true);
                WS_Utils.ensureStatusCode(ref call.StatusCode);
                if (call.CancelCode.Valid)
                    WS_Utils.ensureCancelCodeID(ref call.CancelCode);
                if (call.IncompleteCode.Valid)
                    WS_Utils.ensureIncompleteCodeID(ref call.IncompleteCode);
                if (call.HoldCode.Valid)
                    WS_Utils.ensureHoldCodeID(ref call.HoldCode);

                string strStatus = call.StatusCode.Code.Value.Trim();
                if (bReschedule)
                {
                    try
                    {
                        WS_Utils.ensureIncompleteCodeID(ref call.IncompleteCode);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Call reschedule requested, but no incomplete code is given.  The incomplete code is required when a reschedule is requested.", ex);
                    }
                    if (!(strStatus == "OKB" || strStatus == "C" || strStatus == "CMP"))
                        throw new Exception("Call reschedule requested, but call not placed in closed state.  A rescheduled call must be placed in a closed state (CMP,C,OKB) when a reschedule is reqested.");
                }



                int materialCount = 0;
                if (call.MaterialsNeeded != null)
                    materialCount = call.MaterialsNeeded.Length;

                //if this is not a bcall, check to see if materials have been listed for this call
                if (!bIsBCall)
                {
                    //materials are needed, so a delivery method is required
                    if (materialCount > 0)
                        WS_Utils.ensureDeliveryMethodID(ref call.IncompleteDeliveryMethod);
                    else
                    {
                        if (call.IncompleteDeliveryMethod.Valid)
                            throw new Exception("IncompleteDeliveryMethod was supplied when no materials are needed.  Possible state problem.  Do not supply IncompleteDeliveryMethod unless materials needed are also supplied.");
                        if (call.IncompleteRequiredDate.Valid && call.IncompleteRequiredDate.Value >= System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                            throw new Exception("IncompleteRequiredDate was supplied when no materials are needed.  Possible state problem.  Do not supply IncompleteRequiredDate unless materials needed are also supplied.");
                    }
                }


                try
                {
                    Connection.BeginTrans("RemoteDispatchInterface.WS_Call.Save");

                    Command cmd = new Command();

                    if (strStatus != "D")
                    {
                        cmd.SetProcedure("WSRT_FixDispatch");
                        cmd.AddString("@UserID", "admin");
                        cmd.AddInt("@CallID", (int)call.CallNumber.ID);
                        cmd.AddInt("@TechnicianID", (int)call.TechnicianNumber.ID);
                        Connection.ExecuteCommand(cmd);
                        cmd.ClearParameters();
                    }

                    if (bIsBCall)
                    {
                        cmd.SetProcedure("WS_SCInsertCallHeader");
                        if (call.CallNumber.ID.Value > 0)
                            cmd.AddInt("@ParentCallID", call.CallNumber.ID.Value);
                        else
                        {
                            throw new Exception("Parent Call not set, new call can't be generated");
                        }
                    }
                    else
                    {
                        cmd.SetProcedure("WS_SCUpdateCallHeader");
                        cmd.AddInt("@CallID", call.CallNumber.ID.Value);
                    }
                    cmd.AddString("@Description", call.Description);
                    cmd.AddInt("@CallTypeID", (int)call.CallType.ID);
                    cmd.AddZNInt("@CancelCodeID", (int)call.CancelCode.ID);
                    cmd.AddString("@CancelDescription", call.CancelDescription);
                    cmd.AddZNInt("@OnHoldCodeID", (int)call.HoldCode.ID);

                    string notes = String.Empty;
                    Results rs;
                    if (bIsBCall)
                    {
                        notes = call.Notes;
                    }
                    else
                    {
                        SQLString sql = new SQLString();
                        sql.Append("SELECT NoteID, Notes, NoteCount FROM SCCalls WHERE CallID = [@CallID]");
                        sql.addInt("@CallID", call.CallNumber.ID.Value);
                        if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                        {
                            call.NoteID = rs.NZFieldValueInt("NoteID");
                            notes = rs.NZFieldValue("Notes").ToString();
                            call.NoteCount = rs.NZFieldValueInt("NoteCount");
                        }
                        Connection.CloseResults(rs);
                    }
                    cmd.AddString("@Notes", notes);
                    cmd.AddString("@PONumber", call.PONumber);
                    cmd.AddString("@StatusCode", call.StatusCode.Code);
                    cmd.AddDateTime("@CloseDate", call.CloseDate);
                    cmd.AddString("@BadSyncData", badSyncData);


                    rs = null;
                    Connection.ExecuteCommandWithRs(cmd, out rs);


                    if (bIsBCall)
                    {
                        try
                        {
                            call.CallNumber.ID = rs.FieldValueInt(0);
                            WS_Utils.ensureCallNumber(ref call.CallNumber);
                        }
                        catch (Exception)
                        {
                            throw new Exception("Couldn't get CallID for new call.");
                        }
                    }
                    Connection.CloseResults(rs);
                    cmd.ClearParameters();



                    cmd.SetProcedure("WSRT_CallEnsureReport");
                    cmd.AddInt("@CallID", (int)call.CallNumber.ID);
                    cmd.AddZNInt("@IncompleteCodeID", (int)call.IncompleteCode.ID);
                    cmd.AddZNString("@IncompleteDescription", call.IncompleteDescription.Value);
                    cmd.AddDouble("@MiscAmount", call.MiscCharge);
                    cmd.AddString("@MiscDescription", call.MiscDescription);
                    cmd.AddBool("@PreventativeMaintenance", call.PreventativeMaintenance);
                    cmd.AddDateTime("@CloseDate", call.CloseDate);
                    cmd.AddZNInt("@DelayCodeID", 0);
                    cmd.AddString("@UserID", "admin");
                    Connection.ExecuteCommand(cmd);

                    SaveNote(call, notes);

                    SaveLabors((int)call.CallNumber.ID, call.Labors);

                    if (!bReschedule)
                    {
                        //start adding new materials to the materials used list
                        if (call.MaterialsNeeded != null)
                            foreach (CallData.CallMaterial cm in call.MaterialsNeeded)
                            {
                                cm.UsageStatus.ID = 2;
                                call.AddMaterialUsed(cm);
                            }
                        call.ClearMaterialsNeeded();
                    }

                    SaveMaterialsInternal(call, bIsBCall);
                    SaveMeters((int)call.CallNumber.ID, call.Meters);
                    SaveProblems((int)call.CallNumber.ID, call.ProblemCodes);
                    SaveRepairs((int)call.CallNumber.ID, call.RepairCodes);

                    cmd.ClearParameters();
                    cmd.SetProcedure("WSRT_CallCalcReport");
                    cmd.AddInt("@CallID", (int)call.CallNumber.ID);
                    Connection.ExecuteCommand(cmd);


                    if (strStatus != "P" && strStatus != "S" && strStatus != "D")
                    {
                        cmd.ClearParameters();
                        cmd.SetProcedure("WSRT_CallCheckIn");
                        cmd.AddInt("@CallID", (int)call.CallNumber.ID);
                        Connection.ExecuteCommand(cmd);
                    }

                    if (bReschedule)
                        RescheduleInternal(call);

                    Connection.CommitTrans("RemoteDispatchInterface.WS_Call.Save");

                    if (badSyncData.Length > 0)
                        Errors.AddInfo(badSyncData);
                }
                catch (Exception ex)
                {
                    Connection.RollbackTrans("RemoteDispatchInterface.WS_Call.Save");
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.SaveDB, " + ex.Message);
            }
        }
        private string FindBadParts(ref CallData call)
        {
            try
            {
                string badParts = "";

                if (call.MaterialsUsed != null)
                {
                    int badCount = 0;
                    Int32 idx;

                    //okay, we have to find bad syncs
                    List<int> badIndices = new List<int>();
                    WS_Utils wsu = new WS_Utils();
                    for (int i = 0, len = call.MaterialsUsed.Length; i < len; i++)
                    {
                        String s = call.MaterialsUsed[i].Item.Code.Value;
                        if (!wsu.IdentifyPart(ref s, out idx))
                        {
                            badParts += call.MaterialsUsed[i].Item.Code + ", ";
                            call.MaterialsUsed[i].Item.clearValue();
                            badIndices.Add(i);
                            badCount++;
                        }
                        else
                        {
                            call.MaterialsUsed[i].Item.Code = s;
                            call.MaterialsUsed[i].Item.ID = idx;
                        }
                    }
                    List<CallData.CallMaterial> CM = new List<CallData.CallMaterial>();
                    foreach (CallData.CallMaterial cm in call.MaterialsUsed)
                    {
                        if (!(cm.Item.Code.Valid == false && cm.Item.ID.Valid == false))
                            CM.Add(cm);
                    }

                    call.MaterialsUsed = CM.ToArray();

                    if (badParts.Length > 0)
                    {
                        badParts = badParts.Substring(0, badParts.Length - 2);  //remove trailing comma

                        badParts = "While changing call status to " + call.StatusCode.Code + ", Found bad parts: " + badParts;
                        call.HoldCode.Code = "BadSync";
                        call.HoldCode.ID.clearValue();
                        call.StatusCode.Code = "H";

                    }
                }

                return badParts;
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.FindBadParts, " + ex.Message);
            }
        }
        private void CalculateHours(CallData.CallLabor labor, ref double dblLaborHours, ref double dblOvertimeHours, ref double dblInterruptionHours)
        {
            Command cmd = null;
            cmd = new Command();
            dblLaborHours = 0;
            dblOvertimeHours = 0;

            if (labor.ArrivalDate.Value > System.Data.SqlTypes.SqlDateTime.MinValue.Value &&
                labor.DepartureDate.Value > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                //use the stored procedure Sh_DiffWorkHours

                cmd.SetProcedure("Sh_DiffWorkHours");
                cmd.AddInt("@vi_ServiceHourCodeID", 1);
                cmd.AddDateTime("@vd_StartTime", labor.ArrivalDate);
                cmd.AddDateTime("@vd_EndTime", labor.DepartureDate);
                cmd.AddDouble("@vd_Labor", 0, Command.ParameterDirection.Output);
                cmd.AddDouble("@vd_Overtime", 0, Command.ParameterDirection.Output);

                Connection.ExecuteCommand(cmd);
                dblLaborHours = cmd.ParameterDouble("@vd_Labor");
                dblOvertimeHours = cmd.ParameterDouble("@vd_Overtime");

                //now divide in minutes by 60 to get values in hours
                dblLaborHours = dblLaborHours / 60;
                dblOvertimeHours = dblOvertimeHours / 60;
            }

            dblInterruptionHours = 0;

            foreach (CallData.LaborInterruption intr in labor.Interruptions)
            {
                dblInterruptionHours = dblInterruptionHours + (double)intr.Hours;
            }

            if (dblInterruptionHours > dblOvertimeHours + dblLaborHours)
            {
                throw new Exception("Interruptions exceed time between arrival and departure.");
            }


            //if the comm reg value = 1, handle Interrupt hours as OT
            if ((int)DG.DB.Utils.Core.GetRegValue(0, "Config\\S/C", "InterruptHours") == 1)
            {
                //if the OT is bigger than the interrupt hr val
                if (dblOvertimeHours >= dblInterruptionHours)
                {
                    dblOvertimeHours = dblOvertimeHours - dblInterruptionHours;
                }
                else  //otherwise subtract OT from Regular and OT
                {
                    dblLaborHours = dblLaborHours + dblOvertimeHours - dblInterruptionHours;
                    dblOvertimeHours = 0;
                }
            }
            else    //otherwise handle Interrupt hours as Regular time
            {
                //if the Regular is bigger than the interrupt hr val
                if (dblLaborHours >= dblInterruptionHours)
                {
                    dblLaborHours = dblLaborHours - dblInterruptionHours;
                }
                else  //otherwise subtract Regular from Regular and OT
                {
                    dblOvertimeHours = dblLaborHours + dblOvertimeHours - dblInterruptionHours;
                    dblLaborHours = 0;
                }
            }

        }
        private void SaveNote(CallData call, string previousNote)
        {
            try
            {
                bool previousNoteExists = false;
                bool bInsertHeader = false;
                SQLStatement stmt = new SQLStatement();

                if (!(String.IsNullOrEmpty(call.Notes) && call.NoteID == Basic.IDNull))
                {
                    if (String.IsNullOrEmpty(call.Notes))
                        call.Notes = String.Empty;

                    stmt.Reset("SCCallNotes");
                    stmt.addString("Note", call.Notes);
                    stmt.addString("UpdatorID", call.User);
                    stmt.addPreparedString("LastUpdate", "GetDate()");
                    if (call.NoteID == Basic.IDNull)
                    {
                        stmt.addString("CreatorID", call.User);
                        stmt.addPreparedString("CreateDate", "GetDate()");
                        call.NoteID = Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert,true);
                        bInsertHeader = true;
                    }
                    else
                    {
                        if (!previousNote.Equals(call.Notes))
                        {
                            if (!String.IsNullOrEmpty(previousNote))
                            {
                                //insert a copy of the existing note into the log table
                                SQLString sql = new SQLString();
                                sql.Append("INSERT INTO SCCallNoteDetails (NoteID, Note, TypeID, CreatorID, CreateDate, UpdatorID, LastUpdate) ");
                                sql.Append("SELECT NoteID, Note, 1 [TypeID], CreatorID, LastUpdate, UpdatorID, LastUpdate FROM SCCallNotes WHERE NoteID = [@NoteID]");
                                sql.addInt("@NoteID", call.NoteID);
                                Connection.ExecuteSQLString(sql);
                                previousNoteExists = true;
                            }
                            //UPDATE the note text they entered
                            stmt.Where.Append("NoteID = [@NoteID]");
                            stmt.Where.addInt("@NoteID", call.NoteID);
                            Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                        }
                    }
                }
                if (bInsertHeader)
                {
                    stmt = new SQLStatement("SCCalls");
                    stmt.addInt("NoteID", call.NoteID);
                    stmt.addString("Notes", call.Notes);
                    stmt.Where.Append("CallID=[@CallID]");
                    stmt.Where.addInt("@CallID", call.CallNumber.ID.Value);
                    DG.DB.Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
                }
                else if (previousNoteExists)
                {
                    stmt = new SQLStatement("SCCalls");
                    stmt.addInt("NoteCount", call.NoteCount + 1);
                    stmt.addString("Notes", call.Notes);
                    stmt.Where.Append("CallID=[@CallID]");
                    stmt.Where.addInt("@CallID", call.CallNumber.ID.Value);
                    DG.DB.Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.SaveNote, " + ex.Message);
            }
        }
        private void SaveLabors(int CallID, CallData.CallLabor[] Labors)
        {
            try
            {
                //Clear existing labor runtimes
                Command cmd = new Command();
                cmd.SetProcedure("WS_SCClearCallLabors");
                cmd.AddInt("@CallID", CallID);
                Connection.ExecuteCommand(cmd);

                if (Labors != null)
                {
                    foreach (CallData.CallLabor labor in Labors)
                    {
                        Double dblLaborHours = 0;
                        Double dblOvertimeHours = 0;
                        Double dblInterruptionHours = 0;

                        CalculateHours(labor, ref dblLaborHours, ref dblOvertimeHours, ref dblInterruptionHours);

                        if (labor.LaborHours != 0.0)
                            dblLaborHours = labor.LaborHours;

                        Results rs = null;
                        cmd.ClearParameters();
                        cmd.SetProcedure("WS_SCSaveCallLabor");
                        cmd.AddInt("@CallID", CallID);
                        cmd.AddString("@TechnicianNumber", (string)labor.TechnicianNumber.Code);
                        cmd.AddBool("@Assist", labor.Assist);
                        cmd.AddDateTime("@DispatchDate", labor.DispatchDate);
                        cmd.AddDateTime("@ArrivalDate", labor.ArrivalDate);
                        cmd.AddDateTime("@DepartureDate", labor.DepartureDate);
                        cmd.AddInt("@OdometerStart", labor.OdometerStart);
                        cmd.AddInt("@OdometerEnd", labor.OdometerEnd);
                        cmd.AddDouble("@LaborHours", dblLaborHours);
                        cmd.AddDouble("@OverTimeHours", dblOvertimeHours);
                        cmd.AddDouble("@TravelHours", labor.TravelHours);
                        cmd.AddDouble("@MilesTravelled", labor.MilesTravelled);
                        cmd.AddDouble("@LaborOverride", labor.LaborOverride);
                        cmd.AddDouble("@InterruptHours", dblInterruptionHours);
                        cmd.AddDouble("@LaborRate", labor.LaborRate);
                        cmd.AddDouble("@OvertimeRate", labor.OvertimeRate);
                        cmd.AddDouble("@BillableMileage", labor.BillableMileage);
                        cmd.AddString("@Remarks", labor.Remarks);
                        cmd.AddString("@Notes", labor.Notes);
                        cmd.AddInt("@TaxAs", (int)labor.TaxAs);

                        if (labor.ActivityCode.ID.Valid)
                            cmd.AddDouble("@ActivityCodeID", labor.ActivityCode.ID.Value);

                        if (Connection.ExecuteCommandWithRs(cmd, out rs))
                        {
                            int laborID = rs.FieldValueInt("LaborID");

                            Int32 detailID = 1;
                            foreach (CallData.LaborInterruption intr in labor.Interruptions)
                            {
                                cmd.ClearParameters();
                                cmd.SetProcedure("WS_SCSaveCallInterruption");
                                cmd.AddInt("@LaborID", laborID);
                                cmd.AddInt("@DetailID", detailID++);
                                cmd.AddString("@InterruptionCode", (string)intr.InterruptionCode.Code);
                                cmd.AddDouble("@Hours", (double)intr.Hours);
                                Connection.ExecuteCommand(cmd);
                            }
                        }
                        Connection.CloseResults(rs);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.SaveLabors, " + ex.Message);
            }
        }

        private void SaveMaterialsInternal(CallData call, bool bIsBCall)
        {
            try
            {
                Command cmd = new Command();
                cmd.SetProcedure("WSRT_CallMaterialsClear");
                cmd.AddInt("@CallID", (int)call.CallNumber.ID);
                Connection.ExecuteCommand(cmd);

                int i = 1;
                if (call.MaterialsUsed != null)
                {
                    foreach (CallData.CallMaterial cm in call.MaterialsUsed)
                    {
                        WS_Utils.ensureItemID(ref cm.Item);

                        if (cm.Item.Valid)
                        {
                            cmd.ClearParameters();
                            cmd.SetProcedure("WS_SCSaveCallMaterial");
                            cmd.AddInt("@CallID", (int)call.CallNumber.ID);
                            cmd.AddInt("@DetailID", i++);
                            cmd.AddInt("@ItemID", (int)cm.Item.ID);
                            if (cm.SerialNumber.Valid)
                                cmd.AddString("@SerialNumber", cm.SerialNumber.Value);
                            cmd.AddDouble("@Quantity", (double)cm.Quantity);
                            int usage = (int)cm.UsageStatus.ID;
                            if (usage != 2)
                                usage = 1;
                            cmd.AddInt("@UsageStatusID", usage);
                            if (bIsBCall)
                            {
                                cmd.AddInt("@DeliveryMethodID", (int)call.IncompleteDeliveryMethod.ID);
                                if (call.IncompleteRequiredDate.Valid && call.IncompleteRequiredDate.Value >= System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                                    cmd.AddDateTime("@ReqDate", call.IncompleteRequiredDate.Value);
                            }
                            else
                            {
                                cmd.AddInt("@DeliveryMethodID", 0);
                            }
                            Connection.ExecuteCommand(cmd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.SaveMaterialsInternal, " + ex.Message);
            }
        }
        private void SaveMeters(int CallID, CallData.CallMeter[] Meters)
        {
            try
            {
                Command cmd = new Command();

                cmd.SetProcedure("WSRT_CallMetersClear");
                cmd.AddInt("@CallID", CallID);
                Connection.ExecuteCommand(cmd);

                if (Meters != null)
                {
                    SQLString sql = new SQLString();
                    cmd.SetProcedure("WSRT_CallMeterInsert");
                    foreach (CallData.CallMeter cm in Meters)
                    {
                        sql.Reset();
                        sql.Append(" SELECT m.MeterID"
                            + " FROM SCCalls c"
                            + " INNER JOIN MTMeters m ON m.EquipmentID = c.EquipmentID"
                            + " INNER JOIN MTMeterTypes mt ON mt.MeterTypeID = m.MeterTypeID"
                            + " WHERE c.CallID = [@CallID] AND mt.MeterType = [@MeterType] ");
                        sql.addInt("@CallID", CallID);
                        sql.addString("@MeterType", cm.MeterType.Code);

                        int meterid = Connection.GetSingleDBValueInt(sql.getSQLString());
                        cmd.ClearParameters();
                        cmd.AddInt("@CallID", CallID);
                        cmd.AddInt("@MeterID", meterid);
                        cmd.AddDouble("@Display", (double)cm.MeterReading);
                        cmd.AddDouble("@Credits", (double)cm.MeterCredits);
                        cmd.AddString("@Remarks", cm.MeterReadingDate.ToString());
                        Connection.ExecuteCommand(cmd);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.SaveMeters, " + ex.Message);
            }
        }
        private void SaveProblems(int CallID, WSTypes.eaCodeType[] Problems)
        {
            try
            {
                Command cmd = new Command();
                cmd.SetProcedure("WSRT_CallProblemCodesClear");
                cmd.AddInt("@CallID", CallID);
                Connection.ExecuteCommand(cmd);

                if (Problems != null)
                {
                    cmd.SetProcedure("WSRT_CallProblemCodesInsert");
                    foreach (WSTypes.eaCodeType cp in Problems)
                    {
                        WSTypes.eaCodeType cp2 = new WSTypes.eaCodeType();
                        cp2.Code = cp.Code;
                        cp2.ID = cp.ID;

                        WS_Utils.ensureProblemCodeID(ref cp2);
                        cmd.ClearParameters();
                        cmd.AddInt("@CallID", CallID);
                        cmd.AddInt("@ProblemCodeID", (int)cp2.ID);
                        cmd.AddString("@UserID", "admin");
                        Connection.ExecuteCommand(cmd);
                    }

                }

            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.SaveProblems, " + ex.Message);
            }
        }
        private void SaveRepairs(int CallID, WSTypes.eaCodeType[] Repairs)
        {
            try
            {
                Command cmd = new Command();
                cmd.SetProcedure("WSRT_CallRepairCodesClear");
                cmd.AddInt("@CallID", CallID);
                Connection.ExecuteCommand(cmd);

                if (Repairs != null)
                {
                    cmd.SetProcedure("WSRT_CallRepairCodesInsert");
                    foreach (WSTypes.eaCodeType cp in Repairs)
                    {
                        WSTypes.eaCodeType cp2 = new WSTypes.eaCodeType();
                        cp2.Code = cp.Code;
                        cp2.ID = cp.ID;

                        WS_Utils.ensureRepairCodeID(ref cp2);
                        cmd.ClearParameters();
                        cmd.AddInt("@CallID", CallID);
                        cmd.AddInt("@RepairCodeID", (int)cp2.ID);
                        cmd.AddString("@UserID", "admin");
                        Connection.ExecuteCommand(cmd);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.SaveRepairs, " + ex.Message);
            }
        }
        private void HoldForIncomplete(WSTypes.eaCodeType IncompleteCode, ref WSTypes.eaCodeType HoldCode)
        {
            try
            {
                SQLString sql = new SQLString();
                sql.Append(" SELECT hc.OnHoldCode, hc.OnHoldCodeID"
                    + " FROM SCIncompleteCodes i"
                    + " LEFT JOIN SHOnHoldCodes hc ON i.OnHoldCodeID = hc.OnHoldCodeID"
                    + " WHERE i.IncompleteCodeID = [@IncompleteCodeID] ");
                sql.addInt("@IncompleteCodeID", IncompleteCode.ID.Value);

                Results rs;
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    WS_Utils.FilleaCode(ref HoldCode, rs, "OnHoldCodeID", "OnHoldCode");
                }
                Connection.CloseResults(rs);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.HoldForIncomplete, " + ex.Message);
            }
        }
        private void RescheduleInternal(CallData call)
        {
            try
            {
                HoldForIncomplete(call.IncompleteCode, ref call.HoldCode);
                if (call.HoldCode.Valid)
                    call.StatusCode.Code = "H"; // CALL_STATUS_ON_HOLD;
                else
                    call.StatusCode.Code = "P"; // CALL_STATUS_PENDING;

                if (call.CloseDate.Value > call.CallDate.Value)
                    call.CallDate = call.CloseDate;
                else
                    call.CallDate = (WSTypes.DateTime_ex)DateTime.Now;

                call.CloseDate.clearValue();

                call.ClearMaterialsUsed();
                if (call.MaterialsNeeded != null)
                    call.MaterialsUsed = call.MaterialsNeeded;

                call.ClearMaterialsNeeded();
                if (call.MaterialsUsed != null)
                    foreach (CallData.CallMaterial cm in call.MaterialsUsed)
                        cm.UsageStatus.ID = 2;

                call.MiscCharge = (double)0;
                call.MiscDescription = "";
                call.Notes = "";
                call.PreventativeMaintenance = false;
                call.IncompleteCode.clearValue();
                call.IncompleteDescription = "";
                call.ClearMeters();
                call.ClearLabors();
                call.ClearProblems();
                call.ClearRepairs();

                int parentCallID = (int)call.CallNumber.ID;
                SaveDB(call, true, false);

                UpdateRescheduledCallID((int)call.CallNumber.ID, parentCallID);

            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.RescheduleInternal, " + ex.Message);
            }
        }
        private void UpdateRescheduledCallID(int CallID, int parentCallID)
        {
            try
            {
                SQLStatement stmt = new SQLStatement("SCCalls");
                stmt.addInt("RescheduledCallID", parentCallID);
                stmt.addPreparedString("MasterCallID", ("(SELECT ISNULL(MasterCallID,CallID) FROM SCCalls WHERE CallID = " + parentCallID + ") "));
                stmt.Where.Append("CallID=[@CallID]");
                stmt.Where.addInt("@CallID", CallID);
                DG.DB.Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
            }
            catch (Exception ex)
            {
                throw new Exception("WS_Call.UpdateRescheduledCallID, " + ex.Message);
            }
        }

        /// <summary>
        /// Supply the tech station's last known GPS coordinates to the SC Technicians Table
        /// </summary>
        /// <param name="techNumber"></param>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="optInfo"></param>
        public void setTechGPSPoint(WSTypes.eaCodeType techNumber, WSTypes.Double_ex latitude, WSTypes.Double_ex longitude, WSTypes.String_ex optInfo)
        {
            // Post received latitude & longitude values to the SCTechnicians table, make entry in the
            // GPS Data History Table.
            WS_Utils.ensureTechnicianID(ref techNumber);
            WS_Utils.ensureDouble("latitude", latitude);
            WS_Utils.ensureDouble("longitude", longitude);

            //the history table will track every point, 
            //SCTechnicians will track only latest point & the info of how it arrived

            Connection.BeginTrans("setTechGPSPoint");

            try
            {
                SQLStatement stmt = new SQLStatement("SCTechnicians");
                stmt.addDouble("Latitude", latitude);
                stmt.addDouble("Longitude", longitude);
                stmt.addPreparedString("GPSUpdateTime", "GETDATE()");
                if (optInfo.Valid)
                    stmt.addString("GPSSystemInfo", optInfo);
                stmt.Where.Append("TechnicianID=[@TechnicianID]");
                stmt.Where.addInt("@TechnicianID", techNumber.ID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);

                //now log the post into the SCTechnicianGPSDataHistory
                stmt.Reset("SCTechnicianGPSDataHistory");
                stmt.addInt("TechnicianID", techNumber.ID);
                stmt.addDouble("Latitude", latitude);
                stmt.addDouble("Longitude", longitude);
                stmt.addPreparedString("GPSUpdateTime", "GETDATE()");
                if (optInfo.Valid)
                    stmt.addString("GPSSystemInfo", optInfo);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, false);

                Connection.CommitTrans("setTechGPSPoint");
            }
            catch (Exception ex)
            {
                Connection.RollbackTrans("setTechGPSPoint");
                throw ex;
            }
        }
        #endregion
    }
}
