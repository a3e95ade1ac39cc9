using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace PelraVio.WPFControls._Lib.WPFCommon
{
    /// <summary>
    /// Shows one of two images for a bool. The parameter names them "imageWhenFalse;imageWhenTrue"
    /// (e.g. "/Resources/play.png;/Resources/play_hot.png"); a path starting with "/" is a
    /// resource of the program.
    /// </summary>
    public class BoolToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] images = ((string)parameter).Split(';');
            string image = value is bool && (bool)value ? images[images.Length - 1] : images[0];
            Uri uri = image.StartsWith("/") ? new Uri("pack://application:,,," + image) : new Uri(image, UriKind.RelativeOrAbsolute);
            return new BitmapImage(uri);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
