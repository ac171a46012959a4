namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Delegated property logic failed; the cause is the failure it raised.
    /// </summary>
    public class SpcfDelegatedLogicException : SpcfApplicationException {

        /// <summary>
        /// Wraps the failure of the delegated logic.
        /// </summary>
        public SpcfDelegatedLogicException(String message, Exception cause)
            : base(message, cause)
        {
        }
    }
}
