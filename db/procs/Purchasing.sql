-- Purchasing: purchase orders (WS_PurchaseOrder), the PO processor's feeds and the PO receiver's list.
-- Receipts and vouchers are written by the business objects (DG.EA.BL CoPOReceipt, CoAPVoucher); WS_POGetItem is in Items.sql.

-- A purchase order header. Its number is the caller's (@HBPONumber) or the next from the registry counter Config\P/O O
-- (the counter getNextPONumber hands out). The number is the PO's major: a major given again makes a new revision of it
-- (POMinor 1, 2 ..., PONumber '<major>-<minor>'), the latest of which getLatestPurchaseOrderRevisionByPOMajor finds.
-- Without a ship-to address the PO ships to the warehouse's (ShipToTypeID 1) or the customer's (2) address; it ships
-- with the vendor's ship method. A new PO is open (StatusID 1) and not yet sent to the vendor.
CREATE PROCEDURE WS_POAdd
  @POID int = NULL OUTPUT,
  @VendorID int,
  @WarehouseID int = NULL,
  @CustomerID int = NULL,
  @Description nvarchar(255) = NULL,
  @ShipToTypeID int = 1,
  @ShipToID int = NULL,
  @ShipToName nvarchar(100) = NULL,
  @ShipToAttn nvarchar(64) = NULL,
  @ShipToAddress nvarchar(255) = NULL,
  @ShipToCity nvarchar(50) = NULL,
  @ShipToState nvarchar(32) = NULL,
  @ShipToZip nvarchar(20) = NULL,
  @ShipToCountry nvarchar(50) = NULL,
  @HBPONumber nvarchar(32) = NULL,
  @Date datetime = NULL,
  @ReqDate datetime = NULL,
  @PurchaserUserID nvarchar(8) = NULL
AS
BEGIN
  DECLARE @Major nvarchar(32), @Minor int, @PONumber nvarchar(32), @ShipMethodID int
  IF @CustomerID = 0 SET @CustomerID = NULL
  IF @ShipToID = 0 SET @ShipToID = NULL
  IF @Date IS NULL OR @Date <= '17530101' SET @Date = GETDATE()
  IF @ReqDate <= '17530101' SET @ReqDate = NULL

  IF ISNULL(@HBPONumber, '') = ''
    EXEC Co_GetRegCounter @vs_UserID = @PurchaserUserID, @vi_ParentID = NULL, @vs_SubKey = 'Config\P/O', @vs_Name = 'O', @rs_Counter = @Major OUTPUT
  ELSE
    SET @Major = @HBPONumber
  SELECT @Minor = COUNT(*) FROM POOrders WHERE POMajor = @Major
  SET @PONumber = CASE WHEN @Minor = 0 THEN @Major ELSE @Major + '-' + CONVERT(nvarchar(10), @Minor) END

  IF @ShipToName IS NULL AND @ShipToAddress IS NULL
  BEGIN
    IF @ShipToTypeID = 2
      SELECT @ShipToName = CustomerName, @ShipToAttn = Attn, @ShipToAddress = Address, @ShipToCity = City, @ShipToState = State,
             @ShipToZip = Zip, @ShipToCountry = Country
      FROM ARCustomers WHERE CustomerID = ISNULL(@ShipToID, @CustomerID)
    ELSE
      SELECT @ShipToName = Description, @ShipToAddress = Address, @ShipToCity = City, @ShipToState = State, @ShipToZip = Zip,
             @ShipToCountry = Country
      FROM ICWarehouses WHERE WarehouseID = @ShipToID
  END
  SELECT @ShipMethodID = ShipMethodID FROM APVendors WHERE VendorID = @VendorID

  INSERT INTO POOrders (PONumber, POMajor, POMinor, VendorID, WarehouseID, CustomerID, Description, Date, ReqDate, ShipToTypeID, ShipToID,
    ShipToName, ShipToAttn, ShipToAddress, ShipToCity, ShipToState, ShipToZip, ShipToCountry, HBPONumber, PurchaserUserID, ShipMethodID,
    StatusID, SendStatusID, Sent, UpdatorID, LastUpdate)
  VALUES (@PONumber, @Major, @Minor, @VendorID, @WarehouseID, @CustomerID, ISNULL(@Description, ''), @Date, @ReqDate, ISNULL(@ShipToTypeID, 1), @ShipToID,
    ISNULL(@ShipToName, ''), ISNULL(@ShipToAttn, ''), ISNULL(@ShipToAddress, ''), ISNULL(@ShipToCity, ''), ISNULL(@ShipToState, ''),
    ISNULL(@ShipToZip, ''), ISNULL(@ShipToCountry, ''), @HBPONumber, @PurchaserUserID, @ShipMethodID,
    1, 0, 0, @PurchaserUserID, GETDATE())
  SET @POID = SCOPE_IDENTITY()
