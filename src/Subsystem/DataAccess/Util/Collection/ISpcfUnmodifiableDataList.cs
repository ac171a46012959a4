namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {

    /// <summary>
    /// Data list read through a view meant for reading only. Every data list from
    /// SpcfDataListFactory can be cast to it; changes are refused once the list is unmodifiable.
    /// </summary>
    public interface ISpcfUnmodifiableDataList<T> : ISpcfDataList<T> {
    }
}
