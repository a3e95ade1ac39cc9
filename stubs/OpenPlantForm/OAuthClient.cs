// Stand-in for PelraVio.OpenPlantForm (the sign-in clients of Sina Weibo and QQ, not in the
// repository): the OAuth 2.0 authorization-code steps both clients share.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;

namespace PelraVio.OpenPlantForm
{
    /// <summary>
    /// What the authorize page hands back to the callback: only the code flow is used.
    /// </summary>
    public enum ResponseType
    {
        Code
    }

    /// <summary>
    /// An OAuth 2.0 client of one service: the authorize page's address, the exchange of the code
    /// for an access token, and API calls with that token.
    /// </summary>
    public abstract class OAuthClient
    {
        protected readonly string AppKey;
        protected readonly string AppSecret;
        protected readonly string Callback;

        protected OAuthClient(string appKey, string appSecret, string callback)
        {
            AppKey = appKey;
            AppSecret = appSecret;
            Callback = callback;
        }

        public string AccessToken { get; protected set; }

        protected abstract string AuthorizeUrl { get; }
        protected abstract string AccessTokenUrl { get; }

        /// <summary>
        /// The page the user signs in on; the service then sends the browser to the callback with
        /// ?code=...
        /// </summary>
        public string GetAuthorizeUrl(ResponseType responseType)
        {
            return AuthorizeUrl + "?client_id=" + Uri.EscapeDataString(AppKey ?? "")
                + "&response_type=" + responseType.ToString().ToLowerInvariant()
                + "&redirect_uri=" + Uri.EscapeDataString(Callback ?? "");
        }

        /// <summary>
        /// Exchanges the code for the access token and reads the service's answer into the client;
        /// when the service cannot be reached or refuses, the token stays unset.
        /// </summary>
        public void GetAccessTokenByAuthorizationCode(string code)
        {
            var form = new NameValueCollection
            {
                { "client_id", AppKey },
                { "client_secret", AppSecret },
                { "grant_type", "authorization_code" },
                { "code", code },
                { "redirect_uri", Callback },
            };
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    ReadToken(Encoding.UTF8.GetString(client.UploadValues(AccessTokenUrl, form)));
                }
            }
            catch (WebException)
            {
                AccessToken = null;
            }
        }

        protected abstract void ReadToken(string answer);

        /// <summary>
        /// GET on the service's API with the access token; the answer's text as it is, empty when
        /// the service cannot be reached or refuses.
        /// </summary>
        protected string Get(string url)
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    return client.DownloadString(url + (url.Contains("?") ? "&" : "?") + "access_token=" + Uri.EscapeDataString(AccessToken ?? ""));
                }
            }
            catch (WebException)
            {
                return "";
            }
        }

        protected static IDictionary<string, object> ReadJson(string answer)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<Dictionary<string, object>>(answer);
        }

        protected static string ReadForm(string answer, string name)
        {
            return HttpUtility.ParseQueryString(answer)[name];
        }
    }
}
