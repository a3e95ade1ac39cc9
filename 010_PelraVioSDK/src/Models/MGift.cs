namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 礼物: the shop's one gift (优惠套餐), read and saved at /gift.
    /// </summary>
    public class MGift
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public double price { get; set; }
        public bool online { get; set; }
        /// <summary>
        /// 截至日期, milliseconds since 1970.
        /// </summary>
        public long expire { get; set; }
        /// <summary>
        /// How many were put up; amount of them are given out already (null: none).
        /// </summary>
        public int? total { get; set; }
        public int? amount { get; set; }
    }
}
