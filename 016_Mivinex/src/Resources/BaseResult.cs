/*
 * Abstract base for results whose success flag, messages, total and connect_error are
 * data-contract members; content has no DataMember mark, so data-contract serialization leaves it
 * out.
 */
using System.Runtime.Serialization;

namespace Mivinex.Resources
{
    /// <summary>
    /// Result基类
    /// </summary>
    [DataContract]
    public abstract class BaseResult
    {
        [DataMember]
        public bool success { get; set; }
        [DataMember]
        public string strdata { get; set; }

        [DataMember]
        public string msg { get; set; }

        [DataMember]
        public string errmsg { get; set; }

        [DataMember]
        public int total { get; set; }

        [DataMember]
        public bool connect_error { get; set; }

        public string content { get; set; }
    }
}