END
GO

-- A purchase order line and the bin it is received into: a drop-ship line (@ShipToTypeID 2) the default (drop-ship)
-- warehouse's, else the current warehouse's; without a bin, the warehouse's first active bin. A line bought for a sales
-- order line (@SOID, @SODetailID) is linked to that line's bin (SOOrderDetailBins). Returns the bin row's PODetailBinID.
CREATE PROCEDURE WS_PODetailAdd
  @PODetailBinID int = NULL OUTPUT,
  @POID int,
  @DetailID int,
  @ItemID int,
  @Description nvarchar(255) = NULL,
  @DescriptionShort nvarchar(255) = NULL,
  @Quantity decimal(18,4) = 0,
  @Price decimal(18,4) = 0,
  @SOID int = NULL,
  @SONumber nvarchar(32) = NULL,
  @ShipToTypeID int = 1,
  @CurrentWareHouseID int = NULL,
  @DefaultWareHouseID int = NULL,
  @DefaultBinID int = NULL,
  @SODetailBinID int = NULL,
  @SODetailID int = NULL,
  @UpdateVendorCost bit = 0
AS
BEGIN
  DECLARE @WarehouseID int, @BinID int
  IF @CurrentWareHouseID = 0 SET @CurrentWareHouseID = NULL
  IF @DefaultWareHouseID = 0 SET @DefaultWareHouseID = NULL
  IF @DefaultBinID = 0 SET @DefaultBinID = NULL
  IF @SOID = 0 SET @SOID = NULL

  IF @ShipToTypeID = 2
    SET @WarehouseID = ISNULL(@DefaultWareHouseID, @CurrentWareHouseID)
  ELSE
    SET @WarehouseID = ISNULL(@CurrentWareHouseID, @DefaultWareHouseID)
  SET @BinID = @DefaultBinID
  IF @BinID IS NULL AND @WarehouseID IS NOT NULL
    SELECT TOP 1 @BinID = BinID FROM ICBins WHERE WarehouseID = @WarehouseID AND Active = 1 ORDER BY BinID
  IF ISNULL(@Description, '') = ''
    SELECT @Description = Description FROM ICItems WHERE ItemID = @ItemID
  IF @SODetailBinID IS NULL AND @SOID IS NOT NULL AND @SODetailID IS NOT NULL
    SELECT TOP 1 @SODetailBinID = SODetailBinID FROM SOOrderDetailBins WHERE SOID = @SOID AND DetailID = @SODetailID ORDER BY SODetailBinID

  INSERT INTO POOrderDetails (POID, DetailID, ItemID, Description, Price, DisplayPrice, Quantity, Canceled, Received, Shipped, UpdateVendorCost)
  VALUES (@POID, @DetailID, @ItemID, ISNULL(@Description, ''), @Price, @Price, @Quantity, 0, 0, 0, ISNULL(@UpdateVendorCost, 0))
  INSERT INTO POOrderDetailBins (POID, DetailID, SOID, WarehouseID, BinID, SODetailBinID)
  VALUES (@POID, @DetailID, @SOID, @WarehouseID, @BinID, @SODetailBinID)
  SET @PODetailBinID = SCOPE_IDENTITY()
