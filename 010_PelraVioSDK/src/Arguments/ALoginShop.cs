/*
 * Carries the email, password and name used to log in a shop as notifying properties; each setter
 * stores the value unchanged and raises PropertyChanged with its own name, so a bound form sees
 * every edit.
 */
namespace PelraVio.SDK.Arguments
{
    public class ALoginShop : KKNotifyPropertyChanged
    {
        private string _email;
        public string email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("email");
            }
        }
        private string _password;
        public string password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("password");
            }
        }
        private string _name;
        public string name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("name");
            }
        }
        
    }
}
