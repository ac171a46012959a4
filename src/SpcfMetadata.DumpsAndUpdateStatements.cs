/*
 * Writes a debug dump of entity-type metadata and works out which entity types need nulling update
 * statements when a dynamic property definition is deleted. It also exposes read-only accessors
 * for fields of this partial class. DumpEntityTypesAndPropertyDefinitions visits the known types
 * and calls DumpEntityType for each one, and DumpEntityType calls DumpPropertyDefinition for every
 * property it lists. Lookups mix this object's own maps with references to the global static and
 * global dynamic metadata. Which sources are read depends on whether this instance is global
 * static, global dynamic or realm-scoped dynamic. GetTypesRequiringNullingUpdateStatements picks a
 * starting type and hands it to the recursive GetAllTypesFromStartingPoint, which fills a map used
 * as a set.
 */
using System;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    internal abstract partial class SpcfMetadata
    {
        /// <summary>
        /// <para>
        /// Dumps the passed property definition
        /// </para>
        /// </summary>
        /// <param name="abstractPropertyDefinition">The property definition to dump</param>
        protected virtual void DumpPropertyDefinition(SpcfAbstractPropertyDefinition abstractPropertyDefinition)
        {
            // The first argument to Debug is a level that rises as details nest. The property name
            // is written at 3, its attributes at 4 and relation details at 5, so the output sits
            // under the entity-type lines that DumpEntityType writes at levels 1 and 2.
            Debug(3, abstractPropertyDefinition.Name + ":");
            Debug(4, "lookup name        : " + abstractPropertyDefinition.LookupName);
            Debug(4, "numberspaced index : " + abstractPropertyDefinition.PropertyIndex);

            // The cast below relies on IsDynamic being true only for instances of
            // SpcfDynamicPropertyDefinition. Any other runtime type would raise
            // InvalidCastException when DynamicPosition is read.
            if (abstractPropertyDefinition.IsDynamic())
            {
                Debug(4, "dynamic position   : " + ((SpcfDynamicPropertyDefinition)abstractPropertyDefinition).DynamicPosition);
            }

            Debug(4, "kind               : " + abstractPropertyDefinition.Kind);
            Debug(4, "type               : " + abstractPropertyDefinition.TypeName());

            // A null SimpleModelName is read as meaning the property has a primitive type. Either
            // way the model line is always printed.
            string modelName = null;
            if (abstractPropertyDefinition.SimpleModelName == null)
            {
                modelName = "N/A (primitive type)";
            }
            else
            {
                modelName = abstractPropertyDefinition.SimpleModelName;
            }
            Debug(4, "name of model defining Property Definition's type: " + modelName);

            // These four category checks form an else-if chain, so at most one of them is printed
            // even if several predicates hold. The primitive, collection and queryable checks that
            // follow are independent, and each can add its own line.
            if (abstractPropertyDefinition.IsDataEntity())
            {
                Debug(4, "is Data Entity");
            }
            else if (abstractPropertyDefinition.IsDataObject())
            {
                Debug(4, "is Data Object");
            }
            else if (abstractPropertyDefinition.IsDataType())
            {
                Debug(4, "is Data Type");
            }
            else if (abstractPropertyDefinition.IsEnumType())
            {
                Debug(4, "is Enum Type");
            }

            if (abstractPropertyDefinition.IsPrimitive())
            {
                Debug(4, "is Primitive Type");
            }

            if (abstractPropertyDefinition.IsCollection())
            {
                Debug(4, "collection type: " + abstractPropertyDefinition.CollectionTypeName());
            }

            if (abstractPropertyDefinition.IsQueryableMetamodelProperty())
            {
                Debug(4, "is queryable Metamodel Property");
            }

            // Relations and plain properties are dumped differently. Relations report kind, role
            // and multiplicity, while other properties report value constraints.
            if (abstractPropertyDefinition.IsRelation())
            {
                Debug(4, "is relation:");

                // A unidirectional association prints only its kind. Role name and relation
                // partner are read only for bidirectional associations and compositions, whose
                // partner owner is reached through RelationPartner.DefiningEntityType.
                if (abstractPropertyDefinition.IsUnidirectional())
                {
                    Debug(5, "kind                    : unidirectional association");
                }
                else
                {
                    // A composition is reported as parent or child from this property's side; any
                    // other relation that is not unidirectional is reported as a bidirectional
                    // association.
                    if (abstractPropertyDefinition.IsComposition())
                    {
                        if (abstractPropertyDefinition.IsCompositionParent())
                        {
                            Debug(5, "kind                    : composition parent");
                        }
                        else
                        {
                            Debug(5, "kind                    : composition child");
                        }
                    }
                    else
                    {
                        Debug(5, "kind                    : bidirectional association");
                    }

                    Debug(5, "role name               : " + abstractPropertyDefinition.RoleName);

                    Debug(5, "relation partner owner  : " + abstractPropertyDefinition.RelationPartner.DefiningEntityType.TypeName());
                }

                // Multiplicity bounds are printed for every relation, unidirectional ones
                // included.
                Debug(5, "multiplicity lower bound: " + abstractPropertyDefinition.MultiplicityLowerBound);

                // An upper bound of -1 means no limit, so -1 prints as <unbounded> while, for
                // example, 5 prints as 5. The lower bound is printed as stored, with no sentinel
                // handling.
                long multiplicityUpperBound = abstractPropertyDefinition.MultiplicityUpperBound;
                string multiplicityUpperBoundString = null;
                if (multiplicityUpperBound == -1)
                {
                    multiplicityUpperBoundString = "<unbounded>";
                }
                else
                {
                    multiplicityUpperBoundString = multiplicityUpperBound.ToString();
                }

                Debug(5, "multiplicity upper bound: " + multiplicityUpperBoundString);
            }
            else
            {
                // Maximum length is reported only when ActualType is exactly string. Type.Equals
                // does not match other types, so a property of any other type never shows a length
                // here.
                if (abstractPropertyDefinition.ActualType.Equals(typeof(string)))
                {
                    Debug(4, "maximum length: " + abstractPropertyDefinition.Length);
                }

                // Each constraint line appears only when its value is non-null, so a property with
                // no minimum, maximum, calculation or regular expression adds nothing after the
                // length.
                if (abstractPropertyDefinition.MinimumValue != null)
                {
                    Debug(4, "minimum value: " + abstractPropertyDefinition.MinimumValue);
                }
                if (abstractPropertyDefinition.MaximumValue != null)
                {
                    Debug(4, "maximum value: " + abstractPropertyDefinition.MaximumValue);
                }

                if (abstractPropertyDefinition.Calculation != null)
                {
                    Debug(4, "calculation: " + abstractPropertyDefinition.Calculation);
                }

                if (abstractPropertyDefinition.RegularExpression != null)
                {
                    Debug(4, "regular expression: " + abstractPropertyDefinition.RegularExpression);
                }
            }
        }


        /// <summary>
        /// <para>
        /// Dumps the passed entity type
        /// </para>
        /// </summary>
        /// <param name="abstractEntityType">The entity type to dump</param>
        protected virtual void DumpEntityType(SpcfAbstractEntityType abstractEntityType)
        {
            // The type header is written at level 1 and each attribute at level 2. Lists of
            // related types follow at level 3, and property definitions come last through
            // DumpPropertyDefinition.
            Debug(1, abstractEntityType.TypeName() + ":");
            Debug(2, "model name                 : " + abstractEntityType.SimpleModelName);
            Debug(2, "is unmodifiable            : " + abstractEntityType.IsUnmodifiable());
            Debug(2, "is dynamic                 : " + abstractEntityType.IsDynamic());
            Debug(2, "is realm-scoped            : " + abstractEntityType.IsRealmScoped());
            Debug(2, "is abstract                : " + abstractEntityType.IsAbstract());
            Debug(2, "allows specialization      : " + abstractEntityType.AllowsSpecialization());

            // entityType is the type passed to the static-metadata and customization lookups
            // below. A dynamic type is replaced by its FirstNonDynamicSpecializedType, so the
            // extension closure, customization closure and custom fields reported for it are those
            // of that non-dynamic type. A non-dynamic type stands for itself.
            SpcfAbstractEntityType entityType = abstractEntityType;
            if (abstractEntityType.IsDynamic())
            {
                entityType = ((SpcfDynamicEntityType)abstractEntityType).FirstNonDynamicSpecializedType;
            }

            // Specializing types are looked up only for non-dynamic types. A global static
            // instance reads its own map, and any other instance asks the global static metadata.
            // Any non-null list counts as specialized, and the list is kept for the "is
            // specialized by" section further down.
            bool specialized = false;
            ISpcfDataList<SpcfEntityType> specializingTypes = null;
            if (!abstractEntityType.IsDynamic())
            {
                if (IsGlobalStatic())
                {
                    specializingTypes = mEntityTypesToSpecializingTypes.GetItem(entityType);
                }
                else
                {
                    specializingTypes = mGlobalStaticMetadataRef.GetSpecializingTypes(entityType);
                }
                if (specializingTypes != null)
                {
                    specialized = true;
                }
            }
            Debug(2, "is specialized             : " + specialized);

            bool dynamicallySpecialized = false;
            ISpcfDataList<SpcfDynamicEntityType> dynamicallySpecializingTypesRealmScoped = null;
            ISpcfDataList<SpcfDynamicEntityType> dynamicallySpecializingTypes = null;
            ISpcfIterator<SpcfDynamicEntityType> iterator = null;
            // Dynamic specializations are gathered only outside global static metadata, and these
            // lookups are keyed by abstractEntityType itself, not by entityType. In realm-scoped
            // dynamic metadata the global dynamic list is copied first and this instance's list is
            // appended, so global entries precede realm entries.
            if (!IsGlobalStatic())
            {
                if (IsRealmScopedDynamic())
                {
                    dynamicallySpecializingTypes = mGlobalDynamicMetadataRef.GetDynamicallySpecializingTypes(abstractEntityType);
                    if (dynamicallySpecializingTypes != null)
                    {
                        // A fresh list receives the copied entries, so adding realm entries below
                        // never adds to the list returned by the global dynamic metadata.
                        dynamicallySpecializingTypesRealmScoped = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();
                        iterator = dynamicallySpecializingTypes.Iterator;
                        while (iterator.HasNext())
                        {
                            dynamicallySpecializingTypesRealmScoped.Add(iterator.Next());
                        }
                    }
                }

                // This instance's own map is read in both global dynamic and realm-scoped dynamic
                // metadata. In global dynamic metadata it is the only source.
                dynamicallySpecializingTypes = mEntityTypesToDynamicallySpecializingTypes.GetItem(abstractEntityType);
                if (dynamicallySpecializingTypes != null)
                {
                    // The merged list is created as soon as either source returns a list, even an
                    // empty one. A returned empty list therefore still makes the type count as
                    // dynamically specialized.
                    if (dynamicallySpecializingTypesRealmScoped == null)
                    {
                        dynamicallySpecializingTypesRealmScoped = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();
                    }
                    iterator = dynamicallySpecializingTypes.Iterator;
                    while (iterator.HasNext())
                    {
                        dynamicallySpecializingTypesRealmScoped.Add(iterator.Next());
                    }
                }

                if (dynamicallySpecializingTypesRealmScoped != null)
                {
                    dynamicallySpecialized = true;
                }
            }
            Debug(2, "is dynamically specialized : " + dynamicallySpecialized);

            Debug(2, "is specialization          : " + abstractEntityType.IsSpecialization());
            Debug(2, "allows extension           : " + abstractEntityType.AllowsExtension());

            bool extended = false;
            ISpcfDataList<SpcfEntityType> extendingTypes = null;
            // Extending types follow the same source rules as specializing types. A global static
            // instance uses its own map, any other instance asks the global static metadata, and
            // dynamic types get nothing.
            if (!abstractEntityType.IsDynamic())
            {
                if (IsGlobalStatic())
                {
                    extendingTypes = mEntityTypesToExtendingTypes.GetItem(entityType);
                }
                else
                {
                    extendingTypes = mGlobalStaticMetadataRef.GetExtendingTypes(entityType);
                }
                if (extendingTypes != null)
                {
                    extended = true;
                }
            }
            Debug(2, "is extended                : " + extended);

            bool extendedTransitively = false;
            ISpcfDataList<SpcfEntityType> extendingTypesClosure = null;
            // The transitive extension closure is looked up for every type, dynamic ones included,
            // through entityType. A dynamic type therefore reports the closure of its first
            // non-dynamic specialized type.
            if (IsGlobalStatic())
            {
                extendingTypesClosure = mEntityTypesToExtendingTypesClosures.GetItem(entityType);
            }
            else
            {
                extendingTypesClosure = mGlobalStaticMetadataRef.GetExtendingTypesClosure(entityType);
            }
            if (extendingTypesClosure != null)
            {
                extendedTransitively = true;
            }
            Debug(2, "is extended transitively   : " + extendedTransitively);

            bool isExtension = abstractEntityType.IsExtension();
            Debug(2, "is Extension               : " + isExtension);
            if (isExtension)
            {
                // The cast assumes that any type whose IsExtension is true is a SpcfEntityType,
                // since ExtendingTypeIndex is read on that class.
                Debug(2, "Extending-type index       : " + ((SpcfEntityType)abstractEntityType).ExtendingTypeIndex);
            }

            bool customized = false;
            SpcfDynamicEntityType customizingType = null;
            // A direct customization is looked up only for non-dynamic types outside global static
            // metadata. In realm-scoped dynamic metadata a customizing type found in the global
            // dynamic metadata takes precedence. This instance's map is read only when that lookup
            // yields null, so at most one customizing type is recorded.
            if (!abstractEntityType.IsDynamic() && !IsGlobalStatic())
            {
                if (IsRealmScopedDynamic())
                {
                    customizingType = mGlobalDynamicMetadataRef.GetCustomizingType(entityType);
                }
                if (customizingType == null)
                {
                    customizingType = mEntityTypesToCustomizingTypes.GetItem(entityType);
                }
                if (customizingType != null)
                {
                    customized = true;
                }
            }
            Debug(2, "is customized              : " + customized);

            bool customizedTransitively = false;
            ISpcfDataList<SpcfDynamicEntityType> customizingTypesClosureRealmScoped = null;
            ISpcfDataList<SpcfDynamicEntityType> customizingTypesClosure = null;
            ISpcfIterator<SpcfDynamicEntityType> customizingIter = null;
            SpcfDynamicEntityType globalCustomizingType = null;
            SpcfDynamicEntityType ownCustomizingType = null;
            // The transitive customization closure is merged from the global dynamic metadata
            // (realm-scoped dynamic only) and then this instance's map. Only customizing types
            // whose Customizes is not the dumped type are kept, which leaves out its direct
            // customization. For example, a closure holding C1, which customizes this type, and
            // C2, which customizes another type, keeps only C2.
            if (!IsGlobalStatic())
            {
                if (IsRealmScopedDynamic())
                {
                    customizingTypesClosure = mGlobalDynamicMetadataRef.GetCustomizingTypesClosure(entityType);
                    if (customizingTypesClosure != null)
                    {
                        customizingIter = customizingTypesClosure.Iterator;
                        while (customizingIter.HasNext())
                        {
                            globalCustomizingType = customizingIter.Next();
                            if (!globalCustomizingType.Customizes.Equals(abstractEntityType))
                            {
                                // Unlike the dynamic-specialization merge, this list is created
                                // lazily on the first entry kept. A closure containing only direct
                                // customizations leaves it null, and the type is not reported as
                                // customized transitively.
                                if (customizingTypesClosureRealmScoped == null)
                                {
                                    customizingTypesClosureRealmScoped = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();
                                }
                                customizingTypesClosureRealmScoped.Add(globalCustomizingType);
                            }
                        }
                    }
                }

                // The own-map closure is read after the global one and appended to the same merged
                // list, so global entries come first.
                customizingTypesClosure = mEntityTypesToCustomizingTypesClosures.GetItem(entityType);
                if (customizingTypesClosure != null)
                {
                    customizingIter = customizingTypesClosure.Iterator;
                    while (customizingIter.HasNext())
                    {
                        ownCustomizingType = customizingIter.Next();
                        if (!ownCustomizingType.Customizes.Equals(abstractEntityType))
                        {
                            if (customizingTypesClosureRealmScoped == null)
                            {
                                customizingTypesClosureRealmScoped = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();
                            }
                            customizingTypesClosureRealmScoped.Add(ownCustomizingType);
                        }
                    }
                }

                if (customizingTypesClosureRealmScoped != null)
                {
                    customizedTransitively = true;
                }
            }
            Debug(2, "is customized transitively : " + customizedTransitively);

            Debug(2, "is Customization           : " + abstractEntityType.IsCustomization());

            // CompositionParent and RootCompositionParent are read only when HasCompositionParent
            // is true.
            if (abstractEntityType.HasCompositionParent())
            {
                Debug(2, "has composition parent     : " + abstractEntityType.CompositionParent.TypeName());
                Debug(2, "has root composition parent: " + abstractEntityType.RootCompositionParent.TypeName());
            }

            // Every dumped type is expected to have an AuthorizationBasis, because TypeName is
            // called on it directly.
            Debug(2, "authorization basis        : " + abstractEntityType.AuthorizationBasis.TypeName());

            if (abstractEntityType.IsSpecialization())
            {
                Debug(2, "specializes                : " + abstractEntityType.Specializes.TypeName());
            }

            if (abstractEntityType.IsExtension())
            {
                Debug(2, "extends                    : " + abstractEntityType.Extends.TypeName());
            }

            if (abstractEntityType.IsCustomization())
            {
                Debug(2, "customizes                 : " + abstractEntityType.Customizes.TypeName());
            }

            ISpcfIterator<SpcfAbstractEntityType> compositionChildIter;
            // A single composition child is written inline on one line. Two or more are listed one
            // per line at level 3 beneath a header.
            if (abstractEntityType.HasCompositionChildren())
            {
                if (abstractEntityType.CompositionChildren.Size == 1)
                {
                    Debug(2, "has composition child      : " + abstractEntityType.CompositionChildren.GetItem(0).TypeName());
                }
                else
                {
                    Debug(2, "has composition children:");
                    compositionChildIter = abstractEntityType.CompositionChildren.Iterator;
                    while (compositionChildIter.HasNext())
                    {
                        Debug(3, compositionChildIter.Next().TypeName());
                    }
                }
            }

            // The lists printed from here on reuse the results gathered while computing the flags
            // above, so those blocks must run first. A null list skips its section, header
            // included.
            ISpcfIterator<SpcfEntityType> specializingIter;
            if (specializingTypes != null)
            {
                Debug(2, "is specialized by:");
                specializingIter = specializingTypes.Iterator;
                while (specializingIter.HasNext())
                {
                    Debug(3, specializingIter.Next().TypeName());
                }
            }

            if (dynamicallySpecializingTypesRealmScoped != null)
            {
                Debug(2, "is dynamically specialized by:");
                iterator = dynamicallySpecializingTypesRealmScoped.Iterator;
                while (iterator.HasNext())
                {
                    Debug(3, iterator.Next().TypeName());
                }
            }

            ISpcfIterator<SpcfEntityType> extendingIter;
            if (extendingTypes != null)
            {
                Debug(2, "is extended by:");
                extendingIter = extendingTypes.Iterator;
                while (extendingIter.HasNext())
                {
                    Debug(3, extendingIter.Next().TypeName());
                }
            }

            ISpcfIterator<SpcfEntityType> extendingClosureIter;
            if (extendingTypesClosure != null)
            {
                Debug(2, "is extended transitively by:");
                extendingClosureIter = extendingTypesClosure.Iterator;
                while (extendingClosureIter.HasNext())
                {
                    Debug(3, extendingClosureIter.Next().TypeName());
                }
            }

            // Only the one customizing type chosen above is printed, and it is printed inline.
            if (customizingType != null)
            {
                Debug(2, "is customized by: " + customizingType.TypeName());
            }

            if (customizingTypesClosureRealmScoped != null)
            {
                Debug(2, "is customized transitively by:");
                customizingIter = customizingTypesClosureRealmScoped.Iterator;
                while (customizingIter.HasNext())
                {
                    Debug(3, customizingIter.Next().TypeName());
                }
            }

            ISpcfDataList<SpcfPropertyDefinition> properties = null;
            ISpcfIterator<SpcfPropertyDefinition> propertyIter = null;
            bool firstTime = true;

            // Inherited properties are those in the closure whose defining type is neither the
            // dumped type nor an extension. Extension properties are printed later under a heading
            // for each extension. firstTime delays the header until the first inherited property
            // is found.
            properties = abstractEntityType.PropertyDefinitionsClosure;
            propertyIter = properties.Iterator;
            while (propertyIter.HasNext())
            {
                SpcfPropertyDefinition propertyDefinition = propertyIter.Next();
                SpcfAbstractEntityType definingEntityType = propertyDefinition.DefiningEntityType;
                if (!definingEntityType.IsExtension() && !definingEntityType.Equals(abstractEntityType))
                {
                    if (firstTime)
                    {
                        Debug(2, "Inherited Property Definitions:");
                        firstTime = false;
                    }
                    DumpPropertyDefinition(propertyDefinition);
                }
            }

            properties = abstractEntityType.PropertyDefinitions;
            // Own property definitions get a header only when there is at least one.
            if (properties.Size > 0)
            {
                Debug(2, "Property Definitions:");
                propertyIter = properties.Iterator;
                while (propertyIter.HasNext())
                {
                    DumpPropertyDefinition(propertyIter.Next());
                }
            }

            ISpcfIterator<SpcfEntityType> extensionIter;
            SpcfEntityType entityTypeReference;
            ISpcfIterator<SpcfPropertyDefinition> extensionPropertyIter;
            // Each type in the transitive extension closure gets a heading followed by its own
            // property definitions. The heading is printed even when that extension defines none.
            if (extendingTypesClosure != null)
            {
                extensionIter = extendingTypesClosure.Iterator;
                while (extensionIter.HasNext())
                {
                    entityTypeReference = extensionIter.Next();
                    Debug(2, "Extension " + entityTypeReference.TypeName() + " Property Definitions:");
                    extensionPropertyIter = entityTypeReference.PropertyDefinitions.Iterator;
                    while (extensionPropertyIter.HasNext())
                    {
                        DumpPropertyDefinition(extensionPropertyIter.Next());
                    }
                }
            }

            ISpcfDataList<SpcfDynamicPropertyDefinition> dynamicProperties = null;
            ISpcfIterator<SpcfDynamicPropertyDefinition> dynamicPropertyIter = null;
            ISpcfDataList<SpcfDynamicPropertyDefinition> dynamicPropertiesRealmScoped = null;

            // Inherited custom fields are printed only when the type was found to be customized
            // transitively, which never happens in global static metadata. Sources are the global
            // dynamic closure (realm-scoped dynamic only) and then this instance's closure map.
            // Both are read through entityType, so a dynamic type shows the fields of its
            // non-dynamic base.
            if (customizedTransitively)
            {
                firstTime = true;

                if (IsRealmScopedDynamic())
                {
                    dynamicPropertiesRealmScoped = mGlobalDynamicMetadataRef.GetCustomizingPropertyDefinitionsClosure(entityType);
                    if (dynamicPropertiesRealmScoped != null)
                    {
                        dynamicPropertyIter = dynamicPropertiesRealmScoped.Iterator;
                        while (dynamicPropertyIter.HasNext())
                        {
                            SpcfDynamicPropertyDefinition dynamicPropertyDefinition = dynamicPropertyIter.Next();
                            // Fields whose defining customization customizes the dumped type
                            // itself are skipped; they are direct custom fields, printed in the
                            // Custom Fields section instead.
                            if (!dynamicPropertyDefinition.DefiningEntityType.Customizes.Equals(abstractEntityType))
                            {
                                if (firstTime)
                                {
                                    Debug(2, "Inherited Custom Fields:");
                                    firstTime = false;
                                }
                                DumpPropertyDefinition(dynamicPropertyDefinition);
                            }
                        }
                    }
                }

                // The own-map closure is printed after the global one. firstTime is shared by both
                // loops, so the Inherited Custom Fields header appears once across them.
                dynamicPropertiesRealmScoped = mEntityTypesToCustomizingPropertyDefinitionsClosures.GetItem(entityType);
                if (dynamicPropertiesRealmScoped != null)
                {
                    dynamicPropertyIter = dynamicPropertiesRealmScoped.Iterator;
                    while (dynamicPropertyIter.HasNext())
                    {
                        SpcfDynamicPropertyDefinition dynamicPropertyDefinition = dynamicPropertyIter.Next();
                        if (!dynamicPropertyDefinition.DefiningEntityType.Customizes.Equals(abstractEntityType))
                        {
                            if (firstTime)
                            {
                                Debug(2, "Inherited Custom Fields:");
                                firstTime = false;
                            }
                            DumpPropertyDefinition(dynamicPropertyDefinition);
                        }
                    }
                }
            }

            // Direct custom fields are printed only when a customizing type was found above. The
            // global dynamic list comes first (realm-scoped dynamic only) and then this instance's
            // list, both unfiltered and under a single header.
            if (customized)
            {
                firstTime = true;

                if (IsRealmScopedDynamic())
                {
                    dynamicPropertiesRealmScoped = mGlobalDynamicMetadataRef.GetCustomizingPropertyDefinitions(entityType);
                    if (dynamicPropertiesRealmScoped != null)
                    {
                        dynamicPropertyIter = dynamicPropertiesRealmScoped.Iterator;
                        while (dynamicPropertyIter.HasNext())
                        {
                            if (firstTime)
                            {
                                Debug(2, "Custom Fields:");
                                firstTime = false;
                            }
                            DumpPropertyDefinition(dynamicPropertyIter.Next());
                        }
                    }
                }

                dynamicPropertiesRealmScoped = mEntityTypesToCustomizingPropertyDefinitions.GetItem(entityType);
                if (dynamicPropertiesRealmScoped != null)
                {
                    dynamicPropertyIter = dynamicPropertiesRealmScoped.Iterator;
                    while (dynamicPropertyIter.HasNext())
                    {
                        if (firstTime)
                        {
                            Debug(2, "Custom Fields:");
                            firstTime = false;
                        }
                        DumpPropertyDefinition(dynamicPropertyIter.Next());
                    }
                }
            }

            firstTime = true;

            // When the dumped type is itself a customization, only its own dynamic properties of
            // kind CustomField are printed here. firstTime is reset beforehand, so this section
            // emits its own Custom Fields header regardless of the section above.
            if (abstractEntityType.IsCustomization())
            {
                dynamicProperties = abstractEntityType.DynamicPropertyDefinitions;
                dynamicPropertyIter = dynamicProperties.Iterator;
                while (dynamicPropertyIter.HasNext())
                {
                    SpcfDynamicPropertyDefinition dynamicPropertyDefinition = dynamicPropertyIter.Next();
                    if (dynamicPropertyDefinition.Kind == SpcfEntityEnumerations.SpcfPropertyKind.CustomField)
                    {
                        if (firstTime)
                        {
                            Debug(2, "Custom Fields:");
                            firstTime = false;
                        }
                        DumpPropertyDefinition(dynamicPropertyDefinition);
                    }
                }
            }

            firstTime = true;
            // Inherited dynamic specialization properties come from the closure that excludes
            // customizations. It is filtered to kind DynamicSpecialization and to definitions
            // whose defining type is not the dumped type. The next loop prints the ones defined on
            // this type.
            dynamicProperties = abstractEntityType.DynamicPropertyDefinitionsClosureNoCustomizations;
            dynamicPropertyIter = dynamicProperties.Iterator;
            while (dynamicPropertyIter.HasNext())
            {
                SpcfDynamicPropertyDefinition dynamicPropertyDefinition = dynamicPropertyIter.Next();
                if ((dynamicPropertyDefinition.Kind == SpcfEntityEnumerations.SpcfPropertyKind.DynamicSpecialization)
                    && (!dynamicPropertyDefinition.DefiningEntityType.Equals(abstractEntityType)))
                {
                    if (firstTime)
                    {
                        Debug(2, "Inherited Dynamic Specialization Properties:");
                        firstTime = false;
                    }
                    DumpPropertyDefinition(dynamicPropertyDefinition);
                }
            }

            firstTime = true;
            // Own dynamic properties of any kind other than DynamicSpecialization are skipped in
            // this last section; custom fields on a customization were already printed above.
            dynamicProperties = abstractEntityType.DynamicPropertyDefinitions;
            dynamicPropertyIter = dynamicProperties.Iterator;
            while (dynamicPropertyIter.HasNext())
            {
                SpcfDynamicPropertyDefinition dynamicPropertyDefinition = dynamicPropertyIter.Next();
                if (dynamicPropertyDefinition.Kind == SpcfEntityEnumerations.SpcfPropertyKind.DynamicSpecialization)
                {
                    if (firstTime)
                    {
                        Debug(2, "Dynamic Specialization Properties:");
                        firstTime = false;
                    }
                    DumpPropertyDefinition(dynamicPropertyDefinition);
                }
            }
        }


        /// <summary>
        /// <para>
        /// Dumps the entity types and property definitions
        /// </para>
        /// </summary>
        protected virtual void DumpEntityTypesAndPropertyDefinitions()
        {
            // Returns before any lookup when debug output is disabled, so DumpEntityType and its
            // metadata queries never run in that case.
            if (!mIsDebugEnabled)
            {
                return;
            }

            // The heading names the metadata mode. Global static and global dynamic are checked
            // explicitly, and anything else is reported as realm-scoped dynamic.
            if (IsGlobalStatic())
            {
                Debug(0, "Final global static metadata:");
            }
            else if (IsGlobalDynamic())
            {
                Debug(0, "Final global dynamic metadata:");
            }
            else
            {
                Debug(0, "Final realm-scoped dynamic metadata:");
            }

            // dumpedTypes is used as a set with null values. Types dumped in an earlier pass are
            // skipped in the later passes.
            SpcfHashMap<SpcfAbstractEntityType, object> dumpedTypes = SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object>();

            ISpcfIterator<SpcfAbstractEntityType> iterator = CurrentTypesIterator;
            while (iterator.HasNext())
            {
                SpcfAbstractEntityType entityType = iterator.Next();
                DumpEntityType(entityType);
                dumpedTypes.Add(entityType, null);
            }

            // The keys of the dynamic-specialization map and the customization map are walked as
            // well. Types that appear only as keys there are dumped once, after the current types.
            iterator = mEntityTypesToDynamicallySpecializingTypes.KeyList.Iterator;
            while (iterator.HasNext())
            {
                SpcfAbstractEntityType entityType = iterator.Next();
                if (!dumpedTypes.ContainsKey(entityType))
                {
                    DumpEntityType(entityType);
                }
                dumpedTypes.Add(entityType, null);
            }

            iterator = mEntityTypesToCustomizingTypes.KeyList.Iterator;
            while (iterator.HasNext())
            {
                SpcfAbstractEntityType entityType = iterator.Next();
                if (!dumpedTypes.ContainsKey(entityType))
                {
                    DumpEntityType(entityType);
                }
                dumpedTypes.Add(entityType, null);
            }
        }


        /// <summary>
        /// <para>
        /// Returns all types from the passed starting point. This includes the passed starting
        /// point itself as well as specializing and dynamically specializing types within the current realm.
        /// </para>
        /// </summary>
        /// <param name="startingPoint">The type to begin with</param>
        /// <param name="types">The list of types from the specified starting point</param>
        private void GetAllTypesFromStartingPoint(SpcfAbstractEntityType startingPoint, SpcfHashMap<SpcfAbstractEntityType, object> types)
        {
            // Only realm-scoped dynamic metadata collects anything. In every other mode the passed
            // map is left unchanged.
            if (!IsRealmScopedDynamic())
            {
                return;
            }

            // The starting point is added before its descendants, so the result always contains
            // it. The map is written but never consulted, so a type reachable along two paths is
            // walked again; the walk stops at types for which none of the three sources returns a
            // list. Example: static type A, specialized statically by B, with B dynamically
            // specialized in this realm by D, yields A, B and D.
            types.Add(startingPoint, null);

            ISpcfDataList<SpcfEntityType> specializingTypes;
            ISpcfIterator<SpcfEntityType> specializingIter;
            // Static specializing types are looked up only for non-dynamic types, always in the
            // global static metadata.
            if (!startingPoint.IsDynamic())
            {
                specializingTypes = mGlobalStaticMetadataRef.GetSpecializingTypes(startingPoint);
                if (specializingTypes != null)
                {
                    specializingIter = specializingTypes.Iterator;
                    while (specializingIter.HasNext())
                    {
                        GetAllTypesFromStartingPoint(specializingIter.Next(), types);
                    }
                }
            }

            ISpcfDataList<SpcfDynamicEntityType> dynamicallySpecializingTypes = null;
            ISpcfIterator<SpcfDynamicEntityType> dynamicallySpecializingIter = null;
            // Global dynamic specializations are looked up only for types that are not
            // realm-scoped.
            if (!startingPoint.IsRealmScoped())
            {
                dynamicallySpecializingTypes = mGlobalDynamicMetadataRef.GetDynamicallySpecializingTypes(startingPoint);
                if (dynamicallySpecializingTypes != null)
                {
                    dynamicallySpecializingIter = dynamicallySpecializingTypes.Iterator;
                    while (dynamicallySpecializingIter.HasNext())
                    {
                        GetAllTypesFromStartingPoint(dynamicallySpecializingIter.Next(), types);
                    }
                }
            }

            // This realm's own dynamic specializations are looked up for every visited type.
            dynamicallySpecializingTypes = mEntityTypesToDynamicallySpecializingTypes.GetItem(startingPoint);
            if (dynamicallySpecializingTypes != null)
            {
                dynamicallySpecializingIter = dynamicallySpecializingTypes.Iterator;
                while (dynamicallySpecializingIter.HasNext())
                {
                    GetAllTypesFromStartingPoint(dynamicallySpecializingIter.Next(), types);
                }
            }
        }


        /// <summary>
        /// <para>
        /// The types requiring nulling update statements for the passed deleted dynamic property definition
        /// </para>
        /// </summary>
        /// <param name="deletedDynamicPropertyDefinition">The deleted dynamic property definition</param>
        /// <returns>A map whose keys are the types requiring updates</returns>
        internal SpcfHashMap<SpcfAbstractEntityType, object> GetTypesRequiringNullingUpdateStatements(SpcfDynamicPropertyDefinition deletedDynamicPropertyDefinition)
        {
            // Outside realm-scoped dynamic metadata, the prebuilt empty map is returned instead of
            // a new one, so no types are reported.
            if (!IsRealmScopedDynamic())
            {
                return sEmptyMapOfTypesRequiringNullingUpdateStatements;
            }

            SpcfAbstractEntityType definingEntityType = deletedDynamicPropertyDefinition.DefiningEntityType;
            SpcfAbstractEntityType startingPoint = null;

            // A deleted field defined on a customization starts the walk at the type it
            // customizes, and any other field starts at its defining type. Example: a custom field
            // on customization C of type T yields T plus every static, global dynamic and realm
            // dynamic specialization reachable below T. C itself is not added unless it is reached
            // as a specialization.
            if (definingEntityType.IsCustomization())
            {
                startingPoint = definingEntityType.Customizes;
            }
            else
            {
                startingPoint = definingEntityType;
            }

            SpcfHashMap<SpcfAbstractEntityType, object> types = null;
            // A new map is created on every call and filled by the recursive walk, so results of
            // separate calls share no state.
            types = SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object>();
            GetAllTypesFromStartingPoint(startingPoint, types);

            return types;
        }


        /// <summary>
        /// The realm identifier being used to construct this object.
        /// </summary>
        internal string RealmId
        {
            get { return mRealmId; }
        }


        /// <summary>
        /// A reference to the global static metadata.
        /// </summary>
        internal SpcfMetadataRef GlobalStaticMetadataRef
        {
            get { return mGlobalStaticMetadataRef; }
        }


        /// <summary>
        /// A reference to the global dynamic metadata.
        /// </summary>
        internal SpcfMetadataRef GlobalDynamicMetadataRef
        {
            get { return mGlobalDynamicMetadataRef; }
        }


        /// <summary>
        /// The sequence number of the object
        /// </summary>
        internal int SequenceNumber
        {
            get { return mSequenceNumber; }
        }


        /// <summary>
        /// The error message (if any) associated with the first exception caught during initialization.
        /// Note that this value is null if no exception was caught.
        /// </summary>
        internal virtual string FirstErrorMessage
        {
            // Virtual, so a derived class can return a different message. The base implementation
            // returns the stored field, which stays null when nothing was caught.
            get { return mFirstErrorMessage; }
        }


        /// <summary>
        /// The first exception (if any) caught during initialization.
        /// Note that this value is null if no exception was caught.
        /// </summary>
        internal virtual Exception FirstException
        {
            get { return mFirstException; }
        }
    }
}
