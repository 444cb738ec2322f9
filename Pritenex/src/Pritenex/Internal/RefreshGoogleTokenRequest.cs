/*
 * Authenticated request carrying a refresh token to get a new Google access token.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class RefreshGoogleTokenRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "refreshToken")]
    public string RefreshToken {set;get;}
  }
}
