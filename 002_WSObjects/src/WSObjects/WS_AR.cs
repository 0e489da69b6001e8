/*
 * Posts accounts-receivable activity through the DG business layer. AddARPayment records a check
 * receipt against a single invoice. The invoice helpers load an invoice by its number.
 * AddARCreditMemoAndApplyToARInvoice saves a credit or debit memo and, when apply-to lines are
 * given, posts an "AI" receipt applying that memo to those invoices. GL account IDs are read from
 * the general registry subkey. Saving the memo and posting its receipt happen inside one named
 * transaction that is rolled back when any exception escapes.
 */
using System;
using System.Collections;
using DG.DB;
using DG.EA.BL;
using DG.DB.Utils;
using WSObjects.WSTypes;

namespace WSObjects
{
	public class WS_AR
	{
		/// <summary>
		/// Receipt number is drawn from the registry counter keyed by the receipt type "R". No
		/// transaction is opened here, and the whole payment goes to the one invoice named by
		/// payment.InvoiceNumber.
		/// </summary>
		public void AddARPayment (ARPaymentData payment)
		{
			CoAR coAR = new CoAR();
			CoARInvoice inv = new CoARInvoice();
			CoARReceipt receipt = new CoARReceipt();
			
			inv.Load(CoARInvoice.GetIdForNumber(payment.InvoiceNumber.Code));
			
			receipt.ReceiptType = "R";
			receipt.ReceiptNumber = DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.RSK_GENERAL, receipt.ReceiptType);
			receipt.LoadChargeAccountInfoFromInvoiceID(inv.InvoiceID);
			receipt.CheckDate = (DateTime) payment.CheckDate;
			receipt.CheckNumber = payment.CheckNumber;
			receipt.Amount = currency.ConvertTo((double) payment.Amount);
			receipt.TransDate = (DateTime) payment.PaymentDate;
			receipt.Method = "CH";
            receipt.CustomerID = inv.BillToID;
			// The date period combines the AR posting period with the check date, not the payment
			// date.
			receipt.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(coAR.GetPostPeriod(), receipt.CheckDate);
			receipt.SetTransactionType();
			receipt.GLID = Convert.ToInt32(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.RSK_GENERAL, "ARGLID"));
			receipt.UnappliedGLID = Convert.ToInt32(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.RSK_GENERAL, "ARUnappliedGLID"));
			receipt.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;

            string bsErrorCode = String.Empty;
            // The balance sheet group is resolved for the default branch and the main division set
            // just above.
            receipt.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupID(
                CoConnection.Instance.GL.Branches.DefaultBranchID, receipt.DivisionID, ref bsErrorCode);
			
			//Get Detail
			CoShDepositDetail det = receipt.CreateDepositDetail(true);
			det.ApplyToID = inv.InvoiceID;
			// The remaining open amount is passed precomputed: an invoice open for 500 paid with
			// 200 gives 300.
			det.SetFromARInvoice(receipt.ReceiptType, receipt.Amount, inv.ReceivablePayable.OpenAmount - receipt.Amount, det.ApplyToID, receipt.CheckDate);
			det.ReceivablePayableApplication.TermDiscountGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.RSK_GENERAL, "ARTermDiscountGLID");
			det.ReceivablePayableApplication.TermDiscountDeptID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.RSK_GENERAL, "ARTermDiscountDeptID");
			det.TermDiscountGLID = det.ReceivablePayableApplication.TermDiscountGLID;
			det.TermDiscountDeptID = det.ReceivablePayableApplication.TermDiscountDeptID;
			det.GLID = Convert.ToInt32(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.RSK_GENERAL, "ARGLID"));
			det.Amount = currency.ConvertTo((double) payment.Amount);
			det.TaxAdjustment = false;

			// Application amounts carry the opposite sign of the detail, so a 200 detail applies
			// -200, and both must be set before the distribution call below uses them.
			det.ReceivablePayableApplication.TermDiscount = det.TermDiscount * -1;
			det.ReceivablePayableApplication.Amount = det.Amount * -1;
			det.ReceivablePayableApplication.DistributeAmountToDistributions(null); 

			receipt.Details.Add(det);

			coAR.PostReceipt(receipt);
		}
	
		public DateTime GetInvoiceDate (string invoiceNumber)
		{
			// Loads the whole invoice only to return its transaction date.
			return LoadInvoice(invoiceNumber).TransDate; 
		}
		
		public string GetInvoiceBillToCustomerNumber (string invoiceNumber)
		{
			CoARInvoice inv = LoadInvoice(invoiceNumber);
			CoARCustomer cust = new CoARCustomer();
			// Looks up the bill-to customer, which may differ from the invoice's customer, and
			// returns its number.
			cust.Load(new Results(), inv.BillToID);
			return cust.CustomerNumber;
		}

		/// <summary>
		/// Resolves the number to an ID with GetIdForNumber, then loads that record.
		/// </summary>
		private CoARInvoice LoadInvoice (string invoiceNumber)
		{
			CoARInvoice inv = new CoARInvoice();
			inv.Load(CoARInvoice.GetIdForNumber(invoiceNumber));
			return inv;
		}
		
		
	
		/// <summary>
		/// Joins ARInvoices to itself to find memos whose ApplyToID points at the invoice with the
		/// given number and type, filtered by the memo's external reference. Returns null when the
		/// query fails and an empty array when no rows match.
		/// </summary>
		private eaCodeType[] GetARMemoByApplyToNumber (String_ex MemoExtReferenceNumber, eaCodeType ApplyToNumber, String_ex ApplyToType)
		{
			DG.DB.SQLString sql;
			ArrayList ret = null;

			sql = new SQLString();
			sql.Append("SELECT memo.InvoiceID, memo.InvoiceNumber FROM ARInvoices memo INNER JOIN ARInvoices inv ON inv.InvoiceID = memo.ApplyToID WHERE inv.InvoiceNumber = [@ApplyToNumber] AND inv.Type = [@ApplyToType] AND memo.ExtReferenceNumber  = [@ExtReferenceNumber]");
            sql.addString("@ApplyToNumber", ApplyToNumber.Code.Value);
            sql.addString("@ApplyToType", ApplyToType.Value);
			sql.addString("@ExtReferenceNumber", MemoExtReferenceNumber.Value);
			
			Results rs;
			
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
			{
				ret = new ArrayList();

				while (rs.HasMoreRecords())
				{
					eaCodeType invID = new eaCodeType();

					WS_Utils.FilleaCode(ref invID, rs, "InvoiceID", "InvoiceNumber");
					ret.Add(invID);
					rs.MoveNext();
				}
			}
			// Results are closed whether or not the query succeeded.
			DG.DB.Connection.CloseResults(rs);
			
			if (ret == null) return null;
			return (eaCodeType[]) ret.ToArray(typeof(eaCodeType));
		}
	
		public eaCodeType AddARDebitMemoAndApplyToARCreditMemo (MemoData memoData)
		{
			// Shares the credit memo path; the sign of memoData.Amount alone decides between a
			// credit and a debit memo.
			return AddARCreditMemoAndApplyToARInvoice(memoData);
		}
		
		public eaCodeType AddARCreditMemoAndApplyToARInvoice (MemoData memoData)
		{                
			try
			{
                // Validate the GL Account.
                WS_Utils.ensureGLAccount(ref memoData.GLID);

                // Validate the division and branch.
                if (memoData.GLBranch.Valid)
                    WS_Utils.ensureGLBranch(ref memoData.GLBranch);

                if (memoData.GLDivision.Valid)
                    WS_Utils.ensureGLDivision(ref memoData.GLDivision);

				CoARInvoice memo = new CoARInvoice();
				CoARInvoiceDetail memoDet = new CoARInvoiceDetail();
				CoGL gl = new CoGL();

				// Save division ID and Branch ID to local variables 
				int iDivisionID = (int)memoData.GLDivision.ID;
				int iBranchID = (int)memoData.GLBranch.ID;


				// Stays null when there are no apply-to lines, so only the memo is saved and the
				// receipt block after Save is skipped.
				CoARReceipt receipt = null;
				// Summed from each line's applied amount and compared with the memo amount. Lines
				// of 100 and 200 against a 300 memo pass. Two lines without ApplyToAmount each
				// take the full 300, sum to 600 and throw.
				currency totalAmount = 0;

				// Handle detail references.
				if (memoData.ApplyToDetails.Count > 0)
				{
					// Create a payment to apply to for each invoice in the detail list.
					receipt = CoConnection.Instance.AR.CreateReceipt();
					receipt.ReceiptType = "AI";

					// Get the required accounts on the payment.
					receipt.GLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.RSK_GENERAL, "ARCashGLID");
					// The receipt moves no cash; it only carries applications.
					receipt.Amount = 0;
					receipt.UnappliedGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.RSK_GENERAL, "ARUnappliedGLID");

					// Apply the amount of the memo to these accounts.
					for (int d = 0; d < memoData.ApplyToDetails.Count; d++)
					{
						MemoDetailData det = memoData.ApplyToDetails[d];
						// Resolves the line's invoice number to an ID, which the load below needs.
						WS_Utils.ensureARInvoiceID(ref det.ApplyToNumber);

						CoARInvoice invApply = new CoARInvoice();
						invApply.Load(det.ApplyToNumber.ID.Value);

						CoShDepositDetail pdet = receipt.CreateDepositDetail(true);
						
						// Called with zero amounts; the real amount is set next and its sign
						// adjusted for the receipt type.
						pdet.SetFromARInvoice(receipt.ReceiptType, 0, 0, invApply.InvoiceID, memoData.Date.Value);
						pdet.Amount = det.ApplyToAmount.Valid ? det.ApplyToAmount.Value : memoData.Amount.Value;
						pdet.SetSignOnAmounts(receipt.ReceiptType);

						// Adjust open amounts.
						pdet.ReceivablePayableApplication.DistributeAmountToDistributions(null, -pdet.Amount, 0, -pdet.Amount, false, true);

						// Application amount is the negated detail amount, with no term discount
						// on memo applications.
						pdet.ReceivablePayableApplication.Amount = -pdet.Amount;
						pdet.ReceivablePayableApplication.TermDiscount = 0;
						
						// Added after SetSignOnAmounts, so the total reflects the signed amount
						// compared below.
						totalAmount += (currency)pdet.Amount;

						receipt.Details.Add(pdet);
						pdet = null;
					}

					// The total must equal.
					if (totalAmount != memoData.Amount.Value)
						throw new DG.Exceptions.InformationalException("Memo amount does not equal the sum of the invoices to be applied to");
				}

				// The remaining checks all relate the credit memo itself, and not its receipts.
				WS_Utils.ensureCustomerID(ref memoData.CustomerID);
				int iCustomerID = (int)memoData.CustomerID.ID; // Set customer ID.

				CoARCustomer cust = new CoARCustomer();
				int iGLID = memoData.GLID.ID.Value;
				// The branch ID serves as the department value here; it becomes the detail's
				// BranchID and later the department argument for the unapplied distribution.
				int iDeptID = memoData.GLBranch.ID.Value;
				int iCashGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.RSK_GENERAL, "ARGLID"); // Main A/R account
				
				memoDet.BranchID = iDeptID;
				memoDet.DivisionID = iDivisionID;
				memoDet.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(memoDet.BranchID, memoDet.DivisionID, "");		
				memoDet.Description = memoData.Description;
				memoDet.GLID = iGLID;
				memoDet.AcctNumber = "";
				memoDet.AcctName = "";
				memoDet.DeptID = Basic.IDNull;
				memoDet.DeptNumber = "";
				memoDet.DeptName = "";
                // Both branches store the amount unchanged; only the type differs. Zero or
                // positive becomes "CM", and -50 becomes "DM" with a -50 detail.
                if (memoData.Amount >= 0)
                {
                    memoDet.Amount = memoData.Amount.Value;
                    memo.InvoiceType = "CM";
                }
                else
                {
                    memoDet.Amount = memoData.Amount.Value;
                    memo.InvoiceType = "DM";
                }
				memoDet.TaxFlag = 0;
				memoDet.CostGLID = Basic.IDNull;
				memoDet.CostAcctNumber = "";
				memoDet.CostAcctName = "";
				memoDet.CostDeptID = Basic.IDNull;
				memoDet.CostDeptNumber = "";
				memoDet.CostDeptName = "";
				memoDet.CostAppliedGLID = Basic.IDNull;
				memoDet.CostAppAcctNumber = "";
				memoDet.CostAppAcctName = "";
				memoDet.CostAppliedDeptID = Basic.IDNull;
				memoDet.CostAppDeptNumber = "";
				memoDet.CostAppDeptName = "";
				memoDet.Cost = 0;
				memo.Details.Add(memoDet);
				
				string tempDescription = memoData.Description;

				// Placeholder number; the value read back from InvoiceNumber after Save is what
				// gets returned.
				memo.InvoiceNumber = "(Next)";
				memo.CustomerID = iCustomerID;
				memo.BillToID = iCustomerID;
				memo.ApplyToID = Basic.IDNull;
				memo.TransDate = memoData.Date.Value;
				// The date period comes from the GL module period and the transaction date, and
				// the post period is derived from that date period.
				memo.DatePeriod = gl.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GLPM_GL), memo.TransDate);
				memo.Period = gl.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GLPM_GL), memo.DatePeriod);
				memo.Description = tempDescription;
				memo.PONumber = "";
				memo.TermID = Basic.IDNull;
				memo.Module = "A/R";
				memo.DueDate = memo.TransDate;
				memo.SalesRepID = Basic.IDNull;
				// The customer record supplies identical mail-to and ship-to name and address
				// fields.
				cust.Load(null, iCustomerID);
				memo.MailToName = cust.CustomerName;
				memo.MailToAttn = cust.Attn;
				memo.MailToAddress = cust.Address;
				memo.MailToCity = cust.City;
				memo.MailToState = cust.State;
				memo.MailToZip = cust.Zip;
				memo.MailToCountry = cust.Country;
				memo.ShipToName = cust.CustomerName;
				memo.ShipToAttn = cust.Attn;
				memo.ShipToAddress = cust.Address;
				memo.ShipToCity = cust.City;
				memo.ShipToState = cust.State;
				memo.ShipToZip = cust.Zip;
				memo.ShipToCountry = cust.Country;
				memo.Remarks = tempDescription;
				memo.DiscountRate = 0;
				memo.DiscountGLID = Basic.IDNull;
				memo.FreightGLID = Basic.IDNull;
				memo.Freight = 0;
				memo.TaxCodeID = Basic.IDNull;
				memo.GLID = iCashGLID;
				memo.UserStr1 = "";
				memo.UserStr2 = "";

				memo.BranchID = iBranchID; 
				// The AR branch is looked up in GLBranches by the memo's branch ID.
				memo.ARBranchID = Connection.GetSingleDBValueInt("DefaultARBranchID", "GLBranches","BranchID = " + iBranchID);

                // The transaction type name is read before the transaction starts and used only in
                // the receipt description.
                SQLString sql = new SQLString();
                sql.Append("SELECT TransactionType FROM ShTransactionTypes WHERE TransactionTypeID = [@TransactionTypeID]");
                sql.addID("@TransactionTypeID", memo.TransactionTypeID);

                string siInvType = DG.DB.Connection.GetSingleDBValueString(sql.getSQLString());

				// Everything before this point only reads or validates; writes begin here.
				Connection.BeginTrans("WS_AR.AddARCreditMemoAndApplyToARInvoice");

				// Save's return value becomes the memo ID handed back to the caller and used to
				// link the receipt below.
				memoData.MemoID.ID.Value = memo.Save();
				memoData.MemoID.Code.Value = memo.InvoiceNumber;
				
				if (receipt != null)
				{
					// Unadjust open amounts.
					CoShDepositDetail rdet = receipt.CreateDepositDetail(true);
					rdet = receipt.CreateDepositDetail(true);

					// Ties the applied total to the new memo as an unapplied line: a 300 total
					// gives amount 300 and open amount -300.
					rdet.SetFromARInvoice(receipt.ReceiptType, totalAmount, -totalAmount, memoData.MemoID.ID, memo.TransDate);
					rdet.GLID = receipt.UnappliedGLID;
                    rdet.ReceivablePayableApplication.ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.BT_UNAPPLIED;

					// Make sure the base computing window is up-to-date with the receipt's current state.
					rdet.ReceivablePayableApplication.DistributeAmountToMasterUnappliedDistribution(0, iDeptID, iDivisionID, rdet.GLID, true, DG.Utils.Consts.INDEX_INVALID);

					// The receipt, its receivable/payable and the application all point at the
					// same master receivable/payable from the unapplied line.
					receipt.AppliedReceivablePayableID = rdet.ReceivablePayableApplication.ApplyToReceivablePayable.ID;
					receipt.ReceivablePayable.MasterReceivablePayableID = rdet.ReceivablePayableApplication.ApplyToReceivablePayable.ID;
					rdet.ReceivablePayableApplication.MasterReceivablePayableID = rdet.ReceivablePayableApplication.ApplyToReceivablePayable.ID;
					rdet.ReceivablePayableApplication.IsAApplyToMasterUnappliedApplication = false;

					receipt.Details.Add(rdet);
					rdet = null;

					// Number, dates and periods are copied from the memo so the receipt posts in
					// the same period.
					receipt.ReceiptNumber = "(Next)";
					receipt.CustomerID = memo.BillToID;
					receipt.TransDate = memo.TransDate;
					receipt.DatePeriod = memo.DatePeriod;
					receipt.Period = memo.Period;
					// The type is always "AI" on this path, so the description is always built
					// from type name, memo number and description.
					if (receipt.ReceiptType == "AI")
                    {
                        receipt.Description = siInvType + ": " + memo.InvoiceNumber + " " + memo.Description;
                    }
					// Cash method with empty check fields, since no actual payment exists.
					receipt.Method = "CA";
					receipt.CheckNumber = "";
					receipt.CheckDate = Basic.DateNull;
					receipt.EFTReference = "";
					receipt.FeeGLID = Basic.IDNull;
					receipt.FeeDeptID = Basic.IDNull;
					receipt.Fee = 0;
					receipt.AppliedID = Basic.IDNull;

					receipt.BranchID = memoDet.BranchID;
					receipt.DivisionID = memoDet.DivisionID;
					receipt.BalanceSheetGroupID = memoDet.BalanceSheetGroupID;		
	
					// Posted inside the open transaction, so a posting failure also undoes the
					// saved memo.
					CoConnection.Instance.AR.PostReceipt(receipt);
				}

				Connection.CommitTrans("WS_AR.AddARCreditMemoAndApplyToARInvoice");
				
				return memoData.MemoID;
			}
			catch
			{
				// Also reached for exceptions thrown before BeginTrans, such as failed validation
				// or the amount mismatch; the original exception is then rethrown.
				Connection.RollbackTrans("WS_AR.AddARCreditMemoAndApplyToARInvoice");
				throw;
			}
		}
	}
}
