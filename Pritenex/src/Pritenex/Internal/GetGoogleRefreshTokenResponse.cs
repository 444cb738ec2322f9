/*
 * Response that adds the token string to BaseResponse.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetGoogleRefreshTokenResponse : BaseResponse
    {
        [DataMember(Name = "token")]
        public string Token { get; set; }
    }
}
