using System;
using System.Collections.Generic;

namespace WSObjects
{
    /// <summary>
    /// A device's data and meters as FMAudit sends them
    /// </summary>
    public class FMAAssetMeterReadings
    {
        /// <summary>
        /// Asset ID (the equipment number)
        /// </summary>
        public WSTypes.String_ex AssetID;
        /// <summary>
        /// IP Address
        /// </summary>
        public WSTypes.String_ex IPAddress;
        /// <summary>
        /// MAC Address
        /// </summary>
        public WSTypes.String_ex MACAddress;
        /// <summary>
        /// Date FMAudit last read the device
        /// </summary>
        public WSTypes.DateTime_ex LastAuditDate;
        /// <summary>
        /// Meter type and value of each meter read
        /// </summary>
        public List<MeterReading> Meters;
    }

    /// <summary>
    /// Outcome of an FMAudit call
    /// </summary>
    public class FMAMeterResults
    {
        /// <summary>
        /// Success or Error
        /// </summary>
        public WSTypes.String_ex Status;
        /// <summary>
        /// What was done, or the error
        /// </summary>
        public WSTypes.String_ex StatusDescription;
    }
}
