namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    /// <summary>
    /// Sort order of query results on one property.
    /// </summary>
    public class SpcfCriteriaOrder {

        private SpcfBasicPropertyId mPropertyId;

        private bool mAscending;

        /// <summary>
        /// Creates a sort order on a property.
        /// </summary>
        /// <param name="propertyId">The property sorted on.</param>
        /// <param name="ascending">True for ascending, false for descending.</param>
        public SpcfCriteriaOrder(SpcfBasicPropertyId propertyId, bool ascending) {
            mPropertyId = propertyId;
            mAscending = ascending;
        }

        /// <summary>
        /// Gets the property sorted on.
        /// </summary>
        public SpcfBasicPropertyId PropertyId {
            get { return mPropertyId; }
        }

        /// <summary>
        /// Gets whether the order is ascending (true) or descending (false).
        /// </summary>
        public bool Ascending {
            get { return mAscending; }
        }
    }
}
