/*
 * Describes a property of an entity type that is defined at run time. Public static factories
 * build one definition per value type. Each factory passes fixed arguments to one private builder,
 * which sets every inherited attribute, clears the relation fields and calls Validate before
 * returning. Three attributes exist only here: the defining entity type, additional metadata and a
 * dynamic position. Their getters first assert the value was not skipped during load; their
 * setters assert the definition is still modifiable and then record the property as set. A nested
 * property-id class numbers these metamodel properties after the base entity's and supplies their
 * default values.
 */
using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;



namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    /// <summary>
    /// Adds the run-time-only attributes to the shared definition base; the value-type attributes
    /// come from the base class and are filled through its setters.
    /// </summary>
    public
    class SpcfDynamicPropertyDefinition
    :
        SpcfAbstractPropertyDefinition
    {
        /// <summary>
        /// Only code inside the assembly can construct one directly; the public route is the static
        /// factories, which fill every attribute before validating.
        /// </summary>
        internal
        SpcfDynamicPropertyDefinition()
        {
        }



        /// <summary>
        /// Overrides the base answer so code holding a base-class reference can tell this
        /// definition belongs to a run-time entity type.
        /// </summary>
        public
        override
        bool
        IsDynamic()
        {
            return true;
        }


        /// <summary>
        /// This is the only way back to null once a defining type is set, because the property
        /// setter rejects null after a first assignment.
        /// </summary>
        internal
        virtual
        void
        ClearDefiningEntityType()
        {
            // Still requires a modifiable definition, so a definition locked by AssertModifiable
            // cannot be detached.
            AssertModifiable ("Defining Dynamic Entity Type");

            // Writes the field directly instead of using the setter, so no set-tracking call is
            // made for this change.
            mDefiningEntityType = null;
        }



        /// <summary>
        /// Returns false for every instance, whatever its state.
        /// </summary>
        public
        override
        bool
        IsQueryableMetamodelProperty()
        {
            return false;
        }


        /// <summary>
        /// Returns false for every instance, so no dynamic definition is reported as an extends
        /// definition.
        /// </summary>
        public
        override
        bool
        IsExtendsPropertyDefinition()
        {
            return false;
        }


        /// <summary>
        /// Minus one is the unassigned marker set by the field initializer, so this is true for
        /// position 0 or any larger value. It reads the field directly and skips the load assertion
        /// that the DynamicPosition getter makes.
        /// </summary>
        public
        virtual
        bool
        HasDynamicPosition()
        {
            // For example, a fresh definition gives -1 > -1, which is false; after DynamicPosition
            // is set to 0 it gives true.
            return mDynamicPosition > -1;
        }


        /// <summary>
        /// Shared builder behind every public factory. It differs between value types only in the
        /// arguments it receives, so any new attribute needs setting here once.
        /// </summary>
        private
        static
        SpcfDynamicPropertyDefinition
        CreateNonRelationDynamicPropertyDefinition
        (
                string  name,
                string  typeString,
                bool    required,
                bool    calculated,
                bool    persistent,
                int     length,
                string  regularExpression,
                string  minimumValue,
                string  maximumValue,
                int     scale,
                int     precision,
                string  calculation
        )
        {
            // The internal constructor leaves DynamicPosition at -1 and DefiningEntityType null;
            // neither is set here, so callers assign them afterwards.
            SpcfDynamicPropertyDefinition definition =
                new SpcfDynamicPropertyDefinition ();

            definition.Name                     = name;
            definition.TypeString               = typeString;
            definition.Required                 = required;
            definition.Calculated               = calculated;
            definition.Persistent               = persistent;
            definition.Length                   = length;
            definition.RegularExpression        = regularExpression;
            definition.MinimumValue             = minimumValue;
            definition.MaximumValue             = maximumValue;
            definition.Scale                    = scale;
            definition.Precision                = precision;
            definition.Calculation              = calculation;
            // The relation attributes are cleared because these definitions hold plain values
            // rather than links to other entities.
            definition.ModelElementType         = null;
            definition.RelationType             = null;
            definition.RelationDirection        = null;
            definition.RoleName                 = null;
            // Both multiplicity bounds are long values, hence the 0L literals; these match the
            // DefaultValue answers for those property ids.
            definition.MultiplicityLowerBound   = 0L;
            definition.MultiplicityUpperBound   = 0L;
            // Assigning null still goes through the AdditionalMetadata setter, so the property is
            // tracked as set even though it holds no value.
            definition.AdditionalMetadata       = null;

            // Validate runs only after every attribute is assigned, so any check it makes sees the
            // complete definition; whatever it throws reaches the factory's caller and no
            // definition is returned.
            definition.Validate ();

            return definition;
        }


        /// <summary>
        /// Boolean definitions carry no length, range, scale, precision or calculation; only the
        /// required flag varies.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateBooleanValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "Boolean",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           null,
                        maximumValue:           null,
                        scale:                  0,
                        precision:              0,
                        calculation:            null
                );
        }


        /// <summary>
        /// Short form with required set to false.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateBooleanValuedDynamicPropertyDefinition
        (
                string  name
        )
        {
            return CreateBooleanValuedDynamicPropertyDefinition (name, false);
        }


        /// <summary>
        /// Strings are the only type here that passes a length and a regular expression; range,
        /// scale and precision stay empty.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateStringValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required,
                int     length,
                string  regularExpression
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "String",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 length,
                        regularExpression:      regularExpression,
                        minimumValue:           null,
                        maximumValue:           null,
                        scale:                  0,
                        precision:              0,
                        calculation:            null
                );
        }


        /// <summary>
        /// Short form: not required, length NoMaximumLength, and no pattern.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateStringValuedDynamicPropertyDefinition
        (
                string  name
        )
        {
            return CreateStringValuedDynamicPropertyDefinition (name, false, NoMaximumLength, null);
        }


        /// <summary>
        /// Minimum and maximum are passed through as strings, unchanged, and the calculation text
        /// is stored as given while the calculated flag passed to the builder stays false.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateIntegerValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required,
                string  minimumValue,
                string  maximumValue,
                string  calculation
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "Integer",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           minimumValue,
                        maximumValue:           maximumValue,
                        scale:                  0,
                        precision:              0,
                        calculation:            calculation
                );
        }


        /// <summary>
        /// Short form: not required, with no bounds and no calculation.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateIntegerValuedDynamicPropertyDefinition
        (
                string  name
        )
        {
            return CreateIntegerValuedDynamicPropertyDefinition (name, false, null, null, null);
        }


        /// <summary>
        /// Same argument shape as the Integer factory; only the type string differs.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateLongValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required,
                string  minimumValue,
                string  maximumValue,
                string  calculation
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "Long",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           minimumValue,
                        maximumValue:           maximumValue,
                        scale:                  0,
                        precision:              0,
                        calculation:            calculation
                );
        }


        /// <summary>
        /// Short form: not required, with no bounds and no calculation.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateLongValuedDynamicPropertyDefinition
        (
                string  name
        )
        {
            return CreateLongValuedDynamicPropertyDefinition (name, false, null, null, null);
        }


        /// <summary>
        /// Same argument shape as the Integer factory, with type string "Double".
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateDoubleValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required,
                string  minimumValue,
                string  maximumValue,
                string  calculation
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "Double",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           minimumValue,
                        maximumValue:           maximumValue,
                        scale:                  0,
                        precision:              0,
                        calculation:            calculation
                );
        }


        /// <summary>
        /// Short form: not required, with no bounds and no calculation.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateDoubleValuedDynamicPropertyDefinition
        (
                string  name
        )
        {
            return CreateDoubleValuedDynamicPropertyDefinition (name, false, null, null, null);
        }


        /// <summary>
        /// Only the Decimal and ItemizableDecimal factories pass scale and precision through. For
        /// example, scale 2 with precision 10 is forwarded as scale 2, precision 10 to the builder.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateDecimalValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required,
                string  minimumValue,
                string  maximumValue,
                int     scale,
                int     precision,
                string  calculation
        )
        {
            // Parameter order is scale then precision, the reverse of some conventions, so
            // positional callers must keep that order.
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "Decimal",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           minimumValue,
                        maximumValue:           maximumValue,
                        scale:                  scale,
                        precision:              precision,
                        calculation:            calculation
                );
        }


        /// <summary>
        /// Short form keeps the caller's scale and precision but sets required to false and passes
        /// no bounds and no calculation.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateDecimalValuedDynamicPropertyDefinition
        (
                string  name,
                int     scale,
                int     precision
        )
        {
            return CreateDecimalValuedDynamicPropertyDefinition (name, false, null, null, scale, precision, null);
        }


        /// <summary>
        /// Money takes bounds and a calculation like Decimal, but scale and precision are fixed at
        /// 0 here rather than taken from the caller.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateMoneyValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required,
                string  minimumValue,
                string  maximumValue,
                string  calculation
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "Money",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           minimumValue,
                        maximumValue:           maximumValue,
                        scale:                  0,
                        precision:              0,
                        calculation:            calculation
                );
        }


        /// <summary>
        /// Short form: not required, with no bounds and no calculation.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateMoneyValuedDynamicPropertyDefinition
        (
                string  name
        )
        {
            return CreateMoneyValuedDynamicPropertyDefinition (name, false, null, null, null);
        }


        /// <summary>
        /// Date definitions take only a name and the required flag; every other attribute is empty
        /// or zero.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateDateValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "Date",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           null,
                        maximumValue:           null,
                        scale:                  0,
                        precision:              0,
                        calculation:            null
                );
        }


        /// <summary>
        /// Short form with required set to false.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateDateValuedDynamicPropertyDefinition
        (
                string  name
        )
        {
            return CreateDateValuedDynamicPropertyDefinition (name, false);
        }


        /// <summary>
        /// UniqueId definitions, like Date, take only a name and the required flag.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateUniqueIdValuedDynamicPropertyDefinition
        (
            string name,
            bool required
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "UniqueId",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           null,
                        maximumValue:           null,
                        scale:                  0,
                        precision:              0,
                        calculation:            null
                );
        }


        /// <summary>
        /// Short form with required set to false.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateUniqueIdValuedDynamicPropertyDefinition
        (
            string name
        )
        {
            return CreateUniqueIdValuedDynamicPropertyDefinition (name, false);
        }


        /// <summary>
        /// Identical to the Decimal factory except for the type string "ItemizableDecimal".
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateItemizableDecimalValuedDynamicPropertyDefinition
        (
                string  name,
                bool    required,
                string  minimumValue,
                string  maximumValue,
                int     scale,
                int     precision,
                string  calculation
        )
        {
            return
                CreateNonRelationDynamicPropertyDefinition
                (
                        name,
                        "ItemizableDecimal",
                        required,
                        calculated:             false,
                        persistent:             true,
                        length:                 0,
                        regularExpression:      null,
                        minimumValue:           minimumValue,
                        maximumValue:           maximumValue,
                        scale:                  scale,
                        precision:              precision,
                        calculation:            calculation
                );
        }


        /// <summary>
        /// Short form: not required, with no bounds and no calculation; scale and precision come
        /// from the caller in that order.
        /// </summary>
        public
        static
        SpcfDynamicPropertyDefinition
        CreateItemizableDecimalValuedDynamicPropertyDefinition
        (
                string  name,
                int     scale,
                int     precision
        )
        {
            return
                CreateItemizableDecimalValuedDynamicPropertyDefinition
                (
                        name,
                        false,
                        null,
                        null,
                        scale,
                        precision,
                        null
                );
        }

