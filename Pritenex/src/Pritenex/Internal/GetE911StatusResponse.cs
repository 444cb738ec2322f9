/*
 * E911 status response that adds the registered name, the number, street, location, city, state,
 * postal code, activation date and status to BaseResponse. The property names match the lower-case
 * wire names. Every value, activateDate included, is kept as a raw string with no parsing.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    [DataContract]
    class GetE911StatusResponse : BaseResponse
    {
        [DataMember(Name = "telephoneNumber")]
        public string telephoneNumber { get; set; }

        [DataMember(Name = "name")]
        public string name { get; set; }

        [DataMember(Name = "number")]
        public string number { get; set; }

        [DataMember(Name = "street")]
        public string street { get; set; }

        [DataMember(Name = "location")]
        public string location { get; set; }

        [DataMember(Name = "city")]
        public string city { get; set; }

        [DataMember(Name = "state")]
        public string state { get; set; }

        [DataMember(Name = "postalCode")]
        public string postalCode { get; set; }

        [DataMember(Name = "activateDate")]
        public string activateDate { get; set; }

        [DataMember(Name = "status")]
        public string status { get; set; }
    }
}
