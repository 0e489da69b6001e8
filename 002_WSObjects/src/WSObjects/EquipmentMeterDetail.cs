using System;

using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// Equipment Meter Details
    /// </summary>
    public class EquipmentMeterDetail
    {
        /// <summary>
        /// Meter ID
        /// </summary>
        public Int_ex MeterID;
        /// <summary>
        /// Meter Description
        /// </summary>
        public String_ex MeterDescription;
        /// <summary>
        /// Meter Type
        /// </summary>
        public eaCodeType MeterType;
        /// <summary>
        /// Meter Digits
        /// </summary>
        public Int_ex MeterDigits;
        /// <summary>
        /// Is Active
        /// </summary>
        public Bool_ex Active;
        /// <summary>
        /// Is Required
        /// </summary>
        public Bool_ex RequireReading;
        /// <summary>
        /// Avg Montly Volume 3 Mo
        /// </summary>
        public Double_ex AvgMonthlyVolume3Mo;
        /// <summary>
        /// MFG Suggested Monthly Volume
        /// </summary>
        public Double_ex MfgSuggestedMonthlyVolume;
        /// <summary>
        /// Target Monthy Volume
        /// </summary>
        public Double_ex TargetMonthlyVolume;
        /// <summary>
        /// Use in Meter Requests
        /// </summary>
        public Bool_ex IncludeInMeterRequests;
        /// <summary>
        /// Is Virtual
        /// </summary>
        public Bool_ex Virtual;
        /// <summary>
        /// Most Recent Reading Date
        /// </summary>
        public DateTime_ex MostRecentReadingDate;
        /// <summary>
        /// Most Recent Reading
        /// </summary>
        public Double_ex MostRecentReading;
    }
}
