/*
 * Holds an SMS: its action, the receiving mobile numbers as an array, and the text.
 */
namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 短信
    /// </summary>
    public class MSMS
    {
        public string _id { get; set; }
        public string action { get; set; }
        public string[] mobile { get; set; }
        public string message { get; set; }
    }
}
