/*
 * Provides health probes that turn each check's outcome into an HTTP status code. The code is
 * written both to the live response and, as text such as "200 - OK", to the SOAP return value. Api
 * always reports OK. Database, License and Version each return 400 when companyid is blank.
 * Otherwise they open a WS_Utils connection for that company, always close it in finally, and sort
 * any exception by searching its message text.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace PublicAPI
{
    /// <summary>
    /// Summary description for PipSoapProbe
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class PipSoapProbe : System.Web.Services.WebService
    {
        /// <summary>
        /// No check is made, so a reply only shows that the service itself is answering.
        /// </summary>
        [WebMethod]
        public string Api()
        {
            var statusCode = System.Net.HttpStatusCode.OK;
            return GetResponseFromStatusCode(statusCode);
        }

        [WebMethod]
        public string Database(string companyid)
        {
            // BadRequest is the starting value, so a null, empty or whitespace companyid skips the
            // connection attempt entirely and yields "400 - BadRequest".
            var statusCode = System.Net.HttpStatusCode.BadRequest;

            if(!string.IsNullOrWhiteSpace(companyid))
            {
                try
                {
                    WSObjects.WS_Utils.CreateConnection(companyid);
                    statusCode = System.Net.HttpStatusCode.OK;
                }
                catch (Exception ex)
                {
                    // An exception whose message contains "This version of PIP" still counts as OK
                    // here, while Version maps the same message to 502. Any other exception gives
                    // 500. The match depends on the exact message wording.
                    if(ex.Message.Contains("This version of PIP"))
                    {
                        statusCode = System.Net.HttpStatusCode.OK;
                    }
                    else
                    {
                        statusCode = System.Net.HttpStatusCode.InternalServerError;
                    }
                }
                finally
                {
                    WSObjects.WS_Utils.CloseConnection();
                }
            }

            return GetResponseFromStatusCode(statusCode);
        }

        [WebMethod]
        public string License(string companyid)
        {
            var statusCode = System.Net.HttpStatusCode.BadRequest;

            if(!string.IsNullOrWhiteSpace(companyid))
            {
                try
                {


                    // The connection has to be opened before CheckLicense runs, which is why the
                    // call is repeated here rather than relying on Database having been probed.
                    WSObjects.WS_Utils.CreateConnection(companyid);
                    WSObjects.WS_Utils.CheckLicense(new WSObjects.AuthInfo { CompanyID = companyid, PartnerToken = null });
                    statusCode = System.Net.HttpStatusCode.OK;
                }
                catch (Exception ex)
                {
                    // Only the two listed message fragments map to 401 Unauthorized. Every other
                    // failure, including a connection failure, maps to 500.
                    if (ex.Message.Contains("Access denied.") || ex.Message.Contains("Unable to load license key"))
                    {
                        statusCode = System.Net.HttpStatusCode.Unauthorized;
                    }
                    else
                    {
                        statusCode = System.Net.HttpStatusCode.InternalServerError;
                    }
                }
                finally
                {
                    WSObjects.WS_Utils.CloseConnection();
                }
            }

            return GetResponseFromStatusCode(statusCode);
        }

        [WebMethod]
        public string Version(string companyid)
        {
            var statusCode = System.Net.HttpStatusCode.BadRequest;

            if (!string.IsNullOrWhiteSpace(companyid))
            {
                try
                {
                    WSObjects.WS_Utils.CreateConnection(companyid);
                    statusCode = System.Net.HttpStatusCode.OK;
                }
                catch (Exception ex)
                {
                    // Unlike Database, a version-mismatch message is a failure here, reported as
                    // 502 BadGateway. Other exceptions give 500, and success gives 200.
                    if (!ex.Message.Contains("This version of PIP"))
                    {
                        statusCode = System.Net.HttpStatusCode.InternalServerError;
                    }
                    else
                    {
                        statusCode = System.Net.HttpStatusCode.BadGateway;
                    }
                }
                finally
                {
                    WSObjects.WS_Utils.CloseConnection();
                }
            }
            return GetResponseFromStatusCode(statusCode);
        }

        private string GetResponseFromStatusCode(System.Net.HttpStatusCode statusCode)
        {
            
            // This requires HttpContext.Current, so the method only works during an HTTP request.
            // For example, BadRequest sets the status to 400 and returns "400 - BadRequest".
            System.Web.HttpContext.Current.Response.StatusCode = (int)statusCode;
            return String.Format("{0} - {1}",(int)statusCode, statusCode.ToString());
        }
    }
}
