namespace Intuit.Jalrato.Foundations.Portability {

    /// <summary>
    /// The architecture modules that raise errors; this library is the data access module.
    /// </summary>
    public sealed class SpcfArchitectureModuleEnum : SpcfIdentifierEnum {

        /// <summary>
        /// The data access module.
        /// </summary>
        public static readonly SpcfArchitectureModuleEnum DataAccess = new SpcfArchitectureModuleEnum(1);

        private SpcfArchitectureModuleEnum(int id)
            : base(id)
        {
        }
    }
}
