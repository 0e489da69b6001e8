/*
 * Exposes accounts-payable vouchers to web service callers through three operations in WS_Voucher:
 * reading voucher applications by voucher or by date range, listing vouchers changed since a
 * timestamp, and saving a new voucher with its detail lines. VoucherData, VoucherDetail and
 * VoucherApplication carry values both ways, using the _ex wrapper types so each field records
 * whether it was supplied. Codes and IDs in eaCodeType fields pass through WS_Utils helpers before
 * they reach SQL or the business objects. Each operation catches any exception and rethrows a
 * plain Exception whose message is prefixed with the operation name, keeping only the original
 * message.
 */
using System;
using System.Collections;
using System.Web;
using System.Data.SqlTypes;
using WSObjects.WSTypes;
using DG.EA.BL;
using DG.DB;
using DG.DB.Utils;
using DG.DB.ORM;
using DG.GL;
using DG.EA.BL.Fixtures;
using DG.SH;
using DG.SH.Utils;
using DG.DB.Query;
using DG.PA.BL;
using DG.AR.Utils;
using DG.BA.Utils;
using DG.DB.Interfaces;

namespace WSObjects
{
    /// <summary>
    /// Voucher header; getAPVoucherApplications fills only VoucherNumber, VendorNumber, Total, Date
    /// and Applications, while AddAPVoucher reads every field except ExtBatchNumber and
    /// Applications.
    /// </summary>
    public class VoucherData
    {
        //AP Voucher
        public eaCodeType VoucherNumber;
        public eaCodeType VendorNumber;
        public String_ex VendorInvoiceNumber;
        public Decimal_ex Total;
        public DateTime_ex Date;
        public String_ex Description;
        public String_ex PONumber;
        public String_ex ExtBatchNumber;
        /// <summary>
        /// AddAPVoucher turns each entry into one saved detail line and can fall back to the first
        /// entry's branch.
        /// </summary>
        public VoucherDetail[] Details;
        /// <summary>
        /// getAPVoucherApplications puts exactly one entry here per result row.
        /// </summary>
        public VoucherApplication[] Applications;
    }

    /// <summary>
    /// Voucher line; AddAPVoucher reads the description, GL segments and amounts, while
    /// getVoucherList fills only VoucherNumber and TransactionType.
    /// </summary>
    public class VoucherDetail
    {
        //AP Voucher Detail
        public eaCodeType VoucherNumber;
        /// <summary>
        /// A plain int, not a wrapper; getVoucherList stores the transaction type ID here and
        /// AddAPVoucher ignores it.
        /// </summary>
        public int TransactionType;
        public String_ex Description;
        /// <summary>
        /// Each GL segment is resolved only when valid; an invalid one contributes ID 0 because
        /// Int_ex.Value returns 0 when not valid.
        /// </summary>
        public eaCodeType GLAccount;
        public eaCodeType GLDept;
        public eaCodeType GLBranch;
        public eaCodeType GLDivision;
        /// <summary>
        /// Signed amount; when valid it overrides both CreditAmount and DebitAmount.
        /// </summary>
        public Decimal_ex Amount;
        /// <summary>
        /// Its sign is ignored: the absolute value is stored as a negative amount.
        /// </summary>
        public Decimal_ex CreditAmount;
        /// <summary>
        /// Its sign is ignored: the absolute value is stored as positive, overriding a credit.
        /// </summary>
        public Decimal_ex DebitAmount;
    }

    /// <summary>
    /// One applied document against a voucher, built from one row of the application query.
    /// </summary>
    public class VoucherApplication
    {
        public eaCodeType VoucherNumber;
        public DateTime_ex CheckDate;
        public String_ex CheckNumber;
        /// <summary>
        /// Holds the voucher's transaction type name (vtt), not the applying document's type.
        /// </summary>
        public String_ex TransType;
        public Decimal_ex Amount;
    }

