/*
 * Filters entity types whose models, assemblies or type strings were registered as bad, then links
 * the surviving types to the entity types they name and checks the compositions between them.
 * RemoveReferersToBadItems keeps only the types that pass every check and registers the rest as
 * bad. GetClosureOfBadModels and UpdateClosureOfBadModels widen the bad-model set to every model
 * that reaches a bad one through mModelsToReferringModels. CleanUp removes the registered bad
 * types and rebuilds the current set from the good ones, and
 * EstablishClosureOfModelReferencesAndMembers records which models each model's types refer to.
 * The Resolve methods and LookForCyclesInCompositions act on one type at a time, skip unmodifiable
 * types, and report failure through a bool, a returned list of bad types, or mThrowOnError.
 */
using System;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
internal abstract partial class SpcfMetadata {

    /// <summary>
    /// Checks each current type against the registered bad models, assemblies and type strings, and
    /// keeps it only if every check passes. Every check runs even after one has failed, so all the
    /// reasons for a rejected type are logged. Types that pass are gathered and handed to
    /// UpdateCurrentTypes. Types that fail go to RegisterBadEntityType.
    /// </summary>
    protected virtual void RemoveReferersToBadItems() {

        // The list's initial capacity is the current type count, since at most every current type
        // can pass.
        SpcfArrayList<SpcfAbstractEntityType> currentGoodTypes = SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>(CurrentTypesSize);

        ISpcfIterator<SpcfAbstractEntityType> it = CurrentTypesIterator;
        while (it.HasNext()) {

            SpcfAbstractEntityType abstractEntityType = it.Next();
            bool good = true;

            string modelName = abstractEntityType.FullModelName;
            // modelName and assemblyName are reused for each reference checked below, so each
            // check must set them again before it uses them.
            string assemblyName = null;
            if (IsRegisteredBadModel(modelName)) {
                LogError(abstractEntityType.SafeDisplayName + " refers to bad model '" + modelName + "'");
                good = false;
            }
            // Only non-dynamic types have their own assembly checked. A dynamic type's assembly is
            // never looked at in this step.
            if (!abstractEntityType.IsDynamic()) {
                assemblyName = abstractEntityType.AssemblyName;
                if (IsRegisteredBadAssembly(assemblyName)) {
                    LogError(abstractEntityType.SafeDisplayName + " refers to bad assembly '" + assemblyName + "'");
                    good = false;
                }
            }
            string specializesTypeString = abstractEntityType.SpecializesTypeString;
            if (specializesTypeString != null) {
                // The model comes from the specializes type string, not from the type itself. The
                // bad-type-string and bad-model checks run whether or not the string is valid.
                modelName = SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(specializesTypeString);
                if (IsRegisteredBadTypeString(specializesTypeString)) {
                    LogError(abstractEntityType.SafeDisplayName + " has bad specializes type string '" + specializesTypeString + "'");
                    good = false;
                }
                if (IsRegisteredBadModel(modelName)) {
                    LogError(abstractEntityType.SafeDisplayName + " has specializes type string '" + specializesTypeString + "' that refers to bad model '" + modelName + "'");
                    good = false;
                }
                // The assembly is checked only when IsValidTypeString returns true with these
                // flags. Customizes and extends strings below take their assembly without this
                // test.
                if (SpcfEntityNamesAndTypes.IsValidTypeString(specializesTypeString,  false,  true,  false)) {
                    assemblyName = SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(specializesTypeString);
                    if (IsRegisteredBadAssembly(assemblyName)) {
                        LogError(abstractEntityType.SafeDisplayName + " has specializes type string '" + specializesTypeString + "' that refers to bad assembly '" + assemblyName + "'");
                        good = false;
                    }
                }
            }
            // Dynamic types are checked through their customizes string, and all other types
            // through their extends string. A type is never checked through both.
            if (abstractEntityType.IsDynamic()) {
                SpcfDynamicEntityType dynamicEntityType = (SpcfDynamicEntityType) abstractEntityType;
                string customizesTypeString = dynamicEntityType.CustomizesTypeString;
                if (customizesTypeString != null) {
                    modelName = SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(customizesTypeString);
                    assemblyName = SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(customizesTypeString);
                    if (IsRegisteredBadTypeString(customizesTypeString)) {
                        LogError(dynamicEntityType.SafeDisplayName + " has bad customizes type string '" + customizesTypeString + "'");
                        good = false;
                    }
                    if (IsRegisteredBadModel(modelName)) {
                        LogError(dynamicEntityType.SafeDisplayName + " has customizes type string '" + customizesTypeString + "' that refers to bad model '" + modelName + "'");
                        good = false;
                    }
                    if (IsRegisteredBadAssembly(assemblyName)) {
                        LogError(dynamicEntityType.SafeDisplayName + " has customizes type string '" + customizesTypeString + "' that refers to bad assembly '" + assemblyName + "'");
                        good = false;
                    }
                }
            } else {
                SpcfEntityType entityType = (SpcfEntityType) abstractEntityType;
                string extendsTypeString = entityType.ExtendsTypeString;
                if (extendsTypeString != null) {
                    modelName = SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(extendsTypeString);
                    assemblyName = SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(extendsTypeString);
                    if (IsRegisteredBadTypeString(extendsTypeString)) {
                        LogError(entityType.SafeDisplayName + " has bad extends type string '" + extendsTypeString + "'");
                        good = false;
                    }
                    if (IsRegisteredBadModel(modelName)) {
                        LogError(entityType.SafeDisplayName + " has extends type string '" + extendsTypeString + "' that refers to bad model '" + modelName + "'");
                        good = false;
                    }
                    if (IsRegisteredBadAssembly(assemblyName)) {
                        LogError(entityType.SafeDisplayName + " has extends type string '" + extendsTypeString + "' that refers to bad assembly '" + assemblyName + "'");
                        good = false;
                    }
                }
            }
            // Property type strings are tested against two sets of IsValidTypeString flags. The
            // model checks run under the first, and the assembly check runs under the second.
            // Either check, both or neither can apply to one property.
            ISpcfIterator<SpcfAbstractPropertyDefinition> pit = abstractEntityType.AbstractPropertyDefinitions.Iterator;
            while (pit.HasNext()) {
                SpcfAbstractPropertyDefinition abstractPropertyDefinition = pit.Next();
                string typeString = abstractPropertyDefinition.TypeString;
                if (SpcfEntityNamesAndTypes.IsValidTypeString(typeString, false, true, true)) {
                    // Here the model and assembly names come from the property definition, not
                    // from parsing its type string.
                    modelName = abstractPropertyDefinition.FullModelName;
                    if (IsRegisteredBadTypeString(typeString)) {
                        LogError(abstractPropertyDefinition.SafeDisplayName + " has bad type string '" + typeString + "'");
                        good = false;
                    }
                    if (IsRegisteredBadModel(modelName)) {
                        LogError(abstractPropertyDefinition.SafeDisplayName + " has type string '" + typeString + "' that refers to bad model '" + modelName + "'");
                        good = false;
                    }
                }
                if (SpcfEntityNamesAndTypes.IsValidTypeString(typeString, false, true, false)) {
                    assemblyName = abstractPropertyDefinition.AssemblyName;
                    if (IsRegisteredBadAssembly(assemblyName)) {
                        LogError(abstractPropertyDefinition.SafeDisplayName + " has type string '" + typeString + "' that refers to bad assembly '" + assemblyName + "'");
                        good = false;
                    }
                }
            }
            // A type is either kept or registered as bad, never both.
            if (good) {
                currentGoodTypes.Add(abstractEntityType);
            } else {
                RegisterBadEntityType(abstractEntityType);
            }
        }
        UpdateCurrentTypes(currentGoodTypes);
    }

