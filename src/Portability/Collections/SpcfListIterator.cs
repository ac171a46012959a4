namespace Intuit.Jalrato.Foundations.Portability.Collections {
    using System.Collections.Generic;

    /// <summary>
    /// Iterator over a list by index. It reads the list live, so the list should not be
    /// changed while it is being walked.
    /// </summary>
    internal sealed class SpcfListIterator<T> : ISpcfIterator<T> {

        private readonly IList<T> mItems;
        private int mNextIndex;

        internal SpcfListIterator(IList<T> items)
        {
            mItems = items;
        }

        public bool HasNext()
        {
            return mNextIndex < mItems.Count;
        }

        public T Next()
        {
            T item = mItems[mNextIndex];
            mNextIndex++;
            return item;
        }
    }
}
