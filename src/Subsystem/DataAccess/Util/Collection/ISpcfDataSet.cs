namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using Intuit.Jalrato.Foundations.Portability.Collections;

    /// <summary>
    /// Data set: holds no two items that are Equal; keeps insertion order.
    /// </summary>
    public interface ISpcfDataSet<T> : ISpcfDataCollection {

        /// <summary>
        /// Walks the items in insertion order.
        /// </summary>
        ISpcfIterator<T> Iterator { get; }

        /// <summary>
        /// Adds the item unless an Equal item is already in the set.
        /// </summary>
        void Add(T item);

        /// <summary>
        /// Removes the item that Equals the given one, if any.
        /// </summary>
        void Remove(T item);

        /// <summary>
        /// Removes every item.
        /// </summary>
        void Clear();
    }
}
