/*
 * Authenticated request listing the ids of voicemails to delete under voicemailIds.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Pritenex.Internal
{
  [DataContract]
  class DeleteVoicemailsRequest : AuthenticatedRequest
  {
    [DataMemberAttribute(Name = "voicemailIds")]
    public IEnumerable<long> VoicemailIds {set;get;}
  }
}
