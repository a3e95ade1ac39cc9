/*
 * Shows the outcome of a send. The URL from the constructor is kept so the copy button can put it
 * on the clipboard and confirm with a message. The OK button closes the hosting window with true.
 */
using System.Windows;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Helper;

namespace PelraVio.APPBuilder.Customers
{
    /// <summary>
    /// KKSendSuccess.xaml 的交互逻辑
    /// </summary>
    public partial class KKSendSuccess : KWPFUserControl
    {
        string url;

       public  KKSendSuccess(string url)
        {
            this.url = url;
            InitializeComponent();
           
        }

       private void sbCopyDownloadLink_Click(object sender, RoutedEventArgs e)
       {
           // Uses the URL stored when the control was created, not any text shown in the XAML.
           Clipboard.SetText(url);
           wpfHelper.ShowMessage("复制成功", "");
       }

       private void btnOK_Click(object sender, RoutedEventArgs e)
       {
           wpfHelper.CloseOwnerForm(true);
       }
    }
}
