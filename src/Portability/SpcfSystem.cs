namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// Facts about the running platform.
    /// </summary>
    public static class SpcfSystem {

        /// <summary>
        /// Boxes a value of a type parameter, so that it can be cast to any reference type.
        /// </summary>
        public static Object CastToObject<T>(T value)
        {
            return value;
        }

        /// <summary>
        /// False: this is the .NET platform.
        /// </summary>
        public static bool IsJavaPlatform()
        {
            return false;
        }

        /// <summary>
        /// Bytes currently allocated on the managed heap.
        /// </summary>
        public static long MemoryAllocated {
            get { return GC.GetTotalMemory(false); }
        }

        /// <summary>
        /// The platform's line separator.
        /// </summary>
        public static String NewLine {
            get { return Environment.NewLine; }
        }
    }
}
