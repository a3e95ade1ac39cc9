/*
 * Holds a username and an id as plain settable strings.
 */
namespace Mivinex.Models.GeneralModels
{
    public class MPassport
    {
        public string username { get; set; }
        public string id { get; set; }
    }
}
