namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {

    /// <summary>
    /// Data list of tagged values; names that collection kind of a property type.
    /// </summary>
    public interface ISpcfTaggedValueDataList<T> : ISpcfDataList<T> {
    }
}
