namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 标签: the shop's tag of one kind (type "album", "series" or "activity") with its 25×25 icon;
    /// filename and extension name the icon's local copy, path its address on the server.
    /// </summary>
    public class MTag
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string filename { get; set; }
        public string extension { get; set; }
        public string path { get; set; }
        public bool? hidden { get; set; }
    }
}
