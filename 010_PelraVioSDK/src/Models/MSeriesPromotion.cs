using System;

namespace PelraVio.SDK.Models
{
    /// <summary>
    /// Promotion on a series, limited by a date range and a customer count.
    /// </summary>
    public class MSeriesPromotion
    {
        // 优惠编号
        public string _id { get; set; }

        /// <summary>
        /// 规格ID
        /// </summary>
        public  string series_id { get; set; }                

        /// <summary>
        /// 优惠名称
        /// </summary>
        public string promotion_name { get; set; }           

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal current_price { get; set; }

        /// <summary>
        /// 优惠开始日期
        /// </summary>
        public  DateTime begin_date { get; set; }                

        /// <summary>
        /// 优惠结束日期
        /// </summary>
        public  DateTime end_date { get; set; }                

        /// <summary>
        /// 有限期
        /// </summary>
        public bool locked { get; set; }                                

        /// <summary>
        /// 优惠限制数量
        /// </summary>
        public int customer_limit { get; set; }               

        /// <summary>
        /// 当前数量
        /// </summary>
        public int current_limit { get; set; }            
    }
}
