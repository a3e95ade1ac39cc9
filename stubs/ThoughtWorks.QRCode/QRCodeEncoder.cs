// Stand-in for ThoughtWorks.QRCode.Codec.QRCodeEncoder (not served by any registry here):
// only the members Mivinex's BarCodeHelper calls, handing the encoding on to QRCoder.
using System.Drawing;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { ALPHA_NUMERIC, NUMERIC, BYTE }

        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;

        public int QRCodeScale { get; set; } = 4;

        public int QRCodeVersion { get; set; } = 7;

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;

        /// <summary>
        /// Encodes the text at the set version (0 picks the smallest that fits) and error
        /// correction; each module is QRCodeScale pixels. QRCoder picks the most compact mode
        /// the text allows, so the mode is only a hint; text that does not fit the version throws.
        /// </summary>
        public Bitmap Encode(string content, Encoding encoding)
        {
            var level = (QRCodeGenerator.ECCLevel)System.Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            bool utf8 = encoding != null && encoding.CodePage == Encoding.UTF8.CodePage && QRCodeEncodeMode == ENCODE_MODE.BYTE;
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, level, utf8, false, QRCodeGenerator.EciMode.Default, QRCodeVersion <= 0 ? -1 : QRCodeVersion))
            using (var code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(QRCodeScale, Color.Black, Color.White, false);
            }
        }
    }
}
