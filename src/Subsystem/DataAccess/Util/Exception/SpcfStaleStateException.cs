namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A change based on a state that a newer one has replaced.
    /// </summary>
    public class SpcfStaleStateException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfStaleStateException(String message)
            : base(message)
        {
        }
    }
}
