/*
 * Passes empty text and integers within the inclusive bounds.
 */
namespace Mivinex.Validate
{
    public class RangeValidator : CustomValidator
    {
        public RangeValidator(int minValue, int maxValue, string message = null)
            : base(message)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override bool Check(string text)
        {
            if (string.IsNullOrEmpty(text))
                return true;
            int val;
            // With bounds 1 and 10, "10" passes, while "1.5" and "11" fail.
            return int.TryParse(text, out val) && (MinValue <= val && val <= MaxValue);
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }
    }
}
