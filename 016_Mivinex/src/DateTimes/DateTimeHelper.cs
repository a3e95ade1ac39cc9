using System;

namespace Mivinex.DateTimes
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// 从Unix时间戳毫秒数取得本地时间
        /// </summary>
        public static DateTime GetLocalDateTimeFromUnixMilliseconds(this long d)
        {
            // The milliseconds are added to the UTC epoch and the result is then converted to
            // local time. The DateTime has Unspecified kind.
            return DateTime.SpecifyKind(new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(d).ToLocalTime(), DateTimeKind.Unspecified);
        }
        /// <summary>
        /// 从日期时间取得Unix毫秒数时间戳
        /// </summary>
        public static long GetUnixTimeMilliseconds(DateTime time)
        {
            DateTime startTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Rounds down to whole milliseconds, so times before the epoch round toward more
            // negative values.
            return Convert.ToInt64(Math.Floor((time.ToUniversalTime() - startTime).TotalMilliseconds)); //相差毫秒数
        }
    }
}
