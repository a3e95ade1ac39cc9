/*
 * Carries a client_id and an openid as two plain strings.
 */
using PelraVio.SDK.RemoteModels;

namespace PelraVio.SDK.Models
{
    public class MQQResult { 
    

        public string client_id { get; set; }

        public string openid { get; set; }
    }
}
