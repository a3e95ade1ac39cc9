/*
 * Serves as the base validator. Validate starts from success, always copies Message into the
 * result, and then lets a Validating delegate decide if one is set. Otherwise it passes empty text
 * and sends non-empty text to the overridable Check.
 */
namespace Mivinex.Validate
{
    public class CustomValidator : IValidator
    {
        public CustomValidator(string message = null)
        {
            Message = message;
        }

        public CustomValidator(ValidatingHandler validating, string message = null)
        {
            Message = message;
            Validating = validating;
        }

        public virtual ValidResult Validate(string text)
        {
            var result = new ValidResult();
            result.Success = true;
            result.Message = Message;

            if (Validating != null)
            {
                // When a delegate is set, it alone decides the result and Check is never called.
                Validating(text, result);
            }
            else if (!string.IsNullOrEmpty(text))
            {
                result.Success = Check(text);
            }

            return result;
        }

        public virtual bool Check(string text)
        {
            // Without an override or a delegate, every non-empty text fails.
            return false;
        }

        public string Message { get; set; }

        public ValidatingHandler Validating { get; set; }
    }
}
