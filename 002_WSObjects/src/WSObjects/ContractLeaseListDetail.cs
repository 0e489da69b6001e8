/*
 * Pairs a contract lease number with whether that lease is active.
 */
using WSObjects.WSTypes;

namespace WSObjects {
    public class ContractLeaseListDetail {

        #region public variables

        public eaCodeType ContractLeaseNumber;    // Contract
        public Bool_ex Active;
        #endregion
    }
}
