namespace PelraVio.SDK.RemoteModels.Customers
{
    /// <summary>
    /// Customer photo from the server; width, height and ratio describe the image, and md5
    /// identifies the file content.
    /// </summary>
    public class RCustomerPhoto : BaseRemoteModel
    {
        /// <summary>
        /// 宽度
        /// </summary>
        public int width { get; set; }

        /// <summary>
        /// 高度
        /// </summary>
        public int height { get; set; }

        /// <summary>
        /// 比例
        /// </summary>
        public double ratio { get; set; }

        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string extension { get; set; }

        /// <summary>
        /// 文件内容 MD5
        /// </summary>
        public string md5 { get; set; }

        public string status { get; set; }

        public RCustomer customer { get; set; }


        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 照片文件保存的路径
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public int length { get; set; }

        /// <summary>
        /// 照片排序
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// 视频
        /// </summary>
        public bool video { get; set; }

        /// <summary>
        /// Several album ids can be attached to one photo.
        /// </summary>
        public string[] album { get; set; }
    }
}
