namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// A required argument was null.
    /// </summary>
    public class SpcfArgumentNullException : SpcfIllegalArgumentException {

        /// <summary>
        /// The description names the argument.
        /// </summary>
        public SpcfArgumentNullException(String paramDescription)
            : base(paramDescription + " must not be null")
        {
        }

        /// <summary>
        /// The error code, its category and the id of the module that raised it are kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfArgumentNullException(String paramDescription, int errorCode, int errorCategory, int moduleId)
            : base(paramDescription + " must not be null")
        {
        }
    }
}
