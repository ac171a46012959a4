namespace Intuit.Jalrato.Foundations.Portability.Text {
    using System;
    using System.Globalization;

    /// <summary>
    /// Parses numbers written in the invariant culture.
    /// </summary>
    public static class SpcfNumberFormat {

        /// <summary>
        /// Throws SpcfArgumentOutOfRangeException for a null or blank string and
        /// SpcfIllegalArgumentException for one that is not a whole number.
        /// </summary>
        public static long ParseLong(String s)
        {
            long result;
            if (!Int64.TryParse(NotBlank(s), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
                throw new SpcfIllegalArgumentException("'" + s + "' is not a whole number");
            return result;
        }

        /// <summary>
        /// Throws SpcfArgumentOutOfRangeException for a null or blank string and
        /// SpcfIllegalArgumentException for one that is not a number.
        /// </summary>
        public static double ParseDouble(String s)
        {
            double result;
            if (!Double.TryParse(NotBlank(s), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                throw new SpcfIllegalArgumentException("'" + s + "' is not a number");
            return result;
        }

        private static String NotBlank(String s)
        {
            if (s == null || s.Trim().Length == 0)
                throw new SpcfArgumentOutOfRangeException("s", "blank string specified");
            return s.Trim();
        }
    }
}
