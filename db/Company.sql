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
INSERT INTO CoSecuredObjects (SecuredObjectID, Description) VALUES ('GLJournals', 'G/L Journals')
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
-- SCIntegration.CalculateHours reads this setting for every labor line saved on a call (0: interruptions come off regular time).
INSERT INTO CoRegValues (ParentID, SubKey, Name, Type, Value) VALUES (NULL, 'Config\S/C', 'InterruptHours', 'D', '0')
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
  DECLARE @max int, @sql nvarchar(4000)
  SET @ri_Counter = NULL
  SELECT @ri_Counter = Counter FROM CoCounters WHERE TableName = @vs_TableName AND ColumnName = @vs_ColumnName
  -- Never hand out an id that rows written without the counter (imports, scripts) already hold.
  SET @sql = N'SELECT @max = ISNULL(MAX([' + @vs_ColumnName + N']), 0) FROM [' + @vs_TableName + N']'
  EXEC sp_executesql @sql, N'@max int OUTPUT', @max = @max OUTPUT
  IF @ri_Counter IS NULL OR @ri_Counter <= @max
    SET @ri_Counter = @max + 1
  IF EXISTS (SELECT * FROM CoCounters WHERE TableName = @vs_TableName AND ColumnName = @vs_ColumnName)
    UPDATE CoCounters SET Counter = @ri_Counter + 1 WHERE TableName = @vs_TableName AND ColumnName = @vs_ColumnName
  ELSE
    INSERT INTO CoCounters (TableName, ColumnName, Counter) VALUES (@vs_TableName, @vs_ColumnName, @ri_Counter + 1)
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

-- Registry values the code reads without a fallback.
-- getTaxCalculationMethod throws unless ReconcileAndAdjustTaxCalculations is '1' (US) or '0' (Canada).
INSERT INTO CoRegValues (ParentID, SubKey, Name, Type, Value) VALUES (NULL, NULL, 'ReconcileAndAdjustTaxCalculations', 'S', '1')
GO

-- Menu add-ins; rows come from Co_InsertAddIn / Co_InsertListDialogAddIn, the code deletes them by DestKeyName/AddInName/DisplayName.
CREATE TABLE CoAddIns (
  AddInID int IDENTITY(1,1) PRIMARY KEY,
  AddInName nvarchar(64) NOT NULL DEFAULT '',
  DisplayName nvarchar(64) NOT NULL DEFAULT '',
  MenuType int NOT NULL DEFAULT 0,
  DestKeyName nvarchar(64) NOT NULL DEFAULT '',
  SortOrder int NOT NULL DEFAULT 0,
  FileName nvarchar(255) NOT NULL DEFAULT '',
  RunMode int NOT NULL DEFAULT 0,
  SecuredObjectID nvarchar(50) NULL,
  RightName nvarchar(16) NULL,
  Description nvarchar(255) NOT NULL DEFAULT ''
)
GO

