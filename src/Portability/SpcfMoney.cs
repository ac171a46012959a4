namespace Intuit.Jalrato.Foundations.Portability
{
    /// <summary>
    /// A money amount; a decimal with its own type for Money properties.
    /// </summary>
    public class SpcfMoney : SpcfDecimal
    {
        /// <summary>
        /// Creates a money amount with the given value.
        /// </summary>
        public SpcfMoney(decimal value) : base(value)
        {
        }
    }
}