    /// <summary>
    /// Depth-first walk over mModelsToReferringModels. It adds currentBadModel to the closure, then
    /// recurses into each model listed under it. The ContainsKey test ends the walk on models
    /// already added, which keeps it finite when references form a cycle. Example: if A is bad, B
    /// is listed under A and C under B, then starting from A the closure becomes {A, B, C}.
    /// </summary>
    private void GetClosureOfBadModels(SpcfHashMap<string, object> badModelsClosure, string currentBadModel) {

        if (!badModelsClosure.ContainsKey(currentBadModel)) {
            if (mIsDebugEnabled) {
                Debug(1, "Adding bad model '" + currentBadModel + "' to closure of bad models.");
            }
            // The map is used as a set, so every value is null.
            badModelsClosure.Add(currentBadModel, null);
            if (mModelsToReferringModels.ContainsKey(currentBadModel)) {
                ISpcfIterator<string> it = mModelsToReferringModels.GetItem(currentBadModel).KeyList.Iterator;
                while (it.HasNext()) {
                    GetClosureOfBadModels(badModelsClosure, it.Next());
                }
            }
        }
    }

    private void UpdateClosureOfBadModels() {

        // The old size is only the initial capacity; the closure can grow larger.
        SpcfHashMap<string, object> newBadModels = SpcfHashMap<object, object>.CreateInstance<string, object>(mBadModels.Size);
        ISpcfIterator<string> it = mBadModels.KeyList.Iterator;
        while (it.HasNext()) {
            GetClosureOfBadModels(newBadModels, it.Next());
        }
        // The old set is replaced as a whole. Since every original bad model starts a walk, the
        // new set always contains them all.
        mBadModels = newBadModels;
    }

