using System;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// A line of a receipt (ARReceiptDetails): an amount applied to an A/R invoice or memo through its
    /// ReceivablePayableApplication, or, for a line made without one, put straight on the account GLID.
    /// </summary>
    public class CoShDepositDetail
    {
        /// <summary>The invoice (ARInvoices.InvoiceID) the line applies to.</summary>
        public int ApplyToID { get; set; }
        /// <summary>What the line takes of the receipt's money (positive on an invoice).</summary>
        public double Amount { get; set; }
        /// <summary>The term discount the applied-to invoice grants this payment.</summary>
        public currency TermDiscount { get; private set; }
        /// <summary>The invoice's open amount after the line: as the caller reckons it (SetFromARInvoice), as saved once posted.</summary>
        public currency OpenAmount { get; set; }
        /// <summary>The account the line posts to (the invoice's A/R account unless set).</summary>
        public int GLID { get; set; }
        public int TermDiscountGLID { get; set; }
        public int TermDiscountDeptID { get; set; }
        public bool TaxAdjustment { get; set; }
        /// <summary>null for a line made without an application.</summary>
        public CoARAPReceivablePayableApplication ReceivablePayableApplication { get; private set; }

        internal CoShDepositDetail(bool withApplication)
        {
            ApplyToID = GLID = TermDiscountGLID = TermDiscountDeptID = Basic.IDNull;
            if (withApplication)
                ReceivablePayableApplication = new CoARAPReceivablePayableApplication(this);
        }

        /// <summary>
        /// Points the line at the invoice applyToID: its ledger document, its A/R account, amount as the line's Amount and
        /// openAmount as the invoice's open amount after it. The application applies -amount, and the term discount the
        /// invoice grants when amount on date pays it in full (receipts of money only; an applied credit, AI, gets none).
        /// </summary>
        public void SetFromARInvoice(string receiptType, currency amount, currency openAmount, int applyToID, DateTime date)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT InvoiceNumber, ReceivablePayableID FROM ARInvoices WHERE InvoiceID = [@InvoiceID]");
            ss.addInt("@InvoiceID", applyToID);
            Results rs;
            if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
            {
                Connection.CloseResults(rs);
                throw new Exception("A/R invoice " + applyToID + " does not exist.");
            }
            string number = rs.NZFieldValueString("InvoiceNumber");
            int rpID = rs.NZFieldValueID("ReceivablePayableID");
            Connection.CloseResults(rs);
            if (rpID == Basic.IDNull)
                throw new Exception("A/R invoice " + number + " is not in the receivable ledger.");

            CoARAPReceivablePayable rp = new CoARAPReceivablePayable();
            rp.Load(rpID);
            ApplyToID = applyToID;
            Amount = amount;
            OpenAmount = openAmount;
            if (rp.GLID != Basic.IDNull)
                GLID = rp.GLID;
            bool discounted = receiptType != "AI" && rp.TermDiscount != 0 && date.Date <= rp.TermDiscountDate.Date
                && amount + rp.TermDiscount >= rp.OpenAmount;
            TermDiscount = discounted ? rp.TermDiscount : 0;

            if (ReceivablePayableApplication != null)
            {
                ReceivablePayableApplication.ApplyToReceivablePayable = rp;
                ReceivablePayableApplication.ApplyToBaseTypeID = rp.BaseTypeID;
                ReceivablePayableApplication.Date = date <= Basic.DateNull ? DateTime.Today : date;
                ReceivablePayableApplication.Amount = -Amount;
                ReceivablePayableApplication.TermDiscount = TermDiscount * -1;
                ReceivablePayableApplication.Distributions.Clear();
            }
        }

        /// <summary>
        /// Gives Amount and TermDiscount the sign of the document applied to: positive on an invoice or debit memo, negative
        /// on a credit. Every receipt type the callers use (R, AI) applies amounts that way.
        /// </summary>
        public void SetSignOnAmounts(string receiptType)
        {
            CoARAPReceivablePayable rp = ReceivablePayableApplication != null ? ReceivablePayableApplication.ApplyToReceivablePayable : null;
            if (rp == null)
                return;
            int sign = rp.Amount < 0 ? -1 : 1;
            Amount = Math.Abs(Amount) * sign;
            TermDiscount = (currency)(Math.Abs((decimal)TermDiscount) * sign);
        }
    }
}
