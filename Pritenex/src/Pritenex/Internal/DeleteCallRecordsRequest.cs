/*
 * Authenticated request listing the ids of call records to delete.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Pritenex.Internal
{
  [DataContract]
  class DeleteCallRecordsRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "records")]
    public IEnumerable<long> Records {set;get;}
  }
}
