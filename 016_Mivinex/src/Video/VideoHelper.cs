using System;
using System.IO;
using System.Linq;
using Mivinex.VideoEncoder;

namespace Mivinex.Video
{
    /// <summary>
    /// Video checks and conversions for the photo lists, done by ffmpeg.
    /// </summary>
    public static class VideoHelper
    {
        /// <summary>
        /// Path of the ffmpeg program (a setting; by default the one beside the program or on the PATH).
        /// </summary>
        public static string FFmpegPath = "ffmpeg.exe";

        private static readonly string[] _videoExtensions = { "mp4", "mov", "avi", "wmv", "flv", "mkv", "3gp", "mpg", "mpeg", "m4v" };

        /// <summary>
        /// Whether the extension, with or without its dot, is a video type.
        /// </summary>
        public static bool CheckVideoExtensions(string extension)
        {
            return !string.IsNullOrEmpty(extension) && _videoExtensions.Contains(extension.Trim('.').ToLowerInvariant());
        }

        /// <summary>
        /// Whether the file is a video, by its extension.
        /// </summary>
        public static bool CheckVideoFile(string path)
        {
            return CheckVideoExtensions(Path.GetExtension(path));
        }

        /// <summary>
        /// Writes the first frame of the video to coverPath as a JPEG; true when the cover exists.
        /// </summary>
        public static bool GetCoverImage(string videoPath, string coverPath)
        {
            try
            {
                _CreateDirectory(coverPath);
                new Encoder { FFmpegPath = FFmpegPath }.Run(string.Format("-y -i \"{0}\" -vframes 1 -f image2 \"{1}\"", videoPath, coverPath));
            }
            catch (Exception)
            {
                return false;
            }
            return File.Exists(coverPath);
        }

        /// <summary>
        /// The duration and size of the video, or null when ffmpeg could not read them.
        /// </summary>
        public static VideoFile GetVideoFileInfo(string path)
        {
            var file = new VideoFile(path);
            try
            {
                new Encoder { FFmpegPath = FFmpegPath }.GetVideoInfo(file);
            }
            catch (Exception)
            {
                return null;
            }
            return file.infoGathered ? file : null;
        }

        /// <summary>
        /// Puts the video at destMp4Path: an mp4 is copied, another type is converted to mp4.
        /// Returns the information of the result, or null when it could not be made or read.
        /// </summary>
        public static VideoFile HandleVideoFile(string srcPath, string destMp4Path)
        {
            _CreateDirectory(destMp4Path);
            if (string.Equals(Path.GetExtension(srcPath), ".mp4", StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(srcPath, destMp4Path, true);
            }
            else
            {
                new Encoder { FFmpegPath = FFmpegPath }.Run(string.Format("-y -i \"{0}\" -c:v libx264 -c:a aac \"{1}\"", srcPath, destMp4Path));
            }
            return File.Exists(destMp4Path) ? GetVideoFileInfo(destMp4Path) : null;
        }

        private static void _CreateDirectory(string filePath)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }
}
