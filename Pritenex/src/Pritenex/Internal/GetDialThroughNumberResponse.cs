/*
 * Response that adds the dialThrough string to BaseResponse.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetDialThroughNumberResponse : BaseResponse
    {
        [DataMember(Name = "dialThrough")]
        public string DialThrough { get; set; }
    }
}
