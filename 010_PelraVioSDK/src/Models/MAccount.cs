namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 子账号
    /// </summary>
    public class MAccount
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string mobile { get; set; }
        public string password { get; set; }
        /// <summary>
        /// The rights of the account, e.g. "coupon", "shop", "application".
        /// </summary>
        public string[] role { get; set; }
        public MShop shop { get; set; }
    }

    /// <summary>
    /// 扫码登录的结果: the shop, and the account when a sub-account logged in.
    /// </summary>
    public class MCodeLogin
    {
        public MShop shop { get; set; }
        public MAccount account { get; set; }
    }

    /// <summary>
    /// 等级规则: the features (pc_*) the shop's level opens.
    /// </summary>
    public class MLevelRules
    {
        public string[] rules { get; set; }
    }
}
