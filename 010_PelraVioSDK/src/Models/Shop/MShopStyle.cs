/*
 * Shop style album record with a cover path and a nullable sort index. Its status strings are
 * free-form, like those on MShopActivity and MShopSeries.
 */
using System;

namespace PelraVio.SDK.Models.Shop
{
    public class MShopStyle
    {
        // 风格相册编号
        public string _id { get; set; }
        // 门店编号
        public string shop_id { get; set; }
        // 相册名称，如：韩式，单片，打印，等
        public string name { get; set; }
        // 描述
        public string description { get; set; }
        // 封面图片路径
        public string file_path { get; set; }
        // 排序
        public int? style_index { get; set; }
        public DateTime? create_date { get; set; }

        public string __data_status { get; set; }

        public string __sync_status { get; set; }
    }
}
