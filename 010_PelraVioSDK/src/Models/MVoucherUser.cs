/*
 * View model for a voucher holder. Its settable display fields raise change notifications through
 * the inherited OnPropertyChanged, and read-only helpers turn missing data into 无 or into a
 * formatted string for display.
 */
using System;
using PelraVio.SDK.Arguments;

namespace PelraVio.SDK.Models
{
    public class MVoucherUser : KKNotifyPropertyChanged
    {
        public string _id { get; set; }
        public string name { get; set; }
        // 真实姓名
        public string user_name { get { if (name!=null&&!string.IsNullOrEmpty(name)) {
            // A name that is neither null nor empty is returned as is; otherwise user_name shows
            // 无. The setter writes name and raises the change under the name "name".
            return name;
            }
            return "无"; } set{ name = value; this.OnPropertyChanged("name"); }  }
        // 相册编号
        public MAlbum album { get; set; }
        public string _file_path;
        public string file_path { get { return this._file_path; } set { this._file_path = value; this.OnPropertyChanged("file_path"); } }
        /// <summary>
        /// Tests album and album._id, not album.name. An album that has an id but no name therefore
        /// yields null, while a missing album or id yields 无.
        /// </summary>
        public string album_name { get { if (album!=null&&!string.IsNullOrEmpty(album._id)) {
            return album.name;
            } return "无"; } }
        public string _album_mobile;
        // 相册手机号
        public string album_mobile { get{ return this._album_mobile; } set{ this._album_mobile = value; this.OnPropertyChanged("album_mobile"); }}
        // 领取者手机号
        public string mobile { get; set; }
        // 商户Shop
        public MShop shop { get; set; }
        /// <summary>
        /// Backing store for online; only the public online property raises a notification.
        /// </summary>
        private bool _online { get; set; }
        public bool online { get{ return this._online; } set{ this._online = value; this.OnPropertyChanged("online"); } }
        public DateTime created { get; set; }
        /// <summary>
        /// Gives a 24-hour time with minutes and no seconds. An unset created is DateTime.MinValue
        /// and formats as such, and changing created raises no notification for date.
        /// </summary>
        public string date { get { return this.created.ToString("yyyy-MM-dd HH:mm"); } }

        public bool _isNew;
        public bool isNew
        {
            get
            {
                return this._isNew;
            }
            set
            {
                this._isNew = value;
                this.OnPropertyChanged("isNew");
            }
        }
            
    }
}
