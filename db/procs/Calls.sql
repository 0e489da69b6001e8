-- Service calls: creating, loading, saving, assigning, dispatching, completing and cancelling calls
-- (SCIntegration.cs WS_Call). Call statuses: P pending, S scheduled (assigned), D dispatched, H on hold,
-- CMP completed, C closed, OKB closed with a follow-up call, X canceled, I invoiced.

CREATE SCHEMA pip
GO

-- Creates a call (and its work order when none is given) for a piece of equipment, or for a customer's
-- location with unknown equipment; the call takes the equipment's customer, bill-to, bill code, technician,
-- priority and address. Numbers come from the registry counter Config\S/C CallNumber; a new work order
-- takes its first call's number unless one is given.
CREATE PROCEDURE pip.WebApp_SCInsertServiceCall
  @UserID nvarchar(8),
  @EquipmentID int = NULL,
  @LocationID int = NULL,
  @UnknownDesc nvarchar(255) = NULL,
  @UnknownSN nvarchar(30) = NULL,
  @Caller nvarchar(255) = '',
  @Description nvarchar(2048) = '',
  @CallNumber nvarchar(32) = NULL,
  @WorkOrderID int = NULL,
  @WorkOrderNumber nvarchar(32) = NULL,
  @WorkOrderRemarks nvarchar(255) = NULL,
  @CallDate datetime = NULL,
  @JobID int = NULL,
  @CallTypeID int = NULL,
  @ContractID int = NULL,
  @BillCodeID int = NULL,
  @CallID int OUTPUT
AS
BEGIN
  DECLARE @CustomerID int, @BillToID int, @TechnicianID int, @PriorityID int, @EqBillCodeID int
  DECLARE @Address nvarchar(255), @City nvarchar(50), @State nvarchar(32), @Zip nvarchar(20), @Country nvarchar(50)
  SET @CallID = NULL
  IF @EquipmentID IS NOT NULL
  BEGIN
    SELECT @CustomerID = CustomerID, @BillToID = BillToID, @TechnicianID = TechnicianID, @PriorityID = PriorityID, @EqBillCodeID = BillCodeID,
      @Address = Address, @City = City, @State = State, @Zip = Zip, @Country = Country
    FROM SCEquipments WHERE EquipmentID = @EquipmentID
    IF @@ROWCOUNT = 0
    BEGIN
      RAISERROR('Equipment %d does not exist.', 16, 1, @EquipmentID)
      RETURN
    END
  END
  ELSE
  BEGIN
    SELECT @CustomerID = CustomerID, @BillToID = BillToID, @Address = Address, @City = City, @State = State, @Zip = Zip, @Country = Country
    FROM ARCustomers WHERE CustomerID = @LocationID
    IF @@ROWCOUNT = 0
    BEGIN
      RAISERROR('A call for unknown equipment needs the customer location; location %d does not exist.', 16, 1, @LocationID)
      RETURN
    END
  END
  IF @BillToID IS NULL
    SELECT @BillToID = ISNULL(BillToID, CustomerID) FROM ARCustomers WHERE CustomerID = @CustomerID
  IF @PriorityID IS NULL
    SELECT @PriorityID = PriorityID FROM SCCallTypes WHERE CallTypeID = @CallTypeID
  IF @CallDate <= '1753-01-01'
    SET @CallDate = NULL

  IF ISNULL(@CallNumber, '') = ''
  BEGIN
    SET @CallNumber = NULL
    WHILE @CallNumber IS NULL OR EXISTS (SELECT * FROM SCCalls WHERE CallNumber = @CallNumber)
      EXEC Co_GetRegCounter @UserID, NULL, 'Config\S/C', 'CallNumber', @CallNumber OUTPUT
  END
  ELSE IF EXISTS (SELECT * FROM SCCalls WHERE CallNumber = @CallNumber)
  BEGIN
    RAISERROR('Call number %s already exists.', 16, 1, @CallNumber)
    RETURN
  END

  IF @WorkOrderID IS NOT NULL
  BEGIN
    IF NOT EXISTS (SELECT * FROM SCWorkOrders WHERE WorkOrderID = @WorkOrderID)
    BEGIN
      RAISERROR('Work order %d does not exist.', 16, 1, @WorkOrderID)
      RETURN
    END
  END
  ELSE
  BEGIN
    IF ISNULL(@WorkOrderNumber, '') <> ''
      SELECT @WorkOrderID = WorkOrderID FROM SCWorkOrders WHERE WorkOrderNumber = @WorkOrderNumber
    ELSE
      SET @WorkOrderNumber = @CallNumber
    IF @WorkOrderID IS NULL
    BEGIN
      INSERT INTO SCWorkOrders (WorkOrderNumber, Remarks) VALUES (@WorkOrderNumber, ISNULL(@WorkOrderRemarks, ''))
      SET @WorkOrderID = SCOPE_IDENTITY()
    END
  END

  INSERT INTO SCCalls (CallNumber, Status, WorkOrderID, TechnicianID, EquipmentID, CustomerID, BillToID, ContractID, JobID, BillCodeID,
    CallTypeID, PriorityID, Caller, Description, UnknownDescription, UnknownSerialNumber, Date,
    AddressStreet, AddressCity, AddressState, AddressZip, AddressCountry, CreatorID, UpdatorID)
  VALUES (@CallNumber, 'P', @WorkOrderID, @TechnicianID, @EquipmentID, @CustomerID, @BillToID, @ContractID, @JobID, ISNULL(@BillCodeID, @EqBillCodeID),
    @CallTypeID, @PriorityID, ISNULL(@Caller, ''), ISNULL(@Description, ''),
    CASE WHEN @EquipmentID IS NULL THEN @UnknownDesc END, CASE WHEN @EquipmentID IS NULL THEN @UnknownSN END, ISNULL(@CallDate, GETDATE()),
    ISNULL(@Address, ''), ISNULL(@City, ''), ISNULL(@State, ''), ISNULL(@Zip, ''), ISNULL(@Country, ''), @UserID, @UserID)
  SET @CallID = SCOPE_IDENTITY()
