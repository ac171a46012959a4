namespace Intuit.Jalrato.Foundations.Portability.Collections {

    /// <summary>
    /// Orders two items: negative if o1 comes first, zero if equal, positive if o2 comes first.
    /// </summary>
    public interface ISpcfComparator<T> {

        /// <summary>
        /// Compares two items for ordering.
        /// </summary>
        int Compare(T o1, T o2);
    }
}
