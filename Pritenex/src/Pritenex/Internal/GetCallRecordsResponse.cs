/*
 * Maps the wire array named records onto the inherited RecordsInternal list of CallRecord, so the
 * base class's storage receives the deserialized records.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetCallRecordsResponse : GetRecordsResponse<ICallRecord, CallRecord>, ICallRecords
    {
        [DataMember(Name = "records")]
        private IList<CallRecord> RecordsSerializable { get { return RecordsInternal; } set { RecordsInternal = value; } }
    }
}
