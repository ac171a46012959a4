namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// An argument outside the values the called member accepts.
    /// </summary>
    public class SpcfArgumentOutOfRangeException : SpcfIllegalArgumentException {

        /// <summary>
        /// The description names the argument; the message, which may be empty, says why.
        /// </summary>
        public SpcfArgumentOutOfRangeException(String paramDescription, String message)
            : base(Text(paramDescription, message))
        {
        }

        /// <summary>
        /// The error code, its category and the id of the module that raised it are kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfArgumentOutOfRangeException(String paramDescription, String message, int errorCode, int errorCategory, int moduleId)
            : base(Text(paramDescription, message))
        {
        }

        private static String Text(String paramDescription, String message)
        {
            return paramDescription + " is out of range" + (String.IsNullOrEmpty(message) ? "" : ": " + message);
        }
    }
}
