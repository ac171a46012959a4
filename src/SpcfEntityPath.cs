/*
 * Adds one boolean setting, EagerLoadDynamicValues, to SpcfPath; the sealed class holds it in a
 * private field that starts false.
 */
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
    #region using statements

    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query;

    #endregion


    public sealed class SpcfEntityPath : SpcfPath {

        #region Constructors

        public SpcfEntityPath()
        {
        }

        #endregion

        private bool mEagerLoadDynamicValues;
        /// <summary>
        /// Reads and writes the field directly, with no checks or side effects.
        /// </summary>
        public bool EagerLoadDynamicValues {
            get { return mEagerLoadDynamicValues; }
            set { mEagerLoadDynamicValues = value; }
        }
    }
}
