/*
 * Authenticated request sending a list of phone numbers to be filtered.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Pritenex.Internal
{
  [DataContract]
  class FilterLine2ContactsRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "numbers")]
    public IEnumerable<string> Numbers {set;get;}
  }
}
