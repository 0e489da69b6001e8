using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>DQM: accounts, opportunities and quotes (Q03), configurations (Q04), rate cards and credit applications (Q05).</summary>
    [Collection("site")]
    public class DqmTests
    {
        readonly Site site;
        readonly string db;

        public DqmTests(Site site)
        {
            this.site = site; db = "pip_" + site.CompanyID;
            // customers, items, quotes and a supplier belong to other areas' APIs: made here with SQL
            Site.Scalar(db, "IF NOT EXISTS (SELECT * FROM ARCustomers WHERE CustomerNumber = 'Q13-C1') BEGIN " +
                "INSERT INTO ARCustomers (CustomerNumber, CustomerName, City, Active) VALUES ('Q13-C1', 'Q13 Account One', 'Springfield', 1) " +
                "INSERT INTO ARCustomers (CustomerNumber, CustomerName, City, Active) VALUES ('Q13-C2', 'Q13 Account Two', 'Shelbyville', 1) " +
                "INSERT INTO ARCustomers (CustomerNumber, CustomerName, Active) VALUES ('Q13-C3', 'Q13 Account Closed', 0) " +
                "INSERT INTO ICMakes (Make) VALUES ('Q13MAKE') " +
                "INSERT INTO ICModels (Model, MakeID) VALUES ('Q13MODEL', (SELECT MakeID FROM ICMakes WHERE Make = 'Q13MAKE')) " +
                "INSERT INTO ICItems (Item, Description, DefaultPrice) VALUES ('Q13-HOST', 'Q13 Copier', 2500) " +
                "INSERT INTO ICItems (Item, Description, DefaultPrice, Yield, ModelID) VALUES ('Q13-TONER', 'Q13 Toner', 80, 10000, (SELECT ModelID FROM ICModels WHERE Model = 'Q13MODEL')) " +
                "INSERT INTO ICItems (Item, Description, DefaultPrice) VALUES ('Q13-TRAY', 'Q13 Tray', 150) " +
                "INSERT INTO ICItems (Item, Description, DefaultPrice, Active) VALUES ('Q13-OLD', 'Q13 Old Tray', 90, 0) " +
                "INSERT INTO ICItemRelatedItems (ItemID, RelatedItemID, Yield) SELECT h.ItemID, r.ItemID, CASE WHEN r.Item = 'Q13-TONER' THEN 12000 ELSE 0 END " +
                "  FROM ICItems h, ICItems r WHERE h.Item = 'Q13-HOST' AND r.Item IN ('Q13-TONER', 'Q13-TRAY', 'Q13-OLD') " +
                "INSERT INTO APVendors (VendorNumber, VendorName) VALUES ('Q13-V', 'Q13 Supplies') " +
                "INSERT INTO ICItemVendors (ItemID, VendorID, MfgNumber) SELECT i.ItemID, v.VendorID, 'MFG13' FROM ICItems i, APVendors v WHERE i.Item = 'Q13-TONER' AND v.VendorNumber = 'Q13-V' " +
                "INSERT INTO SOQuotes (QuoteNumber, CustomerID, Description) SELECT 'Q13-1', CustomerID, 'Copier lease' FROM ARCustomers WHERE CustomerNumber = 'Q13-C1' " +
                "INSERT INTO SOQuotes (QuoteNumber, CustomerID, Description) SELECT 'Q13-2', CustomerID, 'Second floor' FROM ARCustomers WHERE CustomerNumber = 'Q13-C1' " +
                "INSERT INTO SOQuotes (QuoteNumber, CustomerID, Description, Active) SELECT 'Q13-3', CustomerID, 'Withdrawn', 0 FROM ARCustomers WHERE CustomerNumber = 'Q13-C1' " +
                "INSERT INTO SOQuoteDetails (QuoteID, DetailID, ItemID, Quantity, Price) SELECT q.QuoteID, 1, i.ItemID, 2, 2500 FROM SOQuotes q, ICItems i WHERE q.QuoteNumber = 'Q13-1' AND i.Item = 'Q13-HOST' " +
                "INSERT INTO SOQuoteDetails (QuoteID, DetailID, ItemID, Quantity, Price) SELECT q.QuoteID, 2, i.ItemID, 4, 80 FROM SOQuotes q, ICItems i WHERE q.QuoteNumber = 'Q13-1' AND i.Item = 'Q13-TONER' " +
                "END");
        }

        int Id(string sql) { return Convert.ToInt32(Site.Scalar(db, sql)); }
        int Quote(string number) { return Id("SELECT QuoteID FROM SOQuotes WHERE QuoteNumber = '" + number + "'"); }
        int Item(string item) { return Id("SELECT ItemID FROM ICItems WHERE Item = '" + item + "'"); }
        int Customer(string number) { return Id("SELECT CustomerID FROM ARCustomers WHERE CustomerNumber = '" + number + "'"); }

        Tuple<int, XElement> Raw(string method, params object[] args)
        {
            // these methods name their AuthInfo parameter auth, the others Auth
            bool lower = new[] { "GetAccounts", "GetOpportunities", "GetQuotes", "GetConfigurations", "GetSelectedConfigurationData", "SaveConfiguration" }.Contains(method);
            return Site.Call("DQM.asmx", ServiceTests.Dqm, method, new object[] { site.Auth(name: lower ? "auth" : "Auth") }.Concat(args).ToArray());
        }

        /// <summary>The method's result: its text, or its DataSet read from schema + diffgram (null when the method answered nothing).</summary>
        XElement Result(string method, params object[] args)
        {
            var r = Raw(method, args);
            Assert.True(Site.Fault(r.Item2) == null, Site.Fault(r.Item2));
            return r.Item2.Elements().FirstOrDefault();
        }

        DataSet Data(string method, params object[] args)
        {
            var e = Result(method, args);
            if (e == null || !e.HasElements) return null;
            var ds = new DataSet();
            ds.ReadXml(e.CreateReader(), XmlReadMode.Auto);
            return ds;
        }

        static string[] Column(DataTable t, string column) { return t.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray(); }

        [Fact]
        public void AccountsOpportunitiesAndQuotes()
        {
            var accounts = Data("GetAccounts").Tables["Accounts"];
            Assert.Equal(new[] { "Q13-C1", "Q13-C2" }, Column(accounts, "CustomerNumber").Where(n => n.StartsWith("Q13-")).OrderBy(n => n));
            Assert.Equal("Springfield", accounts.Select("CustomerNumber = 'Q13-C1'")[0]["City"]);

            var opportunities = Data("GetOpportunities", new XElement("accountID", "Q13-C1")).Tables["Opportunities"];
            Assert.Equal(new[] { "Q13-1", "Q13-2" }, Column(opportunities, "QuoteNumber"));
            Assert.Equal(5320m, Convert.ToDecimal(opportunities.Rows[0]["Total"]));

            int q1 = Quote("Q13-1");
            var quotes = Data("GetQuotes", new XElement("opprotunityID", q1)).Tables["Quotes"];
            Assert.Equal(new[] { "Copier lease" }, Column(quotes, "Description"));
            Assert.Equal("Q13 Account One", quotes.Rows[0]["CustomerName"]);

            var quote = Data("GetQuote", new XElement("QuoteId", q1));
            Assert.Equal("Q13-1", quote.Tables["Quote"].Rows[0]["QuoteNumber"]);
            Assert.Equal(new[] { "Q13-HOST", "Q13-TONER" }, Column(quote.Tables["QuoteDetails"], "Item"));
            Assert.Equal(new[] { "5000", "320" }, Column(quote.Tables["QuoteDetails"], "Amount").Select(a => Convert.ToDecimal(a).ToString("0")));

            Site.Scalar(db, "DELETE FROM DQMConfigurationDetails WHERE ConfigID IN (SELECT ConfigID FROM DQMConfigurations WHERE QuoteID = " + q1 + ") " +
                "DELETE FROM DQMConfigurations WHERE QuoteID = " + q1 + " " +
                "INSERT INTO DQMConfigurations (QuoteID, HostDetailID, HostItemID, Quantity) VALUES (" + q1 + ", 1, " + Item("Q13-HOST") + ", 2) " +
                "INSERT INTO DQMConfigurationDetails (ConfigID, DetailID, ItemID, Quantity, Price) VALUES (SCOPE_IDENTITY(), 1, " + Item("Q13-TRAY") + ", 1, 150)");
            var details = Data("GetConfigQuoteDetails", new XElement("QuoteId", q1));
            Assert.Equal(new[] { "Q13-HOST" }, Column(details.Tables["Configurations"], "HostItem"));
            Assert.Equal(new[] { "Q13-TRAY" }, Column(details.Tables["ConfigurationDetails"], "Item"));
        }

        [Fact]
        public void ConfigurationsAreSavedOntoQuoteLines()
        {
            int q2 = Quote("Q13-2"), host = Item("Q13-HOST");
            Site.Scalar(db, "IF NOT EXISTS (SELECT * FROM SOQuoteDetails WHERE QuoteID = " + q2 + ") " +
                "INSERT INTO SOQuoteDetails (QuoteID, DetailID, ItemID, Quantity, Price) VALUES (" + q2 + ", 1, " + host + ", 1, 2500)");

            var data = Data("GetSelectedConfigurationData", new XElement("hostItemID", host)).Tables["ConfigurationData"];
            Assert.Equal(new[] { "Q13-TONER", "Q13-TRAY" }, Column(data, "Item"));
            Assert.Equal(new[] { "12000", "0" }, Column(data, "Yield"));
            Assert.Equal(new[] { "80", "150" }, Column(data, "Price"));

            data.Rows[0]["Quantity"] = 3;
            data.Rows[1]["Quantity"] = 1;
            data.Rows[1]["Price"] = 140;
            string configID = Result("SaveConfiguration", TableArg("configuration", data), new XElement("quoteID", q2), new XElement("configID", 0),
                new XElement("hostDetailID", 1), new XElement("quantity", 1)).Value;
            Assert.Equal(configID, Convert.ToString(Site.Scalar(db, "SELECT MAX(ConfigID) FROM DQMConfigurations WHERE QuoteID = " + q2)));

            var configs = Data("GetConfigurations").Tables["Configurations"];
            Assert.Equal("Q13-2", configs.Select("ConfigID = " + configID)[0]["QuoteNumber"]);
            var lines = Data("GetConfigQuoteDetails", new XElement("QuoteId", q2)).Tables["ConfigurationDetails"];
            Assert.Equal(new[] { "Q13-TONER:3:80", "Q13-TRAY:1:140" }, lines.Rows.Cast<DataRow>().Select(r => r["Item"] + ":" + r["Quantity"] + ":" + Convert.ToDecimal(r["Price"]).ToString("0")));

            // saving configuration configID again replaces its lines
            data.Rows.RemoveAt(1);
            Assert.Equal(configID, Result("SaveConfiguration", TableArg("configuration", data), new XElement("quoteID", q2), new XElement("configID", configID),
                new XElement("hostDetailID", 1), new XElement("quantity", 2)).Value);
            Assert.Equal(1, Id("SELECT COUNT(*) FROM DQMConfigurationDetails WHERE ConfigID = " + configID));
            Assert.Equal(2, Id("SELECT Quantity FROM DQMConfigurations WHERE ConfigID = " + configID));

            var price = Data("GetSupplyItemPrice", new XElement("VendorNo", "Q13-V"), new XElement("MfgNo", "MFG13"), new XElement("Make", "Q13MAKE"), new XElement("Model", "Q13MODEL")).Tables["SupplyItemPrice"];
            Assert.Equal(new[] { "Q13-TONER:80" }, price.Rows.Cast<DataRow>().Select(r => r["Item"] + ":" + r["Price"]));
        }

        static XElement TableArg(string name, DataTable table)
        {
            var schema = new StringWriter();
            var diffgram = new StringWriter();
            table.WriteXmlSchema(schema);
            table.WriteXml(diffgram, XmlWriteMode.DiffGram);
            return new XElement(name, XElement.Parse(schema.ToString()), XElement.Parse(diffgram.ToString()));
        }

        [Fact]
        public void RateCardsAndCreditApplications()
        {
            int q1 = Quote("Q13-1");
            Func<int, int, double, XElement> card = (id, term, rate) => new XElement("RateCard", new XElement("RateCardID", id), new XElement("QuoteID", q1),
                new XElement("LeaseOptionDetailID", 7), new XElement("Term", term), new XElement("Rate", rate), new XElement("Amount", 5320));
            string c36 = Result("SaveRateCard", card(0, 36, 0.0321)).Value;
            string c60 = Result("SaveRateCard", card(0, 60, 0.0215)).Value;
            Assert.Equal(c60, Result("SaveRateCard", card(int.Parse(c60), 60, 0.0209)).Value);
            var cards = Data("GetRateCardForQuote", new XElement("QuoteId", q1), new XElement("LeaseOptionDetailID", 7)).Tables["RateCard"];
            Assert.Equal(new[] { c36 + ":36:0.0321", c60 + ":60:0.0209" }, cards.Rows.Cast<DataRow>().Select(r => r["RateCardID"] + ":" + r["Term"] + ":" + r["Rate"]));

            int customer = Customer("Q13-C1");
            string app = Result("SaveCreditApp", new XElement("CreditApp", new XElement("CreditAppID", 0), new XElement("CustomerID", customer),
                new XElement("QuoteID", q1), new XElement("Amount", 5320), new XElement("Term", 60), new XElement("Status", "Submitted"))).Value;
            Assert.Equal("Submitted:5320:60", Site.Scalar(db, "SELECT Status + ':' + CONVERT(nvarchar, CONVERT(int, Amount)) + ':' + CONVERT(nvarchar, Term) FROM DQMCreditApps WHERE CreditAppID = " + app));
            Assert.Equal(app, Result("SaveCreditAppStatus", new XElement("CreditApp", new XElement("CreditAppID", app), new XElement("Status", "Approved"))).Value);
            Assert.Equal("Approved:5320:60", Site.Scalar(db, "SELECT Status + ':' + CONVERT(nvarchar, CONVERT(int, Amount)) + ':' + CONVERT(nvarchar, Term) FROM DQMCreditApps WHERE CreditAppID = " + app));
        }

        [Fact]
        public void UnknownQuotesCustomersAndItemsAreRefused()
        {
            int q1 = Quote("Q13-1"), q2 = Quote("Q13-2");
            Assert.Equal("WS_DQM.GetQuote, SalesQuote not identified.  Invalid ID (987654) specified.", Site.Fault(Raw("GetQuote", new XElement("QuoteId", 987654)).Item2));
            Assert.Equal("WS_DQM.getConfigQuoteDetails, SalesQuote not identified.  Invalid ID (987654) specified.", Site.Fault(Raw("GetConfigQuoteDetails", new XElement("QuoteId", 987654)).Item2));
            Assert.Equal("WS_DQM.getRateCardForQuote, SalesQuote not identified.  Invalid ID (987654) specified.",
                Site.Fault(Raw("GetRateCardForQuote", new XElement("QuoteId", 987654), new XElement("LeaseOptionDetailID", 1)).Item2));
            // the account, opportunity and configuration calls answer nothing when they fail
            Assert.Null(Data("GetOpportunities", new XElement("accountID", "Q13-NONE")));
            Assert.Null(Data("GetQuotes", new XElement("opprotunityID", 987654)));

            var rows = new DataTable("configuration");
            rows.Columns.Add("ItemID", typeof(int)); rows.Columns.Add("Quantity", typeof(double)); rows.Columns.Add("Price", typeof(double));
            rows.Rows.Add(Item("Q13-TRAY"), 1, 150);
            int before = Id("SELECT COUNT(*) FROM DQMConfigurations");
            Assert.Null(Result("SaveConfiguration", TableArg("configuration", rows), new XElement("quoteID", q2), new XElement("configID", 0), new XElement("hostDetailID", 9), new XElement("quantity", 1)));
            rows.Rows.Add(987654, 1, 10);
            Assert.Null(Result("SaveConfiguration", TableArg("configuration", rows), new XElement("quoteID", q1), new XElement("configID", 0), new XElement("hostDetailID", 1), new XElement("quantity", 1)));
            Assert.Equal(before, Id("SELECT COUNT(*) FROM DQMConfigurations"));

            Func<int, int, XElement> card = (id, quote) => new XElement("RateCard", new XElement("RateCardID", id), new XElement("QuoteID", quote),
                new XElement("LeaseOptionDetailID", 8), new XElement("Term", 24), new XElement("Rate", 0.05), new XElement("Amount", 100));
            Assert.Equal("WS_DQM.SaveRateCard, SalesQuote not identified.  Invalid ID (987654) specified.", Site.Fault(Raw("SaveRateCard", card(0, 987654)).Item2));
            Assert.Equal("WS_DQM.SaveRateCard, Rate card 987654 does not exist.", Site.Fault(Raw("SaveRateCard", card(987654, q1)).Item2));

            Func<int, int, string, XElement> credit = (id, customer, status) => new XElement("CreditApp", new XElement("CreditAppID", id), new XElement("CustomerID", customer),
                new XElement("QuoteID", 0), new XElement("Amount", 1000), new XElement("Term", 12), new XElement("Status", status));
            Assert.Equal("WS_DQM.SaveCreditApp, Customer not identified.  Invalid ID (987654) specified.", Site.Fault(Raw("SaveCreditApp", credit(0, 987654, "New")).Item2));
            Assert.Equal("WS_DQM.SaveCreditAppStatus, Credit application 987654 does not exist.", Site.Fault(Raw("SaveCreditAppStatus", credit(987654, 0, "Approved")).Item2));
            // an application for no quote; saving it again with the same status keeps the status date
            int customer = Customer("Q13-C2");
            string app = Result("SaveCreditApp", credit(0, customer, "New")).Value;
            Assert.Equal(DBNull.Value, Site.Scalar(db, "SELECT QuoteID FROM DQMCreditApps WHERE CreditAppID = " + app));
            Site.Scalar(db, "UPDATE DQMCreditApps SET StatusDate = '2020-01-02' WHERE CreditAppID = " + app);
            Assert.Equal(app, Result("SaveCreditApp", credit(int.Parse(app), customer, "New")).Value);
            Assert.Equal(new DateTime(2020, 1, 2), Site.Scalar(db, "SELECT StatusDate FROM DQMCreditApps WHERE CreditAppID = " + app));
            Result("SaveCreditApp", credit(int.Parse(app), customer, "Declined"));
            Assert.NotEqual(new DateTime(2020, 1, 2), Site.Scalar(db, "SELECT StatusDate FROM DQMCreditApps WHERE CreditAppID = " + app));

            // a supply price needs the vendor's number, the manufacturer's number and (when given) the make and model
            Assert.Single(Data("GetSupplyItemPrice", new XElement("VendorNo", "Q13-V"), new XElement("MfgNo", "MFG13"), new XElement("Make", ""), new XElement("Model", "")).Tables[0].Rows.Cast<DataRow>());
            Assert.Empty(Data("GetSupplyItemPrice", new XElement("VendorNo", "Q13-V"), new XElement("MfgNo", "MFG13"), new XElement("Make", "Q13MAKE"), new XElement("Model", "OTHER")).Tables[0].Rows.Cast<DataRow>());
        }

        [Fact]
        public void CallsNeedTheUsersRights()
        {
            Site.Scalar(db, "INSERT INTO CoUsers (UserID, UserName, Password) VALUES ('dqm13', 'Quoter', '" + Site.Hash("dqm13", "Pw13") + "')");
            try { QuoterNeedsRights(); }
            finally { Site.Scalar(db, "DELETE FROM CoRights WHERE UserID = 'dqm13' DELETE FROM CoUsers WHERE UserID = 'dqm13'"); }
        }

        void QuoterNeedsRights()
        {
            var quoter = site.Auth(user: "dqm13", password: "Pw13");
            Func<string, XElement> quote = method => Site.Call("DQM.asmx", ServiceTests.Dqm, method, quoter, new XElement("QuoteId", Quote("Q13-1"))).Item2;
            Assert.Equal("WS_DQM.GetQuote, Insufficient rights for requested action.  (note: you need view rights to Sales Quotes to perform the requested action.)", Site.Fault(quote("GetQuote")));
            Assert.Equal("WS_DQM.GetQuote, Not authorized.  Incorrect user or password.",
                Site.Fault(Site.Call("DQM.asmx", ServiceTests.Dqm, "GetQuote", site.Auth(password: "wrong"), new XElement("QuoteId", 1)).Item2));
            Site.Scalar(db, "INSERT INTO CoRights (UserID, SecuredObjectID, Rights) VALUES ('dqm13', 'SOQuotes', 1)");
            Assert.Equal("Q13-1", Site.Values(quote("GetQuote"), "QuoteNumber").First());
            Assert.Contains("you need edit rights to Sales Quotes", Site.Fault(Site.Call("DQM.asmx", ServiceTests.Dqm, "SaveRateCard", quoter,
                new XElement("RateCard", new XElement("RateCardID", 0), new XElement("QuoteID", Quote("Q13-1")))).Item2));
        }
    }
}