END
GO

-- The call header: the call with its customer, equipment, report and code tables.
CREATE PROCEDURE WS_SCLoadCallHeader
  @CallID int
AS
BEGIN
  SELECT c.CallID, c.CallNumber, c.Caller, c.Description, c.Date, c.CloseDate, c.PONumber, c.Notes,
    c.AddressStreet AS Address, c.AddressCity AS City, c.AddressState AS State, c.AddressZip AS Zip,
    c.CustomerID, cu.CustomerNumber, cu.CustomerName, cu.Phone1, cu.Phone2, cu.Fax, ISNULL(cu.RequirePONum, 0) AS PORequired,
    cu.TermID AS TermCodeID, tm.Term AS TermCode,
    c.BillCodeID, bc.BillCode, c.CallTypeID, ct.CallType, c.CancelCodeID, cc.CancelCode, c.CancelDescription,
    c.OnHoldCodeID AS HoldCodeID, hc.OnHoldCode AS HoldCode,
    r.IncompleteCodeID, ic.IncompleteCode, r.IncompleteDescription, CONVERT(float, ISNULL(r.MiscAmount, 0)) AS MiscCharge,
    r.MiscDescription, ISNULL(r.PreventativeMaintenance, 0) AS PreventativeMaintenance,
    c.PriorityID AS PriorityCodeID, p.Priority AS PriorityCode, ISNULL(p.[Rank], 0) AS [Rank],
    s.TypeID AS StatusCodeID, c.Status AS StatusCode, c.TechnicianID, a.AgentNumber AS TechnicianNumber,
    c.EquipmentID, e.EquipmentNumber, ISNULL(e.SerialNumber, c.UnknownSerialNumber) AS SerialNumber, e.Contact AS EquipmentContact,
    ISNULL(e.Location, c.UnknownDescription) AS EquipmentLocation, e.WarrantyDate, m.ModelID, m.Model,
    (SELECT SUM(mt.AvgMonthlyVolume3Mo) FROM MTMeters mt WHERE mt.EquipmentID = c.EquipmentID) AS AvgMonthlyVolume3Mo,
    te.TerritoryID, te.Territory AS TerritoryCode, c.WorkOrderID, wo.WorkOrderNumber,
    CONVERT(int, NULL) AS StandardOffsetFromGMT, c.CallerContactID, cn.ContactNumber AS CallerContact
  FROM SCCalls c
  INNER JOIN SCCallStatusTypes s ON s.Type = c.Status
  LEFT JOIN ARCustomers cu ON cu.CustomerID = c.CustomerID
  LEFT JOIN SHTerms tm ON tm.TermID = cu.TermID
  LEFT JOIN SCBillCodes bc ON bc.BillCodeID = c.BillCodeID
  LEFT JOIN SCCallTypes ct ON ct.CallTypeID = c.CallTypeID
  LEFT JOIN SCCancelCodes cc ON cc.CancelCodeID = c.CancelCodeID
  LEFT JOIN SHOnHoldCodes hc ON hc.OnHoldCodeID = c.OnHoldCodeID
  LEFT JOIN SCReports r ON r.CallID = c.CallID
  LEFT JOIN SCIncompleteCodes ic ON ic.IncompleteCodeID = r.IncompleteCodeID
  LEFT JOIN SCPriorities p ON p.PriorityID = c.PriorityID
  LEFT JOIN SHAgents a ON a.AgentID = c.TechnicianID
  LEFT JOIN SCEquipments e ON e.EquipmentID = c.EquipmentID
  LEFT JOIN ICItems it ON it.ItemID = e.ItemID
  LEFT JOIN ICModels m ON m.ModelID = ISNULL(e.ModelID, it.ModelID)
  LEFT JOIN SCTerritories te ON te.TerritoryID = ISNULL(e.TerritoryID, cu.TerritoryID)
  LEFT JOIN SCWorkOrders wo ON wo.WorkOrderID = c.WorkOrderID
  LEFT JOIN CMContacts cn ON cn.ContactID = c.CallerContactID
  WHERE c.CallID = @CallID
