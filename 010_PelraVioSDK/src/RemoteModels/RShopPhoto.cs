/*
 * Extends RPicture with a description and a file path.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class RShopPhoto : RPicture
    {
        public string description { get; set; }
        public string path { get; set; }
    }
}
