using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>PublicAPIService: contacts (P04), users (P05), customers (P06), charge accounts (P07) and sales reps (P30).</summary>
    [Collection("site")]
    public class CustomerTests
    {
        readonly Site site;
        readonly string db;
        public CustomerTests(Site site) { this.site = site; db = "pip_" + site.CompanyID; }

        static XElement S(string name, object value) { return new XElement(name, new XElement("Value", value)); }
        static XElement Code(string name, string code) { return new XElement(name, new XElement("Code", new XElement("Value", code))); }
        static XElement Id(string name, object id) { return new XElement(name, new XElement("ID", new XElement("Value", id))); }

        Tuple<int, XElement> Raw(string method, object[] args)
        {
            return Site.Call("PublicAPIService.asmx", ServiceTests.Api, method, new object[] { site.Auth() }.Concat(args).ToArray());
        }

        XElement Call(string method, params object[] args)
        {
            var r = Raw(method, args);
            Assert.True(Site.Fault(r.Item2) == null, Site.Fault(r.Item2));
            return r.Item2;
        }

        string Fault(string method, params object[] args) { return Site.Fault(Raw(method, args).Item2); }

        static string V(XElement e, string name) { return Site.Values(e, name).FirstOrDefault(); }

        /// <summary>The codes of the eaCodeType descendants named name.</summary>
        static string[] Codes(XElement e, string name)
        {
            return e.Descendants().Where(x => x.Name.LocalName == name)
                .Select(x => x.Elements().Where(c => c.Name.LocalName == "Code").Elements().First(c => c.Name.LocalName == "Value").Value).ToArray();
        }

        static string[] Ids(XElement e, string name)
        {
            return e.Descendants().Where(x => x.Name.LocalName == name)
                .Select(x => x.Elements().Where(c => c.Name.LocalName == "ID").Elements().First(c => c.Name.LocalName == "Value").Value).ToArray();
        }

        string AddCustomer(string number, string name, params object[] fields)
        {
            var r = Call("addCustomer", new XElement("customer", Code("CustomerNumber", number), S("CustomerName", name), fields));
            return Codes(r, "addCustomerResult").Single();
        }

        int CustomerID(string number) { return Convert.ToInt32(Site.Scalar(db, "SELECT CustomerID FROM ARCustomers WHERE CustomerNumber = '" + number + "'")); }

        [Fact]
        public void CustomersAreAddedReadAndSaved()
        {
            Site.Scalar(db, "INSERT INTO ShAttributes (ShAttributeID, AttributeName) VALUES (4401, 'CU4Region')");
            Site.Scalar(db, "INSERT INTO GLBranches (BranchID, BranchNumber, BranchName) VALUES (4402, 'CU4BR', 'Customers branch')");
            string number = AddCustomer("CU4A", "Alpha Copiers", S("Address", "1 Main St"), S("City", "Springfield"), S("Phone1", "555-0100"),
                S("Prospect", true), Code("BranchNumber", "CU4BR"),
                new XElement("CustomProperties", new XElement("CustomProperty", new XElement("Name", "CU4Region"), new XElement("Value", "North"))));
            Assert.Equal("CU4A", number);
            var c = Call("getCustomer", Code("CustomerNumber", "CU4A"));
            Assert.Equal(new[] { "Alpha Copiers", "1 Main St", "Springfield", "555-0100", "true", "true" },
                new[] { "CustomerName", "Address", "City", "Phone1", "Prospect", "Active" }.Select(f => V(c, f)));
            Assert.Equal("CU4BR", Codes(c, "BranchNumber").Single());
            Assert.Equal("North", V(c, "CustomProperty"));
            AddCustomer("CU4B", "Bravo Copiers", Id("BranchNumber", 4402));
            Assert.Equal("CU4BR", Codes(Call("getCustomer", Code("CustomerNumber", "CU4B")), "BranchNumber").Single());

            // Without a number the procedure numbers the customer (its id) and the caller reads the number back.
            string auto = AddCustomer("", "Beta Imaging Ltd");
            Assert.Equal(CustomerID(auto).ToString(), auto);

            string contact = Codes(Call("addContact", new XElement("contact", Code("ContactNumber", "CU4C0"), S("PrefFullName", "Ann Alpha"))), "addContactResult").Single();
            var saved = Call("saveCustomer", new XElement("customer", Code("CustomerNumber", "CU4A"), S("CustomerName", "Alpha Copiers Inc"), S("Active", false), Code("OnHoldCode", "BadSync"),
                Code("ARContact", contact), new XElement("CustomProperties", new XElement("CustomProperty", new XElement("Name", "CU4Region"), new XElement("Value", "South")))));
            Assert.Equal("CU4A", Codes(saved, "saveCustomerResult").Single());
            c = Call("getCustomer", Id("CustomerNumber", CustomerID("CU4A")));
            Assert.Equal(new[] { "Alpha Copiers Inc", "false", "1 Main St", "South" }, new[] { "CustomerName", "Active", "Address", "CustomProperty" }.Select(f => V(c, f)));
            Assert.Equal("CU4C0", Codes(c, "ARContact").Single());
            Assert.Equal(new[] { "BadSync", "true" }, new[] { Codes(c, "OnHoldCode").Single(), V(c, "OnHold") });
            Call("saveCustomer", new XElement("customer", Code("CustomerNumber", "CU4A"), Code("OnHoldCode", "")));
            Assert.Equal("false", V(Call("getCustomer", Code("CustomerNumber", "CU4A")), "OnHold"));
            Assert.Equal("admin", Site.Scalar(db, "SELECT UpdatorID FROM ARCustomers WHERE CustomerNumber = 'CU4A'"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar(db, "SELECT COUNT(*) FROM ARCustomerCustomProperties WHERE CustomerID = " + CustomerID("CU4A"))));

            Assert.Equal("CU4A", Codes(Call("GetCustomerByCustomAttribute", Code("attribute", "CU4Region"), new XElement("attributeValue", "South")), "CustomerNumber").First());
            Assert.Equal("true", V(Call("ExistsCustomer", Code("CustomerNumber", "CU4A")), "ExistsCustomerResult"));
            Assert.Equal("false", V(Call("ExistsCustomer", Code("CustomerNumber", "CU4NONE")), "ExistsCustomerResult"));
        }

        [Fact]
        public void CustomerListsAndSearches()
        {
            AddCustomer("CU4L1", "Lima Office Supply");
            AddCustomer("CU4L2", "Lima  office Services");
            var list = Call("getCustomerList", new XElement("TimeStamp", ""));
            Assert.Contains("CU4L1", Codes(list, "CustomerNumber"));
            Assert.Contains("CU4L2", Codes(list, "CustomerNumber"));
            var ids = new XElement("Customers", new XElement("Details", new[] { "CU4L1", "CU4L2" }.Select(n => new XElement("CustomerListDetail", Id("CustomerNumber", CustomerID(n))))));
            Assert.Equal(new[] { "Lima Office Supply", "Lima  office Services" }, Site.Values(Call("getCustomerDataList", ids), "CustomerName"));
            Assert.Empty(Site.Values(Call("getCustomerDataList", new XElement("Customers", new XElement("Details", new XElement("CustomerListDetail", Code("CustomerNumber", "CU4L1"))))), "CustomerName"));
            // Case and spaces are ignored when searching by name.
            Assert.Equal(new[] { "CU4L1", "CU4L2" }, Codes(Call("getCustomersByName", new XElement("CustomerName", "LIMAOFFICE")), "CustomerNumber").OrderBy(n => n));

            Site.Scalar(db, "INSERT INTO GLBranches (BranchID, BranchNumber, MainBranch, CustomerID) VALUES (4403, 'CU4MAIN', 1, " + CustomerID("CU4L1") + ")");
            Assert.Equal("CU4L1", Codes(Call("getCompanyCustomer"), "CustomerNumber").Single());
        }

        [Fact]
        public void CustomersWithEquipmentOnContractOrMetersDue()
        {
            foreach (string n in new[] { "CU4E1", "CU4E2", "CU4E3" }) AddCustomer(n, "Equip " + n);
            // A contract line still running (E1), one that has ended (E2), an open line on a terminated contract (E3).
            Site.Scalar(db, "INSERT INTO SCContracts (ContractID, ContractNumber, CustomerID) VALUES (4401, 'CU4K1', " + CustomerID("CU4E1") + ")");
            Site.Scalar(db, "INSERT INTO SCContracts (ContractID, ContractNumber, CustomerID, Terminated) VALUES (4402, 'CU4K2', " + CustomerID("CU4E3") + ", 1)");
            Site.Scalar(db, "INSERT INTO SCContractDetails (ContractDetailID, ContractID, EquipmentID, LocationID, EndDate) VALUES (4401, 4401, 1, " + CustomerID("CU4E1") + ", DATEADD(day, 30, GETDATE()))");
            Site.Scalar(db, "INSERT INTO SCContractDetails (ContractDetailID, ContractID, EquipmentID, LocationID, EndDate) VALUES (4402, 4401, 2, " + CustomerID("CU4E2") + ", DATEADD(day, -30, GETDATE()))");
            Site.Scalar(db, "INSERT INTO SCContractDetails (ContractDetailID, ContractID, EquipmentID, LocationID) VALUES (4403, 4402, 3, " + CustomerID("CU4E3") + ")");
            var onContract = Codes(Call("getCustomersWithEquipOnContract"), "CustomerNumber");
            Assert.Contains("CU4E1", onContract);
            Assert.DoesNotContain("CU4E2", onContract);
            Assert.DoesNotContain("CU4E3", onContract);

            // E1's meter is due and unread, E2's due meter was read after its due date, E3's meter is not due yet.
            foreach (var e in new[] { Tuple.Create("CU4E1", 4401, -5, false), Tuple.Create("CU4E2", 4402, -5, true), Tuple.Create("CU4E3", 4403, 5, false) })
            {
                int equipment = Convert.ToInt32(Site.Scalar(db, "INSERT INTO SCEquipments (EquipmentNumber, CustomerID, NextMeterReading) VALUES ('" + e.Item1 + "', "
                    + CustomerID(e.Item1) + ", DATEADD(day, " + e.Item3 + ", GETDATE())) SELECT SCOPE_IDENTITY()"));
                Site.Scalar(db, "INSERT INTO MTMeters (MeterID, EquipmentID, MeterTypeID) VALUES (" + e.Item2 + ", " + equipment + ", 1)");
                if (e.Item4)
                    Site.Scalar(db, "INSERT INTO MTMeterReadingGroups (ReadingDate, EquipmentID) VALUES (GETDATE(), " + equipment + ") "
                        + "INSERT INTO MTMeterReadings (MeterReadingGroupID, MeterID, Display) VALUES (SCOPE_IDENTITY(), " + e.Item2 + ", 100)");
            }
            var due = Codes(Call("getMeterDueCustomerList"), "CustomerNumber");
            Assert.Contains("CU4E1", due);
            Assert.DoesNotContain("CU4E2", due);
            Assert.DoesNotContain("CU4E3", due);
        }

        [Fact]
        public void CustomerMistakes()
        {
            AddCustomer("CU4X", "Xray Docs");
            Assert.Equal("Customer name is a required field you must supply to add a customer.", Fault("addCustomer", new XElement("customer", Code("CustomerNumber", "CU4Y"))));
            Assert.Equal("Customer number CU4X already exists.", Fault("addCustomer", new XElement("customer", Code("CustomerNumber", "CU4X"), S("CustomerName", "Again"))));
            Assert.Equal("Customer not identified.  Invalid Code (CU4NONE) specified.", Fault("addCustomer", new XElement("customer", S("CustomerName", "Orphan"), Code("BillToNumber", "CU4NONE"))));
            Assert.Equal("WS_Customer.getCustomer, Customer not identified.  Invalid Code (CU4NONE) specified.", Fault("getCustomer", Code("CustomerNumber", "CU4NONE")));
            Assert.Equal(0, Convert.ToInt32(Site.Scalar(db, "SELECT COUNT(*) FROM ARCustomers WHERE CustomerName IN ('Again', 'Orphan') OR CustomerNumber = 'CU4Y'")));
        }

        [Fact]
        public void ContactsAreAddedReadAndSaved()
        {
            AddCustomer("CU4P", "Papa Printing");
            string first = Codes(Call("addContact", new XElement("contact", Code("ContactNumber", "CU4C1"), Code("CustomerNumber", "CU4P"), S("FirstName", "Pat"),
                S("LastName", "Papa"), S("PrefFullName", "Pat Papa"), S("Email", "pat@papa.example"), S("EmailType", "HTML"), S("Active", true))), "addContactResult").Single();
            string second = Codes(Call("addContact", new XElement("contact", Code("CustomerNumber", "CU4P"), S("LastName", "Quinn"), S("PrefFullName", "Quinn"))), "addContactResult").Single();
            Assert.Equal("CU4C1", first);
            Assert.Equal(Site.Scalar(db, "SELECT CONVERT(nvarchar(32), ContactID) FROM CMContacts WHERE LastName = 'Quinn'"), second);

            var c = Call("getContact", Code("ContactNumber", "CU4C1"));
            Assert.Equal(new[] { "Pat", "Papa", "Pat Papa", "pat@papa.example", "HTML", "true", "Papa Printing" },
                new[] { "FirstName", "LastName", "PrefFullName", "Email", "EmailType", "Active", "CustomerName" }.Select(f => V(c, f)));
            Assert.Equal("CU4P", Codes(c, "CustomerNumber").Single());

            Assert.Equal("CU4C1", Codes(Call("saveContact", new XElement("Contact", Code("ContactNumber", "CU4C1"), S("City", "Boston"), S("Active", false))), "saveContactResult").Single());
            c = Call("getContact", Code("ContactNumber", "CU4C1"));
            Assert.Equal(new[] { "Boston", "false", "Pat" }, new[] { "City", "Active", "FirstName" }.Select(f => V(c, f)));
            Site.Scalar(db, "INSERT INTO SHAgents (AgentID, AgentNumber) VALUES (4405, 'CU4R5') INSERT INTO CMContactMethods (ContactMethodID, ContactMethod) VALUES (4401, 'CU4Fax')");
            Call("saveContact", new XElement("Contact", Code("ContactNumber", "CU4C1"), S("Remarks", "Call first"), Code("SalesRep", "CU4R5"), Id("PreferredContactMethod", 4401), S("IncludeMeterInstructions", true), S("EmailType", "Plain Text")));
            c = Call("getContact", Code("ContactNumber", "CU4C1"));
            Assert.Equal(new[] { "Call first", "true", "Plain Text", "CU4R5", "CU4Fax" }, new[] { "Remarks", "IncludeMeterInstructions", "EmailType" }.Select(f => V(c, f))
                .Concat(new[] { Codes(c, "SalesRep").Single(), Codes(c, "PreferredContactMethod").Single() }));

            Assert.Equal(new[] { "CU4C1", second }, Codes(Call("getContactListForCustomer", new XElement("TimeStamp", ""), Code("CustomerNumber", "CU4P")), "ContactNumber"));
            var all = Codes(Call("getContactList", new XElement("TimeStamp", "")), "ContactNumber");
            Assert.Contains("CU4C1", all);
            Assert.Contains(second, all);
            var ids = new XElement("Contacts", new XElement("Details", new[] { "CU4C1", second }.Select(n =>
                new XElement("ContactListDetail", Id("ContactNumber", Site.Scalar(db, "SELECT ContactID FROM CMContacts WHERE ContactNumber = '" + n + "'"))))));
            Assert.Equal(new[] { "Pat Papa", "Quinn" }, Site.Values(Call("getContactDataList", ids, new XElement("TimeStamp", "")), "PrefFullName"));
            Assert.Empty(Site.Values(Call("getContactDataList", new XElement("Contacts", new XElement("Details", new XElement("ContactListDetail", Code("ContactNumber", "CU4C1")))), new XElement("TimeStamp", "")), "PrefFullName"));
            Assert.Empty(Site.Values(Call("getContactDataList", new XElement("Contacts"), new XElement("TimeStamp", "")), "PrefFullName"));

            Assert.Equal("{PrefFullName is a required field you must supply to add a contact.", Fault("addContact", new XElement("contact", S("LastName", "Nobody"))));
            Assert.Equal("Contact number CU4C1 already exists.", Fault("addContact", new XElement("contact", Code("ContactNumber", "CU4C1"), S("PrefFullName", "Again"))));
            Assert.Equal("Customer not identified.  Invalid Code (CU4NONE) specified.", Fault("addContact", new XElement("contact", Code("CustomerNumber", "CU4NONE"), S("PrefFullName", "Lost"))));
            Assert.Equal("Contact not identified.  Invalid Code (CU4NONE) specified.", Fault("getContact", Code("ContactNumber", "CU4NONE")));
        }

        [Fact]
        public void UsersAndSalesReps()
        {
            Site.Scalar(db, "INSERT INTO CoUsers (UserID, UserName, Active) VALUES ('cu4rep', 'Rep User', 0)");
            Site.Scalar(db, "INSERT INTO SHAgents (AgentID, AgentNumber, FirstName, LastName, PrefFullName, Email, City, UserID) VALUES (4401, 'CU4R1', 'Rita', 'Rep', 'Rita Rep', 'rita@rep.example', 'Salem', 'cu4rep')");
            Site.Scalar(db, "INSERT INTO SHAgents (AgentID, AgentNumber, LastName, Active) VALUES (4402, 'CU4R2', 'Retired', 0)");
            Site.Scalar(db, "INSERT INTO SHAgents (AgentID, AgentNumber, LastName) VALUES (4403, 'CU4T1', 'Technician')");
            Site.Scalar(db, "INSERT INTO ARSalesReps (SalesRepID, Active) VALUES (4401, 1) INSERT INTO ARSalesReps (SalesRepID, Active) VALUES (4402, 0)");

            var user = Call("getUser", Code("userName", "cu4rep"));
            Assert.Equal(new[] { "cu4rep", "Rita", "Rep", "Rita Rep", "rita@rep.example", "false" },
                new[] { "Username", "FirstName", "LastName", "PreferredName", "EmailAddress", "Active" }.Select(f => V(user, f)));
            Assert.DoesNotContain("cu4rep", Site.Values(Call("getUserList", new XElement("TimeStamp", "")), "UserName"));

            // Agents that are not sales reps (technicians) are not listed.
            var reps = Call("getSalesRepList", new XElement("TimeStamp", ""));
            Assert.Contains("CU4R1", Codes(reps, "AgentNumber"));
            Assert.Contains("CU4R2", Codes(reps, "AgentNumber"));
            Assert.DoesNotContain("CU4T1", Codes(reps, "AgentNumber"));
            var rep = Call("getSalesRep", Code("SalesRep", "CU4R1"));
            Assert.Equal(new[] { "Rita", "Rep", "Salem", "cu4rep", "true" }, new[] { "FirstName", "LastName", "City", "UserID", "Active" }.Select(f => V(rep, f)));
            Assert.Equal("WS_Sales.getSalesRep, SalesRep not identified.  Invalid Code (CU4NONE) specified.", Fault("getSalesRep", Code("SalesRep", "CU4NONE")));
        }

        XElement Card(string masked, string token, params object[] fields)
        {
            return new XElement("CAData", Code("CustomerNumber", "CU4V"), Code("ChargeAccountType", "CU4Visa"), S("MaskedCardNumber", masked), S("VaultToken", token), S("VaultID", 7), fields);
        }

        [Fact]
        public void ChargeAccountsAreAddedAndRead()
        {
            AddCustomer("CU4V", "Victor Vending");
            Site.Scalar(db, "INSERT INTO ARChargeAccountTypes (ChargeAccountTypeID, [Type]) VALUES (4401, 'CU4Visa')");
            string first = Codes(Call("addChargeAccount", Card("XXXX1111", "tok-1", S("Name", "Victor V"), S("City", "Dover"), S("Active", true), S("SecurityCode", "123"),
                new XElement("ExpDate", new XElement("Value", "2030-12-31T00:00:00"), new XElement("Valid", true)))), "addChargeAccountResult").Single();
            Assert.Equal("XXXX1111 - CU4Visa", first);
            // The vault token is kept only as its upper-case hex SHA-256.
            Assert.Equal(Sha("tok-1"), Site.Scalar(db, "SELECT BnCdNumber FROM ARChargeAccounts WHERE ChargeAccountInfo = '" + first + "'"));

            var ca = Call("getChargeAccount", Code("ChargeAccount", first));
            Assert.Equal(new[] { "XXXX1111", "Victor V", "Dover", "true", "" }, new[] { "MaskedCardNumber", "Name", "City", "Active", "SecurityCode" }.Select(f => V(ca, f)));
            Assert.Equal(new[] { "CU4Visa", "CU4V" }, new[] { "ChargeAccountType", "CustomerNumber" }.Select(f => Codes(ca, f).Single()));
            Assert.Equal("2030-12-31T00:00:00", V(ca, "ExpDate"));

            string second = Codes(Call("addChargeAccount", Card("XXXX2222", "tok-2")), "addChargeAccountResult").Single();
            // The same card (token) again finds the account it already has.
            Assert.Equal(first, Codes(Call("addChargeAccount", Card("XXXX1111", "tok-1", S("SecurityCode", "456"))), "addChargeAccountResult").Single());
            // A card security code is not kept.
            Assert.Equal("", Site.Scalar(db, "SELECT SecurityCode FROM ARChargeAccounts WHERE ChargeAccountInfo = '" + first + "'"));
            Assert.Equal(new[] { first, second }, Codes(Call("getChargeAccountListForCustomer", new XElement("TimeStamp", ""), Code("CustomerNumber", "CU4V")), "ChargeAccount"));

            Assert.Equal("{MaskedCardNumber is a required field you must supply to addChargeAccount.", Fault("addChargeAccount", new XElement("CAData", Code("CustomerNumber", "CU4V"))));
            Assert.Equal("{MaskedCardNumber contains too many digits to be a masked card number.", Fault("addChargeAccount", Card("4111111111111111", "tok-3")));
            Assert.Equal("{ChargeAccountType is a required field you must supply to addChargeAccount.", Fault("addChargeAccount", new XElement("CAData", S("MaskedCardNumber", "XXXX3333"))));
            Assert.Equal("{CustomerNumber is a required field you must supply to add a ChargeAccount.", Fault("addChargeAccount", new XElement("CAData", Code("ChargeAccountType", "CU4Visa"), S("MaskedCardNumber", "XXXX3333"))));
            Assert.Equal(2, Convert.ToInt32(Site.Scalar(db, "SELECT COUNT(*) FROM ARChargeAccounts WHERE CustomerID = " + CustomerID("CU4V"))));
        }

        static string Sha(string s)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return string.Concat(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }
    }
}
