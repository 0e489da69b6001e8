using System;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>A customer (ARCustomers): Load reads it, Save writes its fields back.</summary>
    public class CoARCustomer
    {
        const string Columns = "CustomerID, CustomerNumber, CustomerName, Attn, Address, City, County, State, Zip, Country, Phone1, Phone2, Fax, Email, "
            + "Website, Active, Prospect, AllowAutoMeterRequests, AllowAutoOnHoldUpdates, RequirePONum, OnHoldCodeID, Remarks, LocationID, BillToID, "
            + "SalesRepID, ShipMethodID, Taxable, TaxCodeID, ARContactID, DecisionContactID, EquipmentContactID, MeterContactID, BranchID";

        public int CustomerID { get; private set; }
        public string CustomerNumber { get; private set; }
        public string CustomerName { get; set; }
        public string Attn { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string WebSite { get; set; }
        public bool Active { get; set; }
        public bool Prospect { get; set; }
        public bool AllowAutoMeterRequests { get; set; }
        public bool AllowAutoOnHoldUpdates { get; set; }
        public bool RequirePONum { get; set; }
        public int OnHoldCodeID { get; set; }
        public string Remarks { get; set; }
        /// <summary>The parent location.</summary>
        public int LocationID { get; set; }
        public int BillToID { get; set; }
        public int SalesRepID { get; set; }
        public int ShipMethodID { get; set; }
        public bool Taxable { get; set; }
        public int TaxCodeID { get; set; }
        public int ARContactID { get; set; }
        public int DecisionContactID { get; set; }
        public int EquipmentContactID { get; set; }
        public int MeterContactID { get; set; }
        public int BranchID { get; set; }

        public CoARCustomer()
        {
            CustomerID = Basic.IDNull;
            CustomerNumber = CustomerName = Attn = Address = City = County = State = Zip = Country = "";
            Phone1 = Phone2 = Fax = Email = WebSite = Remarks = "";
        }

        /// <summary>Loads the customer from the current row of rs when it has one (with the columns of ARCustomers), else from ARCustomers.</summary>
        public void Load(Results rs, int customerID)
        {
            bool own = rs == null || !rs.HasMoreRecords();
            if (own)
            {
                SQLString ss = new SQLString();
                ss.Append("SELECT " + Columns + " FROM ARCustomers WHERE CustomerID = [@CustomerID]");
                ss.addInt("@CustomerID", customerID);
                if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
                {
                    Connection.CloseResults(rs);
                    throw new Exception("Customer " + customerID + " does not exist.");
                }
            }
            CustomerID = rs.FieldValueInt("CustomerID");
            CustomerNumber = rs.NZFieldValueString("CustomerNumber");
            CustomerName = rs.NZFieldValueString("CustomerName");
            Attn = rs.NZFieldValueString("Attn");
            Address = rs.NZFieldValueString("Address");
            City = rs.NZFieldValueString("City");
            County = rs.NZFieldValueString("County");
            State = rs.NZFieldValueString("State");
            Zip = rs.NZFieldValueString("Zip");
            Country = rs.NZFieldValueString("Country");
            Phone1 = rs.NZFieldValueString("Phone1");
            Phone2 = rs.NZFieldValueString("Phone2");
            Fax = rs.NZFieldValueString("Fax");
            Email = rs.NZFieldValueString("Email");
            WebSite = rs.NZFieldValueString("Website");
            Active = rs.NZFieldValueBool("Active");
            Prospect = rs.NZFieldValueBool("Prospect");
            AllowAutoMeterRequests = rs.NZFieldValueBool("AllowAutoMeterRequests");
            AllowAutoOnHoldUpdates = rs.NZFieldValueBool("AllowAutoOnHoldUpdates");
            RequirePONum = rs.NZFieldValueBool("RequirePONum");
            OnHoldCodeID = rs.NZFieldValueID("OnHoldCodeID");
            Remarks = rs.NZFieldValueString("Remarks");
            LocationID = rs.NZFieldValueID("LocationID");
            BillToID = rs.NZFieldValueID("BillToID");
            SalesRepID = rs.NZFieldValueID("SalesRepID");
            ShipMethodID = rs.NZFieldValueID("ShipMethodID");
            Taxable = rs.NZFieldValueBool("Taxable");
            TaxCodeID = rs.NZFieldValueID("TaxCodeID");
            ARContactID = rs.NZFieldValueID("ARContactID");
            DecisionContactID = rs.NZFieldValueID("DecisionContactID");
            EquipmentContactID = rs.NZFieldValueID("EquipmentContactID");
            MeterContactID = rs.NZFieldValueID("MeterContactID");
            BranchID = rs.NZFieldValueID("BranchID");
            if (own)
                Connection.CloseResults(rs);
        }

        /// <summary>Writes the loaded customer's fields back to ARCustomers.</summary>
        public void Save()
        {
            if (CustomerID == Basic.IDNull)
                throw new InvalidOperationException("No customer is loaded to save.");
            SQLStatement st = new SQLStatement("ARCustomers");
            st.addString("CustomerName", CustomerName ?? "", 100);
            st.addString("Attn", Attn ?? "", 64);
            st.addString("Address", Address ?? "", 255);
            st.addString("City", City ?? "", 50);
            st.addString("County", County ?? "", 50);
            st.addString("State", State ?? "", 32);
            st.addString("Zip", Zip ?? "", 20);
            st.addString("Country", Country ?? "", 50);
            st.addString("Phone1", Phone1 ?? "", 32);
            st.addString("Phone2", Phone2 ?? "", 32);
            st.addString("Fax", Fax ?? "", 32);
            st.addString("Email", Email ?? "", 255);
            st.addString("Website", WebSite ?? "", 255);
            st.addBool("Active", Active);
            st.addBool("Prospect", Prospect);
            st.addBool("AllowAutoMeterRequests", AllowAutoMeterRequests);
            st.addBool("AllowAutoOnHoldUpdates", AllowAutoOnHoldUpdates);
            st.addBool("RequirePONum", RequirePONum);
            st.addPreparedString("OnHoldCodeID", CoDBUtilities.IDValue(OnHoldCodeID));
            st.addBool("Hold", OnHoldCodeID > 0);
            st.addString("Remarks", Remarks ?? "");
            st.addPreparedString("LocationID", CoDBUtilities.IDValue(LocationID));
            st.addPreparedString("BillToID", CoDBUtilities.IDValue(BillToID));
            st.addPreparedString("SalesRepID", CoDBUtilities.IDValue(SalesRepID));
            st.addPreparedString("ShipMethodID", CoDBUtilities.IDValue(ShipMethodID));
            st.addBool("Taxable", Taxable);
            st.addPreparedString("TaxCodeID", CoDBUtilities.IDValue(TaxCodeID));
            st.addPreparedString("ARContactID", CoDBUtilities.IDValue(ARContactID));
            st.addPreparedString("DecisionContactID", CoDBUtilities.IDValue(DecisionContactID));
            st.addPreparedString("EquipmentContactID", CoDBUtilities.IDValue(EquipmentContactID));
            st.addPreparedString("MeterContactID", CoDBUtilities.IDValue(MeterContactID));
            st.addInt("BranchID", BranchID);
            st.addString("UpdatorID", DG.Environment.Common.AppUserName, 8);
            st.addPreparedString("LastUpdate", "GETDATE()");
            st.Where.Append("CustomerID = [@CustomerID]");
            st.Where.addInt("@CustomerID", CustomerID);
            Connection.ExecuteStatement(st, SQLStatement.StatementType.Update);
        }
    }
}
