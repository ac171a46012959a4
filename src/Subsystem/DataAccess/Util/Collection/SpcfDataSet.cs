namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using System;
    using Intuit.Jalrato.Foundations.Portability.Collections;

    /// <summary>
    /// Data set returned by SpcfDataSetFactory: keeps insertion order and holds no two Equal
    /// items. Membership is checked with Equals alone, so an item whose hash code changes
    /// (an entity that gets its Id) is still found.
    /// </summary>
    public class SpcfDataSet<T> : SpcfDataCollection<T>, ISpcfDataSet<T>, ISpcfNonGenericDataSet {

        public SpcfDataSet()
            : base(typeof(T), "set")
        {
        }

        public SpcfDataSet(Type elementType)
            : base(elementType, "set")
        {
        }

        /// <summary>
        /// Adds the item unless an Equal item is already in the set.
        /// </summary>
        public void Add(T item)
        {
            AssertModifiable("add an item to");
            if (!mItems.Contains(item))
            {
                mItems.Add(item);
                OnChanged();
            }
        }

        /// <summary>
        /// Walks the items as objects, in insertion order.
        /// </summary>
        public ISpcfIterator<object> ObjectIterator {
            get { return new SpcfObjectIterator(Iterator); }
        }

        private sealed class SpcfObjectIterator : ISpcfIterator<object> {

            private readonly ISpcfIterator<T> mIterator;

            internal SpcfObjectIterator(ISpcfIterator<T> iterator)
            {
                mIterator = iterator;
            }

            public bool HasNext()
            {
                return mIterator.HasNext();
            }

            public object Next()
            {
                return mIterator.Next();
            }
        }
    }
}
