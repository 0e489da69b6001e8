-- Sales: quotes and orders (WS_Sales). Document numbers come from the registry counters of sub key Config\S/O
-- (Q quotes, SO orders) through Co_GetRegCounter, skipping numbers already in use.

-- A quote header for the customer (WS_Sales._addQuoteHeader); returns its id and number and the customer's name and address.
CREATE PROCEDURE Web_CreateQuote
  @CustomerID int,
  @BillToID int,
  @Description nvarchar(255),
  @PONumber nvarchar(32),
  @MailToID int,
  @ShipToID int,
  @ShipToATTN nvarchar(64),
  @EMail nvarchar(255),
  @QuoteID int OUTPUT,
  @CustomerName nvarchar(100) OUTPUT,
  @CustomerAddress nvarchar(255) OUTPUT,
  @CustomerCity nvarchar(50) OUTPUT,
  @CustomerState nvarchar(32) OUTPUT,
  @CustomerZip nvarchar(20) OUTPUT,
  @QuoteNumber nvarchar(32) OUTPUT
AS
BEGIN
  DECLARE @TaxCodeID int
  SET @QuoteID = 0
  SELECT @CustomerName = CustomerName, @CustomerAddress = Address, @CustomerCity = City, @CustomerState = State,
    @CustomerZip = Zip, @TaxCodeID = TaxCodeID
    FROM ARCustomers WHERE CustomerID = @CustomerID
  IF @CustomerName IS NULL
  BEGIN
    RAISERROR('Customer %d does not exist.', 16, 1, @CustomerID)
    RETURN 1
  END
  EXEC Co_GetRegCounter @vs_SubKey = 'Config\S/O', @vs_Name = 'Q', @rs_Counter = @QuoteNumber OUTPUT
  WHILE EXISTS (SELECT * FROM SOQuotes WHERE QuoteNumber = @QuoteNumber)
    EXEC Co_GetRegCounter @vs_SubKey = 'Config\S/O', @vs_Name = 'Q', @rs_Counter = @QuoteNumber OUTPUT
  INSERT INTO SOQuotes (QuoteNumber, CustomerID, BillToID, MailToID, ShipToID, ShipToATTN, EMail, TaxCodeID, Description, PONumber, Active)
    VALUES (@QuoteNumber, @CustomerID, ISNULL(NULLIF(@BillToID, 0), @CustomerID), ISNULL(NULLIF(@MailToID, 0), @CustomerID),
      ISNULL(NULLIF(@ShipToID, 0), @CustomerID), ISNULL(@ShipToATTN, ''), ISNULL(@EMail, ''), @TaxCodeID, ISNULL(@Description, ''),
      ISNULL(@PONumber, ''), 1)
  SET @QuoteID = SCOPE_IDENTITY()
END
GO

-- A quote line (WS_Sales._addQuoteDetails); equipment and contract 0 are none.
CREATE PROCEDURE WebQuote_AddDetailLine
  @CustomerID int,
  @QuoteID int,
  @DetailID int,
  @ItemID int,
  @Quantity float,
  @Price float,
  @EquipmentID int = 0,
  @ContractID int = 0,
  @LineNumber nvarchar(32) = ''
AS
BEGIN
  IF NOT EXISTS (SELECT * FROM SOQuotes WHERE QuoteID = @QuoteID)
  BEGIN
    RAISERROR('Sales quote %d does not exist.', 16, 1, @QuoteID)
    RETURN 1
  END
  INSERT INTO SOQuoteDetails (QuoteID, DetailID, ItemID, Price, Quantity, EquipmentID, ContractID, LineNumber)
    VALUES (@QuoteID, @DetailID, @ItemID, ISNULL(@Price, 0), ISNULL(@Quantity, 0), NULLIF(@EquipmentID, 0), NULLIF(@ContractID, 0),
      ISNULL(@LineNumber, ''))
END
GO

-- Finishes a quote once its lines are in: it is active and listed as changed now.
CREATE PROCEDURE SO_PostQuote
  @vi_QuoteID int
AS
BEGIN
  UPDATE SOQuotes SET Active = 1, LastUpdate = GETDATE() WHERE QuoteID = @vi_QuoteID
END
GO

