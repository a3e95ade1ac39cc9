/*
 * Holds an image size and a KImageCollection reference as plain settable properties, with no
 * validation or side effects.
 */
using System.Drawing;

namespace Mivinex.WinForm
{
    public class KImageList
    {
        Size _ImageSize;
        public Size ImageSize
        {
            get
            {
                return this._ImageSize;
            }
            set
            {
                this._ImageSize = value;

            }
        }

        /// <summary>
        /// No collection is created by default, so Images stays null until it is assigned.
        /// </summary>
        public KImageCollection Images { get; set; }
    }
}
