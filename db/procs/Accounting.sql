-- Accounting: applying unapplied A/R receipts (sales-order deposits) to invoices (WS_Accounts.cs).
-- A receipt's unapplied money sits, negative, in OpenAmount of its ledger row (ARReceipts.ReceivablePayableID); an invoice's
-- open amount is OpenAmount of its ledger row (ARInvoices.ReceivablePayableID). Applying makes an "apply" receipt
-- (ReceiptType AI, TransactionTypeID 26, AppliedID the receipt applied) whose lines (ARReceiptDetails) name the invoices;
-- posting it moves both open amounts, records the applications (ARAPReceivablePayableApplications) and posts its G/L entry.

-- Deposits taken on sales orders (ARReceipts.SOID) that still have unapplied money, against the open invoices made from
-- those orders (SOFulfills.InvoiceID), one row per receipt and invoice, ordered by receipt. ApplyAmount shares each
-- receipt's money out over its invoices in invoice order, never more than an invoice has open.
CREATE PROCEDURE WS_ARReceipt_GetUnappliedSOPaymentsReadyToApply
AS
BEGIN
  DECLARE @t TABLE (RowID int IDENTITY(1,1), ReceiptID int, SOID int, InvoiceID int, InvoiceDueAmount money, ReceiptOpenAmount money, ApplyAmount money)
  DECLARE @row int, @rows int, @receiptID int, @invoiceID int, @left money, @due money

  INSERT INTO @t (ReceiptID, SOID, InvoiceID, InvoiceDueAmount, ReceiptOpenAmount, ApplyAmount)
    SELECT r.ReceiptID, r.SOID, i.InvoiceID, irp.OpenAmount, -rrp.OpenAmount, 0
    FROM ARReceipts r
    INNER JOIN ARAPReceivablePayables rrp ON rrp.ReceivablePayableID = r.ReceivablePayableID
    INNER JOIN ARInvoices i ON i.InvoiceID IN (SELECT f.InvoiceID FROM SOFulfills f WHERE f.SOID = r.SOID)
    INNER JOIN ARAPReceivablePayables irp ON irp.ReceivablePayableID = i.ReceivablePayableID
    WHERE r.SOID IS NOT NULL AND rrp.OpenAmount < 0 AND irp.OpenAmount > 0 AND i.Void = 0
    ORDER BY r.ReceiptID, i.InvoiceID

  SELECT @row = 1, @rows = COUNT(*) FROM @t
  WHILE @row <= @rows
  BEGIN
    SELECT @receiptID = ReceiptID, @invoiceID = InvoiceID, @left = ReceiptOpenAmount, @due = InvoiceDueAmount FROM @t WHERE RowID = @row
    SELECT @left = @left - ISNULL(SUM(ApplyAmount), 0) FROM @t WHERE ReceiptID = @receiptID AND RowID < @row
    SELECT @due = @due - ISNULL(SUM(ApplyAmount), 0) FROM @t WHERE InvoiceID = @invoiceID AND RowID < @row
    UPDATE @t SET ApplyAmount = CASE WHEN @left < @due THEN @left ELSE @due END WHERE RowID = @row
    SET @row = @row + 1
  END

  SELECT ReceiptID, SOID, InvoiceID, InvoiceDueAmount, ReceiptOpenAmount, ApplyAmount FROM @t WHERE ApplyAmount > 0 ORDER BY RowID
END
GO

-- A new apply receipt that spends the unapplied money of receipt @vi_ApplyReceiptID: @vm_Amount in all, on @vd_Date (none:
-- today), numbered from the A/R receipt counter (Config\A/R, R). Its lines come from WS_ARReceiptDetail_Insert; WS_ARReceipt_Post posts it.
CREATE PROCEDURE WS_ARReceiptApply_Insert
  @ri_ReceiptID int OUTPUT,
  @vi_ApplyReceiptID int,
  @vd_Date datetime = NULL,
  @vs_Description nvarchar(255) = NULL,
  @vm_Amount money = 0,
  @vs_UserID nvarchar(8) = NULL
