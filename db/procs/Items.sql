-- Items: item master, item vendors, PO items, part numbers, physical inventory counts and stock transfers
-- (WS_Item, WS_PurchaseOrder.ensurePOItem, WS_Utils part/technician/transfer helpers).

-- Adds an item (WS_Item.addItem2, which then saves the rest of the item with saveItem) and returns its ItemID.
-- Absent codes arrive as 0 or NULL and are stored as NULL.
CREATE PROCEDURE WS_ICItemAdd_Ext
  @ItemID int = NULL OUTPUT,
  @Item nvarchar(32),
  @Description nvarchar(255) = '',
  @InventoryCodeID int = NULL,
  @CategoryID int = NULL,
  @SalesCodeID int = NULL,
  @ServiceCodeID int = NULL,
  @EquipmentCodeID int = NULL,
  @ModelID int = NULL,
  @Cost money = 0,
  @UMID int = NULL,
  @UserID nvarchar(8) = NULL,
  @Serialized bit = 0
AS
BEGIN
  DECLARE @msg nvarchar(255)
  SET @ItemID = 0
  IF ISNULL(@Item, '') = ''
  BEGIN
    RAISERROR('The item number is required.', 16, 1)
    RETURN
  END
  IF EXISTS (SELECT * FROM ICItems WHERE Item = @Item)
  BEGIN
    SET @msg = 'Item ' + @Item + ' already exists.'
    RAISERROR(@msg, 16, 1)
    RETURN
  END
  IF ISNULL(@CategoryID, 0) = 0
  BEGIN
    RAISERROR('Category not specified.  An item needs a category.', 16, 1)
    RETURN
  END
  INSERT INTO ICItems (Item, Description, InventoryCodeID, CategoryID, SalesCodeID, ServiceCodeID, EquipmentCodeID, ModelID,
                       Cost, UMID, Serialized, Active, CreatorID, UpdatorID, CreateDate, LastUpdate)
  VALUES (@Item, ISNULL(@Description, ''), NULLIF(@InventoryCodeID, 0), @CategoryID, NULLIF(@SalesCodeID, 0), NULLIF(@ServiceCodeID, 0),
          NULLIF(@EquipmentCodeID, 0), NULLIF(@ModelID, 0), ISNULL(@Cost, 0), NULLIF(@UMID, 0), ISNULL(@Serialized, 0), 1,
          @UserID, @UserID, GETDATE(), GETDATE())
  SET @ItemID = SCOPE_IDENTITY()
END
GO

-- Links a record (an item: group 1) to a tracking configuration; a config of 0 removes the link.
CREATE PROCEDURE SH_TGUpdateLinks
  @ShTrackingConfigLinkID float = NULL OUTPUT,
  @ShTrackingConfigID int = NULL,
  @LinkID int,
  @ShTrackingGroupID int = 1
AS
BEGIN
  DECLARE @LinkRowID int, @msg nvarchar(255)
  SET @ShTrackingConfigLinkID = 0
  IF ISNULL(@ShTrackingConfigID, 0) = 0
  BEGIN
    DELETE FROM ShTrackingConfigLinks WHERE LinkID = @LinkID AND ShTrackingGroupID = @ShTrackingGroupID
    RETURN
  END
  IF NOT EXISTS (SELECT * FROM ShTrackingConfigs WHERE ShTrackingConfigID = @ShTrackingConfigID)
  BEGIN
    SET @msg = 'Tracking configuration ' + CONVERT(nvarchar(12), @ShTrackingConfigID) + ' does not exist.'
    RAISERROR(@msg, 16, 1)
    RETURN
  END
  SELECT @LinkRowID = ShTrackingConfigLinkID FROM ShTrackingConfigLinks WHERE LinkID = @LinkID AND ShTrackingGroupID = @ShTrackingGroupID
  IF @LinkRowID IS NULL
  BEGIN
    INSERT INTO ShTrackingConfigLinks (ShTrackingConfigID, LinkID, ShTrackingGroupID) VALUES (@ShTrackingConfigID, @LinkID, @ShTrackingGroupID)
    SET @LinkRowID = SCOPE_IDENTITY()
  END
  ELSE
    UPDATE ShTrackingConfigLinks SET ShTrackingConfigID = @ShTrackingConfigID WHERE ShTrackingConfigLinkID = @LinkRowID
  SET @ShTrackingConfigLinkID = @LinkRowID
END
GO

-- The item on a PO's lines that an item number names: the item number itself, the PO vendor's part number,
-- a related (vendor or OEM) number or the item's OEM number. No row when no line matches.
CREATE PROCEDURE WS_POGetItem
  @POID int,
  @ItemNumber nvarchar(64)
