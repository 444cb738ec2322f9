using System;

namespace Pritenex.Models
{
	/// <summary>
	/// The Google contacts tokens that the host keeps between runs.
	/// </summary>
	public class GoogleContactsTokenData
	{
		public String ContactsAccessToken { get; set; }
		public String ContactsRefreshToken { get; set; }
		public DateTime ContactsAccessTokenExpires { get; set; }
	}
}
