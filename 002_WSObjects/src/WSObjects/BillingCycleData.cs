/*
 * Plain data holder naming a billing cycle and giving its length as day, month and year counts.
 */
using WSObjects.WSTypes;

namespace WSObjects {
    public class BillingCycleData {

        #region public variables
        public String_ex Name;

        public String_ex Description;

        public Int_ex Days;

        public Int_ex Months;

        public Int_ex Years;
        #endregion
    }
}
