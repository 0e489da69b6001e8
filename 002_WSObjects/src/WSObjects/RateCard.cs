using System;

namespace WSObjects
{
    /// <summary>
    /// A lease rate card line of a quote's lease option (DQMRateCards).
    /// </summary>
    public class RateCard
    {
        /// <summary>0 for a new line.</summary>
        public int RateCardID;
        public int QuoteID;
        public int LeaseOptionDetailID;
        /// <summary>Lease term in months.</summary>
        public int Term;
        /// <summary>Lease rate factor for the term.</summary>
        public double Rate;
        /// <summary>Amount financed.</summary>
        public double Amount;
    }
}
