/*
 * Shows a card for an album: a QR code generated from the given url, the album name, the shop name
 * from wpfHelper.Passport, a fixed app-type label and an avatar. The constructor fills every
 * control once, so later changes to mAlbum do not show up in the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PelraVio.WPFControls._Lib.Helper;
using PelraVio.Shop.Remote;
using PelraVio.SDK.Enums;
using Mivinex;
using PelraVio.Shop.DAL;

namespace PelraVio.MovieBuilder.Customers
{
    /// <summary>
    /// KKBarCode.xaml 的交互逻辑
    /// </summary>
    public partial class KKBarCode : KWPFUserControl
    {
        public MAlbum mAlbum { get; set; }
        public KKBarCode(string url, MAlbum _album)
        {
            InitializeComponent();
            // Assigned before SetControlsData, because the name and avatar setters read mAlbum.
            this.mAlbum = _album;
            // The url is encoded into a QR image by BarCodeHelper.CreateQRcode, then converted to
            // a WPF ImageSource.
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
            lcAppType.Text = "微动像";
        }

        private void SetAvaterImage()
        {
            String headerpath = @"/Resources/customer_header.png";
            // If the album's file_path does not exist on disk, the bundled customer_header
            // resource is used instead.
            if (File.Exists(mAlbum.file_path))
            {
                imgAvater.Source = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(mAlbum.file_path);
                return;
            }
            imgAvater.Source = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(headerpath);
        }

        private void SetShopName()
        {
            this.lcShopName.Text = wpfHelper.Passport.name;
        }

        private void SetUserName()
        {
            this.lcName.Text = mAlbum.name;
        }


        private ImageSource GetImageSourceByUrl(String url)
        {
            return PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(BarCodeHelper.CreateQRcode(url));
        }
    }
}
