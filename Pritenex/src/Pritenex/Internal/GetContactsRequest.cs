/*
 * Builds an authenticated contact search. The enum Type and SearchMode are kept off the wire and
 * sent instead as strings from ContactSearch.ToLaxString, and null strings are omitted.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetContactsRequest : AuthenticatedRequest
    {
        [IgnoreDataMember]
        public ContactSearch.Type Type { get; set; }

        [DataMember(Name = "search", EmitDefaultValue = false, Order = 1)]
        public string Search { get; set; }

        [IgnoreDataMember]
        public ContactSearch.Mode SearchMode { get; set; }

        [DataMember(Name = "type", EmitDefaultValue=false, Order = 0)]
        private string TypeString { get { return ContactSearch.ToLaxString(Type); } }

        /// <summary>
        /// Returns null when Search is null or empty, so searchMode is left out whenever search is
        /// left out.
        /// </summary>
        [DataMember(Name = "searchMode", EmitDefaultValue = false, Order = 0)]
        private string SearchModeString { get { if (string.IsNullOrEmpty(Search)) return null; else return ContactSearch.ToLaxString(SearchMode); } }
    }
}
