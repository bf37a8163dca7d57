using System;
using System.Net;
using System.Text;

namespace BelsaTra.Utils
{
    /// <summary>
    /// The authentication headers of a request to the Tormera servers. With a user name the
    /// request carries HTTP basic authentication; without one it goes out anonymously. The url is
    /// the request the headers are made for.
    /// </summary>
    public class TormeraViewsSignature
    {
        private readonly string user;
        private readonly string password;

        public TormeraViewsSignature(string url, string user = null, string password = null)
        {
            this.user = user;
            this.password = password;
        }

        public WebHeaderCollection GetAuthentificationHeader()
        {
            var headers = new WebHeaderCollection();
            if (!string.IsNullOrEmpty(user))
            {
                headers.Add(createAuthHeader(user, password));
            }
            return headers;
        }

        /// <summary>
        /// The complete header line "Authorization: Basic base64(user:password)".
        /// </summary>
        public static string createAuthHeader(string user, string password)
        {
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes((user ?? "") + ":" + (password ?? "")));
            return "Authorization: Basic " + credentials;
        }
    }
}
