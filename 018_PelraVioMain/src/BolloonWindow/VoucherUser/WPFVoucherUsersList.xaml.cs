/*
 * Uses its isNewUser flag to reveal one of two text blocks. Its view button adds a fresh
 * UCWPFVoucherUserList as the previous page of the registered main window.
 */
using System.Windows;
using System.Windows.Controls;
using PelraVio.Main.VoucherUser;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib.WPFCommon;
using static PelraVio.WPFControls._Lib.WPFHelper;

namespace PelraVio.Main.BolloonWindow.VoucherUser
{
    /// <summary>
    /// WPFVoucherUsersList.xaml 的交互逻辑
    /// </summary>
    public partial class WPFVoucherUsersList : KWPFUserControl
    {
        public bool isNewUser
        {
            set
            {
                // The setter only makes the matching block visible and hides neither, so what is
                // shown depends on the XAML defaults and on every value assigned.
                if (value)
                {
                    tbNewUserContent.Visibility = Visibility.Visible;
                }
                else
                {
                    tbOldUserContent.Visibility = Visibility.Visible;
                }

            }
        }
        public WPFVoucherUsersList()
        {
            InitializeComponent();

        }

        private void btn_view_Click(object sender, RoutedEventArgs e)
        {
            // The previous page is backed out first, and then the new list control is added under
            // the same page key.
            _RegisteredMainWindow.BackPageControl(FormPage.PreviousPage);

            UCWPFVoucherUserList uc = new UCWPFVoucherUserList();
            _RegisteredMainWindow.AddPageControl(FormPage.PreviousPage, uc);
            // Marking the click handled stops it from routing on to parent elements.
            e.Handled = true;
        }
    }
}
