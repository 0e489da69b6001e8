using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Equipment, meter readings and meters due, FMAudit feeds, contracts and leases (jobs P08-P12).</summary>
    [Collection("site")]
    public class EquipmentTests
    {
        const string Api = ServiceTests.Api, Asmx = "PublicAPIService.asmx";
        static readonly object Lock = new object();
        static bool ready;
        static int e1, c1, ct1, ct2, host, model;
        static readonly DateTime Today = DateTime.Today;
        readonly Site site;
        readonly string db;

        public EquipmentTests(Site site)
        {
            this.site = site;
            db = "pip_" + site.CompanyID;
            lock (Lock) if (!ready) { Setup(); ready = true; }
        }

        static string D(DateTime d) { return d.ToString("yyyy-MM-ddTHH:mm:ss"); }
        static XElement Ex(string name, object value) { return new XElement(name, new XElement("Value", value), new XElement("Valid", "true")); }
        static XElement Code(string name, string code) { return new XElement(name, Ex("Code", code)); }
        static XElement Eq(string code) { return Code("EquipmentNumber", code); }
        static XElement Cu(string code) { return Code("CustomerNumber", code); }
        static XElement Stamp() { return new XElement("TimeStamp", ""); }
        static XElement Opt() { return new XElement("OptionalParameters"); }
        static XElement Id(string name, int id) { return new XElement(name, Ex("ID", id)); }
        static XElement Reading(string type, double display) { return new XElement("MeterReading", Code("MeterType", type), Ex("Display", display)); }

        object Sql(string sql) { return Site.Scalar(db, sql); }
        int Int(string sql) { return Convert.ToInt32(Sql(sql)); }
        /// <summary>Inserts a row with the next free id (at least least) of a table whose key is not an identity; returns the id.</summary>
        int Add(string table, string key, string cols, string values, int least = 1)
        {
            int id = Math.Max(least, Int("SELECT ISNULL(MAX(" + key + "), 0) + 1 FROM " + table));
            Sql("INSERT INTO " + table + " (" + key + ", " + cols + ") VALUES (" + id + ", " + values + ")");
            return id;
        }
        int Ident(string table, string key, string cols, string values)
        {
            Sql("INSERT INTO " + table + " (" + cols + ") VALUES (" + values + ")");
            return Int("SELECT MAX(" + key + ") FROM " + table);
        }

        XElement Call(string method, params object[] args)
        {
            var r = Site.Call(Asmx, Api, method, new object[] { site.Auth() }.Concat(args).ToArray()).Item2;
            Assert.True(Site.Fault(r) == null, Site.Fault(r));
            return r;
        }
        string Fault(string method, params object[] args) { return Site.Fault(Site.Call(Asmx, Api, method, new object[] { site.Auth() }.Concat(args).ToArray()).Item2); }
        static XElement Child(XElement e, string name) { return e.Descendants().First(d => d.Name.LocalName == name); }
        static string[] Codes(XElement root, string name)
        {
            return root.Descendants().Where(e => e.Name.LocalName == name).Select(e => Site.Values(e, "Code").FirstOrDefault()).ToArray();
        }
        static string V(XElement root, string name) { return Site.Values(root, name).FirstOrDefault(); }

        XElement Equipment(string number, string serial, int item, int model, int customer)
        {
            return new XElement("eq", Eq(number), Ex("SerialNumber", serial), Id("ItemNumber", item), Id("ModelNumber", model),
                Id("CustomerNumber", customer), Id("BillToNumber", customer), Ex("MACAddress", "00-11-22-" + number), Ex("IPAddress", "10.1.1.1"));
        }
        void AddReadings(string equipment, DateTime date, bool check, params XElement[] readings)
        {
            var group = new XElement("ReadingGroup", Eq(equipment), Ex("ReadingDate", D(date)), new XElement("Readings", readings));
            Assert.Equal("true", V(Call("addEquipmentMeterReadings2", group, Ex("optIgnoreCheck", check ? "false" : "true")), "ApiResult"));
        }

        /// <summary>Items, customers, meter types, two pieces of equipment (added through the API) with meters and readings, three contracts, two leases.</summary>
        void Setup()
        {
            int make = Ident("ICMakes", "MakeID", "Make, Description", "'EQTMK', 'EqT Make'");
            model = Ident("ICModels", "ModelID", "Model, Description, MakeID", "'EQTMD', 'EqT Model', " + make);
            int cat = Add("ICCategories", "CategoryID", "Category, Description", "'EQTCAT', 'EqT Supplies'");
            int unit = Add("ICUnits", "ID", "TextID", "'EQTEA'");
            host = Ident("ICItems", "ItemID", "Item, Description, ModelID", "'EQT-HOST', 'Copier', " + model);
            foreach (var s in new[] { "'EQT-TONER', 'Toner', 1, 49.5", "'EQT-DRUM', 'Drum', 1, 120", "'EQT-HIDDEN', 'Hidden', 0, 5" })
            {
                int it = Ident("ICItems", "ItemID", "Item, Description, WebEnabled, DefaultPrice, CategoryID, UMID", s + ", " + cat + ", " + unit);
                Sql("INSERT INTO ICItemRelatedItems (ItemID, RelatedItemID) VALUES (" + host + ", " + it + ")");
            }
            c1 = Ident("ARCustomers", "CustomerID", "CustomerNumber, CustomerName", "'EQT-C1', 'EqT One'");
            int c2 = Ident("ARCustomers", "CustomerID", "CustomerNumber, CustomerName", "'EQT-C2', 'EqT Two'");
            int leaseCo = Ident("ARCustomers", "CustomerID", "CustomerNumber, CustomerName", "'EQT-LCO', 'EqT Leasing'");
            int bw = Add("MTMeterTypes", "MeterTypeID", "MeterType, Description", "'EQTBW', 'Black'");
            int clr = Add("MTMeterTypes", "MeterTypeID", "MeterType, Description", "'EQTCLR', 'Color'");
            Add("MTMeterTypes", "MeterTypeID", "MeterType", "'EQTSCAN'");

            e1 = Convert.ToInt32(V(Call("AddEquipment", Equipment("EQT-E1", "EQTSN1", host, model, c1)), "ID"));
            int e2 = Convert.ToInt32(V(Call("AddEquipment", Equipment("EQT-E2", "EQTSN2", host, model, c2)), "ID"));
            Sql("UPDATE SCEquipments SET NextMeterReading = '" + D(Today.AddDays(-5)) + "' WHERE EquipmentID = " + e1);
            Sql("UPDATE SCEquipments SET UseContractOverageCycle = 1 WHERE EquipmentID = " + e2);
            int m1 = Add("MTMeters", "MeterID", "EquipmentID, MeterTypeID, Description", e1 + ", " + bw + ", 'E1 black'");
            Add("MTMeters", "MeterID", "EquipmentID, MeterTypeID, Description", e1 + ", " + clr + ", 'E1 color'");
            Add("MTMeters", "MeterID", "EquipmentID, MeterTypeID, Description", e2 + ", " + bw + ", 'E2 black'");
            AddReadings("EQT-E1", Today.AddDays(-45), true, Reading("EQTBW", 1000), Reading("EQTCLR", 200));
            AddReadings("EQT-E1", Today.AddDays(-12), true, Reading("EQTBW", 1500), Reading("EQTCLR", 300));

            int group = Add("SCContractBillGroups", "GroupID", "BillGroup, Description", "'EQTBG', 'EqT group'");
            int code = Add("SCContractCodes", "ContractCodeID", "ContractCode, Description", "'EQTCC', 'EqT service'");
            int status = Add("SCContractStatuses", "ContractStatusID", "ContractStatus", "'EqT active'", 8); // 1 and 7 are inactive states
            int monthly = Add("SCBillingCycles", "BillingCycleID", "BillingCycle, Description, Months", "'EQTMON', 'Monthly', 1");
            int quarterly = Add("SCBillingCycles", "BillingCycleID", "BillingCycle, Description, Months", "'EQTQTR', 'Quarterly', 3");
            int bill = Add("SCBillCodes", "BillCodeID", "BillCode", "'EQTBC'");
            string cols = "ContractNumber, CustomerID, ContractCodeID, ContractStatusID, BillGroupID, BaseBillingCycleID, OverageBillingCycleID, BillCodeID, BaseRate, ";
            ct1 = Add("SCContracts", "ContractID", cols + "StartDate, ExpDate, BaseLastBillingDate, BaseNextBillingDate, OverageLastBillingDate, OverageNextBillingDate",
                string.Join(", ", "'EQT-CT1'", c1, code, status, group, monthly, quarterly, bill, 99.5) + ", '" + string.Join("', '", D(Today.AddYears(-1)), D(Today.AddYears(2)),
                D(Today.AddDays(-20)), D(Today.AddDays(10)), D(Today.AddDays(-40)), D(Today.AddDays(-10))) + "'");
            ct2 = Add("SCContracts", "ContractID", cols + "OverageNextBillingDate", string.Join(", ", "'EQT-CT2'", c2, code, status, group, monthly, monthly, bill, 10) + ", '" + D(Today.AddDays(-3)) + "'");
            Add("SCContracts", "ContractID", "ContractNumber, CustomerID, Active, Terminated", "'EQT-CT3', " + c1 + ", 0, 1");
            int d1 = Add("SCContractDetails", "ContractDetailID", "ContractID, EquipmentID, BaseRate, SKU", ct1 + ", " + e1 + ", 40, 'EQT-SKU1'");
            Add("SCContractDetails", "ContractDetailID", "ContractID, EquipmentID, BaseRate", ct2 + ", " + e2 + ", 10");
            int attr = Add("ShAttributes", "ShAttributeID", "AttributeName", "'EQT Region'");
            Sql("INSERT INTO SCContractCustomProperties (ContractID, ShAttributeID, TextVal) VALUES (" + ct1 + ", " + attr + ", 'North')");
            int mg = Add("SCContractMeterGroups", "ContractMeterGroupID", "ContractID, ContractMeterGroup, Description, BillingMeterToleranceBefore, BillingMeterToleranceAfter, CoveredCopies",
                ct1 + ", 'EQT-MG1', 'Black pages', 3, 5, 2000");
            Sql("INSERT INTO SCContractMeters (ContractMeterGroupID, MeterID) VALUES (" + mg + ", " + m1 + ")");
            Sql("INSERT INTO SCContractMeterGroupOverages (ContractMeterGroupID, RangeEnding, Rate) VALUES (" + mg + ", 5000, 0.012)");
            Sql("INSERT INTO SCContractMeterGroupOverages (ContractMeterGroupID, RangeEnding, Rate) VALUES (" + mg + ", 999999, 0.009)");
            foreach (var s in new[] { "1, NULL, 1, 3", "2, NULL, 1, 4", "3, " + d1 + ", 2, 5", "4, " + mg + ", 1, 6" })
                Sql("INSERT INTO SCContractScheduleRates (ContractID, ScheduleType, DetailID, Method, RateIncreaseValue, BeginDate) VALUES (" + ct1 + ", " + s + ", '" + D(Today.AddMonths(6)) + "')");

            int lc = Add("SCLeaseCodes", "LeaseCodeID", "LeaseCode", "'EQTFMV'");
            int l1 = Add("SCContractLeases", "ContractLeaseID", "LeaseNumber, CustomerID, LeaseCompanyID, LeaseCodeID, Term, PaymentAmount, FinancedAmount, InterestRate, Notes, StartDate",
                "'EQT-L1', " + c1 + ", " + leaseCo + ", " + lc + ", 36, 150, 5000, 6.5, 'First lease', '" + D(Today.AddMonths(-2)) + "'");
            Add("SCContractLeases", "ContractLeaseID", "LeaseNumber, CustomerID, LeaseCompanyID, LeaseCodeID", "'EQT-L2', " + c1 + ", " + leaseCo + ", " + lc);
            Sql("UPDATE SCEquipments SET LeaseID = " + l1 + " WHERE EquipmentID = " + e1);
            Add("SCContractLeaseDetails", "ContractLeaseDetailID", "ContractLeaseID, EquipmentID, FinancedAmount, PaymentAmount, LeaseEquipmentNumber", l1 + ", " + e1 + ", 5000, 150, 'LCO-77'");
        }

        [Fact]
        public void EquipmentAddGetListSearchSave()
        {
            var e = Call("getEquipment", Eq("EQT-E1"));
            Assert.Equal(new[] { "EQTSN1", "10.1.1.1", "00-11-22-EQT-E1" }, new[] { V(e, "SerialNumber"), V(e, "IPAddress"), V(e, "MACAddress") });
            Assert.Equal(new[] { "EQT-HOST", "EQT-C1", "EQTMD", "EQTMK" }, new[] { "ItemNumber", "CustomerNumber", "ModelNumber", "MakeNumber" }.Select(n => Codes(e, n)[0]));
            Assert.Equal(new[] { "EQTBW", "EQTCLR" }, Codes(e, "MeterType").OrderBy(c => c));

            System.Threading.Thread.Sleep(1100);   // a stamp has whole seconds: nothing written earlier may share its second
            var list = Call("getEquipmentList", Stamp());
            Assert.Contains("EQT-E2", Codes(list, "EquipmentNumber"));
            var mine = Codes(Call("getEquipmentListForCustomer", Stamp(), Cu("EQT-C1")), "EquipmentNumber");
            Assert.Contains("EQT-E1", mine);
            Assert.DoesNotContain("EQT-E2", mine);
            Assert.Equal(new[] { "EQT-E1", "EQT-E2" }, Codes(Call("getEquipmentsByNumber", new XElement("EquipmentNumber", "EQT-E")), "EquipmentNumber").Where(c => c.StartsWith("EQT-E")).OrderBy(c => c));

            Assert.Equal("EQT-E1", Codes(Call("getEquipmentFromSerialNumber", Ex("SerialNumber", "EQTSN1"), Ex("Make", "eqtmk"), Ex("Model", "EQTMD")), "EquipmentNumber")[0]);
            Assert.Equal(new[] { "EQT-E2" }, Codes(Call("getEquipmentsFromSerialNumber", Ex("SerialNumber", "EQTSN2"), new XElement("optMake"), new XElement("optModel")), "EquipmentNumber"));
            var serials = new XElement("SerialNumbers", new XElement("Details", new[] { "EQTSN1", "EQTSN2" }.Select(s => new XElement("SerialNumberListDetail", Ex("SerialNumber", s)))));
            Assert.Equal(new[] { "EQT-E1", "EQT-E2" }, Codes(Call("getEquipmentsFromSerialNumbers", serials), "EquipmentNumber"));
            Assert.Contains("No equipment record found with Serial Number: NOSUCHSN", Fault("getEquipmentFromSerialNumber", Ex("SerialNumber", "NOSUCHSN"), new XElement("Make"), new XElement("Model")));
            Assert.Equal("WS_Equipment.getEquipment, Equipment not identified.  Invalid Code (NOSUCH) specified.", Fault("getEquipment", Eq("NOSUCH")));

            var related = Call("getRelatedItemsForEquipment", Code("EquipmentCode", "EQT-E1"));
            Assert.Equal(new[] { "EQT-DRUM", "EQT-TONER" }, Codes(related, "Item"));
            Assert.Equal(new[] { "120", "49.5" }, Site.Values(related, "Price").Select(p => decimal.Parse(p).ToString("0.##")));
            Assert.Equal(new[] { "EqT Supplies", "EQTEA", ct1.ToString() }, new[] { V(related, "CategoryDescription"), V(related, "UnitOfMeasure"), V(related, "ContractID") });

            var save = Call("saveEquipment", new XElement("Equipment", Eq("EQT-E2"), Ex("IPAddress", "10.9.9.9"), Ex("Active", "true")));
            Assert.Equal("true", V(save, "ApiResult"));
            Assert.Equal("10.9.9.9", V(Call("getEquipment", Eq("EQT-E2")), "IPAddress"));
            Assert.Equal(new[] { "EQT-E2" }, Codes(Call("getEquipmentList", new XElement("TimeStamp", V(list, "TimeStamp"))), "EquipmentNumber").Where(c => c.StartsWith("EQT-")));

            Call("AddEquipment", Equipment("EQT-E3", "EQTSN1", host, model, c1));
            Assert.Contains("The supplied parameters match more then one Equipment record.", Fault("getEquipmentFromSerialNumber", Ex("SerialNumber", "EQTSN1"), new XElement("Make"), new XElement("Model")));
        }

        [Fact]
        public void MeterReadingsAndMetersDue()
        {
            Func<DateTime, XElement> due = cutoff => Call("getMeterDueList", Cu("EQT-C1"), Ex("dtBillingCutoffDate", D(cutoff)));
            Func<int> count = () => Convert.ToInt32(V(Call("getMeterDueCount", Cu("EQT-C1"), Ex("dtBillingCutoffDate", D(Today))), "getMeterDueCountResult"));
            var list = due(Today);
            Assert.Equal(new[] { "EQT-E1" }, Codes(list, "EquipmentNumber"));
            Assert.Equal(D(Today.AddDays(-5)), V(list, "MeterDueDate"));
            Assert.Equal(new DateTimeOffset(Today.AddDays(-5)), System.Xml.XmlConvert.ToDateTimeOffset(V(Child(list, "MeterDueDate"), "ValueAsString")));
            Assert.Equal(new[] { "EQTBW", "EQTCLR" }, Codes(list, "eaCodeType"));
            Assert.Equal(2, count());
            Assert.Empty(Codes(due(Today.AddDays(-6)), "EquipmentNumber"));

            AddReadings("EQT-E1", Today.AddHours(8), true, Reading("EQTBW", 1600));
            Assert.Equal(new[] { "EQTCLR" }, Codes(due(Today), "eaCodeType"));
            Assert.Equal(1, count());
            var black = Call("getEquipment", Eq("EQT-E1")).Descendants().First(d => d.Name.LocalName == "EquipmentMeterDetail" && Codes(d, "MeterType")[0] == "EQTBW");
            Assert.Equal(new[] { "1600", D(Today.AddHours(8)) }, new[] { V(black, "MostRecentReading"), V(black, "MostRecentReadingDate") });

            var low = new XElement("ReadingGroup", Eq("EQT-E1"), Ex("ReadingDate", D(Today.AddHours(9))), new XElement("Readings", Reading("EQTCLR", 100)));
            Assert.StartsWith("The reading 100 of meter type EQTCLR is lower than the previous reading 300 of ", Fault("addEquipmentMeterReadings2", low, Ex("optIgnoreCheck", "false")));
            Assert.Equal(1, count());
            Assert.Equal("true", V(Call("addEquipmentMeterReadings", low), "ApiResult"));
            Assert.Equal(0, count());
            Assert.Equal(100, Convert.ToDouble(Sql("SELECT r.Display FROM MTMeterReadings r INNER JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID WHERE g.EquipmentID = " + e1 + " AND g.ReadingDate = '" + D(Today.AddHours(9)) + "'")));

            Func<XElement, string> add = g => Fault("addEquipmentMeterReadings2", g, Ex("optIgnoreCheck", "true"));
            Assert.Equal("The equipment (EQT-E1) has no active meter of meter type EQTSCAN.", add(new XElement("ReadingGroup", Eq("EQT-E1"), Ex("ReadingDate", D(Today)), new XElement("Readings", Reading("EQTSCAN", 1)))));
            Assert.Equal("MeterType not identified.  Invalid Code (NOPE) specified.", add(new XElement("ReadingGroup", Eq("EQT-E1"), Ex("ReadingDate", D(Today)), new XElement("Readings", Reading("NOPE", 1)))));
            Assert.Equal("The required field 'ReadingDate' was not supplied.", add(new XElement("ReadingGroup", Eq("EQT-E1"), new XElement("Readings", Reading("EQTBW", 1)))));
            Assert.Equal("Equipment not identified.  Invalid Code (NOPE) specified.", add(new XElement("ReadingGroup", Eq("NOPE"), Ex("ReadingDate", D(Today)), new XElement("Readings", Reading("EQTBW", 1)))));
            Assert.Equal(0, Int("SELECT COUNT(*) FROM MTMeterReadingGroups WHERE EquipmentID = " + e1 + " AND ReadingDate = '" + D(Today) + "'"));
        }

        [Fact]
        public void ContractsListGetLeaseUploaderAndBillGroup()
        {
            Assert.Equal(new[] { "EQT-CT1", "EQT-CT2", "EQT-CT3" }, Codes(Call("getContractList", Stamp()), "ContractNumber").Where(c => c.StartsWith("EQT-")).OrderBy(c => c));
            Assert.Equal(new[] { "EQT-CT1", "EQT-CT3" }, Codes(Call("getContractListForCustomer", Cu("EQT-C1"), Stamp()), "ContractNumber").OrderBy(c => c));

            var c = Call("getContract", Code("ContractNumber", "EQT-CT1"));
            Assert.Equal(new[] { "EQT-CT1", "EQT-C1", "EQTCC", "EqT active", "EQTMON", "EQTBC" }, new[] { "ContractNumber", "Customer", "Type", "Status", "BillingCycle", "BillCode" }.Select(n => Codes(c, n)[0]));
            Assert.Equal(new[] { "EQT-E1" }, Codes(c, "EquipmentNumber"));
            Assert.Equal(new[] { "99.5", D(Today.AddDays(9)), "North" }, new[] { V(c, "BaseRate"), V(c, "BillingPeriodThrough"), (string)Child(Child(c, "CustomProperty"), "Value") });
            var c2 = Call("getContract", Id("ContractNumber", ct2));
            Assert.Equal("EQT-CT2", Codes(c2, "ContractNumber")[0]);
            Assert.Equal(V(c2, "BillingPeriod"), V(c2, "BillingPeriodThrough"));
            Assert.Equal("WS_Contracts.getContract, Contract not identified.  Invalid Code (NOPE) specified.", Fault("getContract", Code("ContractNumber", "NOPE")));

            var lu = Call("getContractForLeaseUploader", Id("ContractID", ct1));
            Assert.Equal(new[] { "EQT-CT1", "EQTBG", "EqT group" }, new[] { Codes(lu, "Contract")[0], V(lu, "BillGroup"), V(lu, "Description") });
            Assert.Equal("Invalid Contract", Fault("getContractForLeaseUploader", Id("ContractID", 999999)));

            Func<object[], XElement[]> byGroup = a => Call("getContractByBillGroup", new object[] { Ex("BillGroup", "EQTBG") }.Concat(a).ToArray()).Descendants().Where(e => e.Name.LocalName == "ContractDataExt").ToArray();
            var all = byGroup(new object[0]);
            Assert.Equal(new[] { "EQT-CT1", "EQT-CT2" }, all.Select(x => Codes(x, "ContractNumber")[0]));
            var x1 = all[0];
            Assert.Equal(new[] { "EQTMON", "EQTQTR" }, new[] { "BillingCycleInfo", "OverageBillingCycle" }.Select(n => V(Child(x1, n), "Name")));
            Assert.Equal("EqT One", V(Child(x1, "CustomerInfo"), "CustomerName"));
            var detail = Child(x1, "ContractDetailExt");
            Assert.Equal(new[] { "40", "EQTSN1", "5" }, new[] { V(detail, "BaseRate"), V(detail, "SerialNumber"), V(detail, "RateIncreaseValue") });
            Assert.Equal(new[] { "3", "4" }, new[] { "ContractMasterRateSchedules", "MeterGroupMasterRateSchedules" }.Select(n => V(Child(x1, n), "RateIncreaseValue")));
            var group = Child(x1, "ContractMeterGroupData");
            Assert.Equal(new[] { "EQT-MG1", "2000", "6" }, new[] { Codes(group, "ContractMeterGroup")[0], V(group, "CoveredCopies"), V(group, "RateIncreaseValue") });
            Assert.Equal(new[] { "5000", "999999" }, Site.Values(group, "Ending"));
            var meter = Child(group, "ContractMeterData");
            Assert.Equal(new[] { "EQTBW", "1000", "1500", D(Today.AddDays(-12)) }, new[] { V(meter, "MeterType"), V(Child(meter, "StartMeterReading"), "Actual"),
                V(Child(meter, "EndMeterReading"), "Display"), V(Child(meter, "EndMeterReading"), "ReadingDate") });

            Assert.Equal(new[] { "EQT-CT2" }, byGroup(new object[] { new XElement("optGetSince"), new XElement("GetNew"), new XElement("GetModified"), Id("optContract", ct2) }).Select(x => Codes(x, "ContractNumber")[0]));
            Assert.Empty(byGroup(new object[] { Ex("optGetSince", D(Today.AddDays(1))), Ex("GetNew", "true"), Ex("GetModified", "true") }));
            Assert.Equal(2, byGroup(new object[] { Ex("optGetSince", D(Today.AddDays(-1))), Ex("GetNew", "true"), Ex("GetModified", "false") }).Length);
        }

        [Fact]
        public void LeasesListAndGet()
        {
            Assert.Equal(new[] { "EQT-L1", "EQT-L2" }, Codes(Call("getContractLeaseList", Stamp()), "ContractLeaseNumber").Where(c => c.StartsWith("EQT-")).OrderBy(c => c));
            Assert.Equal(new[] { "EQT-L1", "EQT-L2" }, Codes(Call("getContractLeaseListForCustomer", Cu("EQT-C1"), Stamp()), "ContractLeaseNumber").OrderBy(c => c));
            Assert.Empty(Codes(Call("getContractLeaseListForCustomer", Cu("EQT-C2"), Stamp()), "ContractLeaseNumber"));

            var l = Call("getContractLease", Code("LeaseNumber", "EQT-L1"));
            Assert.Equal(new[] { "EQT-L1", "EQT-C1", "EQT-E1", "EQTFMV", "EqT Leasing" }, new[] { "ContractLeaseNumber", "Customer", "Equipment", "LeaseCode", "LeaseCompany" }.Select(n => Codes(l, n)[0]));
            Assert.Equal(new[] { "5000", "150", "36", "6.5", "First lease" }, new[] { "LeaseFunded", "LeasePayment", "Term", "InterestRate", "Notes" }.Select(n => V(l, n)));
            var d = Child(l, "ContractLeaseDetail");
            Assert.Equal(new[] { "EQT-E1", "LCO-77", "5000" }, new[] { Codes(d, "EquipmentNumber")[0], V(d, "LeaseEquipmentNumber"), V(d, "FinancedAmount") });
            Assert.Equal("ContractLease not identified.  Invalid Code (NOPE) specified.", Fault("getContractLease", Code("LeaseNumber", "NOPE")));
        }

        [Fact]
        public void FMAuditFeedsReadingsDeviceAndAuditDates()
        {
            Func<bool, string[]> customers = newEquipment => Codes(Call("ECIFMACustomerList", Ex("OnlyWithMetersDue", "true"), Ex("IncludeNewEquipment", newEquipment ? "true" : "false"), Opt()), "CustomerNumber");
            Func<bool, XElement> equipment = onlyDue => Call("ECIFMAEquipmentList", Cu("EQT-C2"), Ex("OnlyWithMetersDue", onlyDue ? "true" : "false"), Opt());
            Func<string, string, XElement[], XElement> asset = (id, date, meters) => new XElement("AssetMeterReadings", Ex("AssetID", id), Ex("IPAddress", "10.2.2.2"), Ex("MACAddress", "AA-BB"),
                date == null ? new XElement("LastAuditDate") : Ex("LastAuditDate", date), new XElement("Meters", meters));
            Func<string, XElement, string[]> fma = (method, a) => { var r = Call(method, a); return new[] { V(r, "Status"), V(r, "StatusDescription") }; };

            Assert.Contains("EQT-C2", customers(false));
            Assert.Contains("EQT-C1", Codes(Call("ECIFMACustomerList", Ex("OnlyWithMetersDue", "false"), Ex("IncludeNewEquipment", "false"), Opt()), "CustomerNumber"));
            var list = equipment(false);
            Assert.Equal(new[] { "EQT-E2", "EQTSN2", "EQTCC", "EQTBC", "true", D(Today.AddDays(-3)), "EqT Make", "en-US" }, new[] { Codes(list, "EquipmentNumber")[0], V(list, "SerialNumber"),
                Codes(list, "ContractType")[0], Codes(list, "BillCode")[0], V(list, "IsContractActive"), V(list, "MeterDueDate"), V(list, "MakeDescription"), V(list, "Language") });
            Assert.Equal(new[] { "EQT-E2" }, Codes(equipment(true), "EquipmentNumber"));

            Assert.Equal(new[] { "Success", "1 meter reading(s) saved for asset EQT-E2." }, fma("ECIFMAInsertMeterReadings", asset("EQT-E2", D(Today.AddHours(8)), new[] { Reading("EQTBW", 500) })));
            Assert.DoesNotContain("EQT-C2", customers(false));
            Assert.Contains("EQT-C2", customers(true));
            Assert.Empty(Codes(equipment(true), "EquipmentNumber"));

            Assert.Equal("Success", fma("ECIFMAUpdateDevice", asset("EQT-E2", null, new XElement[0]))[0]);
            Assert.Equal("10.2.2.2", V(Call("getEquipment", Eq("EQT-E2")), "IPAddress"));
            Assert.Equal(new[] { "Success", "1 meter reading(s) saved for asset EQT-E2." }, fma("ECIFMAUpdateDevice", asset("EQT-E2", D(Today.AddHours(9)), new[] { Reading("EQTBW", 600) })));
            var e = Call("getEquipment", Eq("EQT-E2"));
            Assert.Equal(new[] { "10.2.2.2", "AA-BB", "600" }, new[] { V(e, "IPAddress"), V(e, "MACAddress"), V(e, "MostRecentReading") });
            Assert.Equal(new[] { "Last FMAudit" }, e.Descendants().Where(x => x.Name.LocalName == "CustomProperty").Select(x => (string)x.Elements().First(n => n.Name.LocalName == "Name")));
            Assert.Equal(new[] { "Success", "Equipment record updated with no meters processed." }, fma("ECIFMAUpdateDevice", asset("EQT-E2", D(Today.AddHours(10)), new XElement[0])));
            Assert.StartsWith("The reading 550 of meter type EQTBW is lower than the previous reading 600 of ", fma("ECIFMAUpdateDevice", asset("EQT-E2", D(Today.AddHours(11)), new[] { Reading("EQTBW", 550) }))[1]);
            Assert.Equal(new[] { "Error", "Equipment not identified.  Invalid Code (NOPE) specified." }, fma("ECIFMAInsertMeterReadings", asset("NOPE", null, new[] { Reading("EQTBW", 1) })));

            var updated = Codes(Call("ECIFMAEquipCustUpdateList", new XElement("ModifiedDate", D(Today.AddDays(-1))), Opt()), "EquipmentNumber");
            Assert.Contains("EQT-E1", updated);
            Assert.Contains("EQT-E2", updated);

            var dates = new XElement("AccountAuditDates", new XElement("AuditDates", new[] { "EQT-C2", "NOPE" }.Select(a => new XElement("FMAAccountAuditDate", Ex("AccountID", a), Ex("LastAuditDate", D(Today))))));
            Assert.Equal("1 of 2 accounts updated.", V(Call("ECIFMAUpdateAccountAuditDate", dates), "StatusDescription"));
            Assert.Equal(1, Int("SELECT COUNT(*) FROM ARCustomerCustomProperties p INNER JOIN ARCustomers c ON c.CustomerID = p.CustomerID INNER JOIN ShAttributes a ON a.ShAttributeID = p.ShAttributeID WHERE c.CustomerNumber = 'EQT-C2' AND a.AttributeName = 'Last FMAudit'"));
        }
    }
}
