using Mivinex.DateTimes;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 礼物邀请: a customer who took up the shop's gift, listed at /gift/invite.
    /// </summary>
    public class MInvite
    {
        public string _id { get; set; }
        public string mobile { get; set; }
        /// <summary>
        /// Milliseconds since 1970, as the server sends it.
        /// </summary>
        public long created { get; set; }
        public string date { get { return created.GetLocalDateTimeFromUnixMilliseconds().ToString("yyyy-MM-dd HH:mm"); } }
    }
}
