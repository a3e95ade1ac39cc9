namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 心意卡: a voucher of the shop, whose users are listed by its id.
    /// </summary>
    public class MVoucher
    {
        public string _id { get; set; }
    }
}
