/*
 * Authenticated request that sends a batch of contacts under the contacts wire field.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Pritenex.Internal
{
  [DataContract]
  class ContactsRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "contacts")]
    public IEnumerable<ContactEntry> Line2Contacts {set;get;}
  }
}
