-- Lookups: tax code search (WS_Common *FromSearch), vendor/partner connector credentials (WS_Common) and the menu add-ins
-- (insertMenuLinks of WS_Call, WS_PurchaseOrder and WS_Contract reach Co_InsertAddIn / Co_InsertListDialogAddIn with positional EXEC).

-- Tax codes for an address: State, County, City (and Zip in the extended sales-tax database) must match where given.
-- @vb_UseExtDB = 1 searches ShExtTaxCodes, giving the company's TaxCodeID once the code has been copied (else 0).
-- Rate is the sum of the authorities' rates, a fraction (0.0725 = 7.25%).
CREATE PROCEDURE SH_GetTaxCodes
  @vs_State nvarchar(32) = NULL,
  @vs_County nvarchar(32) = NULL,
  @vs_City nvarchar(32) = NULL,
  @vs_Zip nvarchar(20) = NULL,
  @vb_UseExtDB bit = 0
AS
BEGIN
  SET @vs_State = ISNULL(@vs_State, '')
  SET @vs_County = ISNULL(@vs_County, '')
  SET @vs_City = ISNULL(@vs_City, '')
  SET @vs_Zip = ISNULL(@vs_Zip, '')
  IF ISNULL(@vb_UseExtDB, 0) = 1
    SELECT ISNULL(tc.TaxCodeID, 0) AS TaxCodeID, x.TaxCode, x.LinkID,
        CONVERT(float, ISNULL((SELECT SUM(ta.Rate) FROM ShExtTaxCodeDetails xd INNER JOIN ShTaxAuthorities ta ON ta.TaxAuthorityID = xd.TaxAuthorityID
          WHERE xd.LinkID = x.LinkID), 0)) AS Rate
      FROM ShExtTaxCodes x LEFT JOIN ShTaxCodes tc ON tc.TaxCode = x.TaxCode
      WHERE (@vs_State = '' OR x.State = @vs_State) AND (@vs_County = '' OR x.County = @vs_County)
        AND (@vs_City = '' OR x.City = @vs_City) AND (@vs_Zip = '' OR x.Zip = @vs_Zip)
      ORDER BY x.TaxCode
  ELSE
    SELECT tc.TaxCodeID, tc.TaxCode, tc.LinkID,
        CONVERT(float, ISNULL((SELECT SUM(ta.Rate) FROM ShTaxCodeDetails d INNER JOIN ShTaxAuthorities ta ON ta.TaxAuthorityID = d.TaxAuthorityID
          WHERE d.TaxCodeID = tc.TaxCodeID), 0)) AS Rate
      FROM ShTaxCodes tc
      WHERE tc.Active = 1 AND (@vs_State = '' OR tc.State = @vs_State) AND (@vs_County = '' OR tc.County = @vs_County)
        AND (@vs_City = '' OR tc.City = @vs_City)
      ORDER BY tc.TaxCode
END
GO

-- One tax code of the extended sales-tax database: (1) the code, (2) its authorities, for the caller to copy.
CREATE PROCEDURE SH_GetTaxCodeInfoFromExtDB
  @vs_LinkID nvarchar(15)
AS
BEGIN
  SELECT TaxCode, Description, State, County, City, LinkID FROM ShExtTaxCodes WHERE LinkID = @vs_LinkID
  SELECT TaxAuthorityID FROM ShExtTaxCodeDetails WHERE LinkID = @vs_LinkID
END
GO

-- Connector credentials live in the registry (CoRegValues, ParentID 2 like PIPInternalURL) under the connector's sub key;
-- a set stores only the values supplied.
CREATE PROCEDURE Co_GetVendorConnectorAuth
AS
BEGIN
  SELECT (SELECT Value FROM CoRegValues WHERE ParentID = 2 AND SubKey = 'VendorConnector' AND Name = 'URL') AS URL,
    (SELECT Value FROM CoRegValues WHERE ParentID = 2 AND SubKey = 'VendorConnector' AND Name = 'AuthToken') AS AuthToken,
    (SELECT Value FROM CoRegValues WHERE ParentID = 2 AND SubKey = 'VendorConnector' AND Name = 'PassKey') AS PassKey
END
GO
CREATE PROCEDURE Co_SetVendorConnectorAuth
  @UserID nvarchar(8) = NULL,
  @URL nvarchar(4000) = NULL,
  @AuthToken nvarchar(4000) = NULL,
  @PassKey nvarchar(4000) = NULL