-- A sales-order header (WS_Sales._addOrderHeader) with the customer's defaults: ship-to address from the ship-to customer unless
-- given, mail-to from the bill-to customer, tax code, terms, ship method and branch. @SONumber '' takes the next number; the
-- number is handed back in @SONumber. @BillToID/@ShipToID -1 (or 0) are the customer; dates of 1753-01-01 are none.
CREATE PROCEDURE WS_SOAdd
  @SOID int OUTPUT,
  @SONumber nvarchar(32) OUTPUT,
  @CustomerID int,
  @SalesRepID int = NULL,
  @Description nvarchar(255) = '',
  @OrderTypeID int = 1,
  @OnHoldCodeID int = NULL,
  @Date datetime = NULL,
  @ReqDate datetime = NULL,
  @PONumber nvarchar(64) = '',
  @CustomShipToProvided bit = 0,
  @BillToID int = -1,
  @ShipToID int = -1,
  @ShipToAttn nvarchar(64) = NULL,
  @ShipToAddress nvarchar(255) = NULL,
  @ShipToCity nvarchar(50) = NULL,
  @ShipToState nvarchar(32) = NULL,
  @ShipToZip nvarchar(20) = NULL,
  @ShipToCountry nvarchar(50) = NULL,
  @Freight float = NULL,
  @BilledFreight float = NULL,
  @WarehouseID int = NULL,
  @BranchID int = NULL
