namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// An operation that is not valid for the object, such as changing an unmodifiable collection.
    /// </summary>
    public class SpcfInvalidOperationException : SpcfApplicationException {

        /// <summary>
        /// The error code, its category and the id of the module that raised it are kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfInvalidOperationException(String message, int errorCode, int errorCategory, int moduleId)
            : base(message)
        {
        }
    }
}
