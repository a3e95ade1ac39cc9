namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 会员: a customer user of the shop, listed at /user.
    /// </summary>
    public class MUser
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string mobile { get; set; }
    }
}
