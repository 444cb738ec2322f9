// Stand-in for Google.GData.Client's OAuth2Parameters, which no package registry serves: the
// OAuth 2.0 values that the Google sign-in produces and the contacts source sends.
using System;

namespace Google.GData.Client
{
    public class OAuth2Parameters
    {
        public string ClientId { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string RedirectUri { get; set; }
        public string Scope { get; set; }

        /// <summary>
        /// When the access token expires, in local time.
        /// </summary>
        public DateTime TokenExpiry { get; set; }
    }
}
