/*
 * Plain data holder for one contract lease, linking equipment, customer and lease company codes
 * with its dates, term, payment figures, interest rate, active flag and detail rows.
 */
using WSObjects.WSTypes;


namespace WSObjects {
    public class ContractLeaseData {

        #region public variables

        public eaCodeType ContractLeaseNumber;

        public eaCodeType Equipment;

        public eaCodeType Customer;

        public eaCodeType LeaseCompany;

        public DateTime_ex StartDate;

        public DateTime_ex TerminationDate;

        /// <summary>
        /// (in cents)
        /// </summary>
        public Double_ex LeasePayment;

        /// <summary>
        /// (cost/totalcost) * total lease amount
        /// (in cents)
        /// </summary>
        public Double_ex LeaseFunded;

        public Int_ex Term;

        public eaCodeType LeaseCode;

        public String_ex Notes;

        public Double_ex DepositAmount;

        public Double_ex FinancedAmount;

        public Decimal_ex InterestRate;

        public Bool_ex Active;

        /// <summary>
        /// Each detail row pairs one equipment number with its own financed and payment amounts.
        /// </summary>
        public ContractLeaseDetail[] Details;
        #endregion
    }
}
