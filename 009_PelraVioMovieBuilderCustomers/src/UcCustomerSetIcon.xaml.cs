/*
 * Lets the user crop a picture into a customer avatar. On the Loaded event the picture goes into
 * the oImage cropper as a rotated copy made by RotateImage, while ImageSorcePath keeps the source
 * path. On OK the cropped area is scaled to a 512x512 JPEG and sent with Customer to
 * ShopDAL.CustomerUpdateWithAvator. Success closes the owner with true; failure only shows a
 * message and leaves the window open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Helper;
using System.Windows.Threading;
using PelraVio.Shop.Remote;
using PelraVio.Shop.DAL;
using Mivinex;
using Mivinex.Drawing;
using System.Drawing.Imaging;

namespace PelraVio.MovieBuilder.Customers
{
    /// <summary>
    /// UcCustomerSetIcon.xaml 的交互逻辑
    /// </summary>
    public partial class UcCustomerSetIcon : KWPFUserControl
    {
        public string imagePath;
        public UcCustomerSetIcon(MCustomer Customer, string imagePath)
        {
            InitializeComponent();
            this.Customer = Customer;
            this.imagePath = imagePath;
            this.Loaded += new RoutedEventHandler(UcCustomerSetIcon_Loaded);
        }

        void UcCustomerSetIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // With no path the cropper stays empty.
            if (imagePath != null)
            {
                oImage.ImageSorcePath = imagePath;
                this.oImage.ImageSource = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(Mivinex.Drawing.ImageHelper.RotateImage(imagePath));
            }
        }

        public MCustomer Customer { get; set; }

        private void sbOK_Click(object sender, RoutedEventArgs e)
        {

            // The image is cropped first, then scaled to a fixed 512x512 JPEG before upload.
            System.Drawing.Image xxx = Mivinex.Drawing.ImageHelper.GetNewSizedImage(oImage.GetCropImage(), 512, 512, ImageFormat.Jpeg);
            var oResult = wpfHelper.ShopDAL.CustomerUpdateWithAvator(Customer, xxx);
            if (oResult.success)
            {
                wpfHelper.ShowMessage("头像设置成功！", "");
                wpfHelper.CloseOwnerForm(true);
            }
            else
                wpfHelper.ShowMessage("头像设置失败,请重试！", "");

            e.Handled = true;
        }
    }
}
