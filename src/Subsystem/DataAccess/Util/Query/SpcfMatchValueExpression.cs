namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Compares a property with a value: Equal, NotEqual, LessThan, LessThanOrEqual,
    /// GreaterThan, GreaterThanOrEqual, Like, or IdEqual (the Entity's ID equals the value).
    /// </summary>
    public class SpcfMatchValueExpression : SpcfPropertyExpression {

        private object mPropertyValue;

        /// <summary>
        /// Creates a comparison of a property with a value.
        /// </summary>
        /// <param name="propertyId">The property compared.</param>
        /// <param name="expressionType">The comparison.</param>
        /// <param name="propertyValue">The value compared with; must not be null.</param>
        public SpcfMatchValueExpression(SpcfBasicPropertyId propertyId, SpcfExpressionType expressionType, object propertyValue)
            : base(propertyId, expressionType) {
            SpcfParamValidator.CheckIsNotNull(propertyValue, "propertyValue");
            mPropertyValue = propertyValue;
        }

        /// <summary>
        /// Gets the value compared with; never null.
        /// </summary>
        public object PropertyValue {
            get { return mPropertyValue; }
        }
    }
}
