namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 画廊: a named set of the shop's photos (the shop's own pictures are in the one named "shop").
    /// </summary>
    public class MGallery
    {
        public string _id { get; set; }
        public string name { get; set; }
    }
}
