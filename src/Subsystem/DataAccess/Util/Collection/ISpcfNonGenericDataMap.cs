namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// View of a data map that needs no type arguments.
    /// </summary>
    public interface ISpcfNonGenericDataMap {

        /// <summary>
        /// The map's type arguments: key type, then value type.
        /// </summary>
        SpcfClass[] TypeParams { get; }
    }
}
