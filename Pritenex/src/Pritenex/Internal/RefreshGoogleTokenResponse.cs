/*
 * Refresh reply with the same OAuth token fields and snake_case names as the code-exchange reply,
 * on top of the common code and error message.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class RefreshGoogleTokenResponse : BaseResponse
  {
    [DataMemberAttribute(Name = "access_token")]
    public string AccessToken {set;get;}
    [DataMemberAttribute(Name = "expires_in")]
    public int ExpiresIn {set;get;}
    [DataMemberAttribute(Name = "token_type")]
    public string TokenType {set;get;}
    [DataMemberAttribute(Name = "scope")]
    public string Scope {set;get;}
    [DataMemberAttribute(Name = "refresh_token")]
    public string RefreshToken {set;get;}
  }
}
