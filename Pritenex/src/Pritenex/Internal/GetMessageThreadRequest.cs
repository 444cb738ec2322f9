/*
 * Asks for the message thread between one fromNumber and the collection of numbers in toNumbers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetMessageThreadRequest : AuthenticatedRequest
    {
        [DataMember(Name = "fromNumber")]
        public string From { get; set; }

        [DataMember(Name = "toNumbers")]
        public IEnumerable<string> To { get; set; }
    }
}
