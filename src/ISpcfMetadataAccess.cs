/*
 * Declares read-only lookups over entity metadata: entity types by CLR type or unique ID, property
 * definitions by ID, dynamic entity types by name, model and version, and the relationships
 * between types (specializing, extending, customizing and associations in both directions). Every
 * member returns metadata objects or lists of them, and none changes the metadata, so callers can
 * only query through it. The interface alone fixes no lookup order and no behaviour for unknown
 * names or IDs.
 */
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	using Intuit.Jalrato.Foundations.Portability;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;

	public interface ISpcfMetadataAccess
	{
		bool IsMetadataInitialized();
		
		SpcfEntityType GetEntityType(
			System.Type c);
		
		SpcfAbstractEntityType GetEntityType(
			SpcfUniqueId id);
		
		SpcfAbstractPropertyDefinition GetPropertyDefinition(
			SpcfUniqueId id);
		
		/// <summary>
		/// The three overloads take fewer qualifiers in turn: name, model and version, then name
		/// and model, then name alone; how a missing qualifier is resolved is left to each
		/// implementation.
		/// </summary>
		SpcfDynamicEntityType GetDynamicEntityType(
			string name,
			string modelName,
			int modelVersion);
		
		SpcfDynamicEntityType GetDynamicEntityType(
			string name,
			string modelName);
		
		SpcfDynamicEntityType GetDynamicEntityType(
			string name);
		
		ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(
			string modelName,
			int modelVersion);
		
		ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(
			string modelName);
		
		/// <summary>
		/// Returns a model version as an int, the same kind of value the modelVersion parameters of
		/// GetDynamicEntityType and GetDynamicEntityTypes accept.
		/// </summary>
		int GetCurrentVersion(
			string modelName);
		
		ISpcfDataList<SpcfEntityType> GetSpecializingTypes(
			SpcfAbstractEntityType specializedEntityType);
		
		ISpcfDataList<SpcfDynamicEntityType> GetDynamicallySpecializingTypes(
			SpcfAbstractEntityType specializedEntityType);
		
		ISpcfDataList<SpcfEntityType> GetExtendingTypes(
			SpcfAbstractEntityType extendedEntityType);
		
		ISpcfDataList<SpcfEntityType> GetExtendingTypesClosure(
			SpcfAbstractEntityType extendedEntityType);
		
		/// <summary>
		/// Returns a single dynamic type, while the Closure variant returns a list.
		/// </summary>
		SpcfDynamicEntityType GetCustomizingType(
			SpcfAbstractEntityType customizedEntityType);
		
		ISpcfDataList<SpcfDynamicEntityType> GetCustomizingTypesClosure(
			SpcfAbstractEntityType customizedEntityType);
		
		ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitions(
			SpcfAbstractEntityType customizedEntityType);
		
		ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitionsClosure(
			SpcfAbstractEntityType customizedEntityType);
		
		ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsFrom(
			SpcfAbstractEntityType associatingType);
		
		ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsFrom(
			SpcfAbstractEntityType associatingType);
		
		ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsTo(
			SpcfAbstractEntityType associatedType);
		
		ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsTo(
			SpcfAbstractEntityType associatedType);
		
		bool RequiresDynamicPersistence(SpcfAbstractEntityType persistingType);
	}
}
