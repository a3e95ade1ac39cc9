/*
 * Holds an id, access token, name and screent_name, plus the member as an MJsonModel.
 */
using PelraVio.SDK.RemoteModels;

namespace PelraVio.SDK.Models
{
    public class MSinaUser
    {
        public string _id { get; set; }

        public string access_token { get; set; }

        public string name { get; set; }

        public string screent_name { get; set; }

        public MJsonModel member { get; set; }
    }

    
}
