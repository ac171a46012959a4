/*
 * Tests that entity criteria check each order, path and expression against their entity type
 * before keeping it, and that a refused item leaves the criteria unchanged. Criteria are built
 * either from a CLR class, which must have entity metadata, or from a dynamic entity type;
 * sHeavyWidget is a dynamic type specializing Widget with a Long Weight and a Decimal Width. The
 * constructor reads Metadata.Initializer, and xUnit creates a new instance for each test, so
 * metadata exists before any criteria are built. HasDynamicExpressions is followed as expressions
 * naming a dynamic property are added and removed, including ones nested inside logical and not
 * expressions.
 */
using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query;
using Xunit;

namespace Acme.Shop
{
    /// <summary>An Entity class that no metadata defines.</summary>
    public class CriteriaUnregistered : SpcfEntity
    {
    }

    public class CriteriaTests
    {
        // A dynamic specialization of Widget, committed once per process: Weight (Long) and
        // Width (Decimal with a precision too large for sorting).
        private static readonly Lazy<SpcfDynamicEntityType> sHeavyWidget = new Lazy<SpcfDynamicEntityType>(() =>
        {
            SpcfDynamicEntityType type = new SpcfDynamicEntityType("CriteriaHeavyWidget", typeof(Widget), false);
            type.Add(Metadata.Saved(SpcfDynamicPropertyDefinition.CreateLongValuedDynamicPropertyDefinition("Weight")));
            type.Add(Metadata.Saved(SpcfDynamicPropertyDefinition.CreateDecimalValuedDynamicPropertyDefinition("Width", 2, 19)));
            // The tests use the type fetched back by name after the commit, not the local instance
            // built above.
            Metadata.Commit(type);
            return Metadata.Initializer.GetDynamicEntityType("CriteriaHeavyWidget");
        });

        public CriteriaTests()
        {
            // Sets the library going, as a program does before it builds criteria.
            SpcfMetadataInitializer started = Metadata.Initializer;
        }

        [Fact]
        public void CriteriaKeepWhatTheyCheckAndFollowDynamicExpressions()
        {
            // Criteria built from a CLR class resolve its metadata entity type, and the later
            // Assert.Same expects the very instance the initializer holds.
            SpcfEntityCriteria widgets = new SpcfEntityCriteria(typeof(Widget));
            SpcfCriteriaOrder byName = new SpcfCriteriaOrder(Widget.WidgetPropertyId.Name, true);
            SpcfPath toCount = new SpcfPath();
            toCount.Segments.Add(Widget.WidgetPropertyId.Count);
            ISpcfExpression few = new SpcfBetweenExpression(Widget.WidgetPropertyId.Count, 1, 5);
            widgets.AddOrder(byName);
            widgets.AddPath(toCount);
            widgets.AddExpression(few);
            Assert.Same(Metadata.Initializer.GetEntityType(typeof(Widget)), widgets.EntityType);
            Assert.Same(byName, widgets.Orders.GetItem(0));
            Assert.Same(toCount, widgets.Paths.GetItem(0));
            Assert.Same(few, widgets.Expressions.GetItem(0));
            // Count is a static property of Widget, so an expression on it does not make the
            // criteria dynamic.
            Assert.False(widgets.HasDynamicExpressions());

            // Built from the dynamic type, the criteria report the CLR class that the type
            // specializes as their EntityClass.
            SpcfEntityCriteria heavy = new SpcfEntityCriteria(sHeavyWidget.Value);
            Assert.Equal(typeof(Widget), heavy.EntityClass);
            SpcfDynamicPropertyId weight = new SpcfDynamicPropertyId("Weight");
            SpcfEntityPath toWeight = new SpcfEntityPath();
            // The path reaches Weight through the DynamicValues segment, so the dynamic property
            // is named only in the second segment.
            toWeight.Segments.Add(new SpcfDynamicValuesPropertyId());
            toWeight.Segments.Add(weight);
            heavy.AddPath(toWeight);
            heavy.AddOrder(new SpcfCriteriaOrder(Widget.WidgetPropertyId.Count, false));
            ISpcfExpression named = new SpcfMatchValueExpression(Widget.WidgetPropertyId.Name, SpcfExpressionType.Like, "S%");
            // Weight appears only nested, under an Or and a Not, so this checks that the dynamic
            // test walks into compound expressions.
            ISpcfExpression weighed = new SpcfLogicalExpression(
                new SpcfMatchValueExpression(weight, SpcfExpressionType.GreaterThan, 2L), SpcfExpressionType.Or,
                new SpcfNotExpression(new SpcfInExpression(weight, new object[] { 5L, 6L })));
            heavy.AddExpression(named);
            // A Like on the static Name adds nothing dynamic, so the flag stays false until the
            // nested Weight expression is added.
            Assert.False(heavy.HasDynamicExpressions());
            heavy.AddExpression(weighed);
            Assert.True(heavy.HasDynamicExpressions());
            // Checking bound the dynamic ID to the type's Long definition.
            Assert.Equal<object>(3L, weight.ConvertComparisonValueToActualPersistedType(3));

            // Removing the only dynamic expression clears the flag again, while the order and path
            // added earlier stay in place.
            heavy.RemoveExpression(weighed);
            Assert.False(heavy.HasDynamicExpressions());
            Assert.Same(named, Assert.Single(heavy.Expressions));
            Assert.Equal(1, heavy.Orders.Size);
            Assert.Same(toWeight, heavy.Paths.GetItem(0));
        }