END
GO

-- The meters of the call's equipment, with the readings entered on the call.
CREATE PROCEDURE WS_SCLoadCallMeters
  @CallID int
AS
BEGIN
  SELECT m.MeterID, m.Description AS MeterDescription, m.MeterTypeID, t.MeterType, q.Display AS MeterReading,
    ISNULL(q.ReadingDate, c.Date) AS MeterReadingDate
  FROM SCCalls c
  INNER JOIN MTMeters m ON m.EquipmentID = c.EquipmentID
  INNER JOIN MTMeterTypes t ON t.MeterTypeID = m.MeterTypeID
  LEFT JOIN SCQReportMeters q ON q.CallID = c.CallID AND q.MeterID = m.MeterID
  WHERE c.CallID = @CallID AND m.Active = 1
  ORDER BY m.MeterID
END
GO

CREATE PROCEDURE WS_LoadCallMaterials
  @vi_CallID int
AS
BEGIN
  SELECT cm.Quantity, cm.ItemID, i.Item, cm.UsageStatusID, CASE cm.UsageStatusID WHEN 2 THEN 'Needed' ELSE 'Used' END AS UsageStatus
  FROM SCCallMaterials cm
  INNER JOIN ICItems i ON i.ItemID = cm.ItemID
  WHERE cm.CallID = @vi_CallID
  ORDER BY cm.DetailID
END
GO

CREATE PROCEDURE WS_LoadCallLabors
  @vi_CallID int
AS
BEGIN
  SELECT l.LaborType, l.DispatchDate AS Dispatch, l.ArrivalDate AS Arrival, l.DepartureDate AS Departure, l.Assist,
    l.OdometerStart, l.OdometerEnd, l.TravelHours, l.TechnicianID, a.AgentNumber
  FROM SCCallLabors l
  LEFT JOIN SHAgents a ON a.AgentID = l.TechnicianID
  WHERE l.CallID = @vi_CallID
  ORDER BY l.LaborID
END
GO

-- Assigns the call to a technician; a pending call becomes scheduled.
CREATE PROCEDURE WS_AssignCall
  @CallID int,
  @TechnicianID int
AS
BEGIN
  IF NOT EXISTS (SELECT * FROM SCTechnicians WHERE TechnicianID = @TechnicianID)
  BEGIN
    RAISERROR('Agent %d is not a technician.', 16, 1, @TechnicianID)
    RETURN
  END
  UPDATE SCCalls SET TechnicianID = @TechnicianID, Status = CASE WHEN Status = 'P' THEN 'S' ELSE Status END
  WHERE CallID = @CallID
END
GO

-- Dispatches the call to the technician: a dispatch record, status D.
CREATE PROCEDURE WS_DispatchCall
  @CallID int,
  @TechnicianID int,
  @UserID nvarchar(8) = 'admin',
  @DispatchDate datetime = NULL
