namespace Mivinex.Validate
{
    /// <summary>
    /// Defines a validator that validates the text as username via  a regular expression.
    /// </summary>
    public class UserNameValidator : PatternValidator
    {
        /// <summary>
        /// 6 to 12 characters: a letter or underscore, then 5 to 11 letters, digits or underscores.
        /// </summary>
        public const string UserNamePattern = @"^[a-zA-Z_]{1}[a-zA-Z0-9_]{5,11}$";

        public UserNameValidator(string message = null)
            : base(UserNamePattern, message ?? "用户名格式错误")
        {
        }
    }
}
