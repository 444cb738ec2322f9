/*
 * Extends the message query with an optional date range. It has the same paging, phone number,
 * last message id and MIME type members as GetMessagesRequest. SinceDate and ToDate let callers
 * use DateTime, while the private long properties are the serialized view. Both pairs share the
 * same LaxDate fields, so the conversion runs in both directions.
 */
using System;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetMessagesRequest2 : AuthenticatedRequest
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

        [IgnoreDataMember]
        public DateTime? SinceDate
        {
            get { return _sinceDate; }
            set { _sinceDate = value; }
        }

        [IgnoreDataMember]
        public DateTime? ToDate
        {
            get { return _toDate; }
            set { _toDate = value; }
        }

        /// <summary>
        /// Without DataMember on these private properties, the dates would never be sent, because
        /// the public DateTime properties are ignored.
        /// </summary>
        [DataMember(Name = "sinceDate")]
        private long? SinceDateSerializable
        {
            get { return _sinceDate; }
            set { _sinceDate = value; }
        }

        [DataMember(Name = "toDate")]
        private long? ToDateSerializable
        {
            get { return _toDate; }
            set { _toDate = value; }
        }

        private LaxDate? _sinceDate;
        private LaxDate? _toDate;
    }
}
