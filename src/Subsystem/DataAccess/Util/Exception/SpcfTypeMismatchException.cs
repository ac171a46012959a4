namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A value or type that is not of the type required.
    /// </summary>
    public class SpcfTypeMismatchException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfTypeMismatchException(String message)
            : base(message)
        {
        }
    }
}
