namespace Mivinex.Validate
{
    /// <summary>
    /// Defines a validator that validates the text as mobile number via  a regular expression.
    /// </summary>
    public class MobileValidator : PatternValidator
    {
        /// <summary>
        /// Eleven digits with the first being 1; no spaces, dashes or country prefix.
        /// </summary>
        public const string MobilePattern = @"^1\d{10}$";

        public MobileValidator(string message = null)
            : base(MobilePattern, message ?? "手机号码格式错误")
        {
        }
    }
}