AS
BEGIN
  DECLARE @customerID int, @soID int, @rpID int, @unappliedGLID int, @branchID int, @divisionID int, @groupID int, @appliedNumber nvarchar(32)
  DECLARE @number nvarchar(255), @datePeriod int, @postPeriod int, @period int, @lastEnd datetime

  SET @ri_ReceiptID = NULL
  SELECT @customerID = CustomerID, @soID = SOID, @rpID = ReceivablePayableID, @unappliedGLID = UnappliedGLID, @branchID = BranchID,
    @divisionID = DivisionID, @groupID = BalanceSheetGroupID, @appliedNumber = ReceiptNumber
    FROM ARReceipts WHERE ReceiptID = @vi_ApplyReceiptID
  IF @appliedNumber IS NULL
  BEGIN
    RAISERROR('A/R receipt %d does not exist.', 16, 1, @vi_ApplyReceiptID)
    RETURN
  END
  IF @rpID IS NULL
  BEGIN
    RAISERROR('A/R receipt %s has no unapplied money to apply.', 16, 1, @appliedNumber)
    RETURN
  END
  IF @vd_Date IS NULL OR @vd_Date <= '17530101'
    SET @vd_Date = CONVERT(datetime, CONVERT(nvarchar(10), GETDATE(), 120))

  -- The period of the date (GLPeriods, else yyyymm), moved up to the A/R post period (its first open period).
  SET @datePeriod = NULL
  SELECT @datePeriod = Period FROM GLPeriods WHERE StartDate <= @vd_Date AND EndDate >= @vd_Date
  IF @datePeriod IS NULL
    SET @datePeriod = YEAR(@vd_Date) * 100 + MONTH(@vd_Date)
  SELECT @postPeriod = MIN(Period) FROM GLPeriods WHERE ARClosed = 0
  IF @postPeriod IS NULL
  BEGIN
    SELECT @lastEnd = DATEADD(day, 1, MAX(EndDate)) FROM GLPeriods
    SET @postPeriod = 0
    IF @lastEnd IS NOT NULL
      SELECT @postPeriod = ISNULL(MIN(Period), YEAR(@lastEnd) * 100 + MONTH(@lastEnd)) FROM GLPeriods WHERE StartDate <= @lastEnd AND EndDate >= @lastEnd
  END
  SET @period = CASE WHEN @datePeriod < @postPeriod THEN @postPeriod ELSE @datePeriod END

  EXEC Co_GetRegCounter @vs_UserID, NULL, 'Config\A/R', 'R', @number OUTPUT

  INSERT INTO ARReceipts (ReceiptNumber, SOID, ReceiptType, TransactionTypeID, CustomerID, TransDate, DatePeriod, Period, Description, Method,
      Amount, Fee, Unapplied, GLID, UnappliedGLID, BranchID, DivisionID, BalanceSheetGroupID, AppliedID, AppliedReceivablePayableID, CreatorID)
    VALUES (LTRIM(RTRIM(@number)), @soID, 'AI', 26, @customerID, @vd_Date, @datePeriod, @period,
      CASE WHEN ISNULL(@vs_Description, '') = '' THEN 'Applies receipt ' + @appliedNumber ELSE @vs_Description END, '',
      ISNULL(@vm_Amount, 0), 0, 0, @unappliedGLID, @unappliedGLID, @branchID, @divisionID, @groupID, @vi_ApplyReceiptID, @rpID, @vs_UserID)
  SET @ri_ReceiptID = SCOPE_IDENTITY()
END
GO

-- A line of an apply receipt not yet posted: @vm_Amount of its money (and the term discount @vm_TermDiscount) on invoice @vi_InvoiceID.
CREATE PROCEDURE WS_ARReceiptDetail_Insert
  @ri_DetailID int OUTPUT,
  @vi_ReceiptID int,
  @vi_InvoiceID int,
  @vm_Amount money,
  @vm_TermDiscount money = 0
