/*
 * Shop activity record with an optional date range, a customer limit and a running purchase count.
 * Every value field is nullable, so an unset value stays distinct from zero or false. Nothing here
 * enforces begin before end or current_amount at most customer_limit.
 */
using System;

namespace PelraVio.SDK.Models.Shop
{
    public class MShopActivity
    {
        // 活动编号
        public string _id { get; set; }
        // 门店编号
        public string shop_id { get; set; }
        // 创建人的编号
        public string shop_photo_id { get; set; }
        // 活动名称
        public string name { get; set; }
        // 活动详情
        public string detail { get; set; }
        // 活动开始日期
        public DateTime? begin_date { get; set; }
        // 活动结束日期
        public DateTime? end_date { get; set; }
        // 客户购买活动的限制数量，如100就代表，100个人都购买了活动，活动就结束了
        public int? customer_limit { get; set; }
        // 当前客户的量，当客户购买活动时，要加1
        public int? current_amount { get; set; }
        // 是否在售
        public bool? onsale { get; set; }

        /// <summary>
        /// Both status fields are free-form strings; this class checks no values.
        /// </summary>
        public string __data_status { get; set; }

        public string __sync_status { get; set; }
    }
}