END
GO

-- Posts a purchase order after its lines changed: the on-order quantity (ICItems.Ordered, in stocking units) of its items
-- becomes what the open POs still expect of them; the PO is closed when nothing is left to receive, open again when there is.
CREATE PROCEDURE PO_PostOrder
  @vi_POID int
AS
BEGIN
  UPDATE ICItems SET Ordered = ISNULL((SELECT SUM((pd.Quantity - pd.Canceled - pd.Received) * ISNULL(iv.ConvFactor, 1))
      FROM POOrderDetails pd INNER JOIN POOrders po ON po.POID = pd.POID
      LEFT JOIN ICItemVendors iv ON iv.ItemID = pd.ItemID AND iv.VendorID = po.VendorID
      WHERE pd.ItemID = ICItems.ItemID AND po.StatusID = 1 AND pd.Quantity - pd.Canceled - pd.Received > 0), 0),
    LastUpdate = GETDATE()
  WHERE ItemID IN (SELECT ItemID FROM POOrderDetails WHERE POID = @vi_POID)

  UPDATE POOrders SET
    StatusID = CASE WHEN EXISTS (SELECT * FROM POOrderDetails WHERE POID = @vi_POID AND Quantity - Canceled - Received > 0) THEN 1
                    WHEN EXISTS (SELECT * FROM POOrderDetails WHERE POID = @vi_POID) THEN 2 ELSE StatusID END,
    LastUpdate = GETDATE()
  WHERE POID = @vi_POID
END
GO

-- The PO processor placed the PO with the vendor: it is sent (Sent 1, SendStatusID 3, so no longer awaiting shipment to the
-- vendor), with the vendor's confirmation number when there is one.
CREATE PROCEDURE WS_POUpdateSent
  @POID int,
  @ConfirmationNr nvarchar(64) = NULL
AS
BEGIN
  UPDATE POOrders SET Sent = 1, SendStatusID = 3,
    ConfirmationNumber = CASE WHEN ISNULL(@ConfirmationNr, '') = '' THEN ConfirmationNumber ELSE @ConfirmationNr END,
    LastUpdate = GETDATE()
  WHERE POID = @POID
END
GO

-- The POs of a vendor (by name) the PO receiver can work on: open POs with a line left to receive and, with
-- @IncludeAllOpen, also the POs whose receipts are not fully vouchered yet. IsUnVouchered: a receipt line is not fully vouchered.
CREATE PROCEDURE WS_POGetReceivable
  @VendorName nvarchar(64),
  @IncludeAllOpen bit = 0
AS
BEGIN
  SELECT o.POID, o.PONumber, v.VendorID, v.VendorName, o.StatusID, s.Status,
    CONVERT(bit, CASE WHEN EXISTS (SELECT * FROM POReceiptDetails rd WHERE rd.POID = o.POID AND rd.Quantity - rd.Vouchered > 0.000001) THEN 1 ELSE 0 END) AS IsUnVouchered
  FROM POOrders o
  INNER JOIN APVendors v ON v.VendorID = o.VendorID
  INNER JOIN POStatuses s ON s.StatusID = o.StatusID
  WHERE v.VendorName = @VendorName
    AND ((o.StatusID = 1 AND EXISTS (SELECT * FROM POOrderDetails pd WHERE pd.POID = o.POID AND pd.Quantity - pd.Canceled - pd.Received > 0))
      OR (@IncludeAllOpen = 1 AND EXISTS (SELECT * FROM POReceiptDetails rd WHERE rd.POID = o.POID AND rd.Quantity - rd.Vouchered > 0.000001)))
  ORDER BY o.PONumber
END
GO

