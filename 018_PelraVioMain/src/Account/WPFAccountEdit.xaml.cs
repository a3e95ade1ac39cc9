/*
 * A small input form for the account bind dialogs. The caller passes a label that becomes the
 * heading and the input's watermark, and reads EditContent after the dialog closes with true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.Main.Account
{
    /// <summary>
    /// 数码冲印助手--账号设置功能编辑界面
    /// </summary>
    public partial class WPFAccountEdit : KWPFUserControl
    {
        public string EditContent { get; set; }
        public string EditTitle { get; set; }
        public WPFAccountEdit(string title)
        {
            this.InitializeComponent();
            // Title is stored here, but the text controls are only filled on Loaded.
            this.Title = title;
            this.Loaded += new RoutedEventHandler(WPFFeedBack_Loaded);
        }

        void WPFFeedBack_Loaded(object sender, RoutedEventArgs e)
        {
            tbTitle.Text = "绑定" + Title;
            tbContent.Watermark = Title;
        }

        private void sbOK_Click(object sender, RoutedEventArgs e)
        {
            // EditContent is set only by OK, so after cancel it stays null.
            EditContent = tbContent.Text;
            wpfHelper.CloseOwnerForm(true);
        }

        private void sbCancel_Click(object sender, RoutedEventArgs e)
        {
            wpfHelper.CloseOwnerForm();
        }
    }
}
