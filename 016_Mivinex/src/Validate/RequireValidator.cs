/*
 * Fails only null or empty text.
 */
namespace Mivinex.Validate
{
    public class RequireValidator : CustomValidator
    {
        public RequireValidator(string message = null)
            : base(message)
        {
        }

        /// <summary>
        /// Overrides Validate itself, so neither a Validating delegate nor Check is used.
        /// </summary>
        public override ValidResult Validate(string text)
        {
            return new ValidResult { Success = !string.IsNullOrEmpty(text), Message = Message };
        }
    }
}
