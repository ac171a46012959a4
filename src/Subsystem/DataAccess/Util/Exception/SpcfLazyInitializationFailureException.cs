namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A value that is loaded on first use could not be loaded.
    /// </summary>
    public class SpcfLazyInitializationFailureException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfLazyInitializationFailureException(String message)
            : base(message)
        {
        }
    }
}
