using PelraVio.SDK.Arguments;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 微相本套系
    /// </summary>
    public class MSeries : KKNotifyPropertyChanged
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string detail { get; set; }
        //市场价、现价
        public int market_price { get; set; }
        public int price { get; set; }
        //排序
        public int index { get; set; }
        //是否上架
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
    }
}
