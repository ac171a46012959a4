namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    /// <summary>
    /// A node of a criteria expression.
    /// </summary>
    public interface ISpcfExpression {

        /// <summary>
        /// Gets the kind of the expression.
        /// </summary>
        SpcfExpressionType ExpressionType {
            get;
        }
    }
}
