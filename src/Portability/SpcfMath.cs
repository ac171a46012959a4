namespace Intuit.Jalrato.Foundations.Portability {
    using System;

    /// <summary>
    /// Arithmetic helpers.
    /// </summary>
    public static class SpcfMath {

        /// <summary>
        /// A random number from 0 up to, but not including, the given maximum.
        /// </summary>
        public static int RandomInt(int exclusiveMax)
        {
            return Random.Shared.Next(exclusiveMax);
        }
    }
}
