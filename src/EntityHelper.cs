using System;

using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
/// <summary>
/// An JALRATO entity helper enables an application or architectural module to
/// call methods that otherwise could not be called as a result of visibility
/// restrictions.  In essence, this helper class encapsulates the enabler
/// acting as the parent help class did.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly",
  Justification = "Garbage Collector optimization; Not needed in new code.")]
public sealed class EntityHelper
  {
    public static void SetId(SpcfEntity entity, SpcfUniqueId uniqueId)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        // Each setter writes straight to the entity's member, so callers outside the entity's
        // visibility can fill identity and audit fields while a record is being loaded or saved.
        entity.Id = uniqueId;
      }


    /// <summary>
    /// The temporary id is stored as given; null is passed through unchecked.
    /// </summary>
    public static void SetTempId(SpcfEntity entity, string tempId)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        entity.TempId = tempId;
      }


    public static long GetRealmId(SpcfEntity entity)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        return entity.RealmId;
      }


    /// <summary>
    /// Unlike the other setters, the entity is not validated here, so a null entity fails with a
    /// null reference rather than a parameter-validation error.
    /// </summary>
    public static void SetCreatorId(SpcfEntity entity, string creatorId)
      {
        entity.CreatorId = creatorId;
      }


    public static void SetCreatedDate(SpcfEntity entity, SpcfCalendar createdDate)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        entity.CreatedDate = createdDate;
      }


    /// <summary>
    /// As with the creator id, a null entity is not checked before the assignment.
    /// </summary>
    public static void SetModifierId(SpcfEntity entity, string modifierId)
      {
        entity.ModifierId = modifierId;
      }


    public static void SetModifiedDate(SpcfEntity entity, SpcfCalendar modifiedDate)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        entity.ModifiedDate = modifiedDate;
      }


    /// <summary>
    /// The version is stored as given with no range or ordering check, so the caller owns keeping
    /// it in step with the stored record.
    /// </summary>
    public static void SetVersion(SpcfEntity entity, long version)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        entity.Version = version;
      }


    /// <summary>
    /// Marks the start of a load; pair it with the loaded or partially-loaded call once the values
    /// are in place.
    /// </summary>
    public static void DoSetIsLoading(SpcfEntity entity)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        entity.SetIsLoading();
      }


    public static void DoSetWasLoaded(SpcfEntity entity)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        entity.SetWasLoaded();
      }


    public static void DoSetWasPartiallyLoaded(SpcfEntity entity)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        entity.SetWasPartiallyLoaded();
      }


    /// <summary>
    /// Forwards to the entity type and returns its result, which callers use to learn whether the
    /// delegate was taken.
    /// </summary>
    public static bool InitializePropertyLogicDelegate(ISpcfPropertyLogicDelegate propertyLogicDelegate)
      {
        return SpcfEntity.InitializePropertyLogicDelegate(propertyLogicDelegate);
      }

    /// <summary>
    /// Installs the bridge through which entities and the static lookups reach the metadata;
    /// a later call replaces it.
    /// </summary>
    public static void InitializeMetadataAccessDelegate(SpcfMetadataAccessBridge metadataAccessDelegate)
      {
        SpcfEntity.InitializeMetadataAccessDelegate(metadataAccessDelegate);
      }

    /// <summary>
    /// Only this entity's flag changes; the shared delegate set above is left untouched.
    /// </summary>
    public static void SetExecuteDelegatedPropertyLogic(SpcfEntity entity, bool setting)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity");
        entity.ExecuteDelegatedPropertyLogic = setting;
      }

#region Specialization
    ////////////////////////////////////////////////////////////////////////////
    // Specialization
    ////////////////////////////////////////////////////////////////////////////

    public static void SetExtendedEntity(SpcfEntity extendingEntity,
      SpcfEntity extendedEntity)
      {
        // The extended entity may be null, which clears the link; only the extending side is
        // checked.
        SpcfParamValidator.CheckIsNotNull(extendingEntity, "extendingEntity");
        extendingEntity.ExtendedEntity = extendedEntity;
      }

    /// <summary>
    /// Sets just one direction of the pairing; call the extended-entity setter too, or the two
    /// links disagree.
    /// </summary>
    public static void SetExtension(SpcfEntity extendedEntity,
      SpcfEntity extendingEntity)
      {
        SpcfParamValidator.CheckIsNotNull(extendedEntity, "extendedEntity");
        extendedEntity.Extension = extendingEntity;
      }

    public static void SetDynamicSpecialization(SpcfEntity entity,
      SpcfDynamicEntityType dynamicEntityType)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity");
        // Both arguments are required here, so this setter cannot clear an existing
        // specialization.
        SpcfParamValidator.CheckIsNotNull(dynamicEntityType, "dynamicEntityType");
        entity.DynamicSpecialization = dynamicEntityType;
      }

    public static void StoreCustomSpecializationData(SpcfEntity entity, Object data)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity");
        // The data is opaque to this helper and is stored and handed back unchanged by type.
        entity.StoreCustomSpecializationData(data);
      }

    public static Object RetrieveCustomSpecializationData(SpcfEntity entity)
      {
        SpcfParamValidator.CheckIsNotNull(entity, "entity");
        return entity.RetrieveCustomSpecializationData();
      }
