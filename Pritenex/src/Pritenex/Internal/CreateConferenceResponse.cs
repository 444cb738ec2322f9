/*
 * Reply to conference creation, adding a number and conference key to the common code and error
 * message.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class CreateConferenceResponse : BaseResponse, IConferenceKey
  {
    [DataMemberAttribute(Name = "number")]
    public string Number {set;get;}
    [DataMemberAttribute(Name = "conferenceKey")]
    public string ConferenceKey {set;get;}
  }
}