CREATE SCHEMA vendorexport
GO
-- A purchase order flattened for the vendor export (getPOCoreOrder), one row per line, by POID or PO number.
-- Buyer and bill-to: the dealer, i.e. the customer record of the PO's branch (the branch whose default warehouse is the
-- PO's, else the main branch), known to the vendor by the dealer's account number with it. Consumer: the customer a
-- drop-ship PO ships to. The order's references: the sales order the PO buys for and that customer's PO number. Ship via:
-- the PO processor's code for the vendor and ship method, else the ship method. Lines: the item in the vendor's purchase
-- unit (ICItemVendors), known to the dealer by item number and to the vendor by its part number; what is still ordered.
-- The order options are the dealer's: backorders and partial shipments allowed, cost changes and substitutions not.
CREATE PROCEDURE vendorexport.Order_Get
  @orderid int = NULL,
  @ordernumber nvarchar(32) = NULL
AS
BEGIN
  DECLARE @POID int, @BranchCustomerID int, @ConsumerID int, @SOID int, @ItemCount int, @ShipVia nvarchar(64)
  IF @orderid IS NOT NULL
    SELECT @POID = POID FROM POOrders WHERE POID = @orderid
  ELSE
    SELECT @POID = POID FROM POOrders WHERE PONumber = @ordernumber
  IF @POID IS NULL
    RETURN

  SELECT @BranchCustomerID = ISNULL((SELECT TOP 1 b.CustomerID FROM GLBranches b WHERE b.DefaultWarehouseID = po.WarehouseID AND b.Active = 1 ORDER BY b.BranchID),
      (SELECT TOP 1 b.CustomerID FROM GLBranches b WHERE b.Active = 1 ORDER BY b.MainBranch DESC, b.BranchID)),
    @ConsumerID = CASE WHEN po.ShipToTypeID = 2 THEN ISNULL(po.ShipToID, po.CustomerID) ELSE NULL END
  FROM POOrders po WHERE po.POID = @POID
  SELECT TOP 1 @SOID = SOID FROM POOrderDetailBins WHERE POID = @POID AND SOID IS NOT NULL ORDER BY PODetailBinID
  SELECT @ItemCount = COUNT(*) FROM POOrderDetails WHERE POID = @POID
  SELECT @ShipVia = ISNULL(s.POProcessorShipViaCode, ISNULL(m.DefaultShipViaCode, sm.ShipMethod))
  FROM POOrders po
  LEFT JOIN SHExportModulePOProcessorVendorMap m ON m.eautomateVendorID = po.VendorID
  LEFT JOIN SHExportModulePOProcessorShipMethodMap s ON s.POProcessorVendor = m.POProcessorVendor AND s.eautomateShipMethodID = po.ShipMethodID
  LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = po.ShipMethodID
  WHERE po.POID = @POID

  SELECT po.PONumber, ISNULL(so.SONumber, '') AS BuyerSONumber, ISNULL(so.PONumber, '') AS ConsumerReference,
    ISNULL(bc.CustomerName, '') AS BillToName,
    ISNULL(CASE WHEN bc.UseBillToAddress = 1 THEN bc.BillToAddress ELSE bc.Address END, '') AS BillToAddress,
    ISNULL(CASE WHEN bc.UseBillToAddress = 1 THEN bc.BillToCity ELSE bc.City END, '') AS BillToCity,
    ISNULL(CASE WHEN bc.UseBillToAddress = 1 THEN bc.BillToState ELSE bc.State END, '') AS BillToState,
    ISNULL(CASE WHEN bc.UseBillToAddress = 1 THEN bc.BillToZip ELSE bc.Zip END, '') AS BillToZip,
    ISNULL(CASE WHEN bc.UseBillToAddress = 1 THEN bc.BillToCountry ELSE bc.Country END, '') AS BillToCountry,
    ISNULL(bc.Phone1, '') AS BillToPhone,
    v.VendorAccountNumber AS BuyerSellerReference, ISNULL(bc.CustomerName, '') AS BuyerName, ISNULL(bc.Address, '') AS BuyerAddress,
    ISNULL(bc.City, '') AS BuyerCity, ISNULL(bc.State, '') AS BuyerState, ISNULL(bc.Zip, '') AS BuyerZip, ISNULL(bc.Country, '') AS BuyerCountry,
    ISNULL(bc.Email, '') AS BuyerEmail, ISNULL(bc.Phone1, '') AS BuyerPhone, ISNULL(bc.TaxNumber, '') AS BuyerTaxNumber, '' AS BuyerRemarks,
    ISNULL(cc.CustomerNumber, '') AS ConsumerBuyerReference, ISNULL(cc.CustomerName, '') AS ConsumerName, ISNULL(cc.Address, '') AS ConsumerAddress,
    ISNULL(cc.City, '') AS ConsumerCity, ISNULL(cc.State, '') AS ConsumerState, ISNULL(cc.Zip, '') AS ConsumerZip,
    ISNULL(cc.Country, '') AS ConsumerCountry, ISNULL(cc.Email, '') AS ConsumerEmail, ISNULL(cc.Phone1, '') AS ConsumerPhone,
    ISNULL(cc.TaxNumber, '') AS ConsumerTaxNumber, '' AS ConsumerRemarks,
    po.Date, ISNULL(po.ReqDate, po.Date) AS ExpectedDate,
    CONVERT(bit, 1) AS AllowBackorder, CONVERT(bit, 0) AS AllowCostChanges, CONVERT(bit, 1) AS AllowPartialShipments,
    CONVERT(bit, 0) AS AllowSubstitutions, CONVERT(bit, CASE WHEN po.ShipToTypeID = 2 THEN 1 ELSE 0 END) AS Dropship,
    po.ShipToName, po.ShipToAttn AS ShipToATTN, po.ShipToAddress, '' AS ShipToAlternate, po.ShipToCity, po.ShipToState, po.ShipToZip,
    po.ShipToCountry, ISNULL(cc.Phone1, '') AS ShipToPhone, @ItemCount AS ItemCount, po.Remarks AS OrderRemarks, ISNULL(@ShipVia, '') AS ShipVia,
    ISNULL(NULLIF(iv.PurchaseUM, ''), ISNULL(u.TextID, '')) AS OrderItemUOMTextID, CONVERT(float, ISNULL(iv.ConvFactor, 1)) AS OrderItemUOMQuantity,
    ISNULL(u.Description, '') AS OrderItemUOMDescription,
    i.Item AS OrderItemBuyerReference, ISNULL(NULLIF(iv.MfgNumber, ''), i.Item) AS OrderItemSellerReference,
    pd.Description AS OrderItemDescription, pd.DetailID AS OrderItemLineId, ISNULL(mk.Make, '') AS OrderItemMake, ISNULL(md.Model, '') AS OrderItemModel,
    CONVERT(float, pd.Quantity - pd.Canceled) AS OrderItemQuantity, pd.Notes AS OrderItemRemarks, CONVERT(float, pd.Price) AS OrderItemCost
  FROM POOrders po
  INNER JOIN APVendors v ON v.VendorID = po.VendorID
  INNER JOIN POOrderDetails pd ON pd.POID = po.POID
  INNER JOIN ICItems i ON i.ItemID = pd.ItemID
  LEFT JOIN ICItemVendors iv ON iv.ItemID = pd.ItemID AND iv.VendorID = po.VendorID
  LEFT JOIN ICUnits u ON u.ID = i.UMID
  LEFT JOIN ICModels md ON md.ModelID = i.ModelID
  LEFT JOIN ICMakes mk ON mk.MakeID = md.MakeID
  LEFT JOIN ARCustomers bc ON bc.CustomerID = @BranchCustomerID
  LEFT JOIN ARCustomers cc ON cc.CustomerID = @ConsumerID
  LEFT JOIN SOOrders so ON so.SOID = @SOID
  WHERE po.POID = @POID
  ORDER BY pd.DetailID
END
GO
