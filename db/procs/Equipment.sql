-- Equipment, meters, FMAudit feeds, contracts and leases (jobs P08-P12).

-- Contracts of a bill group with their billing cycles (WS_Contract.getContractsByBillGroup): one contract when
-- @vi_ContractID is given; else, when @vd_GetSince is given, those created (@vb_GetNew) and/or changed
-- (@vb_GetModified) since then; else every contract of the group.
CREATE PROCEDURE WS_SCGetContractsByBillGroup
  @vs_BillGroup nvarchar(32),
  @vi_ContractID int = NULL,
  @vd_GetSince datetime = NULL,
  @vb_GetNew bit = 0,
  @vb_GetModified bit = 0
AS
BEGIN
  IF @vd_GetSince <= '1753-01-01'
    SET @vd_GetSince = NULL
  SELECT c.Active, c.ContractID, c.ContractNumber, c.CustomerID, cu.CustomerNumber, c.TermID, t.Term,
    c.BillCodeID, bc.BillCode, c.BaseLastBillingDate, c.BaseNextBillingDate, c.Contact, c.Phone, c.Fax,
    c.ExpDate, c.ExpCopies, c.StartDate, c.ContractCodeID, cc.ContractCode AS [Type], cc.Description AS TypeDescription,
    c.Remarks, c.BaseRate, c.BaseRatePeriod, c.UnearnedBalance, c.LeaseSchedule, c.ContractStatusID, cs.ContractStatus,
    c.BaseArrears, c.ChargeDueDay, c.OverageLastBillingDate, c.OverageNextBillingDate,
    b.Days AS BillingDays, b.Months AS BillingMonths, b.Years AS BillingYears, b.Description AS BillingDescription, b.BillingCycle,
    o.Days AS OverageDays, o.Months AS OverageMonths, o.Years AS OverageYears, o.Description AS OverageDescription,
    o.BillingCycle AS OverageBillingCycle, c.CreateDate, c.LastUpdate
  FROM SCContracts c
  INNER JOIN SCContractBillGroups g ON g.GroupID = c.BillGroupID
  LEFT JOIN ARCustomers cu ON cu.CustomerID = c.CustomerID
  LEFT JOIN SHTerms t ON t.TermID = c.TermID
  LEFT JOIN SCBillCodes bc ON bc.BillCodeID = c.BillCodeID
  LEFT JOIN SCContractCodes cc ON cc.ContractCodeID = c.ContractCodeID
  LEFT JOIN SCContractStatuses cs ON cs.ContractStatusID = c.ContractStatusID
  LEFT JOIN SCBillingCycles b ON b.BillingCycleID = c.BaseBillingCycleID
  LEFT JOIN SCBillingCycles o ON o.BillingCycleID = c.OverageBillingCycleID
  WHERE g.BillGroup = @vs_BillGroup
    AND (@vi_ContractID IS NULL OR c.ContractID = @vi_ContractID)
    AND (@vi_ContractID IS NOT NULL OR @vd_GetSince IS NULL
      OR (@vb_GetNew = 1 AND c.CreateDate >= @vd_GetSince)
      OR (@vb_GetModified = 1 AND c.LastUpdate >= @vd_GetSince))
  ORDER BY c.ContractNumber
END
GO

-- Rate-escalation schedules of a contract of one type (1 contract master, 2 meter-group master, 3 contract detail,
-- 4 meter group), for one contract detail or meter group when @vi_ParentContractDetailID is given.
CREATE PROCEDURE WS_SCGetContractScheduleRates
  @vi_ContractID int,
  @vi_ScheduleType int,
  @vi_ParentContractDetailID int = NULL
AS
BEGIN
  SELECT BeginDate, Method, RoundNoDigits, ISNULL(DetailID, 0) AS DetailID, RateIncreaseValue, BillingCycleNumber
  FROM SCContractScheduleRates
  WHERE ContractID = @vi_ContractID AND ScheduleType = @vi_ScheduleType
    AND (@vi_ParentContractDetailID IS NULL OR DetailID = @vi_ParentContractDetailID)
  ORDER BY BeginDate
END
GO

CREATE PROCEDURE WS_SCGetContractMeterGroups
  @vi_ContractID int
AS
BEGIN
  SELECT ContractMeterGroupID, ContractMeterGroup, Description, BillingMeterToleranceBefore, BillingMeterToleranceAfter, CoveredCopies
  FROM SCContractMeterGroups
  WHERE ContractID = @vi_ContractID
  ORDER BY ContractMeterGroup
END
GO

-- The meters of a meter group with the readings that open and close the contract's current overage period:
-- each meter's latest reading on or before OverageLastBillingDate (start) and on or before OverageNextBillingDate
-- (end, when later than the start). Actual = Display less the reading's credits.
CREATE PROCEDURE WS_SCGetContractMeters
  @vi_MeterGroupID int
