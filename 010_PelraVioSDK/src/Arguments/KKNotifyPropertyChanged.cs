/*
 * Base class that supplies the PropertyChanged event and a protected helper, which subclasses call
 * from their setters to raise it with a property name.
 */
namespace PelraVio.SDK.Arguments
{
    public class KKNotifyPropertyChanged : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)  
        {  
            // PropertyChanged is null while nobody has subscribed, and invoking it then would
            // throw, so the helper does nothing in that case.
            if (this.PropertyChanged != null)  
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));  
        }  
    }
}
