/*
 * Base class for a metadata instance of one kind (global static, global dynamic or realm-scoped
 * dynamic) that keeps a set of loaded entity types and the lookup maps built around them. The maps
 * answer queries by type string, CLR type, unique ID, model name and version, and relation
 * (specializing, extending, customizing, association). Failures are recorded as bad type strings,
 * bad models and bad assemblies, the last kept by subclasses through the abstract members. Errors
 * go through LogError, which sets a shared error flag, keeps the first error and, when the
 * instance was built with throwOnError, throws at once. CloneAndCheck yields checked, loaded
 * copies of dynamic types for later registration.
 */
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Portability.Collections;
    using Intuit.Jalrato.Foundations.Primary.Logging;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
    using System;

    internal abstract partial class SpcfMetadata
    {
        /// <summary>
        /// Shared with subclasses so their logging and debug checks use the same logger and the
        /// flag cached at construction.
        /// </summary>
        protected SpcfLogger mLogger;
        /// <summary>
        /// Read from the logger only once, in the constructor, so a later change to the logger's
        /// debug level does not alter what Debug writes for this instance.
        /// </summary>
        protected bool mIsDebugEnabled;

        private SpcfMetadataRef mGlobalStaticMetadataRef;
        private SpcfMetadataRef mGlobalDynamicMetadataRef;
        private SpcfMetadataKind mKind;
        private string mRealmId;
        /// <summary>
        /// The -1 default never survives construction, because the constructor always overwrites it
        /// with the given sequence number.
        /// </summary>
        private int mSequenceNumber = -1;

        /// <summary>
        /// When true, the first LogError call throws, so processing stops at the first fault
        /// instead of collecting several errors.
        /// </summary>
        private bool mThrowOnError;
        private bool mIsValidated;
        private bool mWasError;
        /// <summary>
        /// The first error's message and exception are kept separately from mWasError; ClearError
        /// resets only the flag, so these stay after it.
        /// </summary>
        private string mFirstErrorMessage;
        private Exception mFirstException;
        /// <summary>
        /// Starts true and flips to false in the first LogError call, so later errors never
        /// overwrite the first message or exception.
        /// </summary>
        private bool mIsFirstError = true;

        /// <summary>
        /// The ordered list of current types; mCurrentTypesLookupMap below mirrors it as a set
        /// (values are null) so Contains need not scan the list, and every method here changes both
        /// together.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<SpcfAbstractEntityType> mCurrentTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, object> mCurrentTypesLookupMap =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object>();

        /// <summary>
        /// Keyed by the BaseTypeString form of each good type's raw type string, so lookups must
        /// normalize the same way, as GetRegisteredGoodEntityType does.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, SpcfAbstractEntityType> mTypeNamesToEntityTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, SpcfAbstractEntityType>();
        /// <summary>
        /// Used as a set of bad type strings (values are null), holding the base form when the
        /// string passes validation and the raw string otherwise.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, object> mBadTypeStrings =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, object>();
        /// <summary>
        /// Subclasses decide how an entity type's assembly is marked bad; RegisterBadEntityType
        /// calls this overload as its last step.
        /// </summary>
        protected abstract void RegisterBadAssembly(SpcfAbstractEntityType badEntityType);

        /// <summary>
        /// Used as a set of full model names found bad (values are null); both RegisterBadModel
        /// overloads add to it.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, object> mBadModels =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, object>();
        /// <summary>
        /// The string overloads let a subclass mark and query assemblies by name, independent of
        /// any entity type.
        /// </summary>
        protected abstract void RegisterBadAssembly(string badAssembly);
        protected abstract bool IsRegisteredBadAssembly(string assembly);
        
        private int mPreviousBadTypesCount = 0;

        /// <summary>
        /// Each of the following maps indexes types or property definitions by one key (CLR type,
        /// unique ID, dynamic type name, versioned or latest model name), and the getters below
        /// return the stored entry.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<System.Type, SpcfEntityType> mTypesToEntityTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<System.Type, SpcfEntityType>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfUniqueId, SpcfAbstractEntityType> mIdsToEntityTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfUniqueId, SpcfAbstractEntityType>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfUniqueId, SpcfAbstractPropertyDefinition> mIdsToPropertyDefinitions =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfUniqueId, SpcfAbstractPropertyDefinition>();

        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, SpcfDynamicEntityType> mTypeNamesToDynamicTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, SpcfDynamicEntityType>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, SpcfDynamicEntityType> mLatestModelsToDynamicTypesByName =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, SpcfDynamicEntityType>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicEntityType>> mModelNamesAndVersionsToDynamicTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicEntityType>>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicEntityType>> mLatestModelsToDynamicTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicEntityType>>();
        /// <summary>
        /// Holds the latest version per model name; GetCurrentVersion reads it and falls back to
        /// -1.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, int> mModelsToLatestVersions =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, int>();

        /// <summary>
        /// The relation maps from here on key an entity type to the list of types or property
        /// definitions related to it, with the Closures variants holding the direct and indirect
        /// members of the relation.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfEntityType>> mEntityTypesToSpecializingTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfEntityType>>();

        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicEntityType>> mEntityTypesToDynamicallySpecializingTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicEntityType>>();

        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfEntityType>> mEntityTypesToExtendingTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfEntityType>>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfEntityType>> mEntityTypesToExtendingTypesClosures =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfEntityType>>();

        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, SpcfDynamicEntityType> mEntityTypesToCustomizingTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, SpcfDynamicEntityType>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicEntityType>> mEntityTypesToCustomizingTypesClosures =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicEntityType>>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicPropertyDefinition>> mEntityTypesToCustomizingPropertyDefinitions =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicPropertyDefinition>>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicPropertyDefinition>> mEntityTypesToCustomizingPropertyDefinitionsClosures =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfDynamicPropertyDefinition>>();

        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfAbstractPropertyDefinition>> mEntityTypesToAssociationsFrom =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfAbstractPropertyDefinition>>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfAbstractEntityType>> mEntityTypesToTypeAssociationsFrom =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfAbstractEntityType>>();

        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfAbstractPropertyDefinition>> mEntityTypesToAssociationsTo =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfAbstractPropertyDefinition>>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfAbstractEntityType>> mEntityTypesToTypeAssociationsTo =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection.ISpcfDataList<SpcfAbstractEntityType>>();

        /// <summary>
        /// The maps whose value type is object serve as sets, like mCurrentTypesLookupMap.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, object> mEntityTypesRequiringDynamicPersistence =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object>();

        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, object>> mModelsToTypes =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, object>>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, object>> mModelsToReferringModels =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<string, Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<string, object>>();

        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfDynamicEntityType, object> mDynamicTypesRequiringPostProcessingPersistence =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfDynamicEntityType, object>();

        /// <summary>
        /// Keyed by dynamic property definition, each value is a set of the entity types for which
        /// that column needs an update statement, one map for nulling and one for defaulting.
        /// </summary>
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfDynamicPropertyDefinition, Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, object>> mColumnsRequiringNullingUpdateStatements =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfDynamicPropertyDefinition, Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType,object>>();
        private Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfDynamicPropertyDefinition, Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, object>> mColumnsRequiringDefaultingUpdateStatements =
            Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<object, object>.CreateInstance<SpcfDynamicPropertyDefinition, Intuit.Jalrato.Foundations.Portability.Collections.SpcfHashMap<SpcfAbstractEntityType, object>>();

        /// <summary>
        /// Only the logger is checked for null, and the check runs before the logger is used to
        /// read the debug level; the metadata refs and realm ID are stored as given.
        /// </summary>
        internal SpcfMetadata(SpcfLogger logger, SpcfMetadataRef globalStaticMetadataRef, SpcfMetadataRef globalDynamicMetadataRef, SpcfMetadataKind kind,
            bool throwOnError, int sequenceNumber, string realmId)
        {
            SpcfParamValidator.CheckIsNotNull(logger, "logger", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
            mLogger = logger;
            mIsDebugEnabled = logger.IsDebugEnabled();
            mGlobalStaticMetadataRef = globalStaticMetadataRef;
            mGlobalDynamicMetadataRef = globalDynamicMetadataRef;
            mKind = kind;
            mThrowOnError = throwOnError;
            mSequenceNumber = sequenceNumber;
            mRealmId = realmId;
        }

        protected bool IsGlobalStatic()
        {
            // The three kinds are tested by exact comparison with mKind, so IsGlobal is true for
            // either global kind and false for realm-scoped dynamic metadata.
            return mKind == SpcfMetadataKind.GlobalStatic;
        }
        
        protected bool IsGlobalDynamic()
        {
            return mKind == SpcfMetadataKind.GlobalDynamic;
        }

        protected bool IsGlobal()
        {
            return IsGlobalStatic() || IsGlobalDynamic();
        }

        protected bool IsRealmScopedDynamic()
        {
            return mKind == SpcfMetadataKind.RealmScopedDynamic;
        }

        /// <summary>
        /// Marks the metadata validated; the flag is separate from mWasError and stays set until
        /// Invalidate is called.
        /// </summary>
        protected virtual void RegisterValidated()
        {
            mIsValidated = true;
        }

        internal bool IsValidated()
        {
            return mIsValidated;
        }

        internal void Invalidate()
        {
            mIsValidated = false;
        }

        /// <summary>
        /// Holds only when the metadata is validated and its RealmId equals the given one by
        /// ordinal comparison; String.CompareOrdinal returns 0 for two nulls, so a null realm
        /// matches a null realm.
        /// </summary>
        internal bool IsValid(String realmId)
        {
            return IsValidated() && String.CompareOrdinal(this.RealmId, realmId) == 0;
        }

        /// <summary>
        /// Subclasses may override these to add their own bookkeeping; the bad-type and bad-model
        /// registrars and LogError all set the flag through this method.
        /// </summary>
        protected virtual void RegisterError()
        {
            mWasError = true;
        }

        internal bool WasError()
        {
            return mWasError;
        }

        protected virtual void ClearError()
        {
            mWasError = false;
        }

        /// <summary>
        /// The literal holds ten spaces, so indent values 0 to 5 give 0 to 10 spaces; for example
        /// Indent(3) returns six spaces, while 6 or more would exceed the string length and make
        /// Substring throw.
        /// </summary>
        protected static string Indent(int indent)
        {
            return "          ".Substring(0, indent * 2);
        }

        /// <summary>
        /// Only levels 1 to 5 reach Indent, which keeps Substring in range; any other level,
        /// including 0 and negatives, logs the message unindented.
        /// </summary>
        protected virtual void Debug(int indent, string message)
        {
            if (mIsDebugEnabled)
            {
                if (indent == 1)
                {
                    mLogger.Debug(Indent(1) + message);
                }
                else if (indent == 2)
                {
                    mLogger.Debug(Indent(2) + message);
                }
                else if (indent == 3)
                {
                    mLogger.Debug(Indent(3) + message);
                }
                else if (indent == 4)
                {
                    mLogger.Debug(Indent(4) + message);
                }
                else if (indent == 5)
                {
                    mLogger.Debug(Indent(5) + message);
                }
                else
                {
                    mLogger.Debug(message);
                }
            }
        }

        /// <summary>
        /// Shortcut for an error with no exception; it follows the same flag, first-error and throw
        /// rules.
        /// </summary>
        protected void LogError(string message)
        {
            LogError(message, null);
        }

        /// <summary>
        /// Marks the error before anything else, so mWasError is set even when the method then
        /// throws.
        /// </summary>
        protected virtual void LogError(string message, Exception e)
        {
            RegisterError();

            // With no message and no exception the logged text stays empty; with a message alone a
            // period is appended, e.g. "Bad type" logs as "Bad type.", and with both the exception
            // message follows a colon.
            string logMessage = "";
            if (message != null)
            {
                if (e == null)
                {
                    logMessage = message + ".";
                }
                else
                {
                    logMessage = message + ": " + e.Message;
                }
            }
            else
            {
                if (e != null)
                {
                    logMessage = e.Message;
                }
            }
            mLogger.Error(logMessage);

            if (mIsFirstError)
            {
                // Only the raw message is kept here, not the combined text that was logged.
                mFirstErrorMessage = message;
                mFirstException = e;
                mIsFirstError = false;
            }

            if (mThrowOnError)
            {
                // The thrown text is built like the logged one except that no period is appended,
                // so "Bad type" with no exception is thrown as "Bad type".
                string newMessage = "";
                if (message != null)
                {
                    if (e == null)
                    {
                        newMessage = message;
                    }
                    else
                    {
                        newMessage = message + ": " + e.Message;
                    }
                }
                else
                {
                    if (e != null)
                    {
                        newMessage = e.Message;
                    }
                }

                // When a cause exists it is wrapped as the inner exception. Without one, the
                // thrown exception itself becomes mFirstException if no first exception was kept,
                // so callers always have an exception to inspect.
                SpcfInitializationFailureException initExceptionToThrow = null;
                if (e != null)
                {
                    initExceptionToThrow = new SpcfInitializationFailureException(newMessage, e);
                }
                else
                {
                    initExceptionToThrow = new SpcfInitializationFailureException(newMessage);
                    if (mFirstException == null)
                        mFirstException = initExceptionToThrow;
                }

                throw initExceptionToThrow;
            }
        }


        /// <summary>
        /// Only dynamic types get a sequence number here, and only when none is set yet, so a
        /// number assigned earlier is never overwritten by this instance's SequenceNumber.
        /// </summary>
        protected virtual void InitializeSequenceNumber(SpcfAbstractEntityType abstractEntityType)
        {
            if (abstractEntityType.IsDynamic())
            {
                SpcfDynamicEntityType dynamicEntityType = (SpcfDynamicEntityType)abstractEntityType;
                if (!dynamicEntityType.IsSequenceNumberSet())
                {
                    dynamicEntityType.SequenceNumber = this.SequenceNumber;
                }
            }
        }

        /// <summary>
        /// Returns a loaded clone of the given dynamic type, or null when cloning fails or the
        /// clone or any of its persistent property definitions is unsaved or lacks a unique ID;
        /// each fault is logged, so with throwOnError the first one throws instead.
        /// </summary>
        protected SpcfDynamicEntityType CloneAndCheck(SpcfDynamicEntityType dynamicEntityType)
        {
            SpcfDynamicEntityType clonedDynamicType = null;
            bool ok = true;

            // The clone is taken with CloneInitialState(true), and any exception it raises is
            // reported through LogError rather than passed on directly.
            try
            {
                clonedDynamicType = dynamicEntityType.CloneInitialState(true);
            }
            catch (Exception e)
            {
                LogError("Unable to clone " + dynamicEntityType.SafeDisplayNameSuffixed, e);
                ok = false;
            }

            // When cloning failed the clone is null and all checks are skipped, leaving ok false
            // from the catch block.
            if (clonedDynamicType != null)
            {
                if (clonedDynamicType.EntityCommon.IsNew())
                {
                    LogError("Cannot initialize metadata with unsaved " + clonedDynamicType.SafeDisplayName, null);
                    ok = false;
                }

                // The sequence number is assigned only when the clone has an ID, so a clone that
                // fails this check is not given one.
                if (clonedDynamicType.Id == null)
                {
                    LogError(clonedDynamicType.SafeDisplayName + " has null unique ID", null);
                    ok = false;
                }
                else
                {
                    InitializeSequenceNumber(clonedDynamicType);
                }

                // Every persistent dynamic property definition of the clone is checked and marked
                // loaded; the loop runs through all of them even after a failure, so each fault
                // gets its own log entry.
                ISpcfDataSet<SpcfDynamicPropertyDefinition> clonedPropDefs = clonedDynamicType.PersistentDynamicPropertyDefinitions;
                ISpcfIterator<SpcfDynamicPropertyDefinition> clonedPropDefIter = clonedPropDefs.Iterator;
                while (clonedPropDefIter.HasNext())
                {
                    SpcfDynamicPropertyDefinition clonedPropDef = clonedPropDefIter.Next();
                    if (clonedPropDef.EntityCommon.IsNew())
                    {
                        LogError("Cannot initialize metadata with unsaved " + clonedPropDef.SafeDisplayName, null);
                        ok = false;
                    }

                    if (clonedPropDef.Id == null)
                    {
                        LogError(clonedPropDef.SafeDisplayName + " has null unique ID", null);
                        ok = false;
                    }

                    clonedPropDef.SetWasLoaded();
                }

                // The type itself is marked loaded after its property definitions, whether or not
                // the checks passed.
                clonedDynamicType.SetWasLoaded();
            }

            // A failed check returns null rather than a partly valid clone, and the error flag is
            // set again here so it holds even if a subclass's LogError override does not call
            // RegisterError.
            if (!ok)
            {
                RegisterError();
                return null;
            }

            return clonedDynamicType;
        }
        
        /// <summary>
        /// Appends to the list and adds the type to the lookup set so both stay in step for
        /// Contains.
        /// </summary>
        protected virtual void Add(SpcfAbstractEntityType abstractEntityType)
        {
            mCurrentTypes.Add(abstractEntityType);
            mCurrentTypesLookupMap.Add(abstractEntityType, null);
        }

        protected bool Contains(SpcfAbstractEntityType abstractEntityType)
        {
            return mCurrentTypesLookupMap.ContainsKey(abstractEntityType);
        }

        /// <summary>
        /// The given list becomes the current list by reference, so later changes to it by the
        /// caller, or by ClearCurrentTypes, affect the same object; the lookup set is then rebuilt
        /// from it.
        /// </summary>
        protected virtual void UpdateCurrentTypes(SpcfArrayList<SpcfAbstractEntityType> latestCurrentTypes)
        {
            mCurrentTypes = latestCurrentTypes;
            mCurrentTypesLookupMap.Clear();

            foreach (SpcfAbstractEntityType abstractEntityType in mCurrentTypes)
            {
                mCurrentTypesLookupMap.Add(abstractEntityType, null);
            }
        }

        /// <summary>
        /// Empties both the list and its lookup set, keeping them in step.
        /// </summary>
        protected virtual void ClearCurrentTypes()
        {
            mCurrentTypes.Clear();
            mCurrentTypesLookupMap.Clear();
        }

        /// <summary>
        /// Good types are keyed by the base form of their raw type string; RemoveBadEntityType
        /// removes by the same key, so a bad type replaces nothing else.
        /// </summary>
        protected virtual void AddGoodEntityType(SpcfAbstractEntityType goodEntityType)
        {
            mTypeNamesToEntityTypes.Add(SpcfEntityNamesAndTypes.BaseTypeString(goodEntityType.RawTypeString), goodEntityType);
        }

        protected virtual void RemoveBadEntityType(SpcfAbstractEntityType badEntityType)
        {
            mTypeNamesToEntityTypes.Remove(SpcfEntityNamesAndTypes.BaseTypeString(badEntityType.RawTypeString));
        }

        /// <summary>
        /// The argument is normalized with BaseTypeString, the same way keys were stored, so a
        /// lookup by a full type string finds the entry stored under its base form.
        /// </summary>
        internal SpcfAbstractEntityType GetRegisteredGoodEntityType(String typeString)
        {
            return mTypeNamesToEntityTypes.GetItem(SpcfEntityNamesAndTypes.BaseTypeString(typeString));
        }

        /// <summary>
        /// A type with a null raw type string adds nothing and does not set the error flag.
        /// </summary>
        protected virtual void RegisterBadTypeString(SpcfAbstractEntityType badEntityType)
        {
            string badEntityTypeName = badEntityType.RawTypeString;
            if (badEntityTypeName != null)
            {
                string badEntityTypeNameBase = badEntityTypeName;
                // Only a string that passes IsValidTypeString is reduced to its base form; an
                // invalid one is stored exactly as given, so it matches only the same raw text
                // later.
                if (SpcfEntityNamesAndTypes.IsValidTypeString(badEntityTypeNameBase, true, true, true))
                {
                    badEntityTypeNameBase = SpcfEntityNamesAndTypes.BaseTypeString(badEntityTypeNameBase);
                }
                if (mIsDebugEnabled)
                {
                    Debug(1, "Adding bad type string from " + badEntityType.SafeDisplayName + ".");
                }

                mBadTypeStrings.Add(badEntityTypeNameBase, null);
                RegisterError();
            }
        }

        /// <summary>
        /// A null type string always counts as bad.
        /// </summary>
        protected bool IsRegisteredBadTypeString(String typeString)
        {
            if (typeString == null)
            {
                return true;
            }

            string badTypeName = typeString;
            // Validation here passes false as its first flag where RegisterBadTypeString passes
            // true, so a string may be normalized on one side and not the other; the result then
            // depends on both forms matching.
            if (SpcfEntityNamesAndTypes.IsValidTypeString(badTypeName, false, true, true))
            {
                badTypeName = SpcfEntityNamesAndTypes.BaseTypeString(badTypeName);
            }            
            return mBadTypeStrings.ContainsKey(badTypeName);
        }

        /// <summary>
        /// Uses the type's FullModelName as the key and sets the error flag, so one bad type marks
        /// every type of that model as belonging to a bad model.
        /// </summary>
        protected virtual void RegisterBadModel(SpcfAbstractEntityType badEntityType)
        {
            string fullModelNameToUse = badEntityType.FullModelName;
            if (mIsDebugEnabled)
            {
                Debug(1,
                    "Adding bad model '" + fullModelNameToUse + "' from " + badEntityType.SafeDisplayName +
                    " to list of bad models.");
            }
            mBadModels.Add(fullModelNameToUse, null);
            RegisterError();
        }

        /// <summary>
        /// Same as the entity-type overload but takes the model name directly.
        /// </summary>
        protected virtual void RegisterBadModel(String badModel)
        {
            if (mIsDebugEnabled)
            {
                Debug(1, "Adding bad model '" + badModel + "' to list of bad models.");
            }
            mBadModels.Add(badModel, null);
            RegisterError();
        }

        /// <summary>
        /// A null model name always counts as bad.
        /// </summary>
        protected bool IsRegisteredBadModel(String model)
        {
            if (model == null)
            {
                return true;
            }
            return mBadModels.ContainsKey(model);
        }

        /// <summary>
        /// Marks the type's string, model and assembly bad in that order; the first two also set
        /// the error flag, and the assembly step is left to the subclass.
        /// </summary>
        protected virtual void RegisterBadEntityType(SpcfAbstractEntityType badEntityType)
        {
            RegisterBadTypeString(badEntityType);
            RegisterBadModel(badEntityType);
            RegisterBadAssembly(badEntityType);
        }
        
        /// <summary>
        /// The lookup methods below each read one map by its key; a missing key gives whatever
        /// GetItem returns for it.
        /// </summary>
        internal SpcfEntityType GetEntityType(System.Type c)
        {
            return mTypesToEntityTypes.GetItem(c);
        }

        internal SpcfAbstractEntityType GetEntityType(SpcfUniqueId id)
        {
            return mIdsToEntityTypes.GetItem(id);
        }

        internal SpcfAbstractPropertyDefinition GetPropertyDefinition(SpcfUniqueId id)
        {
            return mIdsToPropertyDefinitions.GetItem(id);
        }

        internal SpcfDynamicEntityType GetDynamicEntityType(String dynamicTypeName)
        {
            return mTypeNamesToDynamicTypes.GetItem(dynamicTypeName);
        }

        /// <summary>
        /// Reads the map of latest-version dynamic types by name, as opposed to
        /// GetDynamicEntityType, which reads the map of all dynamic type names.
        /// </summary>
        internal SpcfDynamicEntityType GetLatestDynamicEntityType(String dynamicTypeName)
        {
            return mLatestModelsToDynamicTypesByName.GetItem(dynamicTypeName);
        }

        /// <summary>
        /// Takes a versioned model name, while GetLatestDynamicEntityTypes takes a plain model name
        /// and reads the latest-version map.
        /// </summary>
        internal ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(String versionedModelName)
        {
            return mModelNamesAndVersionsToDynamicTypes.GetItem(versionedModelName);
        }

        internal ISpcfDataList<SpcfDynamicEntityType> GetLatestDynamicEntityTypes(String modelName)
        {
            return mLatestModelsToDynamicTypes.GetItem(modelName);
        }

        /// <summary>
        /// Checks ContainsKey first, so a model with no recorded version returns -1 instead of
        /// depending on GetItem for a missing int key.
        /// </summary>
        public virtual int GetCurrentVersion(String modelName)
        {
            if (mModelsToLatestVersions.ContainsKey(modelName))
            {
                return mModelsToLatestVersions.GetItem(modelName);
            }
            return -1;
        }

        /// <summary>
        /// Gets specializing types of an entity type.
        /// </summary>
        /// <param name="specializedEntityType">The specialized entity type.</param>
        /// <returns>
        /// The specializing types associated with a specialized type.
        /// </returns>
        internal ISpcfDataList<SpcfEntityType> GetSpecializingTypes(SpcfAbstractEntityType specializedEntityType)
        {
            // The specializing, extending and customizing getters read only their relation maps
            // and do not compute anything.
            return mEntityTypesToSpecializingTypes.GetItem(specializedEntityType);
        }

        /// <summary>
        /// Gets the dynamically specializing types of an entity type.
        /// </summary>
        /// <param name="specializedEntityType">The specialized entity type.</param>
        /// <returns>
        /// The dynamically specializing types associated with a specialized type.
        /// </returns>
        internal ISpcfDataList<SpcfDynamicEntityType> GetDynamicallySpecializingTypes(SpcfAbstractEntityType specializedEntityType)
        {
            return mEntityTypesToDynamicallySpecializingTypes.GetItem(specializedEntityType);
        }

        /// <summary>
        /// Gets the directly extending entity types.
        /// </summary>
        /// <param name="extendedEntityType">The extended type.</param>
        /// <returns>The directly extending entity types associated with the given
        /// extended type.</returns>
        internal ISpcfDataList<SpcfEntityType> GetExtendingTypes(SpcfAbstractEntityType extendedEntityType)
        {
            return mEntityTypesToExtendingTypes.GetItem(extendedEntityType);
        }

        /// <summary>
        /// Gets all the extending entity types.
        /// </summary>
        /// <param name="extendedEntityType">The extended type.</param>
        /// <returns>The directly and indirectly extending entity types associated with
        /// the given extended type.</returns>
        internal ISpcfDataList<SpcfEntityType> GetExtendingTypesClosure(SpcfAbstractEntityType extendedEntityType)
        {
            // Reads the precomputed closure map, so indirect extenders come back only if they were
            // stored there.
            return mEntityTypesToExtendingTypesClosures.GetItem(extendedEntityType);
        }

        /// <summary>
        /// Gets the dynamically customizing type associated with the given entity type.
        /// </summary>
        /// <param name="customizedEntityType">The customized type.</param>
        /// <returns>The dynamically customizing type associated with the given
        /// customized type.</returns>
        internal SpcfDynamicEntityType GetCustomizingType(SpcfAbstractEntityType customizedEntityType)
        {
            // Returns a single customizing type rather than a list, because this map stores one
            // dynamic type per customized type.
            return mEntityTypesToCustomizingTypes.GetItem(customizedEntityType);
        }

    }
}
