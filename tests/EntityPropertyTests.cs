/*
 * Exercises entity property access against the shared metadata that Metadata.Initializer starts on
 * first use. It covers typed and named gets and sets on Widget, custom fields of a customized
 * type, and dynamic entities built from committed dynamic types. It also covers the change, read
 * and calculated-value paths of a property-logic delegate, loading states, identity and version
 * guards, and proxy-aware identity comparisons. Most tests first touch Metadata.Initializer,
 * directly, through Logic or through CommittedDynamicType, so the shared initializer and its
 * access bridge exist before any entity is made. The one SwitchableLogic instance is registered
 * once and reset by the Logic getter for each test that reads it.
 */
using System;
using System.Collections.Generic;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Xunit;
using static Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity.SpcfEntityEnumerations;

namespace Acme.Shop
{
    /// <summary>Known only to a private initializer in these tests; its Text is required.</summary>
    public class Note : SpcfEntity
    {
        /// <summary>
        /// The type string under which RequiredStaticPropertyRefusesNullAfterInitialization
        /// registers Note in its private initializer; Metadata.StaticTypes never includes Note, so
        /// the shared metadata does not know it.
        /// </summary>
        public const string TypeString = "AssemblyName=Acme.Shop, ModelNamespace=Acme, ModelName=Shop, TypeNamespace=, TypeName=Note";

        /// <summary>
        /// Property IDs bind the Note class to a property name, and Text is the only one declared.
        /// </summary>
        public sealed class NotePropertyId : SpcfPropertyId
        {
            public static readonly NotePropertyId Text = new NotePropertyId("Text");

            private NotePropertyId(string name) : base(typeof(Note), name) { }

            /// <summary>
            /// Every Note ID reports the same default, the string none, whereas Widget's IDs each
            /// carry their own default.
            /// </summary>
            public override object DefaultValue { get { return "none"; } }
        }
    }

    public class EntityPropertyTests
    {
        /// <summary>
        /// The process-wide property-logic delegate of these tests: its outcome for changes can
        /// be switched, it records what it is asked, and only entities that turn on delegated
        /// logic or have calculated properties ever reach it.
        /// </summary>
        private sealed class SwitchableLogic : ISpcfPropertyLogicDelegate
        {
            /// <summary>
            /// Returned only for Change accesses; the Logic getter resets it to Commit each time it
            /// is read.
            /// </summary>
            public SpcfPropertyProcessing Outcome = SpcfPropertyProcessing.Commit;
            /// <summary>
            /// When set, Execute throws it after the call has been recorded, so Calls still shows
            /// the refused access.
            /// </summary>
            public Exception Failure;
            /// <summary>
            /// One entry per Execute call, in call order; GetCalculatedValue adds nothing here.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public SpcfPropertyProcessing Execute(SpcfEntity owningEntity, SpcfPropertyAccess propertyAccess, SpcfAbstractPropertyDefinition abstractPropertyDefinition, object propertyValue)
            {
                // The enum is concatenated by its name, so changing Name to Kept is logged as
                // Change Name=Kept, the form DelegateCommitsAbandonsOrKeepsChangesPending compares
                // against.
                Calls.Add(propertyAccess + " " + abstractPropertyDefinition.Name + "=" + propertyValue);
                if (Failure != null)
                    throw Failure;
                // A Change access gets the switchable Outcome, and every other access, such as
                // Read, gets Continue.
                return propertyAccess == SpcfPropertyAccess.Change ? Outcome : SpcfPropertyProcessing.Continue;
            }

            public object GetCalculatedValue(SpcfEntity owningEntity, SpcfAbstractPropertyDefinition abstractPropertyDefinition)
            {
                // Only the calculated property of these tests: twice the entity's Size.
                if (abstractPropertyDefinition.Name != "DoubleSize")
                    return null;
                // The cast expects Size to hold a boxed int, so a Size of 4 gives 8.
                return 2 * (int)owningEntity.GetDynamicProperty("Size");
            }
        }

        /// <summary>
        /// Registration happens the first time any test reads Logic, and the assert demands that it
        /// succeed. Because a later registration returns false, this instance stays the
        /// process-wide delegate for the rest of the run.
        /// </summary>
        private static readonly Lazy<SwitchableLogic> sLogic = new Lazy<SwitchableLogic>(() =>
        {
            SwitchableLogic logic = new SwitchableLogic();
            Assert.True(EntityHelper.InitializePropertyLogicDelegate(logic));
            return logic;
        });

