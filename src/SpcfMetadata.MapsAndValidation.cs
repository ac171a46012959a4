/*
 * Gives read access to per-entity-type index maps, tears down all metadata state, and runs
 * validation passes that narrow the list of current entity types. Each validation pass walks
 * CurrentTypesIterator and keeps the types that pass in a new list presized to CurrentTypesSize.
 * It then hands that list to UpdateCurrentTypes, so any pass run later sees only the survivors of
 * earlier passes. Failures are written through LogError and recorded through RegisterError,
 * RegisterBadTypeString or RegisterBadEntityType, depending on the pass. Types whose
 * IsUnmodifiable() is true skip most checks and count as passed. CleanUp nulls every map, so the
 * lookups here must run before it.
 */
using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Primary.Logging;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
#region required by SpcfEntityType


	internal abstract partial class SpcfMetadata {


#region indexed maps


		/// <summary>
		/// Each lookup is a single GetItem read on its own map field, keyed by the entity type;
		/// nothing is computed or cached here, so results reflect whatever the maps held when they
		/// were filled.
		/// </summary>
		internal ISpcfDataList<SpcfDynamicEntityType> GetCustomizingTypesClosure( SpcfAbstractEntityType customizedEntityType ) {
			return mEntityTypesToCustomizingTypesClosures.GetItem( customizedEntityType );
		}

		internal ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitions( SpcfAbstractEntityType customizedEntityType ) {
			return mEntityTypesToCustomizingPropertyDefinitions.GetItem( customizedEntityType );
		}

		internal ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitionsClosure( SpcfAbstractEntityType customizedEntityType ) {
			return mEntityTypesToCustomizingPropertyDefinitionsClosures.GetItem( customizedEntityType );
		}

		internal ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsFrom( SpcfAbstractEntityType associatingType ) {
			return mEntityTypesToAssociationsFrom.GetItem( associatingType );
		}

		internal ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsFrom( SpcfAbstractEntityType associatingType ) {
			return mEntityTypesToTypeAssociationsFrom.GetItem( associatingType );
		}

		internal ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsTo( SpcfAbstractEntityType associatedType ) {
			return mEntityTypesToAssociationsTo.GetItem( associatedType );
		}

		internal ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsTo( SpcfAbstractEntityType associatedType ) {
			return mEntityTypesToTypeAssociationsTo.GetItem( associatedType );
		}

		/// <summary>
		/// The map is used as a set: only key membership matters and its values are never read.
		/// </summary>
		internal bool RequiresDynamicPersistence( SpcfAbstractEntityType persistingType ) {
			return mEntityTypesRequiringDynamicPersistence.ContainsKey( persistingType );
		}

		/// <summary>
		/// Protected virtual so a subclass can intercept the registration; affectedTypes is used as
		/// a set of entity types keyed by the dynamic property definition, with the object values
		/// unused here.
		/// </summary>
		protected virtual void AddColumnRequiringNullingUpdateStatements( SpcfDynamicPropertyDefinition dynamicPropertyDefinition, SpcfHashMap<SpcfAbstractEntityType, object> affectedTypes ) {
			mColumnsRequiringNullingUpdateStatements.Add( dynamicPropertyDefinition, affectedTypes );
		}

		protected virtual void AddColumnRequiringDefaultingUpdateStatements( SpcfDynamicPropertyDefinition dynamicPropertyDefinition, SpcfHashMap<SpcfAbstractEntityType, object> affectedTypes ) {
			mColumnsRequiringDefaultingUpdateStatements.Add( dynamicPropertyDefinition, affectedTypes );
		}


#endregion


#region memory management


		/// <summary>
		/// Each map is cleared before its field is nulled, so any other holder of the same instance
		/// sees it empty too; null checks let a second call pass through without throwing.
		/// Afterwards the lookup methods above dereference null fields and would throw
		/// NullReferenceException.
		/// </summary>
		internal void CleanUp() {
			mLogger = null;
			mGlobalStaticMetadataRef = null;
			mGlobalDynamicMetadataRef = null;

			mFirstErrorMessage = null;
			mFirstException = null;

			if ( mCurrentTypes != null ) {
				mCurrentTypes.Clear();
				mCurrentTypes = null;
			}

			if ( mCurrentTypesLookupMap != null ) {
				mCurrentTypesLookupMap.Clear();
				mCurrentTypesLookupMap = null;
			}

			if ( mTypeNamesToEntityTypes != null ) {
				mTypeNamesToEntityTypes.Clear();
				mTypeNamesToEntityTypes = null;
			}

			if ( mBadTypeStrings != null ) {
				mBadTypeStrings.Clear();
				mBadTypeStrings = null;
			}

			if ( mBadModels != null ) {
				mBadModels.Clear();
				mBadModels = null;
			}

			if ( mTypesToEntityTypes != null ) {
				mTypesToEntityTypes.Clear();
				mTypesToEntityTypes = null;
			}

			if ( mIdsToEntityTypes != null ) {
				mIdsToEntityTypes.Clear();
				mIdsToEntityTypes = null;
			}

			if ( mIdsToPropertyDefinitions != null ) {
				mIdsToPropertyDefinitions.Clear();
				mIdsToPropertyDefinitions = null;
			}

			if ( mTypeNamesToDynamicTypes != null ) {
				mTypeNamesToDynamicTypes.Clear();
				mTypeNamesToDynamicTypes = null;
			}

			if ( mLatestModelsToDynamicTypesByName != null ) {
				mLatestModelsToDynamicTypesByName.Clear();
				mLatestModelsToDynamicTypesByName = null;
			}

			if ( mModelNamesAndVersionsToDynamicTypes != null ) {
				mModelNamesAndVersionsToDynamicTypes.Clear();
				mModelNamesAndVersionsToDynamicTypes = null;
			}

			if ( mLatestModelsToDynamicTypes != null ) {
				mLatestModelsToDynamicTypes.Clear();
				mLatestModelsToDynamicTypes = null;
			}

			if ( mModelsToLatestVersions != null ) {
				mModelsToLatestVersions.Clear();
				mModelsToLatestVersions = null;
			}

			if ( mEntityTypesToSpecializingTypes != null ) {
				mEntityTypesToSpecializingTypes.Clear();
				mEntityTypesToSpecializingTypes = null;
			}

			if ( mEntityTypesToDynamicallySpecializingTypes != null ) {
				mEntityTypesToDynamicallySpecializingTypes.Clear();
				mEntityTypesToDynamicallySpecializingTypes = null;
			}

			if ( mEntityTypesToExtendingTypes != null ) {
				mEntityTypesToExtendingTypes.Clear();
				mEntityTypesToExtendingTypes = null;
			}

			if ( mEntityTypesToExtendingTypesClosures != null ) {
				mEntityTypesToExtendingTypesClosures.Clear();
				mEntityTypesToExtendingTypesClosures = null;
			}

			if ( mEntityTypesToCustomizingTypes != null ) {
				mEntityTypesToCustomizingTypes.Clear();
				mEntityTypesToCustomizingTypes = null;
			}

			if ( mEntityTypesToCustomizingTypesClosures != null ) {
				mEntityTypesToCustomizingTypesClosures.Clear();
				mEntityTypesToCustomizingTypesClosures = null;
			}

			if ( mEntityTypesToCustomizingPropertyDefinitions != null ) {
				mEntityTypesToCustomizingPropertyDefinitions.Clear();
				mEntityTypesToCustomizingPropertyDefinitions = null;
			}

			if ( mEntityTypesToCustomizingPropertyDefinitionsClosures != null ) {
				mEntityTypesToCustomizingPropertyDefinitionsClosures.Clear();
				mEntityTypesToCustomizingPropertyDefinitionsClosures = null;
			}

			if ( mEntityTypesToAssociationsFrom != null ) {
				mEntityTypesToAssociationsFrom.Clear();
				mEntityTypesToAssociationsFrom = null;
			}

			if ( mEntityTypesToTypeAssociationsFrom != null ) {
				mEntityTypesToTypeAssociationsFrom.Clear();
				mEntityTypesToTypeAssociationsFrom = null;
			}

			if ( mEntityTypesRequiringDynamicPersistence != null ) {
				mEntityTypesRequiringDynamicPersistence.Clear();
				mEntityTypesRequiringDynamicPersistence = null;
			}

			if ( mEntityTypesToAssociationsTo != null ) {
				mEntityTypesToAssociationsTo.Clear();
				mEntityTypesToAssociationsTo = null;
			}

			if ( mEntityTypesToTypeAssociationsTo != null ) {
				mEntityTypesToTypeAssociationsTo.Clear();
				mEntityTypesToTypeAssociationsTo = null;
			}

			if ( mModelsToTypes != null ) {
				mModelsToTypes.Clear();
				mModelsToTypes = null;
			}

			// Clearing this outer map drops its inner referring-model sets without clearing them
			// one by one.
			if ( mModelsToReferringModels != null ) {
				mModelsToReferringModels.Clear();
				mModelsToReferringModels = null;
			}

			if ( mDynamicTypesRequiringPostProcessingPersistence != null ) {
				mDynamicTypesRequiringPostProcessingPersistence.Clear();
				mDynamicTypesRequiringPostProcessingPersistence = null;
			}

			if ( mColumnsRequiringNullingUpdateStatements != null ) {
				mColumnsRequiringNullingUpdateStatements.Clear();
				mColumnsRequiringNullingUpdateStatements = null;
			}

			if ( mColumnsRequiringDefaultingUpdateStatements != null ) {
				mColumnsRequiringDefaultingUpdateStatements.Clear();
				mColumnsRequiringDefaultingUpdateStatements = null;
			}
		}


#endregion


#region validation


		/// <summary>
		/// Only SpcfApplicationException is caught; any other exception leaves the loop before
		/// UpdateCurrentTypes, so the current type list stays as it was.
		/// </summary>
		protected virtual void ValidateEntityTypeTypeStrings() {
			SpcfArrayList<SpcfAbstractEntityType> passedTypes = SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>( CurrentTypesSize );

			ISpcfIterator<SpcfAbstractEntityType> typesIter = CurrentTypesIterator;
			while ( typesIter.HasNext() ) {
				SpcfAbstractEntityType abstractEntityType = typesIter.Next();
				bool passed = true;

				// Unmodifiable types are not checked and go straight into the passed list.
				if ( !abstractEntityType.IsUnmodifiable() ) {
					try {
						abstractEntityType.ValidateTypeString();
					}
					catch ( SpcfApplicationException t ) {
						LogError( null, t );

						// A failed type is recorded both as a bad type string and as an error,
						// then left out of the surviving list.
						RegisterBadTypeString( abstractEntityType );
						RegisterError();

						passed = false;
					}
				}

				if ( passed ) {
					passedTypes.Add( abstractEntityType );
				}
			}

			UpdateCurrentTypes( passedTypes );
		}

		/// <summary>
		/// Keeps the first type seen for each RawTypeString in iteration order and drops later
		/// ones; for example, types A "x", B "y", C "x" leave A and B, while C is logged and
		/// counted with RegisterError. Unmodifiable types take part in the duplicate check here.
		/// </summary>
		protected virtual void RemoveDuplicateEntityTypeTypeStrings() {
			SpcfHashMap<string, object> typeStringsEncountered = SpcfHashMap<object, object>.CreateInstance<string, object>();

			SpcfArrayList<SpcfAbstractEntityType> passedTypes = SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>( CurrentTypesSize );

			ISpcfIterator<SpcfAbstractEntityType> typesIter = CurrentTypesIterator;
			while ( typesIter.HasNext() ) {
				SpcfAbstractEntityType abstractEntityType = typesIter.Next();
				bool passed = true;

				string typeString = abstractEntityType.RawTypeString;

				if ( typeStringsEncountered.ContainsKey( typeString ) ) {
					LogError( abstractEntityType.SafeDisplayName + " has duplicate type string '"
						+ typeString + "'", null );

					passed = false;
				}

				if ( passed ) {
					// Only a passed type adds its string, though a rejected one would carry the
					// same key anyway.
					typeStringsEncountered.Add( typeString, null );

					passedTypes.Add( abstractEntityType );
				}
				else {
					RegisterError();
				}
			}

			UpdateCurrentTypes( passedTypes );
		}


		// method combines validation with "wrap-up" work that normally is performed at a later downstream stage
		// typical downstream stage is InitializeType() called from SpcfEntityType.FromTypeString()
		// but whereas InitializeType() has to downgrade some basic problems to avpoid blowing the show
		// this method is an alternative place to fail them immediately
		private bool PerformBasicValidationOfPropertyDefinitions( SpcfAbstractEntityType abstractEntityType ) {
			// Returns before the Initialize calls, so property definition lists of unmodifiable
			// types are never set up by this method.
			if ( abstractEntityType.IsUnmodifiable() ) {
				return true;
			}

			bool passed = true;

			// initialize the P.d. lists, can do this no matter what the outcome is
			abstractEntityType.InitializePropertyDefinitions();
			abstractEntityType.InitializeDynamicPropertyDefinitions();
			abstractEntityType.InitializeAbstractPropertyDefinitions();

			ISpcfDataList<SpcfAbstractPropertyDefinition> abstractPropertyDefinitions = abstractEntityType.AbstractPropertyDefinitions;
			ISpcfIterator<SpcfAbstractPropertyDefinition> propertyDefinitionsIter = abstractPropertyDefinitions.Iterator;
			// Names are recorded only for definitions that pass Validate, so a failing definition
			// does not claim its name; if a definition named "amount" fails Validate and a later
			// one named "amount" passes, the later one is accepted, but if both pass the second is
			// flagged as a duplicate.
			SpcfHashMap<string, object> propertyDefinitionNamesEncountered = SpcfHashMap<object, object>.CreateInstance<string, object>( abstractPropertyDefinitions.Size );
			while ( propertyDefinitionsIter.HasNext() ) {
				SpcfAbstractPropertyDefinition abstractPropertyDefinition = propertyDefinitionsIter.Next();
				bool invalidatedByThisPropertyDefinition = false;

				try {
					abstractPropertyDefinition.Validate();
				}
				catch ( SpcfApplicationException t ) {
					LogError( null, t );
					invalidatedByThisPropertyDefinition = true;
				}

				// The loop never stops early, so every definition gets logged, and valid ones
				// still get lookup names even when the type as a whole fails.
				if ( !invalidatedByThisPropertyDefinition ) {
					string name = abstractPropertyDefinition.Name;
					if ( propertyDefinitionNamesEncountered.ContainsKey( name ) ) {
						LogError( abstractPropertyDefinition.SafeDisplayName
							+ " duplicates name of another Property Definition on same Entity Type", null );

						invalidatedByThisPropertyDefinition = true;
					}
					else {
						propertyDefinitionNamesEncountered.Add( name, null );
					}
				}

				// do lower-level things such as setting "lookup name", but only if basic validation OK
				// "lookup name" must conform to all requirements of simple name except may contain spaces
				// and namespace if provided is not subject to any restrictions

				if ( !invalidatedByThisPropertyDefinition ) {
					// This call only happens for a definition that passed both Validate and the
					// duplicate-name check.
					abstractPropertyDefinition.InitializeIsAdminProperty();  // does this even not depend on more complex checks but has to go after validation

					// Dynamic is tested before extension, so a dynamic type gets CustomField or
					// DynamicSpecialization whatever IsExtension() returns; only non-dynamic types
					// can become Extension or Standard.
					SpcfEntityEnumerations.SpcfPropertyKind propertyKind;
					if ( abstractEntityType.IsDynamic() ) {
						if ( abstractEntityType.IsCustomization() ) {
							propertyKind = SpcfEntityEnumerations.SpcfPropertyKind.CustomField;
						}
						else {
							propertyKind = SpcfEntityEnumerations.SpcfPropertyKind.DynamicSpecialization;
						}
					}
					else if ( abstractEntityType.IsExtension() ) {
						propertyKind = SpcfEntityEnumerations.SpcfPropertyKind.Extension;
					}
					else {
						propertyKind = SpcfEntityEnumerations.SpcfPropertyKind.Standard;
					}

					// Non-dynamic types are cast to SpcfEntityType to read ModelAliasUnchecked,
					// which assumes every non-dynamic type here is an SpcfEntityType; a dynamic
					// type, or a null alias, falls back to SimpleModelName.
					string namespc = null;
					if ( !abstractEntityType.IsDynamic() ) {
						namespc = ((SpcfEntityType)abstractEntityType).ModelAliasUnchecked;
					}
					if ( namespc == null ) {
						namespc = abstractEntityType.SimpleModelName;
					}

					// Only the simple type name taken from TypeString is passed on, together with
					// the kind and namespace chosen above.
					string typeName = SpcfEntityNamesAndTypes.GetSimpleTypeNameFromTypeString( abstractEntityType.TypeString );

					abstractPropertyDefinition.SetLookupName( propertyKind, namespc, typeName );
				}

				if ( invalidatedByThisPropertyDefinition ) {
					passed = false;
				}
			}

			// False if any single definition failed Validate or duplicated a name.
			return passed;
		}

		/// <summary>
		/// Types that fail are handed to RegisterBadEntityType only; unlike the type-string passes,
		/// this wrapper makes no RegisterError call itself.
		/// </summary>
		protected virtual void PerformBasicValidationOfPropertyDefinitions() {
			SpcfArrayList<SpcfAbstractEntityType> passedTypes = SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>( CurrentTypesSize );

			ISpcfIterator<SpcfAbstractEntityType> typesIter = CurrentTypesIterator;
			while ( typesIter.HasNext() ) {
				SpcfAbstractEntityType abstractEntityType = typesIter.Next();

				if ( PerformBasicValidationOfPropertyDefinitions( abstractEntityType ) ) {
					passedTypes.Add( abstractEntityType );
				}
				else {
					// only the fouls must go to the variables tracking errors for this run of the pipeline
					RegisterBadEntityType( abstractEntityType );
				}
			}

			UpdateCurrentTypes( passedTypes );
		}


		/// <summary>
		/// Every check below runs even after an earlier one fails, so all problems for a type are
		/// logged in one pass.
		/// </summary>
		private bool ValidateReferringTypeStrings( SpcfAbstractEntityType abstractEntityType ) {
			if ( abstractEntityType.IsUnmodifiable() ) {
				return true;
			}

			bool passed = true;

			// The default is written into the type itself before validation and stays there even
			// if the type later fails.
			if ( abstractEntityType.IsCustomization() ) {
				if ( abstractEntityType.SpecializesTypeString == null ) {
					abstractEntityType.SpecializesTypeString = SpcfEntityNamesAndTypes.EntityTypeString;  // currently all dynamic types specialize Entity
				}
			}

			// The validated flag lets a repeat run skip a specializes string already checked; the
			// extends check for non-dynamic types below has no such flag and runs every time.
			if ( !abstractEntityType.IsSpecializesTypeStringValidated() ) {
				try {
					abstractEntityType.ValidateSpecializesTypeString();
				}
				catch ( SpcfApplicationException t ) {
					LogError( null, t );
					passed = false;
				}
			}

			if ( abstractEntityType.IsDynamic() ) {
				// The cast relies on IsDynamic() being true only for SpcfDynamicEntityType
				// instances, and the else branch likewise relies on every other type being an
				// SpcfEntityType.
				SpcfDynamicEntityType dynamicEntityType = (SpcfDynamicEntityType)abstractEntityType;
				if ( !dynamicEntityType.IsCustomizesTypeStringValidated() ) {
					try {
						dynamicEntityType.ValidateCustomizesTypeString();
					}
					catch ( SpcfApplicationException t ) {
						LogError( null, t );
						passed = false;
					}
				}
			}
			else {
				SpcfEntityType entityType = (SpcfEntityType)abstractEntityType;
				try {
					entityType.ValidateExtendsTypeString();
				}
				catch ( SpcfApplicationException t ) {
					LogError( null, t );
					passed = false;
				}
			}

			return passed;
		}

		/// <summary>
		/// Same keep-or-register pattern as the property definition pass: survivors go to
		/// UpdateCurrentTypes and failures to RegisterBadEntityType.
		/// </summary>
		protected virtual void ValidateReferringTypeStrings() {
			SpcfArrayList<SpcfAbstractEntityType> passedTypes = SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>( CurrentTypesSize );

			ISpcfIterator<SpcfAbstractEntityType> typesIter = CurrentTypesIterator;
			while ( typesIter.HasNext() ) {
				SpcfAbstractEntityType abstractEntityType = typesIter.Next();

				if ( ValidateReferringTypeStrings( abstractEntityType ) ) {
					passedTypes.Add( abstractEntityType );
				}
				else {
					RegisterBadEntityType( abstractEntityType );
				}
			}

			UpdateCurrentTypes( passedTypes );
		}


		/// <summary>
		/// Builds a reverse index from a model to the set of models that refer to it, for example
		/// AddModelReference("Sales", "Inventory") makes the entry for "Sales" contain "Inventory".
		/// It needs mModelsToReferringModels to be non-null, so it cannot run after CleanUp.
		/// </summary>
		private void AddModelReference( string referredToModel, string referringModel ) {
			// model-level references to self are just ignored for these purposes
			if ( string.CompareOrdinal( referredToModel, referringModel ) != 0 ) {
				// The first reference to a model creates its inner set; later references add to
				// the existing set.
				if ( !mModelsToReferringModels.ContainsKey( referredToModel ) ) {
					SpcfHashMap<string, object> newReferringModels = SpcfHashMap<object, object>.CreateInstance<string, object>();
					newReferringModels.Add( referringModel, null );
					mModelsToReferringModels.Add( referredToModel, newReferringModels );
				}
				else {
					SpcfHashMap<string, object> existingReferringModels = mModelsToReferringModels.GetItem( referredToModel );
					existingReferringModels.Add( referringModel, null );
				}
			}
		}


#endregion


	}


#endregion


}
