using System;
using Mivinex.DateTimes;
using PelraVio.SDK.Arguments;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 微相本活动
    /// </summary>
    public class MActivity : KKNotifyPropertyChanged
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string detail { get; set; }
        /// <summary>
        /// 开始、截止日期（Unix毫秒数）
        /// </summary>
        public long begin { get; set; }
        public long end { get; set; }
        /// <summary>
        /// begin and end as the date pickers show them; setting them fills begin and end (0 when
        /// the text is no date).
        /// </summary>
        public string BeginTime
        {
            get { return MillisecondsToDate(begin); }
            set { begin = DateToMilliseconds(value); }
        }
        public string EndTime
        {
            get { return MillisecondsToDate(end); }
            set { end = DateToMilliseconds(value); }
        }
        //排序
        public int index { get; set; }
        //是否上线
        public bool online { get; set; }
        /// <summary>
        /// Empty, not null, when the server sends no photos.
        /// </summary>
        public MPhoto[] photos { get; set; } = new MPhoto[0];
        private string _path;
        /// <summary>
        /// The cover image file the list shows; it changes when the download ends.
        /// </summary>
        public string path
        {
            get { return _path; }
            set { _path = value; OnPropertyChanged("path"); }
        }

        internal static string MillisecondsToDate(long ms)
        {
            return ms == 0 ? "" : ms.GetLocalDateTimeFromUnixMilliseconds().ToString("yyyy-MM-dd");
        }

        internal static long DateToMilliseconds(string date)
        {
            DateTime d;
            return DateTime.TryParse(date, out d) ? DateTimeHelper.GetUnixTimeMilliseconds(d) : 0;
        }
    }
}