#endregion Specialization

#region Metamodel Runtime Data
    ////////////////////////////////////////////////////////////////////////////
    // Metamodel Runtime Data
    ////////////////////////////////////////////////////////////////////////////

    public static void ClearForUpdate(SpcfDynamicEntityType dynamicEntityType)
      {
        // Call before replacing the definitions of a type being updated, so stale definitions are
        // not mixed with new ones.
        SpcfParamValidator.CheckIsNotNull(dynamicEntityType, "dynamicEntityType");
        dynamicEntityType.ClearForUpdate();
      }

    public static void AddPropertyDefinitionsWithoutUpdate(
      SpcfDynamicEntityType det,
      ISpcfDataSet<SpcfDynamicPropertyDefinition>
        dynamicPropertyDefinitions)
      {
        // Update the Defining Entity Type reference to this type, but
        // without updating any other systems.
        ISpcfIterator<SpcfDynamicPropertyDefinition> iterator =
          dynamicPropertyDefinitions.Iterator;
        // Each definition is pointed back at its type before the set is attached, so none is left
        // referring to another type.
        while (iterator.HasNext())
          {
            SpcfDynamicPropertyDefinition pd = iterator.Next();
            pd.DefiningEntityType = det;
          }

        // The caller's set is attached itself, so later changes to it show through the type;
        // neither argument is null-checked.
        det.PersistentDynamicPropertyDefinitions = dynamicPropertyDefinitions;
      }


    public static void AddPropertyDefinitionsWithoutUpdate(
      SpcfEntityType et,
      ISpcfDataSet<SpcfPropertyDefinition> propertyDefinitions)
      {
        // As for dynamic types: each definition is pointed back at its type, then the caller's
        // set is attached itself.
        ISpcfIterator<SpcfPropertyDefinition> iterator = propertyDefinitions.Iterator;
        while (iterator.HasNext())
          {
            iterator.Next().DefiningEntityType = et;
          }
        et.PersistentPropertyDefinitions = propertyDefinitions;
      }

    /// <summary>
    /// A static type as a loader reads it from the store: a null specializes string is only
    /// right for the root entity type, and a non-null extends string makes an extension.
    /// </summary>
    public static SpcfEntityType CreateEntityType(String typeString,
      String specializesTypeString, String extendsTypeString, bool allowSpecialization,
      bool allowExtension, bool allowDynamicSpecialization, bool allowCustomization)
      {
        SpcfEntityType entityType = new SpcfEntityType();
        entityType.TypeString = typeString;
        entityType.SpecializesTypeString = specializesTypeString;
        entityType.ExtendsTypeString = extendsTypeString;
        entityType.AllowSpecialization = allowSpecialization;
        entityType.AllowExtension = allowExtension;
        entityType.AllowDynamicSpecialization = allowDynamicSpecialization;
        entityType.AllowCustomization = allowCustomization;

        return entityType;
      }

    /// <summary>
    /// A static, non-relation property definition; its Name must match a Property ID of the
    /// type's class. An extension's link to the type it extends has the extended type string
    /// and the model-element type SpcfAbstractPropertyDefinition.DataEntityModelElement; other
    /// definitions leave the model-element type null.
    /// </summary>
    public static SpcfPropertyDefinition CreatePropertyDefinition(
      String name, String typeString, String modelElementType, bool required, bool calculated,
      bool persistent, int length, String regularExpression, String minimumValue,
      String maximumValue, int scale, int precision, String calculation)
      {
        SpcfPropertyDefinition propertyDefinition = new SpcfPropertyDefinition();
        propertyDefinition.Name = name;
        propertyDefinition.TypeString = typeString;
        propertyDefinition.ModelElementType = modelElementType;
        propertyDefinition.Required = required;
        propertyDefinition.Calculated = calculated;
        propertyDefinition.Persistent = persistent;
        propertyDefinition.Length = length;
        propertyDefinition.RegularExpression = regularExpression;
        propertyDefinition.MinimumValue = minimumValue;
        propertyDefinition.MaximumValue = maximumValue;
        propertyDefinition.Scale = scale;
        propertyDefinition.Precision = precision;
        propertyDefinition.Calculation = calculation;

        return propertyDefinition;
      }

    /// <summary>
    /// A static relation property definition, such as the composition between a metamodel type
    /// and its property definitions; the role name is the name of the partner's definition.
    /// </summary>
    public static SpcfPropertyDefinition CreateRelationPropertyDefinition(
      String name, String typeString, bool required, String modelElementType,
      String relationType, String relationDirection, String roleName,
      long multiplicityLowerBound, long multiplicityUpperBound)
      {
        SpcfPropertyDefinition propertyDefinition =
          CreatePropertyDefinition(name, typeString, modelElementType, required, false, true,
            0, null, null, null, 0, 0, null);
        propertyDefinition.RelationType = relationType;
        propertyDefinition.RelationDirection = relationDirection;
        propertyDefinition.RoleName = roleName;
        propertyDefinition.MultiplicityLowerBound = multiplicityLowerBound;
        propertyDefinition.MultiplicityUpperBound = multiplicityUpperBound;

        return propertyDefinition;
      }

    /// <summary>
    /// Every relation-only field is forced empty below, so a definition built here is never
    /// mistaken for a relation.
    /// </summary>
    public static SpcfDynamicPropertyDefinition CreateNonRelationDynamicPropertyDefinition(
      String name, String typeString, bool required, bool calculated,
      bool persistent, int length, String regularExpression, String minimumValue,
      String maximumValue, int scale, int precision, String calculation,
      String additionalMetadata)
      {
        SpcfDynamicPropertyDefinition propertyDefinition =
          new SpcfDynamicPropertyDefinition();
        propertyDefinition.Name = name;
        propertyDefinition.TypeString = typeString;
        propertyDefinition.Required = required;
        propertyDefinition.Calculated = calculated;
        propertyDefinition.Persistent = persistent;
        propertyDefinition.Length = length;
        propertyDefinition.RegularExpression = regularExpression;
        propertyDefinition.MinimumValue = minimumValue;
        propertyDefinition.MaximumValue = maximumValue;
        propertyDefinition.Scale = scale;
        propertyDefinition.Precision = precision;
        propertyDefinition.Calculation = calculation;
        propertyDefinition.AdditionalMetadata = additionalMetadata;
        // Not a relation
        propertyDefinition.ModelElementType = null;
        propertyDefinition.RelationType = null;
        propertyDefinition.RelationDirection = null;
        propertyDefinition.RoleName = null;
        // Zero bounds mark the absence of a relation, not a relation allowed no targets.
        propertyDefinition.MultiplicityLowerBound = 0;
        propertyDefinition.MultiplicityUpperBound = 0;

        return propertyDefinition;
      }

    /// <summary>
    /// The value-constraint fields are cleared below, since length, range, pattern and calculation
    /// have no meaning for a relation.
    /// </summary>
    public static SpcfDynamicPropertyDefinition CreateRelationDynamicPropertyDefinition(
      String name, String typeString, bool required, String modelElementType,
      String relationType, String relationDirection, String roleName,
      long multiplicityLowerBound, long multiplicityUpperBound,
      String additionalMetadata)
      {
        SpcfDynamicPropertyDefinition propertyDefinition =
          new SpcfDynamicPropertyDefinition();
        propertyDefinition.Name = name;
        propertyDefinition.TypeString = typeString;
        propertyDefinition.Required = required;
        propertyDefinition.ModelElementType = modelElementType;
        propertyDefinition.RelationType = relationType;
        propertyDefinition.RelationDirection = relationDirection;
        propertyDefinition.RoleName = roleName;
        propertyDefinition.MultiplicityLowerBound = multiplicityLowerBound;
        propertyDefinition.MultiplicityUpperBound = multiplicityUpperBound;
        propertyDefinition.AdditionalMetadata = additionalMetadata;
        // Doesn't apply to relations
        propertyDefinition.Calculated = false;
        // Relations are always persistent and never calculated, whatever the caller wanted.
        propertyDefinition.Persistent = true;
        propertyDefinition.Length = 0;
        propertyDefinition.RegularExpression = null;
        propertyDefinition.MinimumValue = null;
        propertyDefinition.MaximumValue = null;
        propertyDefinition.Scale = 0;
        propertyDefinition.Precision = 0;
        propertyDefinition.Calculation = null;

        return propertyDefinition;
      }

    /// <summary>
    /// Only the descriptive fields are set; the defining project and updater stay unset until a
    /// load or flush fills them in.
    /// </summary>
    public static SpcfDynamicEntityType CreateDynamicEntityType(String name,
      String modelName, int modelVersion, int minorVersion, String specializesTypeString,
      bool allowDynamicSpecialization)
      {
        SpcfDynamicEntityType entityType =
          new SpcfDynamicEntityType();
        entityType.Name = name;
        entityType.ModelName = modelName;
        entityType.ModelVersion = modelVersion;
        entityType.MinorVersion = minorVersion;
        //DefiningProject will be set during load operation.
        entityType.SpecializesTypeString = specializesTypeString;
        entityType.AllowDynamicSpecialization = allowDynamicSpecialization;
        // Updater will be set by the flush listener.
        
        return entityType;
      }

    /// <summary>
    /// The position is stored without a range check or null check on the definition.
    /// </summary>
    public static void SetDynamicPosition(SpcfDynamicPropertyDefinition dynamicPropertyDefinition,
      int position)
      {
        dynamicPropertyDefinition.DynamicPosition = position;
      }
#endregion Metamodel Runtime Data

    /// <summary>
    /// Only static members are exposed, so no instance can be made.
    /// </summary>
    private EntityHelper()
      {
      }

  }
}
