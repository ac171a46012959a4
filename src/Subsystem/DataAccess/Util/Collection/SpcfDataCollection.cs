namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {
    using System;
    using System.Collections.Generic;
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Portability.Collections;

    /// <summary>
    /// Shared part of SpcfDataList and SpcfDataSet: items in insertion order, freezing,
    /// dirty tracking and change notification.
    /// </summary>
    public abstract class SpcfDataCollection<T> : ISpcfDataCollection {

        internal readonly List<T> mItems = new List<T>();

        private readonly Type mElementType;
        private readonly string mKindName;
        private bool mIsUnmodifiable;
        private bool mIsDirtyTrackingEnabled;
        private bool mIsDirty;
        private ISpcfCollectionChangedNotifier mNotifier;

        protected SpcfDataCollection(Type elementType, string kindName)
        {
            mElementType = elementType;
            mKindName = kindName;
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
        /// The element type as a one-item array.
        /// </summary>
        public SpcfClass[] TypeParams {
            get { return new SpcfClass[] { SpcfClass.CreateInstance(mElementType) }; }
        }

        /// <summary>
        /// Removes every item.
        /// </summary>
        public void Clear()
        {
            AssertModifiable("clear");
            if (mItems.Count > 0)
            {
                mItems.Clear();
                OnChanged();
            }
        }

        /// <summary>
        /// Removes the first item that Equals the given one, if any.
        /// </summary>
        public void Remove(T item)
        {
            AssertModifiable("remove an item from");
            if (mItems.Remove(item))
            {
                OnChanged();
            }
        }

        public void SetUnmodifiable()
        {
            mIsUnmodifiable = true;
        }

        public void EnableDirtyTracking()
        {
            mIsDirtyTrackingEnabled = true;
        }

        public void ClearDirty()
        {
            mIsDirty = false;
        }

        public bool IsNotifierSet()
        {
            return mNotifier != null;
        }

        public void RegisterCollectionChangedNotifier(ISpcfCollectionChangedNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>
        /// Throws SpcfInvalidOperationException if the collection is unmodifiable.
        /// </summary>
        protected void AssertModifiable(string operation)
        {
            if (mIsUnmodifiable)
            {
                throw new SpcfInvalidOperationException("Cannot " + operation + " unmodifiable data " + mKindName, 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            }
        }

        /// <summary>
        /// Called after each change to the items: with dirty tracking on, marks the collection
        /// dirty and tells the notifier.
        /// </summary>
        protected void OnChanged()
        {
            if (mIsDirtyTrackingEnabled)
            {
                mIsDirty = true;
                if (mNotifier != null)
                {
                    mNotifier.OnCollectionChanged();
                }
            }
        }
    }
}
