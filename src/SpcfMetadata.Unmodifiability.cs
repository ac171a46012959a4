/*
 * Builds the derived lookup state of an SpcfMetadata instance by running a fixed series of passes
 * over the current good entity types, then freezing the lists it has filled. The passes index
 * dynamic types by type string and by model name plus version, initialize property-definition
 * closures, register types and property definitions by id, assign dynamic positions, make closures
 * unmodifiable, and find the latest version of each model. Association definitions are then
 * gathered per owning type and inverted per target type. Types that need dynamic persistence are
 * recorded, each type is cleaned up, and the per-key lists are set unmodifiable. Later passes read
 * maps that earlier passes fill, so the order of the passes matters.
 */
using System;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Primary.Logging;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    internal abstract partial class SpcfMetadata
    {
        /// <summary>
        /// Virtual, so a derived metadata class can replace or extend the sequence. Before each
        /// pass the method takes a new iterator from CurrentGoodTypesIterator, because the previous
        /// one has been read to its end; reusing it would make the later loops run zero times.
        /// </summary>
        protected virtual void SetRemainingItemsAndUnmodifiability()
        {
            // ---------------------------------------------------------------
            // Sets remaining items and unmodifiability flags
            // ---------------------------------------------------------------

            if (mIsDebugEnabled)
            {
                // The mIsDebugEnabled check skips the Debug call entirely when debug logging is
                // off.
                Debug(0, "Setting remaining items and unmodifiability.");
            }

            // Pass one indexes every dynamic type by TypeString and appends it to the list for its
            // FullModelName. A model with two dynamic types at the same version ends with one list
            // of two entries. Non-dynamic types are skipped in this pass.
            ISpcfIterator<SpcfAbstractEntityType> lEntityTypeIterator = this.CurrentGoodTypesIterator;

            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                if (lType.IsDynamic())
                {
                    SpcfDynamicEntityType lDynamicType = (SpcfDynamicEntityType)lType;

                    mTypeNamesToDynamicTypes.Add(lDynamicType.TypeString, lDynamicType);

                    string lModelNameAndVersion = lDynamicType.FullModelName;
                    ISpcfDataList<SpcfDynamicEntityType> lDynamicTypeList = mModelNamesAndVersionsToDynamicTypes.GetItem(lModelNameAndVersion);

                    // The list for a model name and version is created on first use, so the map
                    // only holds keys that have at least one dynamic type.
                    if (lDynamicTypeList == null)
                    {
                        lDynamicTypeList = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();
                        mModelNamesAndVersionsToDynamicTypes.Add(lModelNameAndVersion, lDynamicTypeList);
                    }

                    lDynamicTypeList.Add(lDynamicType);
                }
            }
            // Pass two initializes the property-definition closures of each type that is not yet
            // unmodifiable. It first chooses the defining entity type whose closures are looked
            // up.
            lEntityTypeIterator = this.CurrentGoodTypesIterator;

            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                if (!lType.IsUnmodifiable())
                {
                    SpcfEntityType lDefiningType = null;

                    if (lType.IsDynamic())
                    {
                        // A dynamic customization uses the closures of the type it customizes. Any
                        // other dynamic type uses its first non-dynamic specialized type, and a
                        // non-dynamic type is its own defining type.
                        if (lType.IsCustomization())
                        {
                            lDefiningType = lType.Customizes;
                        }
                        else
                        {
                            lDefiningType = ((SpcfDynamicEntityType)lType).FirstNonDynamicSpecializedType;
                        }
                    }
                    else
                    {
                        lDefiningType = (SpcfEntityType)lType;
                    }

                    // Global static metadata reads its own extending-types closures and passes 0
                    // and null for the customizing arguments. An extension type looks up the
                    // closure of the type its defining type extends, not the closure of the
                    // defining type itself.
                    if (this.IsGlobalStatic())
                    {
                        if (lType.IsExtension())
                        {
                            lType.InitializePropertyDefinitionClosuresMapsAndIndexes(mEntityTypesToExtendingTypesClosures.GetItem(lDefiningType.Extends), 0, null);
                        }
                        else
                        {
                            lType.InitializePropertyDefinitionClosuresMapsAndIndexes(mEntityTypesToExtendingTypesClosures.GetItem(lDefiningType), 0, null);
                        }
                    }
                    else if (this.IsGlobalDynamic())
                    {
                        // Global dynamic metadata takes extending-types closures from the
                        // referenced global static metadata, passes a count of 0, and supplies its
                        // own customizing-definition closure for the defining type.
                        lType.InitializePropertyDefinitionClosuresMapsAndIndexes(mGlobalStaticMetadataRef.GetExtendingTypesClosure(lDefiningType), 0, mEntityTypesToCustomizingPropertyDefinitionsClosures.GetItem(lDefiningType));
                    }
                    else
                    {
                        // Any other metadata reads extending-types closures from the global static
                        // metadata. It counts the customizing definitions that the global dynamic
                        // metadata already holds for the same defining type, and uses 0 when that
                        // closure is null. For example, a closure of size 3 passes 3, together
                        // with this metadata's own customizing closure.
                        int lCustomizingPropertyDefinitionsCount = 0;
                        ISpcfDataList<SpcfDynamicPropertyDefinition> lCustomizingPropertyDefinitionsClosure = mGlobalDynamicMetadataRef.GetCustomizingPropertyDefinitionsClosure(lDefiningType);

                        if (lCustomizingPropertyDefinitionsClosure != null)
                        {
                            lCustomizingPropertyDefinitionsCount = lCustomizingPropertyDefinitionsClosure.Size;
                        }

                        lType.InitializePropertyDefinitionClosuresMapsAndIndexes(mGlobalStaticMetadataRef.GetExtendingTypesClosure(lDefiningType), lCustomizingPropertyDefinitionsCount, mEntityTypesToCustomizingPropertyDefinitionsClosures.GetItem(lDefiningType));
                    }
                }
            }
            // Pass three registers each type by id, then each of its property definitions by id. A
            // definition already registered through an earlier type is skipped by the ContainsKey
            // check. As a result, it is added once and checked for a dynamic position once.
            lEntityTypeIterator = this.CurrentGoodTypesIterator;

            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                mIdsToEntityTypes.Add(lType.Id, lType);

                ISpcfIterator<SpcfAbstractPropertyDefinition> lPropertyDefinitionIterator = lType.AbstractPropertyDefinitions.Iterator;

                while (lPropertyDefinitionIterator.HasNext())
                {
                    SpcfAbstractPropertyDefinition lPropertyDefinition = lPropertyDefinitionIterator.Next();
                    SpcfUniqueId lPropertyDefinitionId = lPropertyDefinition.Id;

                    if (!mIdsToPropertyDefinitions.ContainsKey(lPropertyDefinitionId))
                    {
                        mIdsToPropertyDefinitions.Add(lPropertyDefinitionId, lPropertyDefinition);

                        if (lPropertyDefinition.IsDynamic())
                        {
                            SpcfDynamicPropertyDefinition lDynamicPD = (SpcfDynamicPropertyDefinition)lPropertyDefinition;

                            // A dynamic definition without a dynamic position marks its type for
                            // post-processing persistence. The map is used as a set, so the value
                            // stored is null.
                            if (!lDynamicPD.HasDynamicPosition())
                            {
                                mDynamicTypesRequiringPostProcessingPersistence.Add((SpcfDynamicEntityType)lType, null);
                            }
                        }
                    }
                }
            }
            // Called only after the pass above has recorded which types held dynamic definitions
            // without a position.
            this.SetDynamicPositions();
            // Pass four makes the closures of each still-modifiable type unmodifiable. It runs
            // after pass two initialized those closures and after pass three read the types'
            // definitions.
            lEntityTypeIterator = this.CurrentGoodTypesIterator;

            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                if (!lType.IsUnmodifiable())
                {
                    lType.SetClosureUnmodifiable();
                }
            }

            // Pass five keeps the highest ModelVersion seen for each ModelName. With types at
            // versions 1, 3 and 2 of one model, the stored value goes 1, then 3, and stays 3
            // because 3 is not less than 2.
            lEntityTypeIterator = this.CurrentGoodTypesIterator;

            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                string lModelName = lType.ModelName;
                int lModelVersion = lType.ModelVersion;

                if (!mModelsToLatestVersions.ContainsKey(lModelName))
                {
                    mModelsToLatestVersions.Add(lModelName, lModelVersion);
                }
                else
                {
                    int lCurrentLatestVersion = mModelsToLatestVersions.GetItem(lModelName);

                    if (lCurrentLatestVersion < lModelVersion)
                    {
                        mModelsToLatestVersions.Add(lModelName, lModelVersion);
                    }
                }
            }
            // Pass six needs the finished latest-version map from pass five. Every type's model
            // name was entered there, so the lookup finds a value for each dynamic type. Only
            // dynamic types at that latest version are indexed by their unversioned full name and
            // grouped by model name. A type at version 1 of a model whose latest version is 2 is
            // left out.
            lEntityTypeIterator = this.CurrentGoodTypesIterator;

            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                if (lType.IsDynamic())
                {
                    SpcfDynamicEntityType lDynamicType = (SpcfDynamicEntityType)lType;

                    string lTypeName = lDynamicType.Name;
                    string lModelName = lDynamicType.ModelName;
                    int lTypeModelVersion = lDynamicType.ModelVersion;
                    int lLatestModelVersion = mModelsToLatestVersions.GetItem(lModelName);

                    if (lTypeModelVersion == lLatestModelVersion)
                    {
                        mLatestModelsToDynamicTypesByName.Add(SpcfEntityNamesAndTypes.CreateUnversionedFullDynamicTypeName(lTypeName, lModelName), lDynamicType);
                        ISpcfDataList<SpcfDynamicEntityType> lLatestModelDynamicTypes = mLatestModelsToDynamicTypes.GetItem(lModelName);

                        if (lLatestModelDynamicTypes == null)
                        {
                            lLatestModelDynamicTypes = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();
                            mLatestModelsToDynamicTypes.Add(lModelName, lLatestModelDynamicTypes);
                        }

                        lLatestModelDynamicTypes.Add(lDynamicType);
                    }
                }
            }
            lEntityTypeIterator = this.CurrentGoodTypesIterator;

            // These working variables are shared by the association passes below, and each loop
            // reassigns them before using them.
            ISpcfIterator<SpcfPropertyDefinition> lPropertyDefinitionClosureIterator = null;
            ISpcfDataList<SpcfDynamicPropertyDefinition> lDynamicDefinitionsClosure = null;
            ISpcfIterator<SpcfDynamicPropertyDefinition> lDynamicPropertyDefinitionIterator = null;
            ISpcfDataList<SpcfAbstractPropertyDefinition> lAssociationPropertyDefinitionList = null;
            ISpcfIterator<SpcfAbstractPropertyDefinition> lAssociationPropertyDefinitionIterator = null;
            ISpcfIterator<SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractPropertyDefinition>>> lAssociationPropertiesIterator = null;
            SpcfAbstractEntityType lAssociationPropertyKeyEntityType = null;
            SpcfAbstractPropertyDefinition lAssociationPropertyDefinition = null;
            SpcfAbstractEntityType lAssociationPropertyDefinitionEntityType = null;
            ISpcfDataList<SpcfAbstractEntityType> lTypeAssociationList = null;
            ISpcfDataList<SpcfAbstractPropertyDefinition> lAssociationsToList = null;

            // Pass seven collects, for each type, every association definition in its
            // property-definition closure and in its dynamic closure without customizations. These
            // go into mEntityTypesToAssociationsFrom, keyed by the type. A type with no
            // associations gets no entry.
            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                lPropertyDefinitionClosureIterator = lType.PropertyDefinitionsClosure.Iterator;
                while (lPropertyDefinitionClosureIterator.HasNext())
                {
                    SpcfPropertyDefinition lPropertyDefinition = lPropertyDefinitionClosureIterator.Next();

                    if (lPropertyDefinition.IsAssociation())
                    {
                        lAssociationPropertyDefinitionList = mEntityTypesToAssociationsFrom.GetItem(lType);

                        if (lAssociationPropertyDefinitionList == null)
                        {
                            lAssociationPropertyDefinitionList = SpcfDataListFactory.CreateInstance<SpcfAbstractPropertyDefinition>();
                            mEntityTypesToAssociationsFrom.Add(lType, lAssociationPropertyDefinitionList);
                        }

                        lAssociationPropertyDefinitionList.Add(lPropertyDefinition);
                    }
                }
                lDynamicPropertyDefinitionIterator = lType.DynamicPropertyDefinitionsClosureNoCustomizations.Iterator;

                while (lDynamicPropertyDefinitionIterator.HasNext())
                {
                    SpcfDynamicPropertyDefinition lDynamicPropertyDefinition = lDynamicPropertyDefinitionIterator.Next();

                    if (lDynamicPropertyDefinition.IsAssociation())
                    {
                        lAssociationPropertyDefinitionList = mEntityTypesToAssociationsFrom.GetItem(lType);

                        if (lAssociationPropertyDefinitionList == null)
                        {
                            lAssociationPropertyDefinitionList = SpcfDataListFactory.CreateInstance<SpcfAbstractPropertyDefinition>();
                            mEntityTypesToAssociationsFrom.Add(lType, lAssociationPropertyDefinitionList);
                        }
                        lAssociationPropertyDefinitionList.Add(lDynamicPropertyDefinition);
                    }
                }
            }

            // Customizing definitions are held per customized type, not in the type's own
            // closures. Their associations are therefore added here under the key of the
            // customized type, which comes from the map's keys rather than from the good-type
            // iterator.
            ISpcfIterator<SpcfAbstractEntityType> lCustomizedTypeIterator = mEntityTypesToCustomizingPropertyDefinitionsClosures.KeyList.Iterator;

            while (lCustomizedTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lCustomizedTypeIterator.Next();

                lDynamicPropertyDefinitionIterator = mEntityTypesToCustomizingPropertyDefinitionsClosures.GetItem(lType).Iterator;

                while (lDynamicPropertyDefinitionIterator.HasNext())
                {
                    SpcfDynamicPropertyDefinition lDynamicPropertyDefinition = lDynamicPropertyDefinitionIterator.Next();

                    if (lDynamicPropertyDefinition.IsAssociation())
                    {
                        lAssociationPropertyDefinitionList = mEntityTypesToAssociationsFrom.GetItem(lType);

                        if (lAssociationPropertyDefinitionList == null)
                        {
                            lAssociationPropertyDefinitionList = SpcfDataListFactory.CreateInstance<SpcfAbstractPropertyDefinition>();
                            mEntityTypesToAssociationsFrom.Add(lType, lAssociationPropertyDefinitionList);
                        }

                        lAssociationPropertyDefinitionList.Add(lDynamicPropertyDefinition);
                    }
                }
            }
            // This pass builds the outgoing type links. For each type with associations, it lists
            // the distinct target entity types of those associations. Two associations from one
            // type to the same target give a single entry because of the Contains check.
            lAssociationPropertiesIterator = mEntityTypesToAssociationsFrom.Iterator;

            while (lAssociationPropertiesIterator.HasNext())
            {
                SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractPropertyDefinition>> lAssociationPropertyPair = lAssociationPropertiesIterator.Next();

                lAssociationPropertyKeyEntityType = lAssociationPropertyPair.KeyItem;
                lAssociationPropertyDefinitionList = lAssociationPropertyPair.ValueItem;

                lAssociationPropertyDefinitionIterator = lAssociationPropertyDefinitionList.Iterator;

                while (lAssociationPropertyDefinitionIterator.HasNext())
                {
                    lAssociationPropertyDefinition = lAssociationPropertyDefinitionIterator.Next();
                    lAssociationPropertyDefinitionEntityType = lAssociationPropertyDefinition.EntityType;

                    // A definition whose EntityType is null adds nothing to the type-link map.
                    if (lAssociationPropertyDefinitionEntityType != null)
                    {
                        lTypeAssociationList = mEntityTypesToTypeAssociationsFrom.GetItem(lAssociationPropertyKeyEntityType);

                        if (lTypeAssociationList == null)
                        {
                            lTypeAssociationList = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
                            mEntityTypesToTypeAssociationsFrom.Add(lAssociationPropertyKeyEntityType, lTypeAssociationList);
                        }

                        if (!lTypeAssociationList.Contains(lAssociationPropertyDefinitionEntityType))
                        {
                            lTypeAssociationList.Add(lAssociationPropertyDefinitionEntityType);
                        }
                    }
                }
            }
            // This pass inverts the outgoing map. Each association definition with a non-null
            // target is appended to the list for that target type, so a target reached by three
            // definitions gets a list of three. It must run after every outgoing list is complete.
            lAssociationPropertiesIterator = mEntityTypesToAssociationsFrom.Iterator;

            while (lAssociationPropertiesIterator.HasNext())
            {
                SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractPropertyDefinition>> lAssociationPropertyPair = lAssociationPropertiesIterator.Next();

                lAssociationPropertyKeyEntityType = lAssociationPropertyPair.KeyItem;
                lAssociationPropertyDefinitionList = lAssociationPropertyPair.ValueItem;

                lAssociationPropertyDefinitionIterator = lAssociationPropertyDefinitionList.Iterator;

                while (lAssociationPropertyDefinitionIterator.HasNext())
                {
                    lAssociationPropertyDefinition = lAssociationPropertyDefinitionIterator.Next();
                    lAssociationPropertyDefinitionEntityType = lAssociationPropertyDefinition.EntityType;

                    if (lAssociationPropertyDefinitionEntityType != null)
                    {
                        lAssociationsToList = mEntityTypesToAssociationsTo.GetItem(lAssociationPropertyDefinitionEntityType);

                        if (lAssociationsToList == null)
                        {
                            lAssociationsToList = SpcfDataListFactory.CreateInstance<SpcfAbstractPropertyDefinition>();
                            mEntityTypesToAssociationsTo.Add(lAssociationPropertyDefinitionEntityType, lAssociationsToList);
                        }

                        lAssociationsToList.Add(lAssociationPropertyDefinition);
                    }
                }
            }
            // This pass builds the incoming type links. For each target type, it lists the
            // defining entity type of each incoming definition. No Contains check is made here, so
            // a type with two definitions pointing at the same target appears twice.
            lAssociationPropertiesIterator = mEntityTypesToAssociationsTo.Iterator;

            while (lAssociationPropertiesIterator.HasNext())
            {
                SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractPropertyDefinition>> lAssociationPropertyPair = lAssociationPropertiesIterator.Next();

                lAssociationPropertyKeyEntityType = lAssociationPropertyPair.KeyItem;
                lAssociationsToList = lAssociationPropertyPair.ValueItem;

                lAssociationPropertyDefinitionIterator = lAssociationsToList.Iterator;

                while (lAssociationPropertyDefinitionIterator.HasNext())
                {
                    lAssociationPropertyDefinition = lAssociationPropertyDefinitionIterator.Next();
                    lAssociationPropertyDefinitionEntityType = lAssociationPropertyDefinition.DefiningEntityType;

                    lTypeAssociationList = mEntityTypesToTypeAssociationsTo.GetItem(lAssociationPropertyKeyEntityType);

                    if (lTypeAssociationList == null)
                    {
                        lTypeAssociationList = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
                        mEntityTypesToTypeAssociationsTo.Add(lAssociationPropertyKeyEntityType, lTypeAssociationList);
                    }

                    lTypeAssociationList.Add(lAssociationPropertyDefinitionEntityType);
                }
            }
            // A type needs dynamic persistence if its dynamic closure without customizations is
            // non-empty. The next loop also adds a type whose customizing-definition closure is
            // non-empty. The map again serves as a set with null values.
            lEntityTypeIterator = this.CurrentGoodTypesIterator;

            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                if (lType.DynamicPropertyDefinitionsClosureNoCustomizations.Size > 0)
                {
                    mEntityTypesRequiringDynamicPersistence.Add(lType, null);
                }
            }

            lCustomizedTypeIterator = mEntityTypesToCustomizingPropertyDefinitionsClosures.KeyList.Iterator;

            while (lCustomizedTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lCustomizedTypeIterator.Next();

                lDynamicDefinitionsClosure = mEntityTypesToCustomizingPropertyDefinitionsClosures.GetItem(lType);

                if (lDynamicDefinitionsClosure.Size > 0)
                {
                    mEntityTypesRequiringDynamicPersistence.Add(lType, null);
                }
            }
            // CleanUp runs only after every pass that reads the types' closures and definitions
            // has finished.
            lEntityTypeIterator = this.CurrentGoodTypesIterator;

            while (lEntityTypeIterator.HasNext())
            {
                SpcfAbstractEntityType lType = lEntityTypeIterator.Next();

                lType.CleanUp();
            }

            // The per-key lists are set unmodifiable last, because the passes above still append
            // to them. This covers lists filled in this method and lists held in other maps of
            // this metadata.
            this.DoSetListsUnmodifiable<SpcfDynamicEntityType>(mModelNamesAndVersionsToDynamicTypes.ValueList);
            this.DoSetListsUnmodifiable<SpcfDynamicEntityType>(mLatestModelsToDynamicTypes.ValueList);
            this.DoSetListsUnmodifiable<SpcfEntityType>(mEntityTypesToSpecializingTypes.ValueList);
            this.DoSetListsUnmodifiable<SpcfDynamicEntityType>(mEntityTypesToDynamicallySpecializingTypes.ValueList);
            this.DoSetListsUnmodifiable<SpcfEntityType>(mEntityTypesToExtendingTypes.ValueList);
            this.DoSetListsUnmodifiable<SpcfEntityType>(mEntityTypesToExtendingTypesClosures.ValueList);
            this.DoSetListsUnmodifiable<SpcfDynamicEntityType>(mEntityTypesToCustomizingTypesClosures.ValueList);
            this.DoSetListsUnmodifiable<SpcfDynamicPropertyDefinition>(mEntityTypesToCustomizingPropertyDefinitions.ValueList);
            this.DoSetListsUnmodifiable<SpcfDynamicPropertyDefinition>(mEntityTypesToCustomizingPropertyDefinitionsClosures.ValueList);
            this.DoSetListsUnmodifiable<SpcfAbstractPropertyDefinition>(mEntityTypesToAssociationsFrom.ValueList);
            this.DoSetListsUnmodifiable<SpcfAbstractEntityType>(mEntityTypesToTypeAssociationsFrom.ValueList);
            this.DoSetListsUnmodifiable<SpcfAbstractPropertyDefinition>(mEntityTypesToAssociationsTo.ValueList);
            this.DoSetListsUnmodifiable<SpcfAbstractEntityType>(mEntityTypesToTypeAssociationsTo.ValueList);
            this.DoSetListsUnmodifiable<SpcfDynamicEntityType>(mModelNamesAndVersionsToDynamicTypes.ValueList);
        }
    }
}
