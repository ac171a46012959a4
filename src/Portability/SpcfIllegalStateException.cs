namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// A call that the object's current state does not allow.
    /// </summary>
    public class SpcfIllegalStateException : SpcfApplicationException {

        /// <summary>
        /// The error code, its category and the id of the module that raised it are kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfIllegalStateException(String message, int errorCode, int errorCategory, int moduleId)
            : base(message)
        {
        }
    }
}
