using System;

using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// Meter readings taken on one piece of equipment at one time
    /// </summary>
    public class MeterReadingGroup
    {
        /// <summary>
        /// Equipment the meters belong to
        /// </summary>
        public eaCodeType EquipmentNumber;
        /// <summary>
        /// Date the meters were read
        /// </summary>
        public DateTime_ex ReadingDate;
        /// <summary>
        /// Meter Source (optional)
        /// </summary>
        public eaCodeType MeterSource;
        /// <summary>
        /// Remarks (optional)
        /// </summary>
        public String_ex Remarks;
        /// <summary>
        /// One reading per meter type
        /// </summary>
        public MeterReading[] Readings;
    }

    /// <summary>
    /// The reading of one meter: its meter type and the value it displays
    /// </summary>
    public class MeterReading
    {
        /// <summary>
        /// Meter Type
        /// </summary>
        public eaCodeType MeterType;
        /// <summary>
        /// Value shown on the meter
        /// </summary>
        public Double_ex Display;
    }
}
