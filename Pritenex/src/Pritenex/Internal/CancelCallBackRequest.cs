/*
 * Authenticated request that cancels the callback session given by its id.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class CancelCallBackRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "sessionId")]
    public string SessionId {set;get;}
  }
}
