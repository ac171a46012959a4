namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    /// <summary>
    /// Compares a property with another property: Equal, NotEqual, LessThan, LessThanOrEqual,
    /// GreaterThan or GreaterThanOrEqual.
    /// </summary>
    public class SpcfMatchPropertyExpression : SpcfPropertyExpression {

        private SpcfBasicPropertyId mOtherPropertyId;

        /// <summary>
        /// Creates a comparison of a property with another property.
        /// </summary>
        /// <param name="propertyId">The property on the left.</param>
        /// <param name="expressionType">The comparison.</param>
        /// <param name="otherPropertyId">The property on the right.</param>
        public SpcfMatchPropertyExpression(SpcfBasicPropertyId propertyId, SpcfExpressionType expressionType, SpcfBasicPropertyId otherPropertyId)
            : base(propertyId, expressionType) {
            mOtherPropertyId = otherPropertyId;
        }

        /// <summary>
        /// Gets the property on the right.
        /// </summary>
        public SpcfBasicPropertyId OtherPropertyId {
            get { return mOtherPropertyId; }
        }
    }
}
