namespace PelraVio.SDK.Models.IM
{
    /// <summary>
    /// 在线咨询(IM)的用户: the signed-in shop, or a customer as the friend of a relation.
    /// </summary>
    public class MIMUser
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string nickname { get; set; }
        /// <summary>
        /// The shop's remark for this customer (备注), shown instead of name when set.
        /// </summary>
        public string remark { get; set; }
    }
}