AS
BEGIN
  DECLARE @receiptNumber nvarchar(32), @posted int, @invoiceNumber nvarchar(32), @invoiceRPID int, @open money, @glID int
  DECLARE @discountGLID int, @discountDeptID int

  SET @ri_DetailID = NULL
  SELECT @receiptNumber = ReceiptNumber, @posted = ISNULL(ReceivablePayableID, JournalID) FROM ARReceipts WHERE ReceiptID = @vi_ReceiptID
  IF @receiptNumber IS NULL
  BEGIN
    RAISERROR('A/R receipt %d does not exist.', 16, 1, @vi_ReceiptID)
    RETURN
  END
  IF @posted IS NOT NULL
  BEGIN
    RAISERROR('A/R receipt %s is already posted.', 16, 1, @receiptNumber)
    RETURN
  END
  SELECT @invoiceNumber = i.InvoiceNumber, @invoiceRPID = i.ReceivablePayableID, @open = rp.OpenAmount, @glID = ISNULL(rp.GLID, i.GLID)
    FROM ARInvoices i LEFT JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = i.ReceivablePayableID
    WHERE i.InvoiceID = @vi_InvoiceID
  IF @invoiceNumber IS NULL
  BEGIN
    RAISERROR('A/R invoice %d does not exist.', 16, 1, @vi_InvoiceID)
    RETURN
  END
  IF @open IS NULL
  BEGIN
    RAISERROR('A/R invoice %s is not in the receivable ledger.', 16, 1, @invoiceNumber)
    RETURN
  END

  SELECT @discountGLID = CONVERT(int, Value) FROM CoRegValues WHERE ISNULL(ParentID, 0) = 0 AND SubKey = 'Config\A/R' AND Name = 'ARTermDiscountGLID'
  SELECT @discountDeptID = CONVERT(int, Value) FROM CoRegValues WHERE ISNULL(ParentID, 0) = 0 AND SubKey = 'Config\A/R' AND Name = 'ARTermDiscountDeptID'

  INSERT INTO ARReceiptDetails (ReceiptID, InvoiceID, Amount, TermDiscount, OpenAmount, GLID, TermDiscountGLID, TermDiscountDeptID, TaxAdjustment)
    VALUES (@vi_ReceiptID, @vi_InvoiceID, ISNULL(@vm_Amount, 0), ISNULL(@vm_TermDiscount, 0), @open, @glID,
      CASE WHEN @discountGLID > 0 THEN @discountGLID END, CASE WHEN @discountDeptID > 0 THEN @discountDeptID END, 0)
  SET @ri_DetailID = SCOPE_IDENTITY()
END
GO

-- Posts an apply receipt: its lines must add up to its Amount, spend no more than the applied receipt has unapplied and pay
-- no invoice more than it has open. Lowers each invoice's open amount by the line's amount and term discount, raises the
-- applied receipt's (negative) open amount by what was spent, records the applications, and posts the G/L entry: the
-- unapplied account debited with what was spent, each invoice's A/R account credited, the discount account debited.
CREATE PROCEDURE WS_ARReceipt_Post
  @vi_ReceiptID int
