using System;
using System.Globalization;

namespace DG.DB
{
    /// <summary>
    /// A money amount, kept as a decimal rounded to 4 places (SQL Server's money). ints convert implicitly; doubles and
    /// decimals need a cast; a currency reads as a double anywhere (so it compares with doubles), as a decimal by cast.
    /// </summary>
    public struct currency
    {
        readonly decimal _value;

        public currency(decimal value)
        {
            _value = Math.Round(value, 4, MidpointRounding.AwayFromZero);
        }

        public static currency ConvertTo(double value)
        {
            return new currency((decimal)value);
        }

        public static currency ConvertTo(decimal value)
        {
            return new currency(value);
        }

        public static currency Parse(string text)
        {
            return new currency(decimal.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture));
        }

        public static decimal ToDecimal(currency value)
        {
            return value._value;
        }

        #region Conversions

        public static implicit operator currency(int value)
        {
            return new currency(value);
        }

        public static explicit operator currency(double value)
        {
            return new currency((decimal)value);
        }

        public static explicit operator currency(decimal value)
        {
            return new currency(value);
        }

        public static implicit operator double(currency value)
        {
            return (double)value._value;
        }

        public static explicit operator decimal(currency value)
        {
            return value._value;
        }

        #endregion

        #region Arithmetic and comparison

        public static currency operator +(currency a, currency b)
        {
            return new currency(a._value + b._value);
        }

        public static currency operator -(currency a, currency b)
        {
            return new currency(a._value - b._value);
        }

        public static currency operator -(currency a)
        {
            return new currency(-a._value);
        }

        public static currency operator *(currency a, double factor)
        {
            return new currency(a._value * (decimal)factor);
        }

        public static currency operator /(currency a, double divisor)
        {
            return new currency(a._value / (decimal)divisor);
        }

        public static bool operator ==(currency a, currency b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(currency a, currency b)
        {
            return a._value != b._value;
        }

        public static bool operator <(currency a, currency b)
        {
            return a._value < b._value;
        }

        public static bool operator >(currency a, currency b)
        {
            return a._value > b._value;
        }

        public static bool operator <=(currency a, currency b)
        {
            return a._value <= b._value;
        }

        public static bool operator >=(currency a, currency b)
        {
            return a._value >= b._value;
        }

        public override bool Equals(object obj)
        {
            return obj is currency && ((currency)obj)._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        #endregion

        public override string ToString()
        {
            return _value.ToString(CultureInfo.CurrentCulture);
        }

        public string ToString(string format)
        {
            return _value.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
