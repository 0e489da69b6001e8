-- A company database: run into a new, empty database, then add the company to CoSystem..CoCompanies
-- (see README). Tables hold the columns the program uses; procedures are those it calls.

-- The version of the program this database belongs to (ApplicationCompliance compares them).
CREATE TABLE CoVersion (
  Version nvarchar(20) NOT NULL
)
GO
INSERT INTO CoVersion (Version) VALUES ('1.0.0')
GO

-- Users, their passwords (upper-case hex SHA-256 of lower(UserID) + ':' + password) and rights.
CREATE TABLE CoUsers (
  UserID nvarchar(8) NOT NULL PRIMARY KEY,
  UserName nvarchar(50) NOT NULL DEFAULT '',
  Password nvarchar(64) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  IsAdmin bit NOT NULL DEFAULT 0,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE CoSecuredObjects (
  SecuredObjectID nvarchar(50) NOT NULL PRIMARY KEY,
  Description nvarchar(255) NOT NULL DEFAULT ''
)
GO
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('APInvoices', 'A/P Invoices')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('APVendors', 'Vendors')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ARChargeAccounts', 'Charge Accounts')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ARCustomers', 'Customers')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ARInvoices', 'A/R Invoices')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ARReceipts', 'A/R Receipts')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('CMContacts', 'Contacts')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('CoUsers', 'Users')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('GLBranches', 'Branches')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICBins', 'Bins')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICCategories', 'Item Categories')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICEquipmentCodes', 'Equipment Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICExpenseCodes', 'Expense Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICInventoryCodes', 'Inventory Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICItems', 'Items')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICMakes', 'Makes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICModelCategories', 'Model Categories')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICModels', 'Models')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICPhysInv', 'Physical Inventory')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICSalesCodes', 'Sales Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICServiceCodes', 'Service Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICTransfers', 'Transfers')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICUnits', 'Units of Measure')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ICWarehouses', 'Warehouses')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('MTMeterReadings', 'Meter Readings')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('MTMeterSources', 'Meter Sources')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('MTMeterTypes', 'Meter Types')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('POOrders', 'Purchase Orders')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('POReceipts', 'Purchase Order Receipts')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCBillCodes', 'Bill Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCCallTypes', 'Call Types')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCCalls', 'Service Calls')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCCancelCodes', 'Cancel Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCContractLeases', 'Contract Leases')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCContracts', 'Contracts')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCEquipments', 'Equipment')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCIncompleteCodes', 'Incomplete Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCPriorities', 'Priorities')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCProblemCodes', 'Problem Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCRepairCodes', 'Repair Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCReports', 'Service Reports')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCTechnicians', 'Technicians')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SCTerritories', 'Territories')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SHAgentUnavailableHistory', 'Technician Availability')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SHAgents', 'Agents')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SHOnHoldCodes', 'On Hold Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SHShipMethods', 'Ship Methods')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SHTaxCodes', 'Tax Codes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SHTerms', 'Terms')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SOFulFills', 'Fulfillments')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SOOrderTypes', 'Sales Order Types')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SOOrders', 'Sales Orders')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SOQuotes', 'Sales Quotes')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SOShipments', 'Shipments')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('SOStatuses', 'Sales Order Statuses')
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('ShAttributes', 'Attributes')
GO
-- Rights bits: 1 view, 2 create, 4 edit, 8 delete.
CREATE TABLE CoRights (
  UserID nvarchar(8) NOT NULL,
  SecuredObjectID nvarchar(50) NOT NULL,
  Rights int NOT NULL DEFAULT 0,
  PRIMARY KEY (UserID, SecuredObjectID)
)
GO
CREATE PROCEDURE Co_GetRights
  @vs_UserID nvarchar(8),
  @vs_CompanyID nvarchar(50),
  @vs_SecuredObjectID nvarchar(50),
  @ri_Rights int OUTPUT
AS
BEGIN
  SET @ri_Rights = 0
  IF EXISTS (SELECT * FROM CoUsers WHERE UserID = @vs_UserID AND Active = 1 AND IsAdmin = 1)
    SET @ri_Rights = 15
  ELSE
    SELECT @ri_Rights = r.Rights FROM CoRights r INNER JOIN CoUsers u ON u.UserID = r.UserID
      WHERE r.UserID = @vs_UserID AND r.SecuredObjectID = @vs_SecuredObjectID AND u.Active = 1
END
GO

