/*
 * Passes empty text, or text that DateTime.TryParse accepts under the current culture.
 */
using System;

namespace Mivinex.Validate
{
    public class DateValidator : CustomValidator
    {
        public DateValidator(string message = null) : base(message) { }

        public override bool Check(string text)
        {
            DateTime dateTime;

            return string.IsNullOrEmpty(text) || DateTime.TryParse(text, out dateTime);
        }
    }
}
