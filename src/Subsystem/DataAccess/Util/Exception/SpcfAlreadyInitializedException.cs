namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Something that may be initialized only once was initialized again.
    /// </summary>
    public class SpcfAlreadyInitializedException : SpcfApplicationException {

        /// <summary>
        /// What names the thing initialized twice.
        /// </summary>
        public SpcfAlreadyInitializedException(String what)
            : base(what + " is already initialized")
        {
        }

        /// <summary>
        /// The error code, its category and the id of the module that raised it are kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfAlreadyInitializedException(String what, int errorCode, int errorCategory, int moduleId)
            : base(what + " is already initialized")
        {
        }
    }
}
