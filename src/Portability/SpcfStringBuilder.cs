namespace Intuit.Jalrato.Foundations.Portability {
    using System;
    using System.Text;

    /// <summary>
    /// A mutable string whose Replace takes a start and an end index, the end not included.
    /// </summary>
    public sealed class SpcfStringBuilder {

        private readonly StringBuilder mBuilder;

        private SpcfStringBuilder(String initial)
        {
            mBuilder = new StringBuilder(initial);
        }

        public static SpcfStringBuilder CreateInstance()
        {
            return new SpcfStringBuilder("");
        }

        public static SpcfStringBuilder CreateInstance(String initial)
        {
            return new SpcfStringBuilder(initial);
        }

        public SpcfStringBuilder Append(String s)
        {
            mBuilder.Append(s);
            return this;
        }

        public char CharAt(int index)
        {
            return mBuilder[index];
        }

        /// <summary>
        /// Replaces the characters from start up to, but not including, end.
        /// </summary>
        public SpcfStringBuilder Replace(int start, int end, String replacement)
        {
            mBuilder.Remove(start, end - start).Insert(start, replacement);
            return this;
        }

        public override String ToString()
        {
            return mBuilder.ToString();
        }
    }
}