AS
BEGIN
  IF @DispatchDate IS NULL OR @DispatchDate <= '1753-01-01'
    SET @DispatchDate = GETDATE()
  IF EXISTS (SELECT * FROM SCDispatches WHERE CallID = @CallID AND TechnicianID = @TechnicianID)
    UPDATE SCDispatches SET DispatchDate = @DispatchDate WHERE CallID = @CallID AND TechnicianID = @TechnicianID
  ELSE
    INSERT INTO SCDispatches (CallID, TechnicianID, DispatchDate, CreatorID) VALUES (@CallID, @TechnicianID, @DispatchDate, @UserID)
  UPDATE SCCalls SET Status = 'D', Dispatched = 1 WHERE CallID = @CallID
END
GO

-- Takes the technician's dispatch off the call; with no dispatch left a dispatched call is scheduled again.
CREATE PROCEDURE WS_UndispatchCall
  @CallID int,
  @TechnicianID int
AS
BEGIN
  DELETE FROM SCDispatches WHERE CallID = @CallID AND TechnicianID = @TechnicianID
  IF NOT EXISTS (SELECT * FROM SCDispatches WHERE CallID = @CallID)
    UPDATE SCCalls SET Dispatched = 0, Status = CASE WHEN Status = 'D' THEN 'S' ELSE Status END WHERE CallID = @CallID
END
GO

-- Voids the technician's current dispatch (with @vb_AllTechsOnCall, every technician's dispatch on that call).
CREATE PROCEDURE SC_VoidDispatch
  @vs_UserID nvarchar(8) = 'admin',
  @vi_TechnicianID int,
  @vb_AllTechsOnCall bit = 0
AS
BEGIN
  -- The technician's current dispatch is the earliest he still holds: the call he is working.
  DECLARE @CallID int
  SELECT TOP 1 @CallID = CallID FROM SCDispatches WHERE TechnicianID = @vi_TechnicianID ORDER BY DispatchID
  DELETE FROM SCDispatches WHERE CallID = @CallID AND (@vb_AllTechsOnCall = 1 OR TechnicianID = @vi_TechnicianID)
  UPDATE SCCalls SET Dispatched = 0, Status = CASE WHEN Status = 'D' THEN 'S' ELSE Status END
  WHERE CallID = @CallID AND NOT EXISTS (SELECT * FROM SCDispatches d WHERE d.CallID = SCCalls.CallID)
END
GO

-- Cancels a call.
CREATE PROCEDURE SC_PostCancel
  @vs_UserID nvarchar(8) = 'admin',
  @vi_CallID int,
  @vi_CancelCodeID int,
  @vd_CancelDate datetime,
  @vs_Comments nvarchar(255) = ''
AS
BEGIN
  IF EXISTS (SELECT * FROM SCCalls WHERE CallID = @vi_CallID AND Status = 'I')
  BEGIN
    RAISERROR('The call is invoiced and can''t be canceled.', 16, 1)
    RETURN
  END
  DELETE FROM SCDispatches WHERE CallID = @vi_CallID
  UPDATE SCCalls SET Status = 'X', CancelCodeID = @vi_CancelCodeID, CancelDescription = @vs_Comments, CloseDate = @vd_CancelDate,
    Dispatched = 0, UpdatorID = @vs_UserID
  WHERE CallID = @vi_CallID
END
GO

-- Before a call is saved in any status but dispatched: the technician who worked it is the call's technician
-- and holds its dispatch.
CREATE PROCEDURE WSRT_FixDispatch
  @UserID nvarchar(8) = 'admin',
  @CallID int,
  @TechnicianID int
AS
BEGIN
  UPDATE SCCalls SET TechnicianID = @TechnicianID, UpdatorID = @UserID WHERE CallID = @CallID AND ISNULL(TechnicianID, 0) <> @TechnicianID
  UPDATE SCDispatches SET TechnicianID = @TechnicianID WHERE CallID = @CallID AND TechnicianID <> @TechnicianID
END
GO

