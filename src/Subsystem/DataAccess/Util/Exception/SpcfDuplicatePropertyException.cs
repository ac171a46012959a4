namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A property or property id name that is already taken.
    /// </summary>
    public class SpcfDuplicatePropertyException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfDuplicatePropertyException(String message)
            : base(message)
        {
        }
    }
}
