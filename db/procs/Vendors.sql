-- Vendors: the procedures WS_Vendor calls (addVendor, SaveMappedVendor).

-- Adds a vendor and returns its id; an empty number is given the new id.
CREATE PROCEDURE WS_APVendorAdd
  @ri_VendorID int OUTPUT,
  @vs_VendorNumber nvarchar(32) = '',
  @vs_VendorName nvarchar(64),
  @vs_Address nvarchar(255) = '',
  @vs_City nvarchar(50) = '',
  @vs_State nvarchar(32) = '',
  @vs_Zip nvarchar(20) = '',
  @vs_Contact nvarchar(64) = '',
  @vs_Country nvarchar(50) = '',
  @vs_Phone nvarchar(32) = '',
  @vs_Fax nvarchar(32) = '',
  @vs_Email nvarchar(255) = '',
  @vs_WebSite nvarchar(255) = '',
  @vb_Active bit = 1,
  @vi_TermID int = NULL,
  @vi_ShipMethodID int = NULL,
  @vs_PurchaseContact nvarchar(64) = '',
  @vs_PurchasePhone nvarchar(32) = '',
  @vs_PurchaseFax nvarchar(32) = '',
  @vs_EIN nvarchar(32) = '',
  @vs_VendorAccountNumber nvarchar(32) = '',
  @vm_CreditLimit money = 0,
  @vb_Do1099 bit = 0,
  @vb_Hold bit = 0,
  @vs_Remarks nvarchar(255) = '',
  @vi_OnHoldCodeID int = NULL,
  @vs_CreatorID nvarchar(8) = NULL,
  @vs_UpdatorID nvarchar(8) = NULL
AS
BEGIN
  SET @vs_VendorNumber = LTRIM(RTRIM(ISNULL(@vs_VendorNumber, '')))
  IF @vs_VendorNumber <> '' AND EXISTS (SELECT * FROM APVendors WHERE VendorNumber = @vs_VendorNumber)
  BEGIN
    RAISERROR('Vendor number %s already exists.', 16, 1, @vs_VendorNumber)
    RETURN 1
  END
  INSERT INTO APVendors (VendorNumber, VendorName, Address, City, State, Zip, Contact, Country, Phone, Fax, Email, WebSite, Active,
      TermID, ShipMethodID, PurchaseContact, PurchasePhone, PurchaseFax, EIN, VendorAccountNumber, CreditLimit, Do1099, Hold, Remarks,
      OnHoldCodeID, CreatorID, UpdatorID, CreateDate, LastUpdate)
    VALUES (@vs_VendorNumber, @vs_VendorName, ISNULL(@vs_Address, ''), ISNULL(@vs_City, ''), ISNULL(@vs_State, ''), ISNULL(@vs_Zip, ''),
      ISNULL(@vs_Contact, ''), ISNULL(@vs_Country, ''), ISNULL(@vs_Phone, ''), ISNULL(@vs_Fax, ''), ISNULL(@vs_Email, ''),
      ISNULL(@vs_WebSite, ''), ISNULL(@vb_Active, 1), NULLIF(@vi_TermID, 0), NULLIF(@vi_ShipMethodID, 0), ISNULL(@vs_PurchaseContact, ''),
      ISNULL(@vs_PurchasePhone, ''), ISNULL(@vs_PurchaseFax, ''), ISNULL(@vs_EIN, ''), ISNULL(@vs_VendorAccountNumber, ''),
      ISNULL(@vm_CreditLimit, 0), ISNULL(@vb_Do1099, 0), ISNULL(@vb_Hold, 0), ISNULL(@vs_Remarks, ''), NULLIF(@vi_OnHoldCodeID, 0),
      @vs_CreatorID, ISNULL(@vs_UpdatorID, @vs_CreatorID), GETDATE(), GETDATE())
  SET @ri_VendorID = SCOPE_IDENTITY()
  IF @vs_VendorNumber = ''
    UPDATE APVendors SET VendorNumber = CONVERT(nvarchar(32), @ri_VendorID) WHERE VendorID = @ri_VendorID
END
GO

-- Matches a vendor with a Vendor Connector (PO Processor) vendor: a vendor has one match and a Vendor Connector vendor
-- one vendor, so older matches of either are replaced.
CREATE PROCEDURE WS_SHSetMappedVendor
  @eaVendorID int,
  @vcVendorName nvarchar(64),
  @vcDefaultShipViaCode nvarchar(32) = NULL
AS
BEGIN
  IF NOT EXISTS (SELECT * FROM APVendors WHERE VendorID = @eaVendorID)
  BEGIN
    RAISERROR('Vendor %d does not exist.', 16, 1, @eaVendorID)
    RETURN 1
  END
  DELETE FROM SHExportModulePOProcessorVendorMap WHERE eautomateVendorID = @eaVendorID OR POProcessorVendor = @vcVendorName
  INSERT INTO SHExportModulePOProcessorVendorMap (eautomateVendorID, POProcessorVendor, DefaultShipViaCode)
    VALUES (@eaVendorID, ISNULL(@vcVendorName, ''), @vcDefaultShipViaCode)
END
GO
