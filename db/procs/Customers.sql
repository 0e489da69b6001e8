-- Customers and contacts: the procedures WS_Customer (addCustomer, getMeterDueCustomerList) and WS_Contact (addContact) call.

-- Adds a customer and returns its id and number; an empty number is given the new id.
CREATE PROCEDURE WS_ARCustomers_Insert
  @ri_CustomerID int OUTPUT,
  @vs_CustomerNumber nvarchar(32) = '' OUTPUT,
  @vs_CustomerName nvarchar(100),
  @vs_Attn nvarchar(64) = '',
  @vs_Address nvarchar(255) = '',
  @vs_City nvarchar(50) = '',
  @vs_State nvarchar(32) = '',
  @vs_Zip nvarchar(20) = '',
  @vs_Country nvarchar(50) = '',
  @vs_Phone1 nvarchar(32) = '',
  @vs_Phone2 nvarchar(32) = '',
  @vs_Fax nvarchar(32) = '',
  @vs_Email nvarchar(255) = '',
  @vs_Website nvarchar(255) = '',
  @vi_TaxCodeID int = NULL,
  @vi_BillToCustomerID int = NULL,
  @vi_ShipMethodID int = NULL,
  @vb_Prospect bit = 0,
  @vs_Remarks nvarchar(max) = '',
  @vi_SalesRepID int = NULL,
  @vi_TermID int = NULL,
  @vs_CreatorID nvarchar(8) = NULL,
  @vs_EIN nvarchar(32) = '',
  @vi_BranchID int = 1,
  @vi_ParentCustomerID int = NULL,
  @vi_PriceLevelID int = NULL,
  @vi_OnHoldCodeID int = NULL,
  @vm_CreditLimit float = 0,
  @vb_DoFinCharges bit = 0,
  @vs_TaxNumber nvarchar(32) = '',
  @vs_BlanketPO nvarchar(32) = ''
AS
BEGIN
  SET @vs_CustomerNumber = LTRIM(RTRIM(ISNULL(@vs_CustomerNumber, '')))
  IF @vs_CustomerNumber <> '' AND EXISTS (SELECT * FROM ARCustomers WHERE CustomerNumber = @vs_CustomerNumber)
  BEGIN
    RAISERROR('Customer number %s already exists.', 16, 1, @vs_CustomerNumber)
    RETURN 1
  END
  INSERT INTO ARCustomers (CustomerNumber, CustomerName, Attn, Address, City, State, Zip, Country, Phone1, Phone2, Fax, Email, Website,
      TaxCodeID, BillToID, ShipMethodID, Prospect, Remarks, SalesRepID, TermID, EIN, BranchID, LocationID, PriceLevelID,
      OnHoldCodeID, Hold, CreditLimit, DoFinCharges, TaxNumber, BlanketPO, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vs_CustomerNumber, @vs_CustomerName, ISNULL(@vs_Attn, ''), ISNULL(@vs_Address, ''), ISNULL(@vs_City, ''), ISNULL(@vs_State, ''),
      ISNULL(@vs_Zip, ''), ISNULL(@vs_Country, ''), ISNULL(@vs_Phone1, ''), ISNULL(@vs_Phone2, ''), ISNULL(@vs_Fax, ''), ISNULL(@vs_Email, ''),
      ISNULL(@vs_Website, ''), NULLIF(@vi_TaxCodeID, 0), NULLIF(@vi_BillToCustomerID, 0), NULLIF(@vi_ShipMethodID, 0), ISNULL(@vb_Prospect, 0),
      ISNULL(@vs_Remarks, ''), NULLIF(@vi_SalesRepID, 0), NULLIF(@vi_TermID, 0), ISNULL(@vs_EIN, ''), ISNULL(@vi_BranchID, 1),
      NULLIF(@vi_ParentCustomerID, 0), NULLIF(@vi_PriceLevelID, 0), NULLIF(@vi_OnHoldCodeID, 0),
      CASE WHEN ISNULL(@vi_OnHoldCodeID, 0) = 0 THEN 0 ELSE 1 END, ISNULL(@vm_CreditLimit, 0), ISNULL(@vb_DoFinCharges, 0),
      ISNULL(@vs_TaxNumber, ''), ISNULL(@vs_BlanketPO, ''), @vs_CreatorID, @vs_CreatorID, GETDATE(), GETDATE())
  SET @ri_CustomerID = SCOPE_IDENTITY()
  IF @vs_CustomerNumber = ''
  BEGIN
    SET @vs_CustomerNumber = CONVERT(nvarchar(32), @ri_CustomerID)
    UPDATE ARCustomers SET CustomerNumber = @vs_CustomerNumber WHERE CustomerID = @ri_CustomerID
  END
END
GO

