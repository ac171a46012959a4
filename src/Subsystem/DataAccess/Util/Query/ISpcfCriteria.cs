namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    using System;
    using Intuit.Jalrato.Foundations.Portability.Collections;

    /// <summary>
    /// Criteria of a query: the class queried and the orders, paths and expressions added,
    /// as read by whatever runs the query.
    /// </summary>
    public interface ISpcfCriteria {

        /// <summary>
        /// Gets the class queried.
        /// </summary>
        Type EntityClass {
            get;
        }

        /// <summary>
        /// Gets the sort orders, in the order added.
        /// </summary>
        SpcfList<SpcfCriteriaOrder> Orders {
            get;
        }

        /// <summary>
        /// Gets the paths, in the order added.
        /// </summary>
        SpcfList<SpcfPath> Paths {
            get;
        }

        /// <summary>
        /// Gets the expressions, in the order added; all of them must hold.
        /// </summary>
        SpcfList<ISpcfExpression> Expressions {
            get;
        }
    }
}