    /// <summary>
    /// Removes every registered bad entity type, then clears the current types and re-adds each
    /// good type through Add. When dumpListMessage is non-null and debug is on, each kept type's
    /// name is logged.
    /// </summary>
    protected virtual void CleanUp(string dumpListMessage, bool registerErrors) {

        SpcfHashMap<SpcfAbstractEntityType, object> badEntityTypes = BadEntityTypes;
        if (badEntityTypes.Size > 0) {
            if (mIsDebugEnabled) {
                Debug(0, "Cleaning up bad metadata.");
            }
            // An error is raised only when the bad-type count has grown since the last cleanup
            // that found bad types. Example: a previous count of 2 and a current count of 3 calls
            // RegisterError; a current count of 3 again does not. The count is stored even when
            // registerErrors is false.
            if (registerErrors && mPreviousBadTypesCount < badEntityTypes.Size) {
                RegisterError();
            }
            mPreviousBadTypesCount = badEntityTypes.Size;
        }
        ISpcfIterator<SpcfAbstractEntityType> bit = badEntityTypes.KeyList.Iterator;
        while (bit.HasNext()) {
            SpcfAbstractEntityType abstractEntityType = bit.Next();
            if (mIsDebugEnabled) {
                Debug(1, "Removing bad " + abstractEntityType.SafeDisplayName + ".");
            }
            RemoveBadEntityType(abstractEntityType);
        }

        // The good-type iterator is obtained before ClearCurrentTypes runs, and the loop below
        // refills the current set from it.
        ISpcfIterator<SpcfAbstractEntityType> it = CurrentGoodTypesIterator;
        ClearCurrentTypes();
        if (dumpListMessage != null  &&  mIsDebugEnabled) {
            Debug(0, dumpListMessage + ", good types are:");
        }
        while (it.HasNext()) {
            SpcfAbstractEntityType abstractEntityType = it.Next();
            Add(abstractEntityType);
            if (dumpListMessage != null  &&  mIsDebugEnabled) {
                Debug(1, abstractEntityType.SafeDisplayName);
            }
        }
    }


