/*
 * Remote shop album with a sort index and its photos inline as an array.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class RShopAlbum:BaseRemoteModel
    {
        public string name { get; set; }
        public string description { get; set; }
        public int index { get; set; }
        public RShopPhoto[] photos { get; set; }
    }
}
