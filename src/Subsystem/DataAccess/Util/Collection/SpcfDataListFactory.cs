namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {

    /// <summary>
    /// Creates data lists.
    /// </summary>
    public static class SpcfDataListFactory {

        /// <summary>
        /// New empty, modifiable data list of T.
        /// </summary>
        public static ISpcfDataList<T> CreateInstance<T>()
        {
            return new SpcfDataList<T>();
        }
    }
}