AS
BEGIN
  IF @URL IS NOT NULL
    EXEC Co_SetRegValue @vs_UserID = @UserID, @vi_ParentID = 2, @vs_SubKey = 'VendorConnector', @vs_Name = 'URL', @vs_Value = @URL
  IF @AuthToken IS NOT NULL
    EXEC Co_SetRegValue @vs_UserID = @UserID, @vi_ParentID = 2, @vs_SubKey = 'VendorConnector', @vs_Name = 'AuthToken', @vs_Value = @AuthToken
  IF @PassKey IS NOT NULL
    EXEC Co_SetRegValue @vs_UserID = @UserID, @vi_ParentID = 2, @vs_SubKey = 'VendorConnector', @vs_Name = 'PassKey', @vs_Value = @PassKey
END
GO
CREATE PROCEDURE Co_GetPartnerConnectorAuth
AS
BEGIN
  SELECT (SELECT Value FROM CoRegValues WHERE ParentID = 2 AND SubKey = 'PartnerConnector' AND Name = 'URL') AS URL,
    (SELECT Value FROM CoRegValues WHERE ParentID = 2 AND SubKey = 'PartnerConnector' AND Name = 'AuthToken') AS AuthToken,
    (SELECT Value FROM CoRegValues WHERE ParentID = 2 AND SubKey = 'PartnerConnector' AND Name = 'PassKey') AS PassKey
END
GO
CREATE PROCEDURE Co_SetPartnerConnectorAuth
  @UserID nvarchar(8) = NULL,
  @URL nvarchar(4000) = NULL,
  @AuthToken nvarchar(4000) = NULL,
  @PassKey nvarchar(4000) = NULL
AS
BEGIN
  IF @URL IS NOT NULL
    EXEC Co_SetRegValue @vs_UserID = @UserID, @vi_ParentID = 2, @vs_SubKey = 'PartnerConnector', @vs_Name = 'URL', @vs_Value = @URL
  IF @AuthToken IS NOT NULL
    EXEC Co_SetRegValue @vs_UserID = @UserID, @vi_ParentID = 2, @vs_SubKey = 'PartnerConnector', @vs_Name = 'AuthToken', @vs_Value = @AuthToken
  IF @PassKey IS NOT NULL
    EXEC Co_SetRegValue @vs_UserID = @UserID, @vi_ParentID = 2, @vs_SubKey = 'PartnerConnector', @vs_Name = 'PassKey', @vs_Value = @PassKey
END
GO

-- A menu add-in: (name, display name, menu type, destination key, sort order, file, run mode, secured object, right, description).
CREATE PROCEDURE Co_InsertAddIn
  @vs_AddInName nvarchar(64),
  @vs_DisplayName nvarchar(64),
  @vi_MenuType int,
  @vs_DestKeyName nvarchar(64),
  @vi_SortOrder int = 0,
  @vs_FileName nvarchar(255),
  @vi_RunMode int = 1,
  @vs_SecuredObjectID nvarchar(50) = NULL,
  @vs_RightName nvarchar(16) = NULL,
  @vs_Description nvarchar(255) = ''
AS
BEGIN
  INSERT INTO CoAddIns (AddInName, DisplayName, MenuType, DestKeyName, SortOrder, FileName, RunMode, SecuredObjectID, RightName, Description)
    VALUES (@vs_AddInName, @vs_DisplayName, @vi_MenuType, @vs_DestKeyName, ISNULL(@vi_SortOrder, 0), @vs_FileName, ISNULL(@vi_RunMode, 1),
      @vs_SecuredObjectID, @vs_RightName, ISNULL(@vs_Description, ''))
END
GO
-- The list-dialog form: (destination key, name, display name, file, run mode, secured object, right, description); it replaces
-- the add-in of that name on that list (menu type 1, the list's right-click menu).
CREATE PROCEDURE Co_InsertListDialogAddIn
  @vs_DestKeyName nvarchar(64),
  @vs_AddInName nvarchar(64),
  @vs_DisplayName nvarchar(64),
  @vs_FileName nvarchar(255),
  @vs_RunMode nvarchar(8) = '1',
  @vs_SecuredObjectID nvarchar(50) = NULL,
  @vs_RightName nvarchar(16) = NULL,
  @vs_Description nvarchar(255) = ''
AS
BEGIN
  DELETE FROM CoAddIns WHERE DestKeyName = @vs_DestKeyName AND AddInName = @vs_AddInName
  INSERT INTO CoAddIns (AddInName, DisplayName, MenuType, DestKeyName, SortOrder, FileName, RunMode, SecuredObjectID, RightName, Description)
    VALUES (@vs_AddInName, @vs_DisplayName, 1, @vs_DestKeyName, 0, @vs_FileName, CONVERT(int, ISNULL(@vs_RunMode, '1')),
      @vs_SecuredObjectID, @vs_RightName, ISNULL(@vs_Description, ''))
END
GO
