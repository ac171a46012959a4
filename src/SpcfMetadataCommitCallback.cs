namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
    
    using System;
    
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Portability.Collections;
    using Intuit.Jalrato.Foundations.Portability.Util;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
    using Intuit.Jalrato.Foundations.Primary.Logging;
    
    /// <summary>
    ///   A callback as part of committing a new or modified
    ///   <see cref="SpcfMetadata">Metadata</see>.
    /// </summary>
    public sealed class SpcfMetadataCommitCallback {
        
        /// <summary>
        /// Shared holder of the current metadata; it is also the lock object, so every swap of its
        /// metadata must lock on it.
        /// </summary>
        private SpcfMetadataRef mMetadataReference;

        /// <summary>
        /// Candidate metadata; cleared after the first commit attempt, which makes the commit
        /// callback run at most once.
        /// </summary>
        private SpcfMetadata mMetadata;

        private SpcfArrayList<SpcfDynamicEntityType> mDynamicTypesRequiringPostProcessingPersistence;

        /// <summary>
        /// Internal, so assembly code can read the list without the one-shot property clearing it.
        /// </summary>
        internal SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> mColumnsRequiringNullingUpdateStatements;

        internal SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> mColumnsRequiringDefaultingUpdateStatements;
        
        private String mKindOfCommit;

        private SpcfLogger mLogger;
        
        internal SpcfMetadataCommitCallback(SpcfMetadataRef metadataReference, SpcfMetadata metadata, SpcfArrayList<SpcfDynamicEntityType> typesRequiringPostProcessingPersistence, SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> columnsRequiringNullingUpdateStatements, SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> columnsRequiringDefaultingUpdateStatements, String kindOfCommit, SpcfLogger logger) {
            SpcfParamValidator.CheckIsNotNull(metadataReference, "metadataReference", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(metadata, "metadata", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(typesRequiringPostProcessingPersistence, "typesRequiringPostProcessingPersistence", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(columnsRequiringNullingUpdateStatements, "columnsRequiringNullingUpdateStatements", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(columnsRequiringDefaultingUpdateStatements, "columnsRequiringDefaultingUpdateStatements", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(kindOfCommit, "kindOfCommit", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(logger, "logger", SpcfArchitectureModuleEnum.DataAccess.Id);
            mMetadataReference = metadataReference;
            mMetadata = metadata;
            mDynamicTypesRequiringPostProcessingPersistence = typesRequiringPostProcessingPersistence;
            mColumnsRequiringNullingUpdateStatements = columnsRequiringNullingUpdateStatements;
            mColumnsRequiringDefaultingUpdateStatements = columnsRequiringDefaultingUpdateStatements;
            mKindOfCommit = kindOfCommit;
            mLogger = logger;
        }
        
        /// <summary>
        ///   Respond to the successful commit of a change in
        ///   <see cref="SpcfMetadata">Metadata</see> to the persistence
        ///   substrate.
        /// </summary>
        /// <exception cref="SpcfStaleStateException">
        ///   <see cref="SpcfMetadata">Metadata</see> provided to the
        ///   constructor is not new enough.
        /// </exception>
        public void OnSuccessfulCommitToPersistence() {
            // A second call, after both fields were cleared, returns quietly instead of repeating
            // the swap or the stale error.
            if (mMetadataReference == null || mMetadata == null) {
                return;
            }
            // Reading the reference's sequence number and replacing its metadata happen under one
            // lock, so two commits cannot both see the same older number and both swap.
            lock (mMetadataReference) {
                try {
                    int metadataRefSequenceNumber = mMetadataReference.SequenceNumber;
                    int metadataSequenceNumber = mMetadata.SequenceNumber;
                    // Strictly greater: an equal number counts as stale. For example, reference 7
                    // with candidate 8 swaps; candidate 7 or 6 is logged and rejected.
                    if (metadataSequenceNumber > metadataRefSequenceNumber) {
                        mMetadataReference.Metadata = mMetadata;
                        mLogger.Info("Replaced "+mKindOfCommit+", sequence number "+metadataRefSequenceNumber+", with sequence number "+metadataSequenceNumber+TimeAndMemory);
                    } else {
                        // The message without time and memory goes into the exception; the log
                        // entry adds them.
                        String msg =  "Unable to commit "+mKindOfCommit+", sequence number "+metadataSequenceNumber+", because current sequence number "+metadataRefSequenceNumber+" is same or newer";
                        mLogger.Error(msg+TimeAndMemory);
                        throw new SpcfStaleStateException(msg);
                    }
                } finally {
                    // Cleared in finally so that a stale rejection or a failure while logging
                    // still ends this callback's one chance to commit.
                    mMetadata = null;
                    mMetadataReference = null;
                }
            }
        }
        
        /// <summary>
        ///   <see cref="SpcfDynamicEntityType">Dynamic Entity Type</see> with
        ///   the <see cref="SpcfUniqueId">ID</see> provided by the
        ///   <paramref name="id"/> parameter.
        /// </summary>
        /// <param name="id">
        ///   <see cref="SpcfUniqueId">ID</see> of the
        ///   <see cref="SpcfDynamicEntityType">Dynamic Entity Type</see>
        /// </param>
        /// <returns>
        ///   <see cref="SpcfDynamicEntityType">Dynamic Entity Type</see>, or
        ///   <code>null</code> if the indicated
        ///   <see cref="SpcfDynamicEntityType">Dynamic Entity Type</see> is not
        ///   defined.
        /// </returns>
        public SpcfDynamicEntityType GetDynamicEntityType(SpcfUniqueId id) {
            // Fails after OnSuccessfulCommitToPersistence has run, because mMetadata is then null.
            // The cast throws if the ID names a type that is not dynamic.
            return (SpcfDynamicEntityType) mMetadata.GetEntityType(id);
        }
        
        private static String TimeAndMemory {
            get {
                // Appended to each log line to place the event in time and show memory use at that
                // moment.
                return ", current time (milliseconds) " + SpcfCalendar.Now.TimeInMilliseconds + ", current allocated memory (bytes) " + SpcfSystem.MemoryAllocated + ".";
            }
        }
        
        /// <summary>
        ///   Actions to be performed after the commit to the persistence
        ///   substrate.  This value can be retrieved only once for each
        ///   instance.
        /// </summary>
        public SpcfArrayList<SpcfDynamicEntityType> DynamicTypesRequiringPostProcessingPersistence {
            get {
                // The finally clears the field after the return value is taken, so the first read
                // returns the list and later reads return null.
                try {
                    return mDynamicTypesRequiringPostProcessingPersistence;
                } finally {
                    mDynamicTypesRequiringPostProcessingPersistence = null;
                }
            }
        }

        /// <summary>
        ///   Statements to be executed to NULL values in columns that are no
        ///   longer associated with any
        ///   <see cref="SpcfDynamicEntityType">Dynamic Entity Type</see>.  This
        ///   value can be retrieved only once for each instance.
        /// </summary>
        public SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> ColumnsRequiringNullingUpdateStatements {
            get {
                try {
                    return mColumnsRequiringNullingUpdateStatements;
                } finally {
                    mColumnsRequiringNullingUpdateStatements = null;
                }
            }
        }

        /// <summary>
        ///   Statements to be executed to default values in columns that
        ///   require values because they're no longer associated with any
        ///   nullable
        ///   <see cref="SpcfDynamicEntityType">Dynamic Entity Type</see>.  This
        ///   value can be retrieved only once for each instance.
        /// </summary>
        public SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> ColumnsRequiringDefaultingUpdateStatements {
            get {
                try {
                    return mColumnsRequiringDefaultingUpdateStatements;
                } finally {
                    mColumnsRequiringDefaultingUpdateStatements = null;
                }
            }
        }

        /// <summary>
        ///   Realm ID of the realm that has the
        ///   <see cref="SpcfMetadata">Metadata</see>
        /// </summary>
        public String RealmId {
            // Like GetDynamicEntityType, only usable before the commit callback clears mMetadata.
            get { return mMetadata.RealmId; }
        }
        
    }
}
