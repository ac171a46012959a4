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
    /// <summary>
    /// The saved static types of the library's own model: the root entity type and the four
    /// metamodel classes, with one definition per Property ID and the compositions between a
    /// type and its definitions. A caller adds its own saved types to the list and hands it to
    /// SpcfMetadataInitializer; dynamic types built at run time need the metamodel types.
    /// </summary>
    public static SpcfArrayList<SpcfEntityType> CreateEntityModelTypes()
      {
        String root = SpcfEntityNamesAndTypes.EntityTypeString;
        String model = root.Substring(0, root.LastIndexOf('=') + 1);
        String common = "Length:Integer MaximumValue:String MinimumValue:String " +
          "ModelElementType:String MultiplicityLowerBound:Long MultiplicityUpperBound:Long " +
          "Name:String Persistent:Boolean Precision:Integer RegularExpression:String " +
          "RelationDirection:String RelationType:String Required:Boolean RoleName:String " +
          "Scale:Integer TypeString:String";

        SpcfArrayList<SpcfEntityType> types = new SpcfArrayList<SpcfEntityType>();
        types.Add(CreateSavedEntityType(root, null, true,
          "CreatedDate:Date CreatorId:String:64 Id:UniqueId ModifiedDate:Date " +
          "ModifierId:String:64 RealmId:Long Version:Long", null));
        types.Add(CreateSavedEntityType(model + "SpcfEntityType", root, false,
          "AllowCustomization:Boolean AllowDynamicSpecialization:Boolean AllowExtension:Boolean " +
          "AllowSpecialization:Boolean ExtendsTypeString:String ModelAlias:String " +
          "SpecializesTypeString:String TypeString:String",
          CreateCompositionPropertyDefinition("PropertyDefinitions",
            model + "SpcfPropertyDefinition", false, "DefiningEntityType")));
        types.Add(CreateSavedEntityType(model + "SpcfPropertyDefinition", root, false,
          "Calculated:Boolean Calculation:String " + common,
          CreateCompositionPropertyDefinition("DefiningEntityType",
            model + "SpcfEntityType", true, "PropertyDefinitions")));
        types.Add(CreateSavedEntityType(model + "SpcfDynamicEntityType", root, false,
          "AdditionalMetadata:String AllowDynamicSpecialization:Boolean " +
          "CustomizesTypeString:String MinorVersion:Integer ModelName:String " +
          "ModelVersion:Integer Name:String SpecializesTypeString:String",
          CreateCompositionPropertyDefinition("DynamicPropertyDefinitions",
            model + "SpcfDynamicPropertyDefinition", false, "DefiningEntityType")));
        types.Add(CreateSavedEntityType(model + "SpcfDynamicPropertyDefinition", root, false,
          "AdditionalMetadata:String Calculated:Boolean Calculation:String " +
          "DynamicPosition:Integer " + common,
          CreateCompositionPropertyDefinition("DefiningEntityType",
            model + "SpcfDynamicEntityType", true, "DynamicPropertyDefinitions")));

        return types;
      }

    /// <summary>
    /// A saved type of the library's model; each "Name:Type" or "Name:String:Length" part of
    /// the list becomes a saved definition, followed by the composition, if any. Only the root
    /// allows specialization and dynamic specialization.
    /// </summary>
    private static SpcfEntityType CreateSavedEntityType(String typeString,
      String specializesTypeString, bool isRoot, String namesAndTypes,
      SpcfPropertyDefinition composition)
      {
        ISpcfDataSet<SpcfPropertyDefinition> propertyDefinitions =
          SpcfDataSetFactory.CreateInstance<SpcfPropertyDefinition>();
        foreach (String part in namesAndTypes.Split(' '))
          {
            String[] fields = part.Split(':');
            // Metamodel strings without a stated length take the longest string column.
            int length = fields.Length > 2 ? int.Parse(fields[2]) :
              (fields[1] == "String" ? 4000 : 0);
            propertyDefinitions.Add(Saved(CreatePropertyDefinition(fields[0], fields[1], null,
              false, false, true, length, null, null, null, 0, 0, null)));
          }
        if (composition != null)
          {
            propertyDefinitions.Add(Saved(composition));
          }

        SpcfEntityType entityType = CreateEntityType(typeString, specializesTypeString, null,
          isRoot, false, isRoot, false);
        AddPropertyDefinitionsWithoutUpdate(entityType, propertyDefinitions);
        return Saved(entityType);
      }

    /// <summary>
    /// The bidirectional composition between a metamodel type (the parent, a set of children)
    /// and its property definitions (each child has exactly one parent).
    /// </summary>
    private static SpcfPropertyDefinition CreateCompositionPropertyDefinition(String name,
      String partnerTypeString, bool toParent, String partnerName)
      {
        return CreateRelationPropertyDefinition(name,
          partnerTypeString + (toParent ? "" : ", CollectionType=Set"), false,
          SpcfAbstractPropertyDefinition.DataEntityModelElement,
          toParent ? SpcfAbstractPropertyDefinition.CompositionParentRelation :
            SpcfAbstractPropertyDefinition.CompositionChildRelation,
          SpcfAbstractPropertyDefinition.BidirectionalRelation, partnerName,
          toParent ? 1 : 0,
          toParent ? 1 : SpcfAbstractPropertyDefinition.NoMultiplicityUpperBound);
      }

    /// <summary>
    /// Gives a built type or definition the id and version of a saved one.
    /// </summary>
    private static T Saved<T>(T entity) where T : SpcfEntity
      {
        SetId(entity, SpcfUniqueId.GenerateRandomUniqueId());
        SetVersion(entity, 0);
        return entity;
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
