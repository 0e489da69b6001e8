using System;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>
    /// A vendor's invoice or credit memo (APVouchers), with its G/L distribution lines (APDetails) and, for a P/O voucher, the
    /// received PO lines it pays for (PODetails). All lines are saved as APVoucherDetails; the voucher opens a payable
    /// (ARAPReceivablePayables) for its amount, and the PO lines count as vouchered on their receipt lines (POReceiptDetails).
    /// </summary>
    public class CoAPVoucher
    {
        readonly CoCollection<CoPOVoucherDetail> _poDetails = new CoCollection<CoPOVoucherDetail>();
        readonly CoCollection<CoAPVoucherDetail> _apDetails = new CoCollection<CoAPVoucherDetail>();
        int _poID;

        public CoAPVoucher()
        {
            VoucherType = "I";
            Module = "A/P";
            ExcludeFreightFromTermsDisc = true;
        }

        public int VoucherID { get; private set; }
        /// <summary>Given by Save when empty (registry counter Config\A/P, V).</summary>
        public string VoucherNumber { get; set; }
        public int VendorID { get; set; }
        /// <summary>The vendor's invoice number.</summary>
        public string InvoiceNumber { get; set; }
        /// <summary>I (invoice) or CM (credit memo).</summary>
        public string VoucherType { get; set; }
        public int TransactionTypeID { get; set; }
        /// <summary>A/P, or P/O for a voucher of PO receipts.</summary>
        public string Module { get; set; }
        public string PONumber { get; set; }
        public string Description { get; set; }
        public string Remarks { get; set; }
        /// <summary>Today when not set.</summary>
        public DateTime TransDate { get; set; }
        /// <summary>The periods (yyyymm) of TransDate and of the posting; from the G/L post period when not set.</summary>
        public int DatePeriod { get; set; }
        public int Period { get; set; }
        /// <summary>From the term (SHTerms.DuePeriod) when not set, else TransDate.</summary>
        public DateTime DueDate { get; set; }
        public int TermID { get; set; }
        public double TermDiscountRate { get; set; }
        public DateTime TermDiscountDate { get; set; }
        public bool ExcludeFreightFromTermsDisc { get; set; }
        public bool ExcludeItemFromTermsDisc { get; set; }
        /// <summary>The branch of the PO (P/O vouchers); APBranchID the branch whose A/P account it posts to (its DefaultAPBranchID when not set).</summary>
        public int BranchID { get; set; }
        public int APBranchID { get; set; }
        /// <summary>The voucher's total (PopulateCosts sums the lines into it).</summary>
        public currency Amount { get; set; }

        public CoCollection<CoPOVoucherDetail> PODetails
        {
            get { return _poDetails; }
        }

        public CoCollection<CoAPVoucherDetail> APDetails
        {
            get { return _apDetails; }
        }

        /// <summary>A new G/L distribution line on the voucher's branch; the caller adds it to APDetails.</summary>
        public CoAPVoucherDetail CreateAPVoucherDetail()
        {
            CoAPVoucherDetail det = new CoAPVoucherDetail();
            det.BranchID = BranchID;
            return det;
        }

        /// <summary>
        /// Starts a voucher of the PO: vendor, vendor's term, PO number and branch, and as PODetails the PO's received lines
        /// not yet vouchered (one per receipt line: OrigQty what is left to voucher, offered in full as Quantity, at the receipt's
        /// price). poNumbers gets the PO's number.
        /// </summary>
        public void LoadDetailsByPOID(int poID, string voucherType, ref string poNumbers)
        {
            Results rs = null;
            try
            {
                SQLString ss = new SQLString();
                ss.Append("SELECT po.PONumber, po.VendorID, v.TermID, " + CoPOReceipt.POBranchSQL + " AS BranchID ");
                ss.Append("FROM POOrders po LEFT JOIN APVendors v ON v.VendorID = po.VendorID WHERE po.POID = [@POID]");
                ss.addInt("@POID", poID);
                if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
                    throw new InformationalException("Purchase order " + poID + " does not exist.");
                _poID = poID;
                PONumber = rs.FieldValueString("PONumber");
                VendorID = rs.FieldValueInt("VendorID");
                TermID = rs.NZFieldValueInt("TermID");
                BranchID = rs.NZFieldValueInt("BranchID");
                VoucherType = voucherType;
                poNumbers = PONumber;
                Connection.CloseResults(rs);

                ss = new SQLString();
                ss.Append("SELECT rd.ReceiptDetailID, rd.POID, rd.PODetailID, rd.ItemID, rd.SerialNumber, rd.Quantity - rd.Vouchered AS Unvouchered, ");
                ss.Append("rd.Price, rd.DisplayPrice, pd.Description, pd.UpdateVendorCost, i.Serialized ");
                ss.Append("FROM POReceiptDetails rd INNER JOIN POOrderDetails pd ON pd.POID = rd.POID AND pd.DetailID = rd.PODetailID ");
                ss.Append("LEFT JOIN ICItems i ON i.ItemID = rd.ItemID ");
                ss.Append("WHERE rd.POID = [@POID] AND rd.Quantity - rd.Vouchered > 0.000001 ORDER BY rd.PODetailID, rd.ReceiptDetailID");
                ss.addInt("@POID", poID);
                _poDetails.Clear();
                Connection.ExecuteSQLStringWithRs(ss, out rs);
                for (; rs.HasMoreRecords(); rs.MoveNext())
                {
                    CoPOVoucherDetail det = new CoPOVoucherDetail();
                    det.ReceiptDetailID = rs.FieldValueInt("ReceiptDetailID");
                    det.POID = rs.FieldValueInt("POID");
                    det.PODetailID = rs.FieldValueInt("PODetailID");
                    det.ItemID = rs.NZFieldValueInt("ItemID");
                    det.SerialNumber = rs.NZFieldValueString("SerialNumber");
                    det.Serialized = rs.NZFieldValueBool("Serialized");
                    det.Description = rs.NZFieldValueString("Description");
                    det.OrigQty = rs.FieldValueDouble("Unvouchered");
                    det.Quantity = det.OrigQty;
                    det.Price = rs.NZFieldValueCurrency("Price");
                    det.DisplayPrice = rs.NZFieldValueCurrency("DisplayPrice");
                    det.UpdateVendorCost = rs.NZFieldValueBool("UpdateVendorCost");
                    det.BranchID = BranchID;
                    det.ExcludeFreightFromTermsDisc = ExcludeFreightFromTermsDisc;
                    det.ExcludeItemFromTermsDisc = ExcludeItemFromTermsDisc;
                    _poDetails.Add(det);
                }
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }

        /// <summary>
        /// Adds a line that no receipt holds (a service, freight, an expense) to PODetails: the item (IDNull for none; its
        /// description when none is given), quantity, unit price, purchase account and department, branch and discount.
        /// </summary>
        public void AddNonStockDetail(int itemID, string description, double quantity, currency price, int purchaseGLID, int deptID, int branchID, double discount)
        {
            if (string.IsNullOrEmpty(description) && itemID != Basic.IDNull)
                description = Connection.GetSingleDBValueNZString("Description", "ICItems", "ItemID = " + itemID);
            CoPOVoucherDetail det = new CoPOVoucherDetail();
            det.POID = _poID;
            det.ItemID = itemID;
            det.Description = description ?? "";
            det.OrigQty = quantity;
            det.Quantity = quantity;
            det.Price = price;
            det.DisplayPrice = price;
            det.PurchaseGLID = purchaseGLID;
            det.DeptID = deptID;
            det.BranchID = branchID;
            det.Discount = discount;
            det.SerialNumber = "";
            det.ExcludeFreightFromTermsDisc = ExcludeFreightFromTermsDisc;
            det.ExcludeItemFromTermsDisc = ExcludeItemFromTermsDisc;
            _poDetails.Add(det);
        }

        /// <summary>Works out each PO line's amount (Quantity * Price - Discount + Freight) and makes Amount the total of all lines.</summary>
        public void PopulateCosts()
        {
            currency total = 0;
            foreach (CoPOVoucherDetail det in _poDetails)
                total += det.Amount;
            foreach (CoAPVoucherDetail det in _apDetails)
                total += det.Amount;
            Amount = total;
        }

        /// <summary>Saves the voucher with its lines, opens its payable and marks the receipt lines vouchered; returns the VoucherID.</summary>
        public int Save()
        {
            if (VendorID == Basic.IDNull || Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM APVendors WHERE VendorID = " + VendorID) == 0)
                throw new InformationalException("The voucher's vendor is missing or does not exist.");
            if (_poDetails.Count == 0 && _apDetails.Count == 0)
                throw new InformationalException("The voucher has no lines.");

            if (TransDate <= Basic.DateNull)
                TransDate = DateTime.Today;
            if (Period == 0)
            {
                int postPeriod = CoConnection.Instance.GL.GetPostPeriod();
                DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(postPeriod, TransDate);
                Period = CoConnection.Instance.GL.MakePostPeriod(postPeriod, DatePeriod);
            }
            if (DueDate <= Basic.DateNull)
            {
                int days = TermID == Basic.IDNull ? 0 : Connection.GetSingleDBValueNZInt("DuePeriod", "SHTerms", "TermID = " + TermID);
                DueDate = TransDate.Date.AddDays(days);
            }
            if (APBranchID == Basic.IDNull && BranchID != Basic.IDNull)
                APBranchID = CoConnection.Instance.GL.Branches.GetBranch(BranchID).DefaultAPBranchID;

            Connection.BeginTrans("CoAPVoucher.Save");
            try
            {
                if (string.IsNullOrEmpty(VoucherNumber))
                    VoucherNumber = CoDocumentCounter.Next(@"Config\A/P", "V");

                CoARAPReceivablePayable payable = new CoARAPReceivablePayable();
                payable.Reference = VoucherNumber;
                payable.TransactionTypeID = TransactionTypeID;
                payable.VendorID = VendorID;
                payable.Date = TransDate;
                payable.DueDate = DueDate;
                payable.Period = Period;
                payable.Amount = Amount;
                payable.OpenAmount = Amount;
                payable.TermDiscountDate = TermDiscountDate;
                payable.BranchID = APBranchID;
                int payableID = payable.Save();

                SQLStatement st = new SQLStatement("APVouchers");
                st.addString("VoucherNumber", VoucherNumber);
                st.addInt("VendorID", VendorID);
                st.addString("InvoiceNumber", InvoiceNumber ?? "");
                st.addString("Type", VoucherType ?? "I");
                st.addInt("TransactionTypeID", TransactionTypeID);
                st.addString("Module", Module ?? "");
                st.addPreparedString("POID", CoDBUtilities.IDValue(_poID));
                st.addString("PONumber", PONumber ?? "");
                st.addString("Description", Description ?? "");
                st.addString("Remarks", Remarks ?? "");
                st.addDateTime("TransDate", TransDate);
                st.addInt("DatePeriod", DatePeriod);
                st.addInt("Period", Period);
                st.addPreparedString("DueDate", CoDBUtilities.DateValue(DueDate));
                st.addPreparedString("TermID", CoDBUtilities.IDValue(TermID));
                st.addDouble("TermDiscountRate", TermDiscountRate);
                st.addPreparedString("TermDiscountDate", CoDBUtilities.DateValue(TermDiscountDate));
                st.addBool("ExcludeFreightFromTermsDisc", ExcludeFreightFromTermsDisc);
                st.addBool("ExcludeItemFromTermsDisc", ExcludeItemFromTermsDisc);
                st.addPreparedString("BranchID", CoDBUtilities.IDValue(BranchID));
                st.addPreparedString("APBranchID", CoDBUtilities.IDValue(APBranchID));
                st.addPreparedString("Total", CoDBUtilities.MoneyValue((decimal)Amount));
                st.addPreparedString("Due", CoDBUtilities.MoneyValue((decimal)Amount));
                st.addInt("ReceivablePayableID", payableID);
                st.addString("CreatorID", DG.Environment.Common.AppUserName);
                VoucherID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);

                int detailID = 0;
                foreach (CoPOVoucherDetail det in _poDetails)
                {
                    st = DetailStatement(++detailID, det.Description, det.PurchaseGLID, det.DeptID, det.BranchID, Basic.IDNull, Basic.IDNull, det.Amount);
                    st.addPreparedString("POID", CoDBUtilities.IDValue(det.POID));
                    st.addPreparedString("PODetailID", CoDBUtilities.IDValue(det.PODetailID));
                    st.addPreparedString("ReceiptDetailID", CoDBUtilities.IDValue(det.ReceiptDetailID));
                    st.addPreparedString("ItemID", CoDBUtilities.IDValue(det.ItemID));
                    st.addString("SerialNumber", det.SerialNumber ?? "");
                    st.addDouble("Quantity", det.Quantity);
                    st.addPreparedString("Price", CoDBUtilities.MoneyValue((decimal)det.Price));
                    st.addPreparedString("DisplayPrice", CoDBUtilities.MoneyValue((decimal)det.DisplayPrice));
                    st.addDouble("Discount", det.Discount);
                    st.addPreparedString("Freight", CoDBUtilities.MoneyValue((decimal)det.Freight));
                    st.addBool("ExcludeFreightFromTermsDisc", det.ExcludeFreightFromTermsDisc);
                    st.addBool("ExcludeItemFromTermsDisc", det.ExcludeItemFromTermsDisc);
                    Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert);

                    if (det.ReceiptDetailID != Basic.IDNull)
                    {
                        st = new SQLStatement("POReceiptDetails");
                        st.addPreparedString("Vouchered", "Vouchered + " + SQLString.DoubleLiteral(det.Quantity));
                        st.Where.Append("ReceiptDetailID = " + det.ReceiptDetailID);
                        Connection.ExecuteStatement(st, SQLStatement.StatementType.Update);
                    }
                    if (det.UpdateVendorCost && det.ItemID != Basic.IDNull)
                    {
                        st = new SQLStatement("ICItemVendors");
                        st.addPreparedString("Cost", CoDBUtilities.MoneyValue((decimal)det.Price));
                        st.Where.Append("ItemID = " + det.ItemID + " AND VendorID = " + VendorID);
                        Connection.ExecuteStatement(st, SQLStatement.StatementType.Update);
                    }
                }
                foreach (CoAPVoucherDetail det in _apDetails)
                {
                    st = DetailStatement(++detailID, det.Description, det.GLID, det.DeptID, det.BranchID, det.DivisionID, det.BalanceSheetGroupID, det.Amount);
                    Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert);
                }
                if (_poID != Basic.IDNull)
                    Connection.ExecuteSQLString(new SQLString("UPDATE POOrders SET LastUpdate = GETDATE() WHERE POID = " + _poID));
                if (_poDetails.Count == 0)
                    PostJournal();

                Connection.CommitTrans("CoAPVoucher.Save");
            }
            catch
            {
                Connection.RollbackTrans("CoAPVoucher.Save");
                throw;
            }
            return VoucherID;
        }

        /// <summary>
        /// The G/L entry of an A/P voucher: each line on its account, the voucher's amount against the A/P account
        /// (registry Config\A/P, APGLID) on APBranchID. Lines that don't add up to the amount leave it unbalanced, and refused.
        /// </summary>
        void PostJournal()
        {
            CoAPVoucherDetail first = _apDetails[0];
            CoGLJournal journal = new CoGLJournal();
            journal.Module = "A/P";
            journal.TransDate = TransDate;
            journal.DatePeriod = DatePeriod;
            journal.Period = Period;
            journal.Reference = VoucherNumber;
            journal.Description = (VoucherType == "CM" ? "A/P credit memo " : "A/P voucher ") + VoucherNumber + (string.IsNullOrEmpty(Description) ? "" : " " + Description);

            string error = "";
            int apGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupID(APBranchID, first.DivisionID, ref error);
            int apGLID = Convert.ToInt32(Core.GetRegValue(Basic.IDNull, @"Config\A/P", "APGLID"));
            journal.AddLine(apGLID, Basic.IDNull, APBranchID, first.DivisionID, apGroupID, Basic.IDNull, journal.Description, -(double)Amount);
            foreach (CoAPVoucherDetail det in _apDetails)
                journal.AddLine(det.GLID, det.DeptID, det.BranchID, det.DivisionID, det.BalanceSheetGroupID, Basic.IDNull, det.Description, (double)det.Amount);
            CoConnection.Instance.GL.PostJournal(journal);
        }

        SQLStatement DetailStatement(int detailID, string description, int glID, int deptID, int branchID, int divisionID, int balanceSheetGroupID, currency amount)
        {
            SQLStatement st = new SQLStatement("APVoucherDetails");
            st.addInt("VoucherID", VoucherID);
            st.addInt("DetailID", detailID);
            st.addString("Description", description ?? "");
            st.addPreparedString("GLID", CoDBUtilities.IDValue(glID));
            st.addPreparedString("DeptID", CoDBUtilities.IDValue(deptID));
            st.addPreparedString("BranchID", CoDBUtilities.IDValue(branchID));
            st.addPreparedString("DivisionID", CoDBUtilities.IDValue(divisionID));
            st.addPreparedString("BalanceSheetGroupID", CoDBUtilities.IDValue(balanceSheetGroupID));
            st.addPreparedString("Amount", CoDBUtilities.MoneyValue((decimal)amount));
            return st;
        }
    }

    /// <summary>A G/L distribution line of an A/P voucher: Amount (debit positive, credit negative) to GLID/DeptID.</summary>
    public class CoAPVoucherDetail
    {
        public string Description { get; set; }
        public int GLID { get; set; }
        public int DeptID { get; set; }
        public int BranchID { get; set; }
        public int DivisionID { get; set; }
        public int BalanceSheetGroupID { get; set; }
        public currency Amount { get; set; }
    }

    /// <summary>A PO line of a voucher: a received line (ReceiptDetailID) or a non-stock line; Quantity in the PO's unit.</summary>
    public class CoPOVoucherDetail
    {
        public int ReceiptDetailID { get; internal set; }
        public int POID { get; internal set; }
        public int PODetailID { get; internal set; }
        public int ItemID { get; internal set; }
        public string Description { get; internal set; }
        public bool Serialized { get; internal set; }
        public string SerialNumber { get; internal set; }
        /// <summary>What was left to voucher when the line was loaded.</summary>
        public double OrigQty { get; internal set; }
        public double Quantity { get; set; }
        public currency Price { get; set; }
        public currency DisplayPrice { get; set; }
        /// <summary>Amount taken off the line.</summary>
        public double Discount { get; set; }
        public currency Freight { get; set; }
        public int PurchaseGLID { get; set; }
        public int DeptID { get; set; }
        public int BranchID { get; set; }
        /// <summary>The voucher sets the vendor's cost of the item (ICItemVendors.Cost) to Price.</summary>
        public bool UpdateVendorCost { get; set; }
        public bool ExcludeFreightFromTermsDisc { get; set; }
        public bool ExcludeItemFromTermsDisc { get; set; }

        /// <summary>Quantity * Price - Discount + Freight.</summary>
        public currency Amount
        {
            get { return (currency)((decimal)Price * (decimal)Quantity - (decimal)Discount + (decimal)Freight); }
        }
    }
}
