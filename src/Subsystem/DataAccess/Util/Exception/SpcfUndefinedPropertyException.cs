namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A property that the entity type does not define.
    /// </summary>
    public class SpcfUndefinedPropertyException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfUndefinedPropertyException(String message)
            : base(message)
        {
        }
    }
}
