using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Items: item master, lookups, vendors, price and out cost, stock, physical inventory, transfers, makes and models.</summary>
    [Collection("site")]
    public class ItemTests
    {
        const string Api = ServiceTests.Api;
        static readonly object Lock = new object();
        static string seededFor;
        static int wh, truck, bin, t1, t2, branch, tracking, rep, v1;
        readonly Site site;
        readonly string db;

        public ItemTests(Site site)
        {
            this.site = site;
            db = "pip_" + site.CompanyID;
            lock (Lock) if (seededFor != site.CompanyID) { Seed(); seededFor = site.CompanyID; }
        }

        object Sql(string sql) => Site.Scalar(db, sql);

        /// <summary>The ID of a code-table row, added (with an ID from 5001 up) when missing.</summary>
        int Id(string table, string idCol, string codeCol, string code, string cols = "", string vals = "")
        {
            return Convert.ToInt32(Sql("IF NOT EXISTS (SELECT * FROM " + table + " WHERE " + codeCol + " = '" + code + "') INSERT INTO " + table +
                " (" + idCol + ", " + codeCol + cols + ") SELECT CASE WHEN ISNULL(MAX(" + idCol + "), 0) < 5000 THEN 5001 ELSE MAX(" + idCol + ") + 1 END, '" +
                code + "'" + vals + " FROM " + table + "\nSELECT " + idCol + " FROM " + table + " WHERE " + codeCol + " = '" + code + "'"));
        }

        void Seed()
        {
            // The codes web.config gives addSupply/addPart, and this class's own reference data.
            foreach (var c in new[] { "SUPPLY", "PART", "IT5INV" }) Id("ICInventoryCodes", "InventoryCodeID", "InventoryCode", c);
            foreach (var c in new[] { "SUPPLY", "PART" }) { Id("ICSalesCodes", "SalesCodeID", "SalesCode", c); Id("ICServiceCodes", "ServiceCodeID", "ServiceCode", c); }
            foreach (var c in new[] { "SUPPLIES", "PARTS", "IT5CAT" }) Id("ICCategories", "CategoryID", "Category", c);
            Id("ICModelCategories", "ModelCategoryID", "ModelCategory", "IT5MC");
            Id("ICUnits", "ID", "TextID", "IT5EA");
            int st = Id("ICStockTypes", "StockTypeID", "StockType", "IT5ST");
            wh = Id("ICWarehouses", "WarehouseID", "Warehouse", "IT5WH");
            truck = Id("ICWarehouses", "WarehouseID", "Warehouse", "IT5TRUCK");
            bin = Id("ICBins", "BinID", "Bin", "IT5B1", ", WarehouseID, StockTypeID", ", " + wh + ", " + st);
            t1 = Id("ICBins", "BinID", "Bin", "IT5T1", ", WarehouseID, StockTypeID", ", " + truck + ", " + st);
            t2 = Id("ICBins", "BinID", "Bin", "IT5T2", ", WarehouseID, StockTypeID", ", " + truck + ", " + st);
            branch = Id("GLBranches", "BranchID", "BranchNumber", "IT5BR", ", DefaultWarehouseID", ", " + wh);
            foreach (var t in new[] { Tuple.Create("IT5TECH1", t1), Tuple.Create("IT5TECH2", t2), Tuple.Create("IT5TECH3", 0) })
            {
                int agent = Id("SHAgents", "AgentID", "AgentNumber", t.Item1, ", BranchID", ", " + branch);
                if (t.Item2 > 0) Sql("INSERT INTO SCTechnicians (TechnicianID, WarehouseID, BinID) VALUES (" + agent + ", " + truck + ", " + t.Item2 + ")");
            }
            rep = Id("SHAgents", "AgentID", "AgentNumber", "IT5REP");
            Sql("INSERT INTO ARSalesReps (SalesRepID, Active) VALUES (" + rep + ", 1)");
            tracking = Id("ShTrackingConfigs", "ShTrackingConfigID", "TrackingConfigName", "IT5TC", ", ShTrackingGroupID", ", 1");
            v1 = Convert.ToInt32(Sql("INSERT INTO APVendors (VendorNumber, VendorName) VALUES ('IT5V1', 'Vendor One') SELECT SCOPE_IDENTITY()"));
            Sql("INSERT INTO APVendors (VendorNumber, VendorName) VALUES ('IT5V2', 'Vendor Two')");
            // A make and a model, through the API.
            Call("AddMake", V("makeName", "IT5MAKE"), V("description", "Make of item tests"));
            Call("AddModel", V("modelName", "IT5M1"), C("make", "IT5MAKE"), V("description", "Model one"), C("modelCategory", "IT5MC"));
        }

        static XElement C(string name, string code) => new XElement(name, new XElement("Code", new XElement("Value", code)));
        static XElement V(string name, object value) => new XElement(name, new XElement("Value", value));
        static XElement E(string name, object value) => new XElement(name, value);

        XElement Call(string method, params object[] args)
        {
            var r = Site.Call("PublicAPIService.asmx", Api, method, new object[] { site.Auth() }.Concat(args).ToArray());
            Assert.True(Site.Fault(r.Item2) == null, method + ": " + Site.Fault(r.Item2));
            return r.Item2;
        }

        string Fault(string method, params object[] args)
        {
            string fault = Site.Fault(Site.Call("PublicAPIService.asmx", Api, method, new object[] { site.Auth() }.Concat(args).ToArray()).Item2);
            Assert.NotNull(fault);
            return fault;
        }

        /// <summary>The text at a path of local names ("Item/Code/Value") below the first descendant named like its first step.</summary>
        static string Get(XElement e, string path)
        {
            var steps = path.Split('/');
            var x = e.Descendants().FirstOrDefault(d => d.Name.LocalName == steps[0]);
            foreach (var s in steps.Skip(1)) x = x?.Elements().FirstOrDefault(d => d.Name.LocalName == s);
            return x?.Value;
        }

        /// <summary>A number in its shortest invariant form (12.5000 → 12.5); other text unchanged.</summary>
        static string N(string v) => v != null && decimal.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d.ToString("0.####", CultureInfo.InvariantCulture) : v;

        static string[] Gets(XElement e, params string[] paths) => paths.Select(p => N(Get(e, p))).ToArray();

        /// <summary>The elements named name below e (list entries).</summary>
        static XElement[] All(XElement e, string name) => e.Descendants().Where(d => d.Name.LocalName == name).ToArray();

        static string[] Codes(XElement e, string detail, string field) => All(e, detail).Select(d => Get(d, field + "/Code/Value")).ToArray();

        /// <summary>addItem2 with an item number, unit, category and inventory code, and more ItemData fields.</summary>
        XElement AddItem(string number, params object[] fields)
        {
            return Call("addItem2", E("ItemNumber", number), new XElement("item", C("Item", number), V("Description", "Item " + number),
                C("UnitOfMeasure", "IT5EA"), C("CategoryCode", "IT5CAT"), C("InventoryCode", "IT5INV"), fields));
        }

        [Fact]
        public void ItemMasterAddsAndSaves()
        {
            var a = Call("addItem", E("ItemNumber", "IT5-A1"), E("Description", "Toner A1"), C("Model", "IT5M1"), E("Cost", "12.5"),
                C("UnitOfMeasure", "IT5EA"), C("InventoryCode", "IT5INV"), C("Category", "IT5CAT"));
            Assert.True(int.Parse(Get(a, "Item/ID/Value")) > 0);
            var g = Call("getItem", C("Item", "IT5-A1"));
            Assert.Equal(new[] { "Toner A1", "12.5", "IT5EA", "IT5CAT", "IT5INV", "IT5M1", "IT5MAKE", "Inventory" }, Gets(g, "Description/Value", "Cost/Value",
                "UnitOfMeasure/Code/Value", "CategoryCode/Code/Value", "InventoryCode/Code/Value", "Model/Code/Value", "Make/Code/Value", "ItemTypeDescription/Value"));

            AddItem("IT5-A2", V("OEMNumber", "OEM-A2"), V("Serialized", "true"), V("Weight", "2.5"), new XElement("TrackingConfig", V("ID", tracking)));
            Call("saveItem", new XElement("Item", C("Item", "IT5-A2"), V("Description", "Toner A2 new"), V("Cost", "20")));
            g = Call("getItem", C("Item", "IT5-A2"));
            Assert.Equal(new[] { "Toner A2 new", "20", "OEM-A2", "true", "2.5", "IT5TC" },
                Gets(g, "Description/Value", "Cost/Value", "OEMNumber/Value", "Serialized/Value", "Weight/Value", "TrackingConfig/Code/Value"));

            // DGW variants keep the remarks as an item note, with the earlier text in the note's history.
            Call("DGWAddItem", E("ItemNumber", "IT5-A3"), new XElement("item", C("Item", "IT5-A3"), C("UnitOfMeasure", "IT5EA"), C("CategoryCode", "IT5CAT"), V("Remarks", "first")));
            Call("DGWSaveItem", new XElement("Item", C("Item", "IT5-A3"), V("Remarks", "second")));
            Assert.Equal("second", Get(Call("getItem", C("Item", "IT5-A3")), "Remarks/Value"));
            Assert.Equal("second|first", Sql("SELECT n.Note + '|' + d.Note FROM ICItems i INNER JOIN ICItemNotes n ON n.NoteID = i.NoteID INNER JOIN ICItemNoteDetails d ON d.NoteID = n.NoteID WHERE i.Item = 'IT5-A3'"));
            // A save that changes only the custom properties still saves them.
            Id("ShAttributes", "ShAttributeID", "AttributeName", "IT5Color");
            Call("saveItem", new XElement("Item", C("Item", "IT5-A2"), new XElement("CustomProperties", new XElement("CustomProperty", E("ID", 0), E("Name", "IT5Color"), E("Value", "Cyan"), E("IDVal", 0)))));
            Assert.Equal("Cyan", Sql("SELECT p.TextVal FROM ICItemCustomProperties p INNER JOIN ICItems i ON i.ItemID = p.ItemID WHERE i.Item = 'IT5-A2'"));

            // addSupply/addPart take their codes from web.config.
            Call("addSupply", E("ItemNumber", "IT5-S1"), E("Description", "Paper"), E("Cost", "3"), C("UnitOfMeasure", "IT5EA"));
            Call("addPart", E("ItemNumber", "IT5-P1"), E("Description", "Roller"), E("Cost", "7"), C("UnitOfMeasure", "IT5EA"));
            foreach (var x in new[] { new[] { "IT5-S1", "SUPPLY", "SUPPLIES" }, new[] { "IT5-P1", "PART", "PARTS" } })
            {
                g = Call("getItem", C("Item", x[0]));
                Assert.Equal(new[] { x[1], x[2], x[1], x[1] }, Gets(g, "InventoryCode/Code/Value", "CategoryCode/Code/Value", "SalesCode/Code/Value", "ServiceCode/Code/Value"));
            }
        }

        [Fact]
        public void ItemMasterRejectsMistakes()
        {
            AddItem("IT5-R1");
            Assert.EndsWith("Item already exists. Item Number (IT5-R1) may not be added.", Fault("addItem", E("ItemNumber", "IT5-R1"), E("Cost", "1"), C("UnitOfMeasure", "IT5EA"), C("Category", "IT5CAT")));
            Assert.EndsWith("Missing Parameter 'Item'.", Fault("addItem", E("ItemNumber", ""), E("Cost", "1"), C("UnitOfMeasure", "IT5EA")));
            Assert.EndsWith("Category not identified.  Invalid Code (NOCAT) specified.", Fault("addItem", E("ItemNumber", "IT5-R2"), E("Cost", "1"), C("UnitOfMeasure", "IT5EA"), C("Category", "NOCAT")));
            Assert.EndsWith("Unit not specified.  It must be specified by supplying the ID or Code value.", Fault("addItem", E("ItemNumber", "IT5-R2"), E("Cost", "1"), C("Category", "IT5CAT")));
            Assert.EndsWith("Category not specified.  An item needs a category.", Fault("addItem2", E("ItemNumber", "IT5-R2"), new XElement("item", C("Item", "IT5-R2"), C("UnitOfMeasure", "IT5EA"))));
            Assert.Equal("Item not identified.  Invalid Code (IT5-NONE) specified.", Fault("saveItem", new XElement("Item", C("Item", "IT5-NONE"), V("Description", "x"))));
        }

        [Fact]
        public void ItemLookups()
        {
            AddItem("IT5-L1", C("Model", "IT5M1"));
            AddItem("IT5-L2", C("Model", "IT5M1"));
            Call("addItemVendor", new XElement("itemVendor", C("Item", "IT5-L1"), C("Vendor", "IT5V1"), V("VendorMfgNumber", "V1-L1")));
            Call("AddModel2", new XElement("Model", C("Model", "IT5HOST"), V("Description", "Host model"), C("Make", "IT5MAKE"), C("Category", "IT5MC"), V("Host", "true")));
            AddItem("IT5-L3", C("Model", "IT5HOST"));
            Sql("INSERT INTO ICItemRelatedItems (ItemID, RelatedItemID, Yield) SELECT a.ItemID, b.ItemID, 500 FROM ICItems a, ICItems b WHERE a.Item = 'IT5-L1' AND b.Item = 'IT5-L2'");

            Assert.Subset(Codes(Call("getItemList", E("TimeStamp", "")), "ItemListDetail", "Item").ToHashSet(), new[] { "IT5-L1", "IT5-L2", "IT5-L3" }.ToHashSet());
            var ex = Call("getItemListEx", E("OEMVendorNum", "V1-L1"), E("Make", "IT5MAKE"), E("Model", "IT5M1"), E("TimeStamp", ""));
            Assert.Equal(new[] { "IT5-L1", "IT5-L2" }, Codes(ex, "ItemListDetailEx", "Item").OrderBy(c => c));
            Assert.Equal("V1-L1", All(ex, "ItemListDetailEx").Select(d => Get(d, "PrefMfgNumber/Value")).First(p => p != ""));
            Assert.Equal("IT5-L1", Get(Call("getItemByMakeModelOEMVendorNum", E("make", "IT5MAKE"), E("model", "IT5M1"), E("OEMVendorNum", "V1-L1")), "Item/Code/Value"));
            var rel = All(Call("getRelatedItemsList", E("Item", "IT5-L1")), "RelatedItemListDetail").Single();
            Assert.Equal(new[] { "IT5-L2", "500", "IT5M1", "IT5MAKE" }, Gets(rel, "Code", "Yield", "Model", "Make"));
            var hosts = All(Call("getHostItemList"), "HostItemListDetail").Select(d => Get(d, "Code")).ToArray();
            Assert.True(hosts.Contains("IT5-L3") && !hosts.Contains("IT5-L1"));

            // A vendor's part number names the item: getItem, ExistsItem and getPOItem resolve it.
            Assert.Equal("IT5-L1", Get(Call("getItem", C("Item", "V1-L1")), "Item/Code/Value"));
            Assert.Equal(new[] { "true", "false" }, new[] { "V1-L1", "IT5-NONE" }.Select(n => Get(Call("ExistsItem", C("itemCode", n)), "ExistsItemResult")));
            // An underscore in a part number is a character, not a wildcard: IT5-L_ is not IT5-L1.
            Assert.Equal("false", Get(Call("ExistsItem", C("itemCode", "IT5-L_")), "ExistsItemResult"));
            Sql("INSERT INTO POOrders (PONumber, VendorID) VALUES ('IT5PO1', " + v1 + ")");
            Sql("INSERT INTO POOrderDetails (POID, DetailID, ItemID) SELECT o.POID, i.ItemID, i.ItemID FROM POOrders o, ICItems i WHERE o.PONumber = 'IT5PO1' AND i.Item IN ('IT5-L2', 'IT5-L1')");
            Assert.Equal("IT5-L1", Get(Call("getPOItem", C("PONumber", "IT5PO1"), C("Item", "V1-L1")), "Item/Code/Value"));
            Assert.Equal("Purchase Order not identified.  Invalid Code (IT5NOPO) specified.", Fault("getPOItem", C("PONumber", "IT5NOPO"), C("Item", "IT5-L1")));
        }

        [Fact]
        public void ItemVendors()
        {
            AddItem("IT5-V1");
            Call("addItemVendor", new XElement("itemVendor", C("Item", "IT5-V1"), C("Vendor", "IT5V1"), V("VendorMfgNumber", "M1"), V("Cost", "5"), V("LeadTime", "3")));
            Call("addItemVendor", new XElement("itemVendor", C("Item", "IT5-V1"), C("Vendor", "IT5V2"), V("VendorMfgNumber", "M2"), V("Cost", "6")));
            Call("saveItemVendor", new XElement("ItemVendor", C("Item", "IT5-V1"), C("Vendor", "IT5V2"), V("VendorMfgNumber", "M2B"), V("Cost", "7")));
            Call("setVendorItemCost", C("Vendor", "IT5V1"), C("Item", "IT5-V1"), V("Cost", "4.5"));
            var list = All(Call("getItemVendorList", C("Item", "IT5-V1"), E("TimeStamp", "")), "ItemVendorListDetail");
            Assert.Equal(new[] { "IT5V1 M1 4.5", "IT5V2 M2B 7" }, list.Select(d => Get(d, "VendorID/Code/Value") + " " + Get(d, "MfgNumber/Value") + " " + Get(d, "Cost/Value")).OrderBy(s => s));
            Assert.Equal("M1", Get(Call("getItem", C("Item", "IT5-V1")), "PrefMfgNumber/Value"));
            Assert.Equal(3, Convert.ToInt32(Sql("SELECT LeadTime FROM ICItemVendors v INNER JOIN ICItems i ON i.ItemID = v.ItemID WHERE i.Item = 'IT5-V1' AND VendorID = " + v1)));
            Assert.EndsWith("The vendor is already a vendor of this item.", Fault("addItemVendor", new XElement("itemVendor", C("Item", "IT5-V1"), C("Vendor", "IT5V1"))));
            Assert.EndsWith("Vendor not identified.  Invalid Code (IT5NOV) specified.", Fault("addItemVendor", new XElement("itemVendor", C("Item", "IT5-V1"), C("Vendor", "IT5NOV"))));
        }

        [Fact]
        public void PriceAndOutCost()
        {
            AddItem("IT5-PR");
            int group = Id("ICOutCostGroups", "OutCostGroupID", "OutCostGroup", "IT5OCG");
            Sql("UPDATE ICItems SET DefaultPrice = 42.5, AvgCost = 100, BaseOutCost = 80, OutCostGroupID = " + group + " WHERE Item = 'IT5-PR'");
            Sql("INSERT INTO ICOutCostRates (OutCostGroupID, SalesRepID, EffectiveDate, Rate) VALUES (" + group + ", NULL, '2000-01-01', 0.1)");
            Sql("INSERT INTO ICOutCostRates (OutCostGroupID, SalesRepID, EffectiveDate, Rate) VALUES (" + group + ", " + rep + ", '2000-01-01', 0.25)");
            Assert.Equal("42.5", Get(Call("getItemPrice", C("Item", "IT5-PR"), V("Quantity", 3)), "Price/Value"));
            Assert.EndsWith("Customer not identified.  Invalid Code (IT5NOCUST) specified.", Fault("getItemPrice", C("Item", "IT5-PR"), C("CustomerNumber", "IT5NOCUST")));

            var oc = Call("getItemOutCost", C("Item", "IT5-PR"), C("SalesRep", "IT5REP"));
            Assert.Equal(new[] { "125", null }, Gets(oc, "OutCost", "Message"));
            oc = Call("getItemOutCost", C("Item", "IT5-PR"), C("SalesRep", "IT5NOREP"));
            Assert.Equal(new[] { "110", "SalesRep not identified." }, Gets(oc, "OutCost", "Message"));
            Sql("UPDATE ICItems SET UseBaseOutCost = 1 WHERE Item = 'IT5-PR'");
            Assert.Equal("100", N(Get(Call("getItemOutCost", C("Item", "IT5-PR"), C("SalesRep", "IT5REP")), "OutCost")));
        }

        void Stock(string item, int warehouse, int bin, decimal qty)
        {
            Sql("INSERT INTO ICInventory (ItemID, WarehouseID, BinID, Quantity) SELECT ItemID, " + warehouse + ", " + bin + ", " + qty + " FROM ICItems WHERE Item = '" + item + "'");
            Sql("UPDATE ICItems SET OnHandQty = OnHandQty + " + qty + " WHERE Item = '" + item + "'");
        }

        static string[] Lines(XElement r, string detail) => All(r, detail).Select(d => Get(d, "Item/Code/Value") + " " + Get(d, "Warehouse/Code/Value") + " " +
            Get(d, "Bin/Code/Value") + " " + N(Get(d, "Quantity/Value"))).OrderBy(s => s).ToArray();

        [Fact]
        public void InventoryQueries()
        {
            AddItem("IT5-Q1");
            AddItem("IT5-Q2");
            Stock("IT5-Q1", wh, bin, 7);
            Stock("IT5-Q1", truck, t1, 3);
            Stock("IT5-Q2", wh, bin, 4);
            var r = Call("getInventoryForItem", C("Item", "IT5-Q1"));
            Assert.Equal("10", N(Get(r, "OnHandQty/Value")));
            Assert.Equal(new[] { "IT5-Q1 IT5TRUCK IT5T1 3", "IT5-Q1 IT5WH IT5B1 7" }, Lines(r, "InventoryDetail"));
            Assert.Equal(new[] { "IT5-Q1 IT5WH IT5B1 7" }, Lines(Call("getInventoryForItemWarehouse", C("Item", "IT5-Q1"), C("Warehouse", "IT5WH")), "InventoryDetail"));
            var all = Lines(Call("getGroupedInventoryInfo"), "GroupedInventoryDetail");
            Assert.Subset(all.ToHashSet(), new[] { "IT5-Q1 IT5TRUCK IT5T1 3", "IT5-Q1 IT5WH IT5B1 7", "IT5-Q2 IT5WH IT5B1 4" }.ToHashSet());
            r = Call("getGroupedInventoryInfoForWarehouse", C("Warehouse", "IT5WH"));
            Assert.Equal(new[] { "IT5-Q1 IT5WH IT5B1 7", "IT5-Q2 IT5WH IT5B1 4" }, Lines(r, "GroupedInventoryDetail").Where(l => l.StartsWith("IT5-Q")));
            Assert.Equal("IT5ST", Get(r, "StockType/Code/Value"));
        }

        static XElement Count(string list, string item, int count, params string[] serials) => new XElement("PhysicalInventoryCount",
            E("PhysicalInventoryList", list), E("Item", item), E("Bin", "IT5B1"), E("Warehouse", "IT5WH"), E("Count", count),
            E("bSerialized", serials.Length > 0 ? "true" : "false"), new XElement("SerialNums", serials.Select(s => E("string", s))));

        [Fact]
        public void PhysicalInventory()
        {
            AddItem("IT5-PI");
            AddItem("IT5-PIS", V("Serialized", "true"));
            int adj = Id("ICAdjustmentCodes", "AdjustmentCodeID", "AdjustmentCode", "IT5ADJ");
            int closed = Id("ICPhysicalInventoryListStatuses", "StatusID", "Status", "Closed");
            int open = Id("ICPhysicalInventoryLists", "PhysicalInventoryListID", "PhysicalInventoryNo", "IT5PI1", ", Description, BranchID, StatusID, AdjustmentCodeID", ", 'Year end', " + branch + ", 1, " + adj);
            Id("ICPhysicalInventoryLists", "PhysicalInventoryListID", "PhysicalInventoryNo", "IT5PI2", ", BranchID, StatusID, AdjustmentCodeID", ", " + branch + ", " + closed + ", " + adj);
            Sql("INSERT INTO ICPhysicalInventoryListDetails (PhysicalInventoryListID, ItemID, WarehouseID, BinID, SerialNumber) SELECT " + open + ", ItemID, " + wh + ", " + bin +
                ", CASE WHEN Serialized = 1 THEN 'S1' ELSE '' END FROM ICItems WHERE Item IN ('IT5-PI', 'IT5-PIS')");

            var lists = All(Call("getOpenPhysicalInventorySummary"), "PhysicalInventorySummary");
            Assert.DoesNotContain("IT5PI2", lists.Select(l => Get(l, "PhysicalInventoryNo")));
            var pi = lists.Single(l => Get(l, "PhysicalInventoryNo") == "IT5PI1");
            Assert.Equal(new[] { "Year end", "IT5ADJ" }, Gets(pi, "PhysicalInventoryDescription", "Adjustment"));
            Assert.Equal(new[] { "IT5WH IT5B1 IT5-PI false  IT5EA", "IT5WH IT5B1 IT5-PIS true S1 IT5EA" },
                All(pi, "PhysicalInventoryDetail").Select(d => string.Join(" ", Gets(d, "Warehouse", "Bin", "Item", "Serialized", "SerialNumber", "Unit"))));

            Call("setPhysicalInventoryCounts", new XElement("Counts", Count("IT5PI1", "IT5-PI", 6), Count("IT5PI1", "IT5-PIS", 0, "S1", "S2")));
            Func<string> counted = () => Sql("SELECT QuantityCounted FROM ICPhysicalInventoryListDetails WHERE SerialNumber = '' AND PhysicalInventoryListID = " + open) + "/" +
                Sql("SELECT COUNT(*) FROM ICPhysicalInventoryListDetails WHERE SerialNumber IN ('S1', 'S2') AND QuantityCounted = 1 AND PhysicalInventoryListID = " + open);
            Assert.Equal("6/2", counted());

            // A bad count rolls the whole batch back.
            Assert.Equal("Item IT5-PIS is serialized: each count needs its serial number.", Fault("setPhysicalInventoryCounts", new XElement("Counts", Count("IT5PI1", "IT5-PI", 9), Count("IT5PI1", "IT5-PIS", 1))));
            Assert.Equal("6/2", counted());
            Assert.Equal("Physical inventory IT5PI2 is not an open physical inventory.", Fault("setPhysicalInventoryCounts", new XElement("Counts", Count("IT5PI2", "IT5-PI", 1))));
            Assert.Equal("Item IT5-NONE does not exist.", Fault("setPhysicalInventoryCounts", new XElement("Counts", Count("IT5PI1", "IT5-NONE", 1))));
        }

        [Fact]
        public void TransfersMoveStockToTechnicians()
        {
            AddItem("IT5-TR");
            Stock("IT5-TR", wh, bin, 10);
            Sql("INSERT INTO ICItemWarehouses (ItemID, WarehouseID, DefaultBinID) SELECT ItemID, " + wh + ", " + bin + " FROM ICItems WHERE Item = 'IT5-TR'");
            Call("addWhsToTechItemTransfer", C("Item", "IT5-TR"), V("Quantity", 4), C("ToTechnicianNumber", "IT5TECH1"));
            Call("addTechToTechItemTransfer", C("Item", "IT5-TR"), V("Quantity", 1), C("FromTechnicianNumber", "IT5TECH1"), C("ToTechnicianNumber", "IT5TECH2"));
            var r = Call("getInventoryForItem", C("Item", "IT5-TR"));
            Assert.Equal(new[] { "IT5-TR IT5TRUCK IT5T1 3", "IT5-TR IT5TRUCK IT5T2 1", "IT5-TR IT5WH IT5B1 6" }, Lines(r, "InventoryDetail"));
            Assert.Equal("10", N(Get(r, "OnHandQty/Value")));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT COUNT(*) FROM ICTransfers t INNER JOIN ICItems i ON i.ItemID = t.ItemID WHERE i.Item = 'IT5-TR' AND t.CreatorID = 'admin'")));

            Assert.Equal("Not enough stock to transfer: 3 on hand in the source bin.", Fault("addTechToTechItemTransfer", C("Item", "IT5-TR"), V("Quantity", 5), C("FromTechnicianNumber", "IT5TECH1"), C("ToTechnicianNumber", "IT5TECH2")));
            Assert.Equal("Can't find Warehouse and Bin for Destination Technician.", Fault("addTechToTechItemTransfer", C("Item", "IT5-TR"), V("Quantity", 1), C("FromTechnicianNumber", "IT5TECH1"), C("ToTechnicianNumber", "IT5TECH3")));
            Assert.Equal("The required field 'Quantity' was not supplied.", Fault("addWhsToTechItemTransfer", C("Item", "IT5-TR"), C("ToTechnicianNumber", "IT5TECH1")));
            AddItem("IT5-TR2");
            Assert.StartsWith("Can't find Source Warehouse and Bin.", Fault("addWhsToTechItemTransfer", C("Item", "IT5-TR2"), V("Quantity", 1), C("ToTechnicianNumber", "IT5TECH1")));
        }

        [Fact]
        public void MakesAndModels()
        {
            Assert.True(int.Parse(Get(Call("AddMake", V("makeName", "IT5MK2"), V("description", "Second make")), "ID/Value")) > 0);
            Assert.Subset(Codes(Call("getMakeList", E("TimeStamp", "")), "MakeListDetail", "Make").ToHashSet(), new[] { "IT5MAKE", "IT5MK2" }.ToHashSet());
            Assert.Equal("Second make", Get(Call("getMake", C("MakeCode", "IT5MK2")), "Description/Value"));
            Assert.Contains("IT5MC", Codes(Call("getModelCategoryList", E("TimeStamp", "")), "ModelCategoryListDetail", "ModelCategory"));

            Call("AddModel", V("modelName", "IT5MD2"), C("make", "IT5MK2"), V("description", "Model two"), C("modelCategory", "IT5MC"));
            var m = Call("getModel", C("ModelCode", "IT5MD2"));
            Assert.Equal(new[] { "Model two", "IT5MK2", "IT5MC", "true" }, Gets(m, "Description/Value", "Make/Code/Value", "Category/Code/Value", "Active/Value"));

            var added = Call("AddModel2", new XElement("Model", C("Model", "IT5MD3"), V("Description", "Model three"), C("Make", "IT5MK2"), C("Category", "IT5MC"),
                V("Metered", "true"), new XElement("IntroductionDate", E("Value", "2021-03-04T00:00:00"), E("Valid", "true"))));
            Assert.Equal("IT5MD3", Get(added, "Code/Value"));
            Call("saveModel", new XElement("Model", C("Model", "IT5MD3"), V("Description", "Model three b"), V("Accessory", "true"), V("RequireMeteronServiceCalls", "true"), V("MeterInstructions", "Read the total")));
            m = Call("getModelByMake", C("ModelCode", "IT5MD3"), C("MakeCode", "IT5MK2"));
            Assert.Equal(new[] { "Model three b", "IT5MK2", "true", "true", "true", "false", "Read the total" }, Gets(m, "Description/Value",
                "Make/Code/Value", "Metered/Value", "Accessory/Value", "RequireMeteronServiceCalls/Value", "Host/Value", "MeterInstructions/Value"));
            Assert.Equal("2021-03-04T00:00:00", Get(m, "IntroductionDate/Value"));
            Assert.Equal("", Get(Call("getModelByMake", C("ModelCode", "IT5MD3"), C("MakeCode", "IT5MAKE")), "Model/Code/Value"));
            Assert.Subset(Codes(Call("getModelList", E("TimeStamp", "")), "ModelListDetail", "Model").ToHashSet(), new[] { "IT5M1", "IT5MD2", "IT5MD3" }.ToHashSet());

            Assert.Equal("Make and Description are required fields.", Fault("AddMake", V("makeName", "IT5MK3")));
            Assert.Equal("Model, Description, ModelCategory and Make are required fields.", Fault("AddModel", V("modelName", "IT5MD4"), C("make", "IT5MK2"), V("description", "x")));
            Assert.Equal("Make not identified.  Invalid Code (IT5NOMAKE) specified.", Fault("AddModel", V("modelName", "IT5MD4"), C("make", "IT5NOMAKE"), V("description", "x"), C("modelCategory", "IT5MC")));
            Assert.Equal("Model not identified.  Invalid Code (IT5NOMODEL) specified.", Fault("saveModel", new XElement("Model", C("Model", "IT5NOMODEL"), V("Description", "x"))));
            Assert.Equal("ModelCategory not identified.  Invalid Code (IT5NOMC) specified.", Fault("AddModel2", new XElement("Model", C("Model", "IT5MD5"), V("Description", "x"), C("Category", "IT5NOMC"))));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM ICModels WHERE Model = 'IT5MD5'")));
        }
    }
}
