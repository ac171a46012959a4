namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    /// <summary>
    /// Joins two expressions with And or Or.
    /// </summary>
    public class SpcfLogicalExpression : ISpcfExpression {

        private ISpcfExpression mLhs;

        private SpcfExpressionType mExpressionType;

        private ISpcfExpression mRhs;

        /// <summary>
        /// Creates <paramref name="lhs"/> And/Or <paramref name="rhs"/>.
        /// </summary>
        /// <param name="lhs">The left operand.</param>
        /// <param name="expressionType">And or Or.</param>
        /// <param name="rhs">The right operand.</param>
        public SpcfLogicalExpression(ISpcfExpression lhs, SpcfExpressionType expressionType, ISpcfExpression rhs) {
            mLhs = lhs;
            mExpressionType = expressionType;
            mRhs = rhs;
        }

        /// <summary>
        /// Gets the left operand.
        /// </summary>
        public ISpcfExpression Lhs {
            get { return mLhs; }
        }

        /// <summary>
        /// Gets the right operand.
        /// </summary>
        public ISpcfExpression Rhs {
            get { return mRhs; }
        }

        /// <summary>
        /// Gets And or Or.
        /// </summary>
        public SpcfExpressionType ExpressionType {
            get { return mExpressionType; }
        }
    }
}
