/*
 * Holds an email and password pair as login arguments.
 */
namespace Mivinex.Models.GeneralArguments
{
    public class ALogin
    {
        public string email { get; set; }
        public string password { get; set; }
    }
}
