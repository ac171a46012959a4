namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A value refused by validation, for example by delegated property logic; it passes through unchanged.
    /// </summary>
    public class SpcfValidationException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfValidationException(String message)
            : base(message)
        {
        }
    }
}
