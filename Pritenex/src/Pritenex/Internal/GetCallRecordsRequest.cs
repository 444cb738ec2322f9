/*
 * Filters call records by number, type, date range and page for an authenticated request.
 * SinceDate and ToDate hold the dates as DateTime for callers. The private long properties expose
 * the same LaxDate fields to serialization, so setting either view changes what is sent. Page and
 * PageSize are nullable.
 */
using System;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetCallRecordsRequest : AuthenticatedRequest
    {
        [DataMember(Name = "number")]
        public string Number { get; set; }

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

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "page")]
        public int? Page { get; set; }

        [DataMember(Name = "pageSize")]
        public int? PageSize { get; set; }

        /// <summary>
        /// Converting through LaxDate both ways lets deserialized long values be read back as
        /// DateTime.
        /// </summary>
        [DataMember(Name = "sinceDate")]
        private long? SinceDateSerializable
        {
            get { return _sinceDate; }
            set { _sinceDate = value; }
        }

        [DataMember(Name = "toDate")]
        private long? ToDateSerializable
        {
            get { return _toDate; }
            set { _toDate = value; }
        }

        private LaxDate? _sinceDate;
        private LaxDate? _toDate;
    }
}
