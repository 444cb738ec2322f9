/*
 * Wraps the participants of a conference state reply. The JSON participants array is bound to a
 * private concrete-typed list, and callers read it through Participants as IParticipant items,
 * both from one ParentChildList.
 */
namespace Pritenex.Internal
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    internal class GetConferenceStateResponse : BaseResponse, IConferenceState
    {
        private ParentChildList<IParticipant, Participant> _participants;

        public GetConferenceStateResponse()
        {
            Init();
        }

        [IgnoreDataMember]
        public IList<IParticipant> Participants
        {
            get { return _participants.Parent; }
        }

        [DataMember(Name = "participants")]
        private IList<Participant> ParticipantsJson
        {
            get { return _participants.Child; }
            set { _participants.Child = value; }
        }

        private void Init()
        {
            _participants = new ParentChildList<IParticipant, Participant>();
        }

        /// <summary>
        /// This runs before any member is set, so the list pair exists before ParticipantsJson
        /// assigns into it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Init();
        }
    }
}
