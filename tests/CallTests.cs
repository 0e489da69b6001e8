using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Technicians and service calls (jobs P20–P23): creating, listing, reading, assigning, dispatching, saving,
    /// rescheduling, completing and closing calls. Technicians, customers and equipment are inserted with SQL.</summary>
    [Collection("site")]
    public class CallTests
    {
        const string Api = ServiceTests.Api;
        static readonly object Lock = new object();
        static string seeded;
        static int serial;
        readonly Site site;
        readonly string db;

        public CallTests(Site site)
        {
            this.site = site;
            db = "pip_" + site.CompanyID;
            lock (Lock)
                if (seeded != site.CompanyID) { Seed(); seeded = site.CompanyID; }
        }

        void Seed()
        {
            using (var con = Site.Open(db))
                Site.Exec(con, @"
INSERT INTO GLBranches (BranchID, BranchNumber, DefaultWarehouseID) VALUES (9701, 'C7BR1', 9701), (9702, 'C7BR2', NULL)
INSERT INTO ICWarehouses (WarehouseID, Warehouse) VALUES (9701, 'C7WH'), (9702, 'C7VAN')
INSERT INTO ICBins (BinID, Bin, WarehouseID) VALUES (9701, 'C7BIN', 9702)
INSERT INTO SCTerritories (TerritoryID, Territory) VALUES (9701, 'C7NORTH')
INSERT INTO ICDeliveryMethods (DeliveryMethodID, DeliveryMethod) VALUES (9701, 'C7TRUCK')
INSERT INTO SHAgents (AgentID, AgentNumber, FirstName, LastName, BranchID) VALUES (9701, 'C7TECH1', 'Ann', 'Archer', 9701), (9702, 'C7TECH2', 'Bob', 'Baker', 9702)
INSERT INTO SCTechnicians (TechnicianID, BackupTechnicianID, WarehouseID, BinID, TerritoryID, DeliveryMethodID) VALUES (9701, 9702, 9702, 9701, 9701, 9701), (9702, NULL, 9702, 9701, 9701, 9701)
INSERT INTO SHAgentUnavailableHistory (AgentID, BackupTechnicianID, Description, UnavailableFrom, UnavailableTo) VALUES (9701, 9702, 'Training', '2030-01-10', '2030-01-12')
INSERT INTO SCPriorities (PriorityID, Priority, Rank) VALUES (9701, 'C7HIGH', 1), (9702, 'C7LOW', 5)
INSERT INTO SCCallTypes (CallTypeID, CallType, PriorityID) VALUES (9701, 'C7REPAIR', 9701)
INSERT INTO SCProblemCodes (ProblemCodeID, ProblemCode) VALUES (9701, 'C7JAM'), (9702, 'C7NOISE')
INSERT INTO SCRepairCodes (RepairCodeID, RepairCode) VALUES (9701, 'C7ROLLER'), (9702, 'C7CLEAN')
INSERT INTO SHOnHoldCodes (OnHoldCodeID, OnHoldCode) VALUES (9701, 'C7PARTS')
INSERT INTO SCIncompleteCodes (IncompleteCodeID, IncompleteCode, OnHoldCodeID) VALUES (9701, 'C7NEEDPART', 9701)
INSERT INTO SCCancelCodes (CancelCodeID, CancelCode) VALUES (9701, 'C7DUP')
INSERT INTO MTMeterTypes (MeterTypeID, MeterType) VALUES (9701, 'C7BW'), (9702, 'C7COLOR')
INSERT INTO ICModels (Model) VALUES ('C7MODEL')
INSERT INTO ICItems (Item, ModelID) SELECT 'C7COPIER', ModelID FROM ICModels WHERE Model = 'C7MODEL'
INSERT INTO ICItems (Item) VALUES ('C7PART1'), ('C7PART2')
INSERT INTO ARCustomers (CustomerNumber, CustomerName, Address, City, Phone1) VALUES ('C7CUST', 'Copy Shop', '9 Main St', 'Springfield', '555-0100')
INSERT INTO SCEquipments (EquipmentNumber, ItemID, SerialNumber, CustomerID, PriorityID, Address, City, Location, Contact)
  SELECT 'C7EQ1', i.ItemID, 'SN-C71', c.CustomerID, 9701, '9 Main St', 'Springfield', '2nd floor', 'Dana' FROM ICItems i, ARCustomers c WHERE i.Item = 'C7COPIER' AND c.CustomerNumber = 'C7CUST'
INSERT INTO SCEquipments (EquipmentNumber, ItemID, SerialNumber, CustomerID) SELECT 'C7EQ2', ItemID, 'SN-C72', CustomerID FROM SCEquipments WHERE EquipmentNumber = 'C7EQ1'
INSERT INTO MTMeters (MeterID, EquipmentID, Description, MeterTypeID) SELECT 9701, EquipmentID, 'Black', 9701 FROM SCEquipments WHERE EquipmentNumber = 'C7EQ1'
INSERT INTO MTMeters (MeterID, EquipmentID, Description, MeterTypeID) SELECT 9702, EquipmentID, 'Color', 9702 FROM SCEquipments WHERE EquipmentNumber = 'C7EQ1'");
        }

        // SOAP values: <name><Value>v</Value></name>, codes <name><Code><Value>c</Value></Code></name>, ids, dates.
        static XElement S(string name, object v) => new XElement(name, new XElement("Value", v));
        static XElement Code(string name, string code) => new XElement(name, S("Code", code));
        static XElement Id(string name, int id) => new XElement(name, S("ID", id));
        static XElement Date(string name, DateTime d) => new XElement(name, new XElement("Value", d.ToString("s")), new XElement("Valid", "true"));
        static XElement Call(params object[] fields) => new XElement("call", fields);
        static XElement El(XElement x, string name) => x?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        static string V(XElement x, params string[] path)
        {
            foreach (string p in path) x = El(x, p);
            return x == null ? null : (string)El(x, "Value") ?? x.Value;
        }
        static string[] Vs(XElement x, string paths) => paths.Split(' ').Select(p => V(x, p.Split('/'))).ToArray();
        static string[] Calls(XElement list) => (El(list, "Details")?.Elements() ?? new XElement[0]).Select(d => V(d, "CallNumber", "Code")).ToArray();

        XElement R(string method, params XElement[] args)
        {
            var r = Site.Call("PublicAPIService.asmx", Api, method, new object[] { site.Auth() }.Concat(args).ToArray());
            Assert.True(Site.Fault(r.Item2) == null, method + ": " + Site.Fault(r.Item2));
            return r.Item2.Elements().FirstOrDefault();
        }
        string Error(string method, params XElement[] args)
        {
            return Site.Fault(Site.Call("PublicAPIService.asmx", Api, method, new object[] { site.Auth() }.Concat(args).ToArray()).Item2);
        }
        object Sql(string sql) => Site.Scalar(db, sql);

        /// <summary>A new call on the equipment through addCall; returns its number.</summary>
        string NewCall(string equipment = "C7EQ1", string tech = null)
        {
            var args = new[] { Code("Equipment", equipment), S("Caller", "Dana"), S("Description", "Paper jam " + ++serial), tech == null ? null : Code("optTechnicianOverride", tech), Code("optCallType", "C7REPAIR") };
            return V(R("addCall", args.Where(a => a != null).ToArray()), "Code");
        }
        XElement GetCall(string number) => R("getCall", Code("CallNumber", number));
        object Col(string number, string column) => Sql("SELECT " + column + " FROM SCCalls WHERE CallNumber = '" + number + "'");

        [Fact]
        public void Technicians()
        {
            var list = El(R("getTechnicianList", new XElement("TimeStamp", "")), "Details").Elements().ToList();
            var ann = list.Single(d => V(d, "Technician", "Code") == "C7TECH1");
            Assert.Equal(new[] { "Ann", "Archer", "true" }, Vs(ann, "FirstName LastName Active"));
            Assert.Contains(list, d => V(d, "Technician", "Code") == "C7TECH2");

            var tech = R("getTechnician", Code("Technician", "C7TECH1"));
            Assert.Equal(new[] { "9701", "Ann", "Archer", "C7VAN", "C7BIN", "C7NORTH", "C7TRUCK" }, Vs(tech, "Technician/ID FirstName LastName Warehouse/Code Bin/Code Territory/Code DeliveryMethod/Code"));
            Assert.Equal("C7BR1", V(R("getTechnicianBranch", Id("Technician", 9701)), "Code"));
            Assert.Equal("C7WH", V(R("getTechnicianBranchWarehouse", Code("Technician", "C7TECH1")), "Code"));
            var bin = R("getTechnicianBin", Code("Technician", "C7TECH1"));
            Assert.Equal(new[] { "C7VAN", "C7BIN" }, Vs(bin, "Warehouse/Code Bin/Code"));

            var avail = R("getTechnicianAvailability", Code("Technician", "C7TECH1"), Date("optStartDate", new DateTime(2030, 1, 1)), new XElement("TimeStamp", ""));
            Assert.Equal("C7TECH2", V(avail, "BackupTechnician", "Code"));
            var off = El(avail, "Details").Elements().Single();
            Assert.Equal(new[] { "Training", "C7TECH2" }, Vs(off, "Description BackupTechnician/Code"));
            Assert.Equal(new DateTime(2030, 1, 12), DateTime.Parse(V(off, "UnavailableTo")));
            Assert.Empty(El(R("getTechnicianAvailability", Code("Technician", "C7TECH1"), Date("optStartDate", new DateTime(2030, 2, 1)), new XElement("TimeStamp", "")), "Details").Elements());

            R("setTechGPSPoint", Code("techNumber", "C7TECH2"), S("latitude", 40.5), S("longitude", -74.25), S("optInfo", "phone"));
            Assert.Equal(-74.25, Convert.ToDouble(Sql("SELECT Longitude FROM SCTechnicians WHERE TechnicianID = 9702")));
            Assert.Equal("phone", Sql("SELECT GPSSystemInfo FROM SCTechnicianGPSDataHistory WHERE TechnicianID = 9702 AND Latitude = 40.5"));
        }

        [Fact]
        public void TechnicianErrors()
        {
            Assert.EndsWith("Technician not identified.  Invalid Code (NOTECH) specified.", Error("getTechnicianBin", Code("Technician", "NOTECH")));
            Assert.EndsWith("Technician's Branch has no default warehouse specified.", Error("getTechnicianBranchWarehouse", Code("Technician", "C7TECH2")));
            Assert.Equal("The required field 'latitude' was not supplied.", Error("setTechGPSPoint", Code("techNumber", "C7TECH2"), S("longitude", 1)));
        }

        [Fact]
        public void CreateCalls()
        {
            // addCall: the equipment's customer and address, the technician, type and PO given.
            string one = V(R("addCall", Code("Equipment", "C7EQ1"), S("Caller", "Dana"), S("Description", "Jams"), Code("optTechnicianOverride", "C7TECH1"),
                S("optPONumber", "PO-71"), Code("optCallType", "C7REPAIR")), "Code");
            Assert.Equal(new object[] { "P", 9701, "PO-71", 9701, "9 Main St", one }, new[] { Col(one, "Status"), Col(one, "TechnicianID"), Col(one, "PONumber"),
                Col(one, "CallTypeID"), Col(one, "AddressStreet"), Sql("SELECT w.WorkOrderNumber FROM SCCalls c JOIN SCWorkOrders w ON w.WorkOrderID = c.WorkOrderID WHERE c.CallNumber = '" + one + "'") });

            // addCall2: the call object's own number, priority, address and notes are kept without technician or type.
            var two = R("addCall2", Call(Code("CallNumber", "C7-OWN"), Code("EquipmentNumber", "C7EQ2"), S("Caller", "Eve"), S("Description", "Streaks"),
                Code("PriorityCode", "C7LOW"), S("Address", "1 Side St"), S("Notes", "Back door"), S("WorkOrderRemarks", "Site visit")));
            Assert.Equal("C7-OWN", V(two, "Code"));
            var c2 = GetCall("C7-OWN");
            Assert.Equal(new[] { "C7LOW", "1 Side St", "Back door", "C7EQ2", "C7CUST" }, Vs(c2, "PriorityCode/Code Address Notes EquipmentNumber/Code CustomerNumber/Code"));
            Assert.Equal("Site visit", Sql("SELECT Remarks FROM SCWorkOrders WHERE WorkOrderNumber = 'C7-OWN'"));

            // AddMultipleCalls: one work order under the number given, every call saved.
            XElement Item(string eq) => new XElement("CallData", Code("EquipmentNumber", eq), S("Caller", "Fay"), S("Description", "PM"), Code("TechnicianNumber", "C7TECH2"), Code("CallType", "C7REPAIR"));
            var wo = R("AddMultipleCalls", new XElement("calls", Code("WorkOrder", "C7WO-M"), new XElement("Calls", Item("C7EQ1"), Item("C7EQ2"))));
            Assert.Equal("C7WO-M", V(wo, "Code"));
            string woWhere = " FROM SCCalls c JOIN SCWorkOrders w ON w.WorkOrderID = c.WorkOrderID WHERE w.WorkOrderNumber = 'C7WO-M'";
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT COUNT(*)" + woWhere + " AND c.TechnicianID = 9702")));

            // AddCallToExistingWorkOrder
            string three = V(R("AddCallToExistingWorkOrder", Call(Code("EquipmentNumber", "C7EQ1"), S("Caller", "Fay"), S("Description", "Toner")), Code("WorkOrder", "C7WO-M")), "Code");
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT COUNT(*)" + woWhere)));
            Assert.Contains(three, Calls(R("getCallListForWorkOrder", Code("WorkOrderNumber", "C7WO-M"), new XElement("TimeStamp", ""))));

            // Unknown equipment: the customer's location, unknown serial number.
            string four = V(R("addCall2", Call(S("UseUnknownEquipment", true), Code("CustomerNumber", "C7CUST"), S("Caller", "Gus"), S("Description", "New printer"),
                Code("CallType", "C7REPAIR"))), "Code");
            var c4 = GetCall(four);
            Assert.Equal(new[] { "C7CUST", "---", "UNKNOWN EQUIPMENT", "Springfield" }, Vs(c4, "CustomerNumber/Code SerialNumber EquipmentLocation City"));
        }

        [Fact]
        public void CreateCallErrors()
        {
            Assert.EndsWith("Equipment not identified.  Invalid Code (NOEQ) specified.", Error("addCall", Code("Equipment", "NOEQ"), S("Caller", "x"), S("Description", "y")));
            Assert.EndsWith("The required field 'Caller' was not supplied.", Error("addCall", Code("Equipment", "C7EQ1"), S("Description", "y")));
            Assert.EndsWith("Call Type not identified.  Invalid Code (NOTYPE) specified.", Error("addCall2", Call(Code("EquipmentNumber", "C7EQ1"), S("Caller", "x"), S("Description", "y"), Code("CallType", "NOTYPE"))));
            Assert.EndsWith("If you are using unknown equipment you need a customer", Error("addCall2", Call(S("UseUnknownEquipment", true), S("Caller", "x"), S("Description", "y"))));
        }

        [Fact]
        public void ListAndGetCalls()
        {
            string a = NewCall(tech: "C7TECH1"), b = NewCall(), other = NewCall("C7EQ2"), done = NewCall();
            R("markCallComplete", Code("CallNumber", done), Date("CloseDate", DateTime.Now));
            var ts = new XElement("TimeStamp", "");
            Assert.Subset(Calls(R("getCallList", ts)).ToHashSet(), new[] { a, b, other, done }.ToHashSet());
            var open = Calls(R("getOpenCallList", ts));
            Assert.Subset(open.ToHashSet(), new[] { a, b, other }.ToHashSet());
            Assert.DoesNotContain(done, open);
            var forEq = Calls(R("getCallListForEquipment", Code("EquipmentNumber", "C7EQ1"), ts));
            Assert.Subset(forEq.ToHashSet(), new[] { a, b, done }.ToHashSet());
            Assert.DoesNotContain(other, forEq);
            var openEq = Calls(R("getOpenCallListForEquipment", Code("EquipmentNumber", "C7EQ1"), ts));
            Assert.Contains(a, openEq);
            Assert.DoesNotContain(done, openEq);
            var detail = El(R("getCallList", ts), "Details").Elements().Single(d => V(d, "CallNumber", "Code") == a);
            Assert.Equal(new[] { "C7EQ1", "C7MODEL", "SN-C71", "P", "C7TECH1" }, Vs(detail, "EquipmentNumber/Code ModelNumber/Code SerialNumber StatusCode/Code TechnicianNumber/Code"));

            foreach (string method in new[] { "getCall", "getServiceCall" })
            {
                var call = R(method, Code("CallNumber", a));
                Assert.Equal(new[] { a, "Dana", "C7EQ1", "SN-C71", "C7MODEL", "C7CUST", "Copy Shop", "555-0100", "2nd floor", "Dana", "P", "C7TECH1", "C7REPAIR", "C7HIGH", "1", a, "9 Main St" },
                    Vs(call, "CallNumber/Code Caller EquipmentNumber/Code SerialNumber Model/Code CustomerNumber/Code CustomerName Phone1 EquipmentLocation EquipmentContact StatusCode/Code TechnicianNumber/Code CallType/Code PriorityCode/Code Rank WorkOrderNumber/Code Address"));
                Assert.Equal(new[] { "C7BW", "C7COLOR" }, El(call, "Meters").Elements().Select(m => V(m, "MeterType", "Code")));
            }
            Assert.Equal("WS_Call.getServiceCall, Call not identified.  Invalid Code (NOCALL) specified.", Error("getServiceCall", Code("CallNumber", "NOCALL")));
            Assert.Equal("WS_Call.getCallListForEquipment, Equipment not identified.  Invalid Code (NOEQ) specified.", Error("getCallListForEquipment", Code("EquipmentNumber", "NOEQ"), ts));
        }

        [Fact]
        public void CallWorkflow()
        {
            string n = NewCall();
            R("setCallTechnician", Code("CallNumber", n), Code("TechnicianNumber", "C7TECH1"));
            Assert.Equal(new object[] { "S", 9701 }, new[] { Col(n, "Status"), Col(n, "TechnicianID") });
            Assert.Equal("WS_Call.Dispatch, Technician is not assigned to call.  Can't dispatch.", Error("setCallDispatched", Code("CallNumber", n), Code("TechnicianNumber", "C7TECH2"), Date("DispatchTime", DateTime.Now)));
            R("setCallDispatched", Code("CallNumber", n), Id("TechnicianNumber", 9701), Date("DispatchTime", DateTime.Now));
            Assert.Equal(new object[] { "D", 1 }, new[] { Col(n, "Status"), Sql("SELECT COUNT(*) FROM SCDispatches d JOIN SCCalls c ON c.CallID = d.CallID WHERE c.CallNumber = '" + n + "'") });
            R("setCallUndispatched", Code("CallNumber", n), Code("TechnicianNumber", "C7TECH1"));
            Assert.Equal("S", Col(n, "Status"));
            R("setCallDispatched", Code("CallNumber", n), Code("TechnicianNumber", "C7TECH1"), Date("DispatchTime", DateTime.Now));

            // The technician's report: completed, with labor (9:00 to 18:30 on a Monday: 8 regular hours, 1.5 overtime), parts, meters and codes.
            var labor = new XElement("CallLabor", Code("TechnicianNumber", "C7TECH1"), Date("ArrivalDate", new DateTime(2030, 1, 7, 9, 0, 0)),
                Date("DepartureDate", new DateTime(2030, 1, 7, 18, 30, 0)), S("OdometerStart", 100), S("OdometerEnd", 130), S("TravelHours", 0.5));
            var result = R("saveCall", Call(Code("CallNumber", n), Code("StatusCode", "CMP"), S("MiscCharge", 12.5), S("Notes", "Replaced roller"),
                new XElement("Labors", labor),
                new XElement("MaterialsUsed", new XElement("CallMaterial", Code("Item", "C7PART1"), S("Quantity", 2))),
                new XElement("Meters", new XElement("CallMeter", Code("MeterType", "C7BW"), S("MeterReading", 12345))),
                new XElement("ProblemCodes", Code("eaCodeType", "C7JAM"), Code("eaCodeType", "C7NOISE")),
                new XElement("RepairCodes", Code("eaCodeType", "C7ROLLER"))), new XElement("optReschedule"));
            Assert.Equal("true", V(result, "ApiResult"));
            var call = GetCall(n);
            Assert.Equal(new[] { "CMP", "12.5", "Replaced roller" }, Vs(call, "StatusCode/Code MiscCharge Notes"));
            var l = El(call, "Labors").Elements().Single();
            Assert.Equal(new[] { "C7TECH1", "130", "0.5" }, Vs(l, "TechnicianNumber/Code OdometerEnd TravelHours"));
            Assert.Equal(new DateTime(2030, 1, 7, 18, 30, 0), DateTime.Parse(V(l, "DepartureDate")));
            var part = El(call, "MaterialsUsed").Elements().Single();
            Assert.Equal(new[] { "C7PART1", "2", "Used" }, Vs(part, "Item/Code Quantity UsageStatus/Code"));
            Assert.Equal(new[] { "12345 true", "0 false" }, El(call, "Meters").Elements().Select(m => V(m, "MeterReading") + " " + V(m, "MeterReading", "Valid")));
            Assert.Equal(new[] { "C7JAM", "C7NOISE" }, El(call, "ProblemCodes").Elements().Select(p => V(p, "Code")).OrderBy(c => c));
            Assert.Equal("C7ROLLER", V(El(call, "RepairCodes").Elements().Single(), "Code"));
            string where = " WHERE CallID = " + Col(n, "CallID");
            Assert.Equal(new object[] { 8.0, 1.5, 0, 2.0, 2 }, new[] { Sql("SELECT LaborHours FROM SCCallLabors" + where), Sql("SELECT OvertimeHours FROM SCCallLabors" + where),
                Sql("SELECT COUNT(*) FROM SCDispatches" + where), Sql("SELECT PartsQuantity FROM SCReports" + where),
                Sql("SELECT COUNT(*) FROM SCReportProblemCodes p JOIN SCReports r ON r.ReportID = p.ReportID" + where.Replace("CallID", "r.CallID")) });
            Assert.NotNull(Col(n, "CloseDate") as DateTime?);

            // Once invoiced (elsewhere) the labor is invoiced labor: getCall leaves it out, getServiceCall shows it and the report's codes.
            Sql("UPDATE SCCalls SET Status = 'I'" + where + " UPDATE SCCallLabors SET LaborType = 2" + where + " DELETE FROM SCQReportProblemCodes" + where);
            Assert.Null(El(GetCall(n), "Labors"));
            var invoiced = R("getServiceCall", Code("CallNumber", n));
            Assert.Equal(new[] { 1, 2 }, new[] { El(invoiced, "Labors").Elements().Count(), El(invoiced, "ProblemCodes").Elements().Count() });

            // markCallComplete voids the dispatch of a dispatched call, not the technician's next one; setCallClosed closes it on its close date.
            string m = NewCall(tech: "C7TECH2"), next = NewCall(tech: "C7TECH2");
            foreach (string d in new[] { m, next }) R("setCallDispatched", Code("CallNumber", d), Code("TechnicianNumber", "C7TECH2"), Date("DispatchTime", DateTime.Now));
            Assert.Equal("true", (string)R("markCallComplete", Code("CallNumber", m), Date("CloseDate", new DateTime(2030, 1, 9))));
            Assert.Equal(new object[] { "CMP", new DateTime(2030, 1, 9), "D", next }, new[] { Col(m, "Status"), Col(m, "CloseDate"), Col(next, "Status"),
                Sql("SELECT c.CallNumber FROM SCDispatches d JOIN SCCalls c ON c.CallID = d.CallID WHERE d.TechnicianID = 9702") });
            R("setCallClosed", new XElement("Call", Code("CallNumber", m), Code("StatusCode", "C"), Date("CloseDate", new DateTime(2030, 1, 10))), new XElement("Reschedule"));
            Assert.Equal(new object[] { "C", new DateTime(2030, 1, 10) }, new[] { Col(m, "Status"), Col(m, "CloseDate") });
        }

        [Fact]
        public void RescheduleCreatesFollowUpCall()
        {
            string n = NewCall(tech: "C7TECH1");
            XElement Closed(params object[] more) => Call(new object[] { Code("CallNumber", n), Code("StatusCode", "OKB"), Date("CloseDate", new DateTime(2030, 1, 7, 12, 0, 0)),
                new XElement("MaterialsNeeded", new XElement("CallMaterial", Code("Item", "C7PART2"), S("Quantity", 1))) }.Concat(more).ToArray());
            var yes = new XElement("optReschedule", new XElement("Value", true));
            Assert.EndsWith("Call reschedule requested, but no incomplete code is given.  The incomplete code is required when a reschedule is requested.",
                Error("saveCall", Closed(Code("IncompleteDeliveryMethod", "C7TRUCK")), yes));
            Assert.EndsWith("Delivery Method not specified.  It must be specified by supplying the ID or Code value.", Error("saveCall", Closed(Code("IncompleteCode", "C7NEEDPART")), yes));
            Assert.Equal("P", Col(n, "Status"));

            R("saveCall", Closed(Code("IncompleteCode", "C7NEEDPART"), S("IncompleteDescription", "Needs a part"), Code("IncompleteDeliveryMethod", "C7TRUCK")), yes);
            Assert.Equal("OKB", Col(n, "Status"));
            var b = GetCall(n + "B");
            Assert.Equal(new[] { "H", "C7PARTS", "C7TECH1", "C7EQ1" }, Vs(b, "StatusCode/Code HoldCode/Code TechnicianNumber/Code EquipmentNumber/Code"));
            var part = El(b, "MaterialsUsed").Elements().Single();
            Assert.Equal(new[] { "C7PART2", "Needed" }, Vs(part, "Item/Code UsageStatus/Code"));
            Assert.Equal(9701, Sql("SELECT DeliveryMethodID FROM SCCallMaterials m JOIN SCCalls c ON c.CallID = m.CallID WHERE c.CallNumber = '" + n + "B'"));
            var detail = El(R("getCallList", new XElement("TimeStamp", "")), "Details").Elements().Single(d => V(d, "CallNumber", "Code") == n + "B");
            Assert.Equal(new[] { n, n }, Vs(detail, "ParentCallNumber/Code MasterParentCallNumber/Code"));
            Assert.Equal("Needs a part", V(GetCall(n), "IncompleteDescription"));
        }

        [Fact]
        public void SaveRules()
        {
            string n = NewCall(tech: "C7TECH1");
            XElement Save(params object[] fields) => Call(new object[] { Code("CallNumber", n) }.Concat(fields).ToArray());
            Assert.EndsWith("Call can't be Invoiced Remotely.", Error("saveCall", Save(Code("StatusCode", "I")), new XElement("optReschedule")));
            Assert.EndsWith("Call Status is not a valid code.", Error("saveCall", Save(Code("StatusCode", "ZZ")), new XElement("optReschedule")));
            Assert.EndsWith("Problem Code not identified.  Invalid Code (NOPE) specified.", Error("saveCall", Save(new XElement("ProblemCodes", Code("eaCodeType", "NOPE"))), new XElement("optReschedule")));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM SCQReportProblemCodes q JOIN SCCalls c ON c.CallID = q.CallID WHERE c.CallNumber = '" + n + "'")));

            // A part the company doesn't know: the call goes on hold (BadSync), the known parts are kept and the caller is told.
            var result = R("saveCall", Save(new XElement("MaterialsUsed", new XElement("CallMaterial", Code("Item", "C7PART1"), S("Quantity", 1)),
                new XElement("CallMaterial", Code("Item", "C7BOGUS"), S("Quantity", 1)))), new XElement("optReschedule"));
            Assert.Contains("Found bad parts: C7BOGUS", result.ToString());
            var call = GetCall(n);
            Assert.Equal(new[] { "H", "BadSync", "C7PART1" }, new[] { V(call, "StatusCode", "Code"), V(call, "HoldCode", "Code"), V(El(call, "MaterialsUsed").Elements().Single(), "Item", "Code") });

            // Cancel: status X with the cancel code and comments.
            R("saveCall", Save(Code("StatusCode", "X"), Code("CancelCode", "C7DUP"), S("CancelDescription", "Duplicate"), Date("CloseDate", new DateTime(2030, 1, 2))), new XElement("optReschedule"));
            call = GetCall(n);
            Assert.Equal(new[] { "X", "C7DUP", "Duplicate" }, Vs(call, "StatusCode/Code CancelCode/Code CancelDescription"));
        }
    }
}
