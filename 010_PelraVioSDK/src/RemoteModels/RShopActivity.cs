namespace PelraVio.SDK.RemoteModels
{
    /// <summary>
    /// Server activity record; begin and end are long numbers, not DateTime values.
    /// </summary>
    public class RShopActivity
    {
        public string _id { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 活动详情
        /// </summary>
        public string detail { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// 活动预约次数上限
        /// </summary>
        public int limit { get; set; }

        /// <summary>
        /// 当前参与数量
        /// </summary>
        public int amount { get; set; }

        /// <summary>
        /// 活动预约收入总值 目前不用只展示
        /// </summary>
        public int total { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public long begin { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public long end { get; set; }

        /// <summary>
        /// 路径
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// 活动图片
        /// </summary>
        public RPicture[] pictures { get; set; }        


    }
}
