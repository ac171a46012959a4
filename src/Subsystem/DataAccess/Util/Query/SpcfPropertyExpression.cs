namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    /// <summary>
    /// Base of the expressions that test one property.
    /// </summary>
    public abstract class SpcfPropertyExpression : ISpcfExpression {

        private SpcfBasicPropertyId mPropertyId;

        private SpcfExpressionType mExpressionType;

        /// <summary>
        /// Creates an expression of the given kind on the given property.
        /// </summary>
        /// <param name="propertyId">The property tested.</param>
        /// <param name="expressionType">The kind of test.</param>
        protected SpcfPropertyExpression(SpcfBasicPropertyId propertyId, SpcfExpressionType expressionType) {
            mPropertyId = propertyId;
            mExpressionType = expressionType;
        }

        /// <summary>
        /// Gets the property tested.
        /// </summary>
        public SpcfBasicPropertyId PropertyId {
            get { return mPropertyId; }
        }

        /// <summary>
        /// Gets the kind of test.
        /// </summary>
        public SpcfExpressionType ExpressionType {
            get { return mExpressionType; }
        }
    }
}
