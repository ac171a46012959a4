/*
 * Holds a replaceable reference to one SpcfMetadata instance and forwards metadata lookups to it,
 * so callers keep one holder while the metadata underneath is swapped or dropped. Each lookup goes
 * through the private Metadata getter, which records LastAccessTime when ToTrackLastAccessTime is
 * on. The state queries (IsValidated, WasError, Invalidate, SequenceNumber, RealmId) read the
 * field directly, so they do not record access time and they tolerate a missing instance.
 * Assigning Metadata calls CleanUp on the instance being replaced; Clear and Unload just drop the
 * reference. A separate locked counter hands out sequence numbers that do not depend on the held
 * metadata.
 */
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	using System;
	using Intuit.Jalrato.Foundations.Portability;
	using Intuit.Jalrato.Foundations.Portability.Collections;
	using Intuit.Jalrato.Foundations.Portability.Util;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query;

	internal sealed class SpcfMetadataRef
	{
		/// <summary>
		/// Starts with no metadata, so IsValidated and WasError return false, SequenceNumber
		/// returns -1 and RealmId returns null until Metadata is assigned.
		/// </summary>
		internal SpcfMetadataRef() : 
				base()
		{
		}
		
		internal SpcfMetadataRef(
			SpcfMetadata metadata) : 
				base()
		{
			SpcfParamValidator.CheckIsNotNull(metadata, "metadata");
			
			this.mMetadata = metadata;
		}
		
		/// <summary>
		/// The clone shares the same SpcfMetadata instance rather than a copy. Its cleared flag,
		/// tracking flag, last access time and sequence counter start at their defaults.
		/// </summary>
		internal SpcfMetadataRef CloneRef()
		{
			if (this.mMetadata == null)
			{
				return new SpcfMetadataRef();
			}
			return new SpcfMetadataRef(this.mMetadata);
		}
		
		/// <summary>
		/// Compares identity, not equality: the result is true only when both sides are the very
		/// same instance, so two missing instances count as different.
		/// </summary>
		internal bool IsSameMetadata(
			SpcfMetadata metadata)
		{
			if (this.mMetadata == null)
			{
				return false;
			}
			if (metadata == null)
			{
				return false;
			}
			return System.Object.ReferenceEquals(this.mMetadata, metadata);
		}
		
		internal bool IsSameMetadata(
			SpcfMetadataRef metadataRef)
		{
			if (metadataRef == null)
			{
				return false;
			}
			return this.IsSameMetadata(metadataRef.mMetadata);
		}
		
		/// <summary>
		/// Once set, the cleared flag is never reset by this class, so IsValidated keeps returning
		/// false even if Metadata is assigned later. CleanUp is not called on the dropped instance.
		/// </summary>
		internal void Clear()
		{
			this.mWasCleared = true;
			this.mMetadata = null;
		}
		
		internal bool WasCleared()
		{
			return this.mWasCleared;
		}
		
		/// <summary>
		/// The checks run in order: cleared holder, then missing metadata, then the metadata's own
		/// validation state.
		/// </summary>
		internal bool IsValidated()
		{
			if (this.mWasCleared)
			{
				return false;
			}
			if (this.mMetadata == null)
			{
				return false;
			}
			return this.mMetadata.IsValidated();
		}
		
		internal void Invalidate()
		{
			if (this.mMetadata != null)
			{ 
				this.mMetadata.Invalidate();
			}
		}
		
		/// <summary>
		/// Drops the reference without setting the cleared flag and without calling CleanUp, so a
		/// later assignment can make the holder valid again.
		/// </summary>
		internal void Unload()
		{
			this.mMetadata = null;
		}
		
		/// <summary>
		/// A missing instance is reported as no error.
		/// </summary>
		internal bool WasError()
		{
			if (this.mMetadata == null)
			{
				return false;
			}
			return this.mMetadata.WasError();
		}
		
		/// <summary>
		/// The forwarding lookups from here on do no null check, so they expect metadata to be held
		/// when called.
		/// </summary>
		internal SpcfAbstractEntityType GetRegisteredGoodEntityType(
			string typeString)
		{
			return this.Metadata.GetRegisteredGoodEntityType(typeString);
		}
		
		internal SpcfEntityType GetEntityType(System.Type c)
		{
			return this.Metadata.GetEntityType(c);
		}
		
		internal SpcfAbstractEntityType GetEntityType(
			SpcfUniqueId id)
		{
			return this.Metadata.GetEntityType(id);
		}
		
		internal SpcfAbstractPropertyDefinition GetPropertyDefinition(
			SpcfUniqueId id)
		{
			return this.Metadata.GetPropertyDefinition(id);
		}
		
		internal SpcfDynamicEntityType GetDynamicEntityType(
			string dynamicTypeName)
		{
			return this.Metadata.GetDynamicEntityType(dynamicTypeName);
		}
		
		internal SpcfDynamicEntityType GetLatestDynamicEntityType(
			string dynamicTypeName)
		{
			return this.Metadata.GetLatestDynamicEntityType(dynamicTypeName);
		}
		
		internal ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(
			string versionedModelName)
		{
			return this.Metadata.GetDynamicEntityTypes(versionedModelName);
		}
		
		internal ISpcfDataList<SpcfDynamicEntityType> GetLatestDynamicEntityTypes(
			string modelName)
		{
			return this.Metadata.GetLatestDynamicEntityTypes(modelName);
		}
		
		public int GetCurrentVersion(
			string modelName)
		{
			return this.Metadata.GetCurrentVersion(modelName);
		}
		
		internal ISpcfDataList<SpcfEntityType> GetSpecializingTypes(
			SpcfAbstractEntityType specializedEntityType)
		{
			return this.Metadata.GetSpecializingTypes(specializedEntityType);
		}
		
		internal ISpcfDataList<SpcfDynamicEntityType> GetDynamicallySpecializingTypes(
			SpcfAbstractEntityType specializedEntityType)
		{
			return this.Metadata.GetDynamicallySpecializingTypes(specializedEntityType);
		}
		
		internal ISpcfDataList<SpcfEntityType> GetExtendingTypes(
			SpcfAbstractEntityType extendedEntityType)
		{
			return this.Metadata.GetExtendingTypes(extendedEntityType);
		}
		
		internal ISpcfDataList<SpcfEntityType> GetExtendingTypesClosure(
			SpcfAbstractEntityType extendedEntityType)
		{
			return this.Metadata.GetExtendingTypesClosure(extendedEntityType);
		}
		
		internal SpcfDynamicEntityType GetCustomizingType(
			SpcfAbstractEntityType customizedEntityType)
		{
			return this.Metadata.GetCustomizingType(customizedEntityType);
		}
		
		internal ISpcfDataList<SpcfDynamicEntityType> GetCustomizingTypesClosure(
			SpcfAbstractEntityType customizedEntityType)
		{
			return this.Metadata.GetCustomizingTypesClosure(customizedEntityType);
		}
		
		internal ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitions(
			SpcfAbstractEntityType customizedEntityType)
		{
			return this.Metadata.GetCustomizingPropertyDefinitions(customizedEntityType);
		}
		
		internal ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitionsClosure(
			SpcfAbstractEntityType customizedEntityType)
		{
			return this.Metadata.GetCustomizingPropertyDefinitionsClosure(customizedEntityType);
		}
		
		internal ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsFrom(
			SpcfAbstractEntityType associatingType)
		{
			return this.Metadata.GetAssociationsFrom(associatingType);
		}
		
		internal ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsFrom(
			SpcfAbstractEntityType associatingType)
		{
			return this.Metadata.GetTypeAssociationsFrom(associatingType);
		}
		
		internal ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsTo(
			SpcfAbstractEntityType associatedType)
		{
			return this.Metadata.GetAssociationsTo(associatedType);
		}
		
		internal ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsTo(
			SpcfAbstractEntityType associatedType)
		{
			return this.Metadata.GetTypeAssociationsTo(associatedType);
		}
		
		internal bool RequiresDynamicPersistence(
			SpcfAbstractEntityType persistingType)
		{
			return this.Metadata.RequiresDynamicPersistence(persistingType);
		}
		
		internal SpcfHashMap<SpcfAbstractEntityType, System.Object> GetTypesRequiringNullingUpdateStatements(
			SpcfDynamicPropertyDefinition deletedDynamicPropertyDefinition)
		{
			return this.Metadata.GetTypesRequiringNullingUpdateStatements(deletedDynamicPropertyDefinition);
		}
		
		/// <summary>
		/// Stores wall-clock milliseconds taken from SpcfCalendar.Now.
		/// </summary>
		private void TrackLastAccessTime()
		{
			this.mLastAccessTime = SpcfCalendar.Now.TimeInMilliseconds;
		}
		
		/// <summary>
		/// The getter is private, so outside code can only replace the instance and never read it;
		/// each read stamps the access time first when tracking is on.
		/// </summary>
		internal SpcfMetadata Metadata
		{
			private get
			{
				if (this.mToTrackLastAccessTime)
				{
					this.TrackLastAccessTime();
				}
				return this.mMetadata;
			}
			
			// The new value is stored before the old instance is cleaned up, so CleanUp runs on an
			// instance this holder no longer references.
			set
			{
				SpcfMetadata formerMetadata = this.mMetadata;
				
				this.mMetadata = value;
				
				if (formerMetadata != null)
				{ 
					formerMetadata.CleanUp();
				}
			}
		}
		
		/// <summary>
		/// Returns the value before the increment: the counter starts at 0, so the first three
		/// reads return 0, 1 and 2. The lock gives concurrent readers distinct numbers. The checked
		/// add throws OverflowException once the counter reaches int.MaxValue.
		/// </summary>
		internal int NextSequenceNumber
		{
			get
			{
				int nextSequenceNumber;
				
				lock (this.mSequenceNumberUpdateLock)
				{
					nextSequenceNumber = mNextSequenceNumber;
					this.mNextSequenceNumber = checked(this.mNextSequenceNumber + 1);
				}
				
				return nextSequenceNumber;
			}
		}
		
		/// <summary>
		/// -1 stands for no metadata held.
		/// </summary>
		internal int SequenceNumber
		{
			get
			{
				if (this.mMetadata == null)
				{
					return -1;
				}
				
				return this.mMetadata.SequenceNumber;
			}
		}
		
		internal string RealmId
		{
			get
			{
				if (this.mMetadata == null)
				{
					return null;
				}
				
				return this.mMetadata.RealmId;
			}
		}
		
		internal ISpcfIterator<SpcfAbstractEntityType> CurrentTypesIterator
		{
			get
			{
				return this.Metadata.CurrentTypesIterator;
			}
		}
		
		internal SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>> AllSpecializingTypes
		{
			get
			{
				return this.Metadata.AllSpecializingTypes;
			}
		}
		
		internal SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>> AllDynamicallySpecializingTypes
		{
			get
			{
				return this.Metadata.AllDynamicallySpecializingTypes;
			}
		}
		
		internal bool ToTrackLastAccessTime
		{
			set
			{
				this.mToTrackLastAccessTime = value;
			}
		}
		
		/// <summary>
		/// Stays 0 until a tracked lookup first runs.
		/// </summary>
		internal long LastAccessTime
		{
			get
			{
				return this.mLastAccessTime;
			}
		}
		
		private SpcfMetadata mMetadata;
		
		private bool mToTrackLastAccessTime;
		
		private long mLastAccessTime;
		
		private int mNextSequenceNumber;
		
		/// <summary>
		/// Guards only mNextSequenceNumber; none of the other fields are read or written under this
		/// lock.
		/// </summary>
		private readonly object mSequenceNumberUpdateLock = new Object();
		
		private bool mWasCleared;
	}
}
