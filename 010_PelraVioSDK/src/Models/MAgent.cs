namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 渠道（代理商）
    /// </summary>
    public class MAgent
    {
        public string name { get; set; }
    }
}
