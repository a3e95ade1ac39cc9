/*
 * Accepts text only when it equals the string returned by the delegate, which is called at the
 * time of each check.
 */
namespace Mivinex.Validate
{
    public class CompareValidator : CustomValidator
    {
        public delegate string NeedCompareValueHandler();
        public CompareValidator(NeedCompareValueHandler needCompareValue, string message = null)
            : base(message)
        {
            NeedCompareValue = needCompareValue;
        }

        public NeedCompareValueHandler NeedCompareValue { get; set; }

        public override bool Check(string text)
        {
            // Uses ordinal string equality, and a null delegate throws NullReferenceException.
            return NeedCompareValue() == text;
        }
    }
}
