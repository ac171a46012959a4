/*
 * Checks that Metadata.Initializer finished without error and that the SpcfEntityInfo metadata
 * delegate is set, then uses a Widget to show that properties round-trip.
 */
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Xunit;

namespace Acme.Shop
{
    public class StartTests
    {
        [Fact]
        public void InitializedMetadataReachesEntitiesThroughTheBridge()
        {
            SpcfMetadataInitializer initializer = Metadata.Initializer;
            Assert.True(initializer.IsMetadataInitialized());
            Assert.False(initializer.WasError());
            Assert.True(SpcfEntityInfo.IsMetadataAccessDelegateSet());

            Widget widget = new Widget();
            widget.SetProperty(Widget.WidgetPropertyId.Name, "Sprocket");
            Assert.Equal("Sprocket", widget.GetProperty(Widget.WidgetPropertyId.Name));
            // Count was never set, so it reads back as 0.
            Assert.Equal(0, widget.GetProperty(Widget.WidgetPropertyId.Count));
            // Names not defined on Widget are refused instead of being added.
            Assert.Throws<SpcfUndefinedPropertyException>(() => widget.SetProperty("Colour", "red"));
        }
    }
}
