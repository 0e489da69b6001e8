/*
 * Reads and writes the reference data a web-service layer hands out: export-module settings,
 * registry and connector credentials, charge accounts, tax codes, and many code tables such as
 * units, terms, bins, warehouses and priorities. Most list methods follow one incremental pattern:
 * they turn the caller's last time stamp into a start time, take the current time as an end time,
 * select rows whose update column falls between the two, and return the end time as the next
 * stamp. Most single-record getters first resolve an eaCodeType to its numeric ID through a
 * WS_Utils ensure call, then read one row by that ID. The class keeps no fields of its own and
 * works through Connection, WS_Utils and, for charge-account updates, the warnings in
 * ReturnValues.Errors. The two multi-row writes, adding a charge account and copying a tax code,
 * run inside named Connection transactions.
 */
using DG;
using DG.DB;
using DG.DB.Utils;
using COLib;
using System;
using System.Text;
using System.Collections;
using System.Linq;
using WSObjects.WSTypes;
using System.Diagnostics;

namespace WSObjects
{
    public class WS_Common
    {
        /// <summary>
        /// The class has no fields, so an instance carries nothing from one call to the next and
        /// the order in which its methods are called does not matter to the object itself.
        /// </summary>
        public WS_Common()
        {
        }
        /// <summary>
        /// Looks up one export module by its code or ID and copies every column of its
        /// SHExportModules row into a new ExportModuleData. The result is null when the query
        /// yields no row, so callers must check for null before reading any field.
        /// </summary>
        public ExportModuleData getExportModule(WSObjects.WSTypes.eaCodeType ExportModule)
        {
            ExportModuleData Output = null;
            try
            {
                // Passed by ref so that the ID it leaves in ExportModule is the one bound to
                // @moduleID below; if it throws, the catch at the end rewraps the message.
                WS_Utils.ensureExportModuleID(ref ExportModule);

                SQLString sqlString;
                Results rZ;

                sqlString = new SQLString();
                // The [@moduleID] placeholder in the text is filled by the addInt call that
                // follows, not by concatenating the number into the SQL.
                sqlString.Append("SELECT * FROM SHExportModules WHERE SHExportModuleID = [@moduleID]");
                sqlString.addInt("@moduleID", ExportModule.ID);
                if (Connection.ExecuteSQLStringWithRs(sqlString, out rZ))
                {
                    // Every returned row replaces Output with a fresh object, so if the ID matched
                    // more than one row the last one read would be returned; with no rows the loop
                    // never runs and Output stays null.
                    while (rZ.HasMoreRecords())
                    {
                        Output = new ExportModuleData();
                        // FilleaCode fills the eaCodeType from two columns: the number from
                        // SHExportModuleID and the code from ModuleName, which is the column
                        // setExportModule writes from ExportModule.Code.
                        WS_Utils.FilleaCode(ref Output.ExportModule, rZ, "SHExportModuleID", "ModuleName");
                        Output.BatchCapable = rZ.NZFieldValueBool("BatchCapable");
                        // ConfigString is tested for a database NULL first so that a missing
                        // configuration reaches the caller as null; setExportModule's
                        // POProcessorPOExport branch tests the same field with IsNullOrEmpty.
                        Output.ConfigString = (rZ.FieldValueIsNull("ConfigString")) ? null : rZ.NZFieldValueString("ConfigString"); ;
                        Output.ConfigureCall = rZ.NZFieldValueString("ConfigureCall");
                        Output.Configurable = rZ.NZFieldValueBool("Configurable");
                        Output.Description = rZ.NZFieldValueString("Description");
                        Output.ExportCall = rZ.NZFieldValueString("ExportCall");
                        Output.ExportModes = rZ.NZFieldValueInt("ExportModes");
                        Output.FileName = rZ.NZFieldValueString("FileName");
                        Output.Name = rZ.NZFieldValueString("Name");
                        Output.TypeID = rZ.NZFieldValueInt("TypeID");
                        rZ.MoveNext();
                    }
                }
                // Any exception before or at this point goes to the catch, which builds a new
                // Exception carrying only the original message prefixed with the method name, so
                // the inner exception's type and stack are not passed on.
                Connection.CloseResults(rZ);
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getExportModule, " + e.Message);
            }
            return Output;
        }
        /// <summary>
        /// Saves an export module, updating its SHExportModules row when a positive ID is known and
        /// inserting a new row otherwise. For the POProcessorPOExport module only, it then splits
        /// ConfigString and pushes its parts to the vendor connector credentials and the PIP
        /// internal URL. The table write comes before the split, so a malformed ConfigString fails
        /// the call after the row has been written.
        /// </summary>
        public void setExportModule(AuthInfo pipAuth, ExportModuleData ExportModule)
        {
            try
            {
                SQLString sqlString;
                Results rZ;

                sqlString = new SQLString();

                // Resolution errors are swallowed here: if the ensure call throws,
                // ExportModule.ExportModule keeps whatever ID it arrived with, and the test below
                // decides between UPDATE and INSERT from that.
                try
                {
                    WS_Utils.ensureExportModuleID(ref ExportModule.ExportModule);
                }
                catch (Exception e) { }

                // Only a valid ID greater than 0 takes the UPDATE path; an invalid ID, or one of 0
                // or less, takes the INSERT path, e.g. a brand-new module whose ID.Valid is false
                // is inserted.
                if (ExportModule.ExportModule.ID.Valid && ExportModule.ExportModule.ID > 0)
                {
                    sqlString.Append("UPDATE SHExportModules SET Name = [@Name], Description = [@Description], TypeID = [@TypeID], ModuleName = [@ModuleName], Configurable = [@Configurable], ConfigureCall = [@ConfigureCall], ");
                    sqlString.Append("ExportCall = [@ExportCall], FileName = [@FileName], BatchCapable = [@BatchCapable], ConfigString = [@ConfigString], ExportModes = [@ExportModes] WHERE SHExportModuleID = [@ExportModuleID]");
                    // @ExportModuleID is bound only for the UPDATE text; the INSERT text has no
                    // such placeholder and lets the table supply the new row's key.
                    sqlString.addInt("@ExportModuleID", ExportModule.ExportModule.ID);
                }
                else
                {
                    sqlString.Append("INSERT INTO SHExportModules (Name, Description, TypeID, ModuleName, Configurable, ConfigureCall, ExportCall, FileName, BatchCapable, ConfigString, ExportModes) ");
                    sqlString.Append("VALUES ([@Name], [@Description], [@TypeID], [@ModuleName], [@Configurable], [@ConfigureCall], [@ExportCall], [@FileName], [@BatchCapable], [@ConfigString], [@ExportModes])");
                }
                // These parameters serve both statements and are added after the branch, so both
                // SQL texts above use the same placeholder names. The (string) casts turn each
                // String_ex field into a plain string for addString.
                sqlString.addString("@Name", (string)ExportModule.Name);
                sqlString.addString("@Description", (string)ExportModule.Description);
                sqlString.addInt("@TypeID", ExportModule.TypeID);
                sqlString.addString("@ModuleName", (string)ExportModule.ExportModule.Code);
                sqlString.addBool("@Configurable", ExportModule.Configurable);
                sqlString.addString("@ConfigureCall", (string)ExportModule.ConfigureCall);
                sqlString.addString("@ExportCall", (string)ExportModule.ExportCall);
                sqlString.addString("@FileName", (string)ExportModule.FileName);
                sqlString.addBool("@BatchCapable", (bool)ExportModule.BatchCapable);
                sqlString.addString("@ConfigString", (string)ExportModule.ConfigString);
                sqlString.addInt("@ExportModes", ExportModule.ExportModes);
                // The statement is run without reading anything back, so for an INSERT the new
                // module's ID is not returned to the caller; the method is void either way.
                Connection.ExecuteSQLString(sqlString);

                //submit it again to pip
                try
                {
                    // The extra step applies only when the module code is exactly
                    // "POProcessorPOExport", compared with case-sensitive string equality, and a
                    // non-empty ConfigString was supplied.
                    if ((string)ExportModule.ExportModule.Code == "POProcessorPOExport" && !string.IsNullOrEmpty(ExportModule.ConfigString))
                    {
                        // ConfigString is read as four comma-separated fields in fixed order:
                        // internal URL, connector URL, auth token, pass key. For example
                        // "u1,u2,t,k" gives sURL "u1", authURL "u2", authToken "t" and authPassKey
                        // "k". With fewer than four fields the indexing throws and the call fails
                        // with the "not saved" message; extra fields are ignored and no field is
                        // trimmed.
                        var fields = ExportModule.ConfigString.Value.Split(',');
                        var sURL = fields[0];
                        var authURL = fields[1];
                        var authToken = fields[2];
                        var authPassKey = fields[3];
                        VendorConnectorAuth auth = new VendorConnectorAuth();
                        auth.URL = authURL;
                        auth.AuthToken = authToken;
                        auth.PassKey = authPassKey;

                        // The credentials are saved before the URL and each call records
                        // pipAuth.User; if the credential call throws, the URL is not written.
                        this.setVendorConnectorAuth(pipAuth, auth);

                        this.setPIPInternalURL(pipAuth, sURL);
                    }
                }
                catch (Exception e) { throw new Exception("POProcessorPOExport configuration was not saved, " + e.Message); }

            }
            catch (Exception e)
            {
                // An inner POProcessorPOExport failure is wrapped a second time here, so the
                // caller sees both prefixes, e.g. "WS_Common.setExportModule, POProcessorPOExport
                // configuration was not saved, ..." followed by the original text.
                throw new Exception("WS_Common.setExportModule, " + e.Message);
            }
        }

        #region pipConfiguration
        /// <summary>
        /// Reads the PIPInternalURL string setting through the Co_GetRegValue procedure and returns
        /// it as a String_ex. setPIPInternalURL writes the same key, parent 2, no sub key, name
        /// PIPInternalURL, type "S", so the two must change together.
        /// </summary>
        public String_ex getPIPInternalURL()
        {
            try
            {
                // The null here only seeds the output parameter; the value returned is taken from
                // the parameter after the procedure has run.
                String_ex sPIPInternalURL = (string)null;

                Command sqlCommand = new Command();

                sqlCommand.SetProcedure("Co_GetRegValue");

                sqlCommand.AddInt("@vi_ParentID", 2);
                sqlCommand.AddString("@vs_SubKey", null);
                sqlCommand.AddString("@vs_Name", "PIPInternalURL");
                sqlCommand.AddString("@vs_Type", "S");
                // Declared as an output parameter; the procedure's value is read back with
                // ParameterString once ExecuteCommand returns.
                sqlCommand.AddString("@vs_Value", sPIPInternalURL, Command.ParameterDirection.Output);

                Connection.ExecuteCommand(sqlCommand);

                sPIPInternalURL = sqlCommand.ParameterString("@vs_Value");

                return sPIPInternalURL;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getPIPInternalURL, " + e.Message);
            }
        }

        /// <summary>
        /// Stores the URL under the same registry key getPIPInternalURL reads, passing pipAuth.User
        /// as the user ID. setExportModule calls it with the first ConfigString field.
        /// </summary>
        public void setPIPInternalURL(AuthInfo pipAuth, String_ex url)
        {
            try
            {
                Command sqlCommand = new Command();

                sqlCommand.SetProcedure("Co_SetRegValue");

                sqlCommand.AddString("@vs_UserID", pipAuth.User);
                sqlCommand.AddInt("@vi_ParentID", 2);
                sqlCommand.AddString("@vs_SubKey", null);
                sqlCommand.AddString("@vs_Name", "PIPInternalURL");
                sqlCommand.AddString("@vs_Type", "S");
                // The url is handed to AddString with no validity check, unlike
                // setVendorConnectorAuth, which leaves out fields that are not Valid.
                sqlCommand.AddString("@vs_Value", url);

                Connection.ExecuteCommand(sqlCommand);
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.setPIPInternalURL, " + e.Message);
            }
        }

        /// <summary>
        /// Returns the vendor connector URL, token and pass key from Co_GetVendorConnectorAuth.
        /// When the procedure yields no result set, the freshly constructed VendorConnectorAuth is
        /// returned untouched, so callers get an object rather than null.
        /// </summary>
        public VendorConnectorAuth getVendorConnectorAuth() // VendorConnector
        {
            VendorConnectorAuth output = new VendorConnectorAuth();

            try
            {
                Command sqlCommand = new Command();
                sqlCommand.SetProcedure("Co_GetVendorConnectorAuth");

                Results rZ;

                if (Connection.ExecuteCommandWithRs(sqlCommand, out rZ))
                {
                    // The current row is read directly without a HasMoreRecords test, so only the
                    // first row of the result is used.
                    output.URL = rZ.NZFieldValueString("URL");
                    output.AuthToken = rZ.NZFieldValueString("AuthToken");
                    output.PassKey = rZ.NZFieldValueString("PassKey");
                }

                Connection.CloseResults(rZ);
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getVendorConnectorAuth, " + e.Message);
            }
            return output;
        }

