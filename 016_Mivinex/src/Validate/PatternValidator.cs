using System.Text.RegularExpressions;

namespace Mivinex.Validate
{
    /// <summary>
    /// Defines an expression that validates the text is match the specified pattern expression.
    /// </summary>
    public class PatternValidator : CustomValidator
    {
        /// <summary>
        /// Built once from Pattern in the constructor; setting Pattern later does not change what
        /// Check matches.
        /// </summary>
        protected Regex _regex;

        public PatternValidator(string pattern, string message = null)
            : this(pattern, RegexOptions.None, message)
        {
        }

        /// <summary>
        /// Creates a PatternValidator object with the specified pattern.
        /// </summary>
        /// <param name="pattern">The regular expression to validate the text with.</param>
        public PatternValidator(string pattern, RegexOptions option, string message = null)
            : base(message)
        {
            Pattern = pattern;
            // An invalid pattern throws ArgumentException here, at construction.
            _regex = new Regex(Pattern, option);
        }

        /// <summary>
        /// Gets or sets the regular expression to validate the text with.
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// Checks whether the text is matches the pattern or not.
        /// </summary>
        /// <param name="text">The string to validate.</param>
        /// <returns>true if the text is valid, otherwise false.</returns>
        public override bool Check(string text)
        {
            // The pattern is not anchored for you: without ^ and $ a match anywhere in the text
            // passes. Empty text always passes.
            return string.IsNullOrEmpty(text) || _regex.IsMatch(text);
        }
    }
}
