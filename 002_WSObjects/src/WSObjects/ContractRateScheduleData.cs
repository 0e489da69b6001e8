using WSObjects.WSTypes;

namespace WSObjects {
    /// <summary>
    /// Same type serves contract master, meter group and detail rate schedules; BeginDate is stated
    /// as required for contract master schedules.
    /// </summary>
    public class ContractRateScheduleData {

        #region public variables

        public Int_ex DetailID;

        public Int_ex RoundNoDigits;

        public Int_ex BillingCycleNumber;

        public Double_ex RateIncreaseValue;

        public RateScheduleMethod Method;

        /// <summary>
        /// Required for ContractMasterRateSchedules. For a,b,c where c>=b>=a.  If a rate
        /// is effective on the 15th of a month (a in mmddyy format would be 01152003), then it 
        /// is inferred that all the rates below it are effective on the 15th of the month.
        /// </summary>
        public DateTime_ex BeginDate;
        #endregion
    }
}
