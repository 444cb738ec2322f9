/*
 * One labeled phone number of a contact, mapped to the label and number wire fields.
 */
using System.Runtime.Serialization;

namespace Pritenex
{
  [DataContract]
  public class ContactPhone : IContactPhone
  {
    [DataMember(Name = "label")]
    public string Usage {set;get;}
    [DataMember(Name = "number")]
    public string Number {set;get;}
  }
}
