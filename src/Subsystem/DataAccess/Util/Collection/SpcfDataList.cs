namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using System;

    /// <summary>
    /// Data list returned by SpcfDataListFactory: ordered, items may repeat.
    /// </summary>
    public class SpcfDataList<T> : SpcfDataCollection<T>, ISpcfUnmodifiableDataList<T>, ISpcfNonGenericDataList {

        public SpcfDataList()
            : base(typeof(T), "list")
        {
        }

        /// <summary>
        /// Appends an item.
        /// </summary>
        public void Add(T item)
        {
            AssertModifiable("add an item to");
            mItems.Add(item);
            OnChanged();
        }

        /// <summary>
        /// True if an item Equals the given object.
        /// </summary>
        public bool Contains(object item)
        {
            foreach (T current in mItems)
            {
                if (Object.Equals(item, current))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The item at the given zero-based index.
        /// </summary>
        public T GetItem(int index)
        {
            return mItems[index];
        }

        /// <summary>
        /// The item at the given zero-based index, as an object.
        /// </summary>
        public object ItemGet(int index)
        {
            return mItems[index];
        }
    }
}
