/*
 * Holds contract data for transfer: ContractListData gathers ContractListDetail entries in a
 * private ArrayList that addDetail creates on first use, and exposes them as a typed array through
 * Details. ContractData is a flat record of wrapped contract fields plus custom properties and
 * detail lines.
 */
using System;
using System.Collections;
using WSObjects.WSTypes;

namespace WSObjects
{
    public class ContractListData
    {
        public string TimeStamp;
        /// <summary>
        /// Stays null until the first addDetail or a non-null Details assignment, so the getter can
        /// tell "no list" (null) apart from an empty list (empty array).
        /// </summary>
        private ArrayList _details = null;

        public void clearDetails()
        {
            if (_details != null)
            {
                _details.Clear();
            }
            _details = null;
        }

        public int addDetail(ContractListDetail dt)
        {
            if (_details == null)
                _details = new ArrayList();
            // Returns the ArrayList index of the new entry, so the first detail added returns 0
            // and the third returns 2.
            return _details.Add(dt);
        }

        public ContractListDetail[] Details
        {
            get
            {
                if (_details != null)
                {
                    // ArrayList.ToArray builds a new typed array on each read, so changing the
                    // returned array does not change the stored list.
                    return (ContractListDetail[])_details.ToArray(typeof(ContractListDetail));
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // Setting null leaves _details null and the getter then returns null; setting an
                // empty array creates an empty list and the getter returns an empty array.
                clearDetails();
                if (value != null)
                {
                    _details = new ArrayList();
                    foreach (ContractListDetail dtl in value)
                    {
                        _details.Add(dtl);
                    }
                }
            }
        }
    }

    public class ContractListDetail
    {
        public eaCodeType ContractNumber;
        public Bool_ex Active;
    }

    public class ContractData
    {
        public eaCodeType ContractNumber;
        public eaCodeType Customer; // Code, Name, ID
        public String_ex Contact;
        public String_ex ContactPhone;
        public String_ex ContactFax;
        public DateTime_ex BillingPeriod;
        public DateTime_ex BillingPeriodThrough;
        public DateTime_ex StartDate;
        public DateTime_ex ExpDate;
        public Int_ex ExpCopies;
        public Bool_ex Active;
        public eaCodeType Type;
        public String_ex TypeDescription;
        public eaCodeType Status;
        public eaCodeType SalesRepID;
        public String_ex Remarks;
        public Double_ex BaseRate;
        public Int_ex BaseRatePeriod;
        public Double_ex UnearnedBalance;
        public String_ex LeaseSchedule;
        public eaCodeType Term;
        public eaCodeType BillingCycle;
        public eaCodeType BillCode;
        public eaCodeType TaxCode;
        public Bool_ex BaseArrears;
        public CustomProperty[] CustomProperties;
        public ContractDetail[] Details;
    }
}
