/*
 * Authenticated request that sets or clears the blocked flag for one phone number.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class BlockNumberRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "number")]
    public string Number {set;get;}
    [DataMemberAttribute(Name = "isBlocked")]
    public bool IsBlocked {set;get;}
  }
}
