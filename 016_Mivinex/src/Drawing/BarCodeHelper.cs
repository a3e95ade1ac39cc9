/*
 * Renders text as a QR code image with the ThoughtWorks encoder, and each entry point encodes the
 * text as UTF-8. Four entry points differ in how settings arrive: fixed defaults, explicit enum
 * arguments, a QRCodeConfig object, or strings mapped onto the encoder's enums. The config and
 * string versions can also paint a logo over the centre of the code. The string version can also
 * write the result to a JPEG file, and it returns null on any exception.
 */
using System;
using System.Text;
using ThoughtWorks.QRCode.Codec;
using System.Drawing;

using System.IO;
using System.Drawing.Imaging;
using System.Web.UI;

namespace Mivinex.Drawing
{
    public class BarCodeHelper
    {

        public static Image CreateQRcode(string qRcodeURL)
        {
            // Defaults here are byte mode, scale 3, version 5 and error correction L, while
            // QRCodeConfig defaults to H instead.
            QRCodeEncoder en = new QRCodeEncoder();
            en.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            en.QRCodeScale = 3;
            en.QRCodeVersion = 5;
            en.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.L;
            return en.Encode(qRcodeURL, System.Text.Encoding.UTF8);
        }
        public static Image CreateQRcode(string qRcodeURL,
            QRCodeEncoder.ENCODE_MODE QRCodeEncodeMode,
            int QRCodeScale,
            int QRCodeVersion,
            QRCodeEncoder.ERROR_CORRECTION QRCodeErrorCorrect)
        {
            QRCodeEncoder en = new QRCodeEncoder();
            en.QRCodeEncodeMode = QRCodeEncodeMode;
            en.QRCodeScale = QRCodeScale;
            en.QRCodeVersion = QRCodeVersion;
            en.QRCodeErrorCorrect = QRCodeErrorCorrect;

            return en.Encode(qRcodeURL, System.Text.Encoding.UTF8);
        }
        public static Image CreateQRcode(QRCodeConfig config)
        {
            QRCodeEncoder en = new QRCodeEncoder();
            en.QRCodeEncodeMode = config.QRCodeEncodeMode;
            en.QRCodeScale = config.QRCodeScale;
            en.QRCodeVersion = config.QRCodeVersion;
            en.QRCodeErrorCorrect = config.QRCodeErrorCorrect;

            Image image = en.Encode(config.qRcodeURL, System.Text.Encoding.UTF8);
            #region 加logo
            if (config.hasLogo)
            {
                //logo图片宽度,边界
                int lsize = image.Width / 25;
                // The logo is bounded by a third of the code's width and framed by a white square
                // lsize wider on each side: for a 150-pixel image, lsize is 6 and lbianjie is 50,
                // so the square covers 44 to 106, centred on 75.
                int lbianjie = image.Width / 3;

                // ImageHelper is given the logo path and lbianjie for both bounds, and the result
                // is centred below from its actual size.
                Image thumbnailImage = ImageHelper.ThumbnailAndRotateImage(config.logoPath, lbianjie, lbianjie);
                Graphics g = Graphics.FromImage(image);
                //底图开始写入LOGO的位置
                int x = (image.Width - thumbnailImage.Width) / 2;
                int y = (image.Height - thumbnailImage.Height) / 2;

                //画白色图片边框
                g.FillRectangle(new SolidBrush(Color.White), (lbianjie - lsize), (lbianjie - lsize), (lbianjie + 2 * lsize), (lbianjie + 2 * lsize));

                // The white square is filled first so the logo is drawn on top of it rather than
                // straight over the QR modules.
                g.DrawImage(thumbnailImage, new Rectangle(x, y, thumbnailImage.Width, thumbnailImage.Height), 0, 0,
                    thumbnailImage.Width, thumbnailImage.Height, GraphicsUnit.Pixel);
                // The Graphics and the thumbnail are released here, while the image itself goes
                // back to the caller.
                g.Dispose();
                thumbnailImage.Dispose();

            }
            #endregion
            return image;
        }
        
