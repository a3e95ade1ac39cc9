/*
 * Sets a customer's avatar from a cropped image. The constructor stores the customer and an image
 * path, and the Loaded handler fills oImage from that path. OK then crops, resizes to 512 by 512
 * JPEG, and saves through ShopDAL. The window closes only when the save succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Helper;
using PelraVio.SDK.Models;

namespace PelraVio.APPBuilder.Customers
{
    /// <summary>
    /// UcCustomerSetIcon.xaml 的交互逻辑
    /// </summary>
    public partial class UcCustomerSetIcon : KWPFUserControl
    {
        public string imagePath = null;

        public UcCustomerSetIcon(MCustomer Customer,string imagePath)
        {
            InitializeComponent();
            this.Customer = Customer;
            this.imagePath = imagePath;
            this.Loaded += new RoutedEventHandler(UcCustomerSetIcon_Loaded);
           
        }
        private void UcCustomerSetIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // A null path skips this step and leaves oImage without a source.
            if (imagePath!=null)
            {
                oImage.ImageSorcePath = imagePath;
                // ImageSorcePath keeps the raw file path, and ImageSource gets the picture after
                // RotateImage has been applied to that file.
                oImage.ImageSource = ImageHelper.GetImageSource(Mivinex.Drawing.ImageHelper.RotateImage(imagePath));
            }
        }
        public MCustomer Customer { get; set; }

        private void sbOK_Click(object sender, RoutedEventArgs e)
        {
            var image = Mivinex.Drawing.ImageHelper.GetNewSizedImage(oImage.GetCropImage(), 512, 512, System.Drawing.Imaging.ImageFormat.Jpeg);
            var result = wpfHelper.ShopDAL.CustomerUpdateWithAvator(Customer, image);
            if (result.success)
            {
                wpfHelper.ShowMessage("头像设置成功！", "");
                wpfHelper.CloseOwnerForm(true);
            }
            else
            {
                wpfHelper.ShowMessage("头像设置失败,请重试！", "");
            }


            // Marks the click handled on both the success and the failure path.
            e.Handled = true;
        }
    }
}
