namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using System;

    /// <summary>
    /// Creates data sets.
    /// </summary>
    public static class SpcfDataSetFactory {

        /// <summary>
        /// New empty, modifiable data set of T.
        /// </summary>
        public static ISpcfDataSet<T> CreateInstance<T>()
        {
            return new SpcfDataSet<T>();
        }

        /// <summary>
        /// New empty, modifiable data set of T whose TypeParams report elementType.
        /// </summary>
        public static ISpcfDataSet<T> CreateInstance<T>(Type elementType)
        {
            return new SpcfDataSet<T>(elementType);
        }
    }
}
