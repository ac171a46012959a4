namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    /// <summary>
    /// Negates an expression (expression type Not).
    /// </summary>
    public class SpcfNotExpression : ISpcfExpression {

        private ISpcfExpression mRhs;

        /// <summary>
        /// Creates the negation of <paramref name="rhs"/>.
        /// </summary>
        /// <param name="rhs">The expression negated.</param>
        public SpcfNotExpression(ISpcfExpression rhs) {
            mRhs = rhs;
        }

        /// <summary>
        /// Gets the expression negated.
        /// </summary>
        public ISpcfExpression Rhs {
            get { return mRhs; }
        }

        /// <summary>
        /// Gets Not.
        /// </summary>
        public SpcfExpressionType ExpressionType {
            get { return SpcfExpressionType.Not; }
        }
    }
}
