namespace Intuit.Jalrato.Foundations.Portability.Annotations.Serialization {
    using System;

    /// <summary>
    /// Marks a property or accessor that the XML binder leaves out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SpcfXmlBinderExcludeElementAttribute : Attribute {
    }
}
