/*
 * Plain data holder for a group of contract meters with its overage rates, covered copies, rate
 * schedules and billing meter tolerances before and after.
 */
using WSObjects.WSTypes;

namespace WSObjects {
    public class ContractMeterGroupData {

        #region public variables

        public OverageRateData[] OverageRates;

        public ContractMeterData[] Meters;

        public String_ex Description;

        public eaCodeType ContractMeterGroup;

		public Double_ex CoveredCopies;

        public ContractRateScheduleData[] RateSchedules;

		public Int_ex BillingMeterToleranceBefore;

		public Int_ex BillingMeterToleranceAfter; 

        #endregion
    }
}
