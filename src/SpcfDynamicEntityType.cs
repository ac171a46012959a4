using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    #region SpcfDynamicEntityType

    /// <summary>The <c>Dynamic Entity Type</c> Entity Type.
    /// </summary>
    /// <remarks>
    ///  <para>
    ///   A Dynamic Entity Type represents a user-defined concrete extension of an Entity Type known as a specialized type.
    ///  </para>
    ///  <para> 
    ///   A Dynamic Entity Type cannot itself be specialized.
    ///  </para>
    /// </remarks>
    /// 
    /// <disclaimer>Warning - Not for External Use</disclaimer>
    ///   
    public class SpcfDynamicEntityType : SpcfAbstractEntityType
    {
        #region Public constants

        /// <summary>
        /// The maximum number of Field Values per Dynamic Entity.
        /// </summary>
        /// 
        public static int MaxFieldValues
        {
            // A fixed limit, enforced outside this class.
            get { return 30; }
        }
    
        /// <summary>
        /// The maximum number of Data Values per Dynamic Entity.
        /// </summary>
        /// 
        public static int MaxDataValues
        {
            get { return 128; }
        }

        #endregion

        #region Dynamic Entity Type identification
        /// <inheritdoc />
        public override bool IsDynamic()
        {
            return true;
        }

        /// <inherit />
        internal override string SafeDisplayName
        {
            get { return GetSafeDisplayName(false); }
        }

        /// <summary>
        /// Build a display name of this Dynamic Entity Type that can be computed in any lifecycle state.
        /// </summary>
        /// 
        /// <param name="forceDebugId">True to include the debug ID even if it is not set.</param>
        /// 
        internal virtual string GetSafeDisplayName(bool forceDebugId)
        {
            var result = "";
            // The customizing or specializing prefix is added only once metadata is initialized,
            // because IsCustomization may not be meaningful before that. This keeps the name
            // computable in any lifecycle state.
            if (SpcfEntityCommon.IsMetadataInitialized())
            {
                if (IsCustomization())
                {
                    result = "Customizing ";
                }
                else
                {
                    result = "Dynamically Specializing ";
                }
            }
            result += "Dynamic Entity Type, Name=\"";
            // Raw fields are read instead of the Name and ModelName getters, because those getters
            // assert the property was not skipped during load and could throw while an error
            // message is being built.
            result += (mName == null ? "<no name>" : mName) + "\", ModelName=\"";
            result += (mModelName == null ? "<no model name>" : mModelName) + "\", ModelVersion=" + mModelVersion + ", MinorVersion=" + mMinorVersion;

            var entityCommon = EntityCommon;
            // With forceDebugId true, the debug ID is appended even when it is not set, as
            // ToString does.
            if (forceDebugId || entityCommon.IsDebugIdSet())
            {
                result += ", debug ID '" + entityCommon.DebugId + "'";
            }
            // Each ID, realm, version and sequence part uses unchecked accessors or an explicit
            // set test, so a partly loaded type can still be described.
            if (entityCommon.IdUnchecked != null)
            {
                result += ", unique ID '" + entityCommon.IdUnchecked.StandardFormatString + "'";
            }
            else
            {
                result += ", <no unique ID>";
            }
            if (entityCommon.IsRealmIdSet())
            {
                result += ", realm ID " + entityCommon.RealmIdUnchecked;
            }
            else
            {
                result += ", <no realm ID>";
            }
            if (entityCommon.IsVersionSet())
            {
                result += ", version " + entityCommon.VersionUnchecked;
            }
            else
            {
                result += ", <no version>";
            }
            if (IsSequenceNumberSet())
            {
                result += ", sequence number " + SequenceNumber;
            }
            else
            {
                result += ", <no sequence number>";
            }
            return result;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return GetSafeDisplayName(true) + ": " + EntityCommon.ToStringProperties();
        }
        #endregion

        #region Realm scoped metadata model
        /// <summary>
        /// The asterisks keep this name apart from user model names, assuming the dynamic model
        /// name syntax rejects them. Every dynamic type built by the constructors and by Customize
        /// is placed in this model.
        /// </summary>
        private const string sRealmScopedMetadataModelName = "*Realm*Scoped*Metadata*";

        /// <summary>
        /// The name of special Model for metadata that is realm-scoped instead of globally-scoped.
        /// </summary>
        /// <remarks>
        /// Each realm in each tenant <em>may</em> have its own Dynamic Entity Type that specializes EntityType in this special model.
        /// </remarks>
        public static string RealmScopedMetadataModelName
        {
            get { return sRealmScopedMetadataModelName; }
        }
        #endregion

        private const int DefaultModelVersion = 0;

        private const int DefaultMinorVersion = 0;

        #region Sequence
        /// <inheritdoc />
        public virtual int SequenceNumber
        {
            get { return mSequenceNumber; }
            internal set
            {
                AssertModifiable("Sequence Number");
                // Sequence numbers are write-once. The unset marker is -1, and any value above -1
                // counts as set, including 0.
                if (IsSequenceNumberSet())
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Sequence Number");
                }
                mSequenceNumber = value;
            }
        }

        /// <summary>
        /// True if the sequence number of this Dynamic Entity Type has been set, else false.
        /// </summary>
        internal virtual bool IsSequenceNumberSet()
        {
            // A negative value assigned by the setter other than -1 would still read as unset, so
            // the property could be assigned again.
            return mSequenceNumber > -1;
        }

        /// <summary>
        /// -1 marks "not set", so that 0 can be a real sequence number.
        /// </summary>
        private int mSequenceNumber = -1;
        #endregion

        #region Cloning
        /// <summary>
        /// Clone the initial state of a Dynamic Property Definition for a cloned defining Dynamic Entity Type.
        /// </summary>
        private static SpcfDynamicPropertyDefinition CloneDynamicPropertyDefinitionInitialState(SpcfDynamicPropertyDefinition originalDynamicPropertyDefinition, SpcfDynamicEntityType clonedDefiningDynamicEntityType, bool setIsLoading)
        {
            var clone = new SpcfDynamicPropertyDefinition();
            if (setIsLoading)
            {
                clone.SetIsLoading();
            }
            clone.DefiningEntityType = clonedDefiningDynamicEntityType;
            clone.Id = originalDynamicPropertyDefinition.Id;
            clone.RealmId = originalDynamicPropertyDefinition.RealmId;
            clone.CreatorId = originalDynamicPropertyDefinition.CreatorId;
            clone.CreatedDate = originalDynamicPropertyDefinition.CreatedDate;
            clone.ModifierId = originalDynamicPropertyDefinition.ModifierId;
            clone.ModifiedDate = originalDynamicPropertyDefinition.ModifiedDate;
            clone.Version = originalDynamicPropertyDefinition.Version;
            clone.Name = originalDynamicPropertyDefinition.Name;
            clone.TypeString = originalDynamicPropertyDefinition.TypeString;
            clone.Required = originalDynamicPropertyDefinition.Required;
            clone.Calculated = originalDynamicPropertyDefinition.Calculated;
            clone.Persistent = originalDynamicPropertyDefinition.Persistent;
            clone.Length = originalDynamicPropertyDefinition.Length;
            clone.RegularExpression = originalDynamicPropertyDefinition.RegularExpression;
            clone.MinimumValue = originalDynamicPropertyDefinition.MinimumValue;
            clone.MaximumValue = originalDynamicPropertyDefinition.MaximumValue;
            clone.Scale = originalDynamicPropertyDefinition.Scale;
            clone.Precision = originalDynamicPropertyDefinition.Precision;
            clone.Calculation = originalDynamicPropertyDefinition.Calculation;
            clone.ModelElementType = originalDynamicPropertyDefinition.ModelElementType;
            clone.RelationType = originalDynamicPropertyDefinition.RelationType;
            clone.RelationDirection = originalDynamicPropertyDefinition.RelationDirection;
            clone.RoleName = originalDynamicPropertyDefinition.RoleName;
            clone.MultiplicityLowerBound = originalDynamicPropertyDefinition.MultiplicityLowerBound;
            clone.MultiplicityUpperBound = originalDynamicPropertyDefinition.MultiplicityUpperBound;
            clone.AdditionalMetadata = originalDynamicPropertyDefinition.AdditionalMetadata;
            clone.DynamicPosition = originalDynamicPropertyDefinition.DynamicPosition;
            return clone;
        }

        /// <summary>
        /// Clone the initial state of this Dynamic Entity Type, including its Dynamic Property Definitions.
        /// </summary>
        /// 
        /// <exception cref="SpcfMetadataInconsistencyException">If a Dynamic Property Definition is not defined by this Dynamic Entity Type.</exception>
        /// 
        internal virtual SpcfDynamicEntityType CloneInitialState(bool setIsLoading)
        {
            // The clone copies only the stored initial state. Validation flags, resolved types and
            // Specializes or Customizes references are not copied, so the clone must be validated
            // and resolved again.
            var clone = new SpcfDynamicEntityType();
            if (setIsLoading)
            {
                clone.SetIsLoading();
            }
            clone.Id = Id;
            clone.RealmId = RealmId;
            clone.CreatorId = CreatorId;
            clone.CreatedDate = CreatedDate;
            clone.ModifierId = ModifierId;
            clone.ModifiedDate = ModifiedDate;
            clone.Version = Version;
            clone.Name = Name;
            clone.ModelName = ModelName;
            clone.ModelVersion = ModelVersion;
            clone.MinorVersion = MinorVersion;
            clone.SpecializesTypeString = SpecializesTypeString;
            clone.CustomizesTypeString = CustomizesTypeString;
            clone.AllowDynamicSpecialization = AllowDynamicSpecialization;
            clone.AdditionalMetadata = AdditionalMetadata;

            var clonedDefinitions = SpcfDataSetFactory.CreateInstance<SpcfDynamicPropertyDefinition>();
            // Only definitions whose defining type equals this type are cloned. Any other back
            // reference means the metadata is inconsistent and aborts the whole clone before it is
            // returned.
            var pdi = PersistentDynamicPropertyDefinitions.Iterator;
            while (pdi.HasNext())
            {
                var pd = pdi.Next();
                var definingEntityType = pd.DefiningEntityType;
                if (definingEntityType == null)
                {
                    throw new SpcfMetadataInconsistencyException(pd.SafeDisplayName + " has null defining Dynamic Entity Type");
                }
                if (!definingEntityType.Equals(this))
                {
                    throw new SpcfMetadataInconsistencyException(pd.SafeDisplayName + " should have defining " + SafeDisplayName + " but instead has " + definingEntityType.SafeDisplayName);
                }
                // Each cloned definition points at the clone rather than at this type, so the
                // clone's definitions pass this same check if it is cloned again.
                clonedDefinitions.Add(CloneDynamicPropertyDefinitionInitialState(pd, clone, setIsLoading));
            }
            clone.PersistentDynamicPropertyDefinitions = clonedDefinitions;
            return clone;
        }
        #endregion

        #region Name
        /// <inheritdoc />
        public virtual string Name
        {
            get
            {
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.Name);
                return mName;
            }
            internal set
            {
                AssertModifiable("Name");
                // Name can be set freely while unset. Afterwards only an ordinally equal value is
                // accepted, and null is rejected, so the name is write-once.
                if (mName != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "name");
                    }
                    if (string.CompareOrdinal(mName, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Name", mName, value);
                    }
                }
                mName = value;
                EntityCommon.TrackQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.Name);
            }
        }

        /// <summary>
        /// Validate name of this Dynamic Entity Type.
        /// </summary>
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal virtual void ValidateName()
        {
            AssertModifiable("Name");
        
            EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.Name);

            // Already validated?
            if (mIsNameValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Name");
            }

            // Type name assigned during this instantiation?
            if (mName == null)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Name");
            }

            // Matches syntax for Dynamic Property names?
            if (!SpcfEntityNamesAndTypes.IsValidDynamicPropertyName(mName))
            {
                throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Name does not match syntax for Dynamic Property names: '" + SpcfEntityNamesAndTypes.DynamicPropertyNamePatternString + "'");
            }

            // Flag indicating validated
            mIsNameValidated = true;
        }
        
        // Name of this Dynamic Entity Type.
        private string mName;

        // True if this Dynamic Entity Type's Name has already been validated, else false.
        private bool mIsNameValidated;
        #endregion

        #region Model name
        /// <inheritdoc />
        public override string ModelName
        {
            get
            {
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.ModelName);
                return mModelName;
            }
            internal set
            {
                AssertModifiable("Model Name");
                if (mModelName != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "modelName");
                    }
                    if (string.CompareOrdinal(mModelName, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Model Name", mModelName, value);
                    }
                }
                mModelName = value;
                EntityCommon.TrackQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.ModelName);
            }
        }

        /// <inheritdoc />
        public override string SimpleModelName
        {
            get { return ModelName; }
        }

        /// <inheritdoc />
        public override string FullModelName
        {
            get
            {
                if (!IsTypeStringValidated())
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Full Model Name");
                }
                return mVersionedModelName;
            }
        }

        /// <inheritdoc />
        public override string AssemblyName
        {
            // Dynamic types have no assembly of their own.
            get { return null; }
        }
        
        /// <summary>
        /// Validate model name of this Dynamic Entity Type.
        /// </summary>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal virtual void ValidateModelName()
        {
            AssertModifiable("Model Name");

            EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.ModelName);

            // Already validated?
            if (mIsModelNameValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "ModelName");
            }

            // Model name assigned during this instantiation?
            if (mModelName == null)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Model Name");
            }

            // Model name matches syntax for Dynamic Entity Type model names?
            if (!SpcfEntityNamesAndTypes.IsValidDynamicModelName(mModelName))
            {
                throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Model name does not match syntax for Dynamic Entity Type model names: '" + SpcfEntityNamesAndTypes.DynamicModelNamePatternString + "'");
            }

            // Flag indicating validated
            mIsModelNameValidated = true;
        }
        
        // Original model name of this Dynamic Entity Type.
        private string mModelName;

        // True if this Dynamic Entity Type's ModelName has already been validated, else false.
        private bool mIsModelNameValidated;
        #endregion

        #region Model version
        /// <inheritdoc />
        public override int ModelVersion
        {
            get
            {
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.ModelVersion);
                return mModelVersion;
            }
            internal set
            {
                AssertModifiable("Model Version");
                var entityCommon = EntityCommon;
                // Unlike the string properties, an int has no null state. Whether a value was set
                // is therefore tracked through EntityCommon, and a re-set to the same value is
                // allowed.
                if (entityCommon.IsQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.ModelVersion) && mModelVersion != value)
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Model Version", mModelVersion, value);
                }
                mModelVersion = value;
                entityCommon.TrackQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.ModelVersion);
            }
        }
        
        /// <summary>
        /// Validate model version of this Dynamic Entity Type.
        /// </summary>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal virtual void ValidateModelVersion()
        {
            AssertModifiable("Model Version");

            var entityCommon = EntityCommon;
            entityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.ModelVersion);

            // Already validated?
            if (mIsModelVersionValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Model Version");
            }

            // Model version assigned during this instantiation?
            if (!entityCommon.IsQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.ModelVersion))
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Model Version");
            }

            // Model version is valid number? Model version less than zero not valid.
            if (mModelVersion < 0)
            {
                throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "model version " + mModelVersion + " is less than zero");
            }

            // Flag indicating validated
            mIsModelVersionValidated = true;
        }

        // Original model version of this Dynamic Entity Type.
        private int mModelVersion;

        // True if this Dynamic Entity Type's ModelVersion has already been validated, else false.
        private bool mIsModelVersionValidated;

        #endregion

        #region Minor version
        /// <inheritdoc />
        public override int MinorVersion
        {
            get
            {
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.MinorVersion);
                return mMinorVersion;
            }
            internal set
            {
                AssertModifiable("Minor Version");
                var entityCommon = EntityCommon;
                if (entityCommon.IsQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.MinorVersion) && mMinorVersion != value)
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Minor Version", mMinorVersion, value);
                }
                mMinorVersion = value;
                entityCommon.TrackQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.MinorVersion);
            }
        }
    
        /// <summary>
        /// Validate minor version of this Dynamic Entity Type.
        /// </summary>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal virtual void ValidateMinorVersion()
        {
            AssertModifiable("Minor Version");

            var entityCommon = EntityCommon;
            entityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.MinorVersion);

            // Already validated?
            if (mIsMinorVersionValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Minor Version");
            }

            // Minor version assigned during this instantiation?
            if (!entityCommon.IsQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.MinorVersion))
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Minor Version");
            }

            // Minor version is valid number? Minor version less than zero not valid.
            if (mMinorVersion < 0)
            {
                throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "minor version " + mMinorVersion + " is less than zero");
            }

            // Flag indicating validated
            mIsMinorVersionValidated = true;
        }

        // Original minor version of this Dynamic Entity Type.
        private int mMinorVersion;

        // True if this Dynamic Entity Type's MinorVersion has already been validated, else false.
        private bool mIsMinorVersionValidated;
        #endregion

        #region Type string
        /// <inheritdoc />
        public override string TypeString
        {
            get
            {
                if (!IsTypeStringValidated())
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Type String");
                }
                return mTypeString;
            }
            internal set
            {
                // The type string is never assigned directly. It is always derived from Name,
                // ModelName and ModelVersion in ValidateTypeString.
                throw new SpcfModelConstraintException("Cannot set type string in " + SafeDisplayName);
            }
        }

        /// <inheritdoc />
        internal override string RawTypeString
        {
            // Unlike TypeString, this returns the field without the validation check, so it may be
            // null before validation.
            get { return mTypeString; }
        }

        /// <inheritdoc />
        public override string UnversionedTypeString
        {
            get
            {
                if (!IsTypeStringValidated())
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Unversioned Type String");
                }
                return mUnversionedTypeString;
            }
        }

        /// <summary>
        /// Validate type string of this Dynamic Entity Type.
        /// </summary>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal override void ValidateTypeString()
        {
            // The three validations must each succeed in this order, and each may run only once
            // per instance. Calling ValidateTypeString twice therefore fails in ValidateName with
            // an already-set error.
            ValidateName();
            ValidateModelName();
            ValidateModelVersion();

            mTypeString = SpcfEntityNamesAndTypes.CreateFullDynamicTypeName(Name, ModelName, ModelVersion);
            mUnversionedTypeString = SpcfEntityNamesAndTypes.CreateUnversionedFullDynamicTypeName(Name, ModelName);
            mVersionedModelName = SpcfEntityNamesAndTypes.CreateVersionedDynamicModelName(ModelName, ModelVersion);
            // MinorVersion is read but not validated here, so a negative minor version still
            // produces a minor-versioned name unless ValidateMinorVersion runs separately.
            mMinorVersionedTypeString = SpcfEntityNamesAndTypes.CreateMinorVersionedFullDynamicTypeName(Name, ModelName, ModelVersion, MinorVersion);

            // The flag is set last so that a failure in any step leaves TypeString, FullModelName
            // and related getters throwing not-initialized.
            mIsTypeStringValidated = true; // final action when successful for typestring validation of a Dynamic Entity Type
        }

        /// <inheritdoc />
        internal override bool IsTypeStringValidated()
        {
            return mIsTypeStringValidated;
        }

        /// <inheritdoc />
        public override string MinorVersionedTypeName()
        {
            if (!IsTypeStringValidated())
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Minor-versioned Type Name");
            }
            return mMinorVersionedTypeString;
        }

        // Full type string of this Dynamic Entity Type, built from Name, ModelName and ModelVersion.
        private string mTypeString;

        // Type string built from Name and ModelName, without the ModelVersion.
        private string mUnversionedTypeString;

        // Type string built from Name, ModelName, ModelVersion and MinorVersion.
        private string mMinorVersionedTypeString;

        // Model name built from ModelName and ModelVersion.
        private string mVersionedModelName;

        // True if this Dynamic Entity Type's type string has already been validated, else false.
        private bool mIsTypeStringValidated;
        #endregion

        #region Is root
        /// <inheritdoc />
        public override bool IsRootEntityType()
        {
            return false;
            }
        #endregion

        #region Eligibility for specialization, further specialization
        /// <inheritdoc />
        public override bool AllowsSpecialization()
        {
            // A dynamic type can never be specialized statically. Whether it can be specialized
            // dynamically is governed by AllowDynamicSpecialization instead.
            return false;
        }

        /// <inheritdoc />
        public override bool AllowSpecialization
        {
            get { return false; }
            internal set
            {
                throw new SpcfModelConstraintException("Cannot set allow specialization in " + SafeDisplayName);
            }
        }
        #endregion

        #region First non-dynamic specialized type
        /// <summary>
        /// Resolve first-non-dynamic specialized type of this Entity Type.
        /// </summary>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal virtual void ResolveFirstNonDynamicSpecializedType()
        {
            if (mFirstNonDynamicSpecializedType != null)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "First Non-dynamic Specialized Type");
            }

            // The walk follows Specializes upward and stops at the first type whose IsDynamic is
            // false. A chain made only of dynamic types ends in null and is rejected below.
            for (var possibleNonDynamicType = Specializes; possibleNonDynamicType != null; possibleNonDynamicType = possibleNonDynamicType.Specializes)
            {
                if (!possibleNonDynamicType.IsDynamic())
                {
                    mFirstNonDynamicSpecializedType = (SpcfEntityType) possibleNonDynamicType;
                    break;
                }
            }
            
            if (mFirstNonDynamicSpecializedType == null)
            {
                throw new SpcfModelConstraintException("No non-dynamic specialized Entity Type found in parent types of " + SafeDisplayName);
            }

            /*
             A special case occurs when this Dynamic Entity Type specializes the non-dynamic SpcfEntity type.
             In this case, this Dynamic Entity Type should define Freestanding Dynamic Entities.
             This will happen when this Dynamic Entity Type is not a Customization, and the Specializes attribute contains SpcfEntity.
            */
            if (!IsCustomization() && string.CompareOrdinal(mFirstNonDynamicSpecializedType.TypeString, SpcfEntityNamesAndTypes.EntityTypeString) == 0)
            {
                mDefinesFreestandingDynamicEntities = true;
            }
        }

        /// <inheritdoc />
        public override SpcfEntityType FirstNonDynamicSpecializedType
        {
            get
            {
                if (mFirstNonDynamicSpecializedType == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "First Non-dynamic Specialized Type");
                }
                return mFirstNonDynamicSpecializedType;
            }
        }

        // Non-dynamic specialized entity type.
        private SpcfEntityType mFirstNonDynamicSpecializedType;
        #endregion

        #region Dynamic Entity Types that define freestanding Dynamic Entities

        /// <inheritdoc />
        public override bool DefinesFreestandingDynamicEntities()
        {
            // The freestanding flag is only meaningful once the first non-dynamic type is
            // resolved. Without this check, an unresolved type would report false instead of
            // failing.
            if (mFirstNonDynamicSpecializedType == null)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Defines Freestanding Dynamic Entities");
            }
            return mDefinesFreestandingDynamicEntities;
        }

        // DefinesFreestandingDynamicEntities attribute for this Dynamic Entity Type is resolved as an intermediate result of Dynamic Entity Type validation.
        private bool mDefinesFreestandingDynamicEntities;
        #endregion

        #region Actual mapped .NET type
        /// <summary>
        /// Resolve actual specialized type of this Entity Type.
        /// </summary>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal override void ResolveActualSpecializedType()
        {
            AssertModifiable("Actual Specialized Type");

            if (mIsActualSpecializedTypeResolved)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Actual Specialized Type");
            }

            // The mapped .NET type of a dynamic type is that of its first non-dynamic ancestor,
            // because dynamic types have no class of their own. This requires
            // ResolveFirstNonDynamicSpecializedType to have run first, or the getter throws.
            mActualSpecializedType = FirstNonDynamicSpecializedType.ActualType;
            mIsActualSpecializedTypeResolved = true;
        }

        /// <inheritdoc />
        public override Type ActualSpecializedType
        {
            get
            {
                if (!mIsActualSpecializedTypeResolved)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Actual Specialized Type");
                }
                return mActualSpecializedType;
            }
        }

        /// <inheritdoc />
        public override Type ActualType
        {
            get
            {
                if (mActualType == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Actual Type");
                }
                return mActualType;
            }
        }

        /// <summary>
        /// Resolve actual type of this Entity Type.
        /// </summary>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal override void ResolveActualType()
        {
            AssertModifiable("Actual Type");

            if (mActualType != null)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Actual Type");
            }

            // Resolve actual customized type first; if this is not a Customization, no customized type is recorded.
            ResolveActualCustomizedType();

            // Resolve actual specialized type
            ResolveActualSpecializedType();

            // Compute actual type
            mActualType = ActualSpecializedType;
        }

        /// <inheritdoc />
        internal override bool IsActualTypeSet()
        {
            return null != mActualType;
        }

        // Mapped .NET type for this Dynamic Entity Type.
        private Type mActualType;
    
        // Actual mapped .NET type for the Specializes attribute.
        private Type mActualSpecializedType;

        // True if mActualSpecializedType has been resolved.
        private bool mIsActualSpecializedTypeResolved;
        #endregion

        #region Simple Type name
        /// <inheritdoc />
        public override string SimpleTypeName()
        {
            return Name;
        }
        #endregion

        #region Type name
        /// <inheritdoc />
        public override string TypeName()
        {
            return TypeString;
        }
        #endregion

        #region Queryable metamodel properties
        /// <inheritdoc />
        public override bool HasQueryableMetamodelProperties()
        {
            // Dynamic types expose no queryable metamodel properties of their own.
            return false;
        }
        #endregion

        #region Customization
        /// <inheritdoc />
        public override bool IsCustomization()
        {
            return mIsCustomization;
        }

        /// <summary>
        /// Customizes type string of this Dynamic Entity Type.
        /// </summary>
        /// <remarks>
        /// Customizes TypeString is only set if this is a customizing DynamicEntityType.
        /// </remarks>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        public virtual string CustomizesTypeString
        {
            get
            {
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.CustomizesTypeString);
                return mCustomizesTypeString;
            }
            internal set
            {
                AssertModifiable("Customizes Type String");
                if (mCustomizesTypeString != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "customizesTypeString");
                    }
                    if (string.CompareOrdinal(mCustomizesTypeString, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Customizes Type String", mCustomizesTypeString, value);
                    }
                }
                mCustomizesTypeString = value;
                // Setting null never clears the flag, so once a non-null string has been stored
                // the type remains a customization. A second set may only repeat the same string.
                if (null != value)
                {
                    // If CustomizesTypeString is ever set, the SpcfDynamicEntityType is a customization.
                    mIsCustomization = true; 
                }
                EntityCommon.TrackQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.CustomizesTypeString);
            }
        }

        /// <inheritdoc />
        internal virtual string RawCustomizesTypeString
        {
            get { return mCustomizesTypeString; }
        }

        /// <summary>
          /// Validate customizes type string of this Specialized Entity Type.
          /// </summary>
          ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal virtual void ValidateCustomizesTypeString()
        {
            AssertModifiable("Customizes Type String");

            EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.CustomizesTypeString);

            // Already validated?
            if (mIsCustomizesTypeStringValidated)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Customizes Type String");
            }

            // If Customizes TypeString is not set, and 'Specializes' TypeString is also not set, then we won't be able to compute derived information about what is being customized (First Non-dynamic Specializes, etc.) because there is no base type to trace up to RootEntityType.
            if (mCustomizesTypeString == null)
            {
                if (SpecializesTypeString == null)
                {
                    throw new SpcfModelConstraintException(SafeDisplayName + " has null customizes and null specializes type strings");
                }
                // No customizes type string to validate, so the customized model and assembly names stay unset.
            }
            else
            {
                // Syntax
                if (!SpcfEntityNamesAndTypes.IsValidTypeString(mCustomizesTypeString, false, true, false))
                {
                    throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "customizes type string '" + mCustomizesTypeString + "'");
                }

                // Must not define a .NET Entity Collection type
                if (SpcfEntityNamesAndTypes.HasCollectionType(mCustomizesTypeString))
                {
                    throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "customizes type string '" + mCustomizesTypeString + "' cannot have a collection type");
                }

                // Compute the model name from the type string, this is the base model which is being, at least in part, Customized.
                mCustomizesSimpleModelName = SpcfEntityNamesAndTypes.GetSimpleModelNameFromTypeString(mCustomizesTypeString);
                mCustomizesFullModelName = SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(mCustomizesTypeString);
                mCustomizesAssemblyName = SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(mCustomizesTypeString);
            }

            // Flag indicating validated
            mIsCustomizesTypeStringValidated = true;
        }
    
        /// <inheritdoc />
        internal virtual bool IsCustomizesTypeStringValidated()
        {
            return mIsCustomizesTypeStringValidated;
        }

        /// <inheritdoc />
        public override string CustomizesSimpleModelName
        {
            get
            {
                if (!mIsCustomizesTypeStringValidated)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Customizes Simple Model Name");
                }
                return mCustomizesSimpleModelName;
            }
        }

        /// <inheritdoc />
        public override string CustomizesFullModelName
        {
            get
            {
                if (!mIsCustomizesTypeStringValidated)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Customizes Full Model Name");
                }
                return mCustomizesFullModelName;
            }
        }

        /// <inheritdoc />
        public override string CustomizesAssemblyName
        {
            get
            {
                if (!mIsCustomizesTypeStringValidated)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Customizes Assembly Name");
                }
                return mCustomizesAssemblyName;
            }
        }

        /// <summary>
        /// Resolve actual customized type of this Entity Type.
        /// </summary>
        ///
        /// <exception cref="SpcfException">Exception if non-validating condition encountered.</exception>
        ///
        internal virtual void ResolveActualCustomizedType()
        {
            AssertModifiable("Actual Customized Type");

            if (mIsActualCustomizedTypeResolved)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Actual Customized Type");
            }

            // For a non-customization, the resolved flag is still set while mActualCustomizedType
            // stays null. ActualCustomizedType then returns null rather than throwing.
            if (IsCustomization()) {
                if (Customizes == null)
                {
                    throw new SpcfNotInitializedException("Cannot resolve " + SafeDisplayName + " customizes actual type '" + CustomizesTypeString + " ' because customizes Entity Type is uninitialized or unvalidated");
                }
                mActualCustomizedType = mCustomizes.ActualType;
            }

            mIsActualCustomizedTypeResolved = true;
        }

        /// <inheritdoc />
        public override Type ActualCustomizedType
        {
            get
            {
                if (!mIsActualCustomizedTypeResolved)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Actual Customized Type");
                }
                return mActualCustomizedType;
            }
        }

        /// <inheritdoc />
        public override SpcfEntityType Customizes
        {
            get { return mCustomizes; }
            internal set
            {
                if (value == null)
                {
                  throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "customizedEntityType");
                }
                AssertModifiable("Customizes");
                if (mCustomizes != null)
                {
                  throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Customized Entity Type", mCustomizes, value);
                }
                // Customizes can only be set after the customizes type string is validated and
                // after it has made this type a customization. The customized type must have a
                // validated type string whose base type equals that string, must not be an
                // Extension, and must allow customization.
                if (!mIsCustomizesTypeStringValidated)
                {
                  throw new SpcfNotInitializedException("Cannot set customized " + value.SafeDisplayName + "' in " + SafeDisplayName + " that has unvalidated customizes type string");
                }
                if (!value.IsTypeStringValidated())
                {
                  throw new SpcfNotInitializedException("Cannot set customized " + value.SafeDisplayName + "' with unvalidated type string in " + SafeDisplayName);
                }
                if (!IsCustomization())
                {
                  throw new SpcfModelConstraintException("Cannot set customized " + value.SafeDisplayName + " in " + SafeDisplayName + " that is not a Customization");
                }
                if (value.IsExtension())
                {
                  throw new SpcfModelConstraintException("Customizing " + SafeDisplayName + " cannot customize " + value.SafeDisplayName + " because customized Entity Type is an Extension");
                }
                if (!value.AllowsCustomization())
                {
                  throw new SpcfModelConstraintException(SafeDisplayName + " cannot customize " + value.SafeDisplayName + " because it does not allow customization");
                }
                // The comparison is on base type strings, so a collection-typed or otherwise
                // decorated form of the same type still matches.
                if (!SpcfEntityNamesAndTypes.AreSameBaseTypeStrings(mCustomizesTypeString, value.TypeString))
                {
                  throw new SpcfModelConstraintException("Cannot set customized " + value.SafeDisplayName + " in customizing " + SafeDisplayName + " that customizes  '" + mCustomizesTypeString + "'");
                }

                mCustomizes = value;
            }
        }

        // Actual .NET class of the customized Entity Type.
        private Type mActualCustomizedType;

        // Simple model name of the customized type, set only if this is a Customization.
        private string mCustomizesSimpleModelName;
    
        // Full model name of the customized type, set only if this is a Customization.
        private string mCustomizesFullModelName;

        // Assembly name of the customized type, set only if this is a Customization.
        private string mCustomizesAssemblyName;

        // True if mActualCustomizedType has been resolved.
        private bool mIsActualCustomizedTypeResolved;

        // Customized Entity Type, set only if this is a Customization.
        private SpcfEntityType mCustomizes;

        // Customization flag, having a non-null customizes type string indicates the containing DynamicEntityType is a Customization.
        private bool mIsCustomization;

        // MODEL Customizes type string.
        private string mCustomizesTypeString;

        /// <inheritdoc />
        internal override string RawExtendsTypeString
        {
            // Dynamic types never extend another type.
            get { return null; }
        }

        // True if this Dynamic Entity Type's customizes type string has already been validated, else false.
        private bool mIsCustomizesTypeStringValidated;
        #endregion

        #region Additional Metadata
        /// <summary>
        /// Additional metadata of this Dynamic Entity Type.
        /// </summary>
        /// 
        public virtual string AdditionalMetadata
        {
            get
            {
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfDynamicEntityTypePropertyId.AdditionalMetadata);
                return mAdditionalMetadata;
            }
            internal set
            {
                AssertModifiable("Additional Metadata");
                // The value can be replaced any number of times while the type is modifiable,
                // unlike the write-once properties.
                mAdditionalMetadata = value;
                EntityCommon.TrackQueryableMetamodelPropertySet(SpcfDynamicEntityTypePropertyId.AdditionalMetadata);
            }
        }

        private string mAdditionalMetadata;
        #endregion
        #region Customization eligibility, extension eligibility
        /// <inheritdoc />
        public override bool AllowCustomization
        {
            // A dynamic type can itself never be customized or extended, so these report false and
            // refuse assignment.
            get { return false; }
            internal set
            {
                throw new SpcfModelConstraintException("Cannot set allow-customization in " + SafeDisplayName);
            }
        }

        /// <inheritdoc />
        public override bool AllowExtension
        {
            get { return false; }
            internal set
            {
                throw new SpcfModelConstraintException("Cannot set allow-extension in " + SafeDisplayName);
            }
        }
        #endregion

        #region Extended Entity Type
        /// <inheritdoc />
        public override bool IsExtended()
        {
            return false;
        }

        /// <inheritdoc />
        public override bool IsExtension()
        {
            return false;
        }

        /// <inheritdoc />
        public override SpcfEntityType Extends
        {
            get { return null; }
            internal set
            {
                // This setter always throws. It reads value.SafeDisplayName to build the message.
                throw new SpcfModelConstraintException("Cannot set extended " + value.SafeDisplayName + " in " + SafeDisplayName);
            }
        }
        #endregion

        #region Extended Entity Type Property Definition
        /// <inheritdoc />
        public override SpcfPropertyDefinition ExtendsPropertyDefinition
        {
            get { return null; }
        }
        #endregion

        #region Model alias
        /// <inheritdoc />
        public override string ModelAlias
        {
            get { return null; }
            internal set
            {
                throw new SpcfModelConstraintException("Cannot set model alias '" + value + "' in " + SafeDisplayName);
            }
        }
        #endregion

        #region Constructors, Metamodel loading
        #region Private constructors supporting type abstract factory
        /// <summary>
        /// Construct a Dynamic Entity Type.
        /// </summary>
        /// 
        /// <remarks>
        /// Property values are unset.
        /// </remarks>
        /// 
        internal SpcfDynamicEntityType()
        { }
        #endregion

        #region Public constructors
        /// <summary>
        /// Create a Dynamic Entity Type.
        /// </summary>
        /// 
        /// <remarks>
        /// Property values are explicitly set. The lifecycle of this Dynamic Entity Type begins in 'create' mode.
        /// </remarks>
        /// 
        public SpcfDynamicEntityType(string name, SpcfAbstractEntityType dynamicallySpecializedType, bool allowDynamicSpecialization)
        {
            if (name == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "name");
            }
            if (dynamicallySpecializedType == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "dynamicallySpecializedType");
            }
            // The dynamic-specialization check runs before any property is set, so a refused base
            // type leaves nothing half-built.
            if (!dynamicallySpecializedType.AllowsDynamicSpecialization())
            {
                throw new SpcfModelConstraintException("Cannot dynamically specialize " + dynamicallySpecializedType.SafeDisplayName + " because it does not allow dynamic specialization");
            }
            // The order below matters. The type string needs Name, ModelName and ModelVersion;
            // Specializes needs a validated specializes string; and resolving the actual type
            // needs the first non-dynamic type. Every type made here gets version 0.0 in the
            // realm-scoped model.
            Name = name;
            // Place this Dynamic Entity Type in the realm-scoped metadata model.
            ModelName = RealmScopedMetadataModelName;
            ModelVersion = DefaultModelVersion;
            MinorVersion = DefaultMinorVersion;
            ValidateTypeString();
            AllowDynamicSpecialization = allowDynamicSpecialization;
            SpecializesTypeString = dynamicallySpecializedType.TypeString;
            ValidateSpecializesTypeString();
            Specializes = dynamicallySpecializedType;
            // Assigning null does not make the type a customization. Validation then passes only
            // because the specializes string was set just above.
            CustomizesTypeString = null;
            ValidateCustomizesTypeString();
            ResolveFirstNonDynamicSpecializedType();
            ResolveActualType();
            PersistentDynamicPropertyDefinitions = SpcfDataSetFactory.CreateInstance<SpcfDynamicPropertyDefinition> (typeof(SpcfDynamicPropertyDefinition));
            AdditionalMetadata = null;
        }

        /// <summary>
        /// Create a Dynamic Entity Type.
        /// </summary>
        /// 
        /// <remarks>
        /// Property values are explicitly set. The lifecycle of this Dynamic Entity Type begins in 'create' mode.
        /// </remarks>
        /// 
        public SpcfDynamicEntityType(string name, System.Type dynamicallySpecializedType, bool allowDynamicSpecialization)
            : this(name, SpcfAbstractEntityType.GetEntityType(dynamicallySpecializedType), allowDynamicSpecialization)
        {
        }

        /// <inheritdoc />
        public SpcfDynamicEntityType(string name, bool allowDynamicSpecialization)
            : this(name, SpcfAbstractEntityType.GetEntityType(typeof(SpcfEntity)), allowDynamicSpecialization)
        {
        }

        /// <summary>
        /// Create a Customizing Dynamic Entity Type that customizes a specific Entity Type.
        /// </summary>
        /// 
        /// <remarks>
        /// Property values are explicitly set.
        /// 
        /// <para>
        ///  If a customizing Dynamic Entity Type already exists for the customized type, it is returned for update.
        /// </para>
        /// </remarks>
        public static SpcfDynamicEntityType Customize(SpcfEntityType customizedType)
        {
            // This check does not guarantee a new customizing type is created: an existing
            // customizing type for customizedType is returned for update instead.
            SpcfParamValidator.CheckIsNotNull(customizedType, "customizedType");
            if (!customizedType.AllowsCustomization())
            {
                throw new SpcfModelConstraintException("Cannot customize " + customizedType.SafeDisplayName + " because it does not allow customization");
            }
            var result = SpcfAbstractEntityType.GetCustomizingType(customizedType);
            if (result == null)
            {
                result = new SpcfDynamicEntityType();
                // The generated name has quotes and spaces, yet ValidateTypeString below checks it
                // against the dynamic property name syntax. That check decides whether this name
                // is accepted.
                result.Name = "Customization of '" + customizedType.SimpleTypeName() + "'";
                // Place this DynamicEntityType in the realm-scoped metadata model.
                result.ModelName = RealmScopedMetadataModelName;
                result.ModelVersion = DefaultModelVersion;
                result.MinorVersion = DefaultMinorVersion;
                result.ValidateTypeString();
                result.AllowDynamicSpecialization = false;
                // A customizing type always specializes SpcfEntity, while its Customizes points at
                // the customized type. Its actual type is resolved from SpcfEntity.
                SpcfEntityType specializedTypeReference = SpcfAbstractEntityType.GetEntityType(typeof(SpcfEntity));
                result.SpecializesTypeString = specializedTypeReference.TypeString;
                result.ValidateSpecializesTypeString();
                result.Specializes = specializedTypeReference;
                result.CustomizesTypeString = customizedType.TypeString;
                result.ValidateCustomizesTypeString();
                // Customizes must be set after ValidateCustomizesTypeString, because its setter
                // requires a validated customizes string and the customization flag set one line
                // earlier.
                result.Customizes = customizedType;
                result.ResolveFirstNonDynamicSpecializedType();
                result.ResolveActualType();
                result.PersistentDynamicPropertyDefinitions = SpcfDataSetFactory.CreateInstance<SpcfDynamicPropertyDefinition>(typeof(SpcfDynamicPropertyDefinition));
                result.AdditionalMetadata = null;
            }
            else
            {
                // An existing customizing type is reloaded by ID for update instead of being
                // returned as found.
                result = SpcfAbstractEntityType.GetDynamicEntityTypeForUpdate(result.Id);
            }
            return result;
        }

        /// <inheritdoc />
        public static SpcfDynamicEntityType Customize(System.Type customizedType)
        {
            return Customize(SpcfAbstractEntityType.GetEntityType(customizedType));
        }
        #endregion

        #region AddDynamicPropertyDefinition
        /// <summary>
        /// Add a Dynamic Property Definition to this Dynamic Entity Type.
        /// </summary>
        ///
        /// <returns><c>DynamicPropertyDefinition</c> newly added.</returns>
        virtual public SpcfDynamicPropertyDefinition Add(SpcfDynamicPropertyDefinition dynamicPropertyDefinition)
        {
            if (dynamicPropertyDefinition == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "dynamicPropertyDefinition");
            }

            AssertModifiable("Add Dynamic Property Definition");
            var pdi = PersistentDynamicPropertyDefinitions.Iterator;

            // Check if this Dynamic Entity Type already defines a Dynamic Property Definition with the same ID as the specified Dynamic Property Definition.
            while (pdi.HasNext())
            {
                var pd = pdi.Next();

                // Equals matches by ID or by the same object. The name check below catches a
                // distinct definition that reuses a name. Both checks run against every existing
                // definition before anything is validated or added.
                if (pd.Equals(dynamicPropertyDefinition))
                {
                    throw new SpcfDuplicatePropertyException("Cannot add " + dynamicPropertyDefinition.SafeDisplayName + " to " + SafeDisplayName + " because it has the same ID as an existing Dynamic Property Definition, or is the same object as an existing Dynamic Property Definition");
                }
                if (string.CompareOrdinal(pd.Name, dynamicPropertyDefinition.Name) == 0)
                {
                    throw new SpcfDuplicatePropertyException("Cannot add " + dynamicPropertyDefinition.SafeDisplayName + " to " + SafeDisplayName + " because it has the same name as an existing Dynamic Property Definition");
                }
            }

            // Validation runs after the duplicate checks but before the set is changed, so an
            // invalid definition is never added.
            dynamicPropertyDefinition.Validate();
  
            PersistentDynamicPropertyDefinitions.Add(dynamicPropertyDefinition);
            // The defining type is set after the definition is in the set. CloneInitialState later
            // requires every definition's defining type to equal this type.
            dynamicPropertyDefinition.DefiningEntityType = this;
            return dynamicPropertyDefinition;
        }
        #endregion


        /// <summary>
        /// Find the Dynamic Property Definition with the specified name, regardless of data type, that belongs to a Dynamic Entity Type.
        /// </summary>
        /// 
        /// <param name="dynamicEntityType">Dynamic Entity Type to search for the Dynamic Property Definition with the specified name.</param>
        /// 
        /// <param name="name">Name of Dynamic Property Definition to find.</param>
        /// 
        /// <returns>Existing Dynamic Property Definition with specified name if found, else <c>null</c>.</returns>
        /// 
        private static SpcfDynamicPropertyDefinition FindDynamicPropertyDefinition(SpcfDynamicEntityType dynamicEntityType, string name)
        {
            // The first match by ordinal, case-sensitive name is returned. Add keeps names unique
            // within one type.
            var ddpdi = dynamicEntityType.PersistentDynamicPropertyDefinitions.Iterator;
            while (ddpdi.HasNext())
            {
                var ddpd = ddpdi.Next();
                if (string.CompareOrdinal(ddpd.Name, name) == 0)
                {
                    return ddpd;
                }
            }
            return null;
        }

        #region Remove
        /// <summary>
        /// Remove the Dynamic Property Definition of this Dynamic Entity Type with the specified name.
        /// </summary>
        /// 
        /// <param name="name">Name of Dynamic Property Definition to remove.</param>
        /// 
        /// <exception cref="SpcfUndefinedPropertyException">If no Dynamic Property Definition with the specified name is defined in this Dynamic Entity Type.</exception>
        /// 
        public virtual void Remove(string name)
        {
            AssertModifiable("Remove Dynamic Property Definition");

            // Validate name syntax
            if (!SpcfEntityNamesAndTypes.IsValidDynamicPropertyName(name))
            {
                throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Name does not match syntax for Dynamic Property names: '" + SpcfEntityNamesAndTypes.DynamicPropertyNamePatternString + "'");
            }

            // Check if this Dynamic Entity Type defines a Dynamic Property Definition with the specified name.
            var result = FindDynamicPropertyDefinition(this, name);

            // Property not defined in this Dynamic Entity Type?
            if (result == null)
            {
                throw new SpcfUndefinedPropertyException("Cannot remove '" + name + "' from " + SafeDisplayName + " because it is not defined for that Dynamic Entity Type");
            }

            // Disallow removal of bidirectional relation Dynamic Property Definitions, which must be removed from both sides at once.
            var relationDirection = result.RelationDirection;
            // Only RelationDirection "Bidirectional" is refused here; those definitions are
            // removed in pairs through Unrelate. Unidirectional associations and non-relation
            // properties have a null or different direction and can be removed.
            if (relationDirection != null && string.CompareOrdinal(relationDirection, "Bidirectional") == 0)
            {
                throw new SpcfModelConstraintException("Cannot remove '" + name + "' from " + SafeDisplayName + " because it is a bidirectional relation");
            }

            // Clear the Defining Entity Type of the Dynamic Property Definition, then remove it from the set.
            result.ClearDefiningEntityType();
            PersistentDynamicPropertyDefinitions.Remove(result);
        }

        #endregion

        #region Associate
        private static SpcfDynamicPropertyDefinition CreateRelationDynamicPropertyDefinition(
            string name, 
            string typeString, 
            string modelElementType, 
            string relationType, 
            string relationDirection, 
            string roleName, 
            long multiplicityLowerBound, 
            long multiplicityUpperBound)
        {
            var result = new SpcfDynamicPropertyDefinition();

            result.Name = name;
            result.TypeString = typeString;
            result.Calculated = false;
            result.Persistent = true;
            result.Length = 0;
            result.RegularExpression = null;
            result.MinimumValue = null;
            result.MaximumValue = null;
            result.Scale = 0;
            result.Precision = 0;
            result.Calculation = null;
            result.ModelElementType = modelElementType;
            result.RelationType = relationType;
            result.RelationDirection = relationDirection;
            result.RoleName = roleName;
            result.MultiplicityLowerBound = multiplicityLowerBound;
            result.MultiplicityUpperBound = multiplicityUpperBound;
            result.AdditionalMetadata = null;
            
            // Each relation definition is validated as soon as it is built, so Associate and
            // Compose fail before adding anything if a name or bound is rejected.
            result.Validate();

            return result;
        }

        private static string AddCollectionTypeIfNeeded(string typeString, long multiplicityLowerBound, long multiplicityUpperBound)
        {
            // Whether a set collection type is needed depends only on the multiplicity bounds. For
            // an upper bound of one, the target type string is returned unchanged.
            if (SpcfAbstractPropertyDefinition.RequiresCollectionType(multiplicityLowerBound, multiplicityUpperBound))
            {    
                return SpcfEntityNamesAndTypes.CreateSetCollectionTypeString(typeString);
            }
            // If multiplicity upper bound is one, we don't require a a collection type for this property definition, so do not make it one.
            return typeString;
        }

        /// <summary>
        /// Factory method for associating unidirectional references.
        /// </summary>
        /// 
        /// <remarks>
        /// This method should be called on this Dynamic Entity Type corresponding to the source of a unidirectional referential attribute.
        /// This method creates a Unidirectional Association Dynamic Property Definition in this Dynamic Entity Type that refers to the target Entity Type.
        /// </remarks>
        /// 
        /// <param name="targetEntityType">Entity Type that is the target of the association.</param>
        /// 
        /// <param name="name">Name of new Unidirectional Dynamic Property Definition.</param>
        /// 
        /// <returns><c>DynamicPropertyDefinition</c> newly added.</returns>
        /// 
        internal virtual SpcfDynamicPropertyDefinition Associate(SpcfAbstractEntityType targetEntityType, string name, long multiplicityLowerBound, long multiplicityUpperBound)
        {
            if (targetEntityType == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "targetEntityType");
            }
            AssertModifiable("Unidirectional Association Source");

            // A unidirectional association uses the property name as its role name and direction
            // "SourceToTarget". Remove can later drop it on its own, unlike bidirectional
            // relations.
            SpcfDynamicPropertyDefinition addedDynamicPropertyDefinition = CreateRelationDynamicPropertyDefinition(name, AddCollectionTypeIfNeeded(targetEntityType.TypeString, multiplicityLowerBound, multiplicityUpperBound), "DataEntity", "Association", "SourceToTarget", name, multiplicityLowerBound, multiplicityUpperBound);

            Add(addedDynamicPropertyDefinition);

            return addedDynamicPropertyDefinition;
        }

        /// <summary>
        /// Bidirectional Association.
        /// </summary>
        /// 
        /// <remarks>
        /// 
        /// Add a Bidirectional Association Dynamic Property Definition to this Dynamic Entity Type.
        /// A Bidirectional Association Dynamic Property Definition is a Association Dynamic Property Definition created in
        ///  the Target Dynamic Entity Type, in addition to a Dynamic Property Definition to be created in Source Dynamic Entity Type.
        /// </remarks>
        ///
        /// <param name="sourceRoleName">MODEL data relationship term from each source association relationship.</param>
        /// 
        /// <param name="targetDynamicEntityType">Target Dynamic Entity Type to contain inverse Dynamic Association Dynamic Property Definition to relate from association target.</param>
        /// 
        /// <param name="targetRoleName">MODEL data relationship term from each target association relationship.</param>
        /// 
        /// <returns><c>DynamicPropertyDefinition</c> newly added.</returns>
        /// 
        internal virtual SpcfDynamicPropertyDefinition Associate(string sourceRoleName, SpcfDynamicEntityType targetDynamicEntityType, string targetRoleName, long multiplicityLowerBound, long multiplicityUpperBound)
        {
            if (sourceRoleName == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "sourceRoleName");
            }
            if (targetDynamicEntityType == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "targetDynamicEntityType");
            }
            if (targetRoleName == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "targetRoleName");
            }

            AssertModifiable("Bidirectional Association Source");
            targetDynamicEntityType.AssertModifiable("Bidirectional Association Target");

            // Verify that this Dynamic Entity Type is not a customizing Entity Type.
            if (IsCustomization())
            {
                throw new SpcfModelConstraintException("Cannot associate " + SafeDisplayName + " to target " + targetDynamicEntityType.SafeDisplayName + " because Customizations cannot be bidirectional-association sources");
            }
            // Verify that the target type is not a customization Entity Type.
            if (targetDynamicEntityType.IsCustomization())
            {
                throw new SpcfModelConstraintException("Cannot associate " + SafeDisplayName + " to target " + targetDynamicEntityType.SafeDisplayName + " because Customizations cannot be bidirectional-association targets");
            }

            // The source-side property is named after the target role, and its role name is the
            // source role. Unrelate relies on this crossing: it looks up targetRoleName in this
            // type and sourceRoleName in the target type.
            SpcfDynamicPropertyDefinition sourceAssociationPropertyDefinition = CreateRelationDynamicPropertyDefinition(targetRoleName, AddCollectionTypeIfNeeded(targetDynamicEntityType.TypeString, multiplicityLowerBound, multiplicityUpperBound), "DataEntity", "Association", "Bidirectional", sourceRoleName, multiplicityLowerBound, multiplicityUpperBound);
          
            // The source side is added before the inverse is created. If the target-side Add then
            // fails (for example, on a duplicate name), the source-side definition has already
            // been added to this type.
            Add(sourceAssociationPropertyDefinition);

            // The inverse side always gets multiplicity 1..1 and the plain source type string,
            // never a collection type. Its name is the source role name, and its role name is the
            // target role name, mirroring the source side.
            SpcfDynamicPropertyDefinition targetAssociationPropertyDefinition = CreateRelationDynamicPropertyDefinition(sourceRoleName, TypeString, "DataEntity", "Association", "Bidirectional", targetRoleName, 1, 1);
            
            targetDynamicEntityType.Add(targetAssociationPropertyDefinition);
            return sourceAssociationPropertyDefinition;
        }
        #endregion

        #region Compose
        /// <summary>
        /// Bidirectional Composition.
        /// </summary>
        /// 
        /// <remarks>
        /// Add a Bidirectional Composition Dynamic Property Definition to this Dynamic Entity Type.
        /// A Bidirectional Composition Dynamic Property Definition is a Composition Dynamic Property Definition created in
        ///  the Child Dynamic Entity Type, in addition to a Dynamic Property Definition to be created in this Parent Dynamic Entity Type.
        /// </remarks>
        ///
        /// <param name="compositionParentRoleName">MODEL data relationship term from each Composition Parent Dynamic Entity Type.</param>
        /// 
        /// <param name="compositionChildRoleName">MODEL data relationship term from each Composition Child Dynamic Entity Type.</param>
        /// 
        /// <param name="compositionChildDynamicEntityType">Dynamic Entity Type to participate in composition as a Composition Child.</param>
        ///
        /// <returns><c>DynamicPropertyDefinition</c> newly added.</returns>
        /// 
        internal virtual SpcfDynamicPropertyDefinition Compose(string compositionParentRoleName, SpcfDynamicEntityType compositionChildDynamicEntityType, string compositionChildRoleName, long multiplicityLowerBound, long multiplicityUpperBound)
        {
            // Unlike Associate, the role names are not null-checked here and are left to
            // definition validation.
            if (compositionChildDynamicEntityType == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "compositionChildDynamicEntityType");
            }

            // Verify that this Dynamic Entity Type is not a customizing Entity Type.
            if (this.IsCustomization())
            {
                throw new SpcfModelConstraintException("Cannot compose " + SafeDisplayName + " to composition child " + compositionChildDynamicEntityType.SafeDisplayName + " because Customizations cannot be composition parents");
            }
            // Verify that the childType is not a customization Entity Type.
            if (compositionChildDynamicEntityType.IsCustomization())
            {
                throw new SpcfModelConstraintException("Cannot compose " + SafeDisplayName + " to composition child " + compositionChildDynamicEntityType.SafeDisplayName + " because Customizations cannot be composition children");
            }

            // Unlike Associate, the customization checks here run before the modifiability
            // assertions, so a customization is reported before a read-only state is.
            AssertModifiable("Composition Parent");
            compositionChildDynamicEntityType.AssertModifiable("Composition Child");

            // Parent-to-child property
            SpcfDynamicPropertyDefinition parentCompositionPropertyDefinition = CreateRelationDynamicPropertyDefinition(compositionChildRoleName, AddCollectionTypeIfNeeded(compositionChildDynamicEntityType.TypeString, multiplicityLowerBound, multiplicityUpperBound), "DataEntity", "CompositionChild", "Bidirectional", compositionParentRoleName, multiplicityLowerBound, multiplicityUpperBound);
            Add(parentCompositionPropertyDefinition);

            // Child-to-parent property; its multiplicity bounds are always 1.
            SpcfDynamicPropertyDefinition childOwnerPropertyDefinition = CreateRelationDynamicPropertyDefinition(compositionParentRoleName, TypeString, "DataEntity", "CompositionParent", "Bidirectional", compositionChildRoleName, 1, 1);
            compositionChildDynamicEntityType.Add(childOwnerPropertyDefinition);
            
            return parentCompositionPropertyDefinition;
        }
        #endregion

        #region Unrelate
        /// <summary>
        /// Unrelate a source Dynamic Entity Type from a target Dynamic Entity Type with bidirectional roles specified by source and target role names.
        /// </summary>
        /// 
        /// <param name="sourceRoleName">MODEL data relationship term from the source Dynamic Entity Type participating in the bidirectional relation.</param>
        /// 
        /// <param name="targetDynamicEntityType">Target Dynamic Entity Type to unrelate bidirectionally.</param>
        /// 
        /// <param name="targetRoleName">MODEL data relationship term from the target Dynamic Entity Type participating in the bidirectional relation.</param>
        ///
        /// <exception cref="SpcfIllegalArgumentException">
        /// <para>If source or target types do not define bidirectional relations by their role names.</para>
        /// <para>If the target type does not match the type of the source type's bidirectional relation.</para>
        /// <para>If the source type does not match the type of the target type's bidirectional relation.</para>
        /// </exception>
        ///
        internal virtual void Unrelate(string sourceRoleName, SpcfDynamicEntityType targetDynamicEntityType, string targetRoleName)
        {
            if (sourceRoleName == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "sourceRoleName");
            }
            if (targetDynamicEntityType == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "targetDynamicEntityType");
            }
            if (targetRoleName == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "targetRoleName");
            }

            AssertModifiable("Bidirectional Relation Source");
            targetDynamicEntityType.AssertModifiable("Bidirectional Relation Target");

            // Verify that this Dynamic Entity Type is not a customizing Entity Type.
            if (this.IsCustomization())
            {
                throw new SpcfModelConstraintException("Cannot unrelate " + SafeDisplayName + " from " + targetDynamicEntityType.SafeDisplayName + " because Customizations cannot be bidirectional-relation sources");
            }
            // Verify that the target type is not a customization Entity Type.
            if (targetDynamicEntityType.IsCustomization())
            {
                throw new SpcfModelConstraintException("Cannot unrelate " + SafeDisplayName + " from " + targetDynamicEntityType.SafeDisplayName + " because Customizations cannot be bidirectional-relation targets");
            }

            // Find the source Dynamic Property Definition in the source Dynamic Entity Type.
            SpcfDynamicPropertyDefinition sourceBidirectionalDdpd = FindDynamicPropertyDefinition(this, targetRoleName);

            if (sourceBidirectionalDdpd == null)
            {
                throw new SpcfIllegalArgumentException(SafeDisplayName + " does not define relation Dynamic Property Definition with name '" + targetRoleName + "'");
            }
            if (!sourceBidirectionalDdpd.IsBidirectional())
            {
                throw new SpcfIllegalArgumentException(SafeDisplayName + " defines relation Dynamic Property Definition with name '" + targetRoleName + "', but it is not bidirectional");
            }
            var targetTypeString = targetDynamicEntityType.TypeString;
            // BaseTypeString strips any set collection type that AddCollectionTypeIfNeeded added.
            // This lets a to-many relation still compare equal to the target's plain type string.
            var associationDdpdTypeString = SpcfEntityNamesAndTypes.BaseTypeString(sourceBidirectionalDdpd.TypeString);
            if (string.CompareOrdinal(associationDdpdTypeString, targetTypeString) != 0)
            {
                throw new SpcfIllegalArgumentException(SafeDisplayName + " defines bidirectional-relation " + sourceBidirectionalDdpd.SafeDisplayName + " that does not match specified type '" + targetTypeString + "'");
            }

            // Find the target Dynamic Property Definition in the target Dynamic Entity Type.
            SpcfDynamicPropertyDefinition targetBidirectionalDdpd = FindDynamicPropertyDefinition(targetDynamicEntityType, sourceRoleName);

            if (targetBidirectionalDdpd == null)
            {
                throw new SpcfIllegalArgumentException(targetDynamicEntityType.SafeDisplayName + " does not define relation Dynamic Property Definition with name '" + sourceRoleName + "'");
            }
            if (!targetBidirectionalDdpd.IsBidirectional())
            {
                throw new SpcfIllegalArgumentException(targetDynamicEntityType.SafeDisplayName + " defines relation Dynamic Property Definition with name '" + sourceRoleName + "', but it is not bidirectional");
            }
            var sourceTypeString = TypeString;
            // The inverse side was created without a collection type, but it is reduced the same
            // way so that both checks use one rule.
            var backAssociationDdpdTypeString = SpcfEntityNamesAndTypes.BaseTypeString(targetBidirectionalDdpd.TypeString);
            if (string.CompareOrdinal(backAssociationDdpdTypeString, sourceTypeString) != 0)
            {
                throw new SpcfIllegalArgumentException(targetDynamicEntityType.SafeDisplayName + " defines bidirectional-relation " + targetBidirectionalDdpd.SafeDisplayName + " that does not match specified type '" + sourceTypeString + "'");
            }

            // Remove the Bidirectional Dynamic Property Definitions from the Source and Target Dynamic Entity Type PersistentDynamicPropertyDefinitions sets.
            this.PersistentDynamicPropertyDefinitions.Remove(sourceBidirectionalDdpd);
            targetDynamicEntityType.PersistentDynamicPropertyDefinitions.Remove(targetBidirectionalDdpd);
        }
        #endregion
        #endregion

        #region Property identifiers
        /// <summary>
        /// Property identifiers of the metamodel properties of a Dynamic Entity Type.
        /// </summary>
        public sealed class SpcfDynamicEntityTypePropertyId : SpcfPropertyId
        {
            /// <summary>
            /// Indices continue on from SpcfEntity's properties, so these IDs never overlap the
            /// base ones. AdditionalMetadata takes the first index after SpcfEntity's properties,
            /// and TotalProperties is nine more.
            /// </summary>
            public static readonly SpcfDynamicEntityTypePropertyId AdditionalMetadata = new SpcfDynamicEntityTypePropertyId("AdditionalMetadata", SpcfEntity.SpcfEntityPropertyId.TotalProperties);
            public static readonly SpcfDynamicEntityTypePropertyId AllowDynamicSpecialization = new SpcfDynamicEntityTypePropertyId("AllowDynamicSpecialization", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 1));
            public static readonly SpcfDynamicEntityTypePropertyId CustomizesTypeString = new SpcfDynamicEntityTypePropertyId("CustomizesTypeString", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 2));
            public static readonly SpcfDynamicEntityTypePropertyId DynamicPropertyDefinitions = new SpcfDynamicEntityTypePropertyId("DynamicPropertyDefinitions", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 3));
            public static readonly SpcfDynamicEntityTypePropertyId MinorVersion = new SpcfDynamicEntityTypePropertyId("MinorVersion", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 4));
            public static readonly SpcfDynamicEntityTypePropertyId ModelName = new SpcfDynamicEntityTypePropertyId("ModelName", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 5));
            public static readonly SpcfDynamicEntityTypePropertyId ModelVersion = new SpcfDynamicEntityTypePropertyId("ModelVersion", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 6));
            public static readonly SpcfDynamicEntityTypePropertyId Name = new SpcfDynamicEntityTypePropertyId("Name", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 7));
            public static readonly SpcfDynamicEntityTypePropertyId SpecializesTypeString = new SpcfDynamicEntityTypePropertyId("SpecializesTypeString", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 8));
            /// <summary>
            /// checked makes an overflow of the index sum throw during static initialization
            /// instead of wrapping to a negative index.
            /// </summary>
            internal static readonly int TotalProperties = checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 9);
            private int mPropertyIndex = -1;

            /// <summary>
            /// Do not use this constructor explicitly, it should only be used by static initializer for this class.
            /// </summary>
            /// <param name="name">Name of the metamodel property.</param>
            /// <param name="propertyIndex">Index of the metamodel property.</param>
            /// 
            private SpcfDynamicEntityTypePropertyId(string name, int propertyIndex) : base(typeof(SpcfDynamicEntityTypePropertyId), name)
            {
                mPropertyIndex = propertyIndex;
            }

            internal sealed override int MetamodelPropertyIndex
            {
                get { return mPropertyIndex; }
            }

            public override object DefaultValue
            {
                get 
                { 
                    // Model and Minor Version defaults are 0.
                    if (this == ModelVersion || this == MinorVersion) 
                    {
                        return 0;
                    }

                    // The default is false, matching the value Customize assigns.
                    if (this == AllowDynamicSpecialization)
                    {
                        return false;
                    }
                    
                    // All other metamodel properties (those defined in this class) have null defaults.
                    return null;
                }
            }
        }
        #endregion
    }

    #endregion
}
