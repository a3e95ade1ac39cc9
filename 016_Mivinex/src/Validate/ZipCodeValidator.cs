/*
 * Requires exactly six digits, and empty text still passes through PatternValidator.Check.
 */
namespace Mivinex.Validate
{
    public class ZipCodeValidator : PatternValidator
    {
        public const string ZipCodePattern = @"^\d{6}$";

        public ZipCodeValidator(string message = null)
            : base(ZipCodePattern, message ?? "邮政编码格式错误")
        {
        }
    }
}
