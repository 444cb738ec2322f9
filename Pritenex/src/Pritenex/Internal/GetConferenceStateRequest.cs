/*
 * Authenticated request body that names a conference by its number and conferenceKey strings.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetConferenceStateRequest : AuthenticatedRequest
    {
        [DataMember(Name="number")]
        public string Number { get; set; }

        [DataMember(Name = "conferenceKey")]
        public string ConferenceKey { get; set; }
    }
}
