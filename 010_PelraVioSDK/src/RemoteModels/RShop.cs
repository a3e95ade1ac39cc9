/*
 * Redeclares _id over BaseRemoteModel's own and adds a shop name.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class RShop:BaseRemoteModel
    {
        public string _id { get; set; }
        public string name { get; set; }
    }
}