-- Saves the call header; bad-sync text (parts that could not be identified) is added to the call's notes.
CREATE PROCEDURE WS_SCUpdateCallHeader
  @CallID int,
  @Description nvarchar(2048) = '',
  @CallTypeID int,
  @CancelCodeID int = NULL,
  @CancelDescription nvarchar(255) = NULL,
  @OnHoldCodeID int = NULL,
  @Notes nvarchar(max) = NULL,
  @PONumber nvarchar(32) = '',
  @StatusCode nvarchar(3),
  @CloseDate datetime = NULL,
  @BadSyncData nvarchar(max) = ''
AS
BEGIN
  IF @CloseDate <= '1753-01-01'
    SET @CloseDate = NULL
  IF ISNULL(@BadSyncData, '') <> ''
    SET @Notes = CASE WHEN ISNULL(@Notes, '') = '' THEN @BadSyncData ELSE @Notes + CHAR(13) + CHAR(10) + @BadSyncData END
  UPDATE SCCalls SET Description = ISNULL(@Description, ''), CallTypeID = @CallTypeID, CancelCodeID = @CancelCodeID,
    CancelDescription = @CancelDescription, OnHoldCodeID = @OnHoldCodeID, Notes = @Notes, PONumber = ISNULL(@PONumber, ''),
    Status = @StatusCode,
    CloseDate = CASE WHEN @CloseDate IS NOT NULL THEN @CloseDate WHEN @StatusCode IN ('P', 'S', 'D', 'H') THEN NULL ELSE CloseDate END
  WHERE CallID = @CallID
  SELECT @CallID AS CallID
END
GO

-- A follow-up ("B") call of a rescheduled call: a copy of the parent numbered after it, in the same work order.
CREATE PROCEDURE WS_SCInsertCallHeader
  @ParentCallID int,
  @Description nvarchar(2048) = '',
  @CallTypeID int,
  @CancelCodeID int = NULL,
  @CancelDescription nvarchar(255) = NULL,
  @OnHoldCodeID int = NULL,
  @Notes nvarchar(max) = NULL,
  @PONumber nvarchar(32) = '',
  @StatusCode nvarchar(3),
  @CloseDate datetime = NULL,
  @BadSyncData nvarchar(max) = ''
AS
BEGIN
  DECLARE @CallNumber nvarchar(32), @CallID int
  SELECT @CallNumber = CallNumber + 'B' FROM SCCalls WHERE CallID = @ParentCallID
  IF @CallNumber IS NULL
  BEGIN
    RAISERROR('Parent call %d does not exist.', 16, 1, @ParentCallID)
    RETURN
  END
  WHILE EXISTS (SELECT * FROM SCCalls WHERE CallNumber = @CallNumber)
    SET @CallNumber = @CallNumber + 'B'
  IF @CloseDate <= '1753-01-01'
    SET @CloseDate = NULL
  IF ISNULL(@BadSyncData, '') <> ''
    SET @Notes = CASE WHEN ISNULL(@Notes, '') = '' THEN @BadSyncData ELSE @Notes + CHAR(13) + CHAR(10) + @BadSyncData END
  INSERT INTO SCCalls (CallNumber, Status, WorkOrderID, TechnicianID, EquipmentID, CustomerID, BillToID, ContractID, JobID, BillCodeID,
    CallTypeID, PriorityID, CancelCodeID, CancelDescription, OnHoldCodeID, Caller, CallerContactID, Description, PONumber, Notes,
    UnknownDescription, UnknownSerialNumber, Date, CloseDate, AddressStreet, AddressCity, AddressState, AddressZip, AddressCountry,
    CreatorID, UpdatorID)
  SELECT @CallNumber, @StatusCode, WorkOrderID, TechnicianID, EquipmentID, CustomerID, BillToID, ContractID, JobID, BillCodeID,
    @CallTypeID, PriorityID, @CancelCodeID, @CancelDescription, @OnHoldCodeID, Caller, CallerContactID, ISNULL(@Description, ''),
    ISNULL(@PONumber, ''), @Notes, UnknownDescription, UnknownSerialNumber, GETDATE(), @CloseDate,
    AddressStreet, AddressCity, AddressState, AddressZip, AddressCountry, CreatorID, UpdatorID
  FROM SCCalls WHERE CallID = @ParentCallID
  SET @CallID = SCOPE_IDENTITY()
  SELECT @CallID AS CallID
END
GO

