namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util {

    /// <summary>
    /// Marks a property ID whose property is a dynamic property (a Custom Field or a dynamic
    /// specialization property), stored by position in the dynamic values.
    /// </summary>
    public interface ISpcfBasicDynamicPropertyId {
    }
}
