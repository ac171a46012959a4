namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query {

    using Intuit.Jalrato.Foundations.Portability.Collections;

    /// <summary>
    /// Navigation path from the queried Entity through its properties, e.g. for fetching
    /// related Entities with the query.
    /// </summary>
    public class SpcfPath {

        private SpcfList<SpcfBasicPropertyId> mSegments = new SpcfArrayList<SpcfBasicPropertyId>();

        /// <summary>
        /// Creates an empty path; add its segments to <see cref="Segments"/>.
        /// </summary>
        public SpcfPath() {
        }

        /// <summary>
        /// Gets the segments of the path, in order from the queried Entity. The list is the
        /// path's own, so segments are added to it directly.
        /// </summary>
        public SpcfList<SpcfBasicPropertyId> Segments {
            get { return mSegments; }
        }
    }
}
