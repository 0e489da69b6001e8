using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    [Collection("site")]
    public class ProbeTests
    {
        const string Ns = "http://tempuri.org/";
        readonly Site site;
        public ProbeTests(Site site) { this.site = site; }

        static int Status(string service, string method, string companyid)
        {
            var r = companyid == null ? Site.Call(service, Ns, method) : Site.Call(service, Ns, method, new XElement("companyid", companyid));
            if (r.Item1 != 500 || Site.Fault(r.Item2) == null)
                Assert.StartsWith(r.Item1 + " - ", (string)r.Item2.Elements().Single());
            return r.Item1;
        }

        [Theory]
        [InlineData("Probe.asmx")]
        [InlineData("PipSoapProbe.asmx")]
        public void HealthProbeAnswersByCompanyState(string service)
        {
            Assert.Equal(200, Status(service, "Api", null));
            Assert.Equal(200, Status(service, "Database", site.CompanyID));
            Assert.Equal(200, Status(service, "Version", site.CompanyID));
            Assert.Equal(500, Status(service, "Database", "NOSUCHCO"));
            Assert.Equal(400, Status(service, "Database", ""));
            Assert.Equal(502, Status(service, "Version", site.OldCompanyID));
            Assert.Equal(200, Status(service, "Database", site.OldCompanyID));
        }

        [Theory]
        [InlineData("Probe.asmx")]
        [InlineData("PipSoapProbe.asmx")]
        public void LicenseProbeRefusesWithoutKey(string service)
        {
            Assert.Equal(401, Status(service, "License", site.CompanyID));
            Assert.Equal(400, Status(service, "License", " "));
        }
    }
}