#region Local

        /// <summary>
        /// Typed as the dynamic entity type, so the setter must cast; null until assigned.
        /// </summary>
        SpcfDynamicEntityType  mDefiningEntityType;

#endregion // Local



        /// <summary>
        /// The base declares this with the abstract entity type, so callers see the wider type,
        /// while the field holds only the dynamic subtype.
        /// </summary>
        public
        override
        SpcfAbstractEntityType
        DefiningEntityType
        {
            get
            {
                // The getter asserts the value was not skipped during load before returning it.
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad
                (
                            SpcfDynamicPropertyDefinitionPropertyId.DefiningEntityType
                );
                return mDefiningEntityType;

            }
            internal
            set
            {
                // The order of checks matters: modifiability first, then the kind of value, then
                // the write-once rule.
                AssertModifiable ("Defining Dynamic Entity Type");
                // A null value skips this check, so a first assignment of null is accepted and
                // leaves the field null.
                if ((null != value) && (!value.IsDynamic ()))
                {
                    throw new SpcfModelConstraintException
                    (
                        "Cannot set non-dynamic " + value.SafeDisplayName + " as defining Entity Type for "
                            + SafeDisplayName
                    );
                }

                // After a first non-null assignment the property is write-once. Setting A then A
                // again passes; A then B throws SpcfPropertyAlreadySetException; A then null
                // throws SpcfArgumentNullException.
                if (null != mDefiningEntityType)
                {
                    if (null == value)
                    {
                        throw new SpcfArgumentNullException
                        (
                            SafeDisplayNameSuffixed + "definingEntityType",
                            0,
                            0,
                            SpcfArchitectureModuleEnum.DataAccess.Id
                        );
                    }

                    // Comparison uses Equals on the stored type, so an equal but distinct instance
                    // is accepted and replaces the stored reference.
                    if (!mDefiningEntityType.Equals (value))
                    {
                        throw new SpcfPropertyAlreadySetException
                        (
                            SafeDisplayNameSuffixed + "Defining Dynamic Entity Type",
                            mDefiningEntityType,
                            value
                        );
                    }
                }

                // The cast throws InvalidCastException for a value that reports IsDynamic but is
                // not a SpcfDynamicEntityType.
                mDefiningEntityType = (SpcfDynamicEntityType) value;

                // Tracking runs only after every check has passed, so a rejected value never marks
                // the property as set.
                EntityCommon.TrackQueryableMetamodelPropertySet
                (
                            SpcfDynamicPropertyDefinitionPropertyId.DefiningEntityType
                );
            }
        }



