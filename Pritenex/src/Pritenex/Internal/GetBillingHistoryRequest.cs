/*
 * Builds an authenticated billing history query with an optional date range, a maximum count and
 * an any-status flag. The public DateTime properties and the private long properties share the
 * same LaxDate fields, so only the long form reaches the wire.
 */
using System;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetBillingHistoryRequest : AuthenticatedRequest
    {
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
        /// The Order values fix the written sequence as sinceDate, toDate, maxCount, anyStatus.
        /// Unset nullable members are still written, as null.
        /// </summary>
        [DataMember(Name = "sinceDate", Order = 0)]
        private long? SinceDateSerializable
        {
            get { return _sinceDate; }
            set { _sinceDate = value; }
        }

        [DataMember(Name = "toDate", Order = 1)]
        private long? ToDateSerializable
        {
            get { return _toDate; }
            set { _toDate = value; }
        }

        [DataMember(Name = "maxCount", Order = 2)]
        public int? MaxCount { get; set; }

        [DataMember(Name = "anyStatus", Order = 3)]
        public bool? AnyStatus { get; set; }

        private LaxDate? _sinceDate;
        private LaxDate? _toDate;
    }
}
