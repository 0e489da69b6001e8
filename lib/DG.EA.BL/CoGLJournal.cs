using System;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>A G/L journal: a dated entry whose lines (debits positive, credits negative) sum to zero. CoGL.PostJournal posts it.</summary>
    public class CoGLJournal
    {
        readonly CoCollection<CoGLJournalDetail> _details = new CoCollection<CoGLJournalDetail>();

        /// <summary>GLJournals.JournalID, set when the journal is posted.</summary>
        public int JournalID { get; internal set; }
        /// <summary>The module the entry comes from: "G/L" for journals entered as such, "A/R" for receipts.</summary>
        public string Module { get; set; }
        public DateTime TransDate { get; set; }
        /// <summary>The period TransDate falls in (CoGL.MakeDatePeriod).</summary>
        public int DatePeriod { get; set; }
        /// <summary>The period the journal posts into (CoGL.MakePostPeriod).</summary>
        public int Period { get; set; }
        public string Description { get; set; }
        public string Reference { get; set; }

        public CoCollection<CoGLJournalDetail> Details
        {
            get { return _details; }
        }

        public CoGLJournal()
        {
            Module = "G/L";
            TransDate = DateTime.Today;
            Description = "";
            Reference = "";
        }

        /// <summary>Adds a line on the account (amount: debit positive, credit negative).</summary>
        internal void AddLine(int glID, int deptID, int branchID, int divisionID, int balanceSheetGroupID, int customerID, string description, double amount)
        {
            CoGLJournalDetail det = new CoGLJournalDetail();
            det.GLID = glID;
            det.DeptID = deptID;
            det.BranchID = branchID;
            det.DivisionID = divisionID;
            det.BalanceSheetGroupID = balanceSheetGroupID;
            det.CustomerID = customerID;
            det.Description = description;
            det.Amount = amount;
            _details.Add(det);
        }
    }

    /// <summary>A journal line: an amount on a G/L account (debit positive, credit negative), with its dept, branch, division and group.</summary>
    public class CoGLJournalDetail
    {
        public int GLID { get; set; }
        public int DeptID { get; set; }
        public int BranchID { get; set; }
        public int DivisionID { get; set; }
        public int BalanceSheetGroupID { get; set; }
        public int CustomerID { get; set; }
        public string Description { get; set; }
        public double Amount { get; set; }

        public CoGLJournalDetail()
        {
            GLID = DeptID = BranchID = DivisionID = BalanceSheetGroupID = CustomerID = Basic.IDNull;
            Description = "";
        }
    }
}
