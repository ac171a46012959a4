namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    using System;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query;

    #region SpcfBasicDynamicPropertyId
    /// <summary>
    /// This is the base class for CustomFieldId and CIDynamicId. 
    /// </summary>
    /// <since>2.11</since>
    public abstract class SpcfBasicDynamicPropertyId : SpcfBasicPropertyId, ISpcfBasicDynamicPropertyId
    {
        #region variables

        /// <summary>
        /// Name of the property in the DynamicData-like collections
        /// </summary>
        private string mDynamicPropertyIdName;

        /// <summary>
        /// Custom Field Definition
        /// </summary>
        private SpcfDynamicPropertyDefinition mDynamicPropertyDefinition;

        #endregion variables

        #region Factory

        /// <summary>
        /// Is the given property name a valid dynamic Property, based on the dynamic naming conventions?
        /// This method only validates the syntax, it does not tell you whether the type name is registered.
        /// </summary>
        public static Boolean IsValidDynamicPropertyName(String propertyName)
        {
            return SpcfEntityNamesAndTypes.IsValidDynamicPropertyName(propertyName); 
        }
        #endregion Factory


        #region methods
        #region instantiation
        
        /// <summary>
        /// Construct a new Property ID.
        /// </summary>
        /// <param name="name">The name of the Property.</param>
        protected SpcfBasicDynamicPropertyId(String name)
        {
            // A null name is rejected before the syntax check runs, so the pattern check never
            // sees null.
            SpcfParamValidator.CheckIsNotNull(name, "name",SpcfThrownByLocationEnum.CONSTRUCTOR, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            // The check covers syntax only. A name that passes may still have no registered
            // definition.
            if (!IsValidDynamicPropertyName(name))
            {
                throw new SpcfInvalidSyntaxException("name does not match syntax for dynamic Property names: '" + DynamicNamePattern + "'");
            }
            // The name is fixed here and never changes afterwards. The definition is attached
            // later through the internal setter.
            mDynamicPropertyIdName = name;
        }
        #endregion instantiation

        #region Dynamic Property Id Methods
        /// <summary>
        /// Has the Property's metadata already been set?  There are some scenarios where we cannot finish assigning the metadata
        /// immediately, so we need a way to check.
        /// </summary>
        /// <returns></returns>
        internal Boolean IsDynamicPropertyDefinitionSet()
        {
            // The definition can be assigned after construction, so callers use this to find out
            // whether the other members will throw.
            return mDynamicPropertyDefinition != null;
        }
        #endregion Dynamic Property Id Methods

        #region Conversion Helpers

        /// <summary>
        /// Convert an object from an "outside world" type to the type that matches the underlying
        /// value.
        /// </summary>
        /// <param name="valueToConvert">Incoming object, of a type indeterminate to our code</param>
        /// <returns>outbound object of the type we actually need for queries</returns>
        /// <since>2.11</since>
        public Object ConvertComparisonValueToActualPersistedType(Object valueToConvert)
        {
            // A null comparison value passes through unchanged, even when no definition has been
            // set yet.
            if (valueToConvert == null)
                return null;
            // Conversion needs the definition's type, precision and scale, so it fails with a
            // not-initialized error until the definition is assigned.
            if (this.mDynamicPropertyDefinition == null)
                throw new SpcfNotInitializedException("Dynamic Property Definition '" + PropertyIdName + "'", SpcfArchitectureModuleEnum.DataAccess.Id);

            return SpcfDynamicEntityDataConversionUtilities.ConvertComparisonValueToActualPersistedType(mDynamicPropertyDefinition.ActualType, valueToConvert,
                                        mDynamicPropertyDefinition.Precision, mDynamicPropertyDefinition.Scale);
        }
        #endregion Conversion Helpers
            
        #endregion methods

        #region properties
        #region static final properties
        /// <summary>
        /// Pattern in Java <i>regular expression</i> syntax for naming Custom Fields.
        /// </summary>
        /// @since 2.10
        public static String DynamicNamePattern
        {
            // This returns the same pattern string the name check uses, so the text in the syntax
            // error matches the rule that was applied.
            get { return SpcfEntityNamesAndTypes.DynamicPropertyNamePatternString; }
        }

        #endregion static final properties

        #region instance target immutable properties

        /// <summary>
        /// Gets the internal name of the property ID.
        /// </summary>
        public abstract override String InternalName
        {
            // Each subclass decides how its internal name is derived from the client-facing name.
            get;
        }

        /// <summary>
        /// Gets the client-facing name of the property ID.
        /// </summary>
        public override String PropertyIdName
        {
            get { return mDynamicPropertyIdName; }
        }


        /// <summary>
        /// Dynamic Property Metadata
        /// </summary>
        public SpcfDynamicPropertyDefinition DynamicPropertyDefinition
        {
            get
            {
                // Reading the definition before it is assigned throws rather than returning null.
                if (mDynamicPropertyDefinition == null)
                    throw new SpcfNotInitializedException("Dynamic Property Definition '" + PropertyIdName + "'", SpcfArchitectureModuleEnum.DataAccess.Id);
                return mDynamicPropertyDefinition;
            }

            internal set
            {
                // Null is always rejected, so assigning never clears the definition and it cannot
                // return to the unset state.
                SpcfParamValidator.CheckIsNotNull(value, "dynamicPropertyDefinition", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
                // The definition can be set once. Setting an equal value again is allowed and has
                // no visible effect, but a different value throws.
                if (mDynamicPropertyDefinition == null || mDynamicPropertyDefinition.Equals(value))
                {
                    mDynamicPropertyDefinition = value;
                }
                else
                {
                    throw new SpcfPropertyAlreadySetException("Dynamic Property Definition", mDynamicPropertyDefinition, value);
                }
            }
        }
        
        /// <summary>
        /// Reads the name that should be used for target Property phrases 
        /// in conjunction with the 'wantskeys' property id. For CustomField-Ids, this will be the internal 
        /// name of the Custom Field. For Marketing Numerics, this will be the "colN" name of the column. For other IDs,
        /// it will be null.
        /// </summary>
        /// <throws>SpcfBusinessRuleException Reasons: NOT_INITIALIZED</throws>
        public String PropertyNameForQuery
        {
            get
            {
                // The query name comes from the definition's type, position and precision, so it
                // cannot be produced before the definition is set.
                if (mDynamicPropertyDefinition == null)
                    throw new SpcfNotInitializedException("Dynamic Property Definition '" + PropertyIdName + "'", SpcfArchitectureModuleEnum.DataAccess.Id);

                // add 'true' at the end to generate name starting with 'P.' so JALRATO will use its native call to BasicFilterTarget
                return SpcfDynamicEntityDataConversionUtilities.GetPropertyNameForQuery(mDynamicPropertyDefinition.ActualType,
                    mDynamicPropertyDefinition.DynamicPosition, mDynamicPropertyDefinition.Precision, true);
            }
        }

        #endregion instance target immutable properties

        #endregion properties
    }
    #endregion
}
