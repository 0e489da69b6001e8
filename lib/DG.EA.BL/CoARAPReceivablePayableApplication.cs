using System;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// What a receipt line applies to a document of the ledger (ARAPReceivablePayableApplications): Amount + TermDiscount
    /// move the document's open amount (negative on an invoice: it lowers what is owed). Its distributions are the G/L
    /// lines the applied amounts post to when the receipt is posted.
    /// </summary>
    public class CoARAPReceivablePayableApplication
    {
        /// <summary>A share of the application on one account (amounts signed as the application's).</summary>
        internal class Distribution
        {
            public int GLID, DeptID, BranchID, DivisionID;
            public decimal Amount, TermDiscount;
        }

        readonly CoShDepositDetail _detail;
        internal readonly CoCollection<Distribution> Distributions = new CoCollection<Distribution>();

        public CoARAPReceivablePayable ApplyToReceivablePayable { get; internal set; }
        public CoARAPReceivablePayable.enumBaseTypeID ApplyToBaseTypeID { get; set; }
        /// <summary>The document whose money this application spends (Basic.IDNull: the receipt itself).</summary>
        public int MasterReceivablePayableID { get; set; }
        public double Amount { get; set; }
        public currency TermDiscount { get; set; }
        public int TermDiscountGLID { get; set; }
        public int TermDiscountDeptID { get; set; }
        /// <summary>True for the application that leaves a receipt's own money unapplied on itself.</summary>
        public bool IsAApplyToMasterUnappliedApplication { get; set; }
        internal DateTime Date { get; set; }

        internal CoARAPReceivablePayableApplication(CoShDepositDetail detail)
        {
            _detail = detail;
            ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.BT_INVOICE;
            MasterReceivablePayableID = TermDiscountGLID = TermDiscountDeptID = Basic.IDNull;
            Date = DateTime.Today;
        }

        /// <summary>Spreads Amount and TermDiscount over the account of source (null: the document applied to).</summary>
        public void DistributeAmountToDistributions(CoARAPReceivablePayable source)
        {
            DistributeAmountToDistributions(source, Amount, TermDiscount, Amount + (double)TermDiscount, false, false);
        }

        /// <summary>
        /// Makes amount and termDiscount the application's and spreads them over the account of source (null: the document
        /// applied to; its account, else the line's GLID). append keeps the distributions already there; adjustOpenAmount moves
        /// the applied-to document's OpenAmount (in memory, as posting will) by total.
        /// </summary>
        public void DistributeAmountToDistributions(CoARAPReceivablePayable source, double amount, currency termDiscount, double total, bool append, bool adjustOpenAmount)
        {
            if (source == null)
                source = ApplyToReceivablePayable;
            if (source == null)
                throw new InvalidOperationException("The application has no document to apply to.");
            if (!append)
                Distributions.Clear();
            Amount = amount;
            TermDiscount = termDiscount;
            Distribution dist = new Distribution();
            dist.GLID = source.GLID != Basic.IDNull ? source.GLID : _detail.GLID;
            dist.DeptID = Basic.IDNull;
            dist.BranchID = source.BranchID;
            dist.DivisionID = source.DivisionID;
            dist.Amount = (decimal)(currency)amount;
            dist.TermDiscount = (decimal)termDiscount;
            Distributions.Add(dist);
            if (adjustOpenAmount && ApplyToReceivablePayable != null)
                ApplyToReceivablePayable.OpenAmount = ApplyToReceivablePayable.OpenAmount + (currency)total;
        }

        /// <summary>
        /// Makes the application a draw of its line's Amount on the master's unapplied credit (which it raises toward zero),
        /// on the given account. replace clears the other distributions; index is the distribution to set
        /// (DG.Utils.Consts.INDEX_INVALID: a new one).
        /// </summary>
        public void DistributeAmountToMasterUnappliedDistribution(int deptID, int branchID, int divisionID, int glID, bool replace, int index)
        {
            Distribution dist = index >= 0 && index < Distributions.Count && !replace ? Distributions[index] : new Distribution();
            if (replace)
                Distributions.Clear();
            if (!Distributions.Contains(dist))
                Distributions.Add(dist);
            Amount = _detail.Amount;
            TermDiscount = 0;
            dist.GLID = glID;
            dist.DeptID = deptID;
            dist.BranchID = branchID;
            dist.DivisionID = divisionID;
            dist.Amount = (decimal)(currency)Amount;
            dist.TermDiscount = 0;
        }

        /// <summary>Saves the application made by the document receivablePayableID and moves the applied-to document's open amount.</summary>
        internal int Post(int receivablePayableID, int period)
        {
            if (ApplyToReceivablePayable == null || ApplyToReceivablePayable.ID == Basic.IDNull)
                throw new InvalidOperationException("A receipt line applies to a document that is not in the receivable/payable ledger.");
            decimal amount = (decimal)(currency)Amount, discount = (decimal)TermDiscount;
            SQLStatement st = new SQLStatement("ARAPReceivablePayableApplications");
            st.addInt("ReceivablePayableID", receivablePayableID);
            st.addInt("MasterReceivablePayableID", MasterReceivablePayableID != Basic.IDNull ? MasterReceivablePayableID : receivablePayableID);
            st.addInt("ApplyToReceivablePayableID", ApplyToReceivablePayable.ID);
            st.addInt("ApplyToBaseTypeID", (int)ApplyToBaseTypeID);
            st.addBool("IsMasterUnapplied", IsAApplyToMasterUnappliedApplication);
            st.addDateTime("Date", Date);
            st.addInt("Period", period);
            st.addPreparedString("Amount", CoDBUtilities.MoneyValue(amount));
            st.addPreparedString("TermDiscount", CoDBUtilities.MoneyValue(discount));
            int id = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);
            ApplyToReceivablePayable.AdjustOpenAmount(amount + discount);
            return id;
        }
    }
}
