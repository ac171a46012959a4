namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Metadata that disagrees with the compiled classes or with other metadata.
    /// </summary>
    public class SpcfMetadataInconsistencyException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfMetadataInconsistencyException(String message)
            : base(message)
        {
        }
    }
}
