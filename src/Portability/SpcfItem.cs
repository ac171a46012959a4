namespace Intuit.Jalrato.Foundations.Portability
{
    /// <summary>
    /// One item of an SpcfItemizableDecimal.
    /// </summary>
    public class SpcfItem
    {
        private readonly SpcfDecimal mAmount;

        /// <summary>
        /// Creates an item with the given amount.
        /// </summary>
        public SpcfItem(SpcfDecimal amount)
        {
            mAmount = amount;
        }

        /// <summary>
        /// The amount of this item.
        /// </summary>
        public SpcfDecimal Amount
        {
            get { return mAmount; }
        }
    }
}
