namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// View of a data list that needs no type argument.
    /// </summary>
    public interface ISpcfNonGenericDataList {

        /// <summary>
        /// The list's type argument: one SpcfClass, the item type.
        /// </summary>
        SpcfClass[] TypeParams { get; }

        /// <summary>
        /// Number of items.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// The item at the given zero-based index.
        /// </summary>
        object ItemGet(int index);
    }
}
