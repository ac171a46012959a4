namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// Root of the library's exceptions; a catch of this type catches every one of them.
    /// </summary>
    public class SpcfApplicationException : Exception {

        public SpcfApplicationException(String message)
            : base(message)
        {
        }

        public SpcfApplicationException(String message, Exception cause)
            : base(message, cause)
        {
        }
    }
}
