/*
 * Records and reads sales order shipments through the CoSOShip business object. addShipment
 * creates a shipment from a sales order and sets every line and bin quantity to zero, keeping the
 * former amount in OrigQuantity. addShipmentDetail then fills quantities back up from the caller's
 * lines. addShipment drops lines still at zero, saves, and returns the input with the new shipment
 * and fulfillment IDs. getSOShipments finds the shipments linked to a sales order through
 * SOFulfills, loads each one, and maps its lines and packages into ShipmentData. ShipmentListData
 * keeps a list of ShipmentListDetail entries that is created on first use and read as a typed
 * array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.DB;
using DG.EA;
using DG.EA.BL;

namespace WSObjects
{
    public class ShipmentListData
    {
        public string TimeStamp;
        /// <summary>
        /// Null until the first addDetail or a non-null Details assignment; the getter returns null
        /// in that state rather than an empty array.
        /// </summary>
        private ArrayList _details = null;

        public void clearDetails()
        {
            if (_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(ShipmentListDetail dt)
        {
            if (_details == null)
                _details = new ArrayList();
            // Returns the ArrayList index of the new entry, starting at 0.
            return _details.Add(dt);
        }

        public ShipmentListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    // Each read builds a new typed array, so edits to the returned array do not
                    // reach the stored list.
                    return (ShipmentListDetail[])_details.ToArray(typeof(ShipmentListDetail));
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // Setting null leaves no list at all; setting an empty array leaves an empty one.
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (ShipmentListDetail dtl in value)
                    {
                        _details.Add(dtl);
                    }
                }
            }
        }
    }

    public class ShipmentListDetail
    {
        public WSTypes.eaCodeType ShipmentID;
        public WSTypes.eaCodeType FulFillmentID;
        public WSTypes.eaCodeType SOID;
        public WSTypes.Bool_ex Active;
    }

    public class ShipmentData
    {
        public WSTypes.eaCodeType ShipmentID;
        public WSTypes.eaCodeType FulFillmentID;
        public WSTypes.eaCodeType SOID;
        public WSTypes.DateTime_ex Date;
        public WSTypes.DateTime_ex DeliveryDate;
        public WSTypes.DateTime_ex EstDeliveryDate;
        public WSTypes.eaCodeType ShipMethodID;
        public WSTypes.String_ex User;
        public WSTypes.Bool_ex Active;
        public WSTypes.Decimal_ex Freight;
        public WSTypes.Decimal_ex FreightCost;

        public ShipmentDetail[] Details;
        public ShipmentPackageDetail[] PackageDetails;
    }

    public class ShipmentDetail
    {
        public WSTypes.eaCodeType ShipmentID;
        public WSTypes.eaCodeType SOID;
        public WSTypes.eaCodeType FulFillmentID;
        public WSTypes.eaCodeType SODetailID;
        public WSTypes.eaCodeType SOFulFillDetailID;
        public WSTypes.Decimal_ex Quantity;
        public WSTypes.String_ex SerialNumber;
    }

    public class ShipmentPackageDetail
    {
        public WSTypes.eaCodeType ShipmentID;
        public WSTypes.eaCodeType ShipmentPackageID;
        public WSTypes.String_ex TrackingNumber;
        /// <summary>
        /// A plain DateTime rather than a wrapper: DateTime.MinValue, its default, means not
        /// supplied, and addShipment then uses the shipment's DeliveryDate instead.
        /// </summary>
        public System.DateTime DeliveryDate;
        public WSTypes.Decimal_ex Weight;
    }

    public class WS_Shipment
    {
        public ShipmentData addShipment(ShipmentData Shipment, AuthInfo auth)
        {
            // Only SOID is required, and it is checked before any business object is created.
            if (!Shipment.SOID.Valid)
            {
                throw new Exception("{SOID} is a required field you must supply to add a Shipment.");
            }
            // The ship method is resolved only when a code is supplied; an ID-only ship method is
            // applied as given below.
            if (Shipment.ShipMethodID.Code.Valid)
            {
                WS_Utils.ensureShipCodeID(ref Shipment.ShipMethodID);
            }

            // Create a Shipment from a Sales Order
            // bOnly CreateShipDetail() with Quantity = 0, Sets "OrigQuantity" and zeros out "Quantity" to be filled in below.
            // so that we can perform the fill and ship in one call, and future qty's will correctly adjust for future shipments
            CoSOShip ship = new CoSOShip();
            ship.CreateFromSalesOrder((int)Shipment.SOID.ID, false);

            // Date is used without a Valid check, and only its date part is kept; a year before
            // 2000 is replaced with the current time just before saving.
            ship.TransDate = Shipment.Date.Value.Date;
            if (Shipment.DeliveryDate.Valid) { ship.DeliveryDate = Shipment.DeliveryDate.Value.Date; }
            if (Shipment.EstDeliveryDate.Valid) { ship.EstDeliveryDate = Shipment.EstDeliveryDate.Value.Date; }
            if (Shipment.ShipMethodID.ID.Valid) { ship.ShipMethodID = Shipment.ShipMethodID.ID.Value; }
            // Freight values pass through double into the currency type.
            if (Shipment.FreightCost.Valid) { ship.FreightCost = (currency)(double)Shipment.FreightCost.Value; }
            if (Shipment.Freight.Valid) { ship.Freight = (currency)(double)Shipment.Freight.Value; }

            // Add any packages supplied with the shipping record.
            if (Shipment.PackageDetails != null)
            {
                foreach (ShipmentPackageDetail package in Shipment.PackageDetails)
                {
                    // Only packages with a non-empty tracking number are added; others are skipped
                    // without error.
                    if ((string)package.TrackingNumber != null && package.TrackingNumber.Valid && !System.String.IsNullOrEmpty(package.TrackingNumber.Value))
                    {
                        CoSOShipPackage pkg = new CoSOShipPackage();
                        pkg.TrackingNumber = package.TrackingNumber.Value;
                        // The package's own delivery date wins; otherwise the shipment's date is
                        // used when Valid; otherwise none is set.
                        if (package.DeliveryDate > DateTime.MinValue) { pkg.DeliveryDate = package.DeliveryDate.Date; } else if (Shipment.DeliveryDate.Valid) { pkg.DeliveryDate = Shipment.DeliveryDate.Value.Date; }
                        if (package.Weight.Valid) { pkg.Weight = (double)package.Weight.Value; }
                        ship.Packages.Add(pkg);
                        pkg = null;
                    }
                }
            }

            // CreateShipDetail() "CreateFromSalesDetail() -> DetailFromSODetail() ->  AssignQuantityToZero()" leaves Quantity's at Zero, however valid.
            // Sets originalQuantity so adjusting the Sales Order Fulfillment subtracts the correct Quantity    
            for (int i = 0; i < ship.Details.Count; i++)
            {
                // OrigQuantity keeps what the sales line had and Quantity restarts at 0, so
                // OrigQuantity minus Quantity is the room left to ship: a line of 5 starts with
                // room 5, and after shipping 3 it has room 2. Bins are reset the same way.
                ship.Details[i].OrigQuantity = ship.Details[i].Quantity;
                ship.Details[i].Quantity = 0;
                for (int j = 0; j < ship.Details[i].Bins.Count; j++)
                {
                    CoICDetailBin bin = ship.Details[i].Bins[j];
                    bin.OrigQuantity = bin.Quantity;
                    bin.Quantity = 0;
                }
            }
            string binNums = "";
            ship.PopulateShippedBinIDs(ref binNums, false);
            
            // Loop through, process/check each detail, find the appropriate line item, adjust quantities accordingly.
            if (Shipment.Details != null)
            {
                // Each caller line is first matched with exact serial numbers. If nothing was
                // placed and a serial was supplied, a second pass lets a serialized line with a
                // blank serial take it.
                foreach (ShipmentDetail detail in Shipment.Details)
                {
                    // Default true, however, for a single service call attempt to ship serialized items shipping multiple items with one defined serial
                    // number at a time.
                    if (addShipmentDetail(detail, ship, true) == false && (string)detail.SerialNumber != null && detail.SerialNumber.Value.Length > 0)
                    {
                        // In a single web service call, add quantity to the first serial numer management found.
                        addShipmentDetail(detail, ship, false);
                    }
                }
            }

            // No quantity shipped, clean up the zero'd out rows.
            for (int i = ship.Details.Count - 1; i >= 0; i--)
            {
                // Walking from the end lets Remove(i) run without shifting the indexes still to be
                // visited; lines that received no quantity are dropped before saving.
                if (ship.Details[i].Quantity == 0)
                {
                    ship.Details.Remove(i);
                }
            }
            
            // Catches an unset Date, whose default year is 1, and any other year before 2000.
            if (ship.TransDate.Year < 2000)
            { ship.TransDate = System.DateTime.Now; }
            ship.Save();
            // The same ShipmentData object that was passed in is returned, with ShipmentID and
            // FulFillmentID filled from the saved shipment.
            Shipment.ShipmentID = new WSTypes.eaCodeType(ship.ShipmentID);
            Shipment.FulFillmentID = new WSTypes.eaCodeType(ship.FulfillID);
            ship = null;

            return Shipment;
        }

        /// <summary>
        /// Spreads one caller line over the shipment lines whose SODetailID matches and returns
        /// true only if some quantity was placed. A serialized line takes exactly one unit. A
        /// non-serialized line takes as much as its room allows, and the remainder moves on to
        /// later matching lines. Stocked lines pass the same amount on to their bins.
        /// </summary>
        private bool addShipmentDetail(ShipmentDetail detail, CoSOShip oShip, bool bExactSerialNumberMatch)
        {
            double quantityRemaining = Convert.ToDouble(detail.Quantity.Value);
            // Prefixes every error with the sales order number and the line ID so the failing line
            // can be identified.
            string eMsg = "SONumber: " + oShip.SONumber + "; Line: " + detail.SODetailID.ID.Value.ToString();
            bool foundDetail = false;

            for (int i = 0; i < oShip.Details.Count; i++)
            {
                CoSOShipDetail shipDetail = oShip.Details[i];
                if (shipDetail.SODetailID == detail.SODetailID.ID.Value)
                {
                    // Quantities zero'd out in addShipment() above
                    double shipQuantityAdjustment = shipDetail.OrigQuantity - shipDetail.Quantity;
                    // Room still open on this line, for example OrigQuantity 5 and Quantity 2 give
                    // 3; a full line is skipped.
                    if (shipQuantityAdjustment > 0)
                    {
                        double shipQuantitytoUse = 0;

                        if (shipDetail.Serialized)
                        {
                            // Exact pass: the line's serial must equal the supplied one, and
                            // exactly one unit must be open.
                            if (bExactSerialNumberMatch && shipDetail.SerialNumber == detail.SerialNumber.Value && shipQuantityAdjustment == 1)
                            {
                                shipQuantitytoUse = 1;
                            }
                            // Action available for single pass to pick up blank serial numbers and ignore supplied serials
                            else if (!bExactSerialNumberMatch && shipDetail.SerialNumber == "" && detail.SerialNumber.Value.Length > 0 && shipQuantityAdjustment == 1)
                            {
                                // Second pass: a line with a blank serial and one open unit
                                // accepts the supplied serial.
                                shipQuantitytoUse = 1;
                            }
                            else
                            {
                                // A serialized line that neither rule accepts throws when the
                                // quantity is not 1 or no serial is given. With quantity 1 and a
                                // serial it places nothing, and the scan goes on to the next line.
                                if (quantityRemaining != 1) { throw new Exception(eMsg + " Quantity can only be one on serialized items"); }
                                if ((string)detail.SerialNumber == null || !detail.SerialNumber.Valid || detail.SerialNumber.Value.Length == 0) { throw new Exception(eMsg + " Serial Number is required on serialized items"); }
                            }
                        }
                        else
                        {
                            // Any serial supplied for a non-serialized line is cleared on the
                            // caller's detail. The quantity taken is capped by the room: 4
                            // requested against room 3 takes 3 and carries 1 to the next matching
                            // line.
                            if ((string)detail.SerialNumber != null && detail.SerialNumber.Value.Length > 0) { detail.SerialNumber.Value = ""; }
                            shipQuantitytoUse = Math.Min(quantityRemaining, shipQuantityAdjustment);
                        }
                        if (shipQuantitytoUse > 0)
                        {
                            foundDetail = true;
                            quantityRemaining -= shipQuantitytoUse;
                            shipDetail.Quantity += shipQuantitytoUse;
                            // Only serialized lines record the serial that came in with the
                            // caller's detail.
                            if (shipDetail.Serialized) { shipDetail.SerialNumber = detail.SerialNumber; }

                            double shipQuantitytoUse2 = shipQuantitytoUse;
                            // Stocked lines spread the same amount over their bins in order, each
                            // up to its own room: 3 over bins with room 2 and 5 puts 2 in the
                            // first and 1 in the second. Any amount the bins cannot hold throws.
                            if (shipDetail.Stocked)
                            {
                                for (int j = 0; j < shipDetail.Bins.Count; j++)
                                {
                                    CoICDetailBin bin = shipDetail.Bins[j];
                                    double binQuantityAdjustment = bin.OrigQuantity - bin.Quantity;
                                    double qty = Math.Min(shipQuantitytoUse2, binQuantityAdjustment);
                                    shipQuantitytoUse2 -= qty;
                                    bin.Quantity += qty;
                                    bin = null;
                                    if (shipQuantitytoUse2 == 0) { break; }
                                }
                                if (shipQuantitytoUse2 != 0) { throw new Exception(eMsg + " does not have sufficent bin quantity to ship");  }
                            }
                            // The scan stops once the caller's quantity is used up; any amount
                            // left after the last matching line is not reported.
                            if (quantityRemaining == 0) { break; }
                        }
                    }
                }
            }
            return foundDetail;
        }

        public ShipmentData[] getSOShipments(WSTypes.eaCodeType SONumber)
        {
            // ensureSOID runs before SONumber.ID is read for the query parameter.
            WS_Utils.ensureSOID(ref SONumber);

            List<ShipmentData> lstShipments = new List<ShipmentData>();

            SQLString sql = new SQLString();
            // The query reaches shipments through their fulfillment, since SOShipments is joined
            // to SOFulfills on FulFillID and filtered by the fulfillment's SOID. distinct keeps
            // one row per shipment and date.
            sql.Append("select distinct sos.ShipmentID, sos.Date from SOShipments sos ");
            sql.Append("join SOFulfills sof on sos.FulFillID = sof.FulfillID ");
            sql.Append("where sof.SOID = [@SOID]");
            sql.addInt("@SOID", (int)SONumber.ID);
            Results rs;

            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    // Each shipment is loaded in full through CoSOShip, so lines, packages and
                    // freight come from the business object and only Date comes from the query.
                    int shipmentID = rs.NZFieldValueID("ShipmentID");
                    CoSOShip CoSO = new CoSOShip();
                    CoSO.Load(shipmentID);
                    ShipmentData soshipment = new ShipmentData();
                    // Active is always reported as true.
                    soshipment.Active = true;
                    soshipment.Date = rs.NZFieldValueDateTime("Date");
                    soshipment.DeliveryDate = CoSO.DeliveryDate;
                    soshipment.EstDeliveryDate = CoSO.EstDeliveryDate;
                    // Freight passes through its "n2" text form before being parsed as a decimal,
                    // while FreightCost is converted through double.
                    soshipment.Freight = Convert.ToDecimal(CoSO.Freight.ToString("n2"));
                    soshipment.FreightCost = Convert.ToDecimal((double)CoSO.FreightCost);
                    soshipment.FulFillmentID = new WSTypes.eaCodeType(CoSO.FulfillID);
                    soshipment.ShipmentID = new WSTypes.eaCodeType(shipmentID);
                    soshipment.ShipMethodID = new WSTypes.eaCodeType(CoSO.ShipMethodID);
                    soshipment.SOID = new WSTypes.eaCodeType(CoSO.SOID);
                    
                    List<ShipmentDetail> lstShipmentDetails = new List<ShipmentDetail>();
                    for (int j = 0; j < CoSO.Details.Count; j++)
                    {
                        CoSOShipDetail SOShipDetail = CoSO.Details[j];
                        ShipmentDetail shipmentdetail = new ShipmentDetail();
                        shipmentdetail.FulFillmentID = soshipment.FulFillmentID;
                        shipmentdetail.Quantity = Convert.ToDecimal(SOShipDetail.Quantity);
                        shipmentdetail.SerialNumber = SOShipDetail.SerialNumber;
                        shipmentdetail.ShipmentID = new WSTypes.eaCodeType(shipmentID);
                        shipmentdetail.SODetailID = new WSTypes.eaCodeType(SOShipDetail.SODetailID);
                        shipmentdetail.SOID = new WSTypes.eaCodeType(SOShipDetail.SOID);
                        lstShipmentDetails.Add(shipmentdetail);
                    }
                    soshipment.Details = lstShipmentDetails.ToArray();

                    List<ShipmentPackageDetail> lstShipmentPackageDetails = new List<ShipmentPackageDetail>();
                    for (int j = 0; j < CoSO.Packages.Count; j++)
                    {
                        CoSOShipPackage SOPackageDetail = CoSO.Packages[j];
                        ShipmentPackageDetail shipmentPackageDetails = new ShipmentPackageDetail();
                        shipmentPackageDetails.DeliveryDate = SOPackageDetail.DeliveryDate;
                        shipmentPackageDetails.ShipmentID = new WSTypes.eaCodeType(SOPackageDetail.ShipmentID);
                        shipmentPackageDetails.ShipmentPackageID = new WSTypes.eaCodeType(SOPackageDetail.ShipmentPackageID);
                        shipmentPackageDetails.TrackingNumber = SOPackageDetail.TrackingNumber;
                        shipmentPackageDetails.Weight = Convert.ToDecimal(SOPackageDetail.Weight);
                        lstShipmentPackageDetails.Add(shipmentPackageDetails);
                    }
                    soshipment.PackageDetails = lstShipmentPackageDetails.ToArray();

                    lstShipments.Add(soshipment);
    
                    // Advances the result set; without it HasMoreRecords would keep seeing the
                    // same row.
                    rs.MoveNext();
                }
            }
            
            // Called after the if, so it also runs when the query returns false. In that case, or
            // with no rows, an empty array is returned rather than null.
            Connection.CloseResults(rs);

            return lstShipments.ToArray();
        }
    }
}
