using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>PublicAPIService and DQM: server status, configuration check, versions, credential check, company lookup.</summary>
    [Collection("site")]
    public class ServiceTests
    {
        public const string Api = "http://contososystems.example/WebServices/PublicAPIService";
        public const string Dqm = "http://fenrara.com/WebServices/DQM";
        readonly Site site;
        public ServiceTests(Site site) { this.site = site; }

        static string Value(Tuple<int, XElement> r)
        {
            Assert.True(Site.Fault(r.Item2) == null, Site.Fault(r.Item2));
            return (string)r.Item2.Elements().FirstOrDefault();
        }

        [Theory]
        [InlineData("PublicAPIService.asmx", Api)]
        [InlineData("DQM.asmx", Dqm)]
        public void StatusVersionAndTime(string service, string ns)
        {
            Assert.Contains("SQL Server connection established.", Value(Site.Call(service, ns, "getServerStatus")));
            Assert.Contains("API Version:        1.0.0.0", Value(Site.Call(service, ns, "getAPIVersion")));
            Assert.True(DateTime.Now.Subtract(DateTime.Parse(Value(Site.Call(service, ns, "getCurrentTimeStamp", site.Auth())))).TotalMinutes < 5);
            Assert.Equal("Not authorized.  Incorrect user or password.", Site.Fault(Site.Call(service, ns, "getCurrentTimeStamp", site.Auth(password: "wrong")).Item2));
        }

        [Theory]
        [InlineData("PublicAPIService.asmx", Api)]
        [InlineData("DQM.asmx", Dqm)]
        public void CheckConfigListsProblems(string service, string ns)
        {
            string db = "pip_" + site.CompanyID;
            Site.Scalar(db, "DELETE FROM CoUsers WHERE UserID = 'nopw'");
            Assert.DoesNotContain("User nopw has no password.", Site.Call(service, ns, "checkConfig", site.Auth()).Item2.Descendants().Select(e => e.Value));
            Site.Scalar(db, "INSERT INTO CoUsers (UserID, UserName, Password) VALUES ('nopw', 'No Password', '')");
            Assert.Contains("User nopw has no password.", Site.Call(service, ns, "checkConfig", site.Auth()).Item2.Descendants().Select(e => e.Value));
            Site.Scalar(db, "DELETE FROM CoUsers WHERE UserID = 'nopw'");
        }

        [Fact]
        public void CredentialCheck()
        {
            Assert.Equal("true", Value(Site.Call("PublicAPIService.asmx", Api, "Authorize", site.Auth())));
            Assert.Equal("false", Value(Site.Call("PublicAPIService.asmx", Api, "Authorize", site.Auth(password: "wrong"))));
            Assert.Equal("false", Value(Site.Call("PublicAPIService.asmx", Api, "Authorize", site.Auth(company: "NOSUCHCO"))));
            Assert.Equal("false", Value(Site.Call("PublicAPIService.asmx", Api, "Authorize", site.Auth(version: "19.5"))));
            Assert.Equal("true", Value(Site.Call("DQM.asmx", Dqm, "Authorize", site.Auth())));
            var r = Site.Call("PublicAPIService.asmx", Api, "Authorize2", site.Auth(password: "wrong"));
            Assert.Equal("false", Value(r));
            Assert.Contains("Not authorized.  Incorrect user or password.", (string)r.Item2.Elements().Single(e => e.Name.LocalName == "ErrorString"));
        }

        [Fact]
        public void ServerVersionAndCompanyLookup()
        {
            Assert.Equal("1.0.0", Value(Site.Call("PublicAPIService.asmx", Api, "getServerVersion", site.Auth())));
            Assert.Equal(site.CompanyID, Value(Site.Call("PublicAPIService.asmx", Api, "getCompanyIDByDBName", new XElement("DBName", "pip_" + site.CompanyID))));
        }
    
        [Fact]
        public void RightsDecideAccess()
        {
            string db = "pip_" + site.CompanyID;
            Site.Scalar(db, "INSERT INTO CoUsers (UserID, UserName, Password) VALUES ('clerk', 'Clerk', '" + Site.Hash("clerk", "Pw2") + "')");
            var clerk = site.Auth(user: "clerk", password: "Pw2");
            Assert.Equal("Insufficient rights for requested action.  (note: you need view rights to Users to perform the requested action.)",
                Site.Fault(Site.Call("PublicAPIService.asmx", Api, "getUserList", clerk, new XElement("TimeStamp", "")).Item2));
            Site.Scalar(db, "INSERT INTO CoRights (UserID, SecuredObjectID, Rights) VALUES ('clerk', 'CoUsers', 1)");
            var users = Site.Call("PublicAPIService.asmx", Api, "getUserList", clerk, new XElement("TimeStamp", "")).Item2;
            Assert.Contains("clerk", Site.Values(users, "UserName"));
        }

        [Fact]
        public void ChangesNeedTheirRights()
        {
            string db = "pip_" + site.CompanyID;
            Site.Scalar(db, "INSERT INTO CoUsers (UserID, UserName, Password) VALUES ('viewer', 'Viewer', '" + Site.Hash("viewer", "Pw3") + "')");
            Site.Scalar(db, "INSERT INTO CoRights (UserID, SecuredObjectID, Rights) VALUES ('viewer', 'ICItems', 1) INSERT INTO CoRights (UserID, SecuredObjectID, Rights) VALUES ('viewer', 'APVendors', 1)");
            var viewer = site.Auth(user: "viewer", password: "Pw3");
            foreach (var need in new[] { "setVendorItemCost:edit rights to Items", "setVendorShipMethod:edit rights to Vendors", "setMappedShipMethods:edit rights to Vendors",
                "getPartnerConnectorAuth:view rights to Purchase Orders", "setPartnerConnectorAuth:edit rights to Purchase Orders", "addGLJournal:create rights to G/L Journals",
                "AddAPVoucher:create rights to A/P Invoices", "AddARCreditMemoAndApplyToARInvoice:create rights to A/R Receipts", "AddEquipment:create rights to Equipment", "AddMake:create rights to Makes" })
            {
                string[] m = need.Split(':');
                Assert.Equal("Insufficient rights for requested action.  (note: you need " + m[1] + " to perform the requested action.)",
                    Site.Fault(Site.Call("PublicAPIService.asmx", Api, m[0], viewer).Item2));
            }
        }
    }
}
