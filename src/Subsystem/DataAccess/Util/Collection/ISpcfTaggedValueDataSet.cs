namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {

    /// <summary>
    /// Data set of tagged values; names that collection kind of a property type.
    /// </summary>
    public interface ISpcfTaggedValueDataSet<T> : ISpcfDataSet<T> {
    }
}