    /// <summary>
    /// For each current type, records the type under its model in mModelsToTypes. It then calls
    /// AddModelReference with the referenced model first and this type's model second. Such a call
    /// is made for the specializes string, the customizes or extends string, and each non-primitive
    /// property.
    /// </summary>
    protected virtual void EstablishClosureOfModelReferencesAndMembers() {

        ISpcfIterator<SpcfAbstractEntityType> it = CurrentTypesIterator;
        while (it.HasNext()) {

            SpcfAbstractEntityType abstractEntityType = it.Next();

            // build modelsToTypes:
            string modelName = abstractEntityType.FullModelName;
            // The first type seen for a model creates that model's set; later types join the same
            // set.
            if (!mModelsToTypes.ContainsKey(modelName)) {
                SpcfHashMap<SpcfAbstractEntityType, object> typesInModel = SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object>();
                typesInModel.Add(abstractEntityType, null);
                mModelsToTypes.Add(modelName, typesInModel);
            } else {
                SpcfHashMap<SpcfAbstractEntityType, object> typesInModel = mModelsToTypes.GetItem(modelName);
                typesInModel.Add(abstractEntityType, null);
            }

            // establish model-to-model and model-to-model-member references:
            string specializesTypeString = abstractEntityType.SpecializesTypeString;
            if (abstractEntityType.SpecializesTypeString != null) {
                AddModelReference(SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(specializesTypeString), modelName);
            }
            if (abstractEntityType.IsDynamic()) {
                SpcfDynamicEntityType dynamicEntityType = (SpcfDynamicEntityType) abstractEntityType;
                string customizesTypeString = dynamicEntityType.CustomizesTypeString;
                if (customizesTypeString != null) {
                    AddModelReference(SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(customizesTypeString), modelName);
                }
            } else {
                SpcfEntityType entityType = (SpcfEntityType) abstractEntityType;
                string extendsTypeString = entityType.ExtendsTypeString;
                if (extendsTypeString != null) {
                    AddModelReference(SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(extendsTypeString), modelName);
                }
            }
            // PropertyDefinitions is used here, while the other methods in this file walk
            // AbstractPropertyDefinitions.
            ISpcfIterator<SpcfPropertyDefinition> pit = abstractEntityType.PropertyDefinitions.Iterator;
            while (pit.HasNext()) {
                SpcfPropertyDefinition propertyDefinition = pit.Next();
                if (!propertyDefinition.IsPrimitive()) {
                    AddModelReference(propertyDefinition.FullModelName, modelName);
                }
            }
        }
    }

