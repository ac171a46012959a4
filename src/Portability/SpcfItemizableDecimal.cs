using Intuit.Jalrato.Foundations.Portability.Collections;

namespace Intuit.Jalrato.Foundations.Portability
{
    /// <summary>
    /// A decimal value optionally broken down into items.
    /// </summary>
    public class SpcfItemizableDecimal
    {
        private readonly SpcfDecimal mOriginalValue;

        private readonly SpcfArrayList<SpcfItem> mItems = new SpcfArrayList<SpcfItem>();

        /// <summary>
        /// Creates the value with its items; with no items it is not itemized.
        /// </summary>
        public SpcfItemizableDecimal(SpcfDecimal originalValue, params SpcfItem[] items)
        {
            mOriginalValue = originalValue;
            foreach (SpcfItem item in items)
            {
                mItems.Add(item);
            }
        }

        /// <summary>
        /// The whole value.
        /// </summary>
        public SpcfDecimal OriginalValue
        {
            get { return mOriginalValue; }
        }

        /// <summary>
        /// True if the value has at least one item.
        /// </summary>
        public bool IsItemized()
        {
            return mItems.Size > 0;
        }

        /// <summary>
        /// Iterates over the items in the order given.
        /// </summary>
        public ISpcfIterator<SpcfItem> Iterator
        {
            get { return mItems.Iterator; }
        }
    }
}