-- Customers (owners or locations) of active equipment with an active meter that is due today: the equipment's meter due date
-- (NextMeterReading, or its active contract's OverageNextBillingDate when it uses the contract's overage cycle) has passed and
-- the meter has no reading on or after it. The same rule as WS_Meter.getMeterDueList with today as the cutoff.
CREATE PROCEDURE WS_GetMeterDueCustomers
AS
BEGIN
  SELECT c.CustomerID, c.CustomerNumber, c.CustomerName, c.Active
    FROM ARCustomers c
    WHERE EXISTS (SELECT * FROM (
        SELECT e.CustomerID, e.LocationID, m.MeterID,
          CASE WHEN e.UseContractOverageCycle = 0 THEN e.NextMeterReading ELSE
            (SELECT MIN(ct.OverageNextBillingDate) FROM SCContractDetails cd INNER JOIN SCContracts ct ON cd.ContractID = ct.ContractID
              WHERE cd.EquipmentID = e.EquipmentID AND ct.Active = 1 AND ct.ContractStatusID NOT IN (1,7)) END AS MeterDueDate
        FROM SCEquipments e
        INNER JOIN MTMeters m ON m.EquipmentID = e.EquipmentID
        WHERE e.Active = 1 AND m.Active = 1) d
      WHERE (d.CustomerID = c.CustomerID OR d.LocationID = c.CustomerID) AND d.MeterDueDate <= GETDATE()
        AND NOT EXISTS (SELECT r.MeterReadingID FROM MTMeterReadings r
          INNER JOIN MTMeterReadingGroups g ON r.MeterReadingGroupID = g.MeterReadingGroupID
          WHERE r.MeterID = d.MeterID AND g.ReadingDate >= d.MeterDueDate))
    ORDER BY c.CustomerNumber
END
GO

-- Adds a contact (an empty number is given the new id) and links it to the customer when one is given.
CREATE PROCEDURE WS_CMContactAdd
  @ri_ContactID int OUTPUT,
  @vs_ContactNumber nvarchar(32) = '',
  @vs_CustomerNumber nvarchar(32) = '',
  @vs_FirstName nvarchar(50) = '',
  @vs_LastName nvarchar(50) = '',
  @vs_MiddleName nvarchar(50) = '',
  @vs_PrefName nvarchar(50) = '',
  @vs_PrefFullName nvarchar(100) = '',
  @vs_Address nvarchar(255) = '',
  @vs_City nvarchar(50) = '',
  @vs_State nvarchar(32) = '',
  @vs_Zip nvarchar(20) = '',
  @vs_Country nvarchar(50) = '',
  @vs_Phone1 nvarchar(32) = '',
  @vs_Phone2 nvarchar(32) = '',
  @vs_Fax nvarchar(32) = '',
  @vs_Email nvarchar(255) = '',
  @vs_Remarks nvarchar(max) = '',
  @vi_SalesRepID int = NULL,
  @vb_Active bit = 1,
  @vi_PreferredContactMethodID int = NULL,
  @vs_CreatorID nvarchar(8) = NULL,
  @vb_EmailType bit = 0
AS
BEGIN
  DECLARE @CustomerID int
  SET @vs_ContactNumber = LTRIM(RTRIM(ISNULL(@vs_ContactNumber, '')))
  IF @vs_ContactNumber <> '' AND EXISTS (SELECT * FROM CMContacts WHERE ContactNumber = @vs_ContactNumber)
  BEGIN
    RAISERROR('Contact number %s already exists.', 16, 1, @vs_ContactNumber)
    RETURN 1
  END
  IF ISNULL(@vs_CustomerNumber, '') <> ''
    SELECT @CustomerID = CustomerID FROM ARCustomers WHERE CustomerNumber = @vs_CustomerNumber
  INSERT INTO CMContacts (ContactNumber, Active, FirstName, LastName, MiddleName, PrefName, PrefFullName, Address, City, State, Zip, Country,
      Phone1, Phone2, Fax, Email, Remarks, SalesRepID, PreferedContactMethodID, EmailType, CreatorID, UpdatorID, LastUpdate)
    VALUES (@vs_ContactNumber, ISNULL(@vb_Active, 1), ISNULL(@vs_FirstName, ''), ISNULL(@vs_LastName, ''), ISNULL(@vs_MiddleName, ''),
      ISNULL(@vs_PrefName, ''), ISNULL(@vs_PrefFullName, ''), ISNULL(@vs_Address, ''), ISNULL(@vs_City, ''), ISNULL(@vs_State, ''),
      ISNULL(@vs_Zip, ''), ISNULL(@vs_Country, ''), ISNULL(@vs_Phone1, ''), ISNULL(@vs_Phone2, ''), ISNULL(@vs_Fax, ''), ISNULL(@vs_Email, ''),
      ISNULL(@vs_Remarks, ''), NULLIF(@vi_SalesRepID, 0), NULLIF(@vi_PreferredContactMethodID, 0), ISNULL(@vb_EmailType, 0),
      @vs_CreatorID, @vs_CreatorID, GETDATE())
  SET @ri_ContactID = SCOPE_IDENTITY()
  IF @vs_ContactNumber = ''
    UPDATE CMContacts SET ContactNumber = CONVERT(nvarchar(32), @ri_ContactID) WHERE ContactID = @ri_ContactID
  IF @CustomerID IS NOT NULL
    INSERT INTO ARCustomerContact (CustomerID, ContactID, LastUpdate) VALUES (@CustomerID, @ri_ContactID, GETDATE())
END
GO
