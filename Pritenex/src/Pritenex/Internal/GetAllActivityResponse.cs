/*
 * Holds a deserialized activity reply: four totals plus message, voicemail and call records. Each
 * record kind sits in a ParentChildList. The serializer reads and writes its concrete-typed list
 * through a private property under the JSON key, and callers read its interface-typed list through
 * a public property.
 */
namespace Pritenex.Internal
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    internal class GetAllActivityResponse : BaseResponse, IAllActivity
    {
        /// <summary>
        /// One list pair per record kind. All three must be non-null before a JSON setter or public
        /// getter runs, so Init is called from both the constructor and the deserialization hook.
        /// </summary>
        private ParentChildList<IShortMessage, ShortMessage> _messages;
        private ParentChildList<IVoicemailRecord, VoicemailRecord> _voicemails;
        private ParentChildList<ICallRecord, CallRecord> _calls;

        public GetAllActivityResponse()
        {
            Init();
        }

        [IgnoreDataMember]
        public IList<IShortMessage> MessageRecords
        {
            get { return _messages.Parent; }
        }

        [IgnoreDataMember]
        public IList<IVoicemailRecord> VoicemailRecords
        {
            get { return _voicemails.Parent; }
        }

        [IgnoreDataMember]
        public IList<ICallRecord> CallRecords
        {
            get { return _calls.Parent; }
        }

        /// <summary>
        /// The totals are copied straight from the named keys, and nothing here checks them against
        /// the lengths of the record lists.
        /// </summary>
        [DataMember(Name = "totalActivityCount")]
        public long TotalActivityCount { get; set; }

        [DataMember(Name = "totalSMSCount")]
        public long TotalSMSCount { get; set; }

        [DataMember(Name = "totalVMCount")]
        public long TotalVMCount { get; set; }

        [DataMember(Name = "totalCallsCount")]
        public long TotalCallsCount { get; set; }

        /// <summary>
        /// Even though it is private, this is serialized under the messages key, because the data
        /// contract serializer honours DataMember on private members.
        /// </summary>
        [DataMember(Name = "messages")]
        private IList<ShortMessage> MessagesJson
        {
            get { return _messages.Child; }
            set { _messages.Child = value; }
        }

        [DataMember(Name = "voicemails")]
        private IList<VoicemailRecord> VoicemailsJson
        {
            get { return _voicemails.Child; }
            set { _voicemails.Child = value; }
        }

        [DataMember(Name = "calls")]
        private IList<CallRecord> CallsJson
        {
            get { return _calls.Child; }
            set { _calls.Child = value; }
        }

        private void Init()
        {
            _messages = new ParentChildList<IShortMessage, ShortMessage>();
            _voicemails = new ParentChildList<IVoicemailRecord, VoicemailRecord>();
            _calls = new ParentChildList<ICallRecord, CallRecord>();
        }

        /// <summary>
        /// The serializer creates the object without running the constructor, so this rebuilds the
        /// lists before the setters write into them.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Init();
        }
    }
}
