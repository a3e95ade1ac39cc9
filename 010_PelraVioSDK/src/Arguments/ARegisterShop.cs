/*
 * Gathers the fields for registering a shop (name, type, area, phone, mobile, contact, email,
 * password, description, status and package) as properties. Each of these stores its value as
 * given and raises PropertyChanged on every set. channel and level are plain auto-properties, so
 * assigning them notifies no listener. No field is checked here, and empty or null values pass
 * through unchanged.
 */
namespace PelraVio.SDK.Arguments
{
    public class ARegisterShop : KKNotifyPropertyChanged
    {
        /// <summary>
        /// The backing fields are declared together in one block, while the public properties below
        /// list area first; the declaration order has no effect on binding or notification.
        /// </summary>
        private string _name;
        private string _type;
        private string _area;
        private string _phone;
        private string _mobile;
        private string _contact;
        private string _email;
        private string _password;

        private string _description;
        private string _status;
        public string area
        {
            get { return _area; }
            set
            {
                _area = value;
                OnPropertyChanged("area");
            }
        }
        public string name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("name");
            }
        }
        public string type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("type");
            }
        }
        public string phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                OnPropertyChanged("phone");
            }
        }
        public string mobile
        {
            get { return _mobile; }
            set
            {
                _mobile = value;
                OnPropertyChanged("mobile");
            }
        }
        public string contact
        {
            get { return _contact; }
            set
            {
                _contact = value;
                OnPropertyChanged("contact");
            }
        }
        public string email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("email");
            }
        }
        /// <summary>
        /// The password is stored exactly as given, with no transformation, like every other string
        /// here.
        /// </summary>
        public string password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("password");
            }
        }
        public string description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("description");
            }
        }
        public string status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("status");
            }
        }

        private string _package;
        public string package
        {
            get { return _package; }
            set
            {
                _package = value;
                OnPropertyChanged("package");
            }
        }
        /// <summary>
        /// Unlike every other member, channel and level have no backing field and no
        /// OnPropertyChanged call, so a view bound to them will not refresh when code changes them
        /// after binding.
        /// </summary>
        public string channel { get; set; }
        public string level { get; set; }
    }
}
