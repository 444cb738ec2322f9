/*
 * Adds a bearer access token to each HTTP client that the Google API library sets up. If the
 * stored token is missing or about to expire, it first asks the auth handler to refresh it.
 */
using System;
using System.Net.Http;

using Google.Apis.Http;
using Google.GData.Client;

namespace Pritenex
{
    public class ConfigurableHttpClientInitializer : IConfigurableHttpClientInitializer
    {
        private readonly OAuth2Parameters _parameters;

        private readonly IGoogleAuthHandler _authHandler;

        public ConfigurableHttpClientInitializer(OAuth2Parameters parameters, IGoogleAuthHandler authHandler)
        {
            _parameters = parameters;
            _authHandler = authHandler;
        }

        public void Initialize(ConfigurableHttpClient httpClient)
        {
            // There is no refresh token to renew from, so setup stops here instead of producing a
            // client that sends requests without authorization.
            if (string.IsNullOrEmpty(_parameters.RefreshToken))
            {
                throw new ArgumentException("User is not authorized in Google");
            }
            if (!IsAccessTokenValid(_parameters))
            {
                _authHandler.RefreshContactsAccessToken(_parameters.RefreshToken);
            }

            // The header value is read from the same parameters object after any refresh, so it
            // uses whatever AccessToken holds at that point.
            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _parameters.AccessToken);
        }

        private static bool IsAccessTokenValid(OAuth2Parameters parameters)
        {
            if (!string.IsNullOrEmpty(parameters.AccessToken))
            {
                // The one-second margin treats a token that expires within the next second as
                // already expired. For example, an expiry 0.5 s from now fails the check.
                var time = DateTime.Now.AddSeconds(1);
                if (parameters.TokenExpiry > time)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
