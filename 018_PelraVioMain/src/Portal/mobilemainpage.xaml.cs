/*
 * Runs the mobile setup page. When the page loads, it fills in the signed-in passport's name and a
 * QR code image built from a fixed address. Its two buttons ask the registered main window to
 * switch to the studio page or the settings page.
 */
using System.Windows;
using System.Windows.Controls;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Helper;
using Mivinex.Drawing;
namespace PelraVio.Main.Portal
{
    /// <summary>
    /// 手机配置的主页
    /// </summary>
    public partial class MobileMainPage : KWPFUserControl
    {
        public MobileMainPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MobileMainPage_Loaded);
        }
        void MobileMainPage_Loaded(object sender, RoutedEventArgs e)
        {
            //获取喜昵称
            this.tbNickName.Text = wpfHelper.Passport.name;
            //获取url二维码
            this.imgAppQRCodeImage.Source = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(BarCodeHelper.CreateQRcode("http://app.example"));
        }

        #region 三大页快速跳转按钮
        private void ibtnToPelraVio_Click(object sender, RoutedEventArgs e)
        {
            WPFHelper._RegisteredMainWindow.ShowPage(FormPage.StudioPage);
            // Marking the routed click as handled stops it from bubbling up to parent elements
            // after the page switch has been requested.
            e.Handled = true;
        }
        private void ibtnToSettingPhoto_Click(object sender, RoutedEventArgs e)
        {
            WPFHelper._RegisteredMainWindow.ShowPage(FormPage.SettingPage);
            e.Handled = true;
        }
        #endregion

    }
}
