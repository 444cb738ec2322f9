/*
 * Authenticated request passing an OAuth authorization code, its PKCE code verifier and the
 * redirect URI, to be exchanged for Google tokens.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class ExchangeGoogleCodeForTokenRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "authorizationCode")]
    public string AuthorizationCode {set;get;}
    [DataMemberAttribute(Name = "codeVerifier")]
    public string CodeVerifier {set;get;}
    [DataMemberAttribute(Name = "redirectUri")]
    public string RedirectURI {set;get;}
  }
}
