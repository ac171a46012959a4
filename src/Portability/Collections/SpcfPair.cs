namespace Intuit.Jalrato.Foundations.Portability.Collections {

    /// <summary>
    /// Immutable key/value pair; the item type of SpcfHashMap.Iterator.
    /// </summary>
    public class SpcfPair<K, V> {

        private readonly K mKeyItem;
        private readonly V mValueItem;

        public SpcfPair(K key, V value)
        {
            mKeyItem = key;
            mValueItem = value;
        }

        /// <summary>
        /// The key.
        /// </summary>
        public K KeyItem {
            get { return mKeyItem; }
        }

        /// <summary>
        /// The value.
        /// </summary>
        public V ValueItem {
            get { return mValueItem; }
        }
    }
}
