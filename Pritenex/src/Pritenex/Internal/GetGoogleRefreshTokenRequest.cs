/*
 * Authenticated request that sends a clientId string to get a Google refresh token.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetGoogleRefreshTokenRequest : AuthenticatedRequest
    {
        [DataMember(Name = "clientId")]
        public string ClientId { get; set; }
    }
}
