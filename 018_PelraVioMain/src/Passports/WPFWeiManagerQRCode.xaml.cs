/*
 * Renders a QR code for the download URL held in SoftEnv.WeiManagerDowloadURL and shows it in the
 * WeiManagerQRCodeImage control once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using PelraVio.SDK;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Helper;
using Mivinex.Drawing;

namespace PelraVio.Main.Passports
{
    /// <summary>
    /// WPFWeiManagerQRCode.xaml 的交互逻辑
    /// </summary>
    public partial class WPFWeiManagerQRCode : KWPFUserControl
    {
        public WPFWeiManagerQRCode()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(WPFWeiManagerQRCode_Loaded);
        }
        void WPFWeiManagerQRCode_Loaded(object sender, RoutedEventArgs e)
        {
            // The QR bitmap is rebuilt each time Loaded fires, so re-adding the control to the
            // visual tree regenerates it from the current URL value.
            this.WeiManagerQRCodeImage.Source = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(BarCodeHelper.CreateQRcode(SoftEnv.WeiManagerDowloadURL));
        }
    }
}
