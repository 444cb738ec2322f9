/*
 * Response that adds the enabled flag. It is false when the member is missing.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetDoNotDisturbResponse : BaseResponse
    {
        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }
    }
}
