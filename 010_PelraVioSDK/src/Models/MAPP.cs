/*
 * Holds one app's record: its id and name, photo strings, download counts that may be absent,
 * owning customer and album.
 */
namespace PelraVio.SDK.Models
{
    /// <summary>
    /// APP对象
    /// </summary>
    public class MAPP
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string[] photos { get; set; }
        public int? download_not { get; set; }
        public int? download_sum { get; set; }
        public string customer_id { get; set; }
        public MAlbum album { get; set; }

    }
}
