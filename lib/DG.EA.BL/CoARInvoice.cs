using System;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>
    /// An A/R invoice or memo (ARInvoices, lines in ARInvoiceDetails): InvoiceType I invoice, CM credit memo, DM debit memo.
    /// Saving it adds it to the receivable ledger (ARAPReceivablePayables: positive for what the customer owes, negative for
    /// a credit) and posts its G/L entry: the A/R account against the lines' accounts, the freight account and the cost accounts.
    /// </summary>
    public class CoARInvoice
    {
        const int TT_INVOICE = 20;
        const int TT_CREDIT_MEMO = 21;
        const int TT_DEBIT_MEMO = 22;

        readonly CoCollection<CoARInvoiceDetail> _details = new CoCollection<CoARInvoiceDetail>();

        public int InvoiceID { get; private set; }
        /// <summary>The invoice's number; "(Next)" (or empty) takes the next one of the A/R counter "I" when saved.</summary>
        public string InvoiceNumber { get; set; }
        /// <summary>I invoice, CM credit memo, DM debit memo.</summary>
        public string InvoiceType { get; set; }
        public int CustomerID { get; set; }
        public int BillToID { get; set; }
        /// <summary>The invoice a memo is for (Basic.IDNull: none).</summary>
        public int ApplyToID { get; set; }
        public DateTime TransDate { get; set; }
        public DateTime DueDate { get; set; }
        /// <summary>The period TransDate falls in (CoGL.MakeDatePeriod); 0 lets Save work it out.</summary>
        public int DatePeriod { get; set; }
        /// <summary>The period the invoice posts into (CoGL.MakePostPeriod); 0 lets Save work it out.</summary>
        public int Period { get; set; }
        /// <summary>The module that made the invoice ("A/R", "S/O", …).</summary>
        public string Module { get; set; }
        public string Description { get; set; }
        public string PONumber { get; set; }
        public string Remarks { get; set; }
        public int TermID { get; set; }
        public int SalesRepID { get; set; }
        public int TaxCodeID { get; set; }
        /// <summary>The A/R account the invoice's total is owed on.</summary>
        public int GLID { get; set; }
        public double DiscountRate { get; set; }
        public int DiscountGLID { get; set; }
        public currency Freight { get; set; }
        public int FreightGLID { get; set; }
        public int BranchID { get; set; }
        /// <summary>The branch whose A/R account holds the invoice.</summary>
        public int ARBranchID { get; set; }
        public string MailToName { get; set; }
        public string MailToAttn { get; set; }
        public string MailToAddress { get; set; }
        public string MailToCity { get; set; }
        public string MailToState { get; set; }
        public string MailToZip { get; set; }
        public string MailToCountry { get; set; }
        public string ShipToName { get; set; }
        public string ShipToAttn { get; set; }
        public string ShipToAddress { get; set; }
        public string ShipToCity { get; set; }
        public string ShipToState { get; set; }
        public string ShipToZip { get; set; }
        public string ShipToCountry { get; set; }
        public string UserStr1 { get; set; }
        public string UserStr2 { get; set; }
        /// <summary>The invoice's document in the receivable ledger (with its open amount); null until saved or loaded.</summary>
        public CoARAPReceivablePayable ReceivablePayable { get; private set; }

        public CoCollection<CoARInvoiceDetail> Details
        {
            get { return _details; }
        }

        /// <summary>The lines' amounts.</summary>
        public currency SubTotal
        {
            get
            {
                currency total = 0;
                foreach (CoARInvoiceDetail d in _details)
                    total += (currency)d.Amount;
                return total;
            }
        }

        /// <summary>The lines' amounts plus freight.</summary>
        public currency Total
        {
            get { return SubTotal + Freight; }
        }

        /// <summary>The transaction type of InvoiceType (ShTransactionTypes).</summary>
        public int TransactionTypeID
        {
            get
            {
                switch ((InvoiceType ?? "").Trim().ToUpperInvariant())
                {
                    case "I":
                        return TT_INVOICE;
                    case "CM":
                        return TT_CREDIT_MEMO;
                    case "DM":
                        return TT_DEBIT_MEMO;
                    default:
                        throw new InformationalException("A/R invoice type '" + InvoiceType + "' is not known.");
                }
            }
        }

        public CoARInvoice()
        {
            InvoiceID = CustomerID = BillToID = ApplyToID = TermID = SalesRepID = TaxCodeID = GLID = DiscountGLID = FreightGLID = BranchID = ARBranchID = Basic.IDNull;
            InvoiceNumber = "(Next)";
            InvoiceType = "I";
            TransDate = DateTime.Today;
            DueDate = Basic.DateNull;
            Module = "A/R";
            Description = PONumber = Remarks = UserStr1 = UserStr2 = "";
            MailToName = MailToAttn = MailToAddress = MailToCity = MailToState = MailToZip = MailToCountry = "";
            ShipToName = ShipToAttn = ShipToAddress = ShipToCity = ShipToState = ShipToZip = ShipToCountry = "";
            Freight = 0;
        }

        /// <summary>The InvoiceID of the invoice with that number; Basic.IDNull when there is none.</summary>
        public static int GetIdForNumber(string invoiceNumber)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT MIN(InvoiceID) AS InvoiceID FROM ARInvoices WHERE InvoiceNumber = [@InvoiceNumber]");
            ss.addString("@InvoiceNumber", (invoiceNumber ?? "").Trim());
            Results rs;
            Connection.ExecuteSQLStringWithRs(ss, out rs);
            int id = rs.HasMoreRecords() ? rs.NZFieldValueID("InvoiceID") : Basic.IDNull;
            Connection.CloseResults(rs);
            return id;
        }

        /// <summary>Loads the invoice, its lines and its ledger document.</summary>
        public void Load(int invoiceID)
        {
            Results rs;
            if (!Connection.GetResults("SELECT * FROM ARInvoices WHERE InvoiceID = " + invoiceID, out rs))
            {
                Connection.CloseResults(rs);
                throw new InformationalException("A/R invoice " + invoiceID + " does not exist.");
            }
            InvoiceID = rs.FieldValueInt("InvoiceID");
            InvoiceNumber = rs.NZFieldValueString("InvoiceNumber");
            InvoiceType = rs.NZFieldValueString("Type");
            CustomerID = rs.NZFieldValueID("CustomerID");
            BillToID = rs.NZFieldValueID("BillToID");
            ApplyToID = rs.NZFieldValueID("ApplyToID");
            TransDate = rs.FieldValueDateTime("Date");
            DueDate = rs.FieldValueIsNull("DueDate") ? Basic.DateNull : rs.FieldValueDateTime("DueDate");
            DatePeriod = rs.FieldValueInt("DatePeriod");
            Period = rs.FieldValueInt("Period");
            Module = rs.NZFieldValueString("Module");
            Description = rs.NZFieldValueString("Description");
            PONumber = rs.NZFieldValueString("PONumber");
            Remarks = rs.NZFieldValueString("Remarks");
            TermID = rs.NZFieldValueID("TermID");
            SalesRepID = rs.NZFieldValueID("SalesRepID");
            TaxCodeID = rs.NZFieldValueID("TaxCodeID");
            GLID = rs.NZFieldValueID("GLID");
            DiscountRate = rs.FieldValueDouble("DiscountRate");
            DiscountGLID = rs.NZFieldValueID("DiscountGLID");
            Freight = rs.NZFieldValueCurrency("Freight");
            FreightGLID = rs.NZFieldValueID("FreightGLID");
            BranchID = rs.NZFieldValueID("BranchID");
            ARBranchID = rs.NZFieldValueID("ARBranchID");
            MailToName = rs.NZFieldValueString("MailToName");
            MailToAttn = rs.NZFieldValueString("MailToAttn");
            MailToAddress = rs.NZFieldValueString("MailToAddress");
            MailToCity = rs.NZFieldValueString("MailToCity");
            MailToState = rs.NZFieldValueString("MailToState");
            MailToZip = rs.NZFieldValueString("MailToZip");
            MailToCountry = rs.NZFieldValueString("MailToCountry");
            ShipToName = rs.NZFieldValueString("ShipToName");
            ShipToAttn = rs.NZFieldValueString("ShipToAttn");
            ShipToAddress = rs.NZFieldValueString("ShipToAddress");
            ShipToCity = rs.NZFieldValueString("ShipToCity");
            ShipToState = rs.NZFieldValueString("ShipToState");
            ShipToZip = rs.NZFieldValueString("ShipToZip");
            ShipToCountry = rs.NZFieldValueString("ShipToCountry");
            UserStr1 = rs.NZFieldValueString("UserStr1");
            UserStr2 = rs.NZFieldValueString("UserStr2");
            int rpID = rs.NZFieldValueID("ReceivablePayableID");
            Connection.CloseResults(rs);

            _details.Clear();
            Connection.GetResults("SELECT * FROM ARInvoiceDetails WHERE InvoiceID = " + InvoiceID + " ORDER BY DetailID", out rs);
            while (rs.HasMoreRecords())
            {
                CoARInvoiceDetail d = new CoARInvoiceDetail();
                d.Description = rs.NZFieldValueString("Description");
                d.GLID = rs.NZFieldValueID("GLID");
                d.DeptID = rs.NZFieldValueID("DeptID");
                d.BranchID = rs.NZFieldValueID("BranchID");
                d.DivisionID = rs.NZFieldValueID("DivisionID");
                d.BalanceSheetGroupID = rs.NZFieldValueID("BalanceSheetGroupID");
                d.Amount = rs.FieldValueDouble("Amount");
                d.TaxFlag = rs.FieldValueInt("TaxFlag");
                d.Cost = rs.FieldValueDouble("Cost");
                d.CostGLID = rs.NZFieldValueID("CostGLID");
                d.CostDeptID = rs.NZFieldValueID("CostDeptID");
                d.CostAppliedGLID = rs.NZFieldValueID("CostAppliedGLID");
                d.CostAppliedDeptID = rs.NZFieldValueID("CostAppliedDeptID");
                _details.Add(d);
                rs.MoveNext();
            }
            Connection.CloseResults(rs);

            ReceivablePayable = null;
            if (rpID != Basic.IDNull)
            {
                ReceivablePayable = new CoARAPReceivablePayable();
                ReceivablePayable.Load(rpID);
            }
        }

        /// <summary>
        /// Saves a new invoice with its lines, adds it to the receivable ledger and posts its G/L entry, in one transaction.
        /// Fills in the number ("(Next)"), the periods (when 0, from the A/R post period) and the due date (when none: TransDate).
        /// Returns the InvoiceID.
        /// </summary>
        public int Save()
        {
            if (InvoiceID != Basic.IDNull)
                throw new InvalidOperationException("A/R invoice " + InvoiceNumber + " is already saved.");
            int transactionTypeID = TransactionTypeID;
            if (CustomerID == Basic.IDNull)
                throw new InformationalException("The A/R invoice has no customer.");
            if (_details.Count == 0)
                throw new InformationalException("The A/R invoice has no lines.");
            if (BillToID == Basic.IDNull)
                BillToID = CustomerID;
            if (Period == 0 || DatePeriod == 0)
            {
                CoGL gl = new CoGL();
                int postPeriod = CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR);
                if (DatePeriod == 0)
                    DatePeriod = gl.MakeDatePeriod(postPeriod, TransDate);
                if (Period == 0)
                    Period = gl.MakePostPeriod(postPeriod, DatePeriod);
            }
            if (CoDBUtilities.PeriodClosed("ARClosed", Period))
                throw new InformationalException("A/R period " + Period + " is closed.");
            if (DueDate <= Basic.DateNull)
                DueDate = TransDate;

            string type = InvoiceType.Trim().ToUpperInvariant();
            decimal total = (decimal)Total;
            // What the customer owes by it: an invoice or debit memo raises the balance, a credit memo lowers it.
            decimal owed = type == "CM" ? -Math.Abs(total) : type == "DM" ? Math.Abs(total) : total;
            CoARInvoiceDetail first = _details[0];
            int arBranchID = ARBranchID != Basic.IDNull ? ARBranchID : BranchID != Basic.IDNull ? BranchID : first.BranchID;

            Connection.BeginTrans("CoARInvoice.Save");
            try
            {
                string number = (InvoiceNumber ?? "").Trim();
                if (number.Length == 0 || number == "(Next)")
                    number = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.AR, "I");

                CoARAPReceivablePayable rp = new CoARAPReceivablePayable();
                rp.BaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.BT_INVOICE;
                rp.TransactionTypeID = transactionTypeID;
                rp.Reference = number;
                rp.CustomerID = BillToID;
                rp.Date = TransDate;
                rp.DueDate = DueDate;
                rp.Period = Period;
                rp.Amount = rp.OpenAmount = (currency)owed;
                rp.GLID = GLID;
                rp.BranchID = arBranchID;
                rp.DivisionID = first.DivisionID;
                rp.Save();

                SQLStatement st = new SQLStatement("ARInvoices");
                st.addString("InvoiceNumber", number, 32);
                st.addString("Type", type, 2);
                st.addInt("TransactionTypeID", transactionTypeID);
                st.addPreparedString("ApplyToID", CoDBUtilities.IDValue(ApplyToID));
                st.addInt("CustomerID", CustomerID);
                st.addInt("BillToID", BillToID);
                st.addDateTime("Date", TransDate);
                st.addZNDateTime("DueDate", DueDate);
                st.addInt("DatePeriod", DatePeriod);
                st.addInt("Period", Period);
                st.addString("Module", Module ?? "", 16);
                st.addString("Description", Description ?? "", 255);
                st.addString("PONumber", PONumber ?? "", 32);
                st.addString("Remarks", Remarks ?? "");
                st.addPreparedString("TermID", CoDBUtilities.IDValue(TermID));
                st.addPreparedString("SalesRepID", CoDBUtilities.IDValue(SalesRepID));
                st.addPreparedString("TaxCodeID", CoDBUtilities.IDValue(TaxCodeID));
                st.addPreparedString("GLID", CoDBUtilities.IDValue(GLID));
                st.addDouble("DiscountRate", DiscountRate);
                st.addPreparedString("DiscountGLID", CoDBUtilities.IDValue(DiscountGLID));
                st.addPreparedString("FreightGLID", CoDBUtilities.IDValue(FreightGLID));
                st.addPreparedString("SubTotal", CoDBUtilities.MoneyValue((decimal)SubTotal));
                st.addPreparedString("Freight", CoDBUtilities.MoneyValue((decimal)Freight));
                st.addPreparedString("Total", CoDBUtilities.MoneyValue(total));
                st.addPreparedString("BranchID", CoDBUtilities.IDValue(BranchID));
                st.addPreparedString("ARBranchID", CoDBUtilities.IDValue(ARBranchID));
                st.addInt("ReceivablePayableID", rp.ID);
                st.addString("MailToName", MailToName ?? "", 100);
                st.addString("MailToAttn", MailToAttn ?? "", 64);
                st.addString("MailToAddress", MailToAddress ?? "", 255);
                st.addString("MailToCity", MailToCity ?? "", 50);
                st.addString("MailToState", MailToState ?? "", 32);
                st.addString("MailToZip", MailToZip ?? "", 20);
                st.addString("MailToCountry", MailToCountry ?? "", 50);
                st.addString("ShipToName", ShipToName ?? "", 100);
                st.addString("ShipToAttn", ShipToAttn ?? "", 64);
                st.addString("ShipToAddress", ShipToAddress ?? "", 255);
                st.addString("ShipToCity", ShipToCity ?? "", 50);
                st.addString("ShipToState", ShipToState ?? "", 32);
                st.addString("ShipToZip", ShipToZip ?? "", 20);
                st.addString("ShipToCountry", ShipToCountry ?? "", 50);
                st.addString("UserStr1", UserStr1 ?? "", 64);
                st.addString("UserStr2", UserStr2 ?? "", 64);
                st.addString("CreatorID", DG.Environment.Common.AppUserName, 8);
                st.addString("UpdatorID", DG.Environment.Common.AppUserName, 8);
                int invoiceID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);

                for (int i = 0; i < _details.Count; i++)
                {
                    CoARInvoiceDetail d = _details[i];
                    st = new SQLStatement("ARInvoiceDetails");
                    st.addInt("InvoiceID", invoiceID);
                    st.addInt("DetailID", i + 1);
                    st.addString("Description", d.Description ?? "", 255);
                    st.addPreparedString("GLID", CoDBUtilities.IDValue(d.GLID));
                    st.addPreparedString("DeptID", CoDBUtilities.IDValue(d.DeptID));
                    st.addPreparedString("BranchID", CoDBUtilities.IDValue(d.BranchID));
                    st.addPreparedString("DivisionID", CoDBUtilities.IDValue(d.DivisionID));
                    st.addPreparedString("BalanceSheetGroupID", CoDBUtilities.IDValue(d.BalanceSheetGroupID));
                    st.addPreparedString("Amount", CoDBUtilities.MoneyValue(d.Amount));
                    st.addInt("TaxFlag", d.TaxFlag);
                    st.addPreparedString("Cost", CoDBUtilities.MoneyValue(d.Cost));
                    st.addPreparedString("CostGLID", CoDBUtilities.IDValue(d.CostGLID));
                    st.addPreparedString("CostDeptID", CoDBUtilities.IDValue(d.CostDeptID));
                    st.addPreparedString("CostAppliedGLID", CoDBUtilities.IDValue(d.CostAppliedGLID));
                    st.addPreparedString("CostAppliedDeptID", CoDBUtilities.IDValue(d.CostAppliedDeptID));
                    Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert);
                }

                PostJournal(number, owed, total, arBranchID);
                Connection.CommitTrans("CoARInvoice.Save");
                InvoiceID = invoiceID;
                InvoiceNumber = number;
                ReceivablePayable = rp;
                return InvoiceID;
            }
            catch
            {
                Connection.RollbackTrans("CoARInvoice.Save");
                throw;
            }
        }

        /// <summary>
        /// The G/L entry: owed on the A/R account; the lines and freight on their accounts with the opposite sign; each line's
        /// cost from its cost-applied account (inventory) to its cost account, in the direction of the sale.
        /// </summary>
        void PostJournal(string number, decimal owed, decimal total, int arBranchID)
        {
            // +1 when the lines are income (an invoice), -1 when they are taken back (a credit memo).
            double sign = total == 0 ? 1 : (double)(owed / total);
            CoARInvoiceDetail first = _details[0];
            CoGLJournal journal = new CoGLJournal();
            journal.Module = "A/R";
            journal.TransDate = TransDate;
            journal.DatePeriod = DatePeriod;
            journal.Period = Period;
            journal.Reference = number;
            journal.Description = (InvoiceType.Trim().ToUpperInvariant() == "CM" ? "Credit memo " : InvoiceType.Trim().ToUpperInvariant() == "DM" ? "Debit memo " : "Invoice ")
                + number + (string.IsNullOrEmpty(Description) ? "" : " " + Description);

            string error = "";
            int arGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupID(arBranchID, first.DivisionID, ref error);
            if (owed != 0)
                journal.AddLine(GLID, Basic.IDNull, arBranchID, first.DivisionID, arGroupID, BillToID, journal.Description, (double)owed);
            foreach (CoARInvoiceDetail d in _details)
            {
                if (d.Amount != 0)
                    journal.AddLine(d.GLID, d.DeptID, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, BillToID, d.Description, -sign * d.Amount);
                if (d.Cost != 0 && d.CostGLID != Basic.IDNull && d.CostAppliedGLID != Basic.IDNull)
                {
                    journal.AddLine(d.CostGLID, d.CostDeptID, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, BillToID, d.Description, sign * d.Cost);
                    journal.AddLine(d.CostAppliedGLID, d.CostAppliedDeptID, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, BillToID, d.Description, -sign * d.Cost);
                }
            }
            if ((decimal)Freight != 0)
                journal.AddLine(FreightGLID, Basic.IDNull, first.BranchID, first.DivisionID, first.BalanceSheetGroupID, BillToID, "Freight", -sign * (double)Freight);
            if (journal.Details.Count > 0)
                CoConnection.Instance.GL.PostJournal(journal);
        }
    }

    /// <summary>
    /// A line of an A/R invoice: Amount on GLID/DeptID (branch, division, balance sheet group), and the cost moved from
    /// CostAppliedGLID to CostGLID. The account and department numbers and names are display text; the IDs are saved.
    /// </summary>
    public class CoARInvoiceDetail
    {
        public string Description { get; set; }
        public int GLID { get; set; }
        public string AcctNumber { get; set; }
        public string AcctName { get; set; }
        public int DeptID { get; set; }
        public string DeptNumber { get; set; }
        public string DeptName { get; set; }
        public int BranchID { get; set; }
        public int DivisionID { get; set; }
        public int BalanceSheetGroupID { get; set; }
        public double Amount { get; set; }
        public int TaxFlag { get; set; }
        public double Cost { get; set; }
        public int CostGLID { get; set; }
        public string CostAcctNumber { get; set; }
        public string CostAcctName { get; set; }
        public int CostDeptID { get; set; }
        public string CostDeptNumber { get; set; }
        public string CostDeptName { get; set; }
        public int CostAppliedGLID { get; set; }
        public string CostAppAcctNumber { get; set; }
        public string CostAppAcctName { get; set; }
        public int CostAppliedDeptID { get; set; }
        public string CostAppDeptNumber { get; set; }
        public string CostAppDeptName { get; set; }

        public CoARInvoiceDetail()
        {
            Description = AcctNumber = AcctName = DeptNumber = DeptName = "";
            CostAcctNumber = CostAcctName = CostDeptNumber = CostDeptName = "";
            CostAppAcctNumber = CostAppAcctName = CostAppDeptNumber = CostAppDeptName = "";
            GLID = DeptID = BranchID = DivisionID = BalanceSheetGroupID = Basic.IDNull;
            CostGLID = CostDeptID = CostAppliedGLID = CostAppliedDeptID = Basic.IDNull;
        }
    }
}
