/*
 * Carries an authenticated request for all activity, with supported MIME types and an optional
 * date range. Callers set the dates as DateTime, and the contract sends them as long values under
 * sinceDate and toDate, because both property pairs read and write the same LaxDate fields.
 */
using System;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetAllActivityRequest : AuthenticatedRequest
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

        [DataMember(Name = "supportedMimeTypes")]
        public string SupportedMimeTypes { get; set; }

        /// <summary>
        /// Private but still serialized. A null date stays null through the lifted LaxDate
        /// conversion.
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
