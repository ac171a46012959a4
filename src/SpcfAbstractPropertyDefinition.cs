/*
 * Holds the metadata of one property of an entity type and checks it, for both static and dynamic
 * definitions. Each raw attribute arrives once through an internal setter, which records its ID
 * with EntityCommon, remapped to the dynamic ID set when IsDynamic() is true. A chain of Validate
 * and Resolve steps then turns the raw strings into flags, parsed bounds, a compiled pattern, an
 * actual type and a relation partner, each step guarded by its own done flag. Validate runs those
 * steps in a fixed order, because the later checks read flags that the earlier ones set. Once all
 * that is done, AssertValidValue checks runtime values against the stored constraints and
 * SetPropertyIndex assigns the storage indexes. SetUnmodifiable then freezes every setter and
 * every step that calls AssertModifiable.
 */
using System;

using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Util;
using Intuit.Jalrato.Foundations.Portability.Text;
using Intuit.Jalrato.Foundations.Portability.Text.RegularExpressions;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability.Reflect;

using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;

#pragma warning disable 1591

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    /// <summary>
    /// Abstract base for static and dynamic property definitions. Subclasses say whether they are
    /// dynamic, whether they are a queryable metamodel property or an extends property, and which
    /// entity type defines them. All the parsing and checking below branches on IsDynamic() and
    /// otherwise shares one code path.
    /// </summary>
    public abstract class SpcfAbstractPropertyDefinition : SpcfEntity
    {
        #region Constants

        /// <summary>
        /// Accepted values of ModelElementType, compared ordinally (case-sensitive) in
        /// ValidateModelElementType. A null model-element type is not an error: it marks the
        /// property as primitive.
        /// </summary>
        public const string DataEntityModelElement = "DataEntity";
        public const string DataObjectModelElement = "DataObject";
        public const string DataTypeModelElement = "DataType";
        public const string EnumTypeModelElement = "EnumType";

        /// <summary>
        /// Accepted values of RelationType. Association sets only the association flag. Each
        /// composition value sets the composition flag plus one side flag, parent or child. A null
        /// relation type means the property is not a relation.
        /// </summary>
        public const string AssociationRelation = "Association";
        public const string CompositionParentRelation = "CompositionParent";
        public const string CompositionChildRelation = "CompositionChild";

        /// <summary>
        /// Accepted values of RelationDirection. These are ordinal string matches, so any other
        /// spelling or casing fails ValidateRelationDirection with a syntax exception.
        /// </summary>
        public const string UnidirectionalRelation = "SourceToTarget";
        public const string BidirectionalRelation = "Bidirectional";

        /// <summary>
        /// Marks an unbounded multiplicity upper bound. ValidateMultiplicityBounds accepts it where
        /// it would reject other negative values, RequiresCollectionType treats it as needing a
        /// collection, and HasMultiplicityUpperBound reports false for it.
        /// </summary>
        public const long NoMultiplicityUpperBound = -1L;

        /// <summary>
        /// Length value that means no limit. It is accepted only for properties whose raw type
        /// string is "String"; every other negative length is rejected there.
        /// </summary>
        public const int NoMaximumLength = -1;

        /// <summary>
        /// Cut-off for echoing string values in error messages. A value of 30 or more characters is
        /// shown as its first 29 characters only, so a 40-character value appears as 29 characters.
        /// </summary>
        private const int MaximumStringValueDisplayLength = 30;

        /// <summary>
        /// Gap between the index ranges of the property kinds. SetPropertyIndex adds it to
        /// Extension properties, so an extension at position 12 gets PropertyIndex 10000012. Custom
        /// fields and dynamic specializations get two and three times this gap, written as literals
        /// there.
        /// </summary>
        public const int PropertiesIndexOffsetStepSize = 10000000;

        #endregion Constants

        #region Fields and Enums

        /// <summary>
        /// One-way freeze flag. SetUnmodifiable sets it and nothing here clears it. Afterwards
        /// every setter and every Validate or Resolve step that calls AssertModifiable throws.
        /// </summary>
        private bool mIsUnmodifiable = false;

        /// <summary>
        /// Raw name. It stays null until the Name setter runs, and ValidateName and SetLookupName
        /// both refuse to proceed while it is null.
        /// </summary>
        private string mName = null;
        private bool mIsNameValidated = false;

        /// <summary>
        /// Null until SetLookupName succeeds. It doubles as the "kind is known" test: the Kind
        /// getter and SetPropertyIndex throw while it is null, even though mKind may already hold a
        /// value.
        /// </summary>
        private string mLookupName = null;
        private SpcfEntityEnumerations.SpcfPropertyKind mKind = 0; // Set correctly when mLookupName is set below, and used correctly an asserted in Kind accessor.

        /// <summary>
        /// mIsAdminProperty is meaningful only once mIsAdminPropertySet is true. IsAdminProperty
        /// throws before that instead of returning the default false.
        /// </summary>
        private bool mIsAdminProperty = false;
        private bool mIsAdminPropertySet = false;

        /// <summary>
        /// Boolean attributes cannot use null to mean "unset". Their setters ask the EntityCommon
        /// tracking instead, so writing the same value twice passes but a different second value
        /// throws.
        /// </summary>
        private bool mIsRequired = false;

        private bool mIsCalculated = false;

        private bool mIsPersistent = false;

        /// <summary>
        /// Raw type string as loaded. ValidateTypeString checks its syntax and fills in the three
        /// model and assembly names below from it.
        /// </summary>
        private string mTypeString = null;
        private bool mIsTypeStringValidated = false;

        /// <summary>
        /// Derived by ValidateTypeString. Their getters throw until the type string has been
        /// validated, even when the values happen to be null.
        /// </summary>
        private string mSimpleModelName = null;
        private string mFullModelName = null;
        private string mAssemblyName = null;

        /// <summary>
        /// The resolved runtime type and its portable wrapper. A null mActualType is the "not
        /// resolved" test used by IsNullable, TypeName, SimpleTypeName, ActualType and
        /// DefaultValue.
        /// </summary>
        private System.Type mActualType = null;
        private SpcfClass mPortableActualType = null;

        private bool mIsNullable = true; // Later set to false by ResolveActualType() if actual type is a primitive. Should be true here.

        /// <summary>
        /// Stays null unless ResolveActualType finds a primitive actual type on a dynamic
        /// definition. Non-dynamic and non-primitive properties keep null here.
        /// </summary>
        private object mDefaultValue = null; // Will be set to a default value in ResolveActualType().

        /// <summary>
        /// Full and simple names of the actual type. They are copied from the portable wrapper at
        /// the moment the type resolves.
        /// </summary>
        private string mTypeName = null;
        private string mSimpleTypeName = null;

        /// <summary>
        /// A null collection type is a valid outcome, meaning "not a collection". That is why
        /// resolution is tracked by the separate mIsCollectionTypeResolved flag rather than by
        /// null.
        /// </summary>
        private System.Type mCollectionType = null;
        private bool mIsCollectionTypeResolved = false;
        private bool mIsCollectionType = false;

        /// <summary>
        /// Names of the collection type. They stay null when the type string carries no collection.
        /// </summary>
        private string mCollectionTypeName = null;
        private string mCollectionSimpleTypeName = null;

        private bool mIsCollectionOrdered = false;

        /// <summary>
        /// After ValidateModelElementType exactly one of DataEntity, DataObject, DataType, EnumType
        /// or Primitive is true. mIsRelationElementType is also true for DataEntity and DataObject,
        /// the only element types an association may target.
        /// </summary>
        private string mModelElementType = null;
        private bool mIsModelElementTypeValidated = false;

        private bool mIsDataEntity = false;
        private bool mIsDataObject = false;
        private bool mIsRelationElementType = false;
        private bool mIsDataType = false;
        private bool mIsEnumType = false;
        private bool mIsPrimitiveType = false;

        /// <summary>
        /// Relation flags set by ValidateRelationType. mIsRelation is true for all three accepted
        /// values. mIsComposition is true for both composition sides, and exactly one side flag
        /// goes with it.
        /// </summary>
        private string mRelationType = null;
        private bool mIsRelationTypeValidated = false;

        private bool mIsRelation = false;
        private bool mIsAssociation = false;
        private bool mIsComposition = false;
        private bool mIsCompositionParent = false;
        private bool mIsCompositionChild = false;

        /// <summary>
        /// Direction flags. Both stay false when the direction is null, and
        /// ValidateRelationCharacteristics then requires the property not to be a relation.
        /// </summary>
        private string mRelationDirection = null;
        private bool mIsRelationDirectionValidated = false;

        private bool mIsUnidirectional = false;
        private bool mIsBidirectional = false;

        /// <summary>
        /// Role name. For a bidirectional relation it is the name of the matching property on the
        /// target entity type, which ResolveRelationPartner searches for.
        /// </summary>
        private string mRoleName = null;
        private bool mIsRoleNameValidated = false;

        /// <summary>
        /// Set only after every cross-check in ValidateRelationCharacteristics passes.
        /// ResolveRelationPartner refuses to run until then.
        /// </summary>
        private bool mAreRelationCharacteristicsValidated = false;

        /// <summary>
        /// The Entity Type this property points to. It may legitimately be null for non-Data-Entity
        /// properties, so whether it has been set is tracked separately.
        /// </summary>
        private SpcfAbstractEntityType mEntityType = null;
        private bool mIsEntityTypeSet = false;

        /// <summary>
        /// Stays null for non-bidirectional properties even after mIsRelationPartnerSet becomes
        /// true. Callers must check for null rather than rely on the flag.
        /// </summary>
        private SpcfAbstractPropertyDefinition mRelationPartner = null;
        private bool mIsRelationPartnerSet = false;

        /// <summary>
        /// Raw bounds as loaded. Whether they were loaded at all is tracked through EntityCommon,
        /// because zero is both the default and a meaningful value.
        /// </summary>
        private long mMultiplicityLowerBound = 0;
        private long mMultiplicityUpperBound = 0;
        private bool mAreMultiplicityBoundsValidated = false;

        /// <summary>
        /// Both stay false for non-relations. For relations the lower flag becomes true, and the
        /// upper flag becomes true only when the bound is not NoMultiplicityUpperBound.
        /// </summary>
        private bool mHasMultiplicityLowerBound = false;
        private bool mHasMultiplicityUpperBound = false;

        /// <summary>
        /// Raw length plus its validation result. mHasLengthConstraint is true only for String
        /// properties whose length is not NoMaximumLength.
        /// </summary>
        private int mLength = 0;
        private bool mIsLengthValidated = false;
        private bool mHasLengthConstraint = false;

        /// <summary>
        /// Raw pattern text and its compiled form. The compiled form is built only for String
        /// properties that have a non-null pattern.
        /// </summary>
        private string mRegularExpression = null;
        private SpcfPattern mCompiledRegularExpression = null;
        private bool mIsRegularExpressionValidated = false;

        /// <summary>
        /// Raw bound strings and scale/precision as loaded. ValidateNumericConstraints parses the
        /// strings into mMinimumNumericValue and mMaximumNumericValue and checks scale and
        /// precision.
        /// </summary>
        private string mMinimumValue = null;
        private string mMaximumValue = null;
        private int mScale = 0;
        private bool mHasScaleConstraint = false;
        private int mPrecision = 0;
        private bool mHasPrecisionConstraint = false;
        private bool mAreNumericConstraintsValidated = false;

        /// <summary>
        /// True when either a minimum or a maximum string was present. AssertValidValue uses it to
        /// skip range checks entirely when neither bound exists.
        /// </summary>
        private bool mHasMinimumOrMaximumConstraint = false;
        private SpcfDecimal mMinimumNumericValue = null;
        private SpcfDecimal mMaximumNumericValue = null;

        private string mCalculation = null;

        /// <summary>
        /// The three storage indexes start at -1. Only SetPropertyIndex assigns them, and their
        /// getters throw until mIsPropertyIndexSet is true.
        /// </summary>
        private int mPropertyIndex = -1;
        private int mBitsIndex = -1;
        private int mObjectsArrayIndex = -1;
        private bool mIsPropertyIndexSet = false;

        /// <summary>
        /// Whether this definition belongs to a dynamic entity type. Name syntax, lookup-name
        /// kinds, property-ID remapping and default values all branch on it.
        /// </summary>
        public abstract bool IsDynamic();
        public abstract bool IsQueryableMetamodelProperty();
        public abstract bool IsExtendsPropertyDefinition();
        /// <summary>
        /// The entity type that owns this property. It is distinct from EntityType, which is the
        /// type the property's value refers to.
        /// </summary>
        public abstract SpcfAbstractEntityType DefiningEntityType
        {
            get;
            internal set;
        }
        #endregion Fields and Enums

        #region Constructors

        /// <summary>
        /// Leaves every field at its default. Callers populate the raw attributes through the
        /// internal setters before running any validation step.
        /// </summary>
        protected SpcfAbstractPropertyDefinition()
        {
        }

        #endregion Constructors

        #region Internal Methods

        /// <summary>
        /// Marks property definitions as metamodel entities for the shared entity code.
        /// </summary>
        internal override bool IsMetamodel()
        {
            return true;
        }

        /// <summary>
        /// Builds a diagnostic description that must not itself throw. It therefore reads mName and
        /// mEntityType directly and uses the unchecked ID, realm and version accessors instead of
        /// the guarded getters. A definition with nothing set yields text like "Property
        /// Definition, &lt;no displayable name available&gt;, &lt;unique ID unavailable&gt;, &lt;no
        /// realm ID&gt;, ...".
        /// </summary>
        internal virtual string GetSafeDisplayName(bool forceDebugId)
        {
            string safeDisplayName = null;

            if (IsDynamic())
            {
                safeDisplayName = "Dynamic Property Definition";
            }
            else
            {
                safeDisplayName = "Property Definition";
            }

            // Reads the field rather than the Name getter, so it skips the load-skip assertion the
            // getter performs.
            if (mName == null)
            {
                safeDisplayName += ", <no displayable name available>";
            }
            else
            {
                safeDisplayName += ", name '" + mName + "'";
            }

            SpcfEntityCommon entityCommon = this.EntityCommon;
            // ToString forces the debug ID into the text, while SafeDisplayName shows it only when
            // one has been set.
            if (forceDebugId || entityCommon.IsDebugIdSet())
            {
                safeDisplayName += ", debug ID '" + entityCommon.DebugId + "'";
            }

            if (entityCommon.IdUnchecked != null)
            {
                safeDisplayName += ", unique ID '" + entityCommon.IdUnchecked.StandardFormatString + "'";
            }
            else
            {
                safeDisplayName += ", <unique ID unavailable>";
            }
            if (entityCommon.IsRealmIdSet())
            {
                safeDisplayName += ", realm ID " + entityCommon.RealmIdUnchecked;
            }
            else
            {
                safeDisplayName += ", <no realm ID>";
            }
            if (entityCommon.IsVersionSet())
            {
                safeDisplayName += ", version " + entityCommon.VersionUnchecked;
            }
            else
            {
                safeDisplayName += ", <no version>";
            }

            SpcfAbstractEntityType definingEntityType = this.DefiningEntityType;

            if (definingEntityType != null)
            {
                safeDisplayName += ", owned by defining " + definingEntityType.SafeDisplayName;
            }
            else
            {
                safeDisplayName += ", <defining Entity Type not available>";
            }

            // TypeName() throws until ResolveActualType has run, so the resolution state is tested
            // first.
            if (IsActualTypeSet())
            {
                safeDisplayName += ", actual type '" + TypeName() + "'";
            }
            else
            {
                safeDisplayName += ", <actual type not available>";
            }

            // Uses the field because the EntityType getter throws until the entity type has been
            // set.
            if (this.mEntityType != null)
            {
                safeDisplayName += ", corresponding to " + mEntityType.SafeDisplayName;
            }

            return safeDisplayName;
        }

        /// <summary>
        /// Appends the entity's property dump to the forced-debug-ID description.
        /// </summary>
        public override string ToString()
        {
            return (GetSafeDisplayName(true) + ": " + this.EntityCommon.ToStringProperties());
        }

        /// <summary>
        /// Short form without the forced debug ID. It is used in most exception messages in this
        /// class.
        /// </summary>
        internal override string SafeDisplayName
        {
            get
            {
                return (GetSafeDisplayName(false));
            }
        }

        #region Methods - Unmodifiability

        /// <summary>
        /// One-way switch with no reverse operation here. Call it only once all Set, Validate and
        /// Resolve steps are complete.
        /// </summary>
        internal virtual void SetUnmodifiable()
        {
            mIsUnmodifiable = true;
            return;
        }

        public virtual bool IsUnmodifiable()
        {
            return mIsUnmodifiable;
        }

        /// <summary>
        /// Guard called first by setters and validation steps. The property name passed in appears
        /// only in the exception text.
        /// </summary>
        protected virtual void AssertModifiable(string propertyName)
        {
            if (IsUnmodifiable())
            {
                throw new SpcfModelConstraintException
                    ("Cannot set Property '" + propertyName + "' in unmodifiable " + SafeDisplayNameSuffixed);
            }
            return;
        }

        #endregion Methods - Unmodifiability

        #region Methods - Queryable Metamodel Property Sharing

        /// <summary>
        /// Translates a static property-definition ID into the equivalent dynamic-definition ID
        /// when this definition is dynamic, so tracking and load checks land on the ID set the
        /// dynamic entity actually uses. Static definitions get their ID back unchanged. A dynamic
        /// definition asked for an ID outside the mapped list throws instead of tracking the wrong
        /// ID.
        /// </summary>
        private SpcfPropertyId AdjustSharedPropertyId
            (SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId propertyId)
        {
            SpcfPropertyId adjustedPropertyId = propertyId;

            if (this.IsDynamic())
            {
                if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.DefiningEntityType)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.DefiningEntityType;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Name)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Name;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.TypeString)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.TypeString;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Required)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Required;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculated)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Calculated;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Persistent)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Persistent;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Length)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Length;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RegularExpression)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.RegularExpression;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MinimumValue)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.MinimumValue;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MaximumValue)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.MaximumValue;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Scale)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Scale;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Precision)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Precision;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculation)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Calculation;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.ModelElementType)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.ModelElementType;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationType)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.RelationType;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationDirection)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.RelationDirection;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RoleName)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.RoleName;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityLowerBound)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.MultiplicityLowerBound;
                }
                else if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityUpperBound)
                {
                    adjustedPropertyId = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.MultiplicityUpperBound;
                }
                else
                {
                    // Reached only on a dynamic definition, for an ID that has no dynamic
                    // counterpart in the chain above.
                    throw new SpcfIllegalArgumentException(this.SafeDisplayName + " Property ID '" + propertyId.PropertyIdName + "' is not shared with Dynamic Property Definition");
                }
            }

            return (adjustedPropertyId);
        }

        /// <summary>
        /// Records that the attribute was explicitly set. IsSharedQueryableMetamodelPropertySet
        /// later reads this back, so the boolean and numeric setters and the validators can tell an
        /// explicit value from a default.
        /// </summary>
        private void TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId propertyId)
        {
            this.EntityCommon.TrackQueryableMetamodelPropertySet(AdjustSharedPropertyId(propertyId));
            return;
        }

        private bool IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId propertyId)
        {
            return (this.EntityCommon.IsQueryableMetamodelPropertySet(AdjustSharedPropertyId(propertyId)));
        }

        /// <summary>
        /// Called at the start of getters and validators. It lets EntityCommon throw when the
        /// attribute was skipped while the entity was loaded, instead of silently returning a
        /// default value.
        /// </summary>
        private void AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId propertyId)
        {
            this.EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(AdjustSharedPropertyId(propertyId));
            return;
        }

        #endregion Methods - Queryable Metamodel Property Sharing

        #region Methods - Internal (Non-public) Validation

        /// <summary>
        /// Checks, in order: still modifiable, not skipped during load, not already validated,
        /// non-null, and matching the dynamic or static name syntax. The validated flag is set only
        /// after every check passes, so a failed call can be repeated once the name is corrected.
        /// </summary>
        internal virtual void ValidateName()
        {
            AssertModifiable("Name");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Name);

            if (mIsNameValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Name");
            }

            if (mName == null)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Name");
            }

            if (IsDynamic())
            {
                if (!SpcfEntityNamesAndTypes.IsValidDynamicPropertyName(mName))
                {
                    throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Name does not match syntax for Dynamic Property names: '" + SpcfEntityNamesAndTypes.DynamicPropertyNamePatternString + "'");
                }
            }
            else
            {
                if (!SpcfEntityNamesAndTypes.IsValidPropertyName(mName))
                {
                    throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Name does not match syntax for Property names: '" + SpcfEntityNamesAndTypes.PropertyNamePatternString + "'");
                }
            }
            mIsNameValidated = true;

            return;
        }

        /** <summary>
         * Requires kind to be either STANDARD, EXTENDED, or DYNAMIC.  In the case of STANDARD and EXTENDED, the
         * value of simpleModelNameOrModelAliasName is used directly.  DYNAMIC ignores that parameter value.
         */
        internal virtual void SetLookupName(SpcfEntityEnumerations.SpcfPropertyKind kind, string simpleModelNameOrModelAliasName, string simpleExtensionName)
        {
            AssertModifiable("Lookup Name");

            if (this.mName == null)
            {
                throw new SpcfNotInitializedException(this.SafeDisplayNameSuffixed + "Name");
            }

            if (this.mLookupName != null)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Lookup Name");
            }

            // The kind is stored before the branches check it, so the exception message can show
            // it. An invalid kind therefore stays in mKind, but mLookupName stays null, so Kind
            // and SetPropertyIndex still treat it as unset.
            this.mKind = kind;

            // Dynamic definitions accept only the DynamicSpecialization and CustomField kinds.
            // Static ones accept only Standard and Extension, and only Extension uses the model
            // and extension name parameters.
            if (IsDynamic())
            {
                if (this.mKind == SpcfEntityEnumerations.SpcfPropertyKind.DynamicSpecialization)
                {
                    this.mLookupName = SpcfEntityNamesAndTypes.CreateDynamicSpecializationPropertyLookupName(mName);
                }
                else if (this.mKind == SpcfEntityEnumerations.SpcfPropertyKind.CustomField)
                {
                    this.mLookupName = SpcfEntityNamesAndTypes.CreateCustomFieldLookupName(mName);
                }
                else
                {
                    throw new SpcfModelConstraintException
                        ("Cannot set " + this.SafeDisplayName + " kind to '" + this.mKind + "'");
                }
            }
            else
            {
                if (this.mKind == SpcfEntityEnumerations.SpcfPropertyKind.Standard)
                {
                    this.mLookupName = SpcfEntityNamesAndTypes.
                        CreateStandardPropertyLookupName(this.mName);
                }
                else if (this.mKind == SpcfEntityEnumerations.SpcfPropertyKind.Extension)
                {
                    this.mLookupName = SpcfEntityNamesAndTypes.
                        CreateExtensionPropertyLookupName(mName, simpleModelNameOrModelAliasName, simpleExtensionName);
                }
                else
                {
                    throw new SpcfModelConstraintException
                        ("Cannot set " + this.SafeDisplayName + " kind to '" + this.mKind + "'");
                }
            }

            return;
        }
        #endregion Methods - Internal (Non-public) Validation

        /// <summary>
        /// Tells whether SetLookupName has succeeded. It lets callers avoid the exceptions thrown
        /// by the LookupName and Kind getters.
        /// </summary>
        internal virtual bool IsLookupNameSet()
        {
            return (this.mLookupName != null);
        }

        /// <summary>
        /// Decides once whether this is an administrative property. Only a static definition whose
        /// defining entity type has the base entity type string qualifies, and then only if its
        /// name equals one of the seven Id, RealmId, CreatorId, CreatedDate, ModifierId,
        /// ModifiedDate or Version property names. Everything else records false.
        /// DefiningEntityType must be non-null for static definitions, and Name must not have been
        /// skipped during load.
        /// </summary>
        internal virtual void InitializeIsAdminProperty()
        {
            if (mIsAdminPropertySet)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Is Admin Property");
            }

            if ((!IsDynamic())
                && (string.CompareOrdinal(DefiningEntityType.TypeString, SpcfEntityNamesAndTypes.EntityTypeString) == 0))
            {
                string name = Name;
                if ((string.CompareOrdinal(name, SpcfEntity.SpcfEntityPropertyId.Id.PropertyIdName) == 0)
                    || (string.CompareOrdinal(name, SpcfEntity.SpcfEntityPropertyId.RealmId.PropertyIdName) == 0)
                    || (string.CompareOrdinal(name, SpcfEntity.SpcfEntityPropertyId.CreatorId.PropertyIdName) == 0)
                    || (string.CompareOrdinal(name, SpcfEntity.SpcfEntityPropertyId.CreatedDate.PropertyIdName) == 0)
                    || (string.CompareOrdinal(name, SpcfEntity.SpcfEntityPropertyId.ModifierId.PropertyIdName) == 0)
                    || (string.CompareOrdinal(name, SpcfEntity.SpcfEntityPropertyId.ModifiedDate.PropertyIdName) == 0)
                    || (string.CompareOrdinal(name, SpcfEntity.SpcfEntityPropertyId.Version.PropertyIdName) == 0))
                {
                    mIsAdminProperty = true;
                }
            }
            // Marked set even when the result is false, so IsAdminProperty stops throwing and a
            // second call throws already-set.
            mIsAdminPropertySet = true;

            return;
        }

        public virtual bool IsAdminProperty()
        {
            if (!mIsAdminPropertySet)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Admin Property");
            }

            return mIsAdminProperty;
        }

        /// <summary>
        /// These three wrap the Required, Calculated and Persistent getters, so they throw the same
        /// load-skip exception those getters do.
        /// </summary>
        public virtual bool IsRequired()
        {
            return this.Required;
        }

        public virtual bool IsCalculated()
        {
            return this.Calculated;
        }

        public virtual bool IsPersistent()
        {
            return this.Persistent;
        }

        /// <summary>
        /// Checks the type string's syntax and then derives the simple model name, full model name
        /// and assembly name from it. The dynamic flag is passed into the syntax check, so the same
        /// string can pass for a static definition and fail for a dynamic one. ResolveActualType
        /// and ResolveCollectionType both refuse to run until this has succeeded.
        /// </summary>
        internal virtual void ValidateTypeString()
        {
            AssertModifiable("Type String");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.TypeString);

            if (mIsTypeStringValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Type String");
            }

            if (mTypeString == null)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Type String");
            }

            if (!SpcfEntityNamesAndTypes.IsValidTypeString(mTypeString, true, true, IsDynamic()))
            {
                throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Type string '" + mTypeString + "'");
            }

            mSimpleModelName = SpcfEntityNamesAndTypes.GetSimpleModelNameFromTypeString(mTypeString);
            mFullModelName = SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(mTypeString);
            mAssemblyName = SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(mTypeString);

            mIsTypeStringValidated = true;

            return;
        }

        /// <summary>
        /// Finds the runtime type and checks it against the model-element category. When an Entity
        /// Type was set, its actual type is used; otherwise the type string is resolved directly.
        /// Because IsDataEntity and the other category getters throw before
        /// ValidateModelElementType has run, that step must come first. For dynamic primitives
        /// other than Boolean, HasMinimumValueConstraint also requires ValidateNumericConstraints
        /// to have run. Fields are assigned only after every check passes, so a failed call leaves
        /// the type unresolved and the method can be retried.
        /// </summary>
        internal virtual void ResolveActualType()
        {
            AssertModifiable("Actual Type");

            if (mActualType != null)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Actual Type");
            }

            if (!mIsTypeStringValidated)
            {
                if (mTypeString == null)
                {
                    throw new SpcfNotInitializedException
                        ("Cannot resolve actual type for " + this.SafeDisplayName
                         + " because type string is uninitialized or unvalidated");
                }
                else
                {
                    throw new SpcfNotInitializedException
                        ("Cannot resolve actual type for " + this.SafeDisplayName
                         + " because type string '" + mTypeString + "' is uninitialized or unvalidated");
                }
            }

            System.Type actualType = null;
            // The non-null check on the field also guarantees the EntityType getter will not throw
            // for being unset.
            if (mEntityType != null)
            {
                actualType = this.EntityType.ActualType;
            }
            else
            {
                try
                {
                    actualType = SpcfEntityNamesAndTypes.GetTypeFromTypeString(mTypeString, true);
                }
                catch (SpcfApplicationException e)
                {
                    throw new SpcfUndefinedTypeException
                        ("Cannot resolve " + this.SafeDisplayName + " to actual type: " + e.Message + ": "
                         + "In order of priority, verify consistency among: 1) the ordered list of components to install in the DAC conf file and the list of components to load in the component-factory config file, 2) the actual compiled classes and JARs on your classpath or DLLs in your working directory, the actual compiled JAR or DLL name and the names in the type string, the fully qualified name of the type, and the concatenated segments of the name in the type string, 3) the types in the HBM files in the components and the concatenated segments of the name in the type string, 4) the rows of metadata in the SPCFENTITYTYPE, SPCFPROPERTYDEFINITION, SPCFDYNAMICENTITYTYPE, and SPCFDYNAMICPROPERTYDEFINITION tables in the database, 5) the domain-specific tables in the database and the types in the HBM files");
                }
            }

            // The resolver may also return null without throwing, and that case gets the same
            // undefined-type treatment.
            if (actualType == null)
            {
                throw new SpcfUndefinedTypeException
                    ("Cannot resolve type string '" + mTypeString + "' to actual type for " + this.SafeDisplayNameSuffixed
                     + "In order of priority, verify consistency among: 1) the ordered list of components to install in the DAC conf file and the list of components to load in the component-factory config file, 2) the actual compiled classes and JARs on your classpath or DLLs in your working directory, the actual compiled JAR or DLL name and the names in the type string, the fully qualified name of the type, and the concatenated segments of the name in the type string, 3) the types in the HBM files in the components and the concatenated segments of the name in the type string, 4) the rows of metadata in the SPCFENTITYTYPE, SPCFPROPERTYDEFINITION, SPCFDYNAMICENTITYTYPE, and SPCFDYNAMICPROPERTYDEFINITION tables in the database, 5) the domain-specific tables in the database and the types in the HBM files");
            }

            SpcfClass portableActualType = SpcfClass.CreateInstance(actualType);
            bool isSubclassOfEntity = portableActualType.IsSameOrSubclassOf(typeof(SpcfEntity));
            bool isEnum = portableActualType.IsEnum();

            // Checks the category against the type: Data Entity must derive from SpcfEntity; Data
            // Object and Data Type must neither derive from it nor be enums; Enum Type must be an
            // enum. Primitive properties, with a null model-element type, pass through unchecked.
            if (this.IsDataEntity())
            {
                if (!isSubclassOfEntity)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " has model-element type Data Entity, but its actual type '" + portableActualType.FullName + "' is not a subclass of Entity");
                }
            }
            else if (this.IsDataObject())
            {
                if (isSubclassOfEntity)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " has model-element type Data Object, but its actual type '" + portableActualType.FullName + "' is a subclass of Entity");
                }
                if (isEnum)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " has model-element type Data Object, but its actual type '" + portableActualType.FullName + "' is an enum");
                }
            }
            else if (this.IsDataType())
            {
                if (isSubclassOfEntity)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " has model-element type Data Type, but its actual type '" + portableActualType.FullName + "' is a subclass of Entity");
                }
                if (isEnum)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " has model-element type Data Type, but its actual type '" + portableActualType.FullName + "' is an enum");
                }
            }
            else if (this.IsEnumType())
            {
                if (!isEnum)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " has model-element type Enum Type, but its actual type '" + portableActualType.FullName + "' is not an enum");
                }
            }

            this.mActualType = actualType;
            this.mPortableActualType = portableActualType;
            this.mTypeName = portableActualType.FullName;
            this.mSimpleTypeName = portableActualType.SimpleName;
            // Primitive actual types cannot hold null, so IsNullable reports false and
            // AssertValidValue rejects null values for them.
            if (portableActualType.IsPrimitive())
            {
                this.mIsNullable = false;

                // Only dynamic definitions get a default value. Boolean defaults to false. A
                // numeric type with a minimum defaults to that minimum: for example a minimum of 5
                // gives Int32 5 or Int64 5L, and a Double with minimum 2.5 gives 2.5. Without a
                // minimum, an instance is built with no constructor arguments.
                if (IsDynamic())
                {
                    if (this.mActualType == typeof(System.Boolean))
                    {
                        this.mDefaultValue = false;
                    }
                    else if (HasMinimumValueConstraint())
                    {
                        // Int32 goes through the integer part's string form. That is safe because
                        // ValidateNumericConstraints already limited Integer minimums to the int
                        // range.
                        long minimumValueInteger = MinimumValueConstraint.IntegerPart;
                        string minimumValueIntegerString = minimumValueInteger.ToString();
                        if (this.mActualType == typeof(System.Int32))
                        {
                            this.mDefaultValue = Convert.ToInt32(minimumValueIntegerString);
                        }
                        else if (this.mActualType == typeof(System.Int64))
                        {
                            this.mDefaultValue = minimumValueInteger;
                        }
                        else
                        {
                            this.mDefaultValue = Convert.ToDouble(this.MinimumValueConstraint.ToString());
                        }
                    }
                    else
                    {
                        this.mDefaultValue = portableActualType.CreateInstanceOfEncapsulatedClass(new object[0], new System.Type[0]);
                    }
                }
            }

            return;
        }

        internal virtual bool IsActualTypeSet()
        {
            return (this.mActualType != null);
        }

        /// <summary>
        /// Throws until ResolveActualType has run. After that it is false for primitive actual
        /// types and true for the rest.
        /// </summary>
        public virtual bool IsNullable()
        {
            if (this.mActualType == null)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Is Nullable");
            }
            return (this.mIsNullable);
        }

        /// <summary>
        /// Both type-name getters throw until ResolveActualType has run, even though the field may
        /// look usable earlier.
        /// </summary>
        public virtual string TypeName()
        {
            if (this.mActualType == null)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Type Name");
            }
            return (this.mTypeName);
        }

        public virtual string SimpleTypeName()
        {
            if (this.mActualType == null)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Simple Type Name");
            }
            return (this.mSimpleTypeName);
        }

        /// <summary>
        /// Works out from the type string whether the value is a collection, and of which kind. A
        /// null result is valid and marks a non-collection. A string-keyed data map may only hold
        /// Data Type values, and that check calls IsDataType, so ValidateModelElementType must
        /// already have run. The resolved flag is set in both the collection and non-collection
        /// cases.
        /// </summary>
        internal virtual void ResolveCollectionType()
        {
            AssertModifiable("Collection Type");

            if (this.mIsCollectionTypeResolved)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Collection Type");
            }

            if (!this.mIsTypeStringValidated)
            {
                if (this.mTypeString == null)
                {
                    throw new SpcfNotInitializedException
                        ("Cannot resolve collection type for " + this.SafeDisplayName
                         + " because type string is uninitialized or unvalidated");
                }
                else
                {
                    throw new SpcfNotInitializedException
                        ("Cannot resolve collection type for " + this.SafeDisplayName
                         + " because type string '" + mTypeString + "' is uninitialized or unvalidated");
                }
            }

            this.mCollectionType = SpcfEntityNamesAndTypes.GetCollectionTypeFromTypeString(this.mTypeString);
            // Compares against the open generic definition, so this matches the data map whatever
            // its type arguments are.
            if (this.mCollectionType == typeof(ISpcfDataMap<,>)
                && !IsDataType())
            {
                throw new SpcfModelConstraintException
                    (this.SafeDisplayName + " is a string-keyed data map, but values in map are not Data Types");
            }
            if (this.mCollectionType != null)
            {
                SpcfClass tempClass = SpcfClass.CreateInstance(this.mCollectionType);
                this.mCollectionTypeName = tempClass.FullName;
                this.mCollectionSimpleTypeName = tempClass.SimpleName;
                this.mIsCollectionType = true;
                // Whether the collection is ordered is read from the type string itself, not from
                // the resolved collection type.
                this.mIsCollectionOrdered = SpcfEntityNamesAndTypes.HasOrderedCollectionType(this.mTypeString);
            }
            this.mIsCollectionTypeResolved = true;

            return;
        }

        /**
         * Must use ResolveCollectionType() before use.
         */
        public virtual bool IsCollection()
        {
            if (!this.mIsCollectionTypeResolved)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Collection");
            }

            // False whenever the type string carried no collection part.
            return (this.mIsCollectionType);
        }

        /// <summary>
        /// Throws through IsCollection while the collection type is unresolved. Afterwards it is
        /// true only for collections whose type string marks them as ordered.
        /// </summary>
        public virtual bool IsOrderedCollection()
        {
            return (IsCollection()
                    && this.mIsCollectionOrdered);
        }

        /// <summary>
        /// Null for non-collections after resolution, and an exception before it.
        /// </summary>
        public virtual string CollectionTypeName()
        {
            if (!this.mIsCollectionTypeResolved)
            {
                throw new SpcfNotInitializedException
                    (SafeDisplayNameSuffixed + "Collection Type Full Name");
            }
            return (this.mCollectionTypeName);
        }

        public virtual string CollectionTypeSimpleName()
        {
            if (!this.mIsCollectionTypeResolved)
            {
                throw new SpcfNotInitializedException
                    (SafeDisplayNameSuffixed + "Collection Type Simple Name");
            }
            return (this.mCollectionSimpleTypeName);
        }

        /// <summary>
        /// Turns the model-element string into exactly one category flag. Null means primitive.
        /// DataEntity and DataObject also count as relation element types. Any other string throws
        /// without setting the done flag, so a corrected value can be validated again.
        /// </summary>
        internal virtual void ValidateModelElementType()
        {
            AssertModifiable("Model-element Type");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.ModelElementType);

            if (mIsModelElementTypeValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Model-element Type");
            }

            if (mModelElementType != null)
            {
                if (string.CompareOrdinal(mModelElementType, DataEntityModelElement) == 0)
                {
                    mIsDataEntity = true;
                    mIsRelationElementType = true;
                }
                else if (string.CompareOrdinal(mModelElementType, DataObjectModelElement) == 0)
                {
                    mIsDataObject = true;
                    mIsRelationElementType = true;
                }
                else if (string.CompareOrdinal(mModelElementType, DataTypeModelElement) == 0)
                {
                    mIsDataType = true;
                }
                else if (string.CompareOrdinal(mModelElementType, EnumTypeModelElement) == 0)
                {
                    mIsEnumType = true;
                }
                else
                {
                    throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Model Element Type '" + mModelElementType + "'");
                }
            }
            else
            {
                mIsPrimitiveType = true;
            }

            mIsModelElementTypeValidated = true;

            return;
        }

        /// <summary>
        /// Each category getter below throws until ValidateModelElementType has run, rather than
        /// returning false by default.
        /// </summary>
        public virtual bool IsDataEntity()
        {
            if (!mIsModelElementTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Data Entity");
            }

            return (this.mIsDataEntity);
        }

        public virtual bool IsDataObject()
        {
            if (!mIsModelElementTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Data Object");
            }

            return (this.mIsDataObject);
        }

        public virtual bool IsRelationElementType()
        {
            if (!mIsModelElementTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Relation Element");
            }

            return (this.mIsRelationElementType);
        }

        public virtual bool IsDataType()
        {
            if (!mIsModelElementTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Data Type");
            }

            return (this.mIsDataType);
        }

        public virtual bool IsEnumType()
        {
            if (!mIsModelElementTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Enum Type");
            }

            return (this.mIsEnumType);
        }

        public virtual bool IsPrimitive()
        {
            if (!mIsModelElementTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Primitive Type");
            }

            return (this.mIsPrimitiveType);
        }

        /// <summary>
        /// Turns the relation-type string into flags. Null leaves every flag false, meaning a
        /// non-relation. Composition values set both the general and the side-specific flag, so
        /// IsComposition is true for either side. An unknown string throws before the done flag is
        /// set.
        /// </summary>
        internal virtual void ValidateRelationType()
        {
            AssertModifiable("Relation Type");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationType);

            if (mIsRelationTypeValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Relation Type");
            }

            if (mRelationType != null)
            {
                if (String.CompareOrdinal(mRelationType, AssociationRelation) == 0)
                {
                    mIsAssociation = true;
                    mIsRelation = true;
                }
                else if (String.CompareOrdinal(mRelationType, CompositionParentRelation) == 0)
                {
                    mIsComposition = true;
                    mIsCompositionParent = true;
                    mIsRelation = true;
                }
                else if (String.CompareOrdinal(mRelationType, CompositionChildRelation) == 0)
                {
                    mIsComposition = true;
                    mIsCompositionChild = true;
                    mIsRelation = true;
                }
                else
                {
                    throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Relation Type '" + mRelationType + "'");
                }
            }

            mIsRelationTypeValidated = true;

            return;
        }

        /// <summary>
        /// All relation getters throw until ValidateRelationType has run. That ordering matters for
        /// ValidateRelationCharacteristics and ValidateMultiplicityBounds, which call them.
        /// </summary>
        public virtual bool IsRelation()
        {
            if (!this.mIsRelationTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Relation");
            }

            return (this.mIsRelation);
        }

        public virtual bool IsAssociation()
        {
            if (!this.mIsRelationTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Association");
            }

            return (this.mIsAssociation);
        }

        public virtual bool IsComposition()
        {
            if (!this.mIsRelationTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Composition");
            }

            return (this.mIsComposition);
        }

        public virtual bool IsCompositionParent()
        {
            if (!this.mIsRelationTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Composition Parent");
            }

            return (this.mIsCompositionParent);
        }

        public virtual bool IsCompositionChild()
        {
            if (!this.mIsRelationTypeValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Composition Child");
            }

            return (this.mIsCompositionChild);
        }

        /// <summary>
        /// Null direction leaves both flags false. An unknown string throws before the done flag is
        /// set. Whether a direction is allowed at all is decided later, in
        /// ValidateRelationCharacteristics.
        /// </summary>
        internal virtual void ValidateRelationDirection()
        {
            AssertModifiable("Relation Direction");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationDirection);

            if (mIsRelationDirectionValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Relation Direction");
            }

            if (mRelationDirection != null)
            {
                if (String.CompareOrdinal(mRelationDirection, UnidirectionalRelation) == 0)
                {
                    mIsUnidirectional = true;
                }
                else if (String.CompareOrdinal(mRelationDirection, BidirectionalRelation) == 0)
                {
                    mIsBidirectional = true;
                }
                else
                {
                    throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Relation Direction '" + mRelationDirection + "'");
                }
            }

            mIsRelationDirectionValidated = true;

            return;
        }

        public virtual bool IsUnidirectional()
        {
            if (!this.mIsRelationDirectionValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Unidirectional");
            }

            return (this.mIsUnidirectional);
        }

        public virtual bool IsBidirectional()
        {
            if (!this.mIsRelationDirectionValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Is Bidirectional");
            }

            return (this.mIsBidirectional);
        }

        /// <summary>
        /// Only the syntax is checked here, and a null role name passes. Whether a role name is
        /// required or forbidden depends on the relation type and is enforced in
        /// ValidateRelationCharacteristics. Dynamic definitions use the dynamic-name syntax, static
        /// ones the static-name syntax.
        /// </summary>
        internal virtual void ValidateRoleName()
        {
            AssertModifiable("Role Name");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RoleName);

            if (mIsRoleNameValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Role Name");
            }

            if (mRoleName != null)
            {
                if (IsDynamic())
                {
                    if (!SpcfEntityNamesAndTypes.IsValidDynamicPropertyName(mRoleName))
                    {
                        throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed
                                                       + "role name does not match syntax for Dynamic Property role names: '"
                                                       + SpcfEntityNamesAndTypes.PropertyNamePatternString + "'");
                    }
                }
                else
                {
                    if (!SpcfEntityNamesAndTypes.IsValidPropertyName(mRoleName))
                    {
                        throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed
                                                       + "role name does not match syntax for static Property role names: '"
                                                       + SpcfEntityNamesAndTypes.PropertyNamePatternString + "'");
                    }
                }
            }

            mIsRoleNameValidated = true;

            return;
        }

        /// <summary>
        /// Cross-checks the separately validated attributes. It needs the model-element,
        /// relation-type and relation-direction steps done first, since the Is getters it calls
        /// throw otherwise. A relation needs a direction and a role name. An association needs a
        /// Data Entity or Data Object target. A composition needs a Data Entity target and must be
        /// bidirectional. A non-relation may have no direction, no role name and no Data Object
        /// type.
        /// </summary>
        internal virtual void ValidateRelationCharacteristics()
        {
            if (IsUnmodifiable())
            {
                throw new SpcfMetamodelConstraintException
                    ("Cannot validate relation characteristics in unmodifiable " + this.SafeDisplayName);
            }

            if (mAreRelationCharacteristicsValidated)
            {
                throw new SpcfAlreadyInitializedException(SafeDisplayNameSuffixed + "Relation Characteristics");
            }

            // Composition falls into the else branch below, because a relation that is not an
            // association can only be a composition parent or child.
            if (IsRelation())
            {
                if ((!IsUnidirectional()) && (!IsBidirectional()))
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " is defined as a relation, but does not define the direction type as unidirectional or bidirectional");
                }

                if (this.RoleName == null)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " is defined as a relation, but does not specify a role name");
                }

                if (IsAssociation())
                {
                    if (!IsRelationElementType())
                    {
                        throw new SpcfModelConstraintException
                            (this.SafeDisplayName + " is defined as an association, but does not define the model-element type as Data Entity or Data Object");
                    }
                }
                else
                {
                    if (!IsDataEntity())
                    {
                        throw new SpcfModelConstraintException
                            (this.SafeDisplayName + " is defined as a composition relation, but does not define the model-element type as Data Entity");
                    }
                    if (!IsBidirectional())
                    {
                        throw new SpcfModelConstraintException
                            (this.SafeDisplayName + " is defined as a composition relation, but is not bidirectional");
                    }
                }
            }
            else
            {
                if (IsUnidirectional())
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " is defined as a non-relation, but defines the direction type as unidirectional");
                }
                if (IsBidirectional())
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " is defined as a non-relation, but defines the direction type as bidirectional");
                }
                if (this.RoleName != null)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " is defined as a non-relation, but specifies a role name");
                }

                if (this.IsDataObject())
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " is defined as a non-relation, but defines the model-element type as Data Object");
                }
                // A non-relation Data Entity is allowed only as the extends property of a static
                // extension entity type. Its type string must equal the defining type's raw
                // extends type string exactly, compared ordinally.
                if (this.IsDataEntity() && this.DefiningEntityType.IsDynamic())
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " is defined as a non-relation, but defines the model-element type as Data Entity, which is only possible if it is the special extended-Entity Property, but its defining Entity Type is not an Extension (and cannot be because it is dynamic)");
                }

                if (this.IsDataEntity())
                {
                    string extendsTypeString = this.DefiningEntityType.RawExtendsTypeString;
                    if (extendsTypeString == null)
                    {
                        throw new SpcfModelConstraintException
                            (this.SafeDisplayName + " is defined as a non-relation, but defines the model-element type as Data Entity, which is only possible if it is the special extended-Entity Property, but its defining Entity Type is not an Extension");
                    }
                    else if (string.CompareOrdinal(this.TypeString, extendsTypeString) != 0)
                    {
                        throw new SpcfModelConstraintException
                            (this.SafeDisplayName + " is defined as a non-relation, but defines the model-element type as Data Entity, which is only possible if it is the special extended-Entity Property, but its type string does not match the extends type string of its defining Entity Type");
                    }
                }
            }

            // The primitive flag from the model-element type must agree with how the type string
            // parses. A null model-element type needs a primitive type string, and any named
            // element type needs a non-primitive one.
            bool isPrimitiveTypeString = SpcfEntityNamesAndTypes.IsValidTypeString(this.TypeString, true, false, false);
            if (this.IsPrimitive())
            {
                if (!isPrimitiveTypeString)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + " is defined as a primitive type, but has a non-primitive type string");
                }
            }
            else
            {
                if (isPrimitiveTypeString)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayName + "is defined as a non-primitive type, but has a primitive type string");
                }
            }

            this.mAreRelationCharacteristicsValidated = true;

            return;
        }

        /// <summary>
        /// For a bidirectional relation, finds the property on the target entity type that points
        /// back. That property's name must equal this RoleName, it must be a Data Entity, its
        /// EntityType must be this definition's defining type, and it must be in the same model.
        /// The first name-and-type match is taken, and any mismatch on it throws. Example: if
        /// A.orders targets B with role name "a", B must define a Data Entity property "a" whose
        /// EntityType is A. Non-bidirectional relations just mark the partner as resolved with
        /// null.
        /// </summary>
        internal virtual void ResolveRelationPartner()
        {
            AssertModifiable("Property Definition");

            if (mIsRelationPartnerSet)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Relation Partner");
            }

            if (!mAreRelationCharacteristicsValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Relation Characteristics");
            }

            if (IsBidirectional())
            {
                SpcfAbstractEntityType entityTypeOfRelationPartner = this.EntityType;
                // Candidate properties must already have their model-element type validated,
                // because IsDataEntity throws otherwise.
                ISpcfIterator<SpcfAbstractPropertyDefinition> propertyDefinitions = ((ISpcfUnmodifiableDataList<SpcfAbstractPropertyDefinition>)entityTypeOfRelationPartner.AbstractPropertyDefinitions).Iterator;
                while (propertyDefinitions.HasNext())
                {
                    SpcfAbstractPropertyDefinition propertyDefinition = propertyDefinitions.Next();
                    if ((string.CompareOrdinal(RoleName, propertyDefinition.Name) == 0)
                        && propertyDefinition.IsDataEntity())
                    {
                        if (!propertyDefinition.EntityType.Equals(this.DefiningEntityType))
                        {
                            throw new SpcfMetadataInconsistencyException
                                (this.SafeDisplayName + " is a relation to an Entity Type that defines " + propertyDefinition.SafeDisplayName + " that matches the role name, but is a different " + propertyDefinition.EntityType.SafeDisplayName);
                        }

                        if (string.CompareOrdinal(propertyDefinition.EntityType.ModelName, this.EntityType.ModelName) != 0)
                        {
                            throw new SpcfMetadataInconsistencyException
                                ("Model mismatch: " + this.SafeDisplayName + " is defined in model '" + this.EntityType.ModelName + "' and is a bidirectional relation to an Entity Type that defines " + propertyDefinition.SafeDisplayName + " that matches the role name, but is defined in a different model '" + propertyDefinition.EntityType.ModelName + "'");
                        }

                        mRelationPartner = propertyDefinition;
                        break;
                    }
                }

                // The partner must itself declare a bidirectional direction. A one-sided
                // declaration fails here.
                if (mRelationPartner == null)
                {
                    throw new SpcfMetadataInconsistencyException
                        (this.SafeDisplayName + " is a relation to an Entity Type that does not define a Property Definition that matches the role name '" + this.RoleName + "'");
                }
                else if (!mRelationPartner.IsBidirectional())
                {
                    throw new SpcfMetadataInconsistencyException
                        (this.SafeDisplayName + " is a relation to an Entity Type that defines a Property Definition that matches the role name '" + this.RoleName + "', but is not bidirectional");
                }
            }

            mIsRelationPartnerSet = true;

            return;
        }

        /// <summary>
        /// Decides whether the bounds imply a collection. Examples: (0,1) and (1,1) give false;
        /// (0,-1), (2,5) and (0,3) give true. It is static so callers can apply the same rule to
        /// bounds that have not been stored.
        /// </summary>
        internal static bool RequiresCollectionType(long multiplicityLowerBound, long multiplicityUpperBound)
        {
            return (multiplicityLowerBound > 1 || multiplicityUpperBound > 1 || multiplicityUpperBound == NoMultiplicityUpperBound);
        }

        /// <summary>
        /// Both bounds must have been explicitly set, not just defaulted. When the relation type or
        /// the direction is null, both bounds must be zero and the method stops there, leaving the
        /// Has flags false. Otherwise the checks are: lower at least 0; upper positive or the
        /// unbounded marker; lower no greater than a bounded upper; a collection type present
        /// exactly when the bounds require one; and a composition parent fixed at 1..1.
        /// </summary>
        internal virtual void ValidateMultiplicityBounds()
        {
            AssertModifiable("Multiplicity Bounds");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityLowerBound);
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityUpperBound);

            if (mAreMultiplicityBoundsValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Multiplicity Bounds");
            }

            if (!IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityLowerBound))
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Multiplicity Lower Bound");
            }
            if (!IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityUpperBound))
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Multiplicity Upper Bound");
            }

            // This test uses the raw strings, not the validated flags, so the non-relation path
            // works even before ValidateRelationType has run. The composition check further down
            // needs that step done.
            if ((mRelationType == null) || (mRelationDirection == null))
            {
                if (mMultiplicityLowerBound != 0L)
                {
                    throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "cannot have multiplicity lower bound because it is not a relation");
                }
                if (mMultiplicityUpperBound != 0L)
                {
                    throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "cannot have multiplicity upper bound because it is not a relation");
                }

                mAreMultiplicityBoundsValidated = true;
                return;
            }

            if (this.mMultiplicityLowerBound < 0)
            {
                throw new SpcfArgumentOutOfRangeException(SafeDisplayNameSuffixed + "Multiplicity Lower Bound", "less than zero");
            }
            if ((this.mMultiplicityUpperBound < 0)
                && (this.mMultiplicityUpperBound != NoMultiplicityUpperBound))
            {
                throw new SpcfArgumentOutOfRangeException(SafeDisplayNameSuffixed + "Multiplicity Upper Bound", "less than zero and not the no-multiplicity-upper-bound indicator");
            }

            if (this.mMultiplicityUpperBound == 0)
            {
                throw new SpcfArgumentOutOfRangeException(SafeDisplayNameSuffixed + "Multiplicity Upper Bound", "zero");
            }
            if ((this.mMultiplicityUpperBound != NoMultiplicityUpperBound)
                && (this.mMultiplicityLowerBound > this.mMultiplicityUpperBound))
            {
                throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "cannot have multiplicity upper bound smaller than multiplicity lower bound");
            }

            // Reads the raw type string directly, so this consistency check does not depend on
            // ResolveCollectionType having run.
            bool hasCollectionType = SpcfEntityNamesAndTypes.HasCollectionType(RawTypeString);
            if (RequiresCollectionType(mMultiplicityLowerBound, mMultiplicityUpperBound))
            {
                if (!hasCollectionType)
                {
                    throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "cannot have multiplicity bound because collection type is not set");
                }
            }
            else
            {
                if (hasCollectionType)
                {
                    throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "cannot have collection type because multiplicity bounds specify non-collection");
                }
            }

            if (this.IsCompositionParent())
            {
                if (this.mMultiplicityLowerBound != 1)
                {
                    throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "must have multiplicity lower bound of one because it is a composition parent");
                }
                if (this.mMultiplicityUpperBound != 1)
                {
                    throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "must have multiplicity upper bound of one because it is a composition parent");
                }
            }

            mHasMultiplicityLowerBound = true;
            // For bounds 0..-1, for example, HasMultiplicityLowerBound becomes true and
            // HasMultiplicityUpperBound false, while the type string must carry a collection.
            mHasMultiplicityUpperBound = (mMultiplicityUpperBound != NoMultiplicityUpperBound);

            mAreMultiplicityBoundsValidated = true;

            return;
        }

        /// <summary>
        /// Throws until ValidateMultiplicityBounds has run. Non-relations then report false for
        /// both bounds.
        /// </summary>
        public virtual bool HasMultiplicityLowerBound()
        {
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityLowerBound);
            if (!this.mAreMultiplicityBoundsValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "MultiplicityLowerBound");
            }

            return this.mHasMultiplicityLowerBound;
        }

        public virtual bool HasMultiplicityUpperBound()
        {
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityUpperBound);
            if (!this.mAreMultiplicityBoundsValidated)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "MultiplicityUpperBound");
            }

            return this.mHasMultiplicityUpperBound;
        }

        /// <summary>
        /// Length must have been explicitly set. Properties whose raw type string is not exactly
        /// "String" must have length 0 and get no constraint. For String, 0 and positive values
        /// both become a constraint, -1 means no limit, and other negatives throw.
        /// </summary>
        internal virtual void ValidateLength()
        {
            AssertModifiable("Length");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Length);

            if (this.mIsLengthValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Length");
            }

            if (!IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Length))
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Length");
            }
            // Ordinal comparison against "String" only; other type strings, however similar, are
            // treated as non-string.
            if (String.CompareOrdinal(this.RawTypeString, "String") != 0)
            {
                if (this.mLength != 0)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayNameSuffixed + "non-string Properties cannot have a length constraint");
                }

                this.mHasLengthConstraint = false;

                this.mIsLengthValidated = true;
                return;
            }

            if ((this.mLength < 0) && (this.mLength != NoMaximumLength))
            {
                 throw new SpcfArgumentOutOfRangeException(SafeDisplayNameSuffixed + "Length", "less than zero");
            }

            this.mHasLengthConstraint = this.mLength != NoMaximumLength;

            this.mIsLengthValidated = true;

            return;
        }

        /// <summary>
        /// Throws until ValidateLength has run, so AssertValidValue on a String property needs that
        /// step done.
        /// </summary>
        public virtual bool HasLengthConstraint()
        {
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Length);
            if (!this.mIsLengthValidated)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Length");
            }

            return (this.mHasLengthConstraint);
        }

        /// <summary>
        /// The pattern must have been explicitly set, even to null. Non-string properties may not
        /// carry one. For String properties a non-null pattern is compiled now, so syntax errors
        /// show up at metadata load rather than when values are checked. Compile failures are
        /// rethrown as invalid-syntax errors that include the original exception.
        /// </summary>
        internal virtual void ValidateRegularExpression()
        {
            AssertModifiable("Regular Expression");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RegularExpression);

            if (!IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RegularExpression))
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Regular Expression");
            }
            if (mIsRegularExpressionValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Regular Expression");
            }

            if (String.CompareOrdinal(this.RawTypeString, "String") != 0)
            {
                if (this.mRegularExpression != null)
                {
                    throw new SpcfModelConstraintException
                        (this.SafeDisplayNameSuffixed + "non-string Properties cannot have a regular-expression constraint");
                }
            }
            else
            {
                if (this.mRegularExpression != null)
                {
                    try
                    {
                        this.mCompiledRegularExpression = SpcfPattern.CreateInstance(this.mRegularExpression);
                    }
                    catch (SpcfPatternSyntaxException e)
                    {
                        throw new SpcfInvalidSyntaxException(this.SafeDisplayNameSuffixed + "invalid regular expression: " + e);
                    }
                }
            }

            this.mIsRegularExpressionValidated = true;

            return;
        }

        /// <summary>
        /// True only when pattern text exists. A non-string property cannot reach true, because
        /// validation rejects a pattern on it.
        /// </summary>
        public virtual bool HasRegularExpressionConstraint()
        {
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RegularExpression);
            if (!this.mIsRegularExpressionValidated)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Regular Expression");
            }

            return (this.mRegularExpression != null);
        }

        /// <summary>
        /// The four Has getters below throw until ValidateNumericConstraints has run.
        /// ResolveActualType calls this one for dynamic primitives.
        /// </summary>
        public virtual bool HasMinimumValueConstraint()
        {
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MinimumValue);
            if (!this.mAreNumericConstraintsValidated)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Minimum Value");
            }

            return (this.mMinimumNumericValue != null);
        }

        public virtual bool HasMaximumValueConstraint()
        {
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MaximumValue);
            if (!this.mAreNumericConstraintsValidated)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Maximum Value");
            }

            return (mMaximumNumericValue != null);
        }

        public virtual bool HasScaleConstraint()
        {
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Scale);
            if (!this.mAreNumericConstraintsValidated)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Scale");
            }

            return(this.mHasScaleConstraint);
        }

        public virtual bool HasPrecisionConstraint()
        {
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Precision);
            if (!this.mAreNumericConstraintsValidated)
            {
                throw new SpcfNotInitializedException
                    (this.SafeDisplayNameSuffixed + "Precision");
            }

            return (this.mHasPrecisionConstraint);
        }

        /// <summary>
        /// Parses and checks the numeric bounds according to the type string. Integer and Long
        /// bounds are parsed as long, and Integer bounds must fit in int. Double, Decimal, Money
        /// and ItemizableDecimal bounds are parsed as double. Any other type may have no bounds,
        /// scale or precision. A minimum greater than the maximum throws. Only Decimal and
        /// ItemizableDecimal need scale and precision to be set, and only they get scale and
        /// precision constraints.
        /// </summary>
        internal virtual void ValidateNumericConstraints()
        {
            AssertModifiable("Numeric Constraints");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MinimumValue);
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MaximumValue);

            if (mAreNumericConstraintsValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Numeric Constraints");
            }

            // Uses the TypeString getter, so a type string skipped during load throws here.
            string typeString = this.TypeString;
            bool isInteger = false;
            bool isLong = false;
            if (String.CompareOrdinal(typeString, "Integer") == 0)
            {
                isInteger = true;
            }
            else if (String.CompareOrdinal(typeString, "Long") == 0)
            {
                isLong = true;
            }
            else if ((String.CompareOrdinal(typeString, "Double") != 0)
                     && (String.CompareOrdinal(typeString, "Decimal") != 0)
                     && (String.CompareOrdinal(typeString, "Money") != 0)
                     && (String.CompareOrdinal(typeString, "ItemizableDecimal") != 0))
            {
                 if (this.mMinimumValue != null)
                 {
                     throw new SpcfModelConstraintException
                         (this.SafeDisplayNameSuffixed + "non-numeric Properties cannot have a minimum-value constraint");
                 }
                 if (this.mMaximumValue != null)
                 {
                     throw new SpcfModelConstraintException
                         (this.SafeDisplayNameSuffixed + "non-numeric Properties cannot have a maximum-value constraint");
                 }
                 if (this.mScale != 0)
                 {
                     throw new SpcfModelConstraintException
                         (this.SafeDisplayNameSuffixed + "non-numeric Properties cannot have a scale constraint");
                 }
                 if (this.mPrecision != 0)
                 {
                     throw new SpcfModelConstraintException
                         (this.SafeDisplayNameSuffixed + "non-numeric Properties cannot have a precision constraint");
                 }

                 this.mAreNumericConstraintsValidated = true;
                 return;
            }

            SpcfDecimal minimumValue = null;
            SpcfDecimal maximumValue = null;
            if (this.mMinimumValue != null)
            {
                mHasMinimumOrMaximumConstraint = true;

                if (isInteger || isLong)
                {
                    // The parser's out-of-range exception is reported as a blank string, and its
                    // illegal-argument exception as an invalid string.
                    long tempLong;
                    try
                    {
                        tempLong = SpcfNumberFormat.ParseLong(mMinimumValue);
                    }
                    catch (SpcfArgumentOutOfRangeException e1)
                    {
                        throw new SpcfInvalidSyntaxException
                            (SafeDisplayNameSuffixed + "blank string specified for minimum value: " + e1);
                    }
                    catch (SpcfIllegalArgumentException e2)
                    {
                        throw new SpcfInvalidSyntaxException
                            (SafeDisplayNameSuffixed + "invalid string specified for minimum value: " + e2);
                    }
                    // Example: "3000000000" parses as a long but exceeds int.MaxValue, so an
                    // Integer property rejects it while a Long property accepts it.
                    if (isInteger)
                    {
                        if (tempLong < int.MinValue)
                        {
                            throw new SpcfArgumentOutOfRangeException
                                (this.SafeDisplayNameSuffixed + "Minimum Value", "smaller than smallest integer for Property of type integer");
                        }
                        else if (tempLong > int.MaxValue)
                        {
                            throw new SpcfArgumentOutOfRangeException
                                (this.SafeDisplayNameSuffixed + "Minimum Value", "larger than largest integer for Property of type integer");
                        }
                    }

                    minimumValue = SpcfDecimal.CreateInstance(tempLong);
                }
                else
                {
                    double tempDouble;
                    try
                    {
                        tempDouble = SpcfNumberFormat.ParseDouble(mMinimumValue);
                    }
                    catch (SpcfArgumentOutOfRangeException e1)
                    {
                        throw new SpcfInvalidSyntaxException
                            (SafeDisplayNameSuffixed + "blank string specified for minimum value: " + e1);
                    }
                    catch (SpcfIllegalArgumentException e2)
                    {
                        throw new SpcfInvalidSyntaxException
                            (SafeDisplayNameSuffixed + "invalid string specified for minimum value: " + e2);
                    }

                    minimumValue = SpcfDecimal.CreateInstance(tempDouble);
                }
            }
            if (this.mMaximumValue != null)
            {
                mHasMinimumOrMaximumConstraint = true;

                if (isInteger || isLong)
                {
                    long tempLong;
                    try
                    {
                        tempLong = SpcfNumberFormat.ParseLong(mMaximumValue);
                    }
                    catch (SpcfArgumentOutOfRangeException e1)
                    {
                        throw new SpcfInvalidSyntaxException
                            (SafeDisplayNameSuffixed + "blank string specified for maximum value: " + e1);
                    }
                    catch (SpcfIllegalArgumentException e2)
                    {
                        throw new SpcfInvalidSyntaxException
                            (SafeDisplayNameSuffixed + "invalid string specified for maximum value: " + e2);
                    }

                    if (isInteger)
                    {
                        if (tempLong < int.MinValue)
                        {
                            throw new SpcfArgumentOutOfRangeException
                                (this.SafeDisplayNameSuffixed + "Maximum Value", "smaller than smallest integer for Property of type integer");
                        }
                        else if (tempLong > int.MaxValue)
                        {
                            throw new SpcfArgumentOutOfRangeException
                                (this.SafeDisplayNameSuffixed + "Maximum Value", "larger than largest integer for Property of type integer");
                        }
                    }

                    maximumValue = SpcfDecimal.CreateInstance(tempLong);
                }
                else
                {
                    double tempDouble;
                    try
                    {
                        tempDouble = SpcfNumberFormat.ParseDouble(mMaximumValue);
                    }
                    catch (SpcfArgumentOutOfRangeException e1)
                    {
                        throw new SpcfInvalidSyntaxException
                            (SafeDisplayNameSuffixed + "blank string specified for maximum value: " + e1);
                    }
                    catch (SpcfIllegalArgumentException e2)
                    {
                        throw new SpcfInvalidSyntaxException
                            (SafeDisplayNameSuffixed + "invalid string specified for maximum value: " + e2);
                    }

                    maximumValue = SpcfDecimal.CreateInstance(tempDouble);
                }
            }

            // Bounds are compared as decimals, so minimum "10" against maximum "9" throws, while
            // equal bounds pass.
            if ((minimumValue != null)
                && (maximumValue != null)
                && (minimumValue.CompareTo(maximumValue) > 0))
            {
                throw new SpcfModelConstraintException
                    (SafeDisplayNameSuffixed + "minimum value " + minimumValue + " is greater than maximum value " + maximumValue);
            }

            // Checks for Decimal and ItemizableDecimal: scale between 0 and 8, precision from 1 up
            // to the checked maximum of 21, and precision not below scale. For example scale 2
            // with precision 10 passes, and scale 3 with precision 2 throws.
            if (String.CompareOrdinal(typeString, "Decimal") == 0
                || String.CompareOrdinal(typeString, "ItemizableDecimal") == 0)
            {
                if (!IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Scale))
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Scale");
                }
                if (!IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Precision))
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Precision");
                }
                if (this.mScale < 0)
                {
                    throw new SpcfArgumentOutOfRangeException
                        (this.SafeDisplayNameSuffixed + "Scale", this.mScale + " less than zero");
                }
                if (this.mScale > 8)
                {
                    throw new SpcfArgumentOutOfRangeException
                        (this.SafeDisplayNameSuffixed + "Scale", this.mScale + " greater than maximum scale " + 8);
                }
                if (this.mPrecision < 1)
                {
                    throw new SpcfArgumentOutOfRangeException
                        (this.SafeDisplayNameSuffixed + "Precision", this.mPrecision + " less than one");
                }
                if (this.mPrecision > 21)
                {
                    throw new SpcfArgumentOutOfRangeException
                        (this.SafeDisplayNameSuffixed + "Precision", this.mPrecision + " greater than maximum precision " + 13);
                }

                if (this.mPrecision < this.mScale)
                {
                    throw new SpcfArgumentOutOfRangeException
                        (this.SafeDisplayNameSuffixed + "Precision", this.mPrecision + " less than scale " + this.mScale);
                }

                this.mHasScaleConstraint = true;
                this.mHasPrecisionConstraint = true;
            }

            // The parsed bounds are stored only after every check has passed. A failed call
            // therefore leaves them null and the done flag false.
            this.mMinimumNumericValue = minimumValue;
            this.mMaximumNumericValue = maximumValue;
            this.mAreNumericConstraintsValidated = true;

            return;
        }

        /// <summary>
        /// Common lead-in for value errors raised while checking a property value.
        /// </summary>
        private string Preamble()
        {
            return ("Invalid value for Property defined by " + this.SafeDisplayNameSuffixed);
        }

        /// <summary>
        /// Checks one decimal against range, finiteness, scale and precision. Precision counts the
        /// digits of the integer part, minus one for a leading minus sign, plus the value's scale.
        /// Example: -123.45 has integer part "-123", which gives 3 digits, plus scale 2, so 5 in
        /// total: it passes precision 5 and fails precision 4. A value such as 0.5 counts its
        /// leading zero as one digit.
        /// </summary>
        private void AssertValidDecimalRangeAndValue(SpcfDecimal decimalValue, int scaleConstraint, int precisionConstraint)
        {
            if (mHasMinimumOrMaximumConstraint)
            {
                // The value is passed as its own display object, so range errors show the decimal
                // itself.
                AssertValidRangeForDecimal(decimalValue, decimalValue);
            }

            string decimalValueString = decimalValue.ToString();

            if (decimalValueString.Equals("-Infinity") || decimalValueString.Equals("Infinity") || decimalValueString.Equals("NAN"))
            {
                throw new SpcfArgumentOutOfRangeException
                    (Preamble() + "Property Value, ", decimalValue + ", is infinite or not a number");
            }
            int scale = decimalValue.Scale;
            if (scale > scaleConstraint)
            {
                throw new SpcfArgumentOutOfRangeException
                    (this.SafeDisplayNameSuffixed + "Property Value ", decimalValue + " scale " + scale + " greater than scale constraint " + scaleConstraint);
            }

            int integerPartPrecision = decimalValue.IntegerPart.ToString().Length;
            if (decimalValue.Sign == -1L)
            {
                integerPartPrecision--; /* Minus sign. */
            }
            if ((integerPartPrecision + scale) > precisionConstraint)
            {
                throw new SpcfArgumentOutOfRangeException
                    (Preamble() + "Property Value ", decimalValue + " integer-part digits " + integerPartPrecision + " plus scale digits " + scale + " greater than precision constraint " + precisionConstraint);
            }
        }

        /// <summary>
        /// Compares the value with each bound that exists. A missing bound is skipped, so only a
        /// minimum, only a maximum, or both may apply.
        /// </summary>
        private void AssertValidRangeForDecimal(object propertyValue, SpcfDecimal decimalValue)
        {
            if ((mMinimumNumericValue != null)
                && (decimalValue.CompareTo(mMinimumNumericValue) < 0))
            {
                throw new SpcfArgumentOutOfRangeException
                    (Preamble() + "Property Value ", propertyValue + " less than minimum value");
            }
            if ((mMaximumNumericValue != null)
                && (decimalValue.CompareTo(mMaximumNumericValue) > 0))
            {
                throw new SpcfArgumentOutOfRangeException
                    (Preamble() + "Property Value ", propertyValue + " greater than than maximum value");
            }
            return;
        }

        /// <summary>
        /// For Integer and Long properties the bounds were parsed from whole numbers, so comparing
        /// against their integer parts loses nothing. Example: with minimum 10, a value of 9 throws
        /// and 10 passes.
        /// </summary>
        private void AssertValidRangeForLong(object propertyValue, long longValue)
        {
            if ((mMinimumNumericValue != null)
                && (longValue < mMinimumNumericValue.IntegerPart))
            {
                throw new SpcfArgumentOutOfRangeException
                    (Preamble() + "Property Value ", propertyValue + " less than minimum value");
            }
            if ((mMaximumNumericValue != null)
                && (longValue > mMaximumNumericValue.IntegerPart))
            {
                throw new SpcfArgumentOutOfRangeException
                    (Preamble() + "Property Value ", propertyValue + " greater than than maximum value");
            }
            return;
        }

        /// <summary>
        /// Checks a runtime value against this definition. It needs ResolveActualType and,
        /// depending on the type, the length, pattern or numeric steps done. Null is rejected for
        /// primitive and required properties. Built-in types require the exact runtime type and
        /// then apply their range and format checks. Any other actual type is checked by
        /// assignability of the value's type, or of the element type for a collection. A dynamic
        /// single-valued Data Entity relation must also be an instance of the target entity type or
        /// of one of its specializations.
        /// </summary>
        public virtual void AssertValidValue(object propertyValue)
        {
            System.Type actualType = ActualType;

            // A null value on a nullable, non-required property passes without further checks.
            if (propertyValue == null)
            {
                if (!IsNullable())
                {
                    throw new SpcfModelConstraintException(Preamble() + "value is null but Property is not nullable");
                }
                if (IsRequired())
                {
                    throw new SpcfModelConstraintException(Preamble() + "value is null but Property is required");
                }
            }
            else
            {
                System.Type propertyValueType = propertyValue.GetType();
                if (actualType == typeof(System.String))
                {
                    if (propertyValueType != typeof(System.String))
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value " + propertyValue + " is not a string");
                    }
                    string stringValue = (string)propertyValue;
                    // The length check uses the Length property. Error messages show the value in
                    // full only when it is shorter than the display cut-off.
                    if (HasLengthConstraint() && (stringValue.Length > Length))
                    {
                        if (stringValue.Length < MaximumStringValueDisplayLength)
                        {
                            throw new SpcfModelConstraintException(Preamble() +
                                                       "string value '" + stringValue + "' is longer than maximum allowed length " + Length);
                        }
                        else
                        {
                            throw new SpcfModelConstraintException(Preamble() +
                                                       "string value '" + stringValue.Substring(0, MaximumStringValueDisplayLength - 1) + "...' is longer than maximum allowed length " + Length);
                        }
                    }
                    // The pattern is null when none was configured, and then no pattern check
                    // runs. Otherwise the value passes when Find reports a match.
                    SpcfPattern regexp = CompiledRegularExpression;
                    if (regexp != null
                        && !regexp.Matcher(stringValue).Find())
                    {
                        if (stringValue.Length < MaximumStringValueDisplayLength)
                        {
                            throw new SpcfModelConstraintException(Preamble()
                                                       + "string value '" + stringValue + "' does not match regular-expression constraint '" + regexp.Regex + "'");
                        }
                        else
                        {
                            throw new SpcfModelConstraintException(Preamble()
                                                       + "string value '" + stringValue.Substring(0, MaximumStringValueDisplayLength - 1) + "' does not match regular-expression constraint '" + regexp.Regex + "'");
                        }
                    }
                }
                else if (actualType == typeof(System.Boolean))
                {
                    if ((propertyValueType != typeof(System.Boolean))
                        && (propertyValueType != typeof(System.Boolean)))
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value " + propertyValue + " is not a boolean");
                    }
                }
                else if (actualType == typeof(System.Int32))
                {
                    // The value must be boxed exactly as Int32; a long or short holding the same
                    // number fails the type check. The unboxed int then widens to long for the
                    // range check.
                    if ((propertyValueType != typeof(System.Int32))
                        && (propertyValueType != typeof(System.Int32)))
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value " + propertyValue + " is not an integer");
                    }
                    if (mHasMinimumOrMaximumConstraint)
                    {
                        AssertValidRangeForLong(propertyValue, (int)propertyValue);
                    }
                }
                else if (actualType == typeof(System.Int64))
                {
                    if ((propertyValueType != typeof(System.Int64))
                        && (propertyValueType != typeof(System.Int64)))
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value " + propertyValue + " is not a long");
                    }
                    if (mHasMinimumOrMaximumConstraint)
                    {
                        AssertValidRangeForLong(propertyValue, (long)propertyValue);
                    }
                }
                else if (actualType == typeof(System.Double))
                {
                    if ((propertyValueType != typeof(System.Double))
                        && (propertyValueType != typeof(System.Double)))
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value " + propertyValue + " is not a double");
                    }
                    // Infinity and NaN are rejected before the range check, because they cannot be
                    // turned into a decimal for comparison.
                    double doubleValue = (double)propertyValue;
                    if (System.Double.IsInfinity(doubleValue))
                    {
                        throw new SpcfArgumentOutOfRangeException
                            (this.SafeDisplayNameSuffixed + "Property Value", propertyValue + " is infinite");
                    }
                    if (System.Double.IsNaN(doubleValue))
                    {
                        throw new SpcfArgumentOutOfRangeException
                            (this.SafeDisplayNameSuffixed + "Property Value", propertyValue + " is not a number");
                    }
                    if (mHasMinimumOrMaximumConstraint)
                    {
                        SpcfDecimal decimalValue = SpcfDecimal.CreateInstance(doubleValue);
                        AssertValidRangeForDecimal(propertyValue, decimalValue);
                    }
                }
                else if (actualType == typeof(SpcfMoney))
                {
                    // A value that cannot be cast to SpcfDecimal is reported as a type mismatch.
                    // Money values get only the range check, not the scale and precision checks
                    // that SpcfDecimal values get.
                    SpcfDecimal moneyValue = null;
                    try
                    {
                        moneyValue = (SpcfDecimal)propertyValue;
                    }
                    catch (System.InvalidCastException)
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value " + propertyValue + " is not an SpcfMoney");
                    }
                    if (mHasMinimumOrMaximumConstraint)
                    {
                        AssertValidRangeForDecimal(propertyValue, moneyValue);
                    }
                }
                else if (actualType == typeof(SpcfDecimal))
                {
                    SpcfDecimal decimalValue = null;
                    try
                    {
                        decimalValue = (SpcfDecimal)propertyValue;
                    }
                    catch (System.InvalidCastException)
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value " + propertyValue + " is not an SpcfDecimal");
                    }
                    // Uses the Scale and Precision properties directly. Validation forces these to
                    // be set only for Decimal and ItemizableDecimal types.
                    AssertValidDecimalRangeAndValue(decimalValue, Scale, Precision);
                }
                else if (actualType == typeof(SpcfItemizableDecimal))
                {
                    SpcfItemizableDecimal itemizableDecimalValue = null;
                    try
                    {
                        itemizableDecimalValue = (SpcfItemizableDecimal)propertyValue;
                    }
                    catch (System.InvalidCastException)
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value " + propertyValue + " is not an SpcfItemizableDecimal");
                    }
                    int scale = Scale;
                    int precision = Precision;
                    // Both the original amount and, when itemized, every item amount must each
                    // satisfy range, scale and precision on their own.
                    AssertValidDecimalRangeAndValue(itemizableDecimalValue.OriginalValue, scale, precision);
                    if (itemizableDecimalValue.IsItemized())
                    {
                        ISpcfIterator<SpcfItem> iterator = itemizableDecimalValue.Iterator;
                        while (iterator.HasNext())
                        {
                            SpcfItem itemizableDecimalPart = iterator.Next();
                            AssertValidDecimalRangeAndValue(itemizableDecimalPart.Amount, scale, precision);
                        }
                    }
                }
                else
                {
                    // For collections the element type comes from the runtime type parameters of
                    // the collection instance. Maps use their second parameter and require string
                    // keys. Non-collections use the value's own runtime type. The property's
                    // actual type must be assignable from that element type.
                    System.Type collectionType = CollectionType;

                    SpcfClass elementType = null;
                    if (collectionType != null)
                    {
                        SpcfClass[] typeParams = null;
                        if ((collectionType == typeof(ISpcfDataList<>)) || (collectionType == typeof(ISpcfTaggedValueDataList<>)))
                        {
                            if (!(propertyValue is ISpcfNonGenericDataList))
                            {
                                throw new SpcfTypeMismatchException(Preamble() + "type is data list but value " + propertyValue + " is not a data list");
                            }

                            ISpcfNonGenericDataList dataList = (ISpcfNonGenericDataList)propertyValue;
                            typeParams = dataList.TypeParams;
                            if ((typeParams == null)
                                || (typeParams.Length < 1))
                            {
                                throw new SpcfIllegalArgumentException(Preamble() + "value is a data list, but type of T is not set");
                            }
                            elementType = dataList.TypeParams[0];
                        }
                        else if ((collectionType == typeof(ISpcfDataSet<>)) || (collectionType == typeof(ISpcfTaggedValueDataSet<>)))
                        {
                            if (!(propertyValue is ISpcfNonGenericDataSet))
                            {
                                throw new SpcfTypeMismatchException(Preamble() + "type is data set but value " + propertyValue + " is not a data set");
                            }

                            ISpcfNonGenericDataSet dataSet = (ISpcfNonGenericDataSet)propertyValue;
                            typeParams = dataSet.TypeParams;
                            if ((typeParams == null)
                                || (typeParams.Length < 1))
                            {
                                throw new SpcfIllegalArgumentException(Preamble() + "value is a data set, but type of T is not set");
                            }
                            elementType = dataSet.TypeParams[0];
                        }
                        else
                        {
                            if (!(propertyValue is ISpcfNonGenericDataMap))
                            {
                                throw new SpcfTypeMismatchException(Preamble() + "type is data map but value " + propertyValue + " is not a data map");
                            }

                            ISpcfNonGenericDataMap dataMap = (ISpcfNonGenericDataMap)propertyValue;
                            typeParams = dataMap.TypeParams;
                            if ((typeParams == null)
                                || (typeParams.Length != 2))
                            {
                                throw new SpcfIllegalArgumentException(Preamble() + "value is a data map, but types of TKey and/or TVal are not set");
                            }

                            elementType = dataMap.TypeParams[1];

                            if (dataMap.TypeParams[0].EncapsulatedType != typeof(string))
                            {
                                throw new SpcfIllegalArgumentException(Preamble() + "value is a string-keyed data map, but type of TKey is not string");
                            }
                        }
                    }
                    else
                    {
                        elementType = SpcfClass.CreateInstance(propertyValueType);
                    }

                    if (!mPortableActualType.IsAssignableFrom(elementType))
                    {
                        throw new SpcfTypeMismatchException(Preamble() + "value of type '" + elementType.FullName + "' is not the same type as the Property, nor a subclass of the type of the Property");
                    }

                    if (IsDynamic())
                    {
                        if (IsRelation()
                            && IsDataEntity()
                            && !IsCollection())
                        {
                            // Walks the value's own entity type and then its Specializes chain.
                            // The value is accepted and the method returns as soon as one equals
                            // this property's EntityType; if the chain ends without a match, it
                            // throws.
                            SpcfAbstractEntityType entityTypeOrAncestorForAssert = this.EntityType;
                            SpcfEntity actualEntityValue = (SpcfEntity)propertyValue;
                            SpcfAbstractEntityType instanceDefinitionAncestor = actualEntityValue.EntityCommon.InstanceDefinition;
                            do
                            {
                                if (entityTypeOrAncestorForAssert.Equals(instanceDefinitionAncestor))
                                {
                                    return;
                                }
                                instanceDefinitionAncestor = instanceDefinitionAncestor.Specializes;
                            } while (instanceDefinitionAncestor != null);

                            throw new SpcfTypeMismatchException(Preamble() + actualEntityValue.SafeDisplayName + " cannot be assigned to Property of type " + entityTypeOrAncestorForAssert.SafeDisplayName);
                        }
                    }
                }
            }


            return;
        }

        /// <summary>
        /// Assigns the three storage indexes once the lookup name, and so the kind, are known.
        /// BitsIndex is the position minus the extension offset. PropertyIndex adds a fixed
        /// per-kind offset: none for Standard, then 10000000, 20000000 and 30000000. The index must
        /// be non-negative and can be set only once.
        /// </summary>
        internal virtual void SetPropertyIndex
            (int propertyIndex, int extensionPropertiesOffset, SpcfPropertyDefinition extendsPropertyDefinition)
        {
            AssertModifiable("Property Index");

            if (propertyIndex < 0)
            {
                throw new SpcfArgumentOutOfRangeException(SafeDisplayNameSuffixed + "Property Index", propertyIndex.ToString());
            }

            if (mIsPropertyIndexSet)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Property Index", mPropertyIndex, propertyIndex);
            }

            if (this.mLookupName == null)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Lookup Name or Kind");
            }

            mBitsIndex = propertyIndex - extensionPropertiesOffset;

            if (mKind == SpcfEntityEnumerations.SpcfPropertyKind.Standard)
            {
                this.mPropertyIndex = propertyIndex;
            }

            if (mKind == SpcfEntityEnumerations.SpcfPropertyKind.Extension)
            {
                this.mPropertyIndex = propertyIndex + SpcfAbstractPropertyDefinition.PropertiesIndexOffsetStepSize;
            }
            else if (mKind == SpcfEntityEnumerations.SpcfPropertyKind.CustomField)
            {
                this.mPropertyIndex = propertyIndex + 20000000;
            }
            else if (mKind == SpcfEntityEnumerations.SpcfPropertyKind.DynamicSpecialization)
            {
                this.mPropertyIndex = propertyIndex + 30000000;
            }

            // Standard properties get an objects-array slot only at or beyond TotalProperties;
            // with TotalProperties T, index T+3 gets slot 3, and lower indexes keep -1. For other
            // kinds with an extends property, names are compared ordinally. Example: offset 10,
            // index 12, extends name "b": name "a" gets slot 2 and name "c" gets slot 1. An equal
            // name leaves -1.
            if (Kind == SpcfEntityEnumerations.SpcfPropertyKind.Standard)
            {
                if (propertyIndex >= SpcfEntity.SpcfEntityPropertyId.TotalProperties)
                {
                    this.mObjectsArrayIndex = propertyIndex - SpcfEntity.SpcfEntityPropertyId.TotalProperties;
                }
            }
            else
            {
                if (extendsPropertyDefinition != null)
                {
                    int differentiator = String.CompareOrdinal(this.Name, extendsPropertyDefinition.Name);
                    if (differentiator < 0)
                    {
                        this.mObjectsArrayIndex = (propertyIndex - extensionPropertiesOffset);
                    }
                    else if (differentiator > 0)
                    {
                        this.mObjectsArrayIndex = (propertyIndex - extensionPropertiesOffset) - 1;
                    }
                }
                else
                {
                    this.mObjectsArrayIndex = propertyIndex;
                }
            }

            mIsPropertyIndexSet = true;

            return;
        }

        #endregion Internal Methods

        #region Internal (Package) Methods

        /// <summary>
        /// True only when all seven checked steps have finished. Model-element type, relation type,
        /// direction and role name are not tested directly.
        /// </summary>
        internal virtual bool IsValidated()
        {
            return (mIsNameValidated
                    && mIsTypeStringValidated
                    && mIsLengthValidated
                    && mIsRegularExpressionValidated
                    && mAreNumericConstraintsValidated
                    && mAreRelationCharacteristicsValidated
                    && mAreMultiplicityBoundsValidated);
        }

        /// <summary>
        /// Runs each unfinished step in an order that meets their dependencies: relation
        /// characteristics read the model-element, relation-type and direction flags, and the
        /// bounds check reads the composition flags. Finished steps are skipped, so after a failure
        /// a repeat call resumes at the failing step. It does not resolve the lookup name, admin
        /// flag, actual type, collection type or relation partner.
        /// </summary>
        internal virtual void Validate()
        {
            if (!mIsNameValidated)
            {
                ValidateName();
            }
            if (!mIsTypeStringValidated)
            {
                ValidateTypeString();
            }
            if (!mIsLengthValidated)
            {
                ValidateLength();
            }
            if (!mIsRegularExpressionValidated)
            {
                ValidateRegularExpression();
            }
            if (!mAreNumericConstraintsValidated)
            {
                ValidateNumericConstraints();
            }

            if (!mIsModelElementTypeValidated)
            {
                ValidateModelElementType();
            }
            if (!mIsRelationTypeValidated)
            {
                ValidateRelationType();
            }

            if (!mIsRelationDirectionValidated)
            {
                ValidateRelationDirection();
            }

            if (!mIsRoleNameValidated)
            {
                ValidateRoleName();
            }

            if (!mAreRelationCharacteristicsValidated)
            {
                ValidateRelationCharacteristics();
            }

            if (!mAreMultiplicityBoundsValidated)
            {
                ValidateMultiplicityBounds();
            }

            return;
        }

        #endregion Internal (Package) Methods

        #region Public Getters and Setters

        public virtual string Name
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Name);
                return this.mName;
            }
            // While no name is stored, any value, even null, is accepted. Once one is stored, only
            // the same string can be written again: null throws argument-null and a different
            // string throws already-set. The same write-once pattern is used by the other string
            // setters below.
            internal set
            {
                AssertModifiable("Name");

                if (this.mName != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "name");
                    }
                    else if (String.CompareOrdinal(this.mName, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Name", this.mName, value);
                    }
                }
                this.mName = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Name);

                return;
            }
        }

        /// <summary>
        /// Returns the name without the load-skip assertion, for internal callers that must not
        /// throw.
        /// </summary>
        internal virtual string RawName
        {
            get
            {
                return this.mName;
            }
        }

        public virtual string LookupName
        {
            get
            {
                if (!IsLookupNameSet())
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Lookup Name");
                }
                return this.mLookupName;
            }
        }

        /// <summary>
        /// Throws until SetLookupName has succeeded, even when an invalid kind was stored by a
        /// failed call.
        /// </summary>
        public virtual SpcfEntityEnumerations.SpcfPropertyKind Kind
        {
            get
            {
                if (this.mLookupName == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Kind");
                }
                return (this.mKind);
            }
        }

        public virtual bool Required
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Required);
                return mIsRequired;
            }
            // A bool cannot show "unset" through null, so the setter checks the EntityCommon
            // tracking instead. Writing the same value again passes; writing a different value
            // after the first write throws. Calculated, Persistent, the bounds, Length, Scale and
            // Precision follow the same rule.
            internal set
            {
                AssertModifiable("Is Required");

                if (IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Required)
                    && (value != mIsRequired))
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Required",
                                                              mIsRequired, value);
                }
                this.mIsRequired = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Required);

                return;
            }
        }

        /** <returns>Whether this Property value is calculated or not</returns>
         */
        public virtual bool Calculated
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculated);
                return mIsCalculated;
            }
            internal set
            {
                AssertModifiable("Is Calculated");

                if (IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculated)
                    && (value != mIsCalculated))
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Calculated",
                                                              mIsCalculated, value);
                }
                this.mIsCalculated = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculated);

                return;
            }
        }

        /** <returns>Whether this Property value is persistent or not</returns>
         */
        public virtual bool Persistent
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Persistent);
                return mIsPersistent;
            }
            internal set
            {
                AssertModifiable("Is Persistent");

                if (IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Persistent)
                    && (value != mIsPersistent))
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Persistent",
                                                              mIsPersistent, value);
                }
                this.mIsPersistent = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Persistent);

                return;
            }
        }

        public virtual string TypeString
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.TypeString);
                return this.mTypeString;
            }
            internal set
            {
                AssertModifiable("Type String");

                if (this.mTypeString != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "typeString");
                    }
                    else if (String.CompareOrdinal(this.mTypeString, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Type String", this.mTypeString, value);
                    }
                }
                this.mTypeString = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.TypeString);

                return;
            }
        }

        /// <summary>
        /// Returns the type string without the load-skip assertion. Length, pattern and
        /// multiplicity validation compare against this value.
        /// </summary>
        internal virtual string RawTypeString
        {
            get
            {
                return this.mTypeString;
            }
        }

        /// <summary>
        /// These three model and assembly getters throw until ValidateTypeString has run.
        /// </summary>
        public virtual string AssemblyName
        {
            get
            {
                if (!mIsTypeStringValidated)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Assembly Name");
                }

                return this.mAssemblyName;
            }
        }

        public virtual string SimpleModelName
        {
            get
            {
                if (!mIsTypeStringValidated)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Simple Model Name");
                }

                return this.mSimpleModelName;
            }
        }

        public virtual string FullModelName
        {
            get
            {
                if (!mIsTypeStringValidated)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Full Model Name");
                }

                return this.mFullModelName;
            }
        }

        public virtual System.Type ActualType
        {
            get
            {
                if (mActualType == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Actual Type");
                }

                return this.mActualType;
            }
        }

        /// <summary>
        /// Null for non-dynamic or non-primitive properties, and an exception before
        /// ResolveActualType has run.
        /// </summary>
        public virtual object DefaultValue
        {
            get
            {
                if (mActualType == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Default Value");
                }

                return this.mDefaultValue;
            }
        }

        /// <summary>
        /// Null once resolution finds no collection, and an exception before resolution.
        /// </summary>
        public virtual System.Type CollectionType
        {
            get
            {
                if (!mIsCollectionTypeResolved)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Collection Type");
                }

                return this.mCollectionType;
            }
        }

        public virtual string ModelElementType
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.ModelElementType);
                return this.mModelElementType;
            }
            internal set
            {
                AssertModifiable("Model-element Type");

                if (this.mModelElementType != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "modelElementType");
                    }
                    else if (string.CompareOrdinal(this.mModelElementType, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Model Element Type", this.mModelElementType,
                                                                  value);
                    }
                }
                this.mModelElementType = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.ModelElementType);

                return;
            }
        }

        public virtual string RelationType
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationType);
                return this.mRelationType;
            }
            internal set
            {
                AssertModifiable("Relation Type");

                if (this.mRelationType != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "relationType");
                    }
                    else if (String.CompareOrdinal(this.mRelationType, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Relation Type",
                                                                  this.mRelationType, value);
                    }
                }
                this.mRelationType = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationType);

                return;
            }
        }

        public virtual string RelationDirection
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationDirection);
                return this.mRelationDirection;
            }
            internal set
            {
                AssertModifiable("Relation Direction");

                if (this.mRelationDirection != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "relationDirection");
                    }
                    else if (String.CompareOrdinal(this.mRelationDirection, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Relation Direction",
                                                                  this.mRelationDirection, value);
                    }
                }
                this.mRelationDirection = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationDirection);

                return;
            }
        }

        public virtual string RoleName
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RoleName);
                return this.mRoleName;
            }
            internal set
            {
                AssertModifiable("Role Name");

                if (this.mRoleName != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "roleName");
                    }
                    else if (String.CompareOrdinal(this.mRoleName, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Role Name",
                                                                  this.mRoleName, value);
                    }
                }
                this.mRoleName = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RoleName);

                return;
            }
        }

        public virtual SpcfAbstractEntityType EntityType
        {
            get
            {
                if (!this.mIsEntityTypeSet)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Entity Type");
                }
                return (this.mEntityType);
            }
            // Write-once, and null counts as a set value. Null is refused for Data Entity
            // properties. A non-null type requires a Data Entity property, may be dynamic only
            // when this definition is dynamic, and must share its base type string with this
            // definition. IsDataEntity throws until ValidateModelElementType has run, so the
            // model-element type must be validated before this setter is used.
            internal set
            {
                AssertModifiable("Entity Type");

                if (mIsEntityTypeSet)
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Entity Type", mEntityType, value);
                }

                if (value == null)
                {
                    if (IsDataEntity())
                    {
                        throw new SpcfModelConstraintException
                            (SafeDisplayName + " has model-element type Data Entity, so the type of the Property must be a non-null Entity Type");
                    }
                }
                else
                {
                    if (value.IsDynamic()
                        && !this.IsDynamic())
                    {
                        throw new SpcfModelConstraintException
                            ("Cannot set " + value.SafeDisplayName + " in " + this.SafeDisplayName);
                    }
                    if (!IsDataEntity())
                    {
                        throw new SpcfModelConstraintException
                            (SafeDisplayName + " has non-Data-Entity model-element type, so the type of the Property cannot be a non-null Entity Type");
                    }
                    if (!SpcfEntityNamesAndTypes.AreSameBaseTypeStrings(TypeString, value.TypeString))
                    {
                        throw new SpcfModelConstraintException
                            (SafeDisplayName + " cannot have non-matching " + value.SafeDisplayName);
                    }
                }

                this.mEntityType = value;

                this.mIsEntityTypeSet = true;

                return;
            }
        }

        /// <summary>
        /// Throws until ResolveRelationPartner has run. After that it may still return null for
        /// non-bidirectional properties.
        /// </summary>
        public virtual SpcfAbstractPropertyDefinition RelationPartner
        {
            get
            {
                if (!this.mIsRelationPartnerSet)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Relation Partner");
                }
                return (this.mRelationPartner);
            }
        }

        public virtual long MultiplicityLowerBound
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityLowerBound);

                return this.mMultiplicityLowerBound;
            }
            // Write-once by tracked state rather than by value. Ranges and cross-checks are left
            // to ValidateMultiplicityBounds.
            internal set
            {
                AssertModifiable("Multiplicity Lower Bound");

                if (IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityLowerBound)
                    && (value != mMultiplicityLowerBound))
                {
                    throw new SpcfPropertyAlreadySetException
                        (SafeDisplayNameSuffixed + "Multiplicity Lower Bound", this.mMultiplicityLowerBound, value);
                }

                this.mMultiplicityLowerBound = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityLowerBound);

                return;
            }
        }

        public virtual long MultiplicityUpperBound
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityUpperBound);

                return this.mMultiplicityUpperBound;
            }
            internal set
            {
                AssertModifiable("Multiplicity Upper Bound");

                if (IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityUpperBound)
                    && (value != mMultiplicityUpperBound))
                {
                    throw new SpcfPropertyAlreadySetException
                        (SafeDisplayNameSuffixed + "Multiplicity Upper Bound", this.mMultiplicityUpperBound, value);
                }

                this.mMultiplicityUpperBound = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityUpperBound);

                return;
            }
        }

        public virtual int Length
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Length);
                return this.mLength;
            }
            internal set
            {
                AssertModifiable("Length");

                if (IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Length)
                    && (value != mLength))
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Length",
                                                              mLength, value);
                }
                this.mLength = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Length);

                return;
            }
        }

        public virtual string RegularExpression
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RegularExpression);
                return this.mRegularExpression;
            }
            internal set
            {
                AssertModifiable("Regular Expression");

                if (this.mRegularExpression != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "regularExpression");
                    }
                    else if (String.CompareOrdinal(this.mRegularExpression, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Regular Expression", this.mRegularExpression, value);
                    }
                }
                this.mRegularExpression = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RegularExpression);

                return;
            }
        }

        /// <summary>
        /// Null when there is no pattern. Throws until ValidateRegularExpression has run.
        /// </summary>
        public virtual SpcfPattern CompiledRegularExpression
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RegularExpression);

                if (!mIsRegularExpressionValidated)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Regular Expression");
                }

                return this.mCompiledRegularExpression;
            }
        }

        public virtual string MinimumValue
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MinimumValue);
                return this.mMinimumValue;
            }
            internal set
            {
                AssertModifiable("Minimum Value");

                if (this.mMinimumValue != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "minimumValue");
                    }
                    else if (String.CompareOrdinal(this.mMinimumValue, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException
                            (SafeDisplayNameSuffixed + "Minimum Value", this.mMinimumValue, value);
                    }
                }

                this.mMinimumValue = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MinimumValue);

                return;
            }
        }

        /// <summary>
        /// No validated check here: it returns null until ValidateNumericConstraints has parsed a
        /// minimum, and also when no minimum exists.
        /// </summary>
        public virtual SpcfDecimal MinimumValueConstraint
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MinimumValue);
                return mMinimumNumericValue;
            }
        }

        public virtual string MaximumValue
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MaximumValue);
                return this.mMaximumValue;
            }
            internal set
            {
                AssertModifiable("Maximum Value");

                if (this.mMaximumValue != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "maximumValue");
                    }
                    else if (String.CompareOrdinal(this.mMaximumValue, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException
                            (SafeDisplayNameSuffixed + "Maximum Value", this.mMaximumValue, value);
                    }
                }

                this.mMaximumValue = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MaximumValue);

                return;
            }
        }

        /// <summary>
        /// Like MinimumValueConstraint, it returns null both before validation and when no maximum
        /// was given.
        /// </summary>
        public virtual SpcfDecimal MaximumValueConstraint
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MaximumValue);
                return mMaximumNumericValue;
            }
        }

        public virtual int Scale
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Scale);
                return mScale;
            }
            internal set
            {
                AssertModifiable("Scale");

                if (IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Scale)
                    && (value != this.mScale))
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Scale",
                                                              this.mScale, value);
                }
                this.mScale = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Scale);

                return;
            }
        }

        public virtual int Precision
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Precision);
                return mPrecision;
            }
            internal set
            {
                AssertModifiable("Precision");

                if (IsSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Precision)
                    && (value != mPrecision))
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Precision",
                                                              mPrecision, value);
                }
                this.mPrecision = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Precision);

                return;
            }
        }

        /// <summary>
        /// Write-once string like the others. This class stores it without any further checks.
        /// </summary>
        public virtual string Calculation
        {
            get
            {
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculation);
                return this.mCalculation;
            }
            internal set
            {
                AssertModifiable("Calculation");

                if (this.mCalculation != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "calculation");
                    }
                    else if (String.CompareOrdinal(this.mCalculation, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Calculation",
                                                                  this.mCalculation, value);
                    }
                }
                this.mCalculation = value;
                TrackSharedQueryableMetamodelPropertySet(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculation);

                return;
            }
        }

        /// <summary>
        /// Includes the per-kind offset added by SetPropertyIndex. Throws until that method has
        /// run.
        /// </summary>
        internal virtual int PropertyIndex
        {
            get
            {
                if (!this.mIsPropertyIndexSet)
                {
                    throw new SpcfNotInitializedException
                        (this.SafeDisplayNameSuffixed + "Property index (was Metadata Cache initialized?)");
                }

                return this.mPropertyIndex;
            }
        }

        /// <summary>
        /// Position minus the extension offset, as computed by SetPropertyIndex. Throws until that
        /// method has run.
        /// </summary>
        internal virtual int BitsIndex
        {
            get
            {
                if (!this.mIsPropertyIndexSet)
                {
                    throw new SpcfNotInitializedException
                        (this.SafeDisplayNameSuffixed + "Bits index (was Metadata Cache initialized?)");
                }

                return this.mBitsIndex;
            }
        }

        /// <summary>
        /// May legitimately be -1 even after SetPropertyIndex: for a Standard property below
        /// TotalProperties, or for a non-standard property with the same name as its extends
        /// property.
        /// </summary>
        internal virtual int ObjectsArrayIndex
        {
            get
            {
                if (!this.mIsPropertyIndexSet)
                {
                    throw new SpcfNotInitializedException
                        (this.SafeDisplayNameSuffixed + "Objects array index (was Metadata Cache initialized?)");
                }

                return (mObjectsArrayIndex);
            }
        }
        #endregion Public Getters and Setters
    }
}
