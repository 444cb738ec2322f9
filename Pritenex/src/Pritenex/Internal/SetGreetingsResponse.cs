/*
 * Models the reply to a greetings upload, holding per-greeting upload statuses and the resulting
 * greeting entries. Each list is a ParentChildList. The serializer fills the concrete side through
 * the private Json properties, and callers read the interface side through UploadStatus and
 * Greetings. Init creates both lists and is called from the constructor and before
 * deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Pritenex.Internal
{
    [DataContract]
    internal class SetGreetingsResponse : BaseResponse, IGreetingsUploadResult
    {
        private ParentChildList<IGreetingUploadStatus, GreetingUploadStatus> _status;
        private ParentChildList<IGreeting, GreetingEntry> _greetings;


        public SetGreetingsResponse()
        { Init(); }


        [IgnoreDataMember]
        public IList<IGreetingUploadStatus> UploadStatus { get { return _status.Parent; } }

        [IgnoreDataMember]
        public IList<IGreeting> Greetings { get { return _greetings.Parent; } }


        /// <summary>
        /// The Order values make uploadStatus serialize before greetings.
        /// </summary>
        [DataMember(Name="uploadStatus", Order = 0)]
        private IList<GreetingUploadStatus> UploadStatusJson { get { return _status.Child; } set { _status.Child = value; } }

        [DataMember(Name="greetings", Order = 1)]
        private IList<GreetingEntry> GreetingsJson { get { return _greetings.Child; } set { _greetings.Child = value; } }


        private void Init()
        {
            _status = new ParentChildList<IGreetingUploadStatus, GreetingUploadStatus>();
            _greetings = new ParentChildList<IGreeting, GreetingEntry>();
        }

        /// <summary>
        /// Without this hook both lists would be null when the serializer, which does not call the
        /// constructor, assigns the Json properties.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        { Init(); }
    }
}
