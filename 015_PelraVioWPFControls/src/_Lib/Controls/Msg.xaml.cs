namespace PelraVio.WPFControls._Lib.Controls {
    using System.Windows;
    using PelraVio.WPFControls._Lib.WPFCommon;

    public partial class Msg : KWPFUserControl {

        private readonly bool _confirm;

        /// <summary>
        /// With confirm, 取消 is shown beside 确定, and 确定 closes the window with true.
        /// </summary>
        public Msg(string message, bool confirm = false) {
            InitializeComponent();
            // InitializeComponent must run first, since txt_message stays null until the XAML has
            // been loaded.
            txt_message.Text = message;
            _confirm = confirm;
            cancel.Visibility = confirm ? Visibility.Visible : Visibility.Collapsed;
        }

        private void save_Click(object sender, RoutedEventArgs e) {
            wpfHelper.CloseOwnerForm(_confirm);
        }

        private void cancel_Click(object sender, RoutedEventArgs e) {
            wpfHelper.CloseOwnerForm(false);
        }
    }
}
