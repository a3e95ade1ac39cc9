namespace PelraVio.WPFControls._Lib.Controls {
    using System.Windows;
    using PelraVio.WPFControls._Lib.WPFCommon;

    public partial class Msg : KWPFUserControl {

        public Msg(string message) {
            InitializeComponent();
            // InitializeComponent must run first, since txt_message stays null until the XAML has
            // been loaded.
            txt_message.Text = message;
        }

        private void save_Click(object sender, RoutedEventArgs e) {
            wpfHelper.CloseOwnerForm(false);
        }
    }
}
