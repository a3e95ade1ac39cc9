/*
 * Holds the success flag and message that a validator returns.
 */
namespace Mivinex.Validate
{
    public class ValidResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
