/*
 * Turns a resupply notification into orders within one named database transaction. It builds a
 * sales order and a purchase order that share the ship-to address, date and remarks. For each
 * detail it takes the equipment's customer, resolves the unit of measure or falls back to the
 * default, and creates the item if it is not found. Each line gets a sales line priced through
 * getPriceForItem and a linked purchase line. The sales order is always saved. When the
 * notification does not say to ship from dealer stock, the purchase order is also saved and its
 * major PO code is returned; otherwise the sales order code prefixed with "SO#" is returned. Any
 * failure rolls back and rethrows with the method name prepended.
 */
using System;
using System.Collections.Generic;
using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// Designed for the Resupply Notification service (new parts being installed to fix a machine)
    /// Incomming Data should have a 1:1 relationship with Equipment:Item for Equipment Warranty tracking, but it
    /// is not required.  We can support it.
    /// </summary>
    public class ResupplyNotification
    {
        public Int_ex NotificationID;
        public String_ex ShipToName;
        public String_ex ShipToATTN;
        public String_ex ShipToAddress1;
        public String_ex ShipToAddress2;
        public String_ex ShipToCity;
        public String_ex ShipToState;
        public String_ex ShipToZipCode;
        public String_ex Remarks;
        public String_ex Vendor;
        /// <summary>
        /// Ships from stock only when Valid and true; if it is missing or false, both orders are
        /// treated as drop-ship and a purchase order is created.
        /// </summary>
        public Bool_ex ShipFromDealerStock;

        public ResupplyNotificationDetail[] Details;
    }

    public class ResupplyNotificationDetail
    {
        /// <summary>
        /// The equipment's customer becomes the customer on both orders, and the equipment is also
        /// carried onto the sales line.
        /// </summary>
        public eaCodeType Equipment;
        public eaCodeType Item;
        public eaCodeType UOM;
        public Decimal_ex Quantity;
        public Decimal_ex UnitPrice;
        public String_ex Description;
    }

    public class WS_ResupplyNotification
    {
        public WSTypes.eaCodeType addResupplyNotificationOrders(ResupplyNotification notification, string sUser, string sDefaultWarehouse, string sDefaultBin, string sDefaultUOM, string sDefaultInventoryCode, string sDefaultSalesCode, string sDefaultCategory)
        {
            try
            {
                WS_Item wsItem = new WS_Item();
                WS_Equipment wsEquipment = new WS_Equipment();
                WS_Sales wsSales = new WS_Sales();
                WS_PurchaseOrder wsPurchaseOrder = new WS_PurchaseOrder();
                WS_Vendor wsVendor = new WS_Vendor();

                // Begins the transaction before any write; CommitTrans and RollbackTrans below use
                // the same name string.
                DG.DB.Connection.BeginTrans("WS_ResupplyNotification.addResupplyNotificationOrders");
                
                SalesOrderData salesOrder = new SalesOrderData();
                salesOrder.ShipToName = notification.ShipToName;
                salesOrder.ShipToATTN = notification.ShipToATTN;
                // Address2 is appended after a CRLF only when it is non-empty: "1 Main St" plus
                // "Suite 4" becomes "1 Main St\r\nSuite 4", and an empty Address2 leaves just "1
                // Main St".
                salesOrder.ShipToStreet = (String_ex)((string)notification.ShipToAddress1 + (string.IsNullOrEmpty((string)notification.ShipToAddress2) ? "" : "\r\n" + (string)notification.ShipToAddress2));
                salesOrder.ShipToCity = notification.ShipToCity;
                salesOrder.ShipToState = notification.ShipToState;
                salesOrder.ShipToZip = notification.ShipToZipCode;
                salesOrder.Date = DateTime.Now;
                salesOrder.Remarks = notification.Remarks;
                salesOrder.Warehouse = new eaCodeType() { Code = (String_ex)sDefaultWarehouse };
                // Uses the same test as the branch near the end, so a drop-ship sales order always
                // goes with a saved purchase order.
                salesOrder.Dropship = !notification.ShipFromDealerStock.Valid || !notification.ShipFromDealerStock;
                
                PurchaseOrderData purchaseOrder = new PurchaseOrderData();
                purchaseOrder.DropShipToCustomer = true;
                purchaseOrder.optShipToName = salesOrder.ShipToName;
                purchaseOrder.optShipToATTN = salesOrder.ShipToATTN;
                purchaseOrder.optShipToStreet = salesOrder.ShipToStreet;
                purchaseOrder.optShipToCity = salesOrder.ShipToCity;
                purchaseOrder.optShipToState = salesOrder.ShipToState;
                purchaseOrder.optShipToZip = salesOrder.ShipToZip;
                purchaseOrder.optDate = salesOrder.Date;
                // The requested date is always ten days after the current time.
                purchaseOrder.optRequestDate = DateTime.Now.AddDays(10);
                purchaseOrder.Notes = salesOrder.Remarks;
                purchaseOrder.Warehouse = new eaCodeType() { Code = (String_ex)sDefaultWarehouse };
                // The vendor named in the notification is mapped through GetMappedVendor, and its
                // EAVEndorNumber is used as the PO vendor.
                purchaseOrder.Vendor = wsVendor.GetMappedVendor(notification.Vendor).EAVEndorNumber;   
                
                int count = 1;
                var soDetails = new List<SalesOrderDetail>();
                var poDetails = new List<PurchaseOrderDetail>();
                // A null Details array makes this foreach throw, which the outer catch turns into
                // a rollback.
                foreach (ResupplyNotificationDetail detail in notification.Details)
                {
                    EquipmentData equipment = wsEquipment.getEquipment(detail.Equipment);
                    // The customer is overwritten on every detail, so when the details name
                    // equipment of different customers, the last detail's customer ends up on both
                    // orders.
                    salesOrder.CustomerNumber = equipment.CustomerNumber;
                    purchaseOrder.Customer = equipment.CustomerNumber;
                    
                    try
                    {
                        // Any exception from the lookup switches the line to sDefaultUOM. The
                        // second ensureUnitID is not guarded, so an unusable default reaches the
                        // outer catch and rolls everything back.
                        WS_Utils.ensureUnitID(ref detail.UOM);
                    }
                    catch (Exception)
                    {
                        detail.UOM = new eaCodeType() { Code = (String_ex)sDefaultUOM };
                        WS_Utils.ensureUnitID(ref detail.UOM);
                    }

                    try
                    {
                        // If the item lookup throws, the item is created through addItem from the
                        // detail's code, description, unit price and UOM, plus the default
                        // inventory, category and sales codes.
                        WS_Utils.ensureItemID(ref detail.Item);
                    }
                    catch (Exception)
                    {
                        wsItem.addItem(detail.Item.Code, detail.Description, new eaCodeType(), detail.UnitPrice, detail.UOM,
                            new eaCodeType() { Code = (String_ex)sDefaultInventoryCode }, 
                            new eaCodeType() { Code = (String_ex)sDefaultCategory }, 
                            new eaCodeType() { Code = (String_ex)sDefaultSalesCode }, 
                            new eaCodeType(), new eaCodeType(), new AuthInfo() { User = sUser });
                    }
                    
                    // The quantity is truncated to int for pricing only, so 2.5 is priced as 2;
                    // the sales line keeps 2.5 as a double.
                    ItemPriceData itemPrice = wsItem.getPriceForItem(detail.Item, equipment.CustomerNumber, equipment.EquipmentNumber, new Int_ex() { Valid = true, Value = (int)(decimal)detail.Quantity });

                    // DetailID counts 1, 2, 3 in detail order, and the purchase line stores it as
                    // SODetailID. ShipToTypeID is 1 when shipping from stock and 2 otherwise.
                    var soDetail = new SalesOrderDetail
                    {
                        Item = detail.Item,
                        Price = itemPrice.Price,
                        Quantity = Convert.ToDouble((decimal)detail.Quantity),
                        DetailID = count++,

                        // not part of Sales Order, but added in SOObjects after creation from this service
                        optEquipmentNumber = detail.Equipment,
                        optDefaultBin = new eaCodeType() { Code = (String_ex)sDefaultBin },
                        optDefaultWareHouse = new eaCodeType() { Code = (String_ex)sDefaultWarehouse },
                        ShipToTypeID = notification.ShipFromDealerStock.Valid && notification.ShipFromDealerStock ? 1 : 2
                    };
                    
                    // The purchase line is priced with the notification's UnitPrice, not with the
                    // price from getPriceForItem that the sales line uses.
                    var poDetail = new PurchaseOrderDetail
                    {
                        Item = detail.Item,
                        DropShipToCustomer = true,

                        // the following are Resupply specific, but not part of the Purchase Order.
                        Price = detail.UnitPrice,
                        Quantity = detail.Quantity,
                        SODetailID = soDetail.DetailID,
                        
                        // the following are Dummied in
                        DefaultWarehouse = new eaCodeType() { Code = (String_ex)sDefaultWarehouse },
                        DefaultBin = new eaCodeType() { Code = (String_ex)sDefaultBin }
                    };

                    soDetails.Add(soDetail);
                    poDetails.Add(poDetail);
                }

                salesOrder.Details = soDetails.ToArray();
                purchaseOrder.Details = poDetails.ToArray();

                AuthInfo auth = new AuthInfo(); 
                auth.User = sUser;
                // The saved sales order replaces the local one, and its SOID is then copied to
                // every purchase line.
                salesOrder = wsSales.addSalesOrder(auth, salesOrder);

                foreach (PurchaseOrderDetail detail in purchaseOrder.Details)
                {
                    // This runs after addSalesOrder so that each purchase line carries the SOID
                    // that the save returned.
                    detail.optSalesOrder = salesOrder.SOID;
                }

                eaCodeType SOorPO = new eaCodeType();
                // Same drop-ship test as for salesOrder.Dropship.
                if (!notification.ShipFromDealerStock.Valid || !notification.ShipFromDealerStock)
                {
                    eaCodeType PurchaseOrder = wsPurchaseOrder.addPurchaseOrder(purchaseOrder, sUser);
                    // The purchase order is read back so that its optPOMajor code, rather than the
                    // value from addPurchaseOrder, is returned.
                    SOorPO = wsPurchaseOrder.getPurchaseOrder(PurchaseOrder).optPOMajor;
                }
                else
                {
                    // A sales order with code 1234 is returned as code "SO#1234", together with
                    // the sales order's ID.
                    SOorPO.Code = "SO#" + (string)salesOrder.SOID.Code;
                    SOorPO.ID = salesOrder.SOID.ID;
                }

                DG.DB.Connection.CommitTrans("WS_ResupplyNotification.addResupplyNotificationOrders");
                return SOorPO;

            }
            catch (Exception e)
            {
                DG.DB.Connection.RollbackTrans("WS_ResupplyNotification.addResupplyNotificationOrders");
                // Only the original message is kept, prefixed with the method name.
                throw new Exception("WS_ResupplyNotification.addResupplyNotificationOrders, " + e.Message);
            }
        }
    }
}
