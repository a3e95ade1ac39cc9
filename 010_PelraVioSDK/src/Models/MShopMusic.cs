/*
 * Holds one background music track: its name, its path and its shop's id.
 */
namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 店铺背景音乐
    /// </summary>
    public class MShopMusic
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string shop_id { get; set; }
    }
}
