namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// A globally unique identifier with value equality and ordering.
    /// </summary>
    public sealed class SpcfUniqueId : IComparable<SpcfUniqueId> {

        private readonly Guid mValue;

        private SpcfUniqueId(Guid value)
        {
            mValue = value;
        }

        /// <summary>
        /// A new random identifier.
        /// </summary>
        public static SpcfUniqueId GenerateRandomUniqueId()
        {
            return new SpcfUniqueId(Guid.NewGuid());
        }

        /// <summary>
        /// The identifier as 32 hexadecimal digits in five groups separated by hyphens.
        /// </summary>
        public String StandardFormatString {
            get { return mValue.ToString("D"); }
        }

        public int CompareTo(SpcfUniqueId other)
        {
            return other == null ? 1 : mValue.CompareTo(other.mValue);
        }

        public override bool Equals(Object obj)
        {
            SpcfUniqueId other = obj as SpcfUniqueId;
            return other != null && mValue == other.mValue;
        }

        public override int GetHashCode()
        {
            return mValue.GetHashCode();
        }

        public override String ToString()
        {
            return StandardFormatString;
        }
    }
}
