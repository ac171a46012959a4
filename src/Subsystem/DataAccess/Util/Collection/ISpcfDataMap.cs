namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {

    /// <summary>
    /// String-keyed data map; names the map collection kind of a property type.
    /// </summary>
    public interface ISpcfDataMap<K, V> : ISpcfDataCollection {
    }
}
