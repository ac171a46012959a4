/*
 * Holds the shared metamodel state and behaviour of entity types, both static and dynamic,
 * including their property definitions, specialization link, composition relations and
 * authorization basis. Definitions go through a fixed pipeline: persistent definitions are set,
 * the Initialize methods copy them into immediate lists sorted by name, and
 * InitializePropertyDefinitionClosuresMapsAndIndexes then walks the inheritance path (root first)
 * and any extending types to build closures and a lookup map and to assign each own definition its
 * indexes. SetClosureUnmodifiable then freezes the type and its collections. Relationship queries
 * such as specializing, extending and customizing types are forwarded to
 * SpcfEntityInfo.MetadataAccessDelegate on every call. Whether a shared queryable property was set
 * is tracked in EntityCommon, with its ID remapped for dynamic types.
 */
using System;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    /// <summary>
    /// Every entity type answers true to IsMetamodel, and most mutators are one-shot: they throw if
    /// a value is already set, and throw again once the type is marked unmodifiable.
    /// </summary>
    public abstract class SpcfAbstractEntityType: SpcfEntity
    {
        /// <summary>
        /// Guidance text listing, in priority order, the configuration files, binaries, mapping
        /// files, metadata tables and domain tables whose consistency should be checked when the
        /// actual type behind a type string cannot be resolved; being internal, other code in the
        /// assembly can add it to its messages.
        /// </summary>
        internal const string sHelpMessageForUnresolvedActualType = "In order of priority, verify consistency among: 1) the ordered list of " +
            "components to install in the DAC conf file and the list of components to " +
            "load in the component-factory config file, 2) the actual compiled classes " +
            "and JARs on your classpath or DLLs in your working directory, the actual " + 
            "compiled JAR or DLL name and the names in the type string, the fully " +
            "qualified name of the type, and the concatenated segments of the name in " +
            "the type string, 3) the types in the HBM files in the components and the " +
            "concatenated segments of the name in the type string, 4) the rows of " + 
            "metadata in the SPCFENTITYTYPE, SPCFPROPERTYDEFINITION, SPCFDYNAMICENTITYTYPE, " +
            "and SPCFDYNAMICPROPERTYDEFINITION tables in the database, 5) the domain-specific " +
            "tables in the database and the types in the HBM files";

        /// <summary>
        /// Created eagerly as an empty set so that SetClosureUnmodifiable can freeze it without a
        /// null check; static types replace it through PersistentPropertyDefinitions, while dynamic
        /// types keep this empty set.
        /// </summary>
        private ISpcfDataSet<SpcfPropertyDefinition> mPersistentPropertyDefinitions = SpcfDataSetFactory.CreateInstance<SpcfPropertyDefinition>(typeof(SpcfPropertyDefinition));
        /// <summary>
        /// Own static definitions sorted by name; null until InitializePropertyDefinitions runs,
        /// and several methods treat null as "not initialized" and throw.
        /// </summary>
        private ISpcfDataList<SpcfPropertyDefinition> mImmediatePropertyDefinitions;
        /// <summary>
        /// Eager empty set for the same reason as the static one; only dynamic types replace it,
        /// through PersistentDynamicPropertyDefinitions.
        /// </summary>
        private ISpcfDataSet<SpcfDynamicPropertyDefinition> mPersistentDynamicPropertyDefinitions = SpcfDataSetFactory.CreateInstance<SpcfDynamicPropertyDefinition>(typeof(SpcfDynamicPropertyDefinition));
        /// <summary>
        /// Own dynamic definitions sorted by name; null until InitializeDynamicPropertyDefinitions,
        /// and static types receive an empty list here.
        /// </summary>
        private ISpcfDataList<SpcfDynamicPropertyDefinition> mImmediateDynamicPropertyDefinitions;
        /// <summary>
        /// Static definitions followed by dynamic ones, built lazily by the
        /// AbstractPropertyDefinitions getter; CleanUp resets it to null so the next read rebuilds
        /// it.
        /// </summary>
        private ISpcfDataList<SpcfAbstractPropertyDefinition> mImmediateAbstractPropertyDefinitions;
        /// <summary>
        /// Static definitions of every type on the inheritance path, root first, then those added
        /// by extending types; null until the closures are built.
        /// </summary>
        private ISpcfDataList<SpcfPropertyDefinition> mPropertyDefinitionsClosure;
        /// <summary>
        /// Size of the closure before extending-type definitions are appended, so definitions at
        /// positions below this value come from the inheritance path.
        /// </summary>
        private int mNonExtendingPropertyDefinitionsCount;
        /// <summary>
        /// Dynamic definitions of the inheritance path, root first, without those added by
        /// customizing types.
        /// </summary>
        private ISpcfDataList<SpcfDynamicPropertyDefinition> mDynamicPropertyDefinitionsClosureNoCustomizations;
        /// <summary>
        /// Lookup name to definition for the static closure and the dynamic no-customization
        /// closure; FindPropertyDefinitionUnchecked consults it first.
        /// </summary>
        private SpcfHashMap<string, SpcfAbstractPropertyDefinition> mAbstractPropertyDefinitionsClosureNoCustomizationsMap;
        /// <summary>
        /// Used as a set: the keys are the contributing types and every value is null.
        /// </summary>
        private SpcfHashMap<SpcfAbstractEntityType, object> mContributingEntityTypes;
        private bool mIsUnmodifiable;
        /// <summary>
        /// Cached result of IsRealmScoped, valid only once mIsRealmScopedSet is true.
        /// </summary>
        private bool mIsRealmScoped;
        private bool mIsRealmScopedSet;
        /// <summary>
        /// Defaults to false and can only be switched on, once, by SetAbstract; mIsAbstractSet
        /// guards against a second call.
        /// </summary>
        private bool mIsAbstract;
        private bool mIsAbstractSet;
        private bool mAllowDynamicSpecialization;
        /// <summary>
        /// Raw type string of the specialized type; once it is non-null, the setter only accepts
        /// the same string again.
        /// </summary>
        private string mSpecializesTypeString;
        /// <summary>
        /// Becomes true when a non-null specializes type string is assigned and is never reset.
        /// </summary>
        private bool mIsSpecialization;
        private bool mIsSpecializesTypeStringValidated;
        /// <summary>
        /// The three parsed parts are filled by ValidateSpecializesTypeString and stay null when
        /// the string is null.
        /// </summary>
        private string mSpecializesFullModelName;
        private string mSpecializesSimpleModelName;
        private string mSpecializesAssemblyName;
        /// <summary>
        /// Resolved specialized type; stays null for the root type, which ends every walk up the
        /// chain.
        /// </summary>
        private SpcfAbstractEntityType mSpecializes;
        /// <summary>
        /// Together with mCompositionParentPropertyDefinition, filled by ResolveCompositionParent;
        /// the two flags below tell "not resolved yet" apart from "resolved, no parent".
        /// </summary>
        private SpcfAbstractEntityType mCompositionParent;
        private SpcfAbstractPropertyDefinition mCompositionParentPropertyDefinition;
        private bool mIsCompositionParentSet;
        private bool mHasCompositionParent;
        private SpcfAbstractEntityType mRootCompositionParent;
        private bool mIsRootCompositionParentSet;
        /// <summary>
        /// Null until ResolveCompositionChildren runs; that null is the "not resolved" marker the
        /// getters check.
        /// </summary>
        private ISpcfDataList<SpcfAbstractEntityType> mCompositionChildren;
        private bool mHasCompositionChildren;
        /// <summary>
        /// Null means not set, so the setter rejects null values.
        /// </summary>
        private SpcfAbstractEntityType mAuthorizationBasis;
        /// <summary>
        /// Root-first chain built once by InheritancePath and cached.
        /// </summary>
        private ISpcfDataList<SpcfAbstractEntityType> mInheritancePath;
        /// <summary>
        /// Set only at the very end of InitializePropertyDefinitionClosuresMapsAndIndexes; the
        /// public lookups throw while it is false.
        /// </summary>
        private bool mArePropertyDefinitionClosuresMapsAndIndexesSet;

        /// <summary>
        /// Drives most branches here: which persistent set is legal, how shared property IDs are
        /// remapped, IsUpdatable, and the checks in the Specializes setter.
        /// </summary>
        public abstract bool IsDynamic();

        internal abstract void ValidateTypeString();

        internal abstract bool IsTypeStringValidated();

        /// <summary>
        /// A root type must have a null specializes string, and extensions and customizations may
        /// only specialize a root type.
        /// </summary>
        public abstract bool IsRootEntityType();

        internal abstract void ResolveActualType();

        internal abstract bool IsActualTypeSet();

        public abstract string SimpleTypeName();

        public abstract string TypeName();

        /// <summary>
        /// Chooses which capacity bounds the dynamic positions assigned during index
        /// initialization: MaxDataValues when true, MaxFieldValues otherwise.
        /// </summary>
        public abstract bool DefinesFreestandingDynamicEntities();

        public abstract string MinorVersionedTypeName();

        public abstract bool HasQueryableMetamodelProperties();

        /// <summary>
        /// Checked on the target by the Specializes setter when the specializing type is static;
        /// dynamic specializers use AllowsDynamicSpecialization instead.
        /// </summary>
        public abstract bool AllowsSpecialization();

        internal abstract void ResolveActualSpecializedType();

        /// <summary>
        /// An extension type may only specialize a root type, is never itself specializable, and
        /// changes how index initialization walks the extending-types closure.
        /// </summary>
        public abstract bool IsExtension();

        /// <summary>
        /// A customization type may only specialize a root type and takes its dynamic positions
        /// after the global customizing definitions.
        /// </summary>
        public abstract bool IsCustomization();

        /// <summary>
        /// Used to prefix almost every exception message thrown in this class.
        /// </summary>
        internal abstract override string SafeDisplayName
        {
            get;
        }

        /// <summary>
        /// The Specializes setter compares this value on the target with the stored specializes
        /// type string.
        /// </summary>
        public abstract string TypeString
        {
            get;
            internal set;
        }

        internal abstract string RawTypeString
        {
            get;
        }

        public abstract string UnversionedTypeString
        {
            get;
        }

        public abstract string AssemblyName
        {
            get;
        }

        public abstract string ModelName
        {
            get;
            internal set;
        }

        public abstract int ModelVersion
        {
            get;
            internal set;
        }

        public abstract int MinorVersion
        {
            get;
            internal set;
        }

        public abstract string SimpleModelName
        {
            get;
        }

        public abstract string FullModelName
        {
            get;
        }

        public abstract string ModelAlias
        {
            get;
            internal set;
        }

        public abstract System.Type ActualType
        {
            get;
        }

        public abstract bool AllowSpecialization
        {
            get;
            internal set;
        }

        public abstract System.Type ActualSpecializedType
        {
            get;
        }

        public abstract SpcfEntityType FirstNonDynamicSpecializedType
        {
            get;
        }

        public abstract bool AllowExtension
        {
            get;
            internal set;
        }

        internal abstract string RawExtendsTypeString
        {
            get;
        }

        public abstract SpcfEntityType Extends
        {
            get;
            internal set;
        }

        /// <summary>
        /// Each own static definition receives its defining type's value of this property when its
        /// index is set.
        /// </summary>
        public abstract SpcfPropertyDefinition ExtendsPropertyDefinition
        {
            get;
        }

        public abstract bool AllowCustomization
        {
            get;
            internal set;
        }

        public abstract string CustomizesSimpleModelName
        {
            get;
        }

        public abstract string CustomizesFullModelName
        {
            get;
        }

        public abstract string CustomizesAssemblyName
        {
            get;
        }

        public abstract System.Type ActualCustomizedType
        {
            get;
        }

        public abstract SpcfEntityType Customizes
        {
            get;
            internal set;
        }

        /// <summary>
        /// Static types get the ID unchanged. For a dynamic type, the three shared IDs map to their
        /// dynamic counterparts: for example PropertyDefinitions becomes
        /// DynamicPropertyDefinitions, so the persistent dynamic setter (which tracks
        /// PropertyDefinitions) and ArePersistentPropertyDefinitionsSet both work with the same
        /// dynamic flag.
        /// </summary>
        private SpcfPropertyId AdjustSharedPropertyId(SpcfEntityType.SpcfEntityTypePropertyId propertyId)
        {
            SpcfPropertyId adjustedPropertyId=propertyId;
            if (IsDynamic())
            {
                if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.AllowDynamicSpecialization)
                {
                    adjustedPropertyId=SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.AllowDynamicSpecialization;
                } else
                {
                    if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.PropertyDefinitions)
                    {
                        adjustedPropertyId=SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.DynamicPropertyDefinitions;
                    } else
                    {
                        if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.SpecializesTypeString)
                        {
                            adjustedPropertyId=SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.SpecializesTypeString;
                        } else
                        {
                            // Any other ID is not shared, so for a dynamic type the call is
                            // rejected rather than recorded under a wrong ID.
                            throw new SpcfIllegalArgumentException(SafeDisplayName+" Property ID '"+propertyId.PropertyIdName+"' is not shared with Dynamic Entity Type");
                        }}}}
            return adjustedPropertyId;
        }


        /// <summary>
        /// All three helpers pass the ID through AdjustSharedPropertyId first, so static and
        /// dynamic types share one code path for the shared properties.
        /// </summary>
        private void TrackSharedQueryableMetamodelPropertySet(SpcfEntityType.SpcfEntityTypePropertyId propertyId)
        {
            this.EntityCommon.TrackQueryableMetamodelPropertySet(AdjustSharedPropertyId(propertyId));
            return;
        }


        private bool IsSharedQueryableMetamodelPropertySet(SpcfEntityType.SpcfEntityTypePropertyId propertyId)
        {
            return this.EntityCommon.IsQueryableMetamodelPropertySet(AdjustSharedPropertyId(propertyId));
        }


        /// <summary>
        /// Getters call this before returning a shared value, so reading a property that was
        /// skipped during load fails instead of returning a default.
        /// </summary>
        private void AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityType.SpcfEntityTypePropertyId propertyId)
        {
            this.EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(AdjustSharedPropertyId(propertyId));
            return;
        }


        internal override bool IsMetamodel()
        {
            return true;
        }


        /// <summary>
        /// True once a non-null persistent set was assigned; for dynamic types the tracked ID is
        /// the remapped dynamic one, so either setter can satisfy this check.
        /// </summary>
        internal virtual bool ArePersistentPropertyDefinitionsSet()
        {
            return IsSharedQueryableMetamodelPropertySet(SpcfEntityType.SpcfEntityTypePropertyId.PropertyDefinitions);
        }


        /// <summary>
        /// Sets only the flag read by AssertModifiable; collections are frozen by
        /// SetClosureUnmodifiable, which calls this last.
        /// </summary>
        internal virtual void SetUnmodifiable()
        {
            mIsUnmodifiable=true;
            return;
        }


        /// <summary>
        /// Requires the persistent definitions to be set. It clears dates on the type, freezes both
        /// persistent sets, then clears dates on and freezes each own definition before freezing
        /// the list that holds them; lists that were never built are skipped, so this can run
        /// before the closures exist.
        /// </summary>
        internal virtual void SetClosureUnmodifiable()
        {
            if (!ArePersistentPropertyDefinitionsSet())
            {
                throw new SpcfMetamodelConstraintException("Cannot set unmodifiable in "+SafeDisplayName+" before persistent Property Definitions are set");
            }
            this.EntityCommon.ClearDates();
            mPersistentPropertyDefinitions.SetUnmodifiable();
            mPersistentDynamicPropertyDefinitions.SetUnmodifiable();
            if (mImmediatePropertyDefinitions != null)
            {
                // Reading through PropertyDefinitions is safe here because the null check above
                // excludes the getter's exception.
                ISpcfIterator<SpcfPropertyDefinition> i0=PropertyDefinitions.Iterator;
                while (i0.HasNext())
                {
                    SpcfPropertyDefinition propertyDefinition=i0.Next();
                    propertyDefinition.EntityCommon.ClearDates();
                    propertyDefinition.SetUnmodifiable();
                }
                mImmediatePropertyDefinitions.SetUnmodifiable();
            }
            if (mImmediateDynamicPropertyDefinitions != null)
            {
                ISpcfIterator<SpcfDynamicPropertyDefinition> i1=DynamicPropertyDefinitions.Iterator;
                while (i1.HasNext())
                {
                    SpcfDynamicPropertyDefinition dynamicPropertyDefinition=i1.Next();
                    dynamicPropertyDefinition.EntityCommon.ClearDates();
                    dynamicPropertyDefinition.SetUnmodifiable();
                }
                mImmediateDynamicPropertyDefinitions.SetUnmodifiable();
            }
            if (mPropertyDefinitionsClosure != null)
            {
                mPropertyDefinitionsClosure.SetUnmodifiable();
            }
            if (mDynamicPropertyDefinitionsClosureNoCustomizations != null)
            {
                mDynamicPropertyDefinitionsClosureNoCustomizations.SetUnmodifiable();
            }
            SetUnmodifiable();
            return;
        }


        public virtual bool IsUnmodifiable()
        {
            return mIsUnmodifiable;
        }


        /// <summary>
        /// Called first by most setters and initializers; once the type is unmodifiable they throw
        /// a model-constraint exception that names the property.
        /// </summary>
        protected virtual void AssertModifiable(string propertyName)
        {
            if (IsUnmodifiable())
            {
                throw new SpcfModelConstraintException("Cannot set Property '"+propertyName+"' in unmodifiable "+SafeDisplayNameSuffixed);
            }
            return;
        }


        /// <summary>
        /// Only the merged list is dropped; it is rebuilt on the next AbstractPropertyDefinitions
        /// read, provided both immediate lists are still set.
        /// </summary>
        internal virtual void CleanUp()
        {
            mImmediateAbstractPropertyDefinitions=null;
            return;
        }


        /// <summary>
        /// Only dynamic types are updatable; ClearForUpdate applies the same rule.
        /// </summary>
        public virtual bool IsUpdatable()
        {
            return IsDynamic();
        }


        /// <summary>
        /// Computed on first call and cached. Static types keep the field default of false; a
        /// dynamic type is realm scoped when its ModelName equals RealmScopedMetadataModelName
        /// ordinally. A later change to ModelName is not reflected. Realm-scoped types receive no
        /// DynamicPosition during index initialization.
        /// </summary>
        public virtual bool IsRealmScoped()
        {
            if (!mIsRealmScopedSet)
            {
                if (IsDynamic())
                {
                    mIsRealmScoped = string.CompareOrdinal(ModelName, SpcfDynamicEntityType.RealmScopedMetadataModelName) == 0;
                }
                mIsRealmScopedSet=true;
            }
            return mIsRealmScoped;
        }


        public virtual bool RequiresDynamicPersistence()
        {
            return SpcfEntityInfo.MetadataAccessDelegate.RequiresDynamicPersistence(this);
        }


        /// <summary>
        /// One-shot: a second call throws even though it would store the same value, and there is
        /// no way to set false explicitly.
        /// </summary>
        internal virtual void SetAbstract()
        {
            AssertModifiable("Is Abstract");
            if (mIsAbstractSet)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Is Abstract");
            }
            mIsAbstract=true;
            mIsAbstractSet=true;
            return;
        }


        public virtual bool IsAbstract()
        {
            return mIsAbstract;
        }


        /// <summary>
        /// Queries the delegate on every call; nothing is cached.
        /// </summary>
        public virtual bool IsSpecialized()
        {
            return SpecializingTypes.Size > 0;
        }


        public virtual bool AllowsDynamicSpecialization()
        {
            return AllowDynamicSpecialization;
        }


        public virtual bool IsDynamicallySpecialized()
        {
            return DynamicallySpecializingTypes.Size > 0;
        }


        /// <summary>
        /// Must run once, after the specializes string is assigned and before the Specializes
        /// setter or the three parsed-name getters. A root type must have a null string; a static
        /// non-root type must have one; a dynamic non-root type may lack one only if its raw
        /// customizes string is set. A valid non-null string is split into simple model name, full
        /// model name and assembly name.
        /// </summary>
        internal virtual void ValidateSpecializesTypeString()
        {
            AssertModifiable("Specializes Type String");
            AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityType.SpcfEntityTypePropertyId.SpecializesTypeString);
            if (IsSpecializesTypeStringValidated())
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Specializes Type String");
            }
            if (IsRootEntityType())
            {
                if (mSpecializesTypeString != null)
                {
                    throw new SpcfModelConstraintException("The Entity Type for Entity must have a null specializes, but "+SafeDisplayName+" has a non-null specializes type string");
                }
            } else
            {
                if (mSpecializesTypeString == null)
                {
                    if (IsDynamic())
                    {
                        SpcfDynamicEntityType thisAsDynamic=((SpcfDynamicEntityType) this);
                        if (thisAsDynamic.RawCustomizesTypeString == null)
                        {
                            throw new SpcfModelConstraintException(SafeDisplayName+" has null specializes and null customizes type strings");
                        }
                    } else
                    {
                        throw new SpcfModelConstraintException(SafeDisplayName+" is not the root Entity Type, but it has a null specializes type string");
                    }
                } else
                {
                    // The syntax check receives the dynamic flag; collection types are rejected
                    // separately below because they pass this check.
                    if (!SpcfEntityNamesAndTypes.IsValidTypeString(mSpecializesTypeString, false, true, IsDynamic()))
                    {
                        throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed+"Specializes Type String '"+mSpecializesTypeString+"'");
                    }
                    if (SpcfEntityNamesAndTypes.HasCollectionType(mSpecializesTypeString))
                    {
                        throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed+"Specializes Type String '"+mSpecializesTypeString+"' cannot have a collection type");
                    }
                    mSpecializesSimpleModelName=SpcfEntityNamesAndTypes.GetSimpleModelNameFromTypeString(mSpecializesTypeString);
                    mSpecializesFullModelName=SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(mSpecializesTypeString);
                    mSpecializesAssemblyName=SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(mSpecializesTypeString);
                }}
            // Reached on every path that does not throw, including the null cases, so validation
            // also records "no specializes".
            mIsSpecializesTypeStringValidated=true;
        }


        internal virtual bool IsSpecializesTypeStringValidated()
        {
            return mIsSpecializesTypeStringValidated;
        }


        /// <summary>
        /// Reflects only whether a non-null string was ever assigned, not whether Specializes was
        /// resolved.
        /// </summary>
        public virtual bool IsSpecialization()
        {
            return mIsSpecialization;
        }


        public virtual bool AllowsExtension()
        {
            return AllowExtension;
        }


        /// <summary>
        /// The extension and customization queries below each ask the delegate on every call.
        /// </summary>
        public virtual bool IsExtended()
        {
            return ExtendingTypes.Size > 0;
        }


        public virtual bool IsExtendedTransitively()
        {
            return ExtendingTypesClosure.Size > 0;
        }


        public virtual bool AllowsCustomization()
        {
            return AllowCustomization;
        }


        /// <summary>
        /// Checks the single direct customizing type; the transitive variant checks the size of the
        /// closure list instead.
        /// </summary>
        public virtual bool IsCustomized()
        {
            return CustomizingType != null;
        }


        public virtual bool IsCustomizedTransitively()
        {
            return CustomizingTypesClosure.Size > 0;
        }


        /// <summary>
        /// Walks this type and then each ancestor through Specializes, scanning each one's merged
        /// static and dynamic definitions. At most one composition-parent definition may exist in
        /// the whole chain; a second one throws. The parent recorded is the found definition's
        /// EntityType. For example, if B specializes A and only A declares parent property p, then
        /// B's parent is p's EntityType.
        /// </summary>
        internal virtual void ResolveCompositionParent()
        {
            AssertModifiable("Composition Parent");
            if (mIsCompositionParentSet)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Composition-relation Parent Entity Type");
            }
            if (mImmediatePropertyDefinitions == null)
            {
                throw new SpcfNotInitializedException("Unable to set composition-relation parent Entity Type in "+SafeDisplayName+" because Property Definitions are not set");
            }
            SpcfAbstractEntityType curType=this;
            SpcfAbstractEntityType foundType=null;
            SpcfAbstractPropertyDefinition foundPropDef=null;
            while (curType != null)
            {
                // Reading an ancestor's AbstractPropertyDefinitions builds its merged list on
                // demand, which throws unless that ancestor's immediate lists are already
                // initialized.
                ISpcfIterator<SpcfAbstractPropertyDefinition> i=curType.AbstractPropertyDefinitions.Iterator;
                while (i.HasNext())
                {
                    SpcfAbstractPropertyDefinition curPropDef=i.Next();
                    if (curPropDef.IsCompositionParent())
                    {
                        if (foundType != null)
                        {
                            throw new SpcfMetadataInconsistencyException(SafeDisplayName+" cannot have Property Definitions '"+foundType.TypeName()+"' and '"+curPropDef.TypeName()+"' that are both composition-relation parents");
                        } else
                        {
                            foundType=curPropDef.EntityType;
                            foundPropDef=curPropDef;
                        }
                    }
                }
                curType=curType.Specializes;
            }
            if (foundType != null)
            {
                mCompositionParent=foundType;
                mCompositionParentPropertyDefinition=foundPropDef;
                mHasCompositionParent=true;
            }
            // Marked resolved even when nothing was found; HasCompositionParent then returns false
            // and CompositionParent returns null.
            mIsCompositionParentSet=true;
        }


        public virtual bool HasCompositionParent()
        {
            if (!mIsCompositionParentSet)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Composition-relation Parent Entity Type");
            }
            return mHasCompositionParent;
        }


        /// <summary>
        /// Uses the same walk as ResolveCompositionParent but collects the EntityType of every
        /// composition-child definition, this type's first and then each ancestor's, without
        /// removing duplicates. The precondition checks only the persistent definitions, but the
        /// walk still needs the immediate lists through AbstractPropertyDefinitions.
        /// </summary>
        internal virtual void ResolveCompositionChildren()
        {
            AssertModifiable("Composition Children");
            if (mCompositionChildren != null)
            {
                throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Composition-children Entity Types");
            }
            if (!ArePersistentPropertyDefinitionsSet())
            {
                throw new SpcfNotInitializedException("Unable to set composition-children Entity Types in "+SafeDisplayName+" because Property Definitions are not set");
            }
            mCompositionChildren=SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
            SpcfAbstractEntityType curType=this;
            while (curType != null)
            {
                ISpcfIterator<SpcfAbstractPropertyDefinition> i=curType.AbstractPropertyDefinitions.Iterator;
                while (i.HasNext())
                {
                    SpcfAbstractPropertyDefinition curPropDef=i.Next();
                    if (curPropDef.IsCompositionChild())
                    {
                        mCompositionChildren.Add(curPropDef.EntityType);
                    }
                }
                curType=curType.Specializes;
            }
            // Frozen right away, so callers of CompositionChildren can never change it.
            mCompositionChildren.SetUnmodifiable();
            mHasCompositionChildren = mCompositionChildren.Size > 0;
        }


        public virtual bool HasCompositionChildren()
        {
            if (mCompositionChildren == null)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Composition-child Entity Types");
            }
            return mHasCompositionChildren;
        }


        /// <summary>
        /// Dynamic types get an empty static list. Static types copy the persistent set into an
        /// array list, sort it ordinally by Name and copy it into a fresh list, which makes the
        /// order independent of set iteration; this order later fixes the property indexes. For
        /// example, names b, A, a sort as A, a, b.
        /// </summary>
        internal virtual void InitializePropertyDefinitions()
        {
            AssertModifiable("Property Definitions");
            if (mImmediatePropertyDefinitions != null)
            {
                throw new SpcfAlreadyInitializedException(SafeDisplayNameSuffixed+"Property Definitions");
            }
            if (IsDynamic())
            {
                mImmediatePropertyDefinitions=SpcfDataListFactory.CreateInstance<SpcfPropertyDefinition>();
            } else
            {
                if (!ArePersistentPropertyDefinitionsSet())
                {
                    throw new SpcfNotInitializedException("Unable to initialize Property Definitions in "+SafeDisplayName+" because persistent Property Definitions are not set");
                }
                // The sort helper works on an array list, so the set is copied first.
                SpcfArrayList<SpcfPropertyDefinition> orderedPropertyDefinitions=SpcfArrayList<object>.CreateInstance<SpcfPropertyDefinition>();
                ISpcfIterator<SpcfPropertyDefinition> i0=PersistentPropertyDefinitions.Iterator;
                while (i0.HasNext())
                {
                    orderedPropertyDefinitions.Add(i0.Next());
                }
                SpcfCollectionsUtil.Sort<Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfPropertyDefinition>(orderedPropertyDefinitions, sPropertyDefinitionsComparer);
                ISpcfIterator<SpcfPropertyDefinition> i1=orderedPropertyDefinitions.Iterator;
                mImmediatePropertyDefinitions=SpcfDataListFactory.CreateInstance<SpcfPropertyDefinition>();
                while (i1.HasNext())
                {
                    mImmediatePropertyDefinitions.Add(i1.Next());
                }
            }
        }


        /// <summary>
        /// Mirrors InitializePropertyDefinitions with the roles reversed: static types get an empty
        /// dynamic list and dynamic types get their persistent dynamic definitions sorted by name.
        /// </summary>
        internal virtual void InitializeDynamicPropertyDefinitions()
        {
            AssertModifiable("Dynamic Property Definitions");
            if (mImmediateDynamicPropertyDefinitions != null)
            {
                throw new SpcfAlreadyInitializedException(SafeDisplayNameSuffixed+"Dynamic Property Definitions");
            }
            if (!IsDynamic())
            {
                mImmediateDynamicPropertyDefinitions=SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition>();
            } else
            {
                // For a dynamic type this flag is the remapped dynamic one that the persistent
                // dynamic setter tracks.
                if (!ArePersistentPropertyDefinitionsSet())
                {
                    throw new SpcfNotInitializedException("Unable to initialize Dynamic Property Definitions in "+SafeDisplayName+" because persistent Dynamic Property Definitions are not set");
                }
                SpcfArrayList<SpcfDynamicPropertyDefinition> orderedPropertyDefinitions=SpcfArrayList<object>.CreateInstance<SpcfDynamicPropertyDefinition>();
                ISpcfIterator<SpcfDynamicPropertyDefinition> i0=PersistentDynamicPropertyDefinitions.Iterator;
                while (i0.HasNext())
                {
                    orderedPropertyDefinitions.Add(i0.Next());
                }
                SpcfCollectionsUtil.Sort<Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfDynamicPropertyDefinition>(orderedPropertyDefinitions, sDynamicPropertyDefinitionsComparer);
                ISpcfIterator<SpcfDynamicPropertyDefinition> i1=orderedPropertyDefinitions.Iterator;
                mImmediateDynamicPropertyDefinitions=SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition>();
                while (i1.HasNext())
                {
                    mImmediateDynamicPropertyDefinitions.Add(i1.Next());
                }
            }
        }


        /// <summary>
        /// Requires both immediate lists. Static definitions come first, so an item at dynamic
        /// index i sits at static count plus i. There is no modifiability check, which lets the
        /// lazy getter rebuild the list after CleanUp even on a frozen type.
        /// </summary>
        internal virtual void InitializeAbstractPropertyDefinitions()
        {
            if (mImmediateAbstractPropertyDefinitions != null)
            {
                throw new SpcfAlreadyInitializedException(SafeDisplayNameSuffixed+"Abstract Property Definitions");
            }
            if (mImmediatePropertyDefinitions == null)
            {
                throw new SpcfNotInitializedException("Unable to initialize Abstract Property Definitions in "+SafeDisplayName+" because Property Definitions are not set");
            }
            if (mImmediateDynamicPropertyDefinitions == null)
            {
                throw new SpcfNotInitializedException("Unable to initialize Abstract Property Definitions in "+SafeDisplayName+" because Dynamic Property Definitions are not set");
            }
            mImmediateAbstractPropertyDefinitions=SpcfDataListFactory.CreateInstance<SpcfAbstractPropertyDefinition>();
            ISpcfIterator<SpcfPropertyDefinition> i0=PropertyDefinitions.Iterator;
            while (i0.HasNext())
            {
                mImmediateAbstractPropertyDefinitions.Add(i0.Next());
            }
            ISpcfIterator<SpcfDynamicPropertyDefinition> i1=DynamicPropertyDefinitions.Iterator;
            while (i1.HasNext())
            {
                mImmediateAbstractPropertyDefinitions.Add(i1.Next());
            }
        }


        /// <summary>
        /// Builds the static and dynamic closures, the lookup map and the contributing-types set,
        /// then gives every own definition its indexes. extendingTypesClosure and
        /// customizingPropertyDefinitionsClosure may be null, but a customization type reads the
        /// customizing closure's size unconditionally. Every ancestor must have its immediate lists
        /// and Specializes set beforehand.
        /// </summary>
        internal virtual void InitializePropertyDefinitionClosuresMapsAndIndexes(ISpcfDataList<SpcfEntityType> extendingTypesClosure, int globalCustomizingPropertyDefinitionsClosureSize, ISpcfDataList<SpcfDynamicPropertyDefinition> customizingPropertyDefinitionsClosure)
        {
            if (mImmediatePropertyDefinitions == null)
            {
                throw new SpcfNotInitializedException("Unable to initialize Property Definitions closures, maps, and indexes in "+SafeDisplayName+" because Property Definitions are not set");
            }
            if (mImmediateDynamicPropertyDefinitions == null)
            {
                throw new SpcfNotInitializedException("Unable to initialize Property Definitions closures, maps, and indexes in "+SafeDisplayName+" because Dynamic Property Definitions are not set");
            }
            // Reading the path here caches it, so Specializes must already be resolved along the
            // whole chain.
            ISpcfDataList<Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfAbstractEntityType> inheritancePath=InheritancePath;
            ISpcfIterator<SpcfAbstractEntityType> contributingTypeIterator=null;
            ISpcfIterator<SpcfPropertyDefinition> propertyIterator=null;
            ISpcfIterator<SpcfDynamicPropertyDefinition> dynamicPropertyIterator=null;
            mAbstractPropertyDefinitionsClosureNoCustomizationsMap=SpcfHashMap<object, object>.CreateInstance<string, SpcfAbstractPropertyDefinition>();
            mPropertyDefinitionsClosure=SpcfDataListFactory.CreateInstance<SpcfPropertyDefinition>();
            // Going root first places ancestor definitions before descendant ones, each type's own
            // definitions in name order.
            contributingTypeIterator=inheritancePath.Iterator;
            while (contributingTypeIterator.HasNext())
            {
                SpcfAbstractEntityType curContributingType=contributingTypeIterator.Next();
                propertyIterator=curContributingType.PropertyDefinitions.Iterator;
                while (propertyIterator.HasNext())
                {
                    SpcfPropertyDefinition curPropDef=propertyIterator.Next();
                    mPropertyDefinitionsClosure.Add(curPropDef);
                    mAbstractPropertyDefinitionsClosureNoCustomizationsMap.Add(curPropDef.LookupName, curPropDef);
                }
            }
            // For example, a root with 3 definitions and this type with 2 give a count of 5 before
            // any extending definitions.
            mNonExtendingPropertyDefinitionsCount=mPropertyDefinitionsClosure.Size;
            // For an extension, the extending types listed before it add nothing to the closure,
            // and their definitions are only counted into propertyPosition. For other types, each
            // visited extending type adds its definitions except its extends-property definition.
            bool extendsAllTypesInClosure=IsExtension();
            int propertyPosition=0;
            if (extendingTypesClosure != null)
            {
                ISpcfIterator<SpcfEntityType> extendingTypeIterator=extendingTypesClosure.Iterator;
                while (extendingTypeIterator.HasNext())
                {
                    SpcfEntityType curContributingType=extendingTypeIterator.Next();
                    // The walk stops at this type, so only extending types listed before it are
                    // visited; if this type is not in the list, all of them are visited. For
                    // example, with extension E2 in the list E1 (2 definitions), E2, E3,
                    // propertyPosition ends at 2.
                    if (curContributingType.Equals(this))
                    {
                        break;
                    }
                    propertyIterator=curContributingType.PropertyDefinitions.Iterator;
                    while (propertyIterator.HasNext())
                    {
                        SpcfPropertyDefinition curPropDef=propertyIterator.Next();
                        if (extendsAllTypesInClosure)
                        {
                            propertyPosition++;
                        } else
                        {
                            if (!curPropDef.IsExtendsPropertyDefinition())
                            {
                                mPropertyDefinitionsClosure.Add(curPropDef);
                                mAbstractPropertyDefinitionsClosureNoCustomizationsMap.Add(curPropDef.LookupName, curPropDef);
                            }
                        }
                    }
                }
            }
            // Dynamic definitions are added only from the inheritance path; extending types
            // contribute no dynamic definitions here.
            mDynamicPropertyDefinitionsClosureNoCustomizations=SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition>();
            contributingTypeIterator=inheritancePath.Iterator;
            while (contributingTypeIterator.HasNext())
            {
                SpcfAbstractEntityType curContributingType=contributingTypeIterator.Next();
                dynamicPropertyIterator=curContributingType.DynamicPropertyDefinitions.Iterator;
                while (dynamicPropertyIterator.HasNext())
                {
                    SpcfDynamicPropertyDefinition curDynamicPropDef=dynamicPropertyIterator.Next();
                    mDynamicPropertyDefinitionsClosureNoCustomizations.Add(curDynamicPropDef);
                    mAbstractPropertyDefinitionsClosureNoCustomizationsMap.Add(curDynamicPropDef.LookupName, curDynamicPropDef);
                }
            }
            // Contributing types are the inheritance path, plus the whole extending-types closure
            // when this type is not itself an extension.
            mContributingEntityTypes=SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object>();
            contributingTypeIterator=inheritancePath.Iterator;
            while (contributingTypeIterator.HasNext())
            {
                mContributingEntityTypes.Add(contributingTypeIterator.Next(), null);
            }
            if (!IsExtension() && extendingTypesClosure != null)
            {
                ISpcfIterator<SpcfEntityType> extendingTypeIterator=extendingTypesClosure.Iterator;
                while (extendingTypeIterator.HasNext())
                {
                    mContributingEntityTypes.Add(extendingTypeIterator.Next(), null);
                }
            }
            // Start index for own static definitions. An extension starts at propertyPosition. Any
            // other type counts closure entries whose defining type is not an extension and
            // subtracts its own count, since its own definitions are the last inherited ones.
            // Example: root 3, own 2, extensions 4, so closure 9, non-extension count 5, start 3,
            // and own definitions get 3 and 4.
            int propertyClosurePosition=0;
            if (extendsAllTypesInClosure)
            {
                propertyClosurePosition=propertyPosition;
            } else
            {
                propertyIterator=mPropertyDefinitionsClosure.Iterator;
                int nonExtensionPropertyPosition=0;
                while (propertyIterator.HasNext())
                {
                    SpcfPropertyDefinition curPropDef=propertyIterator.Next();
                    if (!curPropDef.DefiningEntityType.IsExtension())
                    {
                        nonExtensionPropertyPosition++;
                    }
                }
                propertyClosurePosition = nonExtensionPropertyPosition - mImmediatePropertyDefinitions.Size;
            }
            // Own definitions get consecutive closure positions; all of them get the same
            // propertyPosition and their defining type's extends-property definition.
            propertyIterator=mImmediatePropertyDefinitions.Iterator;
            while (propertyIterator.HasNext())
            {
                SpcfPropertyDefinition curPropDef=propertyIterator.Next();
                SpcfPropertyDefinition extendsPropDef=curPropDef.DefiningEntityType.ExtendsPropertyDefinition;
                curPropDef.SetPropertyIndex(propertyClosurePosition, propertyPosition, extendsPropDef);
                propertyClosurePosition++;
            }
            // Start index for own dynamic definitions. A customization starts after the global and
            // customizing closure sizes minus its own count, for example 10 + 4 − 4 = 10, and its
            // total offset stays 0. Other types start at the no-customization closure size minus
            // their own count and add the global and customizing sizes as an offset when a
            // customizing closure is given.
            int totalCustomizingPropertyDefinitionsClosureSize=0;
            if (IsCustomization())
            {
                propertyClosurePosition = globalCustomizingPropertyDefinitionsClosureSize + customizingPropertyDefinitionsClosure.Size - mImmediateDynamicPropertyDefinitions.Size;
            } else
            {
                if (customizingPropertyDefinitionsClosure != null)
                {
                    totalCustomizingPropertyDefinitionsClosureSize = globalCustomizingPropertyDefinitionsClosureSize + customizingPropertyDefinitionsClosure.Size;
                }
                propertyClosurePosition = mDynamicPropertyDefinitionsClosureNoCustomizations.Size - mImmediateDynamicPropertyDefinitions.Size;
            }
            // Valid dynamic positions run from 0 to the capacity minus one, and the freestanding
            // flag decides which capacity applies.
            int maxPosition=-1;
            if (DefinesFreestandingDynamicEntities())
            {
                maxPosition = SpcfDynamicEntityType.MaxDataValues - 1;
            } else
            {
                maxPosition = SpcfDynamicEntityType.MaxFieldValues - 1;
            }
            dynamicPropertyIterator=mImmediateDynamicPropertyDefinitions.Iterator;
            while (dynamicPropertyIterator.HasNext())
            {
                SpcfDynamicPropertyDefinition curDynamicPropDef=dynamicPropertyIterator.Next();
                // Dynamic definitions get only a closure index, with zero and null for the other
                // two arguments.
                curDynamicPropDef.SetPropertyIndex(propertyClosurePosition, 0, null);
                if (!IsRealmScoped())
                {
                    // Example: 3 ancestor dynamic definitions and 2 own ones give a start of 3;
                    // with a global size of 10 and a customizing closure of 4 the offset is 14, so
                    // the own positions are 17 and 18.
                    int dynamicPosition = totalCustomizingPropertyDefinitionsClosureSize + propertyClosurePosition;
                    if (dynamicPosition > maxPosition)
                    {
                        // Positions already assigned to earlier definitions remain set, and the
                        // completion flag below is never reached.
                        throw new SpcfInitializationFailureException("Unable to assign dynamic position to "+curDynamicPropDef.SafeDisplayName+" because all "+(maxPosition+1)+" positions are already in use");
                    }
                    curDynamicPropDef.DynamicPosition=dynamicPosition;
                }
                propertyClosurePosition++;
            }
            // Set only after every index is assigned, so a failure anywhere above leaves the
            // public lookups unusable.
            mArePropertyDefinitionClosuresMapsAndIndexesSet=true;
        }


        /// <summary>
        /// Membership in the set built during index initialization, with a fallback to
        /// customization types found in this type's customizing closure. Because it is unchecked,
        /// it relies on the closures having been built.
        /// </summary>
        internal virtual bool IsContributingTypeUnchecked(SpcfAbstractEntityType contributingType)
        {
            if (mContributingEntityTypes.ContainsKey(contributingType))
            {
                return true;
            } else
            {
                if (contributingType.IsCustomization() && CustomizingTypesClosure.Contains(contributingType))
                {
                    return true;
                }}
            return false;
        }


        /// <summary>
        /// Rejects only a null argument before delegating.
        /// </summary>
        public virtual bool IsContributingType(SpcfAbstractEntityType contributingType)
        {
            if (contributingType == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"contributingType");
            }
            return IsContributingTypeUnchecked(contributingType);
        }


        /// <summary>
        /// The map is searched first. A hit defined by an extension is hidden unless this type is
        /// an extension or includeExtensions is set; any other hit is hidden when
        /// includeSuperclasses is false and another type defines it. A hidden hit returns null
        /// without searching customizations. On a miss with includeCustomizations set, the first
        /// customizing definition whose lookup name matches ordinally is returned.
        /// </summary>
        internal virtual SpcfAbstractPropertyDefinition FindPropertyDefinitionUnchecked(string lookupName, bool includeSuperclasses, bool includeExtensions, bool includeCustomizations)
        {
            SpcfAbstractPropertyDefinition foundAbstractPropertyDefinition=mAbstractPropertyDefinitionsClosureNoCustomizationsMap.GetItem(lookupName);
            if (foundAbstractPropertyDefinition != null)
            {
                SpcfAbstractEntityType definingType=foundAbstractPropertyDefinition.DefiningEntityType;
                if (definingType.IsExtension())
                {
                    if (!IsExtension() && !includeExtensions)
                    {
                        return null;
                    }
                } else
                {
                    if (!includeSuperclasses && !definingType.Equals(this))
                    {
                        return null;
                    }}} else
            {
                if (includeCustomizations)
                {
                    ISpcfDataList<SpcfDynamicPropertyDefinition> customizingPropertyDefinitions=null;
                    // The superclasses flag decides whether only the direct customizing
                    // definitions or the whole customizing closure is searched.
                    if (!includeSuperclasses)
                    {
                        customizingPropertyDefinitions=CustomizingPropertyDefinitions;
                    } else
                    {
                        customizingPropertyDefinitions=CustomizingPropertyDefinitionsClosure;
                    }
                    if (customizingPropertyDefinitions.Size > 0)
                    {
                        ISpcfIterator<SpcfDynamicPropertyDefinition> i=customizingPropertyDefinitions.Iterator;
                        while (i.HasNext())
                        {
                            SpcfDynamicPropertyDefinition curCustomizingPropertyDefinition=i.Next();
                            if (string.CompareOrdinal(curCustomizingPropertyDefinition.LookupName, lookupName) == 0)
                            {
                                foundAbstractPropertyDefinition=curCustomizingPropertyDefinition;
                                break;
                            }
                        }
                    }
                }
            }
            return foundAbstractPropertyDefinition;
        }


        /// <summary>
        /// Rejects a null or whitespace-only name and requires the closures to be built; the lookup
        /// itself uses the name untrimmed.
        /// </summary>
        public virtual SpcfAbstractPropertyDefinition FindPropertyDefinition(string lookupName, bool includeSuperclasses, bool includeExtensions, bool includeCustomizations)
        {
            if (lookupName == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"lookupName");
            }
            if (lookupName.Trim().Length == 0)
            {
                throw new SpcfArgumentOutOfRangeException(SafeDisplayNameSuffixed+"lookupName", "");
            }
            if (!mArePropertyDefinitionClosuresMapsAndIndexesSet)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Property Definitions Maps");
            }
            return FindPropertyDefinitionUnchecked(lookupName, includeSuperclasses, includeExtensions, includeCustomizations);
        }


        /// <summary>
        /// All three flags set, so the map, extensions and the customizing closure are all
        /// consulted.
        /// </summary>
        public virtual SpcfAbstractPropertyDefinition FindPropertyDefinitionInClosure(string lookupName)
        {
            return FindPropertyDefinition(lookupName, true, true, true);
        }


        /// <summary>
        /// Maps a definition to the type that owns it from this type's point of view: an
        /// extension's definitions belong to that extension, inherited and own definitions belong
        /// to this type, and definitions from types that do not contribute give null.
        /// </summary>
        internal virtual SpcfAbstractEntityType FindEntityTypeUnchecked(SpcfAbstractPropertyDefinition propertyDefinition)
        {
            SpcfAbstractEntityType definingType=propertyDefinition.DefiningEntityType;
            if (definingType == null)
            {
                throw new SpcfNotInitializedException(propertyDefinition.SafeDisplayNameSuffixed+"Defining Entity Type");
            }
            if (IsContributingTypeUnchecked(definingType))
            {
                if (definingType.IsExtension())
                {
                    return definingType;
                } else
                {
                    return this;
                }}
            return null;
        }


        public virtual SpcfAbstractEntityType FindEntityType(SpcfAbstractPropertyDefinition propertyDefinition)
        {
            if (propertyDefinition == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"propertyDefinition");
            }
            if (!mArePropertyDefinitionClosuresMapsAndIndexesSet)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Property Definitions to Entity Types Map");
            }
            return FindEntityTypeUnchecked(propertyDefinition);
        }


        /// <summary>
        /// Dynamic types always get null here; for static types the property ID's definition is
        /// resolved as above and cast to the static entity type.
        /// </summary>
        public virtual SpcfEntityType FindEntityType(SpcfPropertyId propertyId)
        {
            if (propertyId == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"propertyId");
            }
            if (!mArePropertyDefinitionClosuresMapsAndIndexesSet)
            {
                throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Property Definitions to Entity Types Map");
            }
            if (IsDynamic())
            {
                return null;
            }
            return ((SpcfEntityType) FindEntityTypeUnchecked(propertyId.PropertyDefinition));
        }


        /// <summary>
        /// Linear search of the extending-types closure by ordinal name match; returns null when
        /// nothing matches.
        /// </summary>
        public virtual SpcfEntityType FindExtendingTypeUnchecked(string unambiguousExtensionName)
        {
            ISpcfIterator<Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfEntityType> i=ExtendingTypesClosure.Iterator;
            while (i.HasNext())
            {
                SpcfEntityType curExtendingType=i.Next();
                if (string.CompareOrdinal(curExtendingType.UnambiguousExtensionName, unambiguousExtensionName) == 0)
                {
                    return curExtendingType;
                }
            }
            return null;
        }


        /// <summary>
        /// The search itself only needs the delegate, but this public entry still requires the
        /// closures to be built.
        /// </summary>
        public virtual SpcfEntityType FindExtendingType(string unambiguousExtensionName)
        {
            if (unambiguousExtensionName == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"unambiguousExtensionName");
            }
            if (!mArePropertyDefinitionClosuresMapsAndIndexesSet)
            {
                throw new SpcfNotInitializedException(SafeDisplayName);
            }
            return FindExtendingTypeUnchecked(unambiguousExtensionName);
        }


        /// <summary>
        /// Only the ID is null-checked here; a null internal name is then rejected by the string
        /// overload.
        /// </summary>
        public virtual SpcfEntityType FindExtendingType(SpcfVirtualExtensionPropertyId virtualExtensionPropertyId)
        {
            if (virtualExtensionPropertyId == null)
            {
                throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"virtualExtensionPropertyId");
            }
            return FindExtendingType(virtualExtensionPropertyId.InternalName);
        }


        /// <summary>
        /// These static members only forward to SpcfEntityInfo.MetadataAccessDelegate; the instance
        /// properties below do the same, passing this type.
        /// </summary>
        public static SpcfEntityType GetEntityType(System.Type c)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetEntityType(c);
        }


        public static SpcfAbstractEntityType GetEntityType(SpcfUniqueId id)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetEntityType(id);
        }


        /// <summary>
        /// Unlike GetDynamicEntityType, this asks the delegate for a dynamic type fetched for
        /// update.
        /// </summary>
        public static SpcfDynamicEntityType GetDynamicEntityTypeForUpdate(SpcfUniqueId id)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetDynamicEntityTypeForUpdate(id);
        }


        public static SpcfAbstractPropertyDefinition GetPropertyDefinition(SpcfUniqueId id)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetPropertyDefinition(id);
        }


        public static SpcfDynamicEntityType GetDynamicEntityType(string name, string modelName, int modelVersion)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetDynamicEntityType(name, modelName, modelVersion);
        }


        public static SpcfDynamicEntityType GetDynamicEntityType(string name, string modelName)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetDynamicEntityType(name, modelName);
        }


        public static SpcfDynamicEntityType GetDynamicEntityType(string name)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetDynamicEntityType(name);
        }


        public static ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(string modelName, int modelVersion)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetDynamicEntityTypes(modelName, modelVersion);
        }


        public static ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(string modelName)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetDynamicEntityTypes(modelName);
        }


        public static int GetCurrentVersion(string modelName)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetCurrentVersion(modelName);
        }


        public static ISpcfDataList<SpcfEntityType> GetSpecializingTypes(SpcfAbstractEntityType specializedEntityType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetSpecializingTypes(specializedEntityType);
        }


        public static ISpcfDataList<SpcfDynamicEntityType> GetDynamicallySpecializingTypes(SpcfAbstractEntityType specializedEntityType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetDynamicallySpecializingTypes(specializedEntityType);
        }


        public static ISpcfDataList<SpcfEntityType> GetExtendingTypes(SpcfAbstractEntityType extendedEntityType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetExtendingTypes(extendedEntityType);
        }


        public static ISpcfDataList<SpcfEntityType> GetExtendingTypesClosure(SpcfAbstractEntityType extendedEntityType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetExtendingTypesClosure(extendedEntityType);
        }


        public static SpcfDynamicEntityType GetCustomizingType(SpcfAbstractEntityType customizedEntityType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetCustomizingType(customizedEntityType);
        }


        public static ISpcfDataList<SpcfDynamicEntityType> GetCustomizingTypesClosure(SpcfAbstractEntityType customizedEntityType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetCustomizingTypesClosure(customizedEntityType);
        }


        public static ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitions(SpcfAbstractEntityType customizedEntityType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetCustomizingPropertyDefinitions(customizedEntityType);
        }


        public static ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitionsClosure(SpcfAbstractEntityType customizedEntityType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetCustomizingPropertyDefinitionsClosure(customizedEntityType);
        }


        public static ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsFrom(SpcfAbstractEntityType associatingType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetAssociationsFrom(associatingType);
        }


        public static ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsFrom(SpcfAbstractEntityType associatingType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetTypeAssociationsFrom(associatingType);
        }


        public static ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsTo(SpcfAbstractEntityType associatedType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetAssociationsTo(associatedType);
        }


        public static ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsTo(SpcfAbstractEntityType associatedType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.GetTypeAssociationsTo(associatedType);
        }


        public static bool RequiresDynamicPersistence(SpcfAbstractEntityType persistingType)
        {
            return SpcfEntityInfo.MetadataAccessDelegate.RequiresDynamicPersistence(persistingType);
        }


        /// <summary>
        /// Only the persistent dynamic set is emptied in place; the tracked-set flag, the immediate
        /// lists and the closures keep their values, so InitializeDynamicPropertyDefinitions still
        /// throws if its list already exists.
        /// </summary>
        internal virtual void ClearForUpdate()
        {
            if (!IsDynamic())
            {
                throw new SpcfModelConstraintException(SafeDisplayName+" cannot be cleared for update because it is not dynamic");
            }
            AssertModifiable("Clear For Update");
            mPersistentDynamicPropertyDefinitions.Clear();
        }


        /// <summary>
        /// Each read asks the delegate again, so the result reflects the registry at the time of
        /// the call.
        /// </summary>
        public virtual ISpcfDataList<SpcfEntityType> SpecializingTypes
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetSpecializingTypes(this);
            }
        }

        /// <summary>
        /// The getter fails if the value was skipped during load. The setter is idempotent: after
        /// true, setting true again passes and setting false throws.
        /// </summary>
        public virtual bool AllowDynamicSpecialization
        {
            get{
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityType.SpcfEntityTypePropertyId.AllowDynamicSpecialization);
                return mAllowDynamicSpecialization;
            }
            internal set{
                AssertModifiable("Allow Dynamic Specialization");
                if (IsSharedQueryableMetamodelPropertySet(SpcfEntityType.SpcfEntityTypePropertyId.AllowDynamicSpecialization) && value != mAllowDynamicSpecialization)
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Allow DynamicSpecialization", mAllowDynamicSpecialization, value);
                }
                mAllowDynamicSpecialization=value;
                TrackSharedQueryableMetamodelPropertySet(SpcfEntityType.SpcfEntityTypePropertyId.AllowDynamicSpecialization);
            }
        }

        public virtual ISpcfDataList<SpcfDynamicEntityType> DynamicallySpecializingTypes
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetDynamicallySpecializingTypes(this);
            }
        }

        /// <summary>
        /// While the stored string is null, any value, null included, is accepted and tracked as
        /// set. Once it is non-null, null throws and only an ordinally equal string is accepted. A
        /// non-null value also marks the type as a specialization.
        /// </summary>
        public virtual string SpecializesTypeString
        {
            get{
                AssertSharedQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityType.SpcfEntityTypePropertyId.SpecializesTypeString);
                return mSpecializesTypeString;
            }
            internal set{
                AssertModifiable("Specializes Type String");
                if (mSpecializesTypeString != null)
                {
                    if (value == null)
                    {
                        throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"specializesTypeString");
                    }
                    if (string.CompareOrdinal(mSpecializesTypeString, value) != 0)
                    {
                        throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Specializes Type String", mSpecializesTypeString, value);
                    }
                }
                mSpecializesTypeString=value;
                if (value != null)
                {
                    mIsSpecialization=true;
                }
                TrackSharedQueryableMetamodelPropertySet(SpcfEntityType.SpcfEntityTypePropertyId.SpecializesTypeString);
            }
        }

        /// <summary>
        /// The three parsed-name getters require validation first and return null for root types
        /// and for dynamic customizations without a specializes string.
        /// </summary>
        public virtual string SpecializesSimpleModelName
        {
            get{
                if (!IsSpecializesTypeStringValidated())
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Specializes Simple Model Name");
                }
                return mSpecializesSimpleModelName;
            }
        }

        public virtual string SpecializesFullModelName
        {
            get{
                if (!IsSpecializesTypeStringValidated())
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Specializes Full Model Name");
                }
                return mSpecializesFullModelName;
            }
        }

        public virtual string SpecializesAssemblyName
        {
            get{
                if (!IsSpecializesTypeStringValidated())
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Specializes Assembly Name");
                }
                return mSpecializesAssemblyName;
            }
        }

        /// <summary>
        /// Checks run in order: a non-null value, a modifiable type, not already set, and a
        /// validated string. Then extensions and customizations may only specialize the root; the
        /// target's type string must match the declared one; the target may be neither an extension
        /// nor a customization; and the target must allow static or dynamic specialization,
        /// matching this type's kind.
        /// </summary>
        public virtual SpcfAbstractEntityType Specializes
        {
            get{
                return mSpecializes;
            }
            internal set{
                if (value == null)
                {
                    throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"specializedEntityType");
                }
                AssertModifiable("Specializes");
                if (mSpecializes != null)
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Specialized Entity Type", mSpecializes, value);
                }
                if (!IsSpecializesTypeStringValidated())
                {
                    throw new SpcfModelConstraintException("Cannot set specialized "+value.SafeDisplayName+" in specializing "+SafeDisplayName+" because specializes type string is not validated");
                }
                if (IsExtension() && !value.IsRootEntityType())
                {
                    throw new SpcfModelConstraintException("Cannot set specialized "+value.SafeDisplayName+" in "+SafeDisplayName+" because extending types can only specialize Entity");
                }
                if (IsCustomization() && !value.IsRootEntityType())
                {
                    throw new SpcfModelConstraintException("Cannot set specialized "+value.SafeDisplayName+" in "+SafeDisplayName+" because customizing types can only specialize Entity");
                }
                if (!SpcfEntityNamesAndTypes.AreSameBaseTypeStrings(mSpecializesTypeString, value.TypeString))
                {
                    throw new SpcfModelConstraintException("Cannot set specialized "+value.SafeDisplayName+" in specializing "+SafeDisplayName+" that specializes  '"+mSpecializesTypeString+"'");
                }
                if (value.IsExtension())
                {
                    throw new SpcfModelConstraintException("Specializing "+SafeDisplayName+" cannot specialize Entity Type '"+value.SafeDisplayName+"' because specialized Entity Type is an Extension");
                }
                if (value.IsCustomization())
                {
                    throw new SpcfModelConstraintException("Specializing "+SafeDisplayName+" cannot specialize "+value.SafeDisplayName+" because specialized Entity Type is a Customization");
                }
                if (!IsDynamic() && !value.AllowsSpecialization())
                {
                    throw new SpcfModelConstraintException(SafeDisplayName+" cannot specialize "+value.SafeDisplayName+" because it does not allow specialization");
                }
                if (IsDynamic() && !value.AllowsDynamicSpecialization())
                {
                    throw new SpcfModelConstraintException(SafeDisplayName+" cannot specialize "+value.SafeDisplayName+" because it does not allow dynamic specialization");
                }
                // Must be assigned before InheritancePath is first read, because the path is
                // cached from whatever chain exists at that moment.
                mSpecializes=value;
            }
        }

        public virtual ISpcfDataList<SpcfEntityType> ExtendingTypes
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetExtendingTypes(this);
            }
        }

        public virtual ISpcfDataList<SpcfEntityType> ExtendingTypesClosure
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetExtendingTypesClosure(this);
            }
        }

        /// <summary>
        /// A single customizing type, possibly null, as opposed to the customizing-types closure
        /// list below.
        /// </summary>
        public virtual SpcfDynamicEntityType CustomizingType
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetCustomizingType(this);
            }
        }

        public virtual ISpcfDataList<SpcfDynamicEntityType> CustomizingTypesClosure
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetCustomizingTypesClosure(this);
            }
        }

        public virtual ISpcfDataList<SpcfDynamicPropertyDefinition> CustomizingPropertyDefinitions
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetCustomizingPropertyDefinitions(this);
            }
        }

        public virtual ISpcfDataList<SpcfDynamicPropertyDefinition> CustomizingPropertyDefinitionsClosure
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetCustomizingPropertyDefinitionsClosure(this);
            }
        }

        /// <summary>
        /// Throws until ResolveCompositionParent has run; afterwards it returns null when no parent
        /// was found.
        /// </summary>
        public virtual SpcfAbstractEntityType CompositionParent
        {
            get{
                if (!mIsCompositionParentSet)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Composition-relation Parent Entity Type");
                }
                return mCompositionParent;
            }
        }

        public virtual SpcfAbstractPropertyDefinition CompositionParentPropertyDefinition
        {
            get{
                if (!mIsCompositionParentSet)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Composition-relation Parent Property Definition");
                }
                return mCompositionParentPropertyDefinition;
            }
        }

        /// <summary>
        /// Set once from outside, null included; the getter throws until then.
        /// </summary>
        public virtual SpcfAbstractEntityType RootCompositionParent
        {
            get{
                if (!mIsRootCompositionParentSet)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Root composition-relation Parent Entity Type");
                }
                return mRootCompositionParent;
            }
            internal set{
                AssertModifiable("Root Composition Parent");
                if (mIsRootCompositionParentSet)
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Root composition-relation Parent Entity Type", mRootCompositionParent, value);
                }
                mRootCompositionParent=value;
                mIsRootCompositionParentSet=true;
            }
        }

        public virtual ISpcfDataList<SpcfAbstractEntityType> CompositionChildren
        {
            get{
                if (mCompositionChildren == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Composition-child Entity Types");
                }
                return mCompositionChildren;
            }
        }

        /// <summary>
        /// The getter throws until a non-null basis has been assigned once; later assignments
        /// throw.
        /// </summary>
        public virtual SpcfAbstractEntityType AuthorizationBasis
        {
            get{
                if (mAuthorizationBasis == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Authorization Basis");
                }
                return mAuthorizationBasis;
            }
            internal set{
                AssertModifiable("Authorization Basis");
                if (value == null)
                {
                    throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"authorizationBasis");
                }
                if (mAuthorizationBasis != null)
                {
                    throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed+"Authorization Basis", mAuthorizationBasis, value);
                }
                mAuthorizationBasis=value;
            }
        }

        /// <summary>
        /// Static types only. The getter requires the set to be marked as set. The setter accepts
        /// null only before the first non-null assignment, and null does not mark the property as
        /// set.
        /// </summary>
        internal virtual ISpcfDataSet<SpcfPropertyDefinition> PersistentPropertyDefinitions
        {
            get{
                if (IsDynamic())
                {
                    throw new SpcfModelConstraintException("Cannot get non-dynamic persistent Property Definitions from "+SafeDisplayName);
                }
                if (!ArePersistentPropertyDefinitionsSet())
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Persistent Property Definitions");
                }
                return mPersistentPropertyDefinitions;
            }
            set{
                AssertModifiable("Persistent Property Definitions");
                if (IsDynamic())
                {
                    throw new SpcfModelConstraintException("Cannot set non-dynamic persistent Property Definitions in "+SafeDisplayName);
                }
                if (ArePersistentPropertyDefinitionsSet() && value == null)
                {
                    throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"propertyDefinitions");
                }
                mPersistentPropertyDefinitions=value;
                if (value != null)
                {
                    TrackSharedQueryableMetamodelPropertySet(SpcfEntityType.SpcfEntityTypePropertyId.PropertyDefinitions);
                }
            }
        }

        /// <summary>
        /// Reading through the property applies the same kind and initialization checks.
        /// </summary>
        public virtual ISpcfIterator<SpcfPropertyDefinition> PersistentPropertyDefinitionsIterator
        {
            get{
                return PersistentPropertyDefinitions.Iterator;
            }
        }

        public virtual ISpcfDataList<SpcfPropertyDefinition> PropertyDefinitions
        {
            get{
                if (mImmediatePropertyDefinitions == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Property Definitions");
                }
                return mImmediatePropertyDefinitions;
            }
        }

        /// <summary>
        /// Unlike the static getter, this does not require the set to be marked as set, so before
        /// assignment it returns the eager empty set.
        /// </summary>
        internal virtual ISpcfDataSet<SpcfDynamicPropertyDefinition> PersistentDynamicPropertyDefinitions
        {
            get{
                if (!IsDynamic())
                {
                    throw new SpcfModelConstraintException("Cannot get persistent Dynamic Property Definitions from non-dynamic "+SafeDisplayName);
                }
                return mPersistentDynamicPropertyDefinitions;
            }
            set{
                AssertModifiable("Persistent Dynamic Property Definitions");
                if (!IsDynamic())
                {
                    throw new SpcfModelConstraintException("Cannot set persistent Dynamic Property Definitions in non-dynamic "+SafeDisplayName);
                }
                // The check uses the remapped dynamic flag, so null is rejected after a non-null
                // set has been tracked.
                if (ArePersistentPropertyDefinitionsSet() && value == null)
                {
                    throw new SpcfArgumentNullException(SafeDisplayNameSuffixed+"dynamicPropertyDefinitions");
                }
                mPersistentDynamicPropertyDefinitions=value;
                if (value != null)
                {
                    TrackSharedQueryableMetamodelPropertySet(SpcfEntityType.SpcfEntityTypePropertyId.PropertyDefinitions);
                }
            }
        }

        public virtual ISpcfIterator<SpcfDynamicPropertyDefinition> PersistentDynamicPropertyDefinitionsIterator
        {
            get{
                return PersistentDynamicPropertyDefinitions.Iterator;
            }
        }

        public virtual ISpcfDataList<SpcfDynamicPropertyDefinition> DynamicPropertyDefinitions
        {
            get{
                if (mImmediateDynamicPropertyDefinitions == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Dynamic Property Definitions");
                }
                return mImmediateDynamicPropertyDefinitions;
            }
        }

        /// <summary>
        /// Built on first read; throws through InitializeAbstractPropertyDefinitions if either
        /// immediate list is missing.
        /// </summary>
        internal virtual ISpcfDataList<SpcfAbstractPropertyDefinition> AbstractPropertyDefinitions
        {
            get{
                if (mImmediateAbstractPropertyDefinitions == null)
                {
                    InitializeAbstractPropertyDefinitions();
                }
                return mImmediateAbstractPropertyDefinitions;
            }
        }

        /// <summary>
        /// Walks up through Specializes, reverses the result to root first and stores a frozen
        /// copy. For example, if C specializes B and B specializes A, C's path is A, B, C, and a
        /// root's path is just itself.
        /// </summary>
        public virtual ISpcfDataList<SpcfAbstractEntityType> InheritancePath
        {
            get{
                if (mInheritancePath == null)
                {
                    mInheritancePath=SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
                    SpcfArrayList<SpcfAbstractEntityType> inheritancePath=SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>();
                    SpcfAbstractEntityType curEntityType=this;
                    while (curEntityType != null)
                    {
                        inheritancePath.Add(curEntityType);
                        curEntityType=curEntityType.Specializes;
                    }
                    inheritancePath.Reverse();
                    ISpcfIterator<SpcfAbstractEntityType> i=inheritancePath.Iterator;
                    while (i.HasNext())
                    {
                        mInheritancePath.Add(i.Next());
                    }
                    mInheritancePath.SetUnmodifiable();
                }
                return mInheritancePath;
            }
        }

        /// <summary>
        /// The closure getters below throw until InitializePropertyDefinitionClosuresMapsAndIndexes
        /// has created the lists.
        /// </summary>
        public virtual ISpcfDataList<SpcfPropertyDefinition> PropertyDefinitionsClosure
        {
            get{
                if (mPropertyDefinitionsClosure == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Property Definitions Closure");
                }
                return mPropertyDefinitionsClosure;
            }
        }

        /// <summary>
        /// Read the count only after the closures are built; the null check on the closure list
        /// stands in for that condition.
        /// </summary>
        public virtual int NonExtendingPropertyDefinitionsCount
        {
            get{
                if (mPropertyDefinitionsClosure == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Non-extending Property Definitions Count");
                }
                return mNonExtendingPropertyDefinitionsCount;
            }
        }

        public virtual ISpcfDataList<SpcfDynamicPropertyDefinition> DynamicPropertyDefinitionsClosureNoCustomizations
        {
            get{
                if (mDynamicPropertyDefinitionsClosureNoCustomizations == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Dynamic Property Definitions Closure No Customizations");
                }
                return mDynamicPropertyDefinitionsClosureNoCustomizations;
            }
        }

        /// <summary>
        /// A customization returns only its own dynamic definitions. Otherwise, when the delegate
        /// reports customizing definitions, a new frozen list is built on each call with those
        /// definitions first and the no-customization closure after them; with none, the cached
        /// list is returned.
        /// </summary>
        public virtual ISpcfDataList<SpcfDynamicPropertyDefinition> DynamicPropertyDefinitionsClosure
        {
            get{
                if (mDynamicPropertyDefinitionsClosureNoCustomizations == null)
                {
                    throw new SpcfNotInitializedException(SafeDisplayNameSuffixed+"Dynamic Property Definitions Closure");
                }
                if (IsCustomization())
                {
                    return DynamicPropertyDefinitions;
                }
                ISpcfDataList<SpcfDynamicPropertyDefinition> customizingDynamicPropertyDefinitionsClosure=CustomizingPropertyDefinitionsClosure;
                if (customizingDynamicPropertyDefinitionsClosure.Size > 0)
                {
                    ISpcfDataList<SpcfDynamicPropertyDefinition> dynamicPropertyClosure=SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition>();
                    ISpcfIterator<SpcfDynamicPropertyDefinition> i=customizingDynamicPropertyDefinitionsClosure.Iterator;
                    while (i.HasNext())
                    {
                        dynamicPropertyClosure.Add(i.Next());
                    }
                    i=mDynamicPropertyDefinitionsClosureNoCustomizations.Iterator;
                    while (i.HasNext())
                    {
                        dynamicPropertyClosure.Add(i.Next());
                    }
                    dynamicPropertyClosure.SetUnmodifiable();
                    return dynamicPropertyClosure;
                } else
                {
                    return mDynamicPropertyDefinitionsClosureNoCustomizations;
                }
            }
        }

        /// <summary>
        /// Association queries are forwarded to the delegate on every read, like the static
        /// versions above.
        /// </summary>
        public virtual ISpcfDataList<SpcfAbstractPropertyDefinition> AssociationsFrom
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetAssociationsFrom(this);
            }
        }

        public virtual ISpcfDataList<SpcfAbstractEntityType> TypeAssociationsFrom
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetTypeAssociationsFrom(this);
            }
        }

        public virtual ISpcfDataList<SpcfAbstractPropertyDefinition> AssociationsTo
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetAssociationsTo(this);
            }
        }

        public virtual ISpcfDataList<SpcfAbstractEntityType> TypeAssociationsTo
        {
            get{
                return SpcfEntityInfo.MetadataAccessDelegate.GetTypeAssociationsTo(this);
            }
        }


        /// <summary>
        /// Orders definitions by Name using ordinal comparison, so uppercase letters sort before
        /// lowercase; it implements both comparer interfaces so the sort helper can use it.
        /// </summary>
        private sealed class PropertyDefinitionComparator<T>: ISpcfComparator<T>, System.Collections.Generic.IComparer<T>
        {
            public PropertyDefinitionComparator()
            {
            }

            public int Compare(T o1, T o2)
            {
                // Elements are cast through SpcfSystem.CastToObject to the abstract definition
                // type, so one implementation serves the static and dynamic definition types
                // alike.
                SpcfAbstractPropertyDefinition pdO1=((SpcfAbstractPropertyDefinition) SpcfSystem.CastToObject(o1));
                SpcfAbstractPropertyDefinition pdO2=((SpcfAbstractPropertyDefinition) SpcfSystem.CastToObject(o2));
                return string.CompareOrdinal(pdO1.Name, pdO2.Name);
            }

        }

        /// <summary>
        /// One shared instance for each element type, used by the two Initialize methods.
        /// </summary>
        private static readonly PropertyDefinitionComparator<Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfPropertyDefinition> sPropertyDefinitionsComparer=new PropertyDefinitionComparator<Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfPropertyDefinition>();
        private static readonly PropertyDefinitionComparator<Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfDynamicPropertyDefinition> sDynamicPropertyDefinitionsComparer=new PropertyDefinitionComparator<Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfDynamicPropertyDefinition>();
    }
}
