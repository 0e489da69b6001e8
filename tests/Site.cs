using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The running program (started by test.sh) and the companies the tests work on.</summary>
    public class Site
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string Url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("PIP_PORT") ?? "8087") + "/";
        public const string User = "admin", Password = "Secret1";
        public static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        public readonly string CompanyID, OldCompanyID;

        public Site()
        {
            CompanyID = CreateCompany("1.0.0");
            OldCompanyID = CreateCompany("0.9.0");
        }

        public static SqlConnection Open(string database)
        {
            string server = System.Configuration.ConfigurationManager.AppSettings["DatabaseServer"];
            string password = Environment.GetEnvironmentVariable("PIP_SQL_PASSWORD") ?? "PipStandIn1";
            var con = new SqlConnection("Data Source=" + server + ";Initial Catalog=" + database + ";User ID=sa;Password=" + password + ";Pooling=false");
            con.Open();
            return con;
        }

        public static void Exec(SqlConnection con, string sql)
        {
            using (var cmd = new SqlCommand(sql, con)) cmd.ExecuteNonQuery();
        }

        public static object Scalar(string database, string sql)
        {
            using (var con = Open(database))
            using (var cmd = new SqlCommand(sql, con)) return cmd.ExecuteScalar();
        }

        /// <summary>A new company database from db/Company.sql, with the admin user, listed in CoSystem.</summary>
        public static string CreateCompany(string version)
        {
            string id = "T" + Guid.NewGuid().ToString("N").Substring(0, 8), db = "pip_" + id;
            using (var con = Open("master")) Exec(con, "CREATE DATABASE " + db);
            using (var con = Open(db))
            {
                foreach (string script in new[] { Path.Combine(Root, "db/Company.sql") }.Concat(Directory.GetFiles(Path.Combine(Root, "db/procs"), "*.sql").OrderBy(f => f, StringComparer.Ordinal)))
                    foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        if (batch.Trim().Length > 0) Exec(con, batch);
                Exec(con, "UPDATE CoVersion SET Version = '" + version + "'");
                Exec(con, "INSERT INTO CoUsers (UserID, UserName, Password, Active, IsAdmin) VALUES ('" + User + "', 'Administrator', '" + Hash(User, Password) + "', 1, 1)");
            }
            using (var con = Open("CoSystem")) Exec(con, "INSERT INTO CoCompanies (CompanyID, DBName) VALUES ('" + id + "', '" + db + "')");
            return id;
        }

        public static string Hash(string user, string password)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(user.ToLowerInvariant() + ":" + password)).Select(b => b.ToString("X2")));
        }

        public XElement Auth(string user = User, string password = Password, string company = null, string name = "Auth", string version = "20.1")
        {
            return new XElement(name, new XElement("User", user), new XElement("Password", password), new XElement("CompanyID", company ?? CompanyID), new XElement("Version", version));
        }

        /// <summary>Calls a web method with SOAP 1.1; returns the HTTP status and the method's response element or the soap:Fault.</summary>
        public static Tuple<int, XElement> Call(string service, string ns, string method, params object[] args)
        {
            XNamespace n = ns;
            var body = new XElement(n + method, args.Select(a => Qualify(a, n)));
            var envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName), new XElement(Soap + "Body", body)));
            var request = (HttpWebRequest)WebRequest.Create(Url + service);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + ns + (ns.EndsWith("/") ? "" : "/") + method + "\"");
            request.Timeout = 120000;
            byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            using (var s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string text = reader.ReadToEnd();
                XElement result = text.StartsWith("<") ? XDocument.Parse(text).Root.Element(Soap + "Body").Elements().First() : new XElement("Text", text);
                return Tuple.Create((int)response.StatusCode, result);
            }
        }

        static object Qualify(object arg, XNamespace n)
        {
            var e = arg as XElement;
            if (e == null) return arg;
            if (e.Elements().Any(c => c.Name.NamespaceName == "http://www.w3.org/2001/XMLSchema"))
                return new XElement(n + e.Name.LocalName, e.Nodes());
            var copy = new XElement(n + e.Name.LocalName, e.Attributes(), e.Nodes().Select(c => Qualify(c, n)));
            return copy;
        }

        /// <summary>The values of the descendants named name (the Value child of a WSTypes _ex element).</summary>
        public static string[] Values(XElement root, string name)
        {
            return root.Descendants().Where(e => e.Name.LocalName == name)
                .Select(e => e.Elements().Where(c => c.Name.LocalName == "Value").Select(c => c.Value).DefaultIfEmpty(e.Value).First()).ToArray();
        }

        public static string Fault(XElement result)
        {
            if (result.Name != Soap + "Fault") return null;
            string text = (string)result.Element("faultstring");
            var inner = Regex.Match(text, @"---> [\w.]+: (.*)");
            return inner.Success ? inner.Groups[1].Value.Trim() : text;
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site> { }
}
