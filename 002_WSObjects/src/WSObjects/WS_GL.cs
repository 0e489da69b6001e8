/*
 * Carries GL journal batches and posts them. GLJournals keeps its journals in a lazily created
 * ArrayList that addDetail and the Details setter fill, and its getter copies that list into a
 * typed array. WS_GL.AddGLJournal opens one transaction and builds and posts one CoGLJournal per
 * journal, resolving each detail's account, department, branch, division and customer. It commits
 * once and returns a true Bool_ex, while any failure rolls back every journal in the batch and
 * rethrows.
 */
using System;
using System.Collections;
using DG.EA.BL;
using DG.DB;
using DG.DB.Utils;
using WSObjects.WSTypes;

namespace WSObjects
{
	public class GLJournals
	{
		public string TimeStamp;

	        private ArrayList _details;
	
		public void clearDetails()
		{
		    if (_details != null)
			_details.Clear();
	
		    _details = null;
		}
	
		public int addDetail(GLJournal dt)
		{
		    if (_details == null)
			_details = new ArrayList();
	
		    return _details.Add(dt);
		}
	
		public GLJournal[] Details
		{
		    set
		    {
			clearDetails();
	
			if (value != null)
			{
			    _details = new ArrayList();
	
			    foreach (GLJournal dt in value)
				_details.Add(dt);
			}
			       }
			       get
			       {
				       if (_details != null)
					   return (GLJournal[]) _details.ToArray(typeof(GLJournal));
				       return null;
			       }   
		}
	}

	public class GLJournal
	{
		public int JournalID;
		public DateTime_ex Date;
		public String_ex Description;
		public String_ex Reference;
		public String_ex        optBatch;
		public GLJournalDetail[] JournalDetails;
	}

	public class GLJournalDetail
	{
		public String_ex Description;
		public eaCodeType GLAccount;
		public eaCodeType GLDept;
		public eaCodeType GLBranch;
		public eaCodeType GLDivision;
		public eaCodeType CustomerNumber;
		public Double_ex Amount;
		public Double_ex CreditAmount;
		public Double_ex DebitAmount;
	}

	public class WS_GL
	{
		public Bool_ex AddGLJournal(GLJournals Journals, AuthInfo auth)
		{
			Bool_ex ret = new Bool_ex();
			ret.Valid = true;
			ret.Value = false;
			
			try
			{
				Connection.BeginTrans("WS_GL.AddGLJournal");
				
				
				// A null Details list is treated as empty, so nothing is posted and the call still
				// commits and returns true.
				foreach (GLJournal GLDetail in Journals.Details ?? new GLJournal[0])
				{
					CoGLJournal journal = new CoGLJournal();
					journal.TransDate = (DateTime)GLDetail.Date;
					// Both periods derive from the current GL post period and the journal date.
					journal.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(CoConnection.Instance.GL.GetPostPeriod(), journal.TransDate);
					journal.Period = CoConnection.Instance.GL.MakePostPeriod(CoConnection.Instance.GL.GetPostPeriod(), journal.DatePeriod);
					journal.Description = GLDetail.Description;
					
					if (GLDetail.Reference.Valid)
						journal.Reference = GLDetail.Reference;
					
					// Each journal must carry a non-null JournalDetails array.
					for (int i = 0; i < GLDetail.JournalDetails.Length; i++)
					{
						GLJournalDetail detail = GLDetail.JournalDetails[i];
						CoGLJournalDetail det = new CoGLJournalDetail();
						
						if (detail.GLAccount.Valid)
							WS_Utils.ensureGLAccount(ref detail.GLAccount);
						if (detail.GLDept.Valid)
							WS_Utils.ensureGLDept(ref detail.GLDept);
						if (detail.GLBranch.Valid)
							WS_Utils.ensureGLBranch(ref detail.GLBranch);
						if (detail.GLDivision.Valid)
							WS_Utils.ensureGLDivision(ref detail.GLDivision);
						
						if (detail.CustomerNumber.Valid)
						{
							// A customer given by code is resolved to an ID; otherwise one given
							// by ID gets its code filled in.
							if (detail.CustomerNumber.Code.Valid)
								WS_Utils.ensureCustomerID(ref detail.CustomerNumber);
							else if (detail.CustomerNumber.ID.Valid)
								WS_Utils.ensureCustomerNumber(ref detail.CustomerNumber);
							
							det.CustomerID = detail.CustomerNumber.ID.Value;
						}
						
						det.GLID = detail.GLAccount.ID.Value;
						det.DeptID = detail.GLDept.ID.Value;
						det.BranchID = detail.GLBranch.ID.Value;
						det.DivisionID = detail.GLDivision.ID.Value;
						
						if (detail.Description.Valid)
							det.Description = detail.Description.Value;
						
						// Later checks override earlier ones, so Amount wins over DebitAmount,
						// which wins over CreditAmount. A credit of 100 becomes -100, but a valid
						// debit of 40 on the same line leaves 40.
						if (detail.CreditAmount.Valid)
							det.Amount = System.Math.Abs(detail.CreditAmount.Value) * -1;
						if (detail.DebitAmount.Valid)
							det.Amount = System.Math.Abs(detail.DebitAmount.Value);
						if (detail.Amount.Valid)
							det.Amount = detail.Amount.Value;

						string bsErrorCode = "";
						// The balance sheet group is looked up from the branch and division just
						// resolved.
						det.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupID(det.BranchID, det.DivisionID, ref bsErrorCode);
						
						journal.Details.Add(det);
					}
					
					CoConnection.Instance.GL.PostJournal(journal);
				}
				
				Connection.CommitTrans("WS_GL.AddGLJournal");
			}
			catch (Exception ex)
			{
				Connection.RollbackTrans("WS_GL.AddGLJournal");
				throw ex;
			}

			// Reached only after a successful commit, because failures leave by the rethrow.
			ret.Value = true;
			return ret;
		}
	}
}
