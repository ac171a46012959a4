namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// String helpers.
    /// </summary>
    public static class SpcfStringUtil {

        /// <summary>
        /// The string in lower case, by the invariant culture's rules.
        /// </summary>
        public static String ToLowerCase(String s)
        {
            return s.ToLowerInvariant();
        }
    }
}
