using Mivinex.DateTimes;

namespace PelraVio.SDK.Models.IM
{
    /// <summary>
    /// 一条咨询消息
    /// </summary>
    public class MIMMessage
    {
        public string _id { get; set; }
        public string body { get; set; }
        public MIMUser from { get; set; }
        /// <summary>
        /// Milliseconds since 1970, as the server sends it.
        /// </summary>
        public long created { get; set; }
        /// <summary>
        /// created as local time, for display.
        /// </summary>
        public string date { get { return created.GetLocalDateTimeFromUnixMilliseconds().ToString("yyyy-MM-dd HH:mm:ss"); } }
    }
}
