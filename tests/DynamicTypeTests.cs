/*
 * Tests how the metadata initializer holds dynamic entity types. Realm-scoped types are loaded per
 * realm, chosen through the RealmId claim that InRealm puts on the thread's principal, and are
 * served from a cache until the realm is invalidated or unloaded; types in other models are
 * global. Metadata.Retrieval supplies the realm types a load returns and counts loads, so tests
 * swap RealmTypes to change what the next load sees and compare Loads to tell a cache hit from a
 * reload. Tests that change the principal or RealmTypes restore them in finally blocks. Also
 * covered are run-time types built by adding and removing definitions, loader-built types accepted
 * as global metadata, and Update, whose changes take effect only when its commit callback
 * succeeds.
 */
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Primary.Logging;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Xunit;

namespace Acme.Shop
{
    public class DynamicTypeTests
    {
        /// <summary>
        /// Model name that marks a dynamic type as realm-scoped; types in any other model, such as
        /// Crm below, are treated as global.
        /// </summary>
        private static readonly string RealmModel = SpcfDynamicEntityType.RealmScopedMetadataModelName;

        private static void InRealm(string realmId)
        {
            // Replaces the principal of the current thread only, so the claim value is the realm
            // that this thread is served next.
            Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("RealmId", realmId) }, "Test"));
        }

        private static SpcfArrayList<SpcfDynamicEntityType> List(params SpcfDynamicEntityType[] types)
        {
            SpcfArrayList<SpcfDynamicEntityType> list = new SpcfArrayList<SpcfDynamicEntityType>();
            foreach (SpcfDynamicEntityType type in types)
                list.Add(type);
            return list;
        }

        /// <summary>A saved dynamic type as a loader reads it from the store.</summary>
        private static SpcfDynamicEntityType Loaded(string name, string modelName, string specializes, params SpcfDynamicPropertyDefinition[] definitions)
        {
            SpcfDynamicEntityType type = EntityHelper.CreateDynamicEntityType(name, modelName, 0, 0, specializes, true);
            ISpcfDataSet<SpcfDynamicPropertyDefinition> set = SpcfDataSetFactory.CreateInstance<SpcfDynamicPropertyDefinition>();
            foreach (SpcfDynamicPropertyDefinition definition in definitions)
                set.Add(Metadata.Saved(definition));
            // Each definition is marked saved and attached through the helper rather than through
            // Add, then the type itself is marked saved, so the type looks as if it were read from
            // the store.
            EntityHelper.AddPropertyDefinitionsWithoutUpdate(type, set);
            return Metadata.Saved(type);
        }

        /// <summary>
        /// Builds a String definition; storedPosition defaults to -1, and the realm test passes 5
        /// to check that a stored position survives loading.
        /// </summary>
        private static SpcfDynamicPropertyDefinition Text(string name, int storedPosition = -1)
        {
            SpcfDynamicPropertyDefinition definition = EntityHelper.CreateNonRelationDynamicPropertyDefinition(name, "String", false, false, true, 20, null, null, null, 0, 0, null, null);
            EntityHelper.SetDynamicPosition(definition, storedPosition);
            return definition;
        }

        /// <summary>
        /// Joins the names of the type's persistent dynamic definitions with commas in iterator
        /// order, e.g. "Color,Size"; the result is empty when there are none.
        /// </summary>
        private static string Names(SpcfAbstractEntityType type)
        {
            string names = "";
            ISpcfIterator<SpcfDynamicPropertyDefinition> iterator = type.PersistentDynamicPropertyDefinitionsIterator;
            while (iterator.HasNext())
                names += (names.Length == 0 ? "" : ",") + iterator.Next().Name;
            return names;
        }

        /// <summary>
        /// Looks the definition up in the type's closure under the prefixed name used for dynamic
        /// specialization definitions, then casts it.
        /// </summary>
        private static SpcfDynamicPropertyDefinition Definition(SpcfAbstractEntityType type, string name)
        {
            return (SpcfDynamicPropertyDefinition) type.FindPropertyDefinitionInClosure(SpcfEntityNamesAndTypes.DynamicSpecializationLookupNamePrefix + name);
        }

        [Fact]
        public void EachRealmSeesItsOwnDynamicTypesUntilInvalidatedOrUnloaded()
        {
            // The initializer, principal and realm types are captured so that the finally block
            // can put the principal and realm types back for later tests.
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            IPrincipal principal = Thread.CurrentPrincipal;
            SpcfArrayList<SpcfDynamicEntityType> realmTypes = Metadata.Retrieval.RealmTypes;
            try
            {
                InRealm("J5-A");
                // Realm J5-A loads Gadget, whose Color keeps its stored position 5.
                Metadata.Retrieval.RealmTypes = List(Loaded("Gadget", RealmModel, SpcfEntityNamesAndTypes.EntityTypeString, Text("Color", 5)));
                initializer.InitializeRealmScopedDynamicMetadata();
                Assert.Equal(5, Definition(initializer.GetDynamicEntityType("Gadget"), "Color").DynamicPosition);

                InRealm("J5-B");
                // In J5-B a lookup alone loads B's types, and A's Gadget is not visible there.
                Metadata.Retrieval.RealmTypes = List(Loaded("Gizmo", RealmModel, Widget.TypeString, Text("Shape")));
                Assert.NotNull(initializer.GetDynamicEntityType("Gizmo"));
                Assert.Null(initializer.GetDynamicEntityType("Gadget"));

                // Back in J5-A both lookups are answered from A's cached types, so the load count
                // must not move.
                int loads = Metadata.Retrieval.Loads;
                InRealm("J5-A");
                Assert.Null(initializer.GetDynamicEntityType("Gizmo"));
                Assert.NotNull(initializer.GetDynamicEntityType("Gadget"));
                Assert.Equal(loads, Metadata.Retrieval.Loads);

                // New realm types take effect only after J5-A is invalidated, which reloads once
                // and shows the added Size after Color.
                Metadata.Retrieval.RealmTypes = List(Loaded("Gadget", RealmModel, SpcfEntityNamesAndTypes.EntityTypeString, Text("Color", 5), Text("Size")));
                initializer.InvalidateRealmScopedDynamicMetadata("J5-A");
                Assert.Equal("Color,Size", Names(initializer.GetDynamicEntityType("Gadget")));
                Assert.Equal(loads + 1, Metadata.Retrieval.Loads);

                // A unloaded, then B served on the same thread: B keeps its types, A reloads.
                initializer.UnloadRealmScopedDynamicMetadata("J5-A");
                // With RealmTypes emptied, a reload of A comes back without Gadget, so a null
                // lookup proves A reloaded while B's cached Gizmo did not.
                Metadata.Retrieval.RealmTypes = List();
                InRealm("J5-B");
                Assert.NotNull(initializer.GetDynamicEntityType("Gizmo"));
                Assert.Equal(loads + 1, Metadata.Retrieval.Loads);
                InRealm("J5-A");
                Assert.Null(initializer.GetDynamicEntityType("Gadget"));
                Assert.Equal(loads + 2, Metadata.Retrieval.Loads);
            }
            finally
            {
                Thread.CurrentPrincipal = principal;
                Metadata.Retrieval.RealmTypes = realmTypes;
            }
        }

        [Fact]
        public void AThreadWhoseRealmExpiredSharesTheNextRealmsLoadedMetadata()
        {
            Assert.NotNull(Metadata.Initializer);
            // A separate initializer built from the static types and an empty dynamic list,
            // leaving the shared Metadata.Initializer untouched.
            SpcfMetadataInitializer initializer = new SpcfMetadataInitializer(new SpcfLogger("Tests", false), Metadata.StaticTypes(),
                List(), null, null, null, false, null, 200, 2, true);
            // Initialize must run before realm metadata can be loaded, as
            // RealmMetadataAndUpdatesNeedInitializedGlobalMetadata expects.
            initializer.Initialize();
            IPrincipal principal = Thread.CurrentPrincipal;
            try
            {
                InRealm("J5-X");
                // This thread loads realm X and still refers to it after the sleep.
                initializer.InitializeRealmScopedDynamicMetadata();
                Thread.Sleep(300);
                // Another thread loads Y, then Z; adding Z expires X, whose ref this thread holds.
                Thread other = new Thread(() =>
                {
                    InRealm("J5-Y");
                    // This lookup in realm Y loads Y on the other thread before Z is initialized.
                    Assert.Null(initializer.GetDynamicEntityType("Gadget"));
                    InRealm("J5-Z");
                    initializer.InitializeRealmScopedDynamicMetadata();
                });
                other.Start();
                // Join makes the other thread's loads finish before the load count is read.
                other.Join();

                int loads = Metadata.Retrieval.Loads;
                InRealm("J5-Y");
                // Initializing Y on this thread, whose X has expired, must reuse the Y metadata
                // the other thread loaded, leaving Loads unchanged.
                initializer.InitializeRealmScopedDynamicMetadata();
                Assert.Equal(loads, Metadata.Retrieval.Loads);
            }
            finally
            {
                Thread.CurrentPrincipal = principal;
            }
        }

        [Fact]
        public void RealmMetadataAndUpdatesNeedInitializedGlobalMetadata()
        {
            // A fresh initializer that has not run Initialize refuses both realm loading and
            // Update.
            SpcfMetadataInitializer initializer = Metadata.NewInitializer(Metadata.StaticTypes(), false);
            SpcfDynamicEntityType gadget = Loaded("Gadget", RealmModel, SpcfEntityNamesAndTypes.EntityTypeString, Text("Color"));

            Assert.Throws<SpcfNotInitializedException>(() => initializer.InitializeRealmScopedDynamicMetadata());
            Assert.Throws<SpcfNotInitializedException>(() => initializer.Update(List(gadget), List(gadget)));
        }

        [Fact]
        public void RunTimeDynamicTypeAddsAndRemovesDefinitions()
        {
            Assert.NotNull(Metadata.Initializer);
            // The type specializes Widget; after Size is removed, only Color and Fragile remain,
            // in the order they were added.
            SpcfDynamicEntityType gadget = new SpcfDynamicEntityType("Gadget", typeof(Widget), true);
            gadget.Add(SpcfDynamicPropertyDefinition.CreateStringValuedDynamicPropertyDefinition("Color", false, 20, "[a-z]*"));
            gadget.Add(SpcfDynamicPropertyDefinition.CreateIntegerValuedDynamicPropertyDefinition("Size", true, "1", "9", null));
            gadget.Add(SpcfDynamicPropertyDefinition.CreateBooleanValuedDynamicPropertyDefinition("Fragile"));
            gadget.Remove("Size");

            // A run-time type gets the realm-scoped model name and version 0 in its type string.
            Assert.Equal("Name=\"Gadget\", ModelName=\"" + RealmModel + "\", ModelVersion=0", gadget.TypeString);
            Assert.Equal("Color,Fragile", Names(gadget));
        }

        [Fact]
        public void RunTimeDynamicTypeRejectsDuplicateUnknownAndDisallowedDefinitions()
        {
            Assert.NotNull(Metadata.Initializer);
            SpcfDynamicEntityType gadget = new SpcfDynamicEntityType("Gadget", true);
            gadget.Add(SpcfDynamicPropertyDefinition.CreateStringValuedDynamicPropertyDefinition("Color"));

            // A second Color is refused even with another value type, removing an unknown name
            // fails, and neither failure changes the definitions.
            Assert.Throws<SpcfDuplicatePropertyException>(() => gadget.Add(SpcfDynamicPropertyDefinition.CreateLongValuedDynamicPropertyDefinition("Color")));
            Assert.Throws<SpcfUndefinedPropertyException>(() => gadget.Remove("Size"));
            Assert.Equal("Color", Names(gadget));
            // WidgetTax is used as an extension of Widget elsewhere, and a dynamic type
            // specializing it is refused with a model constraint error.
            Assert.Throws<SpcfModelConstraintException>(() => new SpcfDynamicEntityType("Levy", typeof(WidgetTax), true));
        }

        [Fact]
        public void LoaderBuiltTypesAreAcceptedAsGlobalDynamicMetadata()
        {
            // An association relation to Widget, so the loaded type mixes a relation definition
            // with a plain String one.
            SpcfDynamicPropertyDefinition owner = EntityHelper.CreateRelationDynamicPropertyDefinition("Owner", Widget.TypeString, false,
                SpcfAbstractPropertyDefinition.DataEntityModelElement, SpcfAbstractPropertyDefinition.AssociationRelation,
                SpcfAbstractPropertyDefinition.UnidirectionalRelation, "Owner", 0, 1, null);
            SpcfDynamicEntityType gadget = Loaded("Gadget", "Crm", SpcfEntityNamesAndTypes.EntityTypeString, Text("Color"), owner);

            // The loader-built Gadget in the Crm model is passed as global dynamic metadata and is
            // found afterwards by name, model and version 0 without any realm set.
            SpcfMetadataInitializer initializer = new SpcfMetadataInitializer(new SpcfLogger("Tests", false), Metadata.StaticTypes(),
                List(gadget), null, null, null, false, null, 600000, 10, false);
            initializer.Initialize();

            SpcfDynamicEntityType found = initializer.GetDynamicEntityType("Gadget", "Crm", 0);
            Assert.Equal("Color,Owner", Names(found));
            Assert.True(Definition(found, "Owner").IsAssociation());
            // Each definition points back to the registered type as its defining type.
            Assert.Same(found, Definition(found, "Color").DefiningEntityType);
        }

        [Fact]
        public void CommittedUpdateRegistersTheTypeWithPositionsAndAnOlderCommitIsStale()
        {
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            IPrincipal principal = Thread.CurrentPrincipal;
            try
            {
                InRealm("J8");
                SpcfDynamicEntityType gadget = new SpcfDynamicEntityType("Gadget", true);
                Metadata.Saved(gadget.Add(SpcfDynamicPropertyDefinition.CreateStringValuedDynamicPropertyDefinition("Color")));
                Metadata.Saved(gadget);

                // Two updates of the same type each return a commit callback, and neither
                // registers anything until a commit succeeds.
                SpcfMetadataCommitCallback older = initializer.Update(List(gadget), List(gadget));
                SpcfMetadataCommitCallback newer = initializer.Update(List(gadget), List(gadget));
                Assert.Null(initializer.GetDynamicEntityType("Gadget"));
                // Committing the newer update registers a new type instance, whose Color has been
                // given a dynamic position.
                newer.OnSuccessfulCommitToPersistence();

                SpcfDynamicEntityType found = initializer.GetDynamicEntityType("Gadget");
                Assert.NotSame(gadget, found);
                Assert.True(Definition(found, "Color").HasDynamicPosition());
                // Once the newer callback has committed, the older one is stale and throws on
                // commit.
                Assert.Throws<SpcfStaleStateException>(() => older.OnSuccessfulCommitToPersistence());
            }
            finally
            {
                Thread.CurrentPrincipal = principal;
            }
        }

        [Fact]
        public void UpdateRejectsUnsavedTypesAndMixedRealmAndGlobalTypes()
        {
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            IPrincipal principal = Thread.CurrentPrincipal;
            try
            {
                InRealm("J8-Errors");
                SpcfDynamicEntityType unsaved = new SpcfDynamicEntityType("Gadget", true);
                SpcfDynamicEntityType global = Loaded("Gizmo", "Crm", SpcfEntityNamesAndTypes.EntityTypeString, Text("Shape"));
                SpcfDynamicEntityType realm = Loaded("Gizmo", RealmModel, SpcfEntityNamesAndTypes.EntityTypeString, Text("Shape"));

                // An unsaved type and a mix of realm and global types are each refused, and
                // afterwards nothing named Gadget is registered.
                Assert.Throws<SpcfInitializationFailureException>(() => initializer.Update(List(unsaved), List(unsaved)));
                Assert.Throws<SpcfInitializationFailureException>(() => initializer.Update(List(realm, global), List(realm, global)));
                Assert.Null(initializer.GetDynamicEntityType("Gadget"));
            }
            finally
            {
                Thread.CurrentPrincipal = principal;
            }
        }
    }
}
