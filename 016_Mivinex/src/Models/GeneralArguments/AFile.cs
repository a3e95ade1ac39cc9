/*
 * Carries one file's id, pixel size, name, length, MIME type and a stream for its content.
 */
using System.IO;

namespace Mivinex.Models.GeneralArguments
{
    public class AFile
    {
        public string _id { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string fileName { get; set; }
        public int length { get; set; }
        public string mimeType { get; set; }
        public Stream fileStream { get; set; }
    }
}
