/*
 * Checks the shared metadata that Metadata.Initializer builds from Widget, WidgetTax and the
 * library's own model. It covers the type count, each type's type string and links, and lookups by
 * class, id and name through both the initializer and the static SpcfAbstractEntityType methods.
 * It also checks the class, model and assembly dependency order lists. One test builds two private
 * initializers that must fail and confirms they leave the shared one installed. The helpers at the
 * end turn library lists into arrays and tuple lists that xUnit can compare, keeping only this
 * assembly's types where the library or other tests add more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Xunit;

namespace Acme.Shop
{
    public class MetadataTests
    {
        /// <summary>
        /// Widget specializes the root while WidgetTax extends Widget, and the Name definition
        /// found by name is the very instance bound to WidgetPropertyId.Name.
        /// </summary>
        [Fact]
        public void InitializedMetadataHoldsEachSavedTypeUnderItsClass()
        {
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            Assert.True(initializer.IsMetadataInitialized());
            Assert.False(initializer.WasError());
            // The root, the four metamodel types, Widget and WidgetTax.
            Assert.Equal(7, initializer.StaticTypes.Size);

            SpcfEntityType root = initializer.GetEntityType(typeof(SpcfEntity));
            SpcfEntityType widget = initializer.GetEntityType(typeof(Widget));
            SpcfEntityType widgetTax = initializer.GetEntityType(typeof(WidgetTax));
            Assert.Equal(SpcfEntityNamesAndTypes.EntityTypeString, root.TypeString);
            Assert.Equal(Widget.TypeString, widget.TypeString);
            Assert.Equal(WidgetTax.TypeString, widgetTax.TypeString);
            Assert.Same(root, widget.Specializes);
            Assert.Same(widget, widgetTax.Extends);
            Assert.Same(widget.FindPropertyDefinitionInClosure("Name"), Widget.WidgetPropertyId.Name.PropertyDefinition);
        }

        [Fact]
        public void InitializeFailsNamingTheFirstErrorForAMalformedOrUnsavedType()
        {
            // The shared metadata is started first; these initializers are never installed.
            Assert.NotNull(Metadata.Initializer);

            // This type string lacks the ModelNamespace, ModelName and TypeNamespace parts that
            // Widget.TypeString carries.
            SpcfArrayList<SpcfEntityType> malformed = RootOnly();
            malformed.Add(Metadata.Type(EntityHelper.CreateEntityType("AssemblyName=Acme.Shop, TypeName=Widget",
                SpcfEntityNamesAndTypes.EntityTypeString, null, false, true, true, false), Metadata.Property("Name", "String", 10)));
            SpcfMetadataInitializer initializer = Metadata.NewInitializer(malformed, false);
            SpcfInitializationFailureException e = Assert.Throws<SpcfInitializationFailureException>(() => initializer.Initialize());
            Assert.Contains("First error was:", e.Message);
            Assert.Contains("Type string 'AssemblyName=Acme.Shop, TypeName=Widget'", e.Message);
            Assert.False(initializer.IsMetadataInitialized());

            SpcfArrayList<SpcfEntityType> unsaved = RootOnly();
            // Here the type string is correct, but the type is given an id without a version,
            // unlike Saved, which sets both. Its definitions are saved, so the type alone is what
            // the error calls unsaved.
            SpcfEntityType widget = EntityHelper.CreateEntityType(Widget.TypeString, SpcfEntityNamesAndTypes.EntityTypeString, null, false, true, true, false);
            ISpcfDataSet<SpcfPropertyDefinition> definitions = SpcfDataSetFactory.CreateInstance<SpcfPropertyDefinition>();
            definitions.Add(Metadata.Saved(Metadata.Property("Name", "String", 10)));
            definitions.Add(Metadata.Saved(Metadata.Property("Count", "Integer")));
            EntityHelper.AddPropertyDefinitionsWithoutUpdate(widget, definitions);
            EntityHelper.SetId(widget, SpcfUniqueId.GenerateRandomUniqueId());
            unsaved.Add(widget);
            initializer = Metadata.NewInitializer(unsaved, false);
            e = Assert.Throws<SpcfInitializationFailureException>(() => initializer.Initialize());
            Assert.Contains("First error was: Cannot initialize global static metadata with unsaved", e.Message);
            Assert.False(initializer.IsMetadataInitialized());

            // The failed initializers left the installed metadata alone.
            Assert.Same(Metadata.Initializer.GetEntityType(typeof(Widget)), SpcfAbstractEntityType.GetEntityType(typeof(Widget)));
        }

        /// <summary>
        /// Each lookup is made on the initializer and through the static SpcfAbstractEntityType
        /// methods, and both must return the same instances. Widget's closure reaches Id, defined
        /// by the root, and _Shop_WidgetTax_Rate, defined by WidgetTax, so closure lookups cover
        /// both ancestors and extensions.
        /// </summary>
        [Fact]
        public void LookupsFindTypesAndDefinitionsThroughInitializerAndBridge()
        {
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            SpcfEntityType root = initializer.GetEntityType(typeof(SpcfEntity));
            SpcfEntityType widget = SpcfAbstractEntityType.GetEntityType(typeof(Widget));
            SpcfEntityType widgetTax = SpcfAbstractEntityType.GetEntityType(typeof(WidgetTax));
            Assert.Same(initializer.GetEntityType(typeof(Widget)), widget);
            Assert.Same(widget, initializer.GetEntityType(widget.Id));
            Assert.Same(widget, SpcfAbstractEntityType.GetEntityType(widget.Id));

            SpcfAbstractPropertyDefinition name = widget.FindPropertyDefinitionInClosure("Name");
            Assert.Equal("String", name.TypeString);
            Assert.Same(name, initializer.GetPropertyDefinition(name.Id));
            Assert.Same(name, SpcfAbstractEntityType.GetPropertyDefinition(name.Id));
            Assert.Same(root, widget.FindPropertyDefinitionInClosure("Id").DefiningEntityType);
            Assert.Same(widgetTax, widget.FindPropertyDefinitionInClosure("_Shop_WidgetTax_Rate").DefiningEntityType);

            // IsOwn keeps only types whose class is in this assembly, compared in list order.
            Assert.Equal(new[] { widget, widgetTax }, Items(initializer.GetSpecializingTypes(root)).Where(IsOwn));
            Assert.Equal(new[] { widget, widgetTax }, Items(SpcfAbstractEntityType.GetSpecializingTypes(root)).Where(IsOwn));
            Assert.Equal(new[] { widgetTax }, Items(initializer.GetExtendingTypes(widget)));
            Assert.Equal(new[] { widgetTax }, Items(SpcfAbstractEntityType.GetExtendingTypes(widget)));
            Assert.Empty(Items(SpcfAbstractEntityType.GetExtendingTypes(widgetTax)));
        }

        /// <summary>
        /// Unknown classes, random ids and unknown names give null, while a null name throws and a
        /// blank one is refused as out of range.
        /// </summary>
        [Fact]
        public void LookupsOfUnknownKeysGiveNullAndBlankNamesAreRefused()
        {
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            SpcfEntityType widget = initializer.GetEntityType(typeof(Widget));
            Assert.Null(initializer.GetEntityType(typeof(MetadataTests)));
            Assert.Null(initializer.GetEntityType(SpcfUniqueId.GenerateRandomUniqueId()));
            Assert.Null(SpcfAbstractEntityType.GetPropertyDefinition(SpcfUniqueId.GenerateRandomUniqueId()));
            Assert.Null(widget.FindPropertyDefinitionInClosure("Colour"));
            Assert.Throws<SpcfArgumentNullException>(() => widget.FindPropertyDefinitionInClosure(null));
            Assert.Throws<SpcfArgumentOutOfRangeException>(() => widget.FindPropertyDefinitionInClosure(" "));
        }

        [Fact]
        public void DependencyOrderListsPutTheRootFirstAndDependentsAfterIt()
        {
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            SpcfEntityType root = initializer.GetEntityType(typeof(SpcfEntity));
            SpcfEntityType widget = initializer.GetEntityType(typeof(Widget));
            SpcfEntityType widgetTax = initializer.GetEntityType(typeof(WidgetTax));

            // The metamodel types and the realm-scoped dynamic types that other tests load also
            // take part; only the root and the caller's static types are checked.
            Assert.Equal(new (SpcfAbstractEntityType, int)[] { (root, 0), (widget, 1), (widgetTax, 1) },
                Pairs(initializer.ClassDependencyOrderList, type => type == root || type is SpcfEntityType && IsOwn(type)));
            Assert.Equal(new[] { (root.FullModelName, 0), ("Acme.Shop", 1) },
                Pairs(initializer.ModelDependencyOrderList, model => model == root.FullModelName || model == "Acme.Shop"));
            // The assembly list is compared unfiltered, so it must hold exactly the root's
            // assembly and Acme.Shop.
            Assert.Equal(new[] { (root.AssemblyName, 0), ("Acme.Shop", 1) }, Pairs(initializer.AssemblyDependencyOrderList, assembly => true));
        }

        private static bool IsOwn(SpcfAbstractEntityType type)
        {
            // Compares by the assembly that holds Widget, which leaves out the library's own
            // types.
            return type.ActualType.Assembly == typeof(Widget).Assembly;
        }

        private static SpcfArrayList<SpcfEntityType> RootOnly()
        {
            // The root, item 0 of StaticTypes, is the starting point for each private initializer
            // built here.
            SpcfArrayList<SpcfEntityType> types = new SpcfArrayList<SpcfEntityType>();
            types.Add(Metadata.StaticTypes().GetItem(0));
            return types;
        }

        private static T[] Items<T>(ISpcfDataList<T> list)
        {
            // Copies Size items in index order; an empty list gives an empty array.
            T[] items = new T[list.Size];
            for (int i = 0; i < items.Length; i++)
                items[i] = list.GetItem(i);
            return items;
        }

        /// <summary>
        /// Keeps the pairs whose key passes keep, in list order, as value tuples so Assert.Equal
        /// compares them item by item.
        /// </summary>
        private static List<(K, int)> Pairs<K>(ISpcfDataList<SpcfPair<K, int>> list, Func<K, bool> keep)
        {
            List<(K, int)> pairs = new List<(K, int)>();
            for (int i = 0; i < list.Size; i++)
                if (keep(list.GetItem(i).KeyItem))
                    pairs.Add((list.GetItem(i).KeyItem, list.GetItem(i).ValueItem));
            return pairs;
        }
    }
}
