using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability.Security;
using Intuit.Jalrato.Foundations.Portability.Util;
using Intuit.Jalrato.Foundations.Primary.ExceptionHandling.Exceptions;
using Intuit.Jalrato.Foundations.Primary.Logging;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
    {
    public sealed class SpcfMetadataInitializer : ISpcfMetadataAccess
        {
        #region Constructors

        public SpcfMetadataInitializer(
                SpcfLogger logger, SpcfList<SpcfEntityType> entityTypes, SpcfList<SpcfDynamicEntityType> dynamicEntityTypes,
                SpcfHashMap<string, object> allowableDataEntityAndDataObjectClassNames,
                SpcfHashMap<string, object> allowableDataTypeClassNames, SpcfHashMap<string, object> allowableEnumTypeClassNames,
                bool commitPropertyIds, string testAssembly, long realmScopedDynamicMetadataTimeToLive,
                int realmCountThreshold, bool isVpdEnabled)
            {
            // validate arguments
            SpcfParamValidator.CheckIsNotNull (logger, "logger", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull (entityTypes, "entityTypes", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            // set fields
            mLogger = logger;
            mIsDebugEnabled = mLogger.IsDebugEnabled ();
            mRealmScopedDynamicMetadataTimeToLive = realmScopedDynamicMetadataTimeToLive;
            mRealmCountThreshold = realmCountThreshold;
            // The check interval is half the time to live; for example, a time to live of 600000
            // ms gives a check every 300000 ms.
            mMetadataAccessCheckInterval = (long) (mRealmScopedDynamicMetadataTimeToLive *
                SpcfMetadataInitializer.FractionOfTimeToLive);
            mIsVpdEnabled = isVpdEnabled;
            mGlobalStaticMetadata = new SpcfStaticMetadata (mLogger, entityTypes, allowableDataEntityAndDataObjectClassNames,
                allowableDataTypeClassNames, allowableEnumTypeClassNames, false, mGlobalStaticMetadataRef.NextSequenceNumber,
                commitPropertyIds, testAssembly);
            mGlobalDynamicMetadata = new SpcfDynamicMetadata (mLogger, mGlobalStaticMetadataRef, null, null,
                SpcfMetadata.SpcfMetadataKind.GlobalDynamic, false, false, mGlobalDynamicMetadataRef.NextSequenceNumber, null, null,
                dynamicEntityTypes);
            SpcfMetadataInitializer.sUnmodifiableEmptyListOfEntityTypes.SetUnmodifiable ();
            SpcfMetadataInitializer.sUnmodifiableEmptyListOfDynamicEntityTypes.SetUnmodifiable ();
            SpcfMetadataInitializer.sUnmodifiableEmptyListOfDynamicPropertyDefinitions.SetUnmodifiable ();
            }

        #endregion
        #region ISpcfMetadataAccess Methods

        /// <summary>
        /// Gets a value indicating whether the global static metadata has passed validation
        /// </summary>
        /// <returns><code>true</code> if metadata has passed validation, or
        /// <code>false</code> otherwise</returns>
        public bool IsGlobalStaticMetadataValidated()
            {
            return GlobalStaticMetadataRef.IsValidated ();
            }

        /// <summary>
        /// Gets a value indicating whether the global dynamic metadata has passed validation
        /// </summary>
        /// <returns><code>true</code> if metadata has passed validation
        /// <code>false</code> otherwise</returns>
        public bool IsGlobalDynamicMetadataValidated()
            {
            return GlobalDynamicMetadataRef.IsValidated ();
            }

        /// <summary>
        /// Gets a value indicating whether metadata has been initialized
        /// </summary>
        /// <returns><code>true</code> if metadata has been initialized, or
        /// <code>false</code> otherwise</returns>
        public bool IsMetadataInitialized()
            {
            return GlobalStaticMetadataRef.IsValidated () && GlobalDynamicMetadataRef.IsValidated ();
            }

        /// <summary>
        /// Determines whether the metadata container has errors
        /// </summary>
        /// <returns><code>true</code> if container has errors, or
        /// <code>false</code> if container is clean</returns>
        public bool WasError ()
            {
            if (mGlobalStaticMetadata.WasError ())
                {
                return true;
                }
            if (mGlobalDynamicMetadata.WasError ())
                {
                return true;
                }
            return false;
            }

        /// <summary>
        /// Throws SpcfInitializationFailureException when the chosen global metadata recorded an
        /// error. The message carries the first error message and/or the first exception, whichever
        /// exist.
        /// </summary>
        private void ThrowIfError (bool isDynamic)
            {
            SpcfMetadata metadata = null;
            if (isDynamic)
                {
                metadata = mGlobalDynamicMetadata;
                }
            else
                {
                metadata = mGlobalStaticMetadata;
                }
            if (!metadata.WasError ())
                {
                return;
                }
            string kind = null;
            if (isDynamic)
                {
                kind = "dynamic";
                }
            else
                {
                kind = "static";
                }
            string message = "Unable to initialize global " + kind + " metadata due to errors during processing. Enable logging and check log for full details";
            if (metadata.WasError ())
                {
                if (metadata.FirstErrorMessage != null)
                    {
                    message += ". First error was: " + metadata.FirstErrorMessage;
                    }
                if (metadata.FirstException != null)
                    {
                    if (metadata.FirstErrorMessage == null)
                        {
                        message += ". First error was: ";
                        }
                    message += metadata.FirstException;
                    }
                throw new SpcfInitializationFailureException (message);
                }
            }

        /// <summary>
        /// Initializes metadata by processing metadata in advance.
        /// This method creates global static and dynamic metadata,
        /// which can be read concurrently by multiple threads.
        /// </summary>
        /// <remarks>
        /// If initialization fails, and an exception is not thrown,
        /// this method throws an exception before returning.
        /// </remarks>
        public void Initialize()
            {
            // The lock is on the type, not the instance, so two initializers never build global
            // metadata at the same time.
            lock (typeof (SpcfMetadataInitializer))
                // Static lock is necessary for multiple container instances
                {
                try
                    {
                    mLogger.Info ("Initializing global static metadata" + TimeAndMemory);
                    mGlobalStaticMetadata.InitializeMetadata ();
                    }
                catch (SpcfInitializationFailureException)
                    {
                    throw;
                    }
                catch (Exception e)
                    {
                    string message = "Unexpected exception while initializing global static metadata: " +
                        SpcfExceptionTextFormatter.CreateInstance ().FormatException (e);
                    mLogger.Error (message, e);
                    throw new SpcfInitializationFailureException (message);
                    }
                    // Errors that metadata processing recorded without throwing are turned into an
                    // exception here, before the metadata is finalized or published.
                    ThrowIfError (false);
                if (mLogger.IsDebugEnabled ())
                    {
                    mLogger.Debug ("Global static metadata passed validation" + TimeAndMemory);
                    }
                mGlobalStaticMetadata.FinalizeMetadata ();
                // The static ref is published only after validation and finalization. Global
                // dynamic metadata is built against this ref, so it must be set before the dynamic
                // step starts.
                mGlobalStaticMetadataRef.Metadata = mGlobalStaticMetadata;
                mLogger.Info ("Global static metadata initialized" + TimeAndMemory);
                try
                    {
                    mLogger.Info ("Initializing global dynamic metadata" + TimeAndMemory);
                    mGlobalDynamicMetadata.InitializeMetadata ();
                    if (mLogger.IsDebugEnabled ())
                        {
                        mLogger.Debug ("Global dynamic metadata passed validation" + TimeAndMemory);
                        }
                    }
                catch (SpcfInitializationFailureException)
                    {
                    throw;
                    }
                catch (Exception e)
                    {
                    string message = "Unexpected exception while initializing global dynamic metadata: " +
                        SpcfExceptionTextFormatter.CreateInstance ().FormatException (e);
                    mLogger.Error (message, e);
                    throw new SpcfInitializationFailureException (message);
                    }
                ThrowIfError (true);
                mGlobalDynamicMetadata.FinalizeMetadata ();
                // Published last. IsMetadataInitialized becomes true only once both refs are
                // validated, and realm-scoped loading depends on that.
                mGlobalDynamicMetadataRef.Metadata = mGlobalDynamicMetadata;
                mLogger.Info ("Global dynamic metadata initialized" + TimeAndMemory);
                }
            }

        /// <summary>
        /// Discards metadata that was initialized by previous call to Initialize method
        /// </summary>
        public void Clear()
            {
            // static lock is not needed here because it all references are cleared
            lock (mRealmIdsToDynamicMetadataRefs)
                {
                ISpcfIterator<SpcfMetadataRef> iterator = mRealmIdsToDynamicMetadataRefs.ValueList.Iterator;
                while (iterator.HasNext ())
                    {
                    SpcfMetadataRef metadataRef = iterator.Next ();
                    metadataRef.Clear ();
                    }
                }
            }

        private enum SetReason
            {
            DoesNotNeedToBeSet, IsNull, WasCleared, MismatchedRealmIds
            }

        /// <summary>
        /// Returns whether the cached ref must be replaced for currentRealmId. A null ref, or one
        /// that was cleared, always needs replacing. A ref that has no RealmId of its own (its
        /// metadata was unloaded) or is bound to another realm, compared ordinally, needs replacing.
        /// </summary>
        private static SetReason ReasonToSetRef (SpcfMetadataRef realmScopedDynamicMetadataRef, string currentRealmId)
            {
            if (realmScopedDynamicMetadataRef == null)
                {
                return SetReason.IsNull;
                }
            if (realmScopedDynamicMetadataRef.WasCleared ())
                {
                return SetReason.WasCleared;
                }
            string targetRealm = realmScopedDynamicMetadataRef.RealmId;
            if (String.CompareOrdinal (currentRealmId, targetRealm) != 0)
                {
                return SetReason.MismatchedRealmIds;
                }
            return SetReason.DoesNotNeedToBeSet;
            }

        /// <summary>
        /// Returns the ref for the current realm, creating and loading it on first use. Every
        /// lookup that reads RealmScopedDynamicMetadataRef runs this method, so those lookups also
        /// throw SpcfNotInitializedException until Initialize has completed.
        /// </summary>
        private SpcfMetadataRef InitializeRealmScopedDynamicMetadataInternal()
            {
            // verify preconditions
            if (!IsMetadataInitialized())
                {
                throw new SpcfNotInitializedException ("Cannot initialize realm-scoped dynamic metadata before initializing global static and dynamic metadata", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
                }
            // determine realm id, type, and metadata reference
            string realmId = RealmId;
            // The ref cached on SpcfEntity is read first without a lock. The common case, where it
            // already belongs to the current realm, then costs no locking.
            SpcfMetadataRef realmScopedDynamicMetadataRef = SpcfEntity.RealmScopedDynamicMetadataRef;
            // set metadata reference if necessary
            SetReason reasonToSetRef = ReasonToSetRef (realmScopedDynamicMetadataRef, realmId);
            if (reasonToSetRef != SetReason.DoesNotNeedToBeSet)
                {
                lock (mRealmIdsToDynamicMetadataRefs)
                    {
                    // The check is repeated under the lock because another thread may have
                    // replaced the cached ref between the unlocked check and acquiring the lock.
                    realmScopedDynamicMetadataRef = SpcfEntity.RealmScopedDynamicMetadataRef;
                    reasonToSetRef = ReasonToSetRef (realmScopedDynamicMetadataRef, realmId);
                    if (reasonToSetRef != SetReason.DoesNotNeedToBeSet)
                        {
                        realmScopedDynamicMetadataRef = mRealmIdsToDynamicMetadataRefs.GetItem (realmId);
                        // A cleared ref in the map is dropped so that a new ref is created below.
                        // Reusing it would return unloaded metadata.
                        if (realmScopedDynamicMetadataRef != null && realmScopedDynamicMetadataRef.WasCleared ())
                            {
                            mRealmIdsToDynamicMetadataRefs.Remove (realmId);
                            realmScopedDynamicMetadataRef = null;
                            }
                        // A new ref is created only when the map has none for this realm, so all
                        // threads working in one realm share a single ref.
                        if (realmScopedDynamicMetadataRef == null)
                            {
                            realmScopedDynamicMetadataRef = new SpcfMetadataRef ();
                            if (mIsVpdEnabled)
                                {
                                // Expiry is checked only when a new realm ref is about to be
                                // added, and only when VPD is enabled, so the map grows and
                                // shrinks at the same point.
                                CheckRealmScopedDynamicMetadataAccess ();
                                // Only refs created while VPD is enabled track their last access
                                // time, and only those take part in expiry.
                                realmScopedDynamicMetadataRef.ToTrackLastAccessTime = true;
                                }
                            mRealmIdsToDynamicMetadataRefs.Add (realmId, realmScopedDynamicMetadataRef);
                            }
                        // The chosen ref is stored back on SpcfEntity, so the next call in the
                        // same realm passes the unlocked check above.
                        SpcfEntity.RealmScopedDynamicMetadataRef = realmScopedDynamicMetadataRef;
                        }
                    }
                }
            // initialize metadata if necessary
            if (!realmScopedDynamicMetadataRef.IsValidated ())
                {
                lock (realmScopedDynamicMetadataRef)
                    {
                    if (!realmScopedDynamicMetadataRef.IsValidated ())
                        {
                        // Realm metadata is built on top of the already published global static
                        // and dynamic refs, from the types that DynamicEntityTypesFromPersistence
                        // returns at this moment.
                        SpcfDynamicMetadata realmScopedDynamicMetadata = new SpcfDynamicMetadata (mLogger, mGlobalStaticMetadataRef,
                            mGlobalDynamicMetadataRef, null, SpcfMetadata.SpcfMetadataKind.RealmScopedDynamic, false,
                            true, realmScopedDynamicMetadataRef.NextSequenceNumber, realmId, null,
                            DynamicEntityTypesFromPersistence);
                        try
                            {
                            mLogger.Info ("Initializing dynamic metadata for realm '" + realmId + "'" + TimeAndMemory);
                            realmScopedDynamicMetadata.InitializeMetadata ();
                            realmScopedDynamicMetadata.FinalizeMetadata ();
                            // The ref receives the metadata only after initialization and
                            // finalization both succeed. If either throws, the ref stays
                            // unvalidated and the next request tries again.
                            realmScopedDynamicMetadataRef.Metadata = realmScopedDynamicMetadata;
                            mLogger.Info ("Dynamic metadata initialized for realm '" + realmId + "'" + TimeAndMemory);
                            }
                        catch (SpcfInitializationFailureException)
                            {
                            throw;
                            }
                        catch (Exception e)
                            {
                            string message = "Unexpected exception while initializing dynamic metadata for realm '" +
                                realmId + "'" + SpcfExceptionTextFormatter.CreateInstance ().FormatException (e);
                            mLogger.Error (message, e);
                            throw new SpcfInitializationFailureException (message);
                            }
                        }
                    }
                }
            // return metadata reference
            return realmScopedDynamicMetadataRef;
            }

        /// <summary>
        /// Initializes realm-scoped dynamic metadata by processing realm-scoped dynamic
        /// metadata in advance.This method creates realm-scoped dynamic metadata if the
        /// realm does not already have metadata, and it validates metadata if it has
        /// already been created. The metadata determines its own realm by calling
        /// <code>SpcfPrincipal.Current</code>.
        /// </summary>
        /// <remarks>
        /// If initialization fails, and an exception is not thrown,
        /// this method throws an exception before returning.
        /// Global metadata and per-realm metadata can be read concurrently by multiple threads.
        ///
        /// Logically speaking, realm-scoped dynamic metadata is not required,
        /// so this method is not required to be called. However, it is provided so that the caller
        /// can determine that metadata does not contain errors in advance, rather than dynamic
        /// metadata being created as part of another operation where the errors would be encountered
        /// at a somewhat unpredictable time.
        /// </remarks>
        public void InitializeRealmScopedDynamicMetadata()
            {
            InitializeRealmScopedDynamicMetadataInternal ();
            }

        /// <summary>
        /// Marks dynamic metadata associated with the specified realm as invalid
        /// This causes the next request for dynamic metadata for this realm to result in metadata
        /// being refreshed directly from the persistence store.
        /// </summary>
        /// <param name="realmId">Identifier of the realm to invalidate dynamic metadata for</param>
        public void InvalidateRealmScopedDynamicMetadata(string realmId)
            {
            // check parameters
            SpcfParamValidator.CheckIsNotNull (realmId, "realmId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            // find metadata ref
            SpcfMetadataRef realmScopedDynamicMetadataRef = null;
            // The map lock is held only for the lookup. Invalidate runs outside it, so a slow ref
            // does not block other realms.
            lock (mRealmIdsToDynamicMetadataRefs)
                {
                realmScopedDynamicMetadataRef = mRealmIdsToDynamicMetadataRefs.GetItem (realmId);
                }
            if (realmScopedDynamicMetadataRef != null)
                {
               realmScopedDynamicMetadataRef.Invalidate ();
                }
            }

        /// <summary>
        /// Unloads dynamic metadata associated with the specified realm
        /// This causes the metadata to be cleared, so that all new requests for metadata
        /// cause the metadata to be recreated. Metadata that is already in use will remain in use.
        /// </summary>
        /// <param name="realmId">Identifier of the realm to unload dynamic metadata for</param>
        public void UnloadRealmScopedDynamicMetadata(string realmId)
            {
            // check parameters
            SpcfParamValidator.CheckIsNotNull (realmId, "realmId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            // find metadata ref
            SpcfMetadataRef realmScopedDynamicMetadataRef = null;
            // As in invalidation, only the lookup is under the map lock. The ref stays in the map,
            // and callers already holding its metadata keep using it.
            lock (mRealmIdsToDynamicMetadataRefs)
                {
                realmScopedDynamicMetadataRef = mRealmIdsToDynamicMetadataRefs.GetItem (realmId);
                }
            if (realmScopedDynamicMetadataRef != null)
                {
                realmScopedDynamicMetadataRef.Unload ();
                }
            }

        /// <summary>
        /// All types in one update must be either realm-scoped or global. A null model name, or a
        /// mix of the two kinds, throws SpcfInitializationFailureException. An empty list yields
        /// GlobalDynamic.
        /// </summary>
        private SpcfMetadata.SpcfMetadataKind DetermineDynamicUpdateKind(
            SpcfList<SpcfDynamicEntityType> newOrUpdatedDynamicEntityTypes)
            {
            // ReSharper disable ArrangeTypeModifiers
            // ReSharper disable RedundantOverflowCheckingContext
            // ReSharper disable RedundantArithmeticExpression
            ISpcfIterator<SpcfDynamicEntityType> iterator = newOrUpdatedDynamicEntityTypes.Iterator;
            bool hasGlobalMetadataKind = false;
            bool hasRealmScopedMetadataKind = false;
            while (iterator.HasNext ())
                {
                SpcfDynamicEntityType dynamicEntityType = iterator.Next ();
                string modelName = dynamicEntityType.ModelName;
                string message = null;
                if (modelName == null)
                    {
                    message = "Unable to determine dynamic metadata update kind because " +
                        dynamicEntityType.SafeDisplayName + " has null model name";
                    mLogger.Error (message + ".");
                    throw new SpcfInitializationFailureException (message);
                    }
                if (dynamicEntityType.IsRealmScoped ())
                    {
                    if (hasGlobalMetadataKind)
                        {
                        message = "Unable to determine kind of dynamic metadata update because " +
                            dynamicEntityType.SafeDisplayName + " has realm-scoped runtime-modifiable model name, but another type has a global dynamic-metadata model name";
                        mLogger.Error (message + ".");
                        throw new SpcfInitializationFailureException (message);
                        }
                    hasRealmScopedMetadataKind = true;
                    }
                else
                    {
                    if (hasRealmScopedMetadataKind)
                        {
                        message = "Unable to determine kind of dynamic metadata update because " +
                            dynamicEntityType.SafeDisplayName + " has global dynamic-metadata model name, but another type has a realm-scoped runtime-modifiable model name";
                        mLogger.Error (message + ".");
                        throw new SpcfInitializationFailureException (message);
                        }
                    hasGlobalMetadataKind = true;
                    }
                }
            if (hasRealmScopedMetadataKind)
                {
                return SpcfMetadata.SpcfMetadataKind.RealmScopedDynamic;
                }
            return SpcfMetadata.SpcfMetadataKind.GlobalDynamic;
            // ReSharper restore RedundantArithmeticExpression
            // ReSharper restore RedundantOverflowCheckingContext
            // ReSharper restore ArrangeTypeModifiers
            }

        private SpcfMetadataCommitCallback UpdateGlobalDynamicMetadata(
            SpcfList<SpcfDynamicEntityType> newOrUpdatedDynamicEntityTypes, SpcfList<SpcfDynamicEntityType> allDynamicEntityTypes)
            {
            SpcfMetadataCommitCallback commitCallback = null;
            // A static lock serializes global dynamic updates across all initializer instances.
            // Realm updates lock only their own ref.
            lock (SpcfMetadataInitializer.sGlobalDynamicMetadataUpdateLock)
                {
                // verify preconditions
                if (!IsGlobalDynamicMetadataValidated ())
                    {
                    throw new SpcfNotInitializedException ("Cannot update global dynamic metadata before initializing global dynamic metadata", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
                    }
                // create global dynamic metadata to update metadata
                SpcfDynamicMetadata globalDynamicMetadata = new SpcfDynamicMetadata (mLogger, mGlobalStaticMetadataRef,
                    mGlobalDynamicMetadataRef, null, SpcfMetadata.SpcfMetadataKind.GlobalDynamic, true, true,
                    mGlobalDynamicMetadataRef.NextSequenceNumber, null, newOrUpdatedDynamicEntityTypes, allDynamicEntityTypes);
                try
                    {
                    // update global dynamic metadata
                    mLogger.Info ("Updating global dynamic metadata" + TimeAndMemory);
                    globalDynamicMetadata.InitializeMetadata ();
                    globalDynamicMetadata.FinalizeMetadata ();
                    mLogger.Info ("Global dynamic metadata is ready to commit" + TimeAndMemory);
                    // return callback for actual update of the global dynamic metadata reference
                    commitCallback = new SpcfMetadataCommitCallback (mGlobalDynamicMetadataRef, globalDynamicMetadata,
                        SpcfMetadataInitializer.sEmptyListOfTypesRequiringPostProcessingPersistence,
                        mEmptyListOfColumnsRequiringUpdateStatements, mEmptyListOfColumnsRequiringUpdateStatements,
                        "global dynamic metadata", mLogger);
                    }
                catch (SpcfInitializationFailureException)
                    {
                    throw;
                    }
                catch (Exception e)
                    {
                    string message = "Unexpected exception while updating global dynamic metadata: " +
                        SpcfExceptionTextFormatter.CreateInstance ().FormatException (e);
                    mLogger.Error (message, e);
                    throw new SpcfInitializationFailureException (message);
                    }
                }
            return commitCallback;
            }

        private SpcfMetadataCommitCallback UpdateRealmScopedDynamicMetadata(
            SpcfList<SpcfDynamicEntityType> newOrUpdatedDynamicEntityTypes, SpcfList<SpcfDynamicEntityType> allDynamicEntityTypes)
            {
            // verify preconditions
            if (!IsMetadataInitialized ())
                {
                throw new SpcfNotInitializedException ("Cannot update realm-scoped dynamic metadata before initializing global static and dynamic metadata", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
                }
            // determine current realm
            string realmId = RealmId;
            // get current realm-scoped dynamic metadata ref
            SpcfMetadataRef createdFromRealmScopedDynamicMetadataRef = RealmScopedDynamicMetadataRef;
            // ReSharper disable RedundantOverflowCheckingContext
            // ReSharper disable RedundantArithmeticExpression
            // create realm-scoped dynamic metadata to update metadata
            lock (createdFromRealmScopedDynamicMetadataRef)
                {
                // The update is built against a clone of the current ref, so the metadata being
                // built does not see the live ref change during the build.
                SpcfDynamicMetadata realmScopedDynamicMetadata = new SpcfDynamicMetadata (mLogger, mGlobalStaticMetadataRef,
                    mGlobalDynamicMetadataRef, createdFromRealmScopedDynamicMetadataRef.CloneRef (),
                    SpcfMetadata.SpcfMetadataKind.RealmScopedDynamic, true, true,
                    createdFromRealmScopedDynamicMetadataRef.NextSequenceNumber, realmId,
                    newOrUpdatedDynamicEntityTypes, allDynamicEntityTypes);
                try
                    {
                    // update realm-scoped dynamic metadata
                    mLogger.Info ("Updating dynamic metadata for realm '" + realmId + "'" + TimeAndMemory);
                    realmScopedDynamicMetadata.InitializeMetadata ();
                    realmScopedDynamicMetadata.FinalizeMetadata ();
                    mLogger.Info ("Realm-scoped dynamic metadata is ready to commit" + TimeAndMemory);
                    // return callback for actual update of the realm-scoped dynamic metadata reference
                    return new SpcfMetadataCommitCallback (createdFromRealmScopedDynamicMetadataRef, realmScopedDynamicMetadata,
                        realmScopedDynamicMetadata.DynamicTypesRequiringPostProcessingPersistence, realmScopedDynamicMetadata.ColumnsRequiringNullingUpdateStatements, realmScopedDynamicMetadata.ColumnsRequiringDefaultingUpdateStatements,
                        "realm-scoped dynamic metadata for realm '" + realmId + "'", mLogger);
                    }
                catch (SpcfInitializationFailureException)
                    {
                    throw;
                    }
                catch (Exception e)
                    {
                    string message = "Unexpected exception while initializing dynamic metadata for realm '" +
                        realmId + "'" + SpcfExceptionTextFormatter.CreateInstance ().FormatException (e);
                    mLogger.Error (message, e);
                    throw new SpcfInitializationFailureException (message);
                    }
                }
            // ReSharper restore RedundantArithmeticExpression
            // ReSharper restore RedundantOverflowCheckingContext
            }

        /// <summary>
        /// Registers new or updated dynamic entity types with the metadata container
        /// </summary>
        /// <param name="newOrUpdatedDynamicEntityTypes">Collection of new or updated dynamic entity types</param>
        /// <param name="allDynamicEntityTypes">Collection of all dynamic entity types</param>
        /// <returns>Callback for committing dynamic updates described by the parameters</returns>
        public SpcfMetadataCommitCallback Update(SpcfList<SpcfDynamicEntityType> newOrUpdatedDynamicEntityTypes, SpcfList<SpcfDynamicEntityType> allDynamicEntityTypes)
            {
            // verify preconditions
            SpcfParamValidator.CheckIsNotNull (newOrUpdatedDynamicEntityTypes, "newOrUpdatedDynamicEntityTypes", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull (allDynamicEntityTypes, "allDynamicEntityTypes", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            // determine update kind
            SpcfMetadata.SpcfMetadataKind dynamicUpdateKind = DetermineDynamicUpdateKind (newOrUpdatedDynamicEntityTypes);
            if (dynamicUpdateKind == SpcfMetadata.SpcfMetadataKind.GlobalDynamic)
                {
                return UpdateGlobalDynamicMetadata (newOrUpdatedDynamicEntityTypes, allDynamicEntityTypes);
                }
            return UpdateRealmScopedDynamicMetadata (newOrUpdatedDynamicEntityTypes, allDynamicEntityTypes);
            }

        /// <summary>
        /// Gets an Entity Type object that describes a given static Entity Type description class.
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="c">Class object of a class that describes an Entity Type</param>
        /// <returns>The Entity Type object, or <code>null</code> if not found</returns>
        public SpcfEntityType GetEntityType(Type c)
            {
            return GlobalStaticMetadataRef.GetEntityType (c);
            }

        /// <summary>
        /// Gets an Entity Type object that describes a given static or dynamic Entity Type
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="id">Identifier of an Entity Type</param>
        /// <returns>The Entity Type object, or <code>null</code> if not found</returns>
        public SpcfAbstractEntityType GetEntityType(SpcfUniqueId id)
            {
            // Lookup order is global static, then global dynamic, then the current realm. The
            // first hit wins, and the realm is loaded only when both global lookups miss.
            SpcfAbstractEntityType entityType = GlobalStaticMetadataRef.GetEntityType (id);
            if (entityType == null)
                {
                entityType = GlobalDynamicMetadataRef.GetEntityType (id);
                }
            if (entityType == null)
                {
                entityType = RealmScopedDynamicMetadataRef.GetEntityType (id);
                }
            return entityType;
            }

        /// <summary>
        /// Gets a property definition object that describes a static or dynamic property definition
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="id">Identifier of a property definition</param>
        /// <returns>The property definition object, or <code>null</code> if not found</returns>
        public SpcfAbstractPropertyDefinition GetPropertyDefinition(SpcfUniqueId id)
            {
            // Same order as the entity type lookup: global static, global dynamic, then realm.
            SpcfAbstractPropertyDefinition propertyDefinition = GlobalStaticMetadataRef.GetPropertyDefinition (id);
            if (propertyDefinition == null)
                {
                propertyDefinition = GlobalDynamicMetadataRef.GetPropertyDefinition (id);
                }
            if (propertyDefinition == null)
                {
                propertyDefinition = RealmScopedDynamicMetadataRef.GetPropertyDefinition (id);
                }
            return propertyDefinition;
            }

        /// <summary>
        /// Gets a dynamic Entity Type by model name, model version, and unversioned name
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="name">Unversioned name of the Entity Type</param>
        /// <param name="modelName">Model that defines the Entity Type</param>
        /// <param name="modelVersion">Version of the model</param>
        /// <returns>The Entity Type object, or <code>null</code> if not found</returns>
        public SpcfDynamicEntityType GetDynamicEntityType(string name, string modelName, int modelVersion)
            {
            // Static metadata is not searched because dynamic types live only in the global
            // dynamic and realm metadata.
            string metadataName = SpcfEntityNamesAndTypes.CreateFullDynamicTypeName (name, modelName,
                modelVersion);
            SpcfDynamicEntityType dynamicEntityType = GlobalDynamicMetadataRef.GetDynamicEntityType (metadataName);
            if (dynamicEntityType == null)
                {
                dynamicEntityType = RealmScopedDynamicMetadataRef.GetDynamicEntityType (metadataName);
                }
            return dynamicEntityType;
            }

        /// <summary>
        /// Gets the latest version of the dynamic Entity Type with the specified model name and unversioned name
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="name">Unversioned name of the Entity Type</param>
        /// <param name="modelName">Model that defines the Entity Type</param>
        /// <returns>The Entity Type object, or <code>null</code> if not found</returns>
        public SpcfDynamicEntityType GetDynamicEntityType(string name, string modelName)
            {
            string metadataName = SpcfEntityNamesAndTypes.CreateUnversionedFullDynamicTypeName (name, modelName);
            SpcfDynamicEntityType dynamicEntityType = GlobalDynamicMetadataRef.GetLatestDynamicEntityType (metadataName);
            if (dynamicEntityType == null)
                {
                dynamicEntityType = RealmScopedDynamicMetadataRef.GetLatestDynamicEntityType (metadataName);
                }
            return dynamicEntityType;
            }

        /// <summary>
        /// Gets the latest version of the dynamic Entity Type with the specified unversioned name,
        /// from the reserved realm-scoped Entity Type model
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="name">Unversioned name of the Entity Type</param>
        /// <returns>The Entity Type object, or <code>null</code> if not found</returns>
        public SpcfDynamicEntityType GetDynamicEntityType(string name)
            {
            // Only the reserved realm model is searched, so global dynamic metadata is skipped.
            string metadataName = SpcfEntityNamesAndTypes.CreateUnversionedFullDynamicTypeName (name,
                SpcfDynamicEntityType.RealmScopedMetadataModelName);
            return RealmScopedDynamicMetadataRef.GetLatestDynamicEntityType (metadataName);
            }

        /// <summary>
        /// Gets a list of Entity Type objects for a given model name and model version
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="modelName">Model name of Entity Types to find</param>
        /// <param name="modelVersion">Model version of Entity Types to find</param>
        /// <returns>List of matching Entity Type objects, or an empty list if not found</returns>
        public ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(string modelName, int modelVersion)
            {
            string versionedModelName = SpcfEntityNamesAndTypes.CreateVersionedDynamicModelName (modelName, modelVersion);
            ISpcfDataList<SpcfDynamicEntityType> dynamicEntityTypes =
                GlobalDynamicMetadataRef.GetDynamicEntityTypes (versionedModelName);
            if (dynamicEntityTypes == null)
                {
                dynamicEntityTypes = RealmScopedDynamicMetadataRef.GetDynamicEntityTypes (versionedModelName);
                }
            if (dynamicEntityTypes != null)
                {
                return dynamicEntityTypes;
                }
            // A shared unmodifiable empty list is returned instead of null. Callers must not try
            // to add to it.
            return SpcfMetadataInitializer.sUnmodifiableEmptyListOfDynamicEntityTypes;
            }

        /// <summary>
        /// Gets a list of Entity Type objects for a given model name, regardless of model version
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="modelName">Model name of Entity Types to find</param>
        /// <returns>List of matching Entity Type objects, or an empty list if not found</returns>
        public ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(string modelName)
            {
            ISpcfDataList<SpcfDynamicEntityType> dynamicEntityTypes =
                GlobalDynamicMetadataRef.GetLatestDynamicEntityTypes (modelName);
            if (dynamicEntityTypes == null)
                {
                dynamicEntityTypes = RealmScopedDynamicMetadataRef.GetLatestDynamicEntityTypes (modelName);
                }
            if (dynamicEntityTypes != null)
                {
                return dynamicEntityTypes;
                }
            return SpcfMetadataInitializer.sUnmodifiableEmptyListOfDynamicEntityTypes;
            }

        /// <summary>
        /// Gets the current version of the model
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="modelName">Model name to get current version for</param>
        /// <returns>the current version of the model, or <code>0</code> if
        /// the model is not defined in metadata</returns>
        public int GetCurrentVersion(string modelName)
            {
            // model version of realm-scoped dynamic types is always 0
            if (String.CompareOrdinal (modelName, SpcfDynamicEntityType.RealmScopedMetadataModelName) == 0)
                {
                return 0;
                }
            // look in global dynamic metadata
            int currentVersion = GlobalDynamicMetadataRef.GetCurrentVersion (modelName);
            // if not found in global dynamic metadata, look in global static metadata
            if (currentVersion < 0)
                {
                currentVersion = GlobalStaticMetadataRef.GetCurrentVersion (modelName);
                }
            return currentVersion;
            }

        /// <summary>
        /// Gets all Entity Types that specialize the specified static Entity Type
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="specializedEntityType">Static Entity Type to find specializing subtypes for</param>
        /// <returns>A list of specializing Entity Types, from which the caller
        /// is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfEntityType> GetSpecializingTypes(SpcfAbstractEntityType specializedEntityType)
            {
            if (specializedEntityType.IsDynamic ())
                {
                return SpcfDataListFactory.CreateInstance<SpcfEntityType> ();
                }
            ISpcfDataList<SpcfEntityType> specializingTypes = GlobalStaticMetadataRef.GetSpecializingTypes (specializedEntityType);
            if (specializingTypes != null)
                {
                return specializingTypes;
                }
            return SpcfMetadataInitializer.sUnmodifiableEmptyListOfEntityTypes;
            }

        /// <summary>
        /// Gets all dynamic Entity Types that specialize the specified static Entity Type
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="specializedEntityType">Static Entity Type to find specializing subtypes for</param>
        /// <returns>A list of specializing dynamic Entity Types, from which the caller
        /// is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfDynamicEntityType> GetDynamicallySpecializingTypes(
            SpcfAbstractEntityType specializedEntityType)
            {
            // Types that need no dynamic persistence cannot have dynamic specializations, so both
            // metadata lookups are skipped.
            if (!RequiresDynamicPersistence (specializedEntityType))
                {
                return SpcfMetadataInitializer.sUnmodifiableEmptyListOfDynamicEntityTypes;
                }
            // Global and realm results are copied into one new list, then made unmodifiable, so
            // callers cannot change either source.
            ISpcfDataList<SpcfDynamicEntityType> dynamicallySpecializingTypes =
                SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType> ();
            ISpcfIterator<SpcfDynamicEntityType> iterator = null;
            ISpcfDataList<SpcfDynamicEntityType> specializingTypes = GlobalDynamicMetadataRef.GetDynamicallySpecializingTypes (specializedEntityType);
            if (specializingTypes != null)
                {
                iterator = specializingTypes.Iterator;
                while (iterator.HasNext ())
                    {
                    dynamicallySpecializingTypes.Add (iterator.Next ());
                    }
                }
            specializingTypes = RealmScopedDynamicMetadataRef.GetDynamicallySpecializingTypes (specializedEntityType);
            if (specializingTypes != null)
                {
                iterator = specializingTypes.Iterator;
                while (iterator.HasNext ())
                    {
                    dynamicallySpecializingTypes.Add (iterator.Next ());
                    }
                }
            dynamicallySpecializingTypes.SetUnmodifiable ();
            return dynamicallySpecializingTypes;
            }

        /// <summary>
        /// Gets all Entity Types that extend the specified static Entity Type
        /// </summary>
        /// Note that it is often more useful to use the <code>GetExtendingTypesClosure</code> method, which includes
        /// the entire hierarchy of extending types.
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="extendedEntityType">Static Entity Type to find extending subtypes for</param>
        /// <returns>A list of extending Entity Types, from which the caller
        /// is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfEntityType> GetExtendingTypes(SpcfAbstractEntityType extendedEntityType)
            {
            if (extendedEntityType.IsDynamic ())
                {
                return SpcfMetadataInitializer.sUnmodifiableEmptyListOfEntityTypes;
                }
            ISpcfDataList<SpcfEntityType> extendingTypes = GlobalStaticMetadataRef.GetExtendingTypes (extendedEntityType);
            if (extendingTypes != null)
                {
                return extendingTypes;
                }
            return SpcfMetadataInitializer.sUnmodifiableEmptyListOfEntityTypes;
            }

        /// <summary>
        /// Gets all static Entity Types that extend the specified static Entity Type
        /// </summary>
        /// This method is similar to the <code>GetExtendingTypes</code> method, except that
        /// it includes the entire hierarchy of extending types.
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="extendedEntityType">Static Entity Type to find extending subtypes for</param>
        /// <returns>A list of extending static Entity Types, from which the caller
        /// is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfEntityType> GetExtendingTypesClosure(SpcfAbstractEntityType extendedEntityType)
            {
            SpcfAbstractEntityType entityType = extendedEntityType;
            if (extendedEntityType.IsDynamic ())
                {
                // A dynamic type is mapped to its first non-dynamic ancestor, because only static
                // metadata holds extension hierarchies.
                entityType = ((SpcfDynamicEntityType) extendedEntityType).FirstNonDynamicSpecializedType;
                }
            ISpcfDataList<SpcfEntityType> extendingTypes = GlobalStaticMetadataRef.GetExtendingTypesClosure (entityType);
            if (extendingTypes != null)
                {
                return extendingTypes;
                }
            return SpcfMetadataInitializer.sUnmodifiableEmptyListOfEntityTypes;
            }

        /// <summary>
        /// Gets the dynamic Entity Type that customizes the specified Entity Type
        /// </summary>
        /// If the specified Entity Type is a dynamically-customized Entity Type,
        /// the dynamic Entity Type that extends it is returned.
        /// It should be exceedingly rare for more than one dynamic Entity Type to
        /// extend any static Entity Type, so it is typically safe to use this method
        /// and not use the <code>GetCustomizingTypesClosure</code> method, which returns
        /// all dynamic Entity Types that extend any static Entity Type in an Entity Type
        /// hierarchy.
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="customizedEntityType">Static or dynamic Entity Type to find
        /// a dynamic subtype for</param>
        /// <returns>A dynamic Entity Type, or <code>null</code> if none is found</returns>
        public SpcfDynamicEntityType GetCustomizingType(SpcfAbstractEntityType customizedEntityType)
            {
            SpcfAbstractEntityType entityType = customizedEntityType;
            if (customizedEntityType.IsDynamic ())
                {
                entityType = ((SpcfDynamicEntityType) customizedEntityType).FirstNonDynamicSpecializedType;
                }
            if (!RequiresDynamicPersistence (entityType))
                {
                return null;
                }
            // Global dynamic metadata takes precedence. The realm is searched only when it has no
            // customizing type.
            SpcfDynamicEntityType customizingType = GlobalDynamicMetadataRef.GetCustomizingType (entityType);
            if (customizingType == null)
                {
                customizingType = RealmScopedDynamicMetadataRef.GetCustomizingType (entityType);
                }
            return customizingType;
            }

        /// <summary>
        /// Gets the dynamic Entity Types that extend the specified Entity Type
        /// </summary>
        /// This method is similar to the <code>GetCustomizingType</code> method, except
        /// that it returns all dynamic Entity Types that extend the extending hierarchy.
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="customizedEntityType">Static or dynamic Entity Type to find
        /// a dynamic subtype for, and all the static Entity Types that extend it</param>
        /// <returns>A list of dynamic Entity Types, from which the caller
        /// is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfDynamicEntityType> GetCustomizingTypesClosure(SpcfAbstractEntityType customizedEntityType)
            {
            SpcfAbstractEntityType entityType = customizedEntityType;
            if (customizedEntityType.IsDynamic ())
                {
                entityType = ((SpcfDynamicEntityType) customizedEntityType).FirstNonDynamicSpecializedType;
                }
            if (!RequiresDynamicPersistence(entityType))
                {
                return SpcfMetadataInitializer.sUnmodifiableEmptyListOfDynamicEntityTypes;
                }
            ISpcfDataList<SpcfDynamicEntityType> customizingTypesClosure = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType> ();
            ISpcfIterator<SpcfDynamicEntityType> iterator = null;
            ISpcfDataList<SpcfDynamicEntityType> customizingTypes = GlobalDynamicMetadataRef.GetCustomizingTypesClosure(entityType);
            if (customizingTypes != null)
                {
                iterator = customizingTypes.Iterator;
                while (iterator.HasNext ())
                    {
                    customizingTypesClosure.Add (iterator.Next ());
                    }
                }
            customizingTypes = RealmScopedDynamicMetadataRef.GetCustomizingTypesClosure (entityType);
            if (customizingTypes != null)
                {
                iterator = customizingTypes.Iterator;
                while (iterator.HasNext ())
                    {
                    customizingTypesClosure.Add (iterator.Next ());
                    }
                }
            customizingTypesClosure.SetUnmodifiable ();
            return customizingTypesClosure;
            }

        /// <summary>
        /// Gets the dynamic property definitions that extend the specified Entity Type
        /// </summary>
        /// This method is similar to the <code>GetCustomizingTypesClosure</code> method, except
        /// that it returns all dynamic property definitions that extend the extending hierarchy,
        /// and not the dynamic Entity Types that extend the hierarchy.
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="customizedEntityType">Static or dynamic Entity Type to find
        /// dynamic property definitions for, and all the static Entity Types that
        /// extend it</param>
        /// <returns>A list of dynamic Entity Types, from which the caller
        /// is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitions(SpcfAbstractEntityType customizedEntityType)
            {
            SpcfAbstractEntityType entityType = customizedEntityType;
            if (customizedEntityType.IsDynamic ())
                {
                entityType = ((SpcfDynamicEntityType) customizedEntityType).FirstNonDynamicSpecializedType;
                }
            if (!RequiresDynamicPersistence (entityType))
                {
                return SpcfMetadataInitializer.sUnmodifiableEmptyListOfDynamicPropertyDefinitions;
                }
            ISpcfDataList<SpcfDynamicPropertyDefinition> customizingPropertyDefinitions = SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition> ();
            ISpcfIterator<SpcfDynamicPropertyDefinition> iterator = null;
            ISpcfDataList<SpcfDynamicPropertyDefinition> propertyDefinitions = GlobalDynamicMetadataRef.GetCustomizingPropertyDefinitions(entityType);
            if (propertyDefinitions != null)
                {
                iterator = propertyDefinitions.Iterator;
                while (iterator.HasNext ())
                    {
                    customizingPropertyDefinitions.Add (iterator.Next ());
                    }
                }
            propertyDefinitions = RealmScopedDynamicMetadataRef.GetCustomizingPropertyDefinitions (entityType);
            if (propertyDefinitions != null)
                {
                iterator = propertyDefinitions.Iterator;
                while (iterator.HasNext ())
                    {
                    customizingPropertyDefinitions.Add (iterator.Next ());
                    }
                }
            customizingPropertyDefinitions.SetUnmodifiable ();
            return customizingPropertyDefinitions;
            }

        /// <summary>
        /// Gets the dynamic property definitions that extend the specified Entity Type
        /// </summary>
        /// This method is similar to the <code>GetCustomizingPropertyDefinitions</code> method, except
        /// that it returns dynamic property definitions for the entire Entity Type hierarchy.
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="customizedEntityType">Static or dynamic Entity Type to find
        /// dynamic property definitions for, and all the static Entity Types that
        /// extend it</param>
        /// <returns>A list of dynamic Entity Types, from which the caller
        /// is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitionsClosure(SpcfAbstractEntityType customizedEntityType)
            {
            SpcfAbstractEntityType entityType = customizedEntityType;
            if (customizedEntityType.IsDynamic ())
                {
                entityType = ((SpcfDynamicEntityType) customizedEntityType).FirstNonDynamicSpecializedType;
                }
            if (!RequiresDynamicPersistence(entityType))
                {
                return SpcfMetadataInitializer.sUnmodifiableEmptyListOfDynamicPropertyDefinitions;
                }
            ISpcfDataList<SpcfDynamicPropertyDefinition> customizingPropertyDefinitions = SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition> ();
            ISpcfIterator<SpcfDynamicPropertyDefinition> iterator = null;
            ISpcfDataList<SpcfDynamicPropertyDefinition> propertyDefinitions = GlobalDynamicMetadataRef.GetCustomizingPropertyDefinitionsClosure(entityType);
            if (propertyDefinitions != null)
                {
                iterator = propertyDefinitions.Iterator;
                while (iterator.HasNext ())
                    {
                    customizingPropertyDefinitions.Add (iterator.Next ());
                    }
                }
            propertyDefinitions = RealmScopedDynamicMetadataRef.GetCustomizingPropertyDefinitionsClosure (entityType);
            if (propertyDefinitions != null)
                {
                iterator = propertyDefinitions.Iterator;
                while (iterator.HasNext ())
                    {
                    customizingPropertyDefinitions.Add (iterator.Next ());
                    }
                }
            customizingPropertyDefinitions.SetUnmodifiable ();
            return customizingPropertyDefinitions;
            }

        /// <summary>
        /// Gets all property definitions that associate with types that extend the specified static
        /// Entity Type
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="associatingType">Static Entity Type to find the associating property
        /// definitions for</param>
        /// <returns>A collection of property definitions that associate with the specified
        /// Entity Type, from which the caller is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsFrom(SpcfAbstractEntityType associatingType)
            {
            // The map is used as a set, so a definition present in more than one metadata level
            // appears only once. The result follows the map's key order, not the order of the
            // levels.
            SpcfHashMap<SpcfAbstractPropertyDefinition, object> keyMap = SpcfHashMap<object, object>
                .CreateInstance<SpcfAbstractPropertyDefinition, object> ();
            ISpcfIterator<SpcfAbstractPropertyDefinition> iterator = null;
            ISpcfDataList<SpcfAbstractPropertyDefinition> associationsFrom = GlobalStaticMetadataRef.GetAssociationsFrom(associatingType);
            if (associationsFrom != null)
                {
                iterator = associationsFrom.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            associationsFrom = GlobalDynamicMetadataRef.GetAssociationsFrom(associatingType);
            if (associationsFrom != null)
                {
                iterator = associationsFrom.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            associationsFrom = RealmScopedDynamicMetadataRef.GetAssociationsFrom(associatingType);
            if (associationsFrom != null)
                {
                iterator = associationsFrom.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            ISpcfDataList<SpcfAbstractPropertyDefinition> associationsFromList = SpcfDataListFactory.CreateInstance<SpcfAbstractPropertyDefinition> ();
            iterator = keyMap.KeyList.Iterator;
            while (iterator.HasNext ())
                {
                associationsFromList.Add (iterator.Next ());
                }
            associationsFromList.SetUnmodifiable ();
            return associationsFromList;
            }

        /// <summary>
        /// Gets all Entity Types that associate with types that extend the specified static
        /// Entity Type
        /// </summary>
        /// This method is differs from the <code>GetAssociationsFrom</code> method, which
        /// returns property definitions instead of Entity Types. There may be duplicate property
        /// definitions for those situations, while this method returns a list of Entity Types
        /// where each Entity Type is only represented once.
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="associatingType">Static Entity Type to find the associating types
        /// for</param>
        /// <returns>A collection of Entity Types that associate with the specified
        /// Entity Type, from which the caller is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsFrom(SpcfAbstractEntityType associatingType)
            {
            // The map is used as a set, so each type appears once even if several levels report
            // it.
            SpcfHashMap<SpcfAbstractEntityType, object> keyMap = SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object> ();
            ISpcfIterator<SpcfAbstractEntityType> iterator = null;
            ISpcfDataList<SpcfAbstractEntityType> typeAssociationsFrom = GlobalStaticMetadataRef.GetTypeAssociationsFrom(associatingType);
            if (typeAssociationsFrom != null)
                {
                iterator = typeAssociationsFrom.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            typeAssociationsFrom = GlobalDynamicMetadataRef.GetTypeAssociationsFrom(associatingType);
            if (typeAssociationsFrom != null)
                {
                iterator = typeAssociationsFrom.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            typeAssociationsFrom = RealmScopedDynamicMetadataRef.GetTypeAssociationsFrom(associatingType);
            if (typeAssociationsFrom != null)
                {
                iterator = typeAssociationsFrom.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            ISpcfDataList<SpcfAbstractEntityType> typeAssociationsFromList = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType> ();
            iterator = keyMap.KeyList.Iterator;
            while (iterator.HasNext ())
                {
                typeAssociationsFromList.Add (iterator.Next ());
                }
            typeAssociationsFromList.SetUnmodifiable ();
            return typeAssociationsFromList;
            }

        /// <summary>
        /// Gets all property definitions that associate to types that extend the specified
        /// static Entity Type
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="associatedType">Static Entity Type to find the associated property
        /// definitions for</param>
        /// <returns>A list of property definitions that associate to the specified
        /// Entity Type, from which the caller is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsTo(SpcfAbstractEntityType associatedType)
            {
            SpcfHashMap<SpcfAbstractPropertyDefinition, object> keyMap = SpcfHashMap<object, object>
                .CreateInstance<SpcfAbstractPropertyDefinition, object> ();
            ISpcfIterator<SpcfAbstractPropertyDefinition> iterator = null;
            ISpcfDataList<SpcfAbstractPropertyDefinition> associationsTo = GlobalStaticMetadataRef.GetAssociationsTo(associatedType);
            if (associationsTo != null)
                {
                iterator = associationsTo.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            associationsTo = GlobalDynamicMetadataRef.GetAssociationsTo(associatedType);
            if (associationsTo != null)
                {
                iterator = associationsTo.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            associationsTo = RealmScopedDynamicMetadataRef.GetAssociationsTo(associatedType);
            if (associationsTo != null)
                {
                iterator = associationsTo.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            ISpcfDataList<SpcfAbstractPropertyDefinition> associationsToList = SpcfDataListFactory.CreateInstance<SpcfAbstractPropertyDefinition> ();
            iterator = keyMap.KeyList.Iterator;
            while (iterator.HasNext ())
                {
                associationsToList.Add (iterator.Next ());
                }
            associationsToList.SetUnmodifiable ();
            return associationsToList;
            }

        /// <summary>
        /// Gets all Entity Types that associate to types that extend the specified static
        /// Entity Type
        /// </summary>
        /// This method is differs from the <code>GetAssociationsTo</code> method, which
        /// returns property definitions instead of Entity Types. There may be duplicate property
        /// definitions for those situations, while this method returns a list of Entity Types
        /// where each Entity Type is only represented once.
        /// This method throws an exception if metadata is not yet initialized.
        /// <param name="associatedType">Static Entity Type to find the associated types
        /// for</param>
        /// <returns>A collection of Entity Types that associate to the specified
        /// Entity Type, from which the caller is not allowed to add or remove elements</returns>
        public ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsTo(SpcfAbstractEntityType associatedType)
            {
            SpcfHashMap<SpcfAbstractEntityType, object> keyMap = SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object> ();
            ISpcfIterator<SpcfAbstractEntityType> iterator = null;
            ISpcfDataList<SpcfAbstractEntityType> typeAssociationsTo = GlobalStaticMetadataRef.GetTypeAssociationsTo(associatedType);
            if (typeAssociationsTo != null)
                {
                iterator = typeAssociationsTo.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            typeAssociationsTo = GlobalDynamicMetadataRef.GetTypeAssociationsTo(associatedType);
            if (typeAssociationsTo != null)
                {
                iterator = typeAssociationsTo.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            typeAssociationsTo = RealmScopedDynamicMetadataRef.GetTypeAssociationsTo(associatedType);
            if (typeAssociationsTo != null)
                {
                iterator = typeAssociationsTo.Iterator;
                while (iterator.HasNext ())
                    {
                    keyMap.Add (iterator.Next (), null);
                    }
                }
            ISpcfDataList<SpcfAbstractEntityType> typeAssociationsToList = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
            iterator = keyMap.KeyList.Iterator;
            while (iterator.HasNext ())
                {
                typeAssociationsToList.Add (iterator.Next ());
                }
            typeAssociationsToList.SetUnmodifiable ();
            return typeAssociationsToList;
            }

        /// <summary>
        /// Determines whether objects of the specified type have value in persisting state
        /// that is not part of the static persistence state
        /// </summary>
        /// <param name="persistingType">Entity Type to test for dynamic persistence</param>
        /// <returns><code>true</code> if static and dynamic persistence state may be
        /// required for the specified Entity Type, or <code>false</code> if only
        /// static persistence is required</returns>
        public bool RequiresDynamicPersistence(SpcfAbstractEntityType persistingType)
            {
            // Global dynamic metadata is checked first. The realm's metadata, and any realm load,
            // is reached only when it says no.
            if (GlobalDynamicMetadataRef.RequiresDynamicPersistence (persistingType))
                {
                return true;
                }
            return RealmScopedDynamicMetadataRef.RequiresDynamicPersistence (persistingType);
            }

        #endregion
        #region Property Definitions

        private static readonly ISpcfDataList<SpcfEntityType> sUnmodifiableEmptyListOfEntityTypes = SpcfDataListFactory.CreateInstance<SpcfEntityType>();

        private static readonly ISpcfDataList<SpcfDynamicEntityType> sUnmodifiableEmptyListOfDynamicEntityTypes = SpcfDataListFactory.CreateInstance<SpcfDynamicEntityType>();

        private static readonly ISpcfDataList<SpcfDynamicPropertyDefinition> sUnmodifiableEmptyListOfDynamicPropertyDefinitions = SpcfDataListFactory.CreateInstance<SpcfDynamicPropertyDefinition>();

        private bool mIsVpdEnabled;

        private const double FractionOfTimeToLive = 0.5;
        private long mRealmScopedDynamicMetadataLastCheckTime;
        private int mRealmCountThreshold = int.MaxValue;
        private long mRealmScopedDynamicMetadataTimeToLive = long.MaxValue;
        private long mMetadataAccessCheckInterval = long.MaxValue;

        // ReSharper disable InconsistentNaming
        internal SpcfLogger mLogger;
        internal bool mIsDebugEnabled;
        // ReSharper restore InconsistentNaming

        private readonly SpcfMetadataRef mGlobalStaticMetadataRef = new SpcfMetadataRef();
        private readonly SpcfMetadataRef mGlobalDynamicMetadataRef = new SpcfMetadataRef();
        private SpcfStaticMetadata mGlobalStaticMetadata;
        private SpcfDynamicMetadata mGlobalDynamicMetadata;
        private readonly SpcfHashMap<string, SpcfMetadataRef> mRealmIdsToDynamicMetadataRefs = SpcfHashMap<object, object>.CreateInstance<string, SpcfMetadataRef> ();

        // ReSharper disable InconsistentNaming
        // ReSharper disable ArrangeTypeMemberModifiers
        internal SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> mEmptyListOfColumnsRequiringUpdateStatements = SpcfArrayList<object>.CreateInstance<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>>();
        // ReSharper restore ArrangeTypeMemberModifiers
        // ReSharper restore InconsistentNaming

        #endregion
        #region Helper Methods

        private static readonly object sGlobalDynamicMetadataUpdateLock = new object();

        private static readonly SpcfArrayList<SpcfDynamicEntityType> sEmptyListOfTypesRequiringPostProcessingPersistence = SpcfArrayList<object>.CreateInstance<SpcfDynamicEntityType>();

        private SpcfMetadataRef GlobalStaticMetadataRef
            {
            get { return mGlobalStaticMetadataRef; }
            }

        private SpcfMetadataRef GlobalDynamicMetadataRef
            {
            get { return mGlobalDynamicMetadataRef; }
            }

        /// <summary>
        /// Without a principal, a current realm, or a non-empty realm id, this falls back to
        /// RealmScopedMetadataModelName. All such calls therefore share one map entry under that
        /// key.
        /// </summary>
        private string RealmId
            {
            get
                {
                SpcfPrincipal principal = SpcfPrincipal.Current;
                if (principal == null)
                    {
                    return SpcfDynamicEntityType.RealmScopedMetadataModelName;
                    }
                if (principal.CurrentRealm == null)
                    {
                    return SpcfDynamicEntityType.RealmScopedMetadataModelName;
                    }
                if (principal.CurrentRealm.RealmId == null)
                    {
                    return SpcfDynamicEntityType.RealmScopedMetadataModelName;
                    }
                if (principal.CurrentRealm.RealmId.Length == 0)
                    {
                    return SpcfDynamicEntityType.RealmScopedMetadataModelName;
                    }
                return principal.CurrentRealm.RealmId;
                }
            }

        private static string TimeAndMemory
            {
            // This text is appended to log messages. It is evaluated on each use, so it shows the
            // time and memory at the moment the message is built.
            get { return ", current time (milliseconds) " + SpcfCalendar.Now.TimeInMilliseconds + ", current allocated memory (bytes) " + SpcfSystem.MemoryAllocated + "."; }
            }

        /// <summary>
        /// Reading this property may load a realm's metadata from persistence. It is not a plain
        /// field access.
        /// </summary>
        private SpcfMetadataRef RealmScopedDynamicMetadataRef
            {
            get
                {
                // initialize metadata if required
                return InitializeRealmScopedDynamicMetadataInternal ();
                }
            }

        /// <summary>
        /// Gets all the currently known static Entity Types
        /// </summary>
        /// This method does not initialize metadata. If metadata has not been
        /// initialized, an empty list is returned.
        /// <returns>A list of currently known static Entity Types</returns>
        public ISpcfDataList<SpcfAbstractEntityType> StaticTypes
            {
            get
                {
                ISpcfDataList<SpcfAbstractEntityType> staticTypes = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
                // This does not initialize anything or check validation. It returns a new list of
                // the types currently marked good.
                if (mGlobalStaticMetadata != null)
                    {
                    ISpcfIterator<SpcfAbstractEntityType> iterator = mGlobalStaticMetadata.CurrentGoodTypesIterator;
                    while (iterator.HasNext ())
                        {
                        staticTypes.Add (iterator.Next ());
                        }
                    }
                return staticTypes;
                }
            }

        private static SpcfList<SpcfDynamicEntityType> DynamicEntityTypesFromPersistence
            {
            get { return SpcfEntityInfo.MetadataAccessDelegate.DynamicEntityTypesFromPersistence; }
            }

        /// <summary>
        /// Gets a map of Entity Types and the Entity Types that are customized by each Entity Type
        /// </summary>
        /// This method throws an exception if metadata is not yet initialized.
        /// <returns>A map of Entity Types and the Entity Types that are customized by each Entity Type</returns>
        public SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractEntityType>> ClassDependencyOrder
            {
            get
                {
                SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractEntityType>> dependencyOrder =
                    SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractEntityType>> ();
                ISpcfDataList<SpcfAbstractEntityType> currentTypes = null;
                SpcfAbstractEntityType lastType = null;
                // do static metadata
                if (GlobalStaticMetadataRef.IsValidated ())
                    {
                    SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>> allSpecializingTypes = GlobalStaticMetadataRef.AllSpecializingTypes;
                    ISpcfIterator<SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>>> iterator = allSpecializingTypes.Iterator;
                    while (iterator.HasNext ())
                        {
                        SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>> entry = iterator.Next ();
                        lastType = entry.KeyItem;
                        ISpcfDataList<SpcfEntityType> newTypes = entry.ValueItem;
                        // ReSharper disable RedundantCast
                        ISpcfIterator<SpcfEntityType> typesIterator = ((ISpcfUnmodifiableDataList<SpcfEntityType>) newTypes).Iterator;
                        // ReSharper restore RedundantCast
                        currentTypes = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
                        while (typesIterator.HasNext ())
                            {
                            currentTypes.Add (typesIterator.Next ());
                            }
                        dependencyOrder.Add (lastType, currentTypes);
                        }
                    }
                // do global dynamic metadata
                SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>> allDynamicallySpecializingTypes = null;
                ISpcfIterator<SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>>> dynamicIterator = null;
                SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>> dynamicEntry = null;
                ISpcfDataList<SpcfDynamicEntityType> dynamicTypes = null;
                ISpcfIterator<SpcfDynamicEntityType> dynamicTypesIterator = null;
                if (GlobalDynamicMetadataRef.IsValidated ())
                    {
                    allDynamicallySpecializingTypes = GlobalDynamicMetadataRef.AllDynamicallySpecializingTypes;
                    dynamicIterator = allDynamicallySpecializingTypes.Iterator;
                    while (dynamicIterator.HasNext ())
                        {
                        dynamicEntry = dynamicIterator.Next ();
                        lastType = dynamicEntry.KeyItem;
                        dynamicTypes = dynamicEntry.ValueItem;
                        // ReSharper disable RedundantCast
                        dynamicTypesIterator = ((ISpcfUnmodifiableDataList<SpcfDynamicEntityType>) dynamicTypes).Iterator;
                        // ReSharper restore RedundantCast
                        currentTypes = dependencyOrder.GetItem (lastType);
                        if (currentTypes == null)
                            {
                            currentTypes = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
                            dependencyOrder.Add (lastType, currentTypes);
                            }
                        while (dynamicTypesIterator.HasNext ())
                            {
                            currentTypes.Add (dynamicTypesIterator.Next ());
                            }
                        }
                    }
                // do realm-scoped dynamic metadata
                if (RealmScopedDynamicMetadataRef.IsValidated ())
                    {
                    allDynamicallySpecializingTypes = RealmScopedDynamicMetadataRef.AllDynamicallySpecializingTypes;
                    dynamicIterator = allDynamicallySpecializingTypes.Iterator;
                    while (dynamicIterator.HasNext ())
                        {
                        dynamicEntry = dynamicIterator.Next ();
                        lastType = dynamicEntry.KeyItem;
                        dynamicTypes = dynamicEntry.ValueItem;
                        // ReSharper disable RedundantCast
                        dynamicTypesIterator = ((ISpcfUnmodifiableDataList<SpcfDynamicEntityType>) dynamicTypes).Iterator;
                        // ReSharper restore RedundantCast
                        currentTypes = dependencyOrder.GetItem (lastType);
                        if (currentTypes == null)
                            {
                            currentTypes = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
                            dependencyOrder.Add (lastType, currentTypes);
                            }
                        while (dynamicTypesIterator.HasNext ())
                            {
                            currentTypes.Add (dynamicTypesIterator.Next ());
                            }
                        }
                    }
                // collect all types that take part in the dependency order
                ISpcfDataList<SpcfAbstractEntityType> allTypes = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType>();
                ISpcfIterator<ISpcfDataList<SpcfAbstractEntityType>> separateTypesIterator = dependencyOrder.ValueList.Iterator;
                ISpcfDataList<SpcfAbstractEntityType> separateTypes;
                while (separateTypesIterator.HasNext ())
                    {
                    separateTypes = separateTypesIterator.Next ();
                    // ReSharper disable once RedundantCast
                    ISpcfIterator<SpcfAbstractEntityType> separateTypeIterator = ((ISpcfUnmodifiableDataList<SpcfAbstractEntityType>) separateTypes).Iterator;
                    while (separateTypeIterator.HasNext ())
                        {
                        allTypes.Add (separateTypeIterator.Next ());
                        }
                    }
                // ReSharper disable once RedundantCast
                ISpcfIterator<SpcfAbstractEntityType> allTypesIterator = ((ISpcfUnmodifiableDataList<SpcfAbstractEntityType>) allTypes).Iterator;
                SpcfAbstractEntityType type, extendedType;
                ISpcfDataList<SpcfAbstractEntityType> extendingTypes;
                ISpcfIterator<SpcfAbstractPropertyDefinition> propertyDefinitionIterator;
                SpcfAbstractPropertyDefinition propertyDefinition;
                while (allTypesIterator.HasNext ())
                    {
                    type = allTypesIterator.Next ();
                    ISpcfDataList<SpcfAbstractPropertyDefinition> typesAssociationsTo = GetAssociationsTo (type);
                    // ReSharper disable once RedundantCast
                    propertyDefinitionIterator = ((ISpcfUnmodifiableDataList<SpcfAbstractPropertyDefinition>) typesAssociationsTo).Iterator;
                    while (propertyDefinitionIterator.HasNext ())
                        {
                        propertyDefinition = propertyDefinitionIterator.Next ();
                        // Only unidirectional associations add dependency edges. An edge is added
                        // from the associated type to the type that defines the property.
                        if (propertyDefinition.IsUnidirectional ())
                            {
                            extendingTypes = dependencyOrder.GetItem (type);
                            if (extendingTypes == null)
                                {
                                extendingTypes = SpcfDataListFactory.CreateInstance<SpcfAbstractEntityType> ();
                                dependencyOrder.Add (type, extendingTypes);
                                }
                            SpcfAbstractEntityType definingEntityType = propertyDefinition.DefiningEntityType;
                            if (!extendingTypes.Contains (definingEntityType))
                                {
                                extendingTypes.Add (definingEntityType);
                                // remove dependencies to upper levels in inheritance hierarchy, to avoid cycles
                                extendedType = type.Specializes;
                                while (extendedType != null)
                                    {
                                    extendingTypes = dependencyOrder.GetItem (extendedType);
                                    if (extendingTypes.Contains (definingEntityType))
                                        {
                                        extendingTypes.Remove (definingEntityType);
                                        }
                                    extendedType = extendedType.Specializes;
                                    }
                                }
                            }
                        }
                    }
                // Lists are made unmodifiable only after all edges are added, because the loop
                // above changes them in place.
                ISpcfIterator<ISpcfDataList<SpcfAbstractEntityType>> valueListIterator = dependencyOrder.ValueList.Iterator;
                while (valueListIterator.HasNext ())
                    {
                    valueListIterator.Next ().SetUnmodifiable ();
                    }
                return dependencyOrder;
                }
            }

        /// <summary>
        /// Gets the full class dependency order
        /// </summary>
        /// Class dependency is easier to analyze when all dependencies are represented
        /// in a uni-directional list with appropriate indentation rather than in a
        /// hierarchical structure, which may have dependencies in multiple directions
        /// among levels. This method does the following to create a unidirectional list:
        /// 1) Starting from <code>SpcfEntity</code>, iterate over all Entity Types
        /// that directly extend each Entity Type to create a uni-directional
        /// dependency order list with increasing indent values.
        /// 2) Iterate over all Entity Types that directly associate with an Entity Type
        /// to create a uni-directional dependency order list with increasing indent
        /// values.
        /// This method throws an exception if metadata is not yet initialized.
        /// <returns>The uni-directional dependency graph</returns>
        public ISpcfDataList<SpcfPair<SpcfAbstractEntityType, int>> ClassDependencyOrderList
            {
            get
                {
                ISpcfDataList<SpcfPair<SpcfAbstractEntityType, int>> dependencyOrderList = SpcfDataListFactory.CreateInstance<SpcfPair<SpcfAbstractEntityType, int>>();
                SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractEntityType>> dependencyOrder = ClassDependencyOrder;
                if (dependencyOrder.Size > 0)
                    {
                    // The walk starts at the SpcfEntity type. Types not reachable from it through
                    // the map are left out of the list.
                    SpcfEntityType start = GetEntityType (typeof (SpcfEntity));
                    if (start == null)
                        {
                        throw new SpcfNotInitializedException ("Cannot get class dependency-order list because root Entity Type cannot be resolved", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
                        }
                    GenerateClassDependencyOrderList (start, dependencyOrder, dependencyOrderList, 0);
                    }
                dependencyOrderList.SetUnmodifiable ();
                return dependencyOrderList;
                }
            }

        /// <summary>
        /// This is a depth-first walk that adds one entry per visit, with the indent equal to its
        /// depth: the root is 0 and its children are 1. It keeps no visited set, so it relies on
        /// the map being free of cycles.
        /// </summary>
        private void GenerateClassDependencyOrderList(SpcfAbstractEntityType currentEntityType,
            SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfAbstractEntityType>> dependencyOrder, ISpcfDataList<SpcfPair<SpcfAbstractEntityType, int>> dependencyOrderList,
            int currentIndent)
            {
            dependencyOrderList.Add (new SpcfPair<SpcfAbstractEntityType, int> (currentEntityType, currentIndent));
            ISpcfDataList<SpcfAbstractEntityType> typesList = dependencyOrder.GetItem (currentEntityType);
            if (typesList != null)
                {
                // ReSharper disable once RedundantCast
                ISpcfIterator<SpcfAbstractEntityType> iterator = ((ISpcfUnmodifiableDataList<SpcfAbstractEntityType>) typesList).Iterator;
                while (iterator.HasNext ())
                    {
                    GenerateClassDependencyOrderList (iterator.Next (), dependencyOrder, dependencyOrderList, currentIndent + 1);
                    }
                }
            }

        /// <summary>
        /// Gets a hash map of model names that have dependencies to other models
        /// </summary>
        /// The hash map is empty if metadata is not yet initialized.
        /// <returns>A hash map of model names with list values that contain zero or more model names</returns>
        public SpcfHashMap<string, ISpcfDataList<string>> ModelDependencyOrder
            {
            get
                {
                SpcfHashMap<string, ISpcfDataList<string>> dependencyOrder = SpcfHashMap<object, object>.CreateInstance<string, ISpcfDataList<string>> ();
                GenerateModelDependencyOrder (GlobalStaticMetadataRef, dependencyOrder);
                GenerateModelDependencyOrder (GlobalDynamicMetadataRef, dependencyOrder);
                // Reading this ref loads the current realm's metadata if needed.
                GenerateModelDependencyOrder (RealmScopedDynamicMetadataRef, dependencyOrder);
                ISpcfIterator<ISpcfDataList<string>> iterator = dependencyOrder.ValueList.Iterator;
                while (iterator.HasNext ())
                    {
                    iterator.Next ().SetUnmodifiable ();
                    }
                return dependencyOrder;
                }
            }

        /// <summary>
        /// Gets the full model dependency order
        /// </summary>
        /// Model dependency is easier to analyze when all dependencies are represented
        /// in a uni-directional list with appropriate indentation rather than in a
        /// graph structure, which may have dependencies in multiple directions
        /// among levels. This method does the following to create a unidirectional list:
        /// 1) Starting from <code>SpcfMetadata</code>, iterate over all Entity Types
        /// that directly extend each Entity Type to create a uni-directional
        /// dependency order list with increasing indent values.
        /// If metadata has not been initialized, an empty list is returned.
        /// <returns>The uni-directional dependency graph</returns>
        public ISpcfDataList<SpcfPair<string, int>> ModelDependencyOrderList
            {
            get
                {
                ISpcfDataList<SpcfPair<string, int>> dependencyOrderList = SpcfDataListFactory.CreateInstance<SpcfPair<string, int>>();
                SpcfHashMap<string, ISpcfDataList<string>> dependencyOrder = ModelDependencyOrder;
                if (dependencyOrder.Size > 0)
                    {
                    SpcfEntityType start = GetEntityType (typeof (SpcfEntity));
                    if (start == null)
                        {
                        throw new SpcfNotInitializedException ("Cannot get model dependency-order list because root Entity Type cannot be resolved", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
                        }
                    GenerateModelDependencyOrderList (start.FullModelName, dependencyOrder, dependencyOrderList, 0);
                    }
                dependencyOrderList.SetUnmodifiable ();
                return dependencyOrderList;
                }
            }

        private void GenerateModelDependencyOrder(SpcfMetadataRef metadataRef,
            SpcfHashMap<string, ISpcfDataList<string>> dependencyOrder)
            {
            // A level that is not yet validated adds nothing, so the map is empty until metadata
            // is initialized.
            if (metadataRef.IsValidated ())
                {
                ISpcfIterator<SpcfAbstractEntityType> iterator = metadataRef.CurrentTypesIterator;
                string fullModelName = null, depFullModelName = null;
                ISpcfDataList<string> fullModelNames = null;
                SpcfAbstractEntityType dependentEntityType = null;
                SpcfAbstractEntityType extendedEntityType = null;
                SpcfAbstractEntityType definingEntityType = null;
                ISpcfIterator<SpcfAbstractPropertyDefinition> associationsFromIterator = null;
                SpcfAbstractPropertyDefinition associationsFromPropertyDefinition = null;
                while (iterator.HasNext ())
                    {
                    dependentEntityType = iterator.Next ();
                    fullModelName = dependentEntityType.FullModelName;
                    extendedEntityType = dependentEntityType.Specializes;
                    if (extendedEntityType != null)
                        {
                        depFullModelName = extendedEntityType.FullModelName;
                        // Edges between types in the same model are skipped, so a model never
                        // lists itself as a dependent.
                        if (String.CompareOrdinal (fullModelName, depFullModelName) != 0)
                            {
                            fullModelNames = dependencyOrder.GetItem (depFullModelName);
                            if (fullModelNames == null)
                                {
                                fullModelNames = SpcfDataListFactory.CreateInstance<string>();
                                dependencyOrder.Add (depFullModelName, fullModelNames);
                                }
                            if (!fullModelNames.Contains (fullModelName))
                                {
                                fullModelNames.Add (fullModelName);
                                }
                            }
                        }
                    // ReSharper disable once RedundantCast
                    associationsFromIterator = ((ISpcfUnmodifiableDataList<SpcfAbstractPropertyDefinition>) dependentEntityType.AssociationsFrom).Iterator;
                    while (associationsFromIterator.HasNext ())
                        {
                        associationsFromPropertyDefinition = associationsFromIterator.Next ();
                        if (associationsFromPropertyDefinition.IsUnidirectional())
                            {
                            definingEntityType = associationsFromPropertyDefinition.EntityType;
                            if (definingEntityType != null)
                                {
                                depFullModelName = definingEntityType.FullModelName;
                                if (String.CompareOrdinal (fullModelName, depFullModelName) != 0)
                                    {
                                    fullModelNames = dependencyOrder.GetItem (depFullModelName);
                                    if (fullModelNames == null)
                                        {
                                        fullModelNames = SpcfDataListFactory.CreateInstance<string>();
                                        dependencyOrder.Add (depFullModelName, fullModelNames);
                                        }
                                    if (!fullModelNames.Contains (fullModelName))
                                        {
                                        fullModelNames.Add (fullModelName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// This is the same depth-first walk as the class order, with one entry per visit and the
        /// indent equal to the depth.
        /// </summary>
        private void GenerateModelDependencyOrderList(string currentModel,
            SpcfHashMap<string, ISpcfDataList<string>> dependencyOrder, ISpcfDataList<SpcfPair<string, int>> dependencyOrderList,
            int currentIndent)
            {
            dependencyOrderList.Add (new SpcfPair<string, int> (currentModel, currentIndent));
            ISpcfDataList<string> modelsList = dependencyOrder.GetItem (currentModel);
            if (modelsList != null)
                {
                // ReSharper disable once RedundantCast
                ISpcfIterator<string> iterator = ((ISpcfUnmodifiableDataList<string>) modelsList).Iterator;
                while (iterator.HasNext ())
                    {
                    GenerateModelDependencyOrderList (iterator.Next (), dependencyOrder, dependencyOrderList, currentIndent + 1);
                    }
                }
            }

        /// <summary>
        /// Gets a hash map of assembly names that have dependencies to other assemblies
        /// </summary>
        /// The hash map is empty if metadata is not yet initialized.
        /// <returns>A hash map of assembly names with list values that contain
        /// zero or more assembly names</returns>
        public SpcfHashMap<string, ISpcfDataList<string>> AssemblyDependencyOrder
            {
            get
                {
                SpcfHashMap<string, ISpcfDataList<string>> dependencyOrder = SpcfHashMap<object, object>.CreateInstance<string, ISpcfDataList<string>> ();
                ISpcfIterator<SpcfAbstractEntityType> iterator = null;
                string assemblyName = null, depAssemblyName = null;
                ISpcfDataList<string> assemblyNames = null;
                SpcfAbstractEntityType dependentEntityType = null;
                SpcfAbstractEntityType extendedEntityType = null;
                SpcfAbstractEntityType definingEntityType = null;
                ISpcfIterator<SpcfAbstractPropertyDefinition> associationsFromIterator = null;
                SpcfAbstractPropertyDefinition associationsFromPropertyDefinition = null;
                // Only global static metadata is considered. Dynamic types do not contribute to
                // assembly dependencies.
                if (GlobalStaticMetadataRef.IsValidated ())
                    {
                    iterator = GlobalStaticMetadataRef.CurrentTypesIterator;
                    while (iterator.HasNext ())
                        {
                        dependentEntityType = iterator.Next ();
                        assemblyName = dependentEntityType.AssemblyName;
                        extendedEntityType = dependentEntityType.Specializes;
                        if (extendedEntityType != null)
                            {
                            depAssemblyName = extendedEntityType.AssemblyName;
                            // Dependencies inside one assembly are skipped, so an assembly never
                            // lists itself.
                            if (String.CompareOrdinal (assemblyName, depAssemblyName) != 0)
                                {
                                assemblyNames = dependencyOrder.GetItem (depAssemblyName);
                                if (assemblyNames == null)
                                    {
                                    assemblyNames = SpcfDataListFactory.CreateInstance<string>();
                                    dependencyOrder.Add (depAssemblyName, assemblyNames);
                                    }
                                if (!assemblyNames.Contains (assemblyName))
                                    {
                                    assemblyNames.Add (assemblyName);
                                    }
                                }
                            }
                        // ReSharper disable once RedundantCast
                        associationsFromIterator = ((ISpcfUnmodifiableDataList<SpcfAbstractPropertyDefinition>) dependentEntityType.AssociationsFrom).Iterator;
                        while (associationsFromIterator.HasNext ())
                            {
                            associationsFromPropertyDefinition = associationsFromIterator.Next ();
                            if (associationsFromPropertyDefinition.IsUnidirectional ())
                                {
                                definingEntityType = associationsFromPropertyDefinition.EntityType;
                                if (definingEntityType != null)
                                    {
                                    depAssemblyName = definingEntityType.AssemblyName;
                                    if (String.CompareOrdinal (assemblyName, depAssemblyName) != 0)
                                        {
                                        assemblyNames = dependencyOrder.GetItem (depAssemblyName);
                                        if (assemblyNames == null)
                                            {
                                            assemblyNames = SpcfDataListFactory.CreateInstance<string>();
                                            dependencyOrder.Add (depAssemblyName, assemblyNames);
                                            }
                                        if (!assemblyNames.Contains (assemblyName))
                                            {
                                            assemblyNames.Add (assemblyName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                ISpcfIterator<ISpcfDataList<string>> valueListIterator = dependencyOrder.ValueList.Iterator;
                while (valueListIterator.HasNext ())
                    {
                    valueListIterator.Next ().SetUnmodifiable ();
                    }
                return dependencyOrder;
                }
            }

        /// <summary>
        /// Gets the full assembly dependency order
        /// </summary>
        /// Assembly dependency is easier to analyze when all dependencies are represented
        /// in a uni-directional list with appropriate indentation rather than in a
        /// graph structure, which may have dependencies in multiple directions
        /// among levels. This method does the following to create a unidirectional list:
        /// 1) Starting from <code>SpcfMetadata</code>, iterate over all Entity Types
        /// that directly extend each Entity Type to create a uni-directional
        /// dependency order list with increasing indent values.
        /// If metadata has not been initialized, an empty list is returned.
        /// <returns>The uni-directional dependency graph</returns>
        public ISpcfDataList<SpcfPair<string, int>> AssemblyDependencyOrderList
            {
            get
                {
                ISpcfDataList<SpcfPair<string, int>> dependencyOrderList = SpcfDataListFactory.CreateInstance<SpcfPair<string, int>>();
                SpcfHashMap<string, ISpcfDataList<string>> dependencyOrder = AssemblyDependencyOrder;
                if (dependencyOrder.Size > 0)
                    {
                    SpcfEntityType start = GetEntityType (typeof (SpcfEntity));
                    if (start == null)
                        {
                        throw new SpcfNotInitializedException ("Cannot get assembly dependency-order list because root Entity Type cannot be resolved", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
                        }
                    GenerateAssemblyDependencyOrderList (start.AssemblyName, dependencyOrder, dependencyOrderList, 0);
                    }
                dependencyOrderList.SetUnmodifiable ();
                return dependencyOrderList;
                }
            }

        private void GenerateAssemblyDependencyOrderList(string currentAssembly,
            SpcfHashMap<string, ISpcfDataList<string>> dependencyOrder, ISpcfDataList<SpcfPair<string, int>> dependencyOrderList,
            int currentIndent)
            {
            dependencyOrderList.Add (new SpcfPair<string, int> (currentAssembly, currentIndent));
            ISpcfDataList<string> assembliesList = dependencyOrder.GetItem (currentAssembly);
            if (assembliesList != null)
                {
                // ReSharper disable once RedundantCast
                ISpcfIterator<string> iterator = ((ISpcfUnmodifiableDataList<string>) assembliesList).Iterator;
                while (iterator.HasNext ())
                    {
                    GenerateAssemblyDependencyOrderList (iterator.Next (), dependencyOrder, dependencyOrderList, currentIndent + 1);
                    }
                }
            }

        private bool IsRealmScopedDynamicMetadataLoaded(string realmId)
            {
            bool isRealmScopedDynamicMetadataLoaded = false;
            lock (mRealmIdsToDynamicMetadataRefs)
                {
                if (mRealmIdsToDynamicMetadataRefs.KeyList.Contains (realmId))
                    {
                    SpcfMetadataRef realmScopedDynamicMetadataRef = mRealmIdsToDynamicMetadataRefs.GetItem (realmId);
                    if (realmScopedDynamicMetadataRef != null)
                        {
                        isRealmScopedDynamicMetadataLoaded = realmScopedDynamicMetadataRef.IsValidated ();
                        }
                    }
                }
            return isRealmScopedDynamicMetadataLoaded;
            }

        /// <summary>
        /// Checks access to realm-scoped dynamic metadata with VPD.
        /// This method unloads expired realm-scoped dynamic metadata if any.
        /// </summary>
        private void CheckRealmScopedDynamicMetadataAccess()
            {
            SpcfArrayList<string> realmsToExpire = SpcfArrayList<object>.CreateInstance<string>();
            long currentTime = SpcfCalendar.Now.TimeInMilliseconds;
            int realmCount = mRealmIdsToDynamicMetadataRefs.Size;
            long nextCheckTime = mRealmScopedDynamicMetadataLastCheckTime + mMetadataAccessCheckInterval;

            // Expiry runs only when both limits are met: the map holds at least
            // mRealmCountThreshold realms, and a full interval has passed since the last sweep.
            // For example, with a threshold of 100 and 99 realms loaded, nothing is expired
            // however old the entries are.
            if (realmCount >= mRealmCountThreshold && nextCheckTime <= currentTime)
                {
                // The sweep time is recorded before scanning, so the next sweep waits a full
                // interval even if this one expires nothing.
                mRealmScopedDynamicMetadataLastCheckTime = currentTime;
                ISpcfIterator<string> realmIterator = mRealmIdsToDynamicMetadataRefs.KeyList.Iterator;
                while (realmIterator.HasNext ())
                    {
                    string realmId = realmIterator.Next ();
                    SpcfMetadataRef metadataRef = mRealmIdsToDynamicMetadataRefs.GetItem (realmId);
                    long lastAccessTime = metadataRef.LastAccessTime;
                    long expiredTime = lastAccessTime + mRealmScopedDynamicMetadataTimeToLive;
                    // A realm expires once its last access is at least
                    // mRealmScopedDynamicMetadataTimeToLive ago. For example, last access 1000,
                    // time to live 600000 and current time 601000 gives an expiry time of 601000,
                    // which is less than or equal to now, so the realm expires.
                    if (expiredTime <= currentTime)
                        {
                        // The ref is cleared as well as removed from the map. A thread that still
                        // holds it then sees WasCleared and builds a fresh ref, instead of reading
                        // the unloaded one.
                        metadataRef.Clear ();
                        realmsToExpire.Add (realmId);
                        }
                    }
                // Removal happens in a second pass so the key list is not changed while
                // realmIterator is walking it.
                int expireCount = realmsToExpire.Size;
                if (expireCount > 0)
                    {
                    for (int expireIndex = 0; expireIndex < expireCount; expireIndex++)
                        {
                        string realmId = realmsToExpire.GetItem (expireIndex);
                        mRealmIdsToDynamicMetadataRefs.Remove (realmId);
                        }
                    }
                }
            }

        #endregion
        }
    }
