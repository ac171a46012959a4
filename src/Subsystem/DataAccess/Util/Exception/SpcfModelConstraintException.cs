namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A rule of the model, such as a value's range or a type's settings, was broken.
    /// </summary>
    public class SpcfModelConstraintException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfModelConstraintException(String message)
            : base(message)
        {
        }
    }
}
