/*
 * Shows a QR code for a given URL together with the customer's name, shop name, app type label and
 * avatar. The constructor stores the customer, draws the QR image, and then fills each label.
 * Every label setter reads mCustomer, so it must not be null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Drawing.Imaging;
using Mivinex.Drawing;
using PelraVio.WPFControls._Lib.Helper;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.SDK.Models;
using PelraVio.SDK;


namespace PelraVio.APPBuilder.Customers
{
    /// <summary>
    /// Interaction logic for KKBarCode.xaml
    /// </summary>
    public partial class KKBarCode : KWPFUserControl
    {
        public MCustomer mCustomer { get; set; }
        public KKBarCode(string url,MCustomer _Customer)
        {
            InitializeComponent();
            this.mCustomer = _Customer;
            barImage.Source = GetImageSourceByUrl(url);
            // Runs after mCustomer is assigned, because each setter dereferences it.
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
            // Puts a fixed prefix before the name that SoftEnv.GetCustomerTypeName returns for
            // mCustomer.type. SetUserName switches on ctype instead.
            lcAppType.Text = @"微相本"+SoftEnv.GetCustomerTypeName(this.mCustomer.type);
        }

        private void SetAvaterImage()
        {
            var _defaultFile = "/Resources/customer_header.png";

            // File.Exists returns false for a null, empty or missing path. In that case the
            // bundled default image is loaded through a pack URI from the PelraVio.APPBuilder
            // assembly.
            if (System.IO.File.Exists(mCustomer.file_path))
            {

                imgAvater.Source = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(mCustomer.file_path);

            }
            else
            {
               
                imgAvater.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/PelraVio.APPBuilder;component" + _defaultFile));
            }
        }

        private void SetShopName()
        {
            // The shop name comes from the logged-in Passport, not from the customer.
            lcShopName.Text = wpfHelper.Passport.name;
        }

        private void SetUserName()
        {
            // WEDDING joins both names with 和. BABY adds the 宝贝 prefix to baby_name. ART and any
            // other type show name.
            switch (mCustomer.ctype)
            {
                case CUSTOMER_TYPE.WEDDING:
                    lcName.Text = mCustomer.boy_name + "和" + mCustomer.girl_name;
                    break;
                case CUSTOMER_TYPE.BABY:
                    lcName.Text = "宝贝" + mCustomer.baby_name;
                    break;
                case CUSTOMER_TYPE.ART:
                    lcName.Text = mCustomer.name;
                    break;
                default:
                    lcName.Text = mCustomer.name;
                    break;
            }
        }


        private ImageSource GetImageSourceByUrl(string url)
        {
            // Builds the QR bitmap from the URL, then converts it to a WPF ImageSource for
            // barImage.
            var img = BarCodeHelper.CreateQRcode(url);

            return PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(img);

        }

    }
}
