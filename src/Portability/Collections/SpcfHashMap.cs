namespace Intuit.Jalrato.Foundations.Portability.Collections {
    using System.Collections.Generic;

    /// <summary>
    /// Hash map with java.util.HashMap behaviour: Add replaces the value of an existing key,
    /// GetItem gives default (null) for a missing key, and values may be null. Keys are
    /// compared with their own Equals/GetHashCode. While nothing is removed, the items come
    /// back in insertion order.
    /// </summary>
    public class SpcfHashMap<K, V> {

        private readonly Dictionary<K, V> mMap;

        public SpcfHashMap()
        {
            mMap = new Dictionary<K, V>();
        }

        public SpcfHashMap(int initialCapacity)
        {
            mMap = new Dictionary<K, V>(initialCapacity);
        }

        /// <summary>
        /// New empty map. Called through any instantiation, e.g. SpcfHashMap&lt;object, object&gt;.CreateInstance&lt;string, int&gt;().
        /// </summary>
        public static SpcfHashMap<K2, V2> CreateInstance<K2, V2>()
        {
            return new SpcfHashMap<K2, V2>();
        }

        /// <summary>
        /// New empty map with room for initialCapacity entries.
        /// </summary>
        public static SpcfHashMap<K2, V2> CreateInstance<K2, V2>(int initialCapacity)
        {
            return new SpcfHashMap<K2, V2>(initialCapacity);
        }

        /// <summary>
        /// Number of entries.
        /// </summary>
        public int Size {
            get { return mMap.Count; }
        }

        /// <summary>
        /// Maps key to value, replacing any value the key had.
        /// </summary>
        public void Add(K key, V value)
        {
            mMap[key] = value;
        }

        /// <summary>
        /// The value of the key, or default (null) if the key is not in the map.
        /// </summary>
        public V GetItem(K key)
        {
            V value;
            if (key == null || !mMap.TryGetValue(key, out value))
            {
                return default(V);
            }
            return value;
        }

        /// <summary>
        /// True if the key is in the map (its value may be null).
        /// </summary>
        public bool ContainsKey(K key)
        {
            return key != null && mMap.ContainsKey(key);
        }

        /// <summary>
        /// Removes the key and its value; nothing happens if the key is not in the map.
        /// </summary>
        public void Remove(K key)
        {
            if (key != null)
            {
                mMap.Remove(key);
            }
        }

        /// <summary>
        /// Removes every entry.
        /// </summary>
        public void Clear()
        {
            mMap.Clear();
        }

        /// <summary>
        /// A copy of the keys, taken now; later changes to the map do not show in it.
        /// </summary>
        public SpcfCollection<K> KeyList {
            get
            {
                SpcfArrayList<K> keys = new SpcfArrayList<K>(mMap.Count);
                keys.mItems.AddRange(mMap.Keys);
                return keys;
            }
        }

        /// <summary>
        /// A copy of the values, taken now; later changes to the map do not show in it.
        /// </summary>
        public SpcfCollection<V> ValueList {
            get
            {
                SpcfArrayList<V> values = new SpcfArrayList<V>(mMap.Count);
                values.mItems.AddRange(mMap.Values);
                return values;
            }
        }

        /// <summary>
        /// Walks a copy of the entries, taken now, as key/value pairs.
        /// </summary>
        public ISpcfIterator<SpcfPair<K, V>> Iterator {
            get
            {
                List<SpcfPair<K, V>> pairs = new List<SpcfPair<K, V>>(mMap.Count);
                foreach (KeyValuePair<K, V> entry in mMap)
                {
                    pairs.Add(new SpcfPair<K, V>(entry.Key, entry.Value));
                }
                return new SpcfListIterator<SpcfPair<K, V>>(pairs);
            }
        }
    }
}
