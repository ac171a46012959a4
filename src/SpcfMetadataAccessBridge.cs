/*
 * Combines three separately supplied metadata services into one object that implements all three
 * of their interfaces, so callers needing any mix of them can hold a single reference. Every
 * member forwards its arguments unchanged to exactly one of the three delegates and returns that
 * delegate's result, with no caching, defaulting or extra checks. Entity-type and association
 * lookups go to the metadata-access delegate. Update-oriented and persistence-sourced lookups go
 * to the retrieval delegate, and questions about proxied objects and lazy-loading exceptions go to
 * the proxy-info delegate. The only state is the three references fixed at construction.
 */
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
    
    using System;
    
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Portability.Collections;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
    
    /// <summary>
    ///   A convenience interface that provides the common behavior provided
    ///   by
    ///   <see cref="ISpcfMetadataAccess">Metadata Access</see>,
    ///   <see cref="ISpcfMetadataRetrieval">Metadata Retrieval</see>, and
    ///   <see cref="ISpcfProxyInfo">Proxy Info</see> behaviors.
    /// </summary>
    public sealed class SpcfMetadataAccessBridge : ISpcfMetadataAccess, ISpcfMetadataRetrieval, ISpcfProxyInfo {
        
        /// <summary>
        /// Serves every lookup below except GetDynamicEntityTypeForUpdate, the two persistence
        /// properties and the four proxy methods; shown code assigns it only in the constructor.
        /// </summary>
        private ISpcfMetadataAccess mMetadataAccess;

        /// <summary>
        /// Used only by GetDynamicEntityTypeForUpdate and the two FromPersistence properties.
        /// </summary>
        private ISpcfMetadataRetrieval mMetadataRetrieval;

        /// <summary>
        /// Used only by the four proxy-related methods: GetActualType, GetActualObject,
        /// IsInitialized and IsLazyInitializationException.
        /// </summary>
        private ISpcfProxyInfo mProxyInfo;
        
        /// <summary>
        ///   Create an instance of <see cref="SpcfMetadataAccessBridge"/>.
        /// </summary>
        /// <param name="metadataAccess">
        ///   Implementation of
        ///   <see cref="ISpcfMetadataAccess">Metadata Access</see> that this
        ///   bridge will use.
        /// 
        ///   <p><strong>Never null.</strong></p>
        /// </param>
        /// <param name="metadataRetrieval">
        ///   Implementation of
        ///   <see cref="ISpcfMetadataRetrieval">Metadata Retrieval</see> that
        ///   this bridge will use.
        /// 
        ///   <p><strong>Never null.</strong></p>
        /// </param>
        /// <param name="proxyInfo">
        ///   Implementation of
        ///   <see cref="ISpcfProxyInfo">Proxy Info</see> that this bridge will
        ///   use.
        /// 
        ///   <p><strong>Never null.</strong></p>
        /// </param>
        public SpcfMetadataAccessBridge(ISpcfMetadataAccess metadataAccess, ISpcfMetadataRetrieval metadataRetrieval, ISpcfProxyInfo proxyInfo) {
            // The forwarding members dereference all three fields without their own null tests, so
            // each argument is validated here before any field is set.
            SpcfParamValidator.CheckIsNotNull(metadataAccess, "metadataAccess", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(metadataRetrieval, "metadataRetrieval", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(proxyInfo, "proxyInfo", SpcfArchitectureModuleEnum.DataAccess.Id);
            mMetadataAccess = metadataAccess;
            mMetadataRetrieval = metadataRetrieval;
            mProxyInfo = proxyInfo;
        }
        
        public bool IsMetadataInitialized() {
            return mMetadataAccess.IsMetadataInitialized();
        }
        
        /// <summary>
        /// This overload takes a CLR Type and returns the narrower SpcfEntityType. The SpcfUniqueId
        /// overload below returns SpcfAbstractEntityType.
        /// </summary>
        public SpcfEntityType GetEntityType(Type c) {
            return mMetadataAccess.GetEntityType(c);
        }
        
        public SpcfAbstractEntityType GetEntityType(SpcfUniqueId id) {
            return mMetadataAccess.GetEntityType(id);
        }
        
        /// <summary>
        /// Unlike the neighbouring lookups by SpcfUniqueId, this one goes to the retrieval delegate
        /// rather than the access delegate. Keep that routing in mind when reordering or regrouping
        /// these members.
        /// </summary>
        public SpcfDynamicEntityType GetDynamicEntityTypeForUpdate(SpcfUniqueId id) {
            return mMetadataRetrieval.GetDynamicEntityTypeForUpdate(id);
        }
        
        public SpcfAbstractPropertyDefinition GetPropertyDefinition(SpcfUniqueId id) {
            return mMetadataAccess.GetPropertyDefinition(id);
        }
        
        /// <summary>
        /// Three overloads narrow the lookup by name, model name and model version. The bridge does
        /// not fill in a missing model name or version itself; each overload calls the delegate
        /// overload with the same parameters.
        /// </summary>
        public SpcfDynamicEntityType GetDynamicEntityType(String name, String modelName, int modelVersion) {
            return mMetadataAccess.GetDynamicEntityType(name, modelName, modelVersion);
        }
        
        public SpcfDynamicEntityType GetDynamicEntityType(String name, String modelName) {
            return mMetadataAccess.GetDynamicEntityType(name, modelName);
        }
        
        public SpcfDynamicEntityType GetDynamicEntityType(String name) {
            return mMetadataAccess.GetDynamicEntityType(name);
        }
        
        /// <summary>
        /// As with GetDynamicEntityType, the version-less overload passes no version, leaving the
        /// choice of version to the delegate.
        /// </summary>
        public ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(String modelName, int modelVersion) {
            return mMetadataAccess.GetDynamicEntityTypes(modelName, modelVersion);
        }
        
        public ISpcfDataList<SpcfDynamicEntityType> GetDynamicEntityTypes(String modelName) {
            return mMetadataAccess.GetDynamicEntityTypes(modelName);
        }
        
        /// <summary>
        /// The result comes straight from the access delegate; the bridge keeps no version of its
        /// own.
        /// </summary>
        public int GetCurrentVersion(String modelName) {
            return mMetadataAccess.GetCurrentVersion(modelName);
        }
        
        public ISpcfDataList<SpcfEntityType> GetSpecializingTypes(SpcfAbstractEntityType specializedEntityType) {
            return mMetadataAccess.GetSpecializingTypes(specializedEntityType);
        }
        
        public ISpcfDataList<SpcfDynamicEntityType> GetDynamicallySpecializingTypes(SpcfAbstractEntityType specializedEntityType) {
            return mMetadataAccess.GetDynamicallySpecializingTypes(specializedEntityType);
        }
        
        /// <summary>
        /// The plain and Closure variants forward to separate delegate methods. The bridge never
        /// derives one list from the other, so each delegate must implement both.
        /// </summary>
        public ISpcfDataList<SpcfEntityType> GetExtendingTypes(SpcfAbstractEntityType extendedEntityType) {
            return mMetadataAccess.GetExtendingTypes(extendedEntityType);
        }
        
        public ISpcfDataList<SpcfEntityType> GetExtendingTypesClosure(SpcfAbstractEntityType extendedEntityType) {
            return mMetadataAccess.GetExtendingTypesClosure(extendedEntityType);
        }
        
        public SpcfDynamicEntityType GetCustomizingType(SpcfAbstractEntityType customizedEntityType) {
            return mMetadataAccess.GetCustomizingType(customizedEntityType);
        }
        
        public ISpcfDataList<SpcfDynamicEntityType> GetCustomizingTypesClosure(SpcfAbstractEntityType customizedEntityType) {
            return mMetadataAccess.GetCustomizingTypesClosure(customizedEntityType);
        }
        
        public ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitions(SpcfAbstractEntityType customizedEntityType) {
            return mMetadataAccess.GetCustomizingPropertyDefinitions(customizedEntityType);
        }
        
        public ISpcfDataList<SpcfDynamicPropertyDefinition> GetCustomizingPropertyDefinitionsClosure(SpcfAbstractEntityType customizedEntityType) {
            return mMetadataAccess.GetCustomizingPropertyDefinitionsClosure(customizedEntityType);
        }
        
        /// <summary>
        /// The From and To pairs each come in two forms: one returns property definitions and one
        /// returns entity types. All four forward to the access delegate.
        /// </summary>
        public ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsFrom(SpcfAbstractEntityType associatingType) {
            return mMetadataAccess.GetAssociationsFrom(associatingType);
        }
        
        public ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsFrom(SpcfAbstractEntityType associatingType) {
            return mMetadataAccess.GetTypeAssociationsFrom(associatingType);
        }
        
        public ISpcfDataList<SpcfAbstractPropertyDefinition> GetAssociationsTo(SpcfAbstractEntityType associatedType) {
            return mMetadataAccess.GetAssociationsTo(associatedType);
        }
        
        public ISpcfDataList<SpcfAbstractEntityType> GetTypeAssociationsTo(SpcfAbstractEntityType associatedType) {
            return mMetadataAccess.GetTypeAssociationsTo(associatedType);
        }
        
        public bool RequiresDynamicPersistence(SpcfAbstractEntityType persistingType) {
            return mMetadataAccess.RequiresDynamicPersistence(persistingType);
        }
        
        /// <summary>
        /// The proxy group answers questions about objects and exceptions rather than metadata, and
        /// relies entirely on the proxy-info delegate.
        /// </summary>
        public Type GetActualType(Object obj) {
            return mProxyInfo.GetActualType(obj);
        }
        
        public Object GetActualObject(Object obj) {
            return mProxyInfo.GetActualObject(obj);
        }
        
        public bool IsInitialized(Object obj) {
            return mProxyInfo.IsInitialized(obj);
        }
        
        public bool IsLazyInitializationException(Exception e) {
            return mProxyInfo.IsLazyInitializationException(e);
        }


        /// <summary>
        /// Read from the retrieval delegate on every access rather than captured at construction,
        /// so two reads may return different lists if the delegate's answer changes.
        /// </summary>
        public SpcfList<SpcfEntityType> StaticEntityTypesFromPersistence {
            get { return mMetadataRetrieval.StaticEntityTypesFromPersistence; }
        }

        public SpcfList<SpcfDynamicEntityType> DynamicEntityTypesFromPersistence {
            get { return mMetadataRetrieval.DynamicEntityTypesFromPersistence; }
        }
        
    }
}
