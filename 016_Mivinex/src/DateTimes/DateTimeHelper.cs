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
            // The epoch is shifted into local time first, so the result is local time plus d
            // milliseconds. The DateTime has Unspecified kind.
            return TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)).AddMilliseconds(d);
        }
        /// <summary>
        /// 从日期时间取得Unix毫秒数时间戳
        /// </summary>
        public static long GetUnixTimeMilliseconds(DateTime time)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // Rounds down to whole milliseconds, so times before the epoch round toward more
            // negative values.
            long t = Convert.ToInt64(Math.Floor((time - startTime).TotalMilliseconds)); //相差毫秒数
            return t;
        }
    }
}