#region Local

        /// <summary>
        /// Free-form text; null until a setter call assigns it.
        /// </summary>
        string  mAdditionalMetadata;

#endregion // Local



        /// <summary>
        /// Unlike the other two attributes here, this has no write-once rule: while the definition
        /// is modifiable it can be overwritten any number of times, including with null.
        /// </summary>
        public
        virtual
        string
        AdditionalMetadata
        {
            get
            {
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad
                (
                            SpcfDynamicPropertyDefinitionPropertyId.AdditionalMetadata
                );
                return mAdditionalMetadata;

            }
            internal
            set
            {
                // This is the only guard on the setter; the value itself is not checked.
                AssertModifiable ("Additional Metadata");
                mAdditionalMetadata = value;
                EntityCommon.TrackQueryableMetamodelPropertySet
                (
                            SpcfDynamicPropertyDefinitionPropertyId.AdditionalMetadata
                );
            }
        }



#region Local

        /// <summary>
        /// Minus one marks "no position yet"; HasDynamicPosition and the DefaultValue for this id
        /// both rely on that marker.
        /// </summary>
        int                                     mDynamicPosition = -1;

#endregion // Local

        /// <summary>
        /// Position of this definition within its dynamic entity type; -1 means not yet assigned.
        /// </summary>
        public
        virtual
        int
        DynamicPosition
        {
            get
            {
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad
                (
                            SpcfDynamicPropertyDefinitionPropertyId.DynamicPosition
                );
                return mDynamicPosition;

            }
            internal
            set
            {
                // This setter alone runs the load assertion too, so a position skipped during load
                // cannot be set afterwards.
                AssertModifiable ("Dynamic Position");
                EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad
                (
                            SpcfDynamicPropertyDefinitionPropertyId.DynamicPosition
                );
                // Any value of -1 or more passes this check; -2 throws
                // SpcfArgumentOutOfRangeException.
                if (value < -1)
                {
                    throw new SpcfArgumentOutOfRangeException
                    (
                        SafeDisplayNameSuffixed + "Dynamic Position",
                        "less than minus one",
                        0,
                        0,
                        SpcfArchitectureModuleEnum.DataAccess.Id
                    );
                }
                // Write-once once a real position exists. From -1 any allowed value is accepted;
                // after 3, setting 3 again passes, while 5 or even -1 throws
                // SpcfPropertyAlreadySetException.
                if (   (mDynamicPosition >= 0)
                    && (value != mDynamicPosition))
                {
                    throw new SpcfPropertyAlreadySetException
                    (
                        SafeDisplayNameSuffixed + "Dynamic Position",
                        mDynamicPosition,
                        value
                    );
                }

                // Re-setting the same position still reaches tracking, so repeated equal
                // assignments mark the property as set again.
                mDynamicPosition = value;

                EntityCommon.TrackQueryableMetamodelPropertySet
                (
                            SpcfDynamicPropertyDefinitionPropertyId.DynamicPosition
                );
            }
        }





        /// <summary>
        /// Each static instance pairs a property name with a fixed metamodel index. The indices
        /// continue after the base entity's properties, and the names run in alphabetical order. If
        /// the base total were 10, AdditionalMetadata would get 10 and TypeString 30, and
        /// TotalProperties would be 31.
        /// </summary>
        public
        sealed
        class
        SpcfDynamicPropertyDefinitionPropertyId
        :
            SpcfPropertyId
        {
            /// <summary>
            /// The constructor always replaces this -1 initial value.
            /// </summary>
            int  mPropertyIndex = -1;

            /// <summary>
            /// The constructor is private, so the static fields below are the complete set of ids
            /// for this type.
            /// </summary>
            SpcfDynamicPropertyDefinitionPropertyId
            (
                string  name,
                int     propertyIndex
            )
            :
            base (typeof (SpcfDynamicPropertyDefinitionPropertyId), name)
            {
                mPropertyIndex =
                    propertyIndex;
            }

            /// <summary>
            /// Each index is computed from the base total at type initialization, so adding a base
            /// property shifts every index here.
            /// </summary>
            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                AdditionalMetadata =
                    new SpcfDynamicPropertyDefinitionPropertyId (
                        "AdditionalMetadata",
                        SpcfEntity.SpcfEntityPropertyId.TotalProperties);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                Calculated = new SpcfDynamicPropertyDefinitionPropertyId (
                        "Calculated",
                        SpcfEntity.SpcfEntityPropertyId.TotalProperties + 1);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                Calculation = new SpcfDynamicPropertyDefinitionPropertyId (
                        "Calculation",
                        SpcfEntity.SpcfEntityPropertyId.TotalProperties + 2);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                DefiningEntityType =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "DefiningEntityType",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 3);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                DynamicPosition =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "DynamicPosition",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 4);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                Length = new SpcfDynamicPropertyDefinitionPropertyId(
                        "Length",
                        SpcfEntity.SpcfEntityPropertyId.TotalProperties + 5);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                MaximumValue =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "MaximumValue",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 6);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                MinimumValue =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "MinimumValue",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 7);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                ModelElementType =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "ModelElementType",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 8);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                MultiplicityLowerBound =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "MultiplicityLowerBound",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 9);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                MultiplicityUpperBound =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "MultiplicityUpperBound",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 10);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                Name =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "Name",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 11);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                Persistent =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "Persistent",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 12);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                Precision =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "Precision",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 13);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                RegularExpression =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "RegularExpression",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 14);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                RelationDirection =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "RelationDirection",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 15);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                RelationType =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "RelationType",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 16);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                Required =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "Required",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 17);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                RoleName =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "RoleName",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 18);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                Scale =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "Scale",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 19);

            public static readonly SpcfDynamicPropertyDefinitionPropertyId
                TypeString =
                        new SpcfDynamicPropertyDefinitionPropertyId (
                            "TypeString",
                            SpcfEntity.SpcfEntityPropertyId.TotalProperties + 20);

            /// <summary>
            /// One past the last index used above, leaving room for a type built on this one to
            /// continue the numbering.
            /// </summary>
            internal static readonly int
                TotalProperties =
                        SpcfEntity.SpcfEntityPropertyId.TotalProperties + 21;


            /// <summary>
            /// Returns the index fixed at construction.
            /// </summary>
            internal sealed
            override
            int
            MetamodelPropertyIndex
            {
                get
                {
                    return mPropertyIndex;
                }
            }

            /// <summary>
            /// Compares by reference against the static instances, which is sound because the
            /// constructor is private.
            /// </summary>
            public
            override
            object
            DefaultValue
            {
                get
                {
                    // Both flags default to false, matching what every factory passes for
                    // calculated.
                    if ((this == Required) || (this == Calculated))
                    {
                        return false;

                    }

                    // Every factory passes true for persistent, matching this default.
                    if (this == Persistent)
                    {
                        return true;

                    }

                    // Boxed as int; a caller comparing with Equals must use an int 0, not a long.
                    if ((this == Length) || (this == Scale) || (this == Precision))
                    {
                        return 0;
                    }

                    // Matches the -1 initializer of mDynamicPosition.
                    if (this == DynamicPosition)
                    {
                        return -1;

                    }

                    // Boxed as long to match the 0L the builder assigns to the multiplicity
                    // bounds.
                    if ((this == MultiplicityLowerBound) || (this == MultiplicityUpperBound))
                    {
                        return 0L;

                    }

                    // Every other id, including Name, TypeString and DefiningEntityType, has a
                    // null default.
                    return null;
                }
            }
        }



    }
}
