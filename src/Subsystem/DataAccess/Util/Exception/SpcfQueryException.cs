namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Criteria that cannot be queried.
    /// </summary>
    public class SpcfQueryException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfQueryException(String message)
            : base(message)
        {
        }
    }
}
