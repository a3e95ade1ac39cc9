namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 大礼包商家: the merchant a coupon is of, at /coupon_type. The coupon list's "all" entry has
    /// _id "ALL_COUPON".
    /// </summary>
    public class MCouponType
    {
        public string _id { get; set; }
        public string name { get; set; }
    }
}
