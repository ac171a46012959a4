namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A property that a partial load did not load was used.
    /// </summary>
    public class SpcfPartialLoadException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfPartialLoadException(String message)
            : base(message + " was not loaded")
        {
        }
    }
}
