/*
 * Runs Google's sign-in for an installed app with PKCE. A random verifier and state are made, and
 * the sign-in URI carries only the verifier's hash. The host shows that page on its own context
 * through Dispatcher.Send, which blocks until the page returns a redirect. That redirect must
 * carry no error and the same state. Its code and the verifier then go to the Lax client, which
 * gives back the tokens. Every outcome, including any exception, is reported to the host through
 * StatusChanged and UserAuthorized.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Pritenex.EventArgs;

namespace Pritenex
{
	/// <summary>
	/// Google's authorization-code sign-in with PKCE for an installed app: the host shows the
	/// sign-in page, the code from its redirect is exchanged for tokens through the Lax service.
	/// </summary>
	public class GoogleContactsAuthorizationHandler : IGoogleContactsAuthorizationHandler
	{
		private const String CodeChallengeMethod = "S256";

		private readonly IGoogleAuthHandler _handler;
		private readonly String _clientId;
		private readonly String _authorizationEndpoint;
		private readonly String _redirectEndpoint;
		private readonly String[] _scopes;

		public GoogleContactsAuthorizationHandler(IGoogleAuthHandler handler, String clientId, String authorizationEndpoint, String redirectEndpoint, String[] scopes)
		{
			if (handler == null) throw new ArgumentNullException("handler");
			_handler = handler;
			_clientId = clientId;
			_authorizationEndpoint = authorizationEndpoint;
			_redirectEndpoint = redirectEndpoint;
			_scopes = scopes;
		}

		public event EventHandler<StatusChangedEventArgs> StatusChanged;

		public event EventHandler<AuthorizationChangedEventArgs> UserAuthorized;

		/// <summary>
		/// The task can finish only after the host's context has run the sign-in page through
		/// Dispatcher.Send.
		/// </summary>
		public Task<Boolean> TryAuthorizeAsync()
		{
			return Task.Run(() => TryAuthorize());
		}

		private Boolean TryAuthorize()
		{
			try
			{
				// The verifier stays here; only its S256 hash goes to the sign-in page.
				String codeVerifier = RandomString(32);
				// 32 random bytes give a 43-character base64url verifier: 44 base64 characters
				// minus one '='. Its ASCII bytes are hashed, and the hash is base64url-encoded
				// with no padding, as S256 requires.
				String codeChallenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));
				// 16 bytes give 22 characters. The redirect must return this exact value, so an
				// answer meant for another request is refused.
				String state = RandomString(16);

				// A collection parsed from an empty string URL-encodes each name and value and
				// joins the pairs with '&' when converted with ToString.
				var query = HttpUtility.ParseQueryString(String.Empty);
				query.Add("client_id", _clientId);
				query.Add("redirect_uri", _redirectEndpoint);
				query.Add("response_type", "code");
				// Scopes are joined with spaces. A null array throws here, and the catch turns
				// that into a failed attempt.
				query.Add("scope", String.Join(" ", _scopes));
				query.Add("code_challenge", codeChallenge);
				query.Add("code_challenge_method", CodeChallengeMethod);
				query.Add("state", state);
				query.Add("access_type", "offline");
				// The built query replaces any query already present in the authorization
				// endpoint.
				var authorizationUri = new UriBuilder(_authorizationEndpoint) { Query = query.ToString() }.Uri;

				OnStatusChanged("Waiting for the user to sign in to Google.");
				Uri redirect = null;
				// Send runs the lambda synchronously on the host's context, so redirect has been
				// assigned by the time the next line runs.
				_handler.Dispatcher.Send(_ => redirect = _handler.ShowSignInPage(authorizationUri), null);
				if (redirect == null)
				{
					return Unauthorized("The sign-in page was closed.");
				}

				var result = HttpUtility.ParseQueryString(redirect.Query);
				if (!String.IsNullOrEmpty(result["error"]))
				{
					return Unauthorized("Google refused the sign-in: " + result["error"]);
				}
				// A redirect with no state gives null, which never equals the generated value, so
				// it is refused as well.
				if (result["state"] != state)
				{
					return Unauthorized("The sign-in answer does not belong to this request.");
				}

				OnStatusChanged("Exchanging the authorization code.");
				String accessToken, refreshToken;
				Int32 expiresIn;
				// The token request must use the same verifier and redirect URI that the sign-in
				// page received.
				_handler.LaxClient.ExchangeGoogleCodeForAccessToken(result["code"], codeVerifier, _redirectEndpoint, out accessToken, out refreshToken, out expiresIn);

				OnStatusChanged("Signed in to Google.");
				OnUserAuthorized(new AuthorizationChangedEventArgs(true, accessToken, refreshToken, expiresIn));
				return true;
			}
			catch (Exception e)
			{
				// Any exception is caught here, whether it comes from building the URI, from the
				// host or from the exchange. Its message becomes the status.
				return Unauthorized("The sign-in failed: " + e.Message);
			}
		}

		private Boolean Unauthorized(String status)
		{
			OnStatusChanged(status);
			// A failure always carries null tokens and an expiry of 0.
			OnUserAuthorized(new AuthorizationChangedEventArgs(false, null, null, 0));
			return false;
		}

		private void OnStatusChanged(String status)
		{
			// Both events are raised on the worker thread of TryAuthorizeAsync, not on the host's
			// context.
			StatusChanged?.Invoke(this, new StatusChangedEventArgs(status));
		}

		private void OnUserAuthorized(AuthorizationChangedEventArgs e)
		{
			UserAuthorized?.Invoke(this, e);
		}

		private static String RandomString(Int32 bytes)
		{
			return Base64Url(RandomNumberGenerator.GetBytes(bytes));
		}

		private static String Base64Url(Byte[] data)
		{
			// The base64url form: padding is removed, then '+' becomes '-' and '/' becomes '_'.
			return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}
}
