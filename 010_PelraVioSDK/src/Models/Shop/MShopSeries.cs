/*
 * Shop series record with a nullable price and on-sale flag. files packs several work paths into
 * one string split by a vertical bar, so callers must split and join it.
 */
namespace PelraVio.SDK.Models.Shop
{
    public class MShopSeries
    {
        // 系列编号
        public string _id { get; set; }
        // 门店编号
        public string shop_id { get; set; }
        // 创建人的编号
        public string shop_photo_id { get; set; }
        // 系列名称
        public string name { get; set; }
        // 系列描述
        public string detail { get; set; }
        // 价格
        public decimal? price { get; set; }
        // 作品集路径，以竖线分割
        public string files { get; set; }
        // 是否在售
        public bool? onsale { get; set; }

        /// <summary>
        /// Both status fields are free-form strings and are not checked here.
        /// </summary>
        public string __data_status { get; set; }

        public string __sync_status { get; set; }
    }
}
