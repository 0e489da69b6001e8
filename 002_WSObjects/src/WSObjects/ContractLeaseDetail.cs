/*
 * Plain data holder for one equipment row of a lease, with its detail ID, equipment numbers and
 * the financed and payment amounts in cents.
 */
using WSObjects.WSTypes;

namespace WSObjects {
    public class ContractLeaseDetail {

        #region public variables

        public Int_ex DetailID;

        public eaCodeType EquipmentNumber;

        /// <summary>
        /// (in cents)
        /// </summary>
        public Double_ex FinancedAmount;

        /// <summary>
        /// (in cents)
        /// </summary>
        public Double_ex PaymentAmount;

        public String_ex LeaseEquipmentNumber;
        #endregion
    }
}
