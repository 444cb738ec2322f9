/*
 * Response that adds the sessionId string to BaseResponse.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetCallBackResponse : BaseResponse
    {
        [DataMember(Name = "sessionId")]
        public string SessionId { get; set; }
    }
}