-- The call's service report: incomplete code, misc charge, preventative maintenance, close date.
CREATE PROCEDURE WSRT_CallEnsureReport
  @CallID int,
  @IncompleteCodeID int = NULL,
  @IncompleteDescription nvarchar(255) = NULL,
  @MiscAmount float = 0,
  @MiscDescription nvarchar(255) = '',
  @PreventativeMaintenance bit = 0,
  @CloseDate datetime = NULL,
  @DelayCodeID int = NULL,
  @UserID nvarchar(8) = 'admin'
AS
BEGIN
  IF @CloseDate <= '1753-01-01'
    SET @CloseDate = NULL
  IF NOT EXISTS (SELECT * FROM SCReports WHERE CallID = @CallID)
    INSERT INTO SCReports (CallID) VALUES (@CallID)
  UPDATE SCReports SET IncompleteCodeID = @IncompleteCodeID, IncompleteDescription = @IncompleteDescription,
    MiscAmount = ISNULL(@MiscAmount, 0), MiscDescription = ISNULL(@MiscDescription, ''),
    PreventativeMaintenance = ISNULL(@PreventativeMaintenance, 0), CloseDate = @CloseDate, DelayCodeID = @DelayCodeID, UpdatorID = @UserID
  WHERE CallID = @CallID
END
GO

-- The report's totals: labor, overtime and travel hours, miles and parts used.
CREATE PROCEDURE WSRT_CallCalcReport
  @CallID int
AS
BEGIN
  UPDATE SCReports SET
    LaborHours = ISNULL((SELECT SUM(CASE WHEN l.LaborOverride <> 0 THEN l.LaborOverride ELSE l.LaborHours END) FROM SCCallLabors l WHERE l.CallID = @CallID), 0),
    OvertimeHours = ISNULL((SELECT SUM(l.OvertimeHours) FROM SCCallLabors l WHERE l.CallID = @CallID), 0),
    TravelHours = ISNULL((SELECT SUM(l.TravelHours) FROM SCCallLabors l WHERE l.CallID = @CallID), 0),
    Miles = ISNULL((SELECT SUM(l.MilesTravelled) FROM SCCallLabors l WHERE l.CallID = @CallID), 0),
    PartsQuantity = ISNULL((SELECT SUM(m.Quantity) FROM SCCallMaterials m WHERE m.CallID = @CallID AND m.UsageStatusID = 1), 0)
  WHERE CallID = @CallID
END
GO

-- Checks a call in that left the dispatched states: its dispatches end, a closed call gets its close date, and the
-- problem and repair codes entered on it go onto its report.
CREATE PROCEDURE WSRT_CallCheckIn
  @CallID int
AS
BEGIN
  DECLARE @ReportID int
  DELETE FROM SCDispatches WHERE CallID = @CallID
  UPDATE SCCalls SET Dispatched = 0, CloseDate = CASE WHEN Status IN ('CMP', 'C', 'OKB') THEN ISNULL(CloseDate, GETDATE()) ELSE CloseDate END
  WHERE CallID = @CallID
  SELECT @ReportID = ReportID FROM SCReports WHERE CallID = @CallID
  IF @ReportID IS NULL
    RETURN
  UPDATE SCReports SET CloseDate = (SELECT CloseDate FROM SCCalls WHERE CallID = @CallID) WHERE ReportID = @ReportID
  DELETE FROM SCReportProblemCodes WHERE ReportID = @ReportID
  INSERT INTO SCReportProblemCodes (ReportID, ProblemCodeID) SELECT @ReportID, ProblemCodeID FROM SCQReportProblemCodes WHERE CallID = @CallID
  DELETE FROM SCReportRepairCodes WHERE ReportID = @ReportID
  INSERT INTO SCReportRepairCodes (ReportID, RepairCodeID) SELECT @ReportID, RepairCodeID FROM SCQReportRepairCodes WHERE CallID = @CallID
END
GO

-- Labor lines entered on the call (not invoiced labor) and their interruptions.
CREATE PROCEDURE WS_SCClearCallLabors
  @CallID int
AS
BEGIN
  DELETE FROM SCCallLaborInterruptions WHERE LaborID IN (SELECT LaborID FROM SCCallLabors WHERE CallID = @CallID AND LaborType <> 2)
  DELETE FROM SCCallLabors WHERE CallID = @CallID AND LaborType <> 2
END
GO

