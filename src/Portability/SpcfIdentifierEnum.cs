namespace Intuit.Jalrato.Foundations.Portability {

    /// <summary>
    /// Base of the type-safe enumerations whose constants carry a numeric id.
    /// </summary>
    public abstract class SpcfIdentifierEnum {

        private readonly int mId;

        protected SpcfIdentifierEnum(int id)
        {
            mId = id;
        }

        /// <summary>
        /// The constant's numeric id.
        /// </summary>
        public int Id {
            get { return mId; }
        }
    }
}
