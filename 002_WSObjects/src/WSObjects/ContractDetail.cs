using WSObjects.WSTypes;

namespace WSObjects {
    /// <summary>
    /// Base form of a contract detail; ContractDetailExt adds rates and dates.
    /// </summary>
    public class ContractDetail {

        #region public variables

        public Int_ex DetailID; // 0 indicates new detail

        public eaCodeType EquipmentNumber; // N, Equipment Number of EIView detail to link
        #endregion
    }
}