-- Adds a labor line; the technician is given by number (none: the call's technician). Returns its LaborID.
CREATE PROCEDURE WS_SCSaveCallLabor
  @CallID int,
  @TechnicianNumber nvarchar(32) = '',
  @Assist bit = 0,
  @DispatchDate datetime = NULL,
  @ArrivalDate datetime = NULL,
  @DepartureDate datetime = NULL,
  @OdometerStart int = 0,
  @OdometerEnd int = 0,
  @LaborHours float = 0,
  @OverTimeHours float = 0,
  @TravelHours float = 0,
  @MilesTravelled float = 0,
  @LaborOverride float = 0,
  @InterruptHours float = 0,
  @LaborRate float = 0,
  @OvertimeRate float = 0,
  @BillableMileage float = 0,
  @Remarks nvarchar(255) = '',
  @Notes nvarchar(max) = '',
  @TaxAs int = 0,
  @ActivityCodeID int = NULL
AS
BEGIN
  DECLARE @TechnicianID int
  IF ISNULL(@TechnicianNumber, '') = ''
    SELECT @TechnicianID = TechnicianID FROM SCCalls WHERE CallID = @CallID
  ELSE
    SELECT @TechnicianID = AgentID FROM SHAgents WHERE AgentNumber = @TechnicianNumber
  IF @TechnicianID IS NULL
  BEGIN
    RAISERROR('Labor technician %s not identified.', 16, 1, @TechnicianNumber)
    RETURN
  END
  INSERT INTO SCCallLabors (CallID, LaborType, TechnicianID, Assist, DispatchDate, ArrivalDate, DepartureDate, OdometerStart, OdometerEnd,
    LaborHours, OvertimeHours, TravelHours, MilesTravelled, LaborOverride, InterruptHours, LaborRate, OvertimeRate, BillableMileage,
    Remarks, Notes, TaxAs, ActivityCodeID)
  VALUES (@CallID, 1, @TechnicianID, ISNULL(@Assist, 0),
    CASE WHEN @DispatchDate > '1753-01-01' THEN @DispatchDate END, CASE WHEN @ArrivalDate > '1753-01-01' THEN @ArrivalDate END,
    CASE WHEN @DepartureDate > '1753-01-01' THEN @DepartureDate END, ISNULL(@OdometerStart, 0), ISNULL(@OdometerEnd, 0),
    ISNULL(@LaborHours, 0), ISNULL(@OverTimeHours, 0), ISNULL(@TravelHours, 0), ISNULL(@MilesTravelled, 0), ISNULL(@LaborOverride, 0),
    ISNULL(@InterruptHours, 0), ISNULL(@LaborRate, 0), ISNULL(@OvertimeRate, 0), ISNULL(@BillableMileage, 0),
    ISNULL(@Remarks, ''), ISNULL(@Notes, ''), ISNULL(@TaxAs, 0), @ActivityCodeID)
  SELECT CONVERT(int, SCOPE_IDENTITY()) AS LaborID
END
GO

CREATE PROCEDURE WS_SCSaveCallInterruption
  @LaborID int,
  @DetailID int,
  @InterruptionCode nvarchar(32) = '',
  @Hours float = 0
AS
BEGIN
  INSERT INTO SCCallLaborInterruptions (LaborID, DetailID, InterruptionCode, Hours) VALUES (@LaborID, @DetailID, ISNULL(@InterruptionCode, ''), ISNULL(@Hours, 0))
END
GO

-- Splits a span of time into regular and overtime minutes by the service-hour code's working hours (SHServiceHours).
CREATE PROCEDURE Sh_DiffWorkHours
  @vi_ServiceHourCodeID int = 1,
  @vd_StartTime datetime,
  @vd_EndTime datetime,
  @vd_Labor float OUTPUT,
  @vd_Overtime float OUTPUT
AS
BEGIN
  DECLARE @Day datetime, @From datetime, @To datetime, @S int, @E int, @Regular int
  SET @vd_Labor = 0
  SET @vd_Overtime = 0
  IF @vd_EndTime <= @vd_StartTime
    RETURN
  SET @Regular = 0
  SET @Day = DATEADD(day, DATEDIFF(day, 0, @vd_StartTime), 0)
  WHILE @Day < @vd_EndTime
  BEGIN
    SET @S = NULL
    SELECT @S = StartMinute, @E = EndMinute FROM SHServiceHours WHERE ServiceHourCodeID = @vi_ServiceHourCodeID AND WeekDay = DATEPART(weekday, @Day)
    IF @S IS NOT NULL
    BEGIN
      SET @From = DATEADD(minute, @S, @Day)
      SET @To = DATEADD(minute, @E, @Day)
      IF @From < @vd_StartTime SET @From = @vd_StartTime
      IF @To > @vd_EndTime SET @To = @vd_EndTime
      IF @To > @From SET @Regular = @Regular + DATEDIFF(minute, @From, @To)
    END
    SET @Day = DATEADD(day, 1, @Day)
  END
  SET @vd_Labor = @Regular
  SET @vd_Overtime = DATEDIFF(minute, @vd_StartTime, @vd_EndTime) - @Regular
END
GO

CREATE PROCEDURE WSRT_CallMaterialsClear
  @CallID int
AS
BEGIN
  DELETE FROM SCCallMaterials WHERE CallID = @CallID
END
GO

CREATE PROCEDURE WS_SCSaveCallMaterial
  @CallID int,
  @DetailID int,
  @ItemID int,
  @SerialNumber nvarchar(30) = NULL,
  @Quantity float = 0,
  @UsageStatusID int = 1,
  @DeliveryMethodID int = NULL,
  @ReqDate datetime = NULL
AS
BEGIN
  INSERT INTO SCCallMaterials (CallID, DetailID, ItemID, SerialNumber, Quantity, UsageStatusID, DeliveryMethodID, ReqDate)
  VALUES (@CallID, @DetailID, @ItemID, @SerialNumber, ISNULL(@Quantity, 0), ISNULL(@UsageStatusID, 1), NULLIF(@DeliveryMethodID, 0),
    CASE WHEN @ReqDate > '1753-01-01' THEN @ReqDate END)
END
GO

CREATE PROCEDURE WSRT_CallMetersClear
  @CallID int
AS
BEGIN
  DELETE FROM SCQReportMeters WHERE CallID = @CallID
END
GO

-- A meter reading entered on the call, dated the call's close date (none yet: now).
CREATE PROCEDURE WSRT_CallMeterInsert
  @CallID int,
  @MeterID int,
  @Display float = 0,
  @Credits float = 0,
  @Remarks nvarchar(255) = ''
AS
BEGIN
  DELETE FROM SCQReportMeters WHERE CallID = @CallID AND MeterID = @MeterID
  INSERT INTO SCQReportMeters (CallID, MeterID, Display, Credits, Remarks, ReadingDate)
  SELECT @CallID, @MeterID, ISNULL(@Display, 0), ISNULL(@Credits, 0), ISNULL(@Remarks, ''), ISNULL(CloseDate, GETDATE()) FROM SCCalls WHERE CallID = @CallID
END
GO

CREATE PROCEDURE WSRT_CallProblemCodesClear
  @CallID int
AS
BEGIN
  DELETE FROM SCQReportProblemCodes WHERE CallID = @CallID
END
GO

CREATE PROCEDURE WSRT_CallProblemCodesInsert
  @CallID int,
  @ProblemCodeID int,
  @UserID nvarchar(8) = 'admin'
AS
BEGIN
  IF NOT EXISTS (SELECT * FROM SCQReportProblemCodes WHERE CallID = @CallID AND ProblemCodeID = @ProblemCodeID)
    INSERT INTO SCQReportProblemCodes (CallID, ProblemCodeID, CreatorID) VALUES (@CallID, @ProblemCodeID, @UserID)
END
GO

CREATE PROCEDURE WSRT_CallRepairCodesClear
  @CallID int
AS
BEGIN
  DELETE FROM SCQReportRepairCodes WHERE CallID = @CallID
END
GO

CREATE PROCEDURE WSRT_CallRepairCodesInsert
  @CallID int,
  @RepairCodeID int,
  @UserID nvarchar(8) = 'admin'
AS
BEGIN
  IF NOT EXISTS (SELECT * FROM SCQReportRepairCodes WHERE CallID = @CallID AND RepairCodeID = @RepairCodeID)
    INSERT INTO SCQReportRepairCodes (CallID, RepairCodeID, CreatorID) VALUES (@CallID, @RepairCodeID, @UserID)
END
GO
