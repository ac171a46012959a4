namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    /// <summary>
    /// Kind of a criteria expression.
    /// </summary>
    public enum SpcfExpressionType {
        /// <summary>Property equals a value or another property.</summary>
        Equal,
        /// <summary>Property does not equal a value or another property.</summary>
        NotEqual,
        /// <summary>Property is less than a value or another property.</summary>
        LessThan,
        /// <summary>Property is less than or equal to a value or another property.</summary>
        LessThanOrEqual,
        /// <summary>Property is greater than a value or another property.</summary>
        GreaterThan,
        /// <summary>Property is greater than or equal to a value or another property.</summary>
        GreaterThanOrEqual,
        /// <summary>String property matches a pattern.</summary>
        Like,
        /// <summary>Property lies between a low and a high value.</summary>
        Between,
        /// <summary>Property is one of a list of values.</summary>
        In,
        /// <summary>The Entity's ID equals a value.</summary>
        IdEqual,
        /// <summary>Both operands hold.</summary>
        And,
        /// <summary>Either operand holds.</summary>
        Or,
        /// <summary>The operand does not hold.</summary>
        Not
    }
}
