namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// Argument guards: each throws when its argument breaks the check and does nothing
    /// otherwise.
    /// </summary>
    public static class SpcfParamValidator {

        /// <summary>
        /// Throws SpcfArgumentNullException if the value is null.
        /// </summary>
        public static void CheckIsNotNull(Object value, String paramName)
        {
            CheckIsNotNull(value, paramName, 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
        }

        /// <summary>
        /// Throws SpcfArgumentNullException, for the given module, if the value is null.
        /// </summary>
        public static void CheckIsNotNull(Object value, String paramName, int moduleId)
        {
            CheckIsNotNull(value, paramName, 0, 0, moduleId);
        }

        /// <summary>
        /// Throws SpcfArgumentNullException, for the given module, if the value is null.
        /// </summary>
        public static void CheckIsNotNull(Object value, String paramName, SpcfThrownByLocationEnum thrownBy, int errorCode, int moduleId)
        {
            if (value == null)
                throw new SpcfArgumentNullException(paramName, errorCode, 0, moduleId);
        }

        /// <summary>
        /// Throws SpcfArgumentNullException if the value is null and
        /// SpcfArgumentOutOfRangeException if it is empty or white space only.
        /// </summary>
        public static void CheckIsNotNullOrBlankString(String value, String paramName, SpcfThrownByLocationEnum thrownBy, int errorCode, int moduleId)
        {
            CheckIsNotNull(value, paramName, thrownBy, errorCode, moduleId);
            if (value.Trim().Length == 0)
                throw new SpcfArgumentOutOfRangeException(paramName, "blank string specified", errorCode, 0, moduleId);
        }

        /// <summary>
        /// Throws SpcfArgumentOutOfRangeException if the value is negative.
        /// </summary>
        public static void CheckIsNonNegative(long value, String paramName, SpcfThrownByLocationEnum thrownBy, int errorCode, int moduleId)
        {
            if (value < 0)
                throw new SpcfArgumentOutOfRangeException(paramName, "negative value " + value + " specified", errorCode, 0, moduleId);
        }
    }
}