        /// <param name="QRString">二维码信息</param>
        /// <param name="QRCodeEncodeMode">编码类型:Byte,AlphaNumeric,Numeric</param>
        /// <param name="QRCodeErrorCorrect">纠错等级:L,M,Q,H</param>
        /// <param name="filePath">保存文件路径(空字符串=不保存)</param>
        /// <param name="hasLogo">是否带LOGO</param>
        /// <param name="logoFilePath">LOGO路径</param>
        public static System.Drawing.Image CreateQRCode(string QRString, string QRCodeEncodeMode, short QRCodeScale,
            int QRCodeVersion, string QRCodeErrorCorrect, string filePath="",bool hasLogo=false,string logoFilePath="")
        {
            System.Drawing.Image image = null;

            //生成二维码
            QRCodeEncoder en = new QRCodeEncoder();
            // Unrecognised mode strings fall back to byte mode, and the case must match exactly.
            switch (QRCodeEncodeMode)
            {
                case "Byte": en.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                    break;
                case "AlphaNumeric": en.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.ALPHA_NUMERIC;
                    break;
                case "Numeric": en.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.NUMERIC;
                    break;
                default: en.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                    break;
            }
            en.QRCodeScale = QRCodeScale;
            en.QRCodeVersion = QRCodeVersion;
            // Unrecognised error-correction strings fall back to H, the highest of the four
            // levels.
            switch (QRCodeErrorCorrect)
            {
                case "L": en.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.L;
                    break;
                case "M": en.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                    break;
                case "Q": en.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.Q;
                    break;
                case "H": en.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.H;
                    break;
                default: en.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.H;
                    break;
            }
            // Any exception from encoding, drawing or file writing is swallowed and becomes a null
            // return.
            try
            {
                image = en.Encode(QRString, System.Text.Encoding.UTF8);

                // The plain code is written to the file before any logo is drawn; if a logo
                // follows, the same path is written again with the logo included.
                if (!string.IsNullOrEmpty(filePath))
                {
                    System.IO.FileStream fileout = new System.IO.FileStream(filePath,
                        System.IO.FileMode.OpenOrCreate,
                        System.IO.FileAccess.Write);
                    image.Save(fileout, System.Drawing.Imaging.ImageFormat.Jpeg);
                    fileout.Close();
                }
                //LOGO
                if (hasLogo && !string.IsNullOrEmpty(logoFilePath) && System.IO.File.Exists(logoFilePath))
                {
                    // The icon is requested at a third of the code's width in both directions,
                    // then centred from its actual dimensions.
                    System.Drawing.Image icon = ImageHelper.GetThumbnailImage(logoFilePath,
                    Convert.ToInt32(image.Width) / 3,
                    Convert.ToInt32(image.Width) / 3, true);
                    //底图开始写入LOGO的位置
                    Graphics g = System.Drawing.Graphics.FromImage(image);
                    int x = (image.Width - icon.Width) / 2;
                    int y = (image.Height - icon.Height) / 2;
                    g.DrawImage(icon, new Rectangle(x, y, icon.Width, icon.Height), 0, 0, icon.Width, icon.Height, System.Drawing.GraphicsUnit.Pixel);
                    g.Dispose();

                    //保存二维码
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        System.IO.FileStream fileout2 = new System.IO.FileStream(filePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                        image.Save(fileout2, System.Drawing.Imaging.ImageFormat.Jpeg);
                        fileout2.Close();
                    }
                    icon.Dispose();
                }
            }
            catch (Exception)
            {
                image = null;
            }

            return image;
        }
    }


    /// <summary>
    /// Settings bag for the QRCodeConfig overload, where logoPath is only read when hasLogo is
    /// true.
    /// </summary>
    public class QRCodeConfig
    {
        public string qRcodeURL;
        public QRCodeEncoder.ENCODE_MODE QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
        public int QRCodeScale = 3;
        public int QRCodeVersion = 5;
        public QRCodeEncoder.ERROR_CORRECTION QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.H;
        public bool hasLogo=false;
        public string logoPath="";
        
    }
}