AS
BEGIN
  DECLARE @number nvarchar(32), @type nvarchar(2), @posted int, @customerID int, @date datetime, @datePeriod int, @period int
  DECLARE @description nvarchar(255), @amount money, @appliedID int, @appliedRPID int, @unappliedGLID int, @branchID int, @divisionID int
  DECLARE @groupID int, @creatorID nvarchar(8), @unapplied money, @applied money, @lines int, @msg nvarchar(400), @invoiceNumber nvarchar(32)
  DECLARE @rpID int, @journalID int, @detailID int, @applyToID int, @lineAmount money, @lineDiscount money, @applicationID int

  SELECT @number = ReceiptNumber, @type = ReceiptType, @posted = ISNULL(ReceivablePayableID, JournalID), @customerID = CustomerID,
    @date = TransDate, @datePeriod = DatePeriod, @period = Period, @description = Description, @amount = Amount, @appliedID = AppliedID,
    @appliedRPID = AppliedReceivablePayableID, @unappliedGLID = UnappliedGLID, @branchID = BranchID, @divisionID = DivisionID,
    @groupID = BalanceSheetGroupID, @creatorID = CreatorID
    FROM ARReceipts WHERE ReceiptID = @vi_ReceiptID
  IF @number IS NULL
  BEGIN
    RAISERROR('A/R receipt %d does not exist.', 16, 1, @vi_ReceiptID)
    RETURN
  END
  IF @posted IS NOT NULL
  BEGIN
    RAISERROR('A/R receipt %s is already posted.', 16, 1, @number)
    RETURN
  END
  IF @type <> 'AI' OR @appliedRPID IS NULL
  BEGIN
    RAISERROR('A/R receipt %s applies no receipt''s unapplied money.', 16, 1, @number)
    RETURN
  END
  IF EXISTS (SELECT * FROM GLPeriods WHERE Period = @period AND ARClosed = 1)
  BEGIN
    RAISERROR('A/R period %d is closed.', 16, 1, @period)
    RETURN
  END

  SELECT @lines = COUNT(*), @applied = ISNULL(SUM(Amount), 0) FROM ARReceiptDetails WHERE ReceiptID = @vi_ReceiptID
  IF @lines = 0
  BEGIN
    RAISERROR('A/R receipt %s has no lines.', 16, 1, @number)
    RETURN
  END
  IF @applied <> @amount
  BEGIN
    SET @msg = 'The lines of A/R receipt ' + @number + ' apply ' + CONVERT(nvarchar(30), @applied) + ', not its amount ' + CONVERT(nvarchar(30), @amount) + '.'
    RAISERROR(@msg, 16, 1)
    RETURN
  END
  SELECT @unapplied = -OpenAmount FROM ARAPReceivablePayables WHERE ReceivablePayableID = @appliedRPID
  IF @applied > ISNULL(@unapplied, 0)
  BEGIN
    SET @msg = 'A/R receipt ' + @number + ' applies ' + CONVERT(nvarchar(30), @applied) + ' but the receipt it applies has only ' + CONVERT(nvarchar(30), ISNULL(@unapplied, 0)) + ' unapplied.'
    RAISERROR(@msg, 16, 1)
    RETURN
  END
  SET @invoiceNumber = NULL
  SELECT TOP 1 @invoiceNumber = i.InvoiceNumber
    FROM ARReceiptDetails d INNER JOIN ARInvoices i ON i.InvoiceID = d.InvoiceID
    INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = i.ReceivablePayableID
    WHERE d.ReceiptID = @vi_ReceiptID
    GROUP BY i.InvoiceNumber, rp.OpenAmount
    HAVING SUM(d.Amount + d.TermDiscount) > rp.OpenAmount
  IF @invoiceNumber IS NOT NULL
  BEGIN
    RAISERROR('A/R receipt %s applies more than invoice %s has open.', 16, 1, @number, @invoiceNumber)
    RETURN
  END
  IF NOT EXISTS (SELECT * FROM GLAccounts WHERE AccountID = @unappliedGLID)
     OR EXISTS (SELECT * FROM ARReceiptDetails d WHERE d.ReceiptID = @vi_ReceiptID
       AND (NOT EXISTS (SELECT * FROM GLAccounts a WHERE a.AccountID = d.GLID)
         OR (d.TermDiscount <> 0 AND NOT EXISTS (SELECT * FROM GLAccounts a WHERE a.AccountID = d.TermDiscountGLID))))
  BEGIN
    RAISERROR('A/R receipt %s names a G/L account that does not exist.', 16, 1, @number)
    RETURN
  END

  -- The receipt's own ledger row: it brings no money of its own, it spends the applied receipt's.
  INSERT INTO ARAPReceivablePayables (BaseTypeID, Reference, TransactionTypeID, CustomerID, Date, Period, Amount, OpenAmount, GLID, BranchID, DivisionID,
      MasterReceivablePayableID, CreatorID)
    VALUES (2, @number, 26, @customerID, @date, @period, 0, 0, @unappliedGLID, @branchID, @divisionID, @appliedRPID, @creatorID)
  SET @rpID = SCOPE_IDENTITY()

  INSERT INTO GLJournals (Module, TransDate, DatePeriod, Period, Description, Reference, CreatorID)
    VALUES ('A/R', @date, @datePeriod, @period, @description, @number, @creatorID)
  SET @journalID = SCOPE_IDENTITY()
  INSERT INTO GLJournalDetails (JournalID, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Description, Amount)
    VALUES (@journalID, @unappliedGLID, @branchID, @divisionID, @groupID, @customerID, @description, @applied)

  SET @detailID = 0
  WHILE 1 = 1
  BEGIN
    SET @applyToID = NULL
    SELECT TOP 1 @detailID = d.DetailID, @applyToID = i.ReceivablePayableID, @lineAmount = d.Amount, @lineDiscount = d.TermDiscount
      FROM ARReceiptDetails d INNER JOIN ARInvoices i ON i.InvoiceID = d.InvoiceID
      WHERE d.ReceiptID = @vi_ReceiptID AND d.DetailID > @detailID ORDER BY d.DetailID
    IF @applyToID IS NULL
      BREAK

    INSERT INTO ARAPReceivablePayableApplications (ReceivablePayableID, MasterReceivablePayableID, ApplyToReceivablePayableID, ApplyToBaseTypeID,
        IsMasterUnapplied, Date, Period, Amount, TermDiscount)
      SELECT @rpID, @rpID, @applyToID, BaseTypeID, 0, @date, @period, -@lineAmount, -@lineDiscount
      FROM ARAPReceivablePayables WHERE ReceivablePayableID = @applyToID
    SET @applicationID = SCOPE_IDENTITY()
    UPDATE ARAPReceivablePayables SET OpenAmount = OpenAmount - (@lineAmount + @lineDiscount) WHERE ReceivablePayableID = @applyToID
    UPDATE ARReceiptDetails SET ReceivablePayableApplicationID = @applicationID,
      OpenAmount = (SELECT OpenAmount FROM ARAPReceivablePayables WHERE ReceivablePayableID = @applyToID)
      WHERE DetailID = @detailID

    INSERT INTO GLJournalDetails (JournalID, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Description, Amount)
      SELECT @journalID, d.GLID, ISNULL(rp.BranchID, @branchID), ISNULL(rp.DivisionID, @divisionID),
        ISNULL((SELECT g.BalanceSheetGroupID FROM GLBalanceSheetGroupDetails g WHERE g.BranchID = ISNULL(rp.BranchID, @branchID) AND g.DivisionID = ISNULL(rp.DivisionID, @divisionID)), @groupID),
        @customerID, @description, -(@lineAmount + @lineDiscount)
      FROM ARReceiptDetails d INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = @applyToID WHERE d.DetailID = @detailID
    IF @lineDiscount <> 0
      INSERT INTO GLJournalDetails (JournalID, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Description, Amount)
        SELECT @journalID, TermDiscountGLID, TermDiscountDeptID, @branchID, @divisionID, @groupID, @customerID, @description, @lineDiscount
        FROM ARReceiptDetails WHERE DetailID = @detailID
  END

  -- The draw on the applied receipt's unapplied money.
  INSERT INTO ARAPReceivablePayableApplications (ReceivablePayableID, MasterReceivablePayableID, ApplyToReceivablePayableID, ApplyToBaseTypeID,
      IsMasterUnapplied, Date, Period, Amount, TermDiscount)
    VALUES (@rpID, @appliedRPID, @appliedRPID, 2, 0, @date, @period, @applied, 0)
  UPDATE ARAPReceivablePayables SET OpenAmount = OpenAmount + @applied WHERE ReceivablePayableID = @appliedRPID
  UPDATE ARReceipts SET Unapplied = Unapplied - @applied, LastUpdate = GETDATE() WHERE ReceiptID = @appliedID

  UPDATE ARReceipts SET ReceivablePayableID = @rpID, JournalID = @journalID, LastUpdate = GETDATE() WHERE ReceiptID = @vi_ReceiptID
END
GO