        /// <summary>
        /// Hands out the one registered delegate after clearing Outcome, Failure and Calls, so
        /// nothing set by an earlier test leaks into the next. A test should read it once and keep
        /// the reference, since every read resets the log.
        /// </summary>
        private static SwitchableLogic Logic
        {
            get
            {
                // Starts the shared metadata before the delegate is registered or used.
                Assert.NotNull(Metadata.Initializer);
                SwitchableLogic logic = sLogic.Value;
                logic.Outcome = SpcfPropertyProcessing.Commit;
                logic.Failure = null;
                logic.Calls.Clear();
                return logic;
            }
        }

        /// <summary>
        /// A freestanding dynamic type saved and committed the way a caller registers one, then
        /// found again by name.
        /// </summary>
        private static SpcfDynamicEntityType CommittedDynamicType(string name, params SpcfDynamicPropertyDefinition[] definitions)
        {
            Assert.NotNull(Metadata.Initializer);
            SpcfDynamicEntityType type = new SpcfDynamicEntityType(name, true);
            foreach (SpcfDynamicPropertyDefinition definition in definitions)
                type.Add(Metadata.Saved(definition));
            Metadata.Commit(type);
            // Tests use the type the initializer finds by name rather than the local object; a
            // null here means the commit did not register it.
            return Metadata.Initializer.GetDynamicEntityType(name);
        }

        /// <summary>
        /// Name is set by property ID and by indexer and Count by name, and each value must read
        /// back through the other routes. PropertyChanged fires once per set in order, even for a
        /// repeated property, giving Name, Count, Name.
        /// </summary>
        [Fact]
        public void WidgetValuesSetByIdNameOrIndexerAreReadBackTrackedAndNotified()
        {
            Assert.NotNull(Metadata.Initializer);
            Widget widget = new Widget();
            List<string> changed = new List<string>();
            widget.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // A fresh Widget starts with no property set and is not dirty.
            Assert.False(widget.EntityInfo.IsPropertySet(Widget.WidgetPropertyId.Name));
            Assert.False(widget.EntityInfo.IsDirty());

            widget.SetProperty(Widget.WidgetPropertyId.Name, "Sprocket");
            widget.SetProperty("Count", 7);
            Assert.Equal("Sprocket", widget["Name"]);
            Assert.Equal(7, widget.GetProperty(Widget.WidgetPropertyId.Count));
            widget["Name"] = "Gear";
            Assert.Equal("Gear", widget.GetProperty("Name"));

            Assert.True(widget.EntityInfo.IsPropertySet(Widget.WidgetPropertyId.Name));
            Assert.True(widget.EntityInfo.IsPropertySet("Count"));
            Assert.True(widget.EntityInfo.IsDirty());
            Assert.Equal(new[] { "Name", "Count", "Name" }, changed);
        }

        /// <summary>
        /// Name is refused as the int 5 and as an 11-character string against its length of 10.
        /// Count is refused at 101 and -1, outside its 0 to 100 bounds, and as the long 5L although
        /// that value is in range. An unknown name fails on read and on write, and the closing
        /// IsDirty check shows that no refused set stored anything.
        /// </summary>
        [Fact]
        public void WidgetRefusesWrongTypeTooLongOutOfBoundsAndUnknownNames()
        {
            Assert.NotNull(Metadata.Initializer);
            Widget widget = new Widget();
            Assert.Throws<SpcfTypeMismatchException>(() => widget.SetProperty(Widget.WidgetPropertyId.Name, 5));
            Assert.Throws<SpcfModelConstraintException>(() => widget.SetProperty(Widget.WidgetPropertyId.Name, "Eleven char"));
            Assert.Throws<SpcfArgumentOutOfRangeException>(() => widget.SetProperty(Widget.WidgetPropertyId.Count, 101));
            Assert.Throws<SpcfArgumentOutOfRangeException>(() => widget["Count"] = -1);
            Assert.Throws<SpcfTypeMismatchException>(() => widget.SetProperty("Count", 5L));
            Assert.Throws<SpcfUndefinedPropertyException>(() => widget.GetProperty("Colour"));
            Assert.Throws<SpcfUndefinedPropertyException>(() => widget["Colour"] = "red");
            Assert.False(widget.EntityInfo.IsDirty());
        }