AS
BEGIN
  DECLARE @TaxCodeID int, @TermID int, @ShipMethodID int, @CustBranchID int, @Found int
  SET @SOID = 0
  SET @SONumber = LTRIM(RTRIM(ISNULL(@SONumber, '')))
  SELECT @Found = CustomerID, @TaxCodeID = TaxCodeID, @TermID = TermID, @ShipMethodID = ShipMethodID, @CustBranchID = BranchID
    FROM ARCustomers WHERE CustomerID = @CustomerID
  IF @Found IS NULL
  BEGIN
    RAISERROR('Customer %d does not exist.', 16, 1, @CustomerID)
    RETURN 1
  END
  IF ISNULL(@BillToID, -1) <= 0 SET @BillToID = @CustomerID
  IF ISNULL(@ShipToID, -1) <= 0 SET @ShipToID = @CustomerID
  IF @Date IS NULL OR @Date <= '1753-01-01' SET @Date = GETDATE()
  IF @ReqDate <= '1753-01-01' SET @ReqDate = NULL
  IF @SONumber = ''
  BEGIN
    EXEC Co_GetRegCounter @vs_SubKey = 'Config\S/O', @vs_Name = 'SO', @rs_Counter = @SONumber OUTPUT
    WHILE EXISTS (SELECT * FROM SOOrders WHERE SONumber = @SONumber)
      EXEC Co_GetRegCounter @vs_SubKey = 'Config\S/O', @vs_Name = 'SO', @rs_Counter = @SONumber OUTPUT
  END
  ELSE IF EXISTS (SELECT * FROM SOOrders WHERE SONumber = @SONumber)
  BEGIN
    RAISERROR('Sales order number %s is already used.', 16, 1, @SONumber)
    RETURN 1
  END

  INSERT INTO SOOrders (SONumber, CustomerID, BillToID, LocationID, MailToID, SalesRepID, Description, Date, ReqDate,
      ShipToATTN, ShipToName, ShipToAddress, ShipToCity, ShipToState, ShipToZip, ShipToCountry,
      MailToAttn, MailToName, MailToAddress, MailToCity, MailToState, MailToZip, MailToCountry,
      PONumber, Freight, BilledFreight, TaxCodeID, OrderTypeID, StatusID, OnHold, OnHoldCodeID, TermID, ShipMethodID, WarehouseID, BranchID)
    SELECT @SONumber, @CustomerID, @BillToID, @ShipToID, @BillToID, @SalesRepID, ISNULL(@Description, ''), @Date, @ReqDate,
      ISNULL(@ShipToAttn, s.Attn), s.CustomerName, ISNULL(@ShipToAddress, s.Address), ISNULL(@ShipToCity, s.City),
      ISNULL(@ShipToState, s.State), ISNULL(@ShipToZip, s.Zip), ISNULL(@ShipToCountry, s.Country),
      b.Attn, b.CustomerName, b.Address, b.City, b.State, b.Zip, b.Country,
      REPLACE(ISNULL(@PONumber, ''), '''''', ''''), ISNULL(@Freight, 0), ISNULL(@BilledFreight, 0), @TaxCodeID, ISNULL(@OrderTypeID, 1), 1,
      CASE WHEN @OnHoldCodeID IS NULL THEN 0 ELSE 1 END, @OnHoldCodeID, @TermID, @ShipMethodID, NULLIF(@WarehouseID, 0),
      ISNULL(NULLIF(@BranchID, 0), @CustBranchID)
    FROM ARCustomers s, ARCustomers b WHERE s.CustomerID = @ShipToID AND b.CustomerID = @BillToID
  SET @SOID = SCOPE_IDENTITY()
  IF @SOID IS NULL
  BEGIN
    SET @SOID = 0
    RAISERROR('The bill-to or ship-to customer of the sales order does not exist.', 16, 1)
    RETURN 1
  END
END
GO

-- A sales-order line (WS_Sales._addOrderDetails) and the bin it is stocked from (SOOrderDetailBins): @ShipToTypeID 2 ships from
-- the vendor (stocking code 3, drop-ship), else from stock. The warehouse is @CurrentWareHouseID, or with 0 the default one;
-- the bin is @DefaultBinID when it is in that warehouse, else the warehouse's first bin.
CREATE PROCEDURE WS_SODetailAdd
  @SODetailBinID int = 0,
  @SOID int,
  @DetailID int,
  @ItemID int,
  @EquipmentNumber nvarchar(32) = NULL,
  @Quantity float,
  @Price float,
  @ShipToTypeID int = 1,
  @CurrentWareHouseID int = 0,
  @DefaultWareHouseID int = 1,
  @DefaultBinID int = 1,
  @Description nvarchar(255) = '',
  @optOutCost float = NULL,
  @Remarks nvarchar(max) = NULL
AS
BEGIN
  DECLARE @ItemDescription nvarchar(255), @Cost money, @EquipmentID int, @WarehouseID int, @BinID int, @BinFound int
  SELECT @ItemDescription = Description, @Cost = Cost FROM ICItems WHERE ItemID = @ItemID
  IF @ItemDescription IS NULL
  BEGIN
    RAISERROR('Item %d does not exist.', 16, 1, @ItemID)
    RETURN 1
  END
  IF NOT EXISTS (SELECT * FROM SOOrders WHERE SOID = @SOID)
  BEGIN
    RAISERROR('Sales order %d does not exist.', 16, 1, @SOID)
    RETURN 1
  END
  IF ISNULL(@EquipmentNumber, '') <> ''
  BEGIN
    SELECT @EquipmentID = EquipmentID FROM SCEquipments WHERE EquipmentNumber = @EquipmentNumber
    IF @EquipmentID IS NULL
    BEGIN
      RAISERROR('Equipment %s does not exist.', 16, 1, @EquipmentNumber)
      RETURN 1
    END
  END

  INSERT INTO SOOrderDetails (SOID, DetailID, ItemID, Description, Price, Quantity, CalculatedOutCost, EquipmentID, Notes, LineNumber, SortOrder)
    VALUES (@SOID, @DetailID, @ItemID, CASE WHEN ISNULL(@Description, '') = '' THEN @ItemDescription ELSE @Description END,
      ISNULL(@Price, 0), ISNULL(@Quantity, 0), ISNULL(@optOutCost, @Cost), @EquipmentID, ISNULL(@Remarks, ''),
      CONVERT(nvarchar(32), @DetailID), @DetailID)

  SET @WarehouseID = CASE WHEN ISNULL(@CurrentWareHouseID, 0) > 0 THEN @CurrentWareHouseID ELSE ISNULL(@DefaultWareHouseID, 1) END
  SELECT @BinFound = BinID FROM ICBins WHERE BinID = ISNULL(@DefaultBinID, 1) AND WarehouseID = @WarehouseID
  IF @BinFound IS NULL
    SELECT TOP 1 @BinFound = BinID FROM ICBins WHERE WarehouseID = @WarehouseID ORDER BY BinID
  SET @BinID = ISNULL(@BinFound, ISNULL(@DefaultBinID, 1))
  INSERT INTO SOOrderDetailBins (SOID, DetailID, WarehouseID, BinID, StockingCodeID)
    VALUES (@SOID, @DetailID, @WarehouseID, @BinID, CASE WHEN @ShipToTypeID = 2 THEN 3 ELSE 1 END)
  SET @SODetailBinID = SCOPE_IDENTITY()
END
GO

-- Posts a sales order once its lines are in (WS_Sales.addSalesOrder): each open stocked line is allocated what its item has
-- available (on hand less allocated) and back-orders the rest; drop-ship lines (stocking code 3) back-order all of it, lines
-- of items that are not inventoried nothing. The order's total is its lines, less discount, plus tax and billed freight.
CREATE PROCEDURE SO_PostOrder
  @vi_SOID int,
  @vi_GroupReservationID int = 0
AS
BEGIN
  DECLARE @DetailID int, @ItemID int, @Open float, @Available float, @Allocate float, @Inventoried int, @DropShip int
  IF NOT EXISTS (SELECT * FROM SOOrders WHERE SOID = @vi_SOID)
  BEGIN
    RAISERROR('Sales order %d does not exist.', 16, 1, @vi_SOID)
    RETURN 1
  END
  SET @DetailID = 0
  WHILE 1 = 1
  BEGIN
    SET @ItemID = NULL
    SELECT TOP 1 @DetailID = DetailID, @ItemID = ItemID, @Open = Quantity - Shipped - Canceled
      FROM SOOrderDetails WHERE SOID = @vi_SOID AND DetailID > @DetailID ORDER BY DetailID
    IF @ItemID IS NULL BREAK
    SELECT @Inventoried = CASE WHEN InventoryCodeID IS NULL THEN 0 ELSE 1 END, @Available = OnHandQty - Allocated
      FROM ICItems WHERE ItemID = @ItemID
    SET @DropShip = 0
    IF EXISTS (SELECT * FROM SOOrderDetailBins WHERE SOID = @vi_SOID AND DetailID = @DetailID AND StockingCodeID = 3) SET @DropShip = 1
    IF @Open < 0 SET @Open = 0
    IF @Inventoried = 0
      UPDATE SOOrderDetails SET BackOrdered = 0 WHERE SOID = @vi_SOID AND DetailID = @DetailID
    ELSE IF @DropShip = 1
      UPDATE SOOrderDetails SET BackOrdered = @Open WHERE SOID = @vi_SOID AND DetailID = @DetailID
    ELSE
    BEGIN
      SET @Allocate = CASE WHEN @Available <= 0 THEN 0 WHEN @Available < @Open THEN @Available ELSE @Open END
      UPDATE ICItems SET Allocated = Allocated + @Allocate WHERE ItemID = @ItemID
      UPDATE SOOrderDetails SET BackOrdered = @Open - @Allocate WHERE SOID = @vi_SOID AND DetailID = @DetailID
    END
  END
  UPDATE SOOrders SET Total = ISNULL((SELECT SUM(ROUND(d.Price * d.Quantity, 2)) FROM SOOrderDetails d WHERE d.SOID = @vi_SOID), 0)
      - Discount + Tax + BilledFreight, LastUpdate = GETDATE()
    WHERE SOID = @vi_SOID
END
GO

-- A custom-property value of a record of a tracking group (WS_Sales._addCustomProperties): group 12 is sales orders
-- (SOOrderCustomProperties, @LinkID = SOID). @CustomPropertyID 0 adds the value, else changes that one.
CREATE PROCEDURE SH_InsertCustomProperty
  @OUTCustomPropertyID int OUTPUT,
  @CustomPropertyID int = 0,
  @ShTrackingGroupID int = 12,
  @LinkID int,
  @ShAttributeID int,
  @IDVal int = NULL,
  @TextVal nvarchar(255) = '',
  @Required bit = 0,
  @CreatorID nvarchar(8) = 'Admin'
AS
BEGIN
  SET @OUTCustomPropertyID = 0
  IF @ShTrackingGroupID <> 12
  BEGIN
    RAISERROR('Custom properties of tracking group %d are not kept.', 16, 1, @ShTrackingGroupID)
    RETURN 1
  END
  IF ISNULL(@CustomPropertyID, 0) > 0
  BEGIN
    UPDATE SOOrderCustomProperties SET TextVal = ISNULL(@TextVal, ''), IDVal = @IDVal, Required = ISNULL(@Required, 0)
      WHERE SOCustomPropertyID = @CustomPropertyID
    SET @OUTCustomPropertyID = @CustomPropertyID
  END
  ELSE
  BEGIN
    INSERT INTO SOOrderCustomProperties (SOID, ShAttributeID, TextVal, IDVal, Required, CreatorID)
      VALUES (@LinkID, @ShAttributeID, ISNULL(@TextVal, ''), @IDVal, ISNULL(@Required, 0), @CreatorID)
    SET @OUTCustomPropertyID = SCOPE_IDENTITY()
  END
END
GO
