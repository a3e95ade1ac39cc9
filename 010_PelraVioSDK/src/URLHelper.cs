using System;
using System.Collections.Generic;

namespace PelraVio.SDK
{
    public static class URLHelper
    {
        /// <summary>
        /// The link as it is put in an SMS, a QR code or the clipboard. The suite names no
        /// shortening service, so the link is kept whole.
        /// </summary>
        public static string GetShortUrl(string url)
        {
            return url;
        }

        /// <summary>
        /// Splits a URL into the part before '?' and its decoded query pairs, in order (a List).
        /// </summary>
        public static Tuple<string, IEnumerable<KeyValuePair<string, string>>> UrlToData(string url)
        {
            var data = new List<KeyValuePair<string, string>>();
            int q = url.IndexOf('?');
            if (q < 0)
            {
                return Tuple.Create(url, (IEnumerable<KeyValuePair<string, string>>)data);
            }
            string query = url.Substring(q + 1);
            int hash = query.IndexOf('#');
            if (hash >= 0)
            {
                query = query.Substring(0, hash);
            }
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                data.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' '))));
            }
            return Tuple.Create(url.Substring(0, q), (IEnumerable<KeyValuePair<string, string>>)data);
        }
    }
}
