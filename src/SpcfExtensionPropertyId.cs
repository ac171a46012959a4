namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
    
    using System;
    
    using Intuit.Jalrato.Foundations.Portability;
    using Intuit.Jalrato.Foundations.Portability.Reflect;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
    
    /// <summary>
    ///   ID of an extension property.
    /// </summary>
    public sealed class SpcfExtensionPropertyId : SpcfBasicPropertyId {
        
        /// <summary>
        /// Model segment of the internal name: the model alias when the entity type has one,
        /// otherwise its simple model name.
        /// </summary>
        private String mModelName;
        
        private String mExtensionName;
        
        private String mInternalName;
        
	    /// <see cref="System.Object.ToString()"/>
	    public override String ToString() {
	        // Built from the public property name and the derived internal name, so two IDs for
	        // the same property name under different extensions are told apart in log output.
	        return String.Concat("Extension Property ID: '",PropertyIdName,"', internal name '",InternalName,"'");
	    }
        
        /// <summary>
        ///   Create a
        ///   <see cref="SpcfExtensionPropertyId">Extension Property ID</see>
        ///   identified by a property <paramref name="name"/>, the simple name
        ///   of the model, and the simple name of the extension.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="simpleModelName">Simple model name</param>
        /// <param name="simpleExtensionName">Simple extension name</param>
        public SpcfExtensionPropertyId(String name, String simpleModelName, String simpleExtensionName)
            : base(name) {
            mModelName = simpleModelName;
            mExtensionName = simpleExtensionName;
            // Unlike the other constructors, this one neither null-checks its arguments nor checks
            // that the names belong to an extension type; the strings go straight into the lookup
            // name.
            mInternalName = SpcfEntityNamesAndTypes.CreateExtensionPropertyLookupName(name,mModelName,mExtensionName);
        }
        
        /// <summary>
        ///   Create an
        ///   <see cref="SpcfExtensionPropertyId">Extension Property ID</see>
        ///   identified by a property <paramref name="name"/> and the
        ///   <paramref name="extendingType">Extension Type</paramref>.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="extendingType">Type of the extension defining the property</param>
        public SpcfExtensionPropertyId(String name, Type extendingType)
            : base(name) {
            SpcfParamValidator.CheckIsNotNull(name, "name", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(extendingType, "extendingType", SpcfArchitectureModuleEnum.DataAccess.Id);
            // The CLR type must map to a registered entity type; a type with no entity type is
            // rejected below rather than given a name.
            SpcfEntityType entityType = SpcfAbstractEntityType.GetEntityType(extendingType);
            if (entityType == null) {
                // The message uses the reflected full type name because no entity type exists to
                // supply one.
                throw new SpcfUndefinedTypeException("Cannot create Extension Property ID for type '"+SpcfClass.CreateInstance(extendingType).FullName+"' because it does not have a defined Entity Type");
            }
            // Only extension types may own extension properties; a plain entity type would give a
            // lookup name no extension defines.
            if (!entityType.IsExtension()) {
                throw new SpcfIllegalArgumentException("Cannot create virtual Extension Property ID for type '"+entityType.TypeName()+"' because it is not an extending type", SpcfArchitectureModuleEnum.DataAccess.Id);
            }
            // The alias takes priority over the simple model name, so the same rule must hold in
            // every constructor or equal properties would get different internal names.
            if (entityType.ModelAlias != null) {
                mModelName = entityType.ModelAlias;
            } else {
                mModelName = entityType.SimpleModelName;
            }
            mExtensionName = entityType.SimpleTypeName();
            // Must run after the model and extension names are set, since the lookup name is built
            // from both.
            mInternalName = SpcfEntityNamesAndTypes.CreateExtensionPropertyLookupName(name,mModelName,mExtensionName);
        }
        
        /// <summary>
        ///   Create an
        ///   <see cref="SpcfExtensionPropertyId">Extension Property ID</see>
        ///   identified by a property <paramref name="name"/> and the
        ///   <paramref name="extendingEntityType">Entity Type</paramref> who
        ///   defines the extension.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="extendingEntityType">Entity Type specifying the extension defining the property</param>
        public SpcfExtensionPropertyId(String name, SpcfEntityType extendingEntityType)
            : base(name) {
            SpcfParamValidator.CheckIsNotNull(name, "name", SpcfArchitectureModuleEnum.DataAccess.Id);
            SpcfParamValidator.CheckIsNotNull(extendingEntityType, "extendingEntityType", SpcfArchitectureModuleEnum.DataAccess.Id);
            // Same rule as the Type-based constructor, minus the lookup step, because the entity
            // type is given directly.
            if (!extendingEntityType.IsExtension()) {
                throw new SpcfIllegalArgumentException("Cannot create virtual Extension Property ID for type '"+extendingEntityType.TypeName()+"' because it is not an extending type", SpcfArchitectureModuleEnum.DataAccess.Id);
            }
            // Kept identical to the Type-based constructor so both ways of naming one property
            // yield equal internal names.
            if (extendingEntityType.ModelAlias != null) {
                mModelName = extendingEntityType.ModelAlias;
            } else {
                mModelName = extendingEntityType.SimpleModelName;
            }
            mExtensionName = extendingEntityType.SimpleTypeName();
            mInternalName = SpcfEntityNamesAndTypes.CreateExtensionPropertyLookupName(name,mModelName,mExtensionName);
        }
        
        /// <summary>
        ///   Name of the model of which the extension type is a member.
        /// </summary>
        public String ModelName {
            get { return mModelName; }
        }
        
        /// <summary>
        ///   Name of the extension type.
        /// </summary>
        public String ExtensionName {
            get { return mExtensionName; }
        }

        /// <summary>
        ///   The internal representation of the property name.  This value
        ///   associates the specific model and extension with the property
        ///   name.
        /// </summary>
        public sealed override String InternalName {
            // Sealed so no subclass can return a name that differs from the one built in the
            // constructor.
            get { return mInternalName; }
        }
        
    }
}
