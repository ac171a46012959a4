/*
 * Tests Widget's entity graph operations: Reconcile, which gives a new entity the identity and
 * audit data of a saved copy; extensions, made on first use and reached through extension property
 * IDs; dynamic specialization by committed dynamic types; and Visit, which walks an entity, its
 * properties and its extension. Each operation is tested on its normal path and then on the inputs
 * it refuses. CommitDynamicTypes commits its two types and returns the instances the initializer
 * finds by name. The nested Visitor records each visit as text with its depth, so both order and
 * depth can be compared.
 */
using System.Collections.Generic;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Xunit;

namespace Acme.Shop
{
    /// <summary>Reconciling, extending, specializing and visiting entities.</summary>
    public class EntityGraphTests
    {
        /// <summary>
        /// Names of the two dynamic types CommitDynamicTypes commits and then looks up again.
        /// </summary>
        private const string Coloured = "GraphColouredWidget";
        private const string Gadget = "GraphGadget";

        [Fact]
        public void ReconcileGivesANewEntityTheSavedCopysIdentity()
        {
            Widget saved = SavedCopy();
            Widget widget = new Widget();

            widget.Reconcile(saved);

            // Id, creator and both dates come from the saved copy, the dates as the same
            // instances, while Version stays 0 and the entity is no longer new.
            Assert.Equal(saved.Id, widget.Id);
            Assert.Equal("clerk", widget.CreatorId);
            Assert.Same(saved.CreatedDate, widget.CreatedDate);
            Assert.Same(saved.ModifiedDate, widget.ModifiedDate);
            Assert.Equal(0, widget.Version);
            Assert.False(widget.EntityInfo.IsNew());
        }

        [Fact]
        public void ReconcileRefusesNullOtherTypeNewSourceAndMismatchedId()
        {
            Widget widget = new Widget();
            // Null, an entity of another type and an unsaved Widget are refused; a saved entity
            // cannot reconcile with a new Widget, nor with another saved copy whose Id differs.
            Assert.Throws<SpcfArgumentNullException>(() => widget.Reconcile(null));
            Assert.Throws<SpcfTypeMismatchException>(() => widget.Reconcile(Metadata.Saved(new WidgetTax())));
            Assert.Throws<SpcfIllegalArgumentException>(() => widget.Reconcile(new Widget()));

            Widget saved = SavedCopy();
            Assert.Throws<SpcfIllegalArgumentException>(() => saved.Reconcile(new Widget()));
            Assert.Throws<SpcfIllegalArgumentException>(() => saved.Reconcile(SavedCopy()));
        }

        [Fact]
        public void ExtensionIsMadeOnceAndItsPropertiesGoThroughExtensionPropertyIds()
        {
            Widget widget = new Widget();
            // The first GetExtension creates the WidgetTax, later calls return the same instance,
            // and its Widget property links back to the owner.
            WidgetTax tax = (WidgetTax)widget.GetExtension(typeof(WidgetTax));
            Assert.Same(tax, widget.GetExtension(typeof(WidgetTax)));
            Assert.Same(widget, tax.GetProperty(WidgetTax.WidgetTaxPropertyId.Widget));

            // The same Rate is named three ways, by class, by entity type and by two names, and
            // each must reach the same extension property.
            SpcfExtensionPropertyId[] rates =
            {
                new SpcfExtensionPropertyId("Rate", typeof(WidgetTax)),
                new SpcfExtensionPropertyId("Rate", Metadata.Initializer.GetEntityType(typeof(WidgetTax))),
                new SpcfExtensionPropertyId("Rate", "Shop", "WidgetTax"),
            };
            // The value rises by 0.1 each round, so each ID must write a new value that both the
            // extension and the widget then read back.
            double value = 0.1;
            foreach (SpcfExtensionPropertyId rate in rates)
            {
                Assert.Equal("Rate", rate.PropertyIdName);
                widget.SetProperty(rate, value);
                Assert.Equal(value, tax.GetProperty(WidgetTax.WidgetTaxPropertyId.Rate));
                Assert.Equal(value, widget.GetProperty(rate));
                value += 0.1;
            }
        }

        [Fact]
        public void ExtensionRefusesNullUnknownAndNonExtensionTypes()
        {
            Widget widget = new Widget();
            // Null is refused, a class without metadata is undefined, and Widget itself is not an
            // extension; an extension ID for Name on Widget is refused too.
            Assert.Throws<SpcfArgumentNullException>(() => widget.GetExtension(null));
            Assert.Throws<SpcfUndefinedTypeException>(() => widget.GetExtension(typeof(string)));
            Assert.Throws<SpcfModelConstraintException>(() => widget.GetExtension(typeof(Widget)));
            Assert.Throws<SpcfIllegalArgumentException>(() => new SpcfExtensionPropertyId("Name", typeof(Widget)));
        }

