/*
 * Exposes the DQM web API as SOAP methods over ASP.NET. Server functions report assembly versions,
 * machine details and database reachability. Workflow functions hand each request to a new WS_DQM
 * instance. WS_Utils is called through its type rather than an instance, so the connection that
 * CreateConnection opens lives outside this object, and most methods close it in a finally block
 * whether or not the work throws. Failures reach the caller in one of three ways, depending on the
 * method: as null, as false, or as a SOAP fault.
 */
using System;
using System.ComponentModel.Design;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Web.Services;
using WSObjects;

namespace PublicAPI
{
    /// <summary>
    /// Summary description for DQM_API
    /// </summary>
    [WebService(Namespace = "http://fenrara.com/WebServices/DQM")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class DQM : System.Web.Services.WebService
    {
        #region Server Functions

        /// <summary>
        /// Builds a newline-separated report and never throws for database problems. A failed check
        /// adds a line saying so instead of stopping the report.
        /// </summary>
        [WebMethod(Description = "Verifies the database connection is set and that a connection can be established.")]
        public string getServerStatus()
        {
            string result = "";
            string crlf = "\n";

            // File Info
            result = "FenraRa, Inc.";
            result += crlf + "File Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // System Info
            result += crlf + "Machine Name: " + Environment.MachineName;
            result += crlf + "OS Version: " + Environment.OSVersion;
            result += crlf + "CLR Version: " + Environment.Version;

            // FenraRa Assembly Info
            AuthInfo ai = new AuthInfo();  // Just create a dummy object for assembly information.
            Assembly asmThis = Assembly.GetAssembly(this.GetType());
            Assembly asmWSObjects = Assembly.GetAssembly(ai.GetType());

            result += crlf + "API Version: " + asmThis.GetName().Version.ToString();
            result += crlf + "WSObjects Version: " + asmWSObjects.GetName().Version.ToString();

            // Database connection info
            try
            {
                // The outer try covers isDBAuthInfoSet itself throwing. In that case the
                // connection test is skipped and a single "not available" line is added.
                if (WS_Utils.isDBAuthInfoSet())
                {
                    result += crlf + "SQL Server connection info has been set.";
                }
                else
                {
                    result += crlf + "SQL Server connection has not been set.";
                }

                // SQL Connection
                try
                {
                    // testConnection returns the database's current time. Any exception from it
                    // becomes the "cannot be established" line, so the cause is not reported.
                    DateTime dbTime = WS_Utils.testConnection();
                    result += crlf + "SQL Server connection established.  Current database time is " + dbTime.ToString();
                }
                catch (Exception)
                {
                    result += crlf + "SQL Server connection cannot be established.";
                }
            }
            catch (Exception)
            {
                result += crlf + "SQL Server connection not available.";
            }

            return result;
        }

        /// <summary>
        /// Exceptions from ValidateRights are not caught, so callers without VIEW rights get a SOAP
        /// fault. The finally block still closes the connection.
        /// </summary>
        [WebMethod(Description = "Returns the current configuration information.")]
        public string[] checkConfig(AuthInfo Auth)
        {
            try
            {
                // validate rights
                WS_Utils.ValidateRights(Auth, null, WS_Utils.CO_RIGHTS_ENUM.VIEW);

                return WS_Utils.CheckConfig();
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        [WebMethod(Description = "Returns the current API version.")]
        public string getAPIVersion()
        {
            // As in getServerStatus, this AuthInfo only identifies the WSObjects assembly. This
            // method needs no credentials and does not touch the database.
            AuthInfo ai = new AuthInfo();  // Just create a dummy object for assembly information.
            Assembly asmThis = Assembly.GetAssembly(this.GetType());
            Assembly asmWSObjects = Assembly.GetAssembly(ai.GetType());

            return
                " FenraRa Inc.\n" +
                " API Version:        " + asmThis.GetName().Version.ToString() + "\n" +
                " WSObjects Version:  " + asmWSObjects.GetName().Version.ToString() + "\n";
        }

        /// <summary>
        /// DateTime.Now is the web server's local time, not UTC and not the database time returned
        /// by testConnection. It is passed through WS_Utils.StampFromTime, so the string format is
        /// whatever that helper produces.
        /// </summary>
        [WebMethod(Description = "Returns the server's current time.")]
        public string getCurrentTimeStamp(AuthInfo Auth)
        {
            try
            {
                // validate rights
                WS_Utils.ValidateRights(Auth, null, WS_Utils.CO_RIGHTS_ENUM.VIEW);

                return WS_Utils.StampFromTime(DateTime.Now);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }
        #endregion
        #region workflow Functions
        /// <summary>
        /// The connection must be opened for Auth.CompanyID before WS_Utils.Authorize runs. Any
        /// exception, including a null Auth dereferenced on CompanyID, is reported only as false.
        /// </summary>
        [WebMethod(Description =
        "This will check the specified authorization parameters")]
        public Boolean Authorize(AuthInfo Auth)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }
        /// <summary>
        /// Any exception from WS_DQM is swallowed here, so the client receives null instead of a
        /// fault and cannot tell which step failed. GetAccounts through
        /// GetSelectedConfigurationData below follow the same pattern.
        /// </summary>
        [WebMethod(Description = "Save Configuration to Quote")]
        public string SaveConfiguration(AuthInfo auth, DataTable configuration, int quoteID, int configID, int hostDetailID, int quantity)
        {
            string result = "";
            try
            {
                result = new WS_DQM().SaveConfiguration(auth, configuration, quoteID, configID, hostDetailID, quantity);

            }
            catch (Exception)
            {

                return null;

            }
            return result;

        }

        /// <summary>
        /// The DataSet assigned at declaration is replaced by whatever WS_DQM returns. On failure
        /// the method returns null, never an empty DataSet.
        /// </summary>
        [WebMethod(Description = "Get Accounts")]
        public DataSet GetAccounts(AuthInfo auth)
        {
            DataSet result = new DataSet();
            try
            {
                result = new WS_DQM().GetAccounts(auth);

            }
            catch (Exception)
            {

                return null;

            }
            return result;

        }
        /// <summary>
        /// accountID is passed through as a string without any checking here.
        /// </summary>
        [WebMethod(Description = "Get Opprotunities")]
        public DataSet GetOpportunities(AuthInfo auth, string accountID)
        {
            DataSet result = new DataSet();
            try
            {
                result = new WS_DQM().GetOpportunities(auth, accountID);

            }
            catch (Exception)
            {

                return null;

            }
            return result;

        }
        /// <summary>
        /// The opportunity id arrives as an int and is passed straight to WS_DQM.GetQuotes.
        /// </summary>
        [WebMethod(Description = "Get Quotes")]
        public DataSet GetQuotes(AuthInfo auth, int opprotunityID)
        {
            DataSet result = new DataSet();
            try
            {
                result = new WS_DQM().GetQuotes(auth, opprotunityID);

            }
            catch (Exception)
            {

                return null;

            }
            return result;

        }

        /// <summary>
        /// Only auth is passed, so which configurations come back is decided inside WS_DQM.
        /// </summary>
        [WebMethod(Description = "Get's DQM configurations")]
        public DataSet GetConfigurations(AuthInfo auth)
        {
            DataSet result = new DataSet();
            try
            {
                result = new WS_DQM().GetConfigurations(auth);

            }
            catch (Exception)
            {

                return null;

            }
            return result;
        }
        /// <summary>
        /// hostItemID selects the item whose configuration data WS_DQM loads.
        /// </summary>
        [WebMethod(Description = "Get configuration data for the selected item")]
        public DataSet GetSelectedConfigurationData(AuthInfo auth, int hostItemID)
        {
            DataSet result = new DataSet();
            try
            {
                result = new WS_DQM().GetSelectedConfigurationData(auth, hostItemID);

            }
            catch (Exception)
            {

                return null;

            }
            return result;
        }
        /// <summary>
        /// There is no catch here, so exceptions from WS_DQM become SOAP faults, unlike the methods
        /// above that return null. The finally block closes the WS_Utils connection in both cases.
        /// The methods through SaveCreditAppStatus use this same shape.
        /// </summary>
        [WebMethod]
        public DataSet GetConfigQuoteDetails(AuthInfo Auth, int QuoteId)
        {
            DataSet response = new DataSet();
            try
            {
                return new WS_DQM().getConfigQuoteDetails(Auth, QuoteId);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }
        /// <summary>
        /// All four identifying strings are forwarded unchanged to WS_DQM.getSupplyItemPrice.
        /// </summary>
        [WebMethod(Description = "Returns the supply item price")]
        public DataSet GetSupplyItemPrice(AuthInfo Auth, string VendorNo, string MfgNo, string Make, string Model)
        {
            DataSet response = new DataSet();
            try
            {
                return new WS_DQM().getSupplyItemPrice(Auth, VendorNo, MfgNo, Make, Model);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }
        /// <summary>
        /// Both the quote id and the lease option detail id are forwarded to select the rate card.
        /// </summary>
        [WebMethod]
        public DataSet GetRateCardForQuote(AuthInfo Auth, int QuoteId, int LeaseOptionDetailID)
        {
            DataSet response = new DataSet();
            try
            {
                return new WS_DQM().getRateCardForQuote(Auth, QuoteId, LeaseOptionDetailID);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }
        /// <summary>
        /// Returns the DataSet from WS_DQM.GetQuote directly, so a failure surfaces as a fault.
        /// </summary>
        [WebMethod]
        public DataSet GetQuote(AuthInfo Auth, int QuoteId)
        {
            DataSet response = new DataSet();
            try
            {
                return new WS_DQM().GetQuote(Auth, QuoteId);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// The returned string comes from WS_DQM.SaveRateCard and is not interpreted here.
        /// </summary>
        [WebMethod]
        public string SaveRateCard(AuthInfo Auth, RateCard RateCard)
        {
            string result = string.Empty;
            try
            {
                return new WS_DQM().SaveRateCard(Auth, RateCard);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Saves the whole CreditApp object through WS_DQM.SaveCreditApp.
        /// </summary>
        [WebMethod]
        public string SaveCreditApp(AuthInfo Auth, CreditApp CreditApp)
        {
            string result = string.Empty;
            try
            {
                return new WS_DQM().SaveCreditApp(Auth, CreditApp);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Takes the same CreditApp type as SaveCreditApp, but it goes to
        /// WS_DQM.SaveCreditAppStatus instead.
        /// </summary>
        [WebMethod(Description = "Updates ONLY the Status of the Credit Application ID supplied")]
        public string SaveCreditAppStatus(AuthInfo Auth, CreditApp CreditApp)
        {
            string result = string.Empty;
            try
            {
                return new WS_DQM().SaveCreditAppStatus(Auth, CreditApp);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }

        }
        #endregion
    }
}
