using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Sales: quotes (P31), orders (P32), invoices (P33) and shipments (P34) through PublicAPIService.</summary>
    [Collection("site")]
    public class SalesTests
    {
        const string Api = ServiceTests.Api, Asmx = "PublicAPIService.asmx";
        static readonly object gate = new object();
        static string readyFor;
        readonly Site site;
        readonly string db;

        public SalesTests(Site site)
        {
            this.site = site;
            db = "pip_" + site.CompanyID;
            lock (gate)
                if (readyFor != site.CompanyID)
                {
                    // A rep, a parent customer billing a location, a customer without a rep, a stocked toner (10 in bin SLS-B1
                    // of warehouse SLS-WH), a service item, a ship method, an order type and an order custom property.
                    Site.Scalar(db, @"
INSERT INTO SHAgents (AgentID, AgentNumber, FirstName, LastName) VALUES (10101, 'SLS-REP', 'Sam', 'Seller')
INSERT INTO ARCustomers (CustomerNumber, CustomerName, Address, City, State, Zip, SalesRepID) VALUES ('SLS-PARENT', 'Parent Co', '1 Main St', 'Springfield', 'IL', '62701', 10101)
INSERT INTO ARCustomers (CustomerNumber, CustomerName, Attn, Address, City, State, Zip, SalesRepID, BillToID)
  SELECT 'SLS-LOC', 'Parent Co Branch', 'Front Desk', '9 Elm St', 'Shelbyville', 'IL', '62565', 10101, CustomerID FROM ARCustomers WHERE CustomerNumber = 'SLS-PARENT'
INSERT INTO ARCustomers (CustomerNumber, CustomerName) VALUES ('SLS-NOREP', 'No Rep Inc')
INSERT INTO ICWarehouses (WarehouseID, Warehouse) VALUES (10101, 'SLS-WH')
INSERT INTO ICBins (BinID, Bin, WarehouseID) VALUES (10101, 'SLS-B1', 10101)
INSERT INTO ICCategories (CategoryID, Category) VALUES (10101, 'SLS-CAT')
INSERT INTO ICSalesCodes (SalesCodeID, SalesCode) VALUES (10101, 'SLS-SC')
INSERT INTO ICInventoryCodes (InventoryCodeID, InventoryCode) VALUES (10101, 'SLS-INV')
INSERT INTO ICItems (Item, Description, Cost, CategoryID, SalesCodeID, InventoryCodeID, OnHandQty) VALUES ('SLS-TONER', 'Black toner', 20, 10101, 10101, 10101, 10)
INSERT INTO ICItems (Item, Description, CategoryID, SalesCodeID) VALUES ('SLS-SVC', 'Setup service', 10101, 10101)
INSERT INTO ICInventory (ItemID, WarehouseID, BinID, Quantity) SELECT ItemID, 10101, 10101, 10 FROM ICItems WHERE Item = 'SLS-TONER'
INSERT INTO SHShipMethods (ShipMethodID, ShipMethod) VALUES (10101, 'SLS-UPS')
INSERT INTO SOOrderTypes (OrderTypeID, OrderType) VALUES (10101, 'SLSTYPE')
INSERT INTO ShAttributes (ShAttributeID, AttributeName) VALUES (10101, 'SLS-Region')
INSERT INTO ShTrackingConfigs (ShTrackingConfigID, TrackingConfigName, ShTrackingGroupID) VALUES (10101, 'SLS-Orders', 12)
INSERT INTO ShTrackingConfigEntryTypes (ShTrackingConfigEntryTypeID, ShTrackingConfigID, ShEntryTypeID) VALUES (10101, 10101, 511)
INSERT INTO ShTrackingConfigAttributes (ShTrackingConfigEntryTypeID, ShAttributeID, Required) VALUES (10101, 10101, 1)");
                    readyFor = site.CompanyID;
                }
        }

        // ---- SOAP helpers: WSTypes values, eaCodeTypes by code or id, and reading them back.

        static XElement V(string name, object value) => new XElement(name, new XElement("Value", value), new XElement("Valid", "true"));
        static XElement C(string name, string code) => new XElement(name, V("Code", code));
        static XElement I(string name, int id) => new XElement(name, V("ID", id));
        static XElement Line(string item, double qty, double price, params XElement[] more) =>
            new XElement("SalesOrderDetail", C("Item", item), V("Quantity", qty), V("Price", price), more);

        XElement Call(string method, params object[] args) => Result(Site.Call(Asmx, Api, method, new object[] { site.Auth() }.Concat(args).ToArray()));

        static XElement Result(Tuple<int, XElement> r)
        {
            Assert.True(Site.Fault(r.Item2) == null, Site.Fault(r.Item2));
            return r.Item2.Elements().First();
        }

        string Fault(string method, params object[] args) => Site.Fault(Site.Call(Asmx, Api, method, new object[] { site.Auth() }.Concat(args).ToArray()).Item2);

        static XElement E(XElement e, params string[] path)
        {
            foreach (string p in path) e = e?.Elements().FirstOrDefault(x => x.Name.LocalName == p);
            return e;
        }

        static string S(XElement e, params string[] path) => (string)E(e, path.Concat(new[] { "Value" }).ToArray());
        static int Id(XElement e, params string[] path) => int.Parse(S(e, path.Concat(new[] { "ID" }).ToArray()));
        static string[] Codes(XElement list, string name) => list.Descendants().Where(e => e.Name.LocalName == name).Select(e => S(e, "Code")).ToArray();
        object Sql(string sql) => Site.Scalar(db, sql);

        XElement AddOrder(params object[] content) =>
            Call("addSalesOrder", new XElement("SalesOrder", C("CustomerNumber", "SLS-LOC"), V("Date", "2024-03-04T00:00:00"), content));

        // ---- P31

        [Fact]
        public void QuotesAddGetAndList()
        {
            var q1 = Call("addSalesQuote", new XElement("SalesQuote", C("CustomerNumber", "SLS-LOC"), C("optBillToNumber", "SLS-PARENT"), V("Description", "Toner quote"), V("PONumber", "PO-Q1"),
                new XElement("Details",
                    new XElement("SalesQuoteDetail", C("Item", "SLS-TONER"), V("Quantity", 4), V("Price", 55.5)),
                    new XElement("SalesQuoteDetail", C("Item", "SLS-SVC"), V("Quantity", 1), V("Price", 100)))));
            var q2 = Call("addSalesQuote", new XElement("SalesQuote", C("CustomerNumber", "SLS-PARENT"), V("Description", "Second"),
                new XElement("Details", new XElement("SalesQuoteDetail", C("Item", "SLS-SVC"), V("Quantity", 2), V("Price", 90)))));
            string n1 = S(q1, "QuoteID", "Code"), n2 = S(q2, "QuoteID", "Code");
            Assert.NotEqual(n1, n2);

            var got = Call("getSalesQuote", I("SalesQuoteNumber", Id(q1, "QuoteID")));
            Assert.Equal(n1, S(got, "QuoteNumber"));
            Assert.Equal(new[] { "SLS-LOC", "Toner quote", "PO-Q1", "SLS-PARENT" },
                new[] { S(got, "CustomerNumber", "Code"), S(got, "Description"), S(got, "PONumber"), S(got, "optBillToNumber", "Code") });
            var lines = E(got, "Details").Elements().ToArray();
            Assert.Equal(new[] { "SLS-TONER:4:55.5", "SLS-SVC:1:100" }, lines.Select(l => S(l, "Item", "Code") + ":" + S(l, "Quantity") + ":" + S(l, "Price")));
            Assert.Equal("Second", S(Call("getSalesQuote", C("SalesQuoteNumber", n2)), "Description"));

            var all = Codes(Call("getSalesQuoteList", new XElement("TimeStamp", "")), "QuoteNumber");
            Assert.Contains(n1, all);
            Assert.Contains(n2, all);
            var forLoc = Codes(Call("getSalesQuoteListForCustomer", new XElement("TimeStamp", ""), C("CustomerNumber", "SLS-LOC")), "QuoteNumber");
            Assert.Contains(n1, forLoc);
            Assert.DoesNotContain(n2, forLoc);

            Assert.Equal("WS_Sales._addQuoteHeader, Customer not identified.  Invalid Code (SLS-NOPE) specified.",
                Fault("addSalesQuote", new XElement("SalesQuote", C("CustomerNumber", "SLS-NOPE"), new XElement("Details"))));
            Assert.Equal("WS_Sales.getSalesQuote, SalesQuote not identified.  Invalid Code (NOPE-1) specified.", Fault("getSalesQuote", C("SalesQuoteNumber", "NOPE-1")));
        }

        // ---- P32

        [Fact]
        public void OrdersAddSaveGetAndList()
        {
            Sql("UPDATE ICItems SET Allocated = 0 WHERE Item = 'SLS-TONER'"); // other orders took what was on hand
            var added = AddOrder(C("optBillToNumber", "SLS-PARENT"), V("Description", "Toner order"), V("PONumber", "PO-77"), V("Message", "Leave at dock"),
                new XElement("Details",
                    Line("SLS-TONER", 3, 55, C("optDefaultWareHouse", "SLS-WH"), C("optDefaultBin", "SLS-B1")),
                    Line("SLS-SVC", 1, 100)),
                new XElement("CustomProperties", new XElement("CustomProperty", new XElement("ID", 0), new XElement("Name", "SLS-Region"), new XElement("Value", "North"), new XElement("IDVal", 0))));
            int soid = Id(added, "SOID");
            string number = S(added, "SOID", "Code");
            Assert.Equal(number, S(added, "SONumber"));
            var drop = AddOrder(V("Description", "Drop-ship order"), new XElement("Details", Line("SLS-TONER", 2, 50, V("ShipToTypeID", 2))));
            for (int i = 0; i < 6; i++)   // "Sales Order Number … Added." stays with its request, whichever worker thread answers the next
                Assert.Empty(E(Call("saveItem", new XElement("Item", C("Item", "SLS-SVC"), V("Description", "Setup service"))), "Details").Elements());

            var got = Call("getSalesOrder", C("SalesOrderNumber", number));
            Assert.Equal(new[] { number, "SLS-LOC", "SLS-PARENT", "SLS-LOC", "Toner order", "PO-77", "Leave at dock", "Parent Co Branch", "9 Elm St", "Parent Co", "Open", "265" },
                new[] { S(got, "SOID", "Code"), S(got, "CustomerNumber", "Code"), S(got, "optBillToNumber", "Code"), S(got, "optShipToNumber", "Code"), S(got, "Description"),
                    S(got, "PONumber"), S(got, "Message"), S(got, "ShipToName"), S(got, "ShipToStreet"), S(got, "MailToName"), S(got, "Status", "Code"), S(got, "Total") });
            var lines = E(got, "Details").Elements().ToArray();
            Assert.Equal(new[] { "SLS-TONER:3:55:0:SLS-B1", "SLS-SVC:1:100:0:Main" },
                lines.Select(l => S(l, "Item", "Code") + ":" + S(l, "Quantity") + ":" + S(l, "Price") + ":" + S(l, "optBackOrdered") + ":" + S(E(l, "optSalesOrderDetailBins", "Details").Elements().First(), "Bin", "Code")));
            Assert.Equal(10101, Id(lines[0], "optCurrentWareHouse"));
            Assert.Equal("North", (string)E(got, "CustomProperties", "CustomProperty", "Value"));
            Assert.Equal(3m, Sql("SELECT Allocated FROM ICItems WHERE Item = 'SLS-TONER'"));

            Call("saveSalesOrder", new XElement("SalesOrder", I("SOID", soid), V("Description", "Toner order, revised"), V("Remarks", "Call first"),
                C("ShipMethod", "SLS-UPS"), V("Message", "Back door"),
                new XElement("Details", new XElement("SalesOrderDetail", V("DetailID", 1), I("Item", (int)Sql("SELECT ItemID FROM ICItems WHERE Item = 'SLS-TONER'")), V("optBackOrdered", 1)))));
            got = Call("getSalesOrder", I("SalesOrderNumber", soid));
            Assert.Equal(new[] { "Toner order, revised", "Call first", "SLS-UPS", "Back door", "1" },
                new[] { S(got, "Description"), S(got, "Remarks"), S(got, "ShipMethod", "Code"), S(got, "Message"), S(E(got, "Details").Elements().First(), "optBackOrdered") });

            var list = Codes(Call("getSalesOrderList", new XElement("TimeStamp", "")), "SONumber");
            Assert.Contains(number, list);
            Assert.Contains(S(drop, "SOID", "Code"), list);
            // Unlinked: back-ordered lines no purchase order covers — the drop-ship order; the revised order still back-orders 1.
            var unlinked = Codes(Call("getSalesOrderListUnlinked", new XElement("TimeStamp", "")), "SONumber");
            Assert.Contains(S(drop, "SOID", "Code"), unlinked);
            Sql("UPDATE SOOrderDetails SET BackOrdered = 0 WHERE SOID = " + soid);
            Assert.DoesNotContain(number, Codes(Call("getSalesOrderListUnlinked", new XElement("TimeStamp", "")), "SONumber"));
        }

        [Fact]
        public void OrderNumbersStockAndMistakes()
        {
            // A number the caller gives is kept, and only once; what stock cannot cover is back-ordered.
            var given = AddOrder(C("SOID", "SLS-SO-1"), new XElement("Details", Line("SLS-TONER", 40, 50)));
            Assert.Equal(new[] { "SLS-SO-1", "SLS-SO-1" }, new[] { S(given, "SOID", "Code"), S(given, "SONumber") });
            var back = E(Call("getSalesOrder", C("SalesOrderNumber", "SLS-SO-1")), "Details").Elements().Single();
            Assert.True(double.Parse(S(back, "optBackOrdered")) > 0);
            Assert.Equal("WS_Sales.addSalesOrder, Sales order number SLS-SO-1 is already used.",
                Fault("addSalesOrder", new XElement("SalesOrder", C("SOID", "SLS-SO-1"), C("CustomerNumber", "SLS-LOC"), new XElement("Details"))));
            Assert.Null(Sql("SELECT SOID FROM SOOrders WHERE SONumber = 'SLS-SO-1' AND SOID <> " + Id(given, "SOID")));

            Assert.StartsWith("WS_Sales.addSalesOrder, WS_Sales._addOrderHeader, Neither the sales order or the customer has an assigned sales rep.",
                Fault("addSalesOrder", new XElement("SalesOrder", C("CustomerNumber", "SLS-NOREP"), new XElement("Details"))));
            Assert.Equal("WS_Sales.addSalesOrder, Item not identified.  Invalid Code (SLS-NOITEM) specified.",
                Fault("addSalesOrder", new XElement("SalesOrder", C("CustomerNumber", "SLS-LOC"), new XElement("Details", Line("SLS-NOITEM", 1, 1)))));
            Assert.Equal("WS_Sales.getSalesOrder, Sales Order not identified.  Invalid Code (SLS-NONE) specified.", Fault("getSalesOrder", C("SalesOrderNumber", "SLS-NONE")));
        }

        // ---- P34 and P33

        [Fact]
        public void ShipmentsAndInvoices()
        {
            var order = AddOrder(C("OrderType", "SLSTYPE"), V("PONumber", "PO-SHIP"),
                new XElement("Details", Line("SLS-TONER", 3, 55, C("optDefaultWareHouse", "SLS-WH"), C("optDefaultBin", "SLS-B1")), Line("SLS-SVC", 1, 100)));
            int soid = Id(order, "SOID");
            decimal onHand = (decimal)Sql("SELECT SUM(Quantity) FROM ICInventory WHERE BinID = 10101");

            Func<int, double, XElement> shipLine = (line, qty) => new XElement("ShipmentDetail", I("SODetailID", line), V("Quantity", qty), V("SerialNumber", ""));
            var first = Call("addShipment", new XElement("Shipment", I("SOID", soid), V("Date", "2024-03-05T00:00:00"), V("DeliveryDate", "2024-03-08T00:00:00"),
                C("ShipMethodID", "SLS-UPS"), V("Freight", 12.5),
                new XElement("Details", shipLine(1, 2), shipLine(2, 1)),
                new XElement("PackageDetails",
                    new XElement("ShipmentPackageDetail", V("TrackingNumber", "1Z-A"), new XElement("DeliveryDate", "2024-03-07T00:00:00"), V("Weight", 2.5)),
                    new XElement("ShipmentPackageDetail", V("TrackingNumber", "1Z-B"), new XElement("DeliveryDate", "2024-03-09T00:00:00"), V("Weight", 1)))));
            int fulfill1 = Id(first, "FulFillmentID");
            Assert.True(Id(first, "ShipmentID") > 0);
            Assert.Equal(onHand - 2, (decimal)Sql("SELECT SUM(Quantity) FROM ICInventory WHERE BinID = 10101"));
            Assert.Equal(2.0, (double)Sql("SELECT Shipped FROM SOOrderDetails WHERE SOID = " + soid + " AND DetailID = 1"));

            var shipments = Call("getSOShipment", I("SONumber", soid)).Elements().ToArray();
            var s1 = shipments.Single();
            Assert.Equal(new[] { "12.50", "10101", "2024-03-08" }, new[] { S(s1, "Freight"), Id(s1, "ShipMethodID").ToString(), S(s1, "DeliveryDate").Substring(0, 10) });
            Assert.Equal(new[] { "1:2", "2:1" }, E(s1, "Details").Elements().Select(d => Id(d, "SODetailID") + ":" + S(d, "Quantity")));
            Assert.Equal(new[] { "1Z-A:2.5:2024-03-07", "1Z-B:1:2024-03-09" },
                E(s1, "PackageDetails").Elements().Select(p => S(p, "TrackingNumber") + ":" + S(p, "Weight") + ":" + ((string)E(p, "DeliveryDate")).Substring(0, 10)));

            // Invoice the first fulfillment (nothing in the API links them), then ship the rest: a second fulfillment, invoiced too.
            Func<string, int, string> invoice = (number, fulfill) =>
            {
                Sql("INSERT INTO ARInvoices (InvoiceNumber, CustomerID, BillToID, SalesRepID, Date, DueDate, Description, PONumber) SELECT '" + number
                    + "', c.CustomerID, c.BillToID, 10101, '2024-03-10', '2024-04-09', 'Sale " + number + "', 'PO-SHIP' FROM ARCustomers c WHERE c.CustomerNumber = 'SLS-LOC'");
                Sql("UPDATE SOFulfills SET InvoiceID = (SELECT InvoiceID FROM ARInvoices WHERE InvoiceNumber = '" + number + "') WHERE FulfillID = " + fulfill);
                return number;
            };
            invoice("SLS-INV1", fulfill1);
            int fulfill2 = Id(Call("addShipment", new XElement("Shipment", I("SOID", soid), new XElement("Details", shipLine(1, 1),
                new XElement("ShipmentDetail", I("SODetailID", 2), V("Quantity", 1), new XElement("SerialNumber", new XElement("Valid", "true")))))), "FulFillmentID");
            Assert.NotEqual(fulfill1, fulfill2);
            Assert.Equal(2, Call("getSOShipment", C("SONumber", S(order, "SOID", "Code"))).Elements().Count());
            invoice("SLS-INV2", fulfill2);

            var listed = Codes(Result(Site.Call(Asmx, Api, "getSalesInvoiceListByOrderType",
                new XElement("sOrderType", "SLSTYPE"), site.Auth(), new XElement("StartTime", "2024-03-01"), new XElement("EndTime", "2024-03-31"))), "InvoiceNumber");
            Assert.Equal(new[] { "SLS-INV1", "SLS-INV2" }, listed);

            var inv = Call("getSalesInvoice", C("InvoiceNumber", "SLS-INV1"));
            Assert.Equal(new[] { "SLS-INV1", "SLS-LOC", "SLS-PARENT", "SLS-REP", "Sale SLS-INV1", "PO-SHIP", "2024-03-10" },
                new[] { S(inv, "InvoiceNumber", "Code"), S(inv, "CustomerNumber", "Code"), S(inv, "BillToNumber", "Code"), S(inv, "SalesRep", "Code"),
                    S(inv, "Description"), S(inv, "PONumber"), S(inv, "Date").Substring(0, 10) });
            Assert.Equal(new[] { "Black toner:2:55:20:SLS-SC", "Setup service:1:100:0:SLS-SC" },
                E(inv, "Details").Elements().Select(d => S(d, "Description") + ":" + S(d, "Quantity") + ":" + S(d, "Price") + ":" + S(d, "Cost") + ":" + S(d, "SalesCode", "Code")));

            // Mistakes the code checks for.
            Assert.Equal("{SOID} is a required field you must supply to add a Shipment.", Fault("addShipment", new XElement("Shipment", V("Freight", 1))));
            Assert.EndsWith("does not have sufficent bin quantity to ship",
                Fault("addShipment", new XElement("Shipment", I("SOID", Id(AddOrder(new XElement("Details", Line("SLS-TONER", 40, 50, C("optDefaultWareHouse", "SLS-WH")))), "SOID")), new XElement("Details", shipLine(1, 40)))));
            Assert.Equal("WS_Sales.getSalesInvoice, Invoice not identified.  Invalid Code (SLS-NOINV) specified.", Fault("getSalesInvoice", C("InvoiceNumber", "SLS-NOINV")));
        }
    }
}
