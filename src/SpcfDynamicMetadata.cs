/*
 * Builds and validates a set of dynamic entity types on top of global static metadata and, for
 * realm-scoped kinds, global dynamic metadata. The constructor collects clones of the incoming
 * dynamic types whose realm scoping matches this metadata's kind. For a global dynamic update it
 * also collects every type already in global dynamic metadata. InitializeMetadata then checks type
 * IDs for collisions, admits conflict-free types as good, compares an update with the existing
 * realm-scoped metadata, resolves references across the good types in ordered passes, and rejects
 * conflicting customizations. FinalizeMetadata completes the metadata through base-class steps,
 * and both calls release the existing realm-scoped reference.
 */
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
    /// <summary>
    /// Bad-assembly tracking inherited from SpcfMetadata is switched off in this class (see the
    /// overrides at the end), so validation failures here are recorded against entity types through
    /// RegisterBadEntityType.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification="Class contains preprocessor-dependent constructors.")]
    internal sealed class SpcfDynamicMetadata : SpcfMetadata {
        /// <summary>
        /// Existing realm-scoped dynamic metadata that an update is compared against. It is read by
        /// CheckBasicUpdateConsistency and AssertPropertyDefinitionChangesValid, and set to null by
        /// both InitializeMetadata and FinalizeMetadata, so those comparisons have to happen inside
        /// InitializeMetadata.
        /// </summary>
        private SpcfMetadataRef mExistingRealmScopedDynamicMetadataRef;
        /// <summary>
        /// Clones of the types passed as new or updated, kept apart from the metadata's own type
        /// collection and used only to drive the update consistency checks. It stays null when the
        /// constructor receives a null list, and FinalizeMetadata empties and drops it.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType> mNewOrUpdatedDynamicEntityTypes;
        /// <summary>
        /// Set once by the constructor; the two helpers below combine it with the base-class kind
        /// tests to select update-only behaviour.
        /// </summary>
        private bool mIsUpdate;

        private bool IsUpdate() {
            return mIsUpdate;
        }

        /// <summary>
        /// True only for an update whose kind the base class reports as global dynamic; it makes
        /// the constructor seed this metadata with the current global dynamic types.
        /// </summary>
        private bool IsGlobalDynamicUpdate() {
            return IsUpdate() && IsGlobalDynamic();
        }

        /// <summary>
        /// True only for an update of realm-scoped dynamic metadata; both update consistency checks
        /// return at once in every other case.
        /// </summary>
        private bool IsRealmScopedDynamicUpdate() {
            return IsUpdate() && IsRealmScopedDynamic();
        }

        /// <summary>
        /// Collects the types this metadata will validate; no validation happens until
        /// InitializeMetadata. allDynamicEntityTypes is iterated without a null check, so a list is
        /// required even when empty. A null newOrUpdatedDynamicEntityTypes leaves the
        /// new-or-updated list unset.
        /// </summary>
        internal SpcfDynamicMetadata(Intuit.Jalrato.Foundations.Primary.Logging.SpcfLogger logger, SpcfMetadataRef globalStaticMetadataRef, SpcfMetadataRef globalDynamicMetadataRef, SpcfMetadataRef existingRealmScopedDynamicMetadataRef, SpcfMetadata.SpcfMetadataKind kind, bool isUpdate, bool throwOnError, int sequenceNumber, string realmId, Intuit.Jalrato.Foundations.Portability.Collections.SpcfList<SpcfDynamicEntityType> newOrUpdatedDynamicEntityTypes, Intuit.Jalrato.Foundations.Portability.Collections.SpcfList<SpcfDynamicEntityType> allDynamicEntityTypes)
            : base(logger, globalStaticMetadataRef, globalDynamicMetadataRef, kind, throwOnError, sequenceNumber, realmId) {
            // Global static metadata is read by later steps for ID conflicts and customizations,
            // so it is checked before any state is stored.
            Intuit.Jalrato.Foundations.Portability.SpcfParamValidator.CheckIsNotNull(globalStaticMetadataRef, "globalStaticMetadataRef", Intuit.Jalrato.Foundations.Portability.SpcfArchitectureModuleEnum.DataAccess.Id);

            mExistingRealmScopedDynamicMetadataRef = existingRealmScopedDynamicMetadataRef;
            mIsUpdate = isUpdate;

            // For a global dynamic update, every type currently in global dynamic metadata is
            // added first, directly rather than through CloneAndCheck. Each gets a sequence number
            // from InitializeSequenceNumber before Add. Because these go in before the incoming
            // types, the Contains test below can skip incoming types the metadata already holds.
            if (IsGlobalDynamicUpdate()) {
                Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfAbstractEntityType> globalDynamicTypesIterator = globalDynamicMetadataRef.CurrentTypesIterator;
                while (globalDynamicTypesIterator.HasNext()) {
                    SpcfAbstractEntityType entityType = globalDynamicTypesIterator.Next();
                    InitializeSequenceNumber(entityType);
                    Add(entityType);
                }
            }
            // Each new or updated type is cloned through CloneAndCheck, and a null result drops it
            // from the list. None are added to the metadata here; the all-types loop below is what
            // populates it.
            if (newOrUpdatedDynamicEntityTypes != null) {
                mNewOrUpdatedDynamicEntityTypes = new Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType>();

                Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfDynamicEntityType> newOrUpdatedDynamicEntityTypesIterator = newOrUpdatedDynamicEntityTypes.Iterator;
                while (newOrUpdatedDynamicEntityTypesIterator.HasNext()) {
                    SpcfDynamicEntityType dynamicEntityType = CloneAndCheck(newOrUpdatedDynamicEntityTypesIterator.Next());
                    if (dynamicEntityType != null) {
                        mNewOrUpdatedDynamicEntityTypes.Add(dynamicEntityType);
                    }
                }
            }
            // Only types whose realm scoping matches this metadata's kind are kept. A realm-scoped
            // type goes only into realm-scoped dynamic metadata, and a type that is not
            // realm-scoped goes only into any other kind. Example: with IsRealmScopedDynamic()
            // false, a list of one realm-scoped and two global types yields at most the two global
            // ones.
            Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfDynamicEntityType> allDynamicEntityTypesIterator = allDynamicEntityTypes.Iterator;
            while (allDynamicEntityTypesIterator.HasNext()) {
                bool ok = false;
                SpcfDynamicEntityType allDynamicEntityType = allDynamicEntityTypesIterator.Next();
                if (allDynamicEntityType.IsRealmScoped()) {
                    if (IsRealmScopedDynamic()) {
                        ok = true;
                    }
                }
                else {
                    if (!IsRealmScopedDynamic()) {
                        ok = true;
                    }
                }
                if (ok) {
                    SpcfDynamicEntityType dynamicEntityType = CloneAndCheck(allDynamicEntityType);
                    // A clone is added only when CloneAndCheck returned one and Contains does not
                    // report it as present. For a global dynamic update, this keeps a type copied
                    // in above from being added a second time.
                    if (dynamicEntityType != null && !Contains(dynamicEntityType)) {
                        Add(dynamicEntityType);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the base-class string and property checks, then decides which types become good. A
        /// type is admitted through AddGoodEntityType only if its ID is not used by an earlier type
        /// in this metadata, by global static metadata, or, for realm-scoped kinds, by global
        /// dynamic metadata. Every later validation step iterates only the good types.
        /// </summary>
        private void PerformBasicValidation() {
            if (mIsDebugEnabled) {
                Debug(0, "Performing basic validation of dynamic metadata.");
            }

            ValidateEntityTypeTypeStrings();
            RemoveDuplicateEntityTypeTypeStrings();
            PerformBasicValidationOfPropertyDefinitions();
            ValidateReferringTypeStrings();

            // Holds the IDs of types already scanned, so a collision is reported against the
            // earlier type in iteration order. Example: types A and B both have ID X and A is
            // scanned first. A is admitted, while B is logged as conflicting with A and never
            // admitted.
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<Intuit.Jalrato.Foundations.Portability.SpcfUniqueId, SpcfAbstractEntityType> uniqueIdEntityTypes = new Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<Intuit.Jalrato.Foundations.Portability.SpcfUniqueId, SpcfAbstractEntityType>();

            Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfAbstractEntityType> iterator = CurrentTypesIterator;
            while (iterator.HasNext()) {
                bool ok = true;
                SpcfAbstractEntityType entityType = iterator.Next();
                Intuit.Jalrato.Foundations.Portability.SpcfUniqueId id = entityType.Id;
                SpcfAbstractEntityType conflictingEntityType = uniqueIdEntityTypes.GetItem(id);
                if (conflictingEntityType != null) {
                    LogError(entityType.SafeDisplayName + " has ID that conflicts with " + conflictingEntityType.SafeDisplayName, null);
                    ok = false;
                }
                // An ID already used in global static metadata is a conflict for every kind of
                // dynamic metadata.
                conflictingEntityType = GlobalStaticMetadataRef.GetEntityType(id);
                if (conflictingEntityType != null) {
                    LogError(entityType.SafeDisplayName + " has ID that conflicts with " + conflictingEntityType.SafeDisplayName + " from global static metadata", null);
                    ok = false;
                }
                // Global dynamic metadata is consulted only for realm-scoped kinds. For a global
                // dynamic update, its types were copied into this metadata by the constructor, so
                // the in-metadata check above covers them.
                if (IsRealmScopedDynamic()) {
                    conflictingEntityType = GlobalDynamicMetadataRef.GetEntityType(id);
                    if (conflictingEntityType != null) {
                        LogError(entityType.SafeDisplayName + " has ID that conflicts with " + conflictingEntityType.SafeDisplayName + " from global dynamic metadata", null);
                        ok = false;
                    }
                }
                // The ID is recorded even when the type itself conflicted, so a later type with
                // the same ID is still reported against it.
                uniqueIdEntityTypes.Add(id, entityType);

                // A type with any conflict is logged but not admitted, so it takes no part in full
                // validation or in the customization checks.
                if (ok) {
                    AddGoodEntityType(entityType);
                }
            }
        }

        /// <summary>
        /// Null-safe ordinal equality. Two nulls match, and a null never matches a non-null string.
        /// Otherwise the strings must be equal code unit by code unit, so "Name" and "name" do not
        /// match, whatever the culture.
        /// </summary>
        private static bool StringsMatch(string firstString, string secondString) {
            if (firstString == null) {
                if (secondString == null) {
                    return true;
                }
                return false;
            }
            if (secondString == null) {
                return false;
            }
            return string.CompareOrdinal(firstString, secondString) == 0;
        }

        /// <summary>
        /// Compares an updated type with its existing counterpart. The version may rise or stay the
        /// same but not drop. Name, model name, model and minor versions, specializes and
        /// customizes type strings, dynamic-specialization permission and additional metadata must
        /// all be unchanged. Each mismatch goes to LogError on its own and nothing is returned.
        /// Example: existing version 3 and update version 5 with a new name logs only the name
        /// mismatch.
        /// </summary>
        private void AssertTypeCharacteristicsUnchanged(SpcfDynamicEntityType typeToUpdate, SpcfDynamicEntityType existingDynamicEntityType) {
            if (typeToUpdate.Version < existingDynamicEntityType.Version) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because its version is less than the version for existing " + existingDynamicEntityType.SafeDisplayName, null);
            }
            if (!StringsMatch(typeToUpdate.Name, existingDynamicEntityType.Name)) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because its name does not match the name for existing " + existingDynamicEntityType.SafeDisplayName, null);
            }
            if (!StringsMatch(typeToUpdate.ModelName, existingDynamicEntityType.ModelName)) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because its model name does not match the model name for existing " + existingDynamicEntityType.SafeDisplayName, null);
            }
            if (typeToUpdate.ModelVersion != existingDynamicEntityType.ModelVersion) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because its model version does not match the model version for existing " + existingDynamicEntityType.SafeDisplayName, null);
            }
            if (typeToUpdate.MinorVersion != existingDynamicEntityType.MinorVersion) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because its minor version does not match the minor version for existing " + existingDynamicEntityType.SafeDisplayName, null);
            }
            if (!StringsMatch(typeToUpdate.SpecializesTypeString, existingDynamicEntityType.SpecializesTypeString)) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because its specializes type string does not match the specializes type string for existing " + existingDynamicEntityType.SafeDisplayName, null);
            }
            if (!StringsMatch(typeToUpdate.CustomizesTypeString, existingDynamicEntityType.CustomizesTypeString)) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because its customizes type string does not match the customizes type string for existing " + existingDynamicEntityType.SafeDisplayName, null);
            }
            // Together with the next check this requires AllowsDynamicSpecialization to be
            // identical on both types, with a separate message for each direction of change.
            if (typeToUpdate.AllowsDynamicSpecialization() && !existingDynamicEntityType.AllowsDynamicSpecialization()) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because it allows dynamic specialization, but existing " + existingDynamicEntityType.SafeDisplayName + " does not allow dynamic specialization", null);
            }
            if (!typeToUpdate.AllowsDynamicSpecialization() && existingDynamicEntityType.AllowsDynamicSpecialization()) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because it does not allow dynamic specialization, but existing " + existingDynamicEntityType.SafeDisplayName + " allows dynamic specialization", null);
            }
            if (!StringsMatch(typeToUpdate.AdditionalMetadata, existingDynamicEntityType.AdditionalMetadata)) {
                LogError("Cannot update dynamic metadata with " + typeToUpdate.SafeDisplayName + " because its additional metadata does not match the additional metadata for existing " + existingDynamicEntityType.SafeDisplayName, null);
            }
        }

        /// <summary>
        /// Checks an update's persistent dynamic property definitions against the existing
        /// realm-scoped metadata, then handles definitions the update leaves out. A definition is
        /// matched by ID across the whole existing metadata, not just the existing type, so an ID
        /// reused under another defining type is reported. A definition whose ID is not found there
        /// counts as new and is not checked.
        /// </summary>
        private void AssertPropertyDefinitionChangesValid(SpcfDynamicEntityType typeToUpdate, SpcfDynamicEntityType existingDynamicEntityType) {
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfDynamicPropertyDefinition, object> definitionsSeenMap = new Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfDynamicPropertyDefinition, object>();

            Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfDynamicPropertyDefinition> iterator = typeToUpdate.PersistentDynamicPropertyDefinitionsIterator;
            while (iterator.HasNext()) {
                SpcfDynamicPropertyDefinition update = iterator.Next();
                // Every definition in the update is recorded, whether matched or new, so the
                // second loop can tell which existing definitions were left out.
                definitionsSeenMap.Add(update, null);
                Intuit.Jalrato.Foundations.Portability.SpcfUniqueId id = update.Id;
                SpcfAbstractPropertyDefinition existing = ExistingRealmScopedDynamicMetadataRef.GetPropertyDefinition(id);
                if (existing != null) {
                    // The cast requires anything the existing realm-scoped metadata returns for
                    // this ID to be a dynamic property definition.
                    SpcfDynamicPropertyDefinition existingDynamicPropertyDefinition = (SpcfDynamicPropertyDefinition)existing;
                    if (!existingDynamicPropertyDefinition.DefiningEntityType.Equals(typeToUpdate)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its unique ID matches " + existingDynamicPropertyDefinition.SafeDisplayName + ", which does not have the expected defining Dynamic Entity Type " + typeToUpdate.SafeDisplayName, null);
                    }
                    // As with types, a property definition's version may rise but not fall. Every
                    // other attribute compared below must be identical, including the constraints,
                    // the relation details and DynamicPosition.
                    if (update.Version < existingDynamicPropertyDefinition.Version) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its version is less than the version for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.Name, existingDynamicPropertyDefinition.Name)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its name does not match the name for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.TypeString, existingDynamicPropertyDefinition.TypeString)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its type string does not match the type string for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.Required != existingDynamicPropertyDefinition.Required) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its required does not match the required for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.Calculated != existingDynamicPropertyDefinition.Calculated) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its calculated does not match the calculated for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.Persistent != existingDynamicPropertyDefinition.Persistent) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its persistent does not match the persistent for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.Length != existingDynamicPropertyDefinition.Length) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its length constraint does not match the length constraint for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.RegularExpression, existingDynamicPropertyDefinition.RegularExpression)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its regular-expression constraint does not match the regular-expression constraint for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.MinimumValue, existingDynamicPropertyDefinition.MinimumValue)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its minimum-value constraint does not match the minimum-value constraint for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.MaximumValue, existingDynamicPropertyDefinition.MaximumValue)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its maximum-value constraint does not match the maximum-value constraint for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.Scale != existingDynamicPropertyDefinition.Scale) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its scale constraint does not match the scale constraint for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.Precision != existingDynamicPropertyDefinition.Precision) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its precision constraint does not match the precision constraint for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.Calculation, existingDynamicPropertyDefinition.Calculation)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its calculation does not match the calculation for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }

                    if (!StringsMatch(update.ModelElementType, existingDynamicPropertyDefinition.ModelElementType)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its model-element type does not match the model-element type for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.RelationType, existingDynamicPropertyDefinition.RelationType)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its relation type does not match the relation type for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.RelationDirection, existingDynamicPropertyDefinition.RelationDirection)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its relation direction does not match the relation direction for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.RoleName, existingDynamicPropertyDefinition.RoleName)) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its role name does not match the role name for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.MultiplicityLowerBound != existingDynamicPropertyDefinition.MultiplicityLowerBound) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its multiplicity-lower-bound constraint does not match the multiplicity-lower-bound constraint for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.MultiplicityUpperBound != existingDynamicPropertyDefinition.MultiplicityUpperBound) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its multiplicity-upper-bound constraint does not match the multiplicity-upper-bound constraint for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (!StringsMatch(update.AdditionalMetadata, existingDynamicPropertyDefinition.AdditionalMetadata)) {
                        LogError("Cannot update dynamic metadata with " + update.SafeDisplayName + " because its additional metadata does not match the additional metadata for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                    if (update.DynamicPosition != existingDynamicPropertyDefinition.DynamicPosition) {
                        LogError("Cannot update realm-scoped dynamic metadata with " + update.SafeDisplayName + " because its dynamic position does not match the dynamic position for existing " + existingDynamicPropertyDefinition.SafeDisplayName, null);
                    }
                }
            }

            // An existing persistent definition missing from the update, as judged by the map's
            // key equality, is not an error. It is passed to
            // AddColumnRequiringNullingUpdateStatements together with the types the existing
            // metadata returns for it. Example: an existing type with P1 and P2, updated to carry
            // only P1, registers P2 there.
            iterator = existingDynamicEntityType.PersistentDynamicPropertyDefinitionsIterator;
            while (iterator.HasNext()) {
                SpcfDynamicPropertyDefinition existing = iterator.Next();
                if (!definitionsSeenMap.ContainsKey(existing)) {
                    Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, object> typesRequiringNullingUpdateStatements = ExistingRealmScopedDynamicMetadataRef.GetTypesRequiringNullingUpdateStatements(existing);
                    AddColumnRequiringNullingUpdateStatements(existing, typesRequiringNullingUpdateStatements);
                }
            }
        }

        /// <summary>
        /// Runs only for realm-scoped dynamic updates. For each new or updated type it looks up the
        /// existing type by ID and, if one is found, checks its type characteristics and property
        /// definitions against it. A type with no existing counterpart passes without checks.
        /// </summary>
        private void CheckBasicUpdateConsistency() {
            if (!IsRealmScopedDynamicUpdate()) {
                return;
            }
            if (mIsDebugEnabled) {
                Debug(0, "Checking basic consistency between existing and updated dynamic metadata.");
            }

            // This list holds the constructor's clones of the new or updated types; it is non-null
            // only when the caller passed such a list.
            Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfDynamicEntityType> newOrUpdatedDynamicEntityTypesIterator = mNewOrUpdatedDynamicEntityTypes.Iterator;
            while (newOrUpdatedDynamicEntityTypesIterator.HasNext()) {
                SpcfDynamicEntityType newOrUpdatedDynamicEntityType = newOrUpdatedDynamicEntityTypesIterator.Next();
                Intuit.Jalrato.Foundations.Portability.SpcfUniqueId newOrUpdatedEntityTypeId = newOrUpdatedDynamicEntityType.Id;
                SpcfAbstractEntityType existingEntityType = null;
                // When the base class also reports a global dynamic kind, a type already present
                // in global dynamic metadata cannot be updated here. The error is logged, and the
                // comparisons below still run against that global type.
                if (IsGlobalDynamic()) {
                    existingEntityType = GlobalDynamicMetadataRef.GetEntityType(newOrUpdatedEntityTypeId);
                    if (existingEntityType != null) {
                        LogError("Cannot update " + newOrUpdatedDynamicEntityType.SafeDisplayName + " because it is defined in global dynamic metadata", null);
                    }
                }
                else {
                    // For other kinds the existing type comes from the existing realm-scoped
                    // metadata, and null means the type is new.
                    existingEntityType = mExistingRealmScopedDynamicMetadataRef.GetEntityType(newOrUpdatedEntityTypeId);
                }

                SpcfDynamicEntityType existingDynamicEntityType = null;
                if (existingEntityType != null) {
                    // The cast requires the existing type found by ID to be a dynamic entity type.
                    existingDynamicEntityType = (SpcfDynamicEntityType)existingEntityType;
                    AssertTypeCharacteristicsUnchanged(newOrUpdatedDynamicEntityType, existingDynamicEntityType);
                    AssertPropertyDefinitionChangesValid(newOrUpdatedDynamicEntityType, existingDynamicEntityType);
                }
            }
        }

        /// <summary>
        /// Runs the resolution and cycle checks as separate passes over the good types, fetching
        /// CurrentGoodTypesIterator afresh for each pass because an iterator is spent after one
        /// pass. Each pass handles every good type before the next begins, so a pass sees the
        /// results of all earlier passes for all types. Folding the loops into one per-type loop
        /// would change that.
        /// </summary>
        private void PerformFullValidation() {
            if (mIsDebugEnabled) {
                Debug(0, "Performing full validation of dynamic metadata.");
            }

            Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfAbstractEntityType> goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                ResolveReferencesToTypes(goodTypesIterator.Next());
            }
            goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                ResolveRelationPartners(goodTypesIterator.Next());
            }
            goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                ResolveCompositionParentAndChildren(goodTypesIterator.Next());
            }
            goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                ResolveCompositions(goodTypesIterator.Next());
            }
            goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                LookForCyclesInCompositions(goodTypesIterator.Next());
            }
            goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                LookForCyclesInCompositionParentageWithExtensions(goodTypesIterator.Next());
            }
            goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                // This pass casts every good type to SpcfDynamicEntityType, so the good set may
                // hold only dynamic entity types.
                ResolveFirstNonDynamicSpecializedType((SpcfDynamicEntityType)goodTypesIterator.Next());
            }
            goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                ResolveTypeStringToActualType(goodTypesIterator.Next());
            }
            goodTypesIterator = CurrentGoodTypesIterator;
            while (goodTypesIterator.HasNext()) {
                ResolvePropertyDefinitionTypeStringsToActualTypes(goodTypesIterator.Next());
            }
        }

        /// <summary>
        /// Returns at once unless this is a realm-scoped dynamic update; in that case it emits the
        /// debug message and performs nothing beyond it.
        /// </summary>
        private void CheckFullUpdateConsistency() {
            if (!IsRealmScopedDynamicUpdate()) {
                return;
            }
            if (mIsDebugEnabled) {
                Debug(0, "Checking full consistency between existing and updated dynamic metadata.");
            }
        }

        /// <summary>
        /// Rejects conflicting customizations among the good dynamic types. For each non-dynamic
        /// type in global static metadata, it gathers the dynamic types customizing it directly and
        /// those customizing any type on its inheritance path, then compares property names. A name
        /// clash with another dynamic type's property is an error that marks both defining types
        /// bad, while a clash with a static property is only a warning. Any static type with more
        /// than one direct customization has all of them marked bad.
        /// </summary>
        private void CheckCustomizationDuplicates() {
            if (mIsDebugEnabled) {
                Debug(0, "Checking for customizing Dynamic Entity Types that define duplicate Properties or multiply directly customize the same Entity Type.");
            }

            // first make an array list for each static entity type to hold the customizations of that entity
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfEntityType, Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType>> directCustomizationsMap = new Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfEntityType, Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType>>();
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfEntityType, Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType>> inheritedCustomizationsMap = new Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfEntityType, Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType>>();
            Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfAbstractEntityType> iterator = GlobalStaticMetadataRef.CurrentTypesIterator;
            while (iterator.HasNext()) {
                SpcfAbstractEntityType entityType = iterator.Next();
                if (!entityType.IsDynamic()) {
                    // The cast requires every non-dynamic type in global static metadata to be a
                    // SpcfEntityType, and those types are the only keys in both maps.
                    SpcfEntityType staticEntityType = (SpcfEntityType)entityType;
                    directCustomizationsMap.Add(staticEntityType, new Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType>());
                    inheritedCustomizationsMap.Add(staticEntityType, new Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType>());
                }
            }

            // collect direct customizations
            iterator = CurrentGoodTypesIterator;
            while (iterator.HasNext()) {
                SpcfAbstractEntityType entityType = iterator.Next();
                if (entityType.IsDynamic()) {
                    SpcfDynamicEntityType dynamicEntityType = (SpcfDynamicEntityType)entityType;
                    SpcfEntityType customizesEntityType = dynamicEntityType.Customizes;
                    if (customizesEntityType != null) {
                        // GetItem returns the list created above for the customized type, so
                        // Customizes has to be a non-dynamic type from global static metadata for
                        // a list to be found.
                        Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType> customizingTypes = directCustomizationsMap.GetItem(customizesEntityType);
                        customizingTypes.Add(dynamicEntityType);
                    }
                }
            }

            // use inheritance path to collect inherited customizations, i.e., dynamic types customizing supertypes of the given type
            iterator = GlobalStaticMetadataRef.CurrentTypesIterator;
            // For each static type, the inherited list collects the direct customizations of every
            // type on its inheritance path, in path order. Each path entry is cast to
            // SpcfEntityType and looked up in the direct map. Example: if Item's path holds Base
            // and Item, C1 customizes Base and C2 customizes Item, then Item's inherited list is
            // C1 followed by C2.
            while (iterator.HasNext()) {
                SpcfAbstractEntityType entityType = iterator.Next();
                if (!entityType.IsDynamic()) {
                    SpcfEntityType staticEntityType = (SpcfEntityType)entityType;
                    Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType> inheritedCustomizingTypes = inheritedCustomizationsMap.GetItem(staticEntityType);
                    Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfAbstractEntityType> typeIterator = staticEntityType.InheritancePath.Iterator;
                    while (typeIterator.HasNext()) {
                        SpcfEntityType inheritedEntityType = (SpcfEntityType)typeIterator.Next();
                        Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType> directCustomizingTypes = directCustomizationsMap.GetItem(inheritedEntityType);
                        Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfDynamicEntityType> directCustomizingTypesIterator = directCustomizingTypes.Iterator;
                        while (directCustomizingTypesIterator.HasNext()) {
                            inheritedCustomizingTypes.Add(directCustomizingTypesIterator.Next());
                        }
                    }
                }
            }

            // explore all properties
            Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfEntityType> entityTypesIterator = inheritedCustomizationsMap.KeyList.Iterator;
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfAbstractPropertyDefinition> definitions = null;
            while (entityTypesIterator.HasNext()) {
                SpcfEntityType entityType = entityTypesIterator.Next();
                // The name map is rebuilt for each static type, so clashes are judged within one
                // hierarchy and its customizations. The same pair of customizations can therefore
                // be reported again for each static type whose path reaches both customized types.
                Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfAbstractPropertyDefinition>> propertyDefinitionsMap = new Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfAbstractPropertyDefinition>>();

                // load up definitions seen in static hierarchy
                definitions = null;
                Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfAbstractEntityType> inheritancePathIterator = entityType.InheritancePath.Iterator;
                while (inheritancePathIterator.HasNext()) {
                    SpcfAbstractEntityType supertype = inheritancePathIterator.Next();
                    Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfPropertyDefinition> propertyIterator = supertype.PropertyDefinitions.Iterator;
                    while (propertyIterator.HasNext()) {
                        SpcfPropertyDefinition definition = propertyIterator.Next();
                        // Static properties that share a name within one hierarchy are grouped
                        // without complaint; only names brought in by customizations are checked
                        // for clashes.
                        if (!propertyDefinitionsMap.ContainsKey(definition.Name)) {
                            definitions = new Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfAbstractPropertyDefinition>();
                            definitions.Add(definition);
                            propertyDefinitionsMap.Add(definition.Name, definitions);
                        }
                        else {
                            definitions = propertyDefinitionsMap.GetItem(definition.Name);
                            definitions.Add(definition);
                        }
                    }
                }

                // iterate through inherited customizations
                Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfDynamicEntityType> inheritedCustomizingTypesIterator = inheritedCustomizationsMap.GetItem(entityType).Iterator;
                while (inheritedCustomizingTypesIterator.HasNext()) {
                    SpcfDynamicEntityType inheritedCustomizingType = inheritedCustomizingTypesIterator.Next();
                    Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfDynamicPropertyDefinition> propertyIterator = inheritedCustomizingType.DynamicPropertyDefinitions.Iterator;
                    while (propertyIterator.HasNext()) {
                        SpcfDynamicPropertyDefinition definition = propertyIterator.Next();
                        definitions = null;
                        // The first definition of a name is stored; a later one is compared with
                        // every definition already under that name. Example: static Base defines
                        // "Code", C1 customizing Base defines "Code", and C2 customizing a subtype
                        // also defines "Code". C1 draws a warning against Base. C2 draws a warning
                        // against Base and an error against C1, so C1 and C2 become bad.
                        if (!propertyDefinitionsMap.ContainsKey(definition.Name)) {
                            definitions = new Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfAbstractPropertyDefinition>();
                            definitions.Add(definition);
                            propertyDefinitionsMap.Add(definition.Name, definitions);
                        }
                        else {
                            definitions = propertyDefinitionsMap.GetItem(definition.Name);
                            Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfAbstractPropertyDefinition> definitionsIterator = definitions.Iterator;
                            while (definitionsIterator.HasNext()) {
                                SpcfAbstractPropertyDefinition propertyDefinition = definitionsIterator.Next();
                                SpcfAbstractEntityType definingEntityType = propertyDefinition.DefiningEntityType;
                                if (definingEntityType.IsDynamic()) {
                                    LogError("Customizing " + inheritedCustomizingType.SafeDisplayName + " defines Property with name '" + definition.Name + "' that conflicts with Property by same name defined by " + definingEntityType.SafeDisplayName, null);
                                    // Both the clashing customization and the earlier dynamic
                                    // definer are registered bad, whichever of them was met first.
                                    RegisterBadEntityType(inheritedCustomizingType);
                                    RegisterBadEntityType(definingEntityType);
                                }
                                else {
                                    // A clash with a static property goes only to mLogger as a
                                    // warning and registers nothing bad, so the customizing type
                                    // stays good.
                                    mLogger.Warn("Customizing " + inheritedCustomizingType.SafeDisplayName + " defines Property with name '" + definition.Name + "' that conflicts with Property by same name defined by " + definingEntityType.SafeDisplayName + ".");
                                }
                            }
                            // The new definition joins the list even after an error, so
                            // customizations met later are also checked against it.
                            definitions.Add(definition);
                        }
                    }
                }
            }

            // report entity types that are directly customized more than once
            entityTypesIterator = directCustomizationsMap.KeyList.Iterator;
            while (entityTypesIterator.HasNext()) {
                SpcfEntityType entityType = entityTypesIterator.Next();
                Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfDynamicEntityType> directCustomizingTypes = directCustomizationsMap.GetItem(entityType);
                // Every direct customization of a type that has more than one is marked bad, not
                // just the extras; two dynamic types customizing the same static type are both
                // rejected.
                if (directCustomizingTypes.Size > 1) {
                    Intuit.Jalrato.Foundations.Portability.Collections.ISpcfIterator<SpcfDynamicEntityType> directCustomizingTypesIterator = directCustomizingTypes.Iterator;
                    while (directCustomizingTypesIterator.HasNext()) {
                        SpcfDynamicEntityType directCustomizingType = directCustomizingTypesIterator.Next();
                        LogError(directCustomizingType.SafeDisplayName + " is a duplicate direct Customization of " + entityType.SafeDisplayName, null);
                        RegisterBadEntityType(directCustomizingType);
                    }
                }
            }
            // CleanUp runs last, after every bad type found by this method has been registered.
            CleanUp(null, true);
        }

        /// <summary>
        /// Runs the validation steps in a fixed order. Basic validation decides the good types that
        /// full validation and the customization checks iterate. Both update checks read the
        /// existing realm-scoped metadata before the finally block drops it. The reference is
        /// dropped even when a step throws.
        /// </summary>
        internal void InitializeMetadata() {
            try {
                PerformBasicValidation();
                CheckBasicUpdateConsistency();
                PerformFullValidation();
                CheckFullUpdateConsistency();
                CheckCustomizationDuplicates();

            }
            finally {
                // objects in collection are obsolete after initialization - prevent leaks
                mExistingRealmScopedDynamicMetadataRef = null;
            }
        }

        /// <summary>
        /// Completes the metadata through base-class steps, in this order, ending with
        /// RegisterValidated. Whether or not those steps succeed, it then releases the existing
        /// realm-scoped reference and empties and drops the new-or-updated list.
        /// </summary>
        internal void FinalizeMetadata() {
            try {
                EstablishClosureOfModelReferencesAndMembers();
                PopulateEntityTypeClosures();
                SetRemainingItemsAndUnmodifiability();
                DumpEntityTypesAndPropertyDefinitions();
                RegisterValidated();
            }
            finally {
                // objects in collection are obsolete after initialization - prevent leaks
                mExistingRealmScopedDynamicMetadataRef = null;
                // The list is null when the constructor received no new or updated types.
                if (mNewOrUpdatedDynamicEntityTypes != null) {
                    mNewOrUpdatedDynamicEntityTypes.Clear();
                    mNewOrUpdatedDynamicEntityTypes = null;
                }
            }
        }

        /// <summary>
        /// Bad-assembly tracking from SpcfMetadata is switched off. Both registration overrides
        /// ignore their argument, and IsRegisteredBadAssembly always answers false, so this class
        /// never reports an assembly as bad.
        /// </summary>
        protected override void RegisterBadAssembly(SpcfAbstractEntityType badEntityType) {
        }

        protected override void RegisterBadAssembly(string badAssembly) {
        }

        protected override bool IsRegisteredBadAssembly(string assembly) {
            return false;
        }

        /// <summary>
        /// Null once InitializeMetadata or FinalizeMetadata has returned, so only code running
        /// during InitializeMetadata can rely on it.
        /// </summary>
        private SpcfMetadataRef ExistingRealmScopedDynamicMetadataRef {
            get { return mExistingRealmScopedDynamicMetadataRef; }
        }
    }
}
