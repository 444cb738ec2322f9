using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  /// <summary>
  /// Base for requests made on behalf of a signed-in user.
  /// </summary>
  [DataContract]
  class AuthenticatedRequest : BaseRequest
  {
    /// <summary>
    /// Secure token that provides access to the API
    /// </summary>
    [DataMemberAttribute(Name = "accessToken", IsRequired = true)]
    public string AccessToken {set;get;}
  }
}
