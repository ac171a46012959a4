namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using Intuit.Jalrato.Foundations.Portability.Collections;

    /// <summary>
    /// Ordered data list; items may repeat.
    /// </summary>
    public interface ISpcfDataList<T> : ISpcfDataCollection {

        /// <summary>
        /// Walks the items in order.
        /// </summary>
        ISpcfIterator<T> Iterator { get; }

        /// <summary>
        /// Number of items.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Appends an item.
        /// </summary>
        void Add(T item);

        /// <summary>
        /// True if an item Equals the given object.
        /// </summary>
        bool Contains(object item);

        /// <summary>
        /// Removes the first item that Equals the given one, if any.
        /// </summary>
        void Remove(T item);

        /// <summary>
        /// Removes every item.
        /// </summary>
        void Clear();

        /// <summary>
        /// The item at the given zero-based index.
        /// </summary>
        T GetItem(int index);
    }
}
