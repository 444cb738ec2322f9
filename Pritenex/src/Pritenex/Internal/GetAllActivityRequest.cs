using System;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    /// <summary>
    /// Request for the activity feed, optionally bounded by a date range and filtered to the MIME
    /// types the client can render.
    /// </summary>
    [DataContract]
    class GetAllActivityRequest : AuthenticatedRequest
    {
        /// <summary>
        /// Not serialized itself; the value reaches the wire as a number through the private
        /// sinceDate member below, with both views sharing one LaxDate field.
        /// </summary>
        [IgnoreDataMember]
        public DateTime? SinceDate
        {
            get { return (DateTime?)_sinceDate; }
            set { _sinceDate = (LaxDate?)value; }
        }

        [IgnoreDataMember]
        public DateTime? ToDate
        {
            get { return (DateTime?)_toDate; }
            set { _toDate = (LaxDate?)value; }
        }

        [DataMember(Name = "supportedMimeTypes")]
        public string SupportedMimeTypes { get; set; }

        /// <summary>
        /// Wire form of SinceDate, a long built from LaxDate, so setting either property changes
        /// the other.
        /// </summary>
        [DataMember(Name = "sinceDate")]
        private long? SinceDateSerializable
        {
            get { return (long?)_sinceDate; }
            set { _sinceDate = (LaxDate?)value; }
        }

        [DataMember(Name = "toDate")]
        private long? ToDateSerializable
        {
            get { return (long?)_toDate; }
            set { _toDate = (LaxDate?)value; }
        }

        private LaxDate? _sinceDate;
        private LaxDate? _toDate;
    }
}
