/*
 * Authenticated, paged message query with an optional last message id, phone number and supported
 * MIME types. Every nullable member is written even when null.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetMessagesRequest : AuthenticatedRequest
    {
        [DataMember(Name = "lastMessageId")]
        public long? LastMessageId { get; set; }

        [DataMember(Name = "page")]
        public int? Page { get; set; }

        [DataMember(Name = "pageSize")]
        public int? PageSize { get; set; }

        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }

        [DataMember(Name = "supportedMimeTypes")]
        public string SupportedMimeTypes { get; set; }
    }
}