        /// <summary>
        /// Sends the vendor connector credentials to Co_SetVendorConnectorAuth along with
        /// pipAuth.User. Each of URL, AuthToken and PassKey is added only when it is non-null and
        /// Valid, so one call may carry any subset of the three, and an omitted field is simply not
        /// passed to the procedure.
        /// </summary>
        public void setVendorConnectorAuth(AuthInfo pipAuth, VendorConnectorAuth auth)
        {
            try
            {
                Command sqlCommand = new Command();
                sqlCommand.SetProcedure("Co_SetVendorConnectorAuth");
                sqlCommand.AddString("@UserID", pipAuth.User);
                // The null test must come before .Valid; && stops at the first false, so a missing
                // String_ex never has its Valid read.
                if (auth.URL != null && auth.URL.Valid)
                {
                    sqlCommand.AddString("@URL", (string)auth.URL);
                }
                if (auth.AuthToken != null && auth.AuthToken.Valid)
                {
                    sqlCommand.AddString("@AuthToken", (string)auth.AuthToken);
                }
                if (auth.PassKey != null && auth.PassKey.Valid)
                {
                    sqlCommand.AddString("@PassKey", (string)auth.PassKey);
                }
                Connection.ExecuteCommand(sqlCommand);
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.setVendorConnectorAuth, " + e.Message);
            }
        }

        /// <summary>
        /// Works like getVendorConnectorAuth but calls Co_GetPartnerConnectorAuth; the partner
        /// credentials reuse the VendorConnectorAuth type, with the same untouched object returned
        /// when no result set comes back.
        /// </summary>
        public VendorConnectorAuth getPartnerConnectorAuth() // PartnerConnector
        {
            VendorConnectorAuth output = new VendorConnectorAuth();

            try
            {
                Command sqlCommand = new Command();
                sqlCommand.SetProcedure("Co_GetPartnerConnectorAuth");

                Results rZ;

                if (Connection.ExecuteCommandWithRs(sqlCommand, out rZ))
                {
                    output.URL = rZ.NZFieldValueString("URL");
                    output.AuthToken = rZ.NZFieldValueString("AuthToken");
                    output.PassKey = rZ.NZFieldValueString("PassKey");
                }

                Connection.CloseResults(rZ);
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getVendorConnectorAuth, " + e.Message);
            }
            return output;
        }

        /// <summary>
        /// Same optional-field rules as setVendorConnectorAuth, sent to Co_SetPartnerConnectorAuth:
        /// only a URL, AuthToken or PassKey that is non-null and Valid is passed, together with
        /// pipAuth.User.
        /// </summary>
        public void setPartnerConnectorAuth(AuthInfo pipAuth, VendorConnectorAuth auth)
        {
            try
            {
                Command sqlCommand = new Command();
                sqlCommand.SetProcedure("Co_SetPartnerConnectorAuth");
                sqlCommand.AddString("@UserID", pipAuth.User);
                if (auth.URL != null && auth.URL.Valid)
                {
                    sqlCommand.AddString("@URL", (string)auth.URL);
                }
                if (auth.AuthToken != null && auth.AuthToken.Valid)
                {
                    sqlCommand.AddString("@AuthToken", (string)auth.AuthToken);
                }
                if (auth.PassKey != null && auth.PassKey.Valid)
                {
                    sqlCommand.AddString("@PassKey", (string)auth.PassKey);
                }
                Connection.ExecuteCommand(sqlCommand);
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.setVendorConnectorAuth, " + e.Message);
            }
        }
        #endregion

        #region ExpenseCodes
        /// <summary>
        /// Returns the expense codes changed since the caller's last stamp. The window runs from
        /// TimeFromStamp(lastTimeStamp) to the moment the call starts, and the end of that window
        /// is returned as Output.TimeStamp for the caller to pass next time. No try wraps this
        /// method, so errors reach the caller unchanged.
        /// </summary>
        public ExpenseCodeListData getExpenseCodeList(String lastTimeStamp)
        {
            ExpenseCodeListData Output = new ExpenseCodeListData();
            // endTime is taken before the query runs and becomes the returned stamp. SQL BETWEEN
            // includes both ends, so a row whose LastUpdate equals endTime exactly falls in this
            // window and, once that stamp is passed back, in the next one as well.
            DateTime endTime = DateTime.Now;
            // The start of the window comes from WS_Utils.TimeFromStamp; what it yields for an
            // empty or unreadable stamp is decided there.
            DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
            Results rZ;
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ExpenseCodeID, ExpenseCode, Description, Active ");
            sbSql.Append(" FROM ICExpenseCodes ");
            // Both bounds are formatted by Basic.GetSQLDateString and placed in single quotes
            // inside the SQL text; the same two-ended filter appears in most list methods below.
            sbSql.Append(" WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'");
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                while (rZ.HasMoreRecords())
                {
                    // Each row becomes one ExpenseCodeListDetail: ExpenseCodeID is the
                    // eaCodeType's number and ExpenseCode its code.
                    ExpenseCodeListDetail aDetail = new ExpenseCodeListDetail();
                    WS_Utils.FilleaCode(ref aDetail.ExpenseCode, rZ, "ExpenseCodeID", "ExpenseCode");
                    aDetail.Description = rZ.NZFieldValueString("Description");
                    aDetail.Active = rZ.NZFieldValueBool("Active");
                    Output.addDetail(aDetail);
                    rZ.MoveNext();
                }
            }
            // rZ is an out parameter, so it is assigned whatever GetResults returned, and it is
            // closed here whether or not rows were found.
            Connection.CloseResults(rZ);
            Output.TimeStamp = WS_Utils.StampFromTime(endTime);
            return Output;
        }
        #endregion

