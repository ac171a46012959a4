namespace Intuit.Jalrato.Foundations.Portability {

    /// <summary>
    /// Where an argument check fired; the default value stands for a method.
    /// </summary>
    public enum SpcfThrownByLocationEnum {
        CONSTRUCTOR = 1
    }
}
