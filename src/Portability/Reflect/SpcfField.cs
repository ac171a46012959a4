using System.Reflection;

namespace Intuit.Jalrato.Foundations.Portability.Reflect
{
    /// <summary>
    /// Portable wrapper over a field of a class (see SpcfClass.DeclaredFields).
    /// </summary>
    public class SpcfField
    {
        private readonly FieldInfo mField;

        internal SpcfField(FieldInfo field)
        {
            mField = field;
        }

        /// <summary>
        /// The declared type of the field.
        /// </summary>
        public SpcfClass FieldType
        {
            get { return SpcfClass.CreateInstance(mField.FieldType); }
        }

        /// <summary>
        /// Reads the field on the target object; pass null for a static field.
        /// </summary>
        public object GetValue(object target)
        {
            return mField.GetValue(target);
        }
    }
}
