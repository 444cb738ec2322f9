// Stand-in for a web browser, for hosts that have none: it opens Google's sign-in page at the
// stand-in server (stubs/server, GoogleSignIn.cs), plays the user there, and gives back the URI
// that the page redirects to at the end, as a browser's page-showing call would.
using System;
using System.Net.Http;

namespace StandIn
{
    public sealed class SignInBrowser
    {
        private readonly Uri _server;

        /// <param name="server">The stand-in server's address.</param>
        public SignInBrowser(Uri server)
        {
            _server = server;
        }

        /// <summary>
        /// Opens the authorization URI at the stand-in server; returns the redirect's target, or
        /// null when the page does not redirect (the user gave up).
        /// </summary>
        public Uri ShowSignInPage(Uri authorizationUri)
        {
            var page = new UriBuilder(authorizationUri) { Scheme = _server.Scheme, Host = _server.Host, Port = _server.Port }.Uri;
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (var response = http.GetAsync(page).Result)
            {
                return (int)response.StatusCode / 100 == 3 ? response.Headers.Location : null;
            }
        }
    }
}
