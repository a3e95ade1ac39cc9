/*
 * Describes one photo: its dimensions and size, its owning customer, album and style, its sync
 * state and several path fields; path and file_path share one stored value, while FilePath,
 * OriginalPath and URLPath are each stored separately.
 */
using System;
using Mivinex.Resources;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 照片对象
    /// </summary>
    public class MPhoto
    {
        public string _id { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string FilePath { get; set; }
        public int size { get; set; }
        public string description { get; set; }
        public int length { get; set; }
        public string style_id { get; set; }
        public string customer_id { get; set; }
        public string album_id { get; set; }
        /// <summary>
        /// date is nullable, so a missing date stays null, whereas ClientCreateDate, a plain
        /// DateTime, reads as DateTime.MinValue until set.
        /// </summary>
        public DateTime? date { get; set; }
        public string extension { get; set; }
        public string styleName { get; set; }
        public int photoIndex { set; get; }
        public string MD5 { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public string path { get; set; }
        /// <summary>
        /// The same value as path, under the name EditPhotoPanel fills and reads.
        /// </summary>
        public string file_path { get { return path; } set { path = value; } }
        public string OriginalPath { get; set; }
        public DateTime ClientCreateDate { get; set; }
        public string URLPath { get; set; }
        public bool video { get; set; }


    }
}
