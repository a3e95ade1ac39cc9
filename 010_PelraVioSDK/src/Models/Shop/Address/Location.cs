/*
 * Holds a longitude and latitude pair as single-precision floats.
 */
namespace PelraVio.SDK.Models.Shop.Address
{
    /// <summary>
    /// 经纬度信息
    /// </summary>
    public class Location
    {
        public float lng { get; set; }
        public float lat { get; set; }
    }
}
