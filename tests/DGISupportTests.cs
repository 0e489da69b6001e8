using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    [Collection("site")]
    public class DGISupportTests
    {
        const string Ns = "http://fenrara.com/WebServices/DGISupport";
        readonly Site site;
        public DGISupportTests(Site site) { this.site = site; }

        /// <summary>The company id coded as validateAuth decodes it.</summary>
        static string AuthCode(string companyId)
        {
            int date = DateTime.Now.Year * 2 + DateTime.Now.Day * DateTime.Now.Month;
            string code = string.Concat(companyId.Select((c, i) => (i % 2 == 0 ? c + date : date - c).ToString("D4")));
            foreach (char d in date.ToString().Distinct())
                code = code.Replace(d, (char)(d + 20));
            return code;
        }

        Tuple<int, XElement> Call(string method, params object[] args)
        {
            return Site.Call("DGISupport.asmx", Ns, method, args.Concat(new object[] { new XElement("User", Site.User), new XElement("AuthCode", AuthCode(site.CompanyID)) }).ToArray());
        }

        static string Result(Tuple<int, XElement> r)
        {
            Assert.True(Site.Fault(r.Item2) == null, Site.Fault(r.Item2));
            return (string)r.Item2.Elements().FirstOrDefault();
        }

        static DataTable Table(XElement result)
        {
            var ds = new DataSet();
            ds.ReadXml(result.Elements().First().CreateReader(), XmlReadMode.Auto);
            return ds.Tables[0];
        }

        [Fact]
        public void ApiVersionAndAuthCode()
        {
            string version = Result(Site.Call("DGISupport.asmx", Ns, "getAPIVersion"));
            Assert.Contains("API Version:        1.0.0.0", version);
            Assert.Equal("true", Result(Site.Call("DGISupport.asmx", Ns, "validateAuth", new XElement("User", Site.User), new XElement("AuthCode", AuthCode(site.CompanyID)))));
            Assert.Equal("Authentication Failed!", Site.Fault(Site.Call("DGISupport.asmx", Ns, "validateAuth", new XElement("User", Site.User), new XElement("AuthCode", "pass")).Item2));
            Assert.Equal("Authentication Failed!", Site.Fault(Site.Call("DGISupport.asmx", Ns, "validateAuth", new XElement("User", Site.User), new XElement("AuthCode", AuthCode("NOSUCHCO"))).Item2));
        }

        [Fact]
        public void FilesInTheSiteFolder()
        {
            string name = "zz_" + site.CompanyID + ".txt";
            Assert.Equal("true", Result(Call("PutFile", new XElement("Filename", name), new XElement("fileIn", Convert.ToBase64String(Encoding.UTF8.GetBytes("one"))))));
            Assert.Equal("true", Result(Call("PutFile", new XElement("Filename", name), new XElement("fileIn", Convert.ToBase64String(Encoding.UTF8.GetBytes("two"))))));
            Assert.Equal("two", Encoding.UTF8.GetString(Convert.FromBase64String(Result(Call("GetFile", new XElement("Filename", name))))));
            var dir = Call("GetDir").Item2.Elements().First();
            Assert.Contains(dir.Descendants().Where(e => e.Name.LocalName == "Name"), e => e.Value == name);
            var deleted = Call("DeleteReplacedFiles", new XElement("DeleteBefore", DateTime.Now.AddDays(1).ToString("s"))).Item2.Descendants().Select(e => e.Value).ToList();
            Assert.Contains(deleted, f => Path.GetFileName(f).StartsWith(name + ".ReplacedOn"));
            Assert.Equal("true", Result(Call("DeleteFile", new XElement("Filename", name))));
            Assert.Equal("false", Result(Call("DeleteFile", new XElement("Filename", name))));
            Assert.False(File.Exists(Path.Combine(Site.Root, "001_binsource", name)));
        }

        [Fact]
        public void RunScriptThenQuery()
        {
            string name = "zz_" + site.CompanyID + ".sql";
            string script = "CREATE TABLE ZZScript (ID int NOT NULL, Name nvarchar(20) NOT NULL)\nGO\nINSERT INTO ZZScript (ID, Name) VALUES (7, 'seven')\nGO\n";
            Result(Call("PutFile", new XElement("Filename", name), new XElement("fileIn", Convert.ToBase64String(Encoding.UTF8.GetBytes(script)))));
            try
            {
                Assert.Equal("true", Result(Call("RunScript", new XElement("Filename", name), new XElement("CompanyID", site.CompanyID))));
                var r = Site.Call("DGISupport.asmx", Ns, "GetDSQuery", new XElement("sql", "SELECT ID, Name FROM ZZScript"), new XElement("CompanyID", site.CompanyID),
                    new XElement("User", Site.User), new XElement("AuthCode", AuthCode(site.CompanyID)), site.Auth());
                var table = Table(r.Item2);
                Assert.Equal("seven", table.Rows.Cast<DataRow>().Single()["Name"]);
            }
            finally
            {
                Call("DeleteFile", new XElement("Filename", name));
            }
        }

        [Fact]
        public void UpdateSettings()
        {
            Call("setAutomaticUpdatesMode", new XElement("newMode", "Notify"));
            Assert.Equal("Notify", Result(Call("getAutomaticUpdatesMode")));
            Assert.Equal("Bogus is not a valid Mode for Automatic Updates.", Site.Fault(Call("setAutomaticUpdatesMode", new XElement("newMode", "Bogus")).Item2));
            Assert.Equal("Notify", Result(Call("getAutomaticUpdatesMode")));
            Result(Call("setAutomaticUpdatesMode", new XElement("newMode", "Off")));

            string emails = Result(Call("getNotifyEmailList")), url = Result(Call("getPublicURL"));
            Result(Call("setNotifyEmailList", new XElement("newNotifyEmailList", "ops@example.com")));
            Result(Call("setPublicURL", new XElement("newPublicUrl", "http://127.0.0.1:9/pip")));
            Assert.Equal("ops@example.com", Result(Call("getNotifyEmailList")));
            Assert.Equal("http://127.0.0.1:9/pip", Result(Call("getPublicURL")));
            Result(Call("setNotifyEmailList", new XElement("newNotifyEmailList", emails)));
            Result(Call("setPublicURL", new XElement("newPublicUrl", url)));
        }

        [Fact]
        public void CompaniesToUpdateComeFromTheSettingsFile()
        {
            string original = Result(Call("GetFile", new XElement("Filename", "DGISupport.xml")));
            var xml = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(original)).TrimStart('\uFEFF'));
            xml.Descendants("CompaniesToUpdate").Single().Add(new XElement("Company", site.CompanyID));
            try
            {
                Result(Call("PutFile", new XElement("Filename", "DGISupport.xml"), new XElement("fileIn", Convert.ToBase64String(Encoding.UTF8.GetBytes(xml.ToString())))));
                var companies = Call("getCompaniesToUpdate").Item2.Descendants().Where(e => e.Name.LocalName == "string").Select(e => e.Value);
                Assert.Equal(new[] { site.CompanyID }, companies);
            }
            finally
            {
                Result(Call("PutFile", new XElement("Filename", "DGISupport.xml"), new XElement("fileIn", original)));
                Call("DeleteReplacedFiles", new XElement("DeleteBefore", DateTime.Now.AddDays(1).ToString("s")));
            }
        }

        [Fact]
        public void MasterNumbersReadAndWritten()
        {
            using (var con = Site.Open(Site.Scalar("CoSystem", "SELECT DBName FROM CoCompanies WHERE CompanyID = '" + site.CompanyID + "'").ToString()))
            {
                Site.Exec(con, "INSERT INTO APVendors (VendorNumber, VendorName) VALUES ('V100', 'Toner Supply')");
                Site.Exec(con, "INSERT INTO ICItems (Item, Description) VALUES ('I1', 'Drum')");
                Site.Exec(con, "INSERT INTO ICItems (Item, Description) VALUES ('I2', 'Toner')");
            }
            var columns = new XElement("columns", new XElement("string", "VendorID"), new XElement("string", "VendorNumber"), new XElement("string", "MasterID"), new XElement("string", "MasterNumber"));
            var info = Table(Site.Call("DGISupport.asmx", Ns, "GetInfo", columns, new XElement("tableName", "APVendors"), new XElement("wClause", "VendorNumber = 'V100'"), new XElement("reserved", ""), site.Auth(name: "auth")).Item2);
            Assert.Equal("APVendors", info.TableName);
            var row = info.Rows.Cast<DataRow>().Single();
            row["MasterID"] = 42;
            row["MasterNumber"] = "M-42";

            var related = new DataTable("ICItemRelatedItems");
            related.Columns.Add("ItemID", typeof(int));
            related.Columns.Add("RelatedItemID", typeof(int));
            related.Rows.Add(1, 2);
            var ds = new DataSet("Update");
            ds.Tables.Add(info.Copy());
            ds.Tables.Add(related);
            var schema = new StringWriter();
            var diffgram = new StringWriter();
            ds.WriteXmlSchema(schema);
            ds.WriteXml(diffgram, XmlWriteMode.DiffGram);
            var dsElement = new XElement("ds", XElement.Parse(schema.ToString()), XElement.Parse(diffgram.ToString()));

            Assert.Equal("Incorrect internal password.", Result(Site.Call("DGISupport.asmx", Ns, "UpdateInfo", dsElement, new XElement("reserved", "x"), site.Auth(name: "auth"))));
            Assert.Equal("", Result(Site.Call("DGISupport.asmx", Ns, "UpdateInfo", dsElement, new XElement("reserved", "test"), site.Auth(name: "auth"))) ?? "");
            string db = Site.Scalar("CoSystem", "SELECT DBName FROM CoCompanies WHERE CompanyID = '" + site.CompanyID + "'").ToString();
            Assert.Equal("M-42", Site.Scalar(db, "SELECT MasterNumber FROM APVendors WHERE VendorNumber = 'V100'"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar(db, "SELECT COUNT(*) FROM ICItemRelatedItems WHERE ItemID = 1 AND RelatedItemID = 2")));
        }
    }
}
