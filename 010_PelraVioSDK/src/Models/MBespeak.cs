using Mivinex.DateTimes;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 预约: a customer's appointment with the shop, listed at /bespeak.
    /// </summary>
    public class MBespeak
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string mobile { get; set; }
        /// <summary>
        /// Milliseconds since 1970, as the server sends it.
        /// </summary>
        public long created { get; set; }
        public string date { get { return created.GetLocalDateTimeFromUnixMilliseconds().ToString("yyyy-MM-dd HH:mm"); } }
    }
}
