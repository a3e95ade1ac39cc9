/*
 * Holds the address of a shop or invitation: its parts, the post code, the map coordinates and the
 * typed text.
 */
namespace PelraVio.SDK.Models.Shop
{
    /// <summary>
    /// 门店（或请帖）的地址，带地图坐标
    /// </summary>
    public class MShopAddress
    {
        public string _id { get; set; }
        public string country { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string district { get; set; }
        public string street { get; set; }
        public string streetNumber { get; set; }
        public string post_code { get; set; }
        /// <summary>
        /// The coordinates are float, which keeps about seven significant digits.
        /// </summary>
        public float latitude { get; set; }
        public float longitude { get; set; }
        //输入的地址文字
        public string remark { get; set; }
    }
}
