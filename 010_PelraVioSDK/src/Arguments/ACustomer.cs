/*
 * Holds one customer's contact details as bindable string properties. These are the customer's own
 * number, name and contacts, three more contact sets under the boy_, girl_ and parent_ prefixes,
 * child details under baby_, and app_name/app_title. Every setter stores the value and then calls
 * the inherited OnPropertyChanged with the property's own name, so listeners such as data bindings
 * see each assignment. The class also implements IDataErrorInfo, but both of its members return
 * null, so it never reports a validation error.
 */
namespace PelraVio.SDK.Arguments
{
    public class ACustomer : KKNotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
    {
        private string _customerno;
        /// <summary>
        /// customerno starts null, like every property here, until something assigns it; nothing in
        /// this class generates it or checks it.
        /// </summary>
        public string customerno
        {
            get { return _customerno; }
            set
            {
                // The value is stored without trimming or validation, and the event fires on every
                // set, even when the new value equals the old one.
                _customerno = value;
                // The literal must match the property name exactly, because listeners that filter
                // by property name would otherwise never see the change and no error would be
                // raised.
                OnPropertyChanged("customerno");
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
        private string _mobile;
        public string mobile
        {
            get { return _mobile; }
            set
            {
                _mobile = value;
                OnPropertyChanged("mobile");
            }
        }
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
        private string _qq;
        public string qq
        {
            get { return _qq; }
            set
            {
                _qq = value;
                OnPropertyChanged("qq");
            }
        }
        /// <summary>
        /// The boy_, girl_ and parent_ groups each repeat name, mobile, email and qq as independent
        /// values; nothing copies values between these groups or from the customer's own fields.
        /// </summary>
        private string _boy_name;
        public string boy_name
        {
            get { return _boy_name; }
            set
            {
                _boy_name = value;
                OnPropertyChanged("boy_name");
            }
        }
        private string _boy_mobile;
        public string boy_mobile
        {
            get { return _boy_mobile; }
            set
            {
                _boy_mobile = value;
                OnPropertyChanged("boy_mobile");
            }
        }
        private string _boy_email;
        public string boy_email
        {
            get { return _boy_email; }
            set
            {
                _boy_email = value;
                OnPropertyChanged("boy_email");
            }
        }
        private string _boy_qq;
        public string boy_qq
        {
            get { return _boy_qq; }
            set
            {
                _boy_qq = value;
                OnPropertyChanged("boy_qq");
            }
        }
        private string _girl_name;
        public string girl_name
        {
            get { return _girl_name; }
            set
            {
                _girl_name = value;
                OnPropertyChanged("girl_name");
            }
        }
        private string _girl_mobile;
        public string girl_mobile
        {
            get { return _girl_mobile; }
            set
            {
                _girl_mobile = value;
                OnPropertyChanged("girl_mobile");
            }
        }
        private string _girl_email;
        public string girl_email
        {
            get { return _girl_email; }
            set
            {
                _girl_email = value;
                OnPropertyChanged("girl_email");
            }
        }
        private string _girl_qq;
        public string girl_qq
        {
            get { return _girl_qq; }
            set
            {
                _girl_qq = value;
                OnPropertyChanged("girl_qq");
            }
        }
        /// <summary>
        /// The parent_ and baby_ values are held in private auto-properties instead of fields, and
        /// they are reached only through their public wrappers, so they behave the same as the
        /// plain backing fields above.
        /// </summary>
        private string _parent_name{ get; set; }
        public string parent_name
        {
            get { return _parent_name; }
            set
            {
                _parent_name = value;
                OnPropertyChanged("parent_name");
            }
        }
        private string _parent_email { get; set; }
        public string parent_email
        {
            get { return _parent_email; }
            set
            {
                _parent_email = value;
                OnPropertyChanged("parent_email");
            }
        }
        private string _parent_mobile { get; set; }
        public string parent_mobile
        {
            get { return _parent_mobile; }
            set
            {
                _parent_mobile = value;
                OnPropertyChanged("parent_mobile");
            }
        }
        private string _parent_qq { get; set; }
        public string parent_qq
        {
            get { return _parent_qq; }
            set
            {
                _parent_qq = value;
                OnPropertyChanged("parent_qq");
            }
        }
        private string _baby_name { get; set; }
        /// <summary>
        /// It is nullable so that an unknown age stays null instead of reading as 0.
        /// </summary>
        private int? _baby_age { get; set; }
        /// <summary>
        /// The birthday is kept as free text; nothing here parses it or keeps it consistent with
        /// baby_age, so the two values can disagree.
        /// </summary>
        private string _baby_birthday { get; set; }
        private string _baby_sex { get; set; }

        public int? baby_age
        {
            get { return _baby_age; }
            set
            {
                _baby_age = value;
                OnPropertyChanged("baby_age");
            }
        }
        public string baby_name
        {
            get { return _baby_name; }
            set
            {
                _baby_name = value;
                OnPropertyChanged("baby_name");
            }
        }
        public string baby_birthday
        {
            get { return _baby_birthday; }
            set
            {
                _baby_birthday = value;
                OnPropertyChanged("baby_birthday");
            }
        }
        public string baby_sex
        {
            get { return _baby_sex; }
            set
            {
                _baby_sex = value;
                OnPropertyChanged("baby_sex");
            }
        }
        
#region IDataErrorInfo Members
        /// <summary>
        /// IDataErrorInfo reports object-level errors here, and null means there is none, so bound
        /// views never show an object error.
        /// </summary>
        public string Error
        {
            get { return null; }
        }
        /// <summary>
        /// This is the per-property validation lookup; it returns null for any columnName,
        /// including names that match no property, so no field is ever flagged.
        /// </summary>
        public string this[string columnName]
        {
            get { return null; }
        }
#endregion

        /// <summary>
        /// These are ordinary notifying properties placed after the interface region;
        /// IDataErrorInfo treats them like the rest, since it flags nothing.
        /// </summary>
        private string _app_name;
        public string app_name
        {
            get { return _app_name; }
            set
            {
                _app_name = value;
                OnPropertyChanged("app_name");
            }
        }
        private string _app_title;
        public string app_title
        {
            get { return _app_title; }
            set
            {
                _app_title = value;
                OnPropertyChanged("app_title");
            }
        }
        
        
    }
}
