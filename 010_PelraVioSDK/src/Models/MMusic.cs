/*
 * Music record holding an id, member and file as MJsonModel values, plus a separate file path.
 */
using PelraVio.SDK.RemoteModels;

namespace PelraVio.SDK.Models
{
    public class MMusic
    {
        public string _id { get; set; }

        public MJsonModel member { get; set; }


        public MJsonModel file { get; set; }

        public string file_path { get; set; }
    }
}
