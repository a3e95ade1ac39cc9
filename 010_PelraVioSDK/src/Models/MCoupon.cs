using Mivinex.DateTimes;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 大礼包: a merchant coupon of the WeiShop, at /coupon.
    /// </summary>
    public class MCoupon
    {
        public string _id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// 副标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 详情
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 剩余数量
        /// </summary>
        public int over { get; set; }
        /// <summary>
        /// Start and end, milliseconds since 1970.
        /// </summary>
        public long begin { get; set; }
        public long end { get; set; }
        /// <summary>
        /// 大礼包商家
        /// </summary>
        public MCouponType type { get; set; }
        public int index { get; set; }

        public string StartTime
        {
            get { return begin.GetLocalDateTimeFromUnixMilliseconds().ToString("yyyy-MM-dd"); }
        }

        public string EndTime
        {
            get { return end.GetLocalDateTimeFromUnixMilliseconds().ToString("yyyy-MM-dd"); }
        }
    }
}