        /// <summary>
        /// Adds a string custom field Note of length 5 to Widget through a customization committed
        /// as the realm's dynamic type. The field must be reachable both as a custom field and as
        /// the property cust_Note, be tracked as set, and keep its limit: toolong has 7 characters.
        /// </summary>
        [Fact]
        public void CustomFieldsOfACustomizedTypeAreStoredBesideItsProperties()
        {
            Assert.NotNull(Metadata.Initializer);
            SpcfDynamicEntityType customization = SpcfDynamicEntityType.Customize(typeof(Widget));
            customization.Add(Metadata.Saved(SpcfDynamicPropertyDefinition.CreateStringValuedDynamicPropertyDefinition("Note", false, 5, null)));
            Metadata.Commit(customization);

            Widget widget = new Widget();
            widget.SetCustomField("Note", "abc");
            // A regular property set after the custom field leaves the field's value in place, as
            // the reads below show.
            widget.SetProperty(Widget.WidgetPropertyId.Name, "n");
            Assert.Equal("abc", widget.GetCustomField("Note"));
            Assert.Equal("abc", widget.GetProperty("cust_Note"));
            Assert.True(widget.EntityInfo.IsPropertySet("cust_Note"));
            Assert.Throws<SpcfModelConstraintException>(() => widget.SetCustomField("Note", "toolong"));
        }

        /// <summary>
        /// Color allows 8 characters and Size 1 to 9. An SpcfEntity built from the committed type
        /// stores its values under the dyn_ prefix, so GetProperty with dyn_Size sees what
        /// SetDynamicProperty with Size wrote.
        /// </summary>
        [Fact]
        public void DynamicEntityStoresItsTypesPropertiesAndRefusesUnknownOnes()
        {
            SpcfDynamicEntityType gadget = CommittedDynamicType("PropertyGadget",
                SpcfDynamicPropertyDefinition.CreateStringValuedDynamicPropertyDefinition("Color", false, 8, null),
                SpcfDynamicPropertyDefinition.CreateIntegerValuedDynamicPropertyDefinition("Size", false, "1", "9", null));
            Assert.NotNull(gadget);

            SpcfEntity entity = new SpcfEntity(gadget);
            entity.SetDynamicProperty("Color", "red");
            entity.SetDynamicProperty("Size", 3);
            Assert.Equal("red", entity.GetDynamicProperty("Color"));
            Assert.Equal(3, entity.GetProperty("dyn_Size"));
            Assert.True(entity.EntityInfo.IsPropertySet("dyn_Color"));
            Assert.True(entity.EntityInfo.IsDirty());

            // ultraviolet has 11 characters against Color's limit of 8, and 10 is one past Size's
            // maximum of 9.
            Assert.Throws<SpcfModelConstraintException>(() => entity.SetDynamicProperty("Color", "ultraviolet"));
            Assert.Throws<SpcfArgumentOutOfRangeException>(() => entity.SetDynamicProperty("Size", 10));
            Assert.Throws<SpcfUndefinedPropertyException>(() => entity.SetDynamicProperty("Weight", 1));
        }

        /// <summary>
        /// The definition is created with true as its second argument, and the test expects that to
        /// make Text refuse null once the type is committed.
        /// </summary>
        [Fact]
        public void RequiredDynamicPropertyRefusesNullAfterCommit()
        {
            SpcfDynamicEntityType type = CommittedDynamicType("PropertyLabel",
                SpcfDynamicPropertyDefinition.CreateStringValuedDynamicPropertyDefinition("Text", true, 20, null));
            SpcfEntity entity = new SpcfEntity(type);
            Assert.Throws<SpcfModelConstraintException>(() => entity.SetDynamicProperty("Text", null));
        }

        /// <summary>
        /// Builds a private initializer holding only the root and Note, whose Text definition is
        /// created required, and checks the constraint on the initialized definition itself rather
        /// than through an entity. Committing property IDs is passed as false here, unlike
        /// Metadata.Start.
        /// </summary>
        [Fact]
        public void RequiredStaticPropertyRefusesNullAfterInitialization()
        {
            SpcfArrayList<SpcfEntityType> types = new SpcfArrayList<SpcfEntityType>();
            // Only item 0 of the library's model, the root, is taken, and the other metamodel
            // types are left out.
            types.Add(Metadata.StaticTypes().GetItem(0));
            types.Add(Metadata.Type(EntityHelper.CreateEntityType(Note.TypeString, SpcfEntityNamesAndTypes.EntityTypeString, null, false, false, false, false),
                EntityHelper.CreatePropertyDefinition("Text", "String", null, true, false, true, 20, null, null, null, 0, 0, null)));
            SpcfMetadataInitializer initializer = Metadata.NewInitializer(types, false);
            initializer.Initialize();
            SpcfAbstractPropertyDefinition text = initializer.GetEntityType(typeof(Note)).FindPropertyDefinitionInClosure("Text");
            Assert.Throws<SpcfModelConstraintException>(() => text.AssertValidValue(null));
        }

