/*
 * Authenticated request that sends one telephoneNumber string for an E911 status lookup.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetE911StatusRequest : AuthenticatedRequest
    {
        [DataMember(Name = "telephoneNumber")]
        public string telephoneNumber { get; set; }
    }
}
