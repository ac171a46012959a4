namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Tests that a property lies between a low and a high value (expression type Between).
    /// </summary>
    public class SpcfBetweenExpression : SpcfPropertyExpression {

        private object mLowValue;

        private object mHighValue;

        /// <summary>
        /// Creates a between test.
        /// </summary>
        /// <param name="propertyId">The property tested.</param>
        /// <param name="lowValue">The low end of the range; must not be null.</param>
        /// <param name="highValue">The high end of the range; must not be null.</param>
        public SpcfBetweenExpression(SpcfBasicPropertyId propertyId, object lowValue, object highValue)
            : base(propertyId, SpcfExpressionType.Between) {
            SpcfParamValidator.CheckIsNotNull(lowValue, "lowValue");
            SpcfParamValidator.CheckIsNotNull(highValue, "highValue");
            mLowValue = lowValue;
            mHighValue = highValue;
        }

        /// <summary>
        /// Gets the low end of the range.
        /// </summary>
        public object LowValue {
            get { return mLowValue; }
        }

        /// <summary>
        /// Gets the high end of the range.
        /// </summary>
        public object HighValue {
            get { return mHighValue; }
        }
    }
}
