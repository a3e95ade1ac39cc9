/*
 * Hosts one child control under a title and offers navigation back to the start page. Setting
 * ItemControl swaps the control shown in the content grid, and setting CurrentTitle updates the
 * title text. Both click handlers send the registered main window back to the start page, and the
 * main button also raises GoToMainAction.
 */
using System;
using PelraVio.WPFControls._Lib.WPFCommon;
using System.Windows.Controls;
using System.Windows;

namespace PelraVio.Main.PortalView
{
    /// <summary>
    /// SettingWindowPanel.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindowPanel : KWPFUserControl
    {
        private KWPFUserControl _itemControl;
        public KWPFUserControl ItemControl
        {
            get { return _itemControl; }
            set
            {
                _itemControl = value;
                // Clearing first leaves the grid holding only the newly assigned control.
                grContent.Children.Clear();
                grContent.Children.Add(value);
            }
        }
        private string currentTitle;
        public string CurrentTitle
        {
            get
            {
                return currentTitle;
            }
            set
            {
                currentTitle = value;
                this.tbCurrentTitle.Text = CurrentTitle;
            }
        }
        public SettingWindowPanel()
        {
            InitializeComponent();
        }
        public SettingWindowPanel(string title, KWPFUserControl uc)
        {
            // This must run before the setters below, because they use grContent and
            // tbCurrentTitle.
            InitializeComponent();
            this.CurrentTitle = title;
            ItemControl = uc;
        }

        /// <summary>
        /// This only navigates back and does not raise GoToMainAction.
        /// </summary>
        private void hlGoToSetting_Click(object sender, RoutedEventArgs e)
        {
            PelraVio.WPFControls._Lib.WPFHelper._RegisteredMainWindow.BackPageControl(PelraVio.WPFControls.FormPage.StartPage);
        }

        public event Action GoToMainAction;

        private void btnGotoMain_Click(object sender, RoutedEventArgs e)
        {
            PelraVio.WPFControls._Lib.WPFHelper._RegisteredMainWindow.BackPageControl(PelraVio.WPFControls.FormPage.StartPage);
            // Raised after the navigation, and skipped when nothing has subscribed.
            if (GoToMainAction != null) GoToMainAction();
        }
    }
}
