/*
 * Shows the message passed to the constructor. Save closes the hosting window with true, and
 * cancel closes it without an argument.
 */
using System.Windows;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Helper;

namespace PelraVio.APPBuilder.Customers
{
    /// <summary>
    /// KKSettingALert.xaml 的交互逻辑
    /// </summary>
    public partial class KKSettingALert : KWPFUserControl
    {

       public KKSettingALert(string message)
        {
            InitializeComponent();
            // This runs after InitializeComponent because txt_message, declared in XAML, exists
            // only once that call has run.
            this.txt_message.Text = message;
        }

       private void cancel_Click(object sender, RoutedEventArgs e)
       {
           wpfHelper.CloseOwnerForm();
       }

       private void save_Click(object sender, RoutedEventArgs e)
       {
           wpfHelper.CloseOwnerForm(true);
       }
    }
}
