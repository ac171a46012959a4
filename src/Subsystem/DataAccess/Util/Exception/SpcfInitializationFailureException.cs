namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Metadata could not be initialized.
    /// </summary>
    public class SpcfInitializationFailureException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfInitializationFailureException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps the failure that stopped the initialization.
        /// </summary>
        public SpcfInitializationFailureException(String message, Exception cause)
            : base(message, cause)
        {
        }
    }
}
