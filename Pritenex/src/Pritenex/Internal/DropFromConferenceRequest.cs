/*
 * Authenticated request to drop one participant, by id, from the conference given by number and
 * key.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class DropFromConferenceRequest : AuthenticatedRequest
  {
    /// <summary>
    /// The number goes out under the wire name conference, not number.
    /// </summary>
    [DataMemberAttribute(Name = "conference")]
    public string Number {set;get;}
    [DataMemberAttribute(Name = "conferenceKey")]
    public string ConferenceKey {set;get;}
    [DataMemberAttribute(Name = "id")]
    public long Id {set;get;}
  }
}
