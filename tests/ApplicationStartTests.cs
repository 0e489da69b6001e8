using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using eci.stg.api.foundation.dependencies;
using eci.stg.api.foundation.interfaces;
using PublicAPI.api;
using Xunit;

namespace Tests
{
    [Collection("site")]
    public class ApplicationStartTests
    {
        readonly Site site;
        public ApplicationStartTests(Site site) { this.site = site; }

        static string Token(string server, string company)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(server + ":" + company));
        }

        [Fact]
        public void RegisteredRepositoryTurnsTenantTokenIntoCompanyConnection()
        {
            var container = new DependencyContainer();
            new PipDependencyConfigurationAction().Configure(container);
            var repository = container.Resolve<IConnectionStringRepository>();
            string server = ConfigurationManager.AppSettings["DatabaseServer"];

            string connectionString = repository.GetConnectionString(Token(server, site.CompanyID));
            using (var con = new SqlConnection(connectionString + ";Pooling=false"))
            {
                con.Open();
                Assert.Equal("pip_" + site.CompanyID, con.Database);
                Assert.Equal("1.0.0", new SqlCommand("SELECT Version FROM CoVersion", con).ExecuteScalar());
            }
            Assert.Equal("", repository.GetConnectionString(Token("otherserver", site.CompanyID)));
            Assert.Equal("", repository.GetConnectionString(Token(server, "NOSUCHCO")));
            Assert.Equal("", repository.GetConnectionString("not base64"));
        }
    }
}
