using System;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// Comment on a series; the three ratings are stored as separate ints.
    /// </summary>
    public class MSeriesComments
    {
        // 评论编号
        public string _id { get; set; }
        /// <summary>
        ///  门店（HOST）
        /// </summary>
        public string Shop_ID { get; set; }

        /// <summary>
        ///  规格ID
        /// </summary>
        public  string series_id { get; set; }               

        ///<summary>
        ///用户
        ///</summary>
        public string customer_id { get; set; }    
        /// <summary>
        ///  服务评分
        /// </summary>
        public int rate_service { get; set; }               

        /// <summary>
        /// 质量评分
        /// </summary>
        public int rate_quality { get; set; }               

        /// <summary>
        /// 满意度评分
        /// </summary>
        public int rate_satisfy { get; set; }               

        /// <summary>
        /// 评论内容
        /// </summary>
        public string comments_text { get; set; }           
          
        /// <summary>
        /// 价格
        /// </summary>
        public decimal price { get; set; }                  
        /// <summary>
        /// 购买日期
        /// </summary>
        public DateTime create_date { get; set; }          
    }
}