        [Fact]
        public void ValuesOfTheWrongTypeAreRefusedAndNotAdded()
        {
            SpcfEntityCriteria widgets = new SpcfEntityCriteria(typeof(Widget));
            // Each expression pairs a property with a value of another type, and each must throw
            // instead of being added; a value list is refused as soon as one element, here 2L,
            // does not match.
            Assert.Throws<SpcfTypeMismatchException>(() => widgets.AddExpression(new SpcfMatchValueExpression(Widget.WidgetPropertyId.Name, SpcfExpressionType.Equal, 5)));
            Assert.Throws<SpcfTypeMismatchException>(() => widgets.AddExpression(new SpcfBetweenExpression(Widget.WidgetPropertyId.Count, 1, "5")));
            Assert.Throws<SpcfTypeMismatchException>(() => widgets.AddExpression(new SpcfInExpression(Widget.WidgetPropertyId.Count, new object[] { 1, 2L })));
            // Like is refused on a number even with a string pattern, and on Name with a
            // non-string pattern; the message states the string-only rule.
            SpcfTypeMismatchException likeOnNumber = Assert.Throws<SpcfTypeMismatchException>(() => widgets.AddExpression(new SpcfMatchValueExpression(Widget.WidgetPropertyId.Count, SpcfExpressionType.Like, "1%")));
            Assert.Contains("can only operate on strings", likeOnNumber.Message);
            Assert.Throws<SpcfTypeMismatchException>(() => widgets.AddExpression(new SpcfMatchValueExpression(Widget.WidgetPropertyId.Name, SpcfExpressionType.Like, 5)));
            // The mismatch sits inside a Not under an And, so checking reaches nested operands and
            // refuses the whole expression.
            Assert.Throws<SpcfTypeMismatchException>(() => widgets.AddExpression(new SpcfLogicalExpression(
                new SpcfMatchValueExpression(Widget.WidgetPropertyId.Count, SpcfExpressionType.Equal, 1), SpcfExpressionType.And,
                new SpcfNotExpression(new SpcfMatchValueExpression(Widget.WidgetPropertyId.Count, SpcfExpressionType.Equal, "1")))));
            // None of the refused expressions were kept, so a failed add leaves the list
            // unchanged.
            Assert.Equal(0, widgets.Expressions.Size);
        }

        [Fact]
        public void PropertiesOutsideTheTypeAreRefusedAndNotAdded()
        {
            SpcfEntityCriteria widgets = new SpcfEntityCriteria(typeof(Widget));
            SpcfDynamicPropertyId weight = new SpcfDynamicPropertyId("Weight");
            SpcfPath toWeight = new SpcfPath();
            toWeight.Segments.Add(weight);
            // Widget criteria have no dynamic type, so the dynamic ID Weight is undefined for
            // orders, paths and nested property comparisons alike.
            Assert.Throws<SpcfUndefinedPropertyException>(() => widgets.AddOrder(new SpcfCriteriaOrder(weight, true)));
            Assert.Throws<SpcfUndefinedPropertyException>(() => widgets.AddPath(toWeight));
            Assert.Throws<SpcfUndefinedPropertyException>(() => widgets.AddExpression(new SpcfNotExpression(
                new SpcfMatchPropertyExpression(Widget.WidgetPropertyId.Count, SpcfExpressionType.Equal, weight))));
            // An extension property ID in an order is refused with an illegal-argument error
            // rather than an undefined-property error.
            Assert.Throws<SpcfIllegalArgumentException>(() => widgets.AddOrder(new SpcfCriteriaOrder(new SpcfExtensionPropertyId("Rate", typeof(WidgetTax)), true)));
            // Summing the three sizes checks in one step that none of the refused items were kept.
            Assert.Equal(0, widgets.Orders.Size + widgets.Paths.Size + widgets.Expressions.Size);

            SpcfEntityCriteria heavy = new SpcfEntityCriteria(sHeavyWidget.Value);
            // On the dynamic type an unknown dynamic name is undefined, while the defined Width is
            // refused for ordering with a query exception.
            Assert.Throws<SpcfUndefinedPropertyException>(() => heavy.AddOrder(new SpcfCriteriaOrder(new SpcfDynamicPropertyId("Colour"), true)));
            Assert.Throws<SpcfQueryException>(() => heavy.AddOrder(new SpcfCriteriaOrder(new SpcfDynamicPropertyId("Width"), true)));
            Assert.Equal(0, heavy.Orders.Size);
        }

        [Fact]
        public void CriteriaAreOnlyForEntityTypesWithMetadata()
        {
            // A non-entity class is a type mismatch, an entity class without metadata is
            // undefined, and a null dynamic type is a null-argument error.
            Assert.Throws<SpcfTypeMismatchException>(() => new SpcfEntityCriteria(typeof(string)));
            Assert.Throws<SpcfUndefinedTypeException>(() => new SpcfEntityCriteria(typeof(CriteriaUnregistered)));
            Assert.Throws<SpcfArgumentNullException>(() => new SpcfEntityCriteria((SpcfDynamicEntityType)null));
        }
    }
}
