using System;

namespace Mivinex.VideoEncoder
{
    /// <summary>
    /// A video file and what the Encoder read of it.
    /// </summary>
    public class VideoFile
    {
        public VideoFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public TimeSpan Duration { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// True once the Encoder has read the duration of the file.
        /// </summary>
        public bool infoGathered { get; set; }
    }
}
