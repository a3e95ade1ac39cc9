using System;
using PelraVio.SDK.RemoteModels;
using PelraVio.SDK.Arguments;

namespace PelraVio.SDK.Models
{
    public class MFile : KKNotifyPropertyChanged
    {
        public string _id { get; set; }
        public MJsonModel member { get; set; }
        public string extension { get; set; }
        public string name { get; set; }
        /// <summary>
        /// An int caps the size at 2,147,483,647; nothing here rejects negative values.
        /// </summary>
        public int size { get; set; }
        public string path { get; set; }
        public string md5 { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        /// <summary>
        /// Unix milliseconds, as the server sends its records' dates; null when absent.
        /// </summary>
        public long? created { get; set; }
    }
}
