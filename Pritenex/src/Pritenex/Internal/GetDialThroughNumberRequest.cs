/*
 * Authenticated request for a dial-through number, carrying the target and requesting numbers,
 * optional latitude and longitude as nullable doubles, and an IP address string.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetDialThroughNumberRequest : AuthenticatedRequest
    {
        [DataMember(Name = "number")]
        public string Number { get; set; }

        [DataMember(Name = "requestingNumber")]
        public string RequestingNumber { get; set; }

        [DataMember(Name = "latitude")]
        public double? Latitude { get; set; }

        [DataMember(Name = "longitude")]
        public double? Longitude { get; set; }

        [DataMember(Name = "ipAddress")]
        public string IpAddress { get; set; }
    }
}
