using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A/R receipts and their application to invoices (P44), A/R credit memos (P45), A/P vouchers (P46) and G/L journals (P47).
    /// The G/L codes, customer, vendor, sales orders and invoices these need are inserted with SQL (no web method makes them).
    /// </summary>
    [Collection("site")]
    public class AccountingTests
    {
        const string Api = ServiceTests.Api;
        const int Cash = 1201, AR = 1202, Unapplied = 1203, Discount = 1204, Sales = 1205, AP = 1206, Branch = 1201, Division = 1201;
        static readonly string Today = DateTime.Today.ToString("s");
        readonly Site site;
        readonly string db;
        readonly int customer, vendor;

        public AccountingTests(Site site)
        {
            this.site = site;
            db = "pip_" + site.CompanyID;
            Sql("IF NOT EXISTS (SELECT * FROM GLAccounts WHERE AccountID = 1201) BEGIN "
                + "INSERT INTO GLAccounts (AccountID, AccountNumber) VALUES (1201, 'ACC-CASH'), (1202, 'ACC-AR'), (1203, 'ACC-UNAPPLIED'), (1204, 'ACC-DISCOUNT'), (1205, 'ACC-SALES'), (1206, 'ACC-AP') "
                + "INSERT INTO GLBranches (BranchID, BranchNumber, DefaultARBranchID) VALUES (1201, 'ACC-BR', 1201) "
                + "INSERT INTO GLDivisions (DivisionID, DivisionNumber) VALUES (1201, 'ACC-DIV'), (1202, 'ACC-DIV2') "
                + "INSERT INTO GLDepts (DeptId, DeptNumber) VALUES (1201, 'ACC-DEPT') "
                + "INSERT INTO GLBalanceSheetGroupDetails (BranchID, DivisionID, BalanceSheetGroupID) VALUES (1201, 1201, 1201) "
                + "INSERT INTO ARCustomers (CustomerNumber, CustomerName) VALUES ('ACC-C1', 'Accounting customer') "
                + "INSERT INTO APVendors (VendorNumber, VendorName, DefaultBranchID) VALUES ('ACC-V1', 'Accounting vendor', 1201) "
                + "INSERT INTO ShTransactionTypes (TransactionTypeID, TransactionType) VALUES (1245, 'A/P Check') END");
            foreach (var reg in new[] { Tuple.Create("ARGLID", AR), Tuple.Create("ARCashGLID", Cash), Tuple.Create("ARUnappliedGLID", Unapplied), Tuple.Create("ARTermDiscountGLID", Discount) })
                Sql("EXEC Co_SetRegValue 'admin', NULL, 'Config\\A/R', '" + reg.Item1 + "', 'D', '" + reg.Item2 + "'");
            Sql("EXEC Co_SetRegValue 'admin', NULL, 'Config\\A/P', 'APGLID', 'D', '" + AP + "'");
            customer = Convert.ToInt32(Sql("SELECT CustomerID FROM ARCustomers WHERE CustomerNumber = 'ACC-C1'"));
            vendor = Convert.ToInt32(Sql("SELECT VendorID FROM APVendors WHERE VendorNumber = 'ACC-V1'"));
        }

        object Sql(string sql) { return Site.Scalar(db, sql); }

        /// <summary>The first column of each row, as text.</summary>
        string[] Rows(string sql)
        {
            var rows = new List<string>();
            using (var con = Site.Open(db))
            using (var cmd = new SqlCommand(sql, con))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) rows.Add(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture));
            return rows.ToArray();
        }

        /// <summary>The Value of the element at the path of local names below e.</summary>
        static string V(XElement e, params string[] path)
        {
            foreach (string name in path) e = e.Elements().First(c => c.Name.LocalName == name);
            return (string)e.Elements().First(c => c.Name.LocalName == "Value");
        }
        decimal Money(string sql) { return Convert.ToDecimal(Sql(sql)); }
        static string D(string amount) { return decimal.Parse(amount, CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture); }
        static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant(); }

        static XElement Ex(string name, object value)
        {
            return new XElement(name, new XElement("Value", Convert.ToString(value, CultureInfo.InvariantCulture)), new XElement("Valid", "true"));
        }

        static XElement Code(string name, string code = null, int? id = null)
        {
            return new XElement(name, id.HasValue ? Ex("ID", id.Value) : null, code != null ? Ex("Code", code) : null);
        }

        static XElement Call(string method, params object[] args)
        {
            var r = Site.Call("PublicAPIService.asmx", Api, method, args);
            Assert.True(Site.Fault(r.Item2) == null, Site.Fault(r.Item2));
            return r.Item2;
        }

        static string Fault(string method, params object[] args)
        {
            return Site.Fault(Site.Call("PublicAPIService.asmx", Api, method, args).Item2);
        }

        /// <summary>An A/R invoice in the receivable ledger (as CoARInvoice.Save leaves one), made from the sales order soid when given.</summary>
        int Invoice(decimal amount, int? soid = null)
        {
            string number = Unique("ACC-I");
            int id = Convert.ToInt32(Sql("INSERT INTO ARAPReceivablePayables (BaseTypeID, Reference, TransactionTypeID, CustomerID, Amount, OpenAmount, GLID, BranchID, DivisionID) "
                + "VALUES (1, '" + number + "', 20, " + customer + ", " + amount + ", " + amount + ", " + AR + ", " + Branch + ", " + Division + ") "
                + "INSERT INTO ARInvoices (InvoiceNumber, Type, TransactionTypeID, CustomerID, BillToID, GLID, Total, ReceivablePayableID) "
                + "VALUES ('" + number + "', 'I', 20, " + customer + ", " + customer + ", " + AR + ", " + amount + ", SCOPE_IDENTITY()) SELECT SCOPE_IDENTITY()"));
            if (soid.HasValue)
                Sql("INSERT INTO SOFulfills (SOID, InvoiceID) VALUES (" + soid + ", " + id + ")");
            return id;
        }

        decimal InvoiceOpen(int invoiceID) { return Money("SELECT rp.OpenAmount FROM ARInvoices i INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = i.ReceivablePayableID WHERE i.InvoiceID = " + invoiceID); }
        decimal ReceiptOpen(int receiptID) { return Money("SELECT rp.OpenAmount FROM ARReceipts r INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = r.ReceivablePayableID WHERE r.ReceiptID = " + receiptID); }
        string InvoiceNumber(int invoiceID) { return (string)Sql("SELECT InvoiceNumber FROM ARInvoices WHERE InvoiceID = " + invoiceID); }

        /// <summary>The last journal that matches where balances and has the lines "GLID:amount".</summary>
        void Journal(string where, params string[] lines)
        {
            int journalID = Convert.ToInt32(Sql("SELECT MAX(JournalID) FROM GLJournals WHERE " + where));
            Assert.Equal(0m, Money("SELECT SUM(Amount) FROM GLJournalDetails WHERE JournalID = " + journalID));
            Assert.Equal(lines.OrderBy(l => l, StringComparer.Ordinal), Rows("SELECT CONVERT(nvarchar(10), GLID) + ':' + CONVERT(nvarchar(30), Amount) FROM GLJournalDetails WHERE JournalID = " + journalID).OrderBy(l => l, StringComparer.Ordinal));
        }

        int AddReceipt(decimal amount, string soNumber = null)
        {
            var r = Call("addARReceipt", site.Auth(), new XElement("ARReceipt", Code("Customer", id: customer), soNumber != null ? Code("SONumber", soNumber) : null,
                Ex("PaymentMethod", "CH"), Ex("PaymentReferenceNumber", "4711"), Ex("PaymentDate", Today), Ex("Amount", amount)));
            return int.Parse(Site.Values(r, "ID")[0]);
        }

        static XElement Payment(string receiptNumber, decimal amount, params Tuple<int, decimal, decimal>[] lines)
        {
            return new XElement("Payment", Code("ApplyReceipt", receiptNumber), Ex("Date", Today), Ex("Amount", amount), new XElement("Details",
                lines.Select(l => new XElement("ARReceiptDetail", Code("Invoice", id: l.Item1), Ex("Amount", l.Item2), Ex("TermDiscount", l.Item3)))));
        }

        [Fact]
        public void SalesOrderDepositIsAppliedToItsInvoices()
        {
            string so = Unique("ACC-SO");
            int soid = Convert.ToInt32(Sql("INSERT INTO SOOrders (SONumber, CustomerID) VALUES ('" + so + "', " + customer + ") SELECT SCOPE_IDENTITY()"));
            int receipt = AddReceipt(100, so);
            string number = (string)Sql("SELECT ReceiptNumber FROM ARReceipts WHERE ReceiptID = " + receipt);
            Assert.Equal(soid + "|CH|4711|100.00", Sql("SELECT CONVERT(nvarchar(10), SOID) + '|' + Method + '|' + CheckNumber + '|' + CONVERT(nvarchar(30), Amount) FROM ARReceipts WHERE ReceiptID = " + receipt));
            Assert.Equal(-100m, ReceiptOpen(receipt));
            Journal("Description = 'A/R receipt " + number + "'", Cash + ":100.00", Unapplied + ":-100.00");

            int first = Invoice(60, soid), second = Invoice(70, soid);
            var ready = Call("getUnappliedPaymentsReadyToApply", site.Auth(), new XElement("TimeStamp", "")).Descendants().Where(e => e.Name.LocalName == "PaymentToApply")
                .Where(p => V(p, "Receipt", "ID") == receipt.ToString())
                .Select(p => string.Join("|", V(p, "Receipt", "Code"), V(p, "SONumber", "Code"), V(p, "Invoice", "Code"), D(V(p, "ApplyAmount"))));
            Assert.Equal(new[] { number + "|" + so + "|" + InvoiceNumber(first) + "|60.00", number + "|" + so + "|" + InvoiceNumber(second) + "|40.00" }, ready);

            var applied = Call("applyARReceiptPayment", site.Auth(), Payment(number, 50, Tuple.Create(first, 50m, 0m)));
            Assert.Equal("AI", Sql("SELECT ReceiptType FROM ARReceipts WHERE ReceiptNumber = '" + Site.Values(applied, "Code")[0] + "' AND AppliedID = " + receipt));
            Assert.Equal(10m, InvoiceOpen(first));
            Assert.Equal(-50m, ReceiptOpen(receipt));

            Assert.Equal("true", Site.Values(Call("getAndApplyUnappliedPaymentsReadyToApply", site.Auth(), new XElement("TimeStamp", "")), "getAndApplyUnappliedPaymentsReadyToApplyResult")[0]);
            Assert.Equal(0m, InvoiceOpen(first));
            Assert.Equal(30m, InvoiceOpen(second));
            Assert.Equal(0m, ReceiptOpen(receipt));
            Assert.Equal(0m, Money("SELECT Unapplied FROM ARReceipts WHERE ReceiptID = " + receipt));
            Journal("Description = 'Applies receipt " + number + "'", AR + ":-10.00", AR + ":-40.00", Unapplied + ":50.00");
        }

        [Fact]
        public void ApplyingAReceiptSpendsOnlyWhatItHasUnapplied()
        {
            Assert.Equal("WS_Accounts.addARReceipt, The receipt names no customer.", Fault("addARReceipt", site.Auth(),
                new XElement("ARReceipt", Ex("PaymentMethod", "CA"), Ex("PaymentDate", Today), Ex("Amount", 5))));
            int receipt = AddReceipt(40), invoice = Invoice(30);
            string number = (string)Sql("SELECT ReceiptNumber FROM ARReceipts WHERE ReceiptID = " + receipt);
            Assert.Equal("Receipt not identified.  Invalid Code (ACC-NOPE) specified.", Fault("applyARReceiptPayment", site.Auth(), Payment("ACC-NOPE", 10, Tuple.Create(invoice, 10m, 0m))));
            Assert.Matches("^The lines of A/R receipt .+ apply 10.00, not its amount 12.00.$", Fault("applyARReceiptPayment", site.Auth(), Payment(number, 12, Tuple.Create(invoice, 10m, 0m))));
            Assert.Matches("^A/R receipt .+ applies more than invoice " + InvoiceNumber(invoice) + " has open.$", Fault("applyARReceiptPayment", site.Auth(), Payment(number, 31, Tuple.Create(invoice, 31m, 0m))));
            int other = Invoice(100);
            Assert.Matches("^A/R receipt .+ applies 50.00 but the receipt it applies has only 40.00 unapplied.$", Fault("applyARReceiptPayment", site.Auth(), Payment(number, 50, Tuple.Create(other, 50m, 0m))));
            Assert.Equal(30m, InvoiceOpen(invoice));
            Assert.Equal(-40m, ReceiptOpen(receipt));

            // A term discount closes the invoice without spending the receipt's money; it posts to the discount account.
            var applied = Call("applyARReceiptPayment", site.Auth(), Payment(number, 28, Tuple.Create(invoice, 28m, 2m)));
            Assert.Equal(0m, InvoiceOpen(invoice));
            Assert.Equal(-12m, ReceiptOpen(receipt));
            Journal("Reference = '" + Site.Values(applied, "Code")[0] + "' AND Description = 'Applies receipt " + number + "'", AR + ":-30.00", Discount + ":2.00", Unapplied + ":28.00");
        }

        XElement Memo(decimal amount, string glAccount, params Tuple<int, decimal>[] lines)
        {
            return new XElement("memoData", Code("CustomerID", "ACC-C1"), Ex("Date", Today), Code("GLID", glAccount), Code("GLBranch", "ACC-BR"), Code("GLDivision", "ACC-DIV"),
                Ex("Description", "Returned goods"), Ex("Amount", amount),
                new XElement("ApplyToDetails", lines.Select(l => new XElement("MemoDetailData", Code("ApplyToNumber", InvoiceNumber(l.Item1)), Ex("ApplyToAmount", l.Item2)))));
        }

        [Fact]
        public void CreditMemoIsAppliedToInvoices()
        {
            int first = Invoice(100), second = Invoice(50);
            var memo = Call("AddARCreditMemoAndApplyToARInvoice", Memo(80, "ACC-SALES", Tuple.Create(first, 50m), Tuple.Create(second, 30m)), site.Auth());
            int memoID = int.Parse(Site.Values(memo, "ID")[0]);
            Assert.Equal(Site.Values(memo, "Code")[0] + "|CM|80.00|Returned goods", Sql("SELECT InvoiceNumber + '|' + Type + '|' + CONVERT(nvarchar(30), Total) + '|' + Description FROM ARInvoices WHERE InvoiceID = " + memoID));
            Assert.Equal(50m, InvoiceOpen(first));
            Assert.Equal(20m, InvoiceOpen(second));
            Assert.Equal(0m, InvoiceOpen(memoID));
            Journal("Reference = '" + Site.Values(memo, "Code")[0] + "' AND Description LIKE 'Credit memo %'", AR + ":-80.00", Sales + ":80.00");
            string receipt = (string)Sql("SELECT r.ReceiptNumber FROM ARReceipts r INNER JOIN ARInvoices i ON i.ReceivablePayableID = r.AppliedReceivablePayableID WHERE i.InvoiceID = " + memoID);
            Journal("Reference = '" + receipt + "' AND Description LIKE 'A/R Credit Memo: %'", AR + ":-30.00", AR + ":-50.00", Unapplied + ":80.00");
        }

        [Fact]
        public void CreditMemoMustMatchWhatItApplies()
        {
            int invoice = Invoice(100);
            object memos = Sql("SELECT COUNT(*) FROM ARInvoices WHERE Type = 'CM'");
            Assert.Equal("Memo amount does not equal the sum of the invoices to be applied to", Fault("AddARCreditMemoAndApplyToARInvoice", Memo(80, "ACC-SALES", Tuple.Create(invoice, 70m)), site.Auth()));
            Assert.Equal("GLAccount not identified.  Invalid Code (ACC-NOPE) specified.", Fault("AddARCreditMemoAndApplyToARInvoice", Memo(80, "ACC-NOPE", Tuple.Create(invoice, 80m)), site.Auth()));
            int paid = Invoice(30);
            Assert.Matches("^A/R receipt .* applies more than invoice " + InvoiceNumber(paid) + " has open.$", Fault("AddARCreditMemoAndApplyToARInvoice", Memo(80, "ACC-SALES", Tuple.Create(paid, 80m)), site.Auth()));
            Assert.Equal(memos, Sql("SELECT COUNT(*) FROM ARInvoices WHERE Type = 'CM'"));
            Assert.Equal(new[] { 100m, 30m }, new[] { InvoiceOpen(invoice), InvoiceOpen(paid) });
        }

        XElement Voucher(string number, string invoice, decimal total, string vendorCode = "ACC-V1", string division = "ACC-DIV")
        {
            Func<XElement[], XElement> line = amounts => new XElement("VoucherDetail", Ex("Description", "Toner"), Code("GLAccount", "ACC-SALES"), Code("GLDept", "ACC-DEPT"),
                Code("GLBranch", "ACC-BR"), Code("GLDivision", division), amounts);
            return new XElement("voucher", Code("VoucherNumber", number), Code("VendorNumber", vendorCode), Ex("VendorInvoiceNumber", invoice), Ex("Total", total), Ex("Date", Today),
                Ex("Description", "Supplies"), new XElement("Details", line(new[] { Ex(total < 10 ? "CreditAmount" : "DebitAmount", Math.Abs(total - 10)) }), line(new[] { Ex("Amount", 10) })));
        }

        [Fact]
        public void VouchersAreFoundListedAndShowTheirApplications()
        {
            string first = Unique("ACC-VO"), second = Unique("ACC-VO"), credit = Unique("ACC-VO"), invoice = Unique("INV");
            int id = int.Parse(Site.Values(Call("AddAPVoucher", site.Auth(), Voucher(first, invoice, 200)), "ID")[0]);
            Call("AddAPVoucher", site.Auth(), Voucher(second, Unique("INV"), 80));
            Call("AddAPVoucher", site.Auth(), Voucher(credit, Unique("INV"), -30));
            Assert.Equal(first + "|" + vendor + "|I|40|200.00|200.00", Sql("SELECT v.VoucherNumber + '|' + CONVERT(nvarchar(10), v.VendorID) + '|' + v.Type + '|' + CONVERT(nvarchar(10), v.TransactionTypeID) + '|' + CONVERT(nvarchar(30), v.Total) + '|' "
                + "+ CONVERT(nvarchar(30), rp.OpenAmount) FROM APVouchers v INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = v.ReceivablePayableID WHERE v.VoucherID = " + id));
            Assert.Equal(new[] { "190.00", "10.00" }, Rows("SELECT CONVERT(nvarchar(30), Amount) FROM APVoucherDetails WHERE VoucherID = " + id + " ORDER BY DetailID"));
            Journal("Reference = '" + first + "' AND Module = 'A/P'", AP + ":-200.00", Sales + ":190.00", Sales + ":10.00");
            Journal("Reference = '" + credit + "' AND Module = 'A/P'", AP + ":30.00", Sales + ":-40.00", Sales + ":10.00");
            Assert.Equal("CM", Sql("SELECT Type FROM APVouchers WHERE VoucherNumber = '" + credit + "'"));

            Assert.Equal("true", Site.Values(Call("getVoucherExists", site.Auth(), Code("VendorID", "ACC-V1"), Ex("InvoiceNumber", invoice)), "getVoucherExistsResult")[0]);
            Assert.Equal("false", Site.Values(Call("getVoucherExists", site.Auth(), Code("VendorID", "ACC-V1"), Ex("InvoiceNumber", "ACC-NOPE")), "getVoucherExistsResult")[0]);
            var listed = Site.Values(Call("getVoucherList", site.Auth(), new XElement("TimeStamp", "")), "Code");
            foreach (string number in new[] { first, second, credit }) Assert.Contains(number, listed);

            // The credit memo and a check pay the first voucher (no web method applies vouchers).
            Sql("DECLARE @v int, @c int, @p int SELECT @v = ReceivablePayableID FROM APVouchers WHERE VoucherNumber = '" + first + "' "
                + "SELECT @c = ReceivablePayableID FROM APVouchers WHERE VoucherNumber = '" + credit + "' "
                + "INSERT INTO ARAPReceivablePayables (BaseTypeID, Reference, TransactionTypeID, VendorID, Date, Amount) VALUES (2, 'CHK-1', 1245, " + vendor + ", GETDATE(), -150) SET @p = SCOPE_IDENTITY() "
                + "INSERT INTO APPayments (ReceivablePayableID, Method, CheckDate, CheckNumber) VALUES (@p, 'CH', GETDATE(), 'CHK-1') "
                + "INSERT INTO ARAPReceivablePayableApplications (ReceivablePayableID, MasterReceivablePayableID, ApplyToReceivablePayableID, Amount) VALUES (@c, @c, @v, -30), (@p, @p, @v, -150)");
            Func<XElement, string[]> apps = r => r.Descendants().Where(e => e.Name.LocalName == "VoucherData" && V(e, "VoucherNumber", "Code") == first)
                .Select(e => string.Join("|", V(e, "VendorNumber", "Code"), D(V(e, "Total")), V(e, "Applications", "VoucherApplication", "CheckNumber"),
                    V(e, "Applications", "VoucherApplication", "TransType"), D(V(e, "Applications", "VoucherApplication", "Amount"))))
                .OrderBy(s => s, StringComparer.Ordinal).ToArray();
            var expected = new[] { "ACC-V1|200.00|CHK-1|A/P Invoice|-150.00", "ACC-V1|200.00||A/P Invoice|-30.00" };
            Assert.Equal(expected, apps(Call("getAPVoucherApplications", site.Auth(), Code("VoucherNumber", first), new XElement("TransactionType", 0))));
            Assert.Equal(expected, apps(Call("getAPVoucherApplicationsByDate", site.Auth(), Ex("startDate", DateTime.Today.AddDays(-1).ToString("s")), Ex("endDate", DateTime.Today.AddDays(1).ToString("s")))));
        }

        [Fact]
        public void VoucherNeedsAKnownVendorAndBalanceSheetGroup()
        {
            Assert.Equal("WS_Vouchers.addAPVoucher, Vendor not identified.  Invalid Code (ACC-NOPE) specified.", Fault("AddAPVoucher", site.Auth(), Voucher(Unique("ACC-VO"), "X", 10, vendorCode: "ACC-NOPE")));
            Assert.Equal("WS_Vouchers.addAPVoucher, No balance sheet group is set up for G/L branch 1201 and division 1202.", Fault("AddAPVoucher", site.Auth(), Voucher(Unique("ACC-VO"), "X", 10, division: "ACC-DIV2")));
            var unbalanced = Voucher(Unique("ACC-VO"), "X", 20);
            unbalanced.Element("Total").SetElementValue("Value", 999);
            Assert.Equal("WS_Vouchers.addAPVoucher, The journal does not balance: debits 20.00, credits 999.00 (difference -979.00).", Fault("AddAPVoucher", site.Auth(), unbalanced));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM APVouchers WHERE VoucherNumber = '" + (string)unbalanced.Element("VoucherNumber").Element("Code").Element("Value") + "'")));
            Assert.Equal("WS_Accounts.getVoucherExists, Vendor not identified.  Invalid Code (ACC-NOPE) specified.", Fault("getVoucherExists", site.Auth(), Code("VendorID", "ACC-NOPE"), Ex("InvoiceNumber", "X")));
        }

        static XElement Journals(params XElement[] journals) { return new XElement("GLJournals", new XElement("Details", journals)); }

        static XElement GLJournal(string reference, params XElement[] lines)
        {
            return new XElement("GLJournal", new XElement("JournalID", 0), Ex("Date", Today), Ex("Description", "Accrual " + reference), Ex("Reference", reference), new XElement("JournalDetails", lines));
        }

        static XElement Line(string account, params XElement[] amounts)
        {
            return new XElement("GLJournalDetail", Ex("Description", "line"), Code("GLAccount", account), Code("GLDept", "ACC-DEPT"), Code("GLBranch", "ACC-BR"),
                Code("GLDivision", "ACC-DIV"), Code("CustomerNumber", "ACC-C1"), amounts);
        }

        [Fact]
        public void GLJournalsPostTheirLinesBalanced()
        {
            string first = Unique("ACC-J"), second = Unique("ACC-J");
            var r = Call("addGLJournal", site.Auth(), Journals(
                GLJournal(first, Line("ACC-CASH", Ex("DebitAmount", 100)), Line("ACC-SALES", Ex("CreditAmount", 100))),
                GLJournal(second, Line("ACC-CASH", Ex("DebitAmount", 5), Ex("Amount", -25)), Line("ACC-SALES", Ex("Amount", 25)))));
            Assert.Equal("true", Site.Values(r, "addGLJournalResult")[0]);
            Assert.Equal("G/L|Accrual " + first + "|1201|1201|" + customer, Sql("SELECT j.Module + '|' + j.Description + '|' + CONVERT(nvarchar(10), MIN(d.DeptID)) + '|' + CONVERT(nvarchar(10), MIN(d.BalanceSheetGroupID)) + '|' + CONVERT(nvarchar(10), MIN(d.CustomerID)) "
                + "FROM GLJournals j INNER JOIN GLJournalDetails d ON d.JournalID = j.JournalID WHERE j.Reference = '" + first + "' GROUP BY j.Module, j.Description"));
            Journal("Reference = '" + first + "'", Cash + ":100.00", Sales + ":-100.00");
            Journal("Reference = '" + second + "'", Cash + ":-25.00", Sales + ":25.00");
        }

        [Fact]
        public void GLJournalsPostAllOrNothing()
        {
            string good = Unique("ACC-J"), bad = Unique("ACC-J");
            Assert.Equal("The journal does not balance: debits 100.00, credits 90.00 (difference 10.00).", Fault("addGLJournal", site.Auth(), Journals(
                GLJournal(good, Line("ACC-CASH", Ex("Amount", 10)), Line("ACC-SALES", Ex("Amount", -10))),
                GLJournal(bad, Line("ACC-CASH", Ex("DebitAmount", 100)), Line("ACC-SALES", Ex("CreditAmount", 90))))));
            Assert.Equal("GLAccount not identified.  Invalid Code (ACC-NOPE) specified.", Fault("addGLJournal", site.Auth(), Journals(
                GLJournal(good, Line("ACC-NOPE", Ex("Amount", 10)), Line("ACC-SALES", Ex("Amount", -10))))));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM GLJournals WHERE Reference IN ('" + good + "', '" + bad + "')")));
        }
    }
}
