/*
 * Shows a QR code for a URL next to the details of one invitation. The constructor renders the URL
 * into the image, then fills the labels with the invitation name, the shop name from the passport
 * and a fixed app type text. It also loads a local avatar icon when one exists on disk.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Helper;
using Mivinex.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelraVio.InvitationBuilder.Invitations
{
    /// <summary>
    /// KKBarCode.xaml 的交互逻辑
    /// </summary>
    public partial class KKBarCode : KWPFUserControl
    {        
        public MInvitation mInvitation { get; set; }
        public KKBarCode(string url, MInvitation _invitation)
        {
            InitializeComponent();
            // Must be assigned before SetControlsData, since the name label and avatar path read
            // it.
            mInvitation = _invitation;            
            barImage.Source = GetImageSourceByUrl(url);
            SetControlsData();
        }

        private void SetControlsData()
        {
            SetUserName();
            SetShopName();
            SetWeixiangbenTypeName();
            SetAvaterImage();
        }     
        private void SetWeixiangbenTypeName()
        {
            this.lcAppType.Text = "微请帖";
        }
        private void SetAvaterImage()
        {
            // The path is built as BaseDirectory\invitation\{_id}\{_id}_icon.jpg and written back
            // into file_path; if the file is missing, the avatar is left unset.
            mInvitation.file_path = SoftEnv.BaseDirectory + "invitation\\" + mInvitation._id + "\\" + mInvitation._id + "_icon.jpg";
            if (System.IO.File.Exists(mInvitation.file_path))
            {
                imgAvater.Source = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(mInvitation.file_path);
            }
        }      
        private void SetShopName()
        {
            this.lcShopName.Text = wpfHelper.Passport.name;
        }
        private void SetUserName()
        {
            this.lcName.Text = mInvitation.name;
        }        
        #region 生成二维码图标
        /// <summary>
        /// Renders the URL as a QR image with BarCodeHelper and converts it to a WPF image source.
        /// </summary>
        private System.Windows.Media.ImageSource GetImageSourceByUrl(string url)
        {
            return PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(BarCodeHelper.CreateQRcode(url));
        }
        #endregion
    }
}
