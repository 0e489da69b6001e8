using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Purchasing: purchase orders, the PO processor, receiving and vouchering, resupply orders.</summary>
    [Collection("site")]
    public class PurchasingTests
    {
        const string Api = ServiceTests.Api;
        static readonly object Lock = new object();
        static string seededFor;
        static int vendor, bin, item1, cust;
        readonly Site site;
        readonly string db;

        public PurchasingTests(Site site)
        {
            this.site = site;
            db = "pip_" + site.CompanyID;
            lock (Lock) if (seededFor != site.CompanyID) { Seed(); seededFor = site.CompanyID; }
        }

        object Sql(string sql) => Site.Scalar(db, sql);
        int Int(string sql) => Convert.ToInt32(Sql(sql));

        /// <summary>The ID of a code-table row, added (with an ID from 5001 up) when missing.</summary>
        int Id(string table, string idCol, string codeCol, string code, string cols = "", string vals = "")
        {
            return Int("IF NOT EXISTS (SELECT * FROM " + table + " WHERE " + codeCol + " = '" + code + "') INSERT INTO " + table +
                " (" + idCol + ", " + codeCol + cols + ") SELECT CASE WHEN ISNULL(MAX(" + idCol + "), 0) < 5000 THEN 5001 ELSE MAX(" + idCol + ") + 1 END, '" +
                code + "'" + vals + " FROM " + table + "\nSELECT " + idCol + " FROM " + table + " WHERE " + codeCol + " = '" + code + "'");
        }

        int Add(string table, string cols, string vals) => Int("INSERT INTO " + table + " (" + cols + ") VALUES (" + vals + ") SELECT SCOPE_IDENTITY()");

        /// <summary>Vendors, items, warehouses, customers and G/L set-up the POs need (their APIs belong to other areas).</summary>
        void Seed()
        {
            int shipMethod = Id("SHShipMethods", "ShipMethodID", "ShipMethod", "PU9GROUND");
            int term = Id("SHTerms", "TermID", "Term", "PU9NET30", ", DuePeriod", ", 30");
            vendor = Add("APVendors", "VendorNumber, VendorName, VendorAccountNumber, ShipMethodID, TermID", "'PU9V1', 'Purchasing Vendor', 'ACCT-77', " + shipMethod + ", " + term);
            int wh = Id("ICWarehouses", "WarehouseID", "Warehouse", "PU9WH", ", Description, Address, City, WarehouseTypeID", ", 'Main stock', '1 Dock Rd', 'Springfield', 1");
            bin = Id("ICBins", "BinID", "Bin", "PU9BIN", ", WarehouseID", ", " + wh);
            int drop = Id("ICWarehouses", "WarehouseID", "Warehouse", "DROPSHIP", ", WarehouseTypeID", ", 6");
            Id("ICBins", "BinID", "Bin", "DROPSHIP", ", WarehouseID", ", " + drop);
            item1 = Add("ICItems", "Item, Description", "'PU9-ITEM1', 'Toner black'");
            Add("ICItems", "Item, Description", "'PU9-ITEM2', 'Drum unit'");
            Sql("INSERT INTO ICItemVendors (ItemID, VendorID, MfgNumber) VALUES (" + item1 + ", " + vendor + ", 'VX-100')");
            int branchCust = Add("ARCustomers", "CustomerNumber, CustomerName, Address, City, Phone1", "'PU9BRANCH', 'Dealer Branch', '9 Main St', 'Dealertown', '555-0100'");
            int rep = Id("SHAgents", "AgentID", "AgentNumber", "PU9REP");
            cust = Add("ARCustomers", "CustomerNumber, CustomerName, Address, City, Phone1, SalesRepID", "'PU9CUST', 'End Customer', '5 Oak Ave', 'Clienton', '555-0199', " + rep);
            int branch = Id("GLBranches", "BranchID", "BranchNumber", "PU9BR", ", DefaultWarehouseID, CustomerID", ", " + wh + ", " + branchCust);
            if (Int("SELECT COUNT(*) FROM GLDivisions") == 0) Id("GLDivisions", "DivisionID", "DivisionNumber", "PU9DIV", ", MainDivision", ", 1");
            int group = Id("GLBalanceSheetGroups", "BalanceSheetGroupID", "BalanceSheetGroupNumber", "PU9BSG");
            Sql("INSERT INTO GLBalanceSheetGroupDetails (BranchID, DivisionID, BalanceSheetGroupID) SELECT " + branch + ", DivisionID, " + group + " FROM GLDivisions");
            Sql("INSERT INTO SHExportModulePOProcessorVendorMap (eautomateVendorID, POProcessorVendor, DefaultShipViaCode) VALUES (" + vendor + ", 'PU9VC', 'GND')");
            Sql("INSERT INTO SHExportModulePOProcessorShipMethodMap (eautomateShipMethodID, POProcessorShipViaCode, POProcessorVendor) VALUES (" + shipMethod + ", 'UPS-G', 'PU9VC')");
        }

        static XElement S(string name, object value) => new XElement(name, new XElement("Value", value), new XElement("Valid", "true"));
        static XElement C(string name, string code) => new XElement(name, S("Code", code));
        static XElement I(string name, int id) => new XElement(name, S("ID", id));
        /// <summary>The codes of the eaCodeType descendants named name.</summary>
        static string[] Codes(XElement root, string name) => root.Descendants().Where(e => e.Name.LocalName == name).Select(e => Site.Values(e, "Code").FirstOrDefault()).ToArray();

        /// <summary>These web methods name their AuthInfo parameter "auth".</summary>
        static readonly string[] LowerAuth = { "setPurchaseOrderRemarks", "setPODetailPrice", "updatePOToPlaced", "getPurchaseOrdersAwaitingShipment", "getPOCoreOrder" };

        object[] Args(string method, object[] args) => new object[] { site.Auth(name: LowerAuth.Contains(method) ? "auth" : "Auth") }.Concat(args).ToArray();

        XElement Call(string method, params object[] args)
        {
            var r = Site.Call("PublicAPIService.asmx", Api, method, Args(method, args));
            Assert.True(Site.Fault(r.Item2) == null, method + ": " + Site.Fault(r.Item2));
            return r.Item2;
        }

        string Fault(string method, params object[] args)
        {
            string fault = Site.Fault(Site.Call("PublicAPIService.asmx", Api, method, Args(method, args)).Item2);
            Assert.NotNull(fault);
            return fault;
        }

        static XElement Line(string item, decimal qty, decimal price) => new XElement("PurchaseOrderDetail", C("Item", item), S("Quantity", qty), S("Price", price),
            S("DropShipToCustomer", "false"), C("CurrentWarehouse", "PU9WH"), C("DefaultBin", "PU9BIN"));

        static XElement PO(string number, params XElement[] lines) => new XElement("PurchaseOrder", C("PONumber", number), C("Vendor", "PU9V1"),
            C("Warehouse", "PU9WH"), S("Description", "PO " + number), S("DropShipToCustomer", "false"), C("ShipToWarehouse", "PU9WH"),
            new XElement("Details", lines));

        /// <summary>Adds a PO through the API; returns its POID.</summary>
        int AddPO(string number, params XElement[] lines) => int.Parse(V(Call("addPurchaseOrder", PO(number, lines)), "ID"));

        double Ordered(int item) => Convert.ToDouble(Sql("SELECT Ordered FROM ICItems WHERE ItemID = " + item));
        static string V(XElement root, string name) => Site.Values(root, name)[0];
        static XElement Today => S("Date", DateTime.Today.ToString("s"));
        string Stamp() => (string)Call("getPurchaseOrderList", new XElement("TimeStamp", "")).Descendants().First(e => e.Name.LocalName == "TimeStamp");
        static XElement Receipt(string po, params XElement[] lines) => new XElement("POReceipt", C("PONumber", po), Today, new XElement("Details", lines));
        static XElement RLine(int line, decimal qty, decimal cost = 10) => new XElement("PurchaseOrderReceiptDetail", S("PODetailID", line), S("Quantity", qty), S("optCost", cost), new XElement("Received", "false"));
        static XElement Voucher(string po, string invoice, params XElement[] lines) => new XElement("POVoucher", C("PONumber", po), Today, S("VendorInvoiceNumber", invoice), new XElement("Details", lines));
        static XElement VLine(params XElement[] fields) => new XElement("PurchaseOrderVoucherDetail", fields, new XElement("ReceiptReceived", "false"));
        string VoucherValue(string col, string voucher) => Convert.ToString(Sql("SELECT " + col + " FROM APVouchers WHERE VoucherNumber = '" + voucher + "'"), System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void PurchaseOrdersAddSaveAndQuery()
        {
            double ordered = Ordered(item1);
            string ts = Stamp();
            int a = AddPO("PU9A-1", Line("PU9-ITEM1", 5, 12.5m), Line("PU9-ITEM2", 2, 80));
            AddPO("PU9A-2", Line("PU9-ITEM1", 1, 12));
            var po = Call("getPurchaseOrder", C("PurchaseOrderNumber", "PU9A-1"));
            Assert.Equal(new[] { "PU9A-1", "PU9V1", "PU9WH" }, new[] { Codes(po, "PONumber")[0], Codes(po, "Vendor")[0], Codes(po, "Warehouse")[0] });
            Assert.Equal(new[] { "PU9-ITEM1", "PU9-ITEM2" }, Codes(po, "Item"));
            Assert.Equal(new[] { "PU9BIN", "PU9BIN" }, Codes(po, "DefaultBin"));
            Assert.Equal(new[] { "Main stock", "1 Dock Rd" }, new[] { V(po, "optShipToName"), V(po, "optShipToStreet") });
            Assert.Equal(ordered + 6, Ordered(item1));

            // save: header fields, a changed line, a new line
            Call("savePurchaseOrder", new XElement("PurchaseOrder", I("PONumber", a), S("Description", "Changed"), S("optShipToCity", "Shelbyville"), S("Message", "Call before delivery"),
                new XElement("Details", new XElement("PurchaseOrderDetail", S("DetailID", 1), S("Quantity", 7), S("Price", 11)), Line("PU9-ITEM2", 3, 70))));
            po = Call("getPurchaseOrder", I("PurchaseOrderNumber", a));
            Assert.Equal(new[] { "Changed", "Shelbyville", "Call before delivery" }, new[] { V(po, "Description"), V(po, "optShipToCity"), V(po, "Message") });
            Assert.Equal(new[] { "7", "2", "3" }, Site.Values(po, "Quantity"));
            Assert.Equal(new[] { "11", "80", "70" }, Site.Values(po, "Price"));
            Assert.Equal(ordered + 8, Ordered(item1));

            Call("setPurchaseOrderRemarks", C("PONumber", "PU9A-1"), S("Remarks", "line one\nline two"));
            Call("setPODetailPrice", C("PONumber", "PU9A-1"), S("DetailID", 2), S("Price", 75.5));
            po = Call("getPurchaseOrder", C("PurchaseOrderNumber", "PU9A-1"));
            Assert.Equal("line one\r\nline two", Sql("SELECT Remarks FROM POOrders WHERE POID = " + a));
            Assert.Equal("75.5", Site.Values(po, "Price")[1]);
            Assert.Equal(2, Int("SELECT COUNT(*) FROM POOrderDetails WHERE POID = " + a + " AND UpdateVendorCost = 1"));

            var ab = new[] { "PU9A-1", "PU9A-2" };
            Assert.Equal(ab, Codes(Call("getPurchaseOrderList", new XElement("TimeStamp", ts)), "PONumber").Where(ab.Contains).OrderBy(v => v));
            Assert.Equal(ab, Codes(Call("getPurchaseOrdersByVendor", new XElement("vendor", "purchasing VENDOR")), "PONumber").Where(ab.Contains).OrderBy(v => v));
            Assert.Equal(ab, Codes(Call("getPurchaseOrders", C("PurchaseOrderNumber", "PU9A-")), "PONumber").OrderBy(v => v));
            Assert.Equal(ab, Codes(Call("getPurchaseOrdersReceivableByVendor", new XElement("vendor", "Purchasing Vendor"), new XElement("all", "false")), "PONumber").Where(ab.Contains).OrderBy(v => v));

            int next = int.Parse((string)Call("getNextPONumber").Elements().First());
            Assert.Equal(next + 1, int.Parse((string)Call("getNextPONumber").Elements().First()));
        }

        [Fact]
        public void ReceivingAndVouchering()
        {
            int po = AddPO("PU9-C", Line("PU9-ITEM1", 5, 10), Line("PU9-ITEM2", 2, 50));
            // 5 on hand at an average cost of 43; 3 received at 41 make it (5 * 43 + 3 * 41) / 8 = 42.25
            Sql("UPDATE ICItems SET OnHandQty = 5, AvgCost = 43 WHERE ItemID = " + item1 + " DELETE FROM ICInventory WHERE ItemID = " + item1 +
                " INSERT INTO ICInventory (ItemID, WarehouseID, BinID, Quantity) SELECT " + item1 + ", WarehouseID, BinID, 5 FROM ICBins WHERE BinID = " + bin);
            Func<string> avgCost = () => V(Call("getItemOutCost", C("Item", "PU9-ITEM1"), C("SalesRep", "PU9REP")), "OutCost");
            double onHand = Convert.ToDouble(Sql("SELECT OnHandQty FROM ICItems WHERE ItemID = " + item1));
            string receipt = Codes(Call("addPurchaseOrderReceipt", Receipt("PU9-C", RLine(1, 3, 41))), "POReceiptNumber")[0];
            Assert.Equal("42.25", avgCost());
            Assert.Equal(po, Int("SELECT POID FROM POReceipts WHERE ReceiptNumber = '" + receipt + "'"));
            Assert.Equal(onHand + 3, Convert.ToDouble(Sql("SELECT OnHandQty FROM ICItems WHERE ItemID = " + item1)));
            Assert.Equal(onHand + 3, Convert.ToDouble(Sql("SELECT Quantity FROM ICInventory WHERE ItemID = " + item1 + " AND BinID = " + bin)));
            Assert.Equal(new[] { "3", "0" }, Site.Values(Call("getPurchaseOrder", C("PurchaseOrderNumber", "PU9-C")), "optReceived"));

            string voucher = Codes(Call("addPurchaseOrderVoucher", Voucher("PU9-C", "PU9-INV1", VLine(S("PODetailID", 1), S("Quantity", 3), S("optCost", 9.5)))), "POVoucherNumber")[0];
            Assert.Equal(new[] { "PU9-INV1", "28.5000", po.ToString() }, new[] { "InvoiceNumber", "Total", "POID" }.Select(c => VoucherValue(c, voucher)));
            Assert.Equal("3", V(Call("getPurchaseOrder", C("PurchaseOrderNumber", "PU9-C")), "optVouchered"));

            receipt = Codes(Call("autoReceivePurchaseOrder", Today, C("PONumber", "PU9-C")), "autoReceivePurchaseOrderResult")[0];
            Assert.Equal(po, Int("SELECT POID FROM POReceipts WHERE ReceiptNumber = '" + receipt + "'"));
            Assert.Equal(new[] { "5", "2" }, Site.Values(Call("getPurchaseOrder", C("PurchaseOrderNumber", "PU9-C")), "optReceived"));
            Assert.Equal("35.8", avgCost());   // and the last 2 at the PO's 10: (8 * 42.25 + 2 * 10) / 10
            Assert.Equal(2, Int("SELECT StatusID FROM POOrders WHERE POID = " + po));
            // closed, with received lines not vouchered: receivable only when all open POs are asked for
            Func<bool, string[]> receivable = all => Codes(Call("getPurchaseOrdersReceivableByVendor", new XElement("vendor", "Purchasing Vendor"), new XElement("all", all ? "true" : "false")), "PONumber");
            Assert.True(!receivable(false).Contains("PU9-C") && receivable(true).Contains("PU9-C"));
            Assert.EndsWith("The following PO has already been fully received: " + po, Fault("autoReceivePurchaseOrder", Today, C("PONumber", "PU9-C")));

            // receipt and voucher in one: the voucher names the item by the vendor's part number and adds freight,
            // and keeps the host's own discount date at the term's 2% rate
            po = AddPO("PU9-V", Line("PU9-ITEM1", 4, 10), Line("PU9-ITEM2", 1, 50));
            Id("SHTerms", "TermID", "Term", "PU9-2N10", ", DuePeriod, DiscountPeriod, DiscountRate", ", 30, 10, 2");
            var v = Voucher("PU9-V", "PU9-INV2",
                VLine(S("PODetailID", 1), S("Quantity", 4), S("optCost", 10), C("optItem", "VX-100")), VLine(S("Quantity", 1), S("optCost", 7.5), S("optDescription", "Freight")));
            v.Add(C("Term", "PU9-2N10"), S("TermDiscountRate", 2), S("TermDiscountDate", DateTime.Today.AddDays(15).ToString("s")));
            voucher = Codes(Call("addPurchaseOrderReceiptAndVoucher", Receipt("PU9-V", RLine(1, 4)), v), "POVoucherNumber")[0];
            Assert.Equal(new[] { "4", "0" }, Site.Values(Call("getPurchaseOrder", C("PurchaseOrderNumber", "PU9-V")), "optReceived"));
            Assert.Equal(new[] { "47.5000", DateTime.Today.AddDays(30).ToString(System.Globalization.CultureInfo.InvariantCulture), DateTime.Today.AddDays(15).ToString(System.Globalization.CultureInfo.InvariantCulture) },
                new[] { VoucherValue("Total", voucher), VoucherValue("DueDate", voucher), VoucherValue("TermDiscountDate", voucher) });
            Assert.Equal(4.0, Sql("SELECT SUM(Vouchered) FROM POReceiptDetails WHERE POID = " + po));
        }

        [Fact]
        public void POProcessorFeedsAndPlacing()
        {
            string ts = Stamp();
            AddPO("PU9P-1", Line("PU9-ITEM1", 4, 10), Line("PU9-ITEM2", 1, 50));
            AddPO("PU9P-2", Line("PU9-ITEM2", 1, 50));
            Func<string, string[]> awaiting = m => Codes(Call("getPurchaseOrdersAwaitingShipment"), "PONumber");
            Assert.Contains("PU9P-1", awaiting(null));
            Assert.Equal("UPS-G", V(Call("getPurchaseOrderShipViaCode", C("PurchaseOrderNumber", "PU9P-1")), "getPurchaseOrderShipViaCodeResult"));

            string json = (string)Call("getPOCoreOrder", new XElement("poNumber", "PU9P-1")).Elements().First();
            foreach (string part in new[] { "\"BuyerReference\":\"PU9P-1\"", "\"SellerReference\":\"ACCT-77\"},\"Name\":\"Dealer Branch\"", "\"Name\":\"Main stock\"",
                "\"CountEmbedded\":2", "\"Carrier\":{\"Name\":\"UPS-G\"", "\"BuyerReference\":\"PU9-ITEM1\"", "\"SellerReference\":\"VX-100\"",
                "\"Quantity\":4.0", "\"UnitCost\":{\"Amount\":10.0,\"Currency\":{\"Code\":\"USD\"}}" })
                Assert.Contains(part, json);
            Assert.Contains("\"Items\":null", (string)Call("getPOCoreOrder", new XElement("poNumber", "PU9-NOSUCH")).Elements().First());

            Call("updatePOToPlaced", C("PONumber", "PU9P-1"), new XElement("ConfirmationNr", "CONF-77"));
            Assert.DoesNotContain("PU9P-1", awaiting(null));
            Assert.Contains("PU9P-2", awaiting(null));
            Assert.Equal("CONF-77", Sql("SELECT ConfirmationNumber FROM POOrders WHERE PONumber = 'PU9P-1'"));
            var sent = Codes(Call("getPurchaseOrderListBySentId", new XElement("TimeStamp", ts), new XElement("SentId", 1)), "PONumber");
            var unsent = Codes(Call("getPurchaseOrderListBySentId", new XElement("TimeStamp", ts), new XElement("SentId", 0)), "PONumber");
            Assert.True(sent.Contains("PU9P-1") && !sent.Contains("PU9P-2") && unsent.Contains("PU9P-2") && !unsent.Contains("PU9P-1"));

            // the customer's PO processor routing label, and the bill-to a PO's custom property names (a vendor or a customer)
            int label = Id("ShAttributes", "ShAttributeID", "AttributeName", "POP_ROUTING_LABEL");
            Sql("INSERT INTO ARCustomerCustomProperties (CustomerID, ShAttributeID, TextVal) VALUES (" + cust + ", " + label + ", 'Yes')");
            Assert.Equal(new[] { "true", "false" }, new[] { "PU9CUST", "PU9BRANCH" }.Select(c => V(Call("getCustomerPOPInfo", C("CustomerNumber", c)), "RoutingLabel")));
            Id("ShAttributes", "ShAttributeID", "AttributeName", "PU9BILLV", ", LookUpCtrlType", ", 'AP_VENDOR'");
            Id("ShAttributes", "ShAttributeID", "AttributeName", "PU9BILLC", ", LookUpCtrlType", ", 'AR_CUSTOMER'");
            Func<string, int, string> billTo = (name, id) => Site.Values(Call("getPurchaseOrderBillToByCustomProperty",
                new XElement("customProperty", new XElement("ID", 0), new XElement("Name", name), new XElement("Value", ""), new XElement("IDVal", id))), "CustomerName")[0];
            Assert.Equal(new[] { "Purchasing Vendor", "End Customer" }, new[] { billTo("PU9BILLV", vendor), billTo("PU9BILLC", cust) });
        }

        [Fact]
        public void PurchaseOrderNumbersSalesOrderLinksAndErrors()
        {
            // a number given again makes a revision; without a number the PO takes the next from the counter
            AddPO("PU9R-1", Line("PU9-ITEM1", 1, 10));
            int rev = AddPO("PU9R-1", Line("PU9-ITEM1", 2, 10));
            var latest = Call("getLatestPurchaseOrderRevisionByPOMajor", C("PurchaseOrderNumber", "PU9R-1"));
            Assert.Equal(new[] { rev.ToString(), "PU9R-1-1" }, new[] { V(latest, "ID"), Codes(latest, "PONumber")[0] });
            int next = int.Parse((string)Call("getNextPONumber").Elements().First());
            var added = Call("addPurchaseOrder", new XElement("PurchaseOrder", C("Vendor", "PU9V1"), S("DropShipToCustomer", "false"), C("ShipToWarehouse", "PU9WH"),
                new XElement("Details", Line("PU9-ITEM2", 1, 5))));
            Assert.Equal((next + 1).ToString(), Codes(added, "addPurchaseOrderResult")[0]);

            // a drop-ship PO line bought for a sales order line
            int so = Add("SOOrders", "SONumber, CustomerID, PONumber", "'PU9SO1', " + cust + ", 'CUSTPO-5'");
            Sql("INSERT INTO SOOrderDetailBins (SOID, DetailID) VALUES (" + so + ", 1)");
            Call("addPurchaseOrder", new XElement("PurchaseOrder", C("PONumber", "PU9D-1"), C("Vendor", "PU9V1"), C("Customer", "PU9CUST"), S("DropShipToCustomer", "true"),
                new XElement("Details", new XElement("PurchaseOrderDetail", C("Item", "PU9-ITEM1"), S("Quantity", 1), S("Price", 10), S("DropShipToCustomer", "true"),
                    C("DefaultWarehouse", "DROPSHIP"), C("DefaultBin", "DROPSHIP"), C("optSalesOrder", "PU9SO1"), S("SODetailID", 1)))));
            Assert.Equal(new[] { "PU9D-1" }, Codes(Call("getPurchaseOrderListForSalesOrder", C("SONumber", "PU9SO1")), "PONumber"));
            var po = Call("getPurchaseOrder", C("PurchaseOrderNumber", "PU9D-1"));
            Assert.Equal(new[] { "End Customer", "5 Oak Ave", "true", "1", "CUSTPO-5", "PU9CUST", "PU9SO1" }, new[] { V(po, "optShipToName"),
                V(po, "optShipToStreet"), V(po, "DropShipToCustomer"), V(po, "SODetailID"), V(po, "optCustPONumber"),
                Codes(po, "Customer")[0], Codes(po, "optSalesOrder")[0] });
            string json = (string)Call("getPOCoreOrder", new XElement("poNumber", "PU9D-1")).Elements().First();
            foreach (string part in new[] { "\"BuyerConsumerTransactionReference\":\"PU9SO1\",\"ConsumerReference\":\"CUSTPO-5\"",
                "\"Consumer\":{\"Reference\":{\"BuyerReference\":\"PU9CUST\"", "\"Name\":\"End Customer\"", "\"OptionDropShip\":true" })
                Assert.Contains(part, json);

            // what the code checks: unknown vendor, item and PO (nothing is added), receiving more than is left
            int count = Int("SELECT COUNT(*) FROM POOrders");
            Assert.EndsWith("Vendor not identified.  Invalid Code (PU9NOVENDOR) specified.", Fault("addPurchaseOrder",
                new XElement("PurchaseOrder", C("Vendor", "PU9NOVENDOR"), S("DropShipToCustomer", "false"), C("ShipToWarehouse", "PU9WH"))));
            Assert.EndsWith("Item not identified.  Invalid Code (PU9-NOITEM) specified.", Fault("addPurchaseOrder", PO("PU9E-1", Line("PU9-ITEM1", 1, 1), Line("PU9-NOITEM", 1, 1))));
            Assert.Equal(count, Int("SELECT COUNT(*) FROM POOrders"));
            Assert.EndsWith("Purchase Order not identified.  Invalid Code (PU9E-1) specified.", Fault("getPurchaseOrder", C("PurchaseOrderNumber", "PU9E-1")));
            Assert.EndsWith("Purchase Order not identified.  Invalid Code (PU9E-1) specified.", Fault("savePurchaseOrder", new XElement("PurchaseOrder", C("PONumber", "PU9E-1"))));
            Assert.EndsWith("You cannot receive more than what is remaining to be received", Fault("addPurchaseOrderReceipt", Receipt("PU9R-1", RLine(1, 2))));
        }

        [Fact]
        public void ResupplyNotificationMakesDropShipOrders()
        {
            Id("ICUnits", "ID", "TextID", "EA");
            Id("ICInventoryCodes", "InventoryCodeID", "InventoryCode", "SUPPLY");
            Id("ICSalesCodes", "SalesCodeID", "SalesCode", "SUPPLY");
            Id("ICCategories", "CategoryID", "Category", "SUPPLIES");
            int model = Add("ICModels", "Model, MakeID", "'PU9M1', " + Add("ICMakes", "Make, Description", "'PU9MAKE', 'Copier make'"));
            Add("SCEquipments", "EquipmentNumber, CustomerID, ModelID", "'PU9EQ1', " + cust + ", " + model);
            Func<bool, XElement> notification = fromStock => new XElement("Notification", S("NotificationID", 1), S("ShipToName", "End Customer"), S("ShipToAddress1", "5 Oak Ave"),
                S("ShipToAddress2", "Suite 2"), S("ShipToCity", "Clienton"), S("Remarks", "Low toner"), S("Vendor", "PU9VC"), S("ShipFromDealerStock", fromStock ? "true" : "false"),
                new XElement("Details",
                    new XElement("ResupplyNotificationDetail", C("Equipment", "PU9EQ1"), C("Item", "PU9-ITEM1"), C("UOM", "EA"), S("Quantity", 2), S("UnitPrice", 9), S("Description", "Toner black")),
                    new XElement("ResupplyNotificationDetail", C("Equipment", "PU9EQ1"), C("Item", "PU9-NEWSUP"), C("UOM", "EA"), S("Quantity", 1), S("UnitPrice", 4), S("Description", "Waste bin"))));
            var r = Call("addResupplyNotificationOrders", notification(false));
            int poID = int.Parse(V(r, "ID"));
            var po = Call("getPurchaseOrder", I("PurchaseOrderNumber", poID));
            Assert.Equal(Codes(r, "addResupplyNotificationOrdersResult")[0], Codes(po, "optPOMajor")[0]);
            Assert.Equal(new[] { "PU9V1", "PU9CUST" }, new[] { Codes(po, "Vendor")[0], Codes(po, "Customer")[0] });
            Assert.Equal(new[] { "PU9-ITEM1", "PU9-NEWSUP" }, Codes(po, "Item"));
            Assert.Equal(new[] { "true", "true", "true" }, Site.Values(po, "DropShipToCustomer").Take(3));
            Assert.Equal(new[] { "5 Oak Ave\nSuite 2", "Clienton" }, new[] { V(po, "optShipToStreet"), V(po, "optShipToCity") });
            string so = Codes(po, "optSalesOrder")[0];
            Assert.Equal(new[] { Codes(po, "PONumber")[0] }, Codes(Call("getPurchaseOrderListForSalesOrder", C("SONumber", so)), "PONumber"));

            // shipped from the dealer's stock: a sales order only
            int count = Int("SELECT COUNT(*) FROM POOrders");
            Assert.StartsWith("SO#", Codes(Call("addResupplyNotificationOrders", notification(true)), "addResupplyNotificationOrdersResult")[0]);
            Assert.Equal(count, Int("SELECT COUNT(*) FROM POOrders"));
        }
    }
}