        [Fact]
        public void DynamicSpecializationReadsAndWritesItsProperties()
        {
            SpcfDynamicEntityType coloured = CommitDynamicTypes()[0];
            Widget widget = new Widget();
            widget.SetProperty(Widget.WidgetPropertyId.Name, "Sprocket");

            // Setting the specialization makes Colour readable and writable, while static
            // properties such as Name keep their values.
            EntityHelper.SetDynamicSpecialization(widget, coloured);
            widget.SetDynamicProperty("Colour", "red");

            Assert.Same(coloured, widget.EntityInfo.DynamicSpecialization);
            Assert.Equal("red", widget.GetDynamicProperty("Colour"));
            Assert.Equal("Sprocket", widget.GetProperty(Widget.WidgetPropertyId.Name));
        }

        [Fact]
        public void DynamicSpecializationRefusesNullAndTypesNotSpecializingTheEntity()
        {
            // Gadget does not specialize Widget, so it is refused; with no specialization set,
            // reading Colour is undefined.
            SpcfDynamicEntityType gadget = CommitDynamicTypes()[1];
            Widget widget = new Widget();
            Assert.Throws<SpcfArgumentNullException>(() => EntityHelper.SetDynamicSpecialization(widget, null));
            Assert.Throws<SpcfModelConstraintException>(() => EntityHelper.SetDynamicSpecialization(widget, gadget));
            Assert.Throws<SpcfUndefinedPropertyException>(() => widget.GetDynamicProperty("Colour"));
        }

        [Fact]
        public void VisitReachesEntityPropertiesExtensionAndLinkOnceEach()
        {
            Widget widget = new Widget();
            widget.SetProperty(Widget.WidgetPropertyId.Name, "Sprocket");
            WidgetTax tax = (WidgetTax)widget.GetExtension(typeof(WidgetTax));

            Visitor fromWidget = new Visitor();
            // Visiting from the widget reaches its extension after it, at the same depth 0, and
            // Properties holds only the visit of Name.
            widget.Visit(fromWidget, true);
            Assert.Equal(new[] { "Widget 0", "WidgetTax 0" }, fromWidget.Entities);
            Assert.Equal(new[] { "Widget.Name=Sprocket 0" }, fromWidget.Properties);

            Visitor fromTax = new Visitor();
            // From the tax, the widget appears at depth 1, reached through the extension's Widget
            // link.
            tax.Visit(fromTax, true);
            Assert.Equal(new[] { "WidgetTax 0", "Widget 1" }, fromTax.Entities);
        }

        [Fact]
        public void VisitRefusesNullVisitorAndList()
        {
            Widget widget = new Widget();
            // The instance form and the static list form both refuse a null visitor, and the
            // static form also refuses a null list.
            Assert.Throws<SpcfArgumentNullException>(() => widget.Visit(null, true));
            Assert.Throws<SpcfArgumentNullException>(() => SpcfEntity.Visit(null, new Visitor(), true));
            Assert.Throws<SpcfArgumentNullException>(() => SpcfEntity.Visit(new SpcfArrayList<SpcfEntity>(), null, true));
        }

        private static Widget SavedCopy()
        {
            // A Widget marked saved, with creator, modifier and both dates set to now, used as the
            // source for Reconcile.
            Widget saved = Metadata.Saved(new Widget());
            EntityHelper.SetCreatorId(saved, "clerk");
            EntityHelper.SetCreatedDate(saved, SpcfCalendar.Now);
            EntityHelper.SetModifierId(saved, "clerk");
            EntityHelper.SetModifiedDate(saved, SpcfCalendar.Now);
            return saved;
        }

        /// <summary>
        /// Saves and commits a dynamic specialization of Widget with a Colour property and a
        /// freestanding dynamic type, then finds both again through the metadata.
        /// </summary>
        private static SpcfDynamicEntityType[] CommitDynamicTypes()
        {
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            SpcfDynamicEntityType coloured = new SpcfDynamicEntityType(Coloured, typeof(Widget), false);
            coloured.Add(Metadata.Saved(SpcfDynamicPropertyDefinition.CreateStringValuedDynamicPropertyDefinition("Colour")));
            Metadata.Commit(coloured, new SpcfDynamicEntityType(Gadget, false));
            return new[] { initializer.GetDynamicEntityType(Coloured), initializer.GetDynamicEntityType(Gadget) };
        }

        /// <summary>
        /// Records entity visits as "Type depth" and property visits as "Type.Property=value
        /// depth"; data objects and validation are ignored.
        /// </summary>
        private sealed class Visitor : ISpcfEntityVisitor
        {
            public readonly List<string> Entities = new List<string>();
            public readonly List<string> Properties = new List<string>();

            public void VisitEntity(SpcfEntity entity, int depth) { Entities.Add(entity.GetType().Name + " " + depth); }
            public void VisitDataObject(object dataObject, int depth) { }
            public void VisitProperty(SpcfEntity owningEntity, SpcfAbstractPropertyDefinition definition, object value, int depth)
            {
                Properties.Add(owningEntity.GetType().Name + "." + definition.Name + "=" + value + " " + depth);
            }
            public void ValidateProperty(SpcfEntity owningEntity, SpcfAbstractPropertyDefinition definition, object value) { }
        }
    }
}
