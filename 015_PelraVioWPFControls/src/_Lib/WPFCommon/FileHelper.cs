/*
 * Exists passes straight to File.Exists. GetAllowFiles walks the given paths in order. A missing
 * file, or one that is neither a photo by extension nor a video by VideoHelper.CheckVideoFile, is
 * refused, and so is a photo or video over its size limit. The accepted paths keep their input
 * order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mivinex.Video;
using PelraVio.SDK;

namespace PelraVio.WPFControls._Lib.WPFCommon
{
    public static class FileHelper
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The files that may be added to a customer: photos (PictureListView.PhotoExtensions) up
        /// to SoftEnv.PhotoFileMaxSize MB and videos up to SoftEnv.VideoFileMaxSize MB. error
        /// tells why the last file left out was refused, "" when none was.
        /// </summary>
        public static string[] GetAllowFiles(string[] files, out string error)
        {
            error = "";
            List<string> allowed = new List<string>();
            foreach (string file in files)
            {
                // -1 marks a missing file, so FileInfo.Length is never read for a path that does
                // not exist.
                long size = File.Exists(file) ? new FileInfo(file).Length : -1;
                if (size < 0)
                {
                    error = "文件不存在：" + file;
                }
                else if (PictureListView.PhotoExtensions.Contains(Path.GetExtension(file).Trim('.').ToLower()))
                {
                    // The MB limit is turned into bytes as long, so the product cannot overflow
                    // int. For example, 10 MB gives 10485760 bytes.
                    if (size > (long)SoftEnv.PhotoFileMaxSize * 1024 * 1024)
                    {
                        error = "照片大小不能大于" + SoftEnv.PhotoFileMaxSize + "MB";
                        // The continue skips the Add. A later refusal overwrites error.
                        continue;
                    }
                    allowed.Add(file);
                }
                else if (VideoHelper.CheckVideoFile(file))
                {
                    if (size > (long)SoftEnv.VideoFileMaxSize * 1024 * 1024)
                    {
                        error = "动态影像大小不能大于" + SoftEnv.VideoFileMaxSize + "MB";
                        continue;
                    }
                    allowed.Add(file);
                }
                else
                {
                    error = "文件格式有误,请添加照片或者动态影像文件";
                }
            }
            return allowed.ToArray();
        }
    }
}
