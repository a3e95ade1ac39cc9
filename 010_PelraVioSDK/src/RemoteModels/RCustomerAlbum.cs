/*
 * Remote customer album. Server fields such as counts, links and template sit beside local-only
 * fields for the file path, build flags, sync state and a JSON string for batch photo edits. It
 * inherits the id and stamps from BaseRemoteModel.
 */
using Mivinex.Resources;

namespace PelraVio.SDK.RemoteModels
{
    public class RCustomerAlbum:BaseRemoteModel
    {
        public string name { get; set; }
        public string description { get; set; }
        /// <summary>
        /// 所有照片数量
        /// </summary>
        public int total { get; set; }
        /// <summary>
        /// 确认选片照片数量
        /// </summary>
        public int size { get; set; }

        public string customer_id { get; set; }
        public string music_id { get; set; }
        public RShop shop { get; set; }
        public RCustomer customer { get; set; }
        /// <summary>
        /// 视频
        /// </summary>
        public bool video { get; set; }
        public string avatar { get; set; }
        public MJsonModel template { get; set; }
        public string status { get; set; }

        /// <summary>
        /// FilePath, the nullable build flags, SyncStatus and PhotoStatus use different naming from
        /// the server-style fields around them.
        /// </summary>
        public string FilePath { get; set; }
        public bool? is_builded { get; set; }
        public bool? is_auto_build { get; set; }

        /// <summary>
        /// 网络同步状态
        /// </summary>
        public SyncStatus SyncStatus { get; set; }
        /// <summary>
        /// 用于批量编辑照片 传递JSON
        /// </summary>
        public string PhotoStatus { get; set; }

        
    }
}
