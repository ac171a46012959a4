namespace Intuit.Jalrato.Foundations.Portability.Reflect {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// No class could be found for a name.
    /// </summary>
    public class SpcfClassNotFoundException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfClassNotFoundException(String message)
            : base(message)
        {
        }
    }
}
