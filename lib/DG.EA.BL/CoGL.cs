using System;
using System.Globalization;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>The general ledger: periods, branches, divisions, balance sheet groups and journal posting.</summary>
    public class CoGL
    {
        public CoGLBalanceSheetGroups BalanceSheetGroups { get; private set; }
        public CoGLBranches Branches { get; private set; }
        public CoGLDivisions Divisions { get; private set; }

        public CoGL()
        {
            BalanceSheetGroups = new CoGLBalanceSheetGroups();
            Branches = new CoGLBranches();
            Divisions = new CoGLDivisions();
        }

        /// <summary>The period G/L entries post into (see CoDBUtilities.GL_GetPeriod).</summary>
        public int GetPostPeriod()
        {
            return CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GLPM_GL);
        }

        /// <summary>The period the date falls in (GLPeriods, else yyyymm); postPeriod when there is no date.</summary>
        public int MakeDatePeriod(int postPeriod, DateTime date)
        {
            return date <= Basic.DateNull ? postPeriod : CoDBUtilities.DatePeriod(date);
        }

        /// <summary>The period a transaction of datePeriod posts into: datePeriod, or postPeriod when datePeriod is before it (closed).</summary>
        public int MakePostPeriod(int postPeriod, int datePeriod)
        {
            return datePeriod < postPeriod ? postPeriod : datePeriod;
        }

        /// <summary>
        /// Posts the journal (GLJournals, GLJournalDetails) and sets its JournalID. Refuses a journal without lines, one whose
        /// lines do not sum to zero, a line on an account GLAccounts lacks, and a period closed for the G/L. A journal without
        /// periods gets them from its TransDate.
        /// </summary>
        public void PostJournal(CoGLJournal journal)
        {
            if (journal.Details.Count == 0)
                throw new InformationalException("The journal has no lines.");

            decimal debits = 0, credits = 0;
            foreach (CoGLJournalDetail det in journal.Details)
            {
                decimal amount = Math.Round((decimal)det.Amount, 4, MidpointRounding.AwayFromZero);
                if (amount > 0)
                    debits += amount;
                else
                    credits -= amount;
                if (Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM GLAccounts WHERE AccountID = " + det.GLID) == 0)
                    throw new InformationalException("The journal line '" + det.Description + "' names G/L account " + det.GLID + ", which does not exist.");
            }
            if (debits != credits)
                throw new InformationalException(string.Format(CultureInfo.InvariantCulture,
                    "The journal does not balance: debits {0:0.00##}, credits {1:0.00##} (difference {2:0.00##}).", debits, credits, debits - credits));

            if (journal.Period == 0)
            {
                journal.DatePeriod = MakeDatePeriod(GetPostPeriod(), journal.TransDate);
                journal.Period = MakePostPeriod(GetPostPeriod(), journal.DatePeriod);
            }
            if (CoDBUtilities.PeriodClosed("GLClosed", journal.Period))
                throw new InformationalException("G/L period " + journal.Period + " is closed.");

            Connection.BeginTrans("CoGL.PostJournal");
            try
            {
                SQLStatement st = new SQLStatement("GLJournals");
                st.addString("Module", journal.Module, 8);
                st.addDateTime("TransDate", journal.TransDate);
                st.addInt("DatePeriod", journal.DatePeriod);
                st.addInt("Period", journal.Period);
                st.addString("Description", journal.Description ?? "", 255);
                st.addString("Reference", journal.Reference ?? "", 64);
                st.addString("CreatorID", DG.Environment.Common.AppUserName, 8);
                journal.JournalID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);

                foreach (CoGLJournalDetail det in journal.Details)
                {
                    st = new SQLStatement("GLJournalDetails");
                    st.addInt("JournalID", journal.JournalID);
                    st.addInt("GLID", det.GLID);
                    st.addPreparedString("DeptID", CoDBUtilities.IDValue(det.DeptID));
                    st.addPreparedString("BranchID", CoDBUtilities.IDValue(det.BranchID));
                    st.addPreparedString("DivisionID", CoDBUtilities.IDValue(det.DivisionID));
                    st.addPreparedString("BalanceSheetGroupID", CoDBUtilities.IDValue(det.BalanceSheetGroupID));
                    st.addPreparedString("CustomerID", CoDBUtilities.IDValue(det.CustomerID));
                    st.addString("Description", det.Description ?? "", 255);
                    st.addPreparedString("Amount", CoDBUtilities.MoneyValue(det.Amount));
                    Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert);
                }
                Connection.CommitTrans("CoGL.PostJournal");
            }
            catch
            {
                Connection.RollbackTrans("CoGL.PostJournal");
                throw;
            }
        }
    }

    /// <summary>The G/L branches (GLBranches).</summary>
    public class CoGLBranches
    {
        /// <summary>The main branch (MainBranch), else the first active branch.</summary>
        public int DefaultBranchID
        {
            get
            {
                Results rs;
                Connection.GetResults("SELECT TOP 1 BranchID FROM GLBranches WHERE Active = 1 ORDER BY MainBranch DESC, BranchID", out rs);
                bool found = rs.HasMoreRecords();
                int id = found ? rs.FieldValueInt("BranchID") : Basic.IDNull;
                Connection.CloseResults(rs);
                if (!found)
                    throw new InformationalException("No active G/L branch is set up.");
                return id;
            }
        }

        public CoGLBranch GetBranch(int branchID)
        {
            CoGLBranch branch = new CoGLBranch();
            branch.Load(branchID);
            return branch;
        }
    }

    /// <summary>A G/L branch.</summary>
    public class CoGLBranch
    {
        public int BranchID { get; private set; }
        public string BranchNumber { get; private set; }
        /// <summary>The branch whose A/P account the branch's vouchers post to: GLBranches.DefaultAPBranchID, else the branch itself.</summary>
        public int DefaultAPBranchID { get; private set; }

        internal void Load(int branchID)
        {
            Results rs;
            if (!Connection.GetResults("SELECT BranchID, BranchNumber, ISNULL(DefaultAPBranchID, BranchID) AS DefaultAPBranchID FROM GLBranches WHERE BranchID = " + branchID, out rs))
            {
                Connection.CloseResults(rs);
                throw new InformationalException("G/L branch " + branchID + " does not exist.");
            }
            BranchID = rs.FieldValueInt("BranchID");
            BranchNumber = rs.NZFieldValueString("BranchNumber");
            DefaultAPBranchID = rs.FieldValueInt("DefaultAPBranchID");
            Connection.CloseResults(rs);
        }
    }

    /// <summary>The G/L divisions (GLDivisions).</summary>
    public class CoGLDivisions
    {
        /// <summary>The main division (MainDivision), else the first one.</summary>
        public int MainDivisionID
        {
            get
            {
                Results rs;
                Connection.GetResults("SELECT TOP 1 DivisionID FROM GLDivisions ORDER BY MainDivision DESC, DivisionID", out rs);
                bool found = rs.HasMoreRecords();
                int id = found ? rs.FieldValueInt("DivisionID") : Basic.IDNull;
                Connection.CloseResults(rs);
                if (!found)
                    throw new InformationalException("No G/L division is set up.");
                return id;
            }
        }
    }

    /// <summary>The balance sheet groups: the group of each branch/division pair (GLBalanceSheetGroupDetails).</summary>
    public class CoGLBalanceSheetGroups
    {
        /// <summary>The group of the branch and division; Basic.IDNull with errorCode set to the reason when there is none ("" otherwise).</summary>
        public int GetBalanceSheetGroupID(int branchID, int divisionID, ref string errorCode)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT BalanceSheetGroupID FROM GLBalanceSheetGroupDetails WHERE BranchID = [@BranchID] AND DivisionID = [@DivisionID]");
            ss.addInt("@BranchID", branchID);
            ss.addInt("@DivisionID", divisionID);
            Results rs;
            bool found = Connection.ExecuteSQLStringWithRs(ss, out rs);
            int id = found ? rs.FieldValueInt("BalanceSheetGroupID") : Basic.IDNull;
            Connection.CloseResults(rs);
            errorCode = found ? "" : "No balance sheet group is set up for G/L branch " + branchID + " and division " + divisionID + ".";
            return id;
        }

        /// <summary>The group of the branch and division; throws when there is none (context, when given, starts the message).</summary>
        public int GetBalanceSheetGroupIDOrThrow(int branchID, int divisionID, string context)
        {
            string error = "";
            int id = GetBalanceSheetGroupID(branchID, divisionID, ref error);
            if (error.Length > 0)
                throw new InformationalException(string.IsNullOrEmpty(context) ? error : context + ": " + error);
            return id;
        }
    }
}