AS
BEGIN
  SELECT TOP 1 i.ItemID, i.Item
  FROM POOrderDetails d
  INNER JOIN POOrders o ON o.POID = d.POID
  INNER JOIN ICItems i ON i.ItemID = d.ItemID
  WHERE d.POID = @POID AND ISNULL(@ItemNumber, '') <> ''
    AND (i.Item = @ItemNumber OR i.OEMNumber = @ItemNumber
         OR EXISTS (SELECT * FROM ICItemVendors v WHERE v.ItemID = i.ItemID AND v.VendorID = o.VendorID AND v.MfgNumber = @ItemNumber)
         OR EXISTS (SELECT * FROM ICItemVendorMfgNumbers n WHERE n.ItemID = i.ItemID AND n.MfgNumber = @ItemNumber
                    AND (n.VendorID IS NULL OR n.VendorID = o.VendorID)))
  ORDER BY CASE WHEN i.Item = @ItemNumber THEN 0 ELSE 1 END, d.DetailID
END
GO

-- Resolves a part number to an item: the item number, else a related (vendor, OEM or former) number of the item.
-- Always one row; ItemID 0 when nothing matches.
CREATE PROCEDURE WS_SCResolvePartNumber
  @TechnicianID int = 0,
  @PartNumber nvarchar(64)
AS
BEGIN
  DECLARE @ItemID int, @Item nvarchar(32)
  SELECT TOP 1 @ItemID = ItemID, @Item = Item FROM ICItems WHERE Item = @PartNumber
  IF @ItemID IS NULL AND ISNULL(@PartNumber, '') <> ''
    SELECT TOP 1 @ItemID = i.ItemID, @Item = i.Item
    FROM ICItemVendorMfgNumbers n INNER JOIN ICItems i ON i.ItemID = n.ItemID
    WHERE n.MfgNumber = @PartNumber
    ORDER BY i.Active DESC, i.ItemID
  SELECT ISNULL(@ItemID, 0) AS ItemID, ISNULL(@Item, '') AS Item
END
GO

-- Adds a vendor to an item. The item's first vendor is its preferred one and gives the item its preferred
-- manufacturer's number; the vendor's part number is kept among the item's related numbers.
CREATE PROCEDURE WS_ICItemVendorAdd
  @ItemID int,
  @VendorID int,
  @MfgNumber nvarchar(64) = '',
  @PurchaseUM nvarchar(32) = '',
  @ConvFactor decimal(18,4) = 1,
  @MinOrder decimal(18,4) = 0,
  @LeadTime int = 0,
  @Cost money = 0
AS
BEGIN
  DECLARE @Preferred bit
  SET @MfgNumber = ISNULL(@MfgNumber, '')
  IF EXISTS (SELECT * FROM ICItemVendors WHERE ItemID = @ItemID AND VendorID = @VendorID)
  BEGIN
    RAISERROR('The vendor is already a vendor of this item.', 16, 1)
    RETURN
  END
  SET @Preferred = 1
  IF EXISTS (SELECT * FROM ICItemVendors WHERE ItemID = @ItemID)
    SET @Preferred = 0
  INSERT INTO ICItemVendors (ItemID, VendorID, MfgNumber, PurchaseUM, Cost, ConvFactor, MinOrder, LeadTime, Preferred)
  VALUES (@ItemID, @VendorID, @MfgNumber, ISNULL(@PurchaseUM, ''), ISNULL(@Cost, 0),
          CASE WHEN @ConvFactor > 0 THEN @ConvFactor ELSE 1 END, ISNULL(@MinOrder, 0), ISNULL(@LeadTime, 0), @Preferred)
  IF @MfgNumber <> ''
  BEGIN
    INSERT INTO ICItemVendorMfgNumbers (ItemID, VendorID, MfgNumber, CreateDate, LastUpdate)
    VALUES (@ItemID, @VendorID, @MfgNumber, GETDATE(), GETDATE())
    IF @Preferred = 1
      UPDATE ICItems SET PrefMfgNumber = @MfgNumber, LastUpdate = GETDATE() WHERE ItemID = @ItemID
  END
END
GO

-- The lines of a physical inventory list (WS_Item.getPhysicalInventorySummary calls it positionally:
-- EXEC IC_GetPhysicalInventory <list id>, ''); the second argument limits the lines to one item ('' = all).
CREATE PROCEDURE IC_GetPhysicalInventory
  @vi_PhysicalInventoryListID int,
  @vs_Item nvarchar(32) = ''
