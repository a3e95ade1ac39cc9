namespace Mivinex.Validate
{
    /// <summary>
    /// Checks one text value of a form field.
    /// </summary>
    public interface IValidator
    {
        ValidResult Validate(string text);

        string Message { get; set; }
    }

    /// <summary>
    /// A custom rule: sets result.Success (and may change result.Message) for the text.
    /// </summary>
    public delegate void ValidatingHandler(string text, ValidResult result);
}
