/*
 * Minimal id and name pair, used as the template reference on RCustomerAlbum.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class MJsonModel
    {
        public string _id { get; set; }
        public string name { get; set; }
    }
}
