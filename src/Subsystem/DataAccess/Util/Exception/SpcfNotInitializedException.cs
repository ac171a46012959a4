namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Something was used before it was initialized.
    /// </summary>
    public class SpcfNotInitializedException : SpcfApplicationException {

        /// <summary>
        /// What names the thing that is not initialized.
        /// </summary>
        public SpcfNotInitializedException(String what)
            : base(what + " is not initialized")
        {
        }

        /// <summary>
        /// The error code, its category and the id of the module that raised it are kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfNotInitializedException(String what, int errorCode, int errorCategory, int moduleId)
            : base(what + " is not initialized")
        {
        }

        /// <summary>
        /// The module id is kept by callers' error catalogues, not by this exception.
        /// </summary>
        public SpcfNotInitializedException(String what, int moduleId)
            : base(what + " is not initialized")
        {
        }
    }
}
