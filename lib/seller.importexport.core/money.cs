using System.Globalization;

namespace seller.importexport.core
{
    /// <summary>An amount in a currency.</summary>
    public class money
    {
        public money(decimal amount, currency currency)
        {
            Amount = amount;
            Currency = currency;
        }

        public decimal Amount { get; private set; }
        public currency Currency { get; private set; }
    }

    /// <summary>A currency by its ISO 4217 code.</summary>
    public class currency
    {
        currency(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }

        /// <summary>The currency of the region the program runs in (its current culture).</summary>
        public static currency Default
        {
            get { return new currency(RegionInfo.CurrentRegion.ISOCurrencySymbol); }
        }
    }
}
