namespace Intuit.Jalrato.Foundations.Portability.Text.RegularExpressions {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A regular expression that does not compile.
    /// </summary>
    public class SpcfPatternSyntaxException : SpcfApplicationException {

        /// <summary>
        /// Wraps the cause reported by the regular expression engine.
        /// </summary>
        public SpcfPatternSyntaxException(String message, Exception cause)
            : base(message, cause)
        {
        }
    }
}
