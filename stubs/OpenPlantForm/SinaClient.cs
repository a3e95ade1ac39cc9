// Stand-in for PelraVio.OpenPlantForm.SinaClient (not in the repository): Sina Weibo sign-in
// over its OAuth 2.0 endpoints; the token answer is JSON with access_token and uid.
using System;

namespace PelraVio.OpenPlantForm
{
    public class SinaClient : OAuthClient
    {
        public SinaClient(string appKey, string appSecret, string callback) : base(appKey, appSecret, callback)
        {
        }

        /// <summary>
        /// The Weibo user the token belongs to.
        /// </summary>
        public string uid { get; private set; }

        protected override string AuthorizeUrl
        {
            get { return "https://api.weibo.com/oauth2/authorize"; }
        }

        protected override string AccessTokenUrl
        {
            get { return "https://api.weibo.com/oauth2/access_token"; }
        }

        protected override void ReadToken(string answer)
        {
            var json = ReadJson(answer);
            AccessToken = Convert.ToString(json["access_token"]);
            uid = Convert.ToString(json["uid"]);
        }
    }
}