        /// <summary>
        /// With delegated logic on, every set first asks the delegate what to do with the new
        /// value.
        /// </summary>
        [Fact]
        public void DelegateCommitsAbandonsOrKeepsChangesPending()
        {
            SwitchableLogic logic = Logic;
            Widget widget = new Widget();
            widget.ExecuteDelegatedPropertyLogic = true;

            widget.SetProperty(Widget.WidgetPropertyId.Name, "Kept");
            Assert.Equal("Kept", widget.GetProperty(Widget.WidgetPropertyId.Name));
            // The read also reaches the delegate, as a Read access after the change, and Calls
            // holds nothing older because the Logic getter cleared it.
            Assert.Equal(new[] { "Change Name=Kept", "Read Name=Kept" }, logic.Calls);

            // With Abandon, the new value is dropped and Kept stays.
            logic.Outcome = SpcfPropertyProcessing.Abandon;
            widget.SetProperty(Widget.WidgetPropertyId.Name, "Dropped");
            Assert.Equal("Kept", widget.GetProperty(Widget.WidgetPropertyId.Name));

            // With Continue, the new value stays pending: it reads back while delegated logic is
            // on, but once logic is switched off the read returns the last committed value, Kept.
            logic.Outcome = SpcfPropertyProcessing.Continue;
            widget.SetProperty(Widget.WidgetPropertyId.Name, "Pending");
            Assert.Equal("Pending", widget.GetProperty(Widget.WidgetPropertyId.Name));
            EntityHelper.SetExecuteDelegatedPropertyLogic(widget, false);
            Assert.Equal("Kept", widget.GetProperty(Widget.WidgetPropertyId.Name));
        }

        /// <summary>
        /// Logic is read only to start the metadata, register the delegate and reset it. DoubleSize
        /// carries the expression Size * 2, and the delegate computes the same doubling, so a Size
        /// of 4 reads back 8 while any direct set is refused.
        /// </summary>
        [Fact]
        public void CalculatedPropertyIsReadFromTheDelegateAndCannotBeSet()
        {
            Assert.NotNull(Logic);
            SpcfDynamicEntityType type = CommittedDynamicType("PropertyBox",
                SpcfDynamicPropertyDefinition.CreateIntegerValuedDynamicPropertyDefinition("Size"),
                EntityHelper.CreateNonRelationDynamicPropertyDefinition("DoubleSize", "Integer", false, true, false, 0, null, null, null, 0, 0, "Size * 2", null));
            SpcfEntity box = new SpcfEntity(type);
            box.SetDynamicProperty("Size", 4);
            Assert.Equal(8, box.GetDynamicProperty("DoubleSize"));
            Assert.Throws<SpcfMetamodelConstraintException>(() => box.SetDynamicProperty("DoubleSize", 1));
        }

        /// <summary>
        /// A throwing delegate turns the set into SpcfDelegatedLogicException and leaves the old
        /// value.
        /// </summary>
        [Fact]
        public void FailingDelegateDropsTheChangeAndOnlyTheFirstDelegateIsTaken()
        {
            SwitchableLogic logic = Logic;
            Widget widget = new Widget();
            widget.ExecuteDelegatedPropertyLogic = true;
            widget.SetProperty(Widget.WidgetPropertyId.Name, "Kept");

            logic.Failure = new InvalidOperationException("rule broken");
            Assert.Throws<SpcfDelegatedLogicException>(() => widget.SetProperty(Widget.WidgetPropertyId.Name, "Refused"));
            // Failure is cleared before the read because reads also call Execute, which would
            // throw as well.
            logic.Failure = null;
            Assert.Equal("Kept", widget.GetProperty(Widget.WidgetPropertyId.Name));

            // Registration is first-come only: this fresh instance is refused and the first one
            // stays installed, which is what lets sLogic share one instance for the whole run. A
            // null delegate is refused outright.
            Assert.False(EntityHelper.InitializePropertyLogicDelegate(new SwitchableLogic()));
            Assert.Same(logic, SpcfEntityInfo.PropertyLogicDelegate);
            Assert.Throws<SpcfArgumentNullException>(() => EntityHelper.InitializePropertyLogicDelegate(null));
        }

