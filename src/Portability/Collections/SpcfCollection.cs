namespace Intuit.Jalrato.Foundations.Portability.Collections {
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Group of items kept in insertion order (java.util.Collection); a thin wrapper over List&lt;T&gt;.
    /// </summary>
    public abstract class SpcfCollection<T> : IEnumerable<T> {

        internal readonly List<T> mItems;

        protected SpcfCollection()
        {
            mItems = new List<T>();
        }

        protected SpcfCollection(int initialCapacity)
        {
            mItems = new List<T>(initialCapacity);
        }

        /// <summary>
        /// Number of items.
        /// </summary>
        public int Size {
            get { return mItems.Count; }
        }

        /// <summary>
        /// Walks the items in order.
        /// </summary>
        public ISpcfIterator<T> Iterator {
            get { return new SpcfListIterator<T>(mItems); }
        }

        /// <summary>
        /// Appends an item.
        /// </summary>
        public void Add(T item)
        {
            mItems.Add(item);
        }

        /// <summary>
        /// Appends every item of the given collection, in its order.
        /// </summary>
        public void AddAll(SpcfCollection<T> items)
        {
            mItems.AddRange(items.mItems);
        }

        /// <summary>
        /// Removes every item.
        /// </summary>
        public void Clear()
        {
            mItems.Clear();
        }

        /// <summary>
        /// True if an item Equals the given one.
        /// </summary>
        public bool Contains(T item)
        {
            return mItems.Contains(item);
        }

        /// <summary>
        /// Enumerates the items in order (for foreach).
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
