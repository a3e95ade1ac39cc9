/*
 * Remote album record. The nested AlbumApplication uses @private and @public so that the keywords
 * can serve as property names.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class RAlbum
    {
        public string _id { get; set; }
        public AlbumApplication application { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        public string status { get; set; }
        public class AlbumApplication
        {
            public string @private { get; set; }
            public string @public { get; set; }
        }
    }
}