    /// <summary>
    /// Result of getVoucherList: changed vouchers plus a stamp for the next call.
    /// </summary>
    public class VoucherListData
    {
        /// <summary>
        /// Created lazily by addDetail or a non-null Details set; null means no details, which
        /// Details reports as null rather than an empty array.
        /// </summary>
        private ArrayList _details;
        public void clearDetails()
        {
            if (_details != null)
                _details.Clear();
            // Setting null, not just clearing, makes Details return null afterwards.
            _details = null;
        }
        /// <summary>
        /// Returns the zero-based position of the added entry, as ArrayList.Add does.
        /// </summary>
        public int addDetail(VoucherDetail dt)
        {
            if (_details == null)
                _details = new ArrayList();
            return _details.Add(dt);
        }

        /// <summary>
        /// Built by WS_Utils.StampFromTime from the time taken at the start of getVoucherList;
        /// passing it back as lastTimeStamp starts the next window there.
        /// </summary>
        public string TimeStamp;

        public VoucherDetail[] Details
        {
            get
            {
                // ToArray gives a new array each time, so replacing entries in it does not change
                // the stored list; use addDetail or the setter.
                if (_details != null)
                    return (VoucherDetail[])_details.ToArray(typeof(VoucherDetail));
                else
                    return null;
            }
            set
            {
                // A null value leaves _details null; a non-null array, even empty, gives a list
                // whose getter returns an empty array.
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (VoucherDetail dt in value)
                        _details.Add(dt);
                }
            }
        }
    }

    /// <summary>
    /// Holds no state, so each call works only from its arguments and the database.
    /// </summary>
    public class WS_Voucher
    {
        /// <summary>
        /// Returns one VoucherData per result row, null if the query call reports failure, and an
        /// empty array if it succeeds with no rows.
        /// </summary>
        public WSObjects.VoucherData[] getAPVoucherApplications(eaCodeType VoucherNumber, int TransactionType, DateTime_ex startDate, DateTime_ex endDate)
        {
            try
            {
                SQLString queryString = new SQLString();
                // The subquery sums Amount and TermDiscount per source, master and target document
                // and drops self-applications; rp is the applying document, vo the voucher applied
                // to, and the left joins to APPayments and APVouchers keep rows with no match,
                // leaving those columns null.
                queryString.Append("SELECT VoucherID = vo.VoucherID, vo.VoucherNumber, TransType = vtt.TransactionType, " +
                    "VoucherAmount = vo.Total, VoucherDue = vo.Due, VoucherVendorID = vo.VendorID, " +
                    "AppliedNumber = rp.Reference, AppliedType = rtt.TransactionType, rp.Date, rp.Period, rp.TermDiscount, " +
                    "rp.Amount, rp.CreatorID, rp.CreateDate, ap.Method, ap.CheckDate, ap.CheckNumber, ap.EFTReference, ap.CardNumber " +
                    "FROM (SELECT ReceivablePayableID, MasterReceivablePayableID, ApplyToReceivablePayableID, SUM(Amount) [Amount], SUM(TermDiscount) [TermDiscount] " +
                    " FROM ARAPReceivablePayableApplications " +
                    " WHERE MasterReceivablePayableID <> ApplyToReceivablePayableID " +
                    "GROUP BY ReceivablePayableID, MasterReceivablePayableID, ApplyToReceivablePayableID) ad " +
                    "INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = ad.MasterReceivablePayableID " +
                    "INNER JOIN ShTransactionTypes rtt ON rtt.TransactionTypeID = rp.TransactionTypeID " +
                    "INNER JOIN APVouchers vo ON vo.ReceivablePayableID = ad.ApplyToReceivablePayableID " +
                    "INNER JOIN ShTransactionTypes vtt ON vtt.TransactionTypeID = vo.TransactionTypeID " +
                    "LEFT JOIN APPayments ap ON ap.ReceivablePayableID = ad.ReceivablePayableID " +
                    "LEFT JOIN APVouchers av ON av.ReceivablePayableID = ad.ReceivablePayableID ");

                // The voucher filter applies only when a voucher is given and startDate is not; a
                // valid startDate selects the date range even when a voucher is given.
                if (VoucherNumber.Valid && !startDate.Valid)
                {
                    // With a valid code the ID is resolved from it; otherwise only the ID can be
                    // valid, since eaCodeType.Valid needs one of the two, and the code is looked
                    // up.
                    if (VoucherNumber.Code.Valid)
                        WS_Utils.ensurePOVoucherID(ref VoucherNumber);
                    else
                        WS_Utils.ensurePOVoucherNumber(ref VoucherNumber);
                    // Uses ID.Value, which reads 0 if the ID is still invalid.
                    queryString.Append("WHERE vo.VoucherID = " + VoucherNumber.ID.Value + " ORDER BY vo.VoucherNumber ASC");
                }
                else
                {
                    // rp.Date is the applying document's date, so rows are matched and ordered by
                    // when the application happened.
                    queryString.Append("WHERE rp.Date BETWEEN '" + Basic.GetSQLDateString(startDate) + "' AND '" + Basic.GetSQLDateString(endDate) + "' ORDER BY Date ASC");
                }

                Results rsVoucherList;
                // Stays null when the query call fails, and the method then returns null.
                ArrayList arVoucherList = null;
                if (Connection.ExecuteSQLStringWithRs(queryString, out rsVoucherList))
                {
                    arVoucherList = new ArrayList();
                    while (rsVoucherList.HasMoreRecords())
                    {
                        VoucherData newVoucherData = new VoucherData();
                        // A voucher applied several times appears as several VoucherData entries,
                        // each with its own single application.
                        WS_Utils.FilleaCode(ref newVoucherData.VoucherNumber, rsVoucherList, "VoucherID", "VoucherNumber");
                        newVoucherData.VendorNumber = new eaCodeType();
                        // Assigning ID.Value marks ID valid while Code stays invalid, so
                        // ensureVendorNumber receives an ID-only code.
                        newVoucherData.VendorNumber.ID = new Int_ex();
                        newVoucherData.VendorNumber.ID.Value = rsVoucherList.NZFieldValueInt("VoucherVendorID");
                        WS_Utils.ensureVendorNumber(ref newVoucherData.VendorNumber);

                        // The double column is converted to decimal; the implicit conversion marks
                        // Total valid even when it is 0.
                        newVoucherData.Total = (Decimal_ex)Convert.ToDecimal(rsVoucherList.NZFieldValueDouble("VoucherAmount"));
                        // The implicit conversion makes a date at or below SqlDateTime.MinValue
                        // invalid; later dates are valid.
                        newVoucherData.Date = (DateTime_ex)rsVoucherList.NZFieldValueDateTime("Date");
                        ArrayList arVoucherApplications = new ArrayList();
                        VoucherApplication newApplication = new VoucherApplication();
                        newApplication.VoucherNumber = newVoucherData.VoucherNumber;
                        // Same MinValue rule applies to CheckDate.
                        newApplication.CheckDate = (DateTime_ex)rsVoucherList.NZFieldValueDateTime("CheckDate");
                        newApplication.CheckNumber = (String_ex)rsVoucherList.NZFieldValueString("CheckNumber"); ;
                        // The summed applied amount from the subquery, not the voucher total.
                        newApplication.Amount = (Decimal_ex)Convert.ToDecimal(rsVoucherList.NZFieldValueDouble("Amount"));
                        newApplication.TransType = (String_ex)rsVoucherList.NZFieldValueString("TransType"); ;
                        arVoucherApplications.Add(newApplication);
                        newVoucherData.Applications = (VoucherApplication[])arVoucherApplications.ToArray(typeof(VoucherApplication));
                        arVoucherList.Add(newVoucherData);

                        // Advancing the cursor is what ends the loop.
                        rsVoucherList.MoveNext();
                    }
                }
                // Called whether or not the query succeeded.
                Connection.CloseResults(rsVoucherList);
                if (arVoucherList == null)
                    return null;
                else
                    return (VoucherData[])arVoucherList.ToArray(typeof(VoucherData));
            }
            catch (Exception ex)
            {
                // Only the message survives; the original exception type and stack are not
                // attached.
                throw new Exception("WS_Vouchers.getAPVoucherApplications, " + ex.Message);
            }
        }

        /// <summary>
        /// Lists vouchers whose LastUpdate lies between the time decoded from lastTimeStamp and the
        /// database server's current time.
        /// </summary>
        public VoucherListData getVoucherList(string lastTimeStamp)
        {
            try
            {
                VoucherListData ret = new VoucherListData();
                // Captured before the query; this value, not GETDATE(), becomes the returned stamp
                // and so the start of the next call's window.
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                Results results;
                // If GetResults fails the loop is skipped and Details stays null.
                if (Connection.GetResults("SELECT v.VoucherID, v.VoucherNumber, t.TransactionTypeID" +
                    " FROM APVouchers v INNER JOIN SHTransactionTypes t ON v.TransactionTypeID = t.TransactionTypeID " +
                    " WHERE v.LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND GETDATE()", out results))
                    while (results.HasMoreRecords())
                    {
                        VoucherDetail vd = new VoucherDetail();
                        WS_Utils.FilleaCode(ref vd.VoucherNumber, results, "VoucherID", "VoucherNumber");
                        // Stores the type ID column, unlike getAPVoucherApplications, which
                        // returns the type name.
                        vd.TransactionType = results.NZFieldValueInt("TransactionTypeID");
                        ret.addDetail(vd);
                        results.MoveNext();
                    }
                // Called even when GetResults failed.
                Connection.CloseResults(results);

                ret.TimeStamp = WS_Utils.StampFromTime(endTime);

                return ret;

            }
            catch (Exception ex)
            {
                throw new Exception("WS_Vouchers.getVoucherList, " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a CoAPVoucher from voucherData, saves it and returns a code carrying only the new
        /// voucher ID.
        /// </summary>
        public eaCodeType AddAPVoucher(VoucherData voucherData)
        {
            try
            {

                // Opens the shared connection before any business object is created or lookup
                // made.
                CoConnection.Instance.InitOpen();

                CoAPVoucher voucher = new CoAPVoucher();
                // A valid code takes priority and is resolved to an ID; an ID alone is used
                // directly and its code filled in; with neither, VendorID is 0 and the branch
                // later comes from the first detail.
                if (voucherData.VendorNumber.Code.Valid)
                {
                    WS_Utils.ensureVendorID(ref voucherData.VendorNumber);
                    voucher.VendorID = voucherData.VendorNumber.ID.Value;
                }
                else if (voucherData.VendorNumber.ID.Valid)
                {
                    voucher.VendorID = voucherData.VendorNumber.ID.Value;
                    WS_Utils.ensureVendorNumber(ref voucherData.VendorNumber);
                    //guaranteed to be proper Code value
                }
                else
                    voucher.VendorID = 0;

                // Missing text fields become empty strings.
                voucher.VoucherNumber = (voucherData.VoucherNumber.Code.Valid) ? voucherData.VoucherNumber.Code.Value : "";//if we're writing a voucher, number should be supplied
                voucher.InvoiceNumber = (voucherData.VendorInvoiceNumber.Valid) ? voucherData.VendorInvoiceNumber.Value : "";//if we're writing a voucher, number should be supplied
                // The decimal reaches currency.Parse through its string form; an invalid Total
                // gives 0.
                voucher.Amount = (voucherData.Total.Valid) ? currency.Parse(voucherData.Total.Value.ToString()) : 0;//amount should be valid
                // An invalid date becomes default(DateTime).
                voucher.DueDate = (voucherData.Date.Valid ? voucherData.Date.Value : new DateTime());//date should be valid
                voucher.Description = (voucherData.Description.Valid) ? voucherData.Description.Value : "";
                voucher.PONumber = (voucherData.PONumber.Valid) ? voucherData.PONumber.Value : ""; ;
                voucher.Module = "A/P";
                // A valid, non-negative total gives type "I" with transaction type 40; a negative
                // or missing total gives "CM" with 41. E.g. Total 0 gives I, Total -25 gives CM,
                // and no Total gives amount 0 but still CM.
                if (voucherData.Total.Valid && voucher.Amount >= 0)
                {
                    voucher.VoucherType = "I";
                    voucher.TransactionTypeID = 40;
                }
                else
                {
                    voucher.VoucherType = "CM";
                    voucher.TransactionTypeID = 41;
                }
                foreach (VoucherDetail vd in voucherData.Details)
                {
                    // Only segments the caller supplied are resolved; the rest keep ID 0.
                    if (vd.GLAccount.Valid)
                        WS_Utils.ensureGLAccount(ref vd.GLAccount);
                    if (vd.GLBranch.Valid)
                        WS_Utils.ensureGLBranch(ref vd.GLBranch);
                    if (vd.GLDept.Valid)
                        WS_Utils.ensureGLDept(ref vd.GLDept);
                    if (vd.GLDivision.Valid)
                        WS_Utils.ensureGLDivision(ref vd.GLDivision);

                    CoAPVoucherDetail voucherDet = voucher.CreateAPVoucherDetail();
                    voucherDet.Description = (vd.Description.Valid) ? vd.Description.Value : "";
                    voucherDet.GLID = vd.GLAccount.ID.Value;
                    voucherDet.DeptID = vd.GLDept.ID.Value;
                    voucherDet.BranchID = vd.GLBranch.ID.Value;
                    voucherDet.DivisionID = vd.GLDivision.ID.Value;
                    // Looked up from the branch and division copied just above, so those must be
                    // set first.
                    voucherDet.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(voucherDet.BranchID, voucherDet.DivisionID, "");
                    // Checked in order credit, debit, Amount, each overwriting the last: Credit 50
                    // alone gives -50; with Debit 20 added, 20; with Amount -10 added, -10.
                    if (vd.CreditAmount.Valid)
                        voucherDet.Amount = (currency)((double)currency.Parse(Math.Abs(vd.CreditAmount.Value).ToString()) * -1);
                    if (vd.DebitAmount.Valid)
                        voucherDet.Amount = currency.Parse(Math.Abs(vd.DebitAmount.Value).ToString());
                    if (vd.Amount.Valid)
                        voucherDet.Amount = currency.Parse(vd.Amount.Value.ToString()); //this can be either debit or credit (negative value), so override anything set by debit and/or credit.
                    voucher.APDetails.Add(voucherDet);
                }

                //get the default branch for the vendor
                int branchID = 0;
                // ISNULL turns a vendor with no default branch into 0.
                branchID = Connection.GetSingleDBValueInt(
                    "SELECT ISNULL(DefaultBranchID, 0) FROM APVendors WHERE VendorID = " +
                    voucher.VendorID);
                // if a vendor was not given, then use the first detail branch
                if (branchID == 0)
                {
                    // Falls back to the first detail line's branch when the vendor gives none.
                    branchID = voucher.APDetails[0].BranchID;
                }
                // get the AP branch for this branch
                branchID = CoConnection.Instance.GL.Branches.GetBranch(branchID).DefaultAPBranchID;  
                // The voucher gets the chosen branch's DefaultAPBranchID, not the chosen branch
                // itself.
                voucher.APBranchID = branchID;

                // Save returns the new voucher's ID, which is wrapped as an ID-only code.
                int newID = voucher.Save();
                return new eaCodeType(newID);
            }
            catch (Exception ex)
            {
                // Same wrapping as the other operations.
                throw new Exception("WS_Vouchers.addAPVoucher, " + ex.Message);
            }

        }

    }
}
