using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Primary.Logging;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Xunit;

// The metadata bridge and the property IDs' bindings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Acme.Shop
{
    public class Widget : SpcfEntity
    {
        public const string TypeString = "AssemblyName=Acme.Shop, ModelNamespace=Acme, ModelName=Shop, TypeNamespace=, TypeName=Widget";

        public sealed class WidgetPropertyId : SpcfPropertyId
        {
            public static readonly WidgetPropertyId Name = new WidgetPropertyId("Name", null);
            public static readonly WidgetPropertyId Count = new WidgetPropertyId("Count", 0);

            private readonly object mDefaultValue;

            private WidgetPropertyId(string name, object defaultValue) : base(typeof(Widget), name)
            {
                mDefaultValue = defaultValue;
            }

            public override object DefaultValue { get { return mDefaultValue; } }
        }
    }

    /// <summary>An extension of Widget, created on demand by Widget.GetExtension.</summary>
    public class WidgetTax : SpcfEntity
    {
        public const string TypeString = "AssemblyName=Acme.Shop, ModelNamespace=Acme, ModelName=Shop, TypeNamespace=, TypeName=WidgetTax";

        public sealed class WidgetTaxPropertyId : SpcfPropertyId
        {
            public static readonly WidgetTaxPropertyId Rate = new WidgetTaxPropertyId("Rate", 0.0);
            public static readonly WidgetTaxPropertyId Widget = new WidgetTaxPropertyId("Widget", null);

            private readonly object mDefaultValue;

            private WidgetTaxPropertyId(string name, object defaultValue) : base(typeof(WidgetTax), name)
            {
                mDefaultValue = defaultValue;
            }

            public override object DefaultValue { get { return mDefaultValue; } }
        }
    }

    class Retrieval : ISpcfMetadataRetrieval
    {
        public SpcfArrayList<SpcfDynamicEntityType> RealmTypes = new SpcfArrayList<SpcfDynamicEntityType>();
        public int Loads;

        public SpcfDynamicEntityType GetDynamicEntityTypeForUpdate(SpcfUniqueId id) { return null; }
        public SpcfList<SpcfEntityType> StaticEntityTypesFromPersistence { get { return new SpcfArrayList<SpcfEntityType>(); } }
        public SpcfList<SpcfDynamicEntityType> DynamicEntityTypesFromPersistence { get { Loads++; return RealmTypes; } }
    }

    class ProxyInfo : ISpcfProxyInfo
    {
        public Type GetActualType(object obj) { return obj.GetType(); }
        public object GetActualObject(object obj) { return obj; }
        public bool IsInitialized(object obj) { return true; }
        public bool IsLazyInitializationException(Exception e) { return false; }
    }

    /// <summary>
    /// Builds the caller's saved static types, initializes the metadata once for the process and
    /// installs the bridge, the way a program sets the library going.
    /// </summary>
    static class Metadata
    {
        public static readonly Retrieval Retrieval = new Retrieval();
        private static readonly Lazy<SpcfMetadataInitializer> sInitializer = new Lazy<SpcfMetadataInitializer>(Start);

        public static SpcfMetadataInitializer Initializer { get { return sInitializer.Value; } }

        public static T Saved<T>(T entity) where T : SpcfEntity
        {
            EntityHelper.SetId(entity, SpcfUniqueId.GenerateRandomUniqueId());
            EntityHelper.SetVersion(entity, 0);
            return entity;
        }

        /// <summary>Saves the dynamic types and commits them, as the only ones of the realm.</summary>
        public static void Commit(params SpcfDynamicEntityType[] types)
        {
            SpcfArrayList<SpcfDynamicEntityType> list = new SpcfArrayList<SpcfDynamicEntityType>();
            foreach (SpcfDynamicEntityType type in types)
                list.Add(Saved(type));
            Initializer.Update(list, list).OnSuccessfulCommitToPersistence();
        }

        public static SpcfEntityType Type(SpcfEntityType type, params SpcfPropertyDefinition[] definitions)
        {
            ISpcfDataSet<SpcfPropertyDefinition> set = SpcfDataSetFactory.CreateInstance<SpcfPropertyDefinition>();
            foreach (SpcfPropertyDefinition definition in definitions)
                set.Add(Saved(definition));
            EntityHelper.AddPropertyDefinitionsWithoutUpdate(type, set);
            return Saved(type);
        }

        public static SpcfPropertyDefinition Property(string name, string typeString, int length = 0, string minimum = null, string maximum = null, string modelElementType = null)
        {
            return EntityHelper.CreatePropertyDefinition(name, typeString, modelElementType, false, false, true, length, null, minimum, maximum, 0, 0, null);
        }

        public static SpcfArrayList<SpcfEntityType> StaticTypes()
        {
            SpcfArrayList<SpcfEntityType> types = new SpcfArrayList<SpcfEntityType>();
            types.Add(Type(EntityHelper.CreateEntityType(SpcfEntityNamesAndTypes.EntityTypeString, null, null, true, false, true, false),
                Property("CreatedDate", "Date"), Property("CreatorId", "String", 64), Property("Id", "UniqueId"),
                Property("ModifiedDate", "Date"), Property("ModifierId", "String", 64), Property("RealmId", "Long"),
                Property("Version", "Long")));
            types.Add(Type(EntityHelper.CreateEntityType(Widget.TypeString, SpcfEntityNamesAndTypes.EntityTypeString, null, false, true, true, true),
                Property("Name", "String", 10), Property("Count", "Integer", 0, "0", "100")));
            types.Add(Type(EntityHelper.CreateEntityType(WidgetTax.TypeString, SpcfEntityNamesAndTypes.EntityTypeString, Widget.TypeString, false, false, false, false),
                Property("Rate", "Double"), Property("Widget", Widget.TypeString, modelElementType: SpcfAbstractPropertyDefinition.DataEntityModelElement)));
            AddMetamodelTypes(types);
            return types;
        }

        private const string MetamodelTypeString = "AssemblyName=Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity, ModelNamespace=Intuit.Jalrato.Foundations.Subsystem.DataAccess, ModelName=Entity, TypeNamespace=, TypeName=";

        private static SpcfPropertyDefinition Composition(string name, string typeName, bool toParent, string partnerName)
        {
            string typeString = MetamodelTypeString + typeName + (toParent ? "" : ", CollectionType=Set");
            return EntityHelper.CreateRelationPropertyDefinition(name, typeString, false, SpcfAbstractPropertyDefinition.DataEntityModelElement,
                toParent ? SpcfAbstractPropertyDefinition.CompositionParentRelation : SpcfAbstractPropertyDefinition.CompositionChildRelation,
                SpcfAbstractPropertyDefinition.BidirectionalRelation, partnerName, toParent ? 1 : 0, toParent ? 1 : SpcfAbstractPropertyDefinition.NoMultiplicityUpperBound);
        }

        private static SpcfPropertyDefinition[] Properties(string namesAndTypes, SpcfPropertyDefinition relation)
        {
            string[] parts = namesAndTypes.Split(' ');
            SpcfPropertyDefinition[] definitions = new SpcfPropertyDefinition[parts.Length + 1];
            for (int i = 0; i < parts.Length; i++)
            {
                string[] nameAndType = parts[i].Split(':');
                definitions[i] = Property(nameAndType[0], nameAndType[1], nameAndType[1] == "String" ? 4000 : 0);
            }
            definitions[parts.Length] = relation;
            return definitions;
        }

        /// <summary>The library's own metamodel classes, as entity types of the root's model.</summary>
        private static void AddMetamodelTypes(SpcfArrayList<SpcfEntityType> types)
        {
            string common = "Length:Integer MaximumValue:String MinimumValue:String ModelElementType:String MultiplicityLowerBound:Long MultiplicityUpperBound:Long Name:String Persistent:Boolean Precision:Integer RegularExpression:String RelationDirection:String RelationType:String Required:Boolean RoleName:String Scale:Integer TypeString:String";
            types.Add(Type(EntityHelper.CreateEntityType(MetamodelTypeString + "SpcfEntityType", SpcfEntityNamesAndTypes.EntityTypeString, null, false, false, false, false),
                Properties("AllowCustomization:Boolean AllowDynamicSpecialization:Boolean AllowExtension:Boolean AllowSpecialization:Boolean ExtendsTypeString:String ModelAlias:String SpecializesTypeString:String TypeString:String",
                    Composition("PropertyDefinitions", "SpcfPropertyDefinition", false, "DefiningEntityType"))));
            types.Add(Type(EntityHelper.CreateEntityType(MetamodelTypeString + "SpcfPropertyDefinition", SpcfEntityNamesAndTypes.EntityTypeString, null, false, false, false, false),
                Properties("Calculated:Boolean Calculation:String " + common, Composition("DefiningEntityType", "SpcfEntityType", true, "PropertyDefinitions"))));
            types.Add(Type(EntityHelper.CreateEntityType(MetamodelTypeString + "SpcfDynamicEntityType", SpcfEntityNamesAndTypes.EntityTypeString, null, false, false, false, false),
                Properties("AdditionalMetadata:String AllowDynamicSpecialization:Boolean CustomizesTypeString:String MinorVersion:Integer ModelName:String ModelVersion:Integer Name:String SpecializesTypeString:String",
                    Composition("DynamicPropertyDefinitions", "SpcfDynamicPropertyDefinition", false, "DefiningEntityType"))));
            types.Add(Type(EntityHelper.CreateEntityType(MetamodelTypeString + "SpcfDynamicPropertyDefinition", SpcfEntityNamesAndTypes.EntityTypeString, null, false, false, false, false),
                Properties("AdditionalMetadata:String Calculated:Boolean Calculation:String DynamicPosition:Integer " + common,
                    Composition("DefiningEntityType", "SpcfDynamicEntityType", true, "DynamicPropertyDefinitions"))));
        }

        public static SpcfMetadataInitializer NewInitializer(SpcfArrayList<SpcfEntityType> types, bool commitPropertyIds)
        {
            return new SpcfMetadataInitializer(new SpcfLogger("Tests", false), types, new SpcfArrayList<SpcfDynamicEntityType>(),
                null, null, null, commitPropertyIds, null, 600000, 10, false);
        }

        private static SpcfMetadataInitializer Start()
        {
            SpcfMetadataInitializer initializer = NewInitializer(StaticTypes(), true);
            initializer.Initialize();
            EntityHelper.InitializeMetadataAccessDelegate(new SpcfMetadataAccessBridge(initializer, Retrieval, new ProxyInfo()));
            return initializer;
        }
    }
}
