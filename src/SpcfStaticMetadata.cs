using System;

using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Primary.Logging;

using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    /// <summary>
    /// Information about the static metadata as a whole, such as the types defined in the static metadata.
    /// </summary>
    internal sealed class SpcfStaticMetadata : SpcfMetadata
    {
        /// <summary>
        /// Flag indicating whether or not to commit Property IDs.
        /// </summary>
        private Boolean mCommitPropertyIds;

        /// <summary>
        /// Flag indicating whether testing of the Entity Type APIs is enabled.
        /// </summary>
        private Boolean mTestModeEnabled;

        /// <summary>
        /// The assembly for testing Entity Types.
        /// </summary>
        private String mTestAssembly;

        /// <summary>
        /// All allowable class names for Data Entities and Data Objects.
        /// </summary>
        internal SpcfHashMap<String, Object> mAllowableDataEntityAndDataObjectClassNames;

        /// <summary>
        /// All allowable class names for Data Types.
        /// </summary>
        internal SpcfHashMap<String, Object> mAllowableDataTypeClassNames;

        /// <summary>
        /// All allowable class names for Enum Types.
        /// </summary>
        internal SpcfHashMap<String, Object> mAllowableEnumTypeClassNames;

        /// <summary>
        /// Check the given Entity Type for validity and add it to the current list of Entity Types.
        /// </summary>
        /// <param name="entityType">Entity Type being checked.</param>
        /// <returns>The clone of <paramref name="entityType"/>; returns null if there is a problem or <paramref name="entityType"/> is to be skipped.</returns>
        private SpcfEntityType CloneAndCheck(SpcfEntityType entityType)
        {
            // The result of cloning
            SpcfEntityType entityTypeClone = null;

            // Flag is true if no problems
            Boolean ok = true;

            // A clone failure leaves entityTypeClone null. All the checks below are then skipped
            // and only the error path runs.
            try
            {
                // Clone the Entity Type, preserving its initial state
                // This is necessary because the metadata is often read in static scope, and so
                // the Entity Types come loaded.  You want to be able to test and initialize the
                // metadata, and be able to repeat that test and initialization without having to
                // restart the process.
                entityTypeClone = entityType.CloneInitialState(true);
            }
            catch (Exception ex)
            {
                LogError("Unable to clone " + entityType.SafeDisplayNameSuffixed + ex.Message);
                ok = false;
            }

            // Every problem found below is logged, rather than returning on the first one, so a
            // single pass reports all the defects of this type and its persistent properties.
            if (entityTypeClone != null)
            {
                // We're allowed to save the unique IDs
                if (entityTypeClone.EntityCommon.IsNew())
                {
                    // An unsaved type has no stored ID yet, and global static metadata requires
                    // every type and property to be already persisted.
                    LogError("Cannot initialize global static metadata with unsaved " + entityTypeClone.SafeDisplayName);
                    ok = false;
                }

                // A type with a null ID is still rejected, but the sequence number is adjusted
                // only when an ID exists.
                if (entityTypeClone.Id == null)
                {
                    LogError(entityTypeClone.SafeDisplayName + " has null unique ID");
                    ok = false;
                }
                else
                {
                    // Ensure that the sequence number of the cloned Entity Type is greater than or equal
                    // to its unique ID
                    InitializeSequenceNumber(entityTypeClone);
                }

                ISpcfDataSet<SpcfPropertyDefinition> entityTypeCloneProperties = entityTypeClone.PersistentPropertyDefinitions;
                ISpcfIterator<SpcfPropertyDefinition> entityTypeClonePropertiesIter = entityTypeCloneProperties.Iterator;
                while (entityTypeClonePropertiesIter.HasNext())
                {
                    SpcfPropertyDefinition propertyDefinition = entityTypeClonePropertiesIter.Next();

                    if (propertyDefinition.EntityCommon.IsNew())
                    {
                        LogError("Cannot initialize global static metadata with unsaved " + propertyDefinition.SafeDisplayName);
                        ok = false;
                    }

                    if (propertyDefinition.Id == null)
                    {
                        LogError(propertyDefinition.SafeDisplayName + " has null unique ID");
                        ok = false;
                    }

                    // Each property is marked as loaded even when a check failed. When ok is false
                    // the whole clone is discarded anyway.
                    propertyDefinition.SetWasLoaded();

                }

                entityTypeClone.SetWasLoaded();

            }

            // A rejected type counts as one error, however many individual problems were logged
            // above, and it is left out of the metadata by the caller.
            if (!ok)
            {
                RegisterError();
                return null;
            }
            else
            {
                return entityTypeClone;
            }
        }

        /// <summary>
        /// Assemblies to which there is at least one one-to-one mismatch.
        /// Note that these assemblies are different than those in which there are bad Entity Types.
        /// The reason for the difference is that our testing takes the subsequent assemblies and
        /// checks their Entity Types for validity.  If an assembly has bad Entity Types, it should
        /// not be registered as a bad assembly because that will result in flagging things as bad
        /// that don't actually contain any problems.
        /// </summary>
        private SpcfHashMap<String, Object> mBadAssemblies = SpcfHashMap<Object, Object>.CreateInstance<String, Object>();

        /// <summary>
        /// Constructor used for global static metadata.  Do not call this constructor for
        /// dynamic metadata.
        /// </summary>
        /// <param name="logger">Logger to which messages are sent.</param>
        /// <param name="entityTypes">Entity types to analyze; clones of these are actually added.</param>
        /// <param name="allowableDataEntityAndDataObjectClassNames">All allowable class names for Data Entities and Data Objects.</param>
        /// <param name="allowableDataTypeClassNames">All allowable class names for Data Types.</param>
        /// <param name="allowableEnumTypeClassNames">All allowable class names for Enum Types.</param>
        /// <param name="throwOnError">Throw exceptions on error.</param>
        /// <param name="sequenceNumber">Initial value of the metadata sequence number; use -1000000 if it does not matter or if it is unknown.</param>
        /// <param name="commitPropertyIds">Flag indicating whether or not to commit Property IDs.</param>
        /// <param name="testAssembly">Name of the assembly whose Entity Types are being tested; null if testing is not enabled.</param>
        internal SpcfStaticMetadata(SpcfLogger logger,
                                    SpcfList<SpcfEntityType> entityTypes,
                                    SpcfHashMap<String, Object> allowableDataEntityAndDataObjectClassNames, SpcfHashMap<String, Object> allowableDataTypeClassNames, SpcfHashMap<String, Object> allowableEnumTypeClassNames,
                                    Boolean throwOnError, int sequenceNumber, Boolean commitPropertyIds, String testAssembly)
            : base(logger, null, null, SpcfMetadata.SpcfMetadataKind.GlobalStatic, throwOnError, sequenceNumber, null)
        {
            // Guard against bad parameter values
            SpcfParamValidator.CheckIsNotNull(entityTypes, "entityTypes", SpcfArchitectureModuleEnum.DataAccess.Id);

            mCommitPropertyIds = commitPropertyIds;

            mTestAssembly = testAssembly;

            // Testing is enabled exactly when a test assembly name was supplied; an empty string
            // still counts as enabled.
            mTestModeEnabled = mTestAssembly != null;

            // Prepare the newly loaded Entity Types
            ISpcfIterator<SpcfEntityType> entityTypesIter = entityTypes.Iterator;
           
                // Clones are added, not the caller's instances, and rejected types, which come
                // back as null, are dropped without stopping the loop.
                while (entityTypesIter.HasNext())
                {
                    SpcfEntityType added = CloneAndCheck(entityTypesIter.Next());

                    if (added != null)
                    {
                        Add(added);
                    }
                }
           

            // Check for duplicate class names in the list of allowable class names
            ISpcfIterator<String> classNames;
            // Only the keys are copied, into fresh maps with null values, so later removals of
            // cross-kind duplicates never change the caller's maps. A null argument leaves the map
            // null, which disables that kind of check in the reconcile step.
            if (allowableDataEntityAndDataObjectClassNames != null)
            {
                mAllowableDataEntityAndDataObjectClassNames = SpcfHashMap<Object, Object>.CreateInstance<String, Object>();
                classNames = allowableDataEntityAndDataObjectClassNames.KeyList.Iterator;
                while (classNames.HasNext())
                {
                    mAllowableDataEntityAndDataObjectClassNames.Add(classNames.Next(), null);
                }
            }
            if (allowableDataTypeClassNames != null)
            {
                mAllowableDataTypeClassNames = SpcfHashMap<Object, Object>.CreateInstance<String, Object>();
                classNames = allowableDataTypeClassNames.KeyList.Iterator;
                while (classNames.HasNext())
                {
                    mAllowableDataTypeClassNames.Add(classNames.Next(), null);
                }
            }
            if (allowableEnumTypeClassNames != null)
            {
                mAllowableEnumTypeClassNames = SpcfHashMap<Object, Object>.CreateInstance<String, Object>();
                classNames = allowableEnumTypeClassNames.KeyList.Iterator;
                while (classNames.HasNext())
                {
                    mAllowableEnumTypeClassNames.Add(classNames.Next(), null);
                }
            }

            // Now that we have copied the class names, check for duplicates across the various maps.

            // Check for ambiguities between allowable names, because clashes indicate
            // configuration errors.  Generate an error if the same class name is allowed
            // for more than one of the three kinds of elements.
            if (mAllowableDataEntityAndDataObjectClassNames != null && mAllowableDataTypeClassNames != null)
            {
                // When a name is allowed for more than one kind, it is kept for the first kind in
                // the order Data Entity/Data Object, then Data Type, then Enum Type, and removed
                // from the later one. Each clash counts as one error.
                classNames = mAllowableDataEntityAndDataObjectClassNames.KeyList.Iterator;
                while (classNames.HasNext())
                {
                    String nextClassName = classNames.Next();
                    if (mAllowableDataTypeClassNames.ContainsKey(nextClassName))
                    {
                        LogError("Allowable class name '" + nextClassName + "' is duplicated for Data Entity/Data Object and Data Type");
                        mAllowableDataTypeClassNames.Remove(nextClassName);
                        RegisterError();
                    }
                }
            }
            if (mAllowableDataEntityAndDataObjectClassNames != null && mAllowableEnumTypeClassNames != null)
            {
                classNames = mAllowableDataEntityAndDataObjectClassNames.KeyList.Iterator;
                while (classNames.HasNext())
                {
                    String nextClassName = classNames.Next();
                    if (mAllowableEnumTypeClassNames.ContainsKey(nextClassName))
                    {
                        LogError("Allowable class name '" + nextClassName + "' is duplicated for Data Entity/Data Object and Enum Type");
                        mAllowableEnumTypeClassNames.Remove(nextClassName);
                        RegisterError();
                    }
                }
            }
            if (mAllowableDataTypeClassNames != null && mAllowableEnumTypeClassNames != null)
            {
                classNames = mAllowableDataTypeClassNames.KeyList.Iterator;
                while (classNames.HasNext())
                {
                    String nextClassName = classNames.Next();
                    if (mAllowableEnumTypeClassNames.ContainsKey(nextClassName))
                    {
                        LogError("Allowable class name '" + nextClassName + "' is duplicated for Data Type and Enum Type");
                        mAllowableEnumTypeClassNames.Remove(nextClassName);
                        RegisterError();
                    }
                }
            }

        } // End of constructor SpcfStaticMetadata

        /// <summary>
        /// Determine if the metadata should support testing the given assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly being checked.</param>
        /// <returns>True if the metadata should support testing, false if not.</returns>
        private Boolean SupportTesting(String assemblyName)
        {
            SpcfParamValidator.CheckIsNotNull(assemblyName, "assemblyName", SpcfArchitectureModuleEnum.DataAccess.Id);

            // The comparison is ordinal and case-sensitive, and it is always false when no test
            // assembly was given.
            return mTestModeEnabled && String.CompareOrdinal(mTestAssembly, assemblyName) == 0;
        }

        /// <summary>
        /// Register an assembly as bad.
        /// </summary>
        /// <param name="badEntityType">The bad Entity Type whose assembly is being registered.</param>
        protected sealed override void RegisterBadAssembly(SpcfAbstractEntityType badEntityType)
        {
            // Only metadata with non-dynamic Entity Types need to worry about this
            if (!badEntityType.IsDynamic())
            {
                // Place the name of the assembly of the bad Entity Type in the map
                String badAssembly = badEntityType.AssemblyName;

                // If we're testing Entity Types, assemblies being tested don't get added
                if(!SupportTesting(badAssembly))
                {
                    // The assembly under test is never recorded as bad, so that its own faulty
                    // types can still be checked individually.
                    if (mIsDebugEnabled)
                    {
                        this.Debug(1, "Adding bad assembly '" + badAssembly + "' from " + badEntityType.SafeDisplayName + " to list of bad assemblies.");
                    }
                    mBadAssemblies.Add(badAssembly, null);
                    RegisterError();
                }
            }
        }

        /// <summary>
        /// Register an assembly as bad.
        /// </summary>
        /// <param name="badAssembly">The bad assembly to register.</param>
        protected sealed override void RegisterBadAssembly(String badAssembly)
        {
            if (mIsDebugEnabled)
            {
                Debug(1, "Adding bad assembly '" + badAssembly + "' to list of bad assemblies.");
            }

            // Place the name of the assembly in the map
            mBadAssemblies.Add(badAssembly, null);
            RegisterError();
        }

        /// <summary>
        /// Determine whether the given assembly has been registered as bad, because it
        /// participates in a one-to-one mismatch between names of models and the assemblies in which they
        /// are defined.
        /// </summary>
        /// <param name="assembly">Assembly in question.</param>
        /// <returns>True if the assembly is registered as bad, false if not.</returns>
        protected sealed override Boolean IsRegisteredBadAssembly(String assembly)
        {
            // A null assembly name is treated as bad, so types without an assembly can never pass
            // as belonging to a good one.
            if (assembly == null) { return true; }

            return mBadAssemblies.ContainsKey(assembly);
        }

        /// <summary>
        /// Validate the model aliases.
        /// <para>We do this here because we need a figure out whether aliases are ambiguous, and whether
        ///    they are ambiguous must be determined across models.  Both models and Entity Types
        ///    might belong to more than one Version and two of them are being prepared (loaded) at one
        ///    time.</para>
        /// <para>Unambiguous names are computed, too.</para>
        /// </summary>
        private void ValidateModelAliases()
        {
            // This will be the new list of current types
            SpcfArrayList<SpcfAbstractEntityType> newCurrent = SpcfArrayList<Object>.CreateInstance<SpcfAbstractEntityType>(CurrentTypesSize);

            ISpcfIterator<SpcfAbstractEntityType> iter = CurrentTypesIterator;
            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();

                // Dynamic types are not validated here, but they are carried over for the later passes.
                if (!next.IsDynamic())
                {
                    Boolean aliasOk = true;

                    SpcfEntityType nextEntityType = (SpcfEntityType)next;

                    try
                    {
                        nextEntityType.ValidateModelAliasAndSetUnambiguousName();
                    }
                    catch (Exception ex)
                    {
                        aliasOk = false;
                        // An alias failure drops just this type from the current list; the
                        // remaining types are still validated.
                        LogError("", ex);
                    }

                    // If the alias was ok, add this item to the new list of current items.
                    if (aliasOk)
                    {
                        newCurrent.Add(nextEntityType);
                    }
                }
                else
                {
                    newCurrent.Add(next);
                }
            }

            // Finally, update the list of current types
            UpdateCurrentTypes(newCurrent);

        } // End of method ValidateModelAliases

        /// <summary>
        /// Validate the one-to-one relationship between a model and the assembly in which it is defined.
        /// </summary>
        /// <param name="modelsToAssemblies">Map from models to a list of assemblies in which the model is defined.</param>
        /// <param name="assembliesToModels">Map from assemblies to a list of models names that are defined in them.</param>
        /// <param name="entityType">The Entity Type being checked.</param>
        /// <returns>True if everything is okay, false if there was a problem.</returns>
        private Boolean ValidateModelAndAssemblyOneToOneRelationships(SpcfHashMap<String, SpcfArrayList<String>> modelsToAssemblies,
                                                                      SpcfHashMap<String, SpcfArrayList<String>> assembliesToModels,
                                                                      SpcfEntityType entityType)
        {
            Boolean ok = true;

            // Get the assembly and model names
            String modelName = entityType.FullModelName;
            String assemblyName = entityType.AssemblyName;

            // Check the mapping from model to assemblies for one-to-one violations
            if (!modelsToAssemblies.ContainsKey(modelName))
            {
                // Add the assembly to the list of assemblies for this model
                SpcfArrayList<String> assemblyNamesList = SpcfArrayList<Object>.CreateInstance<String>();
                assemblyNamesList.Add(assemblyName);
                modelsToAssemblies.Add(modelName, assemblyNamesList);
            }
            else
            {
                // Get the list of assemblies for this model
                SpcfArrayList<String> assemblyNamesForthisModel = modelsToAssemblies.GetItem(modelName);

                // The assembly name for the Entity Type must be in the lists of assembly names for this model
                if (!assemblyNamesForthisModel.Contains(assemblyName))
                {
                    // A single earlier assembly gets a one-line message; otherwise the header goes
                    // straight to the logger, and each assembly is logged as an error of its own.
                    if (assemblyNamesForthisModel.Size == 1)
                    {
                        LogError(entityType.SafeDisplayName + " claims that model '" + modelName + "' is defined in assembly '" + assemblyName +
                                 "', but that model is already defined in assembly '" + assemblyNamesForthisModel.GetItem(0) + "'");
                    }
                    else
                    {
                        mLogger.Error(entityType.SafeDisplayName + " claims that model '" + modelName + "' is defined in assembly '" + assemblyName +
                                  "' but that model is already defined in other assemblies:");

                        ISpcfIterator<String> otherAssemblyNameIter = assemblyNamesForthisModel.Iterator;
                        while (otherAssemblyNameIter.HasNext())
                        {
                            LogError("  " + otherAssemblyNameIter.Next());
                        }
                    }

                    assemblyNamesForthisModel.Add(assemblyName);

                    RegisterBadTypeString(entityType);

                    ok = false;

                }
            } // End of checking mapping from models to assemblies


            // Check the mapping from assembly to models for one-to-one violations
            if (!assembliesToModels.ContainsKey(assemblyName))
            {
                // Add the model name to the list of model names for this assembly
                SpcfArrayList<String> modelNamesList = SpcfArrayList<Object>.CreateInstance<String>();
                modelNamesList.Add(modelName);
                assembliesToModels.Add(assemblyName, modelNamesList);
            }
            else
            {
                // Get the list of model names for this assembly
                SpcfArrayList<String> modelNamesForThisAssembly = assembliesToModels.GetItem(assemblyName);

                // The Entity Type's model must be in the list of model names for this assembly
                if (!modelNamesForThisAssembly.Contains(modelName))
                {
                    // Except for testing, there is a violation
                    if (!SupportTesting(assemblyName))
                    {
                        if (modelNamesForThisAssembly.Size == 1)
                        {
                            LogError(entityType.SafeDisplayName + " claims that model '" + modelName + "' is defined in assembly '" + assemblyName +
                                     "' but that assembly already defines model '" + modelNamesForThisAssembly.GetItem(0) + "'");
                        }
                        else
                        {
                            mLogger.Error(entityType.SafeDisplayName + " claims that model '" + modelName + "' is defined in assembly '" + assemblyName +
                                      "' but that assembly already defines other models:");

                            ISpcfIterator<String> otherModelNameIter = modelNamesForThisAssembly.Iterator;
                            while (otherModelNameIter.HasNext())
                            {
                                LogError("  " + otherModelNameIter.Next());
                            }
                        }

                        RegisterBadTypeString(entityType);
                        ok = false;
                    }

                    modelNamesForThisAssembly.Add(modelName);
                }
            } // End of checking mapping from assemblies to models

            return ok;

        } // End of method ValidateModelAndAssemblyOneToOneRelationships

        /// <summary>
        /// Enforce a one-to-one relationship between a model and the assembly in which it resides.
        /// A model may have only one assembly, and an assembly may contain only one model.
        /// </summary>
        private void ValidateModelAndAssemblyOneToOneRelationships()
        {
            // This will be the new list of current types
            SpcfArrayList<SpcfAbstractEntityType> newCurrent = SpcfArrayList<Object>.CreateInstance<SpcfAbstractEntityType>(CurrentTypesSize);

            // Create a map from models to assemblies
            SpcfHashMap<String, SpcfArrayList<String>> modelsToAssemblies = SpcfHashMap<Object, Object>.CreateInstance<String, SpcfArrayList<String>>();

            // Create a map from assemblies to models
            SpcfHashMap<String, SpcfArrayList<String>> assembliesToModels = SpcfHashMap<Object, Object>.CreateInstance<String, SpcfArrayList<String>>();

            // Map of assembly names for Entity Types in the metadata
            SpcfHashMap<String, Object> entityTypeAssemblyNames = SpcfHashMap<Object, Object>.CreateInstance<String, Object>();

            // Map of model names for Entity Types in the metadata
            SpcfHashMap<String, Object> entityTypeModelNames = SpcfHashMap<Object, Object>.CreateInstance<String, Object>();

            // Check the mapping for consistency
            // Note that we must either move model-ends that can be registered to newCurrent,
            // or create and register their Bad Type strings here.

            ISpcfIterator<SpcfAbstractEntityType> iter = CurrentTypesIterator;
            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();

                // Dynamic types bypass the one-to-one check but still mark their model as seen.
                // That model is therefore not reported as bad below, although their assembly is
                // not recorded.
                if (next.IsDynamic())
                {
                    // We don't check Dynamic Entity Types because we can't tell whether
                    // their models are already associated with an assembly, partly because
                    // Dynamic Entity Types include the entire model in which they are defined,
                    // rather than just the Dynamic Entity Types in the model that have changed.
                    // Change notifications don't indicate properly what Entity Types have changed.
                    // NOTE: Here we don't need to worry about about Bad Type Names because Dynamic Entity Types do not affect Bad Model reporting
                    newCurrent.Add(next);

                    // Note that we have seen this model
                    entityTypeModelNames.Add(next.FullModelName, null);
                }
                else
                {
                    // Cast next to SpcfEntityType so we don't have to do it repeatedly below
                    SpcfEntityType nextEntityType = (SpcfEntityType)next;

                    // Check for one-to-one mismatches between assemblies and models
                    if (ValidateModelAndAssemblyOneToOneRelationships(modelsToAssemblies, assembliesToModels, nextEntityType))
                    {
                        newCurrent.Add(nextEntityType);

                        // Note that we have seen this assembly
                        entityTypeAssemblyNames.Add(nextEntityType.AssemblyName, null);

                        // Note that we have seen this model
                        entityTypeModelNames.Add(nextEntityType.FullModelName, null);
                    }
                    else
                    {
                        RegisterError();
                    }
                }
            }

            // Finally, go over the list of bad models to get the bad assemblies
            ISpcfIterator<String> badTypeIter = BadTypeStringsIterator;
            while (badTypeIter.HasNext())
            {
                String nextType = badTypeIter.Next();

                // The two validity checks differ only in the last flag, so a string may give an
                // assembly name, a model name, both or neither.
                if (SpcfEntityNamesAndTypes.IsValidTypeString(nextType, false, true, false))
                {
                    // Get the assembly name and check it against assemblies
                    String assemblyName = SpcfEntityNamesAndTypes.GetAssemblyNameFromTypeString(nextType);

                    // If we haven't found the assembly has having anything to do with Entity Types
                    // in the metadata, register it as being bad.
                    if (!entityTypeAssemblyNames.ContainsKey(assemblyName))
                    {
                        RegisterBadAssembly(assemblyName);
                        RegisterError();
                    }
                }

                if (SpcfEntityNamesAndTypes.IsValidTypeString(nextType, false, true, true))
                {
                    // Get the model name and check it against models
                    String modelName = SpcfEntityNamesAndTypes.GetFullModelNameFromTypeString(nextType);

                    // If we haven't found the model has having anything to do with Entity Types
                    // in the metadata, register it as being bad.
                    if (!entityTypeModelNames.ContainsKey(modelName))
                    {
                        RegisterBadModel(modelName);
                        RegisterError();
                    }
                }
            }

            // Finally, update the list of current types
            UpdateCurrentTypes(newCurrent);

        } // End of method ValidateModelAndAssemblyOneToOneRelationships

        /// <summary>
        /// Perform basic validation of each Entity Type independently of the others.  This includes
        /// checking that the strings in Data Entities refer to names of Entity Types in the
        /// metadata, and also it checks that the Entity Type names are unique within their
        /// model.
        /// </summary>
        private void PerformBasicValidation()
        {
            // Prepare a message
            if (mIsDebugEnabled)
            {
                Debug(0, "Performing basic validation of global static metadata.");
            }

            // The order matters: type strings must be valid and unique before property checks,
            // aliases must be settled before the one-to-one check uses model names, and bad items
            // must be known before referers are removed and the closure is built.
            ValidateEntityTypeTypeStrings();
            RemoveDuplicateEntityTypeTypeStrings();
            PerformBasicValidationOfPropertyDefinitions();

            // Validate the model aliases and determine unambiguous names
            ValidateModelAliases();

            // Now check the one-to-one relationship between a model and the assemblies in which
            // they are defined.  Register Assemblies and models with inconsistencies as bad (not current),
            // and registered their Entity Types as bad.
            ValidateModelAndAssemblyOneToOneRelationships();

            // Validate type strings that refer to other types
            ValidateReferringTypeStrings();

            // Now remove referers to bad items
            RemoveReferersToBadItems();

            // Establish the closure of the metadata.
            // Basically we need to gather into another
            // data structure (hence also another memory budget) the model references
            // and other referencing properties and the models, the Entity Types and their
            // Property Defs, and the individual references to models, types and properties that
            // occur in metadata objects such as Model References, Entity Type References, Property Refs, etc.
            EstablishClosureOfModelReferencesAndMembers();

            // Get the list of bad items
            SpcfHashMap<SpcfAbstractEntityType, Object> badEntityTypes = BadEntityTypes;

            if (mIsDebugEnabled)
            {
                Debug(0, "After basic validation of global static metadata, current types are:");
            }

            // Now adjust the current types so that it only contains the Entity Types that are completely good
            SpcfArrayList<SpcfAbstractEntityType> adjustedCurrent = SpcfArrayList<Object>.CreateInstance<SpcfAbstractEntityType>(checked(CurrentTypesSize - badEntityTypes.Size));

            ISpcfIterator<SpcfAbstractEntityType> currentIter = CurrentTypesIterator;
            while (currentIter.HasNext())
            {
                SpcfAbstractEntityType next = currentIter.Next();
                if (!badEntityTypes.ContainsKey(next))
                {
                    adjustedCurrent.Add(next);
                    // Only types that survive all basic checks are registered as good; later
                    // passes iterate over this good set.
                    AddGoodEntityType(next);

                    if (mIsDebugEnabled)
                    {
                        Debug(1, next.TypeString);
                    }

                }
                else
                {
                    RegisterError();
                }

            }

            // Update the list of current Entity Types again
            UpdateCurrentTypes(adjustedCurrent);
        }

        /// <summary>
        /// Resolve references to Entity Types and models.
        /// </summary>
        private void ResolveReferencesToTypes()
        {
            // Non-Dynamic references are resolved, and the bad ones purged, before Dynamic types
            // look up their first non-Dynamic specialization, so that lookup never lands on a type
            // that has just been rejected.
            if (mIsDebugEnabled) { Debug(0, "Resolving references in global static metadata to Entity Types."); }

            // First process all current good Entity Types.
            ISpcfIterator<SpcfAbstractEntityType> nonDynamicIter = CurrentGoodTypesIterator;
            while (nonDynamicIter.HasNext())
            {
                SpcfAbstractEntityType nextAbstractEntityType = nonDynamicIter.Next();

                // Each failure only registers the type as bad; the CleanUp that follows removes it
                // and its dependents before the next pass.
                if (!ResolveReferencesToTypes(nextAbstractEntityType))
                {
                    RegisterBadEntityType(nextAbstractEntityType);
                }
            }

            // Before we continue, we need to clean the list of registered Entity Types
            CleanUp(null, true);

            // Next process all Dynamic Entity Types looking for specialized non-Dynamic Entity Types
            ISpcfIterator<SpcfAbstractEntityType> dynamicIter = CurrentGoodTypesIterator;
            while (dynamicIter.HasNext())
            {
                SpcfAbstractEntityType nextAbstractEntityType = dynamicIter.Next();

                if (nextAbstractEntityType.IsDynamic())
                {
                    SpcfDynamicEntityType nextDynamicEntityType = (SpcfDynamicEntityType)nextAbstractEntityType;
                    if (!ResolveFirstNonDynamicSpecializedType(nextDynamicEntityType))
                    {
                        RegisterBadEntityType(nextDynamicEntityType);
                    }
                }
            }

            // At this point we need to clean the list of registered Entity Types
            CleanUp("After resolving references to Entity Types", true);

        } // End of method ResolveReferencesToTypes

        /// <summary>
        /// Validate references to other Entity Types and models.
        /// </summary>
        private void ValidateReferencesToTypes()
        {
            if (mIsDebugEnabled) { Debug(0, "Resolving relation partners."); }

            ISpcfIterator<SpcfAbstractEntityType> entityTypeIter = CurrentGoodTypesIterator;
            while (entityTypeIter.HasNext())
            {
                SpcfAbstractEntityType nextAbstractEntityType = entityTypeIter.Next();
                // Each stage is followed by CleanUp, so the next stage sees only types that passed
                // every stage before it. For example, composition cycles are searched only among
                // types whose partners and parents resolved.
                if (!ResolveRelationPartners(nextAbstractEntityType))
                {
                    RegisterBadEntityType(nextAbstractEntityType);
                }
            }


			// Before we continue, we need to clean the list of registered Entity Types
            CleanUp(null, true);


            if (mIsDebugEnabled) { Debug(0, "Resolving composition parents and children."); }
            entityTypeIter = CurrentGoodTypesIterator;
            while (entityTypeIter.HasNext())
            {
                SpcfAbstractEntityType nextAbstractEntityType = entityTypeIter.Next();
                if (!ResolveCompositionParentAndChildren(nextAbstractEntityType))
                {
                    RegisterBadEntityType(nextAbstractEntityType);
                }
            }

            // Before we continue, we need to clean the list of registered Entity Types
            CleanUp(null, true);

            if (mIsDebugEnabled) { Debug(0, "Resolving and validating compositions."); }
            entityTypeIter = CurrentGoodTypesIterator;
            while (entityTypeIter.HasNext())
            {
                SpcfAbstractEntityType abstractEntityType = entityTypeIter.Next();
                // ResolveCompositions and the cycle searches return every type involved in a
                // problem, which may include types other than the one being examined, and each of
                // those is registered as bad.
                SpcfArrayList<SpcfAbstractEntityType> errorCompositions = ResolveCompositions(abstractEntityType);
                ISpcfIterator<SpcfAbstractEntityType> errIter = errorCompositions.Iterator;
                while (errIter.HasNext())
                {
                    RegisterBadEntityType(errIter.Next());
                }
            }

			// Before we continue, we need to clean the list of registered Entity Types
            CleanUp(null, true);

            if (mIsDebugEnabled) { Debug(0, "Looking for cycles in composition relations."); }
            entityTypeIter = CurrentGoodTypesIterator;
            while (entityTypeIter.HasNext())
            {
                SpcfAbstractEntityType nextAbstractEntityType = entityTypeIter.Next();
                SpcfArrayList<SpcfAbstractEntityType> cycles = LookForCyclesInCompositions(nextAbstractEntityType);
                ISpcfIterator<SpcfAbstractEntityType> cyclesIter = cycles.Iterator;
                while (cyclesIter.HasNext())
                {
                    RegisterBadEntityType(cyclesIter.Next());
                }
            }

			// Before we continue, we need to clean the list of registered Entity Types
            CleanUp(null, true);


            if (mIsDebugEnabled) { Debug(0, "Looking for cycles in composition relations in combination with Extensions."); }
            entityTypeIter = CurrentGoodTypesIterator;
            while (entityTypeIter.HasNext())
            {
                SpcfAbstractEntityType nextAbstractEntityType = entityTypeIter.Next();
                SpcfArrayList<SpcfAbstractEntityType> cycles = LookForCyclesInCompositionParentageWithExtensions(nextAbstractEntityType);
                ISpcfIterator<SpcfAbstractEntityType> cyclesIter = cycles.Iterator;
                while (cyclesIter.HasNext())
                {
                    RegisterBadEntityType(cyclesIter.Next());
                }
            }

            // At this point we need to clean the list of registered Entity Types
            CleanUp("After validating references to types", true);

        } // End of method ValidateReferencesToTypes


        /// <summary>
        /// Compare class names given in the metadata with lists of allowable class names.
        /// </summary>
        private void ReconcileAllowableClassNamesWithTypeNames()
        {
            // Prepare a message
            if (mIsDebugEnabled)
            {
                Debug(0, "Comparing allowable class names with type names.");
            }

            // We don't want to list any errors we already know about, because that's confusing.
            // So we remember whether any errors were registered so far.
            Boolean alreadyHadErrors = WasError();
            String fullTypeName = null;

            // Check all the different model-element types
            ISpcfIterator<SpcfAbstractEntityType> iter = CurrentGoodTypesIterator;

            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();
                Boolean typeOk = true;

                // If we have allowable class names for Data Entities, check them
                if ((mAllowableDataEntityAndDataObjectClassNames != null) && (!next.IsRootEntityType()))
                {
                    // Root Entity Types are exempt from the Data Entity name check. Names are
                    // converted to the platform's own form so they match the configured class
                    // names.
                    fullTypeName = SpcfEntityNamesAndTypes.GetPlatformSpecificFullTypeNameFromTypeString(next.TypeString, SpcfSystem.IsJavaPlatform());

                    if (!mAllowableDataEntityAndDataObjectClassNames.ContainsKey(fullTypeName))
                    {
                        mLogger.Error(next.SafeDisplayName + " has a type name '" + fullTypeName + "' that is not in the list of allowable Data Entity class names");
                        typeOk = false;
                    }
                }

                // Now get the Property Definition list of the Entity Type
                ISpcfIterator<SpcfAbstractPropertyDefinition> propDefs = next.AbstractPropertyDefinitions.Iterator;

                // Check the allowable class names of Property Definitions, if allowable class names were configured.
                while (propDefs.HasNext())
                {
                    SpcfAbstractPropertyDefinition nextPropDef = propDefs.Next();

                    fullTypeName = SpcfEntityNamesAndTypes.GetPlatformSpecificFullTypeNameFromTypeString(nextPropDef.TypeString, SpcfSystem.IsJavaPlatform());

                    // A property is checked against at most one list, chosen by its model-element
                    // kind in this order. Properties of any other kind are not checked.
                    if (nextPropDef.IsDataObject())
                    {
                        if ((mAllowableDataEntityAndDataObjectClassNames != null) && (!mAllowableDataEntityAndDataObjectClassNames.ContainsKey(fullTypeName)))
                        {
                            // For Dynamic Data Object and Data Type properties a disallowed name
                            // is only a warning, and the type stays good.
                            if (nextPropDef.IsDynamic())
                            {
                                mLogger.Warn(nextPropDef.SafeDisplayName + " has model-element type Data Object, but has a type name '" + fullTypeName + "' that is not in the list of allowable Data Object class names");
                            }
                            else
                            {
                                mLogger.Error(nextPropDef.SafeDisplayName + " has model-element type Data Object, but has a type name '" + fullTypeName + "' that is not in the list of allowable Data Object class names");
                                typeOk = false;
                            }

                        }
                    }
                    else if (nextPropDef.IsDataType())
                    {
                        if ((mAllowableDataTypeClassNames != null) && (!mAllowableDataTypeClassNames.ContainsKey(fullTypeName)))
                        {
                            if (nextPropDef.IsDynamic())
                            {
                                mLogger.Warn(nextPropDef.SafeDisplayName + " has model-element type Data Type, but has a type name '" + fullTypeName + "' that is not in the list of allowable Data Type class names");
                            }
                            else
                            {
                                mLogger.Error(nextPropDef.SafeDisplayName + " has model-element type Data Type, but has a type name '" + fullTypeName + "' that is not in the list of allowable Data Type class names");
                                typeOk = false;
                            }
                        }
                    }
                    else if (nextPropDef.IsEnumType())
                    {
                        if ((mAllowableEnumTypeClassNames != null) && (!mAllowableEnumTypeClassNames.ContainsKey(fullTypeName)))
                        {
                            if (nextPropDef.IsDynamic())
                            {
                                mLogger.Warn(nextPropDef.SafeDisplayName + " has model-element type Enum Type, but has a type name '" + fullTypeName + "' that is not in the list of allowable Enum Type class names");
                            }
                            else
                            {
                                mLogger.Error(nextPropDef.SafeDisplayName + " has model-element type Enum Type, but has a type name '" + fullTypeName + "' that is not in the list of allowable Enum Type class names");
                                typeOk = false;
                            }

                        }
                    }

                } // End of while

                // If there were problems, register the Entity Type as bad
                if (!typeOk)
                {
                    RegisterBadEntityType(next);
                }

            }

            // Passing false here differs from the other CleanUp calls; the error state is settled
            // explicitly just below.
            CleanUp(null, false);

            // If the caller didn't already have errors, clear the error.  We don't clear
            // the error if the caller already had errors, because we might have found something
            // new that is necessary to convey to the caller.
            if (!alreadyHadErrors)
            {
                // The errors this pass registers are cleared only when none existed before it. If
                // earlier steps had already failed, the error state stays set so the caller still
                // sees the failure.
                ClearError();
            }
        }

        /// <summary>
        /// Resolve the type strings of Entity Types and the type strings of Property Definitions of
        /// primitive Properties to actual types.
        /// </summary>
        private void ResolveTypeStringsToActualTypes()
        {
            // Prepare a message
            if (mIsDebugEnabled)
            {
                Debug(0, "Resolving type strings to actual types and collection types.");
            }

            ISpcfIterator<SpcfAbstractEntityType> iter = CurrentGoodTypesIterator;
            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();

                // We resolve Type Strings only for non-Dynamic Entity Types
                if (!next.IsDynamic())
                {
                    // Resolve Entity Type type strings
                    ResolveTypeStringToActualType(next);
                }
            }

            // Now go over the Entity Types again, but this time process their Property Definitions
            iter = CurrentGoodTypesIterator;
            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();

                ResolvePropertyDefinitionTypeStringsToActualTypes(next);
            }
        }

        /// <summary>
        /// Check for duplicate Properties in extending Entity Types.
        /// </summary>
        private void CheckExtensionDuplicates()
        {
            // Prepare a message
            if (mIsDebugEnabled)
            {
                Debug(0, "Checking for extending Entity Types that define duplicate Properties or belong to the same model and extend the same Entity Type.");
            }

            // Create a map from Entity Types to the list of their immediate Extensions
            SpcfHashMap<SpcfEntityType, SpcfArrayList<SpcfEntityType>> itemsToOwnExtensions = SpcfHashMap<Object, Object>.CreateInstance<SpcfEntityType, SpcfArrayList<SpcfEntityType>>();

            // Create a map from Entity Types to the list of all Extensions of the Entity Type, including
            // Extensions of Extensions.
            SpcfHashMap<SpcfEntityType, SpcfArrayList<SpcfEntityType>> itemsToThoseExtensions = SpcfHashMap<Object, Object>.CreateInstance<SpcfEntityType, SpcfArrayList<SpcfEntityType>>();

            ISpcfIterator<SpcfAbstractEntityType> iter = CurrentGoodTypesIterator;
            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();

                if (!next.IsDynamic())
                {
                    SpcfEntityType nextEntityType = (SpcfEntityType)next;
                    // Every non-Dynamic good type gets empty lists up front, so the later GetItem
                    // calls for a parent or a key always find an entry rather than a missing one.
                    itemsToOwnExtensions.Add(nextEntityType, SpcfArrayList<Object>.CreateInstance<SpcfEntityType>());
                    itemsToThoseExtensions.Add(nextEntityType, SpcfArrayList<Object>.CreateInstance<SpcfEntityType>());
                }
            }

            // Iteratively build the itemsToOwnExtensions map
            iter = CurrentGoodTypesIterator;
            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();

                if (!next.IsDynamic())
                {

                    SpcfEntityType nextEntityType = (SpcfEntityType)next;
                    SpcfEntityType nextEntityTypeExtends = nextEntityType.Extends;
                    if (nextEntityTypeExtends != null)
                    {
                        // The GetItem lookup assumes the extended type is itself a current good
                        // non-Dynamic type, because only those were given a list in the previous
                        // loop.
                        SpcfArrayList<SpcfEntityType> ownExtensions = itemsToOwnExtensions.GetItem(nextEntityTypeExtends);
                        ownExtensions.Add(nextEntityType);
                    }
                }
            }

            // Populate the map from each Entity Type to all its Extensions
            iter = CurrentGoodTypesIterator;
            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();

                if (!next.IsDynamic())
                {
                    SpcfEntityType nextEntityType = (SpcfEntityType)next;
                    SpcfArrayList<SpcfEntityType> thoseExtensions = itemsToThoseExtensions.GetItem(nextEntityType);
                    // The inheritance path supplies the own Extensions of every ancestor. The "all
                    // Extensions" list for a type is therefore built from the immediate Extensions
                    // of each type on that path, not from a recursive descent.
                    ISpcfIterator<SpcfAbstractEntityType> inheritanceIter = nextEntityType.InheritancePath.Iterator;
                    while (inheritanceIter.HasNext())
                    {
                        SpcfEntityType nextParentEntityType = (SpcfEntityType)inheritanceIter.Next();
                        SpcfArrayList<SpcfEntityType> ownExtensions = itemsToOwnExtensions.GetItem(nextParentEntityType);
                        ISpcfIterator<SpcfEntityType> extensionsIter = ownExtensions.Iterator;
                        while (extensionsIter.HasNext())
                        {
                            thoseExtensions.Add(extensionsIter.Next());
                        }
                    }
                }
            }

            // Look for extensions of Entity Types that define duplicate Properties
            ISpcfIterator<SpcfEntityType> mainIter = itemsToThoseExtensions.KeyList.Iterator;
            SpcfArrayList<SpcfPropertyDefinition> nextTypesPropertyDefinitions = null;
            while (mainIter.HasNext())
            {
                // Holds map from Property name to list of Property Definitions for all Entity Types with that name
                SpcfHashMap<String, SpcfArrayList<SpcfPropertyDefinition>> intermediateResults = SpcfHashMap<Object, Object>.CreateInstance<String, SpcfArrayList<SpcfPropertyDefinition>>();

                // For each type, the names of all properties along its inheritance path are
                // collected first, and then those of all its Extensions are merged in, to find
                // clashes.
                SpcfEntityType nextType = mainIter.Next();

                nextTypesPropertyDefinitions = null;

                // Compute intermediate results
                ISpcfIterator<SpcfAbstractEntityType> currentTypeIter = nextType.InheritancePath.Iterator;
                while (currentTypeIter.HasNext())
                {
                    SpcfAbstractEntityType currentType = currentTypeIter.Next();
                    ISpcfIterator<SpcfPropertyDefinition> currentTypePropDefsIter = currentType.PropertyDefinitions.Iterator;
                    while (currentTypePropDefsIter.HasNext())
                    {
                        SpcfPropertyDefinition currentTypePropDef = currentTypePropDefsIter.Next();
                        if (!intermediateResults.ContainsKey(currentTypePropDef.Name))
                        {
                            nextTypesPropertyDefinitions = SpcfArrayList<Object>.CreateInstance<SpcfPropertyDefinition>();
                            nextTypesPropertyDefinitions.Add(currentTypePropDef);
                            intermediateResults.Add(currentTypePropDef.Name, nextTypesPropertyDefinitions);
                        }
                        else
                        {
                            nextTypesPropertyDefinitions = intermediateResults.GetItem(currentTypePropDef.Name);
                            nextTypesPropertyDefinitions.Add(currentTypePropDef);
                        }
                    }
                }

                // Properties of each Extension are merged into the same name map as the
                // inheritance path. A name that is already present means a conflict with the base
                // chain or with a sibling Extension processed earlier.
                ISpcfIterator<SpcfEntityType> extensionIter = itemsToThoseExtensions.GetItem(nextType).Iterator;
                while (extensionIter.HasNext())
                {
                    SpcfEntityType nextExtension = extensionIter.Next();
                    ISpcfIterator<SpcfPropertyDefinition> nextExtensionPropDefIter = nextExtension.PropertyDefinitions.Iterator;
                    while (nextExtensionPropDefIter.HasNext())
                    {
                        SpcfPropertyDefinition nextExtensionPropDef = nextExtensionPropDefIter.Next();
                        // The variable is reset for each Extension property, so a list left over
                        // from an earlier name can never be reused by mistake.
                        nextTypesPropertyDefinitions = null;
                        if (!intermediateResults.ContainsKey(nextExtensionPropDef.Name))
                        {
                            nextTypesPropertyDefinitions = SpcfArrayList<Object>.CreateInstance<SpcfPropertyDefinition>();
                            nextTypesPropertyDefinitions.Add(nextExtensionPropDef);
                            intermediateResults.Add(nextExtensionPropDef.Name, nextTypesPropertyDefinitions);
                        }
                        else
                        {
                            nextTypesPropertyDefinitions = intermediateResults.GetItem(nextExtensionPropDef.Name);
							
							// *** We allow a Property Definition to be defined by an Extension if
							//     the Property Definition itself is an Extension Property Definition.
							//     We check this as well as checking that the containing Entity Type
							//     does not extend itself.
                            ISpcfIterator<SpcfPropertyDefinition> nextTypesPropertyDefinitionsIter = nextTypesPropertyDefinitions.Iterator;
                            while (nextTypesPropertyDefinitionsIter.HasNext())
                            {
                                SpcfPropertyDefinition propDef = nextTypesPropertyDefinitionsIter.Next();
                                // Both entries must be Extension Property Definitions for the name
                                // clash to pass silently; if either side is an ordinary definition
                                // a warning is logged. Only a warning is logged, so the Extension
                                // is never registered as bad here.
                                if(!(nextExtensionPropDef.IsExtendsPropertyDefinition() && propDef.IsExtendsPropertyDefinition()))
                                {
                                    SpcfAbstractEntityType definingEntityType = propDef.DefiningEntityType;
                                    mLogger.Warn("Extending " + nextExtension.SafeDisplayName + " defines Property with name '" + nextExtensionPropDef.Name +
                                                 "' that conflicts with Property by same name defined by " + definingEntityType.SafeDisplayName + ".");
                                }
                            }
							
                            nextTypesPropertyDefinitions.Add(nextExtensionPropDef);
                        }
                    }
                }
            }

            // Look for Entity Types to which more than one Extension was added
            mainIter = itemsToOwnExtensions.KeyList.Iterator;
            while (mainIter.HasNext())
            {
                // Holds map from model/type name pair to list of Entity Types that defined themselves
                // as extensions of the same Entity Type.
                SpcfHashMap<String, SpcfHashMap<String, SpcfArrayList<SpcfEntityType>>> intermediateResults = SpcfHashMap<Object, Object>.CreateInstance<String, SpcfHashMap<String, SpcfArrayList<SpcfEntityType>>>();

                SpcfEntityType nextType = mainIter.Next();
                ISpcfIterator<SpcfEntityType> extensionsIter = itemsToThoseExtensions.GetItem(nextType).Iterator;
                while (extensionsIter.HasNext())
                {
                    SpcfEntityType nextExtension = extensionsIter.Next();
                    String nextExtensionModelName = nextExtension.SimpleModelName;
                    String nextExtensionTypeName = nextExtension.SimpleTypeName();

                    SpcfHashMap<String, SpcfArrayList<SpcfEntityType>> modelNamesMap = null;
                    SpcfArrayList<SpcfEntityType> entityTypeList = null;

                    // *** We check using simple model names here because fully qualified model names
                    //     do not necessarily identify a model uniquely.  For instance, if 'Model.Alpha'
                    //     is aliased as 'Alpha', both 'Alpha' and 'Model.Alpha' both identify the same
                    //     model, but true uniqueness is given by the model name and type name string
                    //     'Model.Alpha#Extension'.  We could use model unambiguous names, but these
                    //     are not used anywhere else in validation, so using them here would be inconsistent.
                    if (!intermediateResults.ContainsKey(nextExtensionModelName))
                    {
                        // Extensions are grouped first by simple model name and then by simple
                        // type name. Two Extensions of the same base land in one list only when
                        // both names match; for example 'Alpha#Ext' reached through 'Model.Alpha'
                        // and through its alias 'Alpha' share the key pair ('Alpha', 'Ext').
                        entityTypeList = SpcfArrayList<Object>.CreateInstance<SpcfEntityType>();
                        entityTypeList.Add(nextExtension);
                        modelNamesMap = SpcfHashMap<Object, Object>.CreateInstance<String, SpcfArrayList<SpcfEntityType>>();
                        modelNamesMap.Add(nextExtensionTypeName, entityTypeList);
                        intermediateResults.Add(nextExtensionModelName, modelNamesMap);
                    }
                    else
                    {
                        modelNamesMap = intermediateResults.GetItem(nextExtensionModelName);
                        if (!modelNamesMap.ContainsKey(nextExtensionTypeName))
                        {
                            entityTypeList = SpcfArrayList<Object>.CreateInstance<SpcfEntityType>();
                            entityTypeList.Add(nextExtension);
                            modelNamesMap.Add(nextExtensionTypeName, entityTypeList);
                        }
                        else
                        {
                            SpcfArrayList<SpcfEntityType> extensions = modelNamesMap.GetItem(nextExtensionTypeName);
                            // The new Extension is appended before the loop, so on the second
                            // clash the loop reports and registers both it and every earlier
                            // match. Extensions that were already registered get registered again
                            // on later clashes.
                            extensions.Add(nextExtension);
                            ISpcfIterator<SpcfEntityType> matchesIter = extensions.Iterator;
                            while (matchesIter.HasNext())
                            {
                                SpcfEntityType match = matchesIter.Next();

                                LogError(match.SafeDisplayName + " has the same simple type name as another Extension defined in model '" + nextExtensionModelName + "'.");

                                // Add each offending Extension to the list of bad types
                                RegisterBadEntityType(match);
                            }
                        }
                    }
                }
            }

            // Make sure we notice any extending Entity Types we marked bad
            CleanUp(null, true);

        } // End of method CheckExtensionDuplicates

        /// <summary>
        /// Commit new values for Property IDs to the database.
        /// </summary>
        private void CommitPropertyIds()
        {
            // When commit is off, no Property IDs are written, and the later steps of finalization
            // run on uncommitted IDs.
            if (mCommitPropertyIds)
            {
                ISpcfIterator<SpcfAbstractEntityType> iter = CurrentGoodTypesIterator;
                while (iter.HasNext())
                {
                    SpcfAbstractEntityType next = iter.Next();

                    // We commit Property IDs only for non-Dynamic Entity Types
                    if (!next.IsDynamic())
                    {
                        // Commit Entity Type Property IDs.
                        ((SpcfEntityType)next).CommitPropertyIds();
                    }
                }
            }
        }

        /// <summary>
        /// Check Property IDs for duplication, consistency and validity.
        /// </summary>
        private void ValidatePropertyIds()
        {
            // Prepare a message
            if (mIsDebugEnabled)
            {
                Debug(0, "Validating Property IDs.");
            }

            // Process all non-Dynamic Entity Types
            ISpcfIterator<SpcfAbstractEntityType> iter = CurrentGoodTypesIterator;
            while (iter.HasNext())
            {
                SpcfAbstractEntityType next = iter.Next();

                // Check only non-Dynamic Entity Types
                if (!next.IsDynamic())
                {
                    SpcfEntityType entityType = (SpcfEntityType)next;

                    Boolean checkOk = true;

                    // Validate Property IDs
                    try
                    {
                        // Only the four listed exception types turn into a bad type; any other
                        // exception propagates out of InitializeMetadata.
                        entityType.ValidatePropertyIds();
                    }
                    catch (SpcfModelConstraintException ex)
                    {
                        LogError(null, ex);
                        checkOk = false;
                    }
                    catch (SpcfMetadataInconsistencyException ex)
                    {
                        LogError(null, ex);
                        checkOk = false;
                    }
                    catch (SpcfDuplicatePropertyException ex)
                    {
                        LogError(null, ex);
                        checkOk = false;
                    }
                    catch (SpcfTypeMismatchException ex)
                    {
                        LogError(null, ex);
                        checkOk = false;
                    }

                    // If there were problems, register the Entity Type as bad
                    if (!checkOk)
                    {
                        RegisterBadEntityType(next);
                    }
                }
            }

            // At this point we need to clean the list of registered Entity Types
            CleanUp("After validating Property IDs", true);

        } // End of method ValidatePropertyIds

        /// <summary>
        /// Process the Entity Types using methods available in this class.
        /// </summary>
        internal void InitializeMetadata()
        {
            // The finally block runs even when a validation step throws. The test assembly, the
            // allowable name maps and the bad-assembly map are always dropped, so this method
            // cannot be run a second time on the same instance with those inputs.
            try
            {
                // Like the name says, perform basic validations of entity types.
                PerformBasicValidation();

                // Resolve references to Entity Types and models
                ResolveReferencesToTypes();

                // Establish relationships between Entity Types
                ValidateReferencesToTypes();

                // Compare the class names given in metadata with the class names that have been configured as legitimate
                ReconcileAllowableClassNamesWithTypeNames();

                // Resolve the type strings of Entity Types and the type strings of Property Definitions of
                // primitive Properties to actual types.
                ResolveTypeStringsToActualTypes();

                // Check for extensions that define duplicate Properties or belong to the same model and extend the same Entity Type.
                CheckExtensionDuplicates();

                // Check Property IDs for duplicates, consistency and validity
                ValidatePropertyIds();
            }
            finally
            {
                // Forget test info
                mTestAssembly = null;

                // Clean up
                if (mAllowableDataEntityAndDataObjectClassNames != null)
                {
                    mAllowableDataEntityAndDataObjectClassNames.Clear();
                    mAllowableDataEntityAndDataObjectClassNames = null;
                }
                if (mAllowableDataTypeClassNames != null)
                {
                    mAllowableDataTypeClassNames.Clear();
                    mAllowableDataTypeClassNames = null;
                }
                if (mAllowableEnumTypeClassNames != null)
                {
                    mAllowableEnumTypeClassNames.Clear();
                    mAllowableEnumTypeClassNames = null;
                }

                // Dispose of the map of bad assemblies
                if (mBadAssemblies != null)
                {
                    mBadAssemblies.Clear();
                    // mBadAssemblies is null afterwards, so RegisterBadAssembly and
                    // IsRegisteredBadAssembly must not be reached after initialization.
                    mBadAssemblies = null;
                }
            }

        } // End of method InitializeMetadata

        /// <summary>
        /// Finalize the metadata, bringing it to a consistent, validated, read-only state.
        /// </summary>
        internal void FinalizeMetadata()
        {
            // Commit Property IDs
            CommitPropertyIds();

            // Populate Entity Type closures in the Entity Types themselves, going through the closed-model list to
            // do this in an efficient way.
            PopulateEntityTypeClosures();

            // Set unique IDs for items that don't already have one, set unmodifiability of all metadata structures
            SetRemainingItemsAndUnmodifiability();

            // Dump metadata if so configured
            DumpEntityTypesAndPropertyDefinitions();

            // Register the metadata as validated.
            RegisterValidated();
        }

    } // End of class SpcfStaticMetadata

} // End of namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
