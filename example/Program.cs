/*
 * Registers Widget's metadata with the library and then reads and writes Widget properties. Main
 * builds the saved type list, including Widget's type and its two property definitions made by
 * Saved and Property. It runs the metadata initializer over that list and installs the access
 * bridge, which uses the stub Retrieval and ProxyInfo. Only then does it create widgets. It sets
 * properties by id and by name, prints them, and prints any exception raised when setting a name
 * Widget never registered.
 */
using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Primary.Logging;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;

namespace Example.Shop
{
    /// <summary>The caller's own entity class; its type string names it.</summary>
    public class Widget : SpcfEntity
    {
        /// <summary>
        /// Main passes this string to EntityHelper.CreateEntityType when it builds Widget's saved
        /// type.
        /// </summary>
        public const string TypeString =
            "AssemblyName=Example, ModelNamespace=Example, ModelName=Shop, TypeNamespace=, TypeName=Widget";

        public sealed class WidgetPropertyId : SpcfPropertyId
        {
            /// <summary>
            /// The names match the definitions Main registers, ("Name", "String", 20) and ("Count",
            /// "Integer", 0). The second argument becomes DefaultValue: null for Name, and a boxed
            /// 0 for Count.
            /// </summary>
            public static readonly WidgetPropertyId Name = new WidgetPropertyId("Name", null);
            public static readonly WidgetPropertyId Count = new WidgetPropertyId("Count", 0);

            private readonly object mDefaultValue;

            /// <summary>
            /// The base class receives typeof(Widget) as the owning type, so every id here belongs
            /// to Widget.
            /// </summary>
            private WidgetPropertyId(string name, object defaultValue) : base(typeof(Widget), name)
            {
                mDefaultValue = defaultValue;
            }

            public override object DefaultValue { get { return mDefaultValue; } }
        }
    }

    /// <summary>The store: this example keeps no dynamic types.</summary>
    class Retrieval : ISpcfMetadataRetrieval
    {
        public SpcfDynamicEntityType GetDynamicEntityTypeForUpdate(SpcfUniqueId id) { return null; }
        /// <summary>
        /// Each read returns a new empty list, so no types come from persistence.
        /// </summary>
        public SpcfList<SpcfEntityType> StaticEntityTypesFromPersistence { get { return new SpcfArrayList<SpcfEntityType>(); } }
        public SpcfList<SpcfDynamicEntityType> DynamicEntityTypesFromPersistence { get { return new SpcfArrayList<SpcfDynamicEntityType>(); } }
    }

    /// <summary>No proxies here: every object is what it is.</summary>
    class ProxyInfo : ISpcfProxyInfo
    {
        public Type GetActualType(object obj) { return obj.GetType(); }
        public object GetActualObject(object obj) { return obj; }
        public bool IsInitialized(object obj) { return true; }
        public bool IsLazyInitializationException(Exception e) { return false; }
    }

    static class Program
    {
        /// <summary>
        /// Each definition gets a random id and version 0 before it joins the set. The set is
        /// attached to the type, and then the type gets its own id and version. The type object
        /// passed in is the one returned.
        /// </summary>
        static SpcfEntityType Saved(SpcfEntityType type, params SpcfPropertyDefinition[] definitions)
        {
            ISpcfDataSet<SpcfPropertyDefinition> set = SpcfDataSetFactory.CreateInstance<SpcfPropertyDefinition>();
            foreach (SpcfPropertyDefinition definition in definitions)
            {
                EntityHelper.SetId(definition, SpcfUniqueId.GenerateRandomUniqueId());
                EntityHelper.SetVersion(definition, 0);
                set.Add(definition);
            }
            EntityHelper.AddPropertyDefinitionsWithoutUpdate(type, set);
            EntityHelper.SetId(type, SpcfUniqueId.GenerateRandomUniqueId());
            EntityHelper.SetVersion(type, 0);
            return type;
        }

        static SpcfPropertyDefinition Property(string name, string typeString, int length)
        {
            // Only the name, type string and length vary; every other argument is fixed.
            return EntityHelper.CreatePropertyDefinition(name, typeString, null, false, false, true, length, null, null, null, 0, 0, null);
        }

        static void Main()
        {
            // The library's own saved types (the root entity type and the metamodel), then ours.
            SpcfArrayList<SpcfEntityType> types = EntityHelper.CreateEntityModelTypes();
            // Widget's type is built from its TypeString and the library's entity type string,
            // then given the two property definitions.
            types.Add(Saved(EntityHelper.CreateEntityType(Widget.TypeString, SpcfEntityNamesAndTypes.EntityTypeString, null, false, false, false, false),
                Property("Name", "String", 20), Property("Count", "Integer", 0)));

            SpcfMetadataInitializer initializer = new SpcfMetadataInitializer(new SpcfLogger("Example", false), types,
                new SpcfArrayList<SpcfDynamicEntityType>(), null, null, null, true, null, 600000, 10, false);
            // The bridge is installed only after Initialize has run, and no Widget is created
            // before both steps.
            initializer.Initialize();
            EntityHelper.InitializeMetadataAccessDelegate(new SpcfMetadataAccessBridge(initializer, new Retrieval(), new ProxyInfo()));

            Widget first = new Widget();
            first.SetProperty(Widget.WidgetPropertyId.Name, "Sprocket");
            first.SetProperty(Widget.WidgetPropertyId.Count, 3);
            Widget second = new Widget();
            // The string indexer sets the same property that the WidgetPropertyId overload sets.
            second["Name"] = "Gear";
            Console.WriteLine("first: " + first.GetProperty(Widget.WidgetPropertyId.Name) + ", count " + first.GetProperty("Count"));
            // Count is never set on second, so this line prints whatever an unset property reads
            // as.
            Console.WriteLine("second: " + second.GetProperty(Widget.WidgetPropertyId.Name) + ", count " + second.GetProperty(Widget.WidgetPropertyId.Count));
            try
            {
                // "Colour" is neither of the two registered names. Any exception is caught below,
                // and its type and message are printed.
                second.SetProperty("Colour", "red");
            }
            catch (Exception e)
            {
                Console.WriteLine("mistake: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
