/*
 * Billing service status response that adds a message string to BaseResponse.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetBillingServiceStatusResponse : BaseResponse
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