    /// <summary>
    /// Returns true without doing anything for unmodifiable and root types. Otherwise the
    /// specializes string is looked up in this metadata, then in the global dynamic metadata, then
    /// in the global static metadata, and the first good match wins. It returns false if no match
    /// is found or if the Specializes setter throws a SpcfApplicationException. In both cases the
    /// error is logged.
    /// </summary>
    internal bool ResolveSpecializes(SpcfAbstractEntityType abstractEntityType) {

        if (abstractEntityType.IsUnmodifiable()) {
            return true;
        }

        if (abstractEntityType.IsRootEntityType()) {
            return true;
        }
        string specializesTypeString = abstractEntityType.SpecializesTypeString;
        SpcfAbstractEntityType specializedEntityType = GetRegisteredGoodEntityType(specializesTypeString);
        if (specializedEntityType == null  &&  GlobalDynamicMetadataRef != null) {
            specializedEntityType = GlobalDynamicMetadataRef.GetRegisteredGoodEntityType(specializesTypeString);
        }
        if (specializedEntityType == null  &&  GlobalStaticMetadataRef != null) {
            specializedEntityType = GlobalStaticMetadataRef.GetRegisteredGoodEntityType(specializesTypeString);
        }
        if (specializedEntityType == null) {
            LogError(abstractEntityType.SafeDisplayName + " specializes type string '" + specializesTypeString + "' does not resolve to an Entity Type");
            return false;
        }
        if (mIsDebugEnabled) {
            Debug(1, "Resolved " + abstractEntityType.SafeDisplayName + " specializes to " + specializedEntityType.SafeDisplayName + ".");
        }
        try {
            abstractEntityType.Specializes = specializedEntityType;
        } catch (SpcfApplicationException e) {
            LogError(null, e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Resolves only types that are extensions. Unlike specializes, the lookup skips the global
    /// dynamic metadata and tries only this metadata and then the global static one. The match is
    /// cast to SpcfEntityType before it is assigned.
    /// </summary>
    internal bool ResolveExtends(SpcfEntityType entityType) {

        if (entityType.IsUnmodifiable()) {
            return true;
        }

        if (!entityType.IsExtension()) {
            return true;
        }
        string extendsTypeString = entityType.ExtendsTypeString;
        SpcfAbstractEntityType extendedEntityType = GetRegisteredGoodEntityType(extendsTypeString);
        if (extendedEntityType == null  &&  GlobalStaticMetadataRef != null) {
            extendedEntityType = GlobalStaticMetadataRef.GetRegisteredGoodEntityType(extendsTypeString);
        }
        if (extendedEntityType == null) {
            LogError(entityType.SafeDisplayName + " extends type string '" + extendsTypeString + "' does not resolve to an Entity Type");
            return false;
        }
        if (mIsDebugEnabled) {
            Debug(1, "Resolved " + entityType.SafeDisplayName + " extends to " + extendedEntityType.SafeDisplayName + ".");
        }
        SpcfEntityType extendedConcreteEntityType = (SpcfEntityType) extendedEntityType;
        try {
            entityType.Extends = extendedConcreteEntityType;
        } catch (SpcfApplicationException e) {
            LogError(null, e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same pattern as ResolveExtends, for dynamic types that are customizations. It looks only in
    /// this metadata and the global static metadata, and assigns Customizes.
    /// </summary>
    internal bool ResolveCustomizes(SpcfDynamicEntityType dynamicEntityType) {

        if (dynamicEntityType.IsUnmodifiable()) {
            return true;
        }

        if (!dynamicEntityType.IsCustomization()) {
            return true;
        }

        string customizesTypeString = dynamicEntityType.CustomizesTypeString;
        SpcfAbstractEntityType customizedEntityType = GetRegisteredGoodEntityType(customizesTypeString);
        if (customizedEntityType == null  &&  GlobalStaticMetadataRef != null) {
            customizedEntityType = GlobalStaticMetadataRef.GetRegisteredGoodEntityType(customizesTypeString);
        }
        if (customizedEntityType == null) {
            LogError(dynamicEntityType.SafeDisplayName + " customizes type string '" + customizesTypeString + "' does not resolve to an Entity Type");
            return false;
        }
        if (mIsDebugEnabled) {
            Debug(1, "Resolved " + dynamicEntityType.SafeDisplayName + " customizes to " + customizedEntityType.SafeDisplayName + ".");
        }
        SpcfEntityType customizedConcreteEntityType = (SpcfEntityType) customizedEntityType;
        try {
            dynamicEntityType.Customizes = customizedConcreteEntityType;
        } catch (SpcfApplicationException e) {
            LogError(null, e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// For each property, data-entity properties resolve their base type string through the same
    /// three-level lookup as specializes. Every property then has its EntityType assigned, so
    /// properties that are not data entities get null. Failures are logged and the loop goes on, so
    /// one call reports every unresolved property and returns false if any failed.
    /// </summary>
    internal bool ResolvePropertyDefinitionEntityTypes(SpcfAbstractEntityType abstractEntityType) {

        if (abstractEntityType.IsUnmodifiable()) {
            return true;
        }

        bool good = true;
        ISpcfIterator<SpcfAbstractPropertyDefinition> pit = abstractEntityType.AbstractPropertyDefinitions.Iterator;
        while (pit.HasNext()) {
            SpcfAbstractPropertyDefinition propertyDefinition = pit.Next();
            SpcfAbstractEntityType propertyEntityType = null;
            if (propertyDefinition.IsDataEntity()) {
                // BaseTypeString is applied before the lookup, so the property's own type string
                // is not used as the key.
                string propertyTypeString = SpcfEntityNamesAndTypes.BaseTypeString(propertyDefinition.TypeString);
                propertyEntityType = GetRegisteredGoodEntityType(propertyTypeString);
                if (propertyEntityType == null  &&  GlobalDynamicMetadataRef != null) {
                    propertyEntityType = GlobalDynamicMetadataRef.GetRegisteredGoodEntityType(propertyTypeString);
                }
                if (propertyEntityType == null  &&  GlobalStaticMetadataRef != null) {
                    propertyEntityType = GlobalStaticMetadataRef.GetRegisteredGoodEntityType(propertyTypeString);
                }
                if (propertyEntityType == null) {
                    LogError("Unable to resolve " + propertyDefinition.SafeDisplayName + " to Entity Type");
                    good = false;
                } else if (mIsDebugEnabled) {
                    Debug(1, "Resolved " + propertyDefinition.SafeDisplayName + " to " + propertyEntityType.SafeDisplayName + ".");
                }
            }
            try {
                propertyDefinition.EntityType = propertyEntityType;
            } catch (SpcfApplicationException e) {
                LogError(null, e);
                good = false;
            }
        }
        return good;
    }

    /// <summary>
    /// Runs the specializes step, then customizes for dynamic types or extends for the rest, then
    /// the property step. The steps do not short-circuit: if specializes fails, the other steps
    /// still run and log their own errors, and the result is false.
    /// </summary>
    internal bool ResolveReferencesToTypes(SpcfAbstractEntityType abstractEntityType) {

        if (abstractEntityType.IsUnmodifiable()) {
            return true;
        }

        bool good = true;
        if (!ResolveSpecializes(abstractEntityType)) {
            good = false;
        }
        if (abstractEntityType.IsDynamic()) {
            if (!ResolveCustomizes((SpcfDynamicEntityType) abstractEntityType)) {
                good = false;
            }
        } else {
            if (!ResolveExtends((SpcfEntityType) abstractEntityType)) {
                good = false;
            }
        }
        if (!ResolvePropertyDefinitionEntityTypes(abstractEntityType)) {
            good = false;
        }
        return good;
    }

    /// <summary>
    /// Wraps the dynamic type's own ResolveFirstNonDynamicSpecializedType. A
    /// SpcfApplicationException is logged and turned into false.
    /// </summary>
    protected bool ResolveFirstNonDynamicSpecializedType(SpcfDynamicEntityType dynamicEntityType) {

        if (dynamicEntityType.IsUnmodifiable()) {
            return true;
        }

        bool good = true;
        try {
            dynamicEntityType.ResolveFirstNonDynamicSpecializedType();
        } catch (SpcfApplicationException e) {
            LogError(null, e);
            good = false;
        }
        return good;
    }

    /// <summary>
    /// Returns nothing. A SpcfApplicationException from ResolveActualType sets mThrowOnError and is
    /// logged with an empty message rather than null.
    /// </summary>
    protected virtual void ResolveTypeStringToActualType(SpcfAbstractEntityType abstractEntityType) {

        if (abstractEntityType.IsUnmodifiable()) {
            return;
        }

        try {
            abstractEntityType.ResolveActualType();
        } catch (SpcfApplicationException e) {
            mThrowOnError = true;
            LogError("", e);
        }
    }

    /// <summary>
    /// Each property's failure is handled on its own, so later properties are still resolved.
    /// ResolveCollectionType runs even for a property whose ResolveActualType threw.
    /// </summary>
    protected virtual void ResolvePropertyDefinitionTypeStringsToActualTypes(SpcfAbstractEntityType abstractEntityType) {

        if (abstractEntityType.IsUnmodifiable()) {
            return;
        }

        ISpcfIterator<SpcfAbstractPropertyDefinition> pit = abstractEntityType.AbstractPropertyDefinitions.Iterator;
        while (pit.HasNext()) {
            SpcfAbstractPropertyDefinition propertyDefinition = pit.Next();
            try {
                propertyDefinition.ResolveActualType();
            } catch (SpcfApplicationException e) {
                mThrowOnError = true;
                LogError("", e);
            }
            propertyDefinition.ResolveCollectionType();
        }
    }

    /// <summary>
    /// The try wraps the whole loop, so the first SpcfApplicationException stops the remaining
    /// properties from being resolved, and false is returned.
    /// </summary>
    protected bool ResolveRelationPartners(SpcfAbstractEntityType abstractEntityType) {

        if (abstractEntityType.IsUnmodifiable()) {
            return true;
        }

        bool good = true;
        try {
            ISpcfIterator<SpcfAbstractPropertyDefinition> pit = abstractEntityType.AbstractPropertyDefinitions.Iterator;
            while (pit.HasNext()) {
                SpcfAbstractPropertyDefinition propertyDefinition = pit.Next();
                propertyDefinition.ResolveRelationPartner();
            }
        } catch (SpcfApplicationException e) {
            LogError(null, e);
            good = false;
        }
        return good;
    }

    /// <summary>
    /// ResolveCompositionChildren runs even when resolving the parent threw, and any exception it
    /// throws is not caught here.
    /// </summary>
    protected bool ResolveCompositionParentAndChildren(SpcfAbstractEntityType abstractEntityType) {

        if (abstractEntityType.IsUnmodifiable()) {
            return true;
        }

        bool good = true;
        try {
            abstractEntityType.ResolveCompositionParent();
        } catch (SpcfApplicationException e) {
            LogError(null, e);
            good = false;
        }
        abstractEntityType.ResolveCompositionChildren();
        return good;
    }

    /// <summary>
    /// Returns the types found inconsistent in this type's composition links. The list is empty
    /// when all is well, and the same type can appear in it more than once. The parent's
    /// composition children must include exactly one type on this type's InheritancePath. Each of
    /// this type's own children must have a parent on that path.
    /// </summary>
    protected SpcfArrayList<SpcfAbstractEntityType> ResolveCompositions(SpcfAbstractEntityType abstractEntityType) {

        SpcfArrayList<SpcfAbstractEntityType> badEntityTypes = SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>();

        if (abstractEntityType.IsUnmodifiable()) {
            return badEntityTypes;
        }

        ISpcfIterator<SpcfAbstractEntityType> it = null;
        bool childOfParent = false;

        if (abstractEntityType.HasCompositionParent()) {
            SpcfAbstractEntityType compositionParent = abstractEntityType.CompositionParent;
            if (mIsDebugEnabled) {
                Debug(1, "Composition-child " + abstractEntityType.SafeDisplayName + " refers to composition-parent " + compositionParent.SafeDisplayName + ".");
            }
            it = compositionParent.CompositionChildren.Iterator;
            while (it.HasNext()) {
                SpcfAbstractEntityType compositionChild = it.Next();
                // Counts matches on the inheritance path. Example: if the parent lists two
                // children that both lie on this type's path, the second match logs an error and
                // adds both this type and the parent. A third match would add them again.
                if (abstractEntityType.InheritancePath.Contains(compositionChild)) {
                    if (childOfParent) {
                        LogError(abstractEntityType.SafeDisplayName + " has composition parent " + compositionParent.SafeDisplayName + " with more than one Property with the type of the child Entity Type");
                        badEntityTypes.Add(abstractEntityType);
                        badEntityTypes.Add(compositionParent);
                    } else {
                        childOfParent = true;
                    }
                }
            }
            // No match means the parent does not list this type or any type on its inheritance
            // path. Extensions get an extra message here, but are added only once.
            if (!childOfParent) {
                LogError(abstractEntityType.SafeDisplayName + " incorrectly claims that " + compositionParent.SafeDisplayName + " is its composition parent");
                if (abstractEntityType.IsExtension()) {
                    LogError("Extending Entity Types cannot have composition parents, but " + abstractEntityType.SafeDisplayName + " claims to have a composition parent");
                }
                badEntityTypes.Add(abstractEntityType);
            } else if (abstractEntityType.IsExtension()) {
                LogError("Extending Entity Types cannot have composition parents, but " + abstractEntityType.SafeDisplayName + " has composition parent " + compositionParent.SafeDisplayName);
                badEntityTypes.Add(abstractEntityType);
                badEntityTypes.Add(compositionParent);
            }
        }

        // Checks the other direction: every listed child must name a parent, and that parent must
        // be on this type's inheritance path.
        it = abstractEntityType.CompositionChildren.Iterator;
        while (it.HasNext()) {
            SpcfAbstractEntityType compositionChild = it.Next();
            if (!compositionChild.HasCompositionParent()) {
                LogError(abstractEntityType.SafeDisplayName + " claims to have composition-child " + compositionChild.SafeDisplayName + ", but that Entity Type does not have a composition parent");
                badEntityTypes.Add(abstractEntityType);
            } else if (!abstractEntityType.InheritancePath.Contains(compositionChild.CompositionParent)) {
                LogError(abstractEntityType.SafeDisplayName + " claims to have composition-child " + compositionChild.SafeDisplayName + ", but that Entity Type has composition parent " + compositionChild.CompositionParent.SafeDisplayName + ", which is in a different inheritance path");
                badEntityTypes.Add(abstractEntityType);
            }
        }
        return badEntityTypes;
    }

    /// <summary>
    /// Walks up the composition-parent chain from this type and records each visited type. Reaching
    /// a type a second time means a cycle. In that case the starting type is returned as bad and
    /// RootCompositionParent is left untouched. Otherwise RootCompositionParent is set to the
    /// topmost ancestor, or to null if the type has no parent.
    /// </summary>
    protected SpcfArrayList<SpcfAbstractEntityType> LookForCyclesInCompositions(SpcfAbstractEntityType abstractEntityType) {

        SpcfArrayList<SpcfAbstractEntityType> badEntityTypes = SpcfArrayList<object>.CreateInstance<SpcfAbstractEntityType>();

        if (abstractEntityType.IsUnmodifiable()) {
            return badEntityTypes;
        }

        SpcfHashMap<SpcfAbstractEntityType, object> visited = SpcfHashMap<object, object>.CreateInstance<SpcfAbstractEntityType, object>();
        SpcfAbstractEntityType currentEntityType = abstractEntityType;
        while (true) {
            // The error names the revisited type, which may be higher up the chain. Example: for
            // A→B→C→B the cycle is reported at B, but A is the type added.
            if (visited.ContainsKey(currentEntityType)) {
                LogError(currentEntityType.SafeDisplayName + " has composition-parent relation to " + currentEntityType.CompositionParent.SafeDisplayName + " that causes a cycle");
                badEntityTypes.Add(abstractEntityType);
                return badEntityTypes;
            }
            visited.Add(currentEntityType, null);
            if (!currentEntityType.HasCompositionParent()) {
                break;
            }
            currentEntityType = currentEntityType.CompositionParent;
        }
        // Example: for A→B→C with C having no parent, A's root is C. A type with no parent stops
        // at itself, so its root is null.
        if (currentEntityType != abstractEntityType) {
            abstractEntityType.RootCompositionParent = currentEntityType;
        } else {
            abstractEntityType.RootCompositionParent = null;
        }
        return badEntityTypes;
    }
}

}
