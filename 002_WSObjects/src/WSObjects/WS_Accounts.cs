/*
 * Records and applies accounts-receivable receipts, and checks for existing vendor vouchers,
 * through the static Connection layer. addARReceipt builds a receipt from web-service data, posts
 * it, and can link it to a sales order, all inside one transaction.
 * getUnappliedPaymentsReadyToApply reads receipt and invoice pairs from a stored procedure.
 * getAndApplyUnappliedPaymentsReadyToApply groups consecutive rows by receipt and passes each
 * group to applyARReceiptPayment. That method inserts apply and detail rows and posts them in its
 * own transaction. getVoucherExists counts non-voided invoice vouchers for a vendor and invoice
 * number.
 */
#pragma warning disable 0642
using System;
using System.Linq;
using System.Data.SqlClient;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// Holds no fields; every method works through the static Connection, Core and WS_Utils
    /// helpers.
    /// </summary>
    public class WS_Accounts
    {
        /// <summary>
        /// Maps ARReceipt onto a CoARReceipt of type "R" and posts it through CoAR.PostReceipt.
        /// Returns the new receipt ID in rv. The auth argument is not read.
        /// </summary>
        public eaCodeType addARReceipt(ARReceiptData ARReceipt, AuthInfo auth)
        {
            eaCodeType rv = new eaCodeType();

            try
            {                
                // The same name string is passed to CommitTrans and RollbackTrans below.
                Connection.BeginTrans("WS_Accounts.addARReceipt");
                string sErr = "";

                int nReceiptID;

                CoAR co = new CoAR();
                CoARReceipt ar = new CoARReceipt();

                ar.ReceiptType = "R";
                // The receipt number comes from the AR registry counter, keyed by the receipt type
                // "R" set just above.
                ar.ReceiptNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.AR, ar.ReceiptType);

                ar.Method = ARReceipt.PaymentMethod.Value;

                // The method code decides which field receives PaymentReferenceNumber: "CH" fills
                // the check number and check date, "CC" the card number, and "EFT" the EFT
                // reference. "CA" and any other code store no reference.
                switch(ar.Method)
                {
                    case "CH": 
                        ar.CheckNumber = ARReceipt.PaymentReferenceNumber.Value;
                        ar.CheckDate = ARReceipt.PaymentDate.Value;
                        break;

                    case "CC":
                        ar.CardNumber = ARReceipt.PaymentReferenceNumber.Value;
                        break;

                    case "EFT":
                        ar.EFTReference = ARReceipt.PaymentReferenceNumber.Value;
                        break;

                    case "CA":

                        break;
                }

                ar.Amount = DG.DB.currency.ConvertTo(ARReceipt.Amount.Value);
                ar.Fee = DG.DB.currency.ConvertTo(ARReceipt.Fee.Value);
                ar.TransDate = ARReceipt.PaymentDate.Value;
                ar.CustomerID = ARReceipt.Customer.ID.Value;
                // The date period is derived from the AR module period and TransDate, and the
                // posting period is then derived from that date period. TransDate must be set
                // first, and the line order matters.
                ar.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), ar.TransDate);
                ar.Period = CoConnection.Instance.GL.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), ar.DatePeriod);
                ar.SetTransactionType();
                // Cash and unapplied GL accounts come from AR registry values. A value
                // Convert.ToInt32 cannot parse throws, which rolls the whole receipt back.
                ar.GLID = Convert.ToInt32(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.AR, "ARCashGLID"));
                ar.UnappliedGLID = Convert.ToInt32(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.AR, "ARUnappliedGLID"));
                ar.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
                // The balance sheet group is looked up for the default branch and the main
                // division assigned on the line above.
                ar.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupID(CoConnection.Instance.GL.Branches.DefaultBranchID, ar.DivisionID, ref sErr);

                // The returned ID is used both for the sales order link and for the return value.
                nReceiptID = co.PostReceipt(ar);

                // update the SO ID
                if (ARReceipt.SONumber.Valid)
                {
                    SQLString sqlstr = new SQLString();

                    // The subquery finds the order by SONumber; if no order matches, SOID is set
                    // to NULL.
                    sqlstr.Append("UPDATE ARReceipts SET SOID = (SELECT SOID FROM SOOrders WHERE SONumber = [@SONumber]) WHERE ReceiptID = [@ReceiptID] ");
                    sqlstr.addInt("@ReceiptID", nReceiptID);
                    sqlstr.addString("@SONumber", ARReceipt.SONumber.Code.Value);

                    Connection.ExecuteSQLString(sqlstr);
                }

                // rv.ID is only set when PostReceipt returned something other than Basic.IDNull;
                // otherwise rv keeps its default ID.
                if (nReceiptID != Basic.IDNull)
                {
                    rv.ID = nReceiptID;
                }

                Connection.CommitTrans("WS_Accounts.addARReceipt");
                return rv;
            }

            catch (Exception err)
            {
                Connection.RollbackTrans("WS_Accounts.addARReceipt");
                // The new exception carries only the prefixed message; the original exception type
                // and stack trace are not attached.
                throw new Exception("WS_Accounts.addARReceipt, " + err.Message);
            }
        }

        /// <summary>
        /// Runs the stored procedure and turns each row into a PaymentToApply. It fills the
        /// receipt, sales order and invoice numbers from the row's IDs. A null lastTimeStamp is
        /// treated as DateTime.MinValue. Returns a stamp for the caller to pass back on the next
        /// call.
        /// </summary>
        public ARPaymentsToApply getUnappliedPaymentsReadyToApply(string lastTimeStamp, AuthInfo auth)
        {
            try
            {                    
                ARPaymentsToApply rv = new ARPaymentsToApply();
                // Captured before the query runs, so the returned stamp marks the start of this
                // read.
                DateTime dtNow = DateTime.Now;               
                DateTime dtLastTime = (lastTimeStamp == null) ? DateTime.MinValue : WS_Utils.TimeFromStamp(lastTimeStamp);
                
                Results results;                
                Command cmd = new Command();
                cmd.SetProcedure("WS_ARReceipt_GetUnappliedSOPaymentsReadyToApply");

                Connection.ExecuteCommandWithRs(cmd, out results);                

                try
                {
                    while (results.HasMoreRecords())
                    {
                        PaymentToApply temp = new PaymentToApply();                                       

                        // Each ID comes from the row, and the matching ensure helper fills in its
                        // number.
                        temp.Receipt.ID.Value = results.NZFieldValueInt("ReceiptID");
                        WS_Utils.ensureARReceiptNumber(ref temp.Receipt);

                        temp.SONumber.ID.Value = results.NZFieldValueInt("SOID");
                        WS_Utils.ensureSONumber(ref temp.SONumber);

                        temp.Invoice.ID.Value = results.NZFieldValueInt("InvoiceID");
                        WS_Utils.ensureARInvoiceNumber(ref temp.Invoice);

                        temp.InvoiceDueAmount = (decimal)results.NZFieldValue("InvoiceDueAmount");
                        temp.ReceiptOpenAmount = (decimal)results.NZFieldValue("ReceiptOpenAmount");                    
                        temp.ApplyAmount = (decimal)results.NZFieldValue("ApplyAmount");
                        
                        rv.addDetail(temp);

                        // MoveNext must run on every pass, or HasMoreRecords would never turn
                        // false.
                        results.MoveNext();
                    }
                }
                finally
                {
                    // Closes the result set even when mapping a row throws.
                    Connection.CloseResults(results);                
                }

                rv.TimeStamp = WS_Utils.StampFromTime(dtNow);                
                return rv;
            }
            catch (Exception err)
            {
                throw new Exception("WS_Accounts.getUnappliedpaymentsReadyToApply, " + err.Message);
            }
        }        

        /// <summary>
        /// Fills in both number and ID for ApplyReceipt. Then, in one transaction, it inserts an
        /// apply record, one detail per Payment.Details entry, and posts the new receipt. Returns
        /// the new receipt's ID and number.
        /// </summary>
        public eaCodeType applyARReceiptPayment(ReceiptPayment Payment, AuthInfo auth)
        {
            try
            {
                // A valid number takes precedence, and the ID is looked up from it. Otherwise a
                // valid ID is used to fill in the number. If neither is valid, ApplyReceipt is
                // passed on unchanged.
                if (Payment.ApplyReceipt.Code.Valid)
                {
                    WS_Utils.ensureARReceiptID(ref Payment.ApplyReceipt);
                }
                else if (Payment.ApplyReceipt.ID.Valid)
                {
                    WS_Utils.ensureARReceiptNumber(ref Payment.ApplyReceipt);
                }

                Connection.BeginTrans("WS_Accounts.applyARReceiptPayment");

                Command cmd = new Command();
                // Only seeds the output parameter; the real ID is read back after the procedure
                // runs.
                int nReceiptID = 0;

                // add ARReceiptApply entry
                cmd.AddInt("@ri_ReceiptID", nReceiptID, Command.ParameterDirection.Output);
                cmd.AddInt("@vi_ApplyReceiptID", Payment.ApplyReceipt.ID.Value);
                cmd.AddDateTime("@vd_Date", Payment.Date);

                // A missing description or user ID is sent as an empty string, and a missing
                // amount as 0.
                cmd.AddZNString("@vs_Description", Payment.Description.Valid ? Payment.Description.Value : ""); 
                cmd.AddDecimal("@vm_Amount", Payment.Amount.Valid ? Payment.Amount.Value : 0);                                
                cmd.AddZNString("@vs_UserID", Payment.UserID.Valid ? Payment.UserID.Value : ""); 

                cmd.SetProcedure("WS_ARReceiptApply_Insert");
                Connection.ExecuteCommand(cmd);
                // This is the ID of the newly created receipt, not of ApplyReceipt, and every
                // detail and the post below refer to it.
                nReceiptID = cmd.ParameterInt("@ri_ReceiptID");

                // Create return value
                eaCodeType rv = new eaCodeType();
                rv.ID.Value = nReceiptID;
                rv.ID.Valid = true;
                // Fills rv's number from the ID, so the caller gets both.
                WS_Utils.ensureARReceiptNumber(ref rv);

                // add ARReceiptDetail entries
                for (int i_Counter = 0; i_Counter < Payment.Details.Length; i_Counter++)
                {
                    int nDetailID = 0;

                    Command amCmd = new Command();

                    amCmd.AddInt("@ri_DetailID", nDetailID, Command.ParameterDirection.Output);
                    amCmd.AddInt("@vi_ReceiptID", nReceiptID);
                    // Each detail links the new receipt to one invoice, with its amount and term
                    // discount.
                    amCmd.AddInt("@vi_InvoiceID", Payment.Details[i_Counter].Invoice.ID.Value);
                    amCmd.AddDecimal("@vm_Amount", Payment.Details[i_Counter].Amount.Value);
                    amCmd.AddDecimal("@vm_TermDiscount", (decimal)Payment.Details[i_Counter].TermDiscount);
                    
                    amCmd.SetProcedure("WS_ARReceiptDetail_Insert");
                    Connection.ExecuteCommand(amCmd);
                    nDetailID = amCmd.ParameterInt("@ri_DetailID");
                }

                //post                
                Command postCmd = new Command();
                postCmd.SetProcedure("WS_ARReceipt_Post");
                // rv.ID holds the same value as nReceiptID.
                postCmd.AddInt("@vi_ReceiptID", rv.ID.Value);

                Connection.ExecuteCommand(postCmd);

                Connection.CommitTrans("WS_Accounts.applyARReceiptPayment");
                return rv;
            }
            catch (Exception err)
            {
                Connection.RollbackTrans("WS_Accounts.applyARReceiptPayment");
                throw err;
            }
        }
        
        /// <summary>
        /// Fetches candidate rows and groups each run of consecutive rows sharing a receipt ID into
        /// one ReceiptPayment. Its Amount is the sum of the run's ApplyAmount values. For example,
        /// rows with receipt IDs 5, 5, 7 and amounts 10, 20, 30 give receipt 5 with 30 over two
        /// details and receipt 7 with 30. Each group commits separately, so a later failure leaves
        /// earlier groups applied.
        /// </summary>
        public Bool_ex getAndApplyUnappliedPaymentsReadyToApply(string lastTimeStamp, AuthInfo auth)
        {
            try
            {
                ARPaymentsToApply apply = getUnappliedPaymentsReadyToApply(lastTimeStamp, auth);

                // A null Details array returns false without applying anything.
                if (apply.Details == null)
                    return false;
                else
                {
                    
                    int nCurrentReceipt = 0;
                    for (int nCounter = 0; nCounter < apply.Details.Length; nCounter++)
                    {
                        ReceiptPayment temp = new ReceiptPayment();

                        if (apply.Details[nCounter].Receipt.ID.Valid == true)
                        {
                            decimal amount = 0;
                            nCurrentReceipt = apply.Details[nCounter].Receipt.ID.Value;
                            temp.ApplyReceipt = apply.Details[nCounter].Receipt;

                            temp.Date = DateTime.Now;
                            temp.UserID = new String_ex();
                            temp.UserID.Value = auth.User;
                            temp.UserID.Valid = true;

                            // Consistently get details from same receipt
                            int nCount = 0;
                            // Counts how many consecutive rows, starting at nCounter, share the
                            // current receipt ID, stopping at the first row that differs.
                            for (int nCounterCounter = nCounter; nCounterCounter < apply.Details.Length; nCounterCounter++)
                            {
                                if (nCurrentReceipt == apply.Details[nCounterCounter].Receipt.ID.Value)
                                {
                                    nCount++;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // Create new array
                            temp.Details = new ARReceiptDetail[nCount];

                            // assigned values to new array
                            for (int nInnerCount = 0; nInnerCount < nCount; nInnerCount++)
                            {
                                ARReceiptDetail receiptDetail = new ARReceiptDetail();
                                // nCounter itself is stepped once per detail, so each inner pass
                                // reads the next row of the run.
                                amount += apply.Details[nCounter].ApplyAmount.Value;

                                receiptDetail.Amount = apply.Details[nCounter].ApplyAmount;
                                receiptDetail.Invoice = apply.Details[nCounter].Invoice;
                                receiptDetail.Receipt = apply.Details[nCounter].Receipt;

                                temp.Details[nInnerCount] = receiptDetail;
                                nCounter++;
                            }
                            // Steps back one so the outer loop's increment lands on the first row
                            // of the next receipt. For a run at rows 0–1, the inner loop leaves 2,
                            // this makes 1, and the for makes 2.
                            nCounter--;

                            // The payment total is the sum accumulated over the run's rows.
                            temp.Amount = new Decimal_ex();
                            temp.Amount.Value = amount;
                            temp.Amount.Valid = true;
                        }

                        applyARReceiptPayment(temp, auth);
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            // Reached only when Details was not null.
            return true;
        }

        /// <summary>
        /// Fills in the vendor's ID, then counts vouchers of type 'I' with no VoidID for that
        /// vendor and invoice number. The result is always Valid, and its Value is true when the
        /// count is nonzero.
        /// </summary>
        public Bool_ex getVoucherExists(eaCodeType vendorID, String_ex invoiceNumber)
        {
            try
            {
                Bool_ex rv = new Bool_ex
                {
                    Valid = true,
                    Value = false
                };
                
                WS_Utils.ensureVendorID(ref vendorID);

                SQLString sqlstr = new SQLString();
                sqlstr.Append(
                    "SELECT COUNT(*) FROM APVouchers WHERE VendorID = [@VendorID] " +
                    "AND InvoiceNumber = [@InvoiceNumber] AND Type = 'I' AND VoidID IS NULL");


                sqlstr.addInt("@VendorID", vendorID.ID.Value);
                sqlstr.addString("@InvoiceNumber", invoiceNumber.Value);

                var count = Connection.GetSingleDBValueInt(sqlstr.ToString());

                rv.Value = count != 0;

                return rv;
            }
            catch (Exception err)
            {
                // Only the prefixed message of the original exception is kept.
                throw new Exception("WS_Accounts.getVoucherExists, " + err.Message);
            }
        }
    }
}
