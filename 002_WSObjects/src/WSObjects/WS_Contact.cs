/*
 * Web-service layer for contact records: container classes carry contacts to and from callers, and
 * WS_Contact reads and writes them through the shared Connection object. addContact runs a stored
 * procedure inside its own transaction and returns the new contact's ID/code pair, while
 * saveContact builds an UPDATE holding only the fields the caller marked valid. The list methods
 * do incremental sync: each takes the stamp returned by an earlier call, selects rows whose
 * LastUpdate falls between that time and now, and returns a new stamp made from the same "now" for
 * the next call. getContact and getDataList fill full ContactData records from one joined query
 * over the contact, agent, method, type and customer tables.
 */
using System;
using System.Collections;
using DG;
using DG.DB;
using DB = DG.DB;
using WSObjects;

namespace WSObjects
{
    /// <summary>
    /// Holds contact summary rows with the stamp to send on the next sync call; the list is created
    /// lazily and reads back as null until a row is added or a non-null array assigned.
    /// </summary>
    public class ContactListData
    {
        public string TimeStamp;

        private ArrayList _details;

        public void clearDetails()
        {
            if (_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(ContactListDetail dt)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            // Returns the zero-based index of the added row.
            return _details.Add(dt);
        }

        public ContactListDetail[] Details
        {
            get
            {
                if (_details != null)
                { return (ContactListDetail[])_details.ToArray(typeof(ContactListDetail)); }
                return null;
            }
            set
            {
                // Clearing first means assigning null leaves Details null; an empty array reads
                // back as a zero-length array.
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (ContactListDetail dt in value)
                    { _details.Add(dt); }
                }
            }
        }
    }

    public class ContactListDetail
    {
        public WSTypes.eaCodeType ContactNumber;
        public WSTypes.String_ex LastName;
        public WSTypes.String_ex FirstName;
        public WSTypes.Bool_ex Active;
    }

    /// <summary>
    /// Full contact record; EmailType is carried as text, and the code here reads and writes only
    /// "HTML" or "Plain Text" for it.
    /// </summary>
    public class ContactData
    {
        public WSTypes.eaCodeType ContactNumber;
        public WSTypes.String_ex FirstName;
        public WSTypes.String_ex LastName;
        public WSTypes.String_ex MiddleName;
        public WSTypes.String_ex PrefName;
        public WSTypes.String_ex PrefFullName;
        public WSTypes.String_ex Address;
        public WSTypes.String_ex City;
        public WSTypes.String_ex State;
        public WSTypes.String_ex Zip;
        public WSTypes.String_ex Country;
        public WSTypes.String_ex Phone1;
        public WSTypes.String_ex Phone2;
        public WSTypes.String_ex Fax;
        public WSTypes.String_ex Email;
        public WSTypes.String_ex Remarks;
        public WSTypes.eaCodeType SalesRep;
        public WSTypes.eaCodeType PreferredContactMethod;
        public WSTypes.String_ex EmailType;
        public WSTypes.Bool_ex IncludeMeterInstructions;
        public WSTypes.eaCodeType ContactType;
        public WSTypes.String_ex ContactTypeDescription;
        public WSTypes.eaCodeType CustomerNumber;
        public WSTypes.String_ex CustomerName;
        public WSTypes.Bool_ex Active;
    }

