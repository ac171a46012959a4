namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// An argument that the called member cannot accept.
    /// </summary>
    public class SpcfIllegalArgumentException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfIllegalArgumentException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// The error code, its category and the id of the module that raised it are kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfIllegalArgumentException(String message, int errorCode, int errorCategory, int moduleId)
            : base(message)
        {
        }

        /// <summary>
        /// The module id is kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfIllegalArgumentException(String message, int moduleId)
            : base(message)
        {
        }
    }
}