        /// <summary>
        /// Values written while loading count as loaded data, not changes. After DoSetWasLoaded the
        /// widget is clean and not new, and Name counts as set only in the DuringLoad tracking
        /// mode, until an ordinary set marks it dirty and set.
        /// </summary>
        [Fact]
        public void LoadedValuesAreCleanAndNotNewAndPartialLoadsGuardSkippedProperties()
        {
            Assert.NotNull(Metadata.Initializer);
            SpcfUniqueId id = SpcfUniqueId.GenerateRandomUniqueId();
            Widget widget = new Widget();
            // Loading is started before any value or identity is written, and the loaded mark
            // comes last, after Id and Version.
            EntityHelper.DoSetIsLoading(widget);
            widget.SetProperty(Widget.WidgetPropertyId.Name, "Loaded");
            EntityHelper.SetId(widget, id);
            EntityHelper.SetVersion(widget, 3);
            EntityHelper.DoSetWasLoaded(widget);

            Assert.False(widget.EntityInfo.IsDirty());
            Assert.False(widget.EntityInfo.IsNew());
            Assert.True(widget.EntityInfo.WasLoaded());
            Assert.Equal(id, widget.Id);
            Assert.Equal(3L, widget.Version);
            Assert.False(widget.EntityInfo.IsPropertySet(Widget.WidgetPropertyId.Name));
            Assert.True(widget.EntityInfo.IsPropertySet(Widget.WidgetPropertyId.Name, SpcfPropertySetTrackingMode.DuringLoad));
            Assert.Equal("Loaded", widget.GetProperty(Widget.WidgetPropertyId.Name));
            widget.SetProperty(Widget.WidgetPropertyId.Name, "Changed");
            Assert.True(widget.EntityInfo.IsDirty());
            Assert.True(widget.EntityInfo.IsPropertySet(Widget.WidgetPropertyId.Name));

            // The partial load writes only Name, so Count, which was never loaded, throws
            // SpcfPartialLoadException on read and on write.
            Widget partial = new Widget();
            EntityHelper.DoSetIsLoading(partial);
            partial.SetProperty(Widget.WidgetPropertyId.Name, "Part");
            EntityHelper.SetId(partial, SpcfUniqueId.GenerateRandomUniqueId());
            EntityHelper.SetVersion(partial, 0);
            EntityHelper.DoSetWasPartiallyLoaded(partial);
            Assert.True(partial.EntityInfo.WasPartiallyLoaded());
            Assert.Equal("Part", partial.GetProperty(Widget.WidgetPropertyId.Name));
            Assert.Throws<SpcfPartialLoadException>(() => partial.GetProperty(Widget.WidgetPropertyId.Count));
            Assert.Throws<SpcfPartialLoadException>(() => partial.SetProperty("Count", 1));
        }

        /// <summary>
        /// Once loaded, the id cannot be replaced or cleared, and the version cannot move back from
        /// 3 to 2. DoSetIsLoading also refuses a null entity.
        /// </summary>
        [Fact]
        public void LoadedIdentityCannotBeChangedOrMovedBackAfterLoading()
        {
            Assert.NotNull(Metadata.Initializer);
            Widget widget = new Widget();
            EntityHelper.DoSetIsLoading(widget);
            EntityHelper.SetId(widget, SpcfUniqueId.GenerateRandomUniqueId());
            EntityHelper.SetVersion(widget, 3);
            EntityHelper.DoSetWasLoaded(widget);

            Assert.Throws<SpcfPropertyAlreadySetException>(() => EntityHelper.SetId(widget, SpcfUniqueId.GenerateRandomUniqueId()));
            Assert.Throws<SpcfArgumentNullException>(() => EntityHelper.SetId(widget, null));
            Assert.Throws<SpcfArgumentOutOfRangeException>(() => EntityHelper.SetVersion(widget, 2));
            Assert.Throws<SpcfArgumentNullException>(() => EntityHelper.DoSetIsLoading(null));
        }

        /// <summary>
        /// Both widgets carry the same id and version 3, but proxy is registered as uninitialized.
        /// IsSameId still answers true, while IsSameVersion answers false instead of loading the
        /// proxy to read its version.
        /// </summary>
        [Fact]
        public void IdentityComparisonsWithAnUninitializedProxyDoNotLoadIt()
        {
            Assert.NotNull(Metadata.Initializer);
            SpcfUniqueId id = SpcfUniqueId.GenerateRandomUniqueId();
            Widget widget = new Widget();
            Widget proxy = new Widget();
            foreach (Widget each in new[] { widget, proxy })
            {
                EntityHelper.SetId(each, id);
                EntityHelper.SetVersion(each, 3);
            }
            ProxyInfo.Uninitialized.Add(proxy);
            try
            {
                Assert.True(widget.EntityInfo.IsSameId(proxy));
                Assert.False(widget.EntityInfo.IsSameVersion(proxy));
            }
            finally
            {
                // The proxy is removed from the static set even on failure, so later tests see it
                // as initialized.
                ProxyInfo.Uninitialized.Remove(proxy);
            }
        }
    }
}
