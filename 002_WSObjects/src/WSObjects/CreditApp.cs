using System;

namespace WSObjects
{
    /// <summary>
    /// A customer's credit application for financing a quote (DQMCreditApps).
    /// </summary>
    public class CreditApp
    {
        /// <summary>0 for a new application.</summary>
        public int CreditAppID;
        public int CustomerID;
        /// <summary>0 when the application is for no particular quote.</summary>
        public int QuoteID;
        /// <summary>Amount applied for.</summary>
        public double Amount;
        /// <summary>Term in months.</summary>
        public int Term;
        public string Status;
    }
}
