using System;
using System.Threading;
using Pritenex.Models;

namespace Pritenex
{
	/// <summary>
	/// What the host hands to the Google sign-in and the Google contacts source: its UI context,
	/// where it keeps the tokens, the Lax client that exchanges them, and the sign-in page.
	/// </summary>
	public interface IGoogleAuthHandler
	{
		/// <summary>
		/// The host's UI context; the sign-in page is shown on it.
		/// </summary>
		SynchronizationContext Dispatcher { get; }

		/// <summary>
		/// The Lax client, logged in, that exchanges and refreshes Google tokens.
		/// </summary>
		LaxClient LaxClient { get; }

		/// <summary>
		/// Returns the saved token data; its refresh token is empty when none was saved.
		/// </summary>
		GoogleContactsTokenData GetContactsTokenData();

		void SaveGoogleContactsTokenData(GoogleContactsTokenData tokenData);

		/// <summary>
		/// Renews the access token of the refresh token given, and stores the new token and its
		/// expiry in the OAuth2 parameters that the host's Google settings hand out.
		/// </summary>
		void RefreshContactsAccessToken(String refreshToken);

		/// <summary>
		/// Shows the sign-in page for the authorization URI and returns the URI that the page was
		/// redirected to at the end, or null when the user closed it.
		/// </summary>
		Uri ShowSignInPage(Uri authorizationUri);
	}
}
