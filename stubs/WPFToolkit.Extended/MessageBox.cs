// Stand-in for the Extended WPF Toolkit's MessageBox: Show hands the text on to WPF's own
// message box.
using System.Windows;

namespace Microsoft.Windows.Controls
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }
    }
}
