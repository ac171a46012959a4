namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Portability.Collections;

    /// <summary>
    /// View of a data set that needs no type argument.
    /// </summary>
    public interface ISpcfNonGenericDataSet {

        /// <summary>
        /// The set's type argument: one SpcfClass, the item type.
        /// </summary>
        SpcfClass[] TypeParams { get; }

        /// <summary>
        /// Walks the items as objects, in insertion order.
        /// </summary>
        ISpcfIterator<object> ObjectIterator { get; }
    }
}
