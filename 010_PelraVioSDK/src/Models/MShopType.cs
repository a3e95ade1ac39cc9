namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 店铺类型: the same JSON as RCShopType, stored on the customer.
    /// </summary>
    public class MShopType
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string[] titles { get; set; }
    }

    /// <summary>
    /// A custom user of a shop type on the customer: the same JSON as RCUser.
    /// </summary>
    public class MShopTypeCustomerUser
    {
        public string name { get; set; }
        public string titles { get; set; }
        public string mobile { get; set; }
    }
}
