namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception {
    using System;
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// A rule of the metamodel was broken.
    /// </summary>
    public class SpcfMetamodelConstraintException : SpcfApplicationException {

        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public SpcfMetamodelConstraintException(String message)
            : base(message)
        {
        }
    }
}
