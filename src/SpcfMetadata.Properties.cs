/*
 * Gives the metadata base class read views over its type-tracking state, mostly as copies built
 * fresh on each get. It also holds two shared comparers for ordinal, name-based ordering of entity
 * types and property definitions. Map-like fields whose values are null or unused serve as sets,
 * and the getters turn their keys into lists. BadEntityTypes differs from the rest: it first calls
 * UpdateClosureOfBadModels and then gathers every type recorded under a bad model.
 */
#region Using Directives

using System;

using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;

#endregion

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
    internal abstract partial class SpcfMetadata {
        #region Enums

        /// <summary>
        /// The kind of metadata to be used when building DDL.
        /// </summary>
        /// <remarks>
        /// This enum is defined here instead of in derived classes; it is determined at configuration time
        /// and thus is stored in the abstract base class.
        /// </remarks>
        internal enum SpcfMetadataKind {
            /// <summary>
            /// Encapsulates global metadata built only of static entities.
            /// </summary>
            GlobalStatic,

            /// <summary>
            /// Encapsulates global metadata built of static and dynamic entities.
            /// </summary>
            GlobalDynamic,
            
            /// <summary>
            /// Encapsulates scoped metadata built of static and dynamic entities.
            /// </summary>
            RealmScopedDynamic
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Shared comparer that orders entity types by TypeName(); the class has no fields, so one
        /// static instance serves every metadata object.
        /// </summary>
        private static readonly ISpcfComparator<SpcfEntityType> sEntityTypesComparer = new EntityTypeComparator<SpcfEntityType>();

        /// <summary>
        /// Shared comparer that orders dynamic property definitions ordinally by Name; it goes
        /// through the SpcfAbstractPropertyDefinition base, which SpcfDynamicPropertyDefinition
        /// satisfies.
        /// </summary>
        private static readonly ISpcfComparator<SpcfDynamicPropertyDefinition> sDynamicPropertyDefinitionsComparer = new PropertyDefinitionComparator<SpcfDynamicPropertyDefinition>();

        // A map containing no entity types & no corresponding values.
        private static readonly SpcfHashMap<SpcfAbstractEntityType, object> sEmptyMapOfTypesRequiringNullingUpdateStatements = SpcfHashMap<SpcfAbstractEntityType, object>.CreateInstance<SpcfAbstractEntityType, object>();

        #endregion

        #region Properties

        /// <summary>
        /// Hands out mCurrentTypes' own iterator with no snapshot taken, so it walks the live
        /// collection.
        /// </summary>
        internal ISpcfIterator<SpcfAbstractEntityType> CurrentTypesIterator {
            get {
                return mCurrentTypes.Iterator;
            }
        }

        /// <summary>
        /// Counts the same collection that CurrentTypesIterator walks.
        /// </summary>
        protected int CurrentTypesSize {
            get {
                return mCurrentTypes.Size;
            }
        }

        /// <summary>
        /// Good types are the values of the name-to-type map, so each name key contributes its
        /// mapped type to this iteration.
        /// </summary>
        internal ISpcfIterator<SpcfAbstractEntityType> CurrentGoodTypesIterator {
            get {
                return mTypeNamesToEntityTypes.ValueList.Iterator;
            }
        }

        /// <summary>
        /// Only the keys of mBadTypeStrings are read here; their values play no part.
        /// </summary>
        protected ISpcfIterator<string> BadTypeStringsIterator {
            get {
                return mBadTypeStrings.KeyList.Iterator;
            }
        }

        internal SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>> AllSpecializingTypes {
            get {
                // The new map is presized to the source's Size and filled pair by pair, so adding
                // or removing keys on the result leaves mEntityTypesToSpecializingTypes unchanged;
                // each value list is handed to Add as it stands.
                SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>> lToRet = SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>>.CreateInstance<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>>(mEntityTypesToSpecializingTypes.Size);
                
                ISpcfIterator<SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>>> lIterator = mEntityTypesToSpecializingTypes.Iterator;
                while (lIterator.HasNext()) {
                    SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfEntityType>> lPair = lIterator.Next();
                    lToRet.Add(lPair.KeyItem, lPair.ValueItem);
                }

                return lToRet;
            }
        }

        internal SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>> AllDynamicallySpecializingTypes {
            get {
                // Same copy pattern as AllSpecializingTypes, applied to the dynamically
                // specializing types.
                SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>> lToRet = SpcfHashMap<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>>.CreateInstance<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>>(mEntityTypesToDynamicallySpecializingTypes.Size);

                ISpcfIterator<SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>>> lIterator = mEntityTypesToDynamicallySpecializingTypes.Iterator;
                while (lIterator.HasNext()) {
                    SpcfPair<SpcfAbstractEntityType, ISpcfDataList<SpcfDynamicEntityType>> lPair = lIterator.Next();
                    lToRet.Add(lPair.KeyItem, lPair.ValueItem);
                }

                return lToRet;
            }
        }

        internal SpcfArrayList<SpcfDynamicEntityType> DynamicTypesRequiringPostProcessingPersistence {
            get {
                // Only the keys of mDynamicTypesRequiringPostProcessingPersistence matter; they go
                // into a new list on every get, so each read allocates.
                SpcfArrayList<SpcfDynamicEntityType> lToRet = SpcfArrayList<SpcfDynamicEntityType>.CreateInstance<SpcfDynamicEntityType>();
                lToRet.AddAll(mDynamicTypesRequiringPostProcessingPersistence.KeyList);
                return lToRet;
            }
        }

        internal SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> ColumnsRequiringNullingUpdateStatements {
            get {
                // Each definition's inner map acts as a set of types, and its keys become a list;
                // for example, a definition mapped to {A: null, B: null} comes out as a pair of
                // that definition and [A, B].
                SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> lToRet = SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>>.CreateInstance<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>>();
                
                // Iterate over all the dynamic property definitons;
                ISpcfIterator<SpcfPair<SpcfDynamicPropertyDefinition, SpcfHashMap<SpcfAbstractEntityType, object>>> lIterator = mColumnsRequiringNullingUpdateStatements.Iterator;
                while (lIterator.HasNext()) {
                    SpcfPair<SpcfDynamicPropertyDefinition, SpcfHashMap<SpcfAbstractEntityType, object>> lPair = lIterator.Next();
                    // A fresh list per definition, so callers can change the returned lists
                    // without touching the inner maps.
                    SpcfArrayList<SpcfAbstractEntityType> lListOfTypes = SpcfArrayList<SpcfAbstractEntityType>.CreateInstance<SpcfAbstractEntityType>();
                    lListOfTypes.AddAll(lPair.ValueItem.KeyList);
                    SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>> lPair2 = new SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>(lPair.KeyItem, lListOfTypes);
                    lToRet.Add(lPair2);
                }

                return lToRet;
            }
        }

        internal SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> ColumnsRequiringDefaultingUpdateStatements {
            get {
                // Mirrors ColumnsRequiringNullingUpdateStatements over
                // mColumnsRequiringDefaultingUpdateStatements and returns the same shape of
                // result.
                SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>> lToRet = SpcfArrayList<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>>.CreateInstance<SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>>();

                // Iterate over all the dynamic property definitons;
                ISpcfIterator<SpcfPair<SpcfDynamicPropertyDefinition, SpcfHashMap<SpcfAbstractEntityType, object>>> lIterator = mColumnsRequiringDefaultingUpdateStatements.Iterator;
                while (lIterator.HasNext()) {
                    SpcfPair<SpcfDynamicPropertyDefinition, SpcfHashMap<SpcfAbstractEntityType, object>> lPair = lIterator.Next();
                    SpcfArrayList<SpcfAbstractEntityType> lListOfTypes = SpcfArrayList<SpcfAbstractEntityType>.CreateInstance<SpcfAbstractEntityType>();
                    lListOfTypes.AddAll(lPair.ValueItem.KeyList);
                    SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>> lPair2 = new SpcfPair<SpcfDynamicPropertyDefinition, SpcfArrayList<SpcfAbstractEntityType>>(lPair.KeyItem, lListOfTypes);
                    lToRet.Add(lPair2);
                }

                return lToRet;
            }
        }

        protected SpcfHashMap<SpcfAbstractEntityType, object> BadEntityTypes {
            get {
                // This getter has a side effect: UpdateClosureOfBadModels runs before mBadModels
                // is read, so the set read below is whatever that call leaves.
                UpdateClosureOfBadModels();
                
                SpcfHashMap<SpcfAbstractEntityType, object> lToRet = SpcfHashMap<SpcfAbstractEntityType, object>.CreateInstance<SpcfAbstractEntityType, object>();
                
                // Go through the bad models, and add every type that refers to one of them to the map of bad types to be returned.
                ISpcfIterator<string> lIterator = mBadModels.KeyList.Iterator;
                while (lIterator.HasNext()) {
                    string lBadModel = lIterator.Next();
                    // Are there any types that depend on bad models?
                    if (mModelsToTypes.ContainsKey(lBadModel)) {
                        ISpcfIterator<SpcfAbstractEntityType> lIterator2 = mModelsToTypes.GetItem(lBadModel).KeyList.Iterator;
                        while (lIterator2.HasNext()) {
                            SpcfAbstractEntityType lTypeThatRefersToBadModel = lIterator2.Next();
                            // The message is only concatenated when debugging is on, so the normal
                            // path does no string building.
                            if (mIsDebugEnabled) {
                                Debug(1, "Adding bad Entity Type '" + lTypeThatRefersToBadModel.RawTypeString + "' from bad model '" + lBadModel + "' to bad Entity Types.");
                            }
                            // Null values make the result a set of types; a type listed under two
                            // bad models is passed to Add once for each model.
                            lToRet.Add(lTypeThatRefersToBadModel, null);
                        }
                    }
                }

                // With no bad models, or none that has types, this returns an empty map rather
                // than null.
                return lToRet;
            }
        }

        #endregion

        #region Private Helper Classes

        /// <summary>
        /// Simple class used in sorting entity types by name.
        /// </summary>
        private sealed class EntityTypeComparator<T> : ISpcfComparator<T> {
            public int Compare(T o1, T o2) {
                // T is unconstrained, so each argument is boxed to object via
                // SpcfSystem.CastToObject and then cast; an argument that is not an
                // SpcfAbstractEntityType fails at this cast.
                SpcfAbstractEntityType lType1 = (SpcfAbstractEntityType)SpcfSystem.CastToObject(o1);
                SpcfAbstractEntityType lType2 = (SpcfAbstractEntityType)SpcfSystem.CastToObject(o2);
                // CompareOrdinal compares UTF-16 code units with no culture rules, so "Account"
                // sorts before "account" because 'A' is 65 and 'a' is 97; a null name sorts before
                // any non-null name.
                return string.CompareOrdinal(lType1.TypeName(), lType2.TypeName());
            }
        }

        /// <summary>
        /// Simple class for sorting property definitions by name.
        /// </summary>
        private sealed class PropertyDefinitionComparator<T> : ISpcfComparator<T> {
            public int Compare(T o1, T o2) {
                // Same boxing and cast as the entity comparer, but to the property definition base
                // type.
                SpcfAbstractPropertyDefinition lColumn1 = (SpcfAbstractPropertyDefinition)SpcfSystem.CastToObject(o1);
                SpcfAbstractPropertyDefinition lColumn2 = (SpcfAbstractPropertyDefinition)SpcfSystem.CastToObject(o2);
                // Compares by Name with the same ordinal, culture-free ordering, so equal names
                // compare as 0 whatever their other fields hold.
                return string.CompareOrdinal(lColumn1.Name, lColumn2.Name);
            }
        }

        #endregion
    }
}
