/*
 * Holds one invitation with its date, music, address and customer, as the server sends it. Only
 * file_path and photoCount raise change notices, so only these two can be filled in after the list
 * is bound and still show.
 */
using Mivinex.DateTimes;
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models.Shop;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 微请帖
    /// </summary>
    public class MInvitation : KKNotifyPropertyChanged
    {
        public string _id { get; set; }
        public string name { get; set; }
        //祝词
        public string content { get; set; }
        public string mobile { get; set; }
        /// <summary>
        /// 日期（Unix毫秒数）
        /// </summary>
        public long begin { get; set; }
        /// <summary>
        /// begin as local date and time text; null while begin is not set.
        /// </summary>
        public string BeginTime
        {
            // A begin of 0 counts as unset and gives null, not the 1970 date.
            get { return begin == 0 ? null : begin.GetLocalDateTimeFromUnixMilliseconds().ToString("yyyy-MM-dd HH:mm:ss"); }
        }
        public MShopMusic music { get; set; }
        public MShopAddress address { get; set; }
        public MCustomer customer { get; set; }
        //头像的服务器路径
        public string avatar { get; set; }
        private string _file_path;
        /// <summary>
        /// 头像的本地文件
        /// </summary>
        public string file_path
        {
            get { return _file_path; }
            // The name passed to OnPropertyChanged must match the property name, or bindings will
            // not refresh.
            set { _file_path = value; OnPropertyChanged("file_path"); }
        }
        private int _photoCount;
        public int photoCount
        {
            get { return _photoCount; }
            set { _photoCount = value; OnPropertyChanged("photoCount"); }
        }
    }
}
