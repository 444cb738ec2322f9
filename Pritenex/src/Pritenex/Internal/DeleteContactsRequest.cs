/*
 * Authenticated request listing contact ids to delete, sent as contactIds.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Pritenex.Internal
{
  [DataContract]
  class DeleteContactsRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "contactIds")]
    public IEnumerable<long> Ids {set;get;}
  }
}