        /// <summary>
        /// Lists one customer's charge accounts changed in the window; each detail carries only the
        /// account ID, its ChargeAccountInfo as the code, and the active flag. ensureCustomerID
        /// runs first so that CustomerNumber.ID.Value is set before it is written into the WHERE
        /// clause.
        /// </summary>
        public ChargeAccountListData getChargeAccountListForCustomer(eaCodeType CustomerNumber, String lastTimeStamp)
        {
            WS_Utils.ensureCustomerID(ref CustomerNumber);
            ChargeAccountListData Output = new ChargeAccountListData();
            DateTime endTime = DateTime.Now;
            DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
            Results rZ;
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ca.ChargeAccountID, ca.ChargeAccountInfo, ca.Active ");
            sbSql.Append(" FROM ARChargeAccounts ca ");
            // The join to ARCustomers adds no columns; it keeps only accounts whose CustomerID has
            // a matching ARCustomers row.
            sbSql.Append(" INNER JOIN ARCustomers c ON ca.CustomerID = c.CustomerID ");
            sbSql.Append(" WHERE ca.CustomerID = " + CustomerNumber.ID.Value);
            // The window uses the account's own LastUpdate, so edits to the customer row alone do
            // not bring its accounts back into the list.
            sbSql.Append(" AND ca.LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'");
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                while (rZ.HasMoreRecords())
                {
                    ChargeAccountListDetail aDetail = new ChargeAccountListDetail();
                    WS_Utils.FilleaCode(ref aDetail.ChargeAccount, rZ, "ChargeAccountID", "ChargeAccountInfo");
                    aDetail.Active = rZ.NZFieldValueBool("Active");
                    Output.addDetail(aDetail);
                    rZ.MoveNext();
                }
            }
            Connection.CloseResults(rZ);
            Output.TimeStamp = WS_Utils.StampFromTime(endTime);
            return Output;
        }

        /// <summary>
        /// Reads one charge account with its type name and customer number. Both joins are inner,
        /// so an account whose type or customer row is missing gives no row, and the fields of the
        /// returned ChargeAccountData are left unset when GetResults reports no results.
        /// </summary>
        public ChargeAccountData getChargeAccount(eaCodeType ChargeAccount)
        {
            WS_Utils.ensureChargeAccountID(ref ChargeAccount);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ca.Active, ca.ChargeAccountID, ca.ChargeAccountTypeID, ca.CustomerID, ca.Address, ca.CardNumber, ca.ChargeAccountInfo, cat.Type AS ChargeAccountType, ");
            sbSql.Append("ca.City, c.CustomerNumber, ca.ExpDate, ca.Name, ca.Remarks, ca.SecurityCode, ca.State, ca.zip");
            sbSql.Append(" FROM ARChargeAccounts ca ");
            sbSql.Append(" INNER JOIN ARChargeAccountTypes cat ON cat.ChargeAccountTypeID = ca.ChargeAccountTypeID ");
            sbSql.Append(" INNER JOIN ARCustomers c ON c.CustomerID = ca.CustomerID ");
            sbSql.Append(" WHERE ca.ChargeAccountID = " + ChargeAccount.ID.Value);

            ChargeAccountData CAcctData = new ChargeAccountData();
            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref CAcctData.ChargeAccount, rZ, "ChargeAccountID", "ChargeAccountInfo");
                // The CardNumber column holds the masked number that addChargeAccount stores from
                // MaskedCardNumber, so it is returned under that name; the BnCdNumber column is
                // not selected.
                CAcctData.MaskedCardNumber = rZ.NZFieldValueString("CardNumber");
                CAcctData.ChargeAccountInfo = rZ.NZFieldValueString("ChargeAccountInfo");
                // The type is filled from ChargeAccountTypeID and the Type column aliased to
                // ChargeAccountType; the customer from CustomerID and the joined customer's
                // CustomerNumber.
                WS_Utils.FilleaCode(ref CAcctData.ChargeAccountType, rZ, "ChargeAccountTypeID", "ChargeAccountType");
                WS_Utils.FilleaCode(ref CAcctData.CustomerNumber, rZ, "CustomerID", "CustomerNumber");
                CAcctData.ExpDate = rZ.NZFieldValueDateTime("ExpDate");
                CAcctData.Name = rZ.NZFieldValueString("Name");
                CAcctData.Address = rZ.NZFieldValueString("Address");
                CAcctData.City = rZ.NZFieldValueString("City");
                CAcctData.State = rZ.NZFieldValueString("State");
                CAcctData.Zip = rZ.NZFieldValueString("zip");
                CAcctData.Remarks = rZ.NZFieldValueString("Remarks");
                // SecurityCode is read back, but addChargeAccount stores an empty string and
                // _saveChargeAccount only ever writes an empty string, so rows written through
                // this class hold no value here.
                CAcctData.SecurityCode = rZ.NZFieldValueString("SecurityCode");
                CAcctData.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return CAcctData;
        }

        /// <summary>
        /// Creates or updates a charge account and returns its eaCodeType. With a valid
        /// ChargeAccount it only updates. Otherwise it checks the masked card data, resolves type
        /// and customer, derives a lookup value from VaultToken, and either updates the matching
        /// existing account or inserts a new one inside the WS_Common.addChargeAccount transaction.
        /// </summary>
        public eaCodeType addChargeAccount(AuthInfo auth, ChargeAccountData ChargeAccount)
        {
            eaCodeType Output;
            try
            {
                if (ChargeAccount.ChargeAccount.Valid)
                {   //If provided, the account already exists and should be updated.
                    Output = _saveChargeAccount(auth, ChargeAccount);
                }
                else
                {   //We need to add a new card or update an existing based on the customer number, vault id, and masked card number.

                    //Check for masked card and account type, required fields.
                    if (!ChargeAccount.MaskedCardNumber.Valid)
                    {
                        throw new Exception("{MaskedCardNumber is a required field you must supply to addChargeAccount.");
                    }
                    // The digit and length limits apply only to a non-empty value; a valid empty
                    // MaskedCardNumber passes and is later stored as an empty CardNumber.
                    if (ChargeAccount.MaskedCardNumber.Value.Length > 0)
                    {
                        // Counts digits anywhere in the string, ignoring separators and mask
                        // characters: "XXXX-XXXX-1234" has 4 digits and passes, while "1234 5678
                        // 9012" has 12 and is rejected. Seven or more digits fail.
                        if (new string((ChargeAccount.MaskedCardNumber.Value).Where(Char.IsDigit).ToArray()).Length > 6)
                        {
                            throw new Exception("{MaskedCardNumber contains too many digits to be a masked card number.");
                        }
                        // The 32-character limit counts every character, mask symbols included, so
                        // "****-****-****-1234", 19 characters with 4 digits, passes both checks.
                        if (ChargeAccount.MaskedCardNumber.Value.Length > 32)
                        {
                            throw new Exception("{MaskedCardNumber cannot contain more than 32 characters.");
                        }
                    }
                    // ChargeAccountInfo gets the same seven-or-more-digits rule, but only when it
                    // is supplied and non-empty; for a new account it is rebuilt from the masked
                    // number and type name before the insert.
                    if (ChargeAccount.ChargeAccountInfo.Valid && ChargeAccount.ChargeAccountInfo.Value.Length > 0)
                    {   //Account info should be done server-side.. we'll check anyway.
                        if (new string((ChargeAccount.ChargeAccountInfo.Value).Where(Char.IsDigit).ToArray()).Length > 6)
                        {
                            throw new Exception("{ChargeAccountInfo contains too many digits to be an acceptable info value.");
                        }
                    }
                    // The type is required. When valid it is completed from whichever half is
                    // present: a valid Code goes to ensureChargeTypeID, otherwise a valid ID goes
                    // to ensureChargeType, so the insert can later read
                    // ChargeAccountType.ID.Value.
                    if (!ChargeAccount.ChargeAccountType.Valid)
                    {
                        throw new Exception("{ChargeAccountType is a required field you must supply to addChargeAccount.");
                    }
                    else
                    {
                        if (ChargeAccount.ChargeAccountType.Code.Valid)
                        {
                            WS_Utils.ensureChargeTypeID(ref ChargeAccount.ChargeAccountType);
                        }
                        else
                        {
                            if (ChargeAccount.ChargeAccountType.ID.Valid)
                            {
                                WS_Utils.ensureChargeType(ref ChargeAccount.ChargeAccountType);
                            }
                        }
                    }
                    // The customer is completed the same way but is not yet required; an existing
                    // card found below can be updated without one, and the requirement is enforced
                    // only on the insert path.
                    if (ChargeAccount.CustomerNumber.Code.Valid)
                    {
                        WS_Utils.ensureCustomerID(ref ChargeAccount.CustomerNumber);
                    }
                    else
                    {
                        if (ChargeAccount.CustomerNumber.ID.Valid)
                        {
                            WS_Utils.ensureCustomerNumber(ref ChargeAccount.CustomerNumber);
                        }
                    }
                    // The lookup value is computed from VaultToken, not from the masked number,
                    // and serves both as the key for the existence check and as the BnCdNumber
                    // stored on insert.
                    String bnCardNumber = _encryptCardNumber(ref ChargeAccount);
                    // _ChargeAccountExists matches on customer ID, VaultID and this value; on a
                    // hit it writes that row's ID and info into ChargeAccount.ChargeAccount, which
                    // _saveChargeAccount then uses as its WHERE key.
                    if (_ChargeAccountExists(bnCardNumber, ref ChargeAccount))
                    {
                        //Card already exists, try to save it... just for working sake.
                        Output = _saveChargeAccount(auth, ChargeAccount);
                    }
                    else
                    {   //Card does not exist. Verify required fields, then add it.
                        // Only a new account needs a valid customer, since CustomerID.Value is
                        // written straight into the new row.
                        if (!ChargeAccount.CustomerNumber.Valid)
                        {
                            throw new Exception("{CustomerNumber is a required field you must supply to add a ChargeAccount.");
                        }
                        // The named transaction covers the insert and the
                        // ensureChargeAccountNumber lookup, and is committed only after both
                        // succeed.
                        Connection.BeginTrans("WS_Common.addChargeAccount");
                        //Valid fields passed everything fine continue to add the new charge account.

                        SQLStatement sqlRecord;
                        // A fresh eaCodeType receives the new row's ID and, after
                        // ensureChargeAccountNumber, its number; it becomes the method's result.
                        eaCodeType newAcctNumber = new eaCodeType();
                        sqlRecord = new SQLStatement("ARChargeAccounts");
                        sqlRecord.addInt("CustomerID", ChargeAccount.CustomerNumber.ID.Value);
                        sqlRecord.addInt("ChargeAccountTypeID", ChargeAccount.ChargeAccountType.ID.Value);
                        // The lookup value goes through Basic.PrepareStringSQL and
                        // addPreparedString, the same way _ChargeAccountExists binds it, so the
                        // stored value and later lookups are prepared alike.
                        sqlRecord.addPreparedString("BnCdNumber", Basic.PrepareStringSQL(bnCardNumber));
                        sqlRecord.addInt("CCVaultID", ChargeAccount.VaultID.Value);
                        // Optional fields fall back to defaults when not Valid: Active to false,
                        // text fields to an empty string, ExpDate to SqlDateTime.MinValue. A card
                        // supplied with only type, customer, vault data and masked number is
                        // therefore stored inactive.
                        sqlRecord.addBool("Active", ((ChargeAccount.Active.Valid) ? ChargeAccount.Active.Value : false));
                        sqlRecord.addString("Address", ((ChargeAccount.Address.Valid) ? ChargeAccount.Address.Value : ""));
                        sqlRecord.addString("CardNumber", ((ChargeAccount.MaskedCardNumber.Valid) ? ChargeAccount.MaskedCardNumber.Value : ""));                        
                        // Rebuilds ChargeAccountInfo from the masked number and the type name just
                        // before that column is added, replacing any caller-supplied info when the
                        // type row is found; it throws if the result passes 64 characters.
                        _getChargeAccountInfo(ChargeAccount);
                        sqlRecord.addString("ChargeAccountInfo", ((ChargeAccount.ChargeAccountInfo.Valid) ? ChargeAccount.ChargeAccountInfo.Value : ""));
                        sqlRecord.addString("City", ((ChargeAccount.City.Valid) ? ChargeAccount.City.Value : ""));
                        sqlRecord.addZNDateTime("ExpDate", ((ChargeAccount.ExpDate.Valid) ? ChargeAccount.ExpDate.Value : System.Data.SqlTypes.SqlDateTime.MinValue.Value));
                        sqlRecord.addString("Name", ((ChargeAccount.Name.Valid) ? ChargeAccount.Name.Value : ""));
                        sqlRecord.addString("Remarks", ((ChargeAccount.Remarks.Valid) ? ChargeAccount.Remarks.Value : ""));
                        sqlRecord.addString("SecurityCode", ""); //A card security code is not kept.
                        sqlRecord.addString("State", ((ChargeAccount.State.Valid) ? ChargeAccount.State.Value : ""));
                        sqlRecord.addString("Zip", ((ChargeAccount.Zip.Valid) ? ChargeAccount.Zip.Value : ""));
                        sqlRecord.addString("CreatorID", auth.User);
                        sqlRecord.addString("UpdatorID", auth.User);
                        // CreateDate and LastUpdate come from the database's getdate() rather than
                        // the service clock; LastUpdate is the column
                        // getChargeAccountListForCustomer filters on.
                        sqlRecord.addPreparedString("CreateDate", "getdate()");
                        sqlRecord.addPreparedString("LastUpdate", "getdate()");
                        // The value returned by this insert is stored as the new account ID and
                        // marked valid, so ensureChargeAccountNumber can look up its number before
                        // the commit.
                        newAcctNumber.ID.Value = Connection.ExecuteStatement(sqlRecord, SQLStatement.StatementType.Insert, true);
                        newAcctNumber.ID.Valid = true;
                        WS_Utils.ensureChargeAccountNumber(ref newAcctNumber);
                        Connection.CommitTrans("WS_Common.addChargeAccount");
                        Output = newAcctNumber;
                    }
                }
            }
            catch (Exception e)
            {
                // Rolls back the named transaction and rethrows the same exception object, so
                // callers see the validation messages exactly as thrown above, leading "{"
                // included.
                Connection.RollbackTrans("WS_Common.addChargeAccount");
                throw e;
            }
            return Output;
        }

        /// <summary>
        /// Derives the stored card lookup value by trimming VaultToken.Value and passing it through
        /// CoProcess.process, returning whatever that call produces; the masked number plays no
        /// part. A null VaultToken.Value makes Trim throw, and like any failure here the message is
        /// written to Trace and the exception is rethrown with its stack intact.
        /// </summary>
        private string _encryptCardNumber(ref ChargeAccountData ChargeAccount)
        {
            
            try
            {
                string sHashValue = "";
                sHashValue = ChargeAccount.VaultToken.Value.Trim();

                DG.Utils.CoProcess coProcess = new DG.Utils.CoProcess();
                sHashValue = coProcess.process(sHashValue);
                return sHashValue;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets ChargeAccountInfo to the masked number, " - ", and the type's Type column; for
        /// example a masked number ****1234 and type Fuel give "****1234 - Fuel", 15 characters.
        /// Above 64 characters it throws, and when the type query returns no results the field is
        /// left as the caller set it.
        /// </summary>
        private void _getChargeAccountInfo(ChargeAccountData ChargeAccount)
        {
            try
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("SELECT  * ");
                sbSql.Append(" FROM ARChargeAccountTypes ");
                // The type ID comes from addChargeAccount's earlier resolution of
                // ChargeAccountType, so it must already be set when this runs.
                sbSql.Append(" WHERE ChargeAccountTypeID = " + ChargeAccount.ChargeAccountType.ID.Value);

                Results rZ;
                if (Connection.GetResults(sbSql.ToString(), out rZ))
                {
                    // FieldValue returns an object, which string concatenation turns into its
                    // text.
                    string sChargeAccountInfo = ChargeAccount.MaskedCardNumber + " - " + rZ.FieldValue("Type");
                    if (sChargeAccountInfo.Length > 64)
                    {
                        throw new Exception("{ChargeAccountInfo cannot contain more than 64 characters (masked+chargeAccountType).");
                    }
                    ChargeAccount.ChargeAccountInfo.Value = sChargeAccountInfo;
                    ChargeAccount.ChargeAccountInfo.Valid = true;
                }
                Connection.CloseResults(rZ);
            }
            catch (Exception e)
            {
                // The exception is rethrown as is; addChargeAccount's catch then rolls back its
                // insert transaction.
                throw e;
            }
        }

        /// <summary>
        /// Looks for an account of the same customer with the same VaultID and lookup value. On a
        /// hit it copies that row's ChargeAccountID and ChargeAccountInfo into
        /// ChargeAccount.ChargeAccount through the ref parameter and returns true. The answer rests
        /// on ExecuteSQLStringWithRs's return value, and only the current row is read.
        /// </summary>
        private bool _ChargeAccountExists(string bnCardNumber, ref ChargeAccountData ChargeAccount)
        {
            bool Output = false;
            SQLString sqlQuery = new SQLString();
            sqlQuery.Append(@"
SELECT ChargeAccountID, Active, ChargeAccountInfo 
    FROM ARChargeAccounts
WHERE CustomerID = [@CustomerID] 
    AND CCVaultID = [@VaultID]
    AND bnCdNumber = [@bnCardNumber] ");
            sqlQuery.addInt("@CustomerID", ChargeAccount.CustomerNumber.ID.Value);
            sqlQuery.addInt("@VaultID", ChargeAccount.VaultID);
            sqlQuery.addPreparedString("@bnCardNumber", Basic.PrepareStringSQL(bnCardNumber));
            Results rZ;
            if (Connection.ExecuteSQLStringWithRs(sqlQuery, out rZ))
            {
                WS_Utils.FilleaCode(ref ChargeAccount.ChargeAccount, rZ, "ChargeAccountID", "ChargeAccountInfo");
                Output = true;
            }
            Connection.CloseResults(rZ);
            return Output;
        }

        /// <summary>
        /// Updates an existing account, writing only the fields the caller marked Valid and adding
        /// one warning to ReturnValues.Errors per field; e.g. a call with only City and Zip valid
        /// updates those two columns and adds two warnings. The account is identified by
        /// ChargeAccount.ChargeAccount, resolved first, and that same eaCodeType is returned on
        /// both the update and the no-op path.
        /// </summary>
        private eaCodeType _saveChargeAccount(AuthInfo auth, ChargeAccountData ChargeAccount)
        {
            try
            {   //Updating a credit card, this method can update account type/info/address/city/zip/name/active.
                // What this leaves decides everything below: if ChargeAccount.ChargeAccount is
                // still not Valid afterwards, no statement runs and only a warning is recorded.
                WS_Utils.ensureChargeAccountID(ref ChargeAccount.ChargeAccount);
                if (ChargeAccount.ChargeAccount.Valid)
                {   //A credit card will only be saved if it is already in the account.
                    SQLStatement sqlRecord;
                    sqlRecord = new SQLStatement("ARChargeAccounts");
                    
                    if (ChargeAccount.CustomerNumber.Code.Valid)
                    {   //Updating the customer number, wouldn't really do anything but is a nice option.
                        WS_Utils.ensureCustomerID(ref ChargeAccount.CustomerNumber);
                        // The customer and type columns are written with addString from
                        // ID.Value.ToString(), and only when a Code was supplied; an ID alone
                        // leaves these columns untouched.
                        sqlRecord.addString("CustomerID", ChargeAccount.CustomerNumber.ID.Value.ToString());
                        ReturnValues.Errors.AddWarning("CustomerID was updated.");
                    }
                    if (ChargeAccount.ChargeAccountType.Code.Valid)
                    {   //Updating the charge account type of the credit card.
                        WS_Utils.ensureChargeTypeID(ref ChargeAccount.ChargeAccountType);
                        sqlRecord.addString("ChargeAccountTypeID", ChargeAccount.ChargeAccountType.ID.Value.ToString());
                        ReturnValues.Errors.AddWarning("ChargeAccountType was updated.");
                    }
                    if (ChargeAccount.Active.Valid)
                    {   //Updating the active state of the card.
                        sqlRecord.addBool("Active", ChargeAccount.Active.Value);
                        ReturnValues.Errors.AddWarning("Active was updated.");
                    }
                    if (ChargeAccount.Address.Valid)
                    {   //Updating the charge account address of the card.
                        sqlRecord.addString("Address", ChargeAccount.Address.Value);
                        ReturnValues.Errors.AddWarning("Address was updated.");
                    }
                    if (ChargeAccount.City.Valid)
                    {   //Updating the city of the card.
                        sqlRecord.addString("City", ChargeAccount.City.Value);
                        ReturnValues.Errors.AddWarning("City was updated.");
                    }
                    if (ChargeAccount.ExpDate.Valid)
                    {   //Updating the expiration date of the card.
                        sqlRecord.addDateTime("ExpDate", ChargeAccount.ExpDate.Value);
                        ReturnValues.Errors.AddWarning("Expiration Date was updated.");
                    }
                    if (ChargeAccount.Name.Valid)
                    {   //Updating the name on the card.
                        sqlRecord.addString("Name", ChargeAccount.Name.Value);
                        ReturnValues.Errors.AddWarning("Name was updated.");
                    }
                    if (ChargeAccount.Remarks.Valid)
                    {   //Updating the remarks of the card.
                        sqlRecord.addString("Remarks", ChargeAccount.Remarks.Value);
                        ReturnValues.Errors.AddWarning("Remarks was updated.");
                    }
                    if (ChargeAccount.SecurityCode.Valid)
                    {   //A card security code is not kept, clear any stored one.
                        sqlRecord.addString("SecurityCode", "");
                        ReturnValues.Errors.AddWarning("SecurityCode was cleared.");
                    }
                    if (ChargeAccount.State.Valid)
                    {   //Updating the state of the card.
                        sqlRecord.addString("State", ChargeAccount.State.Value);
                        ReturnValues.Errors.AddWarning("State was updated.");
                    }
                    if (ChargeAccount.Zip.Valid)
                    {   //Updating the zip of the card.
                        sqlRecord.addString("Zip", ChargeAccount.Zip.Value);
                        ReturnValues.Errors.AddWarning("Zip was updated.");
                    }

                    // The WHERE clause binds the resolved ChargeAccountID, so the update targets
                    // the row with that ID.
                    sqlRecord.Where.Append("ChargeAccountID = [@ChargeAccountID]");
                    sqlRecord.Where.addInt("@ChargeAccountID", ChargeAccount.ChargeAccount.ID.Value);

                    Connection.ExecuteStatement(sqlRecord, SQLStatement.StatementType.Update);
                }
                else
                {   //A ChargeAccount must at least have one valid update, you cannot update nothing.
                    ReturnValues.Errors.AddWarning("WS_Common.saveChargeAccount was called, but required fields that can be updated were supplied. (ChargeNumber)");
                }
                return ChargeAccount.ChargeAccount;
            }
            catch (Exception e)
            {
                // Rolls back and rethrows; when called from addChargeAccount, that method's catch
                // then runs its own rollback as well.
                Connection.RollbackTrans("WS_Common.saveChargeAccount");
                throw e;
            }
        }

        #region MeterSources
        /// <summary>
        /// Lists meter sources changed in the window. MTMeterSources is filtered on its UpdateDate
        /// column rather than LastUpdate, and any error is rewrapped with the method name.
        /// </summary>
        public MeterSourceListData getMeterSourceList(String lastTimeStamp)
        {
            try
            {
                MeterSourceListData Output = new MeterSourceListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("select MeterSourceID, MeterSource, Description, Active from MTMeterSources" +
                    " WHERE UpdateDate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        MeterSourceListDetail aDetail = new MeterSourceListDetail();
                        WS_Utils.FilleaCode(ref aDetail.MeterSource, rZ, "MeterSourceID", "MeterSource");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getMeterSourceList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads every column of one meter source and copies the code, description, active flag and
        /// the IsSystemSource and IsSelectable flags; errors are not rewrapped.
        /// </summary>
        public MeterSourceData getMeterSource(eaCodeType MeterSource)
        {
            WS_Utils.ensureMeterSourceID(ref MeterSource);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select * from MTMeterSources ");
            sbSql.Append(" WHERE MeterSourceID = " + MeterSource.ID.Value);

            MeterSourceData detail = new MeterSourceData();
            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref detail.MeterSource, rZ, "MeterSourceID", "MeterSource");
                detail.Description = rZ.NZFieldValueString("Description");
                detail.Active = rZ.NZFieldValueBool("Active");
                
                detail.IsSystemSource = rZ.NZFieldValueBool("IsSystemSource");
                detail.IsSelectable = rZ.NZFieldValueBool("IsSelectable");
            }
            Connection.CloseResults(rZ);
            return detail;
        }
        #endregion

        #region MeterTypes
        /// <summary>
        /// Lists meter types changed in the window, filtered like meter sources on UpdateDate, with
        /// each detail carrying MeterTypeID, MeterType, description and active flag.
        /// </summary>
        public MeterTypeListData getMeterTypeList(String lastTimeStamp)
        {
            try
            {
                MeterTypeListData Output = new MeterTypeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("select MeterTypeID, MeterType, Description, Active from MTMeterTypes" +
                    " WHERE UpdateDate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        MeterTypeListDetail aDetail = new MeterTypeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.MeterType, rZ, "MeterTypeID", "MeterType");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getMeterTypeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one meter type and its category. The LEFT JOIN keeps a meter type that has no
        /// category row, leaving the category columns NULL.
        /// </summary>
        public MeterTypeData getMeterType(eaCodeType MeterType)
        {
            WS_Utils.ensureMeterTypeID(ref MeterType);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select *, mtc.MeterTypeCategory from MTMeterTypes mt");
            sbSql.Append(" LEFT JOIN MTMeterTypeCategories mtc on mtc.MeterTypeCategoryID = mt.MeterTypeCategoryID");
            sbSql.Append(" WHERE MeterTypeID = " + MeterType.ID.Value);

            MeterTypeData detail = new MeterTypeData();
            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref detail.MeterType, rZ, "MeterTypeID", "MeterType");
                WS_Utils.FilleaCode(ref detail.MeterTypeCategory, rZ, "MeterTypeCategoryID", "MeterTypeCategory");
                detail.Description = rZ.NZFieldValueString("Description");
                detail.Active = rZ.NZFieldValueBool("Active");
                detail.IsSystemType = rZ.NZFieldValueBool("IsSystemType");
                // Precision is read as an int alongside the plain flags; IsSystemType is taken as
                // a bool.
                detail.Precision = rZ.NZFieldValueInt("Precision");
            }
            Connection.CloseResults(rZ);
            return detail;
        }
        #endregion

        #region Units
        /// <summary>
        /// Lists units changed since the stamp. Unlike the other lists the filter has only a lower
        /// bound, LastUpdate &gt;= start, so a unit updated after endTime is captured but before
        /// the query runs appears now and again in the next window, whose start is that endTime.
        /// </summary>
        public UnitListData getUnitList(String lastTimeStamp)
        {
            try
            {
                UnitListData Output = new UnitListData();

                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT ID, TextID, Description, Active FROM ICUnits" +
                    " WHERE LastUpdate >= '" + Basic.GetSQLDateString(startTime) + "' ", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        UnitListDetail aDetail = new UnitListDetail();
                        // Units use the ID and TextID columns as the eaCodeType's number and code.
                        WS_Utils.FilleaCode(ref aDetail.Unit, rZ, "ID", "TextID");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);

                Output.TimeStamp = WS_Utils.StampFromTime(endTime);

                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getUnitList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one unit, including its Type text, by the ID that ensureUnitID resolves; errors
        /// are not rewrapped.
        /// </summary>
        public UnitData getUnit(eaCodeType UnitCode)
        {
            WS_Utils.ensureUnitID(ref UnitCode);
            string sql = "SELECT ID, TextID, Description, Type, Active FROM ICUnits WHERE ID = " + UnitCode.ID.Value;

            UnitData Output = new UnitData();

            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Unit, rZ, "ID", "TextID");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Type = rZ.NZFieldValueString("Type");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);

            return Output;
        }

        /// <summary>
        /// Adds a new unit row and returns its code with the new ID. It first proves the code is
        /// unused by calling ensureUnitID and treating success as "exists"; then it takes an ID
        /// from Co_GetCounter and writes the row. The counter call and the write run without a
        /// surrounding transaction.
        /// </summary>
        public eaCodeType addUnit(UnitData unit, AuthInfo auth)
        {
            int iID = 0;

            bool bExists;
            try
            {
                WS_Utils.ensureUnitID(ref unit.Unit);
                // if it got here, it doesn't throw an exception so it exists - bad
                bExists = true;
            }
            catch (Exception e)
            {
                // Any exception from ensureUnitID counts as "not found", whatever its cause, and
                // lets the add go ahead.
                bExists = false;
            }
            if (bExists == true)
            {
                throw new Exception("Unit already exists. Code (" + unit.Unit.Code.Value + ") may not be added.");
            }

            // Co_GetCounter is given the table and column names and returns a value through
            // @ri_Counter, which becomes the new row's ID; the 0 only seeds the output parameter.
            Command counterCommand = new Command();
            counterCommand.SetProcedure("Co_GetCounter");
            counterCommand.AddString("@vs_TableName", "ICUnits");
            counterCommand.AddString("@vs_ColumnName", "ID");
            counterCommand.AddInt("@ri_Counter", 0, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(counterCommand);
            iID = counterCommand.ParameterInt("@ri_Counter");

            SQLStatement updateUnit = new SQLStatement("ICUnits");

            updateUnit.addInt("ID", iID);
            updateUnit.addString("TextID", unit.Unit.Code, 255);
            // Description, Type and Active are read through .Value without checking Valid, so the
            // caller must set them; TextID comes straight from the caller's code.
            updateUnit.addString("Description", unit.Description.Value, 255);
            updateUnit.addString("Type", unit.Type.Value, 255);
            updateUnit.addBool("Active", unit.Active.Value);
            updateUnit.addString("UpdatorID", auth.User, 8);
            updateUnit.addString("CreatorID", auth.User, 8);

            Connection.ExecuteStatement(updateUnit);

            // The counter value is copied back into the caller's unit.Unit and marked valid, so
            // the returned eaCodeType carries both the new ID and the code the caller sent.
            unit.Unit.ID.Value = iID;
            unit.Unit.ID.Valid = true;

            return unit.Unit;
        }
        #endregion

        #region TaxCodes
        /// <summary>
        /// Lists tax codes from ShTaxCodes changed in the window, with TaxCodeID and TaxCode as the
        /// number and code of each detail.
        /// </summary>
        public TaxCodeListData getTaxCodeList(String lastTimeStamp)
        {
            try
            {
                TaxCodeListData Output = new TaxCodeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT TaxCodeID, TaxCode, Description, Active FROM ShTaxCodes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        TaxCodeListDetail aDetail = new TaxCodeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.TaxCode, rZ, "TaxCodeID", "TaxCode");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getTaxCodeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one tax code with its total rate and one entry per tax authority linked to it. The
        /// query returns one row per authority; the header fields come from the first row and the
        /// loop then reads every row, the first included, as an authority. E.g. a code with
        /// authorities at 0.05 and 0.0125 yields two rows, each carrying TaxRate 0.0625, so
        /// Output.TaxRate is 0.0625 and Authorities has two entries.
        /// </summary>
        public TaxCodeData getTaxCode(eaCodeType TaxCodeCode) //TAXCODE
        {
            WS_Utils.ensureTaxCodeID(ref TaxCodeCode);
            // txd1 sums each code's detail rates, ISNULL turning a missing sum into 0.00; rates
            // are converted to DECIMAL(14,9) so the (decimal) casts below unbox a decimal. The
            // CASE maps AuthorityTypeID 1 to 4 to State, County, City and Other, and any other
            // value gives NULL.
            String sql = "SELECT tx.*, txd1.taxrate, ta1.TaxAuthorityID, ta1.TaxAuthority, ta1.Description [Authority.Description], ta1.Active [Authority.Active], ta1.State [Authority.State], CONVERT(DECIMAL(14,9),ta1.Rate) [Authority.TaxRate], case when AuthorityTypeID = 1 then 'State' when AuthorityTypeID = 2 then 'County' when AuthorityTypeID = 3 then 'City' when AuthorityTypeID = 4 then 'Other' end as [Authority.Type]  FROM ShTaxCodes tx LEFT JOIN (SELECT txd.TaxCodeID, ISNULL(SUM (CONVERT(DECIMAL(14,9),Rate)),0.00) [TaxRate] FROM ShTaxCodeDetails txd RIGHT JOIN ShTaxAuthorities ta on ta.TaxAuthorityID = txd.TaxAuthorityID GROUP BY txd.TaxCodeID) txd1 ON txd1.TaxCodeID = tx.TaxCodeID LEFT JOIN ShTaxCodeDetails txd2 on txd2.TaxCodeID = tx.TaxCodeID RIGHT JOIN ShTaxAuthorities ta1 on ta1.TaxAuthorityID = txd2.TaxAuthorityID " +
                " WHERE tx.TaxCodeID = " + TaxCodeCode.ID.Value;

            TaxCodeData Output = new TaxCodeData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.TaxCode, rZ, "TaxCodeID", "TaxCode");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
                Output.optCity = rZ.NZFieldValueString("City");
                Output.optCounty = rZ.NZFieldValueString("County");
                Output.optState = rZ.NZFieldValueString("State");
                // A NULL TaxRate becomes decimal.Zero; the per-authority rate below is cast
                // without such a test.
                Output.TaxRate = ((rZ.FieldValue("TaxRate") == DBNull.Value) ? decimal.Zero : (decimal)rZ.FieldValue("TaxRate"));
                ArrayList taxes = new ArrayList();
                while (rZ.HasMoreRecords())
                {
                    TaxAuthorityData detail = new TaxAuthorityData();
                    WS_Utils.FilleaCode(ref detail.TaxAuthority, rZ, "TaxAuthorityID", "TaxAuthority");
                    detail.Description = rZ.NZFieldValueString("Authority.Description");
                    detail.Rate = (decimal)rZ.FieldValue("Authority.TaxRate");
                    detail.Type = rZ.NZFieldValueString("Authority.Type");
                    detail.Active = rZ.NZFieldValueBool("Authority.Active");
                    detail.optState = rZ.NZFieldValueString("Authority.State");
                    taxes.Add(detail);
                    rZ.MoveNext();
                }
                // ArrayList.ToArray with the element type produces a typed TaxAuthorityData[],
                // empty when the loop read no rows.
                Output.Authorities = (TaxAuthorityData[])taxes.ToArray(typeof(TaxAuthorityData));
            }
            Connection.CloseResults(rZ);
            return Output;
        }

        /// <summary>
        /// Maps the ReconcileAndAdjustTaxCalculations setting to a label: "1" gives "US", "0" gives
        /// "CAN", and any other value, or no result from GetResults, throws with the same message.
        /// </summary>
        public string getTaxCalculationMethod()
        {
            string sTaxMethod = "";
            Results rZ;
            if (Connection.GetResults("SELECT Value FROM CoRegValues where Name = 'ReconcileAndAdjustTaxCalculations'", out rZ))
            {
                // The text is compared exactly, so a value such as " 1" or "true" takes the
                // throwing branch.
                if (rZ.NZFieldValueString("Value") == "1")
                {
                    sTaxMethod = "US";                    
                }
                else if (rZ.NZFieldValueString("Value") == "0")
                {
                    sTaxMethod = "CAN";
                }
                else
                {
                    throw new Exception("This value is not set. Could not retrieve the Tax Calulation Method.");
                }
            }
            else
            {
                throw new Exception("This value is not set. Could not retrieve the Tax Calulation Method."); 
            }
                
            return sTaxMethod;
        }

        /// <summary>
        /// Finds the one tax code matching a state, county, city and zip through SH_GetTaxCodes and
        /// returns its full TaxCodeData. More than one match throws and no match returns an empty
        /// TaxCodeData. When the matched code cannot be read locally, it is copied in by LinkID
        /// through _CopyTaxCodeFromExtDB and read again; userid is recorded on the copied rows.
        /// </summary>
        public TaxCodeData getSingleTaxCodeFromSearch(string State, string County, string City, string Zip,string userid)
        {
            TaxCodeData Output = new TaxCodeData();

            string LinkID = "";
            bool UseExtDB;
            // The UseExtendeSalesTaxDB setting is passed to the procedure as @vb_UseExtDB; the
            // method itself does not branch on it.
            UseExtDB = _getFlag_UseExtDB();

            Command taxCodeCommand = new Command();
            taxCodeCommand.SetProcedure("SH_GetTaxCodes");
            taxCodeCommand.AddString("@vs_State", State);
            taxCodeCommand.AddString("@vs_County", County);
            taxCodeCommand.AddString("@vs_City", City);
            taxCodeCommand.AddString("@vs_Zip", Zip);
            taxCodeCommand.AddBool("@vb_UseExtDB", UseExtDB);

            Results rzResult = null;
            if (Connection.ExecuteCommandWithRs(taxCodeCommand, out rzResult))
            {
                if (rzResult.HasMoreRecords())
                {
                    LinkID = rzResult.NZFieldValueString("LinkID");
                    // The eaCodeType carries only the code, with ID marked invalid, so getTaxCode
                    // has to start from the code when it resolves the ID.
                    eaCodeType TaxCode;
                    TaxCode = new eaCodeType();
                    TaxCode.ID = new WSObjects.WSTypes.Int_ex();
                    TaxCode.ID.Valid = false;
                    TaxCode.Code = new WSObjects.WSTypes.String_ex();
                    TaxCode.Code.Valid = true;
                    TaxCode.Code.Value = rzResult.NZFieldValueString("TaxCode");
                    // Moving to the second row and finding one there is how the single-match rule
                    // is checked; the results are closed before the throw.
                    rzResult.MoveNext();
                    if (rzResult.HasMoreRecords())
                    {
                        Connection.CloseResults(rzResult);
                        throw new Exception("There is more then one Tax Code matching the search criteria. The criteria must match only one Tax Code.");
                    }
                    Connection.CloseResults(rzResult);
                    try
                    {
                        // A throw from getTaxCode triggers a copy from the extended source using
                        // the LinkID from the search row, then a second read; a throw on that
                        // second read reaches the caller unwrapped.
                        Output = this.getTaxCode(TaxCode);
                    }
                    catch (Exception e)
                    {
                        _CopyTaxCodeFromExtDB(LinkID,userid);
                        Output = this.getTaxCode(TaxCode);
                    }
                    // A read that succeeds but returns ID 0 also triggers the copy and a re-read;
                    // a non-zero ID is returned as read.
                    if (Output.TaxCode.ID.Value == 0)
                    {
                        _CopyTaxCodeFromExtDB(LinkID, userid);
                        Output = this.getTaxCode(TaxCode);
                    }
                }
                else
                {
                    Connection.CloseResults(rzResult);
                }
            }
            return Output;
        }

        /// <summary>
        /// Returns every tax code SH_GetTaxCodes matches, with only the ID and code of each filled;
        /// no single-match rule and no copy from the extended source apply. The result is null when
        /// the procedure gives no result set, and TimeStamp is the time of the call rather than a
        /// window end.
        /// </summary>
        public TaxCodeListData getTaxCodeListFromSearch(string State, string County, string City, string Zip, string userid)
        {
            bool UseExtDB;
            UseExtDB = _getFlag_UseExtDB();

            Command taxCodeCommand = new Command();
            taxCodeCommand.SetProcedure("SH_GetTaxCodes");
            taxCodeCommand.AddString("@vs_State", State);
            taxCodeCommand.AddString("@vs_County", County);
            taxCodeCommand.AddString("@vs_City", City);
            taxCodeCommand.AddString("@vs_Zip", Zip);
            taxCodeCommand.AddBool("@vb_UseExtDB", UseExtDB);

            Results rzResult = null;
            TaxCodeListData Output = null;
            if (Connection.ExecuteCommandWithRs(taxCodeCommand, out rzResult))
            {
                Output = new TaxCodeListData();
                DateTime lastUpdateTime = DateTime.Now;
                while (rzResult.HasMoreRecords())
                {
                    TaxCodeListDetail aDetail = new TaxCodeListDetail();

                    WS_Utils.FilleaCode(ref aDetail.TaxCode, rzResult, "TaxCodeID", "TaxCode");
                    Output.addDetail(aDetail);
                    rzResult.MoveNext();

                }
                Connection.CloseResults(rzResult);
                Output.TimeStamp = WS_Utils.StampFromTime(lastUpdateTime);
            }
            return Output;
        }

        /// <summary>
        /// Computes tax for an amount from the single matching code's Rate, e.g. Rate 0.0725 on
        /// Amount 200 gives 14.5. The amount comes from the search row, not from the local tax
        /// code; the local lookup only makes sure the code exists in ShTaxCodes, copying it in when
        /// it does not. No match returns 0.00 and more than one match throws.
        /// </summary>
        public double getTaxAmountFromSearch(string State, string County, string City, string Zip, double Amount, string userid)
        {
            double dTaxAmt = 0.00;
            string LinkID="";
            bool UseExtDB;
            UseExtDB = _getFlag_UseExtDB();

            Command taxCodeCommand = new Command();
            taxCodeCommand.SetProcedure("SH_GetTaxCodes");
            taxCodeCommand.AddString("@vs_State", State);
            taxCodeCommand.AddString("@vs_County", County);
            taxCodeCommand.AddString("@vs_City", City);
            taxCodeCommand.AddString("@vs_Zip", Zip);
            taxCodeCommand.AddBool("@vb_UseExtDB", UseExtDB);

            Results rzResult=null;
            if(Connection.ExecuteCommandWithRs(taxCodeCommand, out rzResult))
            {
                if(rzResult.HasMoreRecords())
                {
                    eaCodeType TaxCode;
                    TaxCode = new eaCodeType();
                    TaxCode.ID = new WSObjects.WSTypes.Int_ex();
                    TaxCode.ID.Valid = false;
                    TaxCode.Code = new WSObjects.WSTypes.String_ex();
                    TaxCode.Code.Valid = true;
                    TaxCode.Code.Value = rzResult.NZFieldValueString("TaxCode");
                    LinkID =rzResult.NZFieldValueString("LinkID");
                    // The product is computed from the first row before the single-match test; a
                    // second row makes the method throw and the value is never returned.
                    dTaxAmt = rzResult.NZFieldValueDouble("Rate") * Amount;
                    rzResult.MoveNext();
                    if (rzResult.HasMoreRecords())
                    {
                        Connection.CloseResults(rzResult);
                        throw new Exception("There is more then one Tax Code matching the search criteria. The criteria must match only one Tax Code.");
                    }
                    Connection.CloseResults(rzResult);
                    TaxCodeData Output = new TaxCodeData();
                    try
                    {
                        Output = this.getTaxCode(TaxCode);                        
                    }
                    catch (Exception e)
                    {
                        _CopyTaxCodeFromExtDB(LinkID, userid);
                        Output = this.getTaxCode(TaxCode);
                    }
                    // After a zero ID the code is copied but not read again, since getTaxCode's
                    // result plays no part in the returned amount.
                    if (Output.TaxCode.ID.Value == 0)
                    {
                        _CopyTaxCodeFromExtDB(LinkID, userid);
                    }
                }
                else
                {
                    Connection.CloseResults(rzResult);
                }
            }

            return dTaxAmt;
        }

        /// <summary>
        /// Copies one tax code, found by LinkID, from SH_GetTaxCodeInfoFromExtDB into ShTaxCodes
        /// and ShTaxCodeDetails inside the ExtTaxCodeIns transaction. The procedure's first result
        /// set supplies the code header and its second lists the TaxAuthorityIDs to link. Any
        /// failure rolls back both kinds of insert and is rethrown with the method name.
        /// </summary>
        private void _CopyTaxCodeFromExtDB(string sLinkID,string userid)
        {
            try
            {

                long iTaxCodeID = 0;
                Command command = new Command();
                Results rzResult = null;
                command.SetProcedure("SH_GetTaxCodeInfoFromExtDB");
                command.AddString("@vs_LinkID",sLinkID);


                Connection.BeginTrans("ExtTaxCodeIns");

                if (Connection.ExecuteCommandWithRs(command, out rzResult))
                {
                    if (rzResult.HasMoreRecords())
                    {
                        // The new TaxCodeID comes from WS_Utils.GetCounter rather than from the
                        // source row and is narrowed from long to int for the insert.
                        iTaxCodeID = WS_Utils.GetCounter("ShTaxCodes", "TaxCodeID");

                        SQLStatement sqlRecord = new SQLStatement("ShTaxCodes");

                        sqlRecord.addInt("TaxCodeID", (int)iTaxCodeID);
                        // The header is stored active, with userid as both creator and updator;
                        // LinkID is stored with the copy, and each text value is added with its
                        // own length argument.
                        sqlRecord.addString("TaxCode", rzResult.NZFieldValueString("TaxCode"), 15);
                        sqlRecord.addString("Description", rzResult.NZFieldValueString("Description"), 50);
                        sqlRecord.addString("State", rzResult.NZFieldValueString("State"), 32);
                        sqlRecord.addString("County", rzResult.NZFieldValueString("County"), 32);
                        sqlRecord.addString("City", rzResult.NZFieldValueString("City"), 32);
                        sqlRecord.addString("LinkID", rzResult.NZFieldValueString("LinkID"),15);
                        sqlRecord.addBool("Active", true);
                        sqlRecord.addString("UpdatorID", userid, 8);
                        sqlRecord.addString("CreatorID", userid, 8);

                        Connection.ExecuteStatement(sqlRecord);
                    }

                    // The authority list is the procedure's second result set; each of its rows
                    // adds a ShTaxCodeDetails row pointing the new TaxCodeID at that authority.
                    if (rzResult.HasMoreResults())
                    {
                        rzResult.NextResults();
                        while (rzResult.HasMoreRecords())
                        {
                            SQLStatement sqlRecord = new SQLStatement("ShTaxCodeDetails");

                            sqlRecord.addInt("TaxCodeID", (int)iTaxCodeID);
                            sqlRecord.addInt("TaxAuthorityID", rzResult.NZFieldValueInt("TaxAuthorityID"));
                            sqlRecord.addString("CreatorID", userid, 8);
                            sqlRecord.addString("UpdatorID", userid, 8);

                            Connection.ExecuteStatement(sqlRecord);

                            rzResult.MoveNext();
                        }

                    }
                }
                Connection.CloseResults(rzResult);

                // The commit comes only after every detail row is written and the results are
                // closed.
                Connection.CommitTrans("ExtTaxCodeIns");
            }
            catch (Exception e)
            {
                Connection.RollbackTrans("ExtTaxCodeIns");
                throw new Exception("WS_Common._CopyTaxCodeFromExtDB, " + e.Message);
            }

        }

        /// <summary>
        /// Reads the UseExtendeSalesTaxDB setting: exactly "1" means true; any other value, or no
        /// result from GetResults, means false.
        /// </summary>
        private bool _getFlag_UseExtDB()
        {
           
            String sql = "SELECT Value FROM CoRegValues where Name = 'UseExtendeSalesTaxDB'"; 
            Results rzResult;
            bool UseExtDB = false;
            if (Connection.GetResults(sql, out rzResult))
            {
                UseExtDB =  ((rzResult.FieldValueString("Value") == "1") ? true : false);
            }
            Connection.CloseResults(rzResult);            
            return UseExtDB;
        }

        #endregion

        #region ShipMethods
        /// <summary>
        /// Lists ship methods from ShShipMethods changed in the window, with ShipMethodID and
        /// ShipMethod as each detail's number and code.
        /// </summary>
        public ShipMethodListData getShipMethodList(String lastTimeStamp)
        {
            try
            {
                ShipMethodListData Output = new ShipMethodListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT ShipMethodID, ShipMethod, Description, Active FROM ShShipMethods" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        ShipMethodListDetail aDetail = new ShipMethodListDetail();
                        WS_Utils.FilleaCode(ref aDetail.ShipMethod, rZ, "ShipMethodID", "ShipMethod");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getShipMethodList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one ship method by the ID ensureShipCodeID leaves in ShipMethodCode; errors are
        /// not rewrapped.
        /// </summary>
        public ShipMethodData getShipMethod(eaCodeType ShipMethodCode)
        {
            WS_Utils.ensureShipCodeID(ref ShipMethodCode);
            String sql = "SELECT ShipMethodID, ShipMethod, Description, Active FROM ShShipMethods " +
                "WHERE ShipMethodID= " + ShipMethodCode.ID.Value;

            ShipMethodData Output = new ShipMethodData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.ShipMethod, rZ, "ShipMethodID", "ShipMethod");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region Technicians
        /// <summary>
        /// Lists technicians, which are shAgents rows joined to SCTechnicians. A technician falls
        /// in the window when either table's LastUpdate does, and is reported active only when both
        /// Active flags are set, since the two bit values are combined with &amp;: 1 &amp; 0 gives
        /// 0.
        /// </summary>
        public TechnicianListData getTechnicianList(String lastTimeStamp)
        {
            try
            {
                TechnicianListData Output = new TechnicianListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT s.AgentID AS TechnicianID, s.AgentNumber AS Technician, s.FirstName, s.LastName, (s.Active & t.Active) AS Active " +
                                         "FROM shAgents s INNER JOIN SCTechnicians t ON t.TechnicianId = s.AgentID " +
                                         "WHERE ((t.LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "') " +
                                         " OR (s.LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "')) ", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        TechnicianListDetail aDetail = new TechnicianListDetail();
                        // TechnicianID and Technician are aliases for AgentID and AgentNumber, so
                        // the code returned is the agent number.
                        WS_Utils.FilleaCode(ref aDetail.Technician, rZ, "TechnicianID", "Technician");
                        aDetail.FirstName = rZ.NZFieldValueString("FirstName");
                        aDetail.LastName = rZ.NZFieldValueString("LastName"); 
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getTermList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one technician with its warehouse, bin, territory and delivery method. All four
        /// are inner joins, so a technician missing any of them, or pointing at a row that does not
        /// exist, yields no row and an unfilled TechnicianData.
        /// </summary>
        public TechnicianData getTechnician(eaCodeType Technician)
        {
            WS_Utils.ensureTechnicianID(ref Technician);
            String sql = "SELECT s.AgentID AS TechnicianID, s.AgentNumber AS TechnicianNumber, t.WarehouseID, w.Warehouse, t.BinID, b.Bin, t.TerritoryID, r.Territory, t.DeliveryMethodID, d.DeliveryMethod, t.Active, s.FirstName, s.LastName " +
                         "FROM shAgents s INNER JOIN SCTechnicians t ON t.TechnicianId = s.AgentID JOIN ICWarehouses w ON w.WarehouseID = t.WarehouseID JOIN ICBins b ON b.BinID = t.BinID JOIN SCTerritories r ON r.TerritoryID = t.TerritoryID JOIN ICDeliveryMethods d ON d.DeliveryMethodID = t.DeliveryMethodID " +
                         "WHERE t.TechnicianID = " + Technician.ID.Value;

            TechnicianData Output = new TechnicianData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Technician, rZ, "TechnicianID", "TechnicianNumber");
                WS_Utils.FilleaCode(ref Output.Warehouse, rZ, "WarehouseID", "Warehouse");
                WS_Utils.FilleaCode(ref Output.Bin, rZ, "BinID", "Bin");
                WS_Utils.FilleaCode(ref Output.Territory, rZ, "TerritoryID", "Territory");
                WS_Utils.FilleaCode(ref Output.DeliveryMethod, rZ, "DeliveryMethodID", "DeliveryMethod");
                Output.Active = rZ.NZFieldValueBool("Active");
                Output.FirstName = rZ.NZFieldValueString("FirstName");
                Output.LastName = rZ.NZFieldValueString("LastName"); 
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region Terms
        /// <summary>
        /// Lists payment terms from ShTerms changed in the window, with TermID and Term as each
        /// detail's number and code.
        /// </summary>
        public TermListData getTermList(String lastTimeStamp)
        {
            try
            {
                TermListData Output = new TermListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT TermID, Term, Description, Active FROM ShTerms" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        TermListDetail aDetail = new TermListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Term, rZ, "TermID", "Term");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getTermList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one term with its discount period, discount rate and due period by the ID
        /// ensureTermID resolves.
        /// </summary>
        public TermData getTerm(eaCodeType TermCode)
        {
            WS_Utils.ensureTermID(ref TermCode);
            String sql = "SELECT TermID, Term, Description, Active, DiscountPeriod, DiscountRate, DuePeriod FROM ShTerms " +
                "WHERE TermID = " + TermCode.ID.Value;

            TermData Output = new TermData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Term, rZ, "TermID", "Term");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
                // NZFieldValue returns an object, and (short) on it is an unboxing cast, which
                // succeeds only if the value is boxed as a short; DiscountRate is read as a double
                // instead.
                Output.optDiscountPeriod = (short)rZ.NZFieldValue("DiscountPeriod");
                Output.optDiscountRate = rZ.NZFieldValueDouble("DiscountRate");
                Output.optDuePeriod = (short)rZ.NZFieldValue("DuePeriod");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region OnHoldCodes
        /// <summary>
        /// Lists on-hold codes from ShOnHoldCodes changed in the window, with OnHoldCodeID and
        /// OnHoldCode as each detail's number and code.
        /// </summary>
        public OnHoldCodeListData getOnHoldCodeList(String lastTimeStamp)
        {
            try
            {
                OnHoldCodeListData Output = new OnHoldCodeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT OnHoldCodeID, OnHoldCode, Description, Active FROM ShOnHoldCodes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        OnHoldCodeListDetail aDetail = new OnHoldCodeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.OnHoldCode, rZ, "OnHoldCodeID", "OnHoldCode");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getOnHoldCodeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one on-hold code by the ID ensureOnHoldCodeID resolves; errors are not rewrapped.
        /// </summary>
        public OnHoldCodeData getOnHoldCode(eaCodeType OnHoldCode)
        {
            WS_Utils.ensureOnHoldCodeID(ref OnHoldCode);
            string sql = "SELECT OnHoldCodeID, OnHoldCode, Description, Active FROM ShOnHoldCodes " +
                "WHERE OnHoldCodeID = " + OnHoldCode.ID.Value;

            OnHoldCodeData Output = new OnHoldCodeData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.OnHoldCode, rZ, "OnHoldCodeID", "OnHoldCode");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region ServiceCodes
        /// <summary>
        /// Lists service codes from ICServiceCodes changed in the window, with ServiceCodeID and
        /// ServiceCode as each detail's number and code.
        /// </summary>
        public ServiceCodeListData getServiceCodeList(String lastTimeStamp)
        {
            try
            {
                ServiceCodeListData Output = new ServiceCodeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT ServiceCodeID, ServiceCode, Description, Active FROM ICServiceCodes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        ServiceCodeListDetail aDetail = new ServiceCodeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.ServiceCode, rZ, "ServiceCodeID", "ServiceCode");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getServiceCodeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one service code; besides the common fields it returns the Category text and
        /// SalesDeptID, the latter as optDepartment.
        /// </summary>
        public ServiceCodeData getServiceCode(eaCodeType ServiceCode)
        {
            WS_Utils.ensureServiceCodeID(ref ServiceCode);
            string sql = "SELECT ServiceCodeID, ServiceCode, Description, Category, SalesDeptID, Active FROM ICServiceCodes " +
                "WHERE ServiceCodeID = " + ServiceCode.ID.Value;

            ServiceCodeData Output = new ServiceCodeData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.ServiceCode, rZ, "ServiceCodeID", "ServiceCode");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.ServiceCategory = rZ.NZFieldValueString("Category");
                Output.optDepartment = rZ.NZFieldValueInt("SalesDeptID");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region CallTypes
        /// <summary>
        /// Lists call types from SCCallTypes changed in the window, with CallTypeID and CallType as
        /// each detail's number and code.
        /// </summary>
        public CallTypeListData getCallTypeList(String lastTimeStamp)
        {
            try
            {
                CallTypeListData Output = new CallTypeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT CallTypeID, CallType, Description, Active FROM SCCallTypes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        CallTypeListDetail aDetail = new CallTypeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.CallType, rZ, "CallTypeID", "CallType");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getCallType, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one call type; besides the common fields it returns the priority ID, escalate
        /// flag, estimated duration and category, with PriorityID as a plain int rather than an
        /// eaCodeType.
        /// </summary>
        public CallTypeData getCallType(eaCodeType CallType)
        {
            WS_Utils.ensureCallTypeID(ref CallType);
            string sql = "SELECT CallTypeID, CallType, Description, Category, PriorityID, Escalate, EstDuration, Active FROM SCCallTypes " +
                "WHERE CallTypeID = " + CallType.ID.Value;

            CallTypeData Output = new CallTypeData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.CallType, rZ, "CallTypeID", "CallType");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Escalate = rZ.NZFieldValueBool("Escalate");
                Output.EstDuration = rZ.NZFieldValueInt("EstDuration");
                Output.PriorityID = rZ.NZFieldValueInt("PriorityID");
                Output.Category = rZ.NZFieldValueString("Category");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region EquipmentCodes
        /// <summary>
        /// Lists equipment codes from ICEquipmentCodes changed in the window, with EquipmentCodeID
        /// and EquipmentCode as each detail's number and code.
        /// </summary>
        public EquipmentCodeListData getEquipmentCodeList(String lastTimeStamp)
        {
            try
            {
                EquipmentCodeListData Output = new EquipmentCodeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT EquipmentCodeID, EquipmentCode, Description, Active FROM ICEquipmentCodes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        EquipmentCodeListDetail aDetail = new EquipmentCodeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.EquipmentCode, rZ, "EquipmentCodeID", "EquipmentCode");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getEquipmentCodeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one equipment code; unlike most single-record getters, resolution and read sit
        /// inside a try, so errors come back rewrapped with a WS_Common prefix.
        /// </summary>
        public EquipmentCodeData getEquipmentCode(eaCodeType EquipmentCode)
        {
            try
            {
                WS_Utils.ensureEquipmentCodeID(ref EquipmentCode);
                string sql = "SELECT EquipmentCodeID, EquipmentCode, Description, Active FROM ICEquipmentCodes " +
                    "WHERE EquipmentCodeID = " + EquipmentCode.ID.Value;

                EquipmentCodeData Output = new EquipmentCodeData();
                Results rZ;
                if (Connection.GetResults(sql, out rZ))
                {
                    WS_Utils.FilleaCode(ref Output.EquipmentCode, rZ, "EquipmentCodeID", "EquipmentCode");
                    Output.Description = rZ.NZFieldValueString("Description");
                    Output.Active = rZ.NZFieldValueBool("Active");
                }
                Connection.CloseResults(rZ);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getEquipmentCodeList, " + e.Message);
            }
        }
        #endregion

        #region SalesCodes
        /// <summary>
        /// Lists sales codes from ICSalesCodes changed in the window, with SalesCodeID and
        /// SalesCode as each detail's number and code.
        /// </summary>
        public SalesCodeListData getSalesCodeList(String lastTimeStamp)
        {

            try
            {
                SalesCodeListData Output = new SalesCodeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT SalesCodeID, SalesCode, Description, Active FROM ICSalesCodes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        SalesCodeListDetail aDetail = new SalesCodeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.SalesCode, rZ, "SalesCodeID", "SalesCode");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getSalesCodeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one sales code by the ID ensureSalesCodeID resolves; errors are not rewrapped.
        /// </summary>
        public SalesCodeData getSalesCode(eaCodeType SalesCode)
        {
            WS_Utils.ensureSalesCodeID(ref SalesCode);
            string sql = "SELECT SalesCodeID, SalesCode, Description, Active FROM ICSalesCodes " +
                "WHERE SalesCodeID = " + SalesCode.ID.Value;

            SalesCodeData Output = new SalesCodeData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.SalesCode, rZ, "SalesCodeID", "SalesCode");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region SalesOrderTypes
        /// <summary>
        /// Lists sales order types from SOOrderTypes changed in the window, with OrderTypeID and
        /// OrderType as each detail's number and code.
        /// </summary>
        public SalesOrderTypeListData getSalesOrderTypeList(String lastTimeStamp)
        {
            try
            {
                SalesOrderTypeListData Output = new SalesOrderTypeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT OrderTypeID, OrderType, Description, Active FROM SOOrderTypes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        SalesOrderTypeListDetail aDetail = new SalesOrderTypeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.OrderType, rZ, "OrderTypeID", "OrderType");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getSalesOrderTypeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one sales order type by the ID ensureSalesOrderTypeID resolves; errors are not
        /// rewrapped.
        /// </summary>
        public SalesOrderTypeData getSalesOrderType(eaCodeType OrderType)
        {
            WS_Utils.ensureSalesOrderTypeID(ref OrderType);
            string sql = "SELECT OrderTypeID, OrderType, Description, Active FROM SOOrderTypes " +
                "WHERE OrderTypeID = " + OrderType.ID.Value;

            SalesOrderTypeData Output = new SalesOrderTypeData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.OrderType, rZ, "OrderTypeID", "OrderType");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region SalesOrderStatuses
        /// <summary>
        /// Lists sales order statuses changed in the window. No Description column is selected
        /// here, so each detail carries only the status code and active flag.
        /// </summary>
        public SalesOrderStatusListData getSalesOrderStatusList(String lastTimeStamp)
        {
            try
            {
                SalesOrderStatusListData Output = new SalesOrderStatusListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT StatusID, Status, Active FROM SOStatuses" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        SalesOrderStatusListDetail aDetail = new SalesOrderStatusListDetail();
                        WS_Utils.FilleaCode(ref aDetail.OrderStatus, rZ, "StatusID", "Status");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getSalesOrderStatusList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one sales order status; unlike the list, this query selects and returns
        /// Description.
        /// </summary>
        public SalesOrderStatusData getSalesOrderStatus(eaCodeType OrderStatus)
        {
            WS_Utils.ensureSalesOrderStatusID(ref OrderStatus);
            string sql = "SELECT StatusID, Status, Description, Active FROM SOStatuses " +
                "WHERE StatusID = " + OrderStatus.ID.Value;

            SalesOrderStatusData Output = new SalesOrderStatusData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.OrderStatus, rZ, "StatusID", "Status");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion
        
        #region InventoryCodes
        /// <summary>
        /// Lists inventory codes from ICInventoryCodes changed in the window, with InventoryCodeID
        /// and InventoryCode as each detail's number and code.
        /// </summary>
        public InventoryCodeListData getInventoryCodeList(String lastTimeStamp)
        {
            try
            {
                InventoryCodeListData Output = new InventoryCodeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT InventoryCodeID, InventoryCode, Description, Active FROM ICInventoryCodes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        InventoryCodeListDetail aDetail = new InventoryCodeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.InventoryCode, rZ, "InventoryCodeID", "InventoryCode");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getInventoryCodeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one inventory code by the ID ensureInventoryID resolves; errors are not rewrapped.
        /// </summary>
        public InventoryCodeData getInventoryCode(eaCodeType InventoryCode)
        {
            WS_Utils.ensureInventoryID(ref InventoryCode);
            string sql = "SELECT InventoryCodeID, InventoryCode, Description, Active FROM ICInventoryCodes " +
                "WHERE InventoryCodeID = " + InventoryCode.ID.Value;

            InventoryCodeData Output = new InventoryCodeData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.InventoryCode, rZ, "InventoryCodeID", "InventoryCode");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region Categories
        /// <summary>
        /// Lists categories from ICCategories changed in the window, with CategoryID and Category
        /// as each detail's number and code.
        /// </summary>
        public CategoryListData getCategoryList(String lastTimeStamp)
        {
            try
            {
                CategoryListData Output = new CategoryListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT CategoryID, Category, Description, Active FROM ICCategories" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        CategoryListDetail aDetail = new CategoryListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Category, rZ, "CategoryID", "Category");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getCategoryList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one category by the ID ensureCategoryID resolves; errors are not rewrapped.
        /// </summary>
        public CategoryData getCategory(eaCodeType CategoryCode)
        {
            WS_Utils.ensureCategoryID(ref CategoryCode);
            string sql = "SELECT CategoryID, Category, Description, Active FROM ICCategories " +
                "WHERE CategoryID = " + CategoryCode.ID.Value;

            CategoryData Output = new CategoryData();
            Results rZ;
            if (Connection.GetResults(sql, out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Category, rZ, "CategoryID", "Category");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region Models
        /// <summary>
        /// Lists models from ICModels changed in the window, with ModelID and Model as each
        /// detail's number and code.
        /// </summary>
        public ModelListData getModelList(String lastTimeStamp)
        {
            try
            {
                ModelListData Output = new ModelListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT ModelID, Model, Description, Active FROM ICModels" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        ModelListDetail aDetail = new ModelListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Model, rZ, "ModelID", "Model");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getModelList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one model with its category, make, dates, meter settings and host or accessory
        /// flags, optionally checked against a make.
        /// </summary>
        public ModelData getModel(eaCodeType Model, eaCodeType Make)
        {
            WS_Utils.ensureModelID(ref Model);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT m.ModelID, m.Model, m.Description, m.Active, m.IsHost, m.IsAccessory, m.IsMetered, m.ModelCategoryID, mc.ModelCategory, m.MakeID, mk.Make, m.IntroductionDate,");
            sbSql.Append(" m.MeterInstructions, m.MfgDiscontinuedDate, m.RequireMeteronServiceCalls, m.ServiceDiscontinuedDate FROM ICModels m");
            // The LEFT JOINs keep a model with no category or make, leaving those joined columns
            // NULL.
            sbSql.Append(" LEFT JOIN ICModelCategories mc ON m.ModelCategoryID = mc.ModelCategoryID");
            sbSql.Append(" LEFT JOIN ICMakes mk ON m.MakeID = mk.MakeID");
            sbSql.Append(" WHERE ModelID = " + Model.ID.Value);
            // The make narrows the lookup only when both the eaCodeType and its Code are valid, so
            // a make given by ID alone is ignored. When applied, a model of another make yields no
            // row.
            if (Make.Valid && Make.Code.Valid)
            {
                WS_Utils.ensureMakeID(ref Make);
                sbSql.Append(" AND mk.MakeID = " + Make.ID.Value);
            }


            ModelData detail = new ModelData();
            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref detail.Model, rZ, "ModelID", "Model");
                detail.Accessory = rZ.NZFieldValueBool("IsAccessory");
                detail.Active = rZ.NZFieldValueBool("Active");
                WS_Utils.FilleaCode(ref detail.Category, rZ, "ModelCategoryID", "ModelCategory");
                detail.Description = rZ.NZFieldValueString("Description");
                detail.Host = rZ.NZFieldValueBool("IsHost");
                detail.IntroductionDate = rZ.NZFieldValueDateTime("IntroductionDate");
                WS_Utils.FilleaCode(ref detail.Make, rZ, "MakeID", "Make");
                detail.Metered = rZ.NZFieldValueBool("IsMetered");
                detail.MeterInstructions = rZ.NZFieldValueString("MeterInstructions");
                detail.MfgDiscontinuedDate = rZ.NZFieldValueDateTime("MfgDiscontinuedDate");
                detail.RequireMeteronServiceCalls = rZ.NZFieldValueBool("RequireMeteronServiceCalls");
                detail.ServiceDiscontinuedDate = rZ.NZFieldValueDateTime("ServiceDiscontinuedDate");

            }
            Connection.CloseResults(rZ);
            return detail;
        }
        #endregion

        #region ModelCategoryLists
        /// <summary>
        /// Lists model categories from ICModelCategories changed in the window, with
        /// ModelCategoryID and ModelCategory as each detail's number and code.
        /// </summary>
        public ModelCategoryListData getModelCategoryList(String lastTimeStamp)
        {
            try
            {
                ModelCategoryListData Output = new ModelCategoryListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT ModelCategoryID, ModelCategory, Description, Active FROM ICModelCategories" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        ModelCategoryListDetail aDetail = new ModelCategoryListDetail();
                        WS_Utils.FilleaCode(ref aDetail.ModelCategory, rZ, "ModelCategoryID", "ModelCategory");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getModelCategoryList, " + e.Message);
            }
        }
        #endregion

        #region MakeLists
        /// <summary>
        /// Lists makes from ICMakes changed in the window, with MakeID and Make as each detail's
        /// number and code.
        /// </summary>
        public MakeListData getMakeList(String lastTimeStamp)
        {
            try
            {
                MakeListData Output = new MakeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT MakeID, Make, Description, Active FROM ICMakes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        MakeListDetail aDetail = new MakeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Make, rZ, "MakeID", "Make");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getMakeList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one make by the ID ensureMakeID resolves; errors are not rewrapped.
        /// </summary>
        public MakeData getMake(eaCodeType MakeCode)
        {
            WS_Utils.ensureMakeID(ref MakeCode);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT m.MakeID, m.Make, m.Description, m.Active FROM ICMakes m");
            sbSql.Append(" WHERE m.MakeID = " + MakeCode.ID.Value);

            MakeData detail = new MakeData();
            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref detail.Make, rZ, "MakeID", "Make");
                detail.Description = rZ.NZFieldValueString("Description");
                detail.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return detail;
        }
        #endregion

        #region Bins
        /// <summary>
        /// Lists bins from ICBins changed in the window across every warehouse; the query has no
        /// warehouse filter, and getBinListForWarehouse adds one.
        /// </summary>
        public BinListData getBinList(String lastTimeStamp)
        {
            try
            {
                BinListData Output = new BinListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;

                //
                // Can't be return by warehouse.  Must go through each warehouse.
                //
                if (Connection.GetResults("SELECT BinID, Bin, Description, Active FROM ICBins" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        BinListDetail aDetail = new BinListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Bin, rZ, "BinID", "Bin");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getBinList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one bin with its warehouse. The inner join means a bin whose warehouse row is
        /// missing yields no row and an unfilled BinData.
        /// </summary>
        public BinData getBin(eaCodeType BinCode)
        {
            BinData Output = new BinData();
            WS_Utils.ensureBinID(ref BinCode);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT b.BinID, b.Bin, b.Description, b.Active, w.warehouse, w.warehouseID FROM ICBins b INNER JOIN ICWarehouses w on w.warehouseid = b.warehouseid");
            sbSql.Append(" WHERE b.BinID = " + BinCode.ID.Value);

            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Bin, rZ, "BinID", "Bin");
                WS_Utils.FilleaCode(ref Output.Warehouse, rZ, "WarehouseID", "Warehouse");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }

        /// <summary>
        /// Lists one warehouse's bins changed in the window. A warehouse given by code is resolved
        /// first; one given by ID alone is used as is. Description is not selected, so each detail
        /// carries only code and active flag.
        /// </summary>
        public BinListData getBinListForWarehouse(String lastTimeStamp, eaCodeType WarehouseCode)
        {
            if (WarehouseCode.Code.Valid)
            {
                WS_Utils.ensureWarehouseID(ref WarehouseCode);
            }
            try
            {
                BinListData Output = new BinListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;

                if (Connection.GetResults("SELECT BinID, Bin, Active FROM ICBins" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) +
                    "' AND '" + Basic.GetSQLDateString(endTime) + "' AND WarehouseID = "
                    + WarehouseCode.ID.Value, out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        BinListDetail aDetail = new BinListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Bin, rZ, "BinID", "Bin");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getBinListForWarehouse, " + e.Message);
            }

        }
        #endregion

        #region BillCodes
        /// <summary>
        /// Lists bill codes from SCBillCodes changed in the window, with BillCodeID and BillCode as
        /// each detail's number and code.
        /// </summary>
        public BillCodeListData getBillCodeList(String lastTimeStamp)
        {
            try
            {
                BillCodeListData Output = new BillCodeListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT BillCodeID, BillCode, Description, Active FROM SCBillCodes" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        BillCodeListDetail aDetail = new BillCodeListDetail();
                        WS_Utils.FilleaCode(ref aDetail.BillCode, rZ, "BillCodeID", "BillCode");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getBillCodeList, " + e.Message);
            }
        }

        //we've allowed this function to use the code if the account is endable for code/number shopping
        public BillCodeData getBillCode(eaCodeType BillCode)
        {
            BillCodeData Output = new BillCodeData();
            // Resolution runs only when no valid ID was passed, so a caller with an ID skips the
            // code lookup entirely.
            if (!BillCode.ID.Valid)
            {
                WS_Utils.ensureBillCodeID(ref BillCode);
            }
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT BillCodeID, BillCode, Description, LaborRate, OvertimeRate, MinHours, TravelBase, TravelRate, MileageRate, Active FROM SCBillCodes");
            sbSql.Append(" WHERE BillCodeID = " + BillCode.ID.Value);

            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref Output.BillCode, rZ, "BillCodeID", "BillCode");
                Output.Description = rZ.NZFieldValueString("Description");
                // Labor, overtime, travel and mileage rates and minimum hours are all read as
                // doubles.
                Output.LaborRate = rZ.NZFieldValueDouble("LaborRate");
                Output.OvertimeRate = rZ.NZFieldValueDouble("OvertimeRate");
                Output.MinHours = rZ.NZFieldValueDouble("MinHours");
                Output.TravelBase = rZ.NZFieldValueDouble("TravelBase");
                Output.TravelRate = rZ.NZFieldValueDouble("TravelRate");
                Output.MileageRate = rZ.NZFieldValueDouble("MileageRate");
                Output.Active = rZ.NZFieldValueBool("Active");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region Warehouses
        /// <summary>
        /// Lists warehouses from ICWarehouses changed in the window, with WarehouseID and Warehouse
        /// as each detail's number and code.
        /// </summary>
        public WarehouseListData getWarehouseList(String lastTimeStamp)
        {
            try
            {
                WarehouseListData Output = new WarehouseListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT WarehouseID, Warehouse, Description, Active FROM ICWarehouses" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        WarehouseListDetail aDetail = new WarehouseListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Warehouse, rZ, "WarehouseID", "Warehouse");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        
                        Output.addDetail(aDetail);
                        
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getWarehouseList, " + e.Message);
            }
        }

        public WarehouseData getWarehouse(eaCodeType WarehouseCode)
        {
            WarehouseData Output = new WarehouseData();
            // Only a valid Code triggers resolution; otherwise WarehouseCode.ID.Value is used as
            // passed.
            if (WarehouseCode.Code.Valid)
            {
                WS_Utils.ensureWarehouseID(ref WarehouseCode);
            }
            StringBuilder sbSql = new StringBuilder();
            // NameExternal falls back to the warehouse code when it is NULL or only spaces, e.g. a
            // warehouse MAIN with NameExternal '  ' returns MAIN. The type join is LEFT, so a
            // warehouse without a type is still returned.
            sbSql.Append("SELECT w.WarehouseID, w.Warehouse, w.Description, w.Active, w.Address, w.City, w.State, w.Zip, w.Country, " +
                                   "CASE WHEN w.NameExternal IS NULL OR LTRIM(RTRIM(w.NameExternal)) = '' THEN w.Warehouse ELSE w.NameExternal END AS NameExternal, w.WarehouseTypeID, t.WarehouseType " +
                         "FROM ICWarehouses w LEFT JOIN ICWarehouseTypes t ON w.WarehouseTypeID = t.WarehouseTypeID");
            sbSql.Append(" WHERE w.WarehouseID = " + WarehouseCode.ID.Value);

            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Warehouse, rZ, "WarehouseID", "Warehouse");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
                Output.Address = rZ.NZFieldValueString("Address");
                Output.City = rZ.NZFieldValueString("City");
                Output.State = rZ.NZFieldValueString("State");
                Output.Zip = rZ.NZFieldValueString("Zip");
                Output.Country = rZ.NZFieldValueString("Country");
                Output.NameExternal = rZ.NZFieldValueString("NameExternal");
                WS_Utils.FilleaCode(ref Output.WarehouseType, rZ, "WarehouseTypeID", "WarehouseType");
                
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region PriorityLists
        /// <summary>
        /// Lists priorities from SCPriorities changed in the window, with PriorityID and Priority
        /// as each detail's number and code.
        /// </summary>
        public PriorityListData getPriorityList(String lastTimeStamp)
        {
            try
            {
                PriorityListData Output = new PriorityListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT PriorityID, Priority, Description, Active FROM SCPriorities" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        PriorityListDetail aDetail = new PriorityListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Priority, rZ, "PriorityID", "Priority");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getPriorityList, " + e.Message);
            }
        }

        public PriorityData getPriority(eaCodeType PriorityCode)
        {
            PriorityData Output = new PriorityData();
            // Resolution runs only for a code without a valid ID; a valid ID is used directly even
            // when a code was also given.
            if (PriorityCode.Code.Valid && !PriorityCode.ID.Valid)
            {
                WS_Utils.ensurePriorityCodeID(ref PriorityCode);
            }
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT p.PriorityID, p.Priority, p.Description, p.Rank, p.Active, p.Locks, p.Color FROM SCPriorities p");
            sbSql.Append(" WHERE p.PriorityID = " + PriorityCode.ID.Value);

            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Priority, rZ, "PriorityID", "Priority");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
                // Color is read as a double and converted to decimal; Rank goes through
                // FieldValueForceInt rather than NZFieldValueInt.
                Output.Color = (decimal)rZ.NZFieldValueDouble("Color");
                Output.Locks = rZ.NZFieldValueInt("Locks");
                Output.Rank = rZ.FieldValueForceInt("Rank");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region Equipment Tracking Config Lists
        //we want to just load the config list for equipment tracking so long as the ShTrackingGrop is equipment
        public EquipmentTrackingListData getEquipmentTrackingConfigList(String lastTimeStamp)
        {
            try
            {
                EquipmentTrackingListData Output = new EquipmentTrackingListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                // This query has no time filter, so every config of tracking group 1 is returned
                // on each call whatever lastTimeStamp says; the returned stamp is still the
                // current time.
                if (Connection.GetResults("SELECT c.ShTrackingConfigID, c.TrackingConfigName, c.Description, c.IsActive, g.ShTrackingGroupID, g.GroupName FROM ShTrackingConfigs c "+
                                          "JOIN ShTrackingGroups g ON g.ShTrackingGroupID = c.ShTrackingGroupID "+
                                          "WHERE g.ShTrackingGroupID = 1", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        EquipmentTrackingListDetail aDetail = new EquipmentTrackingListDetail();
                        // Tracking configs keep their active flag in IsActive rather than Active.
                        WS_Utils.FilleaCode(ref aDetail.TrackingConfigName, rZ, "ShTrackingConfigID", "TrackingConfigName");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("IsActive");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getEquipmentConfigTrackingList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one tracking config and its group name by ID only: a code without a valid ID
        /// throws instead of being resolved.
        /// </summary>
        public EquipmentTrackingConfigData getEquipmentTrackingConfig(eaCodeType EquipmentConfig)
        {
            EquipmentTrackingConfigData Output = new EquipmentTrackingConfigData();
            if (EquipmentConfig.Code.Valid && !EquipmentConfig.ID.Valid)
            {
                throw new Exception("getEquipmentTrackingConfig: The EquipmentConfig.ID.Value needs to be valid for this call");
            }
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT c.ShTrackingConfigID, c.TrackingConfigName, c.Description, c.IsActive, g.ShTrackingGroupID, g.GroupName FROM ShTrackingConfigs c JOIN ShTrackingGroups g ON g.ShTrackingGroupID = c.ShTrackingGroupID ");
            sbSql.Append("WHERE c.ShTrackingConfigID = " + EquipmentConfig.ID.Value);
            
            
            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref Output.TrackingConfigName, rZ, "ShTrackingConfigID", "TrackingConfigName");
                WS_Utils.FilleaCode(ref Output.TrackingGroupName, rZ, "ShTrackingGroupID", "GroupName");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("IsActive");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion
        #region TerritoryLists
        /// <summary>
        /// Lists territories from SCTerritories changed in the window, with TerritoryID and
        /// Territory as each detail's number and code.
        /// </summary>
        public TerritoryListData getTerritoryList(String lastTimeStamp)
        {
            try
            {
                TerritoryListData Output = new TerritoryListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT TerritoryID, Territory, Description, Active FROM SCTerritories" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        TerritoryListDetail aDetail = new TerritoryListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Territory, rZ, "TerritoryID", "Territory");
                        aDetail.Description = rZ.NZFieldValueString("Description");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getTerritoryList, " + e.Message);
            }
        }

        public TerritoryData getTerritory(eaCodeType TerritoryCode)
        {
            TerritoryData Output = new TerritoryData();
            // Same rule as getPriority: a code is resolved only when no valid ID was given, and
            // Locks is returned as an int.
            if (TerritoryCode.Code.Valid && !TerritoryCode.ID.Valid)
            {
                WS_Utils.ensureTerritoryCodeID(ref TerritoryCode);
            }
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT t.TerritoryID, t.Territory, t.Description, t.Active, t.Locks FROM SCTerritories t");
            sbSql.Append(" WHERE t.TerritoryID = " + TerritoryCode.ID.Value);

            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Territory, rZ, "TerritoryID", "Territory");
                Output.Description = rZ.NZFieldValueString("Description");
                Output.Active = rZ.NZFieldValueBool("Active");
                Output.Locks = rZ.NZFieldValueInt("Locks");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        #region GLBranches
        /// <summary>
        /// Lists GL branches changed in the window; branches use BranchNumber as the code and
        /// return BranchName rather than a description.
        /// </summary>
        public GLBranchListData getGLBranchList(String lastTimeStamp)
        {
            try
            {
                GLBranchListData Output = new GLBranchListData();
                DateTime endTime = DateTime.Now;
                DateTime startTime = WS_Utils.TimeFromStamp(lastTimeStamp);
                Results rZ;
                if (Connection.GetResults("SELECT BranchID, BranchNumber, BranchName, Active FROM GLBranches" +
                    " WHERE LastUpdate BETWEEN '" + Basic.GetSQLDateString(startTime) + "' AND '" + Basic.GetSQLDateString(endTime) + "'", out rZ))
                {
                    while (rZ.HasMoreRecords())
                    {
                        GLBranchListDetail aDetail = new GLBranchListDetail();
                        WS_Utils.FilleaCode(ref aDetail.Branch, rZ, "BranchID", "BranchNumber");
                        aDetail.BranchName = rZ.NZFieldValueString("BranchName");
                        aDetail.Active = rZ.NZFieldValueBool("Active");
                        Output.addDetail(aDetail);
                        rZ.MoveNext();
                    }
                }
                Connection.CloseResults(rZ);
                Output.TimeStamp = WS_Utils.StampFromTime(endTime);
                return Output;
            }
            catch (Exception e)
            {
                throw new Exception("WS_Common.getGLBranchList, " + e.Message);
            }
        }

        /// <summary>
        /// Reads one branch with its customer and default warehouse. A valid code is resolved
        /// through ensureGLBranch; the LEFT JOINs keep branches with no customer or default
        /// warehouse. The Customer eaCodeType takes CustomerName as its code, not a customer
        /// number.
        /// </summary>
        public GLBranchData getGLBranch(eaCodeType BranchCode)
        {
            GLBranchData Output = new GLBranchData();
            if (BranchCode.Code.Valid)
            {
                WS_Utils.ensureGLBranch(ref BranchCode);
            }
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT b.BranchID, b.BranchNumber, BranchName, b.Active, b.CustomerID, c.CustomerName, b.DefaultWarehouseID, w.Warehouse FROM GLBranches b LEFT JOIN ICWarehouses w ON w.WarehouseID = b.DefaultWarehouseID LEFT JOIN ARCustomers c ON c.CustomerID = b.CustomerID");
            sbSql.Append(" WHERE b.BranchID = " + BranchCode.ID.Value);

            Results rZ;
            if (Connection.GetResults(sbSql.ToString(), out rZ))
            {
                WS_Utils.FilleaCode(ref Output.Branch, rZ, "BranchID", "BranchNumber");
                Output.BranchName = rZ.NZFieldValueString("BranchName");
                Output.Active = rZ.NZFieldValueBool("Active");
                WS_Utils.FilleaCode(ref Output.Customer, rZ, "CustomerID", "CustomerName");
                WS_Utils.FilleaCode(ref Output.DefaultWarehouse, rZ, "DefaultWarehouseID", "Warehouse");
            }
            Connection.CloseResults(rZ);
            return Output;
        }
        #endregion

        /// <summary>
        /// Looks up a ShAttributes row by exact name and returns its ID and name as an eaCodeType
        /// with both halves marked valid. More than one match throws after closing the results;
        /// when ExecuteSQLStringWithRs reports no results, the default eaCodeType created first is
        /// returned.
        /// </summary>
        public eaCodeType getSHAttribute(String attributeName)
        {
            eaCodeType ea;
            ea = new eaCodeType();

            SQLString expBuilder = new SQLString();
            expBuilder.Append("Select ShAttributeID, AttributeName from ShAttributes where AttributeName = [@AttributeName]");
            expBuilder.addString("@AttributeName", attributeName);

            Results rZ;

            if (Connection.ExecuteSQLStringWithRs(expBuilder, out rZ))
            {
                if (rZ.RecordCount() > 1)
                {
                    Connection.CloseResults(rZ);
                    throw new Exception("getSHAttribute has returned more than 1 result.");

                }
                // MoveFirst positions on the single row before reading; here FieldValueInt and
                // FieldValueString are used instead of the NZ variants.
                rZ.MoveFirst();
                ea = new eaCodeType()
                {
                    ID = new WSTypes.Int_ex() { Valid = true, Value = rZ.FieldValueInt("ShAttributeID") },
                    Code = new WSTypes.String_ex() { Valid = true, Value = rZ.FieldValueString("AttributeName")}
                };
            }
            Connection.CloseResults(rZ);

            return ea;
        }
    }
}
