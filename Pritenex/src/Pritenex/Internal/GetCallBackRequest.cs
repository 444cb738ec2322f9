/*
 * Authenticated request body that carries the number and requestingNumber strings for a callback.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetCallBackRequest : AuthenticatedRequest
    {
        [DataMember(Name = "number")]
        public string Number { get; set; }

        [DataMember(Name = "requestingNumber")]
        public string RequestingNumber { get; set; }
    }
}
