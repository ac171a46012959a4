/*
 * Defines the shop's entity classes with their property IDs and the test doubles the metadata
 * bridge needs, and starts the shared metadata once per process. Metadata.Start builds the
 * library's model types plus saved Widget and WidgetTax types and initializes them with property
 * IDs committed. It then installs an SpcfMetadataAccessBridge over that initializer, Retrieval and
 * ProxyInfo, and every test reaches it through the Lazy behind Metadata.Initializer. Saved, Type
 * and Property build saved types and definitions, and Commit pushes dynamic types through the
 * initializer's update.
 */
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
    /// <summary>
    /// Entity class for the static type registered under TypeString, whose Name (String, length 10)
    /// and Count (Integer, 0 to 100) come from StaticTypes.
    /// </summary>
    public class Widget : SpcfEntity
    {
        public const string TypeString = "AssemblyName=Acme.Shop, ModelNamespace=Acme, ModelName=Shop, TypeNamespace=, TypeName=Widget";

        /// <summary>
        /// Each ID binds the Widget class to a property name and carries its own default: null for
        /// Name and 0 for Count.
        /// </summary>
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

        /// <summary>
        /// Rate defaults to 0.0, and Widget, whose definition's type is Widget's type string,
        /// defaults to null.
        /// </summary>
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

    /// <summary>
    /// Persistence double for the bridge: nothing is returned for update, no static types come from
    /// persistence, and dynamic types are always the RealmTypes list, with Loads counting each time
    /// it is asked for.
    /// </summary>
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
        /// <summary>
        /// Every object counts as its own actual object and type.
        /// </summary>
        public Type GetActualType(object obj) { return obj.GetType(); }
        public object GetActualObject(object obj) { return obj; }
        /// <summary>Entities a test treats as lazy proxies whose data was not loaded yet.</summary>
        public static readonly System.Collections.Generic.HashSet<object> Uninitialized = new System.Collections.Generic.HashSet<object>(System.Collections.Generic.ReferenceEqualityComparer.Instance);

        public bool IsInitialized(object obj) { return !Uninitialized.Contains(obj); }
        /// <summary>
        /// No exception is treated as a lazy-initialization failure.
        /// </summary>
        public bool IsLazyInitializationException(Exception e) { return false; }
    }

    /// <summary>
    /// Builds the caller's saved static types, initializes the metadata once for the process and
    /// installs the bridge, the way a program sets the library going.
    /// </summary>
    static class Metadata
    {
        public static readonly Retrieval Retrieval = new Retrieval();
        /// <summary>
        /// The Lazy runs Start once for the process; if Start throws, the Lazy caches that
        /// exception and rethrows it on later reads.
        /// </summary>
        private static readonly Lazy<SpcfMetadataInitializer> sInitializer = new Lazy<SpcfMetadataInitializer>(Start);

        public static SpcfMetadataInitializer Initializer { get { return sInitializer.Value; } }

        public static T Saved<T>(T entity) where T : SpcfEntity
        {
            // A random id together with version 0 is what marks an entity saved here;
            // MetadataTests shows an id alone is not enough.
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
            // The same list is passed as both Update arguments, and the commit callback runs at
            // once, with no persistence between the two calls.
            Initializer.Update(list, list).OnSuccessfulCommitToPersistence();
        }

        /// <summary>
        /// Saves every definition, attaches them without update, then saves the type itself, so
        /// both the type and its definitions carry an id and version.
        /// </summary>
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
            // Every definition built here shares the same flag arguments; only name, type, length,
            // bounds and model element type vary.
            return EntityHelper.CreatePropertyDefinition(name, typeString, modelElementType, false, false, true, length, null, minimum, maximum, 0, 0, null);
        }

        /// <summary>The library's own model (root first), then the shop's types.</summary>
        public static SpcfArrayList<SpcfEntityType> StaticTypes()
        {
            // The library's model list comes first, and its item 0 is the root that RootOnly and
            // the Note test reuse.
            SpcfArrayList<SpcfEntityType> types = EntityHelper.CreateEntityModelTypes();
            types.Add(Type(EntityHelper.CreateEntityType(Widget.TypeString, SpcfEntityNamesAndTypes.EntityTypeString, null, false, true, true, true),
                Property("Name", "String", 10), Property("Count", "Integer", 0, "0", "100")));
            // Passing Widget.TypeString as the third argument makes WidgetTax extend Widget, as
            // MetadataTests checks.
            types.Add(Type(EntityHelper.CreateEntityType(WidgetTax.TypeString, SpcfEntityNamesAndTypes.EntityTypeString, Widget.TypeString, false, false, false, false),
                Property("Rate", "Double"), Property("Widget", Widget.TypeString, modelElementType: SpcfAbstractPropertyDefinition.DataEntityModelElement)));
            return types;
        }

        public static SpcfMetadataInitializer NewInitializer(SpcfArrayList<SpcfEntityType> types, bool commitPropertyIds)
        {
            // Each call builds a separate initializer over the given static types with an empty
            // dynamic type list; only commitPropertyIds differs between the shared start and the
            // private ones.
            return new SpcfMetadataInitializer(new SpcfLogger("Tests", false), types, new SpcfArrayList<SpcfDynamicEntityType>(),
                null, null, null, commitPropertyIds, null, 600000, 10, false);
        }

        private static SpcfMetadataInitializer Start()
        {
            // Initialization comes before the bridge is installed, so the bridge wraps a finished
            // initializer, and if Initialize throws nothing is installed.
            SpcfMetadataInitializer initializer = NewInitializer(StaticTypes(), true);
            initializer.Initialize();
            EntityHelper.InitializeMetadataAccessDelegate(new SpcfMetadataAccessBridge(initializer, Retrieval, new ProxyInfo()));
            return initializer;
        }
    }
}
