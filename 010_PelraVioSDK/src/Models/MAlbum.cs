using PelraVio.SDK.RemoteModels;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// A customer's album as the server returns it.
    /// </summary>
    public class MAlbum
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        //排序（微相本相册）
        public int index { get; set; }
        public string file_path { get; set; }
        /// <summary>
        /// 点赞数
        /// </summary>
        public int good { get; set; }
        public MCustomer customer { get; set; }
        /// <summary>
        /// The app built from the album; @private is the download path.
        /// </summary>
        public RAlbum.AlbumApplication application { get; set; }
    }
}
