/*
 * Models the reply to a send-message call. The timestamp arrives as a nullable number under
 * "timestamp" and is kept in a LaxDate? field, which the public Timestamp property exposes as
 * DateTime?. Send results deserialize into a ParentChildList as SendMessageResult items and are
 * offered through IMessageReceipt as ISendMessageResult. The IMessageReceipt members replace
 * missing values with defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Pritenex.Internal
{
    [DataContract]
    internal class SendMessageResponse : BaseResponse, IMessageReceipt
    {
        /// <summary>
        /// Shared by Timestamp and TimestampSerializable; LaxDate? converts to and from both
        /// DateTime? and long?, so either property can read or set it.
        /// </summary>
        private LaxDate? _timestamp;
        private ParentChildList<ISendMessageResult, SendMessageResult> _list;


        public SendMessageResponse()
        { Init(); }


        [DataMember(Name="id")]
        public long? Id { get; set; }

        [IgnoreDataMember]
        public DateTime? Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        [DataMember(Name="sendResults")]
        public IList<SendMessageResult> SendResults { get { return _list.Child; } set { _list.Child = value; } }


        [DataMember(Name = "timestamp")]
        private long? TimestampSerializable
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }


        private void Init()
        {
            _list = new ParentChildList<ISendMessageResult, SendMessageResult>();
        }

        /// <summary>
        /// Constructors are not run during deserialization, so this hook recreates _list before
        /// sendResults is assigned.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        { Init(); }


        /// <summary>
        /// An absent id reads as 0 and an absent timestamp as DateTime.MinValue, so callers using
        /// the interface never receive null.
        /// </summary>
        long IMessageReceipt.Id { get { return Id ?? 0; } }
        DateTime IMessageReceipt.Timestamp { get { return Timestamp ?? DateTime.MinValue; } }
        IList<ISendMessageResult> IMessageReceipt.SendResults { get { return _list.Parent; } }
    }
}
