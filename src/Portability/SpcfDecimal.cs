using System;
using System.Globalization;

namespace Intuit.Jalrato.Foundations.Portability
{
    /// <summary>
    /// Decimal number (a reference type over System.decimal) used for Decimal and Money values
    /// and for numeric minimum/maximum constraints.
    /// </summary>
    public class SpcfDecimal
    {
        private readonly decimal mValue;

        /// <summary>
        /// Creates a decimal with the given value; its scale is the value's own scale.
        /// </summary>
        public SpcfDecimal(decimal value)
        {
            mValue = value;
        }

        /// <summary>
        /// Creates a decimal with the value of a long, scale 0.
        /// </summary>
        public static SpcfDecimal CreateInstance(long value)
        {
            return new SpcfDecimal(value);
        }

        /// <summary>
        /// Creates a decimal with the value of a finite double (rounded by the conversion to
        /// System.decimal).
        /// </summary>
        public static SpcfDecimal CreateInstance(double value)
        {
            return new SpcfDecimal((decimal)value);
        }

        /// <summary>
        /// Negative, zero or positive as this value is less than, equal to or greater than the
        /// other value. Scale is ignored.
        /// </summary>
        public int CompareTo(SpcfDecimal other)
        {
            return mValue.CompareTo(other.mValue);
        }

        /// <summary>
        /// The integer part, truncated toward zero (for -123.45 it is -123).
        /// </summary>
        public long IntegerPart
        {
            get { return (long)Decimal.Truncate(mValue); }
        }

        /// <summary>
        /// Number of digits after the decimal point, trailing zeros included.
        /// </summary>
        public int Scale
        {
            get { return mValue.Scale; }
        }

        /// <summary>
        /// -1, 0 or 1 as the value is negative, zero or positive.
        /// </summary>
        public long Sign
        {
            get { return Math.Sign(mValue); }
        }

        /// <summary>
        /// Plain invariant text of the value, e.g. "-123.45".
        /// </summary>
        public override string ToString()
        {
            return mValue.ToString(CultureInfo.InvariantCulture);
        }
    }
}