    /// <summary>
    /// Same lazy-list pattern as ContactListData, holding full ContactData records for getDataList.
    /// </summary>
    public class ContactDataList
    {
        public string TimeStamp;
        private ArrayList _details;
        public void clearDetails()
        {
            if (_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }
        public int addDetail(ContactData data)
        {
            if (_details == null)
            {
                _details = new ArrayList();
            }
            return _details.Add(data);
        }
        public ContactData[] Details
        {
            get
            {
                if (_details != null)
                { return (ContactData[])_details.ToArray(typeof(ContactData)); }
                return null;
            }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (ContactData dt in value)
                    { _details.Add(dt); }
                }
            }
        }
    }

    /// <summary>
    /// Every method works on the shared Connection; only addContact begins and commits its own
    /// transaction.
    /// </summary>
    public class WS_Contact
    {
        /// <summary>
        /// Validates the input, resolves the customer reference, inserts through WS_CMContactAdd,
        /// and returns the new contact's ID with its number filled in; any failure rolls the
        /// transaction back and rethrows.
        /// </summary>
        public WSTypes.eaCodeType addContact(ContactData Contact, AuthInfo auth)
        {
            try
            {
                // PrefFullName is the only field required here; every other string may be missing
                // and is sent as an empty string.
                if (!Contact.PrefFullName.Valid)
                {
                    throw new Exception("{PrefFullName is a required field you must supply to add a contact.");
                }

                // When both halves are valid the Code wins. When neither is valid the pair is left
                // as it is. The pair is passed by ref so the resolved value lands in
                // Contact.CustomerNumber, whose Code.Value the procedure call reads below.
                if(Contact.CustomerNumber.Code.Valid)
                {
                    WS_Utils.ensureCustomerID(ref Contact.CustomerNumber);
                }
                else if(Contact.CustomerNumber.ID.Valid)
                {
                    WS_Utils.ensureCustomerNumber(ref Contact.CustomerNumber);
                }
                
                Connection.BeginTrans("WS_Contacts.addContact");

                DG.DB.Command cmd = new DB.Command();
                // Output parameter; the 0 is only a placeholder that the procedure replaces with
                // the new ContactID, read back after execution.
                cmd.AddInt("@ri_ContactID", 0, DB.Command.ParameterDirection.OUTPUT);
                cmd.AddString("@vs_ContactNumber", Contact.ContactNumber.Code.Value);
                cmd.AddString("@vs_CustomerNumber", Contact.CustomerNumber.Code.Value);
                cmd.AddString("@vs_FirstName", Contact.FirstName.Valid ? Contact.FirstName.Value : "");
                cmd.AddString("@vs_LastName", Contact.LastName.Valid ? Contact.LastName.Value : "");
                cmd.AddString("@vs_MiddleName", Contact.MiddleName.Valid ? Contact.MiddleName.Value : "");
                cmd.AddString("@vs_PrefName", Contact.PrefName.Valid ? Contact.PrefName.Value : "");
                cmd.AddString("@vs_PrefFullName", Contact.PrefFullName.Valid ? Contact.PrefFullName.Value : "");
                cmd.AddString("@vs_Address", Contact.Address.Valid ? Contact.Address.Value : "");
                cmd.AddString("@vs_City", Contact.City.Valid ? Contact.City.Value : "");
                cmd.AddString("@vs_State", Contact.State.Valid ? Contact.State.Value : "");
                cmd.AddString("@vs_Zip", Contact.Zip.Valid ? Contact.Zip.Value : "");
                cmd.AddString("@vs_Country", Contact.Country.Valid ? Contact.Country.Value : "");
                cmd.AddString("@vs_Phone1", Contact.Phone1.Valid ? Contact.Phone1.Value : "");
                cmd.AddString("@vs_Phone2", Contact.Phone2.Valid ? Contact.Phone2.Value : "");
                cmd.AddString("@vs_Fax", Contact.Fax.Valid ? Contact.Fax.Value : "");
                cmd.AddString("@vs_Email", Contact.Email.Valid ? Contact.Email.Value : "");
                cmd.AddString("@vs_Remarks", Contact.Remarks.Valid ? Contact.Remarks.Value : "");
                cmd.AddInt("@vi_SalesRepID", Contact.SalesRep.ID.Value);
                cmd.AddBool("@vb_Active", Contact.Active.Valid ? Contact.Active.Value : false);
                cmd.AddInt("@vi_PreferredContactMethodID", Contact.PreferredContactMethod.ID.Value);
                // The creator is taken from the authenticated user, not from the contact data.
                cmd.AddString("@vs_CreatorID", auth.User);
                // Only the exact text "HTML" maps to true; "Plain Text", "html" or a missing value
                // all store false.
                bool emailType = false;
                if (Contact.EmailType.Valid)
                { emailType = Contact.EmailType.Value == "HTML"; }
                cmd.AddBool("@vb_EmailType", emailType);
                cmd.SetProcedure("WS_CMContactAdd");
                Connection.ExecuteCommand(cmd);

                WSTypes.eaCodeType ec = new WSTypes.eaCodeType();
                // The procedure returns only the numeric ID, so ensureContactNumber gets the pair
                // by ref to fill in the number before it is returned.
                ec.ID = cmd.ParameterInt("@ri_ContactID");

                WS_Utils.ensureContactNumber(ref ec);

                // Commit happens only after the insert and the number lookup both succeed, so a
                // failed lookup also undoes the insert through the catch below.
                Connection.CommitTrans("WS_Contacts.addContact");
                return ec;
            }
            catch (Exception ex)
            {
                Connection.RollbackTrans("WS_Contacts.addContact");
                throw(ex);
            }
        }

        /// <summary>
        /// Builds a partial UPDATE on CMContacts: only fields whose Valid flag is set become SET
        /// columns, so omitted fields keep their stored values.
        /// </summary>
        public WSTypes.eaCodeType saveContact(ContactData Contact, AuthInfo auth)
        {
            try
            {
                // Resolves the numeric ContactID used in the WHERE clause below.
                WS_Utils.ensureContactID(ref Contact.ContactNumber);

                // If the contact cannot be identified, no statement runs and the input identifier
                // is returned unchanged.
                if (Contact.ContactNumber.Valid)
                {
                    SQLStatement sql = new SQLStatement("CMContacts");
                    if (Contact.ContactNumber.Code.Valid)
                    { sql.addString("ContactNumber", Contact.ContactNumber.Code); }
                    if (Contact.FirstName.Valid)
                    { sql.addString("FirstName", Contact.FirstName); }
                    if (Contact.LastName.Valid)
                    { sql.addString("LastName", Contact.LastName); }
                    if (Contact.MiddleName.Valid)
                    { sql.addString("MiddleName", Contact.MiddleName); }
                    if (Contact.PrefName.Valid)
                    { sql.addString("PrefName", Contact.PrefName); }
                    if (Contact.PrefFullName.Valid)
                    { sql.addString("PrefFullName", Contact.PrefFullName); }
                    if (Contact.Active.Valid)
                    { sql.addBool("Active", Contact.Active); }
                    if (Contact.Address.Valid)
                    { sql.addString("Address", Contact.Address); }
                    if (Contact.City.Valid)
                    { sql.addString("City", Contact.City); }
                    if (Contact.State.Valid)
                    { sql.addString("State", Contact.State); }
                    if (Contact.Zip.Valid)
                    { sql.addString("Zip", Contact.Zip); }
                    if (Contact.Country.Valid)
                    { sql.addString("Country", Contact.Country); }
                    if (Contact.Phone1.Valid)
                    { sql.addString("Phone1", Contact.Phone1); }
                    if (Contact.Phone2.Valid)
                    { sql.addString("Phone2", Contact.Phone2); }
                    if (Contact.Fax.Valid)
                    { sql.addString("Fax", Contact.Fax); }
                    if (Contact.Email.Valid)
                    { sql.addString("Email", Contact.Email); }
                    if (Contact.Remarks.Valid)
                    { sql.addString("Remarks", Contact.Remarks); }
                    // A sales rep given only by number is resolved to its ID first, because the
                    // column stores the ID.
                    if (Contact.SalesRep.Valid)
                    { WS_Utils.ensureSalesRepID(ref Contact.SalesRep); sql.addInt("SalesRepID", Contact.SalesRep.ID.Value); }
                    // The column name is spelled PreferedContactMethodID, matching the table as
                    // queried elsewhere in this class.
                    if (Contact.PreferredContactMethod.ID.Valid)
                    { sql.addInt("PreferedContactMethodID", Contact.PreferredContactMethod.ID.Value); }
                    // Uses the same mapping as addContact: only exact "HTML" stores true.
                    if (Contact.EmailType.Valid)
                    { sql.addBool("EmailType", Contact.EmailType.Value == "HTML"); }
                    if (Contact.IncludeMeterInstructions.Valid)
                    { sql.addBool("IncludeMeterInstructions", Contact.IncludeMeterInstructions); }
                    // UpdatorID is always written, so even an update with no valid fields still
                    // changes a column.
                    sql.addString("UpdatorID", auth.User);
                    
                    sql.Where.Append("ContactID =[@ContactID]");
                    sql.Where.addInt("@ContactID", Contact.ContactNumber.ID.Value);
                    Connection.ExecuteStatement(sql, DB.SQLStatement.StatementType.UPDATE);
                }

                // Returns the identifier as resolved above, with the ID filled in.
                return Contact.ContactNumber;

            }
            catch (Exception ex)
            {
                Connection.RollbackTrans("WS_Contacts.addContact");
                throw(ex);
            }

        }

        /// <summary>
        /// Returns summary rows for contacts changed since lastTimeStamp, across all customers.
        /// </summary>
        public ContactListData getList(String lastTimeStamp)
        {
            ContactListData data = new ContactListData();
            // Captured once and used as both the query's upper bound and the returned stamp, so
            // the next call's window starts exactly where this one ended.
            DateTime currentTime = System.DateTime.Now;
            DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

            SQLString sql = new SQLString();
            sql.Append(" SELECT DISTINCT c.ContactID, c.ContactNumber, c.LastName, c.FirstName, c.Active "); 
            sql.Append(" FROM CMContacts c "); 
            // The LEFT JOIN with the OR test also picks up contacts whose customer link changed.
            // DISTINCT collapses the repeated rows a contact gets when it is linked to several
            // customers.
            sql.Append(" LEFT JOIN ARCustomerContact cuc ON c.ContactID = cuc.ContactID ");
            sql.Append(" WHERE (c.LastUpdate BETWEEN [@StartTime] AND [@EndTime] ) ");
            sql.Append(" OR (cuc.LastUpdate IS NOT NULL AND cuc.LastUpdate BETWEEN [@StartTime] AND [@EndTime])");
            sql.addDateTime("@StartTime", startTime);
            sql.addDateTime("@EndTime", currentTime);

            DG.DB.Results rs;
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    ContactListDetail dt = new ContactListDetail();
                    WS_Utils.FilleaCode(ref dt.ContactNumber, rs, "ContactID", "ContactNumber");
                    dt.FirstName = rs.NZFieldValueString("FirstName");
                    dt.LastName = rs.NZFieldValueString("LastName");
                    dt.Active = rs.NZFieldValueBool("Active");
                    data.addDetail(dt);
                    rs.MoveNext();
                }
            }
            // Called whether or not the query succeeded; the stamp is still advanced, so a failed
            // query returns an empty list with a new stamp.
            Connection.CloseResults(rs);
            data.TimeStamp = WS_Utils.StampFromTime(currentTime);
            return data;
        }

        /// <summary>
        /// Loads one contact by ID, or by number when the Code half is valid, with its sales rep,
        /// contact method, type and linked customer.
        /// </summary>
        public ContactData getContact(WSTypes.eaCodeType ContactNumber)
        {
            // When only the ID is valid it is used as given.
            if (ContactNumber.Code.Valid)
            { WS_Utils.ensureContactID(ref ContactNumber); }

            
            DG.DB.SQLString sql = new SQLString();
            sql.Append(" SELECT c.ContactID, c.ContactNumber, c.Active, c.FirstName, ");
            sql.Append(" c.LastName, c.MiddleName, c.PrefName, c.PrefFullName, c.Address, ");
            sql.Append(" c.City, c.State, c.Zip, c.Country, c.Phone1, c.Phone2, c.Fax, ");
            sql.Append(" c.Email, c.Remarks, c.SalesRepID, a.AgentNumber [SalesRepNumber], ");
            sql.Append(" c.PreferedContactMethodID, m.ContactMethod [PreferedContactMethod], ");
            sql.Append(" c.EmailType, c.IncludeMeterInstructions, ");
            sql.Append(" cuc.ContactTypeID, t.ContactType, t.Description [ContactTypeDescription], ");
            sql.Append(" cu.CustomerID, cu.CustomerNumber, cu.CustomerName ");
            sql.Append(" FROM CMContacts c ");
            sql.Append(" LEFT JOIN SHAgents a ON a.AgentID = c.SalesRepID ");
            sql.Append(" LEFT JOIN CMContactMethods m ON m.ContactMethodID = c.PreferedContactMethodID ");
            // A contact linked to several customers produces several joined rows.
            sql.Append(" LEFT JOIN ARCustomerContact cuc ON c.ContactID = cuc.ContactID ");
            sql.Append(" LEFT JOIN CMContactTypes t ON cuc.ContactTypeID = t.ContactTypeID ");
            sql.Append(" LEFT JOIN ARCustomers cu ON cu.CustomerID = cuc.CustomerID ");
            sql.Append(" WHERE c.ContactID = [@ContactID] ");
            sql.addInt("@ContactID", ContactNumber.ID.Value);

            ContactData data = new ContactData();

            DG.DB.Results rs;
            // Fields are read from the current record only, without MoveNext, so only one customer
            // link and contact type are returned. If the query call returns false, a ContactData
            // with no fields set is returned.
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                data.FirstName = rs.NZFieldValueString("FirstName");
                data.LastName = rs.NZFieldValueString("LastName");
                data.MiddleName = rs.NZFieldValueString("MiddleName");
                data.PrefName = rs.NZFieldValueString("PrefName");
                data.Active = rs.NZFieldValueBool("Active");
                data.Address = rs.NZFieldValueString("Address");
                data.City = rs.NZFieldValueString("City");
                WS_Utils.FilleaCode(ref data.ContactNumber, rs, "ContactID", "ContactNumber");
                data.Country = rs.NZFieldValueString("Country");
                data.Email = rs.NZFieldValueString("Email");
                data.Fax = rs.NZFieldValueString("Fax");
                data.IncludeMeterInstructions = rs.NZFieldValueBool("IncludeMeterInstructions");
                data.Phone1 = rs.NZFieldValueString("Phone1");
                data.Phone2 = rs.NZFieldValueString("Phone2");
                WS_Utils.FilleaCode(ref data.PreferredContactMethod, rs, "PreferedContactMethodID", "PreferedContactMethod");
                data.PrefFullName = rs.NZFieldValueString("PrefFullName");
                data.Remarks = rs.NZFieldValueString("Remarks");
                WS_Utils.FilleaCode(ref data.SalesRep, rs, "SalesRepID", "SalesRepNumber");
                data.State = rs.NZFieldValueString("State");
                data.Zip = rs.NZFieldValueString("Zip");
                WS_Utils.FilleaCode(ref data.ContactType, rs, "ContactTypeID", "ContactType");
                data.ContactTypeDescription = rs.NZFieldValueString("ContactTypeDescription");
                data.CustomerName = rs.NZFieldValueString("CustomerName");
                WS_Utils.FilleaCode(ref data.CustomerNumber, rs, "CustomerID", "CustomerNumber");
                // Reverses the stored flag: true becomes "HTML", anything else "Plain Text".
                if (rs.NZFieldValueBool("EmailType"))
                { data.EmailType = "HTML"; }
                else
                { data.EmailType = "Plain Text"; }
            }
            Connection.CloseResults(rs);

            return data;
        }

        /// <summary>
        /// Like getList but limited to one customer's contacts; the customer reference is resolved
        /// to its ID first.
        /// </summary>
        public ContactListData getListForCustomer(WSTypes.eaCodeType CustomerNumber, String TimeStamp)
        {
            try
            {
                WS_Utils.ensureCustomerID(ref CustomerNumber);

                ContactListData data = new ContactListData();
                DateTime currentTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(TimeStamp);

                SQLString sql = new SQLString();
                sql.Append(" SELECT c.ContactID, c.ContactNumber, c.LastName, c.FirstName, c.Active ");
                sql.Append(" FROM CMContacts c ");
                // INNER JOIN keeps only contacts linked to this customer.
                sql.Append(" INNER JOIN ARCustomerContact cuc ON c.ContactID = cuc.ContactID ");
                sql.Append(" WHERE cuc.CustomerID = [@CustomerID] ");
                // Only the contact row's LastUpdate is tested, so a change to the customer link
                // alone does not bring a contact into this list, unlike getList.
                sql.Append(" AND c.LastUpdate BETWEEN [@StartTime] AND [@EndTime]");
                sql.addInt("@CustomerID", CustomerNumber.ID.Value);
                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", currentTime);

                DG.DB.Results rs;
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        ContactListDetail dt = new ContactListDetail();
                        WS_Utils.FilleaCode(ref dt.ContactNumber, rs, "ContactID", "ContactNumber");
                        dt.FirstName = rs.NZFieldValueString("FirstName");
                        dt.LastName = rs.NZFieldValueString("LastName");
                        dt.Active = rs.NZFieldValueBool("Active");
                        data.addDetail(dt);
                        rs.MoveNext();
                    }
                }
                Connection.CloseResults(rs);
                data.TimeStamp = WS_Utils.StampFromTime(currentTime);
            
                return data;
            }
            catch (Exception ex)
            {
                Connection.RollbackTrans("WS_Contacts.getListForCustomer");
                throw(ex);
            }
        }

        /// <summary>
        /// Loads full records for the contacts named in a summary list, keeping only those changed
        /// inside the time window.
        /// </summary>
        public ContactDataList getDataList(ContactListData Contacts, String lastTimeStamp)
        {
            try
            {
                ContactDataList data = new ContactDataList();
                DateTime currentTime = System.DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);

                // Builds a SQL IN list from the valid IDs: for IDs 12 and 15 it becomes "(12,15,"
                // and then "(12,15)" after the last comma is trimmed. A null Details array is
                // treated as empty.
                String ids = "(";
                foreach (ContactListDetail dt in Contacts.Details ?? new ContactListDetail[0])
                {
                    if (dt.ContactNumber.ID.Valid)
                    { ids = ids + dt.ContactNumber.ID.Value + ","; }
                }
                // Length 1 means only "(" was written, so no valid ID was found; the method
                // returns a stamp and null Details without querying.
                if (ids.Length == 1)
                { data.TimeStamp = WS_Utils.StampFromTime(currentTime); return data; }
                ids = ids.Substring(0, ids.Length - 1);
                ids = ids + ")";

                DB.Results rs;
                DB.SQLString sql = new SQLString();
                sql.Append(" SELECT c.ContactID, c.ContactNumber, c.Active, c.FirstName, ");
                sql.Append(" c.LastName, c.MiddleName, c.PrefName, c.PrefFullName, c.Address, ");
                sql.Append(" c.City, c.State, c.Zip, c.Country, c.Phone1, c.Phone2, c.Fax, ");
                sql.Append(" c.Email, c.Remarks, c.SalesRepID, a.AgentNumber [SalesRepNumber], ");
                sql.Append(" c.PreferedContactMethodID, m.ContactMethod [PreferedContactMethod], ");
                sql.Append(" c.EmailType, c.IncludeMeterInstructions, ");
                sql.Append(" cuc.ContactTypeID, t.ContactType, t.Description [ContactTypeDescription], ");
                sql.Append(" cu.CustomerID, cu.CustomerNumber, cu.CustomerName ");
                sql.Append(" FROM CMContacts c ");
                sql.Append(" LEFT JOIN SHAgents a ON a.AgentID = c.SalesRepID ");
                sql.Append(" LEFT JOIN CMContactMethods m ON m.ContactMethodID = c.PreferedContactMethodID ");
                sql.Append(" LEFT JOIN ARCustomerContact cuc ON c.ContactID = cuc.ContactID ");
                sql.Append(" LEFT JOIN CMContactTypes t ON cuc.ContactTypeID = t.ContactTypeID ");
                sql.Append(" LEFT JOIN ARCustomers cu ON cu.CustomerID = cuc.CustomerID ");
                // The ID list is spliced into the text directly, while the time bounds go in as
                // parameters.
                sql.Append(" WHERE c.ContactID in " + ids + " AND c.LastUpdate BETWEEN [@StartTime] AND [@EndTime]");
                sql.addDateTime("@StartTime", startTime);
                sql.addDateTime("@EndTime", currentTime);

                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        ContactData dt = new ContactData();
                        dt.FirstName = rs.NZFieldValueString("FirstName");
                        dt.LastName = rs.NZFieldValueString("LastName");
                        dt.MiddleName = rs.NZFieldValueString("MiddleName");
                        dt.PrefName = rs.NZFieldValueString("PrefName");
                        dt.Active = rs.NZFieldValueBool("Active");
                        dt.Address = rs.NZFieldValueString("Address");
                        dt.City = rs.NZFieldValueString("City");
                        WS_Utils.FilleaCode(ref dt.ContactNumber, rs, "ContactID", "ContactNumber");
                        dt.Country = rs.NZFieldValueString("Country");
                        dt.Email = rs.NZFieldValueString("Email");
                        dt.Fax = rs.NZFieldValueString("Fax");
                        dt.IncludeMeterInstructions = rs.NZFieldValueBool("IncludeMeterInstructions");
                        dt.Phone1 = rs.NZFieldValueString("Phone1");
                        dt.Phone2 = rs.NZFieldValueString("Phone2");
                        WS_Utils.FilleaCode(ref dt.PreferredContactMethod, rs, "PreferedContactMethodID", "PreferedContactMethod");
                        dt.PrefFullName = rs.NZFieldValueString("PrefFullName");
                        dt.Remarks = rs.NZFieldValueString("Remarks");
                        WS_Utils.FilleaCode(ref dt.SalesRep, rs, "SalesRepID", "SalesRepNumber");
                        dt.State = rs.NZFieldValueString("State");
                        dt.Zip = rs.NZFieldValueString("Zip");
                        // Same stored-flag mapping as getContact.
                        if (rs.NZFieldValueBool("EmailType"))
                        { dt.EmailType = "HTML"; }
                        else
                        { dt.EmailType = "Plain Text"; }
                        WS_Utils.FilleaCode(ref dt.ContactType, rs, "ContactTypeID", "ContactType");
                        dt.ContactTypeDescription = rs.NZFieldValueString("ContactTypeDescription");
                        dt.CustomerName = rs.NZFieldValueString("CustomerName");
                        WS_Utils.FilleaCode(ref dt.CustomerNumber, rs, "CustomerID", "CustomerNumber");
                        data.addDetail(dt);
                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);
                // The stamp is the time captured at the start, so rows changed during the query
                // fall into the next window.
                data.TimeStamp = WS_Utils.StampFromTime(currentTime);
                return data;
            }
            catch (Exception ex)
            {
                Connection.RollbackTrans("WS_Contacts.getDataList");
                throw(ex);
            }
        }
    }
}
