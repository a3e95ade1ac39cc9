/*
 * Registration arguments: name, type, phone, mobile, contact, email, password, description and
 * status, all plain settable strings with no checks applied.
 */
namespace Mivinex.Models.GeneralArguments
{
    public class ARegister
    {
        public string name { get; set; }
        public string  type { get; set; }
         
        public string phone { get; set; }
        public string mobile { get; set; }
        public string contact { get; set; }
        public string email { get; set; }
        public string password { get; set; }
         
        public string description { get; set; }
        public string status { get; set; }
      
    }
}
