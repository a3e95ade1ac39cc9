/*
 * Holds a software version record whose properties only MSoftInfo itself can assign.
 */
namespace PelraVio.SDK.Models
{
    public enum VersonType
    {
        /// <summary>
        /// 稳定版
        /// </summary>
        Stable,
        /// <summary>
        /// beta测试版
        /// </summary>
        Beta
    }

    public class MSoftInfo
    {
        public string _id { get; private set; }
        public int VersonCode { get; private set; }
        public string VersonNo { get; private set; }
        public string UpgradeUrl { get; private set; }
        /// <summary>
        /// Reads as Stable, the enum's first member, when never assigned.
        /// </summary>
        public VersonType VersonType { get; private set; }
    }
}
