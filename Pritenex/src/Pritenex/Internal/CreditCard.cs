/*
 * Card and billing-address details serialized as camel-case data-contract fields. Every value,
 * including the expiry year and month, is a string, and this class does no formatting or checking
 * of them.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class CreditCard : ICreditCard
  {
    [DataMemberAttribute(Name = "type")]
    public string Type {set;get;}
    [DataMemberAttribute(Name = "number")]
    public string Number {set;get;}
    [DataMemberAttribute(Name = "cvn")]
    public string CVN {set;get;}
    /// <summary>
    /// Kept as strings, so an expiry month given as 05 keeps its leading zero when written out.
    /// </summary>
    [DataMemberAttribute(Name = "expYear")]
    public string ExpYear {set;get;}
    [DataMemberAttribute(Name = "expMonth")]
    public string ExpMonth {set;get;}
    [DataMemberAttribute(Name = "firstName")]
    public string FirstName {set;get;}
    [DataMemberAttribute(Name = "lastName")]
    public string LastName {set;get;}
    [DataMemberAttribute(Name = "billingAddress")]
    public string BillingAddress {set;get;}
    [DataMemberAttribute(Name = "city")]
    public string City {set;get;}
    [DataMemberAttribute(Name = "state")]
    public string State {set;get;}
    [DataMemberAttribute(Name = "postalCode")]
    public string PostalCode {set;get;}
    [DataMemberAttribute(Name = "countryCode")]
    public string CountryCode {set;get;}
  }
}
