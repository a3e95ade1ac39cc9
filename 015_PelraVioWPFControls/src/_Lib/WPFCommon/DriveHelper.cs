using System.IO;
using PelraVio.SDK;

namespace PelraVio.WPFControls._Lib.WPFCommon
{
    public static class DriveHelper
    {
        /// <summary>
        /// Whether the drive of SoftEnv.BaseDirectory, where the program keeps its photos and
        /// data (the current folder while it is unset), has at least minMB megabytes free.
        /// </summary>
        public static bool CheckDriveFreeSpace(int minMB)
        {
            string directory = Path.GetFullPath(string.IsNullOrEmpty(SoftEnv.BaseDirectory) ? "." : SoftEnv.BaseDirectory);
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(directory));
            return drive.AvailableFreeSpace >= (long)minMB * 1024 * 1024;
        }
    }
}
