/*
 * Describes a non-dynamic metamodel property and the identifiers used to address metamodel
 * properties. SpcfPropertyDefinition's settable members are write-once: each setter calls
 * AssertModifiable and then throws SpcfPropertyAlreadySetException on a conflicting second
 * assignment. PropertyId and IsQueryableMetamodelProperty throw SpcfNotInitializedException if
 * read before they are set. SpcfPropertyDefinitionPropertyId numbers the definition's own
 * metamodel properties right after SpcfEntity's and supplies the per-property defaults that
 * DefaultValue reads through PropertyId. SpcfVirtualExtensionPropertyId derives an identifier from
 * an unambiguous extension name, built either from model and extension names or from an extending
 * entity type.
 */
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	using System;
	using Intuit.Jalrato.Foundations.Portability;
	using Intuit.Jalrato.Foundations.Portability.Collections;
	using Intuit.Jalrato.Foundations.Portability.Reflect;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query;

	public class SpcfPropertyDefinition : SpcfAbstractPropertyDefinition
	{
		internal SpcfPropertyDefinition() : 
			base()
		{
		}
		
		/// <summary>
		/// A fixed false marks every instance of this class as non-dynamic.
		/// </summary>
		public override bool IsDynamic()
		{
			return false;
		}
		
		public override bool IsQueryableMetamodelProperty()
		{
			if (!this.mIsQueryableMetamodelPropertySet)
			{
				throw new SpcfNotInitializedException(this.SafeDisplayNameSuffixed + "Is Queryable Metamodel Property");
			}
			return this.mIsQueryableMetamodelProperty;
		}
		
		/// <summary>
		/// Can only turn the flag on, and only once: a second call throws even though it would set
		/// the same value.
		/// </summary>
		internal virtual void SetExtendsPropertyDefinition()
		{
			this.AssertModifiable("Extends Property Definition");
			if (this.mIsExtendsPropertyDefinitionSet)
			{
				throw new SpcfPropertyAlreadySetException(this.SafeDisplayNameSuffixed + "Is Extends Property Definition");
			}
			this.mIsExtendsPropertyDefinition = true;
			this.mIsExtendsPropertyDefinitionSet = true;
		}
		
		/// <summary>
		/// Unlike IsQueryableMetamodelProperty, this returns false when the flag was never set
		/// instead of throwing.
		/// </summary>
		public override bool IsExtendsPropertyDefinition()
		{
			return this.mIsExtendsPropertyDefinition;
		}
		
		public override SpcfAbstractEntityType DefiningEntityType
		{
			get
			{
				// Reads are checked against the same property ID that the setter records with
				// TrackQueryableMetamodelPropertySet.
				EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyDefinitionPropertyId.DefiningEntityType);
				return this.mDefiningEntityType;
			}

			// Null is accepted while the value is unset. Once a type is set, null is rejected and
			// only a value equal to the current one is accepted again. For example, setting A,
			// then A again, succeeds; setting B after that throws. Dynamic entity types are always
			// rejected.
			internal set
			{
				this.AssertModifiable("Defining Entity Type");
				if (value != null && value.IsDynamic())
				{
					throw new SpcfModelConstraintException("Cannot set " + value.SafeDisplayName + " as defining Entity Type for non-dynamic " +
						this.SafeDisplayName);
				}
				if (this.mDefiningEntityType != null)
				{
					if (value == null)
					{
						throw new SpcfArgumentNullException(this.SafeDisplayNameSuffixed + "definingEntityType");
					}
					if (!this.mDefiningEntityType.Equals(value))
					{
						throw new SpcfPropertyAlreadySetException(this.SafeDisplayNameSuffixed + "Defining Entity Type", this.mDefiningEntityType, value);
					}
				}
				this.mDefiningEntityType = (SpcfEntityType) value;
				EntityCommon.TrackQueryableMetamodelPropertySet(SpcfPropertyDefinitionPropertyId.DefiningEntityType);
			}
		}
		
		/// <summary>
		/// Write-only and set exactly once; assigning false also counts as set, so a later
		/// assignment of true throws.
		/// </summary>
		internal virtual bool QueryableMetamodelProperty
		{
			set
			{
				this.AssertModifiable("Is Queryable Metamodel Property");
				if (this.mIsQueryableMetamodelPropertySet)
				{
					throw new SpcfPropertyAlreadySetException(this.SafeDisplayNameSuffixed + "Is Queryable Metamodel Property", this.mIsQueryableMetamodelProperty, value);
				}
				this.mIsQueryableMetamodelProperty = value;
				this.mIsQueryableMetamodelPropertySet = true;
			}
		}
        
        public virtual SpcfPropertyId PropertyId
        {
            get
            {
				if (this.mPropertyId == null)
				{
					throw new SpcfNotInitializedException(this.SafeDisplayNameSuffixed + "Property ID");
				}

				return this.mPropertyId;
            }

            internal set
            {
				// Rejects a second assignment even when the new ID is the same as the stored one.
				this.AssertModifiable("Property ID");
				if (value == null)
				{
					throw new SpcfArgumentNullException(this.SafeDisplayNameSuffixed + "propertyId");
				}
				if (this.mPropertyId != null)
				{
					throw new SpcfPropertyAlreadySetException(this.SafeDisplayNameSuffixed + "Property ID", this.mPropertyId, value);
				}

				this.mPropertyId = value;
            }
        }
        
        /// <summary>
        /// Goes through PropertyId, so reading the default before the ID is assigned throws
        /// SpcfNotInitializedException.
        /// </summary>
        public override object DefaultValue 
        {
			get
			{
				return PropertyId.DefaultValue;
			}
        }
		
		private SpcfEntityType mDefiningEntityType;
		
		private bool mIsQueryableMetamodelProperty;
		
		private bool mIsQueryableMetamodelPropertySet;
		
		private bool mIsExtendsPropertyDefinition;
		
		private bool mIsExtendsPropertyDefinitionSet;
		
		private SpcfPropertyId mPropertyId;
		
		/// <summary>
		/// Indexes continue after SpcfEntity's properties. If
		/// SpcfEntity.SpcfEntityPropertyId.TotalProperties were 10, Calculated would get 10,
		/// TypeString 28 and TotalProperties 29, covering these 19 entries. A new entry needs the
		/// next offset and a matching TotalProperties bump.
		/// </summary>
		public sealed class SpcfPropertyDefinitionPropertyId : SpcfPropertyId
		{
			public static readonly SpcfPropertyDefinitionPropertyId Calculated = new SpcfPropertyDefinitionPropertyId("Calculated", SpcfEntity.SpcfEntityPropertyId.TotalProperties);
			
			public static readonly SpcfPropertyDefinitionPropertyId Calculation = new SpcfPropertyDefinitionPropertyId("Calculation", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 1));
			
			public static readonly SpcfPropertyDefinitionPropertyId DefiningEntityType = new SpcfPropertyDefinitionPropertyId("DefiningEntityType", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 2));
			
			public static readonly SpcfPropertyDefinitionPropertyId Length = new SpcfPropertyDefinitionPropertyId("Length", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 3));
			
			public static readonly SpcfPropertyDefinitionPropertyId MaximumValue = new SpcfPropertyDefinitionPropertyId("MaximumValue", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 4));
			
			public static readonly SpcfPropertyDefinitionPropertyId MinimumValue = new SpcfPropertyDefinitionPropertyId("MinimumValue", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 5));
			
			public static readonly SpcfPropertyDefinitionPropertyId ModelElementType = new SpcfPropertyDefinitionPropertyId("ModelElementType", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 6));
			
			public static readonly SpcfPropertyDefinitionPropertyId MultiplicityLowerBound = new SpcfPropertyDefinitionPropertyId("MultiplicityLowerBound", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 7));
			
			public static readonly SpcfPropertyDefinitionPropertyId MultiplicityUpperBound = new SpcfPropertyDefinitionPropertyId("MultiplicityUpperBound", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 8));
			
			public static readonly SpcfPropertyDefinitionPropertyId Name = new SpcfPropertyDefinitionPropertyId("Name", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 9));
			
			public static readonly SpcfPropertyDefinitionPropertyId Persistent = new SpcfPropertyDefinitionPropertyId("Persistent", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 10));
			
			public static readonly SpcfPropertyDefinitionPropertyId Precision = new SpcfPropertyDefinitionPropertyId("Precision", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 11));
			
			public static readonly SpcfPropertyDefinitionPropertyId RegularExpression = new SpcfPropertyDefinitionPropertyId("RegularExpression", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 12));
			
			public static readonly SpcfPropertyDefinitionPropertyId RelationDirection = new SpcfPropertyDefinitionPropertyId("RelationDirection", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 13));
			
			public static readonly SpcfPropertyDefinitionPropertyId RelationType = new SpcfPropertyDefinitionPropertyId("RelationType", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 14));
			
			public static readonly SpcfPropertyDefinitionPropertyId Required = new SpcfPropertyDefinitionPropertyId("Required", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 15));
			
			public static readonly SpcfPropertyDefinitionPropertyId RoleName = new SpcfPropertyDefinitionPropertyId("RoleName", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 16));
			
			public static readonly SpcfPropertyDefinitionPropertyId Scale = new SpcfPropertyDefinitionPropertyId("Scale", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 17));
			
			public static readonly SpcfPropertyDefinitionPropertyId TypeString = new SpcfPropertyDefinitionPropertyId("TypeString", checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 18));
			
			internal static readonly int TotalProperties = checked(SpcfEntity.SpcfEntityPropertyId.TotalProperties + 19);
			
			/// <summary>
			/// Private, so the static fields here are the only instances, which makes the reference
			/// comparisons in DefaultValue reliable.
			/// </summary>
			private SpcfPropertyDefinitionPropertyId(
				string name,
				int propertyIndex) : 
					base(typeof(SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId), name)
			{
				this.mPropertyIndex = propertyIndex;
			}
			
			internal sealed override int MetamodelPropertyIndex
			{
				get
				{
					return this.mPropertyIndex;
				}
			}
			
            /// <summary>
            /// The boxed types differ by property: Length, Scale and Precision box an int 0, the
            /// multiplicity bounds box a long 0L, and Required and Calculated box false. A caller
            /// unboxing a multiplicity default as int would throw InvalidCastException. Properties
            /// not listed default to null.
            /// </summary>
            public override object DefaultValue
            {
            	get
				{
					if ((this == Required) || (this == Calculated))
					{
						return false;
					}
					if (this == Persistent)
					{
						return true;
					}
					if ((this == Length) || (this == Scale) || (this == Precision))
					{
						return 0;
					}
					if ((this == MultiplicityLowerBound) || (this == MultiplicityUpperBound))
					{
						return 0L;
					}


					return null;
				}
            }
			
			/// <summary>
			/// The constructor always overwrites this -1 with the passed index.
			/// </summary>
			private int mPropertyIndex = -1;
		}
	}
	
	/// <summary>
	/// A virtual extension Property ID must be constructed on both sides of any accesses to virtual extension properties.  They could not possibly be constant over
	/// multiple instances, since there will be a distinct Property ID per realm and per tenant
	/// </summary>
	public sealed class SpcfVirtualExtensionPropertyId : SpcfBasicPropertyId
	{
		/// <summary>
		/// The entity type suffix appears only when the ID was built from a type, because the
		/// name-based constructor leaves mExtendingEntityType null.
		/// </summary>
		public override string ToString()
		{
			string s = "Virtual Extension Property ID: '" + this.PropertyIdName + "', internal name '" + this.InternalName + "'";
			SpcfEntityType extendingEntityType = this.mExtendingEntityType;
			
			if (extendingEntityType != null)
			{
				return s + ", for " + extendingEntityType.SafeDisplayName;
			}
			
			return s;
		}
		
		/// <summary>
		/// Leaves ExtendingEntityType null; the internal name comes only from the two simple names.
		/// </summary>
		public SpcfVirtualExtensionPropertyId(
			string simpleModelName,
			string simpleExtensionName) : 
				base()
		{
			this.mInternalName = SpcfEntityNamesAndTypes.CreateUnambiguousExtensionName(simpleModelName, simpleExtensionName);
		}
		
		/// <summary>
		/// Resolves the CLR type to its entity type and fails if there is none, then applies the
		/// same extension check and naming as the SpcfEntityType constructor.
		/// </summary>
		public SpcfVirtualExtensionPropertyId(
			System.Type actualExtendingType) : 
				base()
		{
			SpcfParamValidator.CheckIsNotNull(actualExtendingType, "actualExtendingType");
			
			SpcfEntityType extendingEntityType = SpcfAbstractEntityType.GetEntityType(actualExtendingType);
			
			if (extendingEntityType == null)
			{
				throw new SpcfUndefinedTypeException("Cannot create Virtual Extension Property ID for type '" +
					SpcfClass.CreateInstance(actualExtendingType).FullName + "' because it does not have a defined Entity Type");
			}
			if (!extendingEntityType.IsExtension())
			{
				throw new SpcfIllegalArgumentException("Cannot create Virtual Extension Property ID for type '" +
					extendingEntityType.TypeName() + "' because it is not an extending type");
			}
			this.mExtendingEntityType = extendingEntityType;
			this.mInternalName = this.mExtendingEntityType.UnambiguousExtensionName;
		}
		
		public SpcfVirtualExtensionPropertyId(
			SpcfEntityType extendingEntityType) : 
				base()
		{
			SpcfParamValidator.CheckIsNotNull(extendingEntityType, "extendingEntityType");
			if (!extendingEntityType.IsExtension())
			{
				throw new SpcfIllegalArgumentException("Cannot create Virtual Extension Property ID for type '" +
					extendingEntityType.TypeName() + "' because it is not an extending type");
			}
			this.mExtendingEntityType = extendingEntityType;
			this.mInternalName = this.mExtendingEntityType.UnambiguousExtensionName;
		}
		
		/// <summary>
		/// PropertyIdName and InternalName return the same unambiguous extension name, so the
		/// display name and the internal key never differ.
		/// </summary>
		public override string PropertyIdName
		{
			get
			{
				return this.mInternalName;
			}
		}
		
		public sealed override string InternalName
		{
			get
			{
				return this.mInternalName;
			}
		}
		
		public SpcfEntityType ExtendingEntityType
		{
			get
			{
				return this.mExtendingEntityType;
			}
		}
		
		private string mInternalName;
		
		private SpcfEntityType mExtendingEntityType;
	}
}
