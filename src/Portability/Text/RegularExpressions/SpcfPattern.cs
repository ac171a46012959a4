namespace Intuit.Jalrato.Foundations.Portability.Text.RegularExpressions {
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A compiled regular expression.
    /// </summary>
    public sealed class SpcfPattern {

        private readonly Regex mRegex;

        private SpcfPattern(Regex regex)
        {
            mRegex = regex;
        }

        /// <summary>
        /// Compiles the expression; throws SpcfPatternSyntaxException if it is not valid.
        /// </summary>
        public static SpcfPattern CreateInstance(String regex)
        {
            try
            {
                return new SpcfPattern(new Regex(regex, RegexOptions.CultureInvariant));
            }
            catch (ArgumentException e)
            {
                throw new SpcfPatternSyntaxException("'" + regex + "' is not a valid regular expression: " + e.Message, e);
            }
        }

        /// <summary>
        /// A matcher of this pattern against the input.
        /// </summary>
        public SpcfMatcher Matcher(String input)
        {
            return new SpcfMatcher(mRegex, input);
        }

        /// <summary>
        /// The source text of the expression.
        /// </summary>
        public String Regex {
            get { return mRegex.ToString(); }
        }

        public override String ToString()
        {
            return Regex;
        }
    }

    /// <summary>
    /// Finds the matches of a pattern in one input.
    /// </summary>
    public sealed class SpcfMatcher {

        private readonly Regex mRegex;
        private readonly String mInput;
        private Match mLast;

        internal SpcfMatcher(Regex regex, String input)
        {
            mRegex = regex;
            mInput = input;
        }

        /// <summary>
        /// Looks for the next match anywhere in the input, after the previous one; true if one
        /// was found.
        /// </summary>
        public bool Find()
        {
            mLast = mLast == null ? mRegex.Match(mInput) : mLast.NextMatch();
            return mLast.Success;
        }
    }
}
