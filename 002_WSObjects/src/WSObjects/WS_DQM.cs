using System;
using System.Data;
using DG.DB;
using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// The DQM quoting service: accounts (customers), opportunities and quotes (SOQuotes), configurations saved onto
    /// quote lines (DQMConfigurations), supply prices, lease rate cards (DQMRateCards) and credit applications (DQMCreditApps).
    /// Each call opens the connection with the caller's AuthInfo and closes it when done.
    /// </summary>
    public class WS_DQM
    {
        private const string QuoteSelect =
            @"SELECT q.QuoteID, q.QuoteNumber, q.Description, q.PONumber, q.CustomerID, c.CustomerNumber, c.CustomerName,
            q.ShipToATTN, q.EMail, q.Active, q.LastUpdate,
            ISNULL((SELECT SUM(d.Price * d.Quantity) FROM SOQuoteDetails d WHERE d.QuoteID = q.QuoteID), 0) [Total]
            FROM SOQuotes q INNER JOIN ARCustomers c ON c.CustomerID = q.CustomerID ";

        private const string ConfigSelect =
            @"SELECT cf.ConfigID, cf.QuoteID, q.QuoteNumber, cf.HostDetailID, cf.HostItemID, it.Item [HostItem],
            it.Description [HostDescription], cf.Quantity, cf.CreatorID, cf.CreateDate, cf.LastUpdate
            FROM DQMConfigurations cf INNER JOIN SOQuotes q ON q.QuoteID = cf.QuoteID
            INNER JOIN ICItems it ON it.ItemID = cf.HostItemID ";

        public WS_DQM()
        {
        }

        #region Accounts, opportunities and quotes

        /// <summary>Active customers (table Accounts).</summary>
        public DataSet GetAccounts(AuthInfo Auth)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "ARCustomers", WS_Utils.CO_RIGHTS_ENUM.VIEW);

                SQLString sql = new SQLString(
                    @"SELECT CustomerID, CustomerNumber, CustomerName, Attn, Address, City, State, Zip, Country, Phone1, Fax, Email, Prospect
                    FROM ARCustomers WHERE Active = 1 ORDER BY CustomerName");
                return GetDataSet(sql, "Accounts");
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.GetAccounts, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>The active quotes of the customer whose number is accountID (table Opportunities).</summary>
        public DataSet GetOpportunities(AuthInfo Auth, string accountID)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "SOQuotes", WS_Utils.CO_RIGHTS_ENUM.VIEW);
                eaCodeType account = new eaCodeType(accountID);
                WS_Utils.ensureCustomerID(ref account);

                SQLString sql = new SQLString(QuoteSelect + "WHERE q.CustomerID = [@CustomerID] AND q.Active = 1 ORDER BY q.QuoteNumber");
                sql.addInt("@CustomerID", account.ID);
                return GetDataSet(sql, "Opportunities");
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.GetOpportunities, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>The quote of an opportunity (an opportunity is a quote) with its total (table Quotes).</summary>
        public DataSet GetQuotes(AuthInfo Auth, int opprotunityID)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "SOQuotes", WS_Utils.CO_RIGHTS_ENUM.VIEW);
                ensureQuote(opprotunityID);

                SQLString sql = new SQLString(QuoteSelect + "WHERE q.QuoteID = [@QuoteID]");
                sql.addInt("@QuoteID", opprotunityID);
                return GetDataSet(sql, "Quotes");
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.GetQuotes, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>A quote's header (table Quote) and lines (table QuoteDetails).</summary>
        public DataSet GetQuote(AuthInfo Auth, int QuoteId)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "SOQuotes", WS_Utils.CO_RIGHTS_ENUM.VIEW);
                ensureQuote(QuoteId);

                SQLString sql = new SQLString(QuoteSelect + "WHERE q.QuoteID = [@QuoteID]\n");
                sql.Append(
                    @"SELECT d.DetailID, d.LineNumber, d.ItemID, it.Item, it.Description, d.Quantity, d.Price, d.Price * d.Quantity [Amount],
                    d.EquipmentID, d.ContractID
                    FROM SOQuoteDetails d INNER JOIN ICItems it ON it.ItemID = d.ItemID
                    WHERE d.QuoteID = [@QuoteID] ORDER BY d.DetailID");
                sql.addInt("@QuoteID", QuoteId);
                return GetDataSet(sql, "Quote", "QuoteDetails");
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.GetQuote, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region Configurations

        /// <summary>Every saved configuration (table Configurations).</summary>
        public DataSet GetConfigurations(AuthInfo Auth)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "SOQuotes", WS_Utils.CO_RIGHTS_ENUM.VIEW);

                return GetDataSet(new SQLString(ConfigSelect + "ORDER BY cf.ConfigID"), "Configurations");
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.GetConfigurations, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// The active items related to the host item, with their price and a Quantity of 0 (table ConfigurationData):
        /// the rows SaveConfiguration takes back (ItemID, Quantity, Price).
        /// </summary>
        public DataSet GetSelectedConfigurationData(AuthInfo Auth, int hostItemID)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "ICItems", WS_Utils.CO_RIGHTS_ENUM.VIEW);

                SQLString sql = new SQLString(
                    @"SELECT it.ItemID, it.Item, it.Description, CASE WHEN ri.Yield > 0 THEN ri.Yield ELSE it.Yield END [Yield]
                    FROM ICItemRelatedItems ri INNER JOIN ICItems it ON it.ItemID = ri.RelatedItemID
                    WHERE ri.ItemID = [@HostItemID] AND it.Active = 1 ORDER BY it.Item");
                sql.addInt("@HostItemID", hostItemID);
                DataSet ds = GetDataSet(sql, "ConfigurationData");

                DataTable table = ds.Tables[0];
                table.Columns.Add("Quantity", typeof(double));
                table.Columns.Add("Price", typeof(double));
                foreach (DataRow row in table.Rows)
                {
                    row["Quantity"] = 0d;
                    row["Price"] = getItemPrice(Convert.ToInt32(row["ItemID"]));
                }
                table.AcceptChanges();
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.GetSelectedConfigurationData, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Saves a configuration onto a quote's host line: a new one when configID is 0, else replaces configuration configID.
        /// Each row of the table (columns ItemID, Quantity, Price) becomes a configuration line. Returns the ConfigID.
        /// </summary>
        public string SaveConfiguration(AuthInfo Auth, DataTable configuration, int quoteID, int configID, int hostDetailID, int quantity)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "SOQuotes", WS_Utils.CO_RIGHTS_ENUM.EDIT);
                ensureQuote(quoteID);
                int hostItemID = Connection.GetSingleDBValueNZInt("ItemID", "SOQuoteDetails", "QuoteID = " + quoteID + " AND DetailID = " + hostDetailID);
                if (hostItemID == 0)
                    throw new Exception("Line " + hostDetailID + " is not on quote " + quoteID + ".");

                Connection.BeginTrans("WS_DQM.SaveConfiguration");

                SQLStatement statement = new SQLStatement("DQMConfigurations");
                statement.addInt("QuoteID", quoteID);
                statement.addInt("HostDetailID", hostDetailID);
                statement.addInt("HostItemID", hostItemID);
                statement.addInt("Quantity", quantity);
                statement.addString("UpdatorID", Auth.User.Trim());
                statement.addPreparedString("LastUpdate", "GETDATE()");
                if (configID > 0)
                {
                    statement.Where.Append("ConfigID = [@ConfigID]");
                    statement.Where.addInt("@ConfigID", configID);
                    if (Connection.ExecuteStatement(statement) == 0)
                        throw new Exception("Configuration " + configID + " does not exist.");

                    SQLString clear = new SQLString("DELETE FROM DQMConfigurationDetails WHERE ConfigID = [@ConfigID]");
                    clear.addInt("@ConfigID", configID);
                    Connection.ExecuteSQLString(clear);
                }
                else
                {
                    statement.addString("CreatorID", Auth.User.Trim());
                    configID = Connection.ExecuteStatement(statement, SQLStatement.StatementType.Insert, true);
                }

                int detailID = 0;
                foreach (DataRow row in configuration.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                        continue;
                    int itemID = Convert.ToInt32(row["ItemID"]);
                    if (Connection.GetSingleDBValueNZInt("ItemID", "ICItems", "ItemID = " + itemID) == 0)
                        throw new Exception("Item " + itemID + " does not exist.");

                    SQLStatement detail = new SQLStatement("DQMConfigurationDetails");
                    detail.addInt("ConfigID", configID);
                    detail.addInt("DetailID", ++detailID);
                    detail.addInt("ItemID", itemID);
                    detail.addDouble("Quantity", Convert.ToDouble(row["Quantity"]));
                    detail.addDouble("Price", Convert.ToDouble(row["Price"]));
                    Connection.ExecuteStatement(detail, SQLStatement.StatementType.Insert);
                }

                Connection.CommitTrans("WS_DQM.SaveConfiguration");
                return Connection.GetSingleDBValueInt("ConfigID", "DQMConfigurations", "ConfigID = " + configID).ToString();
            }
            catch (Exception e)
            {
                Connection.RollbackTrans("WS_DQM.SaveConfiguration");
                throw new Exception("WS_DQM.SaveConfiguration, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>The configurations saved on a quote (table Configurations) and their lines (table ConfigurationDetails).</summary>
        public DataSet getConfigQuoteDetails(AuthInfo Auth, int QuoteId)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "SOQuotes", WS_Utils.CO_RIGHTS_ENUM.VIEW);
                ensureQuote(QuoteId);

                SQLString sql = new SQLString(ConfigSelect + "WHERE cf.QuoteID = [@QuoteID] ORDER BY cf.HostDetailID, cf.ConfigID\n");
                sql.Append(
                    @"SELECT cd.ConfigID, cd.DetailID, cd.ItemID, it.Item, it.Description, cd.Quantity, cd.Price
                    FROM DQMConfigurationDetails cd INNER JOIN DQMConfigurations cf ON cf.ConfigID = cd.ConfigID
                    INNER JOIN ICItems it ON it.ItemID = cd.ItemID
                    WHERE cf.QuoteID = [@QuoteID] ORDER BY cd.ConfigID, cd.DetailID");
                sql.addInt("@QuoteID", QuoteId);
                return GetDataSet(sql, "Configurations", "ConfigurationDetails");
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.getConfigQuoteDetails, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region Supply prices

        /// <summary>
        /// The items the vendor supplies under the manufacturer's number, of the make and model when both are given,
        /// with their price (table SupplyItemPrice).
        /// </summary>
        public DataSet getSupplyItemPrice(AuthInfo Auth, string VendorNo, string MfgNo, string Make, string Model)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "ICItems", WS_Utils.CO_RIGHTS_ENUM.VIEW);

                SQLString sql = new SQLString(
                    @"SELECT it.ItemID, it.Item, it.Description, v.VendorNumber, iv.MfgNumber, mk.Make, m.Model
                    FROM ICItems it INNER JOIN ICItemVendors iv ON iv.ItemID = it.ItemID
                    INNER JOIN APVendors v ON v.VendorID = iv.VendorID
                    LEFT JOIN ICModels m ON it.ModelID = m.ModelID
                    LEFT JOIN ICMakes mk ON m.MakeID = mk.MakeID
                    WHERE v.VendorNumber = [@VendorNo] AND iv.MfgNumber = [@MfgNo]");
                if (!string.IsNullOrEmpty(Make) && !string.IsNullOrEmpty(Model))
                {
                    sql.Append(" AND mk.Make = [@Make] AND m.Model = [@Model]");
                    sql.addString("@Make", Make);
                    sql.addString("@Model", Model);
                }
                sql.Append(" ORDER BY it.Item");
                sql.addString("@VendorNo", VendorNo);
                sql.addString("@MfgNo", MfgNo);
                DataSet ds = GetDataSet(sql, "SupplyItemPrice");

                DataTable table = ds.Tables[0];
                table.Columns.Add("Price", typeof(double));
                foreach (DataRow row in table.Rows)
                    row["Price"] = getItemPrice(Convert.ToInt32(row["ItemID"]));
                table.AcceptChanges();
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.getSupplyItemPrice, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region Rate cards and credit applications

        /// <summary>The rate card lines of a quote's lease option, by term (table RateCard).</summary>
        public DataSet getRateCardForQuote(AuthInfo Auth, int QuoteId, int LeaseOptionDetailID)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "SOQuotes", WS_Utils.CO_RIGHTS_ENUM.VIEW);
                ensureQuote(QuoteId);

                SQLString sql = new SQLString(
                    @"SELECT RateCardID, QuoteID, LeaseOptionDetailID, Term, Rate, Amount, CreatorID, CreateDate, LastUpdate
                    FROM DQMRateCards WHERE QuoteID = [@QuoteID] AND LeaseOptionDetailID = [@LeaseOptionDetailID] ORDER BY Term, RateCardID");
                sql.addInt("@QuoteID", QuoteId);
                sql.addInt("@LeaseOptionDetailID", LeaseOptionDetailID);
                return GetDataSet(sql, "RateCard");
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.getRateCardForQuote, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>Adds the rate card line (RateCardID 0) or updates it; returns its RateCardID as read back.</summary>
        public string SaveRateCard(AuthInfo Auth, RateCard RateCard)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "SOQuotes", WS_Utils.CO_RIGHTS_ENUM.EDIT);
                ensureQuote(RateCard.QuoteID);

                int rateCardID = RateCard.RateCardID;
                SQLStatement statement = new SQLStatement("DQMRateCards");
                statement.addInt("QuoteID", RateCard.QuoteID);
                statement.addInt("LeaseOptionDetailID", RateCard.LeaseOptionDetailID);
                statement.addInt("Term", RateCard.Term);
                statement.addDouble("Rate", RateCard.Rate);
                statement.addDouble("Amount", RateCard.Amount);
                statement.addString("UpdatorID", Auth.User.Trim());
                statement.addPreparedString("LastUpdate", "GETDATE()");
                if (rateCardID > 0)
                {
                    statement.Where.Append("RateCardID = [@RateCardID]");
                    statement.Where.addInt("@RateCardID", rateCardID);
                    if (Connection.ExecuteStatement(statement) == 0)
                        throw new Exception("Rate card " + rateCardID + " does not exist.");
                }
                else
                {
                    statement.addString("CreatorID", Auth.User.Trim());
                    rateCardID = Connection.ExecuteStatement(statement, SQLStatement.StatementType.Insert, true);
                }

                return Connection.GetSingleDBValueInt("RateCardID", "DQMRateCards", "RateCardID = " + rateCardID).ToString();
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.SaveRateCard, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>Adds the credit application (CreditAppID 0) or updates it; returns its CreditAppID as read back.</summary>
        public string SaveCreditApp(AuthInfo Auth, CreditApp CreditApp)
        {
            try
            {
                int creditAppID = CreditApp.CreditAppID;
                WS_Utils.ValidateRights(Auth, "ARCustomers", creditAppID > 0 ? WS_Utils.CO_RIGHTS_ENUM.EDIT : WS_Utils.CO_RIGHTS_ENUM.INSERT);
                eaCodeType customer = new eaCodeType(CreditApp.CustomerID);
                WS_Utils.ensureCustomerNumber(ref customer);
                if (CreditApp.QuoteID > 0)
                    ensureQuote(CreditApp.QuoteID);

                string status = CreditApp.Status ?? "";
                SQLStatement statement = new SQLStatement("DQMCreditApps");
                statement.addInt("CustomerID", CreditApp.CustomerID);
                if (CreditApp.QuoteID > 0)
                    statement.addInt("QuoteID", CreditApp.QuoteID);
                else
                    statement.addPreparedString("QuoteID", "NULL");
                statement.addDouble("Amount", CreditApp.Amount);
                statement.addInt("Term", CreditApp.Term);
                statement.addString("UpdatorID", Auth.User.Trim());
                statement.addPreparedString("LastUpdate", "GETDATE()");
                if (creditAppID > 0)
                {
                    // the status date moves only when the status changes
                    SQLString statusDate = new SQLString("CASE WHEN Status = [@Status] THEN StatusDate ELSE GETDATE() END");
                    statusDate.addString("@Status", status);
                    statement.addPreparedString("StatusDate", statusDate.getSQLString());
                    statement.addString("Status", status, 32);
                    statement.Where.Append("CreditAppID = [@CreditAppID]");
                    statement.Where.addInt("@CreditAppID", creditAppID);
                    if (Connection.ExecuteStatement(statement) == 0)
                        throw new Exception("Credit application " + creditAppID + " does not exist.");
                }
                else
                {
                    statement.addString("Status", status, 32);
                    statement.addPreparedString("StatusDate", "GETDATE()");
                    statement.addString("CreatorID", Auth.User.Trim());
                    creditAppID = Connection.ExecuteStatement(statement, SQLStatement.StatementType.Insert, true);
                }

                return Connection.GetSingleDBValueInt("CreditAppID", "DQMCreditApps", "CreditAppID = " + creditAppID).ToString();
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.SaveCreditApp, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>Sets only the Status (and its date) of credit application CreditAppID; returns the CreditAppID as read back.</summary>
        public string SaveCreditAppStatus(AuthInfo Auth, CreditApp CreditApp)
        {
            try
            {
                WS_Utils.ValidateRights(Auth, "ARCustomers", WS_Utils.CO_RIGHTS_ENUM.EDIT);

                SQLStatement statement = new SQLStatement("DQMCreditApps");
                statement.addString("Status", CreditApp.Status ?? "", 32);
                statement.addPreparedString("StatusDate", "GETDATE()");
                statement.addString("UpdatorID", Auth.User.Trim());
                statement.addPreparedString("LastUpdate", "GETDATE()");
                statement.Where.Append("CreditAppID = [@CreditAppID]");
                statement.Where.addInt("@CreditAppID", CreditApp.CreditAppID);
                if (Connection.ExecuteStatement(statement) == 0)
                    throw new Exception("Credit application " + CreditApp.CreditAppID + " does not exist.");

                return Connection.GetSingleDBValueInt("CreditAppID", "DQMCreditApps", "CreditAppID = " + CreditApp.CreditAppID).ToString();
            }
            catch (Exception e)
            {
                throw new Exception("WS_DQM.SaveCreditAppStatus, " + e.Message);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>Runs the SELECTs and names their tables in order (a DataSet's tables must be named to be serialised).</summary>
        private static DataSet GetDataSet(SQLString sql, params string[] tableNames)
        {
            DataSet ds = WS_Utils.ExecuteSql(sql.getSQLString(), Connection.InternalConnection());
            for (int i = 0; i < tableNames.Length; i++)
                ds.Tables[i].TableName = tableNames[i];
            return ds;
        }

        /// <summary>Throws when no quote has the ID.</summary>
        private static void ensureQuote(int quoteID)
        {
            eaCodeType quote = new eaCodeType(quoteID);
            WS_Utils.ensureSQNumber(ref quote);
        }

        /// <summary>The item's list price for one unit, no customer or equipment (as WS_Item.getPriceForItem prices it).</summary>
        private static double getItemPrice(int itemID)
        {
            Command priceCmd = new Command();
            priceCmd.SetProcedure("Web_SOCalculateItemPrice");
            priceCmd.AddInt("@CustomerID", 0);
            priceCmd.AddInt("@EquipmentID", 0);
            priceCmd.AddInt("@ItemID", itemID);
            priceCmd.AddDouble("@Quantity", 1);
            priceCmd.AddDouble("@Price", 0, Command.ParameterDirection.Output);
            priceCmd.AddInt("@ContractID", 0, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(priceCmd);
            return priceCmd.ParameterDouble("@Price");
        }

        #endregion
    }
}
