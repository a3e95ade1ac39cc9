namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 资讯: one article of the news list.
    /// </summary>
    public class MNews
    {
        public string _id { get; set; }
        public string title { get; set; }
    }
}
