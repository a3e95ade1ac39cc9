/*
 * With this pattern "010-12345678" passes, since "010-" fills one group and eight digits follow.
 */
namespace Mivinex.Validate
{
    public class PhoneValidator : PatternValidator
    {
        public const string PhonePattern = @"^(\d{1,4}\-?){0,2}\d{7,8}$";

        public PhoneValidator(string message = null)
            : base(PhonePattern, message ?? "电话号码格式错误")
        {
        }
    }
}