AS
BEGIN
  DECLARE @StartDate datetime
  DECLARE @EndDate datetime
  SELECT @StartDate = c.OverageLastBillingDate, @EndDate = c.OverageNextBillingDate
  FROM SCContractMeterGroups g INNER JOIN SCContracts c ON c.ContractID = g.ContractID
  WHERE g.ContractMeterGroupID = @vi_MeterGroupID
  SELECT m.MeterID, m.Description, mt.MeterType,
    sr.Display - sr.Credits AS StartActual, sr.Display AS StartDisplay, sr.IsEstimate AS StartIsEstimate, sg.ReadingDate AS StartMeterReadingDate,
    er.Display - er.Credits AS EndActual, er.Display AS EndDisplay, er.IsEstimate AS EndIsEstimate, eg.ReadingDate AS EndMeterReadingDate
  FROM SCContractMeters cm
  INNER JOIN MTMeters m ON m.MeterID = cm.MeterID
  INNER JOIN MTMeterTypes mt ON mt.MeterTypeID = m.MeterTypeID
  LEFT JOIN MTMeterReadings sr ON sr.MeterReadingID = (SELECT TOP 1 r.MeterReadingID FROM MTMeterReadings r
    INNER JOIN MTMeterReadingGroups rg ON rg.MeterReadingGroupID = r.MeterReadingGroupID
    WHERE r.MeterID = m.MeterID AND rg.ReadingDate <= @StartDate ORDER BY rg.ReadingDate DESC, r.MeterReadingID DESC)
  LEFT JOIN MTMeterReadingGroups sg ON sg.MeterReadingGroupID = sr.MeterReadingGroupID
  LEFT JOIN MTMeterReadings er ON er.MeterReadingID = (SELECT TOP 1 r.MeterReadingID FROM MTMeterReadings r
    INNER JOIN MTMeterReadingGroups rg ON rg.MeterReadingGroupID = r.MeterReadingGroupID
    WHERE r.MeterID = m.MeterID AND rg.ReadingDate <= @EndDate AND (@StartDate IS NULL OR rg.ReadingDate > @StartDate)
    ORDER BY rg.ReadingDate DESC, r.MeterReadingID DESC)
  LEFT JOIN MTMeterReadingGroups eg ON eg.MeterReadingGroupID = er.MeterReadingGroupID
  WHERE cm.ContractMeterGroupID = @vi_MeterGroupID
  ORDER BY mt.MeterType, m.MeterID
END
GO

CREATE PROCEDURE WS_SCGetContractMeterGroupOverages
  @vi_ContractMeterGroupID int
AS
BEGIN
  SELECT Rate, RangeEnding
  FROM SCContractMeterGroupOverages
  WHERE ContractMeterGroupID = @vi_ContractMeterGroupID
  ORDER BY RangeEnding
END
GO

-- The equipment lines of a contract.
CREATE PROCEDURE WS_SCGetContractMeterDetailsExt
  @vi_ContractID int
AS
BEGIN
  SELECT cd.ContractDetailID, cd.EquipmentID, e.EquipmentNumber, cd.BaseRate, cd.CreateDate, cd.EndDate, tc.TerminationCode
  FROM SCContractDetails cd
  INNER JOIN SCEquipments e ON e.EquipmentID = cd.EquipmentID
  LEFT JOIN SCContractTerminationCodes tc ON tc.TerminationCodeID = cd.TerminationCodeID
  WHERE cd.ContractID = @vi_ContractID
  ORDER BY cd.ContractDetailID
END
GO

-- The e-info enabled (web enabled) related items of the equipment's item, at the item's price, with the active
-- contract that covers the equipment (0 when none).
CREATE PROCEDURE Web_SORelatedItemsForItem
  @CustomerID int,
  @EquipmentID int
AS
BEGIN
  DECLARE @ItemID int
  DECLARE @ContractID int
  SELECT @ItemID = ItemID FROM SCEquipments WHERE EquipmentID = @EquipmentID
  SET @ContractID = 0
  SELECT TOP 1 @ContractID = c.ContractID FROM SCContractDetails cd INNER JOIN SCContracts c ON c.ContractID = cd.ContractID
  WHERE cd.EquipmentID = @EquipmentID AND c.Active = 1 AND c.Terminated = 0 AND (cd.EndDate IS NULL OR cd.EndDate >= GETDATE())
  ORDER BY c.ContractID
  SELECT it.ItemID, it.Item, it.Description AS ItemDescription, ISNULL(cat.Description, '') AS CatDescription,
    ISNULL(u.TextID, '') AS UOM, @ContractID AS ContractID, it.DefaultPrice AS Price
  FROM ICItemRelatedItems ri
  INNER JOIN ICItems it ON it.ItemID = ri.RelatedItemID
  LEFT JOIN ICCategories cat ON cat.CategoryID = it.CategoryID
  LEFT JOIN ICUnits u ON u.ID = it.UMID
  WHERE ri.ItemID = @ItemID AND it.WebEnabled = 1 AND it.Active = 1
  ORDER BY it.Item
END
GO

-- Customers (the equipment's location, else its customer) whose active equipment was added in the last 7 days.
CREATE PROCEDURE WS_GetNewEquipmentCustomers
AS
BEGIN
  SELECT c.CustomerID, c.CustomerNumber, c.CustomerName, c.Active
  FROM ARCustomers c
  WHERE c.CustomerID IN (SELECT ISNULL(e.LocationID, e.CustomerID) FROM SCEquipments e
    WHERE e.Active = 1 AND e.CreateDate >= DATEADD(day, -7, GETDATE()))
  ORDER BY c.CustomerNumber
END
GO

