using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelraVio.WPFControls._Lib.Helper
{
    /// <summary>
    /// Turns image files and System.Drawing images into WPF image sources. Each source is read
    /// whole and frozen, so the file is not kept open and any thread may hand the source on.
    /// </summary>
    public static class ImageHelper
    {
        public static ImageSource GetImageSource(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return Frozen(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad));
            }
        }

        public static ImageSource GetImageSource(System.Drawing.Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return Frozen(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad));
            }
        }

        /// <summary>
        /// Keeps every size of the icon, so a window can pick the one it needs.
        /// </summary>
        public static ImageSource GetImageSource(System.Drawing.Icon icon)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                icon.Save(stream);
                stream.Position = 0;
                return Frozen(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad));
            }
        }

        private static ImageSource Frozen(BitmapFrame frame)
        {
            frame.Freeze();
            return frame;
        }
    }
}
