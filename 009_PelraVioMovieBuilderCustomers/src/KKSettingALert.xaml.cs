/*
 * Confirmation dialog that shows the given message and closes its owner window, passing true only
 * when the save button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.MovieBuilder.Customers
{
    /// <summary>
    /// KKSettingALert.xaml 的交互逻辑
    /// </summary>
    public partial class KKSettingALert : KWPFUserControl
    {
        public KKSettingALert(String message)
        {
            InitializeComponent();
            this.txt_message.Text = message;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            wpfHelper.CloseOwnerForm();
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // Unlike cancel_Click, this passes true to CloseOwnerForm.
            wpfHelper.CloseOwnerForm(true);
        }
    }
}
