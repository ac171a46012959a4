namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    using System;
    using System.Collections.Generic;
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Portability.Collections;

    /// <summary>
    /// Criteria of a query on a class: keeps the orders, paths and expressions added to it.
    /// </summary>
    public class SpcfCriteria : ISpcfCriteria {

        private Type mEntityClass;

        private List<SpcfCriteriaOrder> mOrders = new List<SpcfCriteriaOrder>();

        private List<SpcfPath> mPaths = new List<SpcfPath>();

        private List<ISpcfExpression> mExpressions = new List<ISpcfExpression>();

        /// <summary>
        /// Creates empty criteria for a query on the given class.
        /// </summary>
        /// <param name="entityClass">The class queried.</param>
        public SpcfCriteria(Type entityClass) {
            SpcfParamValidator.CheckIsNotNull(entityClass, "entityClass");
            mEntityClass = entityClass;
        }

        /// <summary>
        /// Adds a sort order after those already added.
        /// </summary>
        public virtual void AddOrder(SpcfCriteriaOrder order) {
            SpcfParamValidator.CheckIsNotNull(order, "order");
            mOrders.Add(order);
        }

        /// <summary>
        /// Adds each of the sort orders in turn, through <see cref="AddOrder"/>.
        /// </summary>
        public virtual void AddOrders(SpcfList<SpcfCriteriaOrder> orders) {
            SpcfParamValidator.CheckIsNotNull(orders, "orders");
            foreach (SpcfCriteriaOrder order in orders) {
                AddOrder(order);
            }
        }

        /// <summary>
        /// Adds a path.
        /// </summary>
        public virtual void AddPath(SpcfPath path) {
            SpcfParamValidator.CheckIsNotNull(path, "path");
            mPaths.Add(path);
        }

        /// <summary>
        /// Adds each of the paths in turn, through <see cref="AddPath"/>.
        /// </summary>
        public virtual void AddPaths(SpcfList<SpcfPath> paths) {
            SpcfParamValidator.CheckIsNotNull(paths, "paths");
            foreach (SpcfPath path in paths) {
                AddPath(path);
            }
        }

        /// <summary>
        /// Adds an expression; all expressions added must hold.
        /// </summary>
        public virtual void AddExpression(ISpcfExpression expression) {
            SpcfParamValidator.CheckIsNotNull(expression, "expression");
            mExpressions.Add(expression);
        }

        /// <summary>
        /// Adds each of the expressions in turn, through <see cref="AddExpression"/>.
        /// </summary>
        public virtual void AddExpressions(SpcfList<ISpcfExpression> expressions) {
            SpcfParamValidator.CheckIsNotNull(expressions, "expressions");
            foreach (ISpcfExpression expression in expressions) {
                AddExpression(expression);
            }
        }

        /// <summary>
        /// Removes the first occurrence of the expression (the same instance); does nothing if
        /// it was not added.
        /// </summary>
        public virtual void RemoveExpression(ISpcfExpression expression) {
            mExpressions.Remove(expression);
        }

        /// <summary>
        /// Gets the class queried.
        /// </summary>
        public Type EntityClass {
            get { return mEntityClass; }
        }

        /// <summary>
        /// Gets a copy of the sort orders, in the order added.
        /// </summary>
        public SpcfList<SpcfCriteriaOrder> Orders {
            get { return Copy(mOrders); }
        }

        /// <summary>
        /// Gets a copy of the paths, in the order added.
        /// </summary>
        public SpcfList<SpcfPath> Paths {
            get { return Copy(mPaths); }
        }

        /// <summary>
        /// Gets a copy of the expressions, in the order added.
        /// </summary>
        public SpcfList<ISpcfExpression> Expressions {
            get { return Copy(mExpressions); }
        }

        /// <summary>
        /// Copies items into a new list, so changing it does not change these criteria.
        /// </summary>
        private static SpcfList<T> Copy<T>(List<T> items) {
            SpcfList<T> copy = new SpcfArrayList<T>();
            foreach (T item in items) {
                copy.Add(item);
            }
            return copy;
        }
    }
}
