namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A type or type string that cannot be resolved.
    /// </summary>
    public class SpcfUndefinedTypeException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfUndefinedTypeException(String message)
            : base(message)
        {
        }
    }
}
