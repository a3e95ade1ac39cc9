using System;

namespace PelraVio.SDK.Models.IM
{
    /// <summary>
    /// 咨询联系人: the relation of the signed-in user to a friend (a customer).
    /// </summary>
    [Serializable]
    public class MIMRelation
    {
        public string _id { get; set; }
        public MIMUser friend { get; set; }
    }
}
