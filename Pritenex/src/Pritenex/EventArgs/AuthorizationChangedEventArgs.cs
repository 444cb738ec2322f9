using System;

namespace Pritenex.EventArgs
{
	/// <summary>
	/// The end of the Google sign-in: authorized with the tokens, or not.
	/// </summary>
	public class AuthorizationChangedEventArgs : System.EventArgs
	{
		public AuthorizationChangedEventArgs(Boolean authorized, String accessToken, String refreshToken, Int32 expiresIn)
		{
			Authorized = authorized;
			AccessToken = accessToken;
			RefreshToken = refreshToken;
			ExpiresIn = expiresIn;
		}

		public Boolean Authorized { get; private set; }
		public String AccessToken { get; private set; }
		public String RefreshToken { get; private set; }

		/// <summary>
		/// Seconds until the access token expires.
		/// </summary>
		public Int32 ExpiresIn { get; private set; }
	}
}
