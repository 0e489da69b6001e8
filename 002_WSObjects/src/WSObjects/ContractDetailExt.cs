using WSObjects.WSTypes;

namespace WSObjects {
    /// <summary>
    /// Extended detail carried in ContractDataExt.ExtDetails. It adds the equipment data, a base
    /// rate in cents, back-end set dates and same-copy rate schedules to ContractDetail.
    /// </summary>
    public class ContractDetailExt : ContractDetail {

        #region public variables

        public EquipmentData EquipmentInfo;

        public Bool_ex UseDetailBaseRate;

        /// <summary>
        /// The base rate does not apply to vending equipment (can use StartingMeterTonerAdjust
        /// to adjust the End Meter to anticipate collections).
        /// (in cents)
        /// </summary>
        public Double_ex BaseRate;

        /// <summary>
        /// Is set by the back end to indicate when meters should be factored for this equipment in
        /// the billing process.
        /// </summary>
        public DateTime_ex EndDate;

        /// <summary>
        /// Is set by the back end when the detail is first used by an EIView
        /// </summary>
        public DateTime_ex CreateDate;

        /// <summary>
        /// Not used.
        /// </summary>
        public String_ex TerminationCode;

        /// <summary>
        /// Detail rate schedules are used to define same-copy rates.  They can use 
        /// any billing cycle >=the main contract (so that those rates apply only 
        /// when a contract bills for this piece of equipment).
        /// </summary>
        public ContractRateScheduleData[] RateSchedules;
        #endregion
    }
}
