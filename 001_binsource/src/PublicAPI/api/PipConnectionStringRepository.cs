/*
 * Resolves a tenant id to a SQL Server connection string for the api foundation's
 * IConnectionStringRepository. The tenant id is decoded from base64 and must read
 * "server:companyID". The server part must equal the one in WS_Utils's stored database
 * credentials. The company's database name is then looked up in CoSystem, and a string is built
 * from those credentials. Every failure, thrown or not, yields "".
 */
using System;
using System.Linq;
using System.Text;
using eci.stg.api.foundation.interfaces;
using System.Data.SqlClient;
using System.Data;
using WSObjects;

namespace PublicAPI.api
{
    public class PipConnectionStringRepository : IConnectionStringRepository
    {
        public string GetConnectionString(string tenantid)
        {
            if(string.IsNullOrWhiteSpace(tenantid))
            {
                return "";
            }

            string tenantIdFromToken, companyIDFromToken;
            string server = null, user = null, password = null;
            try
            {
                //tenantID should be the base64 encoded authentication token.
                //should contain 
                //-TokenFromConnectionString
                //-CompanyIDFromConnectionString
                var splitID = Encoding.UTF8.GetString(Convert.FromBase64String(tenantid)).Split(new char[] { ':' }, 2);

                tenantIdFromToken = splitID[0];

                companyIDFromToken = splitID[1];

                //get the server name from the current connection info.
                WS_Utils.GetDBAuthInfo(out user, out password, out server);

                // This rejects tokens naming any server other than the configured one, before the
                // credentials are used to connect anywhere.
                if (tenantIdFromToken != server)
                {
                    return "";
                }
                
                string database = GetCompanyDatabaseName(user, password, companyIDFromToken, tenantIdFromToken);

                // The lookup runs first, so a missing CoCompanies row arrives here as an empty
                // database name and is rejected along with blank credentials.
                if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(database) || string.IsNullOrWhiteSpace(tenantIdFromToken))
                {
                    return "";
                }

                return GenerateConnectionString(user, password, database, tenantIdFromToken);
            }
            catch
            {
                return "";
            }
        }

        private string GenerateConnectionString(string user, string password, string database, string sqlinstance)
        {
            // Values are inserted as-is, with an empty Application Name. The sqlinstance argument
            // becomes the server keyword.
            return $"Persist Security Info=False;Application Name=;User ID={user};Password={password};database={database};server={sqlinstance}";
        }

        private string GetCompanyDatabaseName(string user, string password, string company, string sqlinstance)
        {

            // The lookup connects to the CoSystem database with the same credentials. The company
            // id is passed as a parameter, not spliced into the SQL.
            using (var connection = new SqlConnection(GenerateConnectionString(user, password, "CoSystem", sqlinstance)))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText =
@"
SELECT DBName FROM CoCompanies WHERE CompanyID = @companyid";
                    command.Parameters.AddWithValue("@companyid", company);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // When no row matches, the method returns "". When several rows match,
                        // only the first one read is used.
                        if (!reader.Read())
                        {
                            return "";
                        }

                        return reader.GetString(reader.GetOrdinal("DBName"));
                    }
                }
            }
        }
    }
}
