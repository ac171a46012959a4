namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    using Intuit.Jalrato.Foundations.Portability;

    /// <summary>
    /// Tests that a property is one of a list of values (expression type In).
    /// </summary>
    public class SpcfInExpression : SpcfPropertyExpression {

        private object[] mValues;

        /// <summary>
        /// Creates an in-list test.
        /// </summary>
        /// <param name="propertyId">The property tested.</param>
        /// <param name="values">The values; the array must not be null.</param>
        public SpcfInExpression(SpcfBasicPropertyId propertyId, object[] values)
            : base(propertyId, SpcfExpressionType.In) {
            SpcfParamValidator.CheckIsNotNull(values, "values");
            mValues = values;
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        public object[] Values {
            get { return mValues; }
        }
    }
}
