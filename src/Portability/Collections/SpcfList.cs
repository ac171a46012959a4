namespace Intuit.Jalrato.Foundations.Portability.Collections {

    /// <summary>
    /// Indexed collection (java.util.List).
    /// </summary>
    public abstract class SpcfList<T> : SpcfCollection<T> {

        protected SpcfList()
        {
        }

        protected SpcfList(int initialCapacity)
            : base(initialCapacity)
        {
        }

        /// <summary>
        /// The item at the given zero-based index.
        /// </summary>
        public T GetItem(int index)
        {
            return mItems[index];
        }

        /// <summary>
        /// Reverses the order of the items in place.
        /// </summary>
        public void Reverse()
        {
            mItems.Reverse();
        }
    }
}
