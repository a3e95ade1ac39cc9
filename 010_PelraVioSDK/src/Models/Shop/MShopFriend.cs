namespace PelraVio.SDK.Models.Shop
{
    /// <summary>
    /// 联盟商家: a friend shop linked from this shop's pages; path is its logo on the server.
    /// </summary>
    public class MShopFriend
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string description { get; set; }
        public string address { get; set; }
        public string tel { get; set; }
    }
}
