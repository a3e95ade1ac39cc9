/*
 * Shop photo record. Several descriptive fields apply only to the case type, per their notes, and
 * sort_index, create_date and locked are nullable, so unset values stay distinct from 0, a date or
 * false. The type string is not checked here.
 */
using System;

namespace PelraVio.SDK.Models.Shop
{
    public class MShopPhoto
    {
        // 照片编号
        public string _id { get; set; }
        // 风格相册编号
        public string shop_style_id { get; set; }
        // 图片标题，只有当图片类型是案例时，此字段有效
        public string title { get; set; }
        // 图片标签，只有当图片类型是案例时，此字段有效
        public string tags { get; set; }
        // 图片描述，只有当图片类型是案例时，此字段有效
        public string description { get; set; }
        // 图片路径，图片类型不同，存储文件夹不同
        public string file_path { get; set; }
        // 照片顺序，只有当图片类型是案例时，此字段有效
        public int? sort_index { get; set; }
        // 创建时间
        public DateTime? create_date { get; set; }
        // 图片类型，如门头，案例，微代言等
        public string type { get; set; }
        // 是否锁定，1：锁定，0：未锁定
        public bool? locked { get; set; }
    }
}
