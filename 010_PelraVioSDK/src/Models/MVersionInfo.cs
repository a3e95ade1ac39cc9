namespace PelraVio.SDK.Models
{
    /// <summary>
    /// 软件版本信息
    /// </summary>
    public class MVersionInfo
    {
        public string name { get; set; }
        /// <summary>
        /// The version number as text, e.g. "1.2.3.4".
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// code read as a Version; null while code is not set.
        /// </summary>
        public System.Version version
        {
            get { return string.IsNullOrEmpty(code) ? null : new System.Version(code); }
        }
    }
}
