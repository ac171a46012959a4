namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A name, type string, number or pattern that does not have the required syntax.
    /// </summary>
    public class SpcfInvalidSyntaxException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfInvalidSyntaxException(String message)
            : base(message)
        {
        }
    }
}
