namespace Intuit.Jalrato.Foundations.Portability.Collections {
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Helpers over lists (java.util.Collections).
    /// </summary>
    public static class SpcfCollectionsUtil {

        /// <summary>
        /// Sorts the list in place by the items' natural order. The sort is stable: equal items keep their order.
        /// </summary>
        public static void Sort<T>(SpcfList<T> list)
        {
            SortStable(list, Comparer<T>.Default);
        }

        /// <summary>
        /// Sorts the list in place by the comparator. The sort is stable: equal items keep their order.
        /// </summary>
        public static void Sort<T>(SpcfList<T> list, ISpcfComparator<T> comparator)
        {
            SortStable(list, Comparer<T>.Create(comparator.Compare));
        }

        private static void SortStable<T>(SpcfList<T> list, IComparer<T> comparer)
        {
            // List<T>.Sort is not stable, so the order comes from OrderBy, which is.
            List<T> sorted = list.mItems.OrderBy(item => item, comparer).ToList();
            list.mItems.Clear();
            list.mItems.AddRange(sorted);
        }
    }
}
