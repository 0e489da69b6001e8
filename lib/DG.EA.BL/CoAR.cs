using System;

namespace DG.EA.BL
{
    /// <summary>The accounts receivable module: receipts and their period.</summary>
    public class CoAR
    {
        /// <summary>A new receipt dated today in the A/R period.</summary>
        public CoARReceipt CreateReceipt()
        {
            CoARReceipt receipt = new CoARReceipt();
            CoGL gl = new CoGL();
            int postPeriod = GetPostPeriod();
            receipt.TransDate = DateTime.Today;
            receipt.DatePeriod = gl.MakeDatePeriod(postPeriod, receipt.TransDate);
            receipt.Period = gl.MakePostPeriod(postPeriod, receipt.DatePeriod);
            return receipt;
        }

        /// <summary>The period A/R transactions post into (see CoDBUtilities.GL_GetPeriod).</summary>
        public int GetPostPeriod()
        {
            return CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR);
        }

        /// <summary>
        /// Posts the receipt: ARReceipts and its lines, the applications that lower the open amounts of the invoices it pays,
        /// its own ledger document holding what is left unapplied, and its G/L entry. Returns the ReceiptID.
        /// </summary>
        public int PostReceipt(CoARReceipt receipt)
        {
            return receipt.Post();
        }
    }
}
