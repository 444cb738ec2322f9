// Stand-in for Google's sign-in (the OAuth 2.0 authorization endpoint at /o/oauth2/v2/auth, as on
// accounts.google.com) and for the token grants behind the Lax service's Google methods. For a
// client id that the data file knows, the user named there signs in at once and the answer is a
// redirect carrying a one-time code; the code is exchanged once for tokens, with PKCE (S256).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace StandIn
{
    public static class GoogleSignIn
    {
        public static void Map(WebApplication app, StandInState state)
        {
            app.MapGet("/o/oauth2/v2/auth", ([FromQuery(Name = "client_id")] string clientId, [FromQuery(Name = "redirect_uri")] string redirectUri,
                [FromQuery(Name = "code_challenge")] string challenge, [FromQuery(Name = "code_challenge_method")] string challengeMethod,
                [FromQuery(Name = "state")] string requestState) =>
            {
                if (string.IsNullOrEmpty(redirectUri))
                    return Results.BadRequest();
                var answer = HttpUtility.ParseQueryString(string.Empty);
                lock (state.Sync)
                {
                    if (string.IsNullOrEmpty(clientId) || !Json.Strings(state.Google, "clientIds").Contains(clientId))
                        answer.Add("error", "invalid_client");
                    else if (challengeMethod != "S256" || string.IsNullOrEmpty(challenge))
                        answer.Add("error", "invalid_request");
                    else
                    {
                        string code = StandInState.NewToken();
                        state.GoogleCodes[code] = new StandInState.AuthorizationCode { ClientId = clientId, RedirectUri = redirectUri, CodeChallenge = challenge };
                        answer.Add("code", code);
                    }
                }
                if (requestState != null)
                    answer.Add("state", requestState);
                return Results.Redirect(redirectUri + "?" + answer);
            });
        }

        /// <summary>
        /// New tokens for a code issued here, used once, whose redirect URI and verifier match;
        /// else null.
        /// </summary>
        public static JsonObject Exchange(StandInState state, string code, string verifier, string redirectUri)
        {
            StandInState.AuthorizationCode grant;
            if (code == null || !state.GoogleCodes.Remove(code, out grant) || verifier == null || grant.RedirectUri != redirectUri)
                return null;
            string challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            if (challenge != grant.CodeChallenge)
                return null;
            string refreshToken = StandInState.NewToken();
            state.GoogleRefreshTokens.Add(refreshToken);
            var tokens = Refresh(state, refreshToken);
            tokens["refresh_token"] = refreshToken;
            return tokens;
        }

        /// <summary>
        /// A new access token for a refresh token issued here; else null.
        /// </summary>
        public static JsonObject Refresh(StandInState state, string refreshToken)
        {
            if (refreshToken == null || !state.GoogleRefreshTokens.Contains(refreshToken))
                return null;
            long lifetime = Json.Long(state.Google, "accessTokenLifetimeSeconds") ?? 3600;
            string accessToken = StandInState.NewToken();
            state.GoogleAccessTokens[accessToken] = DateTime.UtcNow.AddSeconds(lifetime);
            return new JsonObject
            {
                ["access_token"] = accessToken,
                ["expires_in"] = lifetime,
                ["token_type"] = "Bearer",
                ["scope"] = "https://www.googleapis.com/auth/contacts",
            };
        }
    }
}