AS
BEGIN
  SELECT w.Warehouse AS WarehouseNumber, b.Bin AS BinNumber, i.Item, i.Serialized, d.SerialNumber,
         ISNULL(u.TextID, '') AS UnitTextID, d.QuantityCounted
  FROM ICPhysicalInventoryListDetails d
  INNER JOIN ICItems i ON i.ItemID = d.ItemID
  INNER JOIN ICWarehouses w ON w.WarehouseID = d.WarehouseID
  INNER JOIN ICBins b ON b.BinID = d.BinID
  LEFT JOIN ICUnits u ON u.ID = i.UMID
  WHERE d.PhysicalInventoryListID = @vi_PhysicalInventoryListID AND (ISNULL(@vs_Item, '') = '' OR i.Item = @vs_Item)
  ORDER BY w.Warehouse, b.Bin, i.Item, d.SerialNumber
END
GO

-- Records a count on an open physical inventory list: the line of the item/warehouse/bin (and serial number for a
-- serialized item) gets the counted quantity; a line that is not on the list yet is added.
CREATE PROCEDURE WS_ICPhysicalInventoryListDetail_Save
  @vs_PhysicalInventoryNo nvarchar(32),
  @vs_Item nvarchar(32),
  @vs_Warehouse nvarchar(32),
  @vs_Bin nvarchar(32),
  @vs_User nvarchar(8) = NULL,
  @vd_QuantityCounted float,
  @vs_SerialNumber nvarchar(30) = '',
  @rb_Successful bit = 0 OUTPUT,
  @rs_ErrorMsg nvarchar(255) = '' OUTPUT
AS
BEGIN
  DECLARE @ListID int, @ItemID int, @Serialized bit, @WarehouseID int, @BinID int, @DetailID int
  SET @rb_Successful = 0
  SET @rs_ErrorMsg = ''
  SET @vs_SerialNumber = ISNULL(@vs_SerialNumber, '')
  SELECT @ListID = l.PhysicalInventoryListID FROM ICPhysicalInventoryLists l
    INNER JOIN ICPhysicalInventoryListStatuses s ON s.StatusID = l.StatusID
    WHERE l.PhysicalInventoryNo = @vs_PhysicalInventoryNo AND s.Status = 'Open'
  SELECT @ItemID = ItemID, @Serialized = Serialized FROM ICItems WHERE Item = @vs_Item
  SELECT @WarehouseID = WarehouseID FROM ICWarehouses WHERE Warehouse = @vs_Warehouse
  SELECT @BinID = BinID FROM ICBins WHERE Bin = @vs_Bin AND WarehouseID = @WarehouseID
  IF @ListID IS NULL
    SET @rs_ErrorMsg = 'Physical inventory ' + ISNULL(@vs_PhysicalInventoryNo, '') + ' is not an open physical inventory.'
  ELSE IF @ItemID IS NULL
    SET @rs_ErrorMsg = 'Item ' + ISNULL(@vs_Item, '') + ' does not exist.'
  ELSE IF @WarehouseID IS NULL
    SET @rs_ErrorMsg = 'Warehouse ' + ISNULL(@vs_Warehouse, '') + ' does not exist.'
  ELSE IF @BinID IS NULL
    SET @rs_ErrorMsg = 'Bin ' + ISNULL(@vs_Bin, '') + ' does not exist in warehouse ' + @vs_Warehouse + '.'
  ELSE IF @Serialized = 1 AND @vs_SerialNumber = ''
    SET @rs_ErrorMsg = 'Item ' + @vs_Item + ' is serialized: each count needs its serial number.'
  IF @rs_ErrorMsg <> ''
  BEGIN
    RAISERROR(@rs_ErrorMsg, 16, 1)
    RETURN
  END
  SELECT @DetailID = PhysicalInventoryListDetailID FROM ICPhysicalInventoryListDetails
    WHERE PhysicalInventoryListID = @ListID AND ItemID = @ItemID AND WarehouseID = @WarehouseID AND BinID = @BinID
      AND SerialNumber = @vs_SerialNumber
  IF @DetailID IS NULL
    INSERT INTO ICPhysicalInventoryListDetails (PhysicalInventoryListID, ItemID, WarehouseID, BinID, SerialNumber, QuantityCounted, UpdatorID, LastUpdate)
    VALUES (@ListID, @ItemID, @WarehouseID, @BinID, @vs_SerialNumber, @vd_QuantityCounted, @vs_User, GETDATE())
  ELSE
    UPDATE ICPhysicalInventoryListDetails SET QuantityCounted = @vd_QuantityCounted, UpdatorID = @vs_User, LastUpdate = GETDATE()
      WHERE PhysicalInventoryListDetailID = @DetailID
  SET @rb_Successful = 1
