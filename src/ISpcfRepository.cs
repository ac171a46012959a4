namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
	using SpcfUniqueId = Intuit.Jalrato.Foundations.Portability.SpcfUniqueId;
	using Intuit.Jalrato.Foundations.Portability.Collections;
	using SpcfPath = Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query.SpcfPath;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
	/// <summary>
	/// Repository provider.
	/// </summary>
	public interface ISpcfRepository {

	    /// <summary>
	    /// Save the entity.
	    /// </summary>
	    /// <param name="entity"> the entity.
	    /// </param>
	    T Save<T>(T entity) where T : SpcfEntity;

	    /// <summary>
	    /// Saves each entity in the array and returns them as typed by T, so callers can use the
	    /// result without a cast.
	    /// </summary>
	    T[] Save<T>(T[] entities) where T : SpcfEntity;

	    /// <summary>
	    /// Delete the entity.
	    /// </summary>
	    /// <param name="c"> type of the entity.
	    /// </param>
	    /// <param name="id"> id of the entity.
	    /// </param>
	    void Delete(System.Type c, SpcfUniqueId id);

	    /// <summary>
	    /// Delete the entity.
	    /// </summary>
	    /// <param name="entity"> the entity to be deleted.
	    /// </param>
	    void Delete(SpcfEntity entity);

	    /// <summary>
	    /// Deletes every entity in the array; T only has to derive from SpcfEntity.
	    /// </summary>
	    void Delete<T>(T[] entities) where T : SpcfEntity;

	    /// <summary>
	    /// Find the entity by its identifier.
	    /// </summary>
	    /// <param name="c"> type of the entity.
	    /// </param>
	    /// <param name="id"> id of the entity.
	    /// </param>
	    /// <returns> the entity. </returns>
	    T FindByIdLazy<T>(System.Type c, SpcfUniqueId id) where T : SpcfEntity;

	    /// <summary>
	    /// Same as the two-argument lookup, but also takes a list of paths; each path is an
	    /// SpcfPath.
	    /// </summary>
	    T FindByIdLazy<T>(System.Type c, SpcfUniqueId id, SpcfList<SpcfPath> paths) where T : SpcfEntity ;

	    /// <summary>
	    /// Find the entity by its identifier.
	    /// </summary>
	    /// <param name="c"> type of the entity.
	    /// </param>
	    /// <param name="id"> id of the entity.
	    /// </param>
	    /// <param name="dynamicValuesLoadMode"> Dynamic values load mode that we represent as an argument, instead of a parameter, for this specific method.
	    /// </param>
	    /// <returns> the entity. </returns>
	    T FindByIdLazy<T>(System.Type c, SpcfUniqueId id, SpcfEntityEnumerations.SpcfDynamicValuesLoadMode dynamicValuesLoadMode, SpcfList<SpcfPath> paths) where T : SpcfEntity;

	    /// <summary>
	    /// Finds all entities of the given type with lazy loading.
	    /// </summary>
	    SpcfList<T> FindLazy<T>(System.Type c) where T : SpcfEntity;

	    /// <summary>
	    /// Marked obsolete, so every call to this overload raises a compiler warning; the criteria
	    /// overload of FindLazy is the other lazy way to search.
	    /// </summary>
	    [System.Obsolete]
	    SpcfList<T> FindLazy<T>(System.Type c, SpcfList<SpcfPath> paths) where T : SpcfEntity;

	    /// <summary>
	    /// Find the result using a criteria. Lazy loading.
	    /// </summary>
	    /// <param name="criteria"> Criteria instance. </param>
	    /// <returns> List of entities matching the search criteria. </returns>
	    SpcfList<T> FindLazy<T>(ISpcfEntityCriteria criteria) where T : SpcfEntity ;

	    /// <summary>
	    /// Finds the entity by its identifier with eager loading.
	    /// </summary>
	    T FindByIdEager<T>(System.Type c, SpcfUniqueId id) where T : SpcfEntity ;

	    /// <summary>
	    /// Finds all entities of the given type with eager loading.
	    /// </summary>
	    SpcfList<T> FindEager<T>(System.Type c) where T : SpcfEntity;

	    /// <summary>
	    /// Find the result using a criteria. Eager loading.
	    /// </summary>
	    /// <param name="criteria"> Criteria instance. </param>
	    /// <returns> List of entities matching the search criteria. </returns>
	    SpcfList<T> FindEager<T>(ISpcfEntityCriteria criteria) where T : SpcfEntity ;

	    /// <summary>
	    /// Get the count of instances having the type created using createEntityType.
	    /// </summary>
	    /// <param name="c"> Type created using #createEntityType(Class) method </param>
	    /// <returns> The count. </returns>
	    long Count(System.Type c);

	    /// <summary>
	    /// Tells whether the metadata on entity types is ready.
	    /// </summary>
	    bool IsMetadataInitialized();

	    SpcfEntityType GetEntityType(System.Type c);

	    /// <summary>
	    /// Lookup by id returns the abstract entity type, which may be a static or a dynamic one.
	    /// </summary>
	    SpcfAbstractEntityType GetEntityType(SpcfUniqueId id);

	    /// <summary>
	    /// Returns the dynamic entity type with the given id for updating; GetEntityType is the
	    /// read lookup.
	    /// </summary>
	    SpcfDynamicEntityType GetDynamicEntityTypeForUpdate(SpcfUniqueId id);

	    SpcfAbstractPropertyDefinition GetPropertyDefinition(SpcfUniqueId id);

	    /// <summary>
	    /// Finds a dynamic type by name within one version of a model.
	    /// </summary>
	    SpcfDynamicEntityType GetDynamicEntityType(string name, string modelName, int modelVersion);

	    /// <summary>
	    /// Finds a dynamic type by name within a model, with no version given.
	    /// </summary>
	    SpcfDynamicEntityType GetDynamicEntityType(string name, string modelName);

	    /// <summary>
	    /// Retrieves the dynamic type instance given its name.
	    /// </summary>
	    /// <param name="name"> The name of the dynamic type being searched for. </param>
	    /// <returns> The dynamic type instance filtered by the given name. </returns>
	    SpcfDynamicEntityType GetDynamicEntityType(string name);

	    /// <summary>
	    /// Lists the dynamic types of one version of a model.
	    /// </summary>
	    ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(string modelName, int modelVersion);

	    ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(string modelName);

	    /// <summary>
	    /// Returns the current version number of the named model.
	    /// </summary>
	    int GetCurrentVersion(string modelName);

	    /// <summary>
	    /// Retrieves the the set of specializing models of the given type.
	    /// </summary>
	    /// <param name="specializedEntityType"> The specialized entity type. </param>
	    /// <returns> The set including the specializing model types. </returns>
	    ISpcfDataList<SpcfEntityType> GetSpecializingTypes(SpcfAbstractEntityType specializedEntityType);

	    /// <summary>
	    /// Only the dynamic types that specialize the given type.
	    /// </summary>
	    ISpcfDataList<SpcfDynamicEntityType> GetDynamicallySpecializingTypes(SpcfAbstractEntityType specializedEntityType);

	    ISpcfDataList<SpcfEntityType> GetExtendingTypes(SpcfAbstractEntityType extendedEntityType);

	    /// <summary>
	    /// The closure variants return the whole chain, not only the direct extending or
	    /// customizing types.
	    /// </summary>
	    ISpcfDataList<SpcfEntityType> GetExtendingTypesClosure(SpcfAbstractEntityType extendedEntityType);

	    /// <summary>
	    /// Returns a single customizing type, not a list.
	    /// </summary>
	    SpcfDynamicEntityType GetCustomizingType(SpcfAbstractEntityType customizedEntityType);

	    ISpcfDataList<SpcfDynamicEntityType> GetCustomizingTypesClosure(SpcfAbstractEntityType customizedEntityType);

	    ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitions(SpcfAbstractEntityType customizedEntityType);

	    ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitionsClosure(SpcfAbstractEntityType customizedEntityType);

	    /// <summary>
	    /// Associations going out from the given type; the To variants give those pointing at it.
	    /// </summary>
	    ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsFrom(SpcfAbstractEntityType associatingType);

	    ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsFrom(SpcfAbstractEntityType associatingType);

	    ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsTo(SpcfAbstractEntityType associatedType);

	    ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsTo(SpcfAbstractEntityType associatedType);

	    /// <summary>
	    /// Tells whether entities of the given type need dynamic persistence.
	    /// </summary>
	    bool RequiresDynamicPersistence(SpcfAbstractEntityType persistingType);

	    /// <summary>
	    /// Overloads that take a dynamic entity type in place of a System.Type.
	    /// </summary>
	    T FindByIdEager<T>(SpcfDynamicEntityType dynamicEntityType, SpcfUniqueId id) where T : SpcfEntity ;

	    SpcfList<T> FindEager<T>(SpcfDynamicEntityType entityType) where T : SpcfEntity ;

	    void Delete(SpcfDynamicEntityType dynamicEntityType, SpcfUniqueId id);

	    /// <summary>
	    /// Copies the entity with the given id to the dynamic entity type and returns the copy; the
	    /// copy is returned as T.
	    /// </summary>
	    T CopyToEntityType<T>(SpcfUniqueId id, SpcfDynamicEntityType dynamicEntityType, string name, string modelName, int version) where T : SpcfEntity;
	}

}
