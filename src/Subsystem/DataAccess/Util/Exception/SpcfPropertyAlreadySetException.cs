namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A property that may be set only once was set again.
    /// </summary>
    public class SpcfPropertyAlreadySetException : SpcfApplicationException {

        /// <summary>
        /// What names the property.
        /// </summary>
        public SpcfPropertyAlreadySetException(String what)
            : base(what + " is already set")
        {
        }

        /// <summary>
        /// What names the property; both values are shown in the message.
        /// </summary>
        public SpcfPropertyAlreadySetException(String what, Object currentValue, Object newValue)
            : base(what + " is already set to '" + currentValue + "' and cannot be set to '" + newValue + "'")
        {
        }
    }
}