-- Master data that DGISupport GetInfo/UpdateInfo maps to master numbers (it adds MasterID/MasterNumber/MasterDefault itself).
CREATE TABLE APVendors (
  VendorID int IDENTITY(1,1) PRIMARY KEY,
  VendorNumber nvarchar(32) NOT NULL,
  VendorName nvarchar(64) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  Address nvarchar(255) NOT NULL DEFAULT '',
  City nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  Zip nvarchar(20) NOT NULL DEFAULT '',
  Country nvarchar(50) NOT NULL DEFAULT '',
  Contact nvarchar(64) NOT NULL DEFAULT '',
  Phone nvarchar(32) NOT NULL DEFAULT '',
  Fax nvarchar(32) NOT NULL DEFAULT '',
  Email nvarchar(255) NOT NULL DEFAULT '',
  WebSite nvarchar(255) NOT NULL DEFAULT '',
  PurchaseContact nvarchar(64) NOT NULL DEFAULT '',
  PurchasePhone nvarchar(32) NOT NULL DEFAULT '',
  PurchaseFax nvarchar(32) NOT NULL DEFAULT '',
  EIN nvarchar(32) NOT NULL DEFAULT '',
  VendorAccountNumber nvarchar(32) NOT NULL DEFAULT '',
  CreditLimit money NOT NULL DEFAULT 0,
  Do1099 bit NOT NULL DEFAULT 0,
  Hold bit NOT NULL DEFAULT 0,
  OnHoldCodeID int NULL,
  ShipMethodID int NULL,
  TermID int NULL,
  OrderMethodID int NULL,
  DefaultBranchID int NULL,
  Remarks nvarchar(255) NOT NULL DEFAULT '',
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
  IsHost bit NOT NULL DEFAULT 0,
  IsAccessory bit NOT NULL DEFAULT 0,
  IsMetered bit NOT NULL DEFAULT 0,
  RequireMeteronServiceCalls bit NOT NULL DEFAULT 0,
  MeterInstructions nvarchar(max) NULL,
  IntroductionDate datetime NULL,
  MfgDiscontinuedDate datetime NULL,
  ServiceDiscontinuedDate datetime NULL,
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
  Cost money NOT NULL DEFAULT 0,
  AvgCost money NOT NULL DEFAULT 0,
  BarCode nvarchar(64) NOT NULL DEFAULT '',
  Serialized bit NOT NULL DEFAULT 0,
  WebEnabled bit NOT NULL DEFAULT 0,
  UMID int NULL,
  Weight decimal(18,4) NOT NULL DEFAULT 0,
  WeightUMID int NULL,
  CategoryID int NULL,
  InventoryCodeID int NULL,
  ExpenseCodeID int NULL,
  SalesCodeID int NULL,
  ServiceCodeID int NULL,
  EquipmentCodeID int NULL,
  ModelID int NULL,
  Yield int NOT NULL DEFAULT 0,
  TaxFlag int NOT NULL DEFAULT 0,
  OnHandQty decimal(18,4) NOT NULL DEFAULT 0,
  Ordered decimal(18,4) NOT NULL DEFAULT 0,
  Allocated decimal(18,4) NOT NULL DEFAULT 0,
  StandardQty decimal(18,4) NOT NULL DEFAULT 0,
  DefectiveQty decimal(18,4) NOT NULL DEFAULT 0,
  UnavailableQty decimal(18,4) NOT NULL DEFAULT 0,
  EnableDefaultPrice bit NOT NULL DEFAULT 0,
  DefaultPrice money NOT NULL DEFAULT 0,
  Remarks nvarchar(max) NULL,
  OEMNumber nvarchar(64) NOT NULL DEFAULT '',
  IsOEMCompatibleItem bit NOT NULL DEFAULT 0,
  IsReturnable bit NOT NULL DEFAULT 0,
  PrefMfgNumber nvarchar(64) NOT NULL DEFAULT '',
  OutCostGroupID int NULL,
  UseBaseOutCost bit NOT NULL DEFAULT 0,
  BaseOutCost money NOT NULL DEFAULT 0,
  NoteID int NULL,
  NoteCount int NOT NULL DEFAULT 0,
  NoteFlag int NOT NULL DEFAULT 0,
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

-- A/P: vendor properties, vouchers and payments.
CREATE TABLE APVendorCustomProperties (
  VendorCustomPropertyID int IDENTITY(1,1) PRIMARY KEY,
  VendorID int NOT NULL,
  ShAttributeID int NOT NULL,
  TextVal nvarchar(255) NOT NULL DEFAULT '',
  IDVal int NULL
)
GO
-- A vendor's invoice or credit memo (Module A/P, or P/O when it vouchers PO receipts); Total is the amount, Due what is still owed.
CREATE TABLE APVouchers (
  VoucherID int IDENTITY(1,1) PRIMARY KEY,
  VoucherNumber nvarchar(32) NOT NULL,
  VendorID int NOT NULL,
  InvoiceNumber nvarchar(32) NOT NULL DEFAULT '',
  Type nvarchar(2) NOT NULL DEFAULT 'I',
  VoidID int NULL,
  TransactionTypeID int NOT NULL DEFAULT 40,
  Module nvarchar(8) NOT NULL DEFAULT 'A/P',
  POID int NULL,
  PONumber nvarchar(32) NOT NULL DEFAULT '',
  Description nvarchar(255) NOT NULL DEFAULT '',
  Remarks nvarchar(max) NOT NULL DEFAULT '',
  TransDate datetime NOT NULL DEFAULT GETDATE(),
  DatePeriod int NOT NULL DEFAULT 0,
  Period int NOT NULL DEFAULT 0,
  DueDate datetime NULL,
  TermID int NULL,
  TermDiscountRate float NOT NULL DEFAULT 0,
  TermDiscountDate datetime NULL,
  ExcludeFreightFromTermsDisc bit NOT NULL DEFAULT 1,
  ExcludeItemFromTermsDisc bit NOT NULL DEFAULT 0,
  BranchID int NULL,
  APBranchID int NULL,
  Total money NOT NULL DEFAULT 0,
  Due money NOT NULL DEFAULT 0,
  ReceivablePayableID int NULL,
  CreatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- A voucher's lines: G/L distributions (A/P vouchers) or vouchered PO receipt lines and non-stock lines (P/O vouchers).
-- Amount is the line's total: Quantity * Price - Discount + Freight on P/O lines.
CREATE TABLE APVoucherDetails (
  VoucherDetailID int IDENTITY(1,1) PRIMARY KEY,
  VoucherID int NOT NULL,
  DetailID int NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  GLID int NULL,
  DeptID int NULL,
  BranchID int NULL,
  DivisionID int NULL,
  BalanceSheetGroupID int NULL,
  POID int NULL,
  PODetailID int NULL,
  ReceiptDetailID int NULL,
  ItemID int NULL,
  SerialNumber nvarchar(30) NOT NULL DEFAULT '',
  Quantity float NOT NULL DEFAULT 0,
  Price money NOT NULL DEFAULT 0,
  DisplayPrice money NOT NULL DEFAULT 0,
  Discount float NOT NULL DEFAULT 0,
  Freight money NOT NULL DEFAULT 0,
  Amount money NOT NULL DEFAULT 0,
  ExcludeFreightFromTermsDisc bit NOT NULL DEFAULT 1,
  ExcludeItemFromTermsDisc bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE APPayments (
  ReceivablePayableID int NOT NULL PRIMARY KEY,
  Method nvarchar(16) NOT NULL DEFAULT '',
  CheckDate datetime NULL,
  CheckNumber nvarchar(32) NOT NULL DEFAULT '',
  EFTReference nvarchar(64) NOT NULL DEFAULT '',
  CardNumber nvarchar(32) NOT NULL DEFAULT ''
)
GO

-- A/R: customers, charge accounts, invoices, receipts and the receivable/payable ledger.
CREATE TABLE ARCustomers (
  CustomerID int IDENTITY(1,1) PRIMARY KEY,
  CustomerNumber nvarchar(32) NOT NULL,
  CustomerName nvarchar(100) NOT NULL DEFAULT '',
  Attn nvarchar(64) NOT NULL DEFAULT '',
  Address nvarchar(255) NOT NULL DEFAULT '',
  City nvarchar(50) NOT NULL DEFAULT '',
  County nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  Zip nvarchar(20) NOT NULL DEFAULT '',
  Country nvarchar(50) NOT NULL DEFAULT '',
  Phone1 nvarchar(32) NOT NULL DEFAULT '',
  Phone2 nvarchar(32) NOT NULL DEFAULT '',
  Fax nvarchar(32) NOT NULL DEFAULT '',
  Email nvarchar(255) NOT NULL DEFAULT '',
  Website nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  Prospect bit NOT NULL DEFAULT 0,
  AllowAutoMeterRequests bit NOT NULL DEFAULT 0,
  AllowAutoOnHoldUpdates bit NOT NULL DEFAULT 0,
  RequirePONum bit NOT NULL DEFAULT 0,
  Hold bit NOT NULL DEFAULT 0,
  OnHoldCodeID int NULL,
  Remarks nvarchar(max) NOT NULL DEFAULT '',
  LocationID int NULL,
  MailToID int NULL,
  BillToID int NULL,
  UseBillToAddress bit NOT NULL DEFAULT 0,
  BillToAttn nvarchar(64) NOT NULL DEFAULT '',
  BillToAddress nvarchar(255) NOT NULL DEFAULT '',
  BillToCity nvarchar(50) NOT NULL DEFAULT '',
  BillToCounty nvarchar(50) NOT NULL DEFAULT '',
  BillToState nvarchar(32) NOT NULL DEFAULT '',
  BillToZip nvarchar(20) NOT NULL DEFAULT '',
  BillToCountry nvarchar(50) NOT NULL DEFAULT '',
  CustomerTypeID int NULL,
  SalesRepID int NULL,
  ShipMethodID int NULL,
  InvoiceMethod int NULL,
  TermID int NULL,
  TerritoryID int NULL,
  Taxable bit NOT NULL DEFAULT 1,
  TaxCodeID int NULL,
  ARContactID int NULL,
  DecisionContactID int NULL,
  EquipmentContactID int NULL,
  MeterContactID int NULL,
  BranchID int NOT NULL DEFAULT 1,
  EIN nvarchar(32) NOT NULL DEFAULT '',
  TaxNumber nvarchar(32) NOT NULL DEFAULT '',
  BlanketPO nvarchar(32) NOT NULL DEFAULT '',
  PriceLevelID int NULL,
  CreditLimit money NOT NULL DEFAULT 0,
  DoFinCharges bit NOT NULL DEFAULT 0,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ARCustomerTypes (
  CustomerTypeID int NOT NULL PRIMARY KEY,
  CustomerType nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE ARCustomerContact (
  CustomerID int NOT NULL,
  ContactID int NOT NULL,
  ContactTypeID int NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE(),
  PRIMARY KEY (CustomerID, ContactID)
)
GO
CREATE TABLE ARCustomerCustomProperties (
  CustomerCustomPropertyID int IDENTITY(1,1) PRIMARY KEY,
  CustomerID int NOT NULL,
  ShAttributeID int NOT NULL,
  TextVal nvarchar(64) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL
)
GO
CREATE TABLE ARSalesReps (
  SalesRepID int NOT NULL PRIMARY KEY,
  Active bit NOT NULL DEFAULT 1
)
GO
CREATE TABLE ARChargeAccountTypes (
  ChargeAccountTypeID int NOT NULL PRIMARY KEY,
  [Type] nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE ARChargeAccounts (
  ChargeAccountID int IDENTITY(1,1) PRIMARY KEY,
  ChargeAccountInfo nvarchar(64) NOT NULL DEFAULT '',
  CustomerID int NOT NULL,
  ChargeAccountTypeID int NOT NULL,
  BnCdNumber nvarchar(255) NULL,
  CCVaultID int NULL,
  BnPaymentAccountID int NULL,
  Active bit NOT NULL DEFAULT 1,
  Name nvarchar(64) NOT NULL DEFAULT '',
  Address nvarchar(255) NOT NULL DEFAULT '',
  City nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  Zip nvarchar(20) NOT NULL DEFAULT '',
  CardNumber nvarchar(32) NOT NULL DEFAULT '',
  SecurityCode nvarchar(16) NOT NULL DEFAULT '',
  ExpDate datetime NULL,
  Remarks nvarchar(255) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ARChargeAccountTransactions (
  ChargeAccountTransactionID int IDENTITY(1,1) PRIMARY KEY,
  ChargeAccountID int NULL,
  ChargeAccountTypeID int NULL,
  ChargeAccountInfo nvarchar(64) NOT NULL DEFAULT '',
  Name nvarchar(64) NOT NULL DEFAULT '',
  Address nvarchar(255) NOT NULL DEFAULT '',
  City nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  Zip nvarchar(20) NOT NULL DEFAULT '',
  BnCdNumber nvarchar(255) NULL,
  CardNumber nvarchar(32) NOT NULL DEFAULT '',
  SecurityCode nvarchar(16) NULL,
  ExpDate datetime NULL,
  AuthorizationNumber nvarchar(64) NOT NULL DEFAULT '',
  TempAmount money NOT NULL DEFAULT 0,
  PNREF nvarchar(64) NOT NULL DEFAULT '',
  Results nvarchar(255) NOT NULL DEFAULT '',
  ResultCode int NOT NULL DEFAULT 0,
  TransactionNumber nvarchar(64) NOT NULL DEFAULT '',
  DelayedAuthorization bit NOT NULL DEFAULT 0,
  Active bit NOT NULL DEFAULT 1,
  BnPaymentAccountID int NULL,
  CCVaultID int NULL,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- A/R invoices and memos (Type I invoice, CM credit memo, DM debit memo); CoARInvoice saves and loads them.
CREATE TABLE ARInvoices (
  InvoiceID int IDENTITY(1,1) PRIMARY KEY,
  InvoiceNumber nvarchar(32) NOT NULL,
  Type nvarchar(2) NOT NULL DEFAULT 'I',
  Void bit NOT NULL DEFAULT 0,
  ApplyToID int NULL,
  ExtReferenceNumber nvarchar(64) NOT NULL DEFAULT '',
  TransactionTypeID int NULL,
  CustomerID int NULL,
  BillToID int NULL,
  Date datetime NOT NULL DEFAULT GETDATE(),
  DueDate datetime NULL,
  DatePeriod int NOT NULL DEFAULT 0,
  Period int NOT NULL DEFAULT 0,
  Module nvarchar(16) NOT NULL DEFAULT '',
  Description nvarchar(255) NOT NULL DEFAULT '',
  PONumber nvarchar(32) NOT NULL DEFAULT '',
  Remarks nvarchar(max) NOT NULL DEFAULT '',
  TermID int NULL,
  SalesRepID int NULL,
  TaxCodeID int NULL,
  GLID int NULL,
  DiscountRate float NOT NULL DEFAULT 0,
  DiscountGLID int NULL,
  FreightGLID int NULL,
  SubTotal money NOT NULL DEFAULT 0,
  Freight money NOT NULL DEFAULT 0,
  Total money NOT NULL DEFAULT 0,
  BranchID int NULL,
  ARBranchID int NULL,
  ReceivablePayableID int NULL,
  MailToName nvarchar(100) NOT NULL DEFAULT '',
  MailToAttn nvarchar(64) NOT NULL DEFAULT '',
  MailToAddress nvarchar(255) NOT NULL DEFAULT '',
  MailToCity nvarchar(50) NOT NULL DEFAULT '',
  MailToState nvarchar(32) NOT NULL DEFAULT '',
  MailToZip nvarchar(20) NOT NULL DEFAULT '',
  MailToCountry nvarchar(50) NOT NULL DEFAULT '',
  ShipToName nvarchar(100) NOT NULL DEFAULT '',
  ShipToAttn nvarchar(64) NOT NULL DEFAULT '',
  ShipToAddress nvarchar(255) NOT NULL DEFAULT '',
  ShipToCity nvarchar(50) NOT NULL DEFAULT '',
  ShipToState nvarchar(32) NOT NULL DEFAULT '',
  ShipToZip nvarchar(20) NOT NULL DEFAULT '',
  ShipToCountry nvarchar(50) NOT NULL DEFAULT '',
  UserStr1 nvarchar(64) NOT NULL DEFAULT '',
  UserStr2 nvarchar(64) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- An invoice's lines: the amount goes to GLID/DeptID; Cost moves from CostGLID to CostAppliedGLID.
CREATE TABLE ARInvoiceDetails (
  InvoiceID int NOT NULL,
  DetailID int NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  GLID int NULL,
  DeptID int NULL,
  BranchID int NULL,
  DivisionID int NULL,
  BalanceSheetGroupID int NULL,
  Amount money NOT NULL DEFAULT 0,
  TaxFlag int NOT NULL DEFAULT 0,
  Cost money NOT NULL DEFAULT 0,
  CostGLID int NULL,
  CostDeptID int NULL,
  CostAppliedGLID int NULL,
  CostAppliedDeptID int NULL,
  PRIMARY KEY (InvoiceID, DetailID)
)
GO
-- A/R receipts (ReceiptType R: money received; AI: a credit applied to invoices). Unapplied: what the receipt did not apply,
-- left open on its receivable (ReceivablePayableID). JournalID: the receipt's G/L entry.
CREATE TABLE ARReceipts (
  ReceiptID int IDENTITY(1,1) PRIMARY KEY,
  ReceiptNumber nvarchar(32) NOT NULL,
  SOID int NULL,
  ReceiptType nvarchar(2) NOT NULL DEFAULT 'R',
  TransactionTypeID int NULL,
  CustomerID int NULL,
  TransDate datetime NOT NULL DEFAULT GETDATE(),
  DatePeriod int NOT NULL DEFAULT 0,
  Period int NOT NULL DEFAULT 0,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Method nvarchar(8) NOT NULL DEFAULT '',
  CheckNumber nvarchar(32) NOT NULL DEFAULT '',
  CheckDate datetime NULL,
  CardNumber nvarchar(32) NOT NULL DEFAULT '',
  EFTReference nvarchar(64) NOT NULL DEFAULT '',
  ChargeAccountID int NULL,
  ChargeAccountTransactionID int NULL,
  Amount money NOT NULL DEFAULT 0,
  Fee money NOT NULL DEFAULT 0,
  Unapplied money NOT NULL DEFAULT 0,
  GLID int NULL,
  UnappliedGLID int NULL,
  FeeGLID int NULL,
  FeeDeptID int NULL,
  BranchID int NULL,
  DivisionID int NULL,
  BalanceSheetGroupID int NULL,
  AppliedID int NULL,
  AppliedReceivablePayableID int NULL,
  ReceivablePayableID int NULL,
  JournalID int NULL,
  CreatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- A receipt's lines: what it applied to an invoice (InvoiceID) or put on an account (GLID).
CREATE TABLE ARReceiptDetails (
  DetailID int IDENTITY(1,1) PRIMARY KEY,
  ReceiptID int NOT NULL,
  InvoiceID int NULL,
  Amount money NOT NULL DEFAULT 0,
  TermDiscount money NOT NULL DEFAULT 0,
  OpenAmount money NOT NULL DEFAULT 0,
  GLID int NULL,
  TermDiscountGLID int NULL,
  TermDiscountDeptID int NULL,
  TaxAdjustment bit NOT NULL DEFAULT 0,
  ReceivablePayableApplicationID int NULL
)
GO
-- The receivable/payable ledger: one row per A/R or A/P document. Amount is what the customer owes (+) or is owed (-);
-- OpenAmount what of it is still open (applications move it toward zero). BaseTypeID 1: a document to apply to (invoice,
-- memo, voucher); 2: unapplied money (a receipt or payment). GLID/BranchID/DivisionID: the account the open amount sits on.
CREATE TABLE ARAPReceivablePayables (
  ReceivablePayableID int IDENTITY(1,1) PRIMARY KEY,
  BaseTypeID int NOT NULL DEFAULT 1,
  Reference nvarchar(64) NOT NULL DEFAULT '',
  TransactionTypeID int NOT NULL,
  CustomerID int NULL,
  VendorID int NULL,
  Date datetime NOT NULL DEFAULT GETDATE(),
  DueDate datetime NULL,
  Period int NOT NULL DEFAULT 0,
  Amount money NOT NULL DEFAULT 0,
  OpenAmount money NOT NULL DEFAULT 0,
  TermDiscount money NOT NULL DEFAULT 0,
  TermDiscountDate datetime NULL,
  GLID int NULL,
  BranchID int NULL,
  DivisionID int NULL,
  MasterReceivablePayableID int NULL,
  CreatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- What one document (ReceivablePayableID, under its master) applied to another: Amount + TermDiscount moved the
-- applied-to document's OpenAmount. ApplyToBaseTypeID 2: a draw on unapplied money (a receipt's or credit memo's credit).
CREATE TABLE ARAPReceivablePayableApplications (
  ReceivablePayableApplicationID int IDENTITY(1,1) PRIMARY KEY,
  ReceivablePayableID int NOT NULL,
  MasterReceivablePayableID int NOT NULL,
  ApplyToReceivablePayableID int NOT NULL,
  ApplyToBaseTypeID int NOT NULL DEFAULT 1,
  IsMasterUnapplied bit NOT NULL DEFAULT 0,
  Date datetime NOT NULL DEFAULT GETDATE(),
  Period int NOT NULL DEFAULT 0,
  Amount money NOT NULL DEFAULT 0,
  TermDiscount money NOT NULL DEFAULT 0
)
GO

-- Contact management.
CREATE TABLE CMContacts (
  ContactID int IDENTITY(1,1) PRIMARY KEY,
  ContactNumber nvarchar(32) NOT NULL,
  Active bit NOT NULL DEFAULT 1,
  FirstName nvarchar(50) NOT NULL DEFAULT '',
  LastName nvarchar(50) NOT NULL DEFAULT '',
  MiddleName nvarchar(50) NOT NULL DEFAULT '',
  PrefName nvarchar(50) NOT NULL DEFAULT '',
  PrefFullName nvarchar(100) NOT NULL DEFAULT '',
  Address nvarchar(255) NOT NULL DEFAULT '',
  City nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  Zip nvarchar(20) NOT NULL DEFAULT '',
  Country nvarchar(50) NOT NULL DEFAULT '',
  Phone1 nvarchar(32) NOT NULL DEFAULT '',
  Phone2 nvarchar(32) NOT NULL DEFAULT '',
  Fax nvarchar(32) NOT NULL DEFAULT '',
  Email nvarchar(255) NOT NULL DEFAULT '',
  HomePhone nvarchar(32) NOT NULL DEFAULT '',
  OfficeExt nvarchar(16) NOT NULL DEFAULT '',
  MobilePhone nvarchar(32) NOT NULL DEFAULT '',
  Remarks nvarchar(max) NOT NULL DEFAULT '',
  SalesRepID int NULL,
  PreferedContactMethodID int NULL,
  EmailType bit NOT NULL DEFAULT 0,
  IncludeMeterInstructions bit NOT NULL DEFAULT 0,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE CMContactMethods (
  ContactMethodID int NOT NULL PRIMARY KEY,
  ContactMethod nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE CMContactTypes (
  ContactTypeID int NOT NULL PRIMARY KEY,
  ContactType nvarchar(32) NOT NULL DEFAULT '',
  Description nvarchar(255) NOT NULL DEFAULT ''
)
GO

-- General ledger: the codes vouchers, journals and memos refer to.
CREATE TABLE GLAccounts (
  AccountID int NOT NULL PRIMARY KEY,
  AccountNumber nvarchar(32) NOT NULL
)
GO
CREATE TABLE GLBranches (
  BranchID int NOT NULL PRIMARY KEY,
  BranchNumber nvarchar(32) NOT NULL,
  BranchName nvarchar(64) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  MainBranch bit NOT NULL DEFAULT 0,
  CustomerID int NULL,
  DefaultWarehouseID int NULL,
  DefaultARBranchID int NOT NULL DEFAULT 1,
  DefaultAPBranchID int NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE GLDepts (
  DeptId int NOT NULL PRIMARY KEY,
  DeptNumber nvarchar(32) NOT NULL
)
GO
CREATE TABLE GLDivisions (
  DivisionID int NOT NULL PRIMARY KEY,
  DivisionNumber nvarchar(32) NOT NULL,
  MainDivision bit NOT NULL DEFAULT 0
)
GO
-- Balance sheet groups: each branch/division pair belongs to one group.
CREATE TABLE GLBalanceSheetGroups (
  BalanceSheetGroupID int NOT NULL PRIMARY KEY,
  BalanceSheetGroupNumber nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT ''
)
GO
CREATE TABLE GLBalanceSheetGroupDetails (
  BranchID int NOT NULL,
  DivisionID int NOT NULL,
  BalanceSheetGroupID int NOT NULL,
  PRIMARY KEY (BranchID, DivisionID)
)
GO
-- Fiscal periods (Period = year * 100 + number) and which modules have closed them. A date no row covers falls in the
-- calendar month's period (yyyymm); a module posts into its first open period, or into the date's period when none is closed.
CREATE TABLE GLPeriods (
  Period int NOT NULL PRIMARY KEY,
  StartDate datetime NOT NULL,
  EndDate datetime NOT NULL,
  GLClosed bit NOT NULL DEFAULT 0,
  ARClosed bit NOT NULL DEFAULT 0,
  ICClosed bit NOT NULL DEFAULT 0
)
GO
-- Posted journals (G/L entries and the G/L side of A/R receipts); their lines sum to zero.
CREATE TABLE GLJournals (
  JournalID int IDENTITY(1,1) PRIMARY KEY,
  Module nvarchar(8) NOT NULL DEFAULT 'G/L',
  TransDate datetime NOT NULL,
  DatePeriod int NOT NULL,
  Period int NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Reference nvarchar(64) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE GLJournalDetails (
  JournalDetailID int IDENTITY(1,1) PRIMARY KEY,
  JournalID int NOT NULL,
  GLID int NOT NULL,
  DeptID int NULL,
  BranchID int NULL,
  DivisionID int NULL,
  BalanceSheetGroupID int NULL,
  CustomerID int NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Amount money NOT NULL
)
GO

-- Inventory: item code tables, units, warehouses, bins, stock, vendors, notes and physical inventory.
CREATE TABLE ICCategories (
  CategoryID int NOT NULL PRIMARY KEY,
  Category nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICModelCategories (
  ModelCategoryID int NOT NULL PRIMARY KEY,
  ModelCategory nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICSalesCodes (
  SalesCodeID int NOT NULL PRIMARY KEY,
  SalesCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICInventoryCodes (
  InventoryCodeID int NOT NULL PRIMARY KEY,
  InventoryCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICEquipmentCodes (
  EquipmentCodeID int NOT NULL PRIMARY KEY,
  EquipmentCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICExpenseCodes (
  ExpenseCodeID int NOT NULL PRIMARY KEY,
  ExpenseCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICServiceCodes (
  ServiceCodeID int NOT NULL PRIMARY KEY,
  ServiceCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Category nvarchar(32) NOT NULL DEFAULT '',
  SalesDeptID int NULL,
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICUnits (
  ID int NOT NULL PRIMARY KEY,
  TextID nvarchar(255) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Type nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICWarehouseTypes (
  WarehouseTypeID int NOT NULL PRIMARY KEY,
  WarehouseType nvarchar(32) NOT NULL DEFAULT ''
)
GO
-- 6 is the drop-ship type: WS_Sales/WS_PurchaseOrder test WarehouseTypeID = 6 (and read a missing type as 6).
INSERT INTO ICWarehouseTypes (WarehouseTypeID, WarehouseType) VALUES (6, 'Drop Ship')
GO
CREATE TABLE ICWarehouses (
  WarehouseID int NOT NULL PRIMARY KEY,
  Warehouse nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  Address nvarchar(255) NOT NULL DEFAULT '',
  City nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  Zip nvarchar(20) NOT NULL DEFAULT '',
  Country nvarchar(50) NOT NULL DEFAULT '',
  NameExternal nvarchar(64) NULL,
  WarehouseTypeID int NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICStockTypes (
  StockTypeID int NOT NULL PRIMARY KEY,
  StockType nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE ICBins (
  BinID int NOT NULL PRIMARY KEY,
  Bin nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  WarehouseID int NOT NULL,
  StockTypeID int NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- WS_Sales._addOrderDetails sends warehouse 1 and bin 1 (the general warehouse and its bin) for a sales-order line that names none.
INSERT INTO ICWarehouses (WarehouseID, Warehouse, Description) VALUES (1, 'Main', 'General warehouse')
INSERT INTO ICBins (BinID, Bin, Description, WarehouseID) VALUES (1, 'Main', 'General bin', 1)
GO
CREATE TABLE ICInventory (
  InventoryID int IDENTITY(1,1) PRIMARY KEY,
  ItemID int NOT NULL,
  WarehouseID int NOT NULL,
  BinID int NOT NULL,
  SerialNumber nvarchar(30) NOT NULL DEFAULT '',
  Quantity decimal(18,4) NOT NULL DEFAULT 0
)
GO
-- An item's default bin in a warehouse (WS_FindTechBranchWarehouseBin: the source of a warehouse-to-technician transfer).
CREATE TABLE ICItemWarehouses (
  ItemID int NOT NULL,
  WarehouseID int NOT NULL,
  DefaultBinID int NOT NULL,
  PRIMARY KEY (ItemID, WarehouseID)
)
GO
CREATE TABLE ICItemVendors (
  ItemID int NOT NULL,
  VendorID int NOT NULL,
  MfgNumber nvarchar(64) NOT NULL DEFAULT '',
  PurchaseUM nvarchar(32) NOT NULL DEFAULT '',
  Cost money NOT NULL DEFAULT 0,
  ConvFactor decimal(18,4) NOT NULL DEFAULT 1,
  MinOrder decimal(18,4) NOT NULL DEFAULT 0,
  LeadTime int NOT NULL DEFAULT 0,
  Preferred bit NOT NULL DEFAULT 0,
  PRIMARY KEY (ItemID, VendorID)
)
GO
-- Out-cost groups (ICItems.OutCostGroupID) and their rates by date, for every sales rep (SalesRepID NULL) or one rep.
-- Rate is a fraction: an item's out cost is (1 + Rate) * its base out cost or average cost.
CREATE TABLE ICOutCostGroups (
  OutCostGroupID int NOT NULL PRIMARY KEY,
  OutCostGroup nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICOutCostRates (
  OutCostRateID int IDENTITY(1,1) PRIMARY KEY,
  OutCostGroupID int NOT NULL,
  SalesRepID int NULL,
  EffectiveDate datetime NOT NULL,
  Rate float NOT NULL DEFAULT 0
)
GO
CREATE TABLE ICItemVendorMfgNumbers (
  ItemVendorMfgNumberID int IDENTITY(1,1) PRIMARY KEY,
  ItemID int NOT NULL,
  VendorID int NULL,
  MfgNumber nvarchar(64) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICItemCustomProperties (
  ItemCustomPropertyID int IDENTITY(1,1) PRIMARY KEY,
  ItemID int NOT NULL,
  ShAttributeID int NOT NULL,
  TextVal nvarchar(255) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL
)
GO
CREATE TABLE ICItemNotes (
  NoteID int IDENTITY(1,1) PRIMARY KEY,
  Note nvarchar(max) NULL,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICItemNoteDetails (
  NoteDetailID int IDENTITY(1,1) PRIMARY KEY,
  NoteID int NOT NULL,
  Note nvarchar(max) NULL,
  TypeID int NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICDeliveryMethods (
  DeliveryMethodID int NOT NULL PRIMARY KEY,
  DeliveryMethod nvarchar(32) NOT NULL
)
GO
CREATE TABLE ICJobs (
  JobID int NOT NULL PRIMARY KEY,
  JobNumber nvarchar(32) NOT NULL
)
GO
CREATE TABLE ICTransferOrders (
  TOID int NOT NULL PRIMARY KEY,
  TONumber nvarchar(32) NOT NULL
)
GO
-- Stock moved between warehouse/bins (WS_ICTransfer), one row a move.
CREATE TABLE ICTransfers (
  TransferID int IDENTITY(1,1) PRIMARY KEY,
  ItemID int NOT NULL,
  SerialNumber nvarchar(30) NOT NULL DEFAULT '',
  Quantity decimal(18,4) NOT NULL,
  SrcWarehouseID int NOT NULL,
  SrcBinID int NOT NULL,
  DestWarehouseID int NOT NULL,
  DestBinID int NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ICAdjustmentCodes (
  AdjustmentCodeID int NOT NULL PRIMARY KEY,
  AdjustmentCode nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE ICPhysicalInventoryListStatuses (
  StatusID int NOT NULL PRIMARY KEY,
  Status nvarchar(32) NOT NULL DEFAULT ''
)
GO
-- getPhysicalInventorySummary filters the lists on Status = 'Open'.
INSERT INTO ICPhysicalInventoryListStatuses (StatusID, Status) VALUES (1, 'Open')
GO
CREATE TABLE ICPhysicalInventoryLists (
  PhysicalInventoryListID int NOT NULL PRIMARY KEY,
  PhysicalInventoryNo nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  BranchID int NOT NULL,
  StatusID int NOT NULL DEFAULT 1,
  AdjustmentCodeID int NOT NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- The lines of a physical inventory list (IC_GetPhysicalInventory) and what was counted (WS_ICPhysicalInventoryListDetail_Save).
CREATE TABLE ICPhysicalInventoryListDetails (
  PhysicalInventoryListDetailID int IDENTITY(1,1) PRIMARY KEY,
  PhysicalInventoryListID int NOT NULL,
  ItemID int NOT NULL,
  WarehouseID int NOT NULL,
  BinID int NOT NULL,
  SerialNumber nvarchar(30) NOT NULL DEFAULT '',
  QuantityCounted float NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO

-- Meters: types, sources, the meters on equipment and their readings.
CREATE TABLE MTMeterTypeCategories (
  MeterTypeCategoryID int NOT NULL PRIMARY KEY,
  MeterTypeCategory nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE MTMeterTypes (
  MeterTypeID int NOT NULL PRIMARY KEY,
  MeterType nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  MeterTypeCategoryID int NULL,
  IsSystemType bit NOT NULL DEFAULT 0,
  [Precision] int NOT NULL DEFAULT 0,
  UpdateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE MTMeterSources (
  MeterSourceID int NOT NULL PRIMARY KEY,
  MeterSource nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  IsSystemSource bit NOT NULL DEFAULT 0,
  IsSelectable bit NOT NULL DEFAULT 1,
  UpdateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE MTMeters (
  MeterID int NOT NULL PRIMARY KEY,
  EquipmentID int NOT NULL,
  Description nvarchar(64) NOT NULL DEFAULT '',
  MeterTypeID int NOT NULL,
  MeterDigits int NOT NULL DEFAULT 0,
  Active bit NOT NULL DEFAULT 1,
  AvgMonthlyVolume3Mo float NOT NULL DEFAULT 0,
  MfgSuggestedMonthlyVolume float NOT NULL DEFAULT 0,
  TargetMonthlyVolume float NOT NULL DEFAULT 0,
  IncludeInMeterRequests bit NOT NULL DEFAULT 0,
  RequireReading bit NOT NULL DEFAULT 0,
  MeterFormula nvarchar(255) NULL,
  MostRecentMeterReadingID int NULL,
  InterfaceName nvarchar(64) NOT NULL DEFAULT ''
)
GO
CREATE TABLE MTMeterReadingGroups (
  MeterReadingGroupID int IDENTITY(1,1) PRIMARY KEY,
  ReadingDate datetime NOT NULL DEFAULT GETDATE(),
  EquipmentID int NULL,
  MeterSourceID int NULL,
  Remarks nvarchar(255) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL
)
GO
CREATE TABLE MTMeterReadings (
  MeterReadingID int IDENTITY(1,1) PRIMARY KEY,
  MeterReadingGroupID int NULL,
  MeterID int NOT NULL,
  Display float NOT NULL DEFAULT 0,
  Credits float NOT NULL DEFAULT 0,
  IsEstimate bit NOT NULL DEFAULT 0,
  Remarks nvarchar(255) NOT NULL DEFAULT ''
)
GO

-- Purchasing: purchase orders, their lines, bins, messages and receipts.
CREATE TABLE POStatuses (
  StatusID int NOT NULL PRIMARY KEY,
  Status nvarchar(32) NOT NULL DEFAULT ''
)
GO
-- 1 is an open PO: getPurchaseOrdersByVendor/AwaitingShipment select StatusID = 1 (inner join), receipts test StatusID == 1.
INSERT INTO POStatuses (StatusID, Status) VALUES (1, 'Open')
-- 2: every line received (CoPOReceipt.Save closes the PO); its receipts can still be vouchered.
INSERT INTO POStatuses (StatusID, Status) VALUES (2, 'Closed')
GO
CREATE TABLE POOrders (
  POID int IDENTITY(1,1) PRIMARY KEY,
  PONumber nvarchar(32) NOT NULL,
  POMajor nvarchar(32) NOT NULL DEFAULT '',
  POMinor int NOT NULL DEFAULT 0,
  VendorID int NOT NULL,
  WarehouseID int NULL,
  CustomerID int NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Date datetime NOT NULL DEFAULT GETDATE(),
  ReqDate datetime NULL,
  ShipToTypeID int NOT NULL DEFAULT 1,
  ShipToID int NULL,
  ShipToName nvarchar(100) NOT NULL DEFAULT '',
  ShipToAttn nvarchar(64) NOT NULL DEFAULT '',
  ShipToAddress nvarchar(255) NOT NULL DEFAULT '',
  ShipToCity nvarchar(50) NOT NULL DEFAULT '',
  ShipToState nvarchar(32) NOT NULL DEFAULT '',
  ShipToZip nvarchar(20) NOT NULL DEFAULT '',
  ShipToCountry nvarchar(50) NOT NULL DEFAULT '',
  HBPONumber nvarchar(32) NULL,
  PurchaserUserID nvarchar(8) NULL,
  Remarks nvarchar(1024) NOT NULL DEFAULT '',
  Locked bit NOT NULL DEFAULT 0,
  ShipMethodID int NULL,
  StatusID int NOT NULL DEFAULT 1,
  SendStatusID int NOT NULL DEFAULT 0,
  Sent int NOT NULL DEFAULT 0,
  ConfirmationNumber nvarchar(64) NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE POOrderDetails (
  POID int NOT NULL,
  DetailID int NOT NULL,
  ItemID int NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Price money NOT NULL DEFAULT 0,
  DisplayPrice money NOT NULL DEFAULT 0,
  Quantity float NOT NULL DEFAULT 0,
  Canceled float NOT NULL DEFAULT 0,
  Received float NOT NULL DEFAULT 0,
  Shipped float NOT NULL DEFAULT 0,
  Notes nvarchar(max) NOT NULL DEFAULT '',
  UpdateVendorCost bit NOT NULL DEFAULT 0,
  PRIMARY KEY (POID, DetailID)
)
GO
CREATE TABLE POOrderDetailBins (
  PODetailBinID int IDENTITY(1,1) PRIMARY KEY,
  POID int NOT NULL,
  DetailID int NOT NULL,
  SOID int NULL,
  WarehouseID int NULL,
  BinID int NULL,
  SODetailBinID int NULL
)
GO
CREATE TABLE POOrderMessages (
  POMessageID int IDENTITY(1,1) PRIMARY KEY,
  POID int NOT NULL,
  Message nvarchar(max) NOT NULL DEFAULT ''
)
GO
CREATE TABLE POOrderCustomProperties (
  POCustomPropertyID int IDENTITY(1,1) PRIMARY KEY,
  POID int NOT NULL,
  ShAttributeID int NOT NULL,
  TextVal nvarchar(255) NOT NULL DEFAULT '',
  IDVal int NULL
)
GO
-- Receipts of PO lines into stock (CoPOReceipt); a receipt line's Vouchered is how much of it A/P vouchers have taken.
CREATE TABLE POReceipts (
  ReceiptID int IDENTITY(1,1) PRIMARY KEY,
  ReceiptNumber nvarchar(32) NOT NULL,
  POID int NULL,
  VendorID int NULL,
  TransDate datetime NOT NULL DEFAULT GETDATE(),
  DatePeriod int NOT NULL DEFAULT 0,
  Period int NOT NULL DEFAULT 0,
  BaseTypeID int NOT NULL DEFAULT 1,
  TransactionTypeID int NULL,
  CreatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- Quantity in the PO's (purchase) unit, ConvFactor stocking units per purchase unit; Price per purchase unit.
CREATE TABLE POReceiptDetails (
  ReceiptDetailID int IDENTITY(1,1) PRIMARY KEY,
  ReceiptID int NULL,
  POID int NOT NULL,
  PODetailID int NOT NULL,
  ItemID int NULL,
  SerialNumber nvarchar(30) NOT NULL DEFAULT '',
  Quantity float NOT NULL DEFAULT 0,
  ConvFactor float NOT NULL DEFAULT 1,
  Price money NOT NULL DEFAULT 0,
  DisplayPrice money NOT NULL DEFAULT 0,
  Discount float NOT NULL DEFAULT 0,
  Freight money NOT NULL DEFAULT 0,
  BranchID int NULL,
  DivisionID int NULL,
  BalanceSheetGroupID int NULL,
  Vouchered float NOT NULL DEFAULT 0
)
GO

-- Service: call statuses and code tables.
CREATE TABLE SCCallStatusTypes (
  TypeID int NOT NULL PRIMARY KEY,
  Type nvarchar(3) NOT NULL,
  Description nvarchar(64) NOT NULL DEFAULT '',
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- Call status codes SCIntegration writes and tests (call lists inner-join SCCalls.Status to Type); TypeID 8 = invoiced is tested.
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (1, 'P', 'Pending')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (2, 'S', 'Scheduled')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (3, 'D', 'Dispatched')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (4, 'H', 'On Hold')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (5, 'CMP', 'Completed')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (6, 'C', 'Closed')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (7, 'OKB', 'Closed, follow-up call')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (8, 'I', 'Invoiced')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (9, 'X', 'Canceled')
GO
CREATE TABLE SCCallTypes (
  CallTypeID int NOT NULL PRIMARY KEY,
  CallType nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  Category nvarchar(32) NOT NULL DEFAULT '',
  PriorityID int NULL,
  Escalate bit NOT NULL DEFAULT 0,
  EstDuration int NOT NULL DEFAULT 0,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCProblemCodes (
  ProblemCodeID int NOT NULL PRIMARY KEY,
  ProblemCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCRepairCodes (
  RepairCodeID int NOT NULL PRIMARY KEY,
  RepairCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCCancelCodes (
  CancelCodeID int NOT NULL PRIMARY KEY,
  CancelCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCIncompleteCodes (
  IncompleteCodeID int NOT NULL PRIMARY KEY,
  IncompleteCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  OnHoldCodeID int NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCPriorities (
  PriorityID int NOT NULL PRIMARY KEY,
  Priority nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Rank int NOT NULL DEFAULT 0,
  Active bit NOT NULL DEFAULT 1,
  Locks int NOT NULL DEFAULT 0,
  Color int NOT NULL DEFAULT 0,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCTerritories (
  TerritoryID int NOT NULL PRIMARY KEY,
  Territory nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  Locks int NOT NULL DEFAULT 0,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCBillCodes (
  BillCodeID int NOT NULL PRIMARY KEY,
  BillCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  LaborRate money NOT NULL DEFAULT 0,
  OvertimeRate money NOT NULL DEFAULT 0,
  MinHours float NOT NULL DEFAULT 0,
  TravelBase money NOT NULL DEFAULT 0,
  TravelRate money NOT NULL DEFAULT 0,
  MileageRate money NOT NULL DEFAULT 0,
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCSLACodes (
  SLACodeID int NOT NULL PRIMARY KEY,
  ResponseTime int NOT NULL DEFAULT 0
)
GO

-- Service: technicians and their availability and GPS trail.
CREATE TABLE SCTechnicians (
  TechnicianID int NOT NULL PRIMARY KEY,
  BackupTechnicianID int NULL,
  WarehouseID int NULL,
  BinID int NULL,
  TerritoryID int NULL,
  DeliveryMethodID int NULL,
  Active bit NOT NULL DEFAULT 1,
  Latitude float NULL,
  Longitude float NULL,
  GPSUpdateTime datetime NULL,
  GPSSystemInfo nvarchar(255) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCTechnicianGPSDataHistory (
  GPSDataHistoryID int IDENTITY(1,1) PRIMARY KEY,
  TechnicianID int NOT NULL,
  Latitude float NOT NULL DEFAULT 0,
  Longitude float NOT NULL DEFAULT 0,
  GPSUpdateTime datetime NOT NULL DEFAULT GETDATE(),
  GPSSystemInfo nvarchar(255) NULL
)
GO
CREATE TABLE SHAgentUnavailableHistory (
  AgentUnavailableHistoryID int IDENTITY(1,1) PRIMARY KEY,
  AgentID int NOT NULL,
  BackupTechnicianID int NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  UnavailableFrom datetime NOT NULL DEFAULT GETDATE(),
  UnavailableTo datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO

-- Service: calls, their notes, dispatches, work orders and reports.
CREATE TABLE SCWorkOrders (
  WorkOrderID int IDENTITY(1,1) PRIMARY KEY,
  WorkOrderNumber nvarchar(32) NOT NULL,
  Remarks nvarchar(255) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SCCalls (
  CallID int IDENTITY(1,1) PRIMARY KEY,
  CallNumber nvarchar(32) NOT NULL,
  Status nvarchar(3) NOT NULL DEFAULT 'P',
  WorkOrderID int NULL,
  TechnicianID int NULL,
  EquipmentID int NULL,
  CustomerID int NULL,
  BillToID int NULL,
  ContractID int NULL,
  JobID int NULL,
  BillCodeID int NULL,
  CallTypeID int NULL,
  PriorityID int NULL,
  CancelCodeID int NULL,
  OnHoldCodeID int NULL,
  RescheduledCallID int NULL,
  MasterCallID int NULL,
  Caller nvarchar(64) NOT NULL DEFAULT '',
  CallerContactID int NULL,
  Description nvarchar(max) NOT NULL DEFAULT '',
  PONumber nvarchar(32) NOT NULL DEFAULT '',
  CancelDescription nvarchar(255) NULL,
  UnknownDescription nvarchar(255) NULL,
  UnknownSerialNumber nvarchar(30) NULL,
  NoteID int NULL,
  Notes nvarchar(max) NULL,
  NoteCount int NOT NULL DEFAULT 0,
  Date datetime NOT NULL DEFAULT GETDATE(),
  ReqDate datetime NULL,
  EstStartDate datetime NULL,
  EstDuration nvarchar(32) NULL,
  CloseDate datetime NULL,
  Dispatched int NOT NULL DEFAULT 0,
  Callback bit NOT NULL DEFAULT 0,
  AddressStreet nvarchar(255) NOT NULL DEFAULT '',
  AddressCity nvarchar(50) NOT NULL DEFAULT '',
  AddressState nvarchar(32) NOT NULL DEFAULT '',
  AddressZip nvarchar(20) NOT NULL DEFAULT '',
  AddressCountry nvarchar(50) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCCallNotes (
  NoteID int IDENTITY(1,1) PRIMARY KEY,
  Note nvarchar(max) NULL,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCCallNoteDetails (
  NoteDetailID int IDENTITY(1,1) PRIMARY KEY,
  NoteID int NOT NULL,
  Note nvarchar(max) NULL,
  TypeID int NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCDispatches (
  DispatchID int IDENTITY(1,1) PRIMARY KEY,
  CallID int NOT NULL,
  TechnicianID int NOT NULL,
  DispatchDate datetime NULL,
  CreatorID nvarchar(8) NULL
)
GO
CREATE TABLE SCReports (
  ReportID int IDENTITY(1,1) PRIMARY KEY,
  CallID int NOT NULL,
  IncompleteCodeID int NULL,
  IncompleteDescription nvarchar(255) NULL,
  DelayCodeID int NULL,
  MiscAmount money NOT NULL DEFAULT 0,
  MiscDescription nvarchar(255) NOT NULL DEFAULT '',
  PreventativeMaintenance bit NOT NULL DEFAULT 0,
  CloseDate datetime NULL,
  LaborHours float NOT NULL DEFAULT 0,
  OvertimeHours float NOT NULL DEFAULT 0,
  TravelHours float NOT NULL DEFAULT 0,
  Miles float NOT NULL DEFAULT 0,
  PartsQuantity float NOT NULL DEFAULT 0,
  UpdatorID nvarchar(8) NULL
)
GO
CREATE TABLE SCReportProblemCodes (
  ReportID int NOT NULL,
  ProblemCodeID int NOT NULL,
  PRIMARY KEY (ReportID, ProblemCodeID)
)
GO
CREATE TABLE SCReportRepairCodes (
  ReportID int NOT NULL,
  RepairCodeID int NOT NULL,
  PRIMARY KEY (ReportID, RepairCodeID)
)
GO
CREATE TABLE SCQReportProblemCodes (
  CallID int NOT NULL,
  ProblemCodeID int NOT NULL,
  CreatorID nvarchar(8) NULL,
  PRIMARY KEY (CallID, ProblemCodeID)
)
GO
CREATE TABLE SCQReportRepairCodes (
  CallID int NOT NULL,
  RepairCodeID int NOT NULL,
  CreatorID nvarchar(8) NULL,
  PRIMARY KEY (CallID, RepairCodeID)
)
GO
-- Meter readings entered on a call (WSRT_CallMeterInsert), read back by WS_SCLoadCallMeters.
CREATE TABLE SCQReportMeters (
  CallID int NOT NULL,
  MeterID int NOT NULL,
  Display float NOT NULL DEFAULT 0,
  Credits float NOT NULL DEFAULT 0,
  Remarks nvarchar(255) NOT NULL DEFAULT '',
  ReadingDate datetime NOT NULL DEFAULT GETDATE(),
  PRIMARY KEY (CallID, MeterID)
)
GO
-- A call's labor lines (WS_SCSaveCallLabor); LaborType 1 is entered on the call, 2 is invoiced labor.
CREATE TABLE SCCallLabors (
  LaborID int IDENTITY(1,1) PRIMARY KEY,
  CallID int NOT NULL,
  LaborType int NOT NULL DEFAULT 1,
  TechnicianID int NOT NULL,
  Assist bit NOT NULL DEFAULT 0,
  DispatchDate datetime NULL,
  ArrivalDate datetime NULL,
  DepartureDate datetime NULL,
  OdometerStart int NOT NULL DEFAULT 0,
  OdometerEnd int NOT NULL DEFAULT 0,
  LaborHours float NOT NULL DEFAULT 0,
  OvertimeHours float NOT NULL DEFAULT 0,
  TravelHours float NOT NULL DEFAULT 0,
  MilesTravelled float NOT NULL DEFAULT 0,
  LaborOverride float NOT NULL DEFAULT 0,
  InterruptHours float NOT NULL DEFAULT 0,
  LaborRate float NOT NULL DEFAULT 0,
  OvertimeRate float NOT NULL DEFAULT 0,
  BillableMileage float NOT NULL DEFAULT 0,
  Remarks nvarchar(255) NOT NULL DEFAULT '',
  Notes nvarchar(max) NOT NULL DEFAULT '',
  TaxAs int NOT NULL DEFAULT 0,
  ActivityCodeID int NULL
)
GO
CREATE TABLE SCCallLaborInterruptions (
  LaborID int NOT NULL,
  DetailID int NOT NULL,
  InterruptionCode nvarchar(32) NOT NULL DEFAULT '',
  Hours float NOT NULL DEFAULT 0,
  PRIMARY KEY (LaborID, DetailID)
)
GO
-- A call's parts (WS_SCSaveCallMaterial); UsageStatusID 1 used, 2 needed.
CREATE TABLE SCCallMaterials (
  CallID int NOT NULL,
  DetailID int NOT NULL,
  ItemID int NOT NULL,
  SerialNumber nvarchar(30) NULL,
  Quantity float NOT NULL DEFAULT 0,
  UsageStatusID int NOT NULL DEFAULT 1,
  DeliveryMethodID int NULL,
  ReqDate datetime NULL,
  PRIMARY KEY (CallID, DetailID)
)
GO
-- Regular working hours of a service-hour code by weekday (1 Sunday … 7 Saturday), in minutes after midnight;
-- Sh_DiffWorkHours counts time outside them as overtime.
CREATE TABLE SHServiceHours (
  ServiceHourCodeID int NOT NULL,
  WeekDay int NOT NULL,
  StartMinute int NOT NULL,
  EndMinute int NOT NULL,
  PRIMARY KEY (ServiceHourCodeID, WeekDay)
)
GO
-- SCIntegration.CalculateHours always asks for service-hour code 1: 8:00 to 17:00, Monday to Friday.
INSERT INTO SHServiceHours (ServiceHourCodeID, WeekDay, StartMinute, EndMinute) VALUES (1, 2, 480, 1020)
INSERT INTO SHServiceHours (ServiceHourCodeID, WeekDay, StartMinute, EndMinute) VALUES (1, 3, 480, 1020)
INSERT INTO SHServiceHours (ServiceHourCodeID, WeekDay, StartMinute, EndMinute) VALUES (1, 4, 480, 1020)
INSERT INTO SHServiceHours (ServiceHourCodeID, WeekDay, StartMinute, EndMinute) VALUES (1, 5, 480, 1020)
INSERT INTO SHServiceHours (ServiceHourCodeID, WeekDay, StartMinute, EndMinute) VALUES (1, 6, 480, 1020)
GO

-- Service: equipment and its properties, conditions and spiffs.
CREATE TABLE SCEquipments (
  EquipmentID int IDENTITY(1,1) PRIMARY KEY,
  EquipmentNumber nvarchar(32) NOT NULL,
  ItemID int NULL,
  ModelID int NULL,
  SerialNumber nvarchar(30) NOT NULL DEFAULT '',
  CustomerID int NULL,
  BillToID int NULL,
  LocationID int NULL,
  BillCodeID int NULL,
  SLACodeID int NULL,
  Address nvarchar(64) NOT NULL DEFAULT '',
  City nvarchar(32) NOT NULL DEFAULT '',
  State nvarchar(16) NOT NULL DEFAULT '',
  Zip nvarchar(16) NOT NULL DEFAULT '',
  Country nvarchar(16) NOT NULL DEFAULT '',
  Location nvarchar(64) NOT NULL DEFAULT '',
  OfficeOpen datetime NULL,
  OfficeClose datetime NULL,
  InstallDate datetime NULL,
  Contact nvarchar(50) NOT NULL DEFAULT '',
  ContactPhone nvarchar(50) NOT NULL DEFAULT '',
  ContactFax nvarchar(50) NOT NULL DEFAULT '',
  DecisionMaker nvarchar(50) NOT NULL DEFAULT '',
  DecisionMakerPhone nvarchar(50) NOT NULL DEFAULT '',
  DecisionMakerFax nvarchar(50) NOT NULL DEFAULT '',
  TerritoryID int NULL,
  TechnicianID int NULL,
  WarrantyDate datetime NULL,
  WarrantyMeter int NOT NULL DEFAULT 0,
  PMMeterDue int NOT NULL DEFAULT 0,
  PMDateDue datetime NULL,
  PMUseMeter bit NOT NULL DEFAULT 0,
  PMUseDate bit NOT NULL DEFAULT 0,
  Remarks nvarchar(64) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  StatusID int NULL,
  ConditionID int NULL,
  ParentID int NULL,
  Hosting bit NOT NULL DEFAULT 0,
  Attached bit NOT NULL DEFAULT 0,
  IsMetered bit NOT NULL DEFAULT 0,
  RequireMeteronServiceCalls bit NOT NULL DEFAULT 0,
  PriorityID int NULL,
  PriorityWeight float NOT NULL DEFAULT 0,
  EquipmentContactID int NULL,
  DecisionContactID int NULL,
  ShipToContactID int NULL,
  EinfoEnabled bit NOT NULL DEFAULT 0,
  AllowAutoMeterRequests bit NOT NULL DEFAULT 0,
  MACAddress nvarchar(32) NOT NULL DEFAULT '',
  IPAddress nvarchar(32) NOT NULL DEFAULT '',
  Locks bit NOT NULL DEFAULT 0,
  BranchID int NULL,
  LeaseID int NULL,
  UseContractOverageCycle bit NOT NULL DEFAULT 0,
  NextMeterReading datetime NULL,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCEquipmentConditions (
  SCEquipmentConditionID int NOT NULL PRIMARY KEY,
  ConditionName nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SCEquipmentCustomProperties (
  EquipmentCustomPropertyID int IDENTITY(1,1) PRIMARY KEY,
  EquipmentID int NOT NULL,
  ShAttributeID int NOT NULL,
  TextVal nvarchar(255) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL
)
GO
CREATE TABLE SCSpiffs (
  SpiffID int NOT NULL PRIMARY KEY,
  LanguageID int NULL,
  scpMeterIPBlack int NULL,
  scpMeterIPMono int NULL,
  scpMeterIPColor int NULL,
  scpMeterIPFullColor int NULL,
  scpMeterIPScan int NULL,
  scpMeterIPColorScan int NULL,
  scpMeterPrintBlack int NULL,
  scpMeterPrintColor int NULL
)
GO
CREATE TABLE SCSpiffAssignments (
  SpiffAssignmentID int IDENTITY(1,1) PRIMARY KEY,
  DetailID int NOT NULL,
  SpiffID int NOT NULL,
  BeginDate datetime NOT NULL DEFAULT GETDATE(),
  EndDate datetime NULL
)
GO

-- Service: contracts, their lines, codes and leases.
CREATE TABLE SCContractCodes (
  ContractCodeID int NOT NULL PRIMARY KEY,
  ContractCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1
)
GO
CREATE TABLE SCContractStatuses (
  ContractStatusID int NOT NULL PRIMARY KEY,
  ContractStatus nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SCBillingCycles (
  BillingCycleID int NOT NULL PRIMARY KEY,
  BillingCycle nvarchar(32) NOT NULL DEFAULT '',
  Description nvarchar(255) NOT NULL DEFAULT '',
  Days int NOT NULL DEFAULT 0,
  Months int NOT NULL DEFAULT 0,
  Years int NOT NULL DEFAULT 0
)
GO
CREATE TABLE SCContractBillGroups (
  GroupID int NOT NULL PRIMARY KEY,
  BillGroup nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SCContracts (
  ContractID int NOT NULL PRIMARY KEY,
  ContractNumber nvarchar(32) NOT NULL,
  CustomerID int NOT NULL,
  Active bit NOT NULL DEFAULT 1,
  Terminated bit NOT NULL DEFAULT 0,
  Contact nvarchar(64) NOT NULL DEFAULT '',
  Phone nvarchar(32) NOT NULL DEFAULT '',
  Fax nvarchar(32) NOT NULL DEFAULT '',
  StartDate datetime NULL,
  ExpDate datetime NULL,
  BaseNextBillingDate datetime NULL,
  BaseLastBillingDate datetime NULL,
  OverageNextBillingDate datetime NULL,
  OverageLastBillingDate datetime NULL,
  ExpCopies int NOT NULL DEFAULT 0,
  ContractCodeID int NULL,
  ContractStatusID int NULL,
  Remarks nvarchar(max) NOT NULL DEFAULT '',
  BaseRate money NOT NULL DEFAULT 0,
  BaseRatePeriod int NOT NULL DEFAULT 0,
  UnearnedBalance money NOT NULL DEFAULT 0,
  LeaseSchedule nvarchar(64) NOT NULL DEFAULT '',
  BaseBillingCycleID int NULL,
  OverageBillingCycleID int NULL,
  TermID int NULL,
  BillCodeID int NULL,
  BaseArrears bit NOT NULL DEFAULT 0,
  ChargeDueDay datetime NULL,
  BillGroupID int NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCContractDetails (
  ContractDetailID int NOT NULL PRIMARY KEY,
  ContractID int NOT NULL,
  EquipmentID int NULL,
  LocationID int NULL,
  BillCodeID int NULL,
  EndDate datetime NULL,
  SKU nvarchar(64) NOT NULL DEFAULT '',
  SKUDescription nvarchar(255) NOT NULL DEFAULT '',
  BaseRate money NOT NULL DEFAULT 0,
  TerminationCodeID int NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCContractTerminationCodes (
  TerminationCodeID int NOT NULL PRIMARY KEY,
  TerminationCode nvarchar(32) NOT NULL
)
GO
-- A contract's meter groups (billed together), their meters, overage tiers and rate-escalation schedules.
CREATE TABLE SCContractMeterGroups (
  ContractMeterGroupID int NOT NULL PRIMARY KEY,
  ContractID int NOT NULL,
  ContractMeterGroup nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  BillingMeterToleranceBefore int NOT NULL DEFAULT 0,
  BillingMeterToleranceAfter int NOT NULL DEFAULT 0,
  CoveredCopies float NOT NULL DEFAULT 0
)
GO
CREATE TABLE SCContractMeters (
  ContractMeterID int IDENTITY(1,1) PRIMARY KEY,
  ContractMeterGroupID int NOT NULL,
  MeterID int NOT NULL
)
GO
CREATE TABLE SCContractMeterGroupOverages (
  OverageID int IDENTITY(1,1) PRIMARY KEY,
  ContractMeterGroupID int NOT NULL,
  RangeEnding int NOT NULL DEFAULT 0,
  Rate float NOT NULL DEFAULT 0
)
GO
-- ScheduleType: 1 contract master, 2 meter-group master, 3 contract detail, 4 meter group; DetailID is the
-- contract detail (3) or meter group (4) the schedule belongs to.
CREATE TABLE SCContractScheduleRates (
  ScheduleRateID int IDENTITY(1,1) PRIMARY KEY,
  ContractID int NOT NULL,
  ScheduleType int NOT NULL,
  DetailID int NULL,
  BeginDate datetime NOT NULL,
  Method int NOT NULL DEFAULT 1,
  RoundNoDigits int NOT NULL DEFAULT 2,
  RateIncreaseValue float NOT NULL DEFAULT 0,
  BillingCycleNumber int NOT NULL DEFAULT 0
)
GO
CREATE TABLE SCContractCustomProperties (
  ContractCustomPropertyID int IDENTITY(1,1) PRIMARY KEY,
  ContractID int NOT NULL,
  ShAttributeID int NOT NULL,
  TextVal nvarchar(255) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SCLeaseCodes (
  LeaseCodeID int NOT NULL PRIMARY KEY,
  LeaseCode nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SCContractLeases (
  ContractLeaseID int NOT NULL PRIMARY KEY,
  LeaseNumber nvarchar(32) NOT NULL,
  Active bit NOT NULL DEFAULT 1,
  CustomerID int NOT NULL,
  LeaseCompanyID int NULL,
  LeaseCodeID int NULL,
  StartDate datetime NULL,
  Term int NOT NULL DEFAULT 0,
  TerminationDate datetime NULL,
  PaymentAmount money NOT NULL DEFAULT 0,
  FinancedAmount money NOT NULL DEFAULT 0,
  DepositAmount money NOT NULL DEFAULT 0,
  InterestRate float NOT NULL DEFAULT 0,
  Notes nvarchar(max) NOT NULL DEFAULT '',
  [timestamp] datetime NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SCContractLeaseDetails (
  ContractLeaseDetailID int NOT NULL PRIMARY KEY,
  ContractLeaseID int NOT NULL,
  EquipmentID int NOT NULL,
  FinancedAmount money NOT NULL DEFAULT 0,
  PaymentAmount money NOT NULL DEFAULT 0,
  LeaseEquipmentNumber nvarchar(32) NOT NULL DEFAULT ''
)
GO

-- Shared: agents (technicians and sales reps) and code tables used across modules.
CREATE TABLE SHAgents (
  AgentID int NOT NULL PRIMARY KEY,
  AgentNumber nvarchar(32) NOT NULL,
  FirstName nvarchar(50) NOT NULL DEFAULT '',
  LastName nvarchar(50) NOT NULL DEFAULT '',
  MiddleName nvarchar(50) NOT NULL DEFAULT '',
  PrefFullName nvarchar(100) NULL,
  Email nvarchar(255) NOT NULL DEFAULT '',
  Address nvarchar(255) NOT NULL DEFAULT '',
  City nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  Zip nvarchar(20) NOT NULL DEFAULT '',
  UserID nvarchar(8) NULL,
  BranchID int NULL,
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SHOnHoldCodes (
  OnHoldCodeID int NOT NULL PRIMARY KEY,
  OnHoldCode nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- SCIntegration.FindBadParts puts calls with bad parts on hold under code 'BadSync' (WS_SCUpdateCallHeader gets @BadSyncData).
INSERT INTO SHOnHoldCodes (OnHoldCodeID, OnHoldCode, Description) VALUES (1, 'BadSync', 'Bad parts in a technician sync')
GO
CREATE TABLE SHShipMethods (
  ShipMethodID int NOT NULL PRIMARY KEY,
  ShipMethod nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SHTerms (
  TermID int NOT NULL PRIMARY KEY,
  Term nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  DiscountPeriod smallint NOT NULL DEFAULT 0,
  DiscountRate float NOT NULL DEFAULT 0,
  DuePeriod smallint NOT NULL DEFAULT 0,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ShAttributes (
  ShAttributeID int NOT NULL PRIMARY KEY,
  AttributeName nvarchar(64) NOT NULL,
  IsActive bit NOT NULL DEFAULT 1,
  LookUpCtrlType nvarchar(64) NOT NULL DEFAULT ''
)
GO
-- The FMAudit calls (ECIFMAUpdateDevice, ECIFMAUpdateAccountAuditDate) store the audit date under this attribute name.
INSERT INTO ShAttributes (ShAttributeID, AttributeName) VALUES (901, 'Last FMAudit')
GO
CREATE TABLE ShTrackingGroups (
  ShTrackingGroupID int NOT NULL PRIMARY KEY,
  GroupName nvarchar(64) NOT NULL DEFAULT ''
)
GO
-- Group ids the code passes: 1 = item/equipment tracking configs (getEquipmentConfigTrackingList, item links), 12 = sales orders (SH_InsertCustomProperty).
INSERT INTO ShTrackingGroups (ShTrackingGroupID, GroupName) VALUES (1, 'Items and Equipment')
INSERT INTO ShTrackingGroups (ShTrackingGroupID, GroupName) VALUES (12, 'Sales Orders')
GO
CREATE TABLE ShTrackingConfigs (
  ShTrackingConfigID int NOT NULL PRIMARY KEY,
  TrackingConfigName nvarchar(64) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  IsActive bit NOT NULL DEFAULT 1,
  ShTrackingGroupID int NOT NULL
)
GO
CREATE TABLE ShTrackingConfigLinks (
  ShTrackingConfigLinkID int IDENTITY(1,1) PRIMARY KEY,
  ShTrackingConfigID int NOT NULL,
  LinkID int NOT NULL,
  ShTrackingGroupID int NOT NULL
)
GO
CREATE TABLE ShTrackingConfigEntryTypes (
  ShTrackingConfigEntryTypeID int NOT NULL PRIMARY KEY,
  ShTrackingConfigID int NOT NULL,
  ShEntryTypeID int NOT NULL
)
GO
CREATE TABLE ShTrackingConfigAttributes (
  ShTrackingConfigEntryTypeID int NOT NULL,
  ShAttributeID int NOT NULL,
  Required bit NOT NULL DEFAULT 0,
  PRIMARY KEY (ShTrackingConfigEntryTypeID, ShAttributeID)
)
GO
CREATE TABLE SHEntryTypes (
  ShEntryTypeID int NOT NULL PRIMARY KEY,
  EntryName nvarchar(64) NOT NULL DEFAULT '',
  TypeID int NOT NULL
)
GO
CREATE TABLE SHCultures (
  CultureID int NOT NULL PRIMARY KEY,
  Culture nvarchar(16) NOT NULL DEFAULT ''
)
GO
-- getFMAEquipmentUpdateList reads culture 3 (English-US) when a spiff names no language.
INSERT INTO SHCultures (CultureID, Culture) VALUES (3, 'en-US')
GO
CREATE TABLE SHDocSendMethods (
  DocSendMethodID int NOT NULL PRIMARY KEY,
  DocSendMethod nvarchar(32) NOT NULL DEFAULT ''
)
GO
CREATE TABLE ShTransactionTypes (
  TransactionTypeID int NOT NULL PRIMARY KEY,
  TransactionType nvarchar(64) NOT NULL DEFAULT ''
)
GO
-- Ids the code gives vouchers (WS_Vouchers: 40 invoice, 41 credit memo; WS_PurchaseOrder: 43 PO voucher); voucher lists inner-join them.
-- 30: PO receipts (WS_PurchaseOrder loads them with CoPOReceipt.LoadFromPO(POID, 1, 30)).
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (30, 'P/O Receipt')
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (40, 'A/P Invoice')
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (41, 'A/P Credit Memo')
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (43, 'P/O Voucher')
-- A/R receipts (CoARReceipt.SetTransactionType): 25 a receipt of money (R), 26 a credit applied to invoices (AI).
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (25, 'A/R Receipt')
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (26, 'A/R Credit Application')
-- A/R invoices by ARInvoices.Type (CoARInvoice.TransactionTypeID): 20 invoice (I), 21 credit memo (CM), 22 debit memo (DM).
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (20, 'A/R Invoice')
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (21, 'A/R Credit Memo')
INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (22, 'A/R Debit Memo')
GO

-- Shared: sales tax codes and authorities.
CREATE TABLE ShTaxCodes (
  TaxCodeID int NOT NULL PRIMARY KEY,
  TaxCode nvarchar(15) NOT NULL,
  Description nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  County nvarchar(32) NOT NULL DEFAULT '',
  City nvarchar(32) NOT NULL DEFAULT '',
  LinkID nvarchar(15) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE ShTaxAuthorities (
  TaxAuthorityID int NOT NULL PRIMARY KEY,
  TaxAuthority nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  State nvarchar(32) NOT NULL DEFAULT '',
  Rate decimal(14,9) NOT NULL DEFAULT 0,
  AuthorityTypeID int NOT NULL DEFAULT 4
)
GO
CREATE TABLE ShTaxCodeDetails (
  TaxCodeID int NOT NULL,
  TaxAuthorityID int NOT NULL,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  PRIMARY KEY (TaxCodeID, TaxAuthorityID)
)
GO
-- The extended sales-tax database (searched when CoRegValues UseExtendeSalesTaxDB = '1'): tax codes by address, keyed by
-- LinkID, with the authorities (ShTaxAuthorities ids) each one levies; SH_GetTaxCodeInfoFromExtDB hands one over to copy into ShTaxCodes.
CREATE TABLE ShExtTaxCodes (
  LinkID nvarchar(15) NOT NULL PRIMARY KEY,
  TaxCode nvarchar(15) NOT NULL,
  Description nvarchar(50) NOT NULL DEFAULT '',
  State nvarchar(32) NOT NULL DEFAULT '',
  County nvarchar(32) NOT NULL DEFAULT '',
  City nvarchar(32) NOT NULL DEFAULT '',
  Zip nvarchar(20) NOT NULL DEFAULT ''
)
GO
CREATE TABLE ShExtTaxCodeDetails (
  LinkID nvarchar(15) NOT NULL,
  TaxAuthorityID int NOT NULL,
  PRIMARY KEY (LinkID, TaxAuthorityID)
)
GO

-- Shared: export modules and the PO Processor vendor/ship-method maps.
CREATE TABLE SHExportModules (
  SHExportModuleID int IDENTITY(1,1) PRIMARY KEY,
  ModuleName nvarchar(64) NOT NULL,
  Name nvarchar(64) NOT NULL DEFAULT '',
  Description nvarchar(255) NOT NULL DEFAULT '',
  TypeID int NOT NULL DEFAULT 0,
  Configurable bit NOT NULL DEFAULT 0,
  ConfigureCall nvarchar(64) NOT NULL DEFAULT '',
  ExportCall nvarchar(64) NOT NULL DEFAULT '',
  FileName nvarchar(255) NOT NULL DEFAULT '',
  BatchCapable bit NOT NULL DEFAULT 0,
  ConfigString nvarchar(max) NULL,
  ExportModes int NOT NULL DEFAULT 0
)
GO
CREATE TABLE SHExportModulePOProcessorVendorMap (
  eautomateVendorID int NOT NULL PRIMARY KEY,
  POProcessorVendor nvarchar(64) NOT NULL DEFAULT '',
  DefaultShipViaCode nvarchar(32) NULL
)
GO
CREATE TABLE SHExportModulePOProcessorShipMethodMap (
  ShipMethodMapID int IDENTITY(1,1) PRIMARY KEY,
  eautomateShipMethodID int NOT NULL,
  POProcessorShipViaCode nvarchar(32) NULL,
  POProcessorCarrier nvarchar(64) NULL,
  POProcessorVendor nvarchar(64) NULL
)
GO

-- Sales: order types and statuses, orders, their lines, bins, messages and properties.
CREATE TABLE SOOrderTypes (
  OrderTypeID int NOT NULL PRIMARY KEY,
  OrderType nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- _addOrderHeader sends @OrderTypeID = 1 when the caller names no order type.
INSERT INTO SOOrderTypes (OrderTypeID, OrderType, Description) VALUES (1, 'Standard', 'Standard sales order')
GO
CREATE TABLE SOStatuses (
  StatusID int NOT NULL PRIMARY KEY,
  Status nvarchar(32) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- A status for new orders (WS_SOAdd/SO_PostOrder need one).
INSERT INTO SOStatuses (StatusID, Status, Description) VALUES (1, 'Open', 'Open')
GO
CREATE TABLE SOOrders (
  SOID int IDENTITY(1,1) PRIMARY KEY,
  SONumber nvarchar(32) NOT NULL,
  CustomerID int NOT NULL,
  BillToID int NULL,
  LocationID int NULL,
  MailToID int NULL,
  SalesRepID int NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Date datetime NOT NULL DEFAULT GETDATE(),
  ReqDate datetime NULL,
  ShipToATTN nvarchar(64) NOT NULL DEFAULT '',
  ShipToName nvarchar(100) NOT NULL DEFAULT '',
  ShipToAddress nvarchar(255) NOT NULL DEFAULT '',
  ShipToCity nvarchar(50) NOT NULL DEFAULT '',
  ShipToState nvarchar(32) NOT NULL DEFAULT '',
  ShipToZip nvarchar(20) NOT NULL DEFAULT '',
  ShipToCountry nvarchar(50) NOT NULL DEFAULT '',
  MailToAttn nvarchar(64) NOT NULL DEFAULT '',
  MailToName nvarchar(100) NOT NULL DEFAULT '',
  MailToAddress nvarchar(255) NOT NULL DEFAULT '',
  MailToCity nvarchar(50) NOT NULL DEFAULT '',
  MailToState nvarchar(32) NOT NULL DEFAULT '',
  MailToZip nvarchar(20) NOT NULL DEFAULT '',
  MailToCountry nvarchar(50) NOT NULL DEFAULT '',
  Remarks nvarchar(max) NOT NULL DEFAULT '',
  PONumber nvarchar(32) NOT NULL DEFAULT '',
  DiscountRate float NOT NULL DEFAULT 0,
  Discount money NOT NULL DEFAULT 0,
  Freight money NOT NULL DEFAULT 0,
  BilledFreight money NOT NULL DEFAULT 0,
  Tax money NOT NULL DEFAULT 0,
  Total money NOT NULL DEFAULT 0,
  TaxCodeID int NULL,
  OrderTypeID int NOT NULL DEFAULT 1,
  StatusID int NOT NULL DEFAULT 1,
  OnHold bit NOT NULL DEFAULT 0,
  OnHoldCodeID int NULL,
  TermID int NULL,
  ShipMethodID int NULL,
  WarehouseID int NULL,
  BranchID int NULL,
  ShTrackingConfigID int NULL,
  ChargeMethodID int NOT NULL DEFAULT 0,
  ChargeAccountInfo nvarchar(64) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SOOrderDetails (
  SOID int NOT NULL,
  DetailID int NOT NULL,
  ItemID int NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Price money NOT NULL DEFAULT 0,
  Quantity float NOT NULL DEFAULT 0,
  BackOrdered float NOT NULL DEFAULT 0,
  Billed float NOT NULL DEFAULT 0,
  Canceled float NOT NULL DEFAULT 0,
  Picketed float NOT NULL DEFAULT 0,
  Shipped float NOT NULL DEFAULT 0,
  CalculatedOutCost money NOT NULL DEFAULT 0,
  ContractID int NULL,
  EquipmentID int NULL,
  ShipToContactID int NULL,
  Notes nvarchar(max) NOT NULL DEFAULT '',
  ParentID int NULL,
  LineNumber nvarchar(32) NOT NULL DEFAULT '',
  Depth int NOT NULL DEFAULT 0,
  SortOrder int NOT NULL DEFAULT 0,
  RollUpPrice bit NOT NULL DEFAULT 0,
  Hidden bit NOT NULL DEFAULT 0,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  PRIMARY KEY (SOID, DetailID)
)
GO
CREATE TABLE SOOrderDetailBins (
  SODetailBinID int IDENTITY(1,1) PRIMARY KEY,
  SOID int NOT NULL,
  DetailID int NOT NULL,
  WarehouseID int NULL,
  BinID int NULL,
  StockingCodeID int NOT NULL DEFAULT 1
)
GO
CREATE TABLE SOOrderMessages (
  MessageID int IDENTITY(1,1) PRIMARY KEY,
  SOID int NOT NULL,
  MessageTypeID int NOT NULL DEFAULT 1,
  Subject nvarchar(255) NOT NULL DEFAULT '',
  Message nvarchar(max) NOT NULL DEFAULT '',
  Recurring bit NOT NULL DEFAULT 0,
  Active bit NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SOOrderCustomProperties (
  SOCustomPropertyID int IDENTITY(1,1) PRIMARY KEY,
  SOID int NOT NULL,
  ShAttributeID int NOT NULL,
  TextVal nvarchar(255) NOT NULL DEFAULT '',
  IDVal int NULL,
  Required bit NOT NULL DEFAULT 0,
  CreatorID nvarchar(8) NULL
)
GO
CREATE TABLE SOOrderChargeTransactions (
  SOID int NOT NULL,
  ChargeAccountTransactionID int NOT NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  PRIMARY KEY (SOID, ChargeAccountTransactionID)
)
GO

-- Sales: quotes, fulfillments and shipments.
CREATE TABLE SOQuotes (
  QuoteID int IDENTITY(1,1) PRIMARY KEY,
  QuoteNumber nvarchar(32) NOT NULL,
  CustomerID int NOT NULL,
  BillToID int NULL,
  MailToID int NULL,
  ShipToID int NULL,
  ShipToATTN nvarchar(64) NOT NULL DEFAULT '',
  EMail nvarchar(255) NOT NULL DEFAULT '',
  TaxCodeID int NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  PONumber nvarchar(32) NOT NULL DEFAULT '',
  Active bit NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE SOQuoteDetails (
  QuoteID int NOT NULL,
  DetailID int NOT NULL,
  ItemID int NOT NULL,
  Price money NOT NULL DEFAULT 0,
  Quantity float NOT NULL DEFAULT 0,
  EquipmentID int NULL,
  ContractID int NULL,
  LineNumber nvarchar(32) NOT NULL DEFAULT '',
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  PRIMARY KEY (QuoteID, DetailID)
)
GO
-- DQM quoting service: configurations saved onto a quote's host line (their item lines in the details),
-- lease rate card lines of a quote's lease options, and customers' credit applications.
CREATE TABLE DQMConfigurations (
  ConfigID int IDENTITY(1,1) PRIMARY KEY,
  QuoteID int NOT NULL,
  HostDetailID int NOT NULL,
  HostItemID int NOT NULL,
  Quantity int NOT NULL DEFAULT 1,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE DQMConfigurationDetails (
  ConfigID int NOT NULL,
  DetailID int NOT NULL,
  ItemID int NOT NULL,
  Quantity float NOT NULL DEFAULT 0,
  Price money NOT NULL DEFAULT 0,
  PRIMARY KEY (ConfigID, DetailID)
)
GO
CREATE TABLE DQMRateCards (
  RateCardID int IDENTITY(1,1) PRIMARY KEY,
  QuoteID int NOT NULL,
  LeaseOptionDetailID int NOT NULL DEFAULT 0,
  Term int NOT NULL DEFAULT 0,
  Rate float NOT NULL DEFAULT 0,
  Amount money NOT NULL DEFAULT 0,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
CREATE TABLE DQMCreditApps (
  CreditAppID int IDENTITY(1,1) PRIMARY KEY,
  CustomerID int NOT NULL,
  QuoteID int NULL,
  Amount money NOT NULL DEFAULT 0,
  Term int NOT NULL DEFAULT 0,
  Status nvarchar(32) NOT NULL DEFAULT '',
  StatusDate datetime NULL,
  CreatorID nvarchar(8) NULL,
  UpdatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- A fulfillment gathers what was shipped of a sales order until it is invoiced (InvoiceID set).
CREATE TABLE SOFulfills (
  FulfillID int IDENTITY(1,1) PRIMARY KEY,
  SOID int NULL,
  InvoiceID int NULL,
  Date datetime NOT NULL DEFAULT GETDATE(),
  CreatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- A fulfillment's lines, one per sales-order line (DetailID = SOOrderDetails.DetailID): quantity shipped, price and unit cost.
CREATE TABLE SOFulfillDetails (
  FulfillDetailID int IDENTITY(1,1) PRIMARY KEY,
  FulfillID int NOT NULL,
  SOID int NOT NULL,
  DetailID int NOT NULL,
  ItemID int NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT '',
  Quantity float NOT NULL DEFAULT 0,
  Price money NOT NULL DEFAULT 0,
  Cost money NOT NULL DEFAULT 0,
  EquipmentID int NULL
)
GO
CREATE TABLE SOShipments (
  ShipmentID int IDENTITY(1,1) PRIMARY KEY,
  FulfillID int NOT NULL,
  SOID int NULL,
  Date datetime NOT NULL DEFAULT GETDATE(),
  DeliveryDate datetime NULL,
  EstDeliveryDate datetime NULL,
  ShipMethodID int NULL,
  Freight money NOT NULL DEFAULT 0,
  FreightCost money NOT NULL DEFAULT 0,
  CreatorID nvarchar(8) NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE(),
  LastUpdate datetime NOT NULL DEFAULT GETDATE()
)
GO
-- What a shipment shipped of each sales-order line (one row per serial number for serialized items).
CREATE TABLE SOShipmentDetails (
  ShipmentDetailID int IDENTITY(1,1) PRIMARY KEY,
  ShipmentID int NOT NULL,
  SOID int NOT NULL,
  SODetailID int NOT NULL,
  FulfillDetailID int NULL,
  ItemID int NOT NULL,
  Quantity float NOT NULL DEFAULT 0,
  SerialNumber nvarchar(30) NOT NULL DEFAULT ''
)
GO
-- The bins a shipment line was taken from.
CREATE TABLE SOShipmentDetailBins (
  ShipmentDetailID int NOT NULL,
  WarehouseID int NOT NULL,
  BinID int NOT NULL,
  Quantity float NOT NULL DEFAULT 0
)
GO
-- A shipment's packages and their tracking numbers.
CREATE TABLE SOShipmentPackages (
  ShipmentPackageID int IDENTITY(1,1) PRIMARY KEY,
  ShipmentID int NOT NULL,
  TrackingNumber nvarchar(64) NOT NULL DEFAULT '',
  DeliveryDate datetime NULL,
  Weight float NOT NULL DEFAULT 0
)
GO
-- An item's price for a customer/equipment/quantity (WS_Item.getPriceForItem, WS_DQM): the item's default (list)
-- price; no table here holds customer or contract prices, so @ContractID stays 0.
CREATE PROCEDURE Web_SOCalculateItemPrice
  @CustomerID int,
  @EquipmentID int,
  @ItemID int,
  @Quantity float,
  @Price float OUTPUT,
  @ContractID int OUTPUT
AS
BEGIN
  SET @Price = 0
  SET @ContractID = 0
  SELECT @Price = DefaultPrice FROM ICItems WHERE ItemID = @ItemID
END
GO
