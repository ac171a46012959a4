/*
 * Keeps the per-instance state behind an entity: its resolved type, value slots, extension links
 * and admin fields such as ID, realm, creator, modifier, dates and version. Reads and writes
 * arrive by name, ID or definition, are routed to the entity that holds the property (this one, an
 * extension, or the extended entity), and land in an object array whose layout matches a two-bank
 * bit set on the owning entity, the first bank for values set while loading and the second for
 * later changes. Two shared delegates must be installed first, and loaders bracket population with
 * SetIsLoading and SetWasLoaded.
 */
using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability.Reflect;
using Intuit.Jalrato.Foundations.Portability.Util;
using Intuit.Jalrato.Foundations.Primary.ExceptionHandling.Exceptions;
using Intuit.Jalrato.Foundations.Primary.Logging;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using static Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfEntity;
using static Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfEntityEnumerations;
using static Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfEntityNamesAndTypes;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	public sealed class SpcfEntityCommon
	{

		#region initialization

		/* Realm ID to use for VPD support when VPD is not configured in the application */
		private const int      sVpdDefaultRealmId    = -1;

		/* Version To Use To tell a given object is new */
		private const long     NewVersion            = -1;

		/// <summary>
		/// Process-wide bridge used to resolve entity types, find the actual runtime type behind a
		/// proxy, and tell whether a proxy is initialized. Every instance reads it through
		/// MetadataAccessDelegate, which throws until it has been installed.
		/// </summary>
		private static SpcfMetadataAccessBridge  sMetadataAccessDelegate;

		/// <summary>
		/// Process-wide hook that runs property change, read and calculation logic. It can be
		/// installed only once, and ExecuteDelegatedPropertyLogic cannot be switched on while it is
		/// missing.
		/// </summary>
		private static ISpcfPropertyLogicDelegate  sPropertyLogicDelegate;

		/// <summary>
		/// Installs or replaces the shared bridge. A null argument is rejected by the validator
		/// before the static field is assigned, so any previously installed bridge stays in place.
		/// </summary>
		internal static void  InitializeMetadataAccessDelegate(SpcfMetadataAccessBridge  metadataAccessDelegate)
		{
			SpcfParamValidator.CheckIsNotNull(metadataAccessDelegate, "metadataAccessDelegate", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			sMetadataAccessDelegate = metadataAccessDelegate;
		}

		internal static bool  IsMetadataAccessDelegateSet()
		{
			return sMetadataAccessDelegate != null;
		}

		/// <summary>
		/// Reports false rather than throwing when no bridge is installed, so
		/// InitializeInstanceDefinition can probe readiness and skip type resolution instead of
		/// failing.
		/// </summary>
		internal static bool  IsMetadataInitialized()
		{
			if (sMetadataAccessDelegate == null)
				return false;

			return sMetadataAccessDelegate.IsMetadataInitialized();
		}

		/// <summary>
		/// The first non-null delegate wins: a second call leaves the installed delegate in place
		/// and returns false, so a caller can tell whether its delegate is the active one.
		/// </summary>
		internal static bool  InitializePropertyLogicDelegate(ISpcfPropertyLogicDelegate  propertyLogicDelegate)
		{
			SpcfParamValidator.CheckIsNotNull(propertyLogicDelegate, "propertyLogicDelegate", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			if (sPropertyLogicDelegate != null)
				return false;

			sPropertyLogicDelegate = propertyLogicDelegate;
			return true;
		}

		internal static bool  IsPropertyLogicDelegateSet()
		{
			return sPropertyLogicDelegate != null;
		}

		/// <summary>
		/// Filled lazily by the TempId getter with a random unique ID string; it can also be
		/// assigned directly through the setter.
		/// </summary>
		private string                           mTemporaryUniqueId;

		private string                           mDebugId;

		/// <summary>
		/// The entity whose state this object carries. It is set once through OwningEntity and is
		/// where all bits are stored, notifications are sent and the runtime type is taken from.
		/// </summary>
		private SpcfEntity                       mOwningEntity;

		/// <summary>
		/// Either the entity's own type or a dynamic specialization of it. It stays null until
		/// InitializeInstanceDefinition resolves it, which InstanceDefinition, Objects and the bit
		/// helpers trigger on first use.
		/// </summary>
		private SpcfAbstractEntityType           mInstanceDefinition;

		private SpcfUniqueId                     mDynamicSpecializationTypeId;

		/// <summary>
		/// Value slots laid out as standard properties, then custom fields, then dynamic
		/// specialization properties, then one slot per extending type. The offsets of each region
		/// come from the count fields below.
		/// </summary>
		private object[]                         mObjects;

		/// <summary>
		/// Standard properties that own a value slot. It equals the closure size minus
		/// mAdditionalStandardPropertiesCount, because those admin properties have bits but keep
		/// their values in dedicated fields.
		/// </summary>
		private int                              mStandardPropertiesCount;

		/// <summary>
		/// Bits reserved after the standard properties for the common admin properties, plus one
		/// more when the entity's type is an Extension, covering the property that points at the
		/// extended entity.
		/// </summary>
		private int                              mAdditionalStandardPropertiesCount;

		private int                              mCustomFieldsCount;

		private int                              mDynamicSpecializationPropertiesCount;

		/// <summary>
		/// Extra bits requested after both banks in InitializeBitsAndObjects; the total bit count
		/// asked of the owning entity is twice HighBankBitsOffset plus this value.
		/// </summary>
		private int                              mBooleansCount;

		/// <summary>
		/// True between SetIsLoading and SetWasLoaded. While it is true, the admin setters skip
		/// their consistency checks, bits go to the first bank, nothing is marked dirty, and
		/// extensions are not created on demand.
		/// </summary>
		private bool                             mIsLoading;

		private bool                             mIsDirty;

		/// <summary>
		/// When enabled, every change tracked after load also raises mIsDirtyInScope, giving
		/// callers a dirty flag they can reset on its own without touching mIsDirty.
		/// </summary>
		private bool                             mTrackDirtyInScope;

		private bool                             mIsDirtyInScope;

		private bool                             mWasLoaded;

		/// <summary>
		/// Set by SetWasPartiallyLoaded. Afterwards any property whose first-bank bit is clear
		/// counts as skipped, and reading or writing it throws SpcfPartialLoadException.
		/// </summary>
		private bool                             mWasPartiallyLoaded;

		private SpcfUniqueId                     mUniqueId;

		/// <summary>
		/// Records whether RealmId was ever assigned, since mRealmId starts at the default realm ID
		/// and that value alone cannot show it.
		/// </summary>
		private bool                             mIsRealmIdSet;

		private string                           mCreatorId;

		private SpcfCalendar                     mCreatedDate;

		private string                           mModifierId;

		private SpcfCalendar                     mModifiedDate;

		private bool                             mIsVersionSet;

		/// <summary>
		/// When true, writes and reads of non-dynamic properties go through PropertyLogicDelegate,
		/// with written values staged in mPropertiesMap until the delegate decides.
		/// </summary>
		private bool                             mExecuteDelegatedPropertyLogic;

		/// <summary>
		/// Created on demand by PropertiesMap. It holds values staged while delegated change logic
		/// runs, and values read or written before the metadata bridge exists.
		/// </summary>
		private SpcfHashMap<SpcfAbstractPropertyDefinition, object>  mPropertiesMap;

		/// <summary>
		/// Opaque data stored for custom specialization. When it implements
		/// ISpcfEntityDynamicValues and the bridge reports it uninitialized, a dynamic property
		/// read first asks it to restore the entity's dynamic values.
		/// </summary>
		private object                           mCustomSpecializationData;

		internal SpcfEntityCommon()
		{
		}

		/// <summary>
		/// Assigning through the OwningEntity setter rather than the field enforces non-null and
		/// set-once, and sizes the bits of metamodel entities.
		/// </summary>
		internal SpcfEntityCommon(SpcfEntity  owningEntity)
			:
			this()
		{
			OwningEntity = owningEntity;
		}

		#endregion initialization


		#region helper routines

		internal bool  IsDebugIdSet()
		{
			return mDebugId != null;
		}

		/// <summary>
		/// Builds a diagnostic description from raw fields and the unchecked accessors, so it is
		/// usable inside exception messages without raising partial-load errors. For example an
		/// entity with no ID, realm 7 and version 3 yields text such as "Entity, &lt;no unique
		/// ID&gt;, realm ID 7, ... version 3, ...". Passing forceDebugId creates and keeps a random
		/// debug ID when none exists.
		/// </summary>
		internal string  GetSafeDisplayName(bool  forceDebugId)
		{
			string result = "Entity";
			if (forceDebugId || IsDebugIdSet())
			{
				result += ", debug ID '" + DebugId + "'";
			}

			SpcfUniqueId id = mUniqueId;
			if (id != null)
			{
				result += ", unique ID '" + id.StandardFormatString + "'";
			}
			else
			{
				result += ", <no unique ID>";
			}

			if (IsRealmIdSet())
				result += ", realm ID " + RealmIdUnchecked;
			else
				result += ", <no realm ID>";

			string creatorId = CreatorIdUnchecked;
			if (creatorId != null)
			{
				result += ", creator ID '" + creatorId + "'";
			}
			else
			{
				result += ", <no creator ID>";
			}

			string modifierId = ModifierIdUnchecked;
			if (modifierId != null)
			{
				result += ", modifier ID '" + modifierId + "'";
			}
			else
			{
				result += ", <no modifier ID>";
			}

			if (IsVersionSet())
				result += ", version " + VersionUnchecked;
			else
				result += ", <no version>";

			// Reads the field rather than InstanceDefinition, so an unresolved entity falls back
			// to its runtime class name instead of triggering type resolution from inside a
			// message.
			SpcfAbstractEntityType instanceDefinition = mInstanceDefinition;
			if (instanceDefinition != null)
			{
				// A dynamic specialization is reported by its base type here and named separately
				// below.
				result += ", of type " + instanceDefinition.FirstNonDynamicSpecializedType.SafeDisplayName;
			}
			else
			{
				SpcfEntity owningEntity = mOwningEntity;
				if (owningEntity != null)
				{
					result += ", of type " + SpcfClass.CreateInstance(owningEntity.GetType()).FullName;
				}
				else
				{
					result += ", <no type>";
				}
			}

			if (instanceDefinition != null && instanceDefinition.IsDynamic())
			{
				result += ", dynamically specialized by " + instanceDefinition.SafeDisplayName;
			}

			return result;
		}

		internal string  GetSafeDisplayNameSuffixed(bool  forceDebugId)
		{
			return GetSafeDisplayName(forceDebugId) + ": ";
		}

	   /// <summary>
	   /// Renders one tab-indented "name: value" line for each property of the instance definition,
	   /// then for each dynamic property, with a single newline before the first. Admin and extends
	   /// properties are skipped, and unset ones show "&lt;not set&gt;". An empty string is
	   /// returned when no instance definition can be resolved.
	   /// </summary>
	   internal string  ToStringProperties()
		{
			SpcfAbstractEntityType instanceDefinition = InstanceDefinition;

			if (instanceDefinition == null)
				return "";

			SpcfStringBuilder result = SpcfStringBuilder.CreateInstance();
			ISpcfIterator<SpcfPropertyDefinition> it = instanceDefinition.PropertyDefinitionsClosure.Iterator;

			string NEW_LINE = SpcfSystem.NewLine;

			// Unmodifiable metamodel entities skip the proxy check below, so their values are
			// printed with ToString directly.
			bool isMutable = true;
			if (mOwningEntity.IsMetamodel())
			{
				if (mOwningEntity is SpcfAbstractEntityType)
				{
					SpcfAbstractEntityType type = (SpcfAbstractEntityType)mOwningEntity;
					if (type.IsUnmodifiable())
						isMutable = false;
				}
				else
				{
					SpcfAbstractPropertyDefinition property = (SpcfAbstractPropertyDefinition)mOwningEntity;
					if (property.IsUnmodifiable())
						isMutable = false;
				}
			}

			SpcfMetadataAccessBridge metadataAccessDelegate = MetadataAccessDelegate;

			// Starts true so exactly one newline is written before the first printed property, in
			// whichever loop reaches it first, and then stays false.
			bool hasPrinted = true;
			while (it.HasNext())
			{
				SpcfPropertyDefinition property = it.Next();

				if (property.IsAdminProperty() || property.IsExtendsPropertyDefinition())
					continue;

				if (hasPrinted)
				{
					result.Append(NEW_LINE);

					hasPrinted = false;
				}

				object value = null;
				string valueString = null;
				if ( ! IsPropertySetUnchecked(property, SpcfPropertySetTrackingMode.All))
				{
					valueString = "<not set>";
				}
				else
				{
					// GetPropertyImplementation can run delegated read or calculation logic, so
					// printing an entity can have the same side effects as reading its properties.
					value = GetPropertyImplementation(property);
					if (value == null)
					{
						valueString = "<null>";
					}
					else if (isMutable && ! metadataAccessDelegate.IsInitialized(value))
					{
						// A value the bridge reports as an uninitialized proxy is shown as a
						// placeholder instead of calling its ToString.
						valueString = "<uninitialized proxy>";
					}
					else
					{
						valueString = value.ToString();
					}
				}

				result.Append("\t" + SpcfEntityNamesAndTypes.PrettyPrint(property.LookupName) + ": " + valueString + NEW_LINE);
			}

			// Dynamic property values are printed without the proxy check applied to the regular
			// properties above.
			ISpcfIterator<SpcfDynamicPropertyDefinition> dynamicIt = instanceDefinition.DynamicPropertyDefinitionsClosure.Iterator;

			while (dynamicIt.HasNext())
			{
				if (hasPrinted)
				{
					result.Append(NEW_LINE);

					hasPrinted = false;
				}

				SpcfDynamicPropertyDefinition property = dynamicIt.Next();

				object value = null;
				string valueString = null;

				if ( ! IsPropertySetUnchecked(property, SpcfPropertySetTrackingMode.All))
				{
					valueString = "<not set>";
				}
				else
				{
					value = GetPropertyImplementation(property);
					if (value == null)
					{
						valueString = "<null>";
					}
					else
					{
						valueString = value.ToString();
					}
				}

				result.Append("\t" + SpcfEntityNamesAndTypes.PrettyPrint(property.LookupName) + ": " + valueString + NEW_LINE);
			}

			return result.ToString();
		}

		/// <summary>
		/// Forces a debug ID, so every printed instance carries a random identifier that stays the
		/// same across later prints of it.
		/// </summary>
		public override string  ToString()
		{
			return GetSafeDisplayNameSuffixed(true) + ToStringProperties();
		}

		#endregion helper routines


		#region local bit operations

		/// <summary>
		/// Bit layout within each bank: standard plus admin properties first, then custom fields,
		/// then dynamic specialization properties. For example, with 5 standard, 7 admin, 2 custom
		/// and 3 dynamic properties, custom fields start at bit 12, dynamic properties at bit 14,
		/// and the second bank at bit 17.
		/// </summary>
		private int  CustomFieldsBitsOffset()
		{
			return checked(mStandardPropertiesCount + mAdditionalStandardPropertiesCount);
		}

		private int  DynamicSpecializationPropertiesBitsOffset()
		{
			return checked(CustomFieldsBitsOffset() + mCustomFieldsCount);
		}

		private int  HighBankBitsOffset()
		{
			// The second bank begins right after the first. A property whose first-bank bit is b
			// records a change after load at b plus this offset, so with a 17-bit bank bit 3
			// becomes bit 20.
			return checked(DynamicSpecializationPropertiesBitsOffset() + mDynamicSpecializationPropertiesCount);
		}

		/// <summary>
		/// Extension-kind properties are shifted by SpcfEntityPropertyId.TotalProperties; kinds not
		/// listed here use their BitsIndex unshifted.
		/// </summary>
		private int  BitsOffset(SpcfPropertyKind  propertyKind)
		{
			if (propertyKind == SpcfPropertyKind.Extension)
				return SpcfEntityPropertyId.TotalProperties;

			if (propertyKind == SpcfPropertyKind.CustomField)
				return CustomFieldsBitsOffset();

			if (propertyKind == SpcfPropertyKind.DynamicSpecialization)
				return DynamicSpecializationPropertiesBitsOffset();

			return 0;
		}

		/// <summary>
		/// Absolute first-bank bit of a property: its per-kind BitsIndex plus the start of its
		/// kind's region. The checked arithmetic throws on overflow instead of wrapping.
		/// </summary>
		private int  BitIndex(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			return checked(abstractPropertyDefinition.BitsIndex + BitsOffset(abstractPropertyDefinition.Kind));
		}

		#endregion local bit operations


		#region local object operations

		/// <summary>
		/// The slot layout differs from the bit layout because admin properties have no slot, so
		/// custom fields start right after the standard properties. With 5 standard, 2 custom, 3
		/// dynamic properties and 1 extending type, custom fields use slots 5 and 6, dynamic
		/// properties 7 to 9, and the extension slot 10, giving 11 slots.
		/// </summary>
		private int  CustomFieldsObjectsOffset()
		{
			return mStandardPropertiesCount;
		}

		private int  DynamicSpecializationPropertiesObjectsOffset()
		{
			return checked(CustomFieldsObjectsOffset() + mCustomFieldsCount);
		}

		internal int  ExtensionsObjectsOffset()
		{
			return checked(DynamicSpecializationPropertiesObjectsOffset() + mDynamicSpecializationPropertiesCount);
		}

		/// <summary>
		/// Requires a resolved instance definition; the extending types closure supplies one slot
		/// per possible extension.
		/// </summary>
		internal int  TotalObjects()
		{
			return checked(ExtensionsObjectsOffset() + InstanceDefinition.ExtendingTypesClosure.Size);
		}

		/// <summary>
		/// Kinds other than custom field and dynamic specialization use their ObjectsArrayIndex
		/// unshifted.
		/// </summary>
		private int  ObjectsOffset(SpcfPropertyKind  propertyKind)
		{
			if (propertyKind == SpcfPropertyKind.CustomField)
				return CustomFieldsObjectsOffset();

			if (propertyKind == SpcfPropertyKind.DynamicSpecialization)
				return DynamicSpecializationPropertiesObjectsOffset();

			return 0;
		}

		private int  PropertyIndex(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			return checked(abstractPropertyDefinition.ObjectsArrayIndex + ObjectsOffset(abstractPropertyDefinition.Kind));
		}

		#endregion local object operations


		#region processing

		/// <summary>
		/// Sizes storage in two situations. On first use it computes the per-kind counts, asks the
		/// owning entity for both bit banks plus mBooleansCount, and allocates mObjects. When bits
		/// already exist, a newly applied dynamic specialization is spliced in: its bits are
		/// inserted in both banks and the object array is rebuilt with new dynamic slots placed
		/// before the extension slots.
		/// </summary>
		private void  InitializeBitsAndObjects()
		{
			SpcfAbstractEntityType instanceDefinition = null;
			int totalObjects = 0;

			// AreBitsInitialized on the owning entity is what tells first sizing apart from a
			// later dynamic specialization.
			if ( ! mOwningEntity.AreBitsInitialized())
			{
				instanceDefinition = InstanceDefinition;

				if (Definition.IsExtension())
					mAdditionalStandardPropertiesCount = checked(SpcfEntityPropertyId.TotalProperties + 1); // +1 for property-extends-entity property
				else
					mAdditionalStandardPropertiesCount = SpcfEntityPropertyId.TotalProperties; // no property for property-extends-entity property

				// Admin properties are part of the closure but are not standard here, so the
				// closure size minus the admin count gives the number of standard value slots.
				mStandardPropertiesCount = checked(instanceDefinition.PropertyDefinitionsClosure.Size - mAdditionalStandardPropertiesCount);

				mCustomFieldsCount = instanceDefinition.CustomizingPropertyDefinitionsClosure.Size;

				/* This does not count dynamic specialization properties from customized types, because those are basically
				 * just new contributions from dynamic specialization, not previously-persisted, mutable customization.
				 */
				mDynamicSpecializationPropertiesCount = instanceDefinition.DynamicPropertyDefinitionsClosureNoCustomizations.Size;

				// Each bank holds HighBankBitsOffset bits; with 17 per bank the request is 34 bits
				// plus the boolean count.
				mOwningEntity.InitializeBits(checked(HighBankBitsOffset() * 2 + mBooleansCount));

				totalObjects = TotalObjects();
				// With zero slots mObjects stays null, which SetWasLoaded and the splice below
				// both allow for.
				if (totalObjects > 0)
					mObjects = new object[totalObjects];

				return;
			}

			instanceDefinition = InstanceDefinition;

			/* This does not count dynamic specialization properties from customized types, because those are basically
			 * just new contributions from dynamic specialization, not previously-persisted, mutable customization.
			 */
			mDynamicSpecializationPropertiesCount = instanceDefinition.DynamicPropertyDefinitionsClosureNoCustomizations.Size;

			// With no dynamic properties there is nothing to splice, and the existing bits and
			// slots are kept as they are.
			if (mDynamicSpecializationPropertiesCount == 0)
				return;

			/* This can only happen when a previous dynamic specialization was replaced with a different one (because there
			 * are no dynamic properties in the originally-present Dynamic Specialization).
			 */

			int bitsInsertionPoint = checked(mStandardPropertiesCount + mAdditionalStandardPropertiesCount + mCustomFieldsCount);
			// Before this splice there were no dynamic bits, so the second bank started at
			// bitsInsertionPoint and its dynamic region lies another bitsInsertionPoint further
			// on, at twice that value. With 12 standard-plus-admin bits and 2 custom fields,
			// insertion happens at bits 14 and 28.
			int highBankBitsInsertionPoint = checked(bitsInsertionPoint * 2);

			mOwningEntity.InsertDynamicSpecializationBits(bitsInsertionPoint, highBankBitsInsertionPoint, mDynamicSpecializationPropertiesCount);

			totalObjects = TotalObjects();
			object[] objects = new object[totalObjects];

			if (mObjects != null)
			{
				// Slots below standard plus custom keep their index; every later slot, the
				// extensions, moves up by the dynamic count. With 5 standard, 2 custom and 3 new
				// dynamic properties, an extension at old slot 7 moves to slot 10, and slots 7 to
				// 9 start out null.
				int objectsInsertionPoint = checked(mStandardPropertiesCount + mCustomFieldsCount);

				int length = mObjects.Length;
				for (int i=0; i < length; ++i)
				{
					if (i < objectsInsertionPoint)
						objects[i] = mObjects[i];
					else
						objects[checked(i + mDynamicSpecializationPropertiesCount)] = mObjects[i];
				}
			}

			mObjects = objects;
		}

		/// <summary>
		/// Resolves or replaces the definition that sizes this instance's storage. A null argument
		/// derives the type from the owning entity's actual runtime type, or does nothing while
		/// metadata is not initialized. A non-null one must not be a Customization and, when a
		/// definition already exists, must equal it or dynamically specialize it. Any actual change
		/// ends by sizing or resizing bits and slots.
		/// </summary>
		private void  InitializeInstanceDefinition(SpcfAbstractEntityType  instanceDefinition)
		{
			if (mOwningEntity == null)
			{
				throw new SpcfNotInitializedException(SafeDisplayNameSuffixed + "Owning Entity", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (instanceDefinition != null)
			{
				if (instanceDefinition.IsCustomization())
					throw new SpcfModelConstraintException(instanceDefinition.SafeDisplayName + "' cannot be set as an instance definition");

				if (mInstanceDefinition != null)
				{
					// Re-applying the same definition returns before storage is touched, so
					// repeated calls are harmless.
					if (mInstanceDefinition.Equals(instanceDefinition))
						return;

					// A replacement is accepted only when its first non-dynamic type is the
					// current definition, so an instance can gain a dynamic specialization but
					// cannot switch to another base type.
					if ( ! instanceDefinition.FirstNonDynamicSpecializedType.Equals(mInstanceDefinition))
						throw new SpcfModelConstraintException(instanceDefinition.SafeDisplayName + "' does not dynamically specialize " + mInstanceDefinition.SafeDisplayName);
				}

				mInstanceDefinition = instanceDefinition;
				// Records the applied type's ID, which the DynamicSpecializationTypeId getter then
				// returns.
				mDynamicSpecializationTypeId = mInstanceDefinition.Id;
			}
			else
			{
				// Returning here leaves mInstanceDefinition null, so InstanceDefinition and
				// Objects can yield null before metadata is ready.
				if ( ! SpcfEntityInfo.IsMetadataInitialized())
					return;

				mInstanceDefinition = SpcfAbstractEntityType.GetEntityType(MetadataAccessDelegate.GetActualType(mOwningEntity));

				// This guarantees a non-null define instance definition
				if (mInstanceDefinition == null)
				{
					throw new SpcfUndefinedTypeException(SafeDisplayNameSuffixed + "Defining Entity Type");
				}
			}

			InitializeBitsAndObjects();
		}

		internal bool  HasDynamicSpecialization()
		{
			SpcfAbstractEntityType instanceDefinition = InstanceDefinition;
			if (instanceDefinition == null)
				return false;

			return InstanceDefinition.IsDynamic();
		}

		#endregion processing


		#region local Extension Entity processing

		/// <summary>
		/// Fetches an entity's state holder. With skipUninitializedProxies set, an entity the
		/// bridge reports uninitialized yields null without being touched. A lazy-initialization
		/// failure is rethrown as SpcfLazyInitializationFailureException; any other exception from
		/// the access leaves the result null.
		/// </summary>
		private static SpcfEntityCommon  GetEntityCommon(SpcfEntity  entity, bool  skipUninitializedProxies)
		{
			SpcfMetadataAccessBridge metadataAccessDelegate = MetadataAccessDelegate;

			SpcfEntityCommon entityCommon = null;

			if ( ! skipUninitializedProxies || metadataAccessDelegate.IsInitialized(entity))
			{
				try
				{
					entityCommon = entity.EntityCommon;
				}
				catch (Exception e)
				{
					if (metadataAccessDelegate.IsLazyInitializationException(e))
					{
						throw new SpcfLazyInitializationFailureException("Unable to get Entity Common from Entity '" + entity.Id + "' because it is an uninitialized proxy and there is no active transaction");
					}
				}
			}

			return entityCommon;
		}

		#endregion local Extension Entity processing


		#region local query operations

		/// <summary>
		/// Finds a definition by lookup name: first in this instance's own definition, unless this
		/// is an Extension and the name is known to be dynamic; then, for Extensions, in the
		/// extended type, and finally in the extended entity's current definition when that type
		/// allows dynamic specialization. Returns null when nothing matches and throwIfNotFound is
		/// false.
		/// </summary>
		private SpcfAbstractPropertyDefinition  FindPropertyDefinitionUnchecked(string  lookupName, bool  isKnownToBeDynamic, bool  throwIfNotFound, bool  skipUninitializedProxies)
		{
			bool isExtension = Definition.IsExtension();

			// Dynamically-added properties will never be found in the Entity Type of an Extension
			bool shouldCheckEntityType = ! isExtension || (isExtension && ! isKnownToBeDynamic);

			SpcfAbstractEntityType searchedType = InstanceDefinition;
			SpcfAbstractPropertyDefinition propertyDefinition = null;

			if (shouldCheckEntityType)
			{
				propertyDefinition = searchedType.FindPropertyDefinitionUnchecked(lookupName, true, true, true);
			}

			if (propertyDefinition == null)
			{
				if (isExtension)
				{
					SpcfEntityType extendedType = searchedType.Extends;

					propertyDefinition = extendedType.FindPropertyDefinitionUnchecked(lookupName, true, false, true);
					if (propertyDefinition != null)
						return propertyDefinition;

					if (extendedType.AllowsDynamicSpecialization())
					{
						// The extended entity's own instance definition is what carries its
						// dynamic specialization. ExtendedEntity may create that entity when none
						// is linked yet and this one is not loading.
						SpcfEntityCommon extendedEntityCommon = GetEntityCommon(ExtendedEntity, skipUninitializedProxies);

						if (extendedEntityCommon != null)
						{
							searchedType = extendedEntityCommon.InstanceDefinition;

							propertyDefinition = searchedType.FindPropertyDefinitionUnchecked(lookupName, true, false, true);
							if (propertyDefinition != null)
								return propertyDefinition;
						}
					}

					// For an Extension this throw takes precedence over the general one below,
					// with a message that also covers the extended entity.
					if (throwIfNotFound)
					{
						throw new SpcfUndefinedPropertyException(SpcfEntityNamesAndTypes.PrettyPrint(lookupName) + " is not defined for " + SafeDisplayName + ", nor for any of its parent Entity classes, Extensions, or Customizations, nor for the Entity it extends, nor for any of the extended Entity's parent Entity classes or Customizations, nor for the extended Entity's Dynamic Specialization");
					}
				}

				if (throwIfNotFound)
				{
					throw new SpcfUndefinedPropertyException(SpcfEntityNamesAndTypes.PrettyPrint(lookupName) + " is not defined for " + SafeDisplayName + ", nor for any of its parent Entity classes, Extensions, Customizations, or Dynamic Specialization");
				}
			}

			return propertyDefinition;
		}

		/// <summary>
		/// Same search order as FindPropertyDefinitionUnchecked, but starting from a known
		/// definition and returning the type that declares it; GetEntityForPropertyUnchecked turns
		/// that type into the entity holding the value.
		/// </summary>
		private SpcfAbstractEntityType  FindEntityTypeUnchecked(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, bool  throwIfNotFound, bool  skipUninitializedProxies)
		{
			SpcfAbstractEntityType searchedType = InstanceDefinition;
			SpcfAbstractEntityType foundType = searchedType.FindEntityTypeUnchecked(abstractPropertyDefinition);

			if (foundType == null)
			{
				SpcfEntityType extendedType = Definition.Extends;

				if (extendedType != null)
				{
					// The declaring type decides whether the extended side is searched at all.
					SpcfAbstractEntityType ownerType = abstractPropertyDefinition.DefiningEntityType;

					/* If the property is defined in an Extension, then the property cannot possibly be from the extended type
					 * or its Extension types, so doing the lookup would be wasted effort.
					 */
					if (ownerType.IsExtension() == false)
					{
						foundType = extendedType.FindEntityTypeUnchecked(abstractPropertyDefinition);
						if (foundType != null)
							return foundType;

						// The extended entity's dynamic specialization is consulted only for
						// dynamic properties whose declaring type allows dynamic specialization.
						if (ownerType.AllowsDynamicSpecialization() && abstractPropertyDefinition.IsDynamic())
						{
							SpcfEntityCommon extendedEntityCommon = GetEntityCommon(ExtendedEntity, skipUninitializedProxies);

							if (extendedEntityCommon != null)
							{
								searchedType = extendedEntityCommon.InstanceDefinition;

								foundType = searchedType.FindEntityTypeUnchecked(abstractPropertyDefinition);
								if (foundType != null)
									return foundType;
							}
						}
					}

					if (throwIfNotFound)
					{
						throw new SpcfUndefinedPropertyException(abstractPropertyDefinition.SafeDisplayName + " is not defined for " + SafeDisplayName + ", nor for any of its parent Entity classes, Extensions, or Customizations, , nor for the Entity it extends, nor for any of the extended Entity's parent Entity classes or Customizations, nor for the extended Entity's Dynamic Specialization");
					}
				}

				if (throwIfNotFound)
				{
					throw new SpcfUndefinedPropertyException(abstractPropertyDefinition.SafeDisplayName + " is not defined for " + SafeDisplayName + ", nor for any of its parent Entity classes, Extensions, Customizations, or Dynamic Specialization");
				}
			}

			return foundType;
		}

		#endregion local query operations


		#region local is-defined processing

		/// <summary>
		/// True when the definition belongs to this entity, one of its extensions, the extended
		/// entity or its dynamic specialization. Uninitialized proxies are not skipped, so the
		/// extended entity may be accessed.
		/// </summary>
		internal bool  IsPropertyDefined(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			if (abstractPropertyDefinition == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "abstractPropertyDefinition", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			return FindEntityTypeUnchecked(abstractPropertyDefinition, false, false) != null;
		}

		/// <summary>
		/// A full SpcfPropertyId carries its definition and skips the name lookup; any other ID
		/// falls back to its internal name.
		/// </summary>
		internal bool  IsPropertyDefined(SpcfBasicPropertyId  propertyId)
		{
			if (propertyId == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "propertyId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (propertyId is SpcfPropertyId)
			{
				return IsPropertyDefined(((SpcfPropertyId)propertyId).PropertyDefinition);
			}

			return IsPropertyDefined(propertyId.InternalName);
		}

		internal bool  IsPropertyDefined(string  lookupName)
		{
			if (lookupName == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "lookupName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			return FindPropertyDefinitionUnchecked(lookupName, false, false, false) != null;
		}

		#endregion local is-defined processing


		#region local property-set processing

		/// <summary>
		/// Writes a bit on the owning entity, first resolving the instance definition for
		/// non-metamodel entities so their bit storage has been sized; metamodel entities get their
		/// bits from the OwningEntity setter instead.
		/// </summary>
		private void  EnableBit(int  position)
		{
			/* This might be a bit state change on "static" data being loaded.  At that point, no one has explicitly
			 * set a Dynamic Specialization, so there might not be one.  Therefore, just guarantee that there is
			 * at least a Definition.
			 */
			if ( ! mOwningEntity.IsMetamodel() && mInstanceDefinition == null)
			{
				InitializeInstanceDefinition(null);
			}

			mOwningEntity.EnableBit(position);
		}

		private bool  IsBitSet(int  position)
		{
			/* This might be a bit state change on "static" data being loaded.  At that point, no one has explicitly
			 * set a Dynamic Specialization, so there might not be one.  Therefore, just guarantee that there is
			 * at least a Definition.
			 */
			if ( ! mOwningEntity.IsMetamodel() && mInstanceDefinition == null)
			{
				InitializeInstanceDefinition(null);
			}

			return mOwningEntity.IsBitSet(position);
		}

		/// <summary>
		/// Clears the dirty flags so values restored by the loader are not counted as changes; bits
		/// that are already set are left untouched.
		/// </summary>
		internal void  SetIsLoading()
		{
			mIsLoading = true;
			mIsDirty = false;
			mIsDirtyInScope = false;
		}

		private bool  IsLoading()
		{
			return mIsLoading;
		}

		/// <summary>
		/// Ends loading. Bits set after a previous load, in the second bank, are moved into the
		/// first bank so they now count as loaded rather than changed; with a 17-bit bank, bit 20
		/// set becomes bit 3 set. Collections held in value slots before the extension slots have
		/// their change tracking cleared.
		/// </summary>
		internal void  SetWasLoaded()
		{
			mIsLoading = false;
			mWasLoaded = true;
			mIsDirty = false;
			mIsDirtyInScope = false;

			if (mOwningEntity.AreBitsInitialized())
			{
				int secondBankBitsOffset = HighBankBitsOffset();
				int totalStandardBits = secondBankBitsOffset;

				for (int bit = 0; bit < totalStandardBits; ++bit)
				{
					int dirtyBit = checked(bit + secondBankBitsOffset);
					if (mOwningEntity.IsBitSet(dirtyBit))
					{
						mOwningEntity.EnableBit(bit);
						mOwningEntity.DisableBit(dirtyBit);
					}
				}
			}

			if (mObjects != null)
			{
				int extensionsOffset = ExtensionsObjectsOffset();

				// The loop stops at the extension slots, so extension entities are not inspected
				// here.
				for (int i=0; i < extensionsOffset; ++i)
				{
					if (mObjects[i] is ISpcfDataCollection)
					{
						((ISpcfDataCollection)mObjects[i]).ClearDirty();
					}
				}
			}
		}

		internal bool  WasLoaded()
		{
			return mWasLoaded;
		}

		private void  SetIsDirty()
		{
			mIsDirty = true;
		}

		internal bool  IsDirty()
		{
			return mIsDirty;
		}

		/// <summary>
		/// Runs the full SetWasLoaded first; the partial flag then makes every property with a
		/// clear first-bank bit count as skipped.
		/// </summary>
		internal void  SetWasPartiallyLoaded()
		{
			SetWasLoaded();
			mWasPartiallyLoaded = true;
		}

		internal bool  WasPartiallyLoaded()
		{
			return mWasPartiallyLoaded;
		}

		internal bool  IsTrackDirtyInScopeEnabled()
		{
			return mTrackDirtyInScope;
		}

		/// <summary>
		/// Makes EnablePropertySet and TrackQueryableMetamodelPropertySet raise the secondary dirty
		/// flag on each change until ResetTrackDirtyInScope clears both flags.
		/// </summary>
		internal void  EnableTrackDirtyInScope()
		{
			mTrackDirtyInScope = true;
		}

		private void  SetIsDirtyInScope()
		{
			mIsDirtyInScope = true;
		}

		internal bool  IsDirtyInScope()
		{
			return mIsDirtyInScope;
		}

		internal void  ResetTrackDirtyInScope()
		{
			mTrackDirtyInScope = false;
			mIsDirtyInScope = false;
		}

		/// <summary>
		/// Maps the type that declares a property to the entity holding its value: this entity for
		/// its own or base definition, the matching extension for an Extension type (created on
		/// demand after load), and otherwise the extended entity. Returns null only when the type
		/// is not found and throwIfNotFound is false.
		/// </summary>
		private SpcfEntity  GetEntityForPropertyUnchecked(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, bool  throwIfNotFound, bool  skipUninitializedProxies)
		{
			SpcfAbstractEntityType foundType = FindEntityTypeUnchecked(abstractPropertyDefinition, throwIfNotFound, skipUninitializedProxies);

			if (foundType == null)
				return null;

			if (foundType.Equals(InstanceDefinition) || foundType.Equals(Definition))
			{
				return mOwningEntity;
			}

			if (foundType.IsExtension())
			{
				return GetExtensionUnchecked((SpcfEntityType)foundType);
			}

			return ExtendedEntity;
		}

		/// <summary>
		/// A null result means the property is unknown or its holder is an uninitialized proxy that
		/// was skipped.
		/// </summary>
		private SpcfEntityCommon  GetHoldingEntityCommon(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, bool  throwIfNotFound, bool  skipUninitializedProxies)
		{
			SpcfEntity holderEntity = GetEntityForPropertyUnchecked(abstractPropertyDefinition, throwIfNotFound, skipUninitializedProxies);
			if (holderEntity != null)
				return GetEntityCommon(holderEntity, skipUninitializedProxies);

			return null;
		}

		/// <summary>
		/// Resolves a name to its definition and holding entity in one step, throwing if either
		/// cannot be found.
		/// </summary>
		private SpcfPair<SpcfEntity, SpcfAbstractPropertyDefinition>  GetEntityForPropertyUnchecked(string  lookupName, bool  isKnownToBeDynamic)
		{
			SpcfAbstractPropertyDefinition propertyDefinition = FindPropertyDefinitionUnchecked(lookupName, isKnownToBeDynamic, true, false);
			SpcfEntity holderEntity = GetEntityForPropertyUnchecked(propertyDefinition, true, false);
			return new SpcfPair<SpcfEntity, SpcfAbstractPropertyDefinition>(holderEntity, propertyDefinition);
		}

		/// <summary>
		/// Selects which bank IsBitSetUnchecked consults: DuringLoadOnly reads the first bank,
		/// DirtyOnly the second, and Both either of them.
		/// </summary>
		private enum PropertyCheckMode
		{
			DuringLoadOnly,
			DirtyOnly,
			Both
		}

		/// <summary>
		/// Checks the second bank before the first; for bit 3 in a 17-bit bank it reads bit 20,
		/// then bit 3.
		/// </summary>
		private bool  IsBitSetUnchecked(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, PropertyCheckMode  propertyCheckMode)
		{
			int bit = BitIndex(abstractPropertyDefinition);

			if (propertyCheckMode == PropertyCheckMode.DirtyOnly || propertyCheckMode == PropertyCheckMode.Both)
			{
				if (IsBitSet(checked(bit + HighBankBitsOffset())))
				{
					return true;
				}
			}

			if (propertyCheckMode == PropertyCheckMode.DuringLoadOnly || propertyCheckMode == PropertyCheckMode.Both)
			{
				if (IsBitSet(bit))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// All maps to both banks, AfterLoad to the second bank, and every other mode, such as
		/// DuringLoad, to the first bank. Only this entity's bits are read, so the property must be
		/// held here.
		/// </summary>
		internal bool  IsPropertySetLocalUnchecked(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, SpcfPropertySetTrackingMode  trackingMode)
		{
			if (trackingMode == SpcfPropertySetTrackingMode.All)
			{
				return IsBitSetUnchecked(abstractPropertyDefinition, PropertyCheckMode.Both);
			}

			if (trackingMode == SpcfPropertySetTrackingMode.AfterLoad)
			{
				return IsBitSetUnchecked(abstractPropertyDefinition, PropertyCheckMode.DirtyOnly);
			}

			// load

			return IsBitSetUnchecked(abstractPropertyDefinition, PropertyCheckMode.DuringLoadOnly);
		}

		/// <summary>
		/// Routes to the holder without throwing and while skipping uninitialized proxies, so an
		/// unknown property or an unloaded holder reports false.
		/// </summary>
		internal bool  IsPropertySetUnchecked(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, SpcfPropertySetTrackingMode  trackingMode)
		{
			SpcfEntityCommon holderEntityCommon = GetHoldingEntityCommon(abstractPropertyDefinition, false, true);
			if (holderEntityCommon == null)
				return false;

			return holderEntityCommon.IsPropertySetLocalUnchecked(abstractPropertyDefinition, trackingMode);
		}

		internal bool  IsPropertySet(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, SpcfPropertySetTrackingMode  trackingMode)
		{
			if (abstractPropertyDefinition == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "abstractPropertyDefinition", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			return IsPropertySetUnchecked(abstractPropertyDefinition, trackingMode);
		}

		internal bool  IsPropertySet(SpcfBasicPropertyId  propertyId, SpcfPropertySetTrackingMode  trackingMode)
		{
			if (propertyId == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "propertyId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (propertyId is SpcfPropertyId)
			{
				return IsPropertySet(((SpcfPropertyId)propertyId).PropertyDefinition, trackingMode);
			}

			return IsPropertySet(propertyId.InternalName, trackingMode);
		}

		/// <summary>
		/// An unknown name reports false, but once the definition is found, resolving its holder
		/// throws if the holder cannot be determined and does not skip uninitialized proxies.
		/// </summary>
		internal bool  IsPropertySet(string  lookupName, SpcfPropertySetTrackingMode  trackingMode)
		{
			if (lookupName == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "lookupName", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			SpcfAbstractPropertyDefinition propertyDefinition = FindPropertyDefinitionUnchecked(lookupName, false, false, true);
			if (propertyDefinition == null)
				return false;

			SpcfEntity holderEntity = GetEntityForPropertyUnchecked(propertyDefinition, true, false);

			return holderEntity.EntityCommon.IsPropertySetLocalUnchecked(propertyDefinition, trackingMode);
		}

		/// <summary>
		/// While loading only the first-bank bit is set and nothing turns dirty; after load the
		/// second-bank bit records the change and raises the dirty flags.
		/// </summary>
		private void  EnablePropertySet(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			if (IsLoading())
			{
				EnableBit(BitIndex(abstractPropertyDefinition));

				return;
			}

			EnableBit(checked(BitIndex(abstractPropertyDefinition) + HighBankBitsOffset()));

			SetIsDirty();
			if (IsTrackDirtyInScopeEnabled())
				SetIsDirtyInScope();
		}

		/// <summary>
		/// On a partially loaded entity, a property that was not loaded cannot be marked set, so no
		/// change is recorded for a value that was never read from storage.
		/// </summary>
		internal void  TrackPropertySet(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			if (WasPartiallyLoaded() && ! IsPropertySetLocalUnchecked(abstractPropertyDefinition, SpcfPropertySetTrackingMode.DuringLoad))
			{
				throw new SpcfPartialLoadException(SafeDisplayNameSuffixed + abstractPropertyDefinition.Name);
			}

			EnablePropertySet(abstractPropertyDefinition);
		}

		/// <summary>
		/// Reached through the notifier registered in GetPropertyImplementation when a collection
		/// property's contents change, so the change is tracked like a write.
		/// </summary>
		internal void  OnCollectionChanged(SpcfAbstractPropertyDefinition  propertyDefinition)
		{
			TrackPropertySet(propertyDefinition);
		}

		private bool  WasSkippedDuringLoad(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			return WasPartiallyLoaded() && ! IsPropertySetLocalUnchecked(abstractPropertyDefinition, SpcfPropertySetTrackingMode.DuringLoad);
		}

		/// <summary>
		/// Admin properties use their MetamodelPropertyIndex directly as the first-bank bit, with
		/// no kind offset; the loading and after-load handling otherwise matches EnablePropertySet.
		/// </summary>
		internal void  TrackQueryableMetamodelPropertySet(SpcfPropertyId  propertyId)
		{
			int bit = propertyId.MetamodelPropertyIndex;

			if (WasPartiallyLoaded() && ! IsBitSet(bit))
			{
				throw new SpcfPartialLoadException(SafeDisplayNameSuffixed + propertyId.PropertyIdName);
			}

			if (IsLoading())
			{
				EnableBit(bit);

				return;
			}

			EnableBit(checked(bit + HighBankBitsOffset()));

			SetIsDirty();
			if (IsTrackDirtyInScopeEnabled())
				SetIsDirtyInScope();
		}

		/// <summary>
		/// Checks both banks for the admin property's bit.
		/// </summary>
		internal bool  IsQueryableMetamodelPropertySet(SpcfPropertyId  propertyId)
		{
			int bit = propertyId.MetamodelPropertyIndex;

			return IsBitSet(bit) || IsBitSet(checked(bit + HighBankBitsOffset()));
		}

		internal void  AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfPropertyId  propertyId)
		{
			if (WasPartiallyLoaded() && ! IsBitSet(propertyId.MetamodelPropertyIndex))
			{
				throw new SpcfPartialLoadException(SafeDisplayNameSuffixed + propertyId.PropertyIdName);
			}
		}

		/// <summary>
		/// Appends, for this entity only, each property and dynamic property that the mode reports
		/// as set. excludeSpecialProperties drops admin and extends properties, which callers use
		/// when adding properties of related entities.
		/// </summary>
		private void  GetPropertiesSetInternal(bool  excludeSpecialProperties, SpcfPropertySetTrackingMode  trackingMode, SpcfArrayList<SpcfAbstractPropertyDefinition>  results)
		{
			SpcfAbstractEntityType instanceDefinition = InstanceDefinition;
			ISpcfIterator<SpcfPropertyDefinition> it = instanceDefinition.PropertyDefinitionsClosure.Iterator;

			while (it.HasNext())
			{
				SpcfPropertyDefinition property = it.Next();

				if (excludeSpecialProperties && (property.IsAdminProperty() || property.IsExtendsPropertyDefinition()))
					continue;

				if (IsPropertySetLocalUnchecked(property, trackingMode))
				{
					results.Add(property);
				}
			}

			ISpcfIterator<SpcfDynamicPropertyDefinition> dynamicIt = instanceDefinition.DynamicPropertyDefinitionsClosure.Iterator;

			while (dynamicIt.HasNext())
			{
				SpcfDynamicPropertyDefinition property = dynamicIt.Next();

				if (IsPropertySetLocalUnchecked(property, trackingMode))
				{
					results.Add(property);
				}
			}
		}

		/// <summary>
		/// Collects the set properties of this entity, then of related entities: an Extension adds
		/// those of the extended entity, and any other entity adds those of each filled extension
		/// slot. Related entities the bridge reports uninitialized are skipped rather than loaded.
		/// </summary>
		internal SpcfArrayList<SpcfAbstractPropertyDefinition>  GetPropertiesSet(SpcfPropertySetTrackingMode  trackingMode)
		{
			SpcfArrayList<SpcfAbstractPropertyDefinition> results = SpcfArrayList<object>.CreateInstance<SpcfAbstractPropertyDefinition>();

			GetPropertiesSetInternal(false, trackingMode, results);

			if (Definition.IsExtension())
			{
				SpcfEntity extendedEntity = ExtendedEntity;

				if (MetadataAccessDelegate.IsInitialized(extendedEntity))
				{
					extendedEntity.EntityCommon.GetPropertiesSetInternal(true, trackingMode, results);
				}
			}
			else
			{
				int count = InstanceDefinition.ExtendingTypesClosure.Size;

				SpcfMetadataAccessBridge metadataAccessDelegate = MetadataAccessDelegate;

				for (int i = 0; i < count; ++i)
				{
					// Slots run from 0 to the extending types count minus one; empty slots are
					// skipped here, not created.
					SpcfEntity extension = GetExtensionUnchecked(i);

					if (extension != null && metadataAccessDelegate.IsInitialized(extension))
					{
						extension.EntityCommon.GetPropertiesSetInternal(true, trackingMode, results);
					}
				}
			}

			return results;
		}

		internal bool  IsRealmIdSet()
		{
			return mIsRealmIdSet;
		}

		/// <summary>
		/// Clears both dates without set tracking; since the date setters only check an existing
		/// value, new dates are then accepted freely.
		/// </summary>
		internal void  ClearDates()
		{
			mCreatedDate = null;
			mModifiedDate = null;
		}

		internal bool  IsVersionSet()
		{
			return mIsVersionSet;
		}

		/// <summary>
		/// A version equal to NewVersion means never saved. Reading Version after load throws if a
		/// partial load skipped it.
		/// </summary>
		internal bool  IsNew()
		{
			return Version == NewVersion;
		}

		/// <summary>
		/// False when either side is known to have no ID; otherwise the two IDs are compared with
		/// Equals.
		/// </summary>
		internal bool  IsSameId(SpcfEntity  entity)
		{
			if (entity == null)
				return false;

			if (IdUnchecked == null)
				return false;

			// An uninitialized proxy is not loaded; its id is read from the proxy below.
			SpcfEntityCommon entityCommon = GetEntityCommon(entity, true);
			if (entityCommon != null && entityCommon.IdUnchecked == null)
				return false;

			return Id.Equals(entity.Id);
		}

		/// <summary>
		/// True only when both versions were explicitly set, neither entity is new, and the
		/// versions are equal; an entity the bridge reports uninitialized compares as different.
		/// </summary>
		internal bool  IsSameVersion(SpcfEntity  entity)
		{
			if (entity == null)
				return false;

			if ( ! IsVersionSet())
				return false;

			SpcfEntityCommon entityCommon = GetEntityCommon(entity, true);
			if (entityCommon == null || ! entityCommon.IsVersionSet())
				return false;

			if (IsNew())
				return false;

			if (entityCommon.IsNew())
				return false;

			return Version == entityCommon.Version;
		}

		internal bool  IsSameIdAndVersion(SpcfEntity  entity)
		{
			return IsSameId(entity) && IsSameVersion(entity);
		}

		/// <summary>
		/// Compares the owning entity by reference; both sides must be non-null.
		/// </summary>
		internal bool  IsSameObject(SpcfEntity  entity)
		{
			if (mOwningEntity == null)
				return false;

			if (entity == null)
				return false;

			return mOwningEntity == entity;
		}

		#endregion local property-set processing


		#region local property map operations

		internal void  SetDomainPropertyInMap(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, object  propertyValue)
		{
			PropertiesMap.Add(abstractPropertyDefinition, propertyValue);
		}

		private bool  PropertyMapContains(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			return PropertiesMap.ContainsKey(abstractPropertyDefinition);
		}

		private object  GetDomainPropertyFromMap(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			return PropertiesMap.GetItem(abstractPropertyDefinition);
		}

		/// <summary>
		/// Drops the map entirely, so the next staging starts from a fresh one.
		/// </summary>
		internal void  ClearPropertiesMap()
		{
			if (mPropertiesMap != null)
			{
				mPropertiesMap.Clear();
				mPropertiesMap = null;
			}
		}

		#endregion local property map operations


		#region local property processing

		/// <summary>
		/// Stores straight into the slot and records the property as set in the bank that fits the
		/// loading state. It does no validation, routing or delegated logic, so the caller must
		/// already be on the entity that holds the property.
		/// </summary>
		internal void  SetDomainProperty(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, object  propertyValue)
		{
			Objects[PropertyIndex(abstractPropertyDefinition)] = propertyValue;

			TrackPropertySet(abstractPropertyDefinition);
		}

		/// <summary>
		/// Raw slot read with no set check; callers test the bits first.
		/// </summary>
		private object  GetDomainProperty(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			return Objects[PropertyIndex(abstractPropertyDefinition)];
		}

		/// <summary>
		/// Applies the property-logic verdict. Abandon discards every staged value. Commit writes
		/// each staged value through SetDomainProperty, which tracks it, sends a change
		/// notification for it, and then clears the map. Any other verdict leaves the staged values
		/// in place.
		/// </summary>
		private void  ProcessPendingProperties(SpcfPropertyProcessing  processing)
		{
			if (processing == SpcfPropertyProcessing.Abandon)
			{
				ClearPropertiesMap();

				return;
			}

			if (processing == SpcfPropertyProcessing.Commit)
			{
				ISpcfIterator<SpcfPair<SpcfAbstractPropertyDefinition, object>> it = PropertiesMapIterator;

				while (it.HasNext())
				{
					SpcfPair<SpcfAbstractPropertyDefinition, object> entry = it.Next();
					SpcfAbstractPropertyDefinition propertyDefinition = entry.KeyItem;
					object propertyValue = entry.ValueItem;

					SetDomainProperty(propertyDefinition, propertyValue);

					mOwningEntity.SendNotification(propertyDefinition.Name, propertyValue);
				}

				ClearPropertiesMap();
			}
		}

		/// <summary>
		/// Writes a property held by this entity. While loading the value goes straight into
		/// storage. Before the metadata bridge exists it is staged in the map and the instance is
		/// flagged, after which later accesses throw. Otherwise admin, extends and calculated
		/// properties and properties skipped by a partial load are rejected, the value is
		/// validated, and it is stored directly or run through delegated change logic.
		/// </summary>
		internal void  SetPropertyImplementation(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, object  propertyValue)
		{
			if (abstractPropertyDefinition == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "abstractPropertyDefinition", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (IsLoading())
			{
				SetDomainProperty(abstractPropertyDefinition, propertyValue);

				return;
			}

			if ( ! IsMetadataAccessDelegateSet())
			{
				// Values written at this stage live only in the map, with no bits or slots
				// involved.
				mWasPreMetadata = true;

				SetDomainPropertyInMap(abstractPropertyDefinition, propertyValue);

				return;
			}

			if (mWasPreMetadata)
			{
				throw new SpcfModelConstraintException("Cannot set Property defined by " + abstractPropertyDefinition.SafeDisplayName + " in " + SafeDisplayName + " because a Property was set or read before the metadata-access delegate was set");
			}

			if (abstractPropertyDefinition.IsQueryableMetamodelProperty())
			{
				throw new SpcfMetamodelConstraintException("Cannot set Metamodel Property defined by " + abstractPropertyDefinition.SafeDisplayName + " in " + SafeDisplayName);
			}

			if (abstractPropertyDefinition.IsExtendsPropertyDefinition())
			{
				throw new SpcfMetamodelConstraintException("Cannot set extended Entity Property defined by " + abstractPropertyDefinition.Name + " in " + SafeDisplayName);
			}

			if (abstractPropertyDefinition.IsCalculated())
			{
				throw new SpcfMetamodelConstraintException("Cannot set calculated Property defined by " + abstractPropertyDefinition.Name + " in " + SafeDisplayName);
			}

			if (WasSkippedDuringLoad(abstractPropertyDefinition))
			{
				throw new SpcfPartialLoadException("Cannot set value of Property defined by " + abstractPropertyDefinition.SafeDisplayName + " because " + SafeDisplayName + " was partially loaded, and Property was not loaded");
			}

			abstractPropertyDefinition.AssertValidValue(propertyValue);

			object fixedPropertyValue = propertyValue;
			// An empty string is stored as null, so "" and null read back the same.
			if ((abstractPropertyDefinition.ActualType == typeof(String)) && (fixedPropertyValue != null))
			{
				String stringValue = (String) fixedPropertyValue;
				if (stringValue.Length == 0)
					fixedPropertyValue = null;
			}

			// Dynamic properties, and entities with delegated logic switched off, are stored and
			// notified at once.
			if (abstractPropertyDefinition.IsDynamic() || ! ExecuteDelegatedPropertyLogic)
			{
				SetDomainProperty(abstractPropertyDefinition, fixedPropertyValue);

				mOwningEntity.SendNotification(abstractPropertyDefinition.Name, fixedPropertyValue);

				return;
			}

			// The value is staged first so that reads made by the change logic, which consult the
			// map before storage, see the pending value.
			SetDomainPropertyInMap(abstractPropertyDefinition, fixedPropertyValue);

			SpcfPropertyProcessing processing = SpcfPropertyProcessing.Abandon;

			SpcfPropertyDefinition propertyDefinition = (SpcfPropertyDefinition) abstractPropertyDefinition;
			try
			{
				// The delegate's verdict decides whether staged values are committed or abandoned.
				// On any exception the staged values are dropped; validation exceptions pass
				// through unchanged, and all others are wrapped.
				processing = PropertyLogicDelegate.Execute(mOwningEntity, SpcfPropertyAccess.Change, propertyDefinition, fixedPropertyValue);
			}
			catch (SpcfValidationException e)
			{
				ClearPropertiesMap();
				throw;
			}
			catch (Exception e)
			{
				ClearPropertiesMap();
				throw new SpcfDelegatedLogicException("Encountered problem executing delegated Property-change logic in " + SafeDisplayNameSuffixed + SpcfExceptionTextFormatter.CreateInstance().FormatException(e), e);
			}

			ProcessPendingProperties(processing);
		}

		/// <summary>
		/// Non-dynamic collection properties cannot be replaced as a whole; edits to their contents
		/// are tracked by the registered notifier. Otherwise the write is forwarded to the entity
		/// that holds the property.
		/// </summary>
		internal void  SetProperty(SpcfAbstractPropertyDefinition  abstractPropertyDefinition, object  propertyValue)
		{
			if ( ! abstractPropertyDefinition.IsDynamic() && abstractPropertyDefinition.IsCollection())
			{
				throw new SpcfModelConstraintException("Cannot set collection defined by " + abstractPropertyDefinition.Name + " in " + SafeDisplayName);
			}

			GetEntityForPropertyUnchecked(abstractPropertyDefinition, true, false).EntityCommon.SetPropertyImplementation(abstractPropertyDefinition, propertyValue);
		}

		internal void  SetProperty(SpcfBasicPropertyId  propertyId, object  propertyValue)
		{
			if (propertyId == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "propertyId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (propertyId is SpcfPropertyId)
			{
				SetProperty(((SpcfPropertyId)propertyId).PropertyDefinition, propertyValue);

				return;
			}

			// Virtual Extension Property IDs are rejected here; other IDs that carry no definition
			// are resolved by internal name.
			if (propertyId is SpcfVirtualExtensionPropertyId)
			{
				throw new SpcfIllegalArgumentException("Cannot set Extension by use of Virtual Extension Property ID " + propertyId.PropertyIdName + " in " + SafeDisplayName, 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			SetProperty(propertyId.InternalName, propertyValue);
		}

		internal void  SetProperty(string  lookupName, object  propertyValue)
		{
			SpcfPair<SpcfEntity, SpcfAbstractPropertyDefinition> associatedEntity = GetEntityForPropertyUnchecked(lookupName, false);

			SpcfEntity entity = associatedEntity.KeyItem;
			SpcfAbstractPropertyDefinition propertyDefinition = associatedEntity.ValueItem;

			if ( ! propertyDefinition.IsDynamic() && propertyDefinition.IsCollection())
			{
				throw new SpcfModelConstraintException("Cannot set collection defined by " + propertyDefinition.Name + " in " + SafeDisplayName);
			}

			entity.EntityCommon.SetPropertyImplementation(propertyDefinition, propertyValue);
		}

		/// <summary>
		/// Builds the dynamic-property lookup name and searches with isKnownToBeDynamic set, so an
		/// Extension skips its own type and looks on the extended side.
		/// </summary>
		internal void  SetDynamicProperty(string  propertyName, object  propertyValue)
		{
			string lookupName = SpcfEntityNamesAndTypes.CreateDynamicSpecializationPropertyLookupName(propertyName);
			SetProperty(FindPropertyDefinitionUnchecked(lookupName, true, true, false), propertyValue);
		}

		/// <summary>
		/// Custom fields also pass isKnownToBeDynamic as true, so for an Extension its own type is
		/// not searched.
		/// </summary>
		internal void  SetCustomField(string  propertyName, object  propertyValue)
		{
			string lookupName = SpcfEntityNamesAndTypes.CreateCustomFieldLookupName(propertyName);
			SetProperty(FindPropertyDefinitionUnchecked(lookupName, true, true, false), propertyValue);
		}

		/// <summary>
		/// Returns the field value of an admin or metamodel property by identity comparison of
		/// property IDs. The common admin IDs are checked first; then the exact runtime type of the
		/// owning entity picks that metamodel type's own property set. A subclass of these types
		/// matches none of them and reaches the final exception.
		/// </summary>
		private object  GetQueryableMetamodelProperty(SpcfPropertyId  propertyId)
		{
			if (propertyId == SpcfEntityPropertyId.Id)
			{
				return Id;
			}
			if (propertyId == SpcfEntityPropertyId.RealmId)
			{
				return RealmId;
			}
			if (propertyId == SpcfEntityPropertyId.CreatorId)
			{
				return CreatorId;
			}
			if (propertyId == SpcfEntityPropertyId.CreatedDate)
			{
				return CreatedDate;
			}
			if (propertyId == SpcfEntityPropertyId.ModifierId)
			{
				return ModifierId;
			}
			if (propertyId == SpcfEntityPropertyId.ModifiedDate)
			{
				return ModifiedDate;
			}
			if (propertyId == SpcfEntityPropertyId.Version)
			{
				return Version;
			}

			System.Type type = mOwningEntity.GetType();

			if (type == typeof(SpcfEntityType))
			{
				SpcfEntityType entityType = (SpcfEntityType)mOwningEntity;

				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.TypeString)
					return entityType.TypeString;
				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.AllowSpecialization)
					return entityType.AllowsSpecialization();
				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.AllowDynamicSpecialization)
					return entityType.AllowsDynamicSpecialization();
				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.AllowExtension)
					return entityType.AllowsExtension();
				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.AllowCustomization)
					return entityType.AllowsCustomization();
				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.SpecializesTypeString)
					return entityType.SpecializesTypeString;
				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.ExtendsTypeString)
					return entityType.ExtendsTypeString;
				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.ModelAlias)
					return entityType.ModelAlias;
				if (propertyId == SpcfEntityType.SpcfEntityTypePropertyId.PropertyDefinitions)
					return entityType.PersistentPropertyDefinitions;

				throw new SpcfIllegalArgumentException("In " + SafeDisplayName + ", Property ID '" + propertyId.PropertyIdName + "' has an Entity Type owning Type, but is not a queryable Metamodel Property", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (type == typeof(SpcfDynamicEntityType))
			{
				SpcfDynamicEntityType entityType = (SpcfDynamicEntityType)mOwningEntity;

				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.Name)
					return entityType.Name;
				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.ModelName)
					return entityType.ModelName;
				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.ModelVersion)
					return entityType.ModelVersion;
				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.MinorVersion)
					return entityType.MinorVersion;
				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.AllowDynamicSpecialization)
					return entityType.AllowsDynamicSpecialization();
				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.SpecializesTypeString)
					return entityType.SpecializesTypeString;
				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.CustomizesTypeString)
					return entityType.CustomizesTypeString;
				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.AdditionalMetadata)
					return entityType.AdditionalMetadata;
				if (propertyId == SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.DynamicPropertyDefinitions)
					return entityType.PersistentDynamicPropertyDefinitions;

				throw new SpcfIllegalArgumentException("In " + SafeDisplayName + ", Property ID '" + propertyId.PropertyIdName + "' has a Dynamic Entity Type owning Type, but is not a queryable Metamodel Property", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (type == typeof(SpcfPropertyDefinition))
			{
				SpcfPropertyDefinition propertyDefinition = (SpcfPropertyDefinition)mOwningEntity;

				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.DefiningEntityType)
					return propertyDefinition.DefiningEntityType;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Name)
					return propertyDefinition.Name;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.TypeString)
					return propertyDefinition.TypeString;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Required)
					return propertyDefinition.Required;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculated)
					return propertyDefinition.Calculated;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Persistent)
					return propertyDefinition.Persistent;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Length)
					return propertyDefinition.Length;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RegularExpression)
					return propertyDefinition.RegularExpression;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MinimumValue)
					return propertyDefinition.MinimumValue;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MaximumValue)
					return propertyDefinition.MaximumValue;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Scale)
					return propertyDefinition.Scale;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Precision)
					return propertyDefinition.Precision;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.Calculation)
					return propertyDefinition.Calculation;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.ModelElementType)
					return propertyDefinition.ModelElementType;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationType)
					return propertyDefinition.RelationType;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RelationDirection)
					return propertyDefinition.RelationDirection;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.RoleName)
					return propertyDefinition.RoleName;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityLowerBound)
					return propertyDefinition.MultiplicityLowerBound;
				if (propertyId == SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.MultiplicityUpperBound)
					return propertyDefinition.MultiplicityUpperBound;

				throw new SpcfIllegalArgumentException("In " + SafeDisplayName + ", Property ID '" + propertyId.PropertyIdName + "' has Property Definition owning Type, but is not a queryable Metamodel Property", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (type == typeof(SpcfDynamicPropertyDefinition))
			{
				SpcfDynamicPropertyDefinition propertyDefinition = (SpcfDynamicPropertyDefinition)mOwningEntity;

				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.DefiningEntityType)
					return propertyDefinition.DefiningEntityType;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Name)
					return propertyDefinition.Name;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.TypeString)
					return propertyDefinition.TypeString;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Required)
					return propertyDefinition.Required;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Calculated)
					return propertyDefinition.Calculated;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Persistent)
					return propertyDefinition.Persistent;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Length)
					return propertyDefinition.Length;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.RegularExpression)
					return propertyDefinition.RegularExpression;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.MinimumValue)
					return propertyDefinition.MinimumValue;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.MaximumValue)
					return propertyDefinition.MaximumValue;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Scale)
					return propertyDefinition.Scale;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Precision)
					return propertyDefinition.Precision;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.Calculation)
					return propertyDefinition.Calculation;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.ModelElementType)
					return propertyDefinition.ModelElementType;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.RelationType)
					return propertyDefinition.RelationType;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.RelationDirection)
					return propertyDefinition.RelationDirection;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.RoleName)
					return propertyDefinition.RoleName;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.MultiplicityLowerBound)
					return propertyDefinition.MultiplicityLowerBound;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.MultiplicityUpperBound)
					return propertyDefinition.MultiplicityUpperBound;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.AdditionalMetadata)
					return propertyDefinition.AdditionalMetadata;
				if (propertyId == SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.DynamicPosition)
					return propertyDefinition.DynamicPosition;

				throw new SpcfIllegalArgumentException("In " + SafeDisplayName + ", Property ID '" + propertyId.PropertyIdName + "' has Dynamic Property Definition owning Type, but is not a queryable Metamodel Property", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			throw new SpcfIllegalArgumentException("In " + SafeDisplayName + ", Property ID '" + propertyId.PropertyIdName + "' is not a queryable Metamodel Property", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
		}

		/// <summary>
		/// Reads a property held by this entity. Before the metadata bridge exists it returns the
		/// staged map value and flags the instance. Admin properties come from their fields, the
		/// extends property from ExtendedEntity, and calculated ones from the delegate; a property
		/// skipped by a partial load throws. Otherwise the staged, stored or default value is
		/// returned, with delegated read logic run last when enabled.
		/// </summary>
		internal object  GetPropertyImplementation(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			if (abstractPropertyDefinition == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "abstractPropertyDefinition", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if ( ! IsMetadataAccessDelegateSet())
			{
				mWasPreMetadata = true;

				return GetDomainPropertyFromMap(abstractPropertyDefinition);
			}

			if (mWasPreMetadata)
			{
				throw new SpcfModelConstraintException("Cannot get Property defined by " + abstractPropertyDefinition.SafeDisplayName + " from " + SafeDisplayName + " because a Property was set or read before the metadata-access delegate was set");
			}

			if (abstractPropertyDefinition.IsQueryableMetamodelProperty())
			{
				// Admin and metamodel values are read from dedicated fields, not from the object
				// slots.
				return GetQueryableMetamodelProperty(((SpcfPropertyDefinition)abstractPropertyDefinition).PropertyId);
			}

			if (abstractPropertyDefinition.IsExtendsPropertyDefinition())
			{
				return ExtendedEntity;
			}

			if (abstractPropertyDefinition.IsCalculated())
			{
				try
				{
					// Calculated values come entirely from the delegate; a failure also discards
					// any staged values.
					return PropertyLogicDelegate.GetCalculatedValue(mOwningEntity, abstractPropertyDefinition);
				}
				catch (SpcfValidationException e)
				{
					ClearPropertiesMap();
					throw;
				}
				catch (Exception e)
				{
					ClearPropertiesMap();
					throw new SpcfDelegatedLogicException("Encountered problem executing delegated Property-calculate logic in " + SafeDisplayNameSuffixed + SpcfExceptionTextFormatter.CreateInstance().FormatException(e), e);
				}
			}

			if (WasSkippedDuringLoad(abstractPropertyDefinition))
			{
				throw new SpcfPartialLoadException("Cannot get value of Property defined by " + abstractPropertyDefinition.SafeDisplayName + " because " + SafeDisplayName + " was partially loaded, and Property was not loaded");
			}

			object result = null;

			// Staged values take precedence only on the delegated-logic path, which is the same
			// condition under which SetPropertyImplementation stages them.
			bool useMapFirst = !abstractPropertyDefinition.IsDynamic() && ExecuteDelegatedPropertyLogic;
			bool isMapped = false;

			if (useMapFirst && PropertyMapContains(abstractPropertyDefinition))
			{
				result = GetDomainPropertyFromMap(abstractPropertyDefinition);
				isMapped = true;
			}

			if ( ! isMapped)
			{
				// Before a dynamic value is read, custom dynamic storage the bridge reports
				// uninitialized is asked to restore the entity's dynamic values into it.
				if (abstractPropertyDefinition.IsDynamic() && mCustomSpecializationData != null && mCustomSpecializationData is ISpcfEntityDynamicValues)
				{
					ISpcfEntityDynamicValues dynamicValues = (ISpcfEntityDynamicValues) mCustomSpecializationData;
					if ( ! MetadataAccessDelegate.IsInitialized(dynamicValues))
					{
						dynamicValues.RestoreDynamicValues(mOwningEntity);
					}
				}

				if (IsPropertySetLocalUnchecked(abstractPropertyDefinition, SpcfPropertySetTrackingMode.All))
				{
					result = GetDomainProperty(abstractPropertyDefinition);
				}
				else
				{
					// An unset property is given its default, and SetDomainProperty marks it set;
					// after load that also marks the entity dirty, so the first read of an unset
					// property changes the dirty state.
					object defaultValue = abstractPropertyDefinition.DefaultValue;
					SetDomainProperty(abstractPropertyDefinition, defaultValue);
					result = defaultValue;
				}

				if (result != null)
				{
					// A collection value gets a change notifier once, routing content edits to
					// TrackPropertySet, and dirty tracking is switched on only outside loading so
					// the loader's own changes are not counted.
					if (abstractPropertyDefinition.IsCollection())
					{
						ISpcfDataCollection collection = (ISpcfDataCollection)result;

						// This set being non-null also guarantees that the collection has already been converted into a changetracked version
						if ( ! collection.IsNotifierSet())
							collection.RegisterCollectionChangedNotifier(new SpcfCollectionChangedNotifier(this, abstractPropertyDefinition));

						if ( ! IsLoading())
							collection.EnableDirtyTracking();
					}
				}
			}

			if (useMapFirst)
			{
				SpcfPropertyDefinition propertyDefinition = (SpcfPropertyDefinition)abstractPropertyDefinition;
				try
				{
					// The read logic receives the result but cannot replace it; its return value
					// is ignored.
					PropertyLogicDelegate.Execute(mOwningEntity, SpcfPropertyAccess.Read, propertyDefinition, result);
				}
				catch (SpcfValidationException e)
				{
					ClearPropertiesMap();
					throw;
				}
				catch (Exception e)
				{
					ClearPropertiesMap();
					throw new SpcfDelegatedLogicException("Encountered problem executing delegated Property-read logic in " + SafeDisplayNameSuffixed + SpcfExceptionTextFormatter.CreateInstance().FormatException(e), e);
				}
			}

			return result;
		}

		/// <summary>
		/// Forwards to the entity that holds the property, throwing if no entity does.
		/// </summary>
		internal object  GetProperty(SpcfAbstractPropertyDefinition  abstractPropertyDefinition)
		{
			return GetEntityForPropertyUnchecked(abstractPropertyDefinition, true, false).EntityCommon.GetPropertyImplementation(abstractPropertyDefinition);
		}

		internal object  GetProperty(SpcfBasicPropertyId  propertyId)
		{
			if (propertyId == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "propertyId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (propertyId is SpcfPropertyId)
			{
				return GetProperty(((SpcfPropertyId)propertyId).PropertyDefinition);
			}

			if (propertyId is SpcfVirtualExtensionPropertyId)
			{
				throw new SpcfIllegalArgumentException("Cannot get Extension by use of Virtual Extension Property ID " + propertyId.PropertyIdName + " in " + SafeDisplayName, 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			return GetProperty(propertyId.InternalName);
		}

		internal object  GetProperty(string  lookupName)
		{
			SpcfPair<SpcfEntity, SpcfAbstractPropertyDefinition> associatedEntity = GetEntityForPropertyUnchecked(lookupName, false);

			SpcfEntity entity = associatedEntity.KeyItem;
			SpcfAbstractPropertyDefinition propertyDefinition = associatedEntity.ValueItem;

			return entity.EntityCommon.GetPropertyImplementation(propertyDefinition);
		}

		internal object  GetDynamicProperty(string  propertyName)
		{
			string lookupName = SpcfEntityNamesAndTypes.CreateDynamicSpecializationPropertyLookupName(propertyName);
			return GetProperty(FindPropertyDefinitionUnchecked(lookupName, true, true, false));
		}

		internal object  GetCustomField(string  propertyName)
		{
			string lookupName = SpcfEntityNamesAndTypes.CreateCustomFieldLookupName(propertyName);
			return GetProperty(FindPropertyDefinitionUnchecked(lookupName, true, true, false));
		}

		#endregion local property processing


		#region local Extension Entity processing

		/// <summary>
		/// Extension slots follow every property slot; index is the extending type's
		/// ExtendingTypeIndex.
		/// </summary>
		internal void  SetExtensionInternal(int  index, SpcfEntity  extendingEntity)
		{
			Objects[checked(index + ExtensionsObjectsOffset())] = extendingEntity;
		}

		internal SpcfEntity  GetExtensionUnchecked(int  index)
		{
			return (SpcfEntity) Objects[checked(index + ExtensionsObjectsOffset())];
		}

		/// <summary>
		/// After load, a missing extension is created with its parameterless constructor, linked
		/// back to this entity, and stored, so the result can be null only while loading.
		/// </summary>
		internal SpcfEntity  GetExtensionUnchecked(SpcfEntityType  extendingType)
		{
			SpcfEntity extension = GetExtensionUnchecked(extendingType.ExtendingTypeIndex);

			if ( ! IsLoading() && extension == null)
			{
				extension = (SpcfEntity) SpcfClass.CreateInstanceFromType(extendingType.ActualType, new object[0], new System.Type[0]);
				extension.EntityCommon.ExtendedEntityInternal = mOwningEntity;

				SetExtensionInternal(extendingType.ExtendingTypeIndex, extension);
			}

			return extension;
		}

		/// <summary>
		/// While loading, the slot is returned as is, without creating an extension. Otherwise the
		/// type must have an Entity Type, be an Extension, and contribute to this entity's
		/// definition or one of its superclasses.
		/// </summary>
		internal SpcfEntity  GetExtension(System.Type  extensionType)
		{
			if (extensionType == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "extensionType", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			SpcfEntityType typeOfExtension = SpcfAbstractEntityType.GetEntityType(extensionType);

			if (IsLoading())
				return GetExtensionUnchecked(typeOfExtension.ExtendingTypeIndex);

			if (typeOfExtension == null)
			{
				throw new SpcfUndefinedTypeException("Cannot get Extension of type '" + SpcfClass.GetFullName(extensionType) + "' from " + SafeDisplayName + " because type has no Entity Type");
			}

			if (typeOfExtension.IsExtension() == false)
			{
				throw new SpcfModelConstraintException("Cannot get Extension of type " + typeOfExtension.SafeDisplayName + " from " + SafeDisplayName + " because type does not extend anything");
			}

			if (Definition.IsContributingTypeUnchecked(typeOfExtension) == false)
			{
				throw new SpcfModelConstraintException("Cannot get Extension of type " + typeOfExtension.SafeDisplayName + " from " + SafeDisplayName + " because type does not extend this type of Entity nor any of its superclasses");
			}

			return GetExtensionUnchecked(typeOfExtension);
		}

		/// <summary>
		/// Copies admin values from another copy of the same runtime type. A new entity takes ID,
		/// creator, dates, modifier and version from a saved source, written to the fields directly
		/// so set-once checks and set tracking are bypassed. A saved entity must match the source's
		/// ID, creator and created date, must not be newer by modified date or version, and then
		/// takes only modifier, modified date and version.
		/// </summary>
		internal void  Reconcile(SpcfEntity  sourceEntity)
		{
			if (sourceEntity == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "sourceEntity", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (sourceEntity.GetType() != mOwningEntity.GetType())
			{
				throw new SpcfTypeMismatchException("Cannot reconcile " + SafeDisplayName + " from source " + sourceEntity.EntityCommon.SafeDisplayName);
			}

			if (IsNew())
			{
				if (sourceEntity.EntityCommon.IsNew())
				{
					throw new SpcfIllegalArgumentException("Cannot reconcile new " + SafeDisplayName + " from new source " + sourceEntity.EntityCommon.SafeDisplayName, 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				}

				mUniqueId = sourceEntity.Id;
				mCreatorId = sourceEntity.CreatorId;
				mCreatedDate = sourceEntity.CreatedDate;
				mModifierId = sourceEntity.ModifierId;
				mModifiedDate = sourceEntity.ModifiedDate;
				mVersion = sourceEntity.Version;

				return;
			}

			if (sourceEntity.EntityCommon.IsNew())
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from new " + sourceEntity.EntityCommon.SafeDisplayName, 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			SpcfUniqueId sourceUid = sourceEntity.Id;
			if (sourceUid == null)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because source Entity has null ID", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			// This entity's ID is read through Id, which throws if a partial load skipped it.
			if (Id.CompareTo(sourceUid) != 0)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because unique IDs do not match", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			string sourceCreatorId = sourceEntity.CreatorId;
			if (sourceCreatorId == null)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because source Entity has null creator ID", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			if (string.CompareOrdinal(CreatorId, sourceCreatorId) != 0)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because creator ID values do not match", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			SpcfCalendar sourceCreatedDate = sourceEntity.CreatedDate;
			if (sourceCreatedDate == null)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because source Entity has null created date", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			if (CreatedDate.CompareTo(sourceCreatedDate) != 0)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because created dates do not match", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			string sourceModifierId = sourceEntity.ModifierId;
			if (sourceModifierId == null)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because source Entity has null modifier ID", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			SpcfCalendar sourceModifiedDate = sourceEntity.ModifiedDate;
			if (sourceModifiedDate == null)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because source Entity has null modified date", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			// Equal modified dates and equal versions are accepted; only a source older than this
			// entity is rejected.
			if (ModifiedDate.CompareTo(sourceModifiedDate) > 0)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because first Entity has modified date later than second Entity", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			if (Version > sourceEntity.Version)
			{
				throw new SpcfIllegalArgumentException("Cannot reconcile previously saved " + SafeDisplayName + " from previously saved " + sourceEntity.EntityCommon.SafeDisplayName + " because first Entity has version greater than second Entity", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			// Written to the fields directly, so neither set tracking nor dirty flags are touched.
			mModifierId = sourceEntity.ModifierId;
			mModifiedDate = sourceEntity.ModifiedDate;
			mVersion = sourceEntity.Version;
		}

		#endregion local Extension Entity processing


		#region local Visitor processing

		/// <summary>
		/// Uses the map as a set: returns true once per non-null object and records it, so later
		/// encounters of the same object are skipped.
		/// </summary>
		private static bool  IsUnvisitedObject(object  obj, SpcfHashMap<object, object>  cycleDetector)
		{
			if (obj == null)
				return false;

			if (cycleDetector.ContainsKey(obj))
				return false;

			cycleDetector.Add(obj, null);

			return true;
		}

		/// <summary>
		/// Dispatches an entity-valued property by its collection type: lists and tagged lists are
		/// walked by index, sets and tagged sets by iterator, and anything else is treated as a
		/// single entity. Each element is visited at the depth passed in.
		/// </summary>
		private static void  VisitEntity(ISpcfEntityVisitor  visitor, bool  inMemoryOnly, SpcfAbstractPropertyDefinition  abstractPropertyDefinition, object  propertyValue, SpcfHashMap<object, object>  cycleDetector, int  depth, SpcfMetadataAccessBridge  metadataAccessDelegate)
		{
			if (abstractPropertyDefinition.CollectionType == typeof(ISpcfDataList<>))
			{
				ISpcfNonGenericDataList entities = (ISpcfNonGenericDataList)propertyValue;

				int size = entities.Size;
				for (int i = 0; i < size; ++i)
				{
					Visit((SpcfEntity)entities.ItemGet(i), visitor, inMemoryOnly, cycleDetector, depth, metadataAccessDelegate);
				}
			}
			else if (abstractPropertyDefinition.CollectionType == typeof(ISpcfTaggedValueDataList<>))
			{
				ISpcfNonGenericDataList entities = (ISpcfNonGenericDataList)propertyValue;

				int size = entities.Size;
				for (int i = 0; i < size; ++i)
				{
					Visit((SpcfEntity)entities.ItemGet(i), visitor, inMemoryOnly, cycleDetector, depth, metadataAccessDelegate);
				}
			}
			else if (abstractPropertyDefinition.CollectionType == typeof(ISpcfDataSet<>) || abstractPropertyDefinition.CollectionType == typeof(ISpcfTaggedValueDataSet<>))
			{
				ISpcfNonGenericDataSet entities = (ISpcfNonGenericDataSet)propertyValue;

				ISpcfIterator<Object> it = entities.ObjectIterator;
				while (it.HasNext())
				{
					Visit((SpcfEntity)it.Next(), visitor, inMemoryOnly, cycleDetector, depth, metadataAccessDelegate);
				}
			}
			else
			{
				Visit((SpcfEntity)propertyValue, visitor, inMemoryOnly, cycleDetector, depth, metadataAccessDelegate);
			}
		}

		/// <summary>
		/// Same dispatch for plain data objects, which are each reported to the visitor once but
		/// are not descended into.
		/// </summary>
		private static void  VisitDataObject(ISpcfEntityVisitor  visitor, SpcfAbstractPropertyDefinition  abstractPropertyDefinition, object  propertyValue, SpcfHashMap<object, object>  cycleDetector, int  depth)
		{
			if (abstractPropertyDefinition.CollectionType == typeof(ISpcfDataList<>))
			{
				ISpcfNonGenericDataList objects = (ISpcfNonGenericDataList)propertyValue;

				int size = objects.Size;
				for (int i = 0; i < size; ++i)
				{
					Object obj = objects.ItemGet(i);
					if (IsUnvisitedObject(obj, cycleDetector))
					{
						visitor.VisitDataObject(obj, depth);
					}
				}
			}
			else if (abstractPropertyDefinition.CollectionType == typeof(ISpcfTaggedValueDataList<>))
			{
				ISpcfNonGenericDataList objects = (ISpcfNonGenericDataList)propertyValue;

				int size = objects.Size;
				for (int i = 0; i < size; ++i)
				{
					Object obj = objects.ItemGet(i);
					if (IsUnvisitedObject(obj, cycleDetector))
					{
						visitor.VisitDataObject(obj, depth);
					}
				}
			}
			else if (abstractPropertyDefinition.CollectionType == typeof(ISpcfDataSet<>) || abstractPropertyDefinition.CollectionType == typeof(ISpcfTaggedValueDataSet<>))
			{
				ISpcfNonGenericDataSet objects = (ISpcfNonGenericDataSet)propertyValue;

				ISpcfIterator<Object> it = objects.ObjectIterator;
				while (it.HasNext())
				{
					Object obj = it.Next();
					if (IsUnvisitedObject(obj, cycleDetector))
					{
						visitor.VisitDataObject(obj, depth);
					}
				}
			}
			else
			{
				Object obj = propertyValue;
				if (IsUnvisitedObject(obj, cycleDetector))
				{
					visitor.VisitDataObject(obj, depth);
				}
			}
		}

		/// <summary>
		/// Skips calculated properties when no logic delegate exists, and unset properties when
		/// walking in memory only or when the entity was partially loaded; every other property is
		/// visited.
		/// </summary>
		private static bool  ShouldVisitProperty(SpcfEntity  entity, SpcfAbstractPropertyDefinition  abstractPropertyDefinition, bool  isCalculated, bool  isPropertySet, bool  inMemoryOnly, SpcfMetadataAccessBridge  metadataAccessDelegate)
		{
			SpcfEntityCommon entityCommon = entity.EntityCommon;

			// If there is no Delegate, the Entity cannot possibly know how to calculate the property, so skip it
			if (isCalculated && ! IsPropertyLogicDelegateSet())
				return false;

			if ( ! isPropertySet)
			{
				// Loading from the database, if the property is unset the corresponding DB columns probably were 
				// null, so simply skip it
				if (inMemoryOnly)
					return false;

				// If Entity was partially loaded, obviously it is intentional to not set the property
				if (entityCommon.WasPartiallyLoaded())
					return false;
			}

			return true;
		}

		/// <summary>
		/// Walks the instance definition's properties, then its dynamic properties. Properties
		/// declared by Extensions are skipped on non-extension entities because VisitExtensions
		/// visits each extension entity itself. Null values are validated outside loading and
		/// visited; non-null entity and data-object values are recursed into at depth plus one, and
		/// other values are visited at the current depth.
		/// </summary>
		private static void  VisitPropertyDefinitions(SpcfEntity  entity, ISpcfEntityVisitor  visitor, bool  inMemoryOnly, SpcfHashMap<object, object>  cycleDetector, int  depth, SpcfMetadataAccessBridge  metadataAccessDelegate)
		{
			SpcfEntityCommon entityCommon = entity.EntityCommon;
			SpcfAbstractEntityType instanceDefinition = entityCommon.InstanceDefinition;

			object value = null;
			bool isCalculated = false;
			bool isSet = false;
			bool shouldVisit = false;

			ISpcfIterator<SpcfPropertyDefinition> it = instanceDefinition.PropertyDefinitionsClosure.Iterator;
			while (it.HasNext())
			{
				SpcfPropertyDefinition propertyDefinition = it.Next();

				if (entity.EntityInfo.Definition.IsExtension() == false && propertyDefinition.DefiningEntityType.IsExtension() == true)
					continue;

				isCalculated = propertyDefinition.IsCalculated();

				// Unset properties are still validated with a null value outside loading, before
				// deciding whether to read them.
				isSet = entityCommon.IsPropertySetLocalUnchecked(propertyDefinition, SpcfPropertySetTrackingMode.All);

				// Simply call this for potential side-effect of throwing exception if simply touching it causes Hibernate to instantiate the object that contains it
				if ( ! entityCommon.IsLoading() && ! isSet)
				{
					visitor.ValidateProperty(entity, propertyDefinition, null);
				}

				shouldVisit = ShouldVisitProperty(entity, propertyDefinition, isCalculated, isSet, inMemoryOnly, metadataAccessDelegate);

				if (shouldVisit)
				{
					value = entityCommon.GetPropertyImplementation(propertyDefinition);

					if (value == null)
					{
						if ( ! entityCommon.IsLoading())
						{
							visitor.ValidateProperty(entity, propertyDefinition, value);
						}

						visitor.VisitProperty(entity, propertyDefinition, value, depth);
					}
					else
					{
						// Load of uninitialized proxy
						bool isMutable = true;
						if (entity.IsMetamodel())
						{
							if (entity is SpcfAbstractEntityType)
							{
								SpcfAbstractEntityType type = (SpcfAbstractEntityType) entity;

								if (type.IsUnmodifiable())
									isMutable = false;
							}
							else
							{
								SpcfAbstractPropertyDefinition property = (SpcfAbstractPropertyDefinition) entity;

								if (property.IsUnmodifiable())
									isMutable = false;
							}
						}

						/* This needs to skip all unmodifiable DDD entities (instance defs plus property defs underneath them), all of which are static.
						 */
						if (inMemoryOnly == false || (isMutable && metadataAccessDelegate.IsInitialized(value)))
						{
							// In memory-only walks, values of unmodifiable metamodel entities and
							// values the bridge reports uninitialized are neither validated nor
							// visited.
							visitor.ValidateProperty(entity, propertyDefinition, value);

							if (propertyDefinition.IsDataEntity()) // You only get here if it is set, loaded, or calculated
							{
								VisitEntity(visitor, inMemoryOnly, propertyDefinition, value, cycleDetector, checked(depth + 1), metadataAccessDelegate);
							}
							else if (propertyDefinition.IsDataObject())
							{
								VisitDataObject(visitor, propertyDefinition, value, cycleDetector, checked(depth + 1));
							}
							else
							{
								visitor.VisitProperty(entity, propertyDefinition, value, depth);
							}
						}
					}
				}
			}

			// Dynamic properties follow the same flow, except that no metamodel mutability check
			// applies and none is treated as calculated.
			ISpcfIterator<SpcfDynamicPropertyDefinition> dynamicIt = entity.EntityCommon.InstanceDefinition.DynamicPropertyDefinitionsClosure.Iterator;
			while (dynamicIt.HasNext())
			{
				SpcfDynamicPropertyDefinition propertyDefinition = dynamicIt.Next();

				isSet = entityCommon.IsPropertySetLocalUnchecked(propertyDefinition, SpcfPropertySetTrackingMode.All);

				// Simply call this for potential side-effect of throwing exception if simply touching it causes Hibernate to instantiate the object that contains it
				if ( ! entityCommon.IsLoading() && ! isSet)
				{
					visitor.ValidateProperty(entity, propertyDefinition, null);
				}

				shouldVisit = ShouldVisitProperty(entity, propertyDefinition, false, isSet, inMemoryOnly, metadataAccessDelegate);

				if (shouldVisit)
				{
					value = entityCommon.GetPropertyImplementation(propertyDefinition);

					if (value == null)
					{
						if ( ! entityCommon.IsLoading())
						{
							visitor.ValidateProperty(entity, propertyDefinition, value);
						}

						visitor.VisitProperty(entity, propertyDefinition, value, depth);
					}
					else if (inMemoryOnly == false || metadataAccessDelegate.IsInitialized(value))
					{
						visitor.ValidateProperty(entity, propertyDefinition, value);

						if (propertyDefinition.IsDataEntity()) // You only get here if it is set, loaded, or calculated
						{
							VisitEntity(visitor, inMemoryOnly, propertyDefinition, value, cycleDetector, checked(depth + 1), metadataAccessDelegate);
						}
						else if (propertyDefinition.IsDataObject())
						{
							VisitDataObject(visitor, propertyDefinition, value, cycleDetector, checked(depth + 1));
						}
						else
						{
							visitor.VisitProperty(entity, propertyDefinition, value, depth);
						}
					}
				}
			}
		}

		/// <summary>
		/// Visits each extension's entity at the same depth as its owner. GetExtensionUnchecked
		/// creates a missing extension after load, and in memory-only walks extensions the bridge
		/// reports uninitialized are skipped.
		/// </summary>
		private static void  VisitExtensions(SpcfEntity  entity, ISpcfEntityVisitor  visitor, bool  inMemoryOnly, SpcfHashMap<object, object>  cycleDetector, int  depth, SpcfMetadataAccessBridge  metadataAccessDelegate)
		{
			SpcfEntityCommon entityCommon = entity.EntityCommon;
			SpcfAbstractEntityType instanceDefinition = entityCommon.InstanceDefinition;

			ISpcfDataList<SpcfEntityType> extendingTypesClosure = SpcfAbstractEntityType.GetExtendingTypesClosure(instanceDefinition);
			if (extendingTypesClosure.Size > 0)
			{
				ISpcfIterator<SpcfEntityType> extendingIt = extendingTypesClosure.Iterator;
				while (extendingIt.HasNext())
				{
					SpcfEntityType extendingType = extendingIt.Next();

					SpcfEntity extension = entityCommon.GetExtensionUnchecked(extendingType);

					if ( ! inMemoryOnly || metadataAccessDelegate.IsInitialized(extension))
					{
						Visit(extension, visitor, inMemoryOnly, cycleDetector, depth, metadataAccessDelegate);
					}
				}
			}
		}

		/// <summary>
		/// Visits an entity at most once per cycle detector: the entity itself, then its
		/// properties, then its extensions. Null entities and entities already seen are ignored.
		/// </summary>
		private static void  Visit(SpcfEntity  entity, ISpcfEntityVisitor  visitor, bool  inMemoryOnly, SpcfHashMap<object, object>  cycleDetector, int  depth, SpcfMetadataAccessBridge  metadataAccessDelegate)
		{
			if (entity == null)
				return;

			if (IsUnvisitedObject(entity, cycleDetector) == false)
				return;

			visitor.VisitEntity(entity, depth);

			VisitPropertyDefinitions(entity, visitor, inMemoryOnly, cycleDetector, depth, metadataAccessDelegate);

			VisitExtensions(entity, visitor, inMemoryOnly, cycleDetector, depth, metadataAccessDelegate);
		}

		internal void  Visit(ISpcfEntityVisitor  visitor, bool  inMemoryOnly)
		{
			if (visitor == null)
			{
				throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "visitor", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}

			// Each walk from a single entity starts with a fresh cycle detector at depth 0.
			Visit(mOwningEntity, visitor, inMemoryOnly, SpcfHashMap<object, object>.CreateInstance<object, object>(), 0, MetadataAccessDelegate);
		}

		/// <summary>
		/// One cycle detector is shared across all roots, so an entity reachable from several roots
		/// is visited only once, under the first root that reaches it.
		/// </summary>
		internal static void  Visit(SpcfList<SpcfEntity>  entities, ISpcfEntityVisitor  visitor, bool  inMemoryOnly)
		{
			SpcfParamValidator.CheckIsNotNull(entities, "entities", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			SpcfParamValidator.CheckIsNotNull(visitor, "visitor", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);

			SpcfHashMap<object, object> cycleDetector = SpcfHashMap<object, object>.CreateInstance<object, object>();

			ISpcfIterator<SpcfEntity> it = entities.Iterator;
			while (it.HasNext())
			{
				Visit(it.Next(), visitor, inMemoryOnly, cycleDetector, 0, MetadataAccessDelegate);
			}
		}

		#endregion local Visitor processing


		#region local custom specialization APIs

		/// <summary>
		/// Data stored here is what GetPropertyImplementation consults to restore dynamic values
		/// before a dynamic property read.
		/// </summary>
		internal void  StoreCustomSpecializationData(object  data)
		{
			mCustomSpecializationData = data;
		}

		internal object  RetrieveCustomSpecializationData()
		{
			return mCustomSpecializationData;
		}

		#endregion local custom specialization APIs


		#region generally useful internal properties

		/// <summary>
		/// Throws SpcfNotInitializedException until InitializeMetadataAccessDelegate has run;
		/// IsMetadataAccessDelegateSet probes the same state without an exception.
		/// </summary>
		internal static SpcfMetadataAccessBridge  MetadataAccessDelegate
		{
		   get
		   {
			   if (sMetadataAccessDelegate == null)
			   {
				   throw new SpcfNotInitializedException("Metadata Access Delegate", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			   }
			   return sMetadataAccessDelegate;
		   }
		}

		internal static ISpcfPropertyLogicDelegate  PropertyLogicDelegate
		{
		   get
		   {
			   if (sPropertyLogicDelegate == null)
			   {
				   throw new SpcfNotInitializedException("Property logic Delegate", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			   }
			   return sPropertyLogicDelegate;
		   }
		}

		/// <summary>
		/// Generated from a random unique ID the first time it is read and then reused; assigning
		/// null makes the next read generate a new one.
		/// </summary>
		internal string  TempId
		{
		   get
		   {
			   if (mTemporaryUniqueId == null)
			   {
				   mTemporaryUniqueId = SpcfUniqueId.GenerateRandomUniqueId().ToString();
			   }
			   return mTemporaryUniqueId;
		   }
		   set
		   {
			   mTemporaryUniqueId = value;
		   }
		}

		/// <summary>
		/// Also generated lazily and kept; once read, IsDebugIdSet turns true and later
		/// GetSafeDisplayName output includes it.
		/// </summary>
		internal string  DebugId
		{
		   get
		   {
			   if (mDebugId == null)
				   mDebugId = SpcfUniqueId.GenerateRandomUniqueId().ToString();

			   return mDebugId;
		   }
		}

		internal string  SafeDisplayName
		{
		   get
		   {
			   return GetSafeDisplayName(false);
		   }
		}

		internal string  SafeDisplayNameSuffixed
		{
		   get
		   {
			   return GetSafeDisplayName(false) + ": ";
		   }
		}

		/// <summary>
		/// Set-once link to the owning entity. For metamodel entities the standard count comes from
		/// the exact runtime type, with any other metamodel type treated as a dynamic property
		/// definition, and the owning entity's bits are sized at once to two banks of that count.
		/// </summary>
		internal SpcfEntity  OwningEntity
		{
		   get
		   {
			   return mOwningEntity;
		   }
		   set
		   {
			   if (value == null)
			   {
				   throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "owningEntity", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			   }

			   if (mOwningEntity != null)
			   {
				   throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Owning Entity", mOwningEntity, value);
			   }

			   mOwningEntity = value;

			   if (mOwningEntity.IsMetamodel())
			   {
				   if (value.GetType() == typeof(SpcfEntityType))
					   mStandardPropertiesCount = SpcfEntityType.SpcfEntityTypePropertyId.TotalProperties;
				   else if (value.GetType() == typeof(SpcfPropertyDefinition))
					   mStandardPropertiesCount = SpcfPropertyDefinition.SpcfPropertyDefinitionPropertyId.TotalProperties;
				   else if (value.GetType() == typeof(SpcfDynamicEntityType))
					   mStandardPropertiesCount = SpcfDynamicEntityType.SpcfDynamicEntityTypePropertyId.TotalProperties;
				   else
					   mStandardPropertiesCount = SpcfDynamicPropertyDefinition.SpcfDynamicPropertyDefinitionPropertyId.TotalProperties;

				   value.InitializeBits(checked(2 * mStandardPropertiesCount));
			   }
		   }
		}

		/// <summary>
		/// Returns null when no definition resolves or the resolved one is not dynamic.
		/// </summary>
		internal SpcfDynamicEntityType  DynamicSpecialization
		{
		   get
		   {
			   SpcfAbstractEntityType instanceDefinition = InstanceDefinition;

			   if (instanceDefinition == null)
				   return null;

			   if (instanceDefinition.IsDynamic() == false)
				   return null;

			   return (SpcfDynamicEntityType) instanceDefinition;
		   }
		   set
		   {
			   if (value == null)
			   {
				   throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "dynamicSpecialization", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			   }

			   // Dynamic Specialization in Extension means setting it on extended instance
			   if (Definition.IsExtension())
			   {
				   ExtendedEntity.DynamicSpecialization = value;
			   }
			   else
			   {
				   InitializeInstanceDefinition(value);
			   }
		   }
		}

		/// <summary>
		/// Once an ID is recorded it can only be reassigned the same ID. A non-null value is
		/// resolved through the bridge, must name a dynamic type, and is then applied through
		/// DynamicSpecialization, which records the ID again. A null value while none is recorded
		/// does nothing.
		/// </summary>
		internal SpcfUniqueId  DynamicSpecializationTypeId
		{
		   get
		   {
			   return mDynamicSpecializationTypeId;
		   }
		   set
		   {
			   if (mDynamicSpecializationTypeId != null)
			   {
				   if (value == null)
				   {
					   throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "Dynamic Specialization Type ID", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				   }

				   if (mDynamicSpecializationTypeId.CompareTo(value) != 0)
				   {
					   throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Dynamic Specialization Type ID", mDynamicSpecializationTypeId, value);
				   }
			   }

			   if (value != null)
			   {
				   SpcfAbstractEntityType associatedType = MetadataAccessDelegate.GetEntityType(value);
				   if (associatedType == null)
				   {
					   throw new SpcfUndefinedTypeException("No Entity Type is defined for ID '" + value.ToString() + "'");
				   }

				   if (associatedType.IsDynamic() == false)
				   {
					   throw new SpcfTypeMismatchException("Entity Type with ID '" + value.ToString() + "' is not dynamic");
				   }

				   DynamicSpecialization = (SpcfDynamicEntityType) associatedType;
			   }
		   }
		}

		/// <summary>
		/// Resolves the definition on first read; the result is still null while metadata is not
		/// initialized.
		/// </summary>
		internal SpcfAbstractEntityType  InstanceDefinition
		{
		   get
		   {
			   if (mInstanceDefinition == null)
			   {
				   InitializeInstanceDefinition(null);
			   }

			   return mInstanceDefinition;
		   }
		}

		/// <summary>
		/// Strips any dynamic specialization and returns the underlying Entity Type.
		/// </summary>
		internal SpcfEntityType  Definition
		{
		   get
		   {
			   SpcfAbstractEntityType instanceDefinition = InstanceDefinition;
			   if (instanceDefinition == null)
				   return null;

			   return instanceDefinition.FirstNonDynamicSpecializedType;
		   }
		}

		/// <summary>
		/// After load, reading asserts that a partial load did not skip the ID, and an Extension
		/// with no ID adopts its extended entity's ID through the setter, which records it as set.
		/// While loading the raw field is returned.
		/// </summary>
		internal SpcfUniqueId  Id
		{
		   get
		   {
			   if ( ! IsLoading())
			   {
				   AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityPropertyId.Id);

				   if (mUniqueId == null)
				   {
					   SpcfEntityType definingType = Definition;
					   if (definingType != null)
					   {
						   if (definingType.IsExtension())
						   {
							   Id = ExtendedEntity.Id;
						   }
					   }
				   }
			   }

			   return mUniqueId;
		   }
		   // Outside loading a set ID cannot be cleared or changed, though assigning the same
		   // value is accepted and tracked again; while loading any value is accepted.
		   set
		   {
			   if ( ! IsLoading() && mUniqueId != null)
			   {
				   if (value == null)
				   {
					   throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "uniqueId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				   }

				   if (mUniqueId.CompareTo(value) != 0)
				   {
					   throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Unique ID", mUniqueId, value);
				   }
			   }

			   mUniqueId = value;

			   TrackQueryableMetamodelPropertySet(SpcfEntityPropertyId.Id);
		   }
		}

		internal SpcfUniqueId  IdUnchecked
		{
		   get
		   {
			   return mUniqueId;
		   }
		}

		/// <summary>
		/// Starts at the default realm ID, so an unassigned realm reads as that value.
		/// </summary>
		private long  mRealmId = sVpdDefaultRealmId;

		internal long  RealmId
		{
		   get
		   {
			   if ( ! IsLoading())
			   {
				   AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityPropertyId.RealmId);
			   }
			   return mRealmId;
		   }
		   // The first assignment wins. Later assignments of the same value or of the default
		   // realm ID leave it unchanged, and any other value throws; every accepted call still
		   // records the property as set.
		   set
		   {
			   if (mIsRealmIdSet)
			   {
				   if (mRealmId != value && value != sVpdDefaultRealmId)
				   {
					   throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Realm ID", mRealmId, value);
				   }
			   }
			   else
			   {
				   mRealmId = value;

				   mIsRealmIdSet = true;
			   }

			   TrackQueryableMetamodelPropertySet(SpcfEntityPropertyId.RealmId);
		   }
		}

		internal long  RealmIdUnchecked
		{
		   get
		   {
			   return mRealmId;
		   }
		}

		internal string  CreatorId
		{
		   get
		   {
			   if ( ! IsLoading())
			   {
				   AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityPropertyId.CreatorId);
			   }

			   return mCreatorId;
		   }
		   // Outside loading, a non-null creator ID can be reassigned only the identical string,
		   // compared ordinally, and cannot be cleared.
		   set
		   {
			   if ( ! IsLoading() && mCreatorId != null)
			   {
				   if (value == null)
				   {
					   throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "creatorId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				   }

				   if (string.CompareOrdinal(mCreatorId, value) != 0)
				   {
					   throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Creator ID", mCreatorId, value);
				   }
			   }

			   mCreatorId = value;

			   TrackQueryableMetamodelPropertySet(SpcfEntityPropertyId.CreatorId);
		   }
		}

		internal string  CreatorIdUnchecked
		{
		   get
		   {
			   return mCreatorId;
		   }
		}

		internal SpcfCalendar  CreatedDate
		{
		   get
		   {
			   if ( ! IsLoading())
			   {
				   AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityPropertyId.CreatedDate);
			   }

			   return mCreatedDate;
		   }
		   // Same set-once rule as the creator ID, with values compared by CompareTo.
		   set
		   {
			   if ( ! IsLoading() && mCreatedDate != null)
			   {
				   if (value == null)
				   {
					   throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "createdDate", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				   }

				   if (mCreatedDate.CompareTo(value) != 0)
				   {
					   throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Created Date", mCreatedDate, value);
				   }
			   }

			   mCreatedDate = value;

			   TrackQueryableMetamodelPropertySet(SpcfEntityPropertyId.CreatedDate);
		   }
		}

		internal string  ModifierId
		{
		   get
		   {
			   if ( ! IsLoading())
			   {
				   AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityPropertyId.ModifierId);
			   }

			   return mModifierId;
		   }
		   set
		   {
			   // Outside loading a set modifier ID can be replaced but not cleared.
			   if ( ! IsLoading() && mModifierId != null)
			   {
				   if (value == null)
				   {
					   throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "modifierId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				   }
			   }

			   // Modifier can legitimately change, so no 'unequal' check like all the others has makes sense
			   mModifierId = value;

			   TrackQueryableMetamodelPropertySet(SpcfEntityPropertyId.ModifierId);
		   }
		}

		internal string  ModifierIdUnchecked
		{
		   get
		   {
			   return mModifierId;
		   }
		}

		internal SpcfCalendar  ModifiedDate
		{
		   get
		   {
			   if ( ! IsLoading())
			   {
				   AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityPropertyId.ModifiedDate);
			   }

			   return mModifiedDate;
		   }
		   // Outside loading the modified date may stay the same or move forward, but not
		   // backward, and cannot be cleared once set.
		   set
		   {
			   if ( ! IsLoading() && mModifiedDate != null)
			   {
				   if (value == null)
				   {
					   throw new SpcfArgumentNullException(SafeDisplayNameSuffixed + "modifiedDate", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				   }

				   if (mModifiedDate.CompareTo(value) > 0)
				   {
					   throw new SpcfPropertyAlreadySetException(SafeDisplayNameSuffixed + "Modified Date", mModifiedDate, value);
				   }
			   }

			   mModifiedDate = value;

			   TrackQueryableMetamodelPropertySet(SpcfEntityPropertyId.ModifiedDate);
		   }
		}

		/// <summary>
		/// Starts at NewVersion, so IsNew stays true until a different version is assigned.
		/// </summary>
		private long  mVersion = NewVersion;

		internal long  Version
		{
		   get
		   {
			   if ( ! IsLoading())
			   {
				   AssertQueryableMetamodelPropertyNotSkippedDuringLoad(SpcfEntityPropertyId.Version);
			   }

			   return mVersion;
		   }
		   // Rejects any decrease, even while loading, and marks the version as explicitly set for
		   // IsSameVersion; starting from -1, any first value of -1 or more is accepted.
		   set
		   {
			   if (value < mVersion)
			   {
				   throw new SpcfArgumentOutOfRangeException(SafeDisplayNameSuffixed + "version is less than existing version", value.ToString(), 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			   }

			   mVersion = value;

			   mIsVersionSet = true;

			   TrackQueryableMetamodelPropertySet(SpcfEntityPropertyId.Version);
		   }
		}

		internal long  VersionUnchecked
		{
		   get
		   {
			   return mVersion;
		   }
		}

		/// <summary>
		/// Switching delegated logic on requires the property-logic delegate; switching it off is
		/// accepted at any time.
		/// </summary>
		internal bool  ExecuteDelegatedPropertyLogic
		{
		   get
		   {
			   return mExecuteDelegatedPropertyLogic;
		   }
		   set
		   {
			   if ( ! IsPropertyLogicDelegateSet())
			   {
				   if (value)
				   {
					   throw new SpcfIllegalStateException("Cannot enable executing delegated Property logic in " + SafeDisplayName + " when Property logic delegate is not set", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
				   }
			   }

			   mExecuteDelegatedPropertyLogic = value;
		   }
		}

		/// <summary>
		/// Created on first access, so even reading the map or its iterator allocates an empty map.
		/// </summary>
		internal SpcfHashMap<SpcfAbstractPropertyDefinition, object>  PropertiesMap
		{
		   get
		   {
			   if (mPropertiesMap == null)
			   {
				   mPropertiesMap = SpcfHashMap<object, object>.CreateInstance<SpcfAbstractPropertyDefinition, object>();
			   }

			   return mPropertiesMap;
		   }
		}

		private ISpcfIterator<SpcfPair<SpcfAbstractPropertyDefinition, object>>  PropertiesMapIterator
		{
		   get
		   {
			   return PropertiesMap.Iterator;
		   }
		}

		/// <summary>
		/// Resolves the instance definition first so the array has been sized; the result can still
		/// be null when no slots exist or metadata is not initialized.
		/// </summary>
		internal object[]  Objects
		{
		   get
		   {
			   if (mInstanceDefinition == null)
			   {
				   InitializeInstanceDefinition(null);
			   }

			   return mObjects;
		   }
		}

		/// <summary>
		/// Links this Extension to the entity it extends and tracks the extends property as set; an
		/// entity whose definition has no extends property is rejected.
		/// </summary>
		internal SpcfEntity  ExtendedEntityInternal
		{
		   set
		   {
			   SpcfPropertyDefinition extendsProperty = InstanceDefinition.ExtendsPropertyDefinition;
			   if (extendsProperty == null)
			   {
				   throw new SpcfIllegalArgumentException("Cannot set " + value.EntityCommon.SafeDisplayName + " as extended Entity because " + SafeDisplayName + " is not an Extension", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			   }

			   mExtendedEntity = value;

			   TrackPropertySet(extendsProperty);
		   }
		}

		private SpcfEntity  mExtendedEntity;

		/// <summary>
		/// After load, a missing extended entity is created with its parameterless constructor,
		/// this entity is placed in its extension slot, and the back link is set, so each
		/// references the other. Returns null when the definition extends nothing.
		/// </summary>
		internal SpcfEntity  ExtendedEntity
		{
		   get
		   {
			   if ( ! IsLoading() && mExtendedEntity == null)
			   {
				   SpcfEntityType extendedType = Definition.Extends;
				   if (extendedType != null) // because definition might not be resolved yet
				   {
					   SpcfEntity newExtendedEntity = (SpcfEntity) SpcfClass.CreateInstanceFromType(extendedType.ActualType, new object[0], new System.Type[0]);

					   newExtendedEntity.EntityCommon.SetExtensionInternal(Definition.ExtendingTypeIndex, mOwningEntity);

					   ExtendedEntityInternal = newExtendedEntity;
				   }
			   }

			   return mExtendedEntity;
		   }
		   set
		   {
			   ExtendedEntityInternal = value;
		   }
		}

		/// <summary>
		/// Set when any property is read or written before the metadata bridge is installed;
		/// afterwards every get or set through the implementation methods throws.
		/// </summary>
		private bool  mWasPreMetadata;

		/// <summary>
		/// Stores an extension in the slot for its type, resolving the actual runtime type through
		/// the bridge first so a proxy maps to the type it stands for.
		/// </summary>
		internal SpcfEntity  Extension
		{
		   set
		   {
			   SpcfMetadataAccessBridge metadataAccessDelegate = MetadataAccessDelegate;

			   System.Type actualType = metadataAccessDelegate.GetActualType(value);
			   SpcfEntityType entityType = metadataAccessDelegate.GetEntityType(actualType);

			   SetExtensionInternal(entityType.ExtendingTypeIndex, value);
		   }
		}

		#endregion generally useful internal properties
	}
}
