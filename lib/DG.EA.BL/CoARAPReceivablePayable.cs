using System;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// A row of the receivable/payable ledger (ARAPReceivablePayables): an A/R or A/P document's amount and what of it is
    /// still open. Amount is positive for what the customer owes (an invoice), negative for a credit (a receipt, a credit memo).
    /// A document saves one with Save() and keeps its ID; receipts' applications move OpenAmount toward zero.
    /// </summary>
    public class CoARAPReceivablePayable
    {
        /// <summary>The kinds of documents in the ledger.</summary>
        public enum enumBaseTypeID
        {
            /// <summary>A document to apply to: invoice, memo, voucher.</summary>
            BT_INVOICE = 1,
            /// <summary>Unapplied money or credit: a receipt or payment; applying it draws on its open amount.</summary>
            BT_UNAPPLIED = 2
        }

        /// <summary>ReceivablePayableID; Basic.IDNull until saved or loaded.</summary>
        public int ID { get; private set; }
        public enumBaseTypeID BaseTypeID { get; set; }
        public int TransactionTypeID { get; set; }
        /// <summary>The document's number.</summary>
        public string Reference { get; set; }
        public int CustomerID { get; set; }
        public int VendorID { get; set; }
        public DateTime Date { get; set; }
        public DateTime DueDate { get; set; }
        public int Period { get; set; }
        public currency Amount { get; set; }
        public currency OpenAmount { get; set; }
        /// <summary>The discount a payment in full gets up to TermDiscountDate.</summary>
        public currency TermDiscount { get; set; }
        public DateTime TermDiscountDate { get; set; }
        /// <summary>The account, branch and division the open amount sits on (e.g. the invoice's A/R account).</summary>
        public int GLID { get; set; }
        public int BranchID { get; set; }
        public int DivisionID { get; set; }
        /// <summary>The document whose unapplied credit this one draws on (Basic.IDNull: none).</summary>
        public int MasterReceivablePayableID { get; set; }

        public CoARAPReceivablePayable()
        {
            ID = Basic.IDNull;
            BaseTypeID = enumBaseTypeID.BT_INVOICE;
            Reference = "";
            Date = DateTime.Today;
            DueDate = TermDiscountDate = Basic.DateNull;
            CustomerID = VendorID = GLID = BranchID = DivisionID = MasterReceivablePayableID = Basic.IDNull;
        }

        public void Load(int receivablePayableID)
        {
            Results rs;
            if (!Connection.GetResults("SELECT * FROM ARAPReceivablePayables WHERE ReceivablePayableID = " + receivablePayableID, out rs))
            {
                Connection.CloseResults(rs);
                throw new Exception("Receivable/payable " + receivablePayableID + " does not exist.");
            }
            ID = rs.FieldValueInt("ReceivablePayableID");
            BaseTypeID = (enumBaseTypeID)rs.FieldValueInt("BaseTypeID");
            TransactionTypeID = rs.FieldValueInt("TransactionTypeID");
            Reference = rs.NZFieldValueString("Reference");
            CustomerID = rs.NZFieldValueID("CustomerID");
            VendorID = rs.NZFieldValueID("VendorID");
            Date = rs.FieldValueDateTime("Date");
            DueDate = rs.FieldValueIsNull("DueDate") ? Basic.DateNull : rs.FieldValueDateTime("DueDate");
            Period = rs.FieldValueInt("Period");
            Amount = rs.NZFieldValueCurrency("Amount");
            OpenAmount = rs.NZFieldValueCurrency("OpenAmount");
            TermDiscount = rs.NZFieldValueCurrency("TermDiscount");
            TermDiscountDate = rs.FieldValueIsNull("TermDiscountDate") ? Basic.DateNull : rs.FieldValueDateTime("TermDiscountDate");
            GLID = rs.NZFieldValueID("GLID");
            BranchID = rs.NZFieldValueID("BranchID");
            DivisionID = rs.NZFieldValueID("DivisionID");
            MasterReceivablePayableID = rs.NZFieldValueID("MasterReceivablePayableID");
            Connection.CloseResults(rs);
        }

        /// <summary>Adds the document to the ledger and returns its ID. Open amounts change afterwards only through applications.</summary>
        public int Save()
        {
            if (ID != Basic.IDNull)
                throw new InvalidOperationException("Receivable/payable " + ID + " is already saved.");
            SQLStatement st = new SQLStatement("ARAPReceivablePayables");
            st.addInt("BaseTypeID", (int)BaseTypeID);
            st.addString("Reference", Reference ?? "", 64);
            st.addInt("TransactionTypeID", TransactionTypeID);
            st.addPreparedString("CustomerID", CoDBUtilities.IDValue(CustomerID));
            st.addPreparedString("VendorID", CoDBUtilities.IDValue(VendorID));
            st.addDateTime("Date", Date);
            st.addPreparedString("DueDate", CoDBUtilities.DateValue(DueDate));
            st.addInt("Period", Period);
            st.addPreparedString("Amount", CoDBUtilities.MoneyValue((decimal)Amount));
            st.addPreparedString("OpenAmount", CoDBUtilities.MoneyValue((decimal)OpenAmount));
            st.addPreparedString("TermDiscount", CoDBUtilities.MoneyValue((decimal)TermDiscount));
            st.addPreparedString("TermDiscountDate", CoDBUtilities.DateValue(TermDiscountDate));
            st.addPreparedString("GLID", CoDBUtilities.IDValue(GLID));
            st.addPreparedString("BranchID", CoDBUtilities.IDValue(BranchID));
            st.addPreparedString("DivisionID", CoDBUtilities.IDValue(DivisionID));
            st.addPreparedString("MasterReceivablePayableID", CoDBUtilities.IDValue(MasterReceivablePayableID));
            st.addString("CreatorID", DG.Environment.Common.AppUserName, 8);
            ID = Connection.ExecuteStatement(st, SQLStatement.StatementType.Insert, true);
            return ID;
        }

        /// <summary>Moves the saved document's open amount by change; OpenAmount then holds the saved value.</summary>
        internal void AdjustOpenAmount(decimal change)
        {
            SQLString ss = new SQLString();
            ss.Append("UPDATE ARAPReceivablePayables SET OpenAmount = OpenAmount + ([@Change]) WHERE ReceivablePayableID = [@ID]");
            ss.addPreparedString("@Change", CoDBUtilities.MoneyValue(change));
            ss.addInt("@ID", ID);
            Connection.ExecuteSQLString(ss);
            Results rs;
            Connection.GetResults("SELECT OpenAmount FROM ARAPReceivablePayables WHERE ReceivablePayableID = " + ID, out rs);
            OpenAmount = rs.NZFieldValueCurrency("OpenAmount");
            Connection.CloseResults(rs);
        }
    }
}
