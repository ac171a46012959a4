using System;
using System.Collections;
using System.ComponentModel;

using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Annotations.Serialization;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    /// <summary>
    /// This class serves as the base for all entities. An entity is any object that has an
    /// ID and participates in persistence.
    /// </summary>
    ///
    /// <remarks>
    /// <p>
    /// Entities have properties that can be read and written to. One can ask for a property by its
    /// lookup-name and the entity will return the value of that property. The entity also holds an
    /// array of bits; while they are visible here the intention is not for them to be manipulated directly.
    /// </p>
    /// </remarks>
    public class SpcfEntity : INotifyPropertyChanged
    {
        #region Member data

        private SpcfEntityCommon mEntityCommon;
        private SpcfEntityInfo mEntityInfo;
        private BitArray mBits;

        #endregion

        #region Overridable methods from the application level that are needed by entity

        internal static void InitializeMetadataAccessDelegate(SpcfMetadataAccessBridge metadataAccessDelegate)
        {
            SpcfEntityCommon.InitializeMetadataAccessDelegate(metadataAccessDelegate);
        }

        internal static bool InitializePropertyLogicDelegate(ISpcfPropertyLogicDelegate propertyLogicDelegate)
        {
            return SpcfEntityCommon.InitializePropertyLogicDelegate(propertyLogicDelegate);
        }
        #endregion

        #region Construction

        protected SpcfEntity() {}
        
        #endregion

        #region Accessor for the shared core object

        [SpcfXmlBinderExcludeElement]
        public virtual SpcfEntityCommon EntityCommon
        {
            [SpcfXmlBinderExcludeElement]
            get
            {
                // Check if entityCommon is built, if not build it
                if (mEntityCommon == null)
                {
                    mEntityCommon = new SpcfEntityCommon(this);
                    mEntityInfo = new SpcfEntityInfo(mEntityCommon);
                }

                return mEntityCommon;
            }
        }

        [SpcfXmlBinderExcludeElement]
        public virtual SpcfEntityInfo EntityInfo
        {
            [SpcfXmlBinderExcludeElement]
            get
            {
                // Check if entityCommon / Metadata is built, if not build it
                if (mEntityInfo == null)
                {
                    mEntityCommon = new SpcfEntityCommon(this);
                    mEntityInfo = new SpcfEntityInfo(mEntityCommon);
                }

                return mEntityInfo;
            }
        }

        #endregion

        #region Code related to dynamically specializing an entity

        [SpcfXmlBinderExcludeElement]
        internal virtual SpcfDynamicEntityType DynamicSpecialization
        {
            [SpcfXmlBinderExcludeElement]
            set { EntityCommon.DynamicSpecialization = value; }
        }

        [SpcfXmlBinderExcludeElement]
        internal virtual SpcfUniqueId DynamicSpecializationTypeId
        {
            [SpcfXmlBinderExcludeElement]
            get { return EntityCommon.DynamicSpecializationTypeId; }
            [SpcfXmlBinderExcludeElement]
            set { EntityCommon.DynamicSpecializationTypeId = value; }
        }

        /// <summary>
        /// Passes the dynamic type to EntityCommon so that property access uses it from the start.
        /// </summary>
        public SpcfEntity(SpcfDynamicEntityType dynamicSpecialization) : this()
        {
            // The setter goes through EntityCommon, so this constructor creates the shared core
            // immediately.
            DynamicSpecialization = dynamicSpecialization;
        }

        #endregion

        #region Accessors for core fields

        public virtual SpcfUniqueId Id
        {
            get { return EntityCommon.Id; }
            // Only code within this assembly may assign the identity and audit fields below; other
            // callers can read them only.
            internal set { EntityCommon.Id = value; }
        }

        public virtual string TempId
        {
            get { return EntityCommon.TempId; }
            internal set { EntityCommon.TempId = value; }
        }

        [SpcfXmlBinderExcludeElement]
        internal virtual long RealmId
        {
            [SpcfXmlBinderExcludeElement]
            get { return EntityCommon.RealmId; }
            [SpcfXmlBinderExcludeElement]
            set { EntityCommon.RealmId = value; }
        }

        public virtual string CreatorId
        {
            get { return EntityCommon.CreatorId; }
            internal set { EntityCommon.CreatorId = value; }
        }

        public virtual SpcfCalendar CreatedDate
        {
            get { return EntityCommon.CreatedDate; }
            internal set { EntityCommon.CreatedDate = value; }
        }

        public virtual string ModifierId
        {
            get { return EntityCommon.ModifierId; }
            internal set { EntityCommon.ModifierId = value; }
        }

        public virtual SpcfCalendar ModifiedDate
        {
            get { return EntityCommon.ModifiedDate; }
            internal set { EntityCommon.ModifiedDate = value; }
        }

        public virtual long Version
        {
            get { return EntityCommon.Version; }
            internal set { EntityCommon.Version = value; }
        }

        #endregion

        #region Convenience methods for developers

        public override string ToString()
        {
            return EntityCommon.ToString();
        }

        /// <summary>
        /// This method generates a string that will be prefixed to log statements for the entity.
        /// It is used in displaying the entity in log and trace statements and the like.</summary>
        /// <returns>A safe display name string.</returns>
        internal virtual String SafeDisplayName
        {
            get { return EntityCommon.SafeDisplayName; }
        }

        internal virtual String SafeDisplayNameSuffixed
        {
            // For example, a display name of "X" yields "X: ", ready to prefix a log line.
            get { return SafeDisplayName + ": "; }
        }

        #endregion

        #region Common methods

        internal virtual void SetIsLoading()
        {
            EntityCommon.SetIsLoading();
        }

        internal virtual void SetWasLoaded()
        {
            EntityCommon.SetWasLoaded();
        }

        internal virtual void SetWasPartiallyLoaded()
        {
            EntityCommon.SetWasPartiallyLoaded();
        }

        internal virtual bool IsMetamodel()
        {
            // The base entity is never a metamodel; derived types may return true.
            return false;
        }

        /// <summary>
        /// Two distinct entities are equal only if their types share an inheritance line and both
        /// have a non-null Id that matches. An entity without an Id equals only itself.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // identity comparison is a lot more efficient so do it first.
            if (this == obj)
            {
                return true;
            }

            Type objectType = this.GetType();
            Type testObjectType = obj.GetType();

            // if the objects are not type compatible, i.e. they are not in the same inheritance tree
            // then they cannot be the same object because they are not the same type.
            if ((testObjectType != objectType) && (!objectType.IsAssignableFrom(testObjectType)) && (!testObjectType.IsAssignableFrom(objectType)))
            {
                return false;
            }

            SpcfUniqueId thisId = this.Id;

            if (thisId == null)
            {
                return false;
            }

            SpcfEntity testEntity = (SpcfEntity) obj;
            SpcfUniqueId testEntityId = testEntity.Id;

            if (testEntityId == null)
            {
                return false;
            }

            return thisId.Equals(testEntityId);
        }

        public override int GetHashCode()
        {
            // This uses IdUnchecked rather than Id. Entities with equal Ids hash alike, which
            // keeps the hash consistent with Equals. The hash changes once an Id is assigned, so
            // an entity should not be held in a hash-based collection across that assignment.
            SpcfUniqueId entityId = this.EntityCommon.IdUnchecked;
            if (entityId != null)
            {
                return entityId.GetHashCode();
            }
            else
            {
                // Without an Id, Equals falls back to reference identity, so the reference-based
                // hash matches it.
                return base.GetHashCode();
            }
        }

        public virtual void Reconcile(SpcfEntity sourceEntity)
        {
            EntityCommon.Reconcile(sourceEntity);
        }

        public virtual void Visit(ISpcfEntityVisitor visitor, bool inMemoryOnly)
        {
            EntityCommon.Visit(visitor, inMemoryOnly);
        }

        public static void Visit(SpcfList<SpcfEntity> entities, ISpcfEntityVisitor visitor, bool inMemoryOnly)
        {
            SpcfEntityCommon.Visit(entities, visitor, inMemoryOnly);
        }

        #endregion

        #region Properties API

        /// <summary>
        /// If this flag is set then the delegated logic will be executed for this entity.
        /// </summary>
        [SpcfXmlBinderExcludeElement]
        public virtual bool ExecuteDelegatedPropertyLogic
        {
            [SpcfXmlBinderExcludeElement]
            get { return EntityCommon.ExecuteDelegatedPropertyLogic; }
            [SpcfXmlBinderExcludeElement]
            set { EntityCommon.ExecuteDelegatedPropertyLogic = value; }
        }


        protected virtual void SetPropertyImplementation(SpcfAbstractPropertyDefinition abstractPropertyDefinition, Object propertyValue)
        {
            EntityCommon.SetPropertyImplementation(abstractPropertyDefinition, propertyValue);
        }

        public virtual void SetProperty(SpcfAbstractPropertyDefinition abstractPropertyDefinition, Object propertyValue)
        {
            EntityCommon.SetProperty(abstractPropertyDefinition, propertyValue);
        }

        public virtual void SetProperty(SpcfBasicPropertyId propertyId, Object propertyValue)
        {
            EntityCommon.SetProperty(propertyId, propertyValue);
        }

        public virtual void SetProperty(String lookupName, Object propertyValue)
        {
            EntityCommon.SetProperty(lookupName, propertyValue);
        }

        public virtual void SetDynamicProperty(String propertyName, Object propertyValue)
        {
            EntityCommon.SetDynamicProperty(propertyName, propertyValue);
        }

        public virtual void SetCustomField(String propertyName, Object propertyValue)
        {
            EntityCommon.SetCustomField(propertyName, propertyValue);
        }

        protected virtual Object GetPropertyImplementation(SpcfAbstractPropertyDefinition abstractPropertyDefinition)
        {
           return EntityCommon.GetPropertyImplementation(abstractPropertyDefinition);
        }

        public virtual Object GetProperty(SpcfAbstractPropertyDefinition abstractPropertyDefinition)
        {
            return EntityCommon.GetProperty(abstractPropertyDefinition);
        }

        public virtual Object GetProperty(SpcfBasicPropertyId propertyId)
        {
            return EntityCommon.GetProperty(propertyId);
        }

        public virtual Object GetProperty(String lookupName)
        {
            return EntityCommon.GetProperty(lookupName);
        }

        public virtual Object GetDynamicProperty(String propertyName)
        {
            return EntityCommon.GetDynamicProperty(propertyName);
        }

        public virtual Object GetCustomField(String propertyName)
        {
            return EntityCommon.GetCustomField(propertyName);
        }

        public virtual Object this[String lookupName]
        {
            // The indexer is equivalent to GetProperty and SetProperty by lookup name.
            get { return EntityCommon.GetProperty(lookupName); }
            set { EntityCommon.SetProperty(lookupName, value); }
        }

        internal virtual void StoreCustomSpecializationData(Object data)
        {
            EntityCommon.StoreCustomSpecializationData(data);
        }

        internal virtual Object RetrieveCustomSpecializationData()
        {
            return EntityCommon.RetrieveCustomSpecializationData();
        }

        #endregion

        #region Methods for setting & getting entity extensions

        internal virtual SpcfEntity ExtendedEntity
        {
            get { return EntityCommon.ExtendedEntity; }
            set { EntityCommon.ExtendedEntity = value; }
        }

        internal virtual SpcfEntity Extension
        {
            set { EntityCommon.Extension = value; }
        }

        public virtual SpcfEntity GetExtension(Type extensionType)
        {
            return EntityCommon.GetExtension(extensionType);
        }

        #endregion

        #region Entity bits

        /// <summary>
        /// Creates the bits array
        /// </summary>
        /// <param name="size">The size of the array to instantiate.</param>
        internal virtual void InitializeBits(int size)
        {
            // Any earlier bits are discarded, and the new array starts all false.
            mBits = new BitArray(size);
        }

        internal virtual bool AreBitsInitialized()
        {
            return (mBits != null);
        }

        /// <summary>
        /// Sets the bit at the specified position to true.
        /// </summary>
        /// <param name="position">The array element that should be changed to true.</param>
        internal virtual void EnableBit(int position)
        {
            // The position must be within the size given to InitializeBits, or BitArray throws
            // ArgumentOutOfRangeException. The same rule applies to DisableBit and IsBitSet.
            mBits.Set(position, true);
        }

        /// <summary>
        /// Sets the bit at the specified position to false.
        /// </summary>
        /// <param name="position">The array element that should be changed to false.</param>
        internal virtual void DisableBit(int position)
        {
            mBits.Set(position, false);
        }

        /// <summary>
        /// Returns the bit value at a given locator.
        /// </summary>
        /// <param name="position">The array element that should be returned.</param>
        /// <returns>Boolean signifying if the bit of the specified value is true or false.</returns>
        internal virtual bool IsBitSet(int position)
        {
            return mBits.Get(position);
        }

        /// <summary>
        /// Reallocates the bit array, inserting count cleared (false) entries before firstInsertIndex
        /// and another count cleared entries before secondInsertIndex. The original values keep their
        /// order and are shifted behind the inserted entries.
        /// </summary>
        internal virtual void InsertDynamicSpecializationBits(int firstInsertIndex, int secondInsertIndex, int count)
        {
            // Requires InitializeBits to have been called first; otherwise mBits is null and this
            // throws. The shift logic also assumes firstInsertIndex is not greater than
            // secondInsertIndex. Example: five bits a b c d e with firstInsertIndex 2,
            // secondInsertIndex 4 and count 1 become the seven bits a b 0 c d 0 e.
            int originalBitCount = mBits.Count;

            // this computes the total storage for the original bits plus both inserted ranges.
            BitArray newBits = new BitArray(checked(originalBitCount + (count * 2)));

            for (int i = 0; i < originalBitCount; ++i)
            {
                if (i < firstInsertIndex)
                {
                    newBits.Set(i, mBits.Get(i));
                }
                else
                    if (i >= firstInsertIndex && i < secondInsertIndex)
                    {
                        // Bits between the two insert points move past the first inserted range
                        // only.
                        newBits.Set(checked(i + count), mBits.Get(i));
                    }
                    else
                    {
                        // Bits at or after secondInsertIndex move past both inserted ranges, which
                        // is why the offset is doubled.
                        newBits.Set(checked(i + (count * 2)), mBits.Get(i));
                    }
            }

            mBits = newBits;
        }

        public sealed class SpcfEntityPropertyId : SpcfPropertyId
        {
            public static readonly SpcfEntityPropertyId CreatedDate = new SpcfEntityPropertyId("CreatedDate", 0);
            public static readonly SpcfEntityPropertyId CreatorId = new SpcfEntityPropertyId("CreatorId", 1);
            public static readonly SpcfEntityPropertyId Id = new SpcfEntityPropertyId("Id", 2);
            public static readonly SpcfEntityPropertyId ModifiedDate = new SpcfEntityPropertyId("ModifiedDate", 3);
            public static readonly SpcfEntityPropertyId ModifierId = new SpcfEntityPropertyId("ModifierId", 4);
            public static readonly SpcfEntityPropertyId RealmId = new SpcfEntityPropertyId("RealmId", 5);
            public static readonly SpcfEntityPropertyId Version = new SpcfEntityPropertyId("Version", 6);

            /// <summary>
            /// This must equal the number of static instances above. Their indexes are the
            /// contiguous range 0 to 6.
            /// </summary>
            internal static readonly int TotalProperties = 7;

            /// <summary>
            /// The index of this property in the metamodel.
            /// </summary>
            internal override int MetamodelPropertyIndex { get { return mPropertyIndex; } }

            /// <summary>
            /// -1 is never observed, because the only constructor always overwrites it.
            /// </summary>
            private int mPropertyIndex = -1;

            private SpcfEntityPropertyId(String name, int propertyIndex)
                : base(typeof(SpcfEntity), name)
            {
                mPropertyIndex = propertyIndex;
            }

            public override Object DefaultValue
            {
                get
                {
                    // The entries are singletons, so reference comparison is enough. The numeric
                    // fields default to a boxed long of -1; all others default to null.
                    if (this == RealmId || this == Version)
                    {
                        return -1L;
                    }
                    return null;
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        internal virtual void SendNotification(String propertyName, Object propertyValue)
        {
            // Copying the delegate to a local means a concurrent unsubscribe between the null
            // check and the call cannot leave a null handler to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Bridge to metadata access.
        /// <summary>
        /// Metadata reference kept per thread.
        /// </summary>
        [ThreadStatic]
        internal static SpcfMetadataRef sRealmScopedDynamicMetadataRef = null;

        [SpcfXmlBinderExcludeElement]
        internal static SpcfMetadataRef RealmScopedDynamicMetadataRef
        {
            [SpcfXmlBinderExcludeElement]
            get { return sRealmScopedDynamicMetadataRef; }
            [SpcfXmlBinderExcludeElement]
            set { sRealmScopedDynamicMetadataRef = value; }
        }

        #endregion
    }
}
