/*
 * Maps the wire array named messages onto the inherited RecordsInternal list of ShortMessage,
 * which the base response uses as its storage.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetMessagesResponse : GetRecordsResponse<IShortMessage, ShortMessage>, IMessageRecords
    {
        [DataMember(Name = "messages")]
        private IList<ShortMessage> RecordsSerializable { get { return RecordsInternal; } set { RecordsInternal = value; } }
    }
}
