/*
 * Maps the wire array named messages onto the inherited RecordsInternal list of ShortMessage, so
 * the base class holds the deserialized thread.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetMessageThreadResponse : GetRecordsResponse<IShortMessage, ShortMessage>, IMessageRecords
    {
        [DataMember(Name = "messages")]
        private IList<ShortMessage> RecordsSerializable { get { return RecordsInternal; } set { RecordsInternal = value; } }
    }
}
