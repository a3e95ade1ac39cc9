// Stand-in for PelraVio.OpenPlantForm.TencentClient (not in the repository): QQ sign-in over its
// OAuth 2.0 endpoints; the token answer is form-encoded, and API calls (oauth2.0/me gives the
// OpenID as JSONP) go to graph.qq.com with the token.
namespace PelraVio.OpenPlantForm
{
    public class TencentClient : OAuthClient
    {
        private const string Api = "https://graph.qq.com/";

        public TencentClient(string appKey, string appSecret, string callback) : base(appKey, appSecret, callback)
        {
        }

        /// <summary>
        /// The QQ user, which the caller reads from oauth2.0/me.
        /// </summary>
        public string OpenID { get; set; }

        protected override string AuthorizeUrl
        {
            get { return Api + "oauth2.0/authorize"; }
        }

        protected override string AccessTokenUrl
        {
            get { return Api + "oauth2.0/token"; }
        }

        protected override void ReadToken(string answer)
        {
            AccessToken = ReadForm(answer, "access_token");
        }

        /// <summary>
        /// The answer of the API path (e.g. "oauth2.0/me"), called with the access token.
        /// </summary>
        public string SendCommand(string path)
        {
            return Get(Api + path);
        }
    }
}
