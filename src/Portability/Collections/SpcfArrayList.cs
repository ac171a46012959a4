namespace Intuit.Jalrato.Foundations.Portability.Collections {

    /// <summary>
    /// Growable list (java.util.ArrayList). The static factories are called through any
    /// instantiation, e.g. SpcfArrayList&lt;object&gt;.CreateInstance&lt;string&gt;().
    /// </summary>
    public class SpcfArrayList<T> : SpcfList<T> {

        public SpcfArrayList()
        {
        }

        public SpcfArrayList(int initialCapacity)
            : base(initialCapacity)
        {
        }

        /// <summary>
        /// New empty list.
        /// </summary>
        public static SpcfArrayList<T2> CreateInstance<T2>()
        {
            return new SpcfArrayList<T2>();
        }

        /// <summary>
        /// New empty list with room for initialCapacity items.
        /// </summary>
        public static SpcfArrayList<T2> CreateInstance<T2>(int initialCapacity)
        {
            return new SpcfArrayList<T2>(initialCapacity);
        }
    }
}
