using System;
using System.Globalization;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>
    /// An A/R receipt (ARReceipts): money received from a customer (ReceiptType R) or a credit applied to invoices (AI).
    /// Its lines apply amounts to invoices; what they leave of Amount stays unapplied on the receipt's own ledger document
    /// (ReceivablePayable). CoAR.PostReceipt saves it with its G/L entry.
    /// </summary>
    public class CoARReceipt
    {
        /// <summary>ShTransactionTypes of the receipt types.</summary>
        const int TT_RECEIPT = 25, TT_CREDIT_APPLICATION = 26;

        readonly CoCollection<CoShDepositDetail> _details = new CoCollection<CoShDepositDetail>();

        public int ReceiptID { get; private set; }
        /// <summary>"(Next)" or empty: numbered when posted from the A/R receipt counter (R, the one callers number receipts with).</summary>
        public string ReceiptNumber { get; set; }
        public string ReceiptType { get; set; }
        public int TransactionTypeID { get; private set; }
        public int CustomerID { get; set; }
        public DateTime TransDate { get; set; }
        public int DatePeriod { get; set; }
        public int Period { get; set; }
        public string Description { get; set; }
        /// <summary>CH check, CC card, EFT, CA cash.</summary>
        public string Method { get; set; }
        public string CheckNumber { get; set; }
        public DateTime CheckDate { get; set; }
        public string CardNumber { get; set; }
        public string EFTReference { get; set; }
        public int ChargeAccountID { get; private set; }
        public int ChargeAccountTransactionID { get; private set; }
        public currency Amount { get; set; }
        /// <summary>The card or bank fee kept from Amount, posted to FeeGLID.</summary>
        public currency Fee { get; set; }
        /// <summary>The account the money goes to.</summary>
        public int GLID { get; set; }
        /// <summary>The account what the lines leave unapplied goes to.</summary>
        public int UnappliedGLID { get; set; }
        public int FeeGLID { get; set; }
        public int FeeDeptID { get; set; }
        public int BranchID { get; set; }
        public int DivisionID { get; set; }
        public int BalanceSheetGroupID { get; set; }
        public int AppliedID { get; set; }
        /// <summary>The ledger document whose unapplied credit the receipt spends (e.g. a credit memo's).</summary>
        public int AppliedReceivablePayableID { get; set; }
        /// <summary>The receipt's own ledger document; saved when the receipt is posted.</summary>
        public CoARAPReceivablePayable ReceivablePayable { get; private set; }
        /// <summary>What the lines leave of Amount, set when the receipt is posted.</summary>
        public currency Unapplied { get; private set; }
        public int JournalID { get; private set; }

        public CoCollection<CoShDepositDetail> Details
        {
            get { return _details; }
        }

        public CoARReceipt()
        {
            ReceiptNumber = Description = Method = CheckNumber = CardNumber = EFTReference = "";
            ReceiptType = "R";
            TransDate = DateTime.Today;
            CheckDate = Basic.DateNull;
            ReceiptID = CustomerID = GLID = UnappliedGLID = FeeGLID = FeeDeptID = BranchID = DivisionID = BalanceSheetGroupID = Basic.IDNull;
            AppliedID = AppliedReceivablePayableID = ChargeAccountID = ChargeAccountTransactionID = JournalID = Basic.IDNull;
            ReceivablePayable = new CoARAPReceivablePayable();
            ReceivablePayable.BaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.BT_UNAPPLIED;
        }

        /// <summary>A new line; withApplication: one that applies to an invoice (else it goes straight to its GLID). Add it to Details.</summary>
        public CoShDepositDetail CreateDepositDetail(bool withApplication)
        {
            return new CoShDepositDetail(withApplication);
        }

        /// <summary>Takes the card of the charge made on the sales order the invoice was filled from, if there was one.</summary>
        public void LoadChargeAccountInfoFromInvoiceID(int invoiceID)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT TOP 1 t.ChargeAccountTransactionID, t.ChargeAccountID, t.CardNumber FROM SOFulfills f ");
            ss.Append("INNER JOIN SOOrderChargeTransactions sct ON sct.SOID = f.SOID ");
            ss.Append("INNER JOIN ARChargeAccountTransactions t ON t.ChargeAccountTransactionID = sct.ChargeAccountTransactionID ");
            ss.Append("WHERE f.InvoiceID = [@InvoiceID] ORDER BY sct.CreateDate DESC");
            ss.addInt("@InvoiceID", invoiceID);
            Results rs;
            if (Connection.ExecuteSQLStringWithRs(ss, out rs))
            {
                ChargeAccountTransactionID = rs.FieldValueInt("ChargeAccountTransactionID");
                ChargeAccountID = rs.NZFieldValueID("ChargeAccountID");
                CardNumber = rs.NZFieldValueString("CardNumber");
            }
            Connection.CloseResults(rs);
        }

        /// <summary>The transaction type of ReceiptType: R a receipt, AI a credit applied to invoices.</summary>
        public void SetTransactionType()
        {
            switch (ReceiptType)
            {
                case "R":
                    TransactionTypeID = TT_RECEIPT;
                    break;
                case "AI":
                    TransactionTypeID = TT_CREDIT_APPLICATION;
                    break;
                default:
                    throw new InformationalException("Receipt type '" + ReceiptType + "' is not known.");
            }
        }

        /// <summary>Saves the receipt, its lines, applications and ledger document, and posts its G/L entry; returns ReceiptID.</summary>
        internal int Post()
        {
            if (ReceiptID != Basic.IDNull)
                throw new InvalidOperationException("Receipt " + ReceiptNumber + " is already posted.");
            if (CustomerID == Basic.IDNull)
                throw new InformationalException("The receipt names no customer.");
            if (TransactionTypeID == 0)
                SetTransactionType();

            CoGL gl = new CoGL();
            int postPeriod = CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR);
            if (DatePeriod == 0)
                DatePeriod = gl.MakeDatePeriod(postPeriod, TransDate);
            if (Period == 0)
                Period = gl.MakePostPeriod(postPeriod, DatePeriod);
            if (CoDBUtilities.PeriodClosed("ARClosed", Period))
                throw new InformationalException("A/R period " + Period + " is closed.");
            if (BranchID == Basic.IDNull)
                BranchID = gl.Branches.DefaultBranchID;
            if (DivisionID == Basic.IDNull)
                DivisionID = gl.Divisions.MainDivisionID;
            string groupError = "";
            if (BalanceSheetGroupID == Basic.IDNull)
                BalanceSheetGroupID = gl.BalanceSheetGroups.GetBalanceSheetGroupID(BranchID, DivisionID, ref groupError);

            // What each line takes of the money: an application -Amount (a draw on unapplied credit gives some back), a plain line Amount.
            decimal taken = 0;
            foreach (CoShDepositDetail det in _details)
            {
                CoARAPReceivablePayableApplication app = det.ReceivablePayableApplication;
                if (app == null)
                {
                    taken += (decimal)(currency)det.Amount;
                    continue;
                }
                if (app.Distributions.Count == 0)
                    app.DistributeAmountToDistributions(null);
                decimal distAmount = 0, distDiscount = 0;
                foreach (CoARAPReceivablePayableApplication.Distribution dist in app.Distributions)
                {
                    distAmount += dist.Amount;
                    distDiscount += dist.TermDiscount;
                }
                if (distAmount != (decimal)(currency)app.Amount || distDiscount != (decimal)app.TermDiscount)
                    throw new InvalidOperationException("A receipt line's distributions do not match what it applies.");
                taken -= (decimal)(currency)app.Amount;
            }
            Unapplied = (currency)((decimal)Amount - taken);
            if (Unapplied < 0)
                throw new InformationalException(string.Format(CultureInfo.InvariantCulture,
                    "The receipt applies {0:0.00##} but brings only {1:0.00##}.", taken, (decimal)Amount));

            string givenNumber = ReceiptNumber;
            Connection.BeginTrans("CoARReceipt.Post");
            try
            {
                if (string.IsNullOrEmpty(ReceiptNumber) || ReceiptNumber == "(Next)")
                    ReceiptNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.AR, "R");

                ReceivablePayable.TransactionTypeID = TransactionTypeID;
                ReceivablePayable.Reference = ReceiptNumber;
                ReceivablePayable.CustomerID = CustomerID;
                ReceivablePayable.Date = TransDate;
                ReceivablePayable.Period = Period;
                ReceivablePayable.Amount = -Amount;
                ReceivablePayable.OpenAmount = -Unapplied;
                ReceivablePayable.GLID = UnappliedGLID;
                ReceivablePayable.BranchID = BranchID;
                ReceivablePayable.DivisionID = DivisionID;
                ReceivablePayable.Save();

                PostJournal(gl);
                SaveHeader();

                foreach (CoShDepositDetail det in _details)
                {
                    CoARAPReceivablePayableApplication app = det.ReceivablePayableApplication;
                    int applicationID = Basic.IDNull;
                    if (app != null)
                    {
                        applicationID = app.Post(ReceivablePayable.ID, Period);
                        det.OpenAmount = app.ApplyToReceivablePayable.OpenAmount;
                        decimal open = (decimal)det.OpenAmount;
                        if (open * (open - (decimal)(currency)app.Amount - (decimal)app.TermDiscount) < 0)
                            throw new InformationalException("A/R receipt " + ReceiptNumber + " applies more than invoice " + app.ApplyToReceivablePayable.Reference + " has open.");
                    }
                    SQLStatement st = new SQLStatement("ARReceiptDetails");
                    st.addInt("ReceiptID", ReceiptID);
                    st.addPreparedString("InvoiceID", CoDBUtilities.IDValue(det.ApplyToID));
                    st.addPreparedString("Amount", CoDBUtilities.MoneyValue(det.Amount));
                    st.addPreparedString("TermDiscount", CoDBUtilities.MoneyValue((decimal)det.TermDiscount));
                    st.addPreparedString("OpenAmount", CoDBUtilities.MoneyValue((decimal)det.OpenAmount));
                    st.addPreparedString("GLID", CoDBUtilities.IDValue(det.GLID));
                    st.addPreparedString("TermDiscountGLID", CoDBUtilities.IDValue(det.TermDiscountGLID));
                    st.addPreparedString("TermDiscountDeptID", CoDBUtilities.IDValue(det.TermDiscountDeptID));
                    st.addBool("TaxAdjustment", det.TaxAdjustment);
                    st.addPreparedString("ReceivablePayableApplicationID", CoDBUtilities.IDValue(applicationID));
                    Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert);
                }
                Connection.CommitTrans("CoARReceipt.Post");
            }
            catch
            {
                Connection.RollbackTrans("CoARReceipt.Post");
                ReceiptID = JournalID = Basic.IDNull;
                ReceiptNumber = givenNumber;
                int masterID = ReceivablePayable.MasterReceivablePayableID;
                ReceivablePayable = new CoARAPReceivablePayable();
                ReceivablePayable.BaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.BT_UNAPPLIED;
                ReceivablePayable.MasterReceivablePayableID = masterID;
                throw;
            }
            return ReceiptID;
        }

        /// <summary>
        /// The receipt's G/L entry: the money on GLID (less the fee, on FeeGLID), each application on its distributions'
        /// accounts (its term discount moved to the discount account), plain lines on their GLID, the rest on UnappliedGLID.
        /// </summary>
        void PostJournal(CoGL gl)
        {
            CoGLJournal journal = new CoGLJournal();
            journal.Module = "A/R";
            journal.TransDate = TransDate;
            journal.DatePeriod = DatePeriod;
            journal.Period = Period;
            journal.Reference = ReceiptNumber;
            journal.Description = !string.IsNullOrEmpty(Description) ? Description : "A/R receipt " + ReceiptNumber;

            AddLine(journal, gl, "the money received", GLID, Basic.IDNull, BranchID, DivisionID, (decimal)Amount);
            if (Fee != 0)
            {
                AddLine(journal, gl, "the fee", FeeGLID, FeeDeptID, BranchID, DivisionID, (decimal)Fee);
                AddLine(journal, gl, "the money received", GLID, Basic.IDNull, BranchID, DivisionID, -(decimal)Fee);
            }
            foreach (CoShDepositDetail det in _details)
            {
                CoARAPReceivablePayableApplication app = det.ReceivablePayableApplication;
                if (app == null)
                {
                    AddLine(journal, gl, "a receipt line", det.GLID, Basic.IDNull, BranchID, DivisionID, -(decimal)(currency)det.Amount);
                    continue;
                }
                int discountGLID = app.TermDiscountGLID != Basic.IDNull ? app.TermDiscountGLID : det.TermDiscountGLID;
                int discountDeptID = app.TermDiscountDeptID != Basic.IDNull ? app.TermDiscountDeptID : det.TermDiscountDeptID;
                foreach (CoARAPReceivablePayableApplication.Distribution dist in app.Distributions)
                {
                    int branchID = dist.BranchID != Basic.IDNull ? dist.BranchID : BranchID;
                    int divisionID = dist.DivisionID != Basic.IDNull ? dist.DivisionID : DivisionID;
                    AddLine(journal, gl, "an applied amount", dist.GLID, dist.DeptID, branchID, divisionID, dist.Amount + dist.TermDiscount);
                    AddLine(journal, gl, "the term discount", discountGLID, discountDeptID, branchID, divisionID, -dist.TermDiscount);
                }
            }
            AddLine(journal, gl, "the unapplied amount", UnappliedGLID, Basic.IDNull, BranchID, DivisionID, -(decimal)Unapplied);

            if (journal.Details.Count == 0)
                return;
            gl.PostJournal(journal);
            JournalID = journal.JournalID;
        }

        void AddLine(CoGLJournal journal, CoGL gl, string what, int glID, int deptID, int branchID, int divisionID, decimal amount)
        {
            if (amount == 0)
                return;
            if (glID == Basic.IDNull)
                throw new InformationalException("Receipt " + ReceiptNumber + " names no G/L account for " + what + ".");
            string error = "";
            int groupID = branchID == BranchID && divisionID == DivisionID ? BalanceSheetGroupID
                : gl.BalanceSheetGroups.GetBalanceSheetGroupID(branchID, divisionID, ref error);
            journal.AddLine(glID, deptID, branchID, divisionID, groupID, CustomerID, journal.Description, (double)amount);
        }

        void SaveHeader()
        {
            SQLStatement st = new SQLStatement("ARReceipts");
            st.addString("ReceiptNumber", ReceiptNumber, 32);
            st.addString("ReceiptType", ReceiptType, 2);
            st.addInt("TransactionTypeID", TransactionTypeID);
            st.addInt("CustomerID", CustomerID);
            st.addDateTime("TransDate", TransDate);
            st.addInt("DatePeriod", DatePeriod);
            st.addInt("Period", Period);
            st.addString("Description", Description ?? "", 255);
            st.addString("Method", Method ?? "", 8);
            st.addString("CheckNumber", CheckNumber ?? "", 32);
            st.addPreparedString("CheckDate", CoDBUtilities.DateValue(CheckDate));
            st.addString("CardNumber", CardNumber ?? "", 32);
            st.addString("EFTReference", EFTReference ?? "", 64);
            st.addPreparedString("ChargeAccountID", CoDBUtilities.IDValue(ChargeAccountID));
            st.addPreparedString("ChargeAccountTransactionID", CoDBUtilities.IDValue(ChargeAccountTransactionID));
            st.addPreparedString("Amount", CoDBUtilities.MoneyValue((decimal)Amount));
            st.addPreparedString("Fee", CoDBUtilities.MoneyValue((decimal)Fee));
            st.addPreparedString("Unapplied", CoDBUtilities.MoneyValue((decimal)Unapplied));
            st.addPreparedString("GLID", CoDBUtilities.IDValue(GLID));
            st.addPreparedString("UnappliedGLID", CoDBUtilities.IDValue(UnappliedGLID));
            st.addPreparedString("FeeGLID", CoDBUtilities.IDValue(FeeGLID));
            st.addPreparedString("FeeDeptID", CoDBUtilities.IDValue(FeeDeptID));
            st.addPreparedString("BranchID", CoDBUtilities.IDValue(BranchID));
            st.addPreparedString("DivisionID", CoDBUtilities.IDValue(DivisionID));
            st.addPreparedString("BalanceSheetGroupID", CoDBUtilities.IDValue(BalanceSheetGroupID));
            st.addPreparedString("AppliedID", CoDBUtilities.IDValue(AppliedID));
            st.addPreparedString("AppliedReceivablePayableID", CoDBUtilities.IDValue(AppliedReceivablePayableID));
            st.addInt("ReceivablePayableID", ReceivablePayable.ID);
            st.addPreparedString("JournalID", CoDBUtilities.IDValue(JournalID));
            st.addString("CreatorID", DG.Environment.Common.AppUserName, 8);
            ReceiptID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);
        }
    }
}
