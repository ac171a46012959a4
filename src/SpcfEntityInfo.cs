using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
	/**
	 * <p> Exposes the internal state of an Entity for inspecting whether
	 * various states and state transitions apply to the Entity. </p>
	 *
	 * <p> This class provides access to the following facilities:
	 *
	 * <ul>
	 * <li> Whether the Entity has a dynamic specialization.</li>
	 * <li> Whether the Entity was loaded.</li>
	 * <li> Whether the Entity was loaded in part.</li>
	 * <li> Accessing the value of the current metadata access delegate bridge.
	 * </li>
	 * <li> Whether the Entity is new.</li>
	 * <li> Whether the Entity and the specified Entity have the same ID,
	 * version or object.</li>
	 * <li> Whether the Entity is dirty.</li>
	 * <li> Whether a Property is defined for the Entity.</li>
	 * <li> Whether the Entity was dirty while tracking within a scope.</li>
	 * <li> Turning on the tracking within a scope for whether the Entity
	 * is dirty.</li>
	 * <li> Resetting the tracking of whether the Entity is dirty within a
	 * scope.</li>
	 * <li> Whether a Property has been set, for the specified tracking
	 * mode.</li>
	 * <li> Getting the Properties that were set, for the specified tracking
	 * mode.</li>
	 * <li> Getting the Entity Type for the Entity and its dynamic
	 * specialization.</li>
	 * </ul>
	 * </p>
	 */
	public sealed class SpcfEntityInfo {
		private SpcfEntityCommon mEntityCommon;

		/// <summary>
		/// Internal so that only this assembly can wrap an entity's common state. All instance
		/// members forward to that state.
		/// </summary>
		internal SpcfEntityInfo(SpcfEntityCommon entityCommon) {
			mEntityCommon = entityCommon;
		}

		public Boolean HasDynamicSpecialization() {
			return EntityCommon.HasDynamicSpecialization();
		}

		public Boolean WasLoaded() {
			return EntityCommon.WasLoaded();
		}

		public Boolean WasPartiallyLoaded() {
			return EntityCommon.WasPartiallyLoaded();
		}

		/// <summary>
		/// The static members report process-wide delegate and metadata state rather than anything
		/// about one entity.
		/// </summary>
		public static Boolean IsMetadataAccessDelegateSet() {
			return SpcfEntityCommon.IsMetadataAccessDelegateSet();
		}

		public static Boolean IsMetadataInitialized() {
			return SpcfEntityCommon.IsMetadataInitialized();
		}

		public static Boolean IsPropertyLogicDelegateSet() {
			return SpcfEntityCommon.IsPropertyLogicDelegateSet();
		}

		public Boolean IsNew() {
			return EntityCommon.IsNew();
		}

		public Boolean IsSameId(SpcfEntity entity) {
			return EntityCommon.IsSameId(entity);
		}

		public Boolean IsSameVersion(SpcfEntity entity) {
			return EntityCommon.IsSameVersion(entity);
		}

		public Boolean IsSameIdAndVersion(SpcfEntity entity) {
			return EntityCommon.IsSameIdAndVersion(entity);
		}

		public Boolean IsSameObject(SpcfEntity entity) {
			return EntityCommon.IsSameObject(entity);
		}

		public Boolean IsPropertyDefined(SpcfAbstractPropertyDefinition abstractPropertyDefinition) {
			return EntityCommon.IsPropertyDefined(abstractPropertyDefinition);
		}

		public Boolean IsPropertyDefined(SpcfBasicPropertyId propertyId) {
			return EntityCommon.IsPropertyDefined(propertyId);
		}

		public Boolean IsPropertyDefined(String lookupName) {
			return EntityCommon.IsPropertyDefined(lookupName);
		}

		public Boolean IsTrackDirtyInScopeEnabled() {
			return EntityCommon.IsTrackDirtyInScopeEnabled();
		}

		public void EnableTrackDirtyInScope() {
			EntityCommon.EnableTrackDirtyInScope();
		}

		public Boolean IsDirtyInScope() {
			return EntityCommon.IsDirtyInScope();
		}

		public void ResetTrackDirtyInScope() {
			EntityCommon.ResetTrackDirtyInScope();
		}

		public Boolean IsPropertySet(
			SpcfAbstractPropertyDefinition abstractPropertyDefinition,
			SpcfEntityEnumerations.SpcfPropertySetTrackingMode trackingMode) {
			return EntityCommon.IsPropertySet(abstractPropertyDefinition, trackingMode);
		}

		/// <summary>
		/// Defaults to AfterLoad, so properties set only during load are not reported.
		/// </summary>
		public Boolean IsPropertySet(
			SpcfAbstractPropertyDefinition abstractPropertyDefinition) {
			return EntityCommon.IsPropertySet(abstractPropertyDefinition,
				SpcfEntityEnumerations.SpcfPropertySetTrackingMode.AfterLoad);
		}

		public Boolean IsPropertySet(SpcfBasicPropertyId propertyId,
			SpcfEntityEnumerations.SpcfPropertySetTrackingMode trackingMode) {
			return EntityCommon.IsPropertySet(propertyId, trackingMode);
		}

		public Boolean IsPropertySet(SpcfBasicPropertyId propertyId) {
			return EntityCommon.IsPropertySet(propertyId,
				SpcfEntityEnumerations.SpcfPropertySetTrackingMode.AfterLoad);
		}

		public Boolean IsPropertySet(String lookupName,
			SpcfEntityEnumerations.SpcfPropertySetTrackingMode trackingMode) {
			return EntityCommon.IsPropertySet(lookupName, trackingMode);
		}

		public Boolean IsPropertySet(String lookupName) {
			return EntityCommon.IsPropertySet(lookupName,
				SpcfEntityEnumerations.SpcfPropertySetTrackingMode.AfterLoad);
		}

		public SpcfArrayList<SpcfAbstractPropertyDefinition> GetPropertiesSet(
			SpcfEntityEnumerations.SpcfPropertySetTrackingMode trackingMode) {
			return EntityCommon.GetPropertiesSet(trackingMode);
		}

		public Boolean IsDirty() {
			return EntityCommon.IsDirty();
		}

		/// <summary>
		/// Answers for the instance definition, which may be the dynamic specialization rather than
		/// the base Entity Type.
		/// </summary>
		public Boolean IsFreestandingDynamicEntity() {
			return InstanceDefinition.DefinesFreestandingDynamicEntities();
		}

		private SpcfEntityCommon EntityCommon {
			get { return mEntityCommon; }
		}

		public String SafeDisplayName {
			get {
				return EntityCommon.OwningEntity.SafeDisplayName;
			}
		}

		public String SafeDisplayNameSuffixed {
			get {
				// Suffix form used to prefix messages with the entity name, for example "Name: ".
				return SafeDisplayName + ": ";
			}
		}

		public SpcfEntityType Definition {
			get {
				return EntityCommon.Definition;
			}
		}

		public SpcfDynamicEntityType DynamicSpecialization {
			get {
				return EntityCommon.DynamicSpecialization;
			}
		}

		public SpcfAbstractEntityType InstanceDefinition {
			get {
				return EntityCommon.InstanceDefinition;
			}
		}

		public static SpcfMetadataAccessBridge MetadataAccessDelegate {
			get {
				return SpcfEntityCommon.MetadataAccessDelegate;
			}
		}

		public static ISpcfPropertyLogicDelegate PropertyLogicDelegate {
			get {
				return SpcfEntityCommon.PropertyLogicDelegate;
			}
		}

		public Boolean ExecuteDelegatedPropertyLogic {
			get {
				return EntityCommon.ExecuteDelegatedPropertyLogic;
			}
		}

		public SpcfEntity ExtendedEntity {
			get {
				return EntityCommon.ExtendedEntity;
			}
		}

		/// <summary>
		/// Same as GetPropertiesSet with AfterLoad.
		/// </summary>
		public SpcfArrayList<SpcfAbstractPropertyDefinition> PropertiesSet {
			get {
				return EntityCommon.GetPropertiesSet(
				    SpcfEntityEnumerations.SpcfPropertySetTrackingMode.AfterLoad);
			}
		}
	}
}
