/*
 * Builds lookup maps between entity types and the types that specialize, extend or customize them,
 * and gives persistent dynamic properties fixed storage positions. PopulateEntityTypeClosures
 * fills the maps in one pass over the current good types, then runs closure and property steps
 * that read them. SetDynamicPositions reads the dynamic-specialization and customization maps to
 * find, for each type needing post-processing persistence, the dynamic types on the same chains.
 * It gives each such type one slot array, filled first with positions its chain types already
 * hold, so new positions do not collide with them. The two private helpers do that filling: one
 * records the taken positions, the other hands out the free ones.
 */
using System;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Intuit.Jalrato.Foundations.Primary.Logging;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using System.Xml.Serialization;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    internal abstract partial class SpcfMetadata
    {

        /// <summary>
        /// Walks every current good entity type once and files it by kind. Dynamic customizations
        /// go into the customized-to-customizing map, and other dynamic types are grouped under the
        /// type they specialize. Static types are indexed by runtime type and grouped under the
        /// types they specialize and extend. The closure and property steps run only after the
        /// loop, so they see fully populated maps.
        /// </summary>
        protected virtual void PopulateEntityTypeClosures()
        {
            if (mIsDebugEnabled) {
                Debug(0, "Populating maps and closures.");
            }

            ISpcfIterator<SpcfAbstractEntityType> it = CurrentGoodTypesIterator;
            while (it.HasNext())
            {
                SpcfAbstractEntityType abstractEntityType = it.Next();
                SpcfAbstractEntityType specializedEntityType = abstractEntityType.Specializes;
                if (abstractEntityType.IsDynamic()) {
					SpcfDynamicEntityType dynamicEntityType = (SpcfDynamicEntityType) abstractEntityType;
					if (dynamicEntityType.IsCustomization()) {
						SpcfAbstractEntityType customizedEntityType = dynamicEntityType.Customizes;
						if (customizedEntityType != null) {
							// In realm-scoped metadata a clash with a global customization is only
							// logged; the realm customization is still added to the map below.
							if (IsRealmScopedDynamic()) {
								SpcfDynamicEntityType customizingType = mGlobalDynamicMetadataRef.GetCustomizingType(customizedEntityType);
								if (customizingType != null) {
									LogError("Cannot add " + dynamicEntityType.SafeDisplayName 
										+ " as Customization of " + customizedEntityType.SafeDisplayName + 
                                        " because it is already customized in global dynamic metadata by " + customizingType.SafeDisplayName, null);
								}
							}

							mEntityTypesToCustomizingTypes.Add(customizedEntityType, dynamicEntityType);

							if (mIsDebugEnabled) {
								Debug(1, "Added customized " + customizedEntityType.SafeDisplayName + 
										" and customizing " + dynamicEntityType.SafeDisplayName + 
										" to Customizations map.");
							}
						}
					} else {
						// The specialized type may be null here, so dynamic types with no parent
						// are grouped under a null key; the debug message below handles that case.
						ISpcfDataList<SpcfDynamicEntityType> specializingTypes = mEntityTypesToDynamicallySpecializingTypes.GetItem(specializedEntityType);
						// Lists are created on first use for a key, so a parent with several
						// dynamic subtypes collects them all in one list, in iteration order.
						if (specializingTypes == null) {
							specializingTypes = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();
							mEntityTypesToDynamicallySpecializingTypes.Add(specializedEntityType, specializingTypes);
						}
						specializingTypes.Add(dynamicEntityType);

						if (mIsDebugEnabled) {
							Debug(1, "Added dynamically specialized " + (specializedEntityType == null ? "<no specialized type>" : specializedEntityType.SafeDisplayName) + 
									" and dynamically specializing " + dynamicEntityType.SafeDisplayName + 
									" to Dynamic Specializations map.");
						}
					}
				} else {
					// Any type that is not dynamic is treated as a static entity type, and its
					// ActualType becomes its lookup key.
					SpcfEntityType entityType = (SpcfEntityType) abstractEntityType;
					mTypesToEntityTypes.Add(entityType.ActualType, entityType);

					if (specializedEntityType != null) {
						ISpcfDataList<SpcfEntityType> specializingTypes = mEntityTypesToSpecializingTypes.GetItem(specializedEntityType); 
						if (specializingTypes == null) {
							specializingTypes = SpcfDataListFactory.CreateInstance<SpcfEntityType>();
							mEntityTypesToSpecializingTypes.Add(specializedEntityType, specializingTypes);
						}
						specializingTypes.Add(entityType);

						if (mIsDebugEnabled) {
							Debug(1, "Added specialized " + specializedEntityType.SafeDisplayName + 
									" and specializing  " + entityType.SafeDisplayName + 
									" to Specializations map.");
						}
					}
					
					// Extension is tracked separately from specialization, so a static type with
					// both parents appears in both maps.
					SpcfEntityType extendedEntityType = entityType.Extends;

					if (extendedEntityType != null) {
						ISpcfDataList<SpcfEntityType> extendingTypes = mEntityTypesToExtendingTypes.GetItem(extendedEntityType);
						if (extendingTypes == null) {
							extendingTypes = SpcfDataListFactory.CreateInstance<SpcfEntityType>();
							mEntityTypesToExtendingTypes.Add(extendedEntityType, extendingTypes);
						}
						extendingTypes.Add(entityType);
						
						if (mIsDebugEnabled) {
							Debug(1, "Added extended " + extendedEntityType.SafeDisplayName + 
									" and extending " + entityType.SafeDisplayName + 
									" to Extensions map.");
						}
					}

				}
            }

            // These calls read the maps built above, so they have to stay after the loop or they
            // would see partial maps.
            AddExtendingTypeClosures();
            AddCustomizingTypeClosures();
            AddCustomizingPropertyDefinitions();
            DumpMaps("After populating maps and closures");
        }

        /// <summary>
        /// Freezes each list in the collection.
        /// </summary>
        private void DoSetListsUnmodifiable<T>(SpcfCollection<ISpcfDataList<T>> lists) where T : SpcfEntity
        {
			SpcfParamValidator.CheckIsNotNull(lists, "lists", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);

			// Only the contained lists are frozen; the collection holding them is left as it was.
			for (ISpcfIterator<ISpcfDataList<T>> it = lists.Iterator; it.HasNext();) {
				it.Next().SetUnmodifiable();
			}
        }

        /// <summary>
        /// Records the positions already held by one type's persistent properties into the shared
        /// slot array, indexed by position. A slot already holding an equal definition is accepted,
        /// so the same property seen through several types does not fail. A different definition in
        /// the same slot throws. Each position must lie within the array's bounds.
        /// </summary>
        private void RegisterAssignedDynamicPositions(SpcfDynamicEntityType dynamicEntityType, SpcfDynamicPropertyDefinition[] assignedPositions)
        {
			ISpcfIterator<SpcfDynamicPropertyDefinition> it = dynamicEntityType.PersistentDynamicPropertyDefinitionsIterator;
			SpcfDynamicPropertyDefinition propertyDefinition = null;
			int dynamicPosition = -1;
			for (; it.HasNext();) {
				propertyDefinition = it.Next();
				if (propertyDefinition.HasDynamicPosition()) {
					dynamicPosition = propertyDefinition.DynamicPosition;
					SpcfDynamicPropertyDefinition assignedPosition = assignedPositions[dynamicPosition];
					if (assignedPosition != null) {
						if (!assignedPosition.Equals(propertyDefinition)) {
							throw new SpcfInitializationFailureException(propertyDefinition.SafeDisplayName + 
                                " has assigned dynamic position " + dynamicPosition + " that is already assigned to " + assignedPosition.SafeDisplayName);
						}
					} else {
						assignedPositions[dynamicPosition] = propertyDefinition;
					}
				}
			}
		}

		/// <summary>
		/// Gives each persistent property of the type that has no position yet the highest free
		/// slot, scanning from the end. For example, with 4 slots where slot 3 is registered, the
		/// first new property gets 2 and the next gets 1. The position is written both to the
		/// property and into the array, so later lookups see the slot as taken. A full array
		/// throws.
		/// </summary>
		private void AssignDynamicPositions(SpcfDynamicEntityType dynamicEntityType, SpcfDynamicPropertyDefinition[] assignedPositions)
        {
			ISpcfIterator<SpcfDynamicPropertyDefinition> it = dynamicEntityType.PersistentDynamicPropertyDefinitionsIterator;
			SpcfDynamicPropertyDefinition propertyDefinition = null;
			for (; it.HasNext();) {
				propertyDefinition = it.Next();
				if (!propertyDefinition.HasDynamicPosition()) {
					bool assigned = false;
					for (int i = assignedPositions.Length - 1; i >= 0; i--) {
						if (assignedPositions[i] == null) {
							propertyDefinition.DynamicPosition = i;
							assignedPositions[i] = propertyDefinition;
							assigned = true;
							break;
						}
					}
					if (!assigned) {
						throw new SpcfInitializationFailureException(
							"Unable to assign dynamic position to " + propertyDefinition.SafeDisplayName + " because all "
							+ assignedPositions.Length + " positions are already in use");
					}
				}
			}
		}

        /// <summary>
        /// Only realm-scoped metadata assigns positions here. For each type needing post-processing
        /// persistence, it collects the dynamic types met on specialization or customization chains
        /// passing through it. It then orders those types by collection size, queues defaulting
        /// updates for new columns, and finally registers existing positions and assigns new ones
        /// per type.
        /// </summary>
        private void SetDynamicPositions()
        {
            if (!IsRealmScopedDynamic()) {
                return;
            }

            SpcfAbstractEntityType specializedEntityType = null;
            SpcfDynamicEntityType eligibleDynamicType = null;

            SpcfArrayList<SpcfDynamicEntityType> eligibleAncestors = null;
			SpcfArrayList<SpcfDynamicEntityType> eligibleEncountered = null;
			ISpcfIterator<SpcfDynamicEntityType> eligibleIt = null;
            SpcfDynamicEntityType customizingType = null;
            SpcfHashMap<SpcfDynamicEntityType, object> processedCustomizingSubtypes = null;
			ISpcfIterator<SpcfDynamicEntityType> customizingIt = null;
            SpcfDynamicEntityType dynamicallySpecializingType = null;

            // Keys are exactly the types from DynamicTypesRequiringPostProcessingPersistence. Each
            // value is a set, held as map keys, of the dynamic types found on chains that pass
            // through that key.
            SpcfHashMap<SpcfDynamicEntityType, SpcfHashMap<SpcfDynamicEntityType, object>> requiredTypesNeededByAllTypes =
                SpcfHashMap<object, object>.CreateInstance<SpcfDynamicEntityType, SpcfHashMap<SpcfDynamicEntityType, object>>();

            SpcfArrayList<SpcfDynamicEntityType> postProcessingTypes = DynamicTypesRequiringPostProcessingPersistence;

            for (ISpcfIterator<SpcfDynamicEntityType> it = postProcessingTypes.Iterator; it.HasNext();) {
                dynamicallySpecializingType = it.Next();
				if (!requiredTypesNeededByAllTypes.ContainsKey(dynamicallySpecializingType)) {
					requiredTypesNeededByAllTypes.Add(dynamicallySpecializingType, SpcfHashMap<object, object>.CreateInstance<SpcfDynamicEntityType, object>());
				}
            }

            SpcfHashMap<SpcfDynamicEntityType, object> coveredCustomizations = SpcfHashMap<object, object>.CreateInstance<SpcfDynamicEntityType, object>();

            ISpcfIterator<ISpcfDataList<SpcfDynamicEntityType>> typesIt = mEntityTypesToDynamicallySpecializingTypes.ValueList.Iterator;
            ISpcfDataList<SpcfDynamicEntityType> dynamicallySpecializingTypes;
			ISpcfIterator<SpcfDynamicEntityType> typeIt;
            SpcfDynamicEntityType specializingDynamicType;

            while (typesIt.HasNext()) {
                dynamicallySpecializingTypes = typesIt.Next();
				typeIt = dynamicallySpecializingTypes.Iterator;
				for (; typeIt.HasNext();) {
					specializingDynamicType = typeIt.Next();
					// Fresh lists per starting type: eligibleAncestors holds every dynamic type on
					// the chain, and eligibleEncountered only those that are keys of
					// requiredTypesNeededByAllTypes.
					eligibleAncestors = SpcfArrayList<object>.CreateInstance<SpcfDynamicEntityType>();
					eligibleEncountered = SpcfArrayList<object>.CreateInstance<SpcfDynamicEntityType>();
					
                    // Walks from the specializing type itself up through its parents. A static
                    // ancestor contributes its customizing type if it has one and is skipped
                    // otherwise.
                    for (specializedEntityType = specializingDynamicType; specializedEntityType != null; specializedEntityType = specializedEntityType.Specializes) {
                        if(specializedEntityType.IsDynamic()) {
                            eligibleDynamicType = (SpcfDynamicEntityType)specializedEntityType;
                        } else {
                            eligibleDynamicType = GetCustomizingType(specializedEntityType);
                        }
                        if (eligibleDynamicType != null) {
                            eligibleAncestors.Add(eligibleDynamicType);
                            if (requiredTypesNeededByAllTypes.ContainsKey(eligibleDynamicType)) {
                                eligibleEncountered.Add(eligibleDynamicType);
                            }
                            // Customizations reached here are marked covered, so the second pass
                            // does not walk their chain again.
                            if (eligibleDynamicType.IsCustomization()) {
								coveredCustomizations.Add(eligibleDynamicType, null);
							}
                        }
                    }

                    // Every key met on the chain receives the whole chain, including itself and
                    // the types below it. For a dynamic chain C, B, A walked upward where only B
                    // is a key, B's set becomes {C, B, A}.
                    eligibleIt = eligibleEncountered.Iterator;
                    for (; eligibleIt.HasNext();) {
                        customizingType = eligibleIt.Next();

						processedCustomizingSubtypes = requiredTypesNeededByAllTypes.GetItem(customizingType);

						customizingIt = eligibleAncestors.Iterator;
						for (; customizingIt.HasNext();) {
							processedCustomizingSubtypes.Add(customizingIt.Next(), null);
						}
					}
				}
			}

            // Customizations not reached through any dynamic specialization chain are handled
            // here. Each chain is built from the customization itself plus the customizing types
            // of the customized type's parents.
            ISpcfIterator<SpcfDynamicEntityType> customizingTypesIt = mEntityTypesToCustomizingTypes.ValueList.Iterator;
            SpcfDynamicEntityType chainCustomizingType;

            while (customizingTypesIt.HasNext()) {
				chainCustomizingType = customizingTypesIt.Next();
				if (!coveredCustomizations.ContainsKey(chainCustomizingType)) {
					eligibleAncestors = SpcfArrayList<object>.CreateInstance<SpcfDynamicEntityType>();
					eligibleEncountered = SpcfArrayList<object>.CreateInstance<SpcfDynamicEntityType>();

					eligibleAncestors.Add(chainCustomizingType);
					if (requiredTypesNeededByAllTypes.ContainsKey(chainCustomizingType)) {
						eligibleEncountered.Add(chainCustomizingType);
					}
					
					// Start at the parent of the customized type, because chainCustomizingType itself
					// was added above. chainCustomizingType is reassigned inside the loop, and the map
					// key already checked was its first value.
					for (specializedEntityType = chainCustomizingType.Customizes.Specializes; specializedEntityType != null; specializedEntityType = specializedEntityType.Specializes) {
						chainCustomizingType = GetCustomizingType(specializedEntityType);
						if (chainCustomizingType != null) {
							eligibleAncestors.Add(chainCustomizingType);
							if (requiredTypesNeededByAllTypes.ContainsKey(chainCustomizingType)) {
								eligibleEncountered.Add(chainCustomizingType);
							}
						}
					}

					// Same propagation as the first pass: each key met on this chain gets every
					// collected type added to its set.
					eligibleIt = eligibleEncountered.Iterator;
					for (; eligibleIt.HasNext();) {
						customizingType = eligibleIt.Next();

						processedCustomizingSubtypes = requiredTypesNeededByAllTypes.GetItem(customizingType);

						customizingIt = eligibleAncestors.Iterator;
						for (; customizingIt.HasNext();) {
							processedCustomizingSubtypes.Add(customizingIt.Next(), null);
						}
					}
				}
			}

            // Groups keys by the size of their collected sets so they can be processed from
            // largest to smallest.
            SpcfHashMap<int, SpcfArrayList<SpcfDynamicEntityType>> sizesToTypes = SpcfHashMap<object, object>.CreateInstance<int, SpcfArrayList<SpcfDynamicEntityType>>();
            ISpcfIterator<SpcfPair<SpcfDynamicEntityType, SpcfHashMap<SpcfDynamicEntityType, object>>> pairIt = requiredTypesNeededByAllTypes.Iterator;
            SpcfArrayList<SpcfDynamicEntityType> typesOfSameSize = null;
            SpcfPair<SpcfDynamicEntityType, SpcfHashMap<SpcfDynamicEntityType, object>> pair = null;
            int valueSize = -1;

            while (pairIt.HasNext()) {
                pair = pairIt.Next();
                valueSize = pair.ValueItem.Size;
                typesOfSameSize = sizesToTypes.GetItem(valueSize);
				if (typesOfSameSize == null) {
					typesOfSameSize = SpcfArrayList<object>.CreateInstance<SpcfDynamicEntityType>();
					sizesToTypes.Add(valueSize, typesOfSameSize);
				}
                typesOfSameSize.Add(pair.KeyItem);
            }

            SpcfArrayList<int> sortedSizes = SpcfArrayList<object>.CreateInstance<int>();
            sortedSizes.AddAll(sizesToTypes.KeyList);
            
            // Sorting ascending then reversing gives descending sizes. For sets sized 5, 3 and 1
            // the order is 5, 3, 1, and types of equal size keep their order within the group
            // list.
            SpcfCollectionsUtil.Sort(sortedSizes);
            sortedSizes.Reverse();

            SpcfArrayList<SpcfDynamicEntityType> sortedMetaTypes = SpcfArrayList<object>.CreateInstance<SpcfDynamicEntityType>();
            
			foreach(int key in sortedSizes) {
				typesOfSameSize = sizesToTypes.GetItem(key);
				eligibleIt = typesOfSameSize.Iterator;
				for (; eligibleIt.HasNext();) {
					sortedMetaTypes.Add(eligibleIt.Next());
				}
			}

            eligibleIt = sortedMetaTypes.Iterator;
			for (; eligibleIt.HasNext();) {
				dynamicallySpecializingType = eligibleIt.Next();

				SpcfHashMap<SpcfAbstractEntityType, object> sortedCustomizingEntities = SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object>(
                    processedCustomizingSubtypes.Size);

                // The key's collected set is copied into a map keyed by the abstract entity type,
                // the form AddColumnRequiringDefaultingUpdateStatements receives.
                customizingIt = requiredTypesNeededByAllTypes.GetItem(dynamicallySpecializingType).KeyList.Iterator;
				for (; customizingIt.HasNext();) {
					sortedCustomizingEntities.Add(customizingIt.Next(), null);
				}

				ISpcfIterator<SpcfDynamicPropertyDefinition> propertyIt = dynamicallySpecializingType.PersistentDynamicPropertyDefinitionsIterator;
				for (; propertyIt.HasNext();) {
					SpcfDynamicPropertyDefinition propertyDefinition = propertyIt.Next();
					// This pass runs before any positions are assigned below, so
					// HasDynamicPosition still marks exactly the properties that are new in this
					// run.
					if (!propertyDefinition.HasDynamicPosition()) {
						AddColumnRequiringDefaultingUpdateStatements(propertyDefinition, sortedCustomizingEntities);
					}
				}
			}

			// Each type gets its own slot array. Freestanding dynamic entity types use
			// MaxDataValues slots and others use MaxFieldValues.
			SpcfDynamicPropertyDefinition[] assignedFieldPositions = null;
			eligibleIt = sortedMetaTypes.Iterator;
			for (; eligibleIt.HasNext();) {
				SpcfDynamicEntityType dynamicEntityType = eligibleIt.Next();
				int fieldStorageSize = -1;
				if (dynamicEntityType.DefinesFreestandingDynamicEntities()) {
					fieldStorageSize = SpcfDynamicEntityType.MaxDataValues;
				} else {
					fieldStorageSize = SpcfDynamicEntityType.MaxFieldValues;
				}
				assignedFieldPositions = new SpcfDynamicPropertyDefinition[fieldStorageSize];
                // Every type in the set is registered first, in the larger-set-first order. If an
                // earlier-processed type is in this set, the positions it was given are already
                // written to its property definitions and count as taken here.
                processedCustomizingSubtypes = requiredTypesNeededByAllTypes.GetItem(dynamicEntityType);
                customizingIt = processedCustomizingSubtypes.KeyList.Iterator;
				for (; customizingIt.HasNext();) {
					RegisterAssignedDynamicPositions(customizingIt.Next(), assignedFieldPositions);
				}
				// Only after registration are free slots handed out to this type's own
				// unpositioned properties.
				AssignDynamicPositions(dynamicEntityType, assignedFieldPositions);
			}
        }

    }

}
