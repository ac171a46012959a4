namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util {

    /// <summary>
    /// Root of all property IDs. <see cref="PropertyIdName"/> is the client-facing name and
    /// <see cref="InternalName"/> the name the property is looked up by.
    /// </summary>
    public abstract class SpcfBasicPropertyId {

        /// <summary>
        /// Name given to the constructor; null when the parameterless constructor was used.
        /// </summary>
        private string mName;

        /// <summary>
        /// Creates a property ID without a name; the subclass supplies the names itself.
        /// </summary>
        protected SpcfBasicPropertyId() {
        }

        /// <summary>
        /// Creates a property ID with the given client-facing name, kept as given.
        /// </summary>
        /// <param name="name">The client-facing name of the property.</param>
        protected SpcfBasicPropertyId(string name) {
            mName = name;
        }

        /// <summary>
        /// Gets the client-facing name of the property: the name given to the constructor.
        /// </summary>
        public virtual string PropertyIdName {
            get { return mName; }
        }

        /// <summary>
        /// Gets the internal (lookup) name of the property.
        /// </summary>
        public abstract string InternalName {
            get;
        }
    }
}
