using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>PublicAPIService: vendors (P39) and the Vendor Connector vendor and ship-method maps (P40).</summary>
    [Collection("site")]
    public class VendorTests
    {
        readonly Site site;
        readonly string db;
        public VendorTests(Site site)
        {
            this.site = site; db = "pip_" + site.CompanyID;
            Site.Scalar(db, "IF NOT EXISTS (SELECT * FROM SHShipMethods WHERE ShipMethodID = 1101) BEGIN " +
                "INSERT INTO SHShipMethods (ShipMethodID, ShipMethod) VALUES (1101, 'V11GROUND') " +
                "INSERT INTO SHShipMethods (ShipMethodID, ShipMethod) VALUES (1102, 'V11AIR') " +
                "INSERT INTO SHTerms (TermID, Term) VALUES (1101, 'V11NET30') " +
                "INSERT INTO SHOnHoldCodes (OnHoldCodeID, OnHoldCode) VALUES (1101, 'V11DISPUTE') END");
        }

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

        static string[] Codes(XElement e, string name)
        {
            return e.Descendants().Where(x => x.Name.LocalName == name)
                .Select(x => x.Elements().Where(c => c.Name.LocalName == "Code").Elements().Where(c => c.Name.LocalName == "Value").Select(c => c.Value).FirstOrDefault()).ToArray();
        }

        string AddVendor(string number, string name, params object[] fields)
        {
            var r = Call("addVendor", new XElement("Vendor", Code("VendorNumber", number), S("Name", name), fields));
            return Codes(r, "VendorNumber").Single();
        }

        object Row(string column, string number) { return Site.Scalar(db, "SELECT " + column + " FROM APVendors WHERE VendorNumber = '" + number + "'"); }

        [Fact]
        public void VendorsAreAddedFoundAndSaved()
        {
            Assert.Equal("V11-A", AddVendor("V11-A", "V11 Acme Toner", S("Address", "1 Main St"), S("City", "Springfield"), S("Email", "toner@acme.example"),
                S("Active", "true"), S("CreditLimit", "5000"), S("Do1099", "true"), Id("Term", 1101), Id("ShipMethod", 1101), S("EIN", "12-345")));
            AddVendor("V11-B", "V11 Acme Paper", S("Active", "true"));

            var v = Call("getVendor", Code("VendorNumber", "V11-A"));
            Assert.Equal(new[] { "V11 Acme Toner", "1 Main St", "Springfield", "toner@acme.example", "true", "5000", "true", "12-345" },
                new[] { "Name", "Address", "City", "Email", "Active", "CreditLimit", "Do1099", "EIN" }.Select(n => V(v, n)));
            Assert.Equal(new[] { "V11NET30" }, Codes(v, "Term"));
            Assert.Equal(new[] { "V11GROUND" }, Codes(v, "ShipMethod"));
            Assert.Equal("admin", Row("CreatorID", "V11-A"));

            // by name: spaces and case are ignored
            Assert.Equal(new[] { "V11-A", "V11-B" }, Codes(Call("getVendorsByName", new XElement("VendorName", "v11acme")), "VendorNumber").OrderBy(c => c));
            Assert.Subset(Codes(Call("getVendorList", new XElement("TimeStamp", "")), "Vendor").ToHashSet(), new[] { "V11-A", "V11-B" }.ToHashSet());

            var saved = Call("saveVendor", new XElement("Vendor", Code("VendorNumber", "V11-A"), S("Name", "V11 Acme Toner West"), S("City", "Shelbyville"),
                S("Active", "true"), S("Hold", "true"), Code("OnHoldCode", "V11DISPUTE"), Code("ShipMethod", "V11AIR"), Code("Term", "V11NET30")));
            Assert.Equal(new[] { "V11-A" }, Codes(saved, "saveVendorResult"));
            v = Call("getVendor", Code("VendorNumber", "V11-A"));
            // fields the save leaves out keep what was stored
            Assert.Equal(new[] { "V11 Acme Toner West", "Shelbyville", "true", "5000", "1 Main St", "12-345", "true" },
                new[] { "Name", "City", "Hold", "CreditLimit", "Address", "EIN", "Do1099" }.Select(n => V(v, n)));
            Assert.Equal(new[] { "V11DISPUTE" }, Codes(v, "OnHoldCode"));
            Assert.Equal(new[] { "V11AIR" }, Codes(v, "ShipMethod"));
        }

        [Fact]
        public void VendorConnectorMapsAreSavedAndRead()
        {
            if (Row("VendorID", "V11-C") == null) { AddVendor("V11-C", "V11 Connector One"); AddVendor("V11-D", "V11 Connector Two"); }

            Call("setVendorShipMethod", Code("VendorNumber", "V11-C"), Code("ShipMethod", "V11AIR"));
            Assert.Equal(new[] { "V11AIR" }, Codes(Call("getVendorShipMethod", Code("VendorNumber", "V11-C")), "getVendorShipMethodResult"));

            Func<string, string, string, XElement> map = (ship, via, carrier) => new XElement("VendorMappedShipMethodData",
                Code("ShipMethod", ship), S("VCVendorName", "VC11"), S("VCShipVia", via), S("VCCarrier", carrier));
            Call("setMappedShipMethods", new XElement("shipMethods", map("V11GROUND", "GND", "UPS"), map("V11AIR", "AIR", "FedEx")), S("optVCVendorName", "VC11"));
            var maps = Call("getMappedShipMethods", S("optVCVendorName", "VC11"));
            Assert.Equal(new[] { "V11AIR", "V11GROUND" }, Codes(maps, "ShipMethod").OrderBy(c => c));
            Assert.Equal(new[] { "AIR", "GND" }, Site.Values(maps, "VCShipVia").OrderBy(c => c));
            Assert.Equal(2, Convert.ToInt32(Site.Scalar(db, "SELECT COUNT(*) FROM SHExportModulePOProcessorShipMethodMap WHERE POProcessorVendor = 'VC11'")));

            Call("saveMappedVendor", new XElement("Vendor", Code("EAVEndorNumber", "V11-C"), S("VCVendorName", "VC11 One"), S("optVCDefaultShipViaCode", "GND")));
            var m = Call("getMappedVendor", new XElement("VendorName", "VC11 One"));
            Assert.Equal(new[] { "V11-C" }, Codes(m, "EAVEndorNumber"));
            Assert.Equal(new[] { "V11 Connector One", "GND" }, new[] { "EAVendorName", "optVCDefaultShipViaCode" }.Select(n => V(m, n)));

            Func<string, string, XElement> match = (name, vc) => new XElement("VendorMappedData", S("EAVendorName", name), S("VCVendorName", vc));
            Call("saveMatchedVendor", new XElement("Vendor", new XElement("Details", match("V11 Connector One", "VC11 Uno"), match("V11 Connector Two", "VC11 Dos"))));
            var all = Call("getMatchedVendor").Descendants().Where(e => e.Name.LocalName == "VendorMappedData").ToArray();
            Assert.Equal("VC11 Uno", V(all.Single(d => Codes(d, "EAVEndorNumber")[0] == "V11-C"), "VCVendorName"));
            Assert.Equal("VC11 Dos", V(all.Single(d => Codes(d, "EAVEndorNumber")[0] == "V11-D"), "VCVendorName"));
        }

        [Fact]
        public void VendorRulesAndErrors()
        {
            if (Row("VendorID", "V11-E") == null) AddVendor("V11-E", "V11 Rules Vendor");
            Assert.Equal("{Name is a required field you must supply to add a Vendor.", Fault("addVendor", new XElement("Vendor", Code("VendorNumber", "V11-X"))));
            Assert.Contains("Vendor number V11-E already exists.", Fault("addVendor", new XElement("Vendor", Code("VendorNumber", "V11-E"), S("Name", "Again"))));
            // a vendor added without a number is numbered with its id
            string numbered = AddVendor("", "V11 Unnumbered");
            Assert.Equal(Convert.ToString(Row("VendorID", numbered)), numbered);

            Assert.Equal("Vendor not identified.  Invalid Code (V11-NONE) specified.", Fault("getVendor", Code("VendorNumber", "V11-NONE")));
            Assert.Contains("Vendor not identified.  Invalid Code (V11-NONE) specified.", Fault("saveVendor", new XElement("Vendor", Code("VendorNumber", "V11-NONE"), S("Name", "X"))));
            Assert.Contains("Invalid Code (V11NOSHIP) specified.", Fault("setVendorShipMethod", Code("VendorNumber", "V11-E"), Code("ShipMethod", "V11NOSHIP")));

            // a ship method given by neither ID nor code clears the vendor's default
            Call("setVendorShipMethod", Code("VendorNumber", "V11-E"), Code("ShipMethod", "V11GROUND"));
            Assert.Equal(1101, Convert.ToInt32(Row("ShipMethodID", "V11-E")));
            Call("setVendorShipMethod", Code("VendorNumber", "V11-E"), new XElement("ShipMethod"));
            Assert.Equal(DBNull.Value, Row("ShipMethodID", "V11-E"));

            // ship-method maps of another Vendor Connector vendor and maps without a ship via are not saved
            Func<string, string, string, XElement> map = (ship, vendor, via) => new XElement("VendorMappedShipMethodData",
                Code("ShipMethod", ship), S("VCVendorName", vendor), via == null ? null : S("VCShipVia", via));
            Call("setMappedShipMethods", new XElement("shipMethods", map("V11GROUND", "VC11E", "G"), map("V11AIR", "VC11F", "A"), map("V11AIR", "VC11E", null)), S("optVCVendorName", "VC11E"));
            Assert.Equal(new[] { "V11GROUND" }, Codes(Call("getMappedShipMethods", S("optVCVendorName", "VC11E")), "ShipMethod"));
            Assert.Empty(Codes(Call("getMappedShipMethods", S("optVCVendorName", "VC11F")), "ShipMethod"));

            // a Vendor Connector vendor maps to one vendor; a mapping without a vendor removes it
            Call("saveMappedVendor", new XElement("Vendor", S("EAVendorName", "V11 Rules Vendor"), S("VCVendorName", "VC11E")));
            Call("saveMappedVendor", new XElement("Vendor", Code("EAVEndorNumber", numbered), S("VCVendorName", "VC11E")));
            Assert.Equal(new[] { numbered }, Codes(Call("getMappedVendor", new XElement("VendorName", "VC11E")), "EAVEndorNumber"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar(db, "SELECT COUNT(*) FROM SHExportModulePOProcessorVendorMap WHERE POProcessorVendor = 'VC11E'")));
            Call("saveMappedVendor", new XElement("Vendor", S("VCVendorName", "VC11E")));
            Assert.Equal(new[] { "" }, Codes(Call("getMappedVendor", new XElement("VendorName", "VC11E")), "EAVEndorNumber"));
            Assert.Equal(0, Convert.ToInt32(Site.Scalar(db, "SELECT COUNT(*) FROM SHExportModulePOProcessorVendorMap WHERE POProcessorVendor = 'VC11E'")));
            Assert.Contains("Vendor not identified.  Invalid Code (V11-NONE) specified.",
                Fault("saveMappedVendor", new XElement("Vendor", Code("EAVEndorNumber", "V11-NONE"), S("VCVendorName", "VC11E"))));
        }
    }
}