-- The company's registry: values by parent, sub key and name.
CREATE TABLE CoRegValues (
  RegValueID int IDENTITY(1,1) PRIMARY KEY,
  ParentID int NULL,
  SubKey nvarchar(255) NULL,
  Name nvarchar(255) NOT NULL,
  Type nvarchar(1) NOT NULL DEFAULT 'S',
  Value nvarchar(4000) NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE PROCEDURE Co_GetRegValue
  @vi_ParentID int = NULL,
  @vs_SubKey nvarchar(255) = NULL,
  @vs_Name nvarchar(255),
  @vs_Type nvarchar(1) = 'S',
  @vs_Value nvarchar(4000) OUTPUT
AS
BEGIN
  SET @vs_Value = NULL
  SELECT @vs_Value = Value FROM CoRegValues
    WHERE ISNULL(ParentID, 0) = ISNULL(@vi_ParentID, 0) AND ISNULL(SubKey, '') = ISNULL(@vs_SubKey, '') AND Name = @vs_Name
END
GO
CREATE PROCEDURE Co_SetRegValue
  @vs_UserID nvarchar(8) = NULL,
  @vi_ParentID int = NULL,
  @vs_SubKey nvarchar(255) = NULL,
  @vs_Name nvarchar(255),
  @vs_Type nvarchar(1) = 'S',
  @vs_Value nvarchar(4000) = NULL
AS
BEGIN
  IF EXISTS (SELECT * FROM CoRegValues WHERE ISNULL(ParentID, 0) = ISNULL(@vi_ParentID, 0) AND ISNULL(SubKey, '') = ISNULL(@vs_SubKey, '') AND Name = @vs_Name)
    UPDATE CoRegValues SET Value = @vs_Value, Type = @vs_Type, UpdatorID = @vs_UserID
      WHERE ISNULL(ParentID, 0) = ISNULL(@vi_ParentID, 0) AND ISNULL(SubKey, '') = ISNULL(@vs_SubKey, '') AND Name = @vs_Name
  ELSE
    INSERT INTO CoRegValues (ParentID, SubKey, Name, Type, Value, UpdatorID) VALUES (@vi_ParentID, @vs_SubKey, @vs_Name, @vs_Type, @vs_Value, @vs_UserID)
END
GO
-- Hands out the next document number kept in the registry and advances it.
CREATE PROCEDURE Co_GetRegCounter
  @vs_UserID nvarchar(8) = NULL,
  @vi_ParentID int = NULL,
  @vs_SubKey nvarchar(255) = NULL,
  @vs_Name nvarchar(255),
  @rs_Counter nvarchar(255) OUTPUT
AS
BEGIN
  SET @rs_Counter = NULL
  SELECT @rs_Counter = Value FROM CoRegValues
    WHERE ISNULL(ParentID, 0) = ISNULL(@vi_ParentID, 0) AND ISNULL(SubKey, '') = ISNULL(@vs_SubKey, '') AND Name = @vs_Name
  IF @rs_Counter IS NULL
  BEGIN
    SET @rs_Counter = '1'
    INSERT INTO CoRegValues (ParentID, SubKey, Name, Type, Value, UpdatorID) VALUES (@vi_ParentID, @vs_SubKey, @vs_Name, 'C', '2', @vs_UserID)
  END
  ELSE
    UPDATE CoRegValues SET Value = CONVERT(nvarchar(255), CONVERT(int, @rs_Counter) + 1), UpdatorID = @vs_UserID
      WHERE ISNULL(ParentID, 0) = ISNULL(@vi_ParentID, 0) AND ISNULL(SubKey, '') = ISNULL(@vs_SubKey, '') AND Name = @vs_Name
END
GO

-- Next ids for the columns that are not identities (ICUnits.ID, ShTaxCodes.TaxCodeID).
CREATE TABLE CoCounters (
  TableName nvarchar(128) NOT NULL,
  ColumnName nvarchar(128) NOT NULL,
  Counter int NOT NULL,
  PRIMARY KEY (TableName, ColumnName)
)
GO
CREATE PROCEDURE Co_GetCounter
  @vs_TableName nvarchar(128),
  @vs_ColumnName nvarchar(128),
  @ri_Counter int OUTPUT
AS
BEGIN
  SET @ri_Counter = NULL
  SELECT @ri_Counter = Counter FROM CoCounters WHERE TableName = @vs_TableName AND ColumnName = @vs_ColumnName
  IF @ri_Counter IS NULL
  BEGIN
    SET @ri_Counter = 1
    INSERT INTO CoCounters (TableName, ColumnName, Counter) VALUES (@vs_TableName, @vs_ColumnName, 2)
  END
  ELSE
    UPDATE CoCounters SET Counter = Counter + 1 WHERE TableName = @vs_TableName AND ColumnName = @vs_ColumnName
END
GO

-- Configuration problems, one row each.
CREATE PROCEDURE WS_ConfigCheck
AS
BEGIN
  SELECT 'User ' + UserID + ' has no password.' AS Problem FROM CoUsers WHERE Active = 1 AND Password = ''
END
GO
CREATE PROCEDURE WS_IsInHostedMode
AS
BEGIN
  SELECT CONVERT(BIT, CASE WHEN ISNULL((SELECT Value FROM CoRegValues WHERE Name = 'InHostedMode'), '0') = '1' THEN 1 ELSE 0 END) AS InHostedMode
END
GO

-- Master data that DGISupport GetInfo/UpdateInfo maps to master numbers.
CREATE TABLE APVendors (
  VendorID int IDENTITY(1,1) PRIMARY KEY,
  VendorNumber nvarchar(32) NOT NULL,
  VendorName nvarchar(64) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICMakes (
  MakeID int IDENTITY(1,1) PRIMARY KEY,
  Make nvarchar(32) NOT NULL,
  Description nvarchar(64) NOT NULL DEFAULT '',
  Remarks nvarchar(64) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICModels (
  ModelID int IDENTITY(1,1) PRIMARY KEY,
  Model nvarchar(32) NOT NULL,
  Description nvarchar(64) NOT NULL DEFAULT '',
  MakeID int NULL,
  ModelCategoryID int NULL,
  Remarks nvarchar(64) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICItems (
  ItemID int IDENTITY(1,1) PRIMARY KEY,
  Item nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICItemRelatedItems (
  ItemRelatedItemID int IDENTITY(1,1) PRIMARY KEY,
  ItemID int NOT NULL,
  RelatedItemID int NOT NULL,
  Yield int NOT NULL DEFAULT 0,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
