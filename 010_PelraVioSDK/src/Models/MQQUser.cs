/*
 * Holds an id, access token and nickname, plus the member as an MJsonModel.
 */
using PelraVio.SDK.RemoteModels;

namespace PelraVio.SDK.Models
{
    public class MQQUser{
        public string _id { get; set; }

        public string access_token { get; set; }

        public string nickname { get; set; }

        public MJsonModel member { get; set; }
    }
}
