/*
 * Builds and checks derived relationship maps of SpcfMetadata's entity types. Composition and
 * extension chains are walked to detect cycles and to set each type's AuthorizationBasis.
 * Extending types are gathered into per-type closures with positional indexes, and customizing
 * dynamic types and their property definitions are gathered into direct and closure maps. Work
 * splits on IsGlobalStatic: extension closures are built only in global static metadata, and
 * customization maps only outside it, where static specializations come from
 * mGlobalStaticMetadataRef. AddCustomizingPropertyDefinitions reads the map that
 * AddCustomizingTypeClosures fills, and DumpMaps writes all these maps to the debug log.
 */
using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Primary.Logging;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    internal abstract partial class SpcfMetadata
    {
        /// <summary>
        /// Follows one chain from the given type, stepping to Extends while the current type is an
        /// extension and otherwise to CompositionParent. The returned list is empty on success, or
        /// holds only the starting type when the chain revisits a type. On success the type's
        /// AuthorizationBasis is set to the chain's last type. Example: A extends B, B's
        /// composition parent is C, and C has neither, so the walk visits A, B, C and
        /// AuthorizationBasis becomes C; with A extending B and B extending A, A is seen twice and
        /// A is returned.
        /// </summary>
        protected SpcfArrayList<SpcfAbstractEntityType> LookForCyclesInCompositionParentageWithExtensions(
            SpcfAbstractEntityType abstractEntityType)
        {
            SpcfArrayList<SpcfAbstractEntityType> illFormedEntityTypes =
                SpcfArrayList<SpcfAbstractEntityType>.CreateInstance<SpcfAbstractEntityType>();

            // Unmodifiable types get the empty list at once, and their AuthorizationBasis is left
            // unchanged.
            if (abstractEntityType.IsUnmodifiable()) // composition cycles are "impossible" because
            { // only preexisting types can be mentioned in a creational (nonstatic) entity type
                return illFormedEntityTypes; // therefore, at its worst, creation order matches composition order
            } // so since previous types are already checked to be acyclic, current types will be too

            // Used as a set of visited types; the values are always null and only the keys matter.
            SpcfHashMap<SpcfAbstractEntityType, Object> encounteredTypes =
                SpcfHashMap<SpcfAbstractEntityType, Object>.CreateInstance<SpcfAbstractEntityType, Object>();

            SpcfAbstractEntityType nextType = abstractEntityType;

            while (true)
            {
                // A repeated key means the chain loops; the log names the repeated type, but the
                // returned list reports the starting type.
                if (encounteredTypes.ContainsKey(nextType))
                {
                    LogError(nextType.SafeDisplayName + " causes a cycle", null);
                    illFormedEntityTypes.Add(abstractEntityType);

                    return illFormedEntityTypes;
                }

                encounteredTypes.Add(nextType, null);

                // Extension takes priority: a type that is an extension is never followed to its
                // composition parent in this walk.
                if (nextType.IsExtension())
                {
                    nextType = nextType.Extends;
                    continue;
                }

                if (nextType.HasCompositionParent())
                {
                    nextType = nextType.CompositionParent;
                    continue;
                }

                // Reached a type that is neither an extension nor composed, which ends the chain
                // and leaves nextType on it.
                break;
            }

            // reset so type extends all the way back, but is held in place by last composition parent
            abstractEntityType.AuthorizationBasis = nextType;
            return illFormedEntityTypes;
        }

        /// <summary>
        /// Logs a map from entity types to lists of entity types at three depths: first the
        /// message, then each key whose list is non-empty, then each list member by
        /// SafeDisplayName. Keys whose lists are empty produce no output at all.
        /// </summary>
        private void DumpEntityTypeToEntityTypesMap<TKeyType, TValueType>(
            SpcfHashMap<TKeyType, ISpcfDataList<TValueType>> map,
            string message,
            string firstLevelName,
            string secondLevelName)
            where TKeyType : SpcfAbstractEntityType
            where TValueType : SpcfAbstractEntityType
        {
            // All four arguments are checked for null before anything is logged, whether or not
            // debugging is on.
            SpcfParamValidator.CheckIsNotNull(map, nameof(map), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(message, nameof(message), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(firstLevelName, nameof(firstLevelName), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(secondLevelName, nameof(secondLevelName), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);

            if (mIsDebugEnabled)
            {
                Debug(0, message);
            }

            // The map iterator yields key/value pairs, so each key and its list arrive together in
            // the map's own iteration order.
            ISpcfIterator<SpcfPair<TKeyType, ISpcfDataList<TValueType>>> pairIter = map.Iterator;

            while (pairIter.HasNext())
            {
                SpcfPair<TKeyType, ISpcfDataList<TValueType>> entry = pairIter.Next();

                if (entry.ValueItem.Size > 0)
                {
                    if (mIsDebugEnabled)
                    {
                        Debug(1, firstLevelName + ": " + entry.KeyItem.SafeDisplayName);
                    }

                    ISpcfIterator<TValueType> entityTypesIter = entry.ValueItem.Iterator;

                    while (entityTypesIter.HasNext())
                    {
                        if (mIsDebugEnabled)
                        {
                            Debug(2, secondLevelName + ": " + entityTypesIter.Next().SafeDisplayName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same layout as DumpEntityTypeToEntityTypesMap, but the listed values are property
        /// definitions rather than entity types; the constraint on TValueType is the only
        /// difference.
        /// </summary>
        private void DumpEntityTypeToPropertyDefinitionsMap<TKeyType, TValueType>(
            SpcfHashMap<TKeyType, ISpcfDataList<TValueType>> map,
            string message,
            string firstLevelName,
            string secondLevelName)
            where TKeyType : SpcfAbstractEntityType
            where TValueType : SpcfAbstractPropertyDefinition
        {
            SpcfParamValidator.CheckIsNotNull(map, nameof(map), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(message, nameof(message), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(firstLevelName, nameof(firstLevelName), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(secondLevelName, nameof(secondLevelName), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);

            if (mIsDebugEnabled)
            {
                Debug(0, message);
            }

            ISpcfIterator<SpcfPair<TKeyType, ISpcfDataList<TValueType>>> pairIter = map.Iterator;

            while (pairIter.HasNext())
            {
                SpcfPair<TKeyType, ISpcfDataList<TValueType>> entry = pairIter.Next();

                if (entry.ValueItem.Size > 0)
                {
                    if (mIsDebugEnabled)
                    {
                        Debug(1, firstLevelName + ": " + entry.KeyItem.SafeDisplayName);
                    }

                    ISpcfIterator<TValueType> propertyDefinitionsIter = entry.ValueItem.Iterator;

                    while (propertyDefinitionsIter.HasNext())
                    {
                        if (mIsDebugEnabled)
                        {
                            Debug(2, secondLevelName + ": " + propertyDefinitionsIter.Next().SafeDisplayName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current good types, seven relationship maps and the model-to-referring-model
        /// table to the debug log. It returns immediately when debugging is off, so nothing is
        /// computed or checked in that case.
        /// </summary>
        protected virtual void DumpMaps(string message)
        {
            if (!mIsDebugEnabled)
            {
                return;
            }

            // Logged first so the maps below can be read against the set of types currently
            // present.
            ISpcfIterator<SpcfAbstractEntityType> entityTypesIter = CurrentGoodTypesIterator;

            Debug(0, message + ", current Entity Types are:");

            while (entityTypesIter.HasNext())
            {
                Debug(1, entityTypesIter.Next().SafeDisplayName);
            }

            // Each call passes the labels used for keys and list members, and suffixes the message
            // so each section can be told apart in the log.
            DumpEntityTypeToEntityTypesMap(mEntityTypesToSpecializingTypes, message + ", specializing Entity Types are:",
                "Specialized", "Specializer");

            DumpEntityTypeToEntityTypesMap(mEntityTypesToDynamicallySpecializingTypes,
                message + ", dynamically specializing Dynamic Entity Types are:", "Dynamically Specialized", "Dynamic Specializer");

            DumpEntityTypeToEntityTypesMap(mEntityTypesToExtendingTypes, message + ", extending Entity Types are:", "Extended",
                "Extension");

            DumpEntityTypeToEntityTypesMap(mEntityTypesToExtendingTypesClosures,
                message + ", extending Entity Types closures are:", "Extended", "Extension");

            DumpEntityTypeToEntityTypesMap(mEntityTypesToCustomizingTypesClosures,
                message + ", customizing Dynamic Entity Types closures are:", "Customized", "Customization");

            DumpEntityTypeToPropertyDefinitionsMap(mEntityTypesToCustomizingPropertyDefinitions,
                message + ", customizing Dynamic Property Definitions are:", "Customized", "Custom Field");

            DumpEntityTypeToPropertyDefinitionsMap(mEntityTypesToCustomizingPropertyDefinitionsClosures,
                message + ", customizing Dynamic Property Definitions closures are:", "Customized", "Custom Field");

            Debug(0, "Models and referring models (by specialization or dynamic specialization) are:");

            // Each model's value is itself a keyed collection whose keys are the referring models;
            // only those keys are logged, with " (bad)" appended for any model that
            // IsRegisteredBadModel reports.
            ISpcfIterator<string> modelsIter = mModelsToReferringModels.KeyList.Iterator;

            while (modelsIter.HasNext())
            {
                string model = modelsIter.Next();

                if (IsRegisteredBadModel(model))
                {
                    Debug(1, model + " (bad)");
                }
                else
                {
                    Debug(1, model) ;
                }

                ISpcfIterator<string> referringModelsIter = mModelsToReferringModels.GetItem(model).KeyList.Iterator;
                while (referringModelsIter.HasNext())
                {
                    string referringModel = referringModelsIter.Next();

                    if (IsRegisteredBadModel(referringModel))
                    {
                        Debug(2, referringModel + " (bad)");
                    }
                    else
                    {
                        Debug(2, referringModel);
                    }
                }
            }
        }

        /// <summary>
        /// For each current good type, gathers the extending types of every type on its inheritance
        /// path into that type's list in mEntityTypesToExtendingTypesClosures. Entries follow path
        /// order and, within one path entry, sEntityTypesComparer order. Each extending type's
        /// ExtendingTypeIndex is set to its position in the closure it was just appended to. Runs
        /// only for global static metadata.
        /// </summary>
        private void AddExtendingTypeClosures()
        {
            if (!IsGlobalStatic())
            {
                return;
            }

            if (mIsDebugEnabled)
            {
                Debug(0, "Adding extending Entity Type closures.");
            }

            ISpcfIterator<SpcfAbstractEntityType> entityTypesIter = CurrentGoodTypesIterator;

            while (entityTypesIter.HasNext())
            {
                SpcfAbstractEntityType entityType = entityTypesIter.Next();

                // Stays null until some path entry actually has extending types, so a type with no
                // extensions on its path gets no closure entry at all.
                ISpcfDataList<SpcfEntityType> closuresForEntityType = null; // reset for each entity type

                ISpcfIterator<SpcfAbstractEntityType> entityTypeInheritancePathIter = entityType.InheritancePath.Iterator;
                while (entityTypeInheritancePathIter.HasNext())
                {
                    SpcfAbstractEntityType inheritor = entityTypeInheritancePathIter.Next();

                    ISpcfDataList<SpcfEntityType> extendingTypesForInheritor = mEntityTypesToExtendingTypes.GetItem(inheritor);

                    if (extendingTypesForInheritor == null)
                    {
                        continue;
                    }

                    if (closuresForEntityType == null)
                    {
                        // initialize only once
                        closuresForEntityType = mEntityTypesToExtendingTypesClosures.GetItem(entityType);

                        if (closuresForEntityType == null)
                        {
                            closuresForEntityType = SpcfDataListFactory.CreateInstance<SpcfEntityType>();

                            mEntityTypesToExtendingTypesClosures.Add(entityType, closuresForEntityType);
                        }
                    }

                    ISpcfIterator<SpcfEntityType> extendingTypesIter = extendingTypesForInheritor.Iterator;

                    // Sorts the inheritor's own list in place: copy it to an array list, clear it,
                    // sort the copy, then re-add in sorted order. Because the shared list is
                    // rewritten, later readers of mEntityTypesToExtendingTypes see it sorted too.
                    SpcfArrayList<SpcfEntityType> sortSource =
                        SpcfArrayList<SpcfEntityType>.CreateInstance<SpcfEntityType>(extendingTypesForInheritor.Size);

                    extendingTypesIter = extendingTypesForInheritor.Iterator;
                    while (extendingTypesIter.HasNext())
                    {
                        sortSource.Add(extendingTypesIter.Next());
                    }

                    extendingTypesForInheritor.Clear();

                    SpcfCollectionsUtil.Sort(sortSource, sEntityTypesComparer);

                    extendingTypesIter = sortSource.Iterator;
                    while (extendingTypesIter.HasNext())
                    {
                        extendingTypesForInheritor.Add(extendingTypesIter.Next());
                    }

                    // Appended only after sorting, so closure positions, and hence the indexes
                    // assigned below, follow comparer order.
                    extendingTypesIter = extendingTypesForInheritor.Iterator;
                    while (extendingTypesIter.HasNext())
                    {
                        closuresForEntityType.Add(extendingTypesIter.Next());
                    }

                    // Zero here means the inheritor's list was empty; then no indexes are
                    // assigned.
                    int recentlyAddedTypesCount = extendingTypesForInheritor.Size;

                    if (recentlyAddedTypesCount > 0)
                    {
                        // Update the extending type index

                        int totalTypesCount = closuresForEntityType.Size;
                        checked
                        {
                            // The new items occupy the closure's tail. Example: the closure held 2
                            // entries and 3 are appended, so totalTypesCount is 5, the start is 5
                            // - 3 = 2, and indexes 2, 3 and 4 are assigned in list order. The
                            // checked block makes any int overflow throw OverflowException instead
                            // of wrapping.
                            int nextTypeIndex = totalTypesCount - recentlyAddedTypesCount;

                            for (extendingTypesIter = extendingTypesForInheritor.Iterator;
                                extendingTypesIter.HasNext();
                                ++nextTypeIndex)
                            {
                                SpcfEntityType extendingType = extendingTypesIter.Next();

                                extendingType.ExtendingTypeIndex = nextTypeIndex;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order collection of startingPoint and every type that specializes it,
        /// directly or transitively, appended to types. Global static metadata reads its own
        /// mEntityTypesToSpecializingTypes, and other metadata asks mGlobalStaticMetadataRef, so
        /// the walk always runs over the static model. No visited set is kept, so a type reached by
        /// two routes is appended once per route. Example: P specialized by Q and R, with Q
        /// specialized by S, gives P, Q, S, R.
        /// </summary>
        private void GetStaticTypesFromStartingPoint(SpcfEntityType startingPoint, ISpcfDataList<SpcfEntityType> types)
        {
            types.Add(startingPoint);

            ISpcfDataList<SpcfEntityType> specializingTypes = null;
            ISpcfIterator<SpcfEntityType> specializesIter = null;

            if (IsGlobalStatic())
            {
                specializingTypes = mEntityTypesToSpecializingTypes.GetItem(startingPoint);
                if (specializingTypes != null)
                {
                    specializesIter = specializingTypes.Iterator;
                    while (specializesIter.HasNext())
                    {
                        GetStaticTypesFromStartingPoint(specializesIter.Next(), types);
                    }
                }
            }
            else
            {
                specializingTypes = mGlobalStaticMetadataRef.GetSpecializingTypes(startingPoint);

                if (specializingTypes != null)
                {
                    specializesIter = specializingTypes.Iterator;
                    while (specializesIter.HasNext())
                    {
                        GetStaticTypesFromStartingPoint(specializesIter.Next(), types);
                    }
                }
            }
        }

        /// <summary>
        /// Outside global static metadata, records each customizing dynamic type in
        /// mEntityTypesToCustomizingTypesClosures against its customized static parent and against
        /// every static type that transitively specializes that parent.
        /// </summary>
        private void AddCustomizingTypeClosures()
        {
            if (IsGlobalStatic())
            {
                return; // Adding these to converter's permanent understanding would be counterproductive
            }

            // Because the converter's permanent understanding (about the static model) is expected to be strictly additive

            if (mIsDebugEnabled)
            {
                Debug(0, "Adding customizing Dynamic Entity Type closures.");
            }

            ISpcfIterator<SpcfAbstractEntityType> entityTypesIter = CurrentGoodTypesIterator;

            while (entityTypesIter.HasNext())
            {
                SpcfAbstractEntityType entityType = entityTypesIter.Next();

                SpcfEntityType parent = entityType.Customizes;

                // Types that customize nothing are skipped.
                if (parent == null)
                {
                    continue;
                }

                // Any type with a non-null Customizes is taken to be a dynamic type; the cast
                // throws InvalidCastException otherwise.
                SpcfDynamicEntityType customization = (SpcfDynamicEntityType) entityType;

                // A fresh list per customization. Example: D customizes P and P is specialized by
                // Q, so types is P, Q and D is added to the closure lists of both.
                ISpcfDataList<SpcfEntityType> types = SpcfDataListFactory.CreateInstance<SpcfEntityType>();

                GetStaticTypesFromStartingPoint(parent, types);

                ISpcfIterator<SpcfEntityType> typesIter = types.Iterator;

                while (typesIter.HasNext())
                {
                    SpcfAbstractEntityType type = typesIter.Next();

                    ISpcfDataList<SpcfDynamicEntityType> customizingTypesForInheritor = mEntityTypesToCustomizingTypesClosures.GetItem(type);

                    // Lists are created on first use and then shared by every later customization
                    // of the same type, so the map only grows here.
                    if (customizingTypesForInheritor == null)
                    {
                        customizingTypesForInheritor = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();

                        mEntityTypesToCustomizingTypesClosures.Add(type, customizingTypesForInheritor);
                    }

                    customizingTypesForInheritor.Add(customization);
                }
            }
        }

        /// <summary>
        /// Turns the customization closures into property definition maps for each key type. The
        /// direct map gets the definitions of customizers whose Customizes is that key, and the
        /// closure map gets the definitions of every customizer recorded for it. Both lists are
        /// then sorted with sDynamicPropertyDefinitionsComparer. Because it reads
        /// mEntityTypesToCustomizingTypesClosures, it only sees what AddCustomizingTypeClosures
        /// recorded before this call.
        /// </summary>
        private void AddCustomizingPropertyDefinitions()
        {
            if (IsGlobalStatic())
            {
                return; // adding these to converter's permanent understanding would be counterproductive
            }

            // because the converter's permanent understanding (about the static model) is expected to be strictly additive

            ISpcfIterator<SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>>> closuresIter =
                mEntityTypesToCustomizingTypesClosures.Iterator;

            while (closuresIter.HasNext())
            {
                SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>> closureEntry =
                    closuresIter.Next();

                SpcfAbstractEntityType type = closureEntry.KeyItem;

                // Customizing types for this abstract entity type's inheritance path
                ISpcfDataList<SpcfDynamicEntityType> closureMembers = closureEntry.ValueItem;

                ISpcfIterator<SpcfDynamicEntityType> typeIter = closureMembers.Iterator;

                // Declared per key type; definitionsToAdd stays null when no customizer of this
                // key is direct, which skips its sort below.
                ISpcfDataList<SpcfDynamicPropertyDefinition> definitionsToAdd = null;
                ISpcfDataList<SpcfDynamicPropertyDefinition> definitionsToAddClosure = null;

                ISpcfIterator<SpcfDynamicPropertyDefinition> pdIter = null;

                while (typeIter.HasNext())
                {
                    // get direct customizer as context
                    SpcfDynamicEntityType currentType = typeIter.Next();

                    // A customizer reached only through specialization fails this test and
                    // contributes to the closure map alone.
                    if (currentType.Customizes.Equals(type))
                    {
                        definitionsToAdd = mEntityTypesToCustomizingPropertyDefinitions.GetItem(type);

                        if (definitionsToAdd == null)
                        {
                            definitionsToAdd = SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition>();

                            mEntityTypesToCustomizingPropertyDefinitions.Add(type, definitionsToAdd);
                        }

                        pdIter = currentType.DynamicPropertyDefinitions.Iterator;

                        while (pdIter.HasNext())
                        {
                            definitionsToAdd.Add(pdIter.Next());
                        }
                    }

                    // unconditionally do *closure* version
                    definitionsToAddClosure =
                        mEntityTypesToCustomizingPropertyDefinitionsClosures.GetItem(type);

                    if (definitionsToAddClosure == null)
                    {
                        definitionsToAddClosure = SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition>();

                        mEntityTypesToCustomizingPropertyDefinitionsClosures.Add(type, definitionsToAddClosure);
                    }

                    pdIter = currentType.DynamicPropertyDefinitions.Iterator;

                    while (pdIter.HasNext())
                    {
                        definitionsToAddClosure.Add(pdIter.Next());
                    }
                }

                // must sort no matter what
                SpcfArrayList<SpcfDynamicPropertyDefinition> sortSource = null;
                // Sorted by copy, clear, sort and re-add, the same steps used for extending types.
                if (definitionsToAdd != null)
                {
                    sortSource = SpcfArrayList<SpcfDynamicPropertyDefinition>.CreateInstance<SpcfDynamicPropertyDefinition>(definitionsToAdd.Size);

                    pdIter = definitionsToAdd.Iterator;
                    while (pdIter.HasNext())
                    {
                        sortSource.Add(pdIter.Next());
                    }

                    definitionsToAdd.Clear();

                    SpcfCollectionsUtil.Sort(sortSource, sDynamicPropertyDefinitionsComparer);

                    pdIter = sortSource.Iterator;
                    while (pdIter.HasNext())
                    {
                        definitionsToAdd.Add(pdIter.Next());
                    }
                }

                // Non-null whenever the key had at least one customizer, because the closure list
                // is fetched or created on every pass of the loop above.
                if (definitionsToAddClosure != null)
                {
                    sortSource =
                        SpcfArrayList<SpcfDynamicPropertyDefinition>.CreateInstance<SpcfDynamicPropertyDefinition>(definitionsToAddClosure.Size);

                    pdIter = definitionsToAddClosure.Iterator;
                    while (pdIter.HasNext())
                    {
                        sortSource.Add(pdIter.Next());
                    }

                    SpcfCollectionsUtil.Sort(sortSource, sDynamicPropertyDefinitionsComparer);

                    pdIter = sortSource.Iterator;
                    while (pdIter.HasNext())
                    {
                        // Each definition in the sorted copy is passed to Remove, and only then is
                        // the whole sorted copy appended in comparer order.
                        definitionsToAddClosure.Remove(pdIter.Next()); // to remove duplicates first
                    }

                    pdIter = sortSource.Iterator;
                    while (pdIter.HasNext())
                    {
                        definitionsToAddClosure.Add(pdIter.Next());
                    }
                }
            }
        }
    }
}
