using System;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability.Reflect;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	/// <summary>
	/// A static Entity Type that defines a static type of Entity.
	/// <para>
	/// While a concrete Java Class instance can hold the run-time type information for an instance of a Java Class, 
	/// an instance of Entity Type holds the type information for an entity. Entity Type can hold not only the traditional 
	/// Java class-based polymorphism type information that Java Class can hold, but also a much richer type system including, 
	/// for example, type extension as well as a declarative model definition-based type system that it holds with the help of 
	/// a Dynamic Entity Type instance. Although the Entity Type metamodel allows for the model of Java classes to be altered 
	/// to a limited degree, it doesn't allow for the Java class structure itself to be altered. A model alteration only results 
	/// in the instantiation of a new Entity Type instance, never in the opening up of a concrete Java Class representing an 
	/// Entity Type to further alteration. Entity Type instances-both static and dynamic-are isomorphic to the Java Class instances 
	/// for their corresponding Entity instances: an Entity has one and only one Entity Type, and an Entity Type can exist 
	/// for many entities.
	/// </para>
	/// <para>
	/// Entity Type instances are identified <i>de jure</i> by their unique ID as defined by the specially constructed 
	/// unique ID for the reserved <code>SPCFENTITYTYPE</code> table, identified <i>de facto</i> by their Property Values. 
	/// Entity Type instances are referenced de jure by their globally unique Type String and de facto by manually and/or 
	/// automatically generated superclass, subclass, and concrete class short names and aliases specified in the Type String. 
	/// Entities and non-abstract Entity Types have concrete Java Classes that correspond to them. Entity Types 
	/// are <i>isomorphic</i> to their corresponding Entities.
	/// </para>
	/// <para>
	/// Metamodel type system relationships as defined by Entity Type properties, each of which has a corresponding property defined by an 
	/// instance of a Property Definition class, include the following: 1) a class extends another class, which may be abstract or concrete, 
	/// static or dynamic (e.g. Org Entity Type 'Java.Model.Org.Org.s_o' extends instance of Abstract Entity Type 'Java.Model.Org.Org.a'); 
	/// 2) an instance of a Java Class specializes static or dynamic Entity Type ('Java.Model.Org.Org@concrete.class' is specialized 
	/// by instance of Entity Type 'Java.Model.Org.Org'). To define a model in SPCF is, then, primarily to define the structure of a set of 
	/// available static and dynamic Entity Type instances both in their definitions (alteration, etc.) and their identities (creation, etc.), 
	/// and the structure of the type system of entities that will be created and altered based on those Entity Types. In SPCF, it is possible 
	/// to alter the structure of entities' current set of available Entity Types only by creating or defining a new set of available 
	/// Entity Types-structural alteration to an Entity Type instance is not permitted because it would cause instance corruption.
	/// </para>
	/// <para>
	/// <b><i>Synonyms:</i></b> class
	/// </para>
	/// @since 2008-02-14
	/// </summary>
	public class SpcfEntityType : SpcfAbstractEntityType
	{
		/// <summary>String to uniquely identify an entity type.</summary>
		private String mTypeString = null;

		/// <summary>Bit indicating whether type string has been validated with no errors or not.</summary>
		private bool mIsTypeStringValidated = false;

		/// <summary>Simple model name of Entity Type.</summary>
		private String mSimpleModelName = null;

		/// <summary>Full model name of Entity Type.</summary>
		private String mFullModelName = null;

		/// <summary>Optional assembly name of Entity Type.</summary>
		private String mAssemblyName = null;
		
		/// <summary>Bit indicating whether this type string refers to <code>Entity</code>.</summary>
		private bool mIsRootEntityType = false;
		
		/// <summary>Model alias for this Entity Type.</summary>
		private String mModelAlias = null;

		/// <summary>Bit indicating whether model alias has been validated with no errors or not.</summary>
		private bool mIsModelAliasValidated = false;

		/// <summary> 
		/// Unambiguous extension name by which an extension of this Entity Type can be referred to
		///  in identifiers with only one segment.
		/// </summary>
		private String mUnambiguousExtensionName = null;

		/// <summary>
		/// Actual Java type of Entity instances or of subclass Entity Types.
		/// <para>
		/// If this is a Dynamic Entity Type instance, then the actual Java type is <code>DynamicEntity</code>.
		/// </para>
		/// </summary>
		private Type mActualType = null;

		/// <summary>
		/// Fully qualified Java type name.
		/// <para>
		/// This property is either the fully qualified name of the Java type representing an Entity instance 
		/// associated with this Entity Type or the fully qualified name of the Java type representing Entity 
		/// Type or Dynamic Entity Type instances representing subclass Entity Types.
		/// </para>
		/// </summary>
		private String mTypeName = null;

		/// <summary>Unqualified Java type name.</summary>
		private String mSimpleTypeName = null;

		/// <summary>Bit indicating whether actual type has Queryable Metamodel Property IDs (such as <code>ModelAlias</code>) properties defined or not.</summary>
		private bool mHasQueryableMetamodelProperties = false;

		/// <summary>
		/// Actual Java specialized type of Entity instances of type represented by this Entity Type or of subclass Entity Types.
		/// <para>
		/// If this Entity Type does not specialize anything, or of this is a Dynamic Entity Type instance, 
		/// then the actual specialized Java type is <code>null</code>.
		/// </para>
		/// </summary>
		private Type mActualSpecializedType = null;

		/// <summary>Bit indicating whether actual specialized type is set or not (accounting for the fact that the actual type is allowed to be null in the case of subclass Entity Types).</summary>
		private bool mIsActualSpecializedTypeResolved = false;

		/// <summary>Bit converted to Boolean for whether this Entity Type serves as a specialized model for a concrete implementation model or not.</summary>
		private bool mAllowSpecialization = false;

		/// <summary>Bit converted to Boolean for whether this Entity Type can be extended by mapping it to its own new table in its own Entity Type Extension relationship table or not.</summary>
		private bool mAllowExtension = false;

		/// <summary>
		/// Type string for Entity Type to which this Entity Type extends instances.
		/// <para>
		/// This is the type string representing the Entity Type to which this Entity Type has extends extension (is an extension of instances
		/// of the referenced Entity Type) or <code>null</code> if the type is a base type and is not an extension.
		/// </para>
		/// </summary>
		private String mExtendsTypeString = null;

		/// <summary>
		/// Bit indicating whether or not this Entity Type extends another Entity Type.
		/// <para>
		/// Whether or not this Entity Type's instances can have more than one row in the database for the
		/// same primary key value. This value is false if the <code>ExtendsTypeString</code> property is <code>null</code>
		/// and true otherwise.
		/// </para>
		/// </summary>
		private bool mIsExtension = false;

		/// <summary>Bit indicating whether extends type string has been validated with no errors or not.</summary>
		private bool mIsExtendsTypeStringValidated = false;

		/// <summary>Simple model name of Entity Type that this Entity Type extends instances of.</summary>
		private String mExtendsSimpleModelName = null;

		/// <summary>Full model name of Entity Type that this Entity Type extends instances of.</summary>
		private String mExtendsFullModelName = null;

		/// <summary>Optional assembly name of Entity Type that this Entity Type extends instances of.</summary>
		private String mExtendsAssemblyName = null;

		/// <summary>
		/// Entity Type that this Entity Type extends instances of.
		/// <para>
		/// This is the Entity Type to which this Entity Type has extends extension (is an extension of instances
		/// of the referenced Entity Type), or <code>null</code> if the Entity Type is a base Entity Type and is not an extension.
		/// </para>
		/// </summary>
		private SpcfEntityType mExtends = null;
		
		/// <summary>
		/// Property Definition for special Property of this type that points to Entity Type extending instances of this Entity Type.
		/// <para>
		/// If this Entity Type is an extendable Entity Type, then Entity Type metamodel will always have special Extending Type Index defined 
		/// that points to the extending Entity Type if there is one, or that has <code>null</code> value if there isn't one.  Model 
		/// definitions may optionally define a special Property Definition that also points to the same Entity Type as the 
		/// <code>ExtendingEntityType</code> property of this Entity Type that already points there because of the invisible Extending 
		/// Type Index property.
		/// </para>
		/// <para>
		/// This is because Property Definitions of concrete dynamic Java Class Entity Types are permitted in Entity Type definitions only 
		/// in order to support the EAV style of dynamic model definition; concrete Java Class Entity Types can only be defined as 
		/// beans at SPCF development time, and the definitions of those classes cannot be updated with new Property Definition 
		/// instances at SPCF run time.
		/// </para>
		/// </summary>
		private SpcfPropertyDefinition mExtendsPropertyDefinition = null;
		
		/// <summary>
		/// Actual Java type corresponding to Entity Type to which instances of this Entity Type (are being extended by. 
		/// <para>
		/// If this is a Dynamic Entity Type instance, then the actual extended Java type is <code>DynamicEntity</code>.
		/// </para>
		/// </summary>
		private Type mActualExtendedType = null;

		/// <summary>Bit indicating whether actual extended type is set or not (accounting for the fact that the actual type is allowed to be null in the case of non-extensions).</summary>
		private bool mIsActualExtendedTypeResolved = false;
		
		/// <summary>Bit converted to Boolean for whether this Entity Type can have its own Entity instances extend instances of this Entity Type or not.</summary>
		private bool mAllowCustomization = false;
		
		/// <summary>
		/// Hash map used to validated Property IDs.
		/// <para>
		/// This value is set to <code>null</code> once it's finished being used in the process of validating the Property IDs.
		/// </para>
		/// </summary>
		private SpcfHashMap<String, SpcfPropertyId> mValidatedPropertyIds = null;
		
		/// <summary>
		/// Bit indicating whether Property IDs are initialized or not.
		/// </summary>
		private bool mArePropertyIdsInitialized = false;
		
		/// <summary>
		/// Bit indicating whether Property IDs are validated or not.
		/// </summary>
		private bool mArePropertyIdsValidated = false;
		
		/// <summary>
		/// Metamodel type index of Entity Type extending this Entity Type.
		/// <para>
		/// <code>-1</code> is a special value in this property that indicates that there is no extending Entity Type, which also
		/// implies no special Extending Type Index property if there is no extending Entity Type.  A special 
		/// Extending Type Index property points to Entity Type extending instances of this Entity Type.  If this Entity Type 
		/// is an extendable Entity Type, then Entity Type metamodel will always have special Extending Type Index defined 
		/// that points to the extending Entity Type if there is one, or that has <code>null</code> value if there isn't one.  
		/// Model definitions may optionally define a special Property Definition that also points to the same Entity Type 
		/// as the <code>ExtendingEntityType</code> property of this Entity Type that already points there because of the 
		/// invisible Extending Type Index property.
		/// </para>
		/// <para>
		/// This is because Property Definition instances of dynamic concrete Java Class Entity Types are permitted in Entity Type definitions only 
		/// in order to support the EAV style of dynamic model definition; concrete Java Class Entity Types can only be defined as 
		/// beans at FST development time, and the definitions of those classes cannot be updated with new Property Definition 
		/// instances at FST run time.  
		/// </para>
		/// </summary>
		private int mExtendingTypeIndex = -1;
		
		/// <summary>
		/// Constructs a new <code>SpcfEntityType</code> instance with no initialized properties that has not progressed past the load stage.
		/// </summary>
		internal SpcfEntityType() : base()
		{
				// Do nothing but initialize all base properties to their default values and inherit all of their checks
		}

		/// <summary>
		/// Returns indicator of whether this is a dynamic Entity Type or not.
		/// </summary>
		/// <returns><code>true</code> if this is a dynamic Entity Type, <code>false</code> if this is a static Entity Type.</returns>
		public override bool IsDynamic()
		{
			// Every instance of this class is static. A dynamic type class is expected to return
			// true instead.
			return false;
		}
		
		/// <summary>
		/// Returns a safe print representation of this Entity Type instance.
		/// <para>
		/// This method, unlike the ToStringStatic method, only depends on properties that were set in tests, so it is safe for use in unit tests.
		/// </para>
		/// </summary>
		/// <returns>Safe print representation of this Entity Type instance.</returns>
		internal virtual String GetSafeDisplayName(bool forceDebugId)
		{
			String s = "";
			
			// The extending or specializing prefix is only added once metadata is initialized,
			// because IsExtension is only known after the extends string is set.
			if (SpcfEntityCommon.IsMetadataInitialized()) 
			{
				if (IsExtension()) 
				{
					s = "Extending ";
				} 
				else 
				{
					s = "Specializing ";
				}
			}
			s += "Static Entity Type";
			
			// Before the actual type is resolved, the raw type string (or a placeholder) is shown.
			// TypeName would throw until the string is validated.
			if (!IsActualTypeSet()) 
			{
				if (mTypeString == null) 
				{
					s += ", <no type>";
				} 
				else 
				{
					s += ", type '" + mTypeString + "'";
				}
			} 
			else 
			{
				s += ", type '" + TypeName() + "'";
			}

			// Only unchecked accessors are used below, so the display name can be built for a
			// partly loaded instance without throwing.
			SpcfEntityCommon ec = EntityCommon;
			
			// The debug ID is shown when forced or when set. ToString always forces it.
			if (forceDebugId || ec.IsDebugIdSet()) 
			{
				s += ", debug ID '" + ec.DebugId + "'";
			}
				
			if (ec.IdUnchecked != null) 
			{
				s += ", unique ID '" + ec.IdUnchecked.StandardFormatString + "'";
			} 
			else 
			{
				s += ", <no unique ID>";
			}
			
			if (ec.IsRealmIdSet()) 
			{
				s += ", realm ID " + ec.RealmIdUnchecked;
			} 
			else 
			{
				s += ", <no realm ID>";
			}

			if (ec.CreatorIdUnchecked != null) 
			{
				s += ", creator ID " + ec.CreatorIdUnchecked;
			} 
			else 
			{
				s += ", <no creator ID>";
			}

			if (ec.ModifierIdUnchecked != null) 
			{
				s += ", modifier ID " + ec.ModifierIdUnchecked;
			} 
			else 
			{
				s += ", <no modifier ID>";
			}
			
			if (ec.IsVersionSet()) 
			{
				s += ", version " + ec.VersionUnchecked;
			} 
			else 
			{
				s += ", <no version>";
			}
			
			return s;
		}
		
		/// <summary>
		/// Returns a print representation of this Entity Type instance.
		/// <para>
		/// <b>Caution:</b> This method is not safe for use in unit tests, because it only returns usable
		/// information after the metamodel has been initialized and validated, so use SafeDisplayName in unit tests.
		/// </para>
		/// </summary>
		/// <returns>Print representation of this Entity Type instance.</returns>
		public override String ToString()
		{
			// Unlike SafeDisplayName, this also lists all property values.
			return GetSafeDisplayName(true) + ": " + EntityCommon.ToStringProperties();
		}
		
		/// <summary>
		/// Returns a copy of the initial state of the given <code>SpcfPropertyDefinition</code> for the given cloned defining Entity Type.
		/// </summary>
		/// <param name="originalPropertyDefinition">Property Definition to copy.</param>
		/// <param name="clonedDefiningEntityType">Cloned defining Entity Type for copy of Property Definition.</param>
		/// <param name="setIsLoading">Set loading bit for cloned instance or not.</param>
		/// <returns>Copy of the initial state of the given Property Definition.</returns>
		private static SpcfPropertyDefinition ClonePropertyDefinitionInitialState(SpcfPropertyDefinition originalPropertyDefinition, SpcfEntityType clonedDefiningEntityType, bool setIsLoading) 
		{
			// do metadata initialization
			SpcfPropertyDefinition clonedPropertyDefinition = new SpcfPropertyDefinition();

			// Set isLoading bit if asked
			if (setIsLoading) 
			{
				// The loading bit is set first, so the assignments below happen in load mode.
				clonedPropertyDefinition.SetIsLoading();		
			}
			
			// The copy is bound to the cloned type. Everything else is copied field by field from
			// the original's initial state.
			clonedPropertyDefinition.DefiningEntityType = clonedDefiningEntityType;
			clonedPropertyDefinition.Id = originalPropertyDefinition.Id;
			clonedPropertyDefinition.RealmId = originalPropertyDefinition.RealmId;
			clonedPropertyDefinition.CreatorId = originalPropertyDefinition.CreatorId;
			clonedPropertyDefinition.CreatedDate = originalPropertyDefinition.CreatedDate;
			clonedPropertyDefinition.ModifierId = originalPropertyDefinition.ModifierId;
			clonedPropertyDefinition.ModifiedDate = originalPropertyDefinition.ModifiedDate;
			clonedPropertyDefinition.Version = originalPropertyDefinition.Version;
			clonedPropertyDefinition.Name = originalPropertyDefinition.Name;
			clonedPropertyDefinition.TypeString = originalPropertyDefinition.TypeString;
			clonedPropertyDefinition.Required = originalPropertyDefinition.Required;
			clonedPropertyDefinition.RegularExpression = originalPropertyDefinition.RegularExpression;
			clonedPropertyDefinition.Calculated = originalPropertyDefinition.Calculated;
			clonedPropertyDefinition.Persistent = originalPropertyDefinition.Persistent;
			clonedPropertyDefinition.Length = originalPropertyDefinition.Length;
			clonedPropertyDefinition.MinimumValue = originalPropertyDefinition.MinimumValue;
			clonedPropertyDefinition.MaximumValue = originalPropertyDefinition.MaximumValue;
			clonedPropertyDefinition.Scale = originalPropertyDefinition.Scale;
			clonedPropertyDefinition.Precision = originalPropertyDefinition.Precision;
			clonedPropertyDefinition.Calculation = originalPropertyDefinition.Calculation;
			clonedPropertyDefinition.ModelElementType = originalPropertyDefinition.ModelElementType;
			clonedPropertyDefinition.RelationType = originalPropertyDefinition.RelationType;
			clonedPropertyDefinition.RelationDirection = originalPropertyDefinition.RelationDirection;
			clonedPropertyDefinition.RoleName = originalPropertyDefinition.RoleName;
			clonedPropertyDefinition.MultiplicityLowerBound = originalPropertyDefinition.MultiplicityLowerBound;
			clonedPropertyDefinition.MultiplicityUpperBound = originalPropertyDefinition.MultiplicityUpperBound;
			
			return clonedPropertyDefinition;
		}

		
		/// <summary>
		/// Returns a copy of the initial state of this <code>SpcfEntityType</code>.
		/// </summary>
		/// <param name="setIsLoading">Set loading bit for cloned instance or not.</param>
		/// <returns>Copy of the initial state of this Entity Type.</returns>
		internal virtual SpcfEntityType CloneInitialState(bool setIsLoading)
		{
			// do metadata initialization
			SpcfEntityType clonedEntityType = new SpcfEntityType();
			
			// Set isLoading bit if asked
			if (setIsLoading) 
			{
				// The loading bit is set before any property, so the setters below run in load
				// mode.
				clonedEntityType.SetIsLoading();		
			}
			
			// set all the properties from Entity first so that they can be checked as soon as they are set in case that finalized
			// because this happens during load
			clonedEntityType.Id = Id;
			clonedEntityType.RealmId = RealmId;
			clonedEntityType.CreatorId = CreatorId;
			clonedEntityType.CreatedDate = CreatedDate;
			clonedEntityType.ModifierId = ModifierId;
			clonedEntityType.ModifiedDate = ModifiedDate;
			clonedEntityType.Version = Version;
			// Copying through the setters applies their set-once checks to the clone.
			clonedEntityType.TypeString = TypeString;
			clonedEntityType.SpecializesTypeString = SpecializesTypeString;
			clonedEntityType.ExtendsTypeString = ExtendsTypeString;
			clonedEntityType.AllowSpecialization = AllowSpecialization;
			clonedEntityType.AllowDynamicSpecialization = AllowDynamicSpecialization;
			clonedEntityType.AllowExtension = AllowExtension;
			clonedEntityType.AllowCustomization = AllowCustomization;
			clonedEntityType.ModelAlias = ModelAlias;

			ISpcfDataSet<SpcfPropertyDefinition> clonedPropertyDefinitions = SpcfDataSetFactory.CreateInstance<SpcfPropertyDefinition>();
			
			// Only persistent definitions are cloned. The clone's definition set replaces, rather
			// than merges with, any definitions it had.
			ISpcfIterator<SpcfPropertyDefinition> iterator = PersistentPropertyDefinitions.Iterator;
			
			while (iterator.HasNext())
			{
				SpcfPropertyDefinition originalPropertyDefinition = iterator.Next();
				
				SpcfAbstractEntityType originalDefiningEntityType = originalPropertyDefinition.DefiningEntityType;
				
				// Every cloned definition must belong to this type. A null or foreign defining
				// type means the metadata is inconsistent, and cloning stops before any bad copy
				// is added.
				if (originalDefiningEntityType == null)
				{
					throw new SpcfMetadataInconsistencyException(originalPropertyDefinition.SafeDisplayName + " has null defining Dynamic Entity Type");
				}
				else if (!originalDefiningEntityType.Equals(this))
				{
					throw new SpcfMetadataInconsistencyException(originalPropertyDefinition.SafeDisplayName + " should have defining " + SafeDisplayName + 
						" but instead has " + originalDefiningEntityType.SafeDisplayName);
				}
				
				// The cloned definition's defining type is the clone, not this instance, and the
				// loading bit follows the caller's choice.
				SpcfPropertyDefinition clonedPropertyDefinition = ClonePropertyDefinitionInitialState(originalPropertyDefinition, clonedEntityType, setIsLoading);
				
				clonedPropertyDefinitions.Add(clonedPropertyDefinition);
			}
			
			// Definitions are attached after all Entity Type properties are copied.
			clonedEntityType.PersistentPropertyDefinitions = clonedPropertyDefinitions;		
			
			return clonedEntityType;
		}

		/// <summary>
		/// Validates type string.
		/// <para>
		/// @preCondition <code>TypeString</code> must not already be validated, or a </code>SpcfPropertyAlreadySetException</code> 
		/// exception will be thrown.
		/// </para>
		/// <para>
		/// @preCondition <code>TypeString</code> must be set, or a <code>SpcfNotInitializedException</code> exception will be thrown.
		/// </para>
		/// <para>
		/// @preCondition <code>TypeString</code> must be a valid type string, or an <code>SpcfInvalidSyntaxException</code> exception 
		/// will be thrown.
		/// </para>
		/// <para>
		/// @preCondition <code>TypeString</code> must not have a collection type, or an <code>SpcfInvalidSyntaxException</code> 
		/// exception will be thrown.
		/// </para>
		///
		/// @postCondition <code>TypeString</code> is validated and remains set.
		/// </summary>
		internal override void ValidateTypeString() 
		{
			AssertModifiable("Type String");
			EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.TypeString);

			// Validation runs once per instance. The derived names below are computed only here
			// and never recomputed.
			if (mIsTypeStringValidated)
			{
				throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Type String");
			}
			
			if (mTypeString == null)
			{
				throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Type String", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			// The boolean arguments select which type string forms are accepted. Collection types
			// are rejected separately just after.
			if (!SpcfEntityNamesAndTypes.IsValidTypeString(mTypeString, false, true, false))
			{
				throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Type string '" + mTypeString + "'");
			}

			if (SpcfEntityNamesAndTypes.HasCollectionType(mTypeString))
			{
				throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Type string '" + mTypeString + "' cannot have collection type");
			}

			// All derived names are filled before the validated flag is raised. The getters rely
			// on the flag to mean that these fields are populated.
			mAssemblyName = SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(mTypeString);
			mSimpleModelName = SpcfEntityNamesAndTypes.GetSimpleModelNameFromTypeString(mTypeString);
			mFullModelName = SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(mTypeString);
			mTypeName = SpcfEntityNamesAndTypes.GetPlatformSpecificFullTypeNameFromTypeString(mTypeString, SpcfSystem.IsJavaPlatform());
			mSimpleTypeName = SpcfEntityNamesAndTypes.GetSimpleTypeNameFromTypeString(mTypeString);
			
			// The root test is an exact ordinal match with the Entity type string. It reads the
			// raw field, which skips the load-skip assertion made by the TypeString getter.
			mIsRootEntityType = string.CompareOrdinal(RawTypeString, SpcfEntityNamesAndTypes.EntityTypeString) == 0;
			
			// Set last, so any exception above leaves the type unvalidated and the derived getters
			// keep throwing.
			mIsTypeStringValidated = true;
		}

		/// <summary>
		/// Returns indicator of whether type string has been validated yet or not.
		/// </summary>
		/// <returns><code>true</code> if and only if type string has been validated.</returns>
		internal override bool IsTypeStringValidated() 
		{
			return mIsTypeStringValidated;
		}

		/// <summary>
		/// Concrete java ClassName associated with the <code>Entity</code> on which this Entity Type is based.
		/// <para>
		/// @preCondition: Type String must be set and validated, or a <code>SpcfNotInitializedException</code> exception will be thrown.
		/// </para>
		/// </summary>
		/// <returns>Full Class Name.</returns>
		public override String TypeName() 
		{
			// The type name is derived during validation, so reading it earlier throws instead of
			// returning null.
			if (!IsTypeStringValidated())
			{
				throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Type Name", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			
			return mTypeName;
		}
		
		/// <summary>
		/// Simple class name (without package path) for java class name associated with the <code>Entity</code> on which this Entity Type is based.
		/// <para>
		/// @preCondition: Type String must be set and validated, or a <code>SpcfNotInitializedException</code> exception will be thrown.
		/// </para>
		/// </summary>
		/// <returns> Simple Class Name </returns>
		public override String SimpleTypeName()
		{
			if (!IsTypeStringValidated())
			{
				throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Simple Type Name", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			return mSimpleTypeName;
		}
		
		/// <summary>
		/// Validates model alias and sets unambiguous extension name. If this Entity Type is an extension, the Unambiguous Extension Name 
		/// is created from the Model Alias if it is set, otherwise from the Simple Model Name, together with the Simple Type Name.
		/// <para>
		/// @preCondition Model alias must not already be validated, or a </code>SpcfPropertyAlreadySetException</code> exception will be thrown.
		/// </para>
		/// <para>
		/// @preCondition Type String must be set and validated, or a <code>SpcfNotInitializedException</code> exception will be thrown.
		/// </para>
		/// <para>
		/// @preCondition If model alias is set, it must be a valid alias, or a <code>SpcfInvalidSyntaxException</code> exception will be thrown.
		/// </para>
		/// 
		/// <para>
		/// @postCondition Model alias is validated.
		/// </para>
		/// </summary>
		internal virtual void ValidateModelAliasAndSetUnambiguousName()
		{
			AssertModifiable("Model Alias");
			EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.ModelAlias);

			// The unambiguous name needs SimpleModelName and SimpleTypeName, which exist only
			// after the type string is validated.
			if (!IsTypeStringValidated())
			{
				throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Type String", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			
			if (mIsModelAliasValidated)
			{
				throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Model Alias");
			}
			
			// A null alias is allowed. Only a non-null alias must be a valid model name.
			if (mModelAlias != null && !SpcfEntityNamesAndTypes.IsValidModelName(mModelAlias))
			{
				throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Model alias '" + mModelAlias + "'");
			}
			
			if (IsExtension())
			{
				// The alias takes priority over the simple model name as qualifier. For
				// non-extensions the unambiguous name stays null.
				String qualifier = ModelAlias ?? SimpleModelName;

				mUnambiguousExtensionName = SpcfEntityNamesAndTypes.CreateUnambiguousExtensionName(qualifier, SimpleTypeName());
			}
			
			// The getter for UnambiguousExtensionName throws until this flag is set, even when the
			// name is legitimately null.
			mIsModelAliasValidated = true;
		}
		
		/// <summary>
		/// Returns indicator of whether this Entity Type instance is the root Entity Type for the Java class representing <code>Entity</code>, or not.
		/// </summary>
		/// <returns><code>true</code> if is the root Entity Type for Java class representing <code>Entity</code>, <code>false</code> otherwise.</returns>
		public override bool IsRootEntityType()
		{
			if (!IsTypeStringValidated()) 
			{
				throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Type String", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			
			return mIsRootEntityType;
		}

		/// <summary>
		/// Sets Queryable Metamodel Properties from underlying model.
		/// <para>
		/// Marks every Property Definition of this Entity Type as a Queryable Metamodel Property or not, according to whether 
		/// the actual type of this Entity Type has Queryable Metamodel Properties.
		/// </para>
		/// </summary>
		internal virtual void SetQueryableMetamodelProperties()
		{
			AssertModifiable("Queryable Metamodel Properties");
			
			// Every definition of this type receives the same flag. The flag describes the owning
			// type, not individual properties.
			bool isMetamodelEntityType = HasQueryableMetamodelProperties();
			
			ISpcfDataList<SpcfPropertyDefinition> propertyDefinitions = PropertyDefinitions;
			
			ISpcfIterator<SpcfPropertyDefinition> iterator = propertyDefinitions.Iterator;

			// Loop through each Property Definition of this Entity Type in order
			while (iterator.HasNext()) 
			{
				SpcfPropertyDefinition propertyDefinition = iterator.Next();

				propertyDefinition.QueryableMetamodelProperty = isMetamodelEntityType;
			}
			
		} // SetQueryableMetamodelProperties method
		
		/// <summary>
		/// Resolves actual Java type.
		/// <para>
		/// @preCondition Actual type must not already be validated or a </code>SpcfPropertyAlreadySetException</code> exception will be thrown.
		/// @preCondition <code>TypeString</code> must be set or a SpcfNotInitializedException exception will be thrown.
		/// </para>
		///
		/// @postCondition <code>ActualType</code> is non-null, and</code> representative Java type must be a subclass of <code>Entity</code>.
		/// <para>
		/// @postCondition A <code>SpcfUndefinedTypeException</code> exception will be thrown if the Java type corresponding to <code>TypeString</code> 
		/// is not defined on the running platform (Java on server or .NET on device), and an </code>SpcfModelConstraintException</code> 
		/// exception will be thrown if the type is not a subclass of </code>Entity</code>.
		/// </para>
		/// </summary>
		internal override void ResolveActualType()
		{
			AssertModifiable("Actual Type");
			
			// The actual type is set once. A non-null value means this method has already
			// succeeded.
			if (mActualType != null)
			{
				throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Actual Type");
			}
			
			// The type string must have passed ValidateTypeString. The two messages only differ in
			// whether the unvalidated string can be shown.
			if (!mIsTypeStringValidated)
			{
				if (mTypeString == null)
				{
					throw new SpcfNotInitializedException("Cannot resolve " + SafeDisplayName + " actual type because type string is uninitialized or unvalidated");
				}
				
				throw new SpcfNotInitializedException("Cannot resolve " + SafeDisplayName + " actual type because type string '" + mTypeString + "' is uninitialized or unvalidated");
			}
			
			Type type = null;
			
			try 
			{
				// Resolution failures are rewrapped as an undefined-type error. The message
				// carries the original cause plus a checklist of where the configuration can
				// disagree.
				type = SpcfEntityNamesAndTypes.GetTypeFromTypeString(mTypeString, false);
			}
			catch (SpcfApplicationException applicationException)
			{
				throw new SpcfUndefinedTypeException("Cannot resolve " + SafeDisplayName + 
					" to actual type: " + applicationException.Message +
					": In order of priority, verify consistency among: 1) the ordered list of components to install in the DAC conf file " + 
						"and the list of components to load in the component-factory config file, 2) the actual compiled classes and " + 
						"JARs on your classpath or DLLs in your working directory, the actual compiled JAR or DLL name and the names in " +
						"the type string, the fully qualified name of the type, and the concatenated segments of the name in the type string, " + 
						"3) the types in the HBM files in the components and the concatenated segments of the name in the type string, " + 
						"4) the rows of metadata in the SPCFENTITYTYPE, SPCFPROPERTYDEFINITION, SPCFDYNAMICENTITYTYPE, and SPCFDYNAMICPROPERTYDEFINITION tables in the database, 5) the domain-specific tables in the database and the types in the HBM files"
				);
			}

			SpcfClass clz = SpcfClass.CreateInstance(type);
			
			// A type that resolves but is not SpcfEntity or a subclass is a model error. The field
			// stays null, so resolution can be retried.
			if (!clz.IsSameOrSubclassOf(typeof(SpcfEntity)))
			{
				throw new SpcfModelConstraintException(SafeDisplayNameSuffixed + "actual type '" + clz.FullName + "' is not a subclass of Entity");
			}
			
			mActualType = type;

			// Only the metamodel's own five types carry Queryable Metamodel Properties. Every
			// other entity type gets false.
			mHasQueryableMetamodelProperties = 
				mActualType == typeof(SpcfEntity) || 
				mActualType == typeof(SpcfEntityType) || 
				mActualType == typeof(SpcfPropertyDefinition) || 
				mActualType == typeof(SpcfDynamicEntityType) || 
				mActualType == typeof(SpcfDynamicPropertyDefinition);

			// Go through and check the Queryable Metamodel Properties of every Property Definition.
			SetQueryableMetamodelProperties();

		} // ResolveActualType method

		/// <summary>
		/// Returns indicator of whether actual type is set.
		/// </summary>
		/// <returns><code>true</code> if and only if actual type is set.</returns>
		internal override bool IsActualTypeSet()
		{
			return mActualType != null;
		}
		
		public override bool HasQueryableMetamodelProperties()
		{
			// The flag is only meaningful after ResolveActualType. Reading it earlier throws,
			// rather than returning the default false.
			if (mActualType == null)
			{
				throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Has Queryable Metamodel Properties", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			
			return mHasQueryableMetamodelProperties;
		}
		
		/// <summary>
		/// Resolves actual Java type of the Entity Type that this Entity Type specializes.
		/// <para>
		/// @preCondition Actual type must not already be validated or a </code>SpcfPropertyAlreadySetException</code> exception will be thrown.
		/// @preCondition <code>Specializes</code> Entity Type must be set if <code>SpecializesTypeString</code> is set, or an </code>SpcfNotInitiailzedException</code> exception will be thrown.
		/// </para>
		///
		/// @postCondition <code>ActualSpecializedType</code> is <code>null</code> if this Entity Type is not a specialization.
		/// </summary>
		internal override void ResolveActualSpecializedType()
		{
			AssertModifiable("Actual Specialized Type");

			if (mIsActualSpecializedTypeResolved)
			{
				throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Actual Specialized Type");
			}

			// A type that specializes nothing keeps a null specialized type but is still marked
			// resolved. The resolved flag, not a null check, tells "resolved as none" apart from
			// "not yet resolved".
			if (IsSpecialization())
			{
				if (Specializes == null)
				{
					throw new SpcfNotInitializedException("Cannot resolve " + SafeDisplayName + " specializes actual type '" + 
						SpecializesTypeString + " ' because specializes Entity Type is uninitialized or unvalidated");
				}

				// The specialized type's ActualType getter throws if that type is unresolved.
				// Parents must be resolved before their specializations.
				mActualSpecializedType = Specializes.ActualType;
			}

			mIsActualSpecializedTypeResolved = true;
		}

		public override bool AllowsSpecialization() 
		{
			return AllowSpecialization;
		}

		/// <summary>
		/// Validates extends type string.
		/// <para>
		/// @preCondition <code>ExtendsTypeString</code> must not already be validated, or a </code>SpcfPropertyAlreadySetException</code>
		/// exception will be thrown.
		/// @preCondition If the extends type string is set, it must be a valid type string or a <code>SpcfInvalidSyntaxException</code> 
		/// exception will be thrown.
		/// @preCondition If the extends type string is set, it must not have a collection type, or a <code>SpcfInvalidSyntaxException</code> 
		/// exception will be thrown.
		/// </para>
		/// <para>
		/// @postCondition Extends type string is validated.
		/// </para>
		/// </summary>
		internal virtual void ValidateExtendsTypeString()
		{
			AssertModifiable("Extends Type String");
			EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.ExtendsTypeString);

			if (mIsExtendsTypeStringValidated)
			{
				throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Extends Type String");
			}
			
			// The extends type string is optional. A null value is still marked validated, and the
			// extends names then stay null.
			if (mExtendsTypeString != null) // Is optional
			{	
				if (!SpcfEntityNamesAndTypes.IsValidTypeString(mExtendsTypeString, false, true, false))
				{
					throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Extends type string '" + mExtendsTypeString + "'");
				}

				if (SpcfEntityNamesAndTypes.HasCollectionType(mExtendsTypeString))
				{
					throw new SpcfInvalidSyntaxException(SafeDisplayNameSuffixed + "Extends type string '" + mExtendsTypeString + "' cannot have a collection type");
				}

				// Unlike the own type string, no type names are derived here, only model and
				// assembly names.
				mExtendsSimpleModelName = SpcfEntityNamesAndTypes.GetSimpleModelNameFromTypeString(mExtendsTypeString);
				mExtendsFullModelName = SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(mExtendsTypeString);
				mExtendsAssemblyName = SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(mExtendsTypeString);
			}
			
			mIsExtendsTypeStringValidated = true;
		}

		/// <summary>
		/// Returns indicator of whether extended Type String has been validated yet or not.
		/// </summary>
		/// <returns><code>true</code> if and only if extended type string has been validated.</returns>
		internal virtual bool IsExtendsTypeStringValidated() 
		{
			return mIsExtendsTypeStringValidated;
		}

		/// <summary>
		/// Resolve actual Java type of </code>Entity</code> being extended by instances of this Entity Type.
		/// <para>
		/// The actual extended type stays <code>null</code> if this Entity Type is not an extension.
		/// </para>
		/// @preCondition: Actual extended type must not already be validated or a </code>SpcfPropertyAlreadySetException</code> exception will be thrown.
		/// @preCondition: <code>Extends</code> must be set if this Entity Type is an extension, or an </code>SpcfNotInitiailzedException</code> exception will be thrown.
		/// <para>
		/// @postCondition: A </code>SpcfModelConstraintException</code> exception will be thrown if an extension does not specialize the root Entity Type directly.
		/// </para>
		/// </summary>
		internal virtual void ResolveActualExtendedType()
		{
			AssertModifiable("Actual Extended Type");
			
			if (mIsActualExtendedTypeResolved)
			{
				throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Actual Extended Type");
			}
			
			// Non-extensions leave the extended type null but are still marked resolved, so the
			// getter returns null rather than throwing.
			if (IsExtension())
			{
				if (Extends == null)
				{
					throw new SpcfNotInitializedException("Cannot resolve " + SafeDisplayName + " extends actual type '" + 
						ExtendsTypeString + " ' because extends Entity Type is uninitialized or unvalidated");
				}
				
				// An extension must directly specialize the root Entity type. A null Specializes
				// or any other intermediate parent is rejected.
				SpcfAbstractEntityType definedSpecializedType = Specializes;
				if (definedSpecializedType == null)
				{
					throw new SpcfModelConstraintException("Extensions must have Entity as their immediate superclass, but " + 
						SafeDisplayName + " has a null specializes");
				}
				
				if (!Specializes.IsRootEntityType())
				{
					throw new SpcfModelConstraintException("Extensions can only have Entity as their immediate superclass, but " 
						+ SafeDisplayName + " specializes '" + Specializes.SafeDisplayName + "'");
				}
				
				// The extended type's actual type must already be resolved, or its getter throws.
				// Resolve the extended type before its extensions.
				mActualExtendedType = mExtends.ActualType;
			}

			mIsActualExtendedTypeResolved = true;
		}
		
		/// <summary>
		/// Returns indicator of whether this Entity Type instance extends another entity type instance, or not.
		/// </summary>
		/// <returns><code>true</code> if is an Extension Entity Type, <code>false</code> otherwise.</returns>
		public override bool IsExtension()
		{
			return mIsExtension;
		}

		/// <summary>
		///  Validates the Entity Type metadata for this instance comparing to the actual Java representative type.
		///  <para>
		///  Metamodel inconsistencies such as duplicate Property Definitions, Property Definition that has no corresponding
		///  Property ID, Property ID that has no corresponding Property Definition, and invalid default values are 
		///  detected by SPCF.  It is assumed that only a single SPCF Property IDs class is associated with
		///  any given SPCF Entity Type.
		///  </para>
		/// </summary>
		internal virtual void ValidatePropertyIds()
		{
			// This checks the committed flag, not the validated flag. Before CommitPropertyIds it
			// may run again, and each run starts from a fresh map built from the IDs class. After
			// commit it always throws.
			if (mArePropertyIdsInitialized) 
			{
				throw new SpcfAlreadyInitializedException(SafeDisplayNameSuffixed + "Property IDs", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			
			mValidatedPropertyIds = SpcfHashMap<object, object>.CreateInstance<String, SpcfPropertyId>();
			
			SpcfClass propertyIdClass = null;
			
			try 
			{
				// The Property IDs class is derived from this type's Type String, one per Entity
				// Type. A missing class is reported as a metadata inconsistency instead of a
				// class-not-found error.
				propertyIdClass = SpcfClass.CreateInstance(SpcfEntityNamesAndTypes.GetPropertyIdTypeFromTypeString(TypeString, SpcfSystem.IsJavaPlatform()));
			}
			catch (SpcfClassNotFoundException)
			{
				throw new SpcfMetadataInconsistencyException("Unable to find Property IDs class corresponding to " + SafeDisplayName);
			}
			
			// IsSubclassOf requires a strict subclass. The base SpcfPropertyId class itself is
			// rejected here.
			if (!propertyIdClass.IsSubclassOf(typeof(SpcfPropertyId)))
			{
				throw new SpcfMetadataInconsistencyException(SafeDisplayName + " has corresponding class '" + propertyIdClass.FullName + 
					" that has correct name, but it is not a subclass of SpcfPropertyId");
			}
			
			SpcfField[] classProperties = propertyIdClass.DeclaredFields;
			
			foreach (SpcfField field in classProperties)
			{
				// Get the value of the static field corresponding to field.
				SpcfClass fieldType = field.FieldType;

				// Only fields whose declared type is exactly the Property IDs class count as
				// Property IDs. Other declared fields, such as an int total or the index field,
				// are ignored. GetValue(null) reads the field as a static, so the constants must
				// be static.
				if (fieldType.Equals(propertyIdClass))
				{
					// The name stored in each constant, not the field name, is the key.
					// Definitions are later matched by this name, so the two must agree.
					SpcfPropertyId propertyId = (SpcfPropertyId) field.GetValue(null);
					
					String propertyIdName = propertyId.PropertyIdName;
					
					// Two constants with the same Property ID name would make definition lookup
					// ambiguous, so a duplicate fails at once.
					if (mValidatedPropertyIds.ContainsKey(propertyIdName)) 
					{
						throw new SpcfDuplicatePropertyException(SafeDisplayName + " has duplicate Property '" + propertyIdName + 
							"' defined in Property IDs in '" + propertyIdClass.FullName + "'");
					}
					
					mValidatedPropertyIds.Add(propertyIdName, propertyId);
				}
			}

			// Check uniqueness of names of Property Definitions
			{
  				SpcfHashMap<SpcfPropertyId, SpcfPropertyDefinition> propertyDefinitions = SpcfHashMap<object, object>.CreateInstance<SpcfPropertyId, SpcfPropertyDefinition>();

				ISpcfIterator<SpcfPropertyDefinition> iterator = PropertyDefinitions.Iterator;
				
				// Loop through each Property Definition 
				while (iterator.HasNext()) 
				{
					SpcfPropertyDefinition propertyDefinition = iterator.Next();
					
					String propertyDefinitionName = propertyDefinition.Name;

					// Check for duplicates in parent class (which may be either a concrete static or dynamic Java class Entity Type, or a  
					// dynamic extended/specialized Entity Type, but not an abstract Entity Type because the permitted model hierarchy 
					// constraints forbid a concrete Java class from extending an abstract Java class in addition to its own 
					// concrete Java class.)
					{
						// The whole Specializes chain up to the root is searched, not just the
						// immediate parent. A name defined by any ancestor cannot be redefined
						// here. Names are compared ordinally, so the check is case-sensitive.
						SpcfAbstractEntityType parent = Specializes;
						
						while (parent != null) 
						{
							ISpcfIterator<SpcfPropertyDefinition> parentPropertyDefinitionIterator = parent.PropertyDefinitions.Iterator;
							
							while (parentPropertyDefinitionIterator.HasNext())
							{
								SpcfPropertyDefinition parentPropertyDefinition = parentPropertyDefinitionIterator.Next();
								
								if (string.CompareOrdinal(propertyDefinitionName,  parentPropertyDefinition.Name) == 0)
								{
									throw new SpcfDuplicatePropertyException(SafeDisplayName + " has Property '" + 
										propertyDefinitionName + "' that duplicates Property defined in parent " + parent.SafeDisplayName);
								}
							} // while (parentPropertyDefinitionIterator.HasNext())
							
							parent = parent.Specializes;
						} // while (parent != null)
					} // Property Definition for parent is Defined or Inherited check
					
					// A Property Definition whose name matches no constant in the IDs class is an
					// inconsistency. Without this, CommitPropertyIds would link the definition to
					// a null Property ID.
					SpcfPropertyId propertyId = mValidatedPropertyIds.GetItem(propertyDefinitionName);
							
					if (propertyId == null)
					{
						throw new SpcfMetadataInconsistencyException(SafeDisplayName + 
							" has Property Definition '" + propertyDefinition.Name + 
							"' that has no corresponding Property ID");
					}
					
					// Each ID's default value must be acceptable to its definition. The flag
					// properties default to false and all others to null, per DefaultValue below.
					propertyDefinition.AssertValidValue(propertyId.DefaultValue);

					propertyDefinitions.Add(propertyId, propertyDefinition);
				} // while (iterator.HasNext())
				
				// Check that each Property ID has a matching Property Definition
				if (mValidatedPropertyIds.Size != propertyDefinitions.Size)
				{
					ISpcfIterator<SpcfPair<String, SpcfPropertyId>> pidIterator = mValidatedPropertyIds.Iterator;

					// Decides between the singular and plural message wording. Every Property
					// Definition was matched to a Property ID, so the gap in sizes is the number
					// of unmatched IDs. For example, 5 IDs and 3 definitions gives 5 > 4, which is
					// plural. 4 IDs and 3 definitions gives 4 > 4, which is false, so exactly one
					// ID is listed.
					bool multiple = mValidatedPropertyIds.Size > propertyDefinitions.Size + 1;
					
					SpcfStringBuilder sb = null;
						
					if (multiple)
					{
						sb = SpcfStringBuilder.CreateInstance(SafeDisplayName + " has no matching Property Definitions for Property IDs: ");
					}
					else
					{
						sb = SpcfStringBuilder.CreateInstance(SafeDisplayName + " has no matching Property Definition for Property ID ");
					}
					
					bool first = true;
					
					// Loop through each Property Id
					while (pidIterator.HasNext()) 
					{
						SpcfPair<String, SpcfPropertyId> pair = pidIterator.Next();
						
						SpcfPropertyId propertyId = pair.ValueItem;

						// Only IDs with no definition are listed. IDs that were matched are
						// skipped without adding a separator.
						if (!propertyDefinitions.ContainsKey(propertyId))
						{
							// The comma separator is only used in the plural form. The singular
							// form appends exactly one quoted name.
							if (multiple) 
							{
								if (first)
								{
									first = false;
								}
								else
								{
									sb.Append(", ");
								}
							}
							
							sb.Append("'" + propertyId.PropertyIdName + "'");
						}		
					} // while (pidIterator.HasNext()) 
					
					throw new SpcfMetadataInconsistencyException(sb.ToString());
				} // if there is no matching Property Definition for each Property ID
	
				// This flag is only set when every check above has passed. Any exception leaves
				// the type unvalidated, so CommitPropertyIds refuses to run.
				mArePropertyIdsValidated = true;
			}

		} // ValidatePropertyIds method
		
		
		/// <summary>
		/// Commits Property Ids for this Entity Type and sets the Property Definitions.
		/// <para>
		/// @precondition: Property Ids will not be set idempotently, so they should only be re-initialized to null if they are known to have
		/// been initialized to the default.  This behavior is desired so that a fail-fast error will upon double Entity Instantiation if the 
		/// Property Ids are not managed correctly, which they should be.
		/// </para>
		/// </summary>
		/// <exception cref="SpcfAlreadyInitializedException"> if the Property Ids are already initialized.</exception>
		/// <exception cref="SpcfNotInitializedException"> if the Property Ids are not validated to be initialized.</exception>
		internal virtual void CommitPropertyIds()
		{
			// Commit runs once. After it, the validation map has been dropped, so a second run
			// would have nothing to link against.
			if (mArePropertyIdsInitialized)
			{
				throw new SpcfAlreadyInitializedException(SafeDisplayNameSuffixed + "Property IDs", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			
			if (!mArePropertyIdsValidated)
			{
				throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Property IDs", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			
			// Loop through each Property Definition
			ISpcfIterator<SpcfPropertyDefinition> propertyDefinitionIterator = PropertyDefinitions.Iterator;

			while (propertyDefinitionIterator.HasNext()) 
			{
				SpcfPropertyDefinition propertyDefinition = propertyDefinitionIterator.Next();
				
				// Set Property ID of Property Definition
				SpcfPropertyId propertyId = mValidatedPropertyIds.GetItem(propertyDefinition.Name);
				
				propertyDefinition.PropertyId = propertyId;
				
				// Set Property Definition of Property ID
				propertyId.PropertyDefinition = propertyDefinition;
				
			} // PropertyDefinition for each Property Id of Entity
			
			// The map is only scaffolding for validation and commit. It is emptied and released
			// once the links exist, and it is null from here on.
			mValidatedPropertyIds.Clear();

			mValidatedPropertyIds = null;
			
			mArePropertyIdsInitialized = true;
		
		} // CommitPropertyIds method
		
		/// <summary>
		/// Returns indicator of whether this Entity Type instance defines freestanding Dynamic Entity instances or not.
		/// <para>
		/// @returns <code>true</code> if and only if this Entity Type instance is instance of <code>DynamicEntityType</code>.
		/// </para>
		/// </summary>
		public override bool DefinesFreestandingDynamicEntities()
		{
			return false; // Not a DynamicEntityType instance, definitely doesn't define dynamic entities
		}
		
		public override bool IsCustomization()
		{
			// Not a DynamicEntityType instance, definitely isn't a customization
			return false;
		}

		/// <summary>
		/// Returns versioned type of this entity type.
		/// </summary>
		/// <returns>Versioned type of this entity type.</returns>
		public override String MinorVersionedTypeName()
		{
			// A static type has no versions, so the versioned and unversioned names are both the
			// Type String.
			return TypeString;
		}

		// Under this point should be only abstract method implementations, property get/set methods, and inner authority classes and entities

		internal override String SafeDisplayName
		{
			get 
			{
				// This never forces the debug ID, so it is shown only when one is set.
				return GetSafeDisplayName(false);
			}
		}
		
		/// <summary>
		/// Type string that uniquely identifies this Entity Type.
		/// </summary>
		public override String TypeString
		{
			get 
			{
				// The getter asserts the property was not skipped during load. RawTypeString
				// returns the field without that check.
				EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.TypeString);

				return mTypeString;
			}
			
			internal set 
			{  
				AssertModifiable("Type String");
				
				// Setting the same value again is allowed, so loading the same row twice is
				// harmless. Changing a set value, or clearing it with null, throws instead. The
				// comparison is ordinal, so case differences count as a change.
				if (mTypeString != null) 
				{ 
					if (value == null)
					{
						throw new SpcfArgumentNullException("typeString", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
					}
					else if (string.CompareOrdinal(mTypeString, value) != 0)
					{
						throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Type String", mTypeString, value);
					}
				}
				
				mTypeString = value; 
				EntityCommon.TrackQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.TypeString);
			}
		}

		/// <summary>
		/// Returns <code>null</code> if Type String has not been set, or the Type String if it has.
		/// </summary>
		/// <returns><code>null</code> if Type String has not been set, or the Type String if it has.</returns>
		internal override String RawTypeString 
		{
			get 
			{
				return mTypeString;
			}
		}

		/// <summary>AssemblyName - Gets the name of the Assembly of the DLL module of Entity Type information that is not whitespace delimited.</summary>
		public override String AssemblyName
		{
			get 
			{ 
				if (!IsTypeStringValidated())
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Assembly Name", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mAssemblyName;
			}
		}
		
		/// <summary>Simple Model Name</summary>
		public override String SimpleModelName
		{
			get 
			{ 
				if (!IsTypeStringValidated())
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Simple Model Name", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mSimpleModelName;
			}
		}
		
		/// <summary>Full Model Name</summary>
		public override String FullModelName
		{
			get 
			{ 
				if (!IsTypeStringValidated())
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Full Model Name", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mFullModelName;
			}
		}
		
		/// <summary>
		/// Model alias for this Entity Type.
		/// </summary>
		public override String ModelAlias 
		{
			get 
			{
				EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.ModelAlias);

				return mModelAlias;
			}
			
			internal set
			{  
				AssertModifiable("Model Alias");
				
				// This follows the same set-once rule as Type String. A repeat with an equal value
				// passes, but a different or null value after one has been set throws.
				if (mModelAlias != null) 
				{ 
					if (value == null)
					{
						throw new SpcfArgumentNullException("modelAlias", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
					}
					else if (string.CompareOrdinal(mModelAlias, value) != 0)
					{
						throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Model Alias", mModelAlias, value);
					}
				}
				
				mModelAlias = value; 

				EntityCommon.TrackQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.ModelAlias);
			}
		}
		
		internal virtual String ModelAliasUnchecked
		{			
			get 
			{
				return mModelAlias;
			}
		}
		
		/// <summary>
		/// Unambiguous extension name by which an extension of this Entity Type can be referred to in identifiers with only one segment.
		/// <para>
		/// This value is created from the <code>ModelAlias</code> property, or from the <code>SimpleModelName</code> property if the 
		/// <code>ModelAlias</code> property is <code>null</code>, together with the simple type name.  It is <code>null</code> if this 
		/// Entity Type is not an extension.
		/// </para>
		/// <para>
		/// @preCondition: Model alias must be validated, or a <code>SpcfNotInitializedException</code> exception will be thrown.
		/// </para>
		/// </summary>
		public virtual String UnambiguousExtensionName 
		{
			get 
			{
				// This throws until alias validation runs. After that it returns null for
				// non-extensions.
				if (!mIsModelAliasValidated)
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Model Alias", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mUnambiguousExtensionName;
			}
		}

		/// <summary>
		/// Returns actual type, which will be derived from the Type String.
		/// </summary>
		/// <returns>Actual type</returns>
		public override Type ActualType 
		{
			get 
			{ 
				if (mActualType == null)
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Actual Type", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mActualType;
			} 
		}
		
		/// <summary>
		/// Returns actual specialized type, which will be derived from the Type String of the Entity Type that this Entity Type specializes.
		/// </summary>
		/// <returns>Actual type or null</returns>
		public override Type ActualSpecializedType 
		{
			get 
			{ 
				// The resolved flag separates "none" (null) from "not yet resolved", which throws.
				if (!mIsActualSpecializedTypeResolved) 
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Actual Specialized Type", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mActualSpecializedType;
			} 
		}
		
		public override SpcfEntityType FirstNonDynamicSpecializedType 
		{
			get 
			{
				// A static type is its own first non-dynamic specialized type.
				return this;
			}
		}
		
		/// <summary>
		///Allow Specialization allows an Entity Type to be used as a specialized Entity Type in the Entity Type hierarchy.
		///An Entity of this Entity Type must not be included as the specialized Entity Type of another other
		///Entity Type if this property has a value of <code>false</code>. Calling Allow Specialization is required.
		/// </summary>
		public override bool AllowSpecialization 
		{
			get 
			{ 
				EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.AllowSpecialization);

				return mAllowSpecialization;
			}
			
			internal set 
			{  
				AssertModifiable("Allow Specialization");
				SpcfEntityCommon entityCommon = EntityCommon;

				// A bool cannot show "unset", so the tracker records whether the value was
				// explicitly set. A repeat with the same value is allowed, while a conflicting one
				// throws, even when the earlier value was the default false.
				if (entityCommon.IsQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.AllowSpecialization) && value != mAllowSpecialization)
				{
					throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Allow Specialization", mAllowSpecialization, value);
				}
				mAllowSpecialization = value; entityCommon.TrackQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.AllowSpecialization);
			}
		}
				
		public override bool AllowExtension 
		{
			get 
			{ 
				EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.AllowExtension);

				return mAllowExtension;
			}
			
			internal set 
			{  
				AssertModifiable("Allow Extension");
				SpcfEntityCommon entityCommon = EntityCommon;
				
				// This follows the same set-once rule as Allow Specialization, using the tracker
				// to tell the default false from an explicit false.
				if (entityCommon.IsQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.AllowExtension) && value != mAllowExtension)
				{
					throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Allow Extension", mAllowExtension, value);
				}
				mAllowExtension = value; entityCommon.TrackQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.AllowExtension);
			}
		}

		/// <summary>
		/// Type string of Extended Entity Type.
		/// <para>
		/// This is the Type String of the Entity Type to which this Entity Type has extends extension (is an extension of instances
		/// of the referenced Entity Type), or <code>null</code> if the type is a base type and is not an extension.
		/// </para>
		/// <para>
		/// This is a read/write property, i.e. it will be set during SPCF meta-metamodel load, so the setter should not be used directly.
		/// </para>
		/// </summary>
		public virtual String ExtendsTypeString 
		{
			get 
			{ 				
				EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.ExtendsTypeString);

				return mExtendsTypeString;
			}
			internal set
			{  
				AssertModifiable("Extends Type String");
				// This follows the same set-once rule. An equal repeat passes, but a different or
				// null value after one has been set throws.
				if (mExtendsTypeString != null) 
				{ 
					if (value == null)
					{
						throw new SpcfArgumentNullException("extendsTypeString", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
					}
					else if (string.CompareOrdinal(mExtendsTypeString, value) != 0)
					{
						throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Extends Type String", mExtendsTypeString, value);
					}
				}
				
				mExtendsTypeString = value; 
				// The extension flag is derived from the setter and only ever becomes true. Once a
				// non-null value is stored, the checks above forbid setting null or a different
				// string, so the flag cannot drift from the string. Setting null on an unset
				// property leaves the type a non-extension.
				if (value != null) 
				{
					mIsExtension = true;
				}
				EntityCommon.TrackQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.ExtendsTypeString);
			}
		}
		
		/// <summary>
		/// Returns <code>null</code> if Extended Type String has not been set, or the Extended Type String if it has.
		/// </summary>
		/// <returns><code>null</code> if Extended Type String has not been set, or the Extended Type String if it has.</returns>
		internal override String RawExtendsTypeString 
		{
			get 
			{
				return mExtendsTypeString;
			}
		}
		
		/// <summary>
		/// Returns simple model name of Entity Type that is extended by instances of this Entity Type.
		/// </summary>
		/// <returns>Simple model name of Entity Type that is extended by instances of this Entity Type</returns>
		public virtual String ExtendsSimpleModelName 
		{
			get 
			{ 
				if (!mIsExtendsTypeStringValidated)
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Extends Simple Model Name", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mExtendsSimpleModelName;
			}
		}
		
		/// <summary>
		/// Returns full model name of Entity Type that is extended by instances of this Entity Type.
		/// </summary>
		/// <returns>Full model name of Entity Type that is extended by instances of this Entity Type</returns>
		public virtual String ExtendsFullModelName 
		{
			get 
			{ 
				if (!mIsExtendsTypeStringValidated)
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Extends Full Model Name", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mExtendsFullModelName;
			}
		}
		
		/// <summary>
		/// Returns assembly name of Entity Type that is extended by instances of this Entity Type.
		/// </summary>
		/// <returns>Assembly name Entity Type that is extended by instances of this Entity Type</returns>
		public virtual String ExtendsAssemblyName 
		{
			get 
			{ 
				if (!mIsExtendsTypeStringValidated)
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Extends Assembly Name", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mExtendsAssemblyName;
			}
		}
		
		/// <summary>
		/// Returns extended Entity Type.
		/// </summary>
		/// <returns>Extended Entity Type or <code>null</code> if none</returns>
		public override SpcfEntityType Extends 
		{
			get 
			{ 
				return mExtends;
			}
			
			internal set
			{
				// Null is rejected before the modifiability check. A null argument fails the same
				// way whether or not the type is still modifiable.
				if (value == null)
				{
					throw new SpcfArgumentNullException("extendedEntityType", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}

				AssertModifiable("Extends");
				if (mExtends != null)
				{
					throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Extended Entity Type", mExtends, value);
				}
				
				// Both type strings must have been validated first, because the base-type
				// comparison below reads them.
				if (!mIsExtendsTypeStringValidated)
				{
					throw new SpcfNotInitializedException("Cannot set extended " + value.SafeDisplayName + "' in " + SafeDisplayName + " that has unvalidated extends type string");
				}
				else if (!value.IsTypeStringValidated())
				{
					throw new SpcfNotInitializedException("Cannot set extended " + value.SafeDisplayName + "' with unvalidated type string in " + SafeDisplayName);
				}

				if (!IsExtension())
				{
					throw new SpcfModelConstraintException("Cannot set extended " + value.SafeDisplayName + " in " + SafeDisplayName + " that is not an Extension");
				}
				
				// Extension chains are limited to one level, so an extension cannot be extended.
				if (value.IsExtension())
				{
					throw new SpcfModelConstraintException("Extending " + SafeDisplayName + " cannot extend Entity Type '"
						+ value.SafeDisplayName + "' because extended Entity Type is also an Extension");
				}
				
				if (!value.AllowsExtension())
				{
					throw new SpcfModelConstraintException(SafeDisplayName + " cannot extend " + value.SafeDisplayName + " because it does not allow extension");
				}

				// Only the base part of the two type strings has to match. A mismatch means the
				// object passed in is not the type named by ExtendsTypeString.
				if (!SpcfEntityNamesAndTypes.AreSameBaseTypeStrings(mExtendsTypeString, value.TypeString))
				{
					// validates that the extended Entity Type matches the extends type string of this Entity Type
					throw new SpcfModelConstraintException("Cannot set extended " + value.SafeDisplayName + " in extending " + 
						SafeDisplayName + " that extends  '" + mExtendsTypeString + "'");
				}

				// find the single non-relation Property Definition whose type is the type of the extended Entity Type; it is 
				// the special Property Definition that points from the extending Entity Type to the extended Entity Type.

				ISpcfIterator<SpcfPropertyDefinition> iterator = PropertyDefinitions.Iterator;

				// Loop through each Property Definition of extending Entity Type
				while (iterator.HasNext()) 
				{
					SpcfPropertyDefinition propertyDefinition = iterator.Next();
					
					// Relation properties of the extended type are skipped. Exactly one
					// non-relation property of that type must exist, and the loop runs to the end
					// so that a second one is detected rather than silently ignored.
					if (SpcfEntityNamesAndTypes.AreSameBaseTypeStrings(propertyDefinition.TypeString, value.TypeString))
					{
						if (!propertyDefinition.IsRelation())
						{
							if (mExtendsPropertyDefinition != null)
							{
								throw new SpcfMetadataInconsistencyException("Extending " + SafeDisplayName + 
									" defines more than one Property Definition of type '" + value.SafeDisplayName + 
									", so it is not possible to determine which one is supposed to point to extended " + value.SafeDisplayName);
							}
							
							mExtendsPropertyDefinition = propertyDefinition;
							// This marks the chosen definition as the special link to the extended
							// type.
							propertyDefinition.SetExtendsPropertyDefinition();
						}
					}
				}

				// Zero matching non-relation properties is as fatal as two. An extension must
				// carry exactly one link property to its extended type.
				if (mExtendsPropertyDefinition == null)
				{
					throw new SpcfMetadataInconsistencyException("Extending " + SafeDisplayName + 
						" does not define special Property Definition of type '" + value.SafeDisplayName + 
						" that is supposed to point to extended Entity Type");
				}

				// mExtends is assigned only after every check passes, so a failed call leaves
				// Extends null. ResolveActualExtendedType depends on it being set.
				mExtends = value;
			}
		}
		
		/// <summary>
		/// Actual Java type corresponding to Entity Type to which instances of this Entity Type (are being extended by. 
		/// <para>
		/// If this is a Dynamic Entity Type instance, then the actual extended Java type is <code>DynamicEntity</code>.
		/// </para>
		/// </summary>
		/// <returns>Actual Java type corresponding to Entity Type to which instances of this Entity Type (are being extended by or <code>null</code> if none.</returns>
		public virtual Type ActualExtendedType 
		{
			get 
			{ 
				// The resolved flag separates "not an extension" (null) from "not yet resolved",
				// which throws.
				if (!mIsActualExtendedTypeResolved)
				{
					throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Actual Extended Type", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				return mActualExtendedType;
			}
		}          
		
		/// <summary>
		/// Get the special Property Definition that points to the Entity Type to which instances of this Entity Type are being extended by, 
		/// if there is one, or <code>null</code> if there isn't one.
		/// </summary>
		/// <returns>Special Property Definition that points to the extending Entity Type or <code>null</code> if there isn't one</returns>
		public override SpcfPropertyDefinition ExtendsPropertyDefinition 
		{
			get 
			{ 
				return mExtendsPropertyDefinition;
			}
		}

		/// <summary>
		/// Property for maintaining the Extending Type Index metamodel property.
		/// <para>
		/// @preconditions: Extending Type Index must not already be set, an </code>SpcfPropertyAlreadySetException</code> exception will be thrown.  This property must be set to -1 by default.
		/// </para>
		/// </summary>
		internal virtual int ExtendingTypeIndex 
		{
			set 
			{   
				AssertModifiable("Extending Type Index");

				// The value -1 is reserved to mean "no extending type", so it cannot be set here.
				// Once an index is set it cannot be cleared back to -1.
				if (value < 0)
				{
					throw new SpcfArgumentOutOfRangeException(SafeDisplayNameSuffixed + "Extending Type Index", "less than zero", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}
				
				// An index of 0 or more is set-once. An equal repeat passes, while a different
				// index throws.
				if (mExtendingTypeIndex > -1 && value != mExtendingTypeIndex) 
				{
					throw new SpcfPropertyAlreadySetException("Extending Type Index");
				}

				mExtendingTypeIndex = value; 
			}
			get 
			{ 
				return  mExtendingTypeIndex;
			}
		}
		
		/// <summary>
		/// Allow Customization allows an Entity Type to be extended by Identifier Customizations in the Entity Type hierarchy.
		/// <para>
		/// <code>AllowCustomization</code> value of <code>false</code> should have no effect unless <code>AllowExtension</code> value 
		/// is <code>true</code>, because if it is allowed to be extended by third-party customizations, then is must be done 
		/// so by mapping these third-party customizations to their own own Entity Type Extension relationship tables.
		/// </para>
		/// </summary>
		public override bool AllowCustomization 
		{
			get 
			{ 
				EntityCommon.AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityTypePropertyId.AllowCustomization);

				return mAllowCustomization;
			}
			
			internal set 
			{  
				AssertModifiable("Allow Customization");
				SpcfEntityCommon entityCommon = EntityCommon;

				// This follows the same set-once rule as Allow Specialization, using the tracker
				// to tell the default false from an explicit false.
				if (entityCommon.IsQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.AllowCustomization) && value != mAllowCustomization)
				{
					throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Allow Customization", mAllowCustomization, value);
				}
				mAllowCustomization = value; entityCommon.TrackQueryableMetamodelPropertySet(SpcfEntityTypePropertyId.AllowCustomization);
			}
		}
		
		/// <summary>
		/// Returns simple model name of Entity Type that is customized by instances of this Entity Type.
		/// </summary>
		/// <returns>Simple model name of Entity Type that is customized by instances of this Entity Type, or <c>null</c> because static Entity Types do not customize other Entity Types</returns>
		public override String CustomizesSimpleModelName 
		{
			get 
			{ 
				// Static Entity Types do not customize other Entity Types
				return null;
			}
		}
		
		/// <summary>
		/// Returns full model name of Entity Type that is customized by instances of this Entity Type.
		/// </summary>
		/// <returns>Full model name of Entity Type that is customized by instances of this Entity Type, or <c>null</c> because static Entity Types do not customize other Entity Types</returns>
		public override String CustomizesFullModelName 
		{
			get 
			{ 
				// Static Entity Types do not customize other Entity Types
				return null;
			}
		}
		
		/// <summary>
		/// Returns assembly name of Entity Type that is customized by instances of this Entity Type.
		/// </summary>
		/// <returns>Assembly name Entity Type that is customized by instances of this Entity Type, or <c>null</c> because static Entity Types do not customize other Entity Types</returns>
		public override String CustomizesAssemblyName 
		{
			get 
			{ 
				// Static Entity Types do not customize other Entity Types
				return null; 
			}
		}
		
		/// <summary>
		/// Actual Java type corresponding to Entity Type to which instances of this Entity Type (are being customized by. 
		/// <para>
		/// If this is a static Entity Type instance, then the actual customized Java type is <code>null</code> because Static 
		/// Entity Types do not customize other Entity Types.
		/// </para>
		/// </summary>
		/// <returns><code>null</code>, since this is a Static Entity Type that does not customize other Entity Types</returns>
		public override Type ActualCustomizedType 
		{
			get 
			{ 
				// Static Entity Types do not customize other Entity Types
				return null; 
			}
		}

		/// <summary>
		/// Returns customized Entity Type.
		/// </summary>
		/// <returns><code>null</code>, because static Entity Types do not customize other Entity Types</returns>
		public override SpcfEntityType Customizes 
		{
			get 
			{ 
				// Static Entity Types do not customize other Entity Types
				return null; 
			}
			
			internal set
			{
				// Static types never customize. Any attempt to set this throws, and it reads
				// value, so a null argument fails before the intended message is built.
				throw new SpcfModelConstraintException("Cannot set customized " + value.SafeDisplayName + " in non-dynamic " + SafeDisplayName);
			}
		}
		
		/// <summary>Model Name</summary>
		public override String ModelName
		{
			get 
			{ 
				return FullModelName;
			}
			
			internal set 
			{  
				// Model name, version and minor version are fixed for static types. Setting any of
				// them throws.
				throw new SpcfModelConstraintException("Cannot set model name in non-dynamic " + SafeDisplayName);
			}
		}
		
		/// <summary>Model Version</summary>
		public override int ModelVersion
		{
			get 
			{ 
				// Static types have no model versioning, so the version is always 0.
				return 0;
			}
			
			internal set 
			{  
				throw new SpcfModelConstraintException("Cannot set model version in non-dynamic " + SafeDisplayName);
			}
		}
		
		/// <summary>Minor Version</summary>
		public override int MinorVersion
		{
			get 
			{ 
				return 0;
			}
			
			internal set 
			{  
				throw new SpcfModelConstraintException("Cannot set minor version in non-dynamic " + SafeDisplayName);
			}
		}

		/// <summary>
		/// Unversioned type string of this <code>SpcfEntityType</code> instance.
		/// </summary>
		public override String UnversionedTypeString
		{
			get 
			{
				return TypeString;
			}
		}

		/// <summary>
		///	Create an enumeration list of Entity Type Property Ids.
		///	<para>
		///	The Entity Type Property IDs are appended to list of IDs in superclass Entity.
		///	</para>
		/// </summary>
		public sealed class SpcfEntityTypePropertyId : SpcfPropertyId
		{
			/// <summary>
			/// Constants
			/// </summary>
			public static readonly SpcfEntityTypePropertyId AllowCustomization = new SpcfEntityTypePropertyId("AllowCustomization", SpcfEntity.SpcfEntityPropertyId.TotalProperties);
			/// <summary>
			/// Indices continue from the last Entity Property ID, one per constant in name order.
			/// For example, if the Entity total were 10, AllowCustomization would be 10, TypeString
			/// 18 and TotalProperties 19. Adding a constant means renumbering the ones after it and
			/// raising TotalProperties.
			/// </summary>
			public static readonly SpcfEntityTypePropertyId AllowDynamicSpecialization = new SpcfEntityTypePropertyId("AllowDynamicSpecialization", SpcfEntity.SpcfEntityPropertyId.TotalProperties + 1);
			public static readonly SpcfEntityTypePropertyId AllowExtension = new SpcfEntityTypePropertyId("AllowExtension", SpcfEntity.SpcfEntityPropertyId.TotalProperties + 2);
			public static readonly SpcfEntityTypePropertyId AllowSpecialization = new SpcfEntityTypePropertyId("AllowSpecialization", SpcfEntity.SpcfEntityPropertyId.TotalProperties + 3);
			public static readonly SpcfEntityTypePropertyId ExtendsTypeString = new SpcfEntityTypePropertyId("ExtendsTypeString", SpcfEntity.SpcfEntityPropertyId.TotalProperties + 4);
			public static readonly SpcfEntityTypePropertyId ModelAlias = new SpcfEntityTypePropertyId("ModelAlias", SpcfEntity.SpcfEntityPropertyId.TotalProperties + 5);
			public static readonly SpcfEntityTypePropertyId PropertyDefinitions = new SpcfEntityTypePropertyId("PropertyDefinitions",SpcfEntity.SpcfEntityPropertyId.TotalProperties + 6);
			public static readonly SpcfEntityTypePropertyId SpecializesTypeString = new SpcfEntityTypePropertyId("SpecializesTypeString", SpcfEntity.SpcfEntityPropertyId.TotalProperties + 7);
			public static readonly SpcfEntityTypePropertyId TypeString = new SpcfEntityTypePropertyId("TypeString", SpcfEntity.SpcfEntityPropertyId.TotalProperties + 8);

			/// <summary>
			/// Total number of properties in enumeration, which therefore must also be the index of the next available property that can be added to enumeration.
			/// </summary>
			internal static readonly int TotalProperties = SpcfEntity.SpcfEntityPropertyId.TotalProperties + 9;

			/// <summary>
			/// Constructor to create enumeration value with basic information given.
			/// </summary>
			/// <param name="name">Name of property</param>
			/// <param name="propertyIndex">Property index in enumeration</param>
			private SpcfEntityTypePropertyId(String name, int propertyIndex) : 
				base(typeof(SpcfEntityTypePropertyId), name)
			{
				// The index is fixed at construction. MetamodelPropertyIndex returns it unchanged.
				mPropertyIndex = propertyIndex;
			}
			
			/// <summary>
			/// Index of ID in metamodel.
			/// <para>
			/// This is the same as the indexer value.
			/// </para>
			/// </summary>
			internal sealed override int MetamodelPropertyIndex 
			{
				get 
				{
					return mPropertyIndex;
				}
			}
			
			/// <summary>Mutable bit field of metamodel property index.</summary>
			private int mPropertyIndex = -1;
			
			/// <summary>
			/// Read-only default value of entity type property ID in metamodel.
			/// <para>
			/// The value is <code>false</code> is enumerations that represent booleans, else <code>null</code>.
			/// </para>
			/// <para>
			/// This value is used to skip Query Metamodel Property Value comparisons between deserialized Queryable 
			/// Metamodel Properties and Type-Safe Queryable Metamodel Properties.  The deserialized are loaded into
			/// Entity Type definitions that start out as uninitialized and therefore will have default Property Values
			/// that are the same as the Property ID default values, and will be compared with matching Property IDs
			/// in Type-Safe Property IDs.
			/// </para>
			/// </summary>
			public override object DefaultValue
			{
				get 
				{
					// These four boolean metamodel properties default to false and every other one
					// to null. Because uninitialized loaded types hold these same defaults,
					// comparisons against them can be skipped. A new boolean Property ID must be
					// added to this list.
					if (this == AllowSpecialization || this == AllowDynamicSpecialization ||
						this == AllowExtension || 
						this == AllowCustomization)
					{
						return false;
					}
					else
					{
						return null;
					}
				}
			}
	
		} // SpcfEntityTypePropertyId enum	
	}
}
