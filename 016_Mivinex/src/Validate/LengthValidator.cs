/*
 * Passes empty text, or text whose length lies within the inclusive bounds; with bounds 2 and 4,
 * "abc" passes and "abcde" fails.
 */
namespace Mivinex.Validate
{
    public class LengthValidator : CustomValidator
    {
        public LengthValidator(int minLen, int maxLen, string message = null)
            : base(message)
        {
            MinLength = minLen;
            MaxLength = maxLen;
        }

        public override bool Check(string text)
        {
            return string.IsNullOrEmpty(text) || (MinLength <= text.Length && text.Length <= MaxLength);
        }

        public int MinLength { get; set; }

        public int MaxLength { get; set; }
    }
}