END
GO

-- A technician's truck stock location: the bin assigned to the technician and its warehouse.
CREATE PROCEDURE WS_FindTechBin
  @TechnicianID int
AS
BEGIN
  SELECT w.WarehouseID AS WareHouseID, w.Warehouse, b.BinID, b.Bin
  FROM SCTechnicians t
  INNER JOIN ICBins b ON b.BinID = t.BinID
  INNER JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID
  WHERE t.TechnicianID = @TechnicianID
END
GO

-- The item's default bin in the default warehouse of the technician's branch.
CREATE PROCEDURE WS_FindTechBranchWarehouseBin
  @TechnicianID int,
  @ItemID int
AS
BEGIN
  SELECT w.WarehouseID, w.Warehouse, b.BinID, b.Bin
  FROM SHAgents a
  INNER JOIN GLBranches br ON br.BranchID = a.BranchID
  INNER JOIN ICWarehouses w ON w.WarehouseID = br.DefaultWarehouseID
  INNER JOIN ICItemWarehouses iw ON iw.WarehouseID = w.WarehouseID AND iw.ItemID = @ItemID
  INNER JOIN ICBins b ON b.BinID = iw.DefaultBinID
  WHERE a.AgentID = @TechnicianID
END
GO

-- Moves stock of an item (one serial number, or the unserialized stock when none) from one warehouse/bin to another
-- and records the move in ICTransfers.
CREATE PROCEDURE WS_ICTransfer
  @ItemID int,
  @SerialNumber nvarchar(30) = '',
  @Quantity float,
  @SrcWarehouseID int,
  @SrcBinID int,
  @DestWarehouseID int,
  @DestBinID int,
  @Description nvarchar(255) = '',
  @UserID nvarchar(8) = 'admin'
AS
BEGIN
  DECLARE @OnHand decimal(18,4), @msg nvarchar(255)
  SET @SerialNumber = ISNULL(@SerialNumber, '')
  IF ISNULL(@Quantity, 0) <= 0
  BEGIN
    RAISERROR('The quantity to transfer must be greater than 0.', 16, 1)
    RETURN
  END
  IF @SrcWarehouseID = @DestWarehouseID AND @SrcBinID = @DestBinID
  BEGIN
    RAISERROR('The source and destination bins are the same.', 16, 1)
    RETURN
  END
  SELECT @OnHand = SUM(Quantity) FROM ICInventory
    WHERE ItemID = @ItemID AND WarehouseID = @SrcWarehouseID AND BinID = @SrcBinID AND SerialNumber = @SerialNumber
  IF ISNULL(@OnHand, 0) < @Quantity
  BEGIN
    SET @msg = 'Not enough stock to transfer: ' + CONVERT(nvarchar(30), CONVERT(float, ISNULL(@OnHand, 0))) + ' on hand in the source bin.'
    RAISERROR(@msg, 16, 1)
    RETURN
  END
  UPDATE ICInventory SET Quantity = Quantity - @Quantity
    WHERE ItemID = @ItemID AND WarehouseID = @SrcWarehouseID AND BinID = @SrcBinID AND SerialNumber = @SerialNumber
  DELETE FROM ICInventory
    WHERE ItemID = @ItemID AND WarehouseID = @SrcWarehouseID AND BinID = @SrcBinID AND SerialNumber = @SerialNumber AND Quantity = 0
  IF EXISTS (SELECT * FROM ICInventory WHERE ItemID = @ItemID AND WarehouseID = @DestWarehouseID AND BinID = @DestBinID AND SerialNumber = @SerialNumber)
    UPDATE ICInventory SET Quantity = Quantity + @Quantity
      WHERE ItemID = @ItemID AND WarehouseID = @DestWarehouseID AND BinID = @DestBinID AND SerialNumber = @SerialNumber
  ELSE
    INSERT INTO ICInventory (ItemID, WarehouseID, BinID, SerialNumber, Quantity)
    VALUES (@ItemID, @DestWarehouseID, @DestBinID, @SerialNumber, @Quantity)
  INSERT INTO ICTransfers (ItemID, SerialNumber, Quantity, SrcWarehouseID, SrcBinID, DestWarehouseID, DestBinID, Description, CreatorID, CreateDate)
  VALUES (@ItemID, @SerialNumber, @Quantity, @SrcWarehouseID, @SrcBinID, @DestWarehouseID, @DestBinID, ISNULL(@Description, ''), @UserID, GETDATE())
END
GO
