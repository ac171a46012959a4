namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util {

    /// <summary>
    /// Path segment that stands for the dynamic values of an Entity rather than for one of its
    /// properties; criteria skip it when they validate a path.
    /// </summary>
    public sealed class SpcfDynamicValuesPropertyId : SpcfBasicPropertyId {

        /// <summary>
        /// The name of the dynamic values segment.
        /// </summary>
        private const string sName = "DynamicValues";

        /// <summary>
        /// Creates the dynamic values segment, named "DynamicValues".
        /// </summary>
        public SpcfDynamicValuesPropertyId() : base(sName) {
        }

        /// <summary>
        /// Gets the internal name, which is the same as the client-facing name.
        /// </summary>
        public override string InternalName {
            get { return sName; }
        }
    }
}
