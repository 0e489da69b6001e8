/*
 * Health-check web service in which each method reports one status twice: it sets the HTTP
 * response status code and returns the same code as "number - name" text. Api answers without any
 * other work, while Database, License and Version first open a connection for the given company
 * id. Each maps failures to a code by matching text in the exception message, and closes the
 * connection in a finally block. A null, empty or whitespace company id gives 400 without
 * connecting.
 */
namespace PublicAPI
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Services;
    using System.Net;
    using WSObjects;

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Probe : System.Web.Services.WebService
    {
        /// <summary>
        /// Api uses no connection, so it returns "200 - OK" whenever the service itself handles the
        /// request.
        /// </summary>
        [WebMethod]
        public string Api()
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;
            return this.GetResponseFromStatusCode(statusCode);
        }

        [WebMethod]
        public string Database(string companyid)
        {
            // Stays 400 when companyid is null, empty or whitespace, because the connection block
            // is then skipped.
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            if (!string.IsNullOrWhiteSpace(companyid))
            {
                try
                {
                    WS_Utils.CreateConnection(companyid);
                    statusCode = HttpStatusCode.OK;
                }
                catch (Exception ex)
                {
                    // A message containing this version text is reported as 200 here, while
                    // Version maps the same text to 502; any other exception gives 500.
                    if (ex.Message.Contains("This version of PIP"))
                    {
                        statusCode = HttpStatusCode.OK;
                    }
                    else
                    {
                        statusCode = HttpStatusCode.InternalServerError;
                    }
                }
                finally
                {
                    // Runs after success and after every caught failure, including a throw from
                    // CreateConnection itself.
                    WS_Utils.CloseConnection();
                }
            }

            return this.GetResponseFromStatusCode(statusCode);
        }

        [WebMethod]
        public string License(string companyid)
        {
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            if (!string.IsNullOrWhiteSpace(companyid))
            {
                try
                {
                    WS_Utils.CreateConnection(companyid);
                    // The license check comes after the connection is opened, so an exception from
                    // either step lands in the same catch.
                    WS_Utils.CheckLicense(new AuthInfo() { CompanyID = companyid });
                    statusCode = HttpStatusCode.OK;
                }
                catch (Exception ex)
                {
                    // Only these two message texts give 401; any other failure, from the
                    // connection or the check, gives 500.
                    if (ex.Message.Contains("Access denied.") || ex.Message.Contains("Unable to load license key"))
                    {
                        statusCode = HttpStatusCode.Unauthorized;
                    }
                    else
                    {
                        statusCode = HttpStatusCode.InternalServerError;
                    }
                }
                finally
                {
                    WS_Utils.CloseConnection();
                }
            }

            return this.GetResponseFromStatusCode(statusCode);
        }

        [WebMethod]
        public string Version(string companyid)
        {
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            if (!string.IsNullOrWhiteSpace(companyid))
            {
                try
                {
                    WS_Utils.CreateConnection(companyid);
                    statusCode = HttpStatusCode.OK;
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("This version of PIP"))
                    {
                        // Here the version text maps to 502, not to the 200 that Database returns
                        // for it.
                        statusCode = HttpStatusCode.BadGateway;
                    }
                    else
                    {
                        statusCode = HttpStatusCode.InternalServerError;
                    }
                }
                finally
                {
                    WS_Utils.CloseConnection();
                }
            }

            return this.GetResponseFromStatusCode(statusCode);
        }

        private string GetResponseFromStatusCode(HttpStatusCode statusCode)
        {
            // Needs HttpContext.Current, so this only works while a request is being handled.
            HttpContext.Current.Response.StatusCode = (int)statusCode;

            // For example, InternalServerError gives "500 - InternalServerError".
            return string.Format("{0} - {1}", (int)statusCode, statusCode.ToString());
        }
    }
}
