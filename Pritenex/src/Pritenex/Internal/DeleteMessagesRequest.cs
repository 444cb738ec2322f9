/*
 * Authenticated request naming message ids to delete along with a phone number, each as its own
 * wire field.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Pritenex.Internal
{
  [DataContract]
  class DeleteMessagesRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "messageIds")]
    public IEnumerable<long> MessageIds {set;get;}
    [DataMemberAttribute(Name = "phoneNumber")]
    public string PhoneNumber {set;get;}
  }
}
