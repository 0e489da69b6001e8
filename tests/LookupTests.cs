using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Lookup lists and gets (P24, P26–P28), tax codes and tax search (P29), integration settings (P41),
    /// add-in menu links (P42) and the web.config defaults (P43).</summary>
    [Collection("site")]
    public class LookupTests
    {
        const string Api = ServiceTests.Api;
        static string seeded;
        readonly Site site;
        readonly string db;

        // Reference data the API cannot add: two rows per table (codes LK*), ids 61xx.
        const string Seed = @"
INSERT INTO SCProblemCodes (ProblemCodeID, ProblemCode, Description) VALUES (6101, 'LK-PC1', 'Paper jam'), (6102, 'LK-PC2', '')
INSERT INTO SCRepairCodes (RepairCodeID, RepairCode, Description) VALUES (6101, 'LK-RC1', 'Replaced roller'), (6102, 'LK-RC2', '')
INSERT INTO SHOnHoldCodes (OnHoldCodeID, OnHoldCode, Description) VALUES (6101, 'LK-HC1', 'Credit hold'), (6102, 'LK-HC2', 'Parts hold')
INSERT INTO SCCallStatusTypes (TypeID, Type, Description) VALUES (6101, 'LK1', 'Waiting'), (6102, 'LK2', 'Quoted')
INSERT INTO SCIncompleteCodes (IncompleteCodeID, IncompleteCode, Description) VALUES (6101, 'LK-IC1', 'Waiting for parts'), (6102, 'LK-IC2', '')
INSERT INTO SCCancelCodes (CancelCodeID, CancelCode, Description) VALUES (6101, 'LK-CC1', 'Duplicate'), (6102, 'LK-CC2', '')
INSERT INTO ICDeliveryMethods (DeliveryMethodID, DeliveryMethod) VALUES (6101, 'LK-DM1'), (6102, 'LK-DM2')
INSERT INTO SCPriorities (PriorityID, Priority, Description, Rank, Locks, Color) VALUES (6101, 'LK-PR1', 'High', 2, 1, 255), (6102, 'LK-PR2', 'Low', 5, 0, 0)
INSERT INTO SCCallTypes (CallTypeID, CallType, Description, Category, PriorityID, Escalate, EstDuration) VALUES (6101, 'LK-CT1', 'Preventive', 'Maint', 6101, 1, 90), (6102, 'LK-CT2', 'Repair', 'Break', 6102, 0, 60)
INSERT INTO ICWarehouses (WarehouseID, Warehouse, Description, City, State) VALUES (6101, 'LK-WH1', 'Main', 'Dallas', 'TX'), (6102, 'LK-WH2', 'Van', 'Austin', 'TX')
INSERT INTO ICBins (BinID, Bin, Description, WarehouseID) VALUES (6101, 'LK-BN1', 'Shelf 1', 6101), (6102, 'LK-BN2', 'Shelf 2', 6101), (6103, 'LK-BN3', 'Van bin', 6102)
INSERT INTO ICCategories (CategoryID, Category, Description) VALUES (6101, 'LK-CA1', 'Toner'), (6102, 'LK-CA2', '')
INSERT INTO ICInventoryCodes (InventoryCodeID, InventoryCode, Description) VALUES (6101, 'LK-IN1', 'Stock'), (6102, 'LK-IN2', '')
INSERT INTO ICSalesCodes (SalesCodeID, SalesCode, Description) VALUES (6101, 'LK-SC1', 'Supplies'), (6102, 'LK-SC2', 'Hardware')
INSERT INTO ICServiceCodes (ServiceCodeID, ServiceCode, Description, Category, SalesDeptID) VALUES (6101, 'LK-SV1', 'Labor', 'Labor', 3), (6102, 'LK-SV2', 'Travel', 'Travel', 4)
INSERT INTO ICExpenseCodes (ExpenseCodeID, ExpenseCode, Description) VALUES (6101, 'LK-EX1', 'Freight'), (6102, 'LK-EX2', '')
INSERT INTO ICEquipmentCodes (EquipmentCodeID, EquipmentCode, Description) VALUES (6101, 'LK-EQ1', 'Copier'), (6102, 'LK-EQ2', '')
INSERT INTO ShTrackingConfigs (ShTrackingConfigID, TrackingConfigName, Description, ShTrackingGroupID) VALUES (6101, 'LK-TC1', 'Serials', 1), (6102, 'LK-TC2', 'Assets', 1)
INSERT INTO SHShipMethods (ShipMethodID, ShipMethod, Description) VALUES (6101, 'LK-SM1', 'Ground'), (6102, 'LK-SM2', 'Air')
INSERT INTO SHTerms (TermID, Term, Description, DiscountPeriod, DiscountRate, DuePeriod) VALUES (6101, 'LK-TM1', 'Net 30', 10, 0.02, 30), (6102, 'LK-TM2', 'COD', 0, 0, 0)
INSERT INTO SOOrderTypes (OrderTypeID, OrderType, Description) VALUES (6101, 'LK-OT1', 'Web order'), (6102, 'LK-OT2', '')
INSERT INTO SOStatuses (StatusID, Status, Description) VALUES (6101, 'LK-ST1', 'Picking'), (6102, 'LK-ST2', 'Packed')
INSERT INTO GLBranches (BranchID, BranchNumber, BranchName, DefaultWarehouseID) VALUES (6101, 'LK-BR1', 'North', 6101), (6102, 'LK-BR2', 'South', 6102)
INSERT INTO ShAttributes (ShAttributeID, AttributeName) VALUES (6101, 'LK-AT1'), (6102, 'LK-AT2')
INSERT INTO SCBillCodes (BillCodeID, BillCode, Description, LaborRate, OvertimeRate, MinHours, TravelBase, TravelRate, MileageRate) VALUES (6101, 'LK-BC1', 'Standard', 95, 140, 1, 25, 50, 0.5), (6102, 'LK-BC2', 'Warranty', 0, 0, 0, 0, 0, 0)
INSERT INTO SCTerritories (TerritoryID, Territory, Description, Locks) VALUES (6101, 'LK-TE1', 'East', 2), (6102, 'LK-TE2', 'West', 0)
INSERT INTO MTMeterSources (MeterSourceID, MeterSource, Description, IsSystemSource) VALUES (6101, 'LK-MS1', 'FM Audit', 1), (6102, 'LK-MS2', 'Phone', 0)
INSERT INTO MTMeterTypeCategories (MeterTypeCategoryID, MeterTypeCategory) VALUES (6101, 'LK-MC1')
INSERT INTO MTMeterTypes (MeterTypeID, MeterType, Description, MeterTypeCategoryID, [Precision]) VALUES (6101, 'LK-MT1', 'Black and white', 6101, 2), (6102, 'LK-MT2', 'Color', 6101, 0)
INSERT INTO ShTaxAuthorities (TaxAuthorityID, TaxAuthority, Description, State, Rate, AuthorityTypeID) VALUES (6101, 'LK-TXS', 'Texas', 'TX', 0.0625, 1), (6102, 'LK-DAL', 'Dallas', 'TX', 0.01, 3), (6103, 'LK-AUS', 'Austin', 'TX', 0.02, 3)
INSERT INTO ShTaxCodes (TaxCodeID, TaxCode, Description, State, County, City) VALUES (6101, 'LK-TX-DAL', 'Dallas TX', 'TX', 'Dallas', 'Dallas'), (6102, 'LK-TX-AUS', 'Austin TX', 'TX', 'Travis', 'Austin')
INSERT INTO ShTaxCodeDetails (TaxCodeID, TaxAuthorityID) VALUES (6101, 6101), (6101, 6102), (6102, 6101), (6102, 6103)";

        public LookupTests(Site site)
        {
            this.site = site;
            db = "pip_" + site.CompanyID;
            if (seeded != site.CompanyID) { Sql(Seed); seeded = site.CompanyID; }
        }

        void Sql(string sql) { using (var con = Site.Open(db)) Site.Exec(con, sql); }

        /// <summary>The rows of a query, columns joined with ',' and rows with '|'.</summary>
        string Rows(string sql)
        {
            var rows = new List<string>();
            using (var con = Site.Open(db))
            using (var r = new SqlCommand(sql, con).ExecuteReader())
                while (r.Read()) rows.Add(string.Join(",", Enumerable.Range(0, r.FieldCount).Select(c => r.GetValue(c).ToString())));
            return string.Join("|", rows);
        }

        Tuple<int, XElement> Send(string method, object[] args) => Site.Call("PublicAPIService.asmx", Api, method, new object[] { site.Auth() }.Concat(args).ToArray());

        XElement Call(string method, params object[] args)
        {
            var r = Send(method, args).Item2;
            Assert.True(Site.Fault(r) == null, method + ": " + Site.Fault(r));
            return r;
        }

        string Fault(string method, params object[] args) => Site.Fault(Send(method, args).Item2);

        static XElement Ex(string name, object value) => new XElement(name, new XElement("Value", value), new XElement("Valid", true));
        static XElement Code(string name, string code) => new XElement(name, Ex("Code", code));
        static XElement Id(string name, int id) => new XElement(name, Ex("ID", id));
        static XElement Unit(string code, string desc) => new XElement("NewUnit", Code("Unit", code), Ex("Description", desc), Ex("Type", "Count"), Ex("Active", true));
        static XElement Stamp(string stamp = "") => new XElement("TimeStamp", stamp);
        static string V(XElement r, string name) => Site.Values(r, name).FirstOrDefault();
        static string Result(XElement r) => (string)r.Elements().FirstOrDefault();

        /// <summary>The list holds the codes; returns it.</summary>
        XElement List(string method, params string[] codes)
        {
            var r = Call(method, Stamp());
            Assert.Empty(codes.Except(Site.Values(r, "Code")));
            return r;
        }

        /// <summary>The list holds the codes and the get of the first code returns it with its description.</summary>
        XElement ListAndGet(string list, string get, string arg, string description, params string[] codes)
        {
            List(list, codes);
            var r = Call(get, Code(arg, codes[0]));
            Assert.Equal(codes[0], V(r, "Code"));
            if (description != null) Assert.Equal(description, V(r, "Description"));
            return r;
        }

        [Fact]
        public void ServiceCodeLists()
        {
            Assert.Contains("Paper jam", Site.Values(List("getProblemCodeList", "LK-PC1", "LK-PC2"), "Description"));
            List("getRepairCodeList", "LK-RC1", "LK-RC2");
            List("getHoldCodeList", "LK-HC1", "LK-HC2");
            List("getCallStatusList", "LK1", "LK2", "P", "X");
            List("getIncompleteCodeList", "LK-IC1", "LK-IC2");
            List("getCancelCodeList", "LK-CC1", "LK-CC2");
            Assert.Empty(new[] { "LK-DM1", "LK-DM2" }.Except(Site.Values(Call("getDeliveryMethodList"), "Code")));   // no TimeStamp
            var ct = ListAndGet("getCallTypeList", "getCallType", "CallType", "Preventive", "LK-CT1", "LK-CT2");
            Assert.Equal(new[] { "90", "Maint", "6101", "true" }, new[] { V(ct, "EstDuration"), V(ct, "Category"), V(ct, "PriorityID"), V(ct, "Escalate") });
        }

        [Fact]
        public void InventoryReferenceData()
        {
            var ea = Call("addUnit", Unit("LK-UEA", "Each"));
            var box = Call("addUnit", Unit("LK-UBX", "Box"));
            Assert.NotEqual(V(ea, "ID"), V(box, "ID"));
            var u = ListAndGet("getUnitList", "getUnit", "UnitCode", "Box", "LK-UBX", "LK-UEA");
            Assert.Equal(new[] { V(box, "ID"), "Count", "true" }, new[] { V(u, "ID"), V(u, "Type"), V(u, "Active") });
            Assert.Equal("TX", V(ListAndGet("getWarehouseList", "getWarehouse", "WarehouseCode", "Main", "LK-WH1", "LK-WH2"), "State"));
            Assert.Equal("LK-WH1", Site.Values(ListAndGet("getBinList", "getBin", "BinCode", "Shelf 2", "LK-BN2", "LK-BN1", "LK-BN3"), "Code")[1]);
            var bins = Site.Values(Call("getBinListForWarehouse", Stamp(), Code("Warehouse", "LK-WH1")), "Code");
            Assert.Equal(new[] { "LK-BN1", "LK-BN2" }, bins.OrderBy(b => b));
            ListAndGet("getCategoryList", "getCategory", "CategoryCode", "Toner", "LK-CA1", "LK-CA2");
            ListAndGet("getInventoryCodeList", "getInventoryCode", "InventoryCode", "Stock", "LK-IN1", "LK-IN2");
            ListAndGet("getSalesCodeList", "getSalesCode", "SalesCode", "Hardware", "LK-SC2", "LK-SC1");
            Assert.Equal("Travel", V(ListAndGet("getServiceCodeList", "getServiceCode", "ServiceCode", "Travel", "LK-SV2", "LK-SV1"), "ServiceCategory"));
            List("getExpenseCodeList", "LK-EX1", "LK-EX2");
            ListAndGet("getEquipmentCodeList", "getEquipmentCode", "EquipmentCode", "Copier", "LK-EQ1", "LK-EQ2");
            List("getEquipmentTrackingConfigList", "LK-TC1", "LK-TC2");
            var tc = Call("getEquipmentTrackingConfig", Id("EquipmentConfig", 6102));
            Assert.Equal(new[] { "LK-TC2", "Items and Equipment" }, Site.Values(tc, "Code"));
        }

        [Fact]
        public void SalesAndShippingReferenceData()
        {
            ListAndGet("getShipMethodList", "getShipMethod", "ShipMethodCode", "Air", "LK-SM2", "LK-SM1");
            var term = ListAndGet("getTermList", "getTerm", "TermCode", "Net 30", "LK-TM1", "LK-TM2");
            Assert.Equal(new[] { "10", "0.02", "30" }, new[] { V(term, "optDiscountPeriod"), V(term, "optDiscountRate"), V(term, "optDuePeriod") });
            ListAndGet("getOnHoldCodeList", "getOnHoldCode", "OnHoldCode", "Parts hold", "LK-HC2", "LK-HC1");
            ListAndGet("getSalesOrderTypeList", "getSalesOrderType", "SalesOrderType", "Web order", "LK-OT1", "LK-OT2");
            ListAndGet("getSalesOrderStatusList", "getSalesOrderStatus", "SalesOrderStatus", "Packed", "LK-ST2", "LK-ST1");
            var br = ListAndGet("getGLBranchList", "getGLBranch", "BranchCode", null, "LK-BR2", "LK-BR1");
            Assert.Equal(new[] { "South", "LK-WH2" }, new[] { V(br, "BranchName"), V(br.Descendants().Single(e => e.Name.LocalName == "DefaultWarehouse"), "Code") });
            var at = Call("getSHAttribute", new XElement("attributeName", "LK-AT2"));
            Assert.Equal(new[] { "6102", "LK-AT2" }, new[] { V(at, "ID"), V(at, "Code") });
            // The name must pick out one attribute.
            Sql("INSERT INTO ShAttributes (ShAttributeID, AttributeName) VALUES (6103, 'LK-AT1')");
            Assert.Equal("getSHAttribute has returned more than 1 result.", Fault("getSHAttribute", new XElement("attributeName", "LK-AT1")));
        }

        [Fact]
        public void ServiceReferenceData()
        {
            var bc = ListAndGet("getBillCodeList", "getBillCode", "BillCode", "Standard", "LK-BC1", "LK-BC2");
            Assert.Equal(new[] { "95", "140", "0.5" }, new[] { V(bc, "LaborRate"), V(bc, "OvertimeRate"), V(bc, "MileageRate") });
            var pr = ListAndGet("getPriorityList", "getPriorityCode", "PriorityCode", "High", "LK-PR1", "LK-PR2");
            Assert.Equal(new[] { "2", "1", "255" }, new[] { V(pr, "Rank"), V(pr, "Locks"), V(pr, "Color") });
            Assert.Equal("2", V(ListAndGet("getTerritoryList", "getTerritoryCode", "TerritoryCode", "East", "LK-TE1", "LK-TE2"), "Locks"));
            Assert.Equal("true", V(ListAndGet("getMeterSourceList", "getMeterSource", "MeterSource", "FM Audit", "LK-MS1", "LK-MS2"), "IsSystemSource"));
            var mt = ListAndGet("getMeterTypeList", "getMeterType", "MeterType", "Black and white", "LK-MT1", "LK-MT2");
            Assert.Equal(new[] { "LK-MT1", "LK-MC1" }, Site.Values(mt, "Code"));
            Assert.Equal("2", V(mt, "Precision"));
        }

        [Fact]
        public void TaxCodesAndTaxSearch()
        {
            var tx = ListAndGet("getTaxCodeList", "getTaxCode", "TaxCode", "Dallas TX", "LK-TX-DAL", "LK-TX-AUS");
            Assert.Equal(0.0725m, decimal.Parse(V(tx, "TaxRate")));
            Assert.Equal(new[] { "LK-DAL", "LK-TX-DAL", "LK-TXS" }, Site.Values(tx, "Code").OrderBy(c => c));
            object[] where(string state, string county, string city, string zip) =>
                new object[] { new XElement("State", state), new XElement("County", county), new XElement("City", city), new XElement("Zip", zip) };
            var one = Call("getSingleTaxCodeFromSearch", where("TX", "Travis", "Austin", ""));
            Assert.Equal(new[] { "6102", "LK-TX-AUS" }, new[] { V(one, "ID"), V(one, "Code") });
            Assert.Equal(0.0825m, decimal.Parse(V(one, "TaxRate")));
            Assert.Empty(new[] { "LK-TX-DAL", "LK-TX-AUS" }.Except(Site.Values(Call("getTaxCodeListFromSearch", where("TX", "", "", "")), "Code")));
            Assert.Equal(7.25, double.Parse(Result(Call("getTaxAmountFromSearch", where("TX", "Dallas", "Dallas", "").Concat(new[] { new XElement("Amount", 100) }).ToArray()))), 6);
            Assert.Equal("US", Result(Call("getTaxCalculationMethod")));
        }

        [Fact]
        public void TaxSearchRules()
        {
            object[] where(string state, string city, string zip) =>
                new object[] { new XElement("State", state), new XElement("County", ""), new XElement("City", city), new XElement("Zip", zip) };
            Assert.Equal("There is more then one Tax Code matching the search criteria. The criteria must match only one Tax Code.", Fault("getSingleTaxCodeFromSearch", where("TX", "", "")));
            // The extended sales-tax database: a code found there is copied into the company's tax codes with its authorities.
            Sql(@"INSERT INTO ShExtTaxCodes (LinkID, TaxCode, Description, State, County, City, Zip) VALUES ('LKX1', 'LK-TX-PLA', 'Plano TX', 'TX', 'Collin', 'Plano', '75024')
INSERT INTO ShExtTaxCodeDetails (LinkID, TaxAuthorityID) VALUES ('LKX1', 6101), ('LKX1', 6103)
INSERT INTO CoRegValues (Name, Value) VALUES ('UseExtendeSalesTaxDB', '1')");
            try
            {
                var copied = Call("getSingleTaxCodeFromSearch", where("TX", "", "75024"));
                Assert.Equal(new[] { "LK-AUS", "LK-TX-PLA", "LK-TXS" }, Site.Values(copied, "Code").OrderBy(c => c));
                Assert.Equal(new[] { "Plano TX", "Collin", "0.082500000" }, new[] { V(copied, "Description"), V(copied, "optCounty"), V(copied, "TaxRate") });
                Assert.Equal(V(copied, "ID"), V(Call("getTaxCodeListFromSearch", where("TX", "Plano", "")), "ID"));
                Assert.Equal(16.5, double.Parse(Result(Call("getTaxAmountFromSearch", where("TX", "", "75024").Concat(new[] { new XElement("Amount", 200) }).ToArray()))), 6);
                Assert.Equal("1", Site.Scalar(db, "SELECT COUNT(*) FROM ShTaxCodes WHERE TaxCode = 'LK-TX-PLA' AND LinkID = 'LKX1'").ToString());
            }
            finally { Sql("DELETE FROM CoRegValues WHERE Name = 'UseExtendeSalesTaxDB'"); }
            // The tax method follows ReconcileAndAdjustTaxCalculations: 1 US, 0 Canada, anything else is an error.
            try
            {
                Sql("UPDATE CoRegValues SET Value = '0' WHERE Name = 'ReconcileAndAdjustTaxCalculations'");
                Assert.Equal("CAN", Result(Call("getTaxCalculationMethod")));
                Sql("UPDATE CoRegValues SET Value = '' WHERE Name = 'ReconcileAndAdjustTaxCalculations'");
                Assert.Equal("This value is not set. Could not retrieve the Tax Calulation Method.", Fault("getTaxCalculationMethod"));
            }
            finally { Sql("UPDATE CoRegValues SET Value = '1' WHERE Name = 'ReconcileAndAdjustTaxCalculations'"); }
        }

        [Fact]
        public void ListsHoldWhatChangedSinceTheTimeStamp()
        {
            Thread.Sleep(1100);   // a stamp has whole seconds: nothing written earlier may share its second
            string stamp = V(Call("getProblemCodeList", Stamp()), "TimeStamp");
            string units = V(Call("getUnitList", Stamp()), "TimeStamp");
            Thread.Sleep(1100);
            Sql("INSERT INTO SCProblemCodes (ProblemCodeID, ProblemCode, Description) VALUES (6109, 'LK-PC9', 'Toner leak')");
            Call("addUnit", Unit("LK-UCS", "Case"));
            Assert.Equal(new[] { "LK-PC9" }, Site.Values(Call("getProblemCodeList", Stamp(stamp)), "Code"));
            Assert.Equal(new[] { "LK-UCS" }, Site.Values(Call("getUnitList", Stamp(units)), "Code"));
        }

        [Fact]
        public void UnknownOrMissingCodesAreReported()
        {
            Assert.Equal("Call Type not identified.  Invalid Code (LK-NONE) specified.", Fault("getCallType", Code("CallType", "LK-NONE")));
            Assert.Equal("Term not specified.  It must be specified by supplying the ID or Code value.", Fault("getTerm", new XElement("TermCode")));
            Assert.Equal("getEquipmentTrackingConfig: The EquipmentConfig.ID.Value needs to be valid for this call", Fault("getEquipmentTrackingConfig", Code("EquipmentConfig", "LK-TC1")));
            Assert.Equal("WS_Common.getExportModule, ExportModule not identified.  Invalid Code (LK-NONE) specified.", Fault("getExportModule", Code("ExportModule", "LK-NONE")));
            Call("addUnit", Unit("LK-UDZ", "Dozen"));
            Assert.Equal("Unit already exists. Code (LK-UDZ) may not be added.", Fault("addUnit", new XElement("NewUnit", Code("Unit", "LK-UDZ"), Ex("Description", "Again"))));
        }

        [Fact]
        public void IntegrationSettings()
        {
            XElement module(string name, string file, string config) => new XElement("ExportModule", Code("ExportModule", "LK-CSV"), Ex("Name", name), Ex("Description", "CSV files"),
                Ex("TypeID", 2), Ex("Configurable", true), Ex("ConfigureCall", "Configure"), Ex("ExportCall", "Export"), Ex("FileName", file), Ex("BatchCapable", true), Ex("ConfigString", config), Ex("ExportModes", 3));
            Call("setExportModule", module("CSV export", "csv.dll", "sep=;"));
            var m = Call("getExportModule", Code("ExportModule", "LK-CSV"));
            Assert.Equal(new[] { "CSV export", "csv.dll", "sep=;", "2", "3", "true" }, new[] { V(m, "Name"), V(m, "FileName"), V(m, "ConfigString"), V(m, "TypeID"), V(m, "ExportModes"), V(m, "BatchCapable") });
            Call("setExportModule", module("CSV export 2", "csv2.dll", "sep=,"));
            m = Call("getExportModule", Id("ExportModule", int.Parse(V(m, "ID"))));
            Assert.Equal(new[] { "LK-CSV", "CSV export 2", "csv2.dll" }, new[] { V(m, "Code"), V(m, "Name"), V(m, "FileName") });
            Assert.Equal("1", Site.Scalar(db, "SELECT COUNT(*) FROM SHExportModules WHERE ModuleName = 'LK-CSV'").ToString());

            XElement auth(string url, string token, string key) => new XElement("vendorConnectorAuth",
                url == null ? null : Ex("URL", url), token == null ? null : Ex("AuthToken", token), Ex("PassKey", key));
            string[] read(string method) { var r = Call(method); return new[] { V(r, "URL"), V(r, "AuthToken"), V(r, "PassKey") }; }
            Call("setVendorConnectorAuth", auth("https://vc.example/api", "vtok", "vkey"));
            Call("setVendorConnectorAuth", auth(null, null, "vkey2"));   // only the values supplied change
            Assert.Equal(new[] { "https://vc.example/api", "vtok", "vkey2" }, read("getVendorConnectorAuth"));
            Call("setPartnerConnectorAuth", auth("https://pc.example/api", "ptok", "pkey"));
            Assert.Equal(new[] { "https://pc.example/api", "ptok", "pkey" }, read("getPartnerConnectorAuth"));
            Call("setPIPInternalURL", Ex("URL", "http://pip.internal/api/"));
            Assert.Equal("http://pip.internal/api/", V(Call("getPIPInternalURL"), "getPIPInternalURLResult"));
        }

        [Fact]
        public void POProcessorExportModuleConfiguresTheVendorConnector()
        {
            // Saving the POProcessorPOExport module hands its config string (PIP URL, connector URL, token, pass key) on.
            Call("insertPOPMenuLinks", Ex("POProcessorDir", "/opt/pop"), Ex("AddInFileName", "POProcessor.lnk"));
            var m = Call("getExportModule", Code("ExportModule", "POProcessorPOExport"));
            Assert.Equal(new[] { "/opt/pop/POProcessorPOExport.dll", ",,,,1" }, new[] { V(m, "FileName"), V(m, "ConfigString") });
            var save = new XElement("ExportModule", Code("ExportModule", "POProcessorPOExport"), Ex("Name", "PO Processor PO Export"), Ex("Description", "PO Processor PO Export Module"), Ex("TypeID", 1),
                Ex("Configurable", true), Ex("ConfigureCall", "Config"), Ex("ExportCall", "Export"), Ex("FileName", "/opt/pop/POProcessorPOExport.dll"), Ex("BatchCapable", false), Ex("ConfigString", "http://pip.lan/,https://pop.example/auth,ptoken,ppass,1"), Ex("ExportModes", 3));
            Call("setExportModule", save);
            var vc = Call("getVendorConnectorAuth");
            Assert.Equal(new[] { "https://pop.example/auth", "ptoken", "ppass" }, new[] { V(vc, "URL"), V(vc, "AuthToken"), V(vc, "PassKey") });
            Assert.Equal("http://pip.lan/", V(Call("getPIPInternalURL"), "getPIPInternalURLResult"));
        }

        [Fact]
        public void MenuLinks()
        {
            for (int i = 0; i < 2; i++)   // installing again replaces the links
            {
                Call("insertMenuLinks");
                Call("insertContractUploaderMenuLinks", Ex("AddInFileName", "ContractUploader.exe"));
                Call("insertServiceUploaderMenuLinks", new XElement("AddInFileName"));
            }
            string rows(string name) => Rows("SELECT DestKeyName, MenuType, FileName, SecuredObjectID, RightName FROM CoAddIns WHERE AddInName = '" + name + "' ORDER BY DestKeyName");
            Assert.Equal("PO_ORDERS,1,POProcessor.lnk,POOrders,Edit", rows("POProcessorPO"));
            Assert.Equal("SO_ORDERS,1,POProcessor.lnk,POOrders,Create", rows("POProcessorSO"));
            Assert.Equal("SC_CONTRACTS,1,ContractUploader.exe,SCContracts,Edit", rows("ContractUploader"));
            Assert.Equal("SC_CALLS,1,ServiceRequestUploader.exe,SCCalls,View|SC_DISPATCH,3,ServiceRequestUploader.exe,SCCalls,View|SC_OPEN_CALLS,3,ServiceRequestUploader.exe,SCCalls,View", rows("ServiceCallUploader"));
        }

        [Fact]
        public void WebConfigDefaults()
        {
            Assert.Equal("ADDITEM", Result(Call("itemUsageForSalesSetting")));
            Assert.Equal("DROPSHIP", Result(Call("DropShipDefaultWarehouse")));
            Assert.Equal("DROPSHIP", Result(Call("DropShipDefaultBin")));
            // GenericItemForSalesSetting names the item GENERIC and SalesOrder.SalesRep the sales rep HOUSE.
            Call("addUnit", Unit("LK-UGN", "Each"));
            var added = Send("addItem", new object[] { new XElement("ItemNumber", "GENERIC"), new XElement("Description", "Generic sales item"), new XElement("Model"), new XElement("Cost", 0),
                Code("UnitOfMeasure", "LK-UGN"), Code("InventoryCode", "LK-IN1"), Code("Category", "LK-CA1"), Code("SalesCode", "LK-SC1"), Code("ServiceCode", "LK-SV1"), new XElement("EquipmentCode") }).Item2;
            Assert.True(Site.Fault(added) == null || Site.Fault(added).Contains("already exists"), Site.Fault(added));
            Assert.Equal("GENERIC", V(Call("genericItemForSalesSetting"), "Code"));
            Sql("IF NOT EXISTS (SELECT * FROM SHAgents WHERE AgentNumber = 'HOUSE') INSERT INTO SHAgents (AgentID, AgentNumber, FirstName, LastName) VALUES (6101, 'HOUSE', 'House', 'Account')");
            var rep = Call("defaultSalesRepSetting");
            Assert.Equal(new[] { "HOUSE", Site.Scalar(db, "SELECT AgentID FROM SHAgents WHERE AgentNumber = 'HOUSE'").ToString() }, new[] { V(rep, "Code"), V(rep, "ID") });
        }
    }
}
