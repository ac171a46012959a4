namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    using System;

    #region SpcfCustomFieldId
    /// <summary>
    /// <p>
    /// Type-safe object model-based Id for a Custom Field, useful for optimizing code maintainability
    /// and control.  Custom Fields may be rendered in property value caches implemented as Maps, and this
    /// class provides a type-safe key for those Maps. It also provides access to the required method calls
    /// for CustomField objects.
    /// </p>
    /// <p>
    /// Since a CIObject may have or place a query on a Custom Field name programmatically, this class
    /// also validates the syntax of Custom Field names.
    /// </p> 
    /// <p>Custom Field metadata now comes from two sources:
    /// <ol>
    /// <li>a) from the Custom Field bean, discovered via a CustomFieldCatalog, or</li>
    /// <li>b) from a CaoValidationBean.</li>
    /// </p>
    /// <p>
    /// They serve different purposes, and using exclusive initialization is faster, but takes more memory.
    /// (This class keeps copies of the information).
    /// </p>
    /// @since 2.10</since>
    public sealed class SpcfCustomFieldId : SpcfBasicDynamicPropertyId
    {
        #region variables
        
        #region instance target immutable variables
        /// <summary>
        /// Internal name of the property.
        /// </summary>
        /// <since>2.11</since>
        private String mInternalName;

        #endregion instance target immutable variables

        #endregion variables

        #region methods
        #region miscellaneous instance methods

        /// <summary>
        /// We always want to use some easily readable info in toString().
        /// </summary>
        /// <returns>A human-readable string, e.g., for display in debug output or exception text.</returns>
        /// @see java.lang.Object.toString()
        /// @since 1.1 is as in DBPropertyId 
        public override String ToString()
        {
            // This text is meant for debug output and exception messages, so it shows both the
            // client-facing name and the derived internal name.
            return "Custom Field Property ID: '" + PropertyIdName + "', internal name '" + InternalName + "'";
        }

        #endregion miscellaneous instance methods

        #region initialization


        /// <summary>
        /// Construct a new Custom Field ID.
        /// </summary>
        /// <param name="name">The name of the Custom Field.</param>
        ///
        public SpcfCustomFieldId(String name)
            : base (name) {
                // The base constructor has already checked the name for null and syntax, so the
                // lookup name is built only from a valid name. It is computed once and kept for
                // the life of the object.
                mInternalName = SpcfEntityNamesAndTypes.CreateCustomFieldLookupName(name);
        }
        #endregion initialization

        #endregion methods

        #region properties
        #region instance target immutable properties

        /// <summary>
        /// Gets the internal name of the property ID. Will be not null.
        /// </summary>
        /// <since>2.11</since>
        public override sealed String InternalName
        {
            get
            {
                // This is set only in the constructor, so it stays the same for the life of the
                // object.
                return mInternalName;
            }
        }
        #endregion instance target immutable properties

        #endregion properties
    }
    #endregion // SpcfCustomFieldId
}
